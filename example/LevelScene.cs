using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part for a level: builds the scene a level's .unity file would hold, loads it, and
/// drives the mouse through the Input System stand-in.
/// </summary>
public class LevelScene
{
    public const string ScenePath = "Assets/Scenes/Levels/Example.unity";

    public Camera Camera;
    public PlayerInput PlayerInput;
    public TileManager TileManager;
    public LoadLevel LoadLevel;
    public TilesetScriptableObject Tileset;
    public BespokeTileInstantiator Bespoke;

    /// <summary>The prefabs the tileset and bespoke instantiator hand out, by name.</summary>
    public readonly Dictionary<string, Component> Prefabs = new Dictionary<string, Component>();

    /// <summary>The map values of the example's tileset: value - 1 is the tile's index in defaultTiles.</summary>
    public static readonly string[] TileNames = { "Tile", "Limit", "Player", "PortalA1", "PortalA2" };

    public const int BespokeImmovableValue = 32;

    /// <summary>Registers the level as a scene of the build, loads it and runs frames until its tiles are loaded and input is allowed.</summary>
    public static LevelScene Load(string mapText, Action<LevelScene> beforeActivation = null)
    {
        var scene = new LevelScene();
        SceneManager.Register(ScenePath, () => scene.Build(mapText, beforeActivation));
        SceneManager.LoadScene(ScenePath);
        if (!Host.RunUntil(() => scene.LoadLevel.AreTilesLoaded() && InputManager.Instance.AllowInteract && scene.TileManager.TilesAreSettled, 600))
            throw new InvalidOperationException("The level did not finish loading.");
        return scene;
    }

    public static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Prefab<T>(string name, Action<T> setup = null) where T : Component
    {
        var component = Inactive(name).AddComponent<T>();
        setup?.Invoke(component);
        return Host.MakePrefab(component);
    }

