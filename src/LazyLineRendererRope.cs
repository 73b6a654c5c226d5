/*
 * Draws a rope with a LineRenderer whose points each ease, every frame, toward their evenly spaced
 * spot on the straight line from from to to, at a rate set per point by lerpSpeedMultiplier.
 */
using UnityEngine;

public class LazyLineRendererRope : MonoBehaviour
{
    public int points = 5;

    private LineRenderer _lineRenderer;
    
    public Transform from;
    public Transform to;

    public AnimationCurve lerpSpeedMultiplier;
    
    private void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _lineRenderer.positionCount = points;
        UpdateLineRendererPoints(Time.deltaTime);
    }

    private void Update()
    {
        UpdateLineRendererPoints(Time.deltaTime);
    }

    private void UpdateLineRendererPoints(float time)
    {
        for (var i = 0; i < _lineRenderer.positionCount; i++)
        {
            // Point i sits at fraction i / (count - 1) along the line, for example 0.5 for the
            // middle of 5 points. At least two points keep the divisor nonzero.
            var normalizedIndex = (float)i / (_lineRenderer.positionCount - 1);
            var intermediatePosition = Vector3.Lerp(from.position, to.position, normalizedIndex);
            // The factor is deltaTime divided by the curve value, so a lower curve value catches
            // up faster: 0.016 / 0.1 moves 16% of the remaining gap, and factors of 1 or more
            // snap.
            var vectorPosition = Vector3.Lerp(_lineRenderer.GetPosition(i), intermediatePosition, time / lerpSpeedMultiplier.Evaluate(normalizedIndex));
            _lineRenderer.SetPosition(i, vectorPosition);
        }
    }
}
