/*
 * Zooms every camera in the scene toward one target by a shared zoomAmount between 0 and 1. About
 * one second after Start, it records each camera's starting orthographic size and the world point
 * at its screen centre. From then on, Update turns the target into a viewport position for each
 * camera, converts it to a world point, and blends both orthographic size and position from their
 * starting values by zoomAmount. Cameras on the "Reflection Only" layer get their viewport height
 * flipped, so the same target is followed in the mirrored view.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoomManager : MonoBehaviour
{
    private class CameraObject
    {
        public readonly Camera cam;
        public readonly float startOrthographicSize;
        public readonly Vector3 startPosition;
        public Vector3 positionToZoomTo;

        public bool isInverted;

        public CameraObject(Camera camera, float orthographicSize, Vector3 position)
        {
            cam = camera;
            startOrthographicSize = orthographicSize;
            startPosition = position;
        }
    }

    public static ZoomManager instance;

    public TargetType targetType;

    /// <summary>
    /// At zoomAmount 1, each view is maxZoomValue times narrower than at its start.
    /// </summary>
    [Range(0.75f, 5f)] public float maxZoomValue = 3f;
    [Range(0f, 1f)] public float zoomAmount;

    [Space] public Vector2 screenPosition;
    public Vector3 worldPosition;
    public Transform targetTransform;

    private readonly List<CameraObject> _cameras = new List<CameraObject>();

    private void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("There is another instance of ZoomManager, this can cause errors.");
            return;
        }

        instance = this;
    }

    private void Start()
    {
        // Until FindCameras runs the list is empty, so UpdateZoom does nothing; cameras added
        // after that call are not zoomed.
        Invoke(nameof(FindCameras), 1f);
    }

    private void FindCameras()
    {
        _cameras.Clear();
        
        foreach (var cam in FindObjectsOfType<Camera>())
        {
            //Find the screen point of the camera in world space
            var screenPointInWorldSpace = cam.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));

            // The screen centre at depth 0 lies on the camera's own plane; the position lerp
            // returns to this point at zoomAmount 0.
            var camObject = new CameraObject(cam, cam.orthographicSize, screenPointInWorldSpace);

            if (cam.gameObject.layer == LayerMask.NameToLayer("Reflection Only"))
            {
                camObject.isInverted = true;
            }

            camObject.positionToZoomTo = camObject.startPosition;
            
            _cameras.Add(camObject);
        }
    }

    private void Update()
    {
        UpdateZoom();
    }

    private void UpdateZoom()
    {
        foreach (var cameraObject in _cameras) //For every camera
        {
            //What position our camera will zoom into
            InitializePositionToZoomTo(cameraObject);

            //Set the orthographicSize to be the startOrthoSize/maxZoom, lerped by our zoomAmount
            SetOrthoSize(cameraObject);

            //Set the position of our camera who also zoom in based on the zoomAmount
            SetCameraPosition(cameraObject);
        }
    }

    private Vector2 GetTargetScreenPosition(CameraObject cameraObject)
    {
        var targetScreenPosition = Vector2.zero;

        switch (targetType)
        {
            case TargetType.Transform:
                // With no target transform, the Transform mode falls back to screenPosition.
                if (targetTransform != null)
                {
                    // WorldToViewportPoint returns a Vector3; assigning it to a Vector2 drops the
                    // depth.
                    targetScreenPosition = cameraObject.cam.WorldToViewportPoint(targetTransform.position);
                }
                else
                {
                    targetScreenPosition = screenPosition;
                }

                break;
            case TargetType.ScreenPosition:
                // screenPosition is read as a viewport coordinate, 0..1 on each axis, since the
                // result goes to ViewportToWorldPoint.
                targetScreenPosition = screenPosition;
                break;
            case TargetType.WorldCoords:
                targetScreenPosition = cameraObject.cam.WorldToViewportPoint(worldPosition);
                break;
        }

        return targetScreenPosition;
    }

    private void InitializePositionToZoomTo(CameraObject cameraObject)
    {
        var targetScreenPosition = GetTargetScreenPosition(cameraObject);

        //This allows us to have an object in a reflection that is zoomed-in
        if (cameraObject.isInverted) targetScreenPosition.y = 1f - targetScreenPosition.y;

        // The Vector2 becomes a viewport point with depth 0, so the target lies on the camera's
        // plane.
        var newTargetPosition = cameraObject.cam.ViewportToWorldPoint(targetScreenPosition);

        cameraObject.positionToZoomTo = newTargetPosition;
    }

    private void SetOrthoSize(CameraObject cameraObject)
    {
        //Lerp our orthographic size towards the start size / maxZoomValue
        var orthoSize = Mathf.Lerp(
            cameraObject.startOrthographicSize,
            cameraObject.startOrthographicSize / maxZoomValue,
            zoomAmount);

        // Example: start size 6, maxZoomValue 3 and zoomAmount 0.5 give Lerp(6, 2, 0.5) = 4.
        cameraObject.cam.orthographicSize = orthoSize;
    }

    private void SetCameraPosition(CameraObject cameraObject)
    {
        //Lerp our camera position towards the position we want to zoom to
        var camPosition = Vector3.Lerp(
            cameraObject.startPosition,
            cameraObject.positionToZoomTo,
            zoomAmount);
        
        // Size and position share zoomAmount, so both reach their targets together and return to
        // the recorded start at 0.
        cameraObject.cam.transform.position = camPosition;
    }

    private void OnDrawGizmos()
    {
        if (_cameras.Count <= 0)
        {
            return;
        }

        Gizmos.color = Color.red;

        foreach (var cameraObject in _cameras)
        {
            Gizmos.DrawSphere(cameraObject.startPosition, .125f);
            Gizmos.DrawLine(cameraObject.startPosition, cameraObject.positionToZoomTo);
            Gizmos.DrawSphere(cameraObject.positionToZoomTo, .25f);
        }
    }

    public enum TargetType { Transform, ScreenPosition, WorldCoords }
}
