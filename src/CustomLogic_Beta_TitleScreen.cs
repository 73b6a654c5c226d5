/*
 * Runs the title menu. On start it reads saved progress to show either a lone Start button or
 * Continue plus Chapter Select, and it loads the audio, display, language and dither options.
 * Panels fade in and out through one shared coroutine, which turns off the event system during the
 * fade and points the UI cancel action at the shown panel's back button. Scene loads fade the
 * screen out through SceneTransitionManager, wait its fadeTime, then pass the path to
 * LevelManager. Option changes are written through SaveDataManager, and a resolution change
 * reverts unless it is confirmed within a ten-step countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CustomLogic_Beta_TitleScreen : MonoBehaviour
{
    /// <summary>
    /// Property id looked up once, so UpdateDitheringStrength sets the global float without a
    /// string lookup on each call.
    /// </summary>
    private static readonly int DitherStrength = Shader.PropertyToID("DitherStrength");

    /// <summary>
    /// Captured in Start from EventSystem.current. Every method that toggles input or selection
    /// goes through it, so none of them may run before Start.
    /// </summary>
    private EventSystem _eventSystem = null;

    [Header("Main Menu Stuff")]
    public Button startGameButton = null;
    public Button continueButton = null;
    public Button chapterSelectButton = null;
    [Space]
    public Button optionsButton = null;
    public Button quitGameButton = null;

    [Header("Chapter Select Stuff")]
    public CanvasGroup chapterSelectCanvasGroup = null;
    public BuildProfileScriptableObject buildProfile = null;
    public Button chapterSelectBackBtn = null;
    public RectTransform chapterSelectListParent = null;
    public GameObject chapterSelectButtonPrefab = null;
    /// <summary>
    /// Nothing in this class assigns it, and SelectFirstPlayableChapter dereferences it, so it must
    /// be set before that call.
    /// </summary>
    [HideInInspector] public Button firstPlayableChapterInList = null;
    [HideInInspector] public Button lastSelectedChapter = null;
    
    [Header("Options Stuff")]
    public CanvasGroup optionsCanvasGroup = null;
    public TMP_Dropdown resolutionDropdown = null;
    public TMP_Dropdown fullscreenModeDropdown = null;
    public TMP_Dropdown languageDropdown = null;
    [Space]
    public CanvasGroup validateScreenSettingsCanvasGroup = null;
    /// <summary>
    /// Its first text is kept as a string.Format template, with {0} filled by the seconds remaining
    /// in ChangeResolutionSequence.
    /// </summary>
    public TextMeshProUGUI acceptChangeResolutionText = null;
    [Space]
    public CanvasGroup validateDeleteSaveDataCanvasGroup = null;
    public Button validateDeleteSaveDataCanvasBackBtn = null;
    [Space]
    public Slider musicVolumeSlider = null;
    public Slider sfxVolumeSlider = null;
    public Slider ditherIntensitySlider = null;
    public Button optionsBackBtn = null;
    
    [Space]
    public TMP_Text buildVersioNumber;

    /// <summary>
    /// Every show or hide adds a cancel handler here. Showing or hiding any panel detaches all of
    /// them, and a show then attaches its own, so cancel presses only the last shown panel's back
    /// button. After a hide no cancel handler stays attached until a panel is shown again.
    /// </summary>
    private readonly List<Action<UnityEngine.InputSystem.InputAction.CallbackContext>> _cancelPerformedActions = new()
    {
    };

    /// <summary>
    /// Snapshot of the size in place just before OnResolutionDropdownChange applies a new one;
    /// CloseChangeResolutionWindowSequence restores it if the change is not accepted.
    /// </summary>
    private Resolution _prevResolution;
    private FullScreenMode _prevFullScreenMode;
    /// <summary>
    /// Mode passed to the next SetResolution call. A dropdown index outside 0 to 2 leaves it
    /// unchanged.
    /// </summary>
    private FullScreenMode _fullScreenMode;
    
    /// <summary>
    /// Fetched in SetupOptions. The effects slider drives the ambient, SFX and UI buses together,
    /// while the music slider drives only the music bus.
    /// </summary>
    private Bus _ambientBus;
    private Bus _musicBus;
    private Bus _sfxBus;
    private Bus _uiBus;

    /// <summary>
    /// Scene the continue button loads. It stays empty with no save, and it is null when no chapter
    /// button matches the saved chapter index.
    /// </summary>
    private string _continueGameScenePath = "";
    /// <summary>
    /// Stays true only when continuing from a saved chapter index with no saved level name, so
    /// continuing to a saved level keeps its chapter-specific data.
    /// </summary>
    private bool _shouldClearChapterSpecificData = true;

    private IEnumerator _clearSaveDataSequenceCoroutine = null;

    // Start is called before the first frame update
    private void Start()
    {
        // Must be read before SetupMainMenuButtons, which sets firstSelectedGameObject on it.
        _eventSystem = EventSystem.current;
        
        SetupOptions();
        SetupMainMenuButtons();

        // The null check lets the title scene run without a persistent BackgroundMusic instance.
        if (BackgroundMusic.Instance != null)
        {
            BackgroundMusic.Instance.StopBackgroundMusic();
        }
    }

    /// <summary>
    /// Picks one of three outcomes from two saved keys. With no chapter and no level, only Start
    /// shows. A saved level name, with or without a chapter, is continued to directly and keeps
    /// chapter data. A chapter with no level continues to the scene of the matching chapter button,
    /// and chapter data is cleared on continue.
    /// </summary>
    private void SetupMainMenuButtons()
    {
        // Get the last saved chapter index
        int? lastChapterCompleted = SaveDataManager.Instance.CheckSavedInt("LastChapterCompleted");
        // A missing key and a stored -1 both count as having no saved chapter.
        int chapterIndexCheck = lastChapterCompleted ?? -1;
        // Get the last saved level name
        string lastLevelLoaded = SaveDataManager.Instance.CheckSavedString("LastLevelLoaded") ?? "";
        
        // If our chapter index check is -1, don't activate continue button
        // The player hasn't played the game ever or a save was not found.
        if (chapterIndexCheck == -1)
        {
            if (lastLevelLoaded == "")
            {
                SetupStartGameButtons(false);
                return;
            }

            _shouldClearChapterSpecificData = false;
            _continueGameScenePath = lastLevelLoaded;
            SetupStartGameButtons(true);
        }
        else
        {
            // When there is specific saved level name, we just go back to it
            if (lastLevelLoaded == "")
            {
                // Searches the chapter buttons that exist when Start runs, so the chapter list
                // must already be built. If no button matches, FirstOrDefault yields null.
                _continueGameScenePath = FindObjectsOfType<CustomLogic_Beta_ChapterSelectButton>()
                    .Where(button => button.chapterIndex == chapterIndexCheck)
                    .Select(button => button.sceneToLoad.ScenePath).FirstOrDefault();
            }
            else
            {
                _shouldClearChapterSpecificData = false;
                _continueGameScenePath = lastLevelLoaded;
            }

            SetupStartGameButtons(true);
        }
    }

    /// <summary>
    /// Sets which entry button is visible and focused first, and wires the chapter select back
    /// button to return focus to that button.
    /// </summary>
    private void SetupStartGameButtons(bool shouldDisplayContinue)
    {
        if (shouldDisplayContinue)
        {
            startGameButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(true);
            chapterSelectButton.gameObject.SetActive(true);
            _eventSystem.firstSelectedGameObject = continueButton.gameObject;

            chapterSelectBackBtn.onClick
                .AddListener(() => _eventSystem.SetSelectedGameObject(chapterSelectButton.gameObject));
        }
        else
        {
            startGameButton.gameObject.SetActive(true);
            continueButton.gameObject.SetActive(false);
            chapterSelectButton.gameObject.SetActive(false);
            _eventSystem.firstSelectedGameObject = startGameButton.gameObject;

            // Navigation is a struct, so the copy is edited and then assigned back; editing
            // optionsButton.navigation in place would not take effect.
            var optionsButtonNavigation = optionsButton.navigation;
            // With only Start visible, moving up from Options and down from Quit both land on
            // Start.
            optionsButtonNavigation.selectOnUp = startGameButton;
            optionsButton.navigation = optionsButtonNavigation;
            var quitGameButtonNavigation = quitGameButton.navigation;
            quitGameButtonNavigation.selectOnDown = startGameButton;
            quitGameButton.navigation = quitGameButtonNavigation;
            
            chapterSelectBackBtn.onClick
                .AddListener(() => _eventSystem.SetSelectedGameObject(startGameButton.gameObject));
        }
    }
    
    public void ContinueGame()
    {
        // Clear the saved chapter data if we are using the continue button at the main menu
        if (_shouldClearChapterSpecificData)
        {
            SaveDataManager.Instance.ClearChapterSpecificSaveData();
        }
        
        IEnumerator coroutine = LoadLevelToContinueFrom(_continueGameScenePath);
        StartCoroutine(coroutine);
    }

    public void StartNewGame()
    {
        // Reset to the first level
        IEnumerator coroutine = LoadLevelToContinueFrom(buildProfile.chapters[0].sceneReferences[0]);
        StartCoroutine(coroutine);
    }

    public IEnumerator LoadLevelToContinueFrom(string scenePath)
    {
        // If the scene build index is higher than 0, proceed to load. 0 is main menu.
        if (SceneUtility.GetBuildIndexByScenePath(scenePath) > 0)
        {
            // The event system is turned off before the fade, so the menu takes no further input
            // while the screen fades out and the load starts.
            _eventSystem.enabled = false;
            SceneTransitionManager.Instance.ToggleFade(false);
            yield return new WaitForSeconds(SceneTransitionManager.Instance.fadeTime);
            
            // Since we're loading through code, we must specify we are bypassing chapter completion screen
            LevelManager.Instance.LoadScene(scenePath, true);
            
            yield return null;
        }
        else
        {
            chapterSelectButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// Fades alpha linearly over 0.25 seconds of scaled time, with selection cleared and input off,
    /// and switches interactable and raycast blocking only at the end. For example, at 60 fps each
    /// frame adds about 0.0167, so about 15 frames pass before alpha snaps to 0 or 1. At a time
    /// scale of 0 the timer never advances.
    /// </summary>
    private IEnumerator ShowHideCanvasGroup(CanvasGroup canvasGroup, bool show, Button backButton)
    {
        _eventSystem.SetSelectedGameObject(null);
        _eventSystem.enabled = false;
        
        float timer = 0;
        while (timer < 0.25f)
        {
            var progress = timer / 0.25f;

            canvasGroup.alpha = show ? progress : 1 - progress;
            
            timer += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        canvasGroup.alpha = show ? 1 : 0;
        canvasGroup.interactable = show;
        canvasGroup.blocksRaycasts = show;

        // Looked up on each call; the cancel rebinding below needs an InputSystemUIInputModule in
        // the scene.
        var currentInputModule = FindObjectOfType<InputSystemUIInputModule>();
        var newCancelActionPerformed = CancelPerformed(backButton);
        _cancelPerformedActions.Add(newCancelActionPerformed);

        foreach (var cancelAction in _cancelPerformedActions)
        {
            currentInputModule.cancel.action.performed -= cancelAction;
        }

        if (show)
        {
            currentInputModule.cancel.action.performed += newCancelActionPerformed;
        }
        
        _eventSystem.enabled = true;

        yield return null;
    }

    /// <summary>
    /// Returns a new delegate on each call. It is stored in the list so the same instance can later
    /// be removed with -=.
    /// </summary>
    private static Action<UnityEngine.InputSystem.InputAction.CallbackContext> CancelPerformed(Button backButtonToUse)
    {
        return _ => backButtonToUse.onClick.Invoke();
    }

    #region Main Menu

    public void QuitGame()
    {
        Application.Quit();
    }

    #endregion
    
    #region Chapter Select

    public void SelectFirstPlayableChapter()
    {
        _eventSystem.SetSelectedGameObject(firstPlayableChapterInList.gameObject);
    }

    public void ShowHideChapterSelect(bool show)
    {
        IEnumerator coroutine = ShowHideCanvasGroup(chapterSelectCanvasGroup, show, chapterSelectBackBtn);
        StartCoroutine(coroutine);
    }
    
    /// <summary>
    /// Unlike LoadLevelToContinueFrom, it always clears chapter-specific data and loads without
    /// checking the build index.
    /// </summary>
    public IEnumerator LoadChapter(SceneReference sceneToLoad)
    {
        SaveDataManager.Instance.ClearChapterSpecificSaveData();
        
        _eventSystem.enabled = false;
        SceneTransitionManager.Instance.ToggleFade(false);
        yield return new WaitForSeconds(SceneTransitionManager.Instance.fadeTime);
        
        // Since we're loading through code, we must specify we are bypassing chapter completion screen
        LevelManager.Instance.LoadScene(sceneToLoad.ScenePath, true);
        
        yield return null;
    }
    
    #endregion
    
    #region Options

    /// <summary>
    /// One entry per width and height pair, in the order Screen.resolutions lists them. Dropdown
    /// indices and the saved Options_Resolution value are positions in this list.
    /// </summary>
    private readonly List<Resolution> _uniqueResolutions = new ();

    private void SetupOptions()
    {
        _ambientBus = FMODUnity.RuntimeManager.GetBus("bus:/Ambient");
        _musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music");
        _sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX");
        _uiBus = FMODUnity.RuntimeManager.GetBus("bus:/UI");
        
        _fullScreenMode = Screen.fullScreenMode;
        // Dropdown order is Windowed 0, FullScreenWindow 1, ExclusiveFullScreen 2. Any other mode,
        // such as MaximizedWindow, leaves the dropdown as it is.
        switch (_fullScreenMode)
        {
            case FullScreenMode.Windowed:
                fullscreenModeDropdown.SetValueWithoutNotify(0);
                break;
            case FullScreenMode.ExclusiveFullScreen:
                fullscreenModeDropdown.SetValueWithoutNotify(2);
                break;
            case FullScreenMode.FullScreenWindow:
                fullscreenModeDropdown.SetValueWithoutNotify(1);
                break;
        }

        UpdateResolutionDropdownMenu();
        
        // Load saved values
        Invoke(nameof(LoadSavedOptionValues), 0.1f); // This is needed as setting values after volume bus initialize causes display bug.
        
        // Show build number at the bottom
        buildVersioNumber.text = Application.version;
    }

    public void ShowHideOptions(bool show)
    {
        IEnumerator coroutine = ShowHideCanvasGroup(optionsCanvasGroup, show, optionsBackBtn);
        StartCoroutine(coroutine);
    }
    
    /// <summary>
    /// Keeps the first resolution of each size and drops the rest; for example, 1920×1080 at 60 Hz
    /// and at 144 Hz become one entry. If the window size matches no entry, index 0 is selected.
    /// </summary>
    private void UpdateResolutionDropdownMenu()
    {
        foreach (Resolution resolution in Screen.resolutions)
        {
            if (!_uniqueResolutions.Any
                (res => res.width == resolution.width &&
                    res.height == resolution.height))
            {
                _uniqueResolutions.Add(resolution);
            }
        }
        
        resolutionDropdown.ClearOptions();
        var options = new List<string>();
        
        var currentResolutionIndex = 0;
        for (var i = 0; i < _uniqueResolutions.Count; i++)
        {
            string resolutionString = _uniqueResolutions[i].width + " × " + _uniqueResolutions[i].height;
            options.Add(resolutionString);
            
            // Keep track of the current display resolution
            if (_uniqueResolutions[i].width == Screen.width &&
                _uniqueResolutions[i].height == Screen.height)
            {
                currentResolutionIndex = i;
            }
        }
        
        resolutionDropdown.AddOptions(options);
        resolutionDropdown.SetValueWithoutNotify(currentResolutionIndex);
        resolutionDropdown.template.GetComponent<ScrollRect>().scrollSensitivity = resolutionDropdown.options.Count;
    }

    /// <summary>
    /// Reads both the mode and the resolution dropdowns, so one call applies both. The previous
    /// resolution is taken from the list when the window size is in it, because the revert looks it
    /// up there again by size.
    /// </summary>
    public void OnResolutionDropdownChange()
    {
        _prevFullScreenMode = Screen.fullScreenMode;
        
        _fullScreenMode = fullscreenModeDropdown.value switch
        {
            0 => FullScreenMode.Windowed,
            1 => FullScreenMode.FullScreenWindow,
            2 => FullScreenMode.ExclusiveFullScreen,
            _ => _fullScreenMode
        };

        if (_uniqueResolutions.Exists(resolution =>
                resolution.width == Screen.width && resolution.height == Screen.height))
        {
            _prevResolution = _uniqueResolutions.First(resolution =>
                resolution.width == Screen.width && resolution.height == Screen.height);
        }
        else
        {
            _prevResolution = Screen.currentResolution;
        }
        
        Resolution resolution = _uniqueResolutions[resolutionDropdown.value];
        Screen.SetResolution(resolution.width, resolution.height, _fullScreenMode);

        // Stops any countdown already running, so a second change during confirmation starts a
        // fresh countdown.
        if (_changeResolutionSequenceCoroutine != null)
        {
            StopCoroutine(_changeResolutionSequenceCoroutine);
        }
        
        _changeResolutionSequenceCoroutine = ChangeResolutionSequence();
        StartCoroutine(_changeResolutionSequenceCoroutine);
    }

    private IEnumerator _changeResolutionSequenceCoroutine = null;
    private string _acceptChangeResolutionTextTemplate;
    /// <summary>
    /// Fades the confirmation panel in over 0.25 seconds, then counts from 9 down to 0 at one
    /// second per step, about ten seconds in all. It reverts unless ValidateResolutionChange is
    /// called first.
    /// </summary>
    private IEnumerator ChangeResolutionSequence()
    {
        _eventSystem.enabled = false;
        
        float timer = 0;
        while (timer < 0.25f)
        {
            var progress = timer / 0.25f;

            validateScreenSettingsCanvasGroup.alpha = progress;
            
            timer += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        validateScreenSettingsCanvasGroup.alpha = 1;
        validateScreenSettingsCanvasGroup.interactable = true;
        validateScreenSettingsCanvasGroup.blocksRaycasts = true;
        
        _eventSystem.enabled = true;

        // The template is cached on first use because the text is overwritten at every step;
        // without the cache, a later run would format an already filled string.
        var acceptChangeResolutionTextString = _acceptChangeResolutionTextTemplate ??= acceptChangeResolutionText.text;
        for (int countdown = 9; countdown >= 0; countdown--)
        {
            acceptChangeResolutionText.text = string.Format(acceptChangeResolutionTextString, countdown);
            yield return new WaitForSeconds(1);
        }
        
        ValidateResolutionChange(false);
    }

    /// <summary>
    /// Stops the stored countdown so the timeout cannot revert after an answer. The countdown also
    /// reaches this method itself with false. It must follow a resolution change, since it stops
    /// that coroutine.
    /// </summary>
    public void ValidateResolutionChange(bool accept)
    {
        StopCoroutine(_changeResolutionSequenceCoroutine);
        
        IEnumerator coroutine = CloseChangeResolutionWindowSequence(accept);
        StartCoroutine(coroutine);
    }

    private IEnumerator CloseChangeResolutionWindowSequence(bool acceptChange)
    {
        // If canceling, update the resolution to the previous value
        if (!acceptChange)
        {
            // First throws InvalidOperationException when no list entry has the previous size.
            var indexOfPreviousResolution = _uniqueResolutions.IndexOf(_uniqueResolutions.First(resolution =>
                resolution.width == _prevResolution.width &&
                resolution.height == _prevResolution.height));
            resolutionDropdown.SetValueWithoutNotify(indexOfPreviousResolution);

            switch (_prevFullScreenMode)
            {
                case FullScreenMode.Windowed:
                    fullscreenModeDropdown.SetValueWithoutNotify(0);
                    break;
                case FullScreenMode.FullScreenWindow:
                    fullscreenModeDropdown.SetValueWithoutNotify(1);
                    break;
                case FullScreenMode.ExclusiveFullScreen:
                    fullscreenModeDropdown.SetValueWithoutNotify(2);
                    break;
            }
            
            _fullScreenMode = _prevFullScreenMode;
            Screen.SetResolution(_prevResolution.width, _prevResolution.height, _fullScreenMode);
        }
        
        _eventSystem.enabled = false;
        
        float timer = 0;
        while (timer < 0.25f)
        {
            var progress = timer / 0.25f;

            validateScreenSettingsCanvasGroup.alpha = 1 - progress;
            
            timer += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        
        // Runs after the fade in both branches, so accepted and reverted values alike are stored.
        SaveOptions();
        
        validateScreenSettingsCanvasGroup.alpha = 0;
        validateScreenSettingsCanvasGroup.interactable = false;
        validateScreenSettingsCanvasGroup.blocksRaycasts = false;
        
        _eventSystem.SetSelectedGameObject(optionsBackBtn.gameObject);
        _eventSystem.enabled = true;

        yield return null;
    }

    public void UpdateDitheringStrength(float newDitherStrength)
    {
        // Slider steps 0 to 3 map to 0, 0.4, 0.7 and 1. Any other value, such as 1.5, matches no
        // case and gives 1.
        var ditherStrength = newDitherStrength switch
        {
            0 => 0,
            1 => 0.4f,
            2 => 0.7f,
            3 => 1f,
            _ => 1f
        };
        
        Shader.SetGlobalFloat(DitherStrength, ditherStrength);
        SaveOptions();
    }

    public void UpdateMusicVolume(float newMusicVolume)
    {
        _musicBus.setVolume(newMusicVolume);
        
        SaveOptions();
    }

    public void UpdateEffectsVolume(float newEffectsVolume)
    {
        // One slider sets all three buses; only its value is saved, under Options_SFX.
        _ambientBus.setVolume(newEffectsVolume);
        _sfxBus.setVolume(newEffectsVolume);
        _uiBus.setVolume(newEffectsVolume);
        
        SaveOptions();
    }
    
    /// <summary>
    /// Besides writing the saved value, it enables only the chapter buttons that FindObjectsOfType
    /// finds at the moment of the call.
    /// </summary>
    public void UnlockAllLevels()
    {
        SaveDataManager.Instance.AddValue("LastNewChapterCompleted", 20, false);
        
        foreach (CustomLogic_Beta_ChapterSelectButton chapterSelectButton in
                 FindObjectsOfType<CustomLogic_Beta_ChapterSelectButton>())
        {
            chapterSelectButton.thisButton.interactable = true;
        }
    }

    /// <summary>
    /// Only shows the confirmation panel; nothing is deleted until ValidateResetSaveData(true).
    /// </summary>
    public void ResetSaveData()
    {
        IEnumerator coroutine = ShowHideCanvasGroup(validateDeleteSaveDataCanvasGroup, true,
            validateDeleteSaveDataCanvasBackBtn);
        StartCoroutine(coroutine);
    }

    public void ValidateResetSaveData(bool accept)
    {
        if (accept)
        {
            // Options are written again after the wipe so settings survive, and then the active
            // scene is reloaded through LoadChapter.
            SaveDataManager.Instance.ClearSaveData();
            SaveOptions();

            SceneReference sceneRef = new SceneReference {ScenePath = SceneManager.GetActiveScene().path};
            IEnumerator coroutine = LoadChapter(sceneRef);
            StartCoroutine(coroutine);
        }
        else
        {
            IEnumerator coroutine = ShowHideCanvasGroup(validateDeleteSaveDataCanvasGroup, false,
                validateDeleteSaveDataCanvasBackBtn);
            StartCoroutine(coroutine);
        }
    }
    
    /// <summary>
    /// Index order must match the language dropdown. An unknown index keeps the current language.
    /// </summary>
    public void ToggleLanguage(int languageIdx)
    {
        var language = languageIdx switch
        {
            0 => "English",
            1 => "French",
            2 => "German",
            3 => "Portuguese (Brazil)",
            4 => "Spanish",
            _ => I2.Loc.LocalizationManager.CurrentLanguage,
        };

        I2.Loc.LocalizationManager.CurrentLanguage = language;
        SaveOptions();
    }
    
    /// <summary>
    /// Writes each option only when it differs from the stored value. A missing key reads as null,
    /// and null never equals a value, so every option is written on the first save.
    /// </summary>
    private void SaveOptions()
    {
        var saveDataManager = SaveDataManager.Instance;
        
        if (saveDataManager.CheckSavedInt("Options_WindowMode") != fullscreenModeDropdown.value)
        {
            saveDataManager.AddValue("Options_WindowMode", fullscreenModeDropdown.value, false);
        }
        
        if (saveDataManager.CheckSavedInt("Options_Resolution") != resolutionDropdown.value)
        {
            saveDataManager.AddValue("Options_Resolution", resolutionDropdown.value, false);
        }
        
        if (saveDataManager.CheckSavedInt("Options_Language") != languageDropdown.value)
        {
            saveDataManager.AddValue("Options_Language", languageDropdown.value, false);
        }

        if (saveDataManager.CheckSavedFloat("Options_SFX") != sfxVolumeSlider.value)
        {
            saveDataManager.AddValue("Options_SFX", sfxVolumeSlider.value, false);
        }
        
        if (saveDataManager.CheckSavedFloat("Options_Music") != musicVolumeSlider.value)
        {
            saveDataManager.AddValue("Options_Music", musicVolumeSlider.value, false);
        }
        
        if (saveDataManager.CheckSavedFloat("Options_Dither") != ditherIntensitySlider.value)
        {
            saveDataManager.AddValue("Options_Dither", ditherIntensitySlider.value, false);
        }
    }

    /// <summary>
    /// A missing key falls back to the control's current value. Values are set without notify, so
    /// no change handler or SaveOptions runs. Only the volumes are pushed to the buses here; window
    /// mode, resolution, language and dither change only what the controls display.
    /// </summary>
    private void LoadSavedOptionValues()
    {
        var saveDataManager = SaveDataManager.Instance;
        
        var windowModeCheck = saveDataManager.CheckSavedInt("Options_WindowMode");
        fullscreenModeDropdown.SetValueWithoutNotify(windowModeCheck ?? fullscreenModeDropdown.value);
        
        var resolutionCheck = saveDataManager.CheckSavedInt("Options_Resolution");
        resolutionDropdown.SetValueWithoutNotify(resolutionCheck ?? resolutionDropdown.value);
        Debug.Log($"setting resolution dropdown value to {resolutionDropdown.value}");
        
        var languageCheck = saveDataManager.CheckSavedInt("Options_Language");
        languageDropdown.SetValueWithoutNotify(languageCheck ?? languageDropdown.value);
        
        var sfxVolumeCheck = saveDataManager.CheckSavedFloat("Options_SFX");
        sfxVolumeSlider.SetValueWithoutNotify(sfxVolumeCheck ?? sfxVolumeSlider.value);
        _ambientBus.setVolume(sfxVolumeSlider.value);
        _sfxBus.setVolume(sfxVolumeSlider.value);
        _uiBus.setVolume(sfxVolumeSlider.value);
        
        var musicVolumeCheck = saveDataManager.CheckSavedFloat("Options_Music");
        musicVolumeSlider.SetValueWithoutNotify(musicVolumeCheck ?? musicVolumeSlider.value);
        _musicBus.setVolume(musicVolumeSlider.value);
        
        var ditherStrengthCheck = saveDataManager.CheckSavedFloat("Options_Dither");
        ditherIntensitySlider.SetValueWithoutNotify(ditherStrengthCheck ?? ditherIntensitySlider.value);
    }

    #endregion;
}
