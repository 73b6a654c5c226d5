/*
 * Extension helpers for placing and measuring UI RectTransforms: anchor and pivot presets, edge
 * insets, depth along local z, visibility from a camera, and bounds in screen pixels. Anchor and
 * pivot presets map each enum entry to normalized coordinates, with (0,0) at bottom-left and (1,1)
 * at top-right. The file also declares a drawing interface with a single Draw method and a
 * four-value message severity enum.
 */
using UnityEngine;

/// <summary>
/// BottomStretch and HorStretchBottom produce the same anchors in SetAnchor.
/// </summary>
public enum AnchorPresets
{
    TopLeft,
    TopCenter,
    TopRight,

    MiddleLeft,
    MiddleCenter,
    MiddleRight,

    BottomLeft,
    BottonCenter,
    BottomRight,
    BottomStretch,

    VertStretchLeft,
    VertStretchRight,
    VertStretchCenter,

    HorStretchTop,
    HorStretchMiddle,
    HorStretchBottom,

    StretchAll
}

public enum PivotPresets
{
    TopLeft,
    TopCenter,
    TopRight,

    MiddleLeft,
    MiddleCenter,
    MiddleRight,

    BottomLeft,
    BottomCenter,
    BottomRight,
}

public static class RectTransformExtensions
{
    /// <summary>
    /// Sets the anchors for the preset, then places the pivot offsetX and offsetY away from them.
    /// </summary>
    public static void SetAnchor(this RectTransform source, AnchorPresets align, int offsetX = 0, int offsetY = 0)
    {
        // Point presets set anchorMin equal to anchorMax; stretch presets differ on one axis, or
        // on both for StretchAll.
        switch (align)
        {
            case AnchorPresets.TopLeft:
                source.anchorMin = new Vector2(0, 1);
                source.anchorMax = new Vector2(0, 1);
                break;
            case AnchorPresets.TopCenter:
                source.anchorMin = new Vector2(0.5f, 1);
                source.anchorMax = new Vector2(0.5f, 1);
                break;
            case AnchorPresets.TopRight:
                source.anchorMin = new Vector2(1, 1);
                source.anchorMax = new Vector2(1, 1);
                break;
            case AnchorPresets.MiddleLeft:
                source.anchorMin = new Vector2(0, 0.5f);
                source.anchorMax = new Vector2(0, 0.5f);
                break;
            case AnchorPresets.MiddleCenter:
                source.anchorMin = new Vector2(0.5f, 0.5f);
                source.anchorMax = new Vector2(0.5f, 0.5f);
                break;
            case AnchorPresets.MiddleRight:
                source.anchorMin = new Vector2(1, 0.5f);
                source.anchorMax = new Vector2(1, 0.5f);
                break;
            case AnchorPresets.BottomLeft:
                source.anchorMin = new Vector2(0, 0);
                source.anchorMax = new Vector2(0, 0);
                break;
            case AnchorPresets.BottonCenter:
                source.anchorMin = new Vector2(0.5f, 0);
                source.anchorMax = new Vector2(0.5f, 0);
                break;
            case AnchorPresets.BottomRight:
                source.anchorMin = new Vector2(1, 0);
                source.anchorMax = new Vector2(1, 0);
                break;
            case AnchorPresets.HorStretchTop:
                source.anchorMin = new Vector2(0, 1);
                source.anchorMax = new Vector2(1, 1);
                break;
            case AnchorPresets.HorStretchMiddle:
                source.anchorMin = new Vector2(0, 0.5f);
                source.anchorMax = new Vector2(1, 0.5f);
                break;
            case AnchorPresets.HorStretchBottom:
            case AnchorPresets.BottomStretch:
                source.anchorMin = new Vector2(0, 0);
                source.anchorMax = new Vector2(1, 0);
                break;
            case AnchorPresets.VertStretchLeft:
                source.anchorMin = new Vector2(0, 0);
                source.anchorMax = new Vector2(0, 1);
                break;
            case AnchorPresets.VertStretchCenter:
                source.anchorMin = new Vector2(0.5f, 0);
                source.anchorMax = new Vector2(0.5f, 1);
                break;
            case AnchorPresets.VertStretchRight:
                source.anchorMin = new Vector2(1, 0);
                source.anchorMax = new Vector2(1, 1);
                break;
            case AnchorPresets.StretchAll:
                source.anchorMin = new Vector2(0, 0);
                source.anchorMax = new Vector2(1, 1);
                break;
        }

        // Runs for every preset, including one the switch does not match, so the position is
        // always reset to (offsetX, offsetY), or (0, 0) by default.
        source.anchoredPosition = new Vector2(offsetX, offsetY);
    }

