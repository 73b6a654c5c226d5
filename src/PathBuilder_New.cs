using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns a swipe into a tile path. The start tile is searched twice: the second pass gets the first
/// pass's tiles as already visited, so it has to leave by another route. The two halves are then
/// joined into one path.
/// </summary>
public static class PathBuilder_New
{
    public enum BestPathType
    {
        ShortestPath,
        LongestPath,
        ClosestToPlayerDirection,
        FewestTurns
    }

    public enum ObstacleBehaviour
    {
        PerpendicularDirection,
        TryMaintainPlayerDirection
    }

    private enum NeighbourInDirectionState
    {
        NeighbourIsNull,
        NeighbourIsValid,
        NeighbourIsNotValid
    }

    /// <summary>
    /// Always returns a PathObject; when no attempt resolves, it is a default-constructed one
    /// rather than null.
    /// </summary>
    public static PathManager.PathObject BuildPath(Tile startTile, Vector2 screenSpaceDirection, Tile
        initialStartTileForSecondPass = null, int perpendicularDirectionIteration = 0)
    {
        var inputDirection = ScreenSpaceDirectionToWSDirection(startTile, screenSpaceDirection);
        
        var firstPassPath = CalculatePath(startTile, inputDirection);
        // The first pass is passed in so its tiles count as visited in the second pass.
        var secondPassPath = CalculatePath(startTile, inputDirection, firstPassPath);

        var path = CreatePathFromPotentialPaths(startTile, firstPassPath, secondPassPath);

        if (path == null)
        {
            path = PathFailedToResolve(startTile, screenSpaceDirection, initialStartTileForSecondPass,
                perpendicularDirectionIteration);
        }

        return path ?? new PathManager.PathObject();
    }

    /// <summary>
    /// Fallback order: retry the swipe from the neighbour in the swipe direction (skipped when that
    /// cell is empty), then from the original tile rotated 90°, then rotated 90° again. Any further
    /// failure returns null.
    /// </summary>
    private static PathManager.PathObject PathFailedToResolve(Tile startTile, Vector2 screenSpaceDirection,
        Tile initialStartTileForSecondPass, int iteratePerpendicularDirection)
    {
        if (initialStartTileForSecondPass == null)
        {
            var inputDirection = ScreenSpaceDirectionToWSDirection(startTile, screenSpaceDirection);
            var recursiveStartTile = startTile.GetNeighbourInDirection(inputDirection).absoluteNeighbourTile;
            if (recursiveStartTile == null)
            {
                // With no tile there, go straight to the rotated tries from this tile.
                return PathFailedToResolve(startTile, screenSpaceDirection, startTile, iteratePerpendicularDirection);
            }

            return BuildPath(recursiveStartTile, screenSpaceDirection, startTile, iteratePerpendicularDirection);
        }

        if (iteratePerpendicularDirection < 2)
        {
            if (iteratePerpendicularDirection == 0)
            {
                startTile = initialStartTileForSecondPass;
            }

            // (x, y) becomes (y, -x), a 90° clockwise turn: up (0, 1) becomes right (1, 0).
            // Applied twice, it gives the reverse of the swipe.
            var perpendicularDirection = new Vector2(screenSpaceDirection.y, -screenSpaceDirection.x);
            return BuildPath(startTile, perpendicularDirection, initialStartTileForSecondPass,
                iteratePerpendicularDirection + 1);
        }

        return null;
    }

    /// <summary>
    /// A single pass is accepted only if it loops, and two passes only if neither loops. Every
    /// other mix returns null and triggers the fallback.
    /// </summary>
    private static PathManager.PathObject CreatePathFromPotentialPaths(Tile startTile, PotentialPath firstPass,
        PotentialPath secondPass)
    {
        PathManager.PathObject path = null;


        // If firstPass is null and secondPass is not, assume that the path is a loop
        if (firstPass == null && secondPass != null)
        {
            if (secondPass.isLooping)
            {
                path = HandleLoopingPath(startTile, secondPass, true);
            }
        }
        // If firstPass is not null and secondPass is null, assume that the path is a loop
        else if (firstPass != null && secondPass == null)
        {
            if (firstPass.isLooping)
            {
                path = HandleLoopingPath(startTile, firstPass);
            }
        }
        else if (firstPass is { isLooping: false } && !secondPass.isLooping)
        {
            path = HandleNormalPath(startTile, firstPass, secondPass);
        }

        return path;
    }

