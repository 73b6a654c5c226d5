/*
 * Turns a swipe on screen into a path of tiles through a grid, returned as a
 * PathManager.PathObject. BuildPath snaps the swipe to a world axis and runs a best-first search
 * forward along it, then backward, with the backward search kept off the forward path's tiles
 * other than the start tile. The two results are joined end to end, or a path that returns to the
 * start tile is kept alone as a loop. Each search pops the cheapest PotentialPath from a sorted
 * list, steps straight where it can and fans out to side tiles where it cannot, until paths reach
 * the grid limit or close a loop. When no path resolves, PathFailedToResolve retries from the next
 * tile and then with rotated swipes. Retracing writes movementDirection onto tiles, so building a
 * path changes tile state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PathBuilder
{
	/// <summary>
	/// Picks which completed search result wins in GetBestPath; each value maps to one
	/// PathBuilderHelper method.
	/// </summary>
	public enum BestPathType
	{
		ShortestPath,
		LongestPath,
		ClosestToPlayerDirection,
		FewestTurns
	}

	/// <summary>
	/// Outcome of one straight step: Null stops the whole search, NotValid makes HandlePathTurning
	/// fan out to side tiles, Valid only queues the step.
	/// </summary>
	private enum NeighbourInDirectionState
	{
		NeighbourIsNull,
		NeighbourIsValid,
		NeighbourIsNotValid
	}

	/// <summary>
	/// Read by GetDirectionToCompareTo: TryMaintainPlayerDirection pulls the path back onto the
	/// swipe axis on tiles whose state is neither CanMoveOnXAxis nor CanMoveOnZAxis,
	/// PerpendicularDirection keeps the path's current heading. BuildPath defaults to
	/// TryMaintainPlayerDirection, while the fallback search in TryWithPerpendicularsIfNeeded uses
	/// PerpendicularDirection.
	/// </summary>
	public enum ObstacleBehaviour
	{
		PerpendicularDirection,
		TryMaintainPlayerDirection
	}

	/// <summary>
	/// The last two parameters hold retry state for PathFailedToResolve; null and 0 mean a first
	/// attempt. In the result, path lists only tiles flagged to move, pathPositions lists every
	/// breadcrumb, and startTile is the start tile's index in path, or -1 if it is absent, as
	/// List.IndexOf gives.
	/// </summary>
	public static PathManager.PathObject BuildPath(Tile startTile, Vector2 screenSpaceDirection, BestPathType bestPathType = BestPathType.ClosestToPlayerDirection, ObstacleBehaviour obstacleBehaviour = ObstacleBehaviour.TryMaintainPlayerDirection, Tile initialStartTileForSecondPass = null, int tryPerpendicularDirection = 0)
	{
		var result = new PathManager.PathObject();

		Vector3 worldSpaceDirection = ConvertScreenSpaceDirectionToMovementDirection(startTile, screenSpaceDirection);

		var firstPath = CalculatePath(startTile, worldSpaceDirection, bestPathType, obstacleBehaviour);
		// The backward pass runs even when the forward pass found nothing; only a non-null first
		// pass seeds its visited list, so with firstPath null the second pass searches freely and
		// its breadcrumb directions are not negated.
		var secondPath = CalculatePath(startTile, -worldSpaceDirection, bestPathType, obstacleBehaviour, firstPath);

		// A forward loop wins outright and the backward result is ignored.
		if (firstPath != null && firstPath.isLooping)
		{
			var breadcrumbs = RetracePath(startTile, firstPath);
			result.path = RetrieveTilesFromBreadcrumbs(breadcrumbs);
			result.pathPositions = RetrievePathPositionsFromBreadcrumbs(breadcrumbs);
			result.entryPoint = result.exitPoint = startTile.gridPosition;
			result.startTile = result.path.IndexOf(startTile);

			result.pathCompleteState = PathManager.PathObject.PathCompleteState.PathLooping;
			
			return result;
		}

		// A looping second pass reaches here only with no forward path, so RetracePath must negate
		// and reverse it itself, because ReversePaths never ran on it.
		if (firstPath == null && secondPath != null)
		{
			if (secondPath.isLooping)
			{
				var breadcrumbs = RetracePath(startTile, secondPath, true);
				result.path = RetrieveTilesFromBreadcrumbs(breadcrumbs);
				result.pathPositions = RetrievePathPositionsFromBreadcrumbs(breadcrumbs);
				result.entryPoint = result.exitPoint = startTile.gridPosition;
				result.startTile = result.path.IndexOf(startTile);
				
				result.pathCompleteState = PathManager.PathObject.PathCompleteState.PathLooping;
				
				return result;
			}

			// A single non-looping direction is not enough; both directions must reach an end for
			// a complete path.
			PathFailedToResolve(startTile, screenSpaceDirection, ref result, bestPathType, obstacleBehaviour, initialStartTileForSecondPass, tryPerpendicularDirection);
		}
		else if (firstPath != null && secondPath != null && !firstPath.isLooping && !secondPath.isLooping)
		{
			// The joined list runs from the backward end through the start tile to the forward
			// end, so entryPoint is the backward pass's end tile and exitPoint the forward one's.
			var firstBreadcrumbs = RetracePath(startTile, firstPath, secondPath);
			result.path = RetrieveTilesFromBreadcrumbs(firstBreadcrumbs);
			result.pathPositions = RetrievePathPositionsFromBreadcrumbs(firstBreadcrumbs);
			result.entryPoint = secondPath.tile.transform.position;
			result.exitPoint = firstPath.tile.transform.position;
			result.startTile = result.path.IndexOf(startTile);

			result.pathCompleteState = PathManager.PathObject.PathCompleteState.PathComplete;
		}
		else
		{
			// Covers both passes null, only the second null, and a looping second pass next to a
			// non-looping first pass.
			PathFailedToResolve(startTile, screenSpaceDirection, ref result, bestPathType, obstacleBehaviour, initialStartTileForSecondPass, tryPerpendicularDirection);
		}

		return result;
	}

	/// <summary>
	/// Retry ladder. With no initialStartTileForSecondPass, it retries once from the next tile in
	/// the swipe direction and passes the original tile along; an empty cell there skips that
	/// retry. After that it rotates the screen direction 90 degrees, up to two times. Past that,
	/// the result is left as it was and only a log is written.
	/// </summary>
	private static void PathFailedToResolve(
		Tile startTile,
		Vector2 screenSpaceDirection,
		ref PathManager.PathObject input,
		BestPathType bestPathType = BestPathType.ClosestToPlayerDirection,
		ObstacleBehaviour obstacleBehaviour = ObstacleBehaviour.PerpendicularDirection,
		Tile initialStartTileForSecondPass = null,
		int tryPerpendicularDirection = 0)
	{
		if (initialStartTileForSecondPass == null)
		{
			// we didn't find a path so let's try again from the next tile in the player's direction
			var movementDirection     = ConvertScreenSpaceDirectionToMovementDirection(startTile, screenSpaceDirection);
			var nextTile              = startTile.GetNeighbourInDirection(movementDirection).absoluteNeighbourTile;
			if (nextTile == null)
			{
				// With no tile there, go straight to the rotated tries from this tile.
				PathFailedToResolve(startTile, screenSpaceDirection, ref input, bestPathType, obstacleBehaviour, startTile, tryPerpendicularDirection);
				return;
			}

			Debug.Log("<b><color=yellow>Trying second path-building iteration by starting from the next tile in the player's movement direction.</color></b>");
			// The failing tile goes in as initialStartTileForSecondPass, so if this retry also
			// fails, the next call takes the rotation branch and snaps back to that tile.
			input = BuildPath(nextTile, screenSpaceDirection, bestPathType, obstacleBehaviour, startTile, tryPerpendicularDirection);
		}
		// we didn't find a path from the next tile in the player's direction, let's try by rotating 90 degrees
		else if (tryPerpendicularDirection < 2)
		{
			if (tryPerpendicularDirection == 0)
			{
				// this is the first time we're rotating 90 degrees, the start tile is still the player's
				// current tile, we'll rotate but try again from the player's current tile

				Debug.Log("This is the first time we're rotating 90 degrees, setting start tile to be the initial start tile.");
				startTile = initialStartTileForSecondPass;
			}


			// Rotates clockwise on screen: (0,1) becomes (1,0), and a second rotation gives
			// (0,-1), the reverse of the original swipe.
			var rotatedScreenSpaceDirection = new Vector2(screenSpaceDirection.y, -screenSpaceDirection.x);
			var movementDirection           = ConvertScreenSpaceDirectionToMovementDirection(startTile, rotatedScreenSpaceDirection);


			Debug.Log("<b><color=orange>Trying third path-building iteration by rotating the starting direction by 90 degrees.</color></b>");
			// The counter rises by one per rotation, so the ladder stops after the original, the
			// next-tile and two rotated setups have each been tried through BuildPath.
			input = BuildPath(startTile, rotatedScreenSpaceDirection, bestPathType, obstacleBehaviour, initialStartTileForSecondPass, tryPerpendicularDirection + 1);
		}
		else
		{
			// we didn't find a path whatsoever
			var movementDirection = ConvertScreenSpaceDirectionToMovementDirection(startTile, screenSpaceDirection);

			Debug.Log("<b><color=magenta>Both passes are null</color></b>, no possible path to construct.");
		}
	}

	/// <summary>
	/// Returns the best completed path for bestPathType, or null. If no path completes, it reruns
	/// once with PerpendicularDirection; shouldTryWithPerpendiculars set to true stops any further
	/// rerun.
	/// </summary>
	private static PotentialPath CalculatePath(Tile startTile, Vector3 worldSpaceDirection, BestPathType bestPathType = BestPathType.ClosestToPlayerDirection, ObstacleBehaviour obstacleBehaviour = ObstacleBehaviour.PerpendicularDirection, PotentialPath pathToTakeIntoAccount = null, bool shouldTryWithPerpendiculars = false)
	{
		var      priorityQueue       = new List<PotentialPath>();
		var      completedPaths      = new List<PotentialPath>();
		// Tiles are marked visited when popped, not when queued, so one tile can sit in the queue
		// on several paths at once.
		var      visited             = new List<Tile>();
		bool     checkingForOverlaps = false;


		// Add visited tiles from the first pass in the list of visited tiles if applicable
		if (pathToTakeIntoAccount != null)
		{
			// Seeding with the first pass's tiles keeps the backward search from crossing the
			// forward path; the start tile stays reachable because GetNeighbourInDirection exempts
			// it.
			visited.AddRange(pathToTakeIntoAccount.breadcrumbs.Select(breadcrumb => breadcrumb.tile));
			checkingForOverlaps = true;
		}

		// this tile has no valid neighbours, return null
		if (!startTile.CanMoveInDirection(worldSpaceDirection))
		{
			return null;
		}

		// The seed starts at distance 0; straight steps copy their parent's distance, turns add 1
		// (0 through a portal) and an axis mismatch adds 100, so distance mostly counts turns.
		priorityQueue.Add(new PotentialPath(startTile, 0, worldSpaceDirection, false));


		// Trace beginning at the start tile to grab all the paths in the desired direction
		int crashPreventionCounter = 0;
		// Ends when the queue empties, after 100 pops, or on the first missing neighbour data.
		while (priorityQueue.Count != 0)
		{
			// crash prevention and early out just in case the code somehow goes unstuck
			if (ShouldBailOutToPreventCrash(ref crashPreventionCounter))
			{
				break;
			}


			// Calculate most promising path
			GetMostPromisingFromPriorityQueue(ref priorityQueue, ref visited, out var currentPath);

			// Finished paths are set aside and never extended further.
			if (IsCurrentPathCompleted(currentPath, startTile, ref completedPaths))
			{
				continue;
			}

			// Calculate next tile
			var directionToCompareTo = GetDirectionToCompareTo(currentPath, obstacleBehaviour, worldSpaceDirection);
			var neighbourState = GetNeighbourInDirection(currentPath, directionToCompareTo, startTile, ref visited, ref priorityQueue, pathToTakeIntoAccount);
			// A blocked straight step branches to side tiles; a mismatched-axis step is queued
			// with its penalty and also branches.
			if (neighbourState == NeighbourInDirectionState.NeighbourIsNotValid)
			{
				HandlePathTurning(currentPath, directionToCompareTo, visited, ref priorityQueue);
			}

			// Missing neighbour data ends the whole search, keeping only the paths completed so
			// far.
			if (neighbourState == NeighbourInDirectionState.NeighbourIsNull)
			{
				break;
			}
		}


		if (checkingForOverlaps)
		{
			// Only the backward pass flips breadcrumb directions, so they point toward the start
			// tile once RetracePath reverses their order.
			ReversePaths(ref completedPaths);
		}

		// For a forward pass along +x the score vector is -x, and a backward pass given a first
		// path is called with -x and keeps it; since GetPathClosestToPlayerDirection compares
		// absolute averages, the sign does not change which path wins.
		var bestPath = GetBestPath(completedPaths, worldSpaceDirection * (checkingForOverlaps ? 1 : -1), bestPathType);
		bestPath = TryWithPerpendicularsIfNeeded(ref bestPath, shouldTryWithPerpendiculars, startTile, worldSpaceDirection, bestPathType, pathToTakeIntoAccount);
		return bestPath;
	}

	/// <summary>
	/// The counter rises before the test, so calls 1 to 100 return false and the 101st returns
	/// true, allowing at most 100 pops.
	/// </summary>
	private static bool ShouldBailOutToPreventCrash(ref int crashPreventionCounter)
	{
		crashPreventionCounter++;
		if (crashPreventionCounter <= 100) return false;

		Debug.LogError("BuildPath: " + "The while loop has run 100 times or more, quitting out now to prevent Unity from crashing!");
		return true;
	}

	/// <summary>
	/// Re-sorts the whole list on every pop; OrderBy is stable, so among equal distances the
	/// earliest queued path is taken. The loop condition keeps the list non-empty here.
	/// </summary>
	private static void GetMostPromisingFromPriorityQueue(ref List<PotentialPath> priorityQueue, ref List<Tile> visited, out PotentialPath currentPath)
	{
		priorityQueue = priorityQueue.OrderBy(entry => entry.distance).ToList();
		currentPath   = priorityQueue[0];
		priorityQueue.Remove(priorityQueue[0]);

		visited.Add(currentPath.tile);
	}

	/// <summary>
	/// Finds the first immovable tile of exactly type WizardObstacleImmovableTile at the obstacle's
	/// grid x and z, truncated to int, and shows it against the player tile's transform; subclasses
	/// do not match.
	/// </summary>
	private static void HandlePlayerObstacleVisualisation(Tile playerTile, Tile obstacleTile)
	{
		var wizardObstacleTile = TileManager.Instance.GetImmovableTileAtGridPosition(new Vector2Int((int) obstacleTile.gridPosition.x, (int) obstacleTile.gridPosition.z))
			.Where(immovableTile => immovableTile.GetType() == typeof(WizardObstacleImmovableTile))
			.Select(immovableTile => immovableTile as WizardObstacleImmovableTile)
			.FirstOrDefault();

		if (wizardObstacleTile != null)
		{
			wizardObstacleTile.VisualizeObstacle(playerTile.tileTransform);
		}
	}

	/// <summary>
	/// Tries one straight step from currentPath's tile. Returns Null when there is no neighbour
	/// data, NotValid when the tile was visited or blocks this direction; otherwise it queues a
	/// path for the neighbour and returns Valid or NotValid by the axis check.
	/// </summary>
	private static NeighbourInDirectionState GetNeighbourInDirection(PotentialPath currentPath, Vector3 directionToCompareTo, Tile startTile, ref List<Tile> visited, ref List<PotentialPath> priorityQueue, PotentialPath pathToTakeIntoAccount)
	{
		NeighbourInDirectionState result = NeighbourInDirectionState.NeighbourIsNull;

		var neighbourInDirection = currentPath.tile.GetNeighbourInDirection(directionToCompareTo);
		if (neighbourInDirection == null)
		{
			Debug.LogErrorFormat("Neighbour of Tile {0} in direction {1} is null!", currentPath.tile.name, directionToCompareTo);
			return result;
		}

		if (neighbourInDirection.tile is null)
		{
			Debug.LogErrorFormat("Neighbour of Tile {0} in direction {1} is null, but the neighbourInDirection data is still present!", currentPath.tile.name, directionToCompareTo);
			return result;
		}

		// Visited tiles are rejected except the start tile, which is how a path can return to it
		// and close a loop.
		if ((visited.Contains(neighbourInDirection.tile) && neighbourInDirection.tile != startTile) || !neighbourInDirection.tile.CanMoveInDirection(directionToCompareTo))
		{
			result = NeighbourInDirectionState.NeighbourIsNotValid;
		}
		else
		{
			PotentialPath accountForPreviousBreadcrumb = currentPath;
			bool          shouldAddCurrentBreadcrumb   = true;
			bool          breadcrumbHasPortal          = currentPath.hasPortal;

			// When the neighbour slot leads to a portal, the step is rebuilt as current path, then
			// entry portal, then its connected exit portal, and the neighbour's path chains from
			// the exit instead of the current path.
			if (neighbourInDirection.absoluteNeighbourTile is PortalTile portalTile)
			{
				breadcrumbHasPortal = true;

				var enterPortalPath = new PotentialPath(portalTile, currentPath.distance, DirectionToAxis(neighbourInDirection.direction), true);
				enterPortalPath.AddBreadcrumb(currentPath, true);

				var exitPortalPath = new PotentialPath(portalTile.connectedPortal, currentPath.distance, DirectionToAxis(neighbourInDirection.direction), true);
				exitPortalPath.AddBreadcrumb(enterPortalPath, false);

				accountForPreviousBreadcrumb = exitPortalPath;
				shouldAddCurrentBreadcrumb   = false;
			}

			// prepare path for the neighbour
			var path = new PotentialPath(neighbourInDirection.tile, currentPath.distance, DirectionToAxis(directionToCompareTo), breadcrumbHasPortal);
			result = NeighbourInDirectionState.NeighbourIsValid;

			// the current tile and the desired tile do not have the same axes
			if (startTile.tileState != Tile.TileState.CanMoveOnXAxis && neighbourInDirection.tile.tileState == Tile.TileState.CanMoveOnXAxis ||
			    startTile.tileState != Tile.TileState.CanMoveOnZAxis && neighbourInDirection.tile.tileState == Tile.TileState.CanMoveOnZAxis)
			{
				path.distance += 100;
				result         = NeighbourInDirectionState.NeighbourIsNotValid;

				// yet the currently checked path has the desired axis, all good
				if (currentPath.tile.tileState == Tile.TileState.CanMoveOnXAxis && neighbourInDirection.tile.tileState == Tile.TileState.CanMoveOnXAxis ||
				    currentPath.tile.tileState == Tile.TileState.CanMoveOnZAxis && neighbourInDirection.tile.tileState == Tile.TileState.CanMoveOnZAxis)
				{
					result = NeighbourInDirectionState.NeighbourIsValid;
				}
			}

			path.AddBreadcrumb(accountForPreviousBreadcrumb, shouldAddCurrentBreadcrumb);
			priorityQueue.Add(path);
		}

		return result;
	}

	/// <summary>
	/// Queues each unvisited side tile that is not parallel to directionToCompareTo, at the
	/// parent's distance plus 1, or plus 0 through a portal. Unlike the straight step, this visited
	/// check has no start-tile exemption, so a loop can only close on a straight step.
	/// </summary>
	private static void HandlePathTurning(PotentialPath currentPath, Vector3 directionToCompareTo, ICollection<Tile> visited, ref List<PotentialPath> priorityQueue)
	{
		// In order to handle the turning logic, we need to start with a valid direction which works for normal pathfinding
		// When encountering a situation where the path is turning, we start by plotting out the rest of the tile for any
		// orthogonal tile seeing we don't know in which direction we're to continue pathfinding. We start off by making the tile
		// that we came from the movement direction for the new pathfinding so that the "visited" check doesn't fail for it.

		currentPath.tile.movementDirection = currentPath.direction;
		var orthogonalNeighbourTiles = currentPath.tile.GetOrthogonalNeighbourTiles();

		foreach (var orthogonalNeighbour in orthogonalNeighbourTiles)
		{
			if (orthogonalNeighbour.tile is null)
			{
				Debug.LogErrorFormat("Neighbour of Tile {0} in direction {1} is null, but the neighbourInDirection data is still present!", currentPath.tile.name, directionToCompareTo);
				continue;
			}

			var directionToNeighbour = (orthogonalNeighbour.tile.transform.position - currentPath.tile.transform.position).normalized;
			// For unit axis vectors the dot is ±1 only when parallel, so this drops the forward
			// and backward neighbours and keeps the sideways ones.
			if (!visited.Contains(orthogonalNeighbour.tile) && orthogonalNeighbour.tile.CanMoveInDirection(directionToNeighbour) && Mathf.Abs(Vector3.Dot(directionToNeighbour, directionToCompareTo)) < 1)
			{
				PotentialPath accountForPreviousBreadcrumb = currentPath;
				bool          shouldAddCurrentBreadcrumb   = true;
				bool          breadcrumbHasPortal          = currentPath.hasPortal;

				int penaltyToAdd = 1;

				if (orthogonalNeighbour.absoluteNeighbourTile is PortalTile portalTile)
				{
					penaltyToAdd               = 0;
					breadcrumbHasPortal        = true;

					var enterPortalPath = new PotentialPath(portalTile, currentPath.distance, DirectionToAxis(orthogonalNeighbour.direction), true);
					enterPortalPath.AddBreadcrumb(currentPath, true);

					var exitPortalPath = new PotentialPath(portalTile.connectedPortal, currentPath.distance, DirectionToAxis(orthogonalNeighbour.direction), true);
					exitPortalPath.AddBreadcrumb(enterPortalPath, false);

					accountForPreviousBreadcrumb = exitPortalPath;
					shouldAddCurrentBreadcrumb   = false;
				}


				var path = new PotentialPath(orthogonalNeighbour.tile, currentPath.distance + penaltyToAdd, DirectionToAxis(directionToNeighbour), breadcrumbHasPortal);
				path.AddBreadcrumb(accountForPreviousBreadcrumb, shouldAddCurrentBreadcrumb);
				priorityQueue.Add(path);
			}
		}
	}

	/// <summary>
	/// The rerun passes true for the flag, so its result is returned as it is, null or not.
	/// </summary>
	private static PotentialPath TryWithPerpendicularsIfNeeded(ref PotentialPath bestPath, bool isCurrentlyTryingWithPerpendiculars, Tile startTile, Vector3 worldSpaceDirection, BestPathType bestPathType, PotentialPath pathToTakeIntoAccount)
	{
		if (bestPath != null) return bestPath;
		if (isCurrentlyTryingWithPerpendiculars) return bestPath;

		// No best path found, let's try building a perpendicular path instead
		return CalculatePath(startTile, worldSpaceDirection, bestPathType, ObstacleBehaviour.PerpendicularDirection, pathToTakeIntoAccount, true);
	}

	/// <summary>
	/// The grid-limit test comes first, so a tile on the limit ends a path even when it is the
	/// start tile. Returning to the start tile marks a loop only once the path holds more than two
	/// breadcrumbs.
	/// </summary>
	private static bool IsCurrentPathCompleted(PotentialPath currentPath, Tile startTile, ref List<PotentialPath> completedPaths)
	{
		if (currentPath.tile.isGridLimit)
		{
			completedPaths.Add(currentPath);
			return true;
		}


		if (currentPath.breadcrumbs.Count <= 2) return false;
		if (currentPath.tile != startTile) return false;

		currentPath.isLooping = true;
		completedPaths.Add(currentPath);

		return true;
	}

	private static void ReversePaths(ref List<PotentialPath> completedPaths)
	{
		foreach (PotentialPath path in completedPaths)
		{
			ReversePath(path);
		}
	}

	/// <summary>
	/// Only negates each direction in place; the order is kept, and RetracePath reverses it later.
	/// </summary>
	private static void ReversePath(PotentialPath path)
	{
		for (int i = 0; i < path.breadcrumbs.Count; i++)
		{
			PotentialPath.Breadcrumb breadcrumb = path.breadcrumbs[i];
			PotentialPath.Breadcrumb reversedBreadcrumb = new PotentialPath.Breadcrumb(breadcrumb.tile, -breadcrumb.direction, breadcrumb.moveTileAlongPath);
			path.breadcrumbs[i] = reversedBreadcrumb;
		}
	}

	/// <summary>
	/// Returns null when no path completed, which the helper methods need because they read index
	/// 0.
	/// </summary>
	private static PotentialPath GetBestPath(List<PotentialPath> completedPaths, Vector3 worldSpaceDirection, BestPathType bestPathType)
	{
		if (completedPaths.Count == 0) return null;
		
		PotentialPath bestPath = null;

		switch (bestPathType)
		{
			case BestPathType.ShortestPath:
				bestPath = PathBuilderHelper.GetShortestPath(completedPaths);
				break;
			case BestPathType.LongestPath:
				bestPath = PathBuilderHelper.GetLongestPath(completedPaths);
				break;
			case BestPathType.ClosestToPlayerDirection:
				bestPath = PathBuilderHelper.GetPathClosestToPlayerDirection(completedPaths, worldSpaceDirection);
				break;
			case BestPathType.FewestTurns:
				bestPath = PathBuilderHelper.GetPathWithFewestTurns(completedPaths);
				break;
		}

		return bestPath;
	}

	/// <summary>
	/// Drops the second pass's start-tile breadcrumbs, reverses the rest, then appends the first
	/// pass. Example: second pass [S, B1, B2] and first pass [S, F1] join as [B2, B1, S, F1].
	/// </summary>
	private static List<PotentialPath.Breadcrumb> RetracePath(Tile startTile, PotentialPath firstPassPath, PotentialPath secondPassPath)
	{
		var secondPassBreadcrumbs = new List<PotentialPath.Breadcrumb>();
		var retracedBreadcrumbs   = new List<PotentialPath.Breadcrumb>();


		if (startTile is null || firstPassPath == null || secondPassPath == null)
		{
			return null;
		}


		var firstPassBreadcrumbs = firstPassPath.breadcrumbs.ToList();

		// Loop over the second pass and append the tiles until we
		// hit the start tile - this way we can advance backwards
		// from the end of the array to have the full path
		foreach (var breadcrumb in secondPassPath.breadcrumbs)
		{
			var tile = breadcrumb.tile;

			if (breadcrumb.tile == startTile)
			{
				continue;
			}

			var retracedBreadcrumb = new PotentialPath.Breadcrumb(tile, breadcrumb.direction, breadcrumb.moveTileAlongPath);
			secondPassBreadcrumbs.Add(retracedBreadcrumb);
		}

		secondPassBreadcrumbs.Reverse();

		// concatenate the first pass to the second pass
		retracedBreadcrumbs.AddRange(secondPassBreadcrumbs);
		retracedBreadcrumbs.AddRange(firstPassBreadcrumbs);
		
		// Writes each breadcrumb's direction onto its tile; if a tile appears more than once, the
		// later entry wins.
		foreach (var pathBreadcrumb in retracedBreadcrumbs)
		{
			pathBreadcrumb.tile.movementDirection = pathBreadcrumb.direction;
		}
		
		return retracedBreadcrumbs;
	}

	/// <summary>
	/// A first-pass loop is used as it is; a second-pass loop gets negated directions and reversed
	/// order, since ReversePaths never flipped it.
	/// </summary>
	private static List<PotentialPath.Breadcrumb> RetracePath(Tile startTile, PotentialPath loopingPath, bool isSecondPass = false)
	{
		var loopingTiles = new List<PotentialPath.Breadcrumb>();

		if (startTile is null || loopingPath == null)
		{
			return null;
		}

		foreach (var breadcrumb in loopingPath.breadcrumbs)
		{
			if (isSecondPass)
			{
				var retracedBreadcrumb = new PotentialPath.Breadcrumb(breadcrumb.tile, -breadcrumb.direction, breadcrumb.moveTileAlongPath);
				loopingTiles.Add(retracedBreadcrumb);
			}
			else
			{
				loopingTiles.Add(breadcrumb);
			}
		}

		if (isSecondPass)
		{
			loopingTiles.Reverse();
		}
		
		foreach (var pathBreadcrumb in loopingTiles)
		{
			pathBreadcrumb.tile.movementDirection = pathBreadcrumb.direction;
		}
		
		return loopingTiles;
	}
	
	/// <summary>
	/// Drops breadcrumbs not flagged moveTileAlongPath, so path can be shorter than pathPositions;
	/// duplicates are only logged, never removed.
	/// </summary>
	private static List<Tile> RetrieveTilesFromBreadcrumbs(IEnumerable<PotentialPath.Breadcrumb> path)
	{
		var result = path
			.Where(breadcrumb => breadcrumb.moveTileAlongPath)
			.Select(breadcrumb => breadcrumb.tile)
			.ToList();

		CheckListForDuplicateTiles(result, "Pathfinder - RetracePath result");

		return result;
	}
	
	private static List<Vector3> RetrievePathPositionsFromBreadcrumbs(List<PotentialPath.Breadcrumb> path)
	{
		// Keeps every breadcrumb, flagged or not, in retrace order.
		return path.Select(breadcrumb => breadcrumb.tile.transform.position).ToList();
	}

	private static void CheckListForDuplicateTiles(List<Tile> listToCheck, string listName)
	{
		var duplicates = listToCheck
			.GroupBy(item => item)
			.Where(grouping => grouping.Count() > 1)
			.Select(grouping => grouping.Key);
		
		foreach (var tile in duplicates)
		{
			Debug.LogFormat("{0} contains a duplicate entry named {1}", listName, tile.name);
		}
	}
	
	// if the path is turning, we need to know which axis we need to remain on for pathfinding to work correctly
	private static Vector3 GetDirectionToCompareTo(PotentialPath currentPath, ObstacleBehaviour obstacleBehaviour, Vector3 worldSpaceMovementDirection)
	{
		// Only TryMaintainPlayerDirection on a tile restricted to neither X nor Z returns to the
		// swipe axis; every other case keeps the path's own heading, snapped to an axis.
		if (obstacleBehaviour == ObstacleBehaviour.TryMaintainPlayerDirection && currentPath.tile.tileState != Tile.TileState.CanMoveOnXAxis && currentPath.tile.tileState != Tile.TileState.CanMoveOnZAxis)
		{
			return DirectionToAxis(worldSpaceMovementDirection);
		}
		else
		{
			return DirectionToAxis(currentPath.direction);
		}
	}
	
	/// <summary>
	/// Returns Vector3.zero, unsnapped, when the tile or camera is missing. Example: with the
	/// camera facing +z and pitched down, screen up (0,1) maps to a vector with positive y and z;
	/// zeroing y and snapping gives (0,0,1).
	/// </summary>
	private static Vector3 ConvertScreenSpaceDirectionToMovementDirection(Tile tile, Vector2 screenSpaceDirection)
	{
		var mainCamera = CameraCallbacks.Instance.GetCamera();

		if (tile == null || mainCamera == null)
		{
			return Vector3.zero;
		}

		var playerWorldSpaceDirection                   = mainCamera.transform.TransformDirection(screenSpaceDirection.x, screenSpaceDirection.y, 0);
		playerWorldSpaceDirection.y = 0; // guarding against edge cases works only when the y is 0

		playerWorldSpaceDirection = DirectionToAxis(playerWorldSpaceDirection);
		return playerWorldSpaceDirection;
	}

	/// <summary>
	/// Snaps to whichever of x and z is larger in size, with unit magnitude, leaving y untouched;
	/// ties go to x. Example: (0.6,0,-0.8) gives (0,0,-1) and (0.5,0,0.5) gives (1,0,0).
	/// Mathf.Sign(0) is 1, so a zero vector becomes (1,0,0).
	/// </summary>
	private static Vector3 DirectionToAxis(Vector3 input)
	{
		var result = input;

		if (Mathf.Abs(result.x) >= Mathf.Abs(result.z))
		{
			result.x = Mathf.Sign(result.x);
			result.z = 0;
		}
		else
		{
			result.z = Mathf.Sign(result.z);
			result.x = 0;
		}

		return result;
	}
}
