/*
 * Connects Unity Input System actions to the active InteractionManager, sorting pointer and
 * gamepad input into taps, drags and tile-selector movement. Awake caches three actions from
 * PlayerInput and subscribes to them and to InputSystem.onAfterUpdate. The action callbacks mostly
 * record state: movement delta, cursor position, whether a press is underway, and gesture type.
 * UpdateMotion, run after each input update, acts on that state. A press marks interacting; while
 * pressed, movement past the drag threshold enters the movement state and marks a drag; ending a
 * drag hands the last delta to the momentum state. When interaction is disallowed, a drag still
 * moving is pushed into momentum.
 */
using System.Collections.Generic;
using System.Linq;

public class InputManager : UnityEngine.MonoBehaviour {
    // singleton setup
    public static InputManager Instance;

    public UnityEngine.InputSystem.PlayerInput playerInput;

    [UnityEngine.Space]
    public GestureType gestureType;

    bool _allowInteract;

    public bool AllowInteract {
        get => _allowInteract;
        // Enabling is refused while any interface window is visible; disabling always takes
        // effect. Callbacks and UpdateMotion read the backing field.
        set {
            var newState = value;
            if (newState && InteractableInterfaceSystem.Instance != null &&
                InteractableInterfaceSystem.Instance.IsAnyWindowVisible())
                newState = false;

            _allowInteract = newState;
        }
    }

    /// <summary>
    /// Fraction of screen width the cursor must travel from its press point before a press becomes
    /// a drag. On a 1920-pixel-wide screen the default 0.01 is 19.2 pixels.
    /// </summary>
    [UnityEngine.Space] public float dragThreshold = 0.01f;

    public float gamepadDragSpeedMultiplier = 10f;

    public float relativeInputCursorMouseSpeedMultiplier = 0.25f;

    [UnityEngine.Space] public UnityEngine.UI.GraphicRaycaster canvasRaycaster;

    /// <summary>
    /// Refreshed on every cursor move. cursorStartedOverUI snapshots it at press start for tap
    /// filtering.
    /// </summary>
    [UnityEngine.HideInInspector] public bool cursorOverUI;
    [UnityEngine.HideInInspector] public bool cursorStartedOverUI;

    UnityEngine.InputSystem.InputAction _interactAction;
    UnityEngine.InputSystem.InputAction _movementDeltaAction;
    UnityEngine.InputSystem.InputAction _cursorPositionAction;
    /// <summary>
    /// Cursor position at press start, the reference point for the drag threshold.
    /// </summary>
    UnityEngine.Vector2 _cursorPositionAtInteractStart;

    UnityEngine.Vector2 _movementDelta;
    UnityEngine.Vector2 _cursorPosition;

    bool _isInteracting;

    void Awake() {
        // A second instance logs an error and does no setup.
        if (Instance != null) {
            UnityEngine.Debug.LogError("There are multiple instances of InputManager", this);
            return;
        }

        Instance = this;

        // The cursor starts at screen centre until a press or cursor-position event updates it.
        _cursorPosition = new UnityEngine.Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        _interactAction = playerInput.actions.FindAction("PuzzleInteract");
        _movementDeltaAction = playerInput.actions.FindAction("MovementDelta");
        _cursorPositionAction = playerInput.actions.FindAction("CursorPosition");

        _interactAction.started += OnInteractStarted;
        _interactAction.performed += OnInteractPerformed;
        _interactAction.canceled += OnInteractCanceled;

        _movementDeltaAction.performed += OnMovementDeltaPerformed;
        _movementDeltaAction.canceled += OnMovementDeltaCanceled;

        _cursorPositionAction.performed += OnCursorPositionPerformed;

        // UpdateMotion runs after every input system update rather than from a frame callback.
        UnityEngine.InputSystem.InputSystem.onAfterUpdate += UpdateMotion;
    }

    void OnDisable() {
        _interactAction.started -= OnInteractStarted;
        _interactAction.performed -= OnInteractPerformed;
        _interactAction.canceled -= OnInteractCanceled;

        _movementDeltaAction.performed -= OnMovementDeltaPerformed;
        _movementDeltaAction.canceled -= OnMovementDeltaCanceled;

        _cursorPositionAction.performed -= OnCursorPositionPerformed;

        UnityEngine.InputSystem.InputSystem.onAfterUpdate -= UpdateMotion;
    }

    void UpdateMotion() {
        // Blocked state: with no gesture active nothing happens. Otherwise a drag that is still
        // moving goes into momentum and the gesture resets, so a drag interrupted by disabled
        // input still ends.
        if (!_allowInteract || !InteractionManager.Instance) {
            if (gestureType == GestureType.None)
                return;

            if (InteractionManager.Instance != null && InteractionManager.Instance.movementState ==
                InteractionManager.InteractionState.moving) {
                UnityEngine.Debug.Log("<Color=cyan><b>OnInteractionCanceled - Failsafe</b></Color>");
                InteractionManager.Instance.EnterMomentumState(_movementDelta);
            }

            gestureType = GestureType.None;
            return;
        }

        // Scheme names are compared as strings and must match the names in the PlayerInput action
        // asset.
        bool isUsingGamepad = playerInput.currentControlScheme == "Gamepad";

        switch (gestureType) {
            // During a drag, each update feeds the latest delta to the movement state and hides
            // the custom cursor.
            case GestureType.Drag:
                InteractionManager.Instance.UpdateMovementState(_movementDelta);
                CustomCursor_Canvas.Instance.HideCursor();
                break;

            default:
                // When not pressed, gamepad input steps the selector by direction, while pointer
                // input shows the custom cursor and points the selector at it.
                if (!_isInteracting) {
                    if (isUsingGamepad) {
                        InteractionManager.Instance.UpdateTileSelectorPosition_DirectInput(_movementDelta);
                    }
                    else {
                        CustomCursor_Canvas.Instance.ShowCursor();
                        InteractionManager.Instance.UpdateTileSelectorPosition_CursorInput(_cursorPosition);
                    }
                }

                break;
        }

        // The selector visual shows when using a gamepad or during a press.
        if (TileSelector.Instance != null)
            TileSelector.Instance.DisplayTileSelectorVisual(isUsingGamepad || _isInteracting);
    }

