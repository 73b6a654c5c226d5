/*
 * Draws editor wire rectangles around the main camera so framing can be checked against screen
 * shapes. A red 19.5:9-by-4:3 box is drawn first, then a blue 16:9 frame and a slightly inset copy
 * of it. All of them are scaled by one shared multiplier, which by default is the camera's full
 * orthographic view height, so the 16:9 box is as tall as the camera's view. Optional toggles call
 * helpers that work out guide positions in the same camera-local units and convert them to world
 * space: thirds, golden-ratio offsets, corner pairs and edge midpoints.
 */
using UnityEngine;

public class CameraSafeAreaGizmos : MonoBehaviour
{
    /// <summary>
    /// Cached from Camera.main on the first gizmo pass, and fetched again whenever Unity reports it
    /// as null, for example after that camera is destroyed.
    /// </summary>
    private Camera _camera;

    /// <summary>
    /// When true, customMultiplier replaces the scale taken from orthographicSize, which only sizes
    /// the view of an orthographic camera.
    /// </summary>
    public bool overrideMultiplier = false;
    public float customMultiplier = 5.7f;
    
    /// <summary>
    /// Equals 2 − φ ≈ 0.382 (φ ≈ 1.618); the helpers use half of it, ≈ 0.191, as a fraction of a
    /// half-extent.
    /// </summary>
    private readonly float _goldenRatio = 2 - (1 + Mathf.Sqrt(5)) / 2;
    
    /// <summary>
    /// Width-to-height ratios used as box widths for a height of 1 before scaling; 16:9 is the
    /// reference frame that every helper measures from.
    /// </summary>
    private readonly float sixteenByNine = 1.7777778f;
    private readonly float fourThirds = 1.3333334f;
    private readonly float nineteenHalfByNine = 2.1666667f;
    
    [Space]
    [SerializeField] private bool showRuleOfThirds = false;
    [SerializeField] private Color ruleOfThirdsColor = new Color(0, 0, 1f, 1f);
    
    [Space]
    [SerializeField] private bool showGoldenRatio = false;
    [SerializeField] private Color goldenRatioColor = new Color(0, 0, 1f, 1f);
    
    [Space]
    [SerializeField] private bool showGoldenTriangles = false;
    [SerializeField] private Color goldenTrianglesColor = new Color(0, 0, 1f, 1f);
    
    [Space]
    [SerializeField] private bool showCentreOfScreen = false;
    [SerializeField] private Color centreOfScreenColor = new Color(0, 0, 1f, 1f);

