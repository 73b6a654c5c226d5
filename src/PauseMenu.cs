/*
 * Toggles pause from the TogglePause input action or from UI. It fades the pause canvas in while
 * fading timeScale out, or the reverse, over 0.125 seconds of unscaled time, and plays sound
 * effects and an audio snapshot. Start waits for the scene fade before subscribing to the action,
 * and OnDisable unsubscribes only once that subscription exists. A new toggle stops any running
 * fade before starting another.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour {
    private static PauseMenu Instance;

    public SceneReference startMenuScene;
    public GameObject firstSelectedUiObject;
    
    [Space]
    [EventRef]
    public string onPauseSfx;
    [EventRef]
    public string onBackToGameSfx;

    [Space] 
    public StudioEventEmitter snapshotEmitter;
    
    private InputAction _togglePauseAction;
    private bool _gameIsPaused = false;
    private bool _pauseButtonShown = false;
    public CanvasGroup pauseCanvasGroup;
    public CanvasGroup pauseButtonCanvasGroup;
    private IEnumerator _pauseMenuCoroutine;
    private IEnumerator _pauseButtonCoroutine;
    private bool _initialized = false;

    private IEnumerator Start() {
        if (Instance != null) {
            yield return null;
        }

        Instance = this;

        // Waits slightly longer than the scene fade (fadeTime × 1.1) before wiring input, so the
        // toggle is inactive during the transition.
        yield return new WaitForSeconds(SceneTransitionManager.Instance.fadeTime * 1.1f);

        _togglePauseAction = InputManager.Instance.playerInput.actions.FindAction("TogglePause");
        _togglePauseAction.performed += OnPausePressed;
        _initialized = true;
    }

    private void Update() {
    }

    private void OnDisable() {
        StopAllCoroutines();
        // _togglePauseAction is only set once Start reaches this point, so an earlier disable has
        // nothing to unsubscribe.
        if (_initialized) {
            _togglePauseAction.performed -= OnPausePressed;
        }
    }

    private void OnPausePressed(InputAction.CallbackContext obj) {
        if (InteractableInterfaceSystem.Instance.IsAnyWindowVisible()) {
            return;
        }
        TogglePauseGame();
    }
    
    public void TogglePauseGame() {
        // Pausing sets AllowInteract to false, so this check still lets an unpause through while
        // it blocks pausing whenever interaction is off.
        if (!InputManager.Instance.AllowInteract && !_gameIsPaused) {
            return;
        }
        
        EventSystem.current.SetSelectedGameObject(null);

        if (_pauseMenuCoroutine != null) {
            StopCoroutine(_pauseMenuCoroutine);
        }
        // The new state is flipped from _gameIsPaused at once, so a second press mid-fade reverses
        // direction; the fade itself restarts from time 0.
        _pauseMenuCoroutine = PauseUnpauseGame(!_gameIsPaused);
        StartCoroutine(_pauseMenuCoroutine);
    }
    
    private IEnumerator PauseUnpauseGame(bool paused) {
        _gameIsPaused = paused;
        InputManager.Instance.AllowInteract = !paused;

        pauseCanvasGroup.interactable = pauseCanvasGroup.blocksRaycasts = paused;
        if (paused) {
            RuntimeManager.PlayOneShot(onPauseSfx);
            snapshotEmitter.Play();
        } else {
            RuntimeManager.PlayOneShot(onBackToGameSfx);
            snapshotEmitter.Stop();
        }
        
        float time = 0f;
        const float unpauseTime = 0.125f;
        // Uses unscaled time because the loop drives timeScale toward 0. At halfway, lerpVal 0.5
        // gives alpha 0.5 and timeScale 0.5 in either direction.
        while (time <= unpauseTime) {
            float lerpVal = time / unpauseTime;
            pauseCanvasGroup.alpha = (paused ? lerpVal : (1 - lerpVal));
            Time.timeScale = (paused ? (1 - lerpVal) : lerpVal);
            time += Time.unscaledDeltaTime;
            
            yield return new WaitForEndOfFrame();
        }

        EventSystem.current.SetSelectedGameObject(firstSelectedUiObject);
        // The loop can end short of lerpVal 1, so the end values are set exactly here.
        pauseCanvasGroup.alpha = (paused ? 1f : 0f);
        Time.timeScale = (paused ? 0f : 1f);

        if (!paused) {
            // Clears any drag left over from before the pause when play resumes.
            InputManager.Instance.CancelDrag();
        }
        
        yield return null;
    }

    public void ReturnToStartScreen() {
        SaveDataManager.Instance.ClearBlackboard();
        if (BackgroundMusic.Instance != null) {
            BackgroundMusic.Instance.StopBackgroundMusic();
        }
        snapshotEmitter.Stop();
        Time.timeScale = 1f;
        LevelManager.Instance.LoadScene(startMenuScene.ScenePath, true);
    }

    /// <summary>
    /// Stops audio and restores timeScale as ReturnToStartScreen does, but loads no scene.
    /// </summary>
    public void ReloadLevel() {
        SaveDataManager.Instance.ClearBlackboard();
        snapshotEmitter.Stop();
        Time.timeScale = 1f; 
        if (BackgroundMusic.Instance != null) {
            BackgroundMusic.Instance.StopBackgroundMusic();
        }
    }

    public void DebugAddKeyToInventory() {
        SaveDataManager.Instance.AddValue("Key", 1, true);
    }

    public bool IsPaused() {
        return _gameIsPaused;
    }
}
