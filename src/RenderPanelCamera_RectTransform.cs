/*
 * Manually renders a linked camera like RenderPanelCamera, but driven by a UI RectTransform on a
 * Canvas instead of a Renderer. Visibility is taken from the rect as seen by the main camera. The
 * offset comes from the rect's screen-space position, converted to viewport units and multiplied
 * by the canvas scale factor. The parallax term comes from the rect's screen x. Each render
 * restores the camera's local position.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenderPanelCamera_RectTransform : MonoBehaviour
{
    public Camera linkedCamera;

    [Space]
    public Color gizmoColor = new Color(1f, 0f, 1f, 0.5f);

    public float linkedCameraMovementMultiplier = 0;

    public bool alwaysRenderPanelCamera = false;

    private RectTransform _rectTransform;
    private Canvas _canvas;

    private Camera _mainCamera;
    private CameraCallbacks _cameraCallbacks;
    private bool _hasSetupCallback;

    private void Start()
    {
        _mainCamera = Camera.main;
        _rectTransform = GetComponent<RectTransform>();
        // Nearest Canvas among the parents; its scaleFactor enlarges the offset.
        _canvas = GetComponentInParent<Canvas>();
        _cameraCallbacks = CameraCallbacks.Instance;

        // Subscribes only if a linked camera is set at Start. The flag stops OnDisable from
        // removing, and OnEnable from re-adding, a handler that was never added.
        if (linkedCamera != null)
        {
            // Start follows the first OnEnable, whose flag check is still false, so the handler is
            // added once.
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
        // Unless rendering is forced, this renders only while the rect is visible from the main
        // camera.
        if (alwaysRenderPanelCamera || _rectTransform.IsVisibleFrom(_mainCamera))
        {
            Vector3 originalLinkedCamPos = linkedCamera.transform.localPosition;
            Vector3 linkedCamPos = originalLinkedCamPos;

            linkedCamPos += ApplyCenterOfRectOffsetToLinkedCamera();
            linkedCamPos += ApplyLinkedCameraMovementMultiplier();

            linkedCamera.transform.localPosition = linkedCamPos;
            linkedCamera.Render();
            // Restores the position so the shift does not accumulate across frames.
            linkedCamera.transform.localPosition = originalLinkedCamPos;
        }
    }

    private Vector3 ApplyCenterOfRectOffsetToLinkedCamera()
    {
        Rect screenSpaceRect = GetComponent<RectTransform>().ScreenSpaceRect(_canvas);

        // Rect.position is the rect's minimum corner, and no half is subtracted. The offset is
        // therefore measured from the viewport origin, in the range 0 to 1.
        Vector3 renderTransformPos = _mainCamera.ScreenToViewportPoint(screenSpaceRect.position);
        float linkedCameraViewportSize = linkedCamera.orthographicSize;

        float canvasScaleFactor = _canvas.scaleFactor;

        // Example: viewport x 0.25, aspect 1, orthographic size 5 and scale factor 2 give 0.25 ×
        // 10 × 2 = 5 units, which is negated below.
        Vector3 constructedLinkedCamPos = new Vector3(renderTransformPos.x * linkedCamera.aspect, renderTransformPos.y, 0f) * linkedCameraViewportSize * 2 * canvasScaleFactor;
        return (linkedCamera.transform.TransformPoint(constructedLinkedCamPos) - linkedCamera.transform.position) * -1;
    }

    private Vector3 ApplyLinkedCameraMovementMultiplier()
    {
        float percentageDistanceFromViewportLeftCentre = RectTransformUtility.WorldToScreenPoint(_mainCamera, _rectTransform.position).x;
        // Dividing by Screen.width turns the screen x into a 0-to-1 fraction. Halved, it keeps the
        // Lerp between m and zero.
        percentageDistanceFromViewportLeftCentre /= Screen.width;
        
        return linkedCamera.transform.right * Mathf.Lerp(linkedCameraMovementMultiplier, -linkedCameraMovementMultiplier, percentageDistanceFromViewportLeftCentre / 2f);
    }

     #region DrawGiszmos

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;

        if (linkedCamera == null) return;

        Ray ray = linkedCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * (linkedCamera.farClipPlane - linkedCamera.nearClipPlane));

        Gizmos.color = gizmoColor;

        // Components and Camera.main are fetched directly because gizmos also draw in edit mode,
        // before Start has run.
        Rect screenSpaceRect = GetComponent<RectTransform>().ScreenSpaceRect(GetComponentInParent<Canvas>());

        Vector3 renderTransformPos = Camera.main.ScreenToViewportPoint(screenSpaceRect.position);
        float linkedCameraViewportSize = linkedCamera.orthographicSize;
        bool linkedCameraIsOrtho = linkedCamera.orthographic;

        Vector3 constructedLinkedCamPos = new Vector3(renderTransformPos.x * linkedCamera.aspect, renderTransformPos.y, 0f) * linkedCameraViewportSize * 2;

        Vector3 finalCameraPos = linkedCamera.transform.position + (linkedCamera.transform.TransformPoint(constructedLinkedCamPos) - linkedCamera.transform.position) * -1;
        Gizmos.DrawSphere(finalCameraPos, 0.125f);
        Matrix4x4 originalMatrix = Gizmos.matrix;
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
