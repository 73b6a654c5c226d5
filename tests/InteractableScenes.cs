using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static EngineTest;
using static LevelScene;

/// <summary>
/// The host's part for interactable tiles: the UI prefabs the interface system instantiates (an
/// interact button and a text window), the system itself on the level's canvas, and tileset
/// entries whose prefabs carry an Interactable.
/// </summary>
public static class InteractableScenes
{
    public const string ButtonSfx = "event:/UI/PressToInteract";

    public static T Child<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>The terms the tests' prompts and characters use, added to the language file that ships with the game.</summary>
    private static readonly string[] TermRows =
    {
        "Characters/Ada,Ada", "Characters/Tove,Tove", "Sign/One,{CURRENT_CHARACTER} said [[they/she/he]] was here.", "Sign/Two,Bye.",
        "Lock/NeedKey,Locked.", "Lock/UsedKey,Unlocked.", "Pause/abcd,abcd", "Pause/a bc,a bc", "Pause/a;bc,a;bc", "Pause/a.bc,a.bc", "\"Pause/a,bc\",\"a,bc\""
    };

    public static void LoadTerms()
    {
        string shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, LocalizationManager.DefaultFileName));
        LocalizationManager.LoadLanguageData(shipped.TrimEnd() + "\n" + string.Join("\n", TermRows));
    }

    /// <summary>Loads a level whose canvas holds an InteractableInterfaceSystem with its two prefabs.</summary>
    public static LevelScene Load(string map, Action<LevelScene> setup = null) => LevelScene.Load(map, scene => Setup(scene, setup));

    /// <summary>
    /// Registers a level under its own path (LevelScene.Load only knows one path), built as the
    /// example builds its level; load it with Open.
    /// </summary>
    public static LevelScene Register(string path, string map, Action<LevelScene> setup = null)
    {
        var scene = new LevelScene();
        var build = typeof(LevelScene).GetMethod("Build", BindingFlags.Instance | BindingFlags.NonPublic);
        SceneManager.Register(path, () => build.Invoke(scene, new object[] { map, (Action<LevelScene>)(s => Setup(s, setup)) }));
        return scene;
    }

    /// <summary>Loads a level and runs frames until its tiles are loaded, without waiting for input (a prompt opened at load keeps it off).</summary>
    public static LevelScene LoadWithoutInput(string map, Action<LevelScene> setup = null)
    {
        var scene = Register(LevelScene.ScenePath, map, setup);
        SceneManager.LoadScene(LevelScene.ScenePath);
        Host.RunUntil(() => scene.LoadLevel.AreTilesLoaded(), 60);
        return scene;
    }

    /// <summary>Runs frames until a level has loaded its tiles and allows input.</summary>
    public static bool Open(LevelScene scene) => Host.RunUntil(() => scene.LoadLevel != null && scene.LoadLevel.AreTilesLoaded()
        && InputManager.Instance != null && InputManager.Instance.AllowInteract && scene.TileManager.TilesAreSettled, 900);

    private static void Setup(LevelScene scene, Action<LevelScene> setup)
    {
        LoadTerms();
        Canvas canvas = scene.TileManager.GetComponent<GameStateManager>().canvas;
        var system = new GameObject("Interactable Interface System");
        system.AddComponent<RectTransform>();
        system.transform.SetParent(canvas.transform, false);
        var interfaceSystem = system.AddComponent<InteractableInterfaceSystem>();
        interfaceSystem.cam = scene.Camera;
        interfaceSystem.canvas = canvas;
        interfaceSystem.interactButtonPrefab = ButtonPrefab().gameObject;
        interfaceSystem.textPromptPrefab = TextWindowPrefab().gameObject;
        setup?.Invoke(scene);
    }

    private static InteractableButton ButtonPrefab()
    {
        GameObject go = Inactive("Interact Button");
        var button = go.AddComponent<InteractableButton>();
        button.rectTransform = go.AddComponent<RectTransform>();
        button.buttonComponent = go.AddComponent<Button>();
        button.animator = go.AddComponent<Animator>();
        button.canInteractSfx = "event:/UI/CanInteract";
        button.pressToInteractSfx = ButtonSfx;
        button.onInteractSfx = "event:/UI/Interact";
        return Host.MakePrefab(button);
    }

    private static InteractableTextWindow TextWindowPrefab()
    {
        GameObject go = Inactive("Text Window");
        var window = go.AddComponent<InteractableTextWindow>();
        window.rectTransform = go.AddComponent<RectTransform>();
        window.canvasGroup = go.AddComponent<CanvasGroup>();
        window.canvasGroup.alpha = 0f;
        window.canvasGroup.interactable = window.canvasGroup.blocksRaycasts = false;
        window.textWindowFrame = Child<RectTransform>("Frame", go.transform);
        var reveal = window.revealText = go.AddComponent<RevealText>();
        reveal.regularTextAudio = "event:/UI/Text";
        reveal.periodTextAudio = "event:/UI/TextPeriod";
        reveal.commaTextAudio = "event:/UI/TextComma";
        reveal.textComponent = Child<TextMeshProUGUI>("Text", window.textWindowFrame);
        reveal.fullscreenButton = Child<Button>("Fullscreen Button", go.transform);
        reveal.fullscreenButton.onClick.AddListener(reveal.ForwardText);
        return Host.MakePrefab(window);
    }

    /// <summary>
    /// Adds a tileset entry (map value = tileset index + 1) whose prefab carries T, set up by setup:
    /// a tile of type T, or a plain Tile with T on it.
    /// </summary>
    public static T AddTile<T>(LevelScene scene, int mapValue, Action<T> setup = null) where T : Component
    {
        string name = typeof(T).Name;
        GameObject go = Inactive(name);
        if (!typeof(Tile).IsAssignableFrom(typeof(T))) go.AddComponent<Tile>();
        var component = go.AddComponent<T>();
        setup?.Invoke(component);
        Host.MakePrefab(go.transform);
        scene.Prefabs[name] = component;
        scene.Tileset.defaultTiles.Tiles.Add(new BaseTileset.TileObject { name = name, prefabs = new[] { go }, tileValue = mapValue - 1 });
        return component;
    }

    /// <summary>A root object of the scene built inactive, wired by setup, then activated.</summary>
    public static T SceneObject<T>(string name, Action<T> setup = null) where T : Component
    {
        var component = Inactive(name).AddComponent<T>();
        setup?.Invoke(component);
        component.gameObject.SetActive(true);
        return component;
    }

    /// <summary>
    /// An exit door tile (Tile + EndOfLevelInteractable with an animator, an open-door emitter and a
    /// lock piece; its click ends the level as the prefab's inspector wires it), plus the scene's
    /// SetupEndOfLevelConditions (one override per door given) and LevelCompleteSFX.
    /// </summary>
    public static void AddDoors(LevelScene scene, int mapValue, params SetupEndOfLevelConditions.EndOfLevelOverrideParams[] overrides)
    {
        AddTile<EndOfLevelInteractable>(scene, mapValue, door =>
        {
            door.animator = door.gameObject.AddComponent<Animator>();
            door.openDoorSFX = Child<StudioEventEmitter>("Open Door SFX", door.transform);
            door.openDoorSFX.Event = "event:/SFX/DoorOpen";
            door.needKeyText = new List<TextPrompt.TextBlock> { Block("Lock/NeedKey") };
            door.lockElementsToHide = new[] { Child<RectTransform>("Lock", door.transform).gameObject };
            door.eventsToTriggerAtInteraction.AddListener(door.EndLevel);
        });
        SceneObject<SetupEndOfLevelConditions>("End Of Level Conditions", c => c.multiDoorsOverride = overrides.ToList());
        SceneObject<StudioEventEmitter>("Level Complete SFX", e => e.Event = "event:/SFX/LevelComplete").gameObject.AddComponent<LevelCompleteSFX>();
    }

    public static SetupEndOfLevelConditions.EndOfLevelOverrideParams Door(string levelToLoad, bool locked = false, int x = 0, int y = 0, params Vector2Int[] goals)
        => new SetupEndOfLevelConditions.EndOfLevelOverrideParams
        {
            levelToLoad = new SceneReference { ScenePath = levelToLoad }, isLocked = locked, DoorCoords = new Vector2Int(x, y), EndOfLevelTileCoords = goals.ToList()
        };

    /// <summary>The live (non-ghost) component of type T on the board.</summary>
    public static T Live<T>(LevelScene scene) where T : Component
        => scene.TileManager.allTiles.Select(t => t.GetComponent<T>()).First(c => c != null);

    /// <summary>A text block as the inspector makes one.</summary>
    public static TextPrompt.TextBlock Block(string term) => new TextPrompt.TextBlock
    {
        text = term, alternativeTextStrings = new System.Collections.Generic.List<I2.Loc.LocalizedString>(), audioEvent = "",
        customEventsToExecute = new UnityEngine.Events.UnityEvent()
    };

    /// <summary>What a player's click on a button does: it only acts while the button is interactable.</summary>
    public static void Click(Button button)
    {
        button.OnSubmit(null);
        Host.Step();
    }
}
