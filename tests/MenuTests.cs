/*
 * Runs xUnit tests for the menus against the test host. Each test builds a scene through the
 * MenuScenes builders, acts as the player does (clicking buttons, changing dropdowns and sliders,
 * performing input actions, dragging), advances frames or host time, and then asserts on the UI
 * state, the save store, the screen settings, FMOD bus volumes and the scene that ends up active.
 * Values are seeded in the save store before a menu loads so that Start reads them. Loads are
 * checked in two steps: first that the current scene is still active during the fade, then that
 * the target path finishes loading within a frame budget.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The full title screen: start, continue, chapter select, options, reset, cancel.</summary>
public class MenuBetaTitleTests : EngineTest
{
    [Fact]
    public void WithNoSaveOnlyStartShowsAndStartsTheFirstChapterAfterTheFade()
    {
        // No values are stored, so the title starts without a save.
        var scene = MenuBetaTitle.Load();
        var title = scene.Title;
        Assert.True(title.startGameButton.gameObject.activeSelf);
        Assert.False(title.continueButton.gameObject.activeSelf);
        Assert.False(title.chapterSelectButton.gameObject.activeSelf);

        MenuScenes.Click(title.startGameButton);
        // Half a second into the fade the title is still the active scene; the chapter loads only
        // afterwards.
        Host.RunFor(0.5f);
        Assert.Equal(MenuScenes.TitlePath, SceneManager.GetActiveScene().path);
        Assert.True(MenuScenes.RunUntilLoaded(MenuScenes.ChapterPaths[0]));
    }

    [Theory]
    [InlineData(1, "", 1, true)]     // a chapter alone resumes at that chapter's button, clearing chapter data
    [InlineData(1, "level", 2, false)] // a saved level name wins and keeps chapter data
    [InlineData(-1, "level", 2, false)] // a level name with no chapter keeps chapter data too
    [InlineData(7, "", -1, true)]    // no button carries the chapter: chapter select opens instead
    public void ContinueResumesTheSavedPlace(int chapter, string level, int expectedChapter, bool clearsKeys)
    {
        // Key is stored as 2 in every case and used to tell whether chapter data was cleared: it
        // reads 0 once cleared.
        var save = MenuScenes.SaveStore();
        // A negative chapter means LastChapterCompleted is never written.
        if (chapter >= 0) save.AddValue("LastChapterCompleted", chapter, false);
        // Any non-empty level stores ChapterPaths[2], which is why those cases expect chapter 2.
        if (level != "") save.AddValue("LastLevelLoaded", MenuScenes.ChapterPaths[2], false);
        save.AddValue("Key", 2, false);
        var title = MenuBetaTitle.Load().Title;
        Assert.False(title.startGameButton.gameObject.activeSelf);
        // With a save, Continue is the button selected first.
        Assert.Equal(title.continueButton.gameObject, EventSystem.current.firstSelectedGameObject);

        MenuScenes.Click(title.continueButton);
        Assert.Equal(clearsKeys ? 0 : 2, SaveDataManager.Instance.CheckSavedInt("Key"));
        // A negative expected chapter is the case where no chapter button carries the saved
        // chapter (7 of 3), so the chapter select opens instead.
        if (expectedChapter < 0)
        {
            Host.RunFor(0.5f);
            Assert.Equal(1f, title.chapterSelectCanvasGroup.alpha);
            Assert.True(title.chapterSelectCanvasGroup.interactable);
        }
        else Assert.True(MenuScenes.RunUntilLoaded(MenuScenes.ChapterPaths[expectedChapter]));
    }

    [Fact]
    public void ChapterSelectUnlocksUpToTheLastNewChapterAndLoadsTheChosenOne()
    {
        // LastNewChapterCompleted 1 with three chapters should unlock buttons 0 and 1 only.
        var save = MenuScenes.SaveStore();
        save.AddValue("LastChapterCompleted", 0, false);
        save.AddValue("LastNewChapterCompleted", 1, false);
        save.AddValue("Key", 1, false);
        var scene = MenuBetaTitle.Load();
        Assert.Equal(new[] { true, true, false }, scene.Chapters.Select(c => c.thisButton.interactable));

        MenuScenes.Click(scene.Title.chapterSelectButton);
        Host.RunFor(0.5f);
        Assert.Equal(1f, scene.Title.chapterSelectCanvasGroup.alpha);
        Assert.Equal(scene.Chapters[0].gameObject, EventSystem.current.currentSelectedGameObject);

        // Click only presses an interactable button, so the locked chapter does nothing and no
        // load starts.
        MenuScenes.Click(scene.Chapters[2].thisButton); // locked: nothing happens
        MenuScenes.Click(scene.Chapters[1].thisButton);
        // Choosing a chapter resets the stored Key from 1 to 0.
        Assert.Equal(0, SaveDataManager.Instance.CheckSavedInt("Key"));
        Host.RunFor(0.5f);
        Assert.Equal(MenuScenes.TitlePath, SceneManager.GetActiveScene().path);
        Assert.True(MenuScenes.RunUntilLoaded(MenuScenes.ChapterPaths[1]));
    }

    [Theory]
    [InlineData(new int[0], 0)]
    [InlineData(new[] { 0 }, 1)]
    [InlineData(new[] { 0, 1 }, 2)]
    public void TheFirstPlayableChapterIsTheFirstUnlockedButtonInTheList(int[] lockedInInspector, int expected)
    {
        // A save past every chapter means only the inspector locks decide which button is first
        // playable.
        MenuScenes.SaveStore().AddValue("LastNewChapterCompleted", 5, false);
        var scene = MenuBetaTitle.Load(lockedInInspector);
        scene.Title.SelectFirstPlayableChapter();
        // With buttons 0 and 1 locked, selection lands on button 2, the first that is not locked.
        Assert.Equal(scene.Chapters[expected].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AResolutionChangeRevertsWhenNotConfirmedBeforeTheCountdownEnds()
    {
        var title = MenuBetaTitle.Load().Title;
        // The resolution options are filled in at load and index 2 (1920 × 1080) starts selected.
        Assert.Equal(new[] { "1280 × 720", "1600 × 900", "1920 × 1080" }, title.resolutionDropdown.options.Select(o => o.text));
        Assert.Equal(2, title.resolutionDropdown.value);
        MenuScenes.Click(title.optionsButton);
        Host.RunFor(0.5f);

        // Setting the value fires onValueChanged, so the screen size changes immediately, before
        // any confirmation.
        title.resolutionDropdown.value = 0;
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Host.RunFor(0.5f);
        Assert.Equal(1f, title.validateScreenSettingsCanvasGroup.alpha);
        // Half a second in, the countdown reads 9 s.
        Assert.Equal("Keep these settings? Reverting in 9 s", title.acceptChangeResolutionText.text);

        // With no confirmation, the resolution and the dropdown revert to 1920 × 1080 and the
        // dialog hides; the stored Options_Resolution stays 2.
        Host.RunFor(10.5f);
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        Assert.Equal(2, title.resolutionDropdown.value);
        Assert.Equal(0f, title.validateScreenSettingsCanvasGroup.alpha);
        Assert.Equal(2, SaveDataManager.Instance.CheckSavedInt("Options_Resolution"));

        // A second change restarts the countdown, which drops one second per second: 9 s, then 4 s
        // five seconds later.
        title.resolutionDropdown.value = 1;
        Host.RunFor(0.5f);
        Assert.Equal("Keep these settings? Reverting in 9 s", title.acceptChangeResolutionText.text);
        Host.RunFor(5f);
        Assert.Equal("Keep these settings? Reverting in 4 s", title.acceptChangeResolutionText.text);
    }

    [Fact]
    public void OptionsApplyAreSavedAndShowAgainNextTime()
    {
        // Loads a single-term CSV whose columns follow the language dropdown, so index 1 is
        // French.
        I2.Loc.LocalizationManager.LoadLanguageData("Key,English,French,German,Portuguese (Brazil),Spanish\nHello,Hello,Bonjour,Hallo,Olá,Hola\n");
        var scene = MenuBetaTitle.Load();
        var title = scene.Title;
        MenuScenes.Click(title.optionsButton);
        Host.RunFor(0.5f);

        // Resolution 1600 × 900 in windowed mode, kept through the confirmation dialog.
        title.resolutionDropdown.value = 1;
        title.fullscreenModeDropdown.value = 0;
        Host.RunFor(0.5f);
        MenuScenes.Click(scene.AcceptResolution);
        Host.RunFor(0.5f);
        Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal(0f, title.validateScreenSettingsCanvasGroup.alpha);

        title.languageDropdown.value = 1;
        title.musicVolumeSlider.value = 0.3f;
        title.sfxVolumeSlider.value = 0.6f;
        // The test pins dither slider value 2 to a global DitherStrength of 0.7.
        title.ditherIntensitySlider.value = 2f;
        Assert.Equal("French", I2.Loc.LocalizationManager.CurrentLanguage);
        Assert.Equal(0.3f, MenuScenes.Bus("bus:/Music"));
        // The effects slider sets the ambient, SFX and UI buses together.
        Assert.All(new[] { "bus:/Ambient", "bus:/SFX", "bus:/UI" }, bus => Assert.Equal(0.6f, MenuScenes.Bus(bus)));
        Assert.Equal(0.7f, Shader.GetGlobalFloat("DitherStrength"));

        // Next time the game starts, the title shows the saved values and the buses follow them.
        Host.Reset();
        // Resetting the host and reloading PlayerPrefs stands for a restart; the values must come
        // back from what the menu saved.
        PlayerPrefs.Reload();
        title = MenuBetaTitle.Load().Title;
        // The dropdowns and sliders show the saved values, and the buses are restored from them.
        Assert.Equal((1, 0, 1), (title.resolutionDropdown.value, title.fullscreenModeDropdown.value, title.languageDropdown.value));
        Assert.Equal((0.3f, 0.6f, 2f), (title.musicVolumeSlider.value, title.sfxVolumeSlider.value, title.ditherIntensitySlider.value));
        Assert.Equal((0.3f, 0.6f), (MenuScenes.Bus("bus:/Music"), MenuScenes.Bus("bus:/UI")));
    }

    [Fact]
    public void ResetSaveDataAsksThenWipesTheSaveKeepsTheOptionsAndReloads()
    {
        var save = MenuScenes.SaveStore();
        save.AddValue("LastChapterCompleted", 1, false);
        save.AddValue("LastNewChapterCompleted", 1, false);
        var scene = MenuBetaTitle.Load();
        MenuScenes.Click(scene.Title.optionsButton);
        Host.RunFor(0.5f);
        // Music is changed before the reset, to check that options survive the wipe.
        scene.Title.musicVolumeSlider.value = 0.25f;

        MenuScenes.Click(scene.ResetSave);
        Host.RunFor(0.5f);
        Assert.Equal(1f, scene.Title.validateDeleteSaveDataCanvasGroup.alpha);
        // Answering No closes the dialog and leaves the save intact.
        MenuScenes.Click(scene.Title.validateDeleteSaveDataCanvasBackBtn);
        Host.RunFor(0.5f);
        Assert.Equal(0f, scene.Title.validateDeleteSaveDataCanvasGroup.alpha);
        Assert.Equal(1, SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted"));

        MenuScenes.Click(scene.ResetSave);
        Host.RunFor(0.5f);
        MenuScenes.Click(scene.ConfirmReset);
        // Current changes only when the title builder runs again, which shows that confirming
        // reloaded the title.
        Assert.True(Host.RunUntil(() => MenuBetaTitle.Current != scene && !LevelManager.Instance.IsLoading(), 900));
        MenuScenes.Settle(); // the wipe and the fade each reload the title
        Assert.Equal(MenuScenes.TitlePath, SceneManager.GetActiveScene().path);
        // The progress value is gone, the music option is kept, and with no save only Start shows
        // again.
        Assert.Null(SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted"));
        Assert.Equal(0.25f, SaveDataManager.Instance.CheckSavedFloat("Options_Music"));
        Assert.True(MenuBetaTitle.Current.Title.startGameButton.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CancelPressesTheOpenPanelsBackButton()
    {
        MenuScenes.SaveStore().AddValue("LastChapterCompleted", 0, false);
        var title = MenuBetaTitle.Load().Title;
        // The cancel action of the UI input module is the one the player's cancel key performs.
        var cancel = Object.FindObjectOfType<InputSystemUIInputModule>().cancel.action;
        MenuScenes.Click(title.chapterSelectButton);
        Host.RunFor(0.5f);

        cancel.Perform(1f);
        Host.RunFor(0.5f);
        Assert.Equal(0f, title.chapterSelectCanvasGroup.alpha);
        Assert.False(title.chapterSelectCanvasGroup.interactable);
        // Closing chapter select returns the selection to the button that opened it.
        Assert.Equal(title.chapterSelectButton.gameObject, EventSystem.current.currentSelectedGameObject);

        MenuScenes.Click(title.optionsButton);
        Host.RunFor(0.5f);
        Assert.Equal(1f, title.optionsCanvasGroup.alpha);
        cancel.Perform(1f);
        Host.RunFor(0.5f);
        Assert.Equal(0f, title.optionsCanvasGroup.alpha);

        // The reset dialog over the options panel: cancel closes only the dialog.
        MenuScenes.Click(title.optionsButton);
        Host.RunFor(0.5f);
        // The dialog is opened by calling ResetSaveData directly, over the open options panel.
        title.ResetSaveData();
        Host.RunFor(0.5f);
        cancel.Perform(1f);
        Host.RunFor(0.5f);
        // Only the top dialog closes; the options panel stays at alpha 1.
        Assert.Equal((0f, 1f), (title.validateDeleteSaveDataCanvasGroup.alpha, title.optionsCanvasGroup.alpha));
    }
}

/// <summary>The demo's title screen.</summary>
public class MenuDemoTitleTests : EngineTest
{
    [Fact]
    public void StartSetsThePalettePushesTheBlocksFadesAndLoadsTheDemoLevel()
    {
        // Bus volumes set before load should appear on the demo sliders.
        RuntimeManager.GetBus("bus:/Music").setVolume(0.4f);
        RuntimeManager.GetBus("bus:/SFX").setVolume(0.7f);
        var scene = MenuDemoTitle.Load();
        Assert.Equal((0.4f, 0.7f), (scene.Title.musicSlider.value, scene.Title.effectsSlider.value));
        Assert.False(scene.Wishlist.gameObject.activeSelf);

        MenuScenes.Click(scene.Start);
        // The palette is applied on the click itself, before any frame runs.
        Assert.Same(scene.Title.tutorialLevelColorPalette, PostProcessing.Instance.colorPalette);
        Assert.All(scene.Title.rigidbodiesToMakeKinematic, body =>
        {
            Assert.False(body.isKinematic);
            Assert.Equal(new Vector3(-2f, 0.5f, 0f), body.velocity); // (-100, 25, 0) for one 0.02 s physics step
        });
        // Two seconds into the fade, the title is still the active scene.
        Host.RunFor(2f);
        Assert.Equal(MenuScenes.TitlePath, SceneManager.GetActiveScene().path);
        Assert.True(MenuScenes.RunUntilLoaded(MenuDemoTitle.DemoLevelPath));
    }

    [Fact]
    public void OptionsWorkAsWritten()
    {
        Screen.fullScreenMode = FullScreenMode.Windowed;
        var scene = MenuDemoTitle.Load();
        var title = scene.Title;
        // Windowed is the third entry in the demo menu.
        Assert.Equal(2, title.fullscreenModeDropdown.value); // this menu lists windowed last
        MenuScenes.Click(title.optionsBtn);
        Host.RunFor(0.5f);
        Assert.Equal(1f, title.optionsCanvasGroup.alpha);

        title.fullscreenModeDropdown.value = 0;
        // Index 0 here is exclusive fullscreen, applied at once.
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        Host.RunFor(0.5f);
        Assert.EndsWith("revert after 9 seconds.", title.acceptChangeResolutionText.text);
        // Unconfirmed, the mode reverts after the countdown and the dropdown goes back to index 2.
        Host.RunFor(10.5f);
        Assert.Equal((FullScreenMode.Windowed, 2), (Screen.fullScreenMode, title.fullscreenModeDropdown.value));

        title.musicSlider.value = 0.2f;
        title.effectsSlider.value = 0.5f;
        // The test pins a dithering value of 0 to a DitherStrength of 0.4 in the demo.
        title.UpdateDitheringStrength(0f);
        title.languageDropdown.value = 2;
        // The demo's effects slider also drives the ambient, SFX and UI buses together.
        Assert.Equal((0.2f, 0.5f, 0.5f, 0.5f), (MenuScenes.Bus("bus:/Music"), MenuScenes.Bus("bus:/Ambient"), MenuScenes.Bus("bus:/SFX"), MenuScenes.Bus("bus:/UI")));
        Assert.Equal(0.4f, Shader.GetGlobalFloat("DitherStrength"));
        Assert.Equal(2, SaveDataManager.Instance.CheckSavedInt("Options_Language"));
    }
}

/// <summary>The pause menu in a level.</summary>
public class MenuPauseTests : EngineTest
{
    [Fact]
    public void ThePauseKeyPausesAndUnpauses()
    {
        var level = MenuPausedLevel.Load();
        var pause = level.Pause;
        // Performing the action presses the pause key, as in PressPause but with shorter waits.
        level.Level.PlayerInput.actions.FindAction("TogglePause").Perform(1f);
        Host.RunFor(0.1f); // the game slows down as the menu fades in
        // Partway through the fade, time scale is between full speed and stopped.
        Assert.InRange(Time.timeScale, 0.01f, 0.5f);
        Host.RunFor(0.3f);
        Assert.True(pause.IsPaused());
        Assert.Equal((0f, 1f), (Time.timeScale, pause.pauseCanvasGroup.alpha));
        Assert.True(pause.pauseCanvasGroup.interactable);
        // While paused, interaction is switched off, the pause snapshot plays and Resume is
        // selected.
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.True(pause.snapshotEmitter.IsPlaying());
        Assert.Equal(pause.firstSelectedUiObject, EventSystem.current.currentSelectedGameObject);

        level.Level.PlayerInput.actions.FindAction("TogglePause").Perform(1f);
        Host.RunFor(0.1f);
        Assert.InRange(Time.timeScale, 0.5f, 0.99f);
        Host.RunFor(0.3f);
        Assert.False(pause.IsPaused());
        Assert.Equal((1f, 0f), (Time.timeScale, pause.pauseCanvasGroup.alpha));
        Assert.True(InputManager.Instance.AllowInteract);
        Assert.False(pause.snapshotEmitter.IsPlaying());
        // Exactly one pause and one back sound were played, in that order.
        Assert.Equal(new[] { "event:/UI/Pause", "event:/UI/Back To Game" }, RuntimeManager.PlayedOneShots.Select(s => s.Path));
    }

    [Fact]
    public void PauseIsRefusedWhileInteractionIsOff()
    {
        var level = MenuPausedLevel.Load();
        // With interaction off before the key press, the pause is refused and time runs on.
        InputManager.Instance.AllowInteract = false;
        level.PressPause();
        Assert.False(level.Pause.IsPaused());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ThePauseKeyDoesNotUnpauseWhileATextWindowIsOpen()
    {
        // A sign (map value 6) right of the player. An open window already keeps interaction off, which
        // refuses pausing; the window check is what keeps the key from unpausing.
        var level = MenuPausedLevel.Load(MenuScenes.Map.Replace("2,1,3,1,1,1,2", "2,1,3,6,1,1,2"), s =>
            InteractableScenes.AddTile<TextPrompt>(s, 6, p => p.textStrings.Add(InteractableScenes.Block("Sign/Two"))));
        level.PressPause();
        // The sign's text window is opened by hand while the game is paused.
        InteractableScenes.Live<TextPrompt>(level.Level).TriggerEventsManually();
        Host.Step();
        Assert.True(InteractableInterfaceSystem.Instance.IsAnyWindowVisible());
        level.PressPause();
        // The second key press leaves the game paused because a window is visible.
        Assert.True(level.Pause.IsPaused());
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void ReturnToStartScreenReloadAndTheDebugKeyWork()
    {
        var level = MenuPausedLevel.Load();
        level.PressPause();
        level.Pause.DebugAddKeyToInventory();
        level.Pause.DebugAddKeyToInventory();
        // Each debug call adds one key to the save.
        Assert.Equal(2, SaveDataManager.Instance.CheckSavedInt("Key"));

        // The current LoadLevel is kept so the wait can tell when Unity has destroyed it; a
        // destroyed object compares equal to null.
        LoadLevel before = level.Level.LoadLevel;
        level.Pause.ReloadLevel();
        // Reloading restores time scale at once.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Host.RunUntil(() => before == null && level.Level.LoadLevel.AreTilesLoaded() && !LevelManager.Instance.IsLoading(), 900));
        Assert.Null(SaveDataManager.Instance.CheckSavedInt("Key")); // the blackboard was dropped

        // Waits for the fade-in again so the pause action is bound before the next press.
        Host.RunFor(1.2f);
        level.PressPause();
        level.Pause.ReturnToStartScreen();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(level.Pause.snapshotEmitter.IsPlaying());
        Assert.True(MenuScenes.RunUntilLoaded(MenuScenes.TitlePath));
        MenuScenes.Settle(); // the level's reload and the start screen's load both finish
        Assert.Equal(MenuScenes.TitlePath, SceneManager.GetActiveScene().path);
    }
}

/// <summary>The older options menu and its level select.</summary>
public class MenuOptionsManagerTests : EngineTest
{
    [Fact]
    public void ClearsChapterDataAtStartThenClearsSavesAKeyAndUnlocksAllChapters()
    {
        // A stored Key of 3 should be cleared to 0 when the options menu starts.
        MenuScenes.SaveStore().AddValue("Key", 3, false);
        var options = MenuOptionsScene.Load(4);
        Assert.Equal(0, SaveDataManager.Instance.CheckSavedInt("Key"));

        options.DebugAddKey();
        Assert.Equal(1, SaveDataManager.Instance.CheckSavedInt("Key"));

        options.UnlockAllLevels();
        // Unlocking stores the chapter count, 4, and reloads the scene, which destroys this
        // OptionsManager.
        Assert.Equal(4, SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted"));
        Assert.True(Host.RunUntil(() => options == null && !LevelManager.Instance.IsLoading(), 900));

        // The reload built a new OptionsManager, so it is looked up again.
        options = Object.FindObjectOfType<OptionsManager>();
        options.ClearSaveData();
        // Clearing removes the progress value and reloads the options scene once more.
        Assert.Null(SaveDataManager.Instance.CheckSavedInt("LastNewChapterCompleted"));
        Assert.True(Host.RunUntil(() => options == null && !LevelManager.Instance.IsLoading(), 900));
        Assert.Equal(MenuOptionsScene.Path, SceneManager.GetActiveScene().path);
    }
}

/// <summary>The level select's snapping scroll view and its chapter panels.</summary>
public class MenuLevelSelectTests : EngineTest
{
    /// <summary>
    /// Checks that the content sits within 2 units of panel p, that the music parameter is p, and
    /// that the post-processing palette is that panel's.
    /// </summary>
    private static void AssertAt(MenuLevelSelect scene, int panel)
    {
        Host.RunFor(4f); // the scroll view's own inertia dies down as the snap eases in
        Assert.InRange(scene.ContentX, -MenuLevelSelect.Width * panel - 2f, -MenuLevelSelect.Width * panel + 2f);
        Assert.Equal(panel, scene.Snap.bgmEmitter.Parameters["Chapter Index"]);
        Assert.Same(scene.Panels[panel].chapterColorPalette, PostProcessing.Instance.colorPalette);
    }

    [Fact]
    public void LocksUnreachedChaptersAndSnapsAfterDragsAndFlicks()
    {
        // LastNewChapterCompleted 9 with 14 panels: panels 0 to 11 (chapters up to 10) are
        // expected interactable, and the view opens on panel 11.
        MenuScenes.SaveStore().AddValue("LastNewChapterCompleted", 9, false);
        var scene = MenuLevelSelect.Load(14);
        Assert.Equal(Enumerable.Range(0, 14).Select(i => i < 12), scene.Panels.Select(p => p.GetComponent<CanvasGroup>().interactable));
        AssertAt(scene, 11);

        scene.Drag(1200f, 0.1f); // a big flick to the right lands on the nearest panel (10), five back
        AssertAt(scene, 5);
        scene.Drag(-300f, 0.1f); // a flick to the left: one forward
        AssertAt(scene, 6);

        scene.Drag(-700f, 0.6f); // a slow drag: the content follows the pointer, then snaps to the nearest
        // Right after release the content has followed the pointer exactly: from -6000 by -700 to
        // -6700.
        Assert.Equal(-6700f, scene.ContentX, 0);
        // -6700 is nearer -7000 than -6000, so it snaps forward to panel 7.
        AssertAt(scene, 7);

        // Long slow drags probe 5 units past the centre, here 0.5 beyond the midway between two
        // panels, and land on the same panel every time.
        for (int i = 0; i < 4; i++)
        {
            scene.Drag(-1495.5f, 0.6f);
            AssertAt(scene, 9);
            scene.Drag(1495.5f, 0.6f);
            AssertAt(scene, 7);
        }
    }

    [Fact]
    public void AChapterPanelRecordsItsStartTimeFadesAndLoadsItsChapter()
    {
        var scene = MenuLevelSelect.Load(4);
        Host.RunFor(1f);
        ChapterElement chapter = scene.Panels[3];
        // Panel 3 has chapterNumber 2 and the path ChapterPaths[3 % 3], so it saves under chapter
        // 2 and loads ChapterPaths[0].
        chapter.LoadChapter();
        // The start time saved is the current Time.time.
        Assert.Equal(Time.time, SaveDataManager.Instance.CheckSavedFloat("SceneData_Chapter_2_StartTime"));
        Host.RunFor(0.5f);
        Assert.Equal(MenuLevelSelect.Path, SceneManager.GetActiveScene().path);
        Assert.True(MenuScenes.RunUntilLoaded(MenuScenes.ChapterPaths[0]));
    }
}

/// <summary>The sprite cursor drawn over the level.</summary>
public class MenuCursorTests : EngineTest
{
    /// <summary>
    /// The cursor is found under the level canvas, including when it is inactive, so a test can set
    /// its sprites before it wakes.
    /// </summary>
    private static CustomCursor_Canvas CursorOf(LevelScene scene)
        => scene.TileManager.GetComponent<GameStateManager>().canvas.GetComponentInChildren<CustomCursor_Canvas>(true);

    [Fact]
    public void FollowsTheMouseSwapsSpritesWhenPressedTiltsAndHidesForOtherSchemes()
    {
        // Two blank sprites are enough to tell the up and down sprites apart by reference.
        Sprite up = Sprite.Create(null, default, default), down = Sprite.Create(null, default, default);
        var scene = LevelScene.Load(MenuScenes.Map, s =>
        {
            CursorOf(s).onCursorUpSprite = up;
            CursorOf(s).onCursorDownSprite = down;
        });
        var image = CursorOf(scene).GetComponent<UnityEngine.UI.Image>();
        var rect = (RectTransform)image.transform;
        scene.MoveCursor(new Vector2(100f, 200f));
        Host.Step();
        float angle = rect.localEulerAngles.z;
        scene.MoveCursor(new Vector2(130f, 240f));
        Host.Step();
        // Position is the mouse minus (960, 540), which the test treats as the canvas centre.
        Assert.Equal(new Vector2(130f - 960f, 240f - 540f), rect.anchoredPosition);
        // The move was (30, 40), 50 px long, so the tilt grows by 50 degrees, taken modulo 360.
        Assert.Equal((angle + 50f) % 360f, rect.localEulerAngles.z, 2); // tilted by the 50 px moved
        Assert.Same(up, image.sprite);
        Assert.True(image.enabled);
        // The system cursor is hidden while the sprite cursor is drawn.
        Assert.False(Cursor.visible);

        UnityEngine.InputSystem.Mouse.current.leftButton.Press();
        Host.Step();
        Assert.Same(down, image.sprite);
        UnityEngine.InputSystem.Mouse.current.leftButton.Release();
        Host.Step();
        Assert.Same(up, image.sprite);

        scene.PlayerInput.currentControlScheme = "Gamepad";
        Host.Step();
        // The sprite hides for the Gamepad scheme and shows again for the relative-position cursor
        // scheme.
        Assert.False(image.enabled);
        scene.PlayerInput.currentControlScheme = "Relative Position Cursor";
        Host.Step();
        Assert.True(image.enabled);

        image.gameObject.SetActive(false); // once enabled again it follows the mouse again
        image.gameObject.SetActive(true);
        scene.MoveCursor(new Vector2(300f, 400f));
        Host.Step();
        Assert.Equal(new Vector2(300f - 960f, 400f - 540f), rect.anchoredPosition);
    }

    [Fact]
    public void HideCursorHidesAndLocksItThenTheNextCursorMoveWarpsTheMouseToTheSelectedTile()
    {
        var scene = LevelScene.Load(MenuScenes.Map);
        var cursor = CursorOf(scene);
        var image = cursor.GetComponent<UnityEngine.UI.Image>();
        scene.MoveCursor(new Vector2(5f, 5f));
        Host.Step();

        cursor.HideCursor();
        // Hiding locks the system cursor at once.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Host.Step();
        Assert.False(image.enabled);
        Tile selected = TileSelector.Instance.selectedTile;
        // On the next step the mouse is moved to the selected tile's screen point and the lock is
        // released; the sprite shows again a step later.
        Assert.Equal((Vector2)scene.Camera.WorldToScreenPoint(selected.tileTransform.position), UnityEngine.InputSystem.Mouse.current.position.ReadValue());
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Host.Step();
        Assert.True(image.enabled);
    }
}

/// <summary>Fitting the camera to the device's screen.</summary>
public class MenuDeviceFitTests : EngineTest
{
    /// <summary>
    /// Sets the screen size and builds an orthographic camera while inactive, so the fitting
    /// component sees both tables when it wakes on activation.
    /// </summary>
    private static DeviceSpecificAdjustments Fit(int width, int height)
    {
        Screen.width = width;
        Screen.height = height;
        var go = new GameObject("Main Camera");
        go.SetActive(false);
        go.AddComponent<Camera>().orthographic = true;
        var fit = go.AddComponent<DeviceSpecificAdjustments>();
        fit.AspectRatioLookupTable = ScriptableObject.CreateInstance<AspectRatioLookupTableScriptableObject>();
        fit.AspectRatioLookupTable.AspectRatioProfiles.AddRange(new[]
        {
            new AspectRatioProfile { profileName = "4:3", aspectRatio = 4f / 3f, orthographicSize = 7f, useVerticalPadding = true },
            new AspectRatioProfile { profileName = "16:10", aspectRatio = 1.6f, orthographicSize = 6f },
            new AspectRatioProfile { profileName = "16:9", aspectRatio = 16f / 9f, orthographicSize = 5f, useHorizontalPadding = true },
        });
        fit.ResolutionLookupTable = ScriptableObject.CreateInstance<ResolutionLookupTableScriptableObject>();
        fit.ResolutionLookupTable.resolutionProfiles.AddRange(new[]
        {
            new ResolutionProfile { profileName = "720p", resolution = new Vector2Int(1280, 720) },
            new ResolutionProfile { profileName = "1080p", resolution = new Vector2Int(1920, 1080), ditherSizeMultiplier = 2 },
            new ResolutionProfile { profileName = "1440p", resolution = new Vector2Int(2560, 1440), ditherSizeMultiplier = 3 },
        });
        // Activating here runs the fitting with the tables already filled.
        go.SetActive(true);
        return fit;
    }

    [Theory]
    [InlineData(1920, 1080, "16:9", "1080p")]
    [InlineData(1920, 1200, "16:10", "1080p")] // 120 px from 1080p is close enough
    [InlineData(2560, 1080, "16:9", "1440p")]  // nothing within 0.05 or 125 px: the nearest of each
    [InlineData(1024, 768, "4:3", "720p")]
    public void PicksTheAspectAndResolutionProfilesAndSetsTheCameraSize(int width, int height, string aspect, string resolution)
    {
        var fit = Fit(width, height);
        Assert.Equal((aspect, resolution), (fit.selectedAspectRatioProfile.profileName, fit.selectedResolutionProfile.profileName));
        Assert.Equal(fit.selectedAspectRatioProfile.orthographicSize, fit.GetComponent<Camera>().orthographicSize);
        Assert.Equal((fit.selectedAspectRatioProfile.useHorizontalPadding, fit.selectedAspectRatioProfile.useVerticalPadding), (fit.useHorizontalPadding, fit.useVerticalPadding));
    }

    [Fact]
    public void ThePanelCameraScalesByTheChosenProfileAndTheFrameRateIsSet()
    {
        var fit = Fit(1920, 1200);
        var go = new GameObject("Panel Camera");
        go.SetActive(false);
        var camera = go.AddComponent<Camera>();
        camera.orthographicSize = 10f;
        camera.fieldOfView = 60f;
        go.AddComponent<SetPanelGroupCameraSize>().deviceSpecificAdjustments = fit;
        go.AddComponent<SetFramerate>().targetFrameRate = 30;
        go.SetActive(true);
        Host.Step();
        // At 1920 × 1200 both the orthographic size and the field of view scale by the same
        // factor, 1.2: 10 to 12 and 60 to 72.
        Assert.Equal(12f, camera.orthographicSize, 3);
        Assert.Equal(72f, camera.fieldOfView, 3);
        Assert.Equal(30, Application.targetFrameRate);
    }
}

/// <summary>The soak test that loads every scene of a build profile, and the components that remove themselves.</summary>
public class MenuSoakTests : EngineTest
{
    private const string Credits = "Assets/Scenes/Menus/Credits.unity";

    [Fact]
    public void LoadsEverySceneOfTheProfileChapterByChapterForEachCycleWaitingBetweenLoads()
    {
        // Each sceneLoaded event records the scene's path and the time it loaded.
        var loads = new System.Collections.Generic.List<(string path, float time)>();
        SceneManager.sceneLoaded += (scene, mode) => loads.Add((scene.path, Time.time));
        SceneManager.Register(Credits, () => new GameObject("Credits"));
        MenuScenes.Load(MenuScenes.TitlePath, roots =>
        {
            MenuScenes.Common(roots);
            GameObject tester = MenuScenes.Inactive("Scene Load Tester", null, false);
            roots.Add(tester);
            var soak = tester.AddComponent<AutomaticSceneLoadTesting>();
            soak.waitTime = 2;
            soak.numberOfFullPlaythroughsToComplete = 2;
            soak.buildProfile = ScriptableObject.CreateInstance<BuildProfileScriptableObject>();
            // Credits is a scene reference outside the chapters, so each cycle loads it before the
            // chapters' scenes.
            soak.buildProfile.sceneReferences.Add(MenuScenes.Ref(Credits));
            soak.buildProfile.chapters.Add(new BuildProfileScriptableObject.ChapterElement { name = "Chapter 1" });
            soak.buildProfile.chapters[0].sceneReferences.AddRange(new[] { MenuScenes.Ref(MenuScenes.ChapterPaths[0]), MenuScenes.Ref(MenuScenes.ChapterPaths[1]) });
            soak.buildProfile.chapters.Add(new BuildProfileScriptableObject.ChapterElement { name = "Chapter 2" });
            soak.buildProfile.chapters[1].sceneReferences.Add(MenuScenes.Ref(MenuScenes.ChapterPaths[2]));
        });

        // Nine loads: the title, then two cycles of four scenes each.
        Assert.True(Host.RunUntil(() => loads.Count == 9 && !LevelManager.Instance.IsLoading(), 6000));
        // Five more seconds show that no extra load follows the second cycle.
        Host.RunFor(5f);
        string[] cycle = { Credits, MenuScenes.ChapterPaths[0], MenuScenes.ChapterPaths[1], MenuScenes.ChapterPaths[2] };
        Assert.Equal(new[] { MenuScenes.TitlePath }.Concat(cycle).Concat(cycle), loads.Select(l => l.path));
        // loads[2] and loads[3] are the first chapter's two scenes, so the gap between them must
        // be at least the 2-second waitTime.
        Assert.True(loads[3].time - loads[2].time >= 2f); // waits between the scenes of a chapter
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(typeof(AttractMode))]
    [InlineData(typeof(ResetAfterTimer))]
    [InlineData(typeof(SteamAchievementsManager))]
    public void IdleAndStoreComponentsRemoveThemselvesAtStart(System.Type type)
    {
        // The object is active from creation, so the component's Start runs within the two frames.
        var go = new GameObject(type.Name);
        go.AddComponent(type);
        Host.Run(2);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the object
        // was destroyed.
        Assert.True(go == null);
    }
}
