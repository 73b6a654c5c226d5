/*
 * Swaps this tile's world position and rotation with one tile drawn at random from partners found
 * by their starting coordinates. When idle, the swap is followed by a tile refresh. During
 * movement, the current path and the two tiles' grid positions are swapped in place instead.
 */
using System.Linq;
using UnityEngine;

public class SwapTilePositions : Tile
{
    public Vector2Int[] startPositionsOfTilesToSwapWith;
    
    private TileManager tileManager;
    private int currentIdx;
    
    public System.Collections.Generic.List<Tile> tilesToSwapWith = new System.Collections.Generic.List<Tile>();

    private void Start()
    {
        if (isGhostTile == true)
            return;

        tileManager = TileManager.Instance;
        
        // This tile sits at index 0, so partner picks start at 1; start positions with no matching
        // tile are skipped.
        tilesToSwapWith.Add(this);
        
        foreach (Vector2Int startPosition in startPositionsOfTilesToSwapWith)
        {
            Tile tileToSwapWith = tileManager.allTiles.FirstOrDefault(tiles => tiles.initialCoordinates == startPosition);
            if(tileToSwapWith != null)
                tilesToSwapWith.Add(tileToSwapWith);
        }
    }

    public void SwapWithTileFromList()
    {
        // Never draws this tile's own index 0. A repeat of the previous pick moves one on past this
        // tile, e.g. with 3 entries a repeat of 1 becomes 2 and a repeat of 2 becomes 1.
        int randomIdx = RandomExcept(0, tilesToSwapWith.Count, tilesToSwapWith.IndexOf(this));
        // With only this tile in the list, the pick is 0 and the swap leaves everything in place.
        if (randomIdx == currentIdx && tilesToSwapWith.Count > 1) randomIdx = randomIdx % (tilesToSwapWith.Count - 1) + 1;
        currentIdx = randomIdx;
        
        Transform tileTransform_A = transform;
        Vector3 tileTransform_A_Position = tileTransform_A.position;
        Quaternion tileTransform_A_Rotation = tileTransform_A.rotation;

        Tile t = tilesToSwapWith[currentIdx];
        Transform tileTransform_B = t.transform;
        Vector3 tileTransform_B_Position = tileTransform_B.position;
        Quaternion tileTransform_B_Rotation = tileTransform_B.rotation;

        tileTransform_B.position = tileTransform_A_Position;
        tileTransform_B.rotation = tileTransform_A_Rotation;

        transform.position = tileTransform_B_Position;
        transform.rotation = tileTransform_B_Rotation;

        if (InteractionManager.Instance.movementState == InteractionManager.InteractionState.idle)
        {
            tileManager.RefreshTiles(true);
        }
        else
        {
            // Mid-movement, the path list and gridPosition are patched directly so both tiles
            // match their new places.
            UpdateCurrentPathForSwap(this, t);
            (gridPosition, t.gridPosition) = (t.gridPosition, gridPosition);
        }
    }

    void UpdateCurrentPathForSwap(Tile a, Tile b)
    {
        System.Collections.Generic.List<Tile> path = PathManager.Instance.pathObject.path;

        // If both tiles are on the path, their entries swap; if only one is, the other takes its
        // place.
        if (path.Contains(a) && path.Contains(b))
        {
            ListSwap(path, path.IndexOf(a), path.IndexOf(b));
        }
        else if(path.Contains(a))
        {
            path[path.IndexOf(a)] = b;
        }
        else if(path.Contains(b))
        {
            path[path.IndexOf(b)] = a;
        }
    }
    
    
    public int RandomExcept(int min, int max, int except){
        // Draws from min to max-2 and shifts values at or above except up by one. For example, min
        // 0, max 4 and except 2 gives 0, 1 or 3.
        int randomNumber=UnityEngine.Random.Range(min, max - 1);
        if (randomNumber >= except)
            randomNumber = (randomNumber+1) % max;
        return randomNumber;
    }
    
    // Swap function
    public static void ListSwap<T>(System.Collections.Generic.IList<T> list, int indexA, int indexB) {
        T tmp = list[indexA];
        list[indexA] = list[indexB];
        list[indexB] = tmp;
    }
}