    private static PathManager.PathObject HandleNormalPath(Tile startTile, PotentialPath firstPass,
        PotentialPath secondPass)
    {
        var path = new PathManager.PathObject();

        // Build an array of tiles from the given firstPass and secondPass path
        // Order is inversed with the second pass being first, followed by start tile coordinates, followed by the first pass
        var firstPassWithStartWithSecondPass = RetracePath_NormalPath(startTile, firstPass, secondPass);
        path.path = RetrieveTilesFromBreadcrumbs(firstPassWithStartWithSecondPass);
        path.pathPositions = RetrievePathPositionsFromBreadcrumbs(firstPassWithStartWithSecondPass);

        // The end tiles of the passes are not breadcrumbs, so they serve as entry and exit but are
        // not in the tile list.
        path.entryPoint = secondPass.tile.transform.position;
        path.exitPoint = firstPass.tile.transform.position;
        // IndexOf gives -1 if the start tile is not among the moving tiles.
        path.startTile = path.path.IndexOf(startTile);
        path.pathCompleteState = PathManager.PathObject.PathCompleteState.PathComplete;
        return path;
    }

    private static List<PotentialPath.Breadcrumb> RetracePath_NormalPath(Tile startTile, PotentialPath firstPassPath,
        PotentialPath secondPassPath)
    {
        if (startTile == null || firstPassPath == null || secondPassPath == null)
        {
            return null;
        }

        var firstPassTilePath = firstPassPath.breadcrumbs.ToList();
        var secondPassTilePath = secondPassPath.breadcrumbs.ToList();
        // Both passes begin at the start tile, and dropping it here keeps it once in the joined
        // list. Example: second [S, A, B] and first [S, C, D] give [B, A, S, C, D].
        secondPassTilePath.Remove(secondPassTilePath.Find(breadcrumb => breadcrumb.tile == startTile));
        secondPassTilePath.Reverse();

        // Order is inversed with the second pass being first, followed by start tile coordinates, followed by the first pass
        var firstPassWithStartWithSecondPass = new List<PotentialPath.Breadcrumb>();
        firstPassWithStartWithSecondPass.AddRange(secondPassTilePath);
        firstPassWithStartWithSecondPass.AddRange(firstPassTilePath);

        // Set movement directions of the tiles
        foreach (var breadcrumb in firstPassWithStartWithSecondPass)
        {
            // Sets movementDirection on the tiles themselves, and the tiles keep that value after
            // this returns.
            breadcrumb.tile.movementDirection = breadcrumb.direction;
        }

        return firstPassWithStartWithSecondPass;
    }

    private static PathManager.PathObject HandleLoopingPath(Tile startTile, PotentialPath potentialPath,
        bool isSecondPass = false)
    {
        var path = new PathManager.PathObject();
        var retraceLooping = RetracePath_Looping(startTile, potentialPath, isSecondPass);
        path.path = RetrieveTilesFromBreadcrumbs(retraceLooping);
        path.pathPositions = RetrievePathPositionsFromBreadcrumbs(retraceLooping);
        // Both ends of a loop are the start tile's grid position.
        path.entryPoint = path.exitPoint = startTile.gridPosition;
        path.startTile = path.path.IndexOf(startTile);
        path.pathCompleteState = PathManager.PathObject.PathCompleteState.PathLooping;

        return path;
    }

