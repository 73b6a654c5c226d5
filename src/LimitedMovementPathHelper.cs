/*
 * Computes how far a path may slide along the axis of its movable tiles, as fractions of the
 * path's tile count. The first movable tile found from the start walks backward, and the last
 * movable tile found from the end walks forward. Each walk continues while consecutive tile steps
 * stay aligned with that tile's movementDirection. The two limits come back through the out
 * parameters.
 */
using System.Linq;
using UnityEngine;
using static Tile;
using static PathManager;

public static class LimitedMovementPathHelper
{
    /// <summary>
    /// Gives the range the path may move along the axis of its first and last movable tiles.
    /// </summary>
    /// <param name="pathObject"></param>
    /// <param name="positive"></param>
    /// <param name="negative"></param>
    /// <returns>False if not applicable</returns>
    public static bool ReturnLimitedMovementRange(
        PathObject pathObject, 
        out float positive, out float negative)
    {
        // Defaults mean no limit on that side.
        negative = float.MinValue;
        positive = float.MaxValue;

        // With no movable tile the method returns false and the out values keep their unbounded
        // defaults.
        if (pathObject.path.FirstOrDefault(tile => tile.tileState == TileState.CanMoveOnXAxis || tile.tileState == TileState.CanMoveOnZAxis) == null)
        {
            return false;
        }
        
        // Each tile's share of the whole path, so a count of 10 gives 0.1 per tile.
        var unitPerTile = 1f / pathObject.path.Count;
        for (var i = 0; i < pathObject.path.Count; i++)
        {
            var tile = pathObject.path[i];
            if (tile.tileState is TileState.CanMoveOnXAxis or TileState.CanMoveOnZAxis)
            {
                var j = ClampToPathRange(i, pathObject);
                while (j >= 0)
                {
                    var tileA = pathObject.path[j];
                    var tileB = pathObject.path[ClampToPathRange(j + 1, pathObject)];
                    var direction = (tileA.gridPosition - tileB.gridPosition).normalized;

                    // An absolute dot product below 0.5 treats this step as off the movement axis,
                    // which ends the backward walk. When the movable tile is the last tile, its
                    // clamped neighbour is itself, so the step is a zero vector and counts as
                    // off-axis.
                    if (Mathf.Abs(Vector3.Dot(direction, tile.movementDirection)) < 0.5f)
                    {
                        // Example: with 10 tiles, i = 4 and a break at j = 2, the result is
                        // -(4-2-1)/10 + 0.1*0.01 = -0.099.
                        negative = -Mathf.Abs((float) (i - j - 1) / pathObject.path.Count) + unitPerTile * tileUnitMultiply;
                        break;
                    } 
                    if (j == 0)
                    {
                        // If the walk reaches the path start aligned, every tile before i counts:
                        // -4/10 + 0.001 = -0.399 for i = 4.
                        negative = -Mathf.Abs((float) (i) / pathObject.path.Count) + unitPerTile * tileUnitMultiply;
                        break;
                    }
                    j = ClampToPathRange(--j, pathObject);
                }

                // Only the first movable tile sets the negative limit.
                break;
            }
        }
        
        for (var i = pathObject.path.Count - 1; i >= 0; i--)
        {
            var tile = pathObject.path[i];
            if (tile.tileState is TileState.CanMoveOnXAxis or TileState.CanMoveOnZAxis)
            {
                var j = ClampToPathRange(i, pathObject);
                while (j < pathObject.path.Count)
                {
                    var tileA = pathObject.path[j];
                    var tileB = pathObject.path[ClampToPathRange(j - 1, pathObject)];
                    var direction = (tileA.gridPosition - tileB.gridPosition).normalized;

                    if (Mathf.Abs(Vector3.Dot(direction, tile.movementDirection)) < 0.5f)
                    {
                        // Mirrors the backward case: with 10 tiles, i = 5 and a break at j = 8,
                        // the result is (8-5-1)/10 - 0.001 = 0.199.
                        positive = Mathf.Abs((float) (j - i - 1) / pathObject.path.Count) - unitPerTile * tileUnitMultiply;
                        break;
                    } 
                    if (j == pathObject.path.Count - 1)
                    {
                        positive = Mathf.Abs((float) (j - i) / pathObject.path.Count) - unitPerTile * tileUnitMultiply;
                        break;
                    }
                    j = ClampToPathRange(++j, pathObject);
                }

                // Only the last movable tile sets the positive limit.
                break;
            }
        }
        return true;

    }

    // ReSharper disable once InconsistentNaming
    private const bool _drawDebugInfo = true;
    
    // ReSharper disable once InconsistentNaming
    private const float _debugDuration = 1f;
    
    private static int ClampToPathRange(int index, PathObject pathObject) => Mathf.Clamp(index, 0, pathObject.path.Count - 1);

    /// <summary>
    /// Pulls each limit inward by 1% of one tile's share of the path.
    /// </summary>
    private const float tileUnitMultiply = 0.01f;
    
}
