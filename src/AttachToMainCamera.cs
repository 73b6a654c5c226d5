/*
 * On enable, parents this object to the main camera, and does nothing if there is none.
 */
using UnityEngine;

public class AttachToMainCamera : MonoBehaviour
{
    public bool keepTransformOffset = false;

    private void OnEnable()
    {
        if (Camera.main == null)
        {
            return;
        }

        var thisTransform = transform;
        var oriPosition = thisTransform.localPosition;
        var oriScale = thisTransform.localScale;
        var oriRotation = thisTransform.localRotation;
        thisTransform.SetParent(Camera.main.transform);

        // SetParent keeps the world pose by default. Restoring the saved local values makes the
        // old offset apply relative to the camera instead.
        if (!keepTransformOffset)
        {
            return;
        }
        
        thisTransform.localPosition = oriPosition;
        thisTransform.localRotation = oriRotation;
        thisTransform.localScale = oriScale;
    }
}
