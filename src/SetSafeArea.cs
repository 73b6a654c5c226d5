/*
 * Fits this UI RectTransform's anchors to the screen safe area on both axes, one axis, or none,
 * once in Awake. ApplySafeArea replaces any ignored axis with the full screen span, then divides
 * pixel coordinates by the screen size to get anchors.
 */
using UnityEngine;

public class SetSafeArea : MonoBehaviour {
    public enum ConformAxisToSafeArea {
        ConformBothAxes,
        ConformNone,
        ConformXOnly,
        ConformYOnly
    }

    public ConformAxisToSafeArea conformAxisToSafeArea;
    private RectTransform _panel;

    /// <summary>
    /// Starts as an empty rect, so the first Refresh applies unless the safe area is itself empty.
    /// </summary>
    Rect _lastSafeArea = new Rect(0,0,0,0);

    private void Awake() {
        // ConformNone leaves the anchors as authored, and _panel stays unset.
        if (conformAxisToSafeArea == ConformAxisToSafeArea.ConformNone) {
            return;
        }
        
        _panel = GetComponent<RectTransform>();
        Refresh();

    }
	
    void Refresh() {
        Rect safeArea = GetSafeArea();

        if (safeArea != _lastSafeArea) {
            ApplySafeArea(safeArea);
        }
    }

    Rect GetSafeArea() {
        return Screen.safeArea;
    }

    void ApplySafeArea(Rect rect) {
        _lastSafeArea = rect;

        if (conformAxisToSafeArea == ConformAxisToSafeArea.ConformXOnly) {
            // ConformXOnly keeps the safe horizontal range but spans the full screen height.
            rect.y = 0;
            rect.height = Screen.height;
        } else if (conformAxisToSafeArea == ConformAxisToSafeArea.ConformYOnly) {
            rect.x = 0;
            rect.width = Screen.width;
        }
        
        //Convert safe area rectangle from absolute pixels to normalised anchor coordinates
        Vector2 anchorMin = rect.position;
        Vector2 anchorMax = rect.position + rect.size;
        // For example, a safe x range of 44 to 1980 on a screen 2024 wide gives anchors of about
        // 0.0217 and 0.978.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
        _panel.anchorMin = anchorMin;
        _panel.anchorMax = anchorMax;
    }
}
