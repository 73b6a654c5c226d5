/*
 * Renders a linked camera by hand from the CameraCallbacks PreRender event whenever this object's
 * Renderer is visible or rendering is forced. Before each render, the camera is shifted by the
 * panel's offset from the main camera's viewport centre plus a sideways parallax term. Its local
 * position is restored right after Render, so the shift lasts for that one call only. Start
 * subscribes; OnDisable and OnEnable then remove and re-add the handler. Gizmos preview where the
 * shifted camera sits and what it covers.
 */
using UnityEngine;

public class RenderPanelCamera : MonoBehaviour
{
    public Camera linkedCamera;
    public Renderer panelRenderer;
    
    [Space]
    public Color gizmoColor = new Color(0f, 1f, 1f, 0.5f);

    /// <summary>
    /// Zero gives no parallax; see ApplyLinkedCameraMovementMultiplier for how it scales.
    /// </summary>
    public float linkedCameraMovementMultiplier = 0f;

    public bool alwaysRenderPanelCamera = false;

    private Camera _mainCamera;
    private CameraCallbacks _cameraCallbacks;
    private bool _hasSetupCallback;

    private void Start()
    {
        _mainCamera = Camera.main;
        _cameraCallbacks = CameraCallbacks.Instance;

        if (panelRenderer == null)
        {
            panelRenderer = GetComponent<Renderer>();
        }

        // Animations will break if we don't do this!
        if (panelRenderer is SpriteRenderer) alwaysRenderPanelCamera = true;

        // Subscribes only if a linked camera is set at Start. The flag stops OnDisable from
        // removing, and OnEnable from re-adding, a handler that was never added.
        if (linkedCamera != null)
        {
            // Start runs after the first OnEnable, which still sees the flag as false, so the
            // handler is added only once.
            _cameraCallbacks.PreRender += MaybeRenderCamera;
            _hasSetupCallback = true;
        }
    }

    private void OnEnable()
    {
        if (_hasSetupCallback)
        {
            _cameraCallbacks.PreRender += MaybeRenderCamera;
        }
    }

    private void OnDisable()
    {
        if (_hasSetupCallback)
        {
            _cameraCallbacks.PreRender -= MaybeRenderCamera;
        }
    }

    void MaybeRenderCamera()
    {
        // Renderer.isVisible is true when any camera sees the renderer.
        if (alwaysRenderPanelCamera || panelRenderer.isVisible)
        {
            Vector3 originalLinkedCamPos = linkedCamera.transform.localPosition;
            Vector3 linkedCamPos = originalLinkedCamPos;

            linkedCamPos += ApplyCenterOfTransformOffsetToLinkedCamera();
            linkedCamPos += ApplyLinkedCameraMovementMultiplier();

            linkedCamera.transform.localPosition = linkedCamPos;
            linkedCamera.Render();
            // Restoring at once stops the offset from piling up across frames.
            linkedCamera.transform.localPosition = originalLinkedCamPos;
        }
    }

    private Vector3 ApplyCenterOfTransformOffsetToLinkedCamera()
    {
        // Gives the viewport position relative to the centre, each axis from -0.5 to 0.5. Example:
        // x 0.75, aspect 1 and orthographic size 5 give 0.25 × 10 = 2.5 along the camera's local
        // x, negated to -2.5.
        Vector3 renderTransformPos = Camera.main.WorldToViewportPoint(this.transform.position) - new Vector3(0.5f,0.5f,0);
        float linkedCameraViewportSize = linkedCamera.orthographicSize;
        Vector3 constructedLinkedCamPos = new Vector3(renderTransformPos.x * linkedCamera.aspect, renderTransformPos.y, 0f) * linkedCameraViewportSize * 2;
        // TransformPoint minus position turns the local offset into a world vector. Negating it
        // moves the camera opposite to the panel.
        return (linkedCamera.transform.TransformPoint(constructedLinkedCamPos) - linkedCamera.transform.position) * -1;
    }

    private Vector3 ApplyLinkedCameraMovementMultiplier()
    {
        float percentageDistanceFromViewportLeftCentre = _mainCamera.WorldToViewportPoint(this.transform.position).x;
        
        // Lerps from m at viewport x 0 toward -m. Because x is halved, x 1 only reaches zero, and
        // x 0.5 gives m/2, for example 1 when m is 2.
        return linkedCamera.transform.right * Mathf.Lerp(linkedCameraMovementMultiplier, -linkedCameraMovementMultiplier, percentageDistanceFromViewportLeftCentre / 2);
    }

    #region DrawGiszmos

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;

        if (linkedCamera == null) return;

        Ray ray = linkedCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * (linkedCamera.farClipPlane - linkedCamera.nearClipPlane));

        Gizmos.color = gizmoColor;

        // Repeats the centring offset, using Camera.main because _mainCamera is set only in Start.
        // Here it is added to the world position, and the parallax term is left out.
        Vector3 renderTransformPos = Camera.main.WorldToViewportPoint(this.transform.position) - new Vector3(0.5f, 0.5f, 0);
        float linkedCameraViewportSize = linkedCamera.orthographicSize;
        bool linkedCameraIsOrtho = linkedCamera.orthographic;
        Vector3 constructedLinkedCamPos = new Vector3(renderTransformPos.x * linkedCamera.aspect, renderTransformPos.y, 0f) * linkedCameraViewportSize * 2;

        Vector3 finalCameraPos = linkedCamera.transform.position + (linkedCamera.transform.TransformPoint(constructedLinkedCamPos) - linkedCamera.transform.position) * -1;
        Gizmos.DrawSphere(finalCameraPos, 0.125f);
        Matrix4x4 originalMatrix = Gizmos.matrix;
        // Draws in the linked camera's rotation at the shifted spot. The matrix is put back at the
        // end, so later gizmos are unaffected.
        Gizmos.matrix = Matrix4x4.TRS(finalCameraPos, linkedCamera.transform.rotation, Vector3.one);

        if (linkedCameraIsOrtho)
        {
            // The box spans from the near to the far clip plane, centred at their midpoint.
            float depth = linkedCamera.farClipPlane - linkedCamera.nearClipPlane;
            float offset = (linkedCamera.farClipPlane + linkedCamera.nearClipPlane) * 0.5f;
            Gizmos.DrawWireCube(new Vector3(0f, 0f, offset), new Vector3(linkedCamera.orthographicSize * 2 * linkedCamera.aspect, linkedCamera.orthographicSize * 2, depth));
        }
        else
        {
            Gizmos.DrawFrustum(Vector3.zero, linkedCamera.fieldOfView, linkedCamera.farClipPlane, linkedCamera.nearClipPlane, linkedCamera.aspect);
        }

        Gizmos.matrix = originalMatrix;
    }

    #endregion
}
