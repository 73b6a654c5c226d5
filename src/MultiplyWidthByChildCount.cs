/*
 * Sets this RectTransform's width so that every child fits at the width of rectWidthToMultiply.
 * When a HorizontalLayoutGroup is on the same object, its spacing and horizontal padding are
 * counted too. The width is updated shortly after enabling, whenever the children change, and from
 * the context menu, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MultiplyWidthByChildCount : MonoBehaviour {
    public RectTransform rectWidthToMultiply;
    private HorizontalLayoutGroup _horizontalLayoutGroup;
    
    private void OnEnable() {
        Invoke(nameof(UpdateWidth), 0.1f);
    }

    private void OnTransformChildrenChanged() {
        UpdateWidth();
    }

    [ContextMenu("Manually Update Width")]
    public void UpdateWidth() {
        if (rectWidthToMultiply == null) {
            return;
        }

        // The result is n*(w + spacing) - spacing + padding. For w=100, spacing 10, padding 20
        // and 3 children: 110*3 - 10 + 20 = 340.
        float width = rectWidthToMultiply.rect.width;

        _horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
        if (_horizontalLayoutGroup != null) {
            width += _horizontalLayoutGroup.spacing;
        }

        // With no children the width becomes 0, or padding minus spacing when a layout group is
        // present.
        width *= transform.childCount;

        if (_horizontalLayoutGroup != null) {
            width -= _horizontalLayoutGroup.spacing;
            width += _horizontalLayoutGroup.padding.horizontal;
        }
        
        var rectTrans = GetComponent<RectTransform>();
        rectTrans.sizeDelta = new Vector2(width, rectTrans.sizeDelta.y);
    }
}