    private void Build(string mapText, Action<LevelScene> beforeActivation)
    {
        var roots = new List<GameObject>();
        GameObject Root(string name)
        {
            GameObject go = Inactive(name);
            roots.Add(go);
            return go;
        }

        // Camera: tilted toward the board so that screen up runs along the board's z axis.
        GameObject cameraObject = Root("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera = cameraObject.AddComponent<Camera>();
        Camera.orthographic = true;
        cameraObject.AddComponent<CameraCallbacks>();
        cameraObject.AddComponent<SceneTransitionManager>().PinholeMaterial = new Material(Shader.Find("Hidden/Pinhole"));

        GameObject levelManager = Root("Level Manager");
        levelManager.AddComponent<LevelManager>().loadAnimation = Inactive("Load Animation", levelManager.transform);
        Root("Save Data Manager").AddComponent<SaveDataManager>();

        GameObject managers = Root("Managers");
        TileManager = managers.AddComponent<TileManager>();
        TileManager.useCameraForGridLimits = true;
        TileManager.paddingFrameInset = 0f;
        managers.AddComponent<PathManager>();
        GameStateManager gameState = managers.AddComponent<GameStateManager>();
        gameState.camera = Camera;
        managers.AddComponent<LogicConnectionManager>().logicConnections = ScriptableObject.CreateInstance<LogicConnectionSetupScriptableObject>();
        managers.AddComponent<LineRendererManager>().BaseLineRendererObject = Prefab<LineRenderer>("Path Line");

        GameObject selector = Root("Tile Selector");
        TileSelector tileSelector = selector.AddComponent<TileSelector>();
        tileSelector.grabSfx = "event:/SFX/Grab";
        tileSelector.releaseSfx = "event:/SFX/Release";
        GameObject visual = Inactive("Visual", selector.transform);
        visual.SetActive(true);
        tileSelector.tileSelectorRenderer = visual.AddComponent<MeshRenderer>();
        tileSelector.tileSelectorRenderer.sharedMaterial = new Material(Shader.Find("TileSelector"));
        tileSelector.tileSelectorAnimator = visual.AddComponent<Animator>();

        GameObject input = Root("Input");
        PlayerInput = input.AddComponent<PlayerInput>();
        PlayerInput.actions = ScriptableObject.CreateInstance<InputActionAsset>();
        foreach (string action in new[] { "PuzzleInteract", "MovementDelta", "CursorPosition", "ShoulderLeft", "ShoulderRight", "TogglePause" })
            PlayerInput.actions.AddAction(action);
        PlayerInput.currentControlScheme = "Relative Position Cursor";
        input.AddComponent<InputManager>().playerInput = PlayerInput;
        Root("Event System").AddComponent<EventSystem>();

        GameObject canvasObject = Root("Canvas");
        canvasObject.AddComponent<RectTransform>();
        gameState.canvas = canvasObject.AddComponent<Canvas>();
        GameObject cursor = Inactive("Cursor", canvasObject.transform);
        cursor.AddComponent<RectTransform>();
        cursor.AddComponent<Image>();
        cursor.AddComponent<CustomCursor_Canvas>();
        cursor.SetActive(true);

        Tileset = ScriptableObject.CreateInstance<TilesetScriptableObject>();
        Tileset.defaultTiles = ScriptableObject.CreateInstance<BaseTileset>();
        Prefabs["Tile"] = Prefab<Tile>("Tile");
        Prefabs["Limit"] = Prefab<GridLimitTile>("Limit", t => t.isGridLimit = true);
        Prefabs["Player"] = Prefab<PlayerTile>("Player");
        Prefabs["PortalA1"] = Prefab<PortalTile>("PortalA1", t => t.portalIdentifier = PortalTile.PortalIdentifier.portal_a_1);
        Prefabs["PortalA2"] = Prefab<PortalTile>("PortalA2", t => t.portalIdentifier = PortalTile.PortalIdentifier.portal_a_2);
        for (int i = 0; i < TileNames.Length; i++)
            Tileset.defaultTiles.Tiles.Add(new BaseTileset.TileObject { name = TileNames[i], prefabs = new[] { Prefabs[TileNames[i]].gameObject }, tileValue = i });

        GameObject level = Root("Level");
        Bespoke = level.AddComponent<BespokeTileInstantiator>();
        Bespoke.bespokeImmovableTile1 = Prefab<ImmovableTile>("Immovable");
        Prefabs["Immovable"] = Bespoke.bespokeImmovableTile1;
        LoadLevel = level.AddComponent<LoadLevel>();
        LoadLevel.levelFile = new TextAsset(mapText);
        LoadLevel.tileset = Tileset;
        LoadLevel.tileManager = TileManager;
        LoadLevel.bespokeTileInstantiator = Bespoke;

        beforeActivation?.Invoke(this);
        foreach (GameObject root in roots) root.SetActive(true);
        FrameCamera(mapText);
    }

    /// <summary>Points the camera at the middle of the map, pitched 60 degrees down, seeing all of it.</summary>
    private void FrameCamera(string mapText)
    {
        var map = System.Xml.Linq.XDocument.Parse(mapText).Root;
        float width = float.Parse(map.Attribute("width").Value), height = float.Parse(map.Attribute("height").Value);
        Camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
        Camera.transform.position = new Vector3(width / 2f, 0f, height / 2f) - Camera.transform.forward * 20f;
        Camera.orthographicSize = Mathf.Max(height * 0.5f, width * 0.5f / Camera.aspect) + 0.5f;
    }

    // ---- input: what a player's mouse does ----

    private InputAction Action(string name) => PlayerInput.actions.FindAction(name);

    public Vector2 CellToScreen(int x, int y) => Camera.WorldToScreenPoint(new Vector3(x + 0.5f, 0f, y + 0.5f));

    public void MoveCursor(Vector2 position)
    {
        Mouse.current.position.Set(position);
        Action("CursorPosition").Perform(position);
    }

    /// <summary>
    /// Drags from a cell's screen point in a screen direction: press, move the cursor past the drag
    /// threshold over a few frames, release; then runs frames until the tiles settle. Returns false
    /// when the frame cap was hit first.
    /// </summary>
    public bool Drag(int x, int y, Vector2 direction, int frames = 8, float pixelsPerFrame = 40f)
    {
        Press(x, y, direction, frames, pixelsPerFrame);
        return Release();
    }

    /// <summary>The first half of a drag: press on a cell and move the cursor for some frames without letting go.</summary>
    public void Press(int x, int y, Vector2 direction, int frames = 8, float pixelsPerFrame = 40f)
    {
        Vector2 position = CellToScreen(x, y);
        MoveCursor(position);
        Host.Step();
        Mouse.current.leftButton.Press();
        Action("PuzzleInteract").Start(1f);
        Host.Step();
        for (int i = 0; i < frames; i++)
        {
            position += direction * pixelsPerFrame;
            MoveCursor(position);
            Action("MovementDelta").Perform(direction * pixelsPerFrame);
            Host.Step();
        }
    }

    /// <summary>The second half of a drag: let go, then run frames until the tiles settle (false when the cap was hit).</summary>
    public bool Release()
    {
        Action("MovementDelta").Cancel(Vector2.zero);
        Mouse.current.leftButton.Release();
        Action("PuzzleInteract").Cancel(0f);
        return Host.RunUntil(() => TileManager.TilesAreSettled && InteractionManager.Instance.movementState == InteractionManager.InteractionState.idle, 1200);
    }

    /// <summary>A tap on a cell: press and release with a tap interaction, without moving.</summary>
    public void Tap(int x, int y)
    {
        MoveCursor(CellToScreen(x, y));
        Host.Step();
        Action("PuzzleInteract").Start(1f, new TapInteraction());
        Host.Step();
        Action("PuzzleInteract").Perform(0f, new TapInteraction());
        Host.Step();
    }

    // ---- the board ----

    /// <summary>The tile in a cell, or null.</summary>
    public Tile TileAt(int x, int y) => TileManager.GetTileAtGridPosition(new Vector2Int(x, y));

    /// <summary>A cell's text: the tile's kind and the cell it was loaded in, "#" for a grid limit, "I" for an immovable tile, "." when empty.</summary>
    public string CellText(int x, int y)
    {
        Tile tile = TileAt(x, y);
        if (tile != null)
            return tile is GridLimitTile ? "#" : $"{tile.name.Substring(tile.name.LastIndexOf(" - ", StringComparison.Ordinal) + 3)}@{tile.initialCoordinates.x},{tile.initialCoordinates.y}";
        return TileManager.GetImmovableTileAtGridPosition(new Vector2Int(x, y)).Any() ? "I" : ".";
    }

    /// <summary>The board, top row first.</summary>
    public string Board()
    {
        var text = new StringBuilder();
        for (int y = TileManager.gridSize.y - 1; y >= 0; y--)
        {
            text.Append(string.Join(" ", Enumerable.Range(0, TileManager.gridSize.x).Select(x => CellText(x, y).PadRight(12))).TrimEnd());
            text.Append('\n');
        }
        return text.ToString();
    }
}
