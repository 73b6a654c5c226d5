/*
 * Moves each tile of a path along the rendered path positions as a scroll value advances, so the
 * tiles appear to slide forward. LerpTiles pairs every gathered position with the path tile on it.
 * For each tile it then finds the node that tile is heading from and the node the next tile is
 * heading from. Between those two it either slides the tile straight, or, where the step changes
 * segment, leaves a non-looping end or spans more than 1.1 units, swaps it with its ghost by
 * shrinking one while growing the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PathLerper
{
    /// <summary>
    /// Pairs one gathered path position with the tile whose grid position equals it; tile is null
    /// when no path tile sits there.
    /// </summary>
    private class TileLerperPathNode
    {
        public readonly Tile tile;

        public readonly Vector3 position;

        public TileLerperPathNode(Vector3 position, Tile tile)
        {
            this.position = position;
            this.tile = tile;
        }
    }

    /// <summary>
    /// scrollValue is added to each tile's fractional place in the path, so raising it by 1/count
    /// moves every tile one slot forward and raising it by 1 returns all tiles to their starting
    /// slots.
    /// </summary>
    public static void LerpTiles(PathManager.PathObject pathObject, float scrollValue)
    {
        var pathSegments = LineRendererManager.GatherPositionArrays(pathObject);
        var constructedPathSegments = ConstructPathSegments(pathSegments, pathObject.path);

        //Handle normal paths
        for (var i = 0; i < pathObject.path.Count; i++)
        {
            var tile = pathObject.path[i];
            // Wraps to 0 for the last tile, so the last tile heads toward the node the first tile
            // is on.
            var tileNextIdx = (int)Mathf.Repeat(i + 1, pathObject.path.Count);

            var tileNext = pathObject.path[tileNextIdx];

            GatherTargetPositionData(tile,     pathObject, constructedPathSegments, scrollValue, out var tileTarget, out var targetPath, out var time);
            GatherTargetPositionData(tileNext, pathObject, constructedPathSegments, scrollValue, out var tileNextTarget, out var targetPathNext, out var timeNext);

            // tileTarget.tile is path[targetIdx], so this removes the whole part of time and
            // leaves the fraction of the step, e.g. time 2.2 at target index 2 gives 0.2.
            var offset = time - Mathf.Repeat(pathObject.path.IndexOf(tileTarget.tile), pathObject.path.Count);

            if (targetPath != targetPathNext)
            {
                //The current tile is jumping across paths
                if (constructedPathSegments.IndexOf(targetPath) == constructedPathSegments.Count - 1)
                {
                    //It's jumping off the end
                    if (pathObject.pathCompleteState != PathManager.PathObject.PathCompleteState.PathLooping)
                        TeleportTile(tile, tileTarget.position, pathObject.exitPoint, pathObject.entryPoint,
                            tileNextTarget.position, offset);
                    else
                        InterpolateTilePosition(tile, tileTarget.position, tileNextTarget.position, offset);
                }
                else
                    //It's jumping across paths
                    TeleportTile(tile, tileTarget.position, targetPath[^1].position, targetPathNext[0].position,
                        tileNextTarget.position, offset);
                continue;
            }

            //The tile is at the end of a non-looping path
            if (targetPath.IndexOf(tileTarget) == targetPath.Count - 1 && pathObject.pathCompleteState != PathManager.PathObject.PathCompleteState.PathLooping)
            {
                //It's jumping off the end
                TeleportTile(tile, tileTarget.position, pathObject.exitPoint, pathObject.entryPoint,
                    tileNextTarget.position, offset);
                continue;
            }

            // Within one segment, neighbouring nodes more than 1.1 apart count as a break, so the
            // tile fades out toward the segment's last node and in from its first node instead of
            // sliding across the gap.
            if (Vector3.Distance(tileTarget.position, tileNextTarget.position) > 1.1f)
                //The gap between tiles is too large. Teleport!
                TeleportTile(tile, tileTarget.position, targetPath[^1].position, targetPathNext[0].position,
                    tileNextTarget.position, offset);
            else
                //Mark the current tile as lerping
                InterpolateTilePosition(tile, tileTarget.position, tileNextTarget.position, offset);
        }
    }

    private static void InterpolateTilePosition(Tile tile, Vector3 from, Vector3 to, float time)
    {
        tile.isOnPath = true;
        tile.ghostTile.isOnPath = true;
        
        tile.isTeleporting = false;
        tile.ghostTile.isTeleporting = false;
            
        var tileTransform = tile.tileTransform;
        var otherTileTransform = tile.ghostTile.tileTransform;
        
        var lerpPos = Vector3.Lerp(from, to, time);
        tileTransform.position = lerpPos;
        // While sliding, the ghost is parked 1000 units away along every axis, and both scales are
        // reset to one after any earlier swap.
        tile.ghostTile.tileTransform.position = tileTransform.position + (Vector3.one * 1000);
            
        tileTransform.localScale = otherTileTransform.transform.localScale = Vector3.one;
    }
    
    //Teleport tile will always start near the end of a path and move to the beginning of the next, you can think of this like parallel lines
    private static void TeleportTile(Tile tile, Vector3 from, Vector3 to, Vector3 cloneFrom, Vector3 cloneTo, float time)
    {
        tile.isOnPath = true;
        tile.ghostTile.isOnPath = true;
        
        tile.isTeleporting = true;
        tile.ghostTile.isTeleporting = true;
        
        var otherTileTransform = tile.ghostTile.tileTransform;
        var tileTransform = tile.tileTransform;
        // The tile covers only the first half of from→to and the ghost the second half of
        // cloneFrom→cloneTo; e.g. time 0.2 puts the tile 10% along at scale 0.8 and the ghost 60%
        // along at scale 0.2.
        var lerpTime = time * 0.5f;
        var lerpPos = Vector3.Lerp(from, to, lerpTime);
        var lerpClonePos = Vector3.Lerp(cloneFrom, cloneTo, 0.5f + lerpTime);
            
        // At time 0.5 the two swap roles: both have scale 0.5 and each jumps to where the other
        // was, so the visible pair stays continuous while the tile itself carries on along the
        // clone path.
        if (time < 0.5f)
        {
            tileTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, time);
            tileTransform.position = lerpPos;
            otherTileTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, time);
            otherTileTransform.position = lerpClonePos;
        }
        else
        {
            tileTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, time);
            tileTransform.position = lerpClonePos;
            otherTileTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, time);
            otherTileTransform.position = lerpPos;
        }
    }

    //Calculates a repeating, forward-moving 0-count value from a tile index
    private static float CalculateLerpTime(float t, float tileIdx, int count)
    {
        // Example: t 0.3, tileIdx 1, count 4 gives Repeat(0.25 + 0.3, 1) * 4 = 2.2; the result
        // always lies in [0, count).
        return Mathf.Repeat(tileIdx / count + t, 1f) * count;
    }

    //Constructs a list of path segments, with the player tiles attached to the path-nodes
    private static List<List<TileLerperPathNode>> ConstructPathSegments(IEnumerable<List<Vector3>> pathSegments, IReadOnlyCollection<Tile> tilesToMove)
    {
        var constructedPathSegments = new List<List<TileLerperPathNode>>();
        
        foreach (var pathSegment in pathSegments)
        {
            var constructedPathSegment = new List<TileLerperPathNode>();
            foreach (var pathNode in pathSegment)
            {
                // The first tile on this exact position is used; positions with no tile still get
                // a node, holding a null tile.
                var tile = tilesToMove.FirstOrDefault(tile => tile.gridPosition == pathNode);
                constructedPathSegment.Add(new TileLerperPathNode(pathNode, tile));
            }
            constructedPathSegments.Add(constructedPathSegment);
        }
        return constructedPathSegments;
    }

    //Finds the correct path segment to get target information from
    private static void GatherTargetPositionData(Tile tile, PathManager.PathObject pathObject, IEnumerable<List<TileLerperPathNode>> pathSegments, float t, out TileLerperPathNode targetTileLerperPathNode, out List<TileLerperPathNode> targetPathSegment, out float time)
    {
        //Get tile-level specific information
        var path = pathObject.path;
        
        // A tile missing from the path gets -1 here, which still yields a time inside [0, count).
        var tileIdx = path.IndexOf(tile);
        
        //Lerp between two tiles, causing a teleportation effect when pseudo-tiles swap between orbitals
        time = CalculateLerpTime(t, tileIdx, path.Count);
        // Floors time to the slot the tile currently occupies, e.g. 2.2 gives 2, and Repeat keeps
        // that slot inside the list.
        var targetIdx = (int)Mathf.Repeat(Mathf.FloorToInt(time), path.Count);

        // The first segment holding that tile is chosen; if no segment holds it, both outputs are
        // null.
        targetPathSegment = pathSegments.FirstOrDefault(list => list.FirstOrDefault(node => node.tile == path[targetIdx]) != null);
        targetTileLerperPathNode = targetPathSegment?.FirstOrDefault(node => node.tile == path[targetIdx]);
    }
}
