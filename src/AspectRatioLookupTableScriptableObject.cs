/*
 * Asset type holding a list of named aspect-ratio profiles. Each profile pairs a ratio with an
 * orthographic size and flags for vertical and horizontal padding.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Aspect Ratio LUT", menuName = "The Other Side/Lookup Tables/New Aspect Ratio LUT", order = 0)]
public class AspectRatioLookupTableScriptableObject : ScriptableObject
{
    public List<AspectRatioProfile> AspectRatioProfiles = new List<AspectRatioProfile>();
}

[System.Serializable]
public class AspectRatioProfile
{
    public string profileName;

    public float aspectRatio;
    
    [Header("Custom settings")]
    public float orthographicSize;
    public bool useVerticalPadding;
    public bool useHorizontalPadding;
}
