/*
 * On Start, scales the attached camera's orthographic size and field of view. The factor is the
 * selected aspect-ratio profile's orthographic size divided by that of the 16:9 profile in the
 * same lookup table.
 */
using System.Linq;
using UnityEngine;

public class SetPanelGroupCameraSize : MonoBehaviour
{
    public DeviceSpecificAdjustments deviceSpecificAdjustments;

    private Camera thisCamera;
    /// <summary>
    /// Stays 0 when no 16:9 profile is found, which makes the ratio 1.
    /// </summary>
    private float sixteenByNineOrthoSize;
    private float currentOrthoSize;

    void Start()
    {
        SetupCameraSize();
    }

    private void SetupCameraSize()
    {
        thisCamera = GetComponent<Camera>();
        // The 16:9 size must be read before the ratio is computed.
        GetSixteenByNineOrthoSize();
        GetCurrentOrthoSize();
        // Example: selected profile size 6 against 16:9 size 5 gives 1.2, enlarging both
        // orthographic size and field of view by 20%. Without a 16:9 size the camera is left as it is.
        float ratio = sixteenByNineOrthoSize > 0f ? currentOrthoSize / sixteenByNineOrthoSize : 1f;
        thisCamera.orthographicSize *= ratio;
        thisCamera.fieldOfView *= ratio;
    }

    private void GetCurrentOrthoSize()
    {
        currentOrthoSize = deviceSpecificAdjustments.selectedAspectRatioProfile.orthographicSize;
    }

    private void GetSixteenByNineOrthoSize()
    {
        if (deviceSpecificAdjustments is { })
        {
            // Floats are compared within 0.0001 of 16/9, about 1.7778, rather than for exact
            // equality.
            AspectRatioProfile aspectRatio = deviceSpecificAdjustments.AspectRatioLookupTable.AspectRatioProfiles.FirstOrDefault(profile => System.Math.Abs(profile.aspectRatio - (16.0f / 9.0f)) < 0.0001f);
            if (aspectRatio is null)
            {
                Debug.Log("No 16/9 aspect ratio profile present in the DeviceSpecificAdjustments component, we can't set the Panel size properly.", this);
                return;
            }

            sixteenByNineOrthoSize = aspectRatio.orthographicSize;
        }
    }
}