    private static List<PotentialPath.Breadcrumb> RetracePath_Looping(Tile startTile, PotentialPath potentialPath,
        bool isSecondPass)
    {
        var tilePath = new List<PotentialPath.Breadcrumb>();

        if (startTile == null || potentialPath == null)
        {
            return null;
        }

        foreach (var breadcrumb in potentialPath.breadcrumbs)
        {
            if (isSecondPass)
            {
                // New breadcrumbs are made, so the pass's own list is left unchanged.
                var reversedBreadcrumb = new PotentialPath.Breadcrumb(breadcrumb.tile, -breadcrumb.direction,
                    breadcrumb.moveTileAlongPath);
                tilePath.Add(reversedBreadcrumb);
            }
            else
            {
                tilePath.Add(breadcrumb);
            }
        }

        if (isSecondPass)
        {
            tilePath.Reverse();
        }

        foreach (var breadcrumb in tilePath)
        {
            breadcrumb.tile.movementDirection = breadcrumb.direction;
        }

        return tilePath;
    }

    /// <summary>
    /// Best-first search ordered by distance. A path completes at a grid-limit tile, at a portal
    /// whose partner is a grid limit, or back at the start tile. If nothing completes, it runs once
    /// more with each path keeping its own direction.
    /// </summary>
    private static PotentialPath CalculatePath(Tile startTile, Vector3 inputDirection, PotentialPath previousPath = null,
        bool tryAlternativePathTurningRule = false)
    {
        var crashPreventionCounter = 0;
        var priorityQueue = new HashSet<PotentialPath>();
        var completedPaths = new HashSet<PotentialPath>();

        var visitedTiles = new HashSet<Tile>();
        if (previousPath != null)
        {
            // The start tile stays enterable despite being visited, so a second pass can still
            // close a loop.
            visitedTiles.UnionWith(previousPath.breadcrumbs.Select(breadcrumb => breadcrumb.tile));
        }

        // A start tile that cannot move along the swipe gives no path, and the alternative rule is
        // not tried.
        if (!startTile.CanMoveInDirection(inputDirection))
        {
            return null;
        }

        var startPath = new PotentialPath(startTile, 0, inputDirection, false);
        priorityQueue.Add(startPath);

        while (priorityQueue.Count != 0)
        {
            // Stops after 101 iterations; paths completed so far are still scored.
            if (CrashPreventionCounterReachedLimit(ref crashPreventionCounter))
            {
                break;
            }

            GetMostPromisingPath(ref priorityQueue, ref visitedTiles, out var path);

            // PathCompleteState 1/2 - Complete Path
            // the path is considered completed if it reaches the grid limit or loops back to the start
            if (IsPathCompleted(path, startTile, ref completedPaths))
            {
                continue;
            }

            var directionToCheck = GetDirectionToCheck(path, inputDirection, tryAlternativePathTurningRule);
            var neighbourInDirectionState = GetNeighbourInDirection(path, directionToCheck, startTile, ref visitedTiles,
                ref priorityQueue);

            // PathCompleteState 0 - Fail - then stop this iteration and use the alternative path 
            if (neighbourInDirectionState == NeighbourInDirectionState.NeighbourIsNull)
            {
                // A missing neighbour ends the whole search, not just this branch; already
                // completed paths still count.
                break; // Behaviour is determined by if this is a first or second pass, see normal path selector 
            }

            // If neighbour is valid, it has been added to the priority queue already
            if (neighbourInDirectionState == NeighbourInDirectionState.NeighbourIsValid)
            {
                continue;
            }

            // PathCompleteState 3 - Going around grid
            // If the neighbour is not valid, turn around and add neighbours to the priority queue
            HandlePathTurning(path, directionToCheck, visitedTiles, ref priorityQueue);
        }

        if (previousPath != null)
        {
            ReversePaths(ref completedPaths);
        }

        // Second-pass directions were negated above. Example: for a +x swipe, both passes end up
        // comparing their raw directions with -x.
        var inputForPathSorting = inputDirection * (previousPath != null ? 1f : -1f);

        var bestPath = GetBestPath(completedPaths, inputForPathSorting);

        if (bestPath == null && !tryAlternativePathTurningRule)
        {
            // The flag stops this from recursing more than once.
            return CalculatePath(startTile, inputDirection, previousPath, true);
        }

        return bestPath;
    }

