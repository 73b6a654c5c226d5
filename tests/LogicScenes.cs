using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the logic tests' levels: maps of one or more layers, tileset entries whose prefabs carry
/// logic components, and links in the scene's logic connection asset.
/// </summary>
public static class LogicScenes
{
    /// <summary>A map in the example's TMX shape; each layer is its rows, top row first, values split by spaces.</summary>
    public static string Map(params string[][] layers)
    {
        string[] rows = layers[0];
        int width = rows[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Length, height = rows.Length;
        string text = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<map version=\"1.2\" orientation=\"orthogonal\" width=\"{width}\" height=\"{height}\" tilewidth=\"32\" tileheight=\"32\">\n";
        for (int i = 0; i < layers.Length; i++)
        {
            string data = string.Join(",\n", layers[i].Select(row => string.Join(",", row.Split(' ', StringSplitOptions.RemoveEmptyEntries))));
            text += $" <layer id=\"{i + 1}\" name=\"Layer {i + 1}\" width=\"{width}\" height=\"{height}\">\n  <data encoding=\"csv\">\n{data}\n</data>\n </layer>\n";
        }
        return text + "</map>";
    }

    /// <summary>
    /// Adds a tileset entry for a map value: its prefab is built inactive by <paramref name="build"/>
    /// (a Tile on it makes a board tile, else an ImmovableTile is added) and returned.
    /// </summary>
    public static GameObject AddPrefab(LevelScene scene, int mapValue, string name, Action<GameObject> build)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        build(go);
        if (go.GetComponent<Tile>() == null && go.GetComponent<ImmovableTile>() == null) go.AddComponent<ImmovableTile>();
        Host.MakePrefab(go.transform);
        scene.Tileset.defaultTiles.Tiles.Add(new BaseTileset.TileObject { name = name, prefabs = new[] { go }, tileValue = mapValue - 1 });
        return go;
    }

    /// <summary>Adds a child object to a prefab under construction.</summary>
    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>An Animation with a default clip of the given name and one second.</summary>
    public static Animation WithClip(GameObject go, string clip = "Turn")
    {
        var anim = go.AddComponent<Animation>();
        anim.clip = new AnimationClip { name = clip };
        return anim;
    }

    /// <summary>Lists a trigger cell and its listener cell in the scene's connection asset.</summary>
    public static void Link(LevelScene scene, Vector2Int trigger, Vector2Int listener)
    {
        scene.TileManager.GetComponent<LogicConnectionManager>().logicConnections.logicConnectionObjects.Add(new LogicConnectionObject { triggerCoords = trigger, listenerCoords = listener });
    }

    /// <summary>Loads the level, then runs half a second so that every trigger and listener has registered and linked.</summary>
    public static LevelScene Load(string map, Action<LevelScene> beforeActivation)
    {
        LevelScene scene = LevelScene.Load(map, beforeActivation);
        Host.RunFor(0.6f);
        return scene;
    }

    /// <summary>The live component of a type in a cell: on the board tile there, else on an immovable tile there.</summary>
    public static T At<T>(LevelScene scene, int x, int y) where T : Component
    {
        Tile tile = scene.TileAt(x, y);
        if (tile != null && tile.GetComponent<T>() != null) return tile.GetComponent<T>();
        return scene.TileManager.GetImmovableTileAtGridPosition(new Vector2Int(x, y)).Select(t => t.GetComponent<T>()).FirstOrDefault(c => c != null);
    }
}
