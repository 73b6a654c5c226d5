/*
 * Singleton that creates one button and one text window per interactable, or one pair with no
 * interactable for the scrolling camera, and links each pair through a shared
 * InteractableInterfaceElement. Just before canvases render, each pass moves every button over its
 * tile, places every visible window in a screen corner away from the player tiles, and keeps input
 * interaction blocked while any window is shown. Player tiles are gathered 0.1 s after Awake;
 * until then windows take the bottom-right default. The nested element caches visibility and
 * interact flags so repeated calls with the same value do nothing, and it runs its fades as
 * coroutines on this component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InteractableInterfaceSystem : MonoBehaviour {
    public static InteractableInterfaceSystem Instance;

    public GameObject interactButtonPrefab;
    public GameObject textPromptPrefab;

    public Camera cam;
    public Canvas canvas;

    public bool updateInterfaceUIElements = true;
    public List<InteractableInterfaceElement> interactableInterfaceElements = new();

    private List<Tile> _playerTiles;

    private bool _aWindowIsVisible;

    /// <summary>
    /// Reflects the last pre-render pass, not changes made since then.
    /// </summary>
    public bool IsAnyWindowVisible() => _aWindowIsVisible;

    private void Awake() {
        // A second instance logs and leaves the first in place; it neither registers the render
        // callback nor gathers tiles.
        if (Instance != null) {
            Debug.LogError("There are multiple instances of InteractableUISystem", this);
            return;
        }

        Instance = this;

        // Until this runs, _playerTiles is null and corner placement returns the default.
        Invoke(nameof(GatherPlayerTiles), 0.1f);
        // Raised before canvases render, so buttons and windows are placed from this frame's
        // camera and tile transforms.
        Canvas.preWillRenderCanvases += UpdateInterfaceUIElements;
    }

    private void OnDestroy() {
        Canvas.preWillRenderCanvases -= UpdateInterfaceUIElements;
    }

    private void GatherPlayerTiles() {
        // Reflection tiles count as players for window placement.
        _playerTiles = TileManager.Instance.allTiles.Where(tile => tile is PlayerTile or PlayerReflectionTile).ToList();
    }

    /// <summary>
    /// Builds the button and window under this object and adds a click listener that raises the
    /// interactable's events. It then links both to one new element, which is kept in the list for
    /// the pre-render updates.
    /// </summary>
    public InteractableInterfaceElement SetupNewInteractable(Interactable interactable) {
        var button = Instantiate(interactButtonPrefab, transform, false).GetComponent<InteractableButton>();
        button.name = (interactable.name + " - Interact Button");
        button.shouldDisplayTextPromptIndicator = interactable.displayTextPromptIndicator;

        var textWindow = Instantiate(textPromptPrefab, transform, false).GetComponent<InteractableTextWindow>();
        textWindow.name = interactable.name + " - Text Window";
        
        button.buttonComponent.onClick.AddListener(() => {
            interactable.eventsToTriggerAtInteraction.Invoke();
        });

        var element = new InteractableInterfaceElement(interactable, button, textWindow);
        textWindow.revealText.forceTextWindowCorner = interactable.forceTextWindowCorner;
        textWindow.revealText.interfaceElement = element;

        // Button and window hold the same element instance, so visibility changes from either side
        // go through the same cached flags.
        button.interactableInterfaceElement = textWindow.interactableInterfaceElement = element;
        interactableInterfaceElements.Add(element);
        
        return element;
    }
    
    /// <summary>
    /// Same wiring with no interactable: no click listener is added, the button is placed over the
    /// world origin, and the element takes the player's saved name and pronouns.
    /// </summary>
    public InteractableInterfaceElement SetupScrollingCameraInteractable(RevealText.ForceTextWindowCorner corner = RevealText.ForceTextWindowCorner.DontForce) {
        var button = Instantiate(interactButtonPrefab, transform, false).GetComponent<InteractableButton>();
        button.name = "ScrollingCamera - Interact Button";
        
        var textWindow = Instantiate(textPromptPrefab, transform, false).GetComponent<InteractableTextWindow>();
        textWindow.name = "ScrollingCamera - Text Window";
        
        var element = new InteractableInterfaceElement(null, button, textWindow) {
            name = "ScrollingCamera Interface Element"
        };

        textWindow.revealText.forceTextWindowCorner = corner;
        textWindow.revealText.interfaceElement = element;

        button.interactableInterfaceElement = textWindow.interactableInterfaceElement = element;
        interactableInterfaceElements.Add(element);
        
        return element;
    }

    private void UpdateInterfaceUIElements() {
        if (!updateInterfaceUIElements) return;
        
        // With no elements the pass exits before resetting the visible flag, so the flag keeps its
        // previous value.
        if (interactableInterfaceElements.Count <= 0) return;

        _aWindowIsVisible = false;
        
        foreach (var element in interactableInterfaceElements) {
            HandleButtonPosition(element);

            if (!element.IsWindowVisible()) continue;
            _aWindowIsVisible = true;
            HandleWindowCornerPosition(element);
        }

        // Only ever clears the flag; it is set back to true by SetWindowVisibility and by the end
        // of a fade-out.
        if (_aWindowIsVisible && InputManager.Instance.AllowInteract) InputManager.Instance.AllowInteract = false;
    }

    /// <summary>
    /// Projects the anchor point, raised buttonOffset world units, to screen space, then converts
    /// it to canvas-local and back to world space to place the button. Interactables on immovable
    /// tiles anchor on that tile.
    /// </summary>
    private void HandleButtonPosition(InteractableInterfaceElement interfaceElement) {
        var tilePos = Vector3.zero;
        if (interfaceElement.interactable != null) {
            tilePos = interfaceElement.interactable.isImmovableTile
                ? interfaceElement.interactable.immovableTile.transform.position
                : interfaceElement.interactable.thisTile.transform.position;
            tilePos += Vector3.up * interfaceElement.interactable.buttonOffset;
        }
        var canvasRect = canvas.transform as RectTransform;

        var screenPoint = cam.WorldToScreenPoint(tilePos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, canvas.worldCamera, out var localPoint);
        
        var buttonPosition = canvas.transform.TransformPoint(localPoint);

        interfaceElement.button.transform.position = buttonPosition;
    }

    private void HandleWindowCornerPosition(InteractableInterfaceElement interfaceElement) {
        var right = true;
        var bottom = true;
        
        // BottomRight needs no case because both flags already default to true.
        switch (interfaceElement.textWindow.revealText.forceTextWindowCorner) {
            case RevealText.ForceTextWindowCorner.TopLeft: right = false; bottom = false; break;
            case RevealText.ForceTextWindowCorner.TopRight: bottom = false; break;
            case RevealText.ForceTextWindowCorner.BottomLeft: right = false; break;
            case RevealText.ForceTextWindowCorner.DontForce: 
                FindBestCornerForWindow(interfaceElement, out right, out bottom); break;
        }
        interfaceElement.textWindow.SetWindowCorner(right, bottom);
    }

    private void FindBestCornerForWindow(InteractableInterfaceElement interfaceElement, out bool right, out bool bottom) {
        right = true;
        bottom = true;

        // Before the player tiles are gathered, the default bottom-right corner is kept.
        if (_playerTiles is null) return;
        
        var allPositions = new List<Vector3>();
        // Viewport points run from (0,0) at the bottom left to (1,1) at the top right; each is
        // taken one unit above its tile.
        allPositions.AddRange(_playerTiles.Select(playerTile => cam.WorldToViewportPoint(playerTile.tileTransform.position + Vector3.up)));
        if(interfaceElement.interactable != null) {
            var immovablePos = cam.WorldToViewportPoint(interfaceElement.interactable.transform.position + Vector3.up);
            // The interactable's point counts only while it is strictly inside the viewport.
            if((immovablePos.x is > 0 and < 1) && (immovablePos.y is > 0 and < 1)) allPositions.Add(immovablePos);
        }

        // Quadrants are tried in the order top-left, top-right, bottom-right, bottom-left, and the
        // window goes to the first one holding no point. For example, points at (0.3, 0.2) and
        // (0.7, 0.8) leave top-left empty, so right and bottom are both false. A coordinate of
        // exactly 0.5 puts a point in no quadrant.
        if (!allPositions.Any(position => position.x < 0.5f && position.y > 0.5f)) {
            right = false;
            bottom = false;
            return;
        }
        if (!allPositions.Any(position => position.x > 0.5f && position.y > 0.5f)) {
            right = true;
            bottom = false;
            return;
        }
        if (!allPositions.Any(position => position.x > 0.5f && position.y < 0.5f)) {
            right = true;
            bottom = true;
            return;
        }
        if (!allPositions.Any(position => position.x < 0.5f && position.y < 0.5f)) {
            right = false;
            bottom = true;
            return;
        }
        
        // Reached only when every quadrant holds at least one point.
        BestCornerForWindowBasedOnAveragePoint(interfaceElement, out right, out bottom);
    }


    /// <summary>
    /// Averages the world positions of the player tiles, plus the interactable when it is on
    /// screen, and projects the average to screen space. The window goes to the opposite side: on a
    /// 1920×1080 screen an average at (600, 800) gives right = true and bottom = true. With no
    /// player tiles, the button's anchored position is compared against half the screen size
    /// instead.
    /// </summary>
    private void BestCornerForWindowBasedOnAveragePoint(InteractableInterfaceElement interfaceElement, out bool right, out bool bottom) {
        var buttonScreenPos = interfaceElement.button.rectTransform.anchoredPosition;
        
        if (_playerTiles is {Count: > 0 }) {
            var totalTiles = _playerTiles.Count;
            var averagePos = _playerTiles.Aggregate(Vector3.zero, (current, tile) => current + tile.tileTransform.position);

            if (interfaceElement.interactable != null) {
                var immovablePos = interfaceElement.interactable.transform.position;
                var immovableScreenPos = cam.WorldToScreenPoint(immovablePos);
                // The same on-screen test as in FindBestCornerForWindow, done here in screen
                // pixels instead of viewport units.
                if (immovableScreenPos.x > 0 && immovableScreenPos.x < Screen.width && immovableScreenPos.y > 0 && immovableScreenPos.y < Screen.height) {
                    averagePos += immovablePos;
                    totalTiles++;
                }
            }

            averagePos /= totalTiles;
            buttonScreenPos = cam.WorldToScreenPoint(averagePos);
        }

        right = buttonScreenPos.x < Screen.width / 2f;
        bottom = buttonScreenPos.y > Screen.height / 2f;
    }

    [System.Serializable]
    public class InteractableInterfaceElement {
        public string name;
        public I2.Loc.LocalizedString fallbackCharacterName = "{[PLAYER_NAME]}";
        public Interactable interactable;
        public InteractableButton button;
        public InteractableTextWindow textWindow;
        public bool hasShownDialogue;

        public PlayerTile.Pronoun fallbackCharacterPronoun;

        private bool _buttonCanInteract;
        private bool _buttonVisible;
        private bool _windowVisible;

        public bool canRepeatInteraction;

        private IEnumerator _windowCoroutine;

        public bool IsButtonVisible() => _buttonVisible;

        public bool IsWindowVisible() => _windowVisible;

        public InteractableInterfaceElement(Interactable interactable, InteractableButton button, InteractableTextWindow textWindow) {
            this.interactable = interactable;
            this.button = button;
            this.textWindow = textWindow;

            // With no interactable, the element can't repeat and speaks with the saved player name
            // and pronouns; the name field is left for the caller to set.
            if (interactable == null) {
                canRepeatInteraction = false;

                fallbackCharacterName = SaveDataManager.Instance.GetParameterValue("PLAYER_NAME").ToString();
                fallbackCharacterPronoun = SaveDataManager.Instance.RetrievePlayerDefinedPronouns();
            }
            else {
                canRepeatInteraction = interactable.canRepeatInteraction;
                name = interactable.gameObject.name;
                fallbackCharacterPronoun = interactable.currentCharacterPronoun;
            }
        }

        // Set the visibility of the button on screen. This only acts when the target value differs from the current one.
        public void SetButtonVisibility(bool visible) {
            if (_buttonVisible == visible) return;

            button.SetCanInteract(visible);
            // Indicator buttons on repeatable interactables keep their animator visibility and
            // change only their interact flag; all other buttons are also shown or hidden.
            if (button.shouldDisplayTextPromptIndicator && !interactable.canRepeatInteraction || !button.shouldDisplayTextPromptIndicator) {
                button.SetVisible(visible);
            }
            _buttonVisible = visible;
            // Showing or hiding also updates the interact cache, so a later SetButtonCanInteract
            // with the same value does nothing.
            _buttonCanInteract = visible;
        }

        // Set if the button can be interacted with. This only acts when the target value differs from the current one.
        public void SetButtonCanInteract(bool canInteract) {
            if (_buttonCanInteract == canInteract) return;
            button.SetCanInteract(canInteract);
            _buttonCanInteract = canInteract;
        }

        public void SetWindowVisibility(bool visible) {
            if (_windowVisible == visible) return;
            
            // Set before the fade starts, so IsWindowVisible and the next pre-render pass see the
            // new value at once.
            _windowVisible = visible;
            // Advances the previous fade by one step, and stops it if that step did not end it,
            // before a new fade begins.
            if (_windowCoroutine != null) {
                if(_windowCoroutine.MoveNext()) InteractableInterfaceSystem.Instance.StopCoroutine(_windowCoroutine);
            }
            // Fade-in takes 0.125 s and fade-out 0.064 s; the last argument makes the fade set the
            // input flag again when it finishes.
            _windowCoroutine = InteractableInterfaceSystem.FadeCanvasGroup(textWindow.canvasGroup, visible, visible ? 0.125f : 0.064f, true);
            InteractableInterfaceSystem.Instance.StartCoroutine(_windowCoroutine);

            // Input is toggled here as well, so it changes immediately rather than only when the
            // fade finishes.
            InputManager.Instance.AllowInteract = !visible;

            if (!visible) return;

            button.TryPlayNpcSfx();

            // We want to then move the element to the last in Hierarchy, so that it renders over every other text window in the scene
            textWindow.transform.SetSiblingIndex(textWindow.transform.parent.childCount - 1);
            hasShownDialogue = true;
            textWindow.revealText.ForwardText();
        }
    }

    /// <summary>
    /// Alpha moves by deltaTime / duration once per frame and snaps to exactly 0 or 1 at the end;
    /// at 60 fps a 0.125 s fade-in steps by about 0.133 and takes eight frames. The canvas group
    /// starts taking clicks when a fade-in begins and stops when a fade-out begins.
    /// </summary>
    private static IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, bool becomeVisible, float duration, bool setAllowInteract = false) {
        if (becomeVisible) {
            // A selection haptic plays only when a window appears.
            ScrollVibration.Vibrate(ScrollVibration.HapticTypes.Selection);

            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.alpha = 0f;
            
            while (canvasGroup.alpha < 1f) {
                canvasGroup.alpha += Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }
            
            canvasGroup.alpha = 1f;
            if (setAllowInteract) InputManager.Instance.AllowInteract = false;
        }
        else {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 1f;
            
            while (canvasGroup.alpha > 0f) {
                canvasGroup.alpha -= Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }
            
            canvasGroup.alpha = 0f;
            if (setAllowInteract) InputManager.Instance.AllowInteract = true;
        }
    }
}
