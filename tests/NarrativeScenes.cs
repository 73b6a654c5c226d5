/*
 * Builds throwaway Unity scenes for narrative tests. Each loader registers a builder under a scene
 * path and loads it; the builder creates objects inactive, wires their fields and returns root
 * objects that are then activated in list order. NarrativeScene puts a horizontal scroll view in
 * front of a manually updated PlayableDirector and steps frames until InputManager allows
 * interaction. NarrativeTitle saves a pronoun value before building a FullscreenTextManager card.
 * NarrativeScrollingLevel adds a ScrollingCameraManager and text prompts to a small tile level
 * loaded through LevelScene. Each loader registers the next-scene path before loading, because its
 * manager's sceneToLoad points there.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using static LevelScene;

/// <summary>Scene pieces for the narrative tests: timelines, the scroll-driven scene, a title card, a text window.</summary>
public static class NarrativeScenes
{
    public const string NextScenePath = "Assets/Scenes/Narrative/Next.unity";
    public const string TileSound = "event:/SFX/TileMovement";

    /// <summary>
    /// Creates a sized UI object and returns component T from it. The object is only activated
    /// after its RectTransform exists and is sized, so a T added afterwards starts on a laid-out
    /// rect.
    /// </summary>
    public static T Rect<T>(string name, Transform parent, Vector2 size) where T : Component
    {
        GameObject go = Inactive(name, parent);
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = size;
        go.SetActive(true);
        // Asking for RectTransform returns the one just added instead of adding a second one. Any
        // other T is added to the object that is now active.
        return typeof(T) == typeof(RectTransform) ? rect as T : go.AddComponent<T>();
    }

    /// <summary>A timeline with a panel track of Start, Middle and End clips, 5 s each.</summary>
    public static TimelineAsset PanelTimeline(out NarrativePanelControllerTrack track)
    {
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        track = timeline.CreateTrack<NarrativePanelControllerTrack>("Panel");
        // Clips are created in array order (Start, Middle, End), and each clip's template gets the
        // matching panel state.
        foreach (var state in new[] { NarrativePanelControllerBehaviour.PanelState.Start, NarrativePanelControllerBehaviour.PanelState.Middle, NarrativePanelControllerBehaviour.PanelState.End })
            ((NarrativePanelControllerClip)track.CreateDefaultClip().asset).template.panelState = state;
        return timeline;
    }

    /// <summary>Registers the scene the narrative loads next; it holds one object named "Next Scene".</summary>
    public static void RegisterNextScene() => SceneManager.Register(NextScenePath, () => new GameObject("Next Scene"));

    /// <summary>The managers every narrative scene holds: save data, level manager, a camera with the scene transition.</summary>
    public static SceneTransitionManager Managers(List<GameObject> roots)
    {
        // Every object here stays inactive and is only appended to roots. LoadScene activates them
        // in order: save data, then level manager, then camera. NarrativeTitle relies on the save
        // data manager being roots[0].
        GameObject save = Inactive("Save Data Manager");
        save.AddComponent<SaveDataManager>();
        GameObject level = Inactive("Level Manager");
        level.AddComponent<LevelManager>().loadAnimation = Inactive("Load Animation");
        GameObject cameraObject = Inactive("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        var transition = cameraObject.AddComponent<SceneTransitionManager>();
        transition.PinholeMaterial = new Material(Shader.Find("Hidden/Pinhole"));
        roots.AddRange(new[] { save, level, cameraObject });
        return transition;
    }

    /// <summary>Builds a scene from the given roots (activated in order) and loads it.</summary>
    public static void LoadScene(string path, Func<List<GameObject>> build)
    {
        // The builder only runs when the registered scene loads, so nothing is created before
        // LoadScene is called.
        SceneManager.Register(path, () =>
        {
            // Activation follows list order, so earlier roots wake before later ones.
            foreach (GameObject root in build()) root.SetActive(true);
        });
        SceneManager.LoadScene(path);
    }

    /// <summary>
    /// The text window prefabs an InteractableInterfaceSystem hands out: a button and a window whose
    /// RevealText has its voice sounds.
    /// </summary>
    public static void TextWindowPrefabs(InteractableInterfaceSystem system)
    {
        GameObject button = Inactive("Interact Button");
        var interact = button.AddComponent<InteractableButton>();
        interact.rectTransform = button.AddComponent<RectTransform>();
        interact.buttonComponent = button.AddComponent<Button>();
        interact.animator = button.AddComponent<Animator>();
        system.interactButtonPrefab = Host.MakePrefab(interact).gameObject;

        GameObject window = Inactive("Text Window");
        var textWindow = window.AddComponent<InteractableTextWindow>();
        textWindow.rectTransform = window.AddComponent<RectTransform>();
        textWindow.canvasGroup = window.AddComponent<CanvasGroup>();
        // The frame is built while inactive and is activated only after its fullscreen child is
        // ready. The window root itself is left inactive when it is handed to MakePrefab.
        GameObject frame = Inactive("Frame", window.transform);
        textWindow.textWindowFrame = frame.AddComponent<RectTransform>();
        textWindow.revealText = frame.AddComponent<RevealText>();
        textWindow.revealText.textComponent = frame.AddComponent<TextMeshProUGUI>();
        textWindow.revealText.regularTextAudio = "event:/Text/Regular";
        textWindow.revealText.periodTextAudio = "event:/Text/Period";
        textWindow.revealText.commaTextAudio = "event:/Text/Comma";
        GameObject fullscreen = Inactive("Fullscreen Button", frame.transform);
        textWindow.revealText.fullscreenButton = fullscreen.AddComponent<Button>();
        fullscreen.SetActive(true);
        frame.SetActive(true);
        system.textPromptPrefab = Host.MakePrefab(textWindow).gameObject;
    }
}

/// <summary>
/// A scroll-driven narrative scene: a NarrativeSceneManager whose scroll rect (6 viewports wide)
/// scrubs a timeline, with its progress indicator, end button, hint particles, tile sound, input
/// (gamepad scheme) and the scene transition. Loaded and run until input is allowed.
/// </summary>
public class NarrativeScene
{
    public const string ScenePath = "Assets/Scenes/Narrative/Scroll.unity";

    /// <summary>
    /// These fields are filled in by Build while the scene loads, so they are null until Load has
    /// run the builder.
    /// </summary>
    public NarrativeSceneManager Manager;
    public PlayableDirector Director;
    public ScrollRect ScrollRect;
    public Button EndButton;
    public Image Progress;
    public ParticleSystem Hint;
    public SceneTransitionManager Transition;
    public PlayerInput PlayerInput;

    /// <summary>
    /// Loads the scroll scene and steps frames until InputManager.Instance.AllowInteract is true,
    /// within the limit of 600 given to RunUntil. If it is still false, Load throws instead of
    /// returning a half-started scene.
    /// </summary>
    public static NarrativeScene Load(TimelineAsset timeline, Action<NarrativeScene, List<GameObject>> beforeActivation = null)
    {
        var scene = new NarrativeScene();
        NarrativeScenes.RegisterNextScene();
        NarrativeScenes.LoadScene(ScenePath, () => scene.Build(timeline, beforeActivation));
        if (!Host.RunUntil(() => InputManager.Instance.AllowInteract, 600))
            throw new InvalidOperationException("The narrative scene did not allow input.");
        return scene;
    }

    /// <summary>
    /// Root order is managers, input, event system, canvas, then whatever beforeActivation adds,
    /// and the narrative object last. This order makes NarrativeSceneManager wake after everything
    /// it references.
    /// </summary>
    private List<GameObject> Build(TimelineAsset timeline, Action<NarrativeScene, List<GameObject>> beforeActivation)
    {
        var roots = new List<GameObject>();
        Transition = NarrativeScenes.Managers(roots);

        GameObject input = LevelScene.Inactive("Input");
        PlayerInput = input.AddComponent<PlayerInput>();
        // The asset gets the three actions by name. Tap later looks up PuzzleInteract by the same
        // name.
        PlayerInput.actions = ScriptableObject.CreateInstance<InputActionAsset>();
        foreach (string action in new[] { "PuzzleInteract", "MovementDelta", "CursorPosition" })
            PlayerInput.actions.AddAction(action);
        // The scheme is set directly by name because no device is paired.
        PlayerInput.currentControlScheme = "Gamepad";
        input.AddComponent<InputManager>().playerInput = PlayerInput;
        GameObject events = LevelScene.Inactive("Event System");
        events.AddComponent<EventSystem>();

        GameObject canvas = LevelScene.Inactive("Canvas");
        canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
        canvas.AddComponent<Canvas>();
        ScrollRect = NarrativeScenes.Rect<ScrollRect>("Scroll View", canvas.transform, new Vector2(1920f, 1080f));
        ScrollRect.vertical = false;
        ScrollRect.viewport = NarrativeScenes.Rect<RectTransform>("Viewport", ScrollRect.transform, new Vector2(1920f, 1080f));
        // Content starts at viewport size. Its anchors and pivot sit at the left middle, so any
        // extra width extends to the right of the viewport's left edge.
        RectTransform content = NarrativeScenes.Rect<RectTransform>("Content", ScrollRect.viewport, new Vector2(1920f, 1080f));
        content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 0.5f);
        ScrollRect.content = content;
        EndButton = NarrativeScenes.Rect<Button>("End Button", canvas.transform, new Vector2(200f, 100f));
        Progress = NarrativeScenes.Rect<Image>("Progress", canvas.transform, new Vector2(400f, 20f));
        Progress.material = new Material(Shader.Find("UI/Progress"));

        GameObject narrative = LevelScene.Inactive("Narrative");
        Director = narrative.AddComponent<PlayableDirector>();
        Director.playableAsset = timeline;
        // In Manual mode the director never advances on its own, so its time changes only through
        // what the manager does on scroll.
        Director.timeUpdateMode = DirectorUpdateMode.Manual;
        // Hint is activated, but it stays inactive in the hierarchy until the narrative root is
        // activated.
        Hint = LevelScene.Inactive("Hint", narrative.transform).AddComponent<ParticleSystem>();
        Hint.gameObject.SetActive(true);
        narrative.AddComponent<PlayerInputAudio>().tileMovementAudioEvent = NarrativeScenes.TileSound;
        Manager = narrative.AddComponent<NarrativeSceneManager>();
        Manager.playableDirector = Director;
        Manager.endSequenceButton = EndButton;
        Manager.scrollRect = ScrollRect;
        Manager.progressIndicator = Progress;
        Manager.tutorialParticles = Hint;
        Manager.sceneToLoad = new SceneReference { ScenePath = NarrativeScenes.NextScenePath };
        // The listeners are added in code because nothing else connects the scroll rect and the
        // button to the manager here.
        ScrollRect.onValueChanged.AddListener(Manager.OnScrollRectChange);
        EndButton.onClick.AddListener(Manager.LoadNextScene);

        roots.AddRange(new[] { input, events, canvas });
        // The callback runs before the narrative root is added. Objects it appends are activated
        // before NarrativeSceneManager, and it can still change any field set above.
        beforeActivation?.Invoke(this, roots);
        roots.Add(narrative);
        return roots;
    }

    /// <summary>The scroll position that puts the timeline at a time (scroll 0..1 spans 5%..95% of it).</summary>
    public float ScrollFor(double time) => (float)((time / Director.duration - 0.05) / 0.9);

    /// <summary>
    /// Sets the scroll position, then steps one frame so the change can reach OnScrollRectChange
    /// before the caller checks the result.
    /// </summary>
    public void Scroll(float normalized)
    {
        ScrollRect.horizontalNormalizedPosition = normalized;
        Host.Step();
    }

    public void ScrollToTime(double time) => Scroll(ScrollFor(time));

    /// <summary>
    /// Reads a float property by name from the progress image's material.
    /// </summary>
    public float Percentage(string name) => Progress.material.GetFloat(name);

    /// <summary>
    /// Starts PuzzleInteract and then performs it, each with a TapInteraction and each followed by
    /// one frame. Listeners therefore see the two phases in separate frames.
    /// </summary>
    public void Tap()
    {
        InputAction action = PlayerInput.actions.FindAction("PuzzleInteract");
        action.Start(1f, new TapInteraction());
        Host.Step();
        action.Perform(0f, new TapInteraction());
        Host.Step();
    }

}

/// <summary>A title card scene: FullscreenTextManager with its text, object display parts and the scene transition.</summary>
public static class NarrativeTitle
{
    public const string ScenePath = "Assets/Scenes/Narrative/Title.unity";
    public const string Sound = "event:/Narrative/Title";

    /// <summary>Loads the scene with the player's pronoun saved (0 they, 1 she, 2 he); setup fills the card's fields.</summary>
    public static FullscreenTextManager Load(int pronoun, System.Action<FullscreenTextManager> setup)
    {
        // This is assigned inside the builder, so its value depends on the registered builder
        // having run by the time LoadScene returns.
        FullscreenTextManager title = null;
        NarrativeScenes.RegisterNextScene();
        NarrativeScenes.LoadScene(ScenePath, () =>
        {
            var roots = new List<GameObject>();
            SceneTransitionManager transition = NarrativeScenes.Managers(roots);
            // Activates the save data manager ahead of the other roots so SaveDataManager.Instance
            // can take the pronoun on the next line. LoadScene activates it again later along with
            // the other roots.
            roots[0].SetActive(true);
            SaveDataManager.Instance.AddValue("PLAYER_PRONOUN", pronoun);

            GameObject go = LevelScene.Inactive("Fullscreen Text");
            title = go.AddComponent<FullscreenTextManager>();
            title.sceneTransitionManager = transition;
            title.textComponent = NarrativeScenes.Rect<TextMeshProUGUI>("Text", go.transform, new Vector2(1600f, 400f));
            title.objectDisplayLayoutElement = NarrativeScenes.Rect<RectTransform>("Layout Element", go.transform, new Vector2(400f, 400f));
            title.objectDisplayEditorFrame = NarrativeScenes.Rect<RectTransform>("Editor Frame", go.transform, new Vector2(400f, 400f));
            title.objectDisplayParent = NarrativeScenes.Rect<RectTransform>("Object Display", go.transform, new Vector2(400f, 400f));
            title.audioEventToPlay = Sound;
            title.sceneToLoad = new SceneReference { ScenePath = NarrativeScenes.NextScenePath };
            title.fadeInTime = 0.5f;
            title.fadeOutTime = 1f;
            // setup runs while the card object is still inactive, so every field it sets is in
            // place before the object is activated.
            setup(title);
            roots.Add(go);
            return roots;
        });
        return title;
    }
}

/// <summary>A level (7 x 4, the player at 2,2 on a row of tiles) with a ScrollingCameraManager along x and the interface system for its texts.</summary>
public static class NarrativeScrollingLevel
{
    /// <summary>
    /// A 7 by 4 tile grid in CSV, passed as is to LevelScene.Load.
    /// </summary>
    public const string Map = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<map width=""7"" height=""4"">
 <layer id=""1"" name=""Tiles"" width=""7"" height=""4"">
  <data encoding=""csv"">
2,2,2,2,2,2,2,
2,1,3,1,1,1,2,
2,1,1,1,1,1,2,
2,2,2,2,2,2,2
</data>
 </layer>
</map>";

    /// <summary>
    /// Each (progress, term) pair becomes one text entry for the camera manager. With no pairs,
    /// textStringsToDisplay gets nothing added.
    /// </summary>
    public static ScrollingCameraManager Load(out LevelScene scene, params (float progress, string term)[] texts)
    {
        // Loads a CSV table with a key column and an English column. The texts' terms, such as
        // Story/Forward, are keys in it.
        I2.Loc.LocalizationManager.LoadLanguageData("Key,English\nPlayer defined parameters/PlayerDefined_DefaultName_1,Sam\nStory/Forward,Onward\nStory/Far,Far along\n");
        ScrollingCameraManager manager = null;
        scene = LevelScene.Load(Map, level =>
        {
            GameObject managers = level.TileManager.gameObject;
            // The interface system lives on the tile manager's object and uses the level camera.
            var system = managers.AddComponent<InteractableInterfaceSystem>();
            system.cam = level.Camera;
            system.canvas = NarrativeScenes.Rect<Canvas>("Interface Canvas", managers.transform, new Vector2(1920f, 1080f));
            NarrativeScenes.TextWindowPrefabs(system);

            GameObject go = LevelScene.Inactive("Scrolling Camera", managers.transform);
            manager = go.AddComponent<ScrollingCameraManager>();
            // Along x, the level's start and end span 7 units while the camera's start and end
            // positions span 70.
            manager.startOfLevel = Vector3.zero;
            manager.endOfLevel = new Vector3(7f, 0f, 0f);
            manager.cameraStartPosition = new Vector3(0f, 10f, 0f);
            manager.cameraEndPosition = new Vector3(70f, 10f, 0f);
            manager.cameraTransform = LevelScene.Inactive("Camera Rig", go.transform).transform;
            manager.cameraTransform.gameObject.SetActive(true);
            manager.playableDirector = go.AddComponent<PlayableDirector>();
            // Only the timeline is needed here, so the panel track it creates is discarded.
            manager.playableDirector.playableAsset = NarrativeScenes.PanelTimeline(out _);
            manager.characterToReferToInTextCoords = new Vector2Int(2, 2);
            foreach (var (progress, term) in texts)
                manager.textStringsToDisplay.Add(new ScrollingCameraManager.TextToDisplayAfterProgress
                {
                    progress = progress,
                    textStrings = new List<TextPrompt.TextBlock> { new TextPrompt.TextBlock { text = term, alternativeTextStrings = new List<I2.Loc.LocalizedString>(), audioEvent = "", customEventsToExecute = new UnityEngine.Events.UnityEvent() } },
                });
            // Activated only after every field and text entry is set.
            go.SetActive(true);
        });
        return manager;
    }
}
