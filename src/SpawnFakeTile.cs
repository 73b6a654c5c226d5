/*
 * Shows a visual-only copy of a tile under this object. A random value from tileValues is looked
 * up in the level's tileset, and a random prefab of that entry is instantiated as a child at this
 * object's pose. The copy loses its Tile, its Collider and any child renderer tagged "Floor
 * DepthMask". For a non-ghost parent tile, the stripped copy is cloned again under the
 * SpawnFakeTile found in that tile's ghost, so both show the same choice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpawnFakeTile : MonoBehaviour
{
    public List<int> tileValues = new List<int>();
    public Tile parentTile;

    private void Start()
    {
        // A missing parent only logs an error; the copy is still spawned, but nothing is mirrored
        // to a ghost. A script whose parent is itself a ghost spawns nothing.
        if (parentTile == null)
        {
            Debug.LogError("parent tile not assigned, this means there might be discrepancies between ghost tile and original tile.", gameObject);
        } else if (parentTile.isGhostTile)
        {
            return;
        }
        var tileToInstantiate = FindTileToInstantiate();
        if (tileToInstantiate != null) FakeInstantiateTile(tileToInstantiate);
    }

    private void FakeInstantiateTile(BaseTileset.TileObject tileToSpawn)
    {
        // Integer Random.Range excludes its maximum, so any prefab of the entry can be picked; the
        // entry needs at least one.
        GameObject prefabToSpawn = tileToSpawn.prefabs[Random.Range(0, tileToSpawn.prefabs.Length)];
        if (prefabToSpawn == null)
        {
            Debug.LogError("Selected prefab is null! Tried to instantiate one of the prefabs labeled '" + tileToSpawn.name + "'.");
            return;
        }
        GameObject fakeTile = Instantiate(prefabToSpawn);
        fakeTile.name = "fake tile";
        fakeTile.transform.position = transform.position;
        fakeTile.transform.rotation = transform.rotation;
        fakeTile.transform.parent = transform;

        // DestroyImmediate removes these at once, so the clone made below for the ghost tile is
        // copied without them. Destroy would only act at the end of the frame.
        DestroyImmediate(fakeTile.GetComponent<Tile>());
        DestroyImmediate(fakeTile.GetComponent<Collider>());
        
        var meshRenderers = fakeTile.GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            // Matches by tag and removes the renderer's whole GameObject, children included.
            if (meshRenderer.tag != "Floor DepthMask") continue;
            DestroyImmediate(meshRenderer.gameObject);
        }
        
        if (parentTile != null && !parentTile.isGhostTile)
        {
            Transform parentTransform = parentTile.ghostTile.GetComponentInChildren<SpawnFakeTile>().transform;
            Instantiate(fakeTile, parentTransform.position, parentTransform.rotation, parentTransform);
        }
    }

    private BaseTileset.TileObject FindTileToInstantiate()
    {
        int randomValueIdx = Random.Range(0, tileValues.Count);
        int valueToInstantiate = tileValues[randomValueIdx];
        if (valueToInstantiate == -1)
        {
            Debug.LogError("tile value is -1, which is not supported, no fake tile will get spaawned", gameObject);
            return null;
        }
        
        var loadLevel = (FindObjectOfType(typeof(LoadLevel))as LoadLevel);
        TilesetScriptableObject tileset = loadLevel.tileset;
        BaseTileset.TileObject tile = null;

        // Lookup order is the level tileset, then its default tiles, then bespoke tiles; the first
        // entry with a matching value wins.
        tile = tileset.Tiles.FirstOrDefault(tiles => tiles.tileValue == valueToInstantiate);
        if (tile == null)
            tile = tileset.defaultTiles.Tiles.FirstOrDefault(tiles => tiles.tileValue == valueToInstantiate);
        if (tile == null)
        {
            Tile bespokeTile = loadLevel.gameObject.GetComponent<BespokeTileInstantiator>().GetBespokeTile(valueToInstantiate);
            if (bespokeTile != null)
            {
                // A bespoke tile is wrapped as a one-prefab entry so FakeInstantiateTile treats it
                // like a tileset tile.
                var newTile = new BaseTileset.TileObject
                {
                    prefabs = new GameObject[1]
                };
                newTile.prefabs[0] = bespokeTile.gameObject;
                newTile.tileValue = valueToInstantiate;
                tile = newTile;
            }
        }

        if (tile != null)
            return tile;
        
        Debug.LogError("can't find tile with tile value " + valueToInstantiate + " to fake-spawn", gameObject);
        return null;
    }
}
