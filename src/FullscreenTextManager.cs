/*
 * Shows a full-screen localized text card with an optional subtitle and object display, plays a
 * sound, and later loads a scene after a fade-out. Awake builds the text with the player's
 * pronouns, sets up the display and schedules the sound. LoadLevel starts the fade and loads
 * sceneToLoad once fadeOutTime has passed. The transition manager's fadeTime is shared: Awake sets
 * it to fadeInTime and LoadLevel overwrites it with fadeOutTime.
 */
using UnityEngine;
using I2.Loc;
using FMODUnity;
using UnityEngine.Serialization;
using TMPro;

public class FullscreenTextManager : InteractionManager
{
    public LocalizedString fullscreenTextString;
    public LocalizedString secondaryFullscreenTextString;

    [Space]
    [EventRef]
    public string audioEventToPlay;
    public bool triggerAudioEventWhenFadeInCompleted = true;
    
    public FullscreenTextType fullscreenTextType;
    public bool loadNextSceneInBuildIndex;
    public SceneReference sceneToLoad;
    [Space]
    [Range(0.05f, 2f)]
    public float fadeInTime = 0.125f;
    [Range(0.05f, 2f)]
    public float fadeOutTime = 1f;
    
    [Space]
    [Header("Parameters used for setup, do not change these per level")]
    public TMP_Text textComponent;
    public RectTransform objectDisplayLayoutElement;
    public RectTransform objectDisplayEditorFrame;
    public Transform objectDisplayParent;
    public SceneTransitionManager sceneTransitionManager;

    private bool _loadLevelStarted;

    public enum FullscreenTextType
    {
        JustText,
        TextAndMesh
    }


    private void Awake()
    {
        _loadLevelStarted = false;
        sceneTransitionManager.fadeTime = fadeInTime;

        var fullscreenTextLine =
            RevealText.ReplaceGenderedText(fullscreenTextString, SaveDataManager.Instance.RetrievePlayerDefinedPronouns());

        // A non-empty secondary term selects the two-part layout, with the Title and Subtitle
        // TextMeshPro styles separated by a blank line. Otherwise the main line is shown without a
        // style.
        if (secondaryFullscreenTextString.mTerm != string.Empty)
        {
            var secondaryFullscreenTextLine =
                RevealText.ReplaceGenderedText(secondaryFullscreenTextString, SaveDataManager.Instance.RetrievePlayerDefinedPronouns());
            textComponent.text =
                $"<style=\"Title\">{fullscreenTextLine}</style>\n\n<style=\"Subtitle\">{secondaryFullscreenTextLine}</style>";           
        }
        else
        {
            textComponent.text = fullscreenTextLine;
        }
        
        // The editor frame is always hidden at runtime, and the object display is shown only for
        // TextAndMesh.
        objectDisplayEditorFrame.gameObject.SetActive(false);
        
        switch (fullscreenTextType)
        {
            case FullscreenTextType.TextAndMesh:
                objectDisplayLayoutElement.gameObject.SetActive(true);
                objectDisplayParent.gameObject.SetActive(true);
                break;
            default:
                objectDisplayLayoutElement.gameObject.SetActive(false);
                objectDisplayParent.gameObject.SetActive(false);
                break;
        }
        
        
        // Delaying by fadeInTime makes the sound start as the fade-in finishes.
        if (triggerAudioEventWhenFadeInCompleted)
        {
            Invoke(nameof(TriggerSceneSound), fadeInTime);
        }
        else
        {
            TriggerSceneSound();
        }
    }

    private void TriggerSceneSound()
    {
        RuntimeManager.PlayOneShot(audioEventToPlay, transform.position);
    }

    /// <summary>
    /// Taps are ignored on this screen.
    /// </summary>
    public override void OnTap(Vector2 tapPoint)
    {
    }

    public void LoadLevel()
    {
        // Calls are ignored while a fade is running or a load is already scheduled, so repeated
        // calls load the scene only once.
        if (sceneTransitionManager.IsCurrentlyFading() || _loadLevelStarted) return;
        
        Debug.Log($"start fade, will load next level, {fadeOutTime}s wait time.");

        sceneTransitionManager.fadeTime = fadeOutTime;
        sceneTransitionManager.ToggleFade(false);
        
        // The load waits the full fade-out time, so the scene changes after the screen has faded.
        Invoke(nameof(DoLoadLevel), fadeOutTime);
        _loadLevelStarted = true;
    }

    private void DoLoadLevel()
    {
        LevelManager.Instance.LoadScene(sceneToLoad, true);
    }
}
