/*
 * Asset type listing prefabs to instantiate and named tile entries. Each entry maps a tileValue to
 * one or more prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Base Tileset", menuName = "The Other Side/Tilesets/New Base Tileset", order = 1)]
public class BaseTileset : ScriptableObject
{
    [System.Serializable]
    public class TileObject
    {
        public string name;
        public GameObject[] prefabs;
        public int tileValue;
    }

    public GameObject[] PrefabsToInstantiate;
    public List<TileObject> Tiles = new List<TileObject>();
}
