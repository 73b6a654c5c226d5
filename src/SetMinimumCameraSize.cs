/*
 * Fits the camera to the screen's aspect ratio, shortly after start or from the context menu. An
 * orthographic camera has its size raised until the view is at least minimumWidth by
 * minimumHeight. A perspective camera instead has a chosen transform moved to its starting local
 * position plus the offset of the listed aspect ratio nearest the current one. Afterwards the
 * TileManager, if present, refreshes its tiles. Gizmos mark the corners of the minimum area on the
 * ground plane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class SetMinimumCameraSize : MonoBehaviour {
    [Range(1f, 16f)]
    public float minimumWidth;
    [Range(1f, 16f)]
    public float minimumHeight;
    [FormerlySerializedAs("camera")] public Camera cam;

    public enum PerspectiveCameraTransformToUpdate {
        CameraTransform,
        ThisTransform,
        ParentTransform
    }

    public PerspectiveCameraTransformToUpdate perspectiveCameraPerspectiveCameraTransformToUpdate =
        PerspectiveCameraTransformToUpdate.ParentTransform;
    
    public List<AspectRatioOffset> aspectRatioOffsets;

    [Serializable]
    public class AspectRatioOffset {
        public string name;
        [Space]
        [Range(0.1f, 3f)]
        public float aspectRatio;
        public Vector3 offset;
    }
    
    private AspectRatioOffset _closestAspectRatioOffset;
    private Vector3 _initialOffset;

    private IEnumerator Start() {
        //Guarantee that this happens only after Awake() in managers has been called
        yield return new WaitForSeconds(0.05f);

        // The starting local position is captured once, so repeated UpdateCamera calls add the
        // offset to it rather than stacking offsets.
        _initialOffset = perspectiveCameraPerspectiveCameraTransformToUpdate switch {
            PerspectiveCameraTransformToUpdate.CameraTransform => cam.transform.localPosition,
            PerspectiveCameraTransformToUpdate.ThisTransform => transform.localPosition,
            PerspectiveCameraTransformToUpdate.ParentTransform => transform.parent.localPosition,
            _ => transform.parent.localPosition
        };

        UpdateCamera();
    }

    [ContextMenu("Update Camera")]
    private void UpdateCamera() {
        if (cam.orthographic) {
            HandleOrthographicCamera();
        } else {
            HandlePerspectiveCamera();
        }

        if (TileManager.Instance != null) {
            TileManager.Instance.RefreshTiles(true);
        }
    }

    private void HandleOrthographicCamera() {
        //Current ratio in this particular camera setup, with a certain width and height
        float ratio = cam.aspect;
        float currentOrthographicSize = cam.orthographicSize;
        // Aspect times orthographicSize is the half-width, as orthographicSize is the half-height,
        // so both minimums act as half-extents in world units.
        float currentWidth = ratio * currentOrthographicSize;

        float aspectRatioRelativeToMinimumWidth = minimumWidth / currentWidth;

        //If current width is too small, change orthographic size to match with or surpass required width
        if (minimumWidth > currentWidth) {
            // For example, aspect 0.5, size 5 and minimumWidth 4 give a current width of 2.5 and a
            // factor of 1.6. The size becomes 8, whose half-width is 4.
            currentOrthographicSize *= aspectRatioRelativeToMinimumWidth;
        }

        // Runs on the possibly enlarged size, so the result meets both minimums; the size is never
        // reduced.
        if (minimumHeight > currentOrthographicSize) {
            currentOrthographicSize = minimumHeight;
        }
        
        cam.orthographicSize = currentOrthographicSize;
    }

    private void HandlePerspectiveCamera() {
        float ratio = cam.aspect;

        // Needs at least one entry. Because the comparison is strict, ties keep the earlier entry.
        AspectRatioOffset closest = aspectRatioOffsets[0];

        for (int i = 1; i < aspectRatioOffsets.Count; i++) {
            AspectRatioOffset offset = aspectRatioOffsets[i];
            // With aspect 1.78 and entries 1.33 and 1.6, the distances are 0.45 and 0.18, so 1.6
            // is chosen.
            if (Mathf.Abs(offset.aspectRatio - ratio) < Mathf.Abs(closest.aspectRatio - ratio)) {
                closest = offset;
            }
        }
        
        switch (perspectiveCameraPerspectiveCameraTransformToUpdate) {
            case PerspectiveCameraTransformToUpdate.CameraTransform:
                cam.transform.localPosition = _initialOffset + closest.offset;
                return;
            case PerspectiveCameraTransformToUpdate.ThisTransform:
                transform.localPosition = _initialOffset + closest.offset;
                return;
            case PerspectiveCameraTransformToUpdate.ParentTransform:
            default:
                transform.parent.localPosition = _initialOffset + closest.offset;
                return;
        }
    }

    private void OnDrawGizmosSelected() {
        Plane p = new Plane(Vector3.up, Vector3.zero);
        if (cam.orthographic) {
            float ratio = cam.aspect;
            // Doubled to the full view height, so dividing a half-extent by it gives the viewport
            // fraction measured from the centre.
            float currentOrthographicSize = cam.orthographicSize * 2f;

            Vector2 worldMinimumScreenspaceCoordinates =
                new Vector2(minimumWidth / ratio / currentOrthographicSize, minimumHeight / currentOrthographicSize);

            // Rays through the centre plus or minus that fraction, in the four sign combinations,
            // meet the y = 0 plane at the minimum area's corners.
            Ray r0 = cam.ViewportPointToRay(Vector2.one / 2f + worldMinimumScreenspaceCoordinates);
            p.Raycast(r0, out float d0);
            Gizmos.DrawSphere(r0.GetPoint(d0), 0.5f);

            r0 = cam.ViewportPointToRay(Vector2.one / 2f + worldMinimumScreenspaceCoordinates * new Vector2(-1, 1));
            p.Raycast(r0, out d0);
            Gizmos.DrawSphere(r0.GetPoint(d0), 0.5f);

            r0 = cam.ViewportPointToRay(Vector2.one / 2f + worldMinimumScreenspaceCoordinates * new Vector2(-1, -1));
            p.Raycast(r0, out d0);
            Gizmos.DrawSphere(r0.GetPoint(d0), 0.5f);

            r0 = cam.ViewportPointToRay(Vector2.one / 2f + worldMinimumScreenspaceCoordinates * new Vector2(1, -1));
            p.Raycast(r0, out d0);
            Gizmos.DrawSphere(r0.GetPoint(d0), 0.5f);
        }
    }
}
