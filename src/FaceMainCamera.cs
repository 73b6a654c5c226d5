/*
 * Turns the object so its forward axis points back against the view direction of the
 * CameraCallbacks camera. This happens once in Start, or before every render through PreRender,
 * which OnDestroy unsubscribes.
 */
using UnityEngine;

public class FaceMainCamera : MonoBehaviour
{
    public bool keepYAxisAligned = true;
    public bool updateRotationContinuously = false;

    private Camera _camera;

    private void Start()
    {
        _camera = CameraCallbacks.Instance.GetCamera();

        if (updateRotationContinuously == true)
        {
            CameraCallbacks.Instance.PreRender += UpdateRotation;
        }
        else
        {
            UpdateRotation();
        }
    }

    private void UpdateRotation()
    {
        // Looking at a point one unit behind itself along the camera's forward makes the object's
        // forward the reverse of the camera's.
        var camPos = transform.position - _camera.transform.forward;

        if (keepYAxisAligned)
        {
            // Flattening the target to the object's own height keeps the look direction
            // horizontal, so only yaw changes.
            camPos.y = transform.position.y;
        }
        transform.LookAt(camPos);
    }

    private void OnDestroy()
    {
        if (updateRotationContinuously == true)
        {
            CameraCallbacks.Instance.PreRender -= UpdateRotation;
        }
    }
}