    private static PotentialPath GetBestPath(HashSet<PotentialPath> completedPaths, Vector3 inputDirection)
    {
        return completedPaths.Count == 0 ? null : GetPathClosestToPlayerDirection(completedPaths, inputDirection);
    }

    /// <summary>
    /// Only empty, unvisited neighbours along directionToCheck, forward or backward, are queued,
    /// each with a penalty of 1.
    /// </summary>
    private static void HandlePathTurning(PotentialPath path, Vector3 directionToCheck,
        HashSet<Tile> visitedTiles, ref HashSet<PotentialPath> priorityQueue)
    {
        // Chaning the direction of the path ensures the tile is displayed as vertical/horizontal instead of T/L tile in the tilemap
        path.tile.movementDirection = path.direction;

        foreach (var neighbourData in path.tile.GetOrthogonalNeighbourTiles())
        {
            if (neighbourData.tile == null)
            {
                Debug.LogError($"Neighbour of tile {path.tile.name} in direction {directionToCheck}!");
                continue;
            }

            var directionToNeighbour = (neighbourData.tile.tileTransform.position -
                                        path.tile.tileTransform.position).normalized;

            if (visitedTiles.Contains(neighbourData.tile) || neighbourData.tile.tileState != Tile.TileState.Movable)
            {
                continue;
            }


            // Unit vectors on the same axis give a dot of ±1, and sideways ones give 0.
            if(Mathf.Abs(Vector3.Dot(directionToNeighbour, directionToCheck)) < 1f)
            {
                // This tile is pependicular to the path, so we don't want to add it to the queue
                continue;
            }


            var newPath = SetupPotentialPathFromNeighbour(neighbourData, directionToNeighbour, path, 1);
            priorityQueue.Add(newPath);
        }
    }

    /// <summary>
    /// Returns NeighbourIsNull when nothing is there, NeighbourIsNotValid when the tile is occupied
    /// or visited (except the start tile), and NeighbourIsValid after queueing it.
    /// </summary>
    private static NeighbourInDirectionState GetNeighbourInDirection(PotentialPath path, Vector3 directionToCheck,
        Tile startTile, ref HashSet<Tile> visitedTiles, ref HashSet<PotentialPath> priorityQueue)
    {
        // Retrieve neighbour of tile in the specified direction
        var neighbourInDirection = path.tile.GetNeighbourInDirection(directionToCheck);

        // Return null if there is no tile there
        if (neighbourInDirection?.tile == null)
        {
            return NeighbourInDirectionState.NeighbourIsNull;
        }

        // Return false if the neighbour has been visited already or is not an empty tile. The startTile is allowed to progress to avoid getting stuck at circle paths,
        // as the start tile is the same tile as the goal
        if ((visitedTiles.Contains(neighbourInDirection.tile) && neighbourInDirection.tile != startTile) ||
            neighbourInDirection.tile.tileState != Tile.TileState.Movable)
        {
            return NeighbourInDirectionState.NeighbourIsNotValid;
        }

        // Set up a potential path from the neighbour
        var newPath = SetupPotentialPathFromNeighbour(neighbourInDirection, directionToCheck, path);
        priorityQueue.Add(newPath);
        return NeighbourInDirectionState.NeighbourIsValid;
    }

