using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static LevelScene;

/// <summary>
/// The host's part for a level with its own level script: the example's level scene plus what the
/// level scripts look up (characters, prompts and their interface, doors, palettes), built from a
/// text map. Map rows run top first, split by '/', layers by '|': '#' grid limit, 'o' tile, '.' empty;
/// any other character is a prefab the build step registers with <see cref="Put"/>.
/// </summary>
public class LevelScriptScene
{
    public const string NextLevel = "Assets/Scenes/Levels/Next.unity";

    public LevelScene Level;
    public PlayerCharacterManager Characters;
    public InteractableInterfaceSystem Interface;
    public SetupEndOfLevelConditions Doors;
    public PostProcessing Post;
    /// <summary>The level's own objects live under this (activated with the level).</summary>
    public Transform Root;

    private readonly List<char> _keys = new List<char>();

    public Camera Camera => Level.Camera;

    public static LevelScriptScene Load(string map, Action<LevelScriptScene> build = null)
    {
        var scene = new LevelScriptScene();
        string[] rows = map.Split('|')[0].Split('/');
        foreach (char c in map.Where(c => "#o./|".IndexOf(c) < 0).Distinct()) scene._keys.Add(c);
        string Value(char c) => c == '#' ? "2" : c == 'o' ? "1" : c == '.' ? "0" : (10 + scene._keys.IndexOf(c)).ToString();
        string Layer(string layer) => "<layer>\n<data encoding=\"csv\">\n" + string.Join(",\n", layer.Split('/').Select(r => string.Join(",", r.Select(Value)))) + "\n</data>\n</layer>\n";
        string tmx = $"<map width=\"{rows[0].Length}\" height=\"{rows.Length}\">\n{string.Concat(map.Split('|').Select(Layer))}</map>";
        string shipped = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, LocalizationManager.DefaultFileName));
        LocalizationManager.LoadLanguageData(shipped.TrimEnd() + "\nLevelScript/Sign,Hi.\nLevelScript/More,Bye.\n");
        SceneManager.Register(NextLevel, () => new GameObject("Next Level"));
        scene.Level = LevelScene.Load(tmx, level =>
        {
            scene.Level = level;
            scene.BuildManagers();
            scene.Root = Inactive("Level Script", level.LoadLevel.transform).transform;
            scene.Root.gameObject.SetActive(true);
            build?.Invoke(scene);
        });
        return scene;
    }

    public static T Prefab<T>(string name, Action<T> setup = null) where T : Component
    {
        var component = Inactive(name).AddComponent<T>();
        setup?.Invoke(component);
        return Host.MakePrefab(component);
    }

    /// <summary>Adds a prefab to the tileset for a map character.</summary>
    public void Put(char key, Component prefab)
        => Level.Tileset.defaultTiles.Tiles.Add(new BaseTileset.TileObject { name = prefab.name, prefabs = new[] { prefab.gameObject }, tileValue = 9 + _keys.IndexOf(key) });

    /// <summary>A level object (active, under the level) with a component set up before its Awake.</summary>
    public T Add<T>(Action<T> setup = null) where T : Component
    {
        var go = Inactive(typeof(T).Name, Root);
        var component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private void BuildManagers()
    {
        Transform managers = Level.TileManager.transform;
        Characters = managers.gameObject.AddComponent<PlayerCharacterManager>();
        Characters.playerCharacter.characterName = "Player";
        Characters.tove.characterName = "Tove";
        Characters.bruna.characterName = "Bruna";
        Characters.exupery.characterName = "Exupery";
        Characters.sendak.characterName = "Sendak";
        Characters.tomi.characterName = "Tomi";
        Characters.lindgren.characterName = "Lindgren";
        Doors = managers.gameObject.AddComponent<SetupEndOfLevelConditions>();
        Doors.multiDoorsOverride.Add(new SetupEndOfLevelConditions.EndOfLevelOverrideParams { levelToLoad = new SceneReference { ScenePath = NextLevel }, EndOfLevelTileCoords = { default } });
        managers.gameObject.AddComponent<StudioEventEmitter>().Event = "event:/SFX/Level Complete";
        managers.gameObject.AddComponent<LevelCompleteSFX>();
        Post = managers.gameObject.AddComponent<PostProcessing>();
        Post.blendSpeedInSeconds = 0f;

        GameObject ui = Inactive("Interface", managers);
        ui.AddComponent<RectTransform>();
        var canvas = ui.AddComponent<Canvas>();
        Interface = ui.AddComponent<InteractableInterfaceSystem>();
        Interface.cam = Level.Camera;
        Interface.canvas = canvas;
        Interface.interactButtonPrefab = Prefab<InteractableButton>("Interact Button", b =>
        {
            b.rectTransform = b.gameObject.AddComponent<RectTransform>();
            b.buttonComponent = b.gameObject.AddComponent<Button>();
            b.animator = b.gameObject.AddComponent<Animator>();
            b.canInteractSfx = b.pressToInteractSfx = b.onInteractSfx = "event:/UI/Interact";
        }).gameObject;
        Interface.textPromptPrefab = Prefab<InteractableTextWindow>("Text Window", w =>
        {
            w.rectTransform = w.gameObject.AddComponent<RectTransform>();
            w.canvasGroup = w.gameObject.AddComponent<CanvasGroup>();
            w.textWindowFrame = new GameObject("Frame").AddComponent<RectTransform>();
            w.textWindowFrame.SetParent(w.transform, false);
            w.revealText = w.textWindowFrame.gameObject.AddComponent<RevealText>();
            w.revealText.regularTextAudio = w.revealText.periodTextAudio = w.revealText.commaTextAudio = "event:/UI/Text";
            w.revealText.textComponent = w.textWindowFrame.gameObject.AddComponent<TextMeshProUGUI>();
            w.revealText.fullscreenButton = w.textWindowFrame.gameObject.AddComponent<Button>();
        }).gameObject;
        ui.SetActive(true);
    }

    // ---- prefabs the level scripts look up ----

    /// <summary>A story character: a PlayerTile named by term, with Visuals/Head/Face (face and legs switchers) and a body sprite.</summary>
    public static PlayerTile Character(string term) => Character<PlayerTile>(term);

    public static T Character<T>(string term, Action<T> setup = null) where T : Tile
        => Prefab<T>(term, tile =>
        {
            if (tile is PlayerTile player) player.characterName = term;
            Transform head = Child(Child(tile.transform, "Visuals"), "Head");
            foreach (var type in new[] { FaceSwitcher.SpriteType.Face, FaceSwitcher.SpriteType.Legs })
            {
                Transform part = Child(head, type.ToString());
                var sprite = part.gameObject.AddComponent<SpriteRenderer>();
                sprite.sharedMaterial = new Material(Shader.Find("Sprite"));
                sprite.sprite = NewSprite();
                var face = part.gameObject.AddComponent<FaceSwitcher>();
                face.spriteType = type;
                face.manualFaceSwitching = true;
            }
            setup?.Invoke(tile);
        });

    public static Transform Child(Transform parent, string name)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent, false);
        return child;
    }

    public static List<TextPrompt.TextBlock> Text(params string[] terms)
        => terms.Select(t => new TextPrompt.TextBlock { text = t, alternativeTextStrings = new List<LocalizedString>(), customEventsToExecute = new UnityEngine.Events.UnityEvent() }).ToList();

    /// <summary>A tile with a text prompt reading the "LevelScript/Sign" term.</summary>
    public static TextPrompt Prompt(string name = "Prompt", Action<TextPrompt> setup = null)
        => Prefab<TextPrompt>(name, p =>
        {
            p.gameObject.AddComponent<Tile>();
            p.textStrings = Text("LevelScript/Sign");
            setup?.Invoke(p);
        });

    /// <summary>An exit door tile: EndOfLevelInteractable with its animator and open sound.</summary>
    public static EndOfLevelInteractable Door()
        => Prefab<EndOfLevelInteractable>("Door", d =>
        {
            d.gameObject.AddComponent<Tile>();
            d.animator = d.gameObject.AddComponent<Animator>();
            d.openDoorSFX = d.gameObject.AddComponent<StudioEventEmitter>();
            d.openDoorSFX.Event = "event:/SFX/Door";
        });

    /// <summary>A tile or immovable tile with a legacy Animation whose default clip lasts the given seconds.</summary>
    public static T Animated<T>(string name, float length = 1f, Action<T> setup = null) where T : Component
        => Prefab<T>(name, c =>
        {
            c.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = name + " Clip", length = length };
            setup?.Invoke(c);
        });

    public static Sprite NewSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// <summary>The mirror reflection of the player: faces, legs and a cloth sprite from the cloth library.</summary>
    public static PlayerReflectionTile Reflection()
        => Character<PlayerReflectionTile>("Reflection", r =>
        {
            var parts = r.GetComponentsInChildren<SpriteRenderer>(true);
            r.faceSpriteRenderer = parts[0];
            r.legsSpriteRenderer = parts[1];
            r.fadeInTime = 0.5f;
            r.face_FadeRange = new Vector2(0f, 1f);
            var cloth = r.clothPrefabInstantiator = Child(r.transform, "Cloth").gameObject.AddComponent<InstantiatePrefabFromLibrary>();
            cloth.prefabLibrary = ClothLibrary(out _);
            cloth.replacementMaterial = new Material(Shader.Find("Sprite"));
        });

    /// <summary>A cloth library of two prefabs, each a sprite; the sprites come back in order.</summary>
    public static CharacterCreationPrefabsScriptableObject ClothLibrary(out Sprite[] sprites)
    {
        var library = ScriptableObject.CreateInstance<CharacterCreationPrefabsScriptableObject>();
        sprites = new[] { NewSprite(), NewSprite() };
        foreach (Sprite sprite in sprites)
            library.prefabsList.Add(Prefab<SpriteRenderer>("Cloth", c => c.sprite = sprite).gameObject);
        return library;
    }

    /// <summary>Two face sets, each with a sprite per texture type.</summary>
    public static CharacterCreationScriptableObject FaceLibrary(params string[] types)
    {
        var library = ScriptableObject.CreateInstance<CharacterCreationScriptableObject>();
        library.requiredTextureTypes = types.ToList();
        for (int i = 0; i < 2; i++)
            library.texturesList.Add(new CharacterCreationScriptableObject.TextureContainer { sprites = types.Select(_ => NewSprite()).ToList() });
        return library;
    }

    /// <summary>A tile with a (disabled) spleen under it and a prompt that can't be used yet.</summary>
    public static TextPrompt SpleenTile(Tile.TileState state = Tile.TileState.Movable)
        => Prompt("Spleen", p =>
        {
            p.isInteractable = false;
            p.GetComponent<Tile>().tileState = state;
            AddSpleen(Child(p.transform, "Spleen").gameObject).enabled = false;
        });

    /// <summary>A spleen the level holds inactive until its sequence shows it.</summary>
    public Spleen HiddenSpleen(Vector3 position)
    {
        Spleen spleen = AddSpleen(Inactive("Spleen", Root));
        spleen.transform.position = position;
        return spleen;
    }

    private static Spleen AddSpleen(GameObject go)
    {
        var spleen = go.AddComponent<Spleen>();
        spleen.sprites.Add(NewSprite());
        spleen.spleenMaterial = new Material(Shader.Find("Spleen"));
        return spleen;
    }

    /// <summary>A level object, shown or hidden.</summary>
    public Transform Thing(string name, bool active = true)
    {
        var thing = Inactive(name, Root);
        thing.SetActive(active);
        return thing.transform;
    }

    /// <summary>A prompt placed in the level itself (not a tile of the map), on an immovable tile.</summary>
    public TextPrompt Dialogue(string name)
    {
        var go = Thing(name).gameObject;
        go.AddComponent<ImmovableTile>();
        var prompt = go.AddComponent<TextPrompt>();
        prompt.textStrings = Text("LevelScript/Sign");
        return prompt;
    }

    /// <summary>A level transform whose first child is active or not.</summary>
    public Transform Pose(bool shown)
    {
        Transform pose = Thing("Pose");
        Child(pose, "Visual").gameObject.SetActive(shown);
        return pose;
    }

    /// <summary>Runs frames until the next level is the active scene.</summary>
    public static bool NextLevelLoads() => Host.RunUntil(() => SceneManager.GetActiveScene().path == NextLevel, 1200);

    public static ColorPaletteScriptableObject Palette(Color paper)
    {
        var palette = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        palette.PaperColor = paper;
        return palette;
    }

    /// <summary>A palette blender from white to the given paper colour.</summary>
    public LerpColorPalettes_Timeline Blender(Color to)
        => Add<LerpColorPalettes_Timeline>(l => { l.palette1 = Palette(Color.white); l.palette2 = Palette(to); });

    public SetMinimumCameraSize MinimumCameraSize()
    {
        var size = Camera.gameObject.AddComponent<SetMinimumCameraSize>();
        size.cam = Camera;
        size.perspectiveCameraPerspectiveCameraTransformToUpdate = SetMinimumCameraSize.PerspectiveCameraTransformToUpdate.CameraTransform;
        return size;
    }

    /// <summary>A director on a level object with a timeline of the given length, one track.</summary>
    public static PlayableDirector Director(GameObject owner, double seconds)
    {
        var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
        timeline.CreateTrack<LevelScriptTrack>("Door").CreateClip<LevelScriptClip>().duration = seconds;
        var director = owner.AddComponent<PlayableDirector>();
        director.playableAsset = timeline;
        return director;
    }

    // ---- reading and driving ----

    public Tile TileAt(int x, int y) => Level.TileAt(x, y);

    public T At<T>(int x, int y) where T : Component => TileAt(x, y).GetComponent<T>();

    public ImmovableTile ImmovableAt(int x, int y) => Level.TileManager.GetImmovableTileAtGridPosition(new Vector2Int(x, y)).FirstOrDefault();

    /// <summary>The point the camera looks at on the plane at a height.</summary>
    public Vector3 LookPoint(float height = 0f)
    {
        var ray = new Ray(Camera.transform.position, Camera.transform.forward);
        new Plane(Vector3.up, new Vector3(0, height, 0)).Raycast(ray, out float distance);
        return ray.GetPoint(distance);
    }

    /// <summary>Taps the open text window until it closes, as a player reads through it.</summary>
    public static void ReadThrough(InteractableInterfaceSystem.InteractableInterfaceElement element)
    {
        for (int i = 0; i < 20 && element.IsWindowVisible(); i++)
        {
            Host.RunFor(0.3f);
            element.textWindow.revealText.ForwardText();
        }
        Host.RunFor(0.2f);
    }

    public static string Emotion(PlayerCharacterManager.CharacterReference character) => character.face.emotionToDisplay;
}

/// <summary>A timeline track with nothing bound to its clips (a door animator track stands in).</summary>
public class LevelScriptTrack : UnityEngine.Timeline.TrackAsset
{
}

public class LevelScriptClip : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;
}
