/*
 * A list of named screen-resolution profiles, each with its own dither size multiplier (1 by
 * default).
 */
using System.Collections.Generic;
using UnityEngine;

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
