/*
 * Passes the object's smoothed movement direction and its scale to a compression material each
 * frame. The direction comes from the position change since the last frame, eased toward by
 * Time.deltaTime / lerpTime. Its y component is overwritten with compressionStrength.
 */
using UnityEngine;

public class DrawTileToCompressionTexture : MonoBehaviour
{
    public Renderer compressionRenderer;

    [Range(0f, 1f)]
    public float lerpTime = 0.01f;
    
    [Range(-1f, 1f)]
    public float compressionStrength = 1f;
    /// <summary>
    /// A 666 vector marks that no position has been recorded yet. The first frame therefore sees
    /// zero movement.
    /// </summary>
    private Vector3 _prevPosition = Vector3.one * 666f;
    private Vector3 _prevDirection = Vector3.zero;

    private void Update()
    {
        if (compressionRenderer == null)
            return;
        
        var position = transform.position;
        if (_prevPosition == Vector3.one * 666f)
            _prevPosition = position;
        
        // Find if we are moving, and the direction
        var direction = (position - _prevPosition).normalized;

        // The blend factor is clamped to 1, so with lerpTime 0.01 at 60 fps (about 1.67) the
        // direction snaps at once.
        var lerpedDirection = Vector3.Lerp(_prevDirection, direction, Time.deltaTime / lerpTime);
        lerpedDirection.y = compressionStrength; // Strength of the compression this makes
        
        // Because y holds the strength, this is skipped only when the strength is 0 and there is
        // no movement.
        if (lerpedDirection.magnitude > 0f)
        {
            compressionRenderer.material.SetVector("_Direction", lerpedDirection);
            compressionRenderer.material.SetFloat("_Scale", transform.localScale.magnitude);
        }

        _prevDirection = lerpedDirection;
        _prevPosition = position;
    }
}
