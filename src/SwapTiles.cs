/*
 * Exchanges the position and rotation of a target tile with a randomly picked partner each time
 * SwapTilesFromList is called, including from the context menu. Init builds tilesToSwapWith with
 * the target at index 0 and each partner found by coordinates after it. When the interaction state
 * is idle, TileManager refreshes all tiles after the swap. Otherwise, the current path list and
 * the two tiles' gridPosition values are exchanged directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SwapTiles : MonoBehaviour
{
    public Vector2Int targetTileCoords;
    public Vector2Int[] tileCoordsToSwapWith;
    public bool repeat = true;
    private TileManager tileManager;
    private Tile targetTile;

    private List<Tile> tilesToSwapWith = new List<Tile>();

    private int currentIdx;
    private bool hasSwapped;

    private void Start()
    {
        // Lookup waits 0.1 s, and SwapTilesFromList depends on Init having run.
        Invoke(nameof(Init), .1f);
    }

    private void Init()
    {
        tileManager = TileManager.Instance;
        // Tiles are matched by initialCoordinates, where they started on the grid, not by where
        // they are now.
        targetTile = tileManager.allTiles.FirstOrDefault(tile => tile.initialCoordinates == targetTileCoords);

        if (targetTile == null)
        {
            Debug.LogError("SwapTiles target tile is null");
            return;
        }
        tilesToSwapWith.Add(targetTile);
        foreach (var tileCoord in tileCoordsToSwapWith)
        {
            Tile tileToSwapWith = tileManager.allTiles.FirstOrDefault(tile => tile.initialCoordinates == tileCoord);
            if (tileToSwapWith != null)
            {
                tilesToSwapWith.Add(tileToSwapWith);
            }
        }
    }

    [ContextMenu("debug swap tiles")]
    public void SwapTilesFromList()
    {
        // With repeat off, only the first call swaps.
        if (!repeat && hasSwapped) return;

        // Never returns index 0, the target itself, unless it is the only entry. For example, with
        // max 4 and except 0, draws of 0, 1 and 2 become 1, 2 and 3.
        int randomIndex = RandomExcept(0, tilesToSwapWith.Count, 0);
        if (randomIndex == currentIdx && tilesToSwapWith.Count > 1)
        {
            // A repeat of the previous pick moves one on past the target, e.g. with 4 entries a
            // repeat of 3 becomes 1. With one tile to swap with, that tile is picked again.
            randomIndex = randomIndex % (tilesToSwapWith.Count - 1) + 1;
        }
        // currentIdx starts at 0, which is never drawn when there are partners, so the first pick
        // never counts as a repeat.
        currentIdx = randomIndex;

        var targetTransform = targetTile.transform;
        // Both poses are read before either is written, so the two tiles exchange their original
        // values.
        var posA = targetTransform.position;
        var rotA = targetTransform.rotation;
        
        var swapTile = tilesToSwapWith[currentIdx];
        var swapTransform = swapTile.transform;
        var posB = swapTransform.position;
        var rotB = swapTransform.rotation;

        swapTransform.position = posA;
        swapTransform.rotation = rotA;

        targetTransform.position = posB;
        targetTransform.rotation = rotB;

        if (InteractionManager.Instance.movementState == InteractionManager.InteractionState.idle)
        {
            tileManager.RefreshTiles(true);
        }
        else
        {
            // While moving, the followed path and the two gridPosition values are exchanged in
            // place instead of refreshing all tiles.
            UpdateCurrentPathForSwap(targetTile, swapTile);
            (targetTile.gridPosition, swapTile.gridPosition) = (swapTile.gridPosition, targetTile.gridPosition);
        } 
        hasSwapped = true;
    }

    /// <summary>
    /// If both tiles are on the path, their entries are swapped; if only one is, the other takes
    /// its place. E.g. [A, C, D] with A swapped for B becomes [B, C, D]. IndexOf finds only the
    /// first occurrence.
    /// </summary>
    private void UpdateCurrentPathForSwap(Tile a, Tile b)
    {
        var currentlyFollowedPath = PathManager.Instance.pathObject.path;

        if (currentlyFollowedPath.Contains(a) && currentlyFollowedPath.Contains(b))
        {
            ListSwap(currentlyFollowedPath, currentlyFollowedPath.IndexOf(a), currentlyFollowedPath.IndexOf(b));
        } else if (currentlyFollowedPath.Contains(a))
        {
            currentlyFollowedPath[currentlyFollowedPath.IndexOf(a)] = b;
        }
        else if (currentlyFollowedPath.Contains(b))
        {
            currentlyFollowedPath[currentlyFollowedPath.IndexOf(b)] = a;
        }
    }

    /// <summary>
    /// Draws fall between min and max - 2 before the shift, so the modulo only matters when max is
    /// 1. There, Random.Range(0, 0) yields 0 and (0 + 1) % 1 brings it back to 0.
    /// </summary>
    public int RandomExcept(int min, int max, int except) 
    {
        int random = Random.Range(min, max - 1);
        if (random >= except) 
            random = (random + 1) % max;
        return random;
    }

    public static void ListSwap<T>(IList<T> list, int indexA, int indexB) {
        T tmp = list[indexA];
        list[indexA] = list[indexB];
        list[indexB] = tmp;
    }
}