    // https://gamedev.stackexchange.com/questions/182867/camera-how-do-i-draw-the-middle-of-the-screen
    private void OnDrawGizmos()
    {
        // If no camera is cached and the scene has no main camera, nothing is drawn on this pass.
        if (_camera == null)
        {
            if (Camera.main == null)
            {
                return;
            }

            _camera = Camera.main;
        }

        // orthographicSize is half the view height, so doubling it gives the full height: with
        // size 5 the multiplier is 10 and the blue box is 17.78 × 10 units.
        var multiplier = overrideMultiplier ? customMultiplier : _camera.orthographicSize * 2f;

        // to translate 
        Gizmos.matrix = _camera.transform.localToWorldMatrix;
        
        // Because Gizmos.matrix is the camera's local-to-world matrix, Vector3.zero is the camera
        // position and each box follows the camera's rotation and scale; a z size of 0 gives flat
        // rectangles in the camera's local XY plane. At multiplier 10 this red box is 21.67 ×
        // 13.33 units.
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(nineteenHalfByNine, fourThirds, 0) * multiplier);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(sixteenByNine, 1, 0) * multiplier);

        // Inset copy: width and height each shrink by 0.05 × multiplier, which is 0.025 ×
        // multiplier per side (0.25 units on each side at multiplier 10).
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(sixteenByNine - .05f, 0.95f, 0) * multiplier);
        
        if (showRuleOfThirds)
        {
            DrawRuleOfThirds(multiplier, ruleOfThirdsColor);
        }
        
        if (showGoldenRatio)
        {
            DrawGoldenRatio(multiplier, goldenRatioColor);
        }
        
        if (showGoldenTriangles)
        {
            DrawGoldenTriangles(multiplier, goldenTrianglesColor);
        }
        
        if (showCentreOfScreen)
        {
            DrawCentreOfScreen(multiplier, centreOfScreenColor);
        }
    }
    
    /// <summary>
    /// Computes world positions of the four edge midpoints of the 16:9 frame, (0, ±0.5) and
    /// (±0.889, 0) before scaling. Unlike the boxes, these points go through
    /// transform.TransformPoint rather than Gizmos.matrix.
    /// </summary>
    private void DrawCentreOfScreen(float multiplier, Color color)
    {
        // precompute offsets from centre of screen
        var oppositeHalf = sixteenByNine * .5f;
        var adjacentHalf= 1f * .5f;
        
        _ = _camera.transform.TransformPoint(new Vector3(0, adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(0, -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 0, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf, 0, 0) * multiplier);
        
    }
    
    /// <summary>
    /// Computes two groups of four points. First, x = ±0.889 × 0.191 ≈ ±0.170 paired with the top
    /// and bottom edges at y = ±0.5. Second, y = ±0.5 × 0.191 ≈ ±0.095 paired with the left and
    /// right edges at x = ±0.889. At multiplier 10 these offsets are about 1.70 and 0.95 units.
    /// </summary>
    private void DrawGoldenRatio(float multiplier, Color color)
    {
        // precompute offsets from centre of screen
        var oppositeHalf = sixteenByNine * .5f;
        var adjacentHalf = 1f * .5f;
        
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf * (_goldenRatio / 2), 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf * (_goldenRatio / 2),
            -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf * (_goldenRatio / 2), 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf * (_goldenRatio / 2), 
            -adjacentHalf, 0) * multiplier);
        
        
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 
            adjacentHalf * (_goldenRatio / 2), 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf, 
            adjacentHalf * (_goldenRatio / 2), 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 
            -adjacentHalf * (_goldenRatio / 2), 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf, 
            -adjacentHalf * (_goldenRatio / 2), 0) * multiplier);
    }
    
    /// <summary>
    /// Computes three groups of four points. On the right, (0.170, +0.5) is paired with (0.889,
    /// −0.5) and (0.889, +0.5) with (0.170, −0.5). The next group mirrors this to negative x, and
    /// the last holds the four frame corners ordered as the two diagonals.
    /// </summary>
    private void DrawGoldenTriangles(float multiplier, Color color)
    {
        // precompute offsets from centre of screen
        var oppositeHalf = sixteenByNine * .5f;
        var adjacentHalf = 1 * .5f;
                          
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf * (_goldenRatio / 2), 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf,
            -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf * (_goldenRatio / 2), 
            -adjacentHalf, 0) * multiplier);
        
        
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf * (_goldenRatio / 2) , 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf,
            -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf, 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf * (_goldenRatio / 2), 
            -adjacentHalf, 0) * multiplier);

        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 
            adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf,
            -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(oppositeHalf, 
            -adjacentHalf, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(-oppositeHalf, 
            adjacentHalf, 0) * multiplier);
    }
    
    /// <summary>
    /// A third of the height is 1/3, so the divisions sit ±1/6 from centre; horizontally the offset
    /// is 16/9 × 1/6 ≈ ±0.296. Each x offset is paired with the top and bottom edges (y = ±0.5),
    /// and each y offset (±0.167) with the left and right edges (x = ±0.889).
    /// </summary>
    private void DrawRuleOfThirds(float multiplier, Color color)
    {
        var thirdOfScreen = 1f / 3f;
        
        // At multiplier 10 this point is (−2.96, −5) in camera-local units before TransformPoint.
        _ = _camera.transform.TransformPoint(new Vector3(
            sixteenByNine * (thirdOfScreen * -1 * 0.5f), -.5f, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(
            sixteenByNine * (thirdOfScreen * -1 * 0.5f), .5f, 0) * multiplier);
        
        _ = _camera.transform.TransformPoint(new Vector3(
            sixteenByNine * (thirdOfScreen * 0.5f), -.5f, 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(
            sixteenByNine * (thirdOfScreen * 0.5f), .5f, 0) * multiplier);
        
        _ = _camera.transform.TransformPoint(new Vector3(sixteenByNine * .5f, 
            (thirdOfScreen * 0.5f), 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(sixteenByNine * -.5f, 
            (thirdOfScreen * 0.5f), 0) * multiplier);
        
        _ = _camera.transform.TransformPoint(new Vector3(sixteenByNine * .5f, 
            (thirdOfScreen * -1 * 0.5f), 0) * multiplier);
        _ = _camera.transform.TransformPoint(new Vector3(sixteenByNine * -.5f, 
            (thirdOfScreen * -1 * 0.5f), 0) * multiplier);
    }
}
