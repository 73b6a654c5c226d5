/*
 * Holds one dialogue window's references and places its frame in a chosen screen corner.
 * Visibility requests go through the shared interface element so that element's cached state stays
 * current, and the interface system calls SetWindowCorner on each pre-render pass while the window
 * is visible.
 */
using UnityEngine;

public class InteractableTextWindow : MonoBehaviour {
    public RectTransform rectTransform;
    public RevealText revealText;

    public RectTransform textWindowFrame;

    [Space]
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Inset from the chosen corner; the signs are flipped per corner so it always points inward,
    /// e.g. top right with 100 gives (-100, -100).
    /// </summary>
    public int cornerOffset = 100;

    [HideInInspector] public InteractableInterfaceSystem.InteractableInterfaceElement interactableInterfaceElement;

    public void SetWindowVisibility(bool visible) {
        interactableInterfaceElement.SetWindowVisibility(visible);
    }

    /// <summary>
    /// right and bottom match the flags FindBestCornerForWindow returns.
    /// </summary>
    public void SetWindowCorner(bool right, bool bottom) {
        // Pivot and anchor are set to the same corner, so the frame's corner sits at the inset
        // point and the frame extends inward from that screen corner.
        if (right) {
            if (bottom) { // Bottom Right
                textWindowFrame.SetPivot(PivotPresets.BottomRight);
                textWindowFrame.SetAnchor(AnchorPresets.BottomRight, -cornerOffset, cornerOffset);
            }
            else {
                // Top Right
                textWindowFrame.SetPivot(PivotPresets.TopRight);
                textWindowFrame.SetAnchor(AnchorPresets.TopRight, -cornerOffset, -cornerOffset);
            }
        }
        else {
            if (bottom) { // Bottom Left
                textWindowFrame.SetPivot(PivotPresets.BottomLeft);
                textWindowFrame.SetAnchor(AnchorPresets.BottomLeft, cornerOffset, cornerOffset);
            }
            else {
                // Top Left
                textWindowFrame.SetPivot(PivotPresets.TopLeft);
                textWindowFrame.SetAnchor(AnchorPresets.TopLeft, cornerOffset, -cornerOffset);
            }
        }

        // Rect transforms are recalculated now, so the new corner takes effect in the current
        // pass.
        textWindowFrame.ForceUpdateRectTransforms();
    }
}
