/*
 * Scoring rules that pick one PotentialPath from the completed paths handed over by
 * PathBuilder.GetBestPath. Each method starts from index 0, so the list must be non-empty.
 * Comparisons are strict, so among equal scores the earliest path in the list wins, except where
 * the portal preference overrides.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PathBuilderHelper
{
    /// <summary>
    /// Counts every breadcrumb, including ones not flagged to move along the path.
    /// </summary>
    public static PotentialPath GetShortestPath(List<PotentialPath> completedPaths)
    {
        PotentialPath bestPath = completedPaths[0];
		int minimumBreadcrumbCount = int.MaxValue;

		for (int i = 0; i < completedPaths.Count; i++)
		{
			PotentialPath path = completedPaths[i];

			int breadcrumbCount = path.breadcrumbs.Count;
			if (breadcrumbCount < minimumBreadcrumbCount)
			{
				minimumBreadcrumbCount = breadcrumbCount;
				bestPath = path;
			}
		}

		return bestPath;
	}

	public static PotentialPath GetLongestPath(List<PotentialPath> completedPaths)
	{
		PotentialPath bestPath = completedPaths[0];
		// Starting at 0 means any path with at least one breadcrumb replaces the initial pick.
		int maximumBreadcrumbCount = 0;

		for (int i = 0; i < completedPaths.Count; i++)
		{
			PotentialPath path = completedPaths[i];

			int breadcrumbCount = path.breadcrumbs.Count;
			if (breadcrumbCount > maximumBreadcrumbCount)
			{
				maximumBreadcrumbCount = breadcrumbCount;
				bestPath = path;
			}
		}

		return bestPath;
	}

	/// <summary>
	/// Scores each path by the mean dot of its breadcrumb directions with
	/// worldSpaceMovementDirection and compares absolute values, so a path running wholly against
	/// the direction ties one running along it. Example: directions (1,0,0), (1,0,0), (0,0,1)
	/// against (1,0,0) score 2/3.
	/// </summary>
	public static PotentialPath GetPathClosestToPlayerDirection(List<PotentialPath> completedPaths, Vector3 worldSpaceMovementDirection)
	{
		PotentialPath bestPath                = completedPaths[0];
		PotentialPath bestPathWithPortalCheck = null;

		float maximumAlignWithMovementDirection = 0;
		float currentMaxWithPortalCheck         = 0;

		for (int i = 0; i < completedPaths.Count; i++)
		{
			PotentialPath path = completedPaths[i];

			float totalBreadcrumbAlignmentCount = 0;
			for (int j = 0; j < completedPaths[i].breadcrumbs.Count; j++)
			{
				PotentialPath.Breadcrumb breadcrumb                 = path.breadcrumbs[j];
				float                    breadcrumbAlignment        = Vector3.Dot(worldSpaceMovementDirection, breadcrumb.direction);
				totalBreadcrumbAlignmentCount += breadcrumbAlignment;
			}

			totalBreadcrumbAlignmentCount /= completedPaths[i].breadcrumbs.Count;

			// Tracks the best portal path separately; a portal path whose mean is 0 is never
			// recorded.
			if (path.hasPortal && Mathf.Abs(totalBreadcrumbAlignmentCount) > Mathf.Abs(currentMaxWithPortalCheck))
			{
				currentMaxWithPortalCheck = totalBreadcrumbAlignmentCount;
				bestPathWithPortalCheck   = path;
			}

			if (Mathf.Abs(totalBreadcrumbAlignmentCount) > Mathf.Abs(maximumAlignWithMovementDirection))
			{
				maximumAlignWithMovementDirection = totalBreadcrumbAlignmentCount;
				bestPath                          = path;
			}
		}

		// We're checking for portal as P.O. wants to have a preference for those, modify this as needed
		if (bestPathWithPortalCheck != null && bestPathWithPortalCheck != bestPath)
		{
			// The best-scoring portal path, if one was found, replaces the best-aligned path whenever
			// the two differ.
			Debug.LogFormat("Best path with portal is different from best path without portal. Selecting best path with portal nonetheless. Best path <i>without</i> portal dot: {0}; best path <i>with</i> portal dot: {1}", maximumAlignWithMovementDirection, currentMaxWithPortalCheck);
			bestPath = bestPathWithPortalCheck;
		}

		return bestPath;
	}

	/// <summary>
	/// Counts changes from each breadcrumb direction to the next, starting from the first one.
	/// Example: x, x, z, x counts 2 turns.
	/// </summary>
	public static PotentialPath GetPathWithFewestTurns(List<PotentialPath> completedPaths)
	{
		PotentialPath bestPath          = completedPaths[0];
		int           minimumTurnNumber = int.MaxValue;

		for (int i = 0; i < completedPaths.Count; i++)
		{
			int           turnCount    = 0;
			PotentialPath path         = completedPaths[i];
			Vector3       pathDirection = path.breadcrumbs[0].direction;
			
			for (int j = 0; j < path.breadcrumbs.Count; j++)
			{
				PotentialPath.Breadcrumb breadcrumb = path.breadcrumbs[j];

				if (breadcrumb.direction != pathDirection)
				{
					pathDirection =  breadcrumb.direction;
					turnCount++;
				}
			}

			if (turnCount < minimumTurnNumber)
			{
				minimumTurnNumber = turnCount;
				bestPath          = path;
			}
		}

		return bestPath;
	}
}
