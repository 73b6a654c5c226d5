/*
 * Asset holding an ordered list of prefabs; CharacterCreationManager spawns one copy of each and
 * selects them by index.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Character Creation Prefab Object", 
    menuName = "The Other Side/New Character Creation Prefab Object", order = 0)]
public class CharacterCreationPrefabsScriptableObject : ScriptableObject
{
    public List<GameObject> prefabsList;
}
