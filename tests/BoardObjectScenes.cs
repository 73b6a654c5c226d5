using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Level scenes for the board object tests: maps written as rows of values, extra tile kinds added
/// to the tileset as prefabs, scene objects and logic links wired as a scene's inspector would.
/// </summary>
public static class BoardObjectScenes
{
    /// <summary>Adds a tile kind to the level's tileset under a map value; setup fills in the prefab.</summary>
    public static T TileKind<T>(this LevelScene scene, int mapValue, Action<T> setup = null) where T : Tile
    {
        var go = new GameObject("Kind" + mapValue);
        go.SetActive(false);
        T tile = go.AddComponent<T>();
        setup?.Invoke(tile);
        Host.MakePrefab(tile);
        scene.Tileset.defaultTiles.Tiles.Add(new BaseTileset.TileObject { name = "Kind" + mapValue, prefabs = new[] { go }, tileValue = mapValue - 1 });
        return tile;
    }

    /// <summary>A child object under a prefab or scene object.</summary>
    public static GameObject Child(this Component parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>An inactive scene object (activated with the scene's roots when SceneObject is called before activation).</summary>
    public static T SceneObject<T>(string name, Vector3 position, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>A bare prefab asset.</summary>
    public static GameObject Prefab(string name, Action<GameObject> setup = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        setup?.Invoke(go);
        return Host.MakePrefab(go.transform).gameObject;
    }

    /// <summary>Lists a trigger cell and a listener cell in the level's logic connection asset.</summary>
    public static void Link(this LevelScene scene, int tx, int ty, int lx, int ly)
        => scene.TileManager.GetComponent<LogicConnectionManager>().logicConnections.logicConnectionObjects.Add(
            new LogicConnectionObject { triggerCoords = new Vector2Int(tx, ty), listenerCoords = new Vector2Int(lx, ly) });

    /// <summary>A plain listener standing in a cell, to read what a trigger sends.</summary>
    public static Listener ListenerAt(int x, int y) => SceneObject<Listener>("Listener", Cell(x, y));

    public static Vector3 Cell(int x, int y) => new Vector3(x + 0.5f, 0f, y + 0.5f);

    /// <summary>Vectors equal as Unity compares them (within 1e-5).</summary>
    public static void Close(Vector3 expected, Vector3 actual) => Xunit.Assert.True(expected == actual, $"expected {expected}, got {actual}");

    public static void NoErrors() => Xunit.Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));

    public static Tile Initial(this LevelScene scene, int x, int y)
        => scene.TileManager.allTiles.First(t => t.initialCoordinates == new Vector2Int(x, y));
}
