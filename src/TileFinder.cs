using UnityEngine;

public static class TileFinder
{
    /// <summary>
    /// The int overload of Random.Range excludes the upper bound, so every index is valid; an empty
    /// list throws.
    /// </summary>
    public static Tile GetRandomTile()
    {
        return TileManager.Instance.allTiles[Random.Range(0,
            TileManager.Instance.allTiles.Count)];
    }
    
    /// <summary>
    /// Returns null for an immovable or raised selection, so callers must handle null.
    /// </summary>
    public static Tile GetStartTile()
    {
        var selectedTile = TileSelector.Instance.selectedTile;
        if (selectedTile.tileState is Tile.TileState.Immovable or Tile.TileState.Raised)
        {
            return null;
        }

        return selectedTile;
    }
    
    /// <summary>
    /// Tries to return a neighbour for the given tile. Neighbour has to be able to move and should be the closest to the touch position
    /// If no valid neighbour is found, null is returned instead
    /// </summary>
    private static Tile TryGetNeighbourTile(Tile startTile, Vector3 touchPosition)
    {
        Tile tile = null;
        var distance = float.MaxValue;
        var neighbourTiles = startTile.GetOrthogonalNeighbourTiles();

        foreach (var neighbourTileData in neighbourTiles)
        {
            var neighbour = neighbourTileData.absoluteNeighbourTile;
            
            if(neighbour == null) continue;
            
            var neighbourDistance = Vector3.Distance(neighbour.transform.position, touchPosition);
            // With <=, the later neighbour in the list wins when two are equally close.
            if (neighbour.tileState is not Tile.TileState.Immovable and not Tile.TileState.Raised &&
                neighbourDistance <= distance)
            {
                distance = neighbourDistance;
                tile = neighbour;
            }
        }

        return tile;
    }
}
