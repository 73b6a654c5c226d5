/*
 * Runs one level's scripted events as coroutines started from public methods. UnlockDoor opens the
 * exit door part way and starts the first dialogue. ZoomCamera plays the PlayableDirector and
 * pauses it before the second dialogue. FadeOutTomi resumes the director and then fades a tile's
 * sprites out, and CloseDoor closes the door, fades the screen and loads the next scene. Tiles are
 * looked up by grid coordinates in Initialize, 0.1 s after Start. CloseDoor reads _doorAnimator,
 * which only UnlockDoorSequence sets, so the door must be unlocked first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

public class CustomLogic_Demo_Level_11 : MonoBehaviour
{
    private Camera _camera;
    private PlayableDirector _director;
    
    private TileManager _tileManager;
    
    private Tile _doorTile;
    private Tile _tomiTile;
    private Tile _sendakTile;

    private Animator _doorAnimator;

    /// <summary>
    /// Seconds the director plays before each pause. Each is waited after its own Play call, so the
    /// second is counted from when playback resumes.
    /// </summary>
    [Space]
    public float directorSequence_1_end = 3f;
    public float directorSequence_2_end = 3.5f;

    public Vector2Int doorCoords;
    public Vector2Int tomiCoords;
    public Vector2Int sendakCoords;

    [Space] 
    public TextPrompt dialogue_1;

    public TextPrompt dialogue_2;

    [Space] 
    public Material fadeMaterial;
    
    void Start()
    {
        // Initialize runs 0.1 s later rather than here; its tile lookups go through
        // TileManager.Instance.
        Invoke(nameof(Initialize), 0.1f);
    }

    private void Initialize()
    {
        _camera = Camera.main;
        _director = GetComponent<PlayableDirector>();
        _tileManager = TileManager.Instance;
        
        _doorTile = _tileManager.GetTileAtGridPosition(doorCoords);
        _tomiTile = _tileManager.GetTileAtGridPosition(tomiCoords);
        _sendakTile = _tileManager.GetTileAtGridPosition(sendakCoords);
        
        dialogue_1.SetupInteractableInterface();
        dialogue_2.SetupInteractableInterface();
    }

    [ContextMenu("Unlock Door")]
    public void UnlockDoor()
    {
        InputManager.Instance.AllowInteract = false;
        StartCoroutine(UnlockDoorSequence());
    }

    private IEnumerator UnlockDoorSequence()
    {
        var doorInteract = _doorTile.GetComponent<EndOfLevelInteractable>();
        // Unhooks EndLevel so that closing the door's text prompt no longer ends the level.
        doorInteract.interfaceElement.textWindow.revealText.OnTextPromptClosed -= doorInteract.EndLevel;
        
        _doorAnimator = doorInteract.animator;
        _doorAnimator.SetBool("isLocked", false);
        
        yield return new WaitForSeconds(1f);
        
        var openDoorTimer = 0f;
        // Opens the door halfway over 0.75 s; at 0.375 s doorOpen is 0.25. The value is set before
        // the timer advances, so the last frame stays just under 0.5.
        while (openDoorTimer < 0.75f)
        {
            var doorOpenAmount = (openDoorTimer / 0.75f) * 0.5f;
            _doorAnimator.SetFloat("doorOpen", doorOpenAmount);
            openDoorTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // Sendak's face switches to Normal 0.75 s before dialogue_1 starts.
        yield return new WaitForSeconds(2.25f);
        MakeSendakQuestion();
        yield return new WaitForSeconds(0.75f);
        
        dialogue_1.TriggerEventsManually();
    }

    public void ZoomCamera()
    {
        InputManager.Instance.AllowInteract = false;
        StartCoroutine(ZoomCameraSequence());
    }

    private IEnumerator ZoomCameraSequence()
    { 
        _director.Play();
        yield return new WaitForSeconds(directorSequence_1_end);
        // Pausing rather than stopping leaves the timeline where it is, so the Play in
        // FadeOutTomiSequence resumes from here.
        _director.Pause();
        dialogue_2.TriggerEventsManually();
    }

    public void CloseDoor()
    {
        InputManager.Instance.AllowInteract = false;
        StartCoroutine(CloseDoorSequence());
    }

    private IEnumerator CloseDoorSequence()
    {
        var closeDoorTimer = 0f;
        // Starts from whatever doorOpen value the unlock sequence left.
        var doorOpenedAmount = _doorAnimator.GetFloat("doorOpen");
        while (closeDoorTimer < 3f)
        {
            // Goes from 1 - d down to 0 over 3 s. With d = 0.5, t = 0 gives 0.5, t = 1.5 gives
            // 0.25, and t near 3 gives near 0.
            var doorOpenAmount = 1 - (doorOpenedAmount + (closeDoorTimer / 3f) * (1 - doorOpenedAmount));
            _doorAnimator.SetFloat("doorOpen", doorOpenAmount);
            closeDoorTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // The fade takes 3 s with this level's material, and the wait below matches it before
        // loading.
        SceneTransitionManager.Instance.SetFadeMaterial(fadeMaterial);
        SceneTransitionManager.Instance.SetFadeTime(3f);
        SceneTransitionManager.Instance.ToggleFade(false);
        
        yield return new WaitForSeconds(3f);
        
        // Loads the scene path of the first multi-door override, so the list needs at least one
        // entry.
        LevelManager.Instance.LoadScene(SetupEndOfLevelConditions.Instance.multiDoorsOverride[0].levelToLoad.ScenePath, true);
        
        yield return null;
    }

    public void FadeOutTomi()
    {
        StartCoroutine(FadeOutTomiSequence());
    }

    private IEnumerator FadeOutTomiSequence()
    {
        _director.Play();
        yield return new WaitForSeconds(directorSequence_2_end);
        _director.Pause();

        var fadeTimer = 0f;
        // Renderer.material gives each sprite its own material instance, so the fade changes only
        // this tile's sprites.
        var materialsToFade = _tomiTile.gameObject
            .GetComponentsInChildren<SpriteRenderer>()
            .Select(spriteRenderer => spriteRenderer.material)
            .ToList();

        foreach (var m in materialsToFade)
        {
            m.SetFloat("_AlphaToCoverage", 0);
        }
        
        // Fades _Alpha from 1 to 0 over 12 s (for example 0.75 at 3 s), then writes 0 so the fade
        // ends fully transparent.
        while (fadeTimer < 12f)
        {
            var fadeAmount = fadeTimer / 12f;
            foreach (var m in materialsToFade)
            {
                m.SetFloat("_Alpha", 1 - fadeAmount);
            }
            fadeTimer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        foreach (var m in materialsToFade)
        {
            m.SetFloat("_Alpha", 0f);
        }

        yield return null;
    }
    
    /// <summary>
    /// Uses no instance fields, so it works even before Initialize has run.
    /// </summary>
    public static void MakeSendakCry()
    {
        PlayerCharacterManager.Instance.sendak.face.SetEmotion("Desperate");
    }
    
    private static void MakeSendakQuestion()
    {
        PlayerCharacterManager.Instance.sendak.face.SetEmotion("Normal");
    }
}
