using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles the execution of the Movement state
/// </summary>
public static class MovementStateManager
{
    public static void HandleEnterMovementState(Vector2 deltaTranslation)
    {
        if (!(InteractionManager.Instance is GameStateManager gameState)) return;
        
        // Cleanup if we reverse movement mid animation
        if (gameState.movementState != GameStateManager.InteractionState.idle)
        {
            PathManager.Instance.ClearPath();
            TileManager.Instance.RefreshTiles(true);
            gameState.ClearMovementLimitsInfo();
        }
        
        // A null start tile returns here. Any cleanup above has already happened and movementState
        // is left unchanged.
        gameState.StartTile = TileFinder.GetStartTile();

        // This is a guard against player input accidentally triggering on the wrong finger when playing on phone
        if (gameState.StartTile == null)
        {
            return;
        }
        
        // Only the drag direction steers the path choice. Vector2.normalized returns zero for very
        // small vectors.
        PathManager.Instance.pathObject = PathBuilder.BuildPath(gameState.StartTile, deltaTranslation.normalized,
            PathBuilder.BestPathType.ClosestToPlayerDirection, PathBuilder.ObstacleBehaviour.TryMaintainPlayerDirection,
            null, 0);
        
        // An empty path returns without setting PathHasBeenGenerated or changing movementState.
        if (PathManager.Instance.pathObject.path.Count < 1)
        {
            // We didn't find a path with any tiles in it, quit early
            return;
        }

        // A tile on the path that cannot move will break the level
        if (PathManager.Instance.pathObject.path.FirstOrDefault(tile => tile.tileState == Tile.TileState.Immovable) != null)
        {
            Debug.LogError("There's a tile that cannot move on the path, which will break the level.");
        }
        
        // The path has been generated and with a valid lengthy path, we can animate it
        gameState.PathHasBeenGenerated = true;

        // New movement starts from neutral point, so reset the scrollValue
        gameState.SetAccumulatedScrollValue(0);
        PathManager.Instance.GatherPathPoints(PathManager.Instance.pathObject.pathPositions);
        PathManager.Instance.GatherPathDirections(PathManager.Instance.pathObject.path);
        
        gameState.movementState = GameStateManager.InteractionState.moving;
        
        // Line renderer
        if (LineRendererManager.Instance != null)
        {
            LineRendererManager.Instance.UpdateLineRenderer(PathManager.Instance.pathObject);
        }
        // The limits are stored so that update calls can clamp against them.
        bool movementIsLimited = LimitedMovementPathHelper.ReturnLimitedMovementRange(
            PathManager.Instance.pathObject,
            out var maxPositiveMvt,
            out var maxNegativeMvt);
        
        gameState.SetMovementLimits(movementIsLimited, maxPositiveMvt, maxNegativeMvt);

        ScrollVibration.Vibrate(ScrollVibration.HapticTypes.LightImpact);

        if (PlayerInputAudio.Instance != null)
        {
            PlayerInputAudio.Instance.DoTileMovementAudio();   
        }
    }

    
    /// <summary>
    /// Given the number of positions a player is allowed to move, update the movement path
    /// </summary>
    /// <param name="deltaTranslation"></param>
    /// <param name="movementIsLimited"></param>
    /// <param name="maxPositiveMvt"></param>
    /// <param name="maxNegativeMvt"></param>
    public static void HandleUpdateMovementState(Vector2 deltaTranslation, bool movementIsLimited, float maxPositiveMvt, float maxNegativeMvt)
    {
        if (!(InteractionManager.Instance is GameStateManager gameState)) return;

        int pathLength = PathManager.Instance.GetPathLength();
        if (PathManager.Instance.pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathBlocked)
        {
            // The jitter is ±0.04 of one tile, so a length-5 path gives ±0.008. The accumulated
            // value isn't changed, so the jitter never builds up.
            float scrollValue = UnityEngine.Random.Range(-GameStateManager.NegativeFeedbackAmplitude, GameStateManager.NegativeFeedbackAmplitude)/pathLength;
            PathLerper.LerpTiles(PathManager.Instance.pathObject, scrollValue);
            gameState.UpdateVibration(scrollValue);
        }
        else
        {
            float currentScrollValue = gameState.GetAccumulatedScrollValue();
            
            // Add the drag distance, scaled by the path length, to the accumulated scroll value
            float newScrollValue = currentScrollValue +
                                   (gameState.DeltaScreenToWorldSpace(deltaTranslation).magnitude *
                                    (GameStateManager.SpeedMultiplier * gameState.scrollDirection / pathLength));

            // Snapping happens before clamping, so the limits have the final say.
            SnapToClosestTile(deltaTranslation, ref newScrollValue, pathLength);
            
            if (movementIsLimited)
            {
                // Limiting the movement within the positive and negative limit bounds
                newScrollValue =
                    Mathf.Clamp(newScrollValue, maxNegativeMvt, maxPositiveMvt);
            }
            
            gameState.SetAccumulatedScrollValue(newScrollValue);
            
            PathLerper.LerpTiles(PathManager.Instance.pathObject, newScrollValue);
            // Vibration follows whole tile steps from the start of the path.
            gameState.UpdateVibration(Mathf.Round(Mathf.Abs(newScrollValue * pathLength)));
        }
    }

    private static void SnapToClosestTile(Vector2 delta, ref float scrollValue, int pathLength)
    {
        // Only snap when a gamepad is in use and isn't being moved
        if (InputManager.Instance.playerInput.currentControlScheme != "Gamepad" || delta != Vector2.zero)
        {
            return;
        }
        
        // Bring the scroll value towards the closest tile position
        float snapNumber = ((Mathf.Round(scrollValue * pathLength) + 0.0001f)/pathLength);
        // The lerp factor is about 0.133 per frame at 60 fps. Mathf.Lerp clamps it at 1 for frames
        // of 0.125 s or longer.
        scrollValue = Mathf.Lerp(scrollValue, snapNumber, Time.deltaTime / 0.125f);
    }
}
