/*
 * Classifies Lean Touch gestures each update into tap, drag, long press or pinch and calls a
 * matching handler. When a finger lifts, it calls the end handler for the current type.
 */
using System.Collections.Generic;

public class LeanTouchTester : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Text debugText;
    public GestureType gestureType;

    public Lean.Touch.LeanFinger finger_1;
    public Lean.Touch.LeanFinger finger_2;

    void OnEnable() {
        Lean.Touch.LeanTouch.OnGesture += RecognizeGesture;
    }

    void OnDisable() {
        Lean.Touch.LeanTouch.OnGesture -= RecognizeGesture;
    }

    /// <summary>
    /// Any lifted finger ends the whole gesture before classification.
    /// </summary>
    void RecognizeGesture(List<Lean.Touch.LeanFinger> fingers) {
        foreach (Lean.Touch.LeanFinger finger in fingers) {
            if (finger.Up) {
                HandleGestureEnd();
                return;
            }
        }

        finger_1 = fingers[0];

        // Order matters. Two or more fingers make a pinch. A single finger younger than the tap
        // threshold is a tap. One that has moved more than 1 unit from its start is a drag.
        // Anything else is a long press.
        if (fingers.Count > 1) {
            gestureType = GestureType.Pinch;
            finger_2 = fingers[1];
            HandlePinch();
            return;
        }

        if (fingers[0].Age < Lean.Touch.LeanTouch.CurrentTapThreshold) {
            gestureType = GestureType.Tap;
            HandleTap();
            return;
        }

        if ((fingers[0].StartScreenPosition - fingers[0].ScreenPosition).magnitude > 1f) {
            gestureType = GestureType.Drag;
            HandleDrag();
            return;
        }

        gestureType = GestureType.LongPress;
        HandleLongPress();
    }

    void HandleGestureEnd() {
        switch (gestureType) {
            case GestureType.Tap:
                TapEnded();
                break;
            case GestureType.LongPress:
                LongPressEnded();
                break;
            case GestureType.Drag:
                DragEnded();
                break;
            case GestureType.Pinch:
                PinchEnded();
                break;
            case GestureType.None:
            default:
                break;
        }

        // Reset after dispatch so the next gesture starts from None.
        gestureType = GestureType.None;
    }

    void HandleTap() {
    }

    void TapEnded() {
    }

    void HandleDrag() {
    }

    void DragEnded() {
    }

    void HandleLongPress() {
    }

    void LongPressEnded() {
    }

    void HandlePinch() {
    }

    void PinchEnded() {
    }

    public enum GestureType {
        None,
        Tap,
        Drag,
        Pinch,
        LongPress,
    }
}
