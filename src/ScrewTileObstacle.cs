/*
 * Listens for a value, scales it, and becomes movable or immovable by comparing the result with a
 * threshold, while posing its animation at that value. The real tile forwards each raw value to
 * its ghost.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ScrewTileObstacle : ListenerTile
{
    [Range(0f, 1f)]
    public float unlockTileMoveableThreshold = 0.9f;
    [Range(1, 3)]
    public float valueMultiplier = 1f;
    public Animation anim;
    public bool invertAnimation = true;
    public enum ValueShouldBeAboveOrBelow
    {
        valueShouldBeAboveToUnlock,
        valueShouldBeBelowToUnlock
    }
    public ValueShouldBeAboveOrBelow shouldValueBeAboveOrBelowThreshold;
    public bool canLockAfterUnlocked;
    
    private ScrewTileObstacle ghost;
    
    // Start is called before the first frame update
    void Start()
    {
        if (isGhostTile == false)
        {
            // Only the real tile keeps a ghost reference; a ghost's own reference stays null, so
            // forwarding goes one level only.
            ghost = (ScrewTileObstacle)ghostTile;   
        }
        listener.OnValueChanged += ValueChanged;
        // Applies the starting state for a value of 0.
        ValueChanged(0);
    }

    private void ValueChanged(float newValue)
    {
        float receivedValue = newValue;
        // Without canLockAfterUnlocked, a movable tile ignores further values, and its ghost
        // receives none either.
        if (canLockAfterUnlocked == false && tileState == TileState.Movable)
        {
            return;
        }
        
        // With a multiplier of 2 and a threshold of 0.9, above mode unlocks from a received value
        // of 0.45.
        newValue = Mathf.Clamp01(newValue * valueMultiplier);
        
        if (shouldValueBeAboveOrBelowThreshold == ValueShouldBeAboveOrBelow.valueShouldBeAboveToUnlock)
        {
            tileState = newValue >= unlockTileMoveableThreshold ? TileState.Movable : TileState.Immovable;
        }
        else
        {
            tileState = newValue <= unlockTileMoveableThreshold ? TileState.Movable : TileState.Immovable;
        }

        newValue = invertAnimation ? 1f - newValue : newValue;
        anim[anim.clip.name].time = newValue;
        anim[anim.clip.name].speed = 0;
        anim.Play(anim.clip.name);
        
        if (ghost != null)
        {
            // The ghost receives the value as it came, so it applies the same multiplier and threshold.
            ghost.ValueChanged(receivedValue);
        }
    }
}