    /// <summary>
    /// Only the pivot changes and anchoredPosition is kept, so the rect shifts around the new
    /// pivot. For example, switching from MiddleCenter to BottomLeft moves a 100×100 rect up and
    /// right by 50 units.
    /// </summary>
    public static void SetPivot(this RectTransform source, PivotPresets preset)
    {
        switch (preset)
        {
            case PivotPresets.TopLeft:
                source.pivot = new Vector2(0, 1);
                break;
            case PivotPresets.TopCenter:
                source.pivot = new Vector2(0.5f, 1);
                break;
            case PivotPresets.TopRight:
                source.pivot = new Vector2(1, 1);
                break;
            case PivotPresets.MiddleLeft:
                source.pivot = new Vector2(0, 0.5f);
                break;
            case PivotPresets.MiddleCenter:
                source.pivot = new Vector2(0.5f, 0.5f);
                break;
            case PivotPresets.MiddleRight:
                source.pivot = new Vector2(1, 0.5f);
                break;
            case PivotPresets.BottomLeft:
                source.pivot = new Vector2(0, 0);
                break;
            case PivotPresets.BottomCenter:
                source.pivot = new Vector2(0.5f, 0);
                break;
            case PivotPresets.BottomRight:
                source.pivot = new Vector2(1, 0);
                break;
        }
    }

    /// <summary>
    /// Depth is the local z position.
    /// </summary>
    public static void SetDepth(this RectTransform rt, float depth)
    {
        Vector3 localPosition = rt.localPosition;
        rt.localPosition = new Vector3(localPosition.x, localPosition.y, depth);
    }

    public static float GetDepth(this RectTransform rt)
    {
        return rt.localPosition.z;
    }

    /// <summary>
    /// Each edge is the inset from the matching anchor edge, so a positive value always moves the
    /// edge inward.
    /// </summary>
    public static void SetLeft(this RectTransform rt, float left)
    {
        // offsetMin is the bottom-left corner's offset from its anchors, so left and bottom are
        // stored as given.
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
    }

    public static float GetLeft(this RectTransform rt)
    {
        return rt.offsetMin.x;
    }

    public static void SetRight(this RectTransform rt, float right)
    {
        // offsetMax is the top-right corner's offset from its anchors, where inward is negative,
        // so right and top are negated: SetRight(10) stores -10 and GetRight then returns 10.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    public static float GetRight(this RectTransform rt)
    {
        return -rt.offsetMax.x;
    }

    public static void SetTop(this RectTransform rt, float top)
    {
        rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
    }

    public static float GetTop(this RectTransform rt)
    {
        return -rt.offsetMax.y;
    }

    public static void SetBottom(this RectTransform rt, float bottom)
    {
        rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
    }

    public static float GetBottom(this RectTransform rt)
    {
        return rt.offsetMin.y;
    }

    /// <summary>
    /// True when the rect's world corners overlap the camera's viewport, in front of the camera.
    /// A rect that covers the whole view counts as visible even with every corner outside it.
    /// </summary>
    public static bool IsVisibleFrom(this RectTransform rt, Camera camera)
    {
        // GetWorldCorners fills exactly four entries.
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        bool anyInFront = false;

        foreach (Vector3 corner in corners)
        {
            Vector3 viewportPoint = camera.WorldToViewportPoint(corner);
            // Points behind the camera have a negative viewport z. At least one corner must be in
            // front for the rect to count.
            if (viewportPoint.z > 0) anyInFront = true;
            min = Vector2.Min(min, viewportPoint);
            max = Vector2.Max(max, viewportPoint);
        }

        // Compares the corners' bounding box with the 0 to 1 viewport range, not each corner
        // separately. For example, corners with x from -0.5 to 1.5 give min.x -0.5 ≤ 1 and max.x
        // 1.5 ≥ 0, so the test passes.
        return anyInFront && max.x >= 0 && min.x <= 1 && max.y >= 0 && min.y <= 1;
    }

    /// <summary>
    /// The rect in screen pixels; position is its bottom-left corner. An overlay canvas needs no
    /// camera, other canvases use their worldCamera.
    /// </summary>
    public static Rect ScreenSpaceRect(this RectTransform rt, Canvas canvas)
    {
        // A null canvas is treated like an overlay one, with a null camera.
        Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null
            : canvas.worldCamera;

        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);

        // GetWorldCorners gives bottom-left, top-left, top-right, bottom-right.
        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);

        // Uses only corners 0 and 2, so for a rotated rect the result is not the full on-screen
        // bounds and its size can be negative.
        return new Rect(bottomLeft, topRight - bottomLeft);
    }
}

public interface IDebugDrawing
{
    void Draw();
}

public enum MessageType
{
    None,
    Info,
    Warning,
    Error,
}
