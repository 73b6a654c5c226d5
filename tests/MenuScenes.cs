/*
 * Builds the menu scenes in code for the test host and registers each builder under its scene
 * path, so loading that path runs the builder. Every builder collects its root objects inactive in
 * a list, wires the components and their references, then activates all roots together, so
 * components wake only after every reference they read is assigned. MenuScenes holds the shared
 * parts: the common camera, managers and canvas, the factories for controls, clicks, drags and the
 * waits for loads. Each scene class keeps the components it built so tests can reach them, and
 * MenuBetaTitle also keeps the latest build in a static field.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part for the menu scenes: builds what their .unity files would hold, with the menu's
/// controls made in code and wired as the inspector would, and registers them by path.
/// </summary>
public static class MenuScenes
{
    /// <summary>
    /// The title path is registered by every title-screen builder and by the level's pause menu as
    /// the scene to return to.
    /// </summary>
    public const string TitlePath = "Assets/Scenes/Menus/Title.unity";
    /// <summary>
    /// The chapter select builds one button per entry, and level-select panels reuse these paths in
    /// a cycle.
    /// </summary>
    public static readonly string[] ChapterPaths =
        { "Assets/Scenes/Chapter 1/Level 1.unity", "Assets/Scenes/Chapter 2/Level 1.unity", "Assets/Scenes/Chapter 3/Level 1.unity" };

    /// <summary>
    /// The file is read from the test binaries' folder on every access, so each caller gets a new
    /// string it may edit, as the sign test does with Replace.
    /// </summary>
    public static string Map => System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "level.tmx"));

    /// <summary>
    /// Creates a GameObject, optionally with a RectTransform, and parents it without keeping its
    /// world position; a root with no parent stays inactive until its builder activates it, while a
    /// child is set active and so wakes together with its root.
    /// </summary>
    public static GameObject Inactive(string name, Transform parent = null, bool rect = true)
    {
        // The object is turned off before any component is added so that nothing added later wakes
        // before the builder is finished.
        var go = new GameObject(name);
        go.SetActive(false);
        if (rect) go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        // Only children end up active themselves; roots are switched on later as a batch by the
        // scene builder.
        go.SetActive(parent != null);
        return go;
    }

    /// <summary>
    /// Each chapter scene is an empty placeholder object, so a test can only check that the load
    /// reached the path.
    /// </summary>
    public static void RegisterChapters()
    {
        // The foreach variable is captured once per iteration, so each builder names its own path.
        foreach (string path in ChapterPaths) SceneManager.Register(path, () => new GameObject("Level of " + path));
    }

    /// <summary>Registers a scene, loads it and runs frames past its Start and delayed set-ups.</summary>
    public static void Load(string path, System.Action<List<GameObject>> build, int frames = 20)
    {
        // The builder runs when the scene loads, not now; it fills the list of roots and activates
        // them only after every part is wired.
        SceneManager.Register(path, () =>
        {
            var roots = new List<GameObject>();
            build(roots);
            foreach (GameObject root in roots) root.SetActive(true);
        });
        // Chapter paths are registered too, so that any chapter load started from the menu finds a
        // scene.
        RegisterChapters();
        SceneManager.LoadScene(path);
        // By default the host runs 20 frames, enough for Start and the delayed set-ups the summary
        // mentions.
        Host.Run(frames);
    }

    /// <summary>What every menu holds: a camera with the fade and palette, the level and save managers, an event system with a UI input module, a canvas.</summary>
    public static Transform Common(List<GameObject> roots)
    {
        // A local helper that adds each root it creates to the caller's list, so Load's builder
        // activates them all at once.
        GameObject Root(string name, bool rect = false)
        {
            GameObject go = Inactive(name, null, rect);
            roots.Add(go);
            return go;
        }
        GameObject camera = Root("Main Camera");
        // The MainCamera tag lets Camera.main find this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The pinhole material comes from the shader registered as "Hidden/Pinhole".
        camera.AddComponent<SceneTransitionManager>().PinholeMaterial = new Material(Shader.Find("Hidden/Pinhole"));
        camera.AddComponent<PostProcessing>().blendSpeedInSeconds = 0f;
        GameObject levelManager = Root("Level Manager");
        // Inactive sets a parented object active, so the next line switches this one off again and
        // it starts hidden.
        GameObject loadAnimation = Inactive("Load Animation", levelManager.transform, false);
        loadAnimation.SetActive(false);
        levelManager.AddComponent<LevelManager>().loadAnimation = loadAnimation;
        // This is a new manager created with the scene; SaveStore can create one earlier that
        // already holds values.
        Root("Save Data Manager").AddComponent<SaveDataManager>();
        GameObject events = Root("Event System");
        events.AddComponent<EventSystem>();
        // The UI input module supplies the cancel action that tests perform to press a panel's
        // back button.
        events.AddComponent<InputSystemUIInputModule>();
        GameObject canvas = Root("Canvas", true);
        canvas.AddComponent<Canvas>();
        // Only the canvas is returned; the scene builders hang every panel and control under it.
        return canvas.transform;
    }

    /// <summary>
    /// The listener is optional; chapter buttons get theirs after their own component is added.
    /// </summary>
    public static Button NewButton(string name, Transform parent, UnityAction onClick = null)
    {
        var button = Inactive(name, parent).AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// The group starts fully transparent and ignores input and raycasts, so a panel stays closed
    /// until the title logic shows it.
    /// </summary>
    public static CanvasGroup NewHiddenGroup(string name, Transform parent)
    {
        var group = Inactive(name, parent).AddComponent<CanvasGroup>();
        group.alpha = 0f;
        group.interactable = group.blocksRaycasts = false;
        return group;
    }

    /// <summary>
    /// The dropdown needs a template with a ScrollRect, as TMP_Dropdown expects when it opens its
    /// list; options are appended in the order given, so the index of a value depends on this
    /// order.
    /// </summary>
    public static TMP_Dropdown NewDropdown(string name, Transform parent, UnityAction<int> onChange, params string[] options)
    {
        var dropdown = Inactive(name, parent).AddComponent<TMP_Dropdown>();
        GameObject template = Inactive("Template", dropdown.transform);
        template.AddComponent<ScrollRect>();
        dropdown.template = (RectTransform)template.transform;
        dropdown.AddOptions(options.ToList());
        dropdown.onValueChanged.AddListener(onChange);
        return dropdown;
    }

    /// <summary>
    /// The start value is set without notifying, so building the slider never calls the handler;
    /// the listener is added after that.
    /// </summary>
    public static Slider NewSlider(string name, Transform parent, UnityAction<float> onChange, float max = 1f, float value = 1f)
    {
        // Max defaults to 1, and the dither sliders pass a larger max.
        var slider = Inactive(name, parent).AddComponent<Slider>();
        slider.maxValue = max;
        slider.SetValueWithoutNotify(value);
        slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    /// <summary>
    /// The optional text may hold a format placeholder that the title logic fills in.
    /// </summary>
    public static TextMeshProUGUI NewText(string name, Transform parent, string text = "")
    {
        var label = Inactive(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static SceneReference Ref(string path) => new SceneReference { ScenePath = path };

    /// <summary>A player's click: only reaches an active, interactable button.</summary>
    public static void Click(Selectable button) => ((Button)button).OnSubmit(new BaseEventData(EventSystem.current));

    /// <summary>Runs frames until the scene at the path is the active one and no load is under way.</summary>
    public static bool RunUntilLoaded(string path, int maxFrames = 900)
        => Host.RunUntil(() => SceneManager.GetActiveScene().path == path && !LevelManager.Instance.IsLoading(), maxFrames);

    /// <summary>
    /// Reads the FMOD bus volume by path; the result code of getVolume is ignored, so only the out
    /// value is returned.
    /// </summary>
    public static float Bus(string path)
    {
        FMODUnity.RuntimeManager.GetBus(path).getVolume(out float volume);
        return volume;
    }

    /// <summary>300 frames with real time passing, so loads awaiting real-time delays finish.</summary>
    public static void Settle() => Host.RunUntil(() => false, 300);

    /// <summary>Stores values through the game's save store before a menu loads (it stays across loads).</summary>
    public static SaveDataManager SaveStore()
    {
        // A manager is created only when none exists, so values stored before Load sit in the same
        // store the menu will read.
        if (SaveDataManager.Instance == null) new GameObject("Save Data Manager").AddComponent<SaveDataManager>();
        return SaveDataManager.Instance;
    }
}

/// <summary>The full title screen: main menu, chapter select, options and the reset confirmation.</summary>
public class MenuBetaTitle
{
    /// <summary>
    /// The builder sets this each time the title scene is built, including reloads the game starts
    /// itself; a test can compare it with an earlier instance to see that the title was rebuilt.
    /// </summary>
    public static MenuBetaTitle Current;

    public CustomLogic_Beta_TitleScreen Title;
    public readonly List<CustomLogic_Beta_ChapterSelectButton> Chapters = new List<CustomLogic_Beta_ChapterSelectButton>();
    /// <summary>
    /// These buttons exist only on the scene object, not as fields of the title logic, so tests
    /// reach them here.
    /// </summary>
    public Button AcceptResolution, RevertResolution, ResetSave, ConfirmReset;

    /// <summary>Loads the title scene; chapter buttons listed in lockedInInspector start non-interactable.</summary>
    public static MenuBetaTitle Load(params int[] lockedInInspector)
    {
        // Current is assigned inside the builder while MenuScenes.Load runs the frames, so it
        // holds the new build by the time it is returned.
        MenuScenes.Load(MenuScenes.TitlePath, roots => Current = Build(roots, lockedInInspector));
        return Current;
    }

    /// <summary>
    /// Wires the title logic the way the inspector would: the main buttons, chapter select with one
    /// button per chapter path, the options panel, and the two confirmation dialogs, each built as
    /// a hidden group.
    /// </summary>
    private static MenuBetaTitle Build(List<GameObject> roots, int[] locked)
    {
        var scene = new MenuBetaTitle();
        Transform canvas = MenuScenes.Common(roots);
        // The logic object is a root without a RectTransform, apart from the canvas.
        GameObject logic = MenuScenes.Inactive("Title Screen Logic", null, false);
        roots.Add(logic);
        var title = scene.Title = logic.AddComponent<CustomLogic_Beta_TitleScreen>();

        title.startGameButton = MenuScenes.NewButton("Start", canvas, title.StartNewGame);
        title.continueButton = MenuScenes.NewButton("Continue", canvas, title.ContinueGame);
        // Opening chapter select also moves the selection to the first playable chapter button.
        title.chapterSelectButton = MenuScenes.NewButton("Chapter Select", canvas, () =>
        {
            title.ShowHideChapterSelect(true);
            title.SelectFirstPlayableChapter();
        });
        title.optionsButton = MenuScenes.NewButton("Options", canvas, () => title.ShowHideOptions(true));
        title.quitGameButton = MenuScenes.NewButton("Quit", canvas, title.QuitGame);
        title.buildVersioNumber = MenuScenes.NewText("Version", canvas);

        title.chapterSelectCanvasGroup = MenuScenes.NewHiddenGroup("Chapter Select Panel", canvas);
        title.chapterSelectBackBtn = MenuScenes.NewButton("Back", title.chapterSelectCanvasGroup.transform, () => title.ShowHideChapterSelect(false));
        title.chapterSelectListParent = (RectTransform)MenuScenes.Inactive("Chapter List", title.chapterSelectCanvasGroup.transform).transform;
        // The build profile lists each chapter with one scene reference, the same path its button
        // loads.
        title.buildProfile = ScriptableObject.CreateInstance<BuildProfileScriptableObject>();
        for (int i = 0; i < MenuScenes.ChapterPaths.Length; i++)
        {
            title.buildProfile.chapters.Add(new BuildProfileScriptableObject.ChapterElement { name = "Chapter " + (i + 1) });
            title.buildProfile.chapters[i].sceneReferences.Add(MenuScenes.Ref(MenuScenes.ChapterPaths[i]));
            Button button = MenuScenes.NewButton("Chapter " + (i + 1), title.chapterSelectListParent);
            // An index in locked makes that button non-interactable from the start, whatever the
            // save holds; an index out of range is ignored.
            button.interactable = !locked.Contains(i);
            var chapter = button.gameObject.AddComponent<CustomLogic_Beta_ChapterSelectButton>();
            chapter.titleScreenLogic = title;
            chapter.sceneToLoad = MenuScenes.Ref(MenuScenes.ChapterPaths[i]);
            chapter.thisButton = button;
            // Navigation is a struct, so it is copied, edited and assigned back; editing
            // button.navigation in place would not compile.
            Navigation navigation = button.navigation;
            navigation.selectOnLeft = title.chapterSelectBackBtn;
            button.navigation = navigation;
            // The chapter component's LoadScene is the only listener on a chapter button; Click
            // then reaches it only while the button is interactable.
            button.onClick.AddListener(chapter.LoadScene);
            scene.Chapters.Add(chapter);
        }

        Transform options = (title.optionsCanvasGroup = MenuScenes.NewHiddenGroup("Options Panel", canvas)).transform;
        // The selected index is dropped; the handler rereads both dropdowns, and the resolution
        // options are not given here.
        title.resolutionDropdown = MenuScenes.NewDropdown("Resolution", options, _ => title.OnResolutionDropdownChange());
        // In this menu windowed is index 0; the demo title lists the modes in reverse order.
        title.fullscreenModeDropdown = MenuScenes.NewDropdown("Window Mode", options, _ => title.OnResolutionDropdownChange(), "Windowed", "Borderless", "Fullscreen");
        title.languageDropdown = MenuScenes.NewDropdown("Language", options, title.ToggleLanguage, "English", "French", "German", "Portuguese (Brazil)", "Spanish");
        title.musicVolumeSlider = MenuScenes.NewSlider("Music", options, title.UpdateMusicVolume);
        title.sfxVolumeSlider = MenuScenes.NewSlider("Effects", options, title.UpdateEffectsVolume);
        // The dither slider runs from 0 to 3 and starts at its maximum.
        title.ditherIntensitySlider = MenuScenes.NewSlider("Dither", options, title.UpdateDitheringStrength, 3f, 3f);
        title.optionsBackBtn = MenuScenes.NewButton("Back", options, () => title.ShowHideOptions(false));
        scene.ResetSave = MenuScenes.NewButton("Reset Save Data", options, title.ResetSaveData);

        title.validateScreenSettingsCanvasGroup = MenuScenes.NewHiddenGroup("Confirm Screen Settings", canvas);
        // The test expects the placeholder to be replaced with the whole seconds left, for example
        // "Reverting in 9 s".
        title.acceptChangeResolutionText = MenuScenes.NewText("Countdown", title.validateScreenSettingsCanvasGroup.transform, "Keep these settings? Reverting in {0} s");
        scene.AcceptResolution = MenuScenes.NewButton("Keep", title.validateScreenSettingsCanvasGroup.transform, () => title.ValidateResolutionChange(true));
        scene.RevertResolution = MenuScenes.NewButton("Revert", title.validateScreenSettingsCanvasGroup.transform, () => title.ValidateResolutionChange(false));

        title.validateDeleteSaveDataCanvasGroup = MenuScenes.NewHiddenGroup("Confirm Reset", canvas);
        title.validateDeleteSaveDataCanvasBackBtn = MenuScenes.NewButton("No", title.validateDeleteSaveDataCanvasGroup.transform, () => title.ValidateResetSaveData(false));
        scene.ConfirmReset = MenuScenes.NewButton("Yes", title.validateDeleteSaveDataCanvasGroup.transform, () => title.ValidateResetSaveData(true));
        return scene;
    }
}

/// <summary>The demo's title screen: sliders, dropdowns, options panel and the rigidbodies Start pushes.</summary>
public class MenuDemoTitle
{
    /// <summary>
    /// The demo level is a placeholder object registered by Load.
    /// </summary>
    public const string DemoLevelPath = "Assets/Scenes/Demo/Tutorial.unity";
    public CustomLogic_Demo_TitleScreen Title;
    public Button Start, Wishlist;

    /// <summary>
    /// Registers its own builder instead of using MenuScenes.Load, so chapter paths are not
    /// registered here, and it runs 10 frames instead of 20.
    /// </summary>
    public static MenuDemoTitle Load()
    {
        var scene = new MenuDemoTitle();
        SceneManager.Register(MenuScenes.TitlePath, () =>
        {
            var roots = new List<GameObject>();
            scene.Build(roots);
            foreach (GameObject root in roots) root.SetActive(true);
        });
        SceneManager.Register(DemoLevelPath, () => new GameObject("Demo level"));
        SceneManager.LoadScene(MenuScenes.TitlePath);
        Host.Run(10);
        return scene;
    }

    /// <summary>
    /// Wires the demo title logic: level and palette, two kinematic blocks, the main buttons and an
    /// options panel with a resolution confirmation group.
    /// </summary>
    private void Build(List<GameObject> roots)
    {
        Transform canvas = MenuScenes.Common(roots);
        GameObject logic = MenuScenes.Inactive("Demo Title Logic", null, false);
        roots.Add(logic);
        var title = Title = logic.AddComponent<CustomLogic_Demo_TitleScreen>();
        title.levelToLoad = MenuScenes.Ref(DemoLevelPath);
        title.tutorialLevelColorPalette = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        // Two blocks are made as separate roots, named "Title Block 0" and "Title Block 1", and
        // start kinematic so they stay still until Start is pressed.
        title.rigidbodiesToMakeKinematic = Enumerable.Range(0, 2).Select(i =>
        {
            GameObject block = MenuScenes.Inactive("Title Block " + i, null, false);
            roots.Add(block);
            var body = block.AddComponent<Rigidbody>();
            body.isKinematic = true;
            return body;
        }).ToArray();
        Start = MenuScenes.NewButton("Start", canvas, title.StartDemo);
        title.optionsBtn = MenuScenes.NewButton("Options", canvas, () => title.ShowOptions(true));
        title.quitBtn = MenuScenes.NewButton("Quit", canvas, title.QuitGame);
        Wishlist = title.wishlistBtn = MenuScenes.NewButton("Wishlist", canvas, title.WishlistGame);
        // The wishlist button is listed among objects to deactivate in non-Steam builds; the demo
        // test expects it inactive after load.
        title.objectsToDeactivateInNonSteamBuilds.Add(title.wishlistBtn.gameObject);

        Transform options = (title.optionsCanvasGroup = MenuScenes.NewHiddenGroup("Options Panel", canvas)).transform;
        title.resolutionDropdown = MenuScenes.NewDropdown("Resolution", options, _ => title.OnResolutionDropdownChange());
        // Fullscreen comes first and windowed last, so windowed is index 2 here.
        title.fullscreenModeDropdown = MenuScenes.NewDropdown("Window Mode", options, _ => title.OnResolutionDropdownChange(), "Fullscreen", "Borderless", "Windowed");
        title.languageDropdown = MenuScenes.NewDropdown("Language", options, title.ToggleLanguage, "English", "French", "German", "Portuguese (Brazil)", "Spanish");
        // The sliders start at 0 with max 1; the test expects them to show the bus volumes once
        // the title has loaded.
        title.musicSlider = MenuScenes.NewSlider("Music", options, title.UpdateMusicVolume, 1f, 0f);
        title.effectsSlider = MenuScenes.NewSlider("Effects", options, title.UpdateEffectsVolume, 1f, 0f);
        // This dither slider is not assigned to a field of the title logic; tests call
        // UpdateDitheringStrength directly.
        MenuScenes.NewSlider("Dither", options, title.UpdateDitheringStrength, 2f, 2f);
        title.optionsBackBtn = MenuScenes.NewButton("Back", options, () => title.ShowOptions(false));
        title.changeResolutionWindowCanvasGroup = MenuScenes.NewHiddenGroup("Confirm Resolution", canvas);
        title.acceptChangeResolutionText = MenuScenes.NewText("Countdown", title.changeResolutionWindowCanvasGroup.transform);
    }
}

/// <summary>The older options menu beside the level select's chapter list.</summary>
public static class MenuOptionsScene
{
    public const string Path = "Assets/Scenes/Menus/Options.unity";

    /// <summary>
    /// Builds the options scene with a level select listing the given number of chapters, named
    /// from "Chapter 0"; the result is captured by the builder, so it stays null if the builder
    /// never ran.
    /// </summary>
    public static OptionsManager Load(int chapters)
    {
        OptionsManager options = null;
        MenuScenes.Load(Path, roots =>
        {
            MenuScenes.Common(roots);
            GameObject menu = MenuScenes.Inactive("Menu", null, false);
            roots.Add(menu);
            var levelSelect = menu.AddComponent<LevelSelectManager>();
            for (int i = 0; i < chapters; i++)
                levelSelect.levelSelectChapters.Add(new LevelSelectManager.LevelSelectChapter { name = "Chapter " + i });
            options = menu.AddComponent<OptionsManager>();
        });
        return options;
    }
}

/// <summary>
/// The level select: a scroll view whose content holds a level preview, an intro panel and one
/// panel per chapter side by side, each as wide as the viewport.
/// </summary>
public class MenuLevelSelect
{
    public const string Path = "Assets/Scenes/Menus/Level Select.unity";
    public const float Width = 1000f;
    public ScrollRectSnap Snap;
    public ScrollRect Scroll;
    public readonly List<ChapterElement> Panels = new List<ChapterElement>();

    public static MenuLevelSelect Load(int panels)
    {
        var scene = new MenuLevelSelect();
        MenuScenes.Load(Path, roots => scene.Build(roots, panels));
        return scene;
    }

    /// <summary>
    /// Lays out panels side by side: content is anchored and pivoted at the viewport's left edge,
    /// so content x of -Width*p brings panel p to the viewport's centre.
    /// </summary>
    private void Build(List<GameObject> roots, int panels)
    {
        Transform canvas = MenuScenes.Common(roots);
        GameObject scrollObject = MenuScenes.Inactive("Scroll View", canvas);
        ((RectTransform)scrollObject.transform).sizeDelta = new Vector2(Width, 600f);
        Scroll = scrollObject.AddComponent<ScrollRect>();
        // Only horizontal scrolling is allowed.
        Scroll.vertical = false;
        var viewport = (RectTransform)MenuScenes.Inactive("Viewport", scrollObject.transform).transform;
        viewport.sizeDelta = new Vector2(Width, 600f);
        var content = (RectTransform)MenuScenes.Inactive("Content", viewport).transform;
        content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 0.5f);
        // The content is exactly panels viewports wide, for example 14 panels gives 14000.
        content.sizeDelta = new Vector2(Width * panels, 600f);
        Scroll.viewport = viewport;
        Scroll.content = content;
        for (int i = 0; i < panels; i++)
        {
            GameObject panel = MenuScenes.Inactive("Panel " + i, content);
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
            rect.sizeDelta = new Vector2(Width, 600f);
            // Panel i is centred at Width*(i+0.5) from the content's left edge; for i = 3 that is
            // 3500, and content x -3000 puts it at 500, the viewport's centre.
            rect.anchoredPosition = new Vector2(Width * i + Width / 2f, 0f);
            panel.AddComponent<CanvasGroup>();
            var element = panel.AddComponent<ChapterElement>();
            // Panel 0 gets -1, so panel i stands for chapter i-1; the chapter-panel test checks
            // that panel 3 saves under chapter 2.
            element.chapterNumber = i - 1;
            element.chapterColorPalette = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
            // Paths cycle through the three chapter paths, so panel 3 loads ChapterPaths[0].
            element.sceneToLoad = MenuScenes.Ref(MenuScenes.ChapterPaths[i % MenuScenes.ChapterPaths.Length]);
            Panels.Add(element);
        }
        // The snap component is added after the viewport, content and panels are assigned.
        Snap = scrollObject.AddComponent<ScrollRectSnap>();
        GameObject music = MenuScenes.Inactive("Level Select Music", null, false);
        roots.Add(music);
        Snap.bgmEmitter = music.AddComponent<FMODUnity.StudioEventEmitter>();
        // The level-select music is a separate root; the test checks its "Chapter Index" parameter
        // against the snapped panel.
        Snap.bgmEmitter.Event = "event:/Music/Level Select";
    }

    /// <summary>
    /// Snapped to panel p, this reads -Width*p, for example -7000 for panel 7.
    /// </summary>
    public float ContentX => Scroll.content.anchoredPosition.x;

    /// <summary>A drag over the scroll view: press, move the pointer by dx over the given time, release.</summary>
    public void Drag(float dx, float seconds, int steps = 6)
    {
        // The drag starts at the screen centre, and the events are sent straight to the scroll
        // view without a raycast.
        var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var data = new PointerEventData(EventSystem.current) { position = start };
        GameObject target = Scroll.gameObject;
        // One PointerEventData instance is reused, so every later event sees the position from the
        // last step.
        ExecuteEvents.Execute(target, data, ExecuteEvents.initializePotentialDrag);
        ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
        // Each step advances time by seconds/steps and then moves the pointer; with dx = -700 and
        // 6 steps each move is about -116.7 px. A short time gives a large move per frame, which
        // the scroll view treats as a flick, and a long time gives a slow drag.
        for (int i = 1; i <= steps; i++)
        {
            Host.Step(seconds / steps);
            data.position = start + new Vector2(dx * i / steps, 0f);
            ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
        }
        ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
    }
}

/// <summary>The example level with a pause menu and the interface system a level holds.</summary>
public class MenuPausedLevel
{
    public LevelScene Level;
    public PauseMenu Pause;

    /// <summary>Loads the example level (or the given map) with the interface system and its prefabs; setup may add tiles.</summary>
    public static MenuPausedLevel Load(string map = null, System.Action<LevelScene> setup = null)
    {
        var result = new MenuPausedLevel();
        // The setup callback runs before the pause menu is wired, so tiles added there are in
        // place first.
        result.Level = InteractableScenes.Load(map ?? MenuScenes.Map, scene =>
        {
            setup?.Invoke(scene);
            // The pause menu sits on the tile manager's object and uses the canvas assigned on its
            // GameStateManager.
            GameObject managers = scene.TileManager.gameObject;
            Canvas canvas = managers.GetComponent<GameStateManager>().canvas;
            var pause = result.Pause = managers.AddComponent<PauseMenu>();
            pause.startMenuScene = MenuScenes.Ref(MenuScenes.TitlePath);
            pause.onPauseSfx = "event:/UI/Pause";
            pause.onBackToGameSfx = "event:/UI/Back To Game";
            pause.snapshotEmitter = managers.AddComponent<FMODUnity.StudioEventEmitter>();
            pause.snapshotEmitter.Event = "snapshot:/Pause";
            pause.pauseCanvasGroup = MenuScenes.NewHiddenGroup("Pause Menu", canvas.transform);
            pause.pauseButtonCanvasGroup = MenuScenes.NewHiddenGroup("Pause Button", canvas.transform);
            // The Resume button toggles the pause again, and it is the object selected first when
            // the menu opens.
            pause.firstSelectedUiObject = MenuScenes.NewButton("Resume", pause.pauseCanvasGroup.transform, pause.TogglePauseGame).gameObject;
        });
        // Registering a title placeholder gives ReturnToStartScreen a scene to load.
        SceneManager.Register(MenuScenes.TitlePath, () => new GameObject("Title"));
        Host.RunFor(1.2f); // the pause action is bound once the fade-in is over
        return result;
    }

    /// <summary>The player presses the pause key; frames run past the 0.125 s fade.</summary>
    public void PressPause()
    {
        // Performs the player input's TogglePause action directly, the same path the pause key
        // takes.
        Level.PlayerInput.actions.FindAction("TogglePause").Perform(1f);
        Host.RunFor(0.3f);
    }
}