    /// <summary>
    /// Creates new potential path from neighbour in the specified direction
    /// </summary>
    private static PotentialPath SetupPotentialPathFromNeighbour(Tile.NeighbourTileData neighbourInDirection,
        Vector3 direction, PotentialPath path, int penaltyToAdd = 0)
    {
        var tempPath = path;
        var tempMoveTileAlongPath = true;

        // The portal flag is inherited, so every extension of a path that crossed a portal keeps
        // it.
        var tempHasPortal = path.hasPortal;

        // Check if neighbour is a portal, if so, set up a portal object. This will later contain the return portal
        if (neighbourInDirection.absoluteNeighbourTile is PortalTile portalTile)
        {
            // Calculate path length without penalixed
            penaltyToAdd = 0;

            // Setup first portal out path
            var portalPath = new PotentialPath(portalTile, path.distance,
                DirectionToAxis(neighbourInDirection.direction), true);
            // Both portal tiles become breadcrumbs marked not to move, so they add positions but
            // stay in place.
            portalPath.AddBreadcrumb(path);

            // Setup second teleport portal path
            var returnPortalPotentialPath = new PotentialPath(portalTile.connectedPortal, path.distance,
                DirectionToAxis(neighbourInDirection.direction), true);
            returnPortalPotentialPath.AddBreadcrumb(portalPath, false);

            tempPath = returnPortalPotentialPath;
            tempMoveTileAlongPath = false;
            tempHasPortal = true;
        }

        // Distance grows only by penalties: straight steps cost 0 and each turn-back costs 1. A
        // path with two turn-backs has distance 2 whatever its length.
        var newPath = new PotentialPath(neighbourInDirection.tile, path.distance + penaltyToAdd,
            DirectionToAxis(direction), tempHasPortal);
        newPath.AddBreadcrumb(tempPath, tempMoveTileAlongPath);
        return newPath;
    }

