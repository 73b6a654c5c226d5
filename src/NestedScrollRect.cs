using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ScrollRect that passes drags along an axis it does not scroll to its parent's handlers. It needs
/// a parent transform.
/// </summary>
public class NestedScrollRect : ScrollRect {
    private bool routeToParent = false;

    public override void OnInitializePotentialDrag(PointerEventData eventData) {
        // The parent is initialized as well, so it is ready if the drag is routed to it.
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.initializePotentialDrag);
        base.OnInitializePotentialDrag(eventData);
    }

    // Handled by OnBeginDrag and OnEndDrag
    public override void OnDrag(PointerEventData eventData) {
        if(routeToParent) {
            // Handle the `OnDrag` event globally for the parent object, and all of its hierarchy
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
        } else {
            base.OnDrag(eventData);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData) {
        // The route is chosen once, from the first drag delta. A sideways drag on a non-horizontal
        // rect, or an up/down drag on a non-vertical rect, goes to the parent. Equal x and y stay
        // here.
        if (!horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) {
            routeToParent = true;
        }
        else if (!vertical && Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y)) {
            routeToParent = true;
        }
        else {
            routeToParent = false;
        }

        if(routeToParent) {
            // Handle the `OnBeginDrag` event globally for the parent object, and all of its hierarchy - this way we can propogate the drag call upwards.
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        } else {
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData) {
        if(routeToParent) {
            // Handle the `OnEndDrag` event globally for the parent object, and all of its hierarchy - this way we can propogate the drag call upwards.
            ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
        } else {
            base.OnEndDrag(eventData);
        }
        // Reset after every drag, so the next drag chooses its route again.
        routeToParent = false;
    }
}
