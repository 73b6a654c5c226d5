/*
 * Builds a level at start from a tile map XML text asset. Each layer's comma-separated grid is
 * parsed into tile values, which are looked up across several tilesets and instantiated under a
 * "Tiles" parent. Lookup falls through the main tiles, the default tiles, the multi-tile obstacle
 * and detail sets, then bespoke tiles. It records which sub-tilesets were used so their extra
 * prefabs can be spawned afterwards. Once the file is read, the grid size goes to the TileManager,
 * which refreshes its tiles and builds ghost tiles, and the scene path is saved as the last level
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevel : MonoBehaviour
{
    public TextAsset levelFile;
    public TilesetScriptableObject tileset;
    [Space]
    public TileManager tileManager;
    public BespokeTileInstantiator bespokeTileInstantiator;

    private int _rowSize;
    private int _columnSize;
    private GameObject _tileParent;
    private SceneTransitionManager _sceneTransitionManager;
    private bool _tilesLoaded = false;
    private bool _usedDefaultTileset = false;
    private bool _usedMultiTileObstacleTileset = false;
    private bool _usedMultiTileDetailTileset = false;
    
    private void Start() {
        _tileParent = new GameObject("Tiles");
        _tileParent.transform.position = Vector3.zero;
        _tileParent.transform.rotation = Quaternion.identity;
        StartCoroutine(Load(levelFile));
    }

    private IEnumerator Load(TextAsset levelFile) {
        Application.backgroundLoadingPriority = ThreadPriority.High;
        
        XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(levelFile.text));
        while (xmlReader.Read()) {
            if (xmlReader.IsStartElement("map")) {
                // The map's width is kept as _rowSize and its height as _columnSize; they become
                // gridSize x and y in that order.
                _rowSize = int.Parse(xmlReader.GetAttribute("width"));
                _columnSize = int.Parse(xmlReader.GetAttribute("height"));
            }
            if(xmlReader.IsStartElement("layer")) {
                // ScanDataLayer reads the layer's whole inner XML, so its contents are not visited
                // again by this loop.
                ScanDataLayer(xmlReader);
            }
        }
        // Must follow the scan, because the _used flags it checks are set by CreateTile while
        // layers are read.
        InstantiateRequestedPrefabs();
        tileManager.gridSize = new Vector2Int(_rowSize, _columnSize);
        tileManager.RefreshTiles(true);
        tileManager.BuildGhostTiles();
        // Set only after the TileManager has its size, tiles and ghost tiles, so AreTilesLoaded
        // becomes true once the level is usable.
        _tilesLoaded = true;
        
        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        SaveDataManager.Instance.AddValue("LastLevelLoaded", SceneManager.GetActiveScene().path, false);
        
        // All of the loading happens before this first yield, so the coroutine finishes within a
        // single step.
        yield return null;
    }

    public bool AreTilesLoaded() {
        return _tilesLoaded;
    }

    private void ScanDataLayer(XmlReader xmlReader) {
        string[] rows = xmlReader.ReadInnerXml().Split('\n');
        for(int rowNumber = rows.Length - 3, row = 1; row < rowNumber + 1; row++) {
            string[] columns = rows[row].Split(',');
            for(int columnNumber = columns.Length - 1, column = 0; column < columnNumber + 1; column++) {
                // Entries that don't parse, such as the empty one after a trailing comma, are
                // skipped, but x still counts their position.
                if(int.TryParse(columns[column], out int tileValue)) {
                    CreateTile(column, rowNumber - row, tileValue);
                }
            }
        }
    }

    private void InstantiateRequestedPrefabs() {
        if (tileset.PrefabsToInstantiate.Length > 0) {
            foreach (var prefab in tileset.PrefabsToInstantiate) {
                Instantiate(prefab, Vector3.zero, Quaternion.identity);
            }
        }

        // A sub-tileset's extra prefabs are spawned only if at least one of its tiles was placed.
        if(_usedDefaultTileset && tileset.defaultTiles.PrefabsToInstantiate.Length > 0) {
            foreach(var prefab in tileset.defaultTiles.PrefabsToInstantiate) {
                Instantiate(prefab, Vector3.zero, Quaternion.identity);
            }
        }

        if(_usedMultiTileObstacleTileset && tileset.multiTileObstacles.PrefabsToInstantiate.Length > 0) {
            foreach(var prefab in tileset.multiTileObstacles.PrefabsToInstantiate) {
                Instantiate(prefab, Vector3.zero, Quaternion.identity);
            }
        }

        if(_usedMultiTileDetailTileset && tileset.multiTileDetails.PrefabsToInstantiate.Length > 0) {
            foreach(var prefab in tileset.multiTileDetails.PrefabsToInstantiate) {
                Instantiate(prefab, Vector3.zero, Quaternion.identity);
            }
        }
    }
    
    private void CreateTile(int x, int y, int tileValue) {
        // A value of 0 places nothing. Other values are one-based against tileset entries, so a
        // map value of 5 matches the entry whose tileValue is 4.
        if (tileValue == 0) {
            return;
        }
        
        var tileToInstantiate = tileset.Tiles.FirstOrDefault(tiles => tiles.tileValue == tileValue - 1);

        if (tileToInstantiate is null) {
            tileToInstantiate = tileset.defaultTiles.Tiles.FirstOrDefault(tiles => tiles.tileValue == tileValue - 1);
            if (tileToInstantiate != null) {
                _usedDefaultTileset = true;
            }
        }

        if (tileToInstantiate is null && tileset.multiTileObstacles != null) {
            tileToInstantiate = tileset.multiTileObstacles.Tiles.FirstOrDefault(tiles => tiles.tileValue == tileValue - 1);
            if (tileToInstantiate != null) {
                _usedMultiTileObstacleTileset = true;
            }
        }

        if (tileToInstantiate is null && tileset.multiTileDetails != null) {
            tileToInstantiate = tileset.multiTileDetails.Tiles.FirstOrDefault(tiles => tiles.tileValue == tileValue - 1);
            if (tileToInstantiate != null) {
                _usedMultiTileDetailTileset = true;
            }
        }

        // Bespoke lookups receive the raw map value, not value - 1, and the TileObject built for
        // them stores it unchanged.
        if (tileToInstantiate is null) {
            var bespokeTile = bespokeTileInstantiator.GetBespokeTile(tileValue);
            if (bespokeTile != null) {
                tileToInstantiate = new BaseTileset.TileObject {
                    prefabs = new[] { bespokeTile.gameObject },
                    tileValue = tileValue,
                    name = bespokeTile.gameObject.name
                };
            } else {
                var bespokeImmovableTile = bespokeTileInstantiator.GetBespokeImmovableTile(tileValue);
                if (bespokeImmovableTile != null) {
                    tileToInstantiate = new BaseTileset.TileObject {
                        prefabs = new[] { bespokeImmovableTile.gameObject },
                        tileValue = tileValue,
                        name = bespokeImmovableTile.gameObject.name
                    };
                }
            }
        }
        
        // A value that matches no tileset and no bespoke tile is skipped without any message.
        if (tileToInstantiate != null) {
            InstantiateTile(tileToInstantiate, x, y);
        }
    }
    
    private void InstantiateTile(BaseTileset.TileObject tileToInstantiate, int x, int y) {
        // Picks one of the entry's prefabs at random. The integer Random.Range excludes its upper
        // bound, so every index can be chosen.
        GameObject prefabToInstantiate = tileToInstantiate.prefabs[Random.Range(0, tileToInstantiate.prefabs.Length)];
        if (prefabToInstantiate == null) {
            Debug.LogError("Selected prefab is null! Tried to instantiate one of the prefabs labeled '" + tileToInstantiate.name + "'.");
            return;
        }

        GameObject tileInstance = Object.Instantiate(prefabToInstantiate, _tileParent.transform, true);
        tileInstance.name = "x: " + x + ", y: " + y + " - " + tileToInstantiate.name;
        // Places cell (x, y) at its centre on the XZ plane, so (2, 3) lands at (2.5, 0, 3.5).
        tileInstance.transform.position = new Vector3(x + 0.5f, 0f, y + 0.5f);
        Tile tileScript = tileInstance.GetComponent<Tile>();
        // Objects with a Tile component are registered as movable tiles; any other object is
        // treated as an ImmovableTile.
        if ( tileScript != null) {
            tileScript.tileValueInTileset = tileToInstantiate.tileValue;
            tileScript.initialCoordinates = new Vector2Int(x, y);
            
            tileManager.allTiles.Add(tileScript);
        } else {
            var immovableTile = tileInstance.GetComponent<ImmovableTile>();
            immovableTile.tileValueInTileset = tileToInstantiate.tileValue;
            immovableTile.startCoords = new Vector2Int(x, y);
            tileManager.immovableTiles.Add(immovableTile);
        }
    }
}
