using UnityEngine;

/// <summary>
/// Handles the execution of the Momentum state
/// </summary>
public static class MomentumStateManager
{
    /// <summary>
    /// This is called with the last drag delta. A blocked path ends momentum immediately.
    /// </summary>
    public static void EnterMomentumState(Vector2 deltaTranslation)
    {
        if (!(InteractionManager.Instance is GameStateManager gameState)) return;

        if (PathManager.Instance.pathObject.pathCompleteState == PathManager.PathObject.PathCompleteState.PathBlocked)
        {
            EndMomentumState();
            return;
        }

        float dragMagnitude = gameState.DeltaScreenToWorldSpace(deltaTranslation).magnitude;

        // Convert the 0 to 1 position value to its closest rounded position when the animation has finished
        float newAccumulatedScrollValue = gameState.GetAccumulatedScrollValue() + (dragMagnitude * gameState.scrollDirection);
        
        float distance = PathManager.Instance.GetPathLength();
        newAccumulatedScrollValue = Mathf.Round(newAccumulatedScrollValue * distance) / distance;
        
        // Once we know where a player wants to go, we set up the tween
        gameState.momentumTween = new Klak.Math.DTween(gameState.GetAccumulatedScrollValue(), GameStateManager.SpringDampener);
        gameState.SetAccumulatedScrollValue(newAccumulatedScrollValue);
        gameState.StartTile = null;
        
        // Switch to Momentum State
        gameState.movementState = InteractionManager.InteractionState.momentum;
    }

    /// <summary>
    /// Given the number of positions a player is allowed to move, update the Momentum Tween and
    /// check for whether we should quit momentum state
    /// </summary>
    /// <param name="movementIsLimited"></param>
    /// <param name="maxPositiveMvt"></param>
    /// <param name="maxNegativeMvt"></param>
    public static void UpdateMomentumState(bool movementIsLimited, float maxPositiveMvt, float maxNegativeMvt)
    {
        if (!(InteractionManager.Instance is GameStateManager gameState)) return;
        
        float currentScrollValue = gameState.GetAccumulatedScrollValue();
        // This checks the target, not the tween position. A target of 0, a return to the start,
        // gets omega 75.
        if (gameState.GetAccumulatedScrollValue() == 0)
        {
            // When the target scroll value is zero, speed up the tween
            gameState.momentumTween.omega = 75f;
        }

        // If player movement is limited, clamp the scroll value and essentially stop tilemovement outside of the given
        // range.
        if (movementIsLimited)
        {
            // The target is clamped, snapped to a tile, and given omega 18.75, which overrides the
            // 75 set above.
            currentScrollValue =
                Mathf.Clamp(currentScrollValue, maxNegativeMvt, maxPositiveMvt);
            
            // Convert the 0 to 1 position value to its closest rounded position when the animation has finished
            float distance = PathManager.Instance.GetPathLength();
            currentScrollValue = (Mathf.Round(currentScrollValue * distance))/distance;
            
            // Slow the tween down within the limited range
            gameState.momentumTween.omega = 18.75f;
        }
        
        gameState.momentumTween.Step(currentScrollValue);
        float newAccumulatedScrollValue = gameState.momentumTween.position;
        PathLerper.LerpTiles(PathManager.Instance.pathObject, newAccumulatedScrollValue);
        
        // The vibration value counts whole tiles from the start, so position 0.5 on a length-4
        // path gives 2.
        float vibrateValue = Mathf.Round(Mathf.Abs(newAccumulatedScrollValue * PathManager.Instance.GetPathLength()));
        gameState.UpdateVibration(vibrateValue);
            
        // Momentum ends once the tween's speed falls to 0.0001 or less.
        if (Mathf.Abs(gameState.momentumTween.velocity) <= 0.0001f)
        {
            EndMomentumState();
        }
    }

    /// <summary>
    /// This folds input into a triangle wave between min and max. With min 0, max 1 and input 1.5:
    /// (2.5 % 2) - 1 = -0.5, giving 0.5. It stays in range only while input + scale is at least 0,
    /// because C# % keeps the sign.
    /// </summary>
    private static float Oscillate(float input, float min, float max)
    {
        var scale = max - min;
        return min + Mathf.Abs((input + scale) % (scale * 2f) - scale);
    }

    /// <summary>
    /// Handles cleanup of the Momentum state
    /// </summary>
    private static void EndMomentumState()
    {
        if (!(InteractionManager.Instance is GameStateManager gameState)) return;
        
        gameState.movementState = GameStateManager.InteractionState.idle;
        
        gameState.ClearMovementLimitsInfo();
        PathManager.Instance.ClearPath();
        TileManager.Instance.RefreshTiles(true);
        gameState.UpdateVibration(-1);
        gameState.lastVibrateValue = 0;
        
        // Clearing this means the next drag builds a fresh path.
        gameState.PathHasBeenGenerated = false;
    }
}
