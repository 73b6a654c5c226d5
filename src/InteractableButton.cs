/*
 * Each frame, picks an animator state (0, 1 or 2) for one interact button and enables the Unity
 * Button to match. The state comes from the flag set through SetCanInteract, the active control
 * scheme and whether the tile selector holds this button's tile. A one-shot FMOD sound plays when
 * the visible state changes. The owning interface element is assigned from outside before Start,
 * which reads its interactable, and SetButtonVisibility forwards to that element so its cached
 * flags stay in step.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class InteractableButton : MonoBehaviour {
    /// <summary>
    /// Starts at -1 so it differs from every state Update can choose.
    /// </summary>
    private int _currentInteractIdx = -1;

    public RectTransform rectTransform;
    public Button buttonComponent;

    public Animator animator;

    [Space]
    [FMODUnity.EventRef] public string canInteractSfx;
    [FMODUnity.EventRef] public string pressToInteractSfx;
    [FMODUnity.EventRef] public string onInteractSfx;

    public bool shouldDisplayTextPromptIndicator;

    [HideInInspector] public InteractableInterfaceSystem.InteractableInterfaceElement interactableInterfaceElement;

    private bool _canInteract;
    private string _currentControlScheme;
    private Interactable _interactable;

    private void Start() {
        _interactable = interactableInterfaceElement.interactable;
        
        // Stays disabled until Update finds that interaction is allowed.
        buttonComponent.interactable = false;

        // Buttons flagged to show a text-prompt indicator start visible in state 1; others keep
        // the prefab's animator defaults.
        if (!shouldDisplayTextPromptIndicator) return;
        animator.SetBool("Visible", true);
        animator.SetInteger("InteractableState", 1);
    }

    private void Update() {
        var state = animator.GetInteger("InteractableState");
        // Compared against the Input System control scheme name; any other scheme, such as
        // keyboard and mouse, counts as pointer input.
        var usingController = InputManager.Instance.playerInput.currentControlScheme == "Gamepad";
        
        var tileIsHighlighted = false;
        if(_interactable != null) {
            // Immovable tiles are matched by grid position, other tiles by reference.
            // The selector has no tile until it initialises, 0.1 s after its Start.
            tileIsHighlighted = _interactable.isImmovableTile
                ? TileSelector.Instance.selectedTile != null && TileSelector.Instance.selectedTile.gridPosition == _interactable.immovableTile.gridPosition
                : TileSelector.Instance.selectedTile == _interactable.thisTile;
        }

        // With a pointer, a button that can interact is always pressable (state 2); on gamepad its
        // tile must also be selected. Otherwise indicator buttons fall back to 1 and the rest to
        // 0, so an indicator button on gamepad with another tile selected shows 1 and ignores
        // clicks.
        if (_canInteract) {
            if (usingController) {
                if (tileIsHighlighted) {
                    _currentInteractIdx = 2;
                    buttonComponent.interactable = true;
                }
                else if (shouldDisplayTextPromptIndicator) {
                    _currentInteractIdx = 1;
                    buttonComponent.interactable = false;
                }
                else {
                    _currentInteractIdx = 0;
                    buttonComponent.interactable = false;
                }
            }
            else {
                _currentInteractIdx = 2;
                buttonComponent.interactable = true;
            }
        }
        else {
            if (shouldDisplayTextPromptIndicator) {
                _currentInteractIdx = 1;
                buttonComponent.interactable = false;
            }
            else {
                _currentInteractIdx = 0;
                buttonComponent.interactable = false;
            }
        }

        // Sounds and animator writes happen only on a change while visible, so a hidden button
        // keeps its old state and catches up on the first frame it is shown.
        if (state == _currentInteractIdx || !animator.GetBool("Visible")) return;
        
        // State 1 plays no sound. An element without an interactable sits at the world origin.
        var sfxPosition = _interactable != null ? _interactable.transform.position : Vector3.zero;
        switch (_currentInteractIdx) {
            // On gamepad a shown button that can interact stays at 0 until its tile is selected.
            case 0:
                RuntimeManager.PlayOneShot(canInteractSfx, sfxPosition);
                break;
            case 2:
                RuntimeManager.PlayOneShot(pressToInteractSfx, sfxPosition);
                break;
        }

        animator.SetInteger("InteractableState", _currentInteractIdx);
    }

    /// <summary>
    /// Goes through the element rather than SetVisible so the element's cached visibility and
    /// interact flags are updated too.
    /// </summary>
    public void SetButtonVisibility(bool visible) {
        interactableInterfaceElement.SetButtonVisibility(visible);
    }

    public void SetVisible(bool visible) {
        animator.SetBool("Visible", visible);
    }

    public void SetCanInteract(bool canInteract) {
        _canInteract = canInteract;
    }

    /// <summary>
    /// Only indicator buttons make this sound, placed at the interactable or at the origin when
    /// there is none.
    /// </summary>
    public void TryPlayNpcSfx() {
        if (!shouldDisplayTextPromptIndicator) return;

        RuntimeManager.PlayOneShot(onInteractSfx, _interactable != null ? _interactable.transform.position : Vector3.zero);
    }
}
