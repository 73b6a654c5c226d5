/*
 * Per-clip setting read by NarrativeSignalMixer: Retroactive fires the earlier emitter when one
 * exists, and OneShot fires the crossed one.
 */
using System;
using UnityEngine.Playables;

[Serializable]
public class NarrativeSignalBehaviour : PlayableBehaviour
{
    public enum WhenToTriggerReaction
    {
        Retroactive,
        OneShot,
    }

    public WhenToTriggerReaction whenToTriggerReaction;

    public override void OnPlayableCreate(Playable playable)
    {
    }
}
