using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Resolution LUT", menuName = "The Other Side/Lookup Tables/New Resolution LUT", order = 1)]
public class ResolutionLookupTableScriptableObject : ScriptableObject
{
    public List<ResolutionProfile> resolutionProfiles = new List<ResolutionProfile>();
}

[System.Serializable]
public class ResolutionProfile
{
    public string profileName;

    public Vector2Int resolution;
    
    [Header("Custom settings")]
    public int ditherSizeMultiplier = 1;
}
