/*
 * Captures the camera's projection matrix on enable and reapplies the editable copy every frame,
 * also in edit mode. The context menu resets it to Unity's default.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraMatrixModifier : MonoBehaviour
{
    public Matrix4x4 cameraMatrix;
    
    private Camera cam;

    void OnEnable()
    {
        cam = GetComponent<Camera>();
        cameraMatrix = cam.projectionMatrix;
    }

    [ContextMenu("Reset camera matrix to default")]
    public void ResetCameraMatrix()
    {
        cam.ResetProjectionMatrix();
        cameraMatrix = cam.projectionMatrix;
    }

    void Update()
    {
        cam.projectionMatrix = cameraMatrix;
    }
}