    /// <summary>
    /// Raycasts through every event-system raycaster at the point; any hit counts as over UI.
    /// </summary>
    static bool IsCursorOverUI(UnityEngine.Vector2 position) {
        var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {position = position};
        List<UnityEngine.EventSystems.RaycastResult> results = new();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);

        return results.Count > 0 && results.Any();
    }

    void OnInteractStarted(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        // Presses made while interaction is disallowed are not tracked.
        if (_allowInteract)
            _isInteracting = true;

        // Gamepads have no cursor, so the rest applies only to pointer schemes.
        if (playerInput.currentControlScheme == "Gamepad")
            return;

        _cursorPosition = _cursorPositionAction.ReadValue<UnityEngine.Vector2>();
        _cursorPositionAtInteractStart = _cursorPosition;
        cursorStartedOverUI = cursorOverUI;

        // With the absolute-position scheme, the selector moves to the press point at once unless
        // the press began over UI.
        if (!cursorStartedOverUI && playerInput.currentControlScheme == "Absolute Position Cursor")
            InteractionManager.Instance.UpdateTileSelectorPosition_CursorInput(_cursorPosition);
    }

    void OnInteractPerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        if (!_allowInteract)
            return;

        // Only tap interactions are handled here; performed callbacks from other interactions are
        // ignored.
        if (ctx.interaction is not UnityEngine.InputSystem.Interactions.TapInteraction)
            return;

        // A tap counts unless a drag is active or the press both began and is still over UI. In
        // those cases the gesture is ended with momentum instead.
        if (gestureType != GestureType.Drag && (!cursorOverUI || !cursorStartedOverUI)) {
            InteractionManager.Instance.OnTap(UnityEngine.Vector2.zero);
        }
        else {
            InteractionManager.Instance.EnterMomentumState(_movementDelta);
            gestureType = GestureType.None;
        }

        _isInteracting = false;
    }

    void OnInteractCanceled(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        if (!_allowInteract)
            return;

        // A tap that is cancelled ends the press unless it has become a drag, which stays alive.
        // For other interactions, a drag ends in momentum and the press ends.
        if (ctx.interaction is UnityEngine.InputSystem.Interactions.TapInteraction) {
            if (gestureType != GestureType.Drag) {
                _isInteracting = false;
                gestureType = GestureType.None;
            }
        }
        else {
            if (gestureType == GestureType.Drag) {
                InteractionManager.Instance.EnterMomentumState(_movementDelta);
                gestureType = GestureType.None;
            }

            _isInteracting = false;
        }

        // Failsafe: if no drag gesture is active but the manager still reports moving, momentum is
        // forced so movement cannot stay stuck.
        if (gestureType != GestureType.Drag &&
            InteractionManager.Instance != null &&
            InteractionManager.Instance.movementState == InteractionManager.InteractionState.moving) {
            UnityEngine.Debug.Log("<Color=cyan><b>OnInteractionCanceled - Failsafe</b></Color>");
            InteractionManager.Instance.EnterMomentumState(_movementDelta);
        }
    }

    void OnMovementDeltaPerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        // The raw delta is scaled per scheme: gamepad by gamepadDragSpeedMultiplier (default 10),
        // relative cursor by relativeInputCursorMouseSpeedMultiplier (default 0.25). Other schemes
        // keep it as read.
        _movementDelta = ctx.ReadValue<UnityEngine.Vector2>();

        switch (playerInput.currentControlScheme) {
            case "Gamepad":
                _movementDelta *= gamepadDragSpeedMultiplier;
                break;
            case "Relative Position Cursor":
                _movementDelta *= relativeInputCursorMouseSpeedMultiplier;
                break;
        }

        if (gestureType == GestureType.Drag)
            return;

        // Only a press can start a drag. Pointer schemes must first move dragThreshold times the
        // screen width from the press point; gamepads start a drag at once.
        if (_isInteracting) {
            if (playerInput.currentControlScheme != "Gamepad" &&
                UnityEngine.Vector3.Distance(_cursorPosition, _cursorPositionAtInteractStart) <
                UnityEngine.Screen.width * dragThreshold) {
                return;
            }

            InteractionManager.Instance.EnterMovementState(_movementDelta);
            gestureType = GestureType.Drag;
        }
    }

    /// <summary>
    /// Ends the press and gesture from outside and sends the last delta into momentum. Unlike the
    /// callbacks, it ignores AllowInteract.
    /// </summary>
    public void CancelDrag() {
        _isInteracting = false;
        gestureType = GestureType.None;
        InteractionManager.Instance.EnterMomentumState(_movementDelta);
    }

    void OnMovementDeltaCanceled(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        // Releasing movement zeroes the delta, so gamepad direct input resets its repeat count and
        // any later EnterMomentumState receives zero.
        _movementDelta = UnityEngine.Vector2.zero;
    }

    void OnCursorPositionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        _cursorPosition = ctx.ReadValue<UnityEngine.Vector2>();
        // UI hover is recomputed on every cursor move.
        cursorOverUI = IsCursorOverUI(_cursorPosition);
    }

    public bool IsInteracting() {
        return _isInteracting;
    }

    public enum GestureType {
        None,
        Drag,
    }
}
