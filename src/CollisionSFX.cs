/*
 * Plays an FMOD event when this object collides, with a "Velocity" parameter set from the relative
 * speed of the impact times velocityMultiplier. The sound is placed either at this transform or at
 * the first contact point, depending on positionToUse.
 */
using FMODUnity;
using UnityEngine;

public class CollisionSFX : MonoBehaviour
{
    public float velocityMultiplier = 1f;

    [FMODUnity.EventRef]
    public string audioEvent;
    /// <summary>
    /// Highest raw relative speed seen so far, recorded before the multiplier is applied; nothing
    /// here resets it.
    /// </summary>
    public float maximumRegisteredVelocity;

    [Space]
    public PositionToUse positionToUse;

    public enum PositionToUse
    {
        TransformPosition,
        CollisionImpactPosition
    }

    private void OnCollisionEnter(Collision col)
    {
        float velocity = col.relativeVelocity.magnitude;
        if (maximumRegisteredVelocity < velocity)
        {
            maximumRegisteredVelocity = velocity;
        }

        // E.g. a relative speed of 4 with a multiplier of 0.5 records 4 as the maximum but sends 2
        // as Velocity.
        velocity *= velocityMultiplier;

        switch (positionToUse)
        {
            case PositionToUse.TransformPosition: PlayCollisionSFX(audioEvent, transform.position, velocity); break;
            case PositionToUse.CollisionImpactPosition: PlayCollisionSFX(audioEvent, col.GetContact(0).point, velocity); break;
        }
    }

    private static void PlayCollisionSFX(string path, Vector3 position = new(), float velocity = 1f)
    {
        // The instance is released right after it starts, so FMOD frees it once playback ends and
        // no handle is kept.
        FMOD.Studio.EventInstance instance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(path));
        instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        instance.setParameterByName("Velocity", velocity);
        instance.start();
        instance.release();
    }
}
