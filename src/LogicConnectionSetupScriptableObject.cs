/*
 * Defines an asset, created from the editor's asset menu, that holds named trigger-to-listener
 * grid coordinate pairs plus one offset meant for all of them; these classes only store the data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Logic Connection Setup", menuName = "The Other Side/New Logic Connection Setup", order = 1)]
public class LogicConnectionSetupScriptableObject : ScriptableObject {
    [Space]
    public Vector2Int offsetToApplyToLogicConnections = new Vector2Int();

    public List<LogicConnectionObject> logicConnectionObjects = new List<LogicConnectionObject>();
}

[System.Serializable]
public class LogicConnectionObject {
    public string name;
    public string description;

    public Vector2Int triggerCoords = new Vector2Int();
    public Vector2Int listenerCoords = new Vector2Int();
}
