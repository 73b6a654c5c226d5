using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Unity's interaction with UI elements is quite unreliable with gamepad input, usually buttons will not
/// have their OnSelect event called when highlighting a different button unless you do this manually, instead
/// typically highlight events are only called when you use a mouse. To work around this, this script will lerp
/// the button scroll rect to display units at the canonical resolutions. It also handles some edge cases where
/// the last button isn't fully visible, etc.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectAutoScroll : MonoBehaviour {
    public enum ElementType {
        Button,
        Toggle
    }

    public ElementType elementType;
    [SerializeField] private float _lerpTime;
    public List<GameObject> _elements = new List<GameObject>();
    private ScrollRect _scrollRect;

    public void Start() {
        _scrollRect = GetComponent<ScrollRect>();

        // Elements are collected once, in hierarchy order, and appended to any entries already set
        // in the inspector.
        if (elementType == ElementType.Toggle) {
            foreach (var element in GetComponentsInChildren<Toggle>())
                _elements.Add(element.gameObject);
        }
        else {
            foreach (var element in GetComponentsInChildren<Button>())
                _elements.Add(element.gameObject);
        }
    }

    public void Update() {
        // Only acts for the "Gamepad" control scheme and when the selection is one of the tracked
        // elements.
        if (InputManager.Instance.playerInput.currentControlScheme != "Gamepad" || EventSystem.current == null ||
            _elements.Count < 1) return;

        var currentButton = _elements.FirstOrDefault(element => element == EventSystem.current.currentSelectedGameObject);
        if (currentButton == null) return;

        var currentElementIndex = _elements.IndexOf(currentButton);
        // Index 0 maps to 1 (top) and the last index to 0 (bottom). With 5 elements, index 1 gives
        // 0.75. A single element stays at the top.
        float elementIndexAsPercentage = _elements.Count > 1 ? 1f - currentElementIndex / (float) (_elements.Count - 1) : 1f;

        // Mathf.Lerp clamps its factor, so a _lerpTime of 0 snaps straight to the target.
        _scrollRect.verticalNormalizedPosition =
            Mathf.Lerp(_scrollRect.verticalNormalizedPosition, elementIndexAsPercentage,
                Time.deltaTime / _lerpTime);
    }
}
