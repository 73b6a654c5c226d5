/*
 * Copies the main camera's settings onto this object's camera at the point in the frame that
 * matchCamera picks. Each match saves this camera's transform, clear flags, culling mask, depth
 * and target texture, then runs Camera.CopyFrom. It always restores the target texture, and
 * restores the other saved values only when the matching ignore flag is set. With
 * planarReflection, the camera is mirrored below the y = 0 plane instead. The background colour
 * can be forced to a colour taken from colorChannelToUse.
 */
using static PostProcessing;
using UnityEngine;

public class MatchMainCamera : MonoBehaviour {
    public enum WhenToMatchCamera {
        AtStart,
        OnAwake,
        OnUpdate,
        OnFixedUpdate,
        OnLateUpdate
    }

    private Camera _mainCamera;
    private Camera _thisCamera;
    /// <summary>
    /// Only the one Unity callback that matches this value calls DoMatch.
    /// </summary>
    public WhenToMatchCamera matchCamera = WhenToMatchCamera.AtStart;
    public bool overrideCameraBackgroundColor = false;
    public ColorChannel colorChannelToUse;

    public bool ignoreMainCameraCullingMask = false;
    public bool ignoreMainCameraDepth = false;
    public bool ignoreMainCameraClearFlags = false;
    public bool ignoreMainCameraTransform = false;

    public bool planarReflection = false;
    public float planarReflectionYOffset = 0;

    private void Awake() {
        if (matchCamera == WhenToMatchCamera.OnAwake) {
            DoMatch();
        }
    }

    private void Start() {
        if (matchCamera == WhenToMatchCamera.AtStart) {
            DoMatch();
        }
    }

    private void Update() {
        if (matchCamera == WhenToMatchCamera.OnUpdate) {
            DoMatch();
        }
    }

    private void FixedUpdate() {
        if (matchCamera == WhenToMatchCamera.OnFixedUpdate) {
            DoMatch();
        }
    }

    private void LateUpdate() {
        if (matchCamera == WhenToMatchCamera.OnLateUpdate) {
            DoMatch();
        }
    }

    private void DoMatch() {
        // Both cameras are looked up on the first match and then cached.
        if (_mainCamera == null) {
            _mainCamera = Camera.main;
        }
        if (_thisCamera == null) {
            _thisCamera = GetComponent<Camera>();
        }
        
        Transform thisTransform = _thisCamera.transform;
        Vector3 position = thisTransform.position;
        Quaternion rotation = thisTransform.rotation;
        
        var cameraClearFlags = _thisCamera.clearFlags;
        var cullingMask = _thisCamera.cullingMask;
        var depth = _thisCamera.depth;
        RenderTexture targetTexture = _thisCamera.targetTexture;

        _thisCamera.CopyFrom(_mainCamera);
        // Restored right after CopyFrom so that this camera keeps its own render target.
        _thisCamera.targetTexture = targetTexture;

        if (ignoreMainCameraTransform) {
            _thisCamera.transform.SetPositionAndRotation(position, rotation);
        }
        else {
            if (planarReflection && _mainCamera != null) {
                // Reflecting about the up normal negates y. A main camera at (3, 5, 2) with offset
                // 1 puts this one at (3, -6, 2), and a forward that tilts down becomes one that
                // tilts up.
                _thisCamera.transform.forward = Vector3.Reflect(_mainCamera.transform.forward, Vector3.up);
                _thisCamera.transform.position = Vector3.Reflect(_mainCamera.transform.position + Vector3.up * planarReflectionYOffset, Vector3.up);
            }
        }

        if (overrideCameraBackgroundColor) {
            // Cyan, Magenta and Yellow map to Unity's fixed colours; any other channel takes its
            // colour from GetColorChannel.
            switch (colorChannelToUse) {
                case ColorChannel.Cyan:
                    _thisCamera.backgroundColor = Color.cyan;
                    break;
                case ColorChannel.Magenta:
                    _thisCamera.backgroundColor = Color.magenta;
                    break;
                case ColorChannel.Yellow:
                    _thisCamera.backgroundColor = Color.yellow;
                    break;
                default:
                    _thisCamera.backgroundColor = colorChannelToUse.GetColorChannel();
                    break;
            }
        }

        if (ignoreMainCameraDepth) {
            _thisCamera.depth = depth;
        }

        if (ignoreMainCameraClearFlags) {
            _thisCamera.clearFlags = cameraClearFlags;
        }

        if (ignoreMainCameraCullingMask) {
            _thisCamera.cullingMask = cullingMask;
        }
    }
}
