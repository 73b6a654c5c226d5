using UnityEngine;

public class InteractableTextWindow : MonoBehaviour {
    public RectTransform rectTransform;
    public RevealText revealText;

    public RectTransform textWindowFrame;

    [Space]
    public CanvasGroup canvasGroup;
    public int cornerOffset = 100;

    [HideInInspector] public InteractableInterfaceSystem.InteractableInterfaceElement interactableInterfaceElement;

    public void SetWindowVisibility(bool visible) {
        interactableInterfaceElement.SetWindowVisibility(visible);
    }

    /// <summary>
    /// leftSide true anchors to the right edge and topSide true to the bottom edge, matching the
    /// right and bottom flags FindBestCornerForWindow returns.
    /// </summary>
    public void SetWindowCorner(bool leftSide, bool topSide) {
        if (leftSide) {
            if (topSide) { // Bottom Right
                textWindowFrame.SetPivot(PivotPresets.BottomRight);
                // Offsets point inward. With cornerOffset 100, the frame sits 100 units in from
                // both edges.
                textWindowFrame.SetAnchor(AnchorPresets.BottomRight, -cornerOffset, cornerOffset);
            }
            else {
                // Top Right
                textWindowFrame.SetPivot(PivotPresets.TopRight);
                textWindowFrame.SetAnchor(AnchorPresets.TopRight, -cornerOffset, -cornerOffset);
            }
        }
        else {
            if (topSide) { // Bottom Left
                textWindowFrame.SetPivot(PivotPresets.BottomLeft);
                textWindowFrame.SetAnchor(AnchorPresets.BottomLeft, cornerOffset, cornerOffset);
            }
            else {
                // Top Left
                textWindowFrame.SetPivot(PivotPresets.TopLeft);
                textWindowFrame.SetAnchor(AnchorPresets.TopLeft, cornerOffset, -cornerOffset);
            }
        }

        // Applies the new anchors at once, since this runs while canvases are about to render.
        textWindowFrame.ForceUpdateRectTransforms();
    }
}