    /// <summary>
    /// Checks if the state of the given path is considered to be completed and should break the search algorithm
    /// </summary>
    private static bool IsPathCompleted(PotentialPath path, Tile startTile, ref HashSet<PotentialPath> completedPaths)
    {
        // Check if the path found an end-of-grid
        if (path.tile.isGridLimit)
        {
            completedPaths.Add(path);
            return true;
        }

        // Check if end tile is connected to a portal that is an end-of-grid
        if (path.tile is PortalTile portalTile && portalTile.connectedPortal != null && portalTile.connectedPortal.isGridLimit)
        {
            completedPaths.Add(path);
            return true;
        }

        // Check if the path is looping
        if (path.breadcrumbs.Count > 2 && path.tile == startTile)
        {
            path.isLooping = true;
            completedPaths.Add(path);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sorts the whole set on every pop. Ties in distance follow set enumeration order. Tiles are
    /// marked visited when popped, not when queued, so several paths can queue the same tile.
    /// </summary>
    private static void GetMostPromisingPath(ref HashSet<PotentialPath> priorityQueue,
        ref HashSet<Tile> visitedTiles, out PotentialPath path)
    {
        // Explore the path with the shortest distance
        path = priorityQueue.OrderBy(potentialPath => potentialPath.distance).First();
        priorityQueue.Remove(path);
        visitedTiles.Add(path.tile);
    }

    /// <summary>
    /// Returns zero for a null tile or a missing camera. The swipe is rotated by the camera,
    /// flattened onto the ground plane and snapped to the x or z axis.
    /// </summary>
    private static Vector3 ScreenSpaceDirectionToWSDirection(Tile tile, Vector2 screenSpaceDirection)
    {
        var camera = CameraCallbacks.Instance.GetCamera();
        if (tile == null || camera == null)
        {
            return Vector3.zero;
        }

        var screenSpaceToWsDirection =
            camera.transform.TransformDirection(screenSpaceDirection.x, screenSpaceDirection.y, 0f);
        // Level out the heights of the path directions
        screenSpaceToWsDirection.y = 0f;
        // Prevent the path from being diagonal, and make it straight horizontal/vertical instead
        screenSpaceToWsDirection = DirectionToAxis(screenSpaceToWsDirection);
        return screenSpaceToWsDirection;
    }

    /// <summary>
    /// Keeps the larger of x and z as ±1 and zeroes the other, with ties going to x; y is left as
    /// is. Example: (0.6, 0, -0.8) becomes (0, 0, -1). Mathf.Sign(0) is 1, so a zero vector becomes
    /// (1, 0, 0).
    /// </summary>
    private static Vector3 DirectionToAxis(Vector3 input)
    {
        var output = input;
        if (Mathf.Abs(output.x) >= Mathf.Abs(output.z))
        {
            output.x = Mathf.Sign(output.x);
            output.z = 0;
        }
        else
        {
            output.z = Mathf.Sign(output.z);
            output.x = 0;
        }

        return output;
    }

    private static bool CrashPreventionCounterReachedLimit(ref int i)
    {
        if (i++ > 100)
        {
            Debug.LogError($"BuildPath: The while loop has run 100 times or more!");
            return true;
        }

        return false;
    }

    private static Vector3 GetDirectionToCheck(PotentialPath path, Vector3 inputDirection,
        bool tryAlternativePathTurningRule)
    {
        // The alternative rule lets each path keep moving the way it last went, instead of always
        // trying the swipe direction.
        return tryAlternativePathTurningRule ? DirectionToAxis(path.direction) : DirectionToAxis(inputDirection);
    }

    private static void ReversePaths(ref HashSet<PotentialPath> completedPaths)
    {
        // Replaces each breadcrumb with a copy whose direction is negated; tiles and move flags
        // are kept.
        foreach (var completedPath in completedPaths)
        {
            for (var i = 0; i < completedPath.breadcrumbs.Count; i++)
            {
                var breadcrumb = completedPath.breadcrumbs[i];
                var newBreadcrumb = new PotentialPath.Breadcrumb(breadcrumb.tile,
                    -breadcrumb.direction, breadcrumb.moveTileAlongPath);
                completedPath.breadcrumbs[i] = newBreadcrumb;
            }
        }
    }

    /// <summary>
    /// Sorts input with the given input direction and gets the path closest to it. Is I think the best option in most cases.
    /// </summary>
    private static PotentialPath GetPathClosestToPlayerDirection(HashSet<PotentialPath> completedPaths,
        Vector3 worldSpaceMovementDirection)
    {
        var bestPath = completedPaths.First();
        PotentialPath bestPathWithPortal = null;
        var bestDot = 0f;
        var bestPortalDot = 0f;

        foreach (var path in completedPaths)
        {
            // Mean dot of the swipe with each breadcrumb direction. Example: (+x, +x, +z, +x)
            // against +x gives 0.75.
            var currentDot = path.breadcrumbs.Sum(breadcrumb =>
                Vector3.Dot(worldSpaceMovementDirection, breadcrumb.direction)) / path.breadcrumbs.Count;

            if (path.hasPortal && Mathf.Abs(currentDot) > Mathf.Abs(bestPortalDot))
            {
                bestPortalDot = currentDot;
                bestPathWithPortal = path;
            }

            if (Mathf.Abs(currentDot) <= Mathf.Abs(bestDot))
            {
                continue;
            }

            bestDot = currentDot;
            bestPath = path;
        }

        if (bestPathWithPortal == null || bestPathWithPortal == bestPath)
        {
            return bestPath;
        }

        Debug.LogFormat(
            $"Best path with portal is different from best path without portal. Selecting best path with portal nonetheless. " +
            $"Best path <i>without</i> portal dot: {bestDot}; best path <i>with</i> portal dot: {bestPortalDot}");
        bestPath = bestPathWithPortal;

        return bestPath;
    }

    /// <summary>
    /// Non-moving breadcrumbs, the portal tiles, are dropped. Duplicates are only logged, not
    /// removed.
    /// </summary>
    private static List<Tile> RetrieveTilesFromBreadcrumbs(List<PotentialPath.Breadcrumb> path)
    {
        var list = path.Where(breadcrumb => breadcrumb.moveTileAlongPath).Select(breadcrumb => breadcrumb.tile)
            .ToList();

        CheckListForDuplicateTiles(list, "Pathfinder - RetracePath result");
        return list;
    }

    private static void CheckListForDuplicateTiles(List<Tile> path, string listName)
    {
        var grouping = path.GroupBy(item => item);

        var duplicateTiles = grouping.Where(grouping => grouping.Count() > 1).Select(grouping => grouping.Key);

        foreach (var duplicateTile in duplicateTiles)
        {
            Debug.Log($"{listName} contains a duplicate entry named {duplicateTile.name}", duplicateTile);
        }
    }

    private static List<Vector3> RetrievePathPositionsFromBreadcrumbs(List<PotentialPath.Breadcrumb> path)
    {
        // Includes every breadcrumb, portal tiles too, so this list can be longer than the tile
        // list.
        return path.Select(breadcrumb => breadcrumb.tile.transform.position).ToList();
    }
}
