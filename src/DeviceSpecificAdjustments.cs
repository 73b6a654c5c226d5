using UnityEngine;

/// <summary>
/// On Awake, picks the aspect-ratio and resolution profiles closest to the current screen. Needs a
/// Camera on this object.
/// </summary>
public class DeviceSpecificAdjustments : MonoBehaviour
{
    public AspectRatioLookupTableScriptableObject AspectRatioLookupTable;
    public ResolutionLookupTableScriptableObject ResolutionLookupTable;
    
    public bool useHorizontalPadding;
    public bool useVerticalPadding;

    [Space] 
    public bool DebugLogs;

    [HideInInspector]
    public AspectRatioProfile selectedAspectRatioProfile;
    [HideInInspector]
    public ResolutionProfile selectedResolutionProfile;
    private Camera _cam;
    /// <summary>
    /// Stays 1 if no resolution profile is applied.
    /// </summary>
    private int _ditherValue = 1;

    private void Awake()
    {
        _cam = GetComponent<Camera>();

        FindClosestAspectRatio();
        FindClosestResolution();
    }

    private void FindClosestResolution()
    {
        Vector2Int resolutionVector2Int = new Vector2Int(Screen.width, Screen.height);

        // Setting boolean to track if we found the exact profile
        bool foundProfile = false;

        // Save the best match
        float smallestDistance = float.MaxValue;
        ResolutionProfile bestMatch = null;

        // Iterate through list
        foreach (ResolutionProfile obj in ResolutionLookupTable.resolutionProfiles)
        {
            // Distance in pixels. Example: 1920x1080 against a 1920x1200 profile is 120, which is
            // inside the 125 threshold.
            var distance = Vector2.Distance(obj.resolution, resolutionVector2Int);

            // If we are close enough to this profile, throw away the other candidates
            if (distance < 125f)
            {
                SetDitheringSize(obj);
                foundProfile = true;
                break;
            }
            // Otherwise...
            
            // If this profile has a smaller distance than the one we already found, save it
            if (distance < smallestDistance)
            {
                smallestDistance = distance;
                bestMatch = obj;
            }
        }

        if (foundProfile)
            return;

        // If we didn't find a resolution close enough to what we have, then apply the best candidate. There should always be one.
        if (bestMatch != null)
            SetDitheringSize(bestMatch);
    }

    private void FindClosestAspectRatio()
    {
        float currentAspectRatio = _cam.aspect;

        // Setting boolean to track if we found the exact profile
        bool foundProfile = false;

        // Save the best match
        float smallestDistance = float.MaxValue;
        AspectRatioProfile bestMatch = null;

        // Iterate through list
        foreach (var obj in AspectRatioLookupTable.AspectRatioProfiles)
        {
            // Example: 16:9 (1.778) against 16:10 (1.6) differs by 0.178, too far for an immediate
            // match.
            var distance = Mathf.Abs(obj.aspectRatio - currentAspectRatio);

            // If we are close enough to this profile, throw away the other candidates
            if (distance < 0.05f)
            {
                SetAspectRatio(obj);
                foundProfile = true;
                break;
            }
            // Otherwise...
            
            // If this profile has a smaller distance than the one we already found, save it 
            if (distance < smallestDistance)
            {
                smallestDistance = distance;
                bestMatch = obj;
            }
        }

        if (foundProfile)
            return;
        
        // If we didn't find an aspect ratio close enough to what we have, then apply the best candidate. There should always be one.
        if (bestMatch != null)
            SetAspectRatio(bestMatch);
    }

    private void SetDitheringSize(ResolutionProfile profile)
    {
        if (DebugLogs)
            Debug.LogFormat("Chosen resolution profile is {0}", profile.profileName);

        _ditherValue = profile.ditherSizeMultiplier;
        selectedResolutionProfile = profile;
    }

    private void SetAspectRatio(AspectRatioProfile profile)
    {
        if (DebugLogs)
            Debug.LogFormat("Chosen aspect ratio profile is {0}, HorizontalPadding is {1}, VerticalPadding is {2}", profile.profileName, profile.useHorizontalPadding, profile.useVerticalPadding);
        
        // Set orthographic size in case we need the intended amount of world space to show
        _cam.orthographicSize = profile.orthographicSize;

        // Set if we will use the horizontal and/or vertical padding that the camera has
        useHorizontalPadding = profile.useHorizontalPadding;
        useVerticalPadding = profile.useVerticalPadding;
        selectedAspectRatioProfile = profile;
    }
}
