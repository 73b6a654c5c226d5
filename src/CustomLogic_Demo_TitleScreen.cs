/*
 * Drives the title screen: the start sequence, quitting, and an options panel for display mode,
 * resolution, language, dithering and the music and effects volumes. Start reads the current FMOD
 * bus volumes, screen mode, resolution list and saved language into the controls without firing
 * their callbacks, and rearranges the menu buttons. Dropdowns, sliders and buttons then call the
 * public methods. A resolution change is applied at once and opens a confirmation window with a
 * ten-second countdown. That window is closed by ValidateResolutionChange, which keeps the new
 * setting or restores the previous one. Panel fades disable the EventSystem so input is ignored
 * until each fade completes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CustomLogic_Demo_TitleScreen : MonoBehaviour
{
    public SceneReference levelToLoad;
    public float force = 100;
    [Space] public Rigidbody[] rigidbodiesToMakeKinematic;
    [Space] public ColorPaletteScriptableObject tutorialLevelColorPalette;
    [Space] public CanvasGroup optionsCanvasGroup;
    public TMP_Dropdown resolutionDropdown;
    public TMP_Dropdown fullscreenModeDropdown;
    public TMP_Dropdown languageDropdown;
    public CanvasGroup changeResolutionWindowCanvasGroup;
    public TMP_Text acceptChangeResolutionText;
    [Space] public Slider musicSlider;
    public Slider effectsSlider;
    public Button optionsBackBtn;
    [Space] public List<GameObject> objectsToDeactivateOnSwitch;
    [Space] public Button optionsBtn;
    public Button quitBtn;
    public Button wishlistBtn;
    [Space] public List<GameObject> objectsToDeactivateInNonSteamBuilds;
    
    /// <summary>
    /// Holds one entry per width × height pair, in the order Screen.resolutions lists them;
    /// resolutionDropdown option indices map directly onto this list.
    /// </summary>
    private readonly List<Resolution> _uniqueResolutions = new();
    private EventSystem _eventSystem;
    private FullScreenMode _fullScreenMode;
    /// <summary>
    /// Kept so ValidateResolutionChange can stop the countdown that OnResolutionDropdownChange
    /// started.
    /// </summary>
    private IEnumerator _changeResolutionSequenceCoroutine;
    /// <summary>
    /// Together with _prevFullScreenMode, this is the setting restored when a resolution change is
    /// rejected or times out.
    /// </summary>
    private Resolution _prevResolution;
    private FullScreenMode _prevFullScreenMode;
    private FMOD.Studio.Bus _ambientBus;
    private FMOD.Studio.Bus _musicBus;
    private FMOD.Studio.Bus _sfxBus;
    private FMOD.Studio.Bus _uiBus;
    
    private void Start()
    {
        _ambientBus = FMODUnity.RuntimeManager.GetBus("bus:/Ambient");
        _musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music");
        _sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX");
        _uiBus = FMODUnity.RuntimeManager.GetBus("bus:/UI");
        
        // The sliders use the bus volumes' own scale, and the UpdateMusicVolume and
        // UpdateEffectsVolume handlers write the value back to the buses unchanged. The effects
        // slider reads only the SFX bus, although its handler also sets the Ambient and UI buses.
        _musicBus.getVolume(out var musicVolume);
        musicSlider.SetValueWithoutNotify(musicVolume);
        _sfxBus.getVolume(out var effectsVolume);
        effectsSlider.SetValueWithoutNotify(effectsVolume);
        
        _eventSystem = EventSystem.current;
        
        // Deactivate steam-only buttons
        foreach (var obj in objectsToDeactivateInNonSteamBuilds)
        {
            obj.SetActive(false);
        }
        
        // Move quit button up to wishlist button position and set the navigation
        quitBtn.transform.position = wishlistBtn.transform.position;
        // Navigation is a struct, so each one is copied, edited and assigned back; editing the
        // property in place would not compile.
        var optionsBtnNavigation = optionsBtn.navigation;
        optionsBtnNavigation.selectOnDown = quitBtn;
        optionsBtn.navigation = optionsBtnNavigation;
        var quitBtnNavigation = quitBtn.navigation;
        quitBtnNavigation.selectOnUp = optionsBtn;
        quitBtn.navigation = quitBtnNavigation;
        
        _fullScreenMode = Screen.fullScreenMode;
        // Dropdown indices are 0 exclusive, 1 borderless window, 2 windowed; any other mode, such
        // as a maximized window, leaves the dropdown at its current value.
        switch (_fullScreenMode)
        {
            case FullScreenMode.ExclusiveFullScreen:
                fullscreenModeDropdown.SetValueWithoutNotify(0);
                break;
            case FullScreenMode.FullScreenWindow:
                fullscreenModeDropdown.SetValueWithoutNotify(1);
                break;
            case FullScreenMode.Windowed:
                fullscreenModeDropdown.SetValueWithoutNotify(2);
                break;
        }
        
        UpdateResolutionDropdownMenu();
        // The saved index wins; if nothing is saved, the dropdown keeps its current value.
        languageDropdown.SetValueWithoutNotify(SaveDataManager.Instance.CheckSavedInt("Options_Language") ?? languageDropdown.value);
        
        SaveDataManager.Instance.ClearChapterSpecificSaveData();
        if (BackgroundMusic.Instance != null)
        {
            BackgroundMusic.Instance.StopBackgroundMusic();
        }
    }

    public void ToggleLanguage(int languageIdx)
    {
        // Indices outside 0–4 leave the current language unchanged.
        I2.Loc.LocalizationManager.CurrentLanguage = languageIdx switch
        {
            0 => "English",
            1 => "French",
            2 => "German",
            3 => "Portuguese (Brazil)",
            4 => "Spanish",
            _ => I2.Loc.LocalizationManager.CurrentLanguage
        };

        // Writes language in savefile only when there is a change
        if (SaveDataManager.Instance.CheckSavedInt("Options_Language") != languageDropdown.value)
        {
            SaveDataManager.Instance.AddValue("Options_Language", languageDropdown.value, false);
        }
    }
    
    private void UpdateResolutionDropdownMenu()
    {
        var resolutions = Screen.resolutions;
        // Screen.resolutions can list the same size several times, for example at different
        // refresh rates. Only the first entry for each size is kept.
        foreach (var resolution in resolutions)
        {
            if (!_uniqueResolutions.Any(res => res.width == resolution.width && res.height == resolution.height))
            {
                _uniqueResolutions.Add(resolution);
            }
        }
        resolutionDropdown.ClearOptions();
        
        var resolutionOptions = new List<string>();
        var currentIndex = 0;
        for (var i = 0; i < _uniqueResolutions.Count; i++)
        {
            var resolutionOption = $"{_uniqueResolutions[i].width} × {_uniqueResolutions[i].height}";
            resolutionOptions.Add(resolutionOption);
            
            // If no entry matches the current window size, currentIndex stays 0 and the first
            // option is shown.
            if (_uniqueResolutions[i].width == Screen.width && _uniqueResolutions[i].height == Screen.height)
            {
                currentIndex = i;
            }
        }
        resolutionDropdown.AddOptions(resolutionOptions);
        resolutionDropdown.SetValueWithoutNotify(currentIndex);
        // Sets the scroll step to the number of options, e.g. 12 resolutions give a sensitivity of
        // 12.
        resolutionDropdown.template.GetComponent<ScrollRect>().scrollSensitivity = resolutionDropdown.options.Count;
    }

    public void StartDemo()
    {
        StartCoroutine(StartDemoSequence());
    }

    private IEnumerator StartDemoSequence()
    {
        // The EventSystem stays disabled from here on, so no further menu input is accepted before
        // the scene loads.
        _eventSystem.enabled = false;
        PostProcessing.Instance.SetColorPalette(tutorialLevelColorPalette);
        foreach (var rb in rigidbodiesToMakeKinematic)
        {
            // Each body is switched off kinematic and given a single push left and slightly up;
            // the vector (-1, 0.25, 0) is multiplied by force.
            rb.isKinematic = false;
            rb.AddForce((Vector3.left + Vector3.up * 0.25f) * force, ForceMode.Force);
        }
        
        yield return new WaitForSeconds(1.25f);
        SceneTransitionManager.Instance.ToggleFade(false);
        // Waits one fadeTime, so the scene loads only after the fade has run.
        Invoke(nameof(LoadScene), SceneTransitionManager.Instance.fadeTime);
        
        yield return null;
    }
    
    private void LoadScene()
    {
        LevelManager.Instance.LoadScene(levelToLoad.ScenePath, true);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void WishlistGame()
    {
    }

    public void ShowOptions(bool show)
    {
        var sequence = ShowOptionsSequence(show);
        StartCoroutine(sequence);
    }

    private IEnumerator ShowOptionsSequence(bool show)
    {
        // Clears the selection and blocks input while the panel fades in or out.
        _eventSystem.SetSelectedGameObject(null);
        _eventSystem.enabled = false;
        
        var timer = 0f;
        // Fades alpha linearly over 0.25 s. The final value reached inside the loop is below 1, so
        // it is snapped afterwards.
        while (timer < 0.25f)
        {
            var lerp = timer / 0.25f;
            optionsCanvasGroup.alpha = show ? lerp : 1 - lerp;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        optionsCanvasGroup.alpha = show ? 1 : 0;
        // Interaction and raycast blocking follow visibility, so a hidden panel cannot receive
        // clicks.
        optionsCanvasGroup.interactable = show;
        optionsCanvasGroup.blocksRaycasts = show;
        _eventSystem.enabled = true;
        
        yield return null;
    }

    public void OnResolutionDropdownChange()
    {
        // The previous mode comes from the live screen, not from _fullScreenMode, so it reflects
        // what is actually applied.
        _prevFullScreenMode = Screen.fullScreenMode;
        switch (fullscreenModeDropdown.value)
        {
            case 0:
                _fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
            case 1:
                _fullScreenMode = FullScreenMode.FullScreenWindow;
                break;
            case 2:
                _fullScreenMode = FullScreenMode.Windowed;
                break;
        }
        // Prefers the matching entry in _uniqueResolutions so that a revert can find its dropdown
        // index. It falls back to Screen.currentResolution when the window size is not in the
        // list.
        _prevResolution = _uniqueResolutions.Exists(resolution => resolution.width == Screen.width && resolution.height == Screen.height) ? _uniqueResolutions.First(resolution => resolution.width == Screen.width && resolution.height == Screen.height) : Screen.currentResolution;
        
        // Both dropdowns are read together, so changing either one applies the full pair.
        var resolution = _uniqueResolutions[resolutionDropdown.value];
        Screen.SetResolution(resolution.width, resolution.height, _fullScreenMode);

        _changeResolutionSequenceCoroutine = ChangeResolutionSequence();
        StartCoroutine(_changeResolutionSequenceCoroutine);
    }
    private IEnumerator ChangeResolutionSequence()
    {
        _eventSystem.enabled = false;
        var timer = 0f;
        while (timer < 0.25f)
        {
            var lerp = timer / 0.25f;
            changeResolutionWindowCanvasGroup.alpha = lerp;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        changeResolutionWindowCanvasGroup.alpha = 1;
        changeResolutionWindowCanvasGroup.interactable = true;
        changeResolutionWindowCanvasGroup.blocksRaycasts = true;
        _eventSystem.enabled = true;
        
        // The countdown is decremented before display, so the text reads 9, 8 … 0 at one-second
        // steps. After ten waits it reverts by calling ValidateResolutionChange(false).
        var countdown = 10;
        while (countdown > 0)
        {
            acceptChangeResolutionText.text = $"Accept the resolution settings?\nThe resolution change will automatically\nrevert after {--countdown} seconds.";
            yield return new WaitForSeconds(1);
        }
        
        ValidateResolutionChange(false);
    }
    private IEnumerator CloseChangeResolutionWindowSequence(bool acceptChange)
    {
        // Reverting restores both dropdowns silently, so no change callbacks fire, and then
        // reapplies the stored resolution and mode.
        if (!acceptChange)
        {
            // Looks up _prevResolution by size in _uniqueResolutions to get its dropdown index.
            var index = _uniqueResolutions.IndexOf(_uniqueResolutions.First(resolution => resolution.width == _prevResolution.width && resolution.height == _prevResolution.height));
            resolutionDropdown.SetValueWithoutNotify(index);
            
            switch (_prevFullScreenMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    fullscreenModeDropdown.SetValueWithoutNotify(0);
                    break;
                case FullScreenMode.FullScreenWindow:
                    fullscreenModeDropdown.SetValueWithoutNotify(1);
                    break;
                case FullScreenMode.Windowed:
                    fullscreenModeDropdown.SetValueWithoutNotify(2);
                    break;
            }
            _fullScreenMode = _prevFullScreenMode;
            Screen.SetResolution(_prevResolution.width, _prevResolution.height, _fullScreenMode);    
        }
        
        _eventSystem.enabled = false;
        var timer = 0f;
        while (timer < 0.25f)
        {
            var lerp = timer / 0.25f;
            changeResolutionWindowCanvasGroup.alpha = 1 - lerp;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        changeResolutionWindowCanvasGroup.alpha = 0;
        changeResolutionWindowCanvasGroup.interactable = false;
        changeResolutionWindowCanvasGroup.blocksRaycasts = false;
        _eventSystem.enabled = true;
        
        yield return null;
    }
    public void ValidateResolutionChange(bool accept)
    {
        // Stops the countdown before closing, so it cannot trigger an automatic revert afterwards.
        // Expects OnResolutionDropdownChange to have run first, because that is where the
        // coroutine is stored.
        StopCoroutine(_changeResolutionSequenceCoroutine);
        var sequence = CloseChangeResolutionWindowSequence(accept);
        StartCoroutine(sequence);
    }
    
    public void UpdateDitheringStrength(float newDitherStrength)
    {
        // Lerp clamps its t, so an input of 0 gives 0.4, 1 gives 0.7, and 2 or more gives 1.
        var ditherStrength = Mathf.Lerp(0.4f, 1, newDitherStrength / 2); // Avoids black screen when strength is too low
        Shader.SetGlobalFloat("DitherStrength", ditherStrength);
    }
    
    public void UpdateMusicVolume(float newMusicVolume)
    {
        _musicBus.setVolume(newMusicVolume);
    }
    
    public void UpdateEffectsVolume(float newEffectsVolume)
    {
        // A single effects value drives three buses at once.
        _ambientBus.setVolume(newEffectsVolume);
        _sfxBus.setVolume(newEffectsVolume);
        _uiBus.setVolume(newEffectsVolume);
    }
}
