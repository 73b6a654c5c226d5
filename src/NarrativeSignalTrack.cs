/*
 * Timeline track that binds a SignalReceiver, holds narrative signal clips and mixes them with
 * NarrativeSignalMixer, which finds this track by its exact type.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0.7012792f, 0.3066038f)]
[TrackClipType(typeof(NarrativeSignalClip))]
[TrackBindingType(typeof(SignalReceiver))]
public class NarrativeSignalTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // Customize clip display text
        var clips = GetClips() as TimelineClip[] ?? GetClips().ToArray();
        // Clips whose asset is not a NarrativeSignalClip keep their name. The others are labelled
        // by trigger mode, so the mode is visible on the timeline.
        foreach (TimelineClip c in clips) {
            var playableAsset = c.asset as NarrativeSignalClip;
            if (playableAsset is null) continue;
            if (playableAsset.template.whenToTriggerReaction == NarrativeSignalBehaviour.WhenToTriggerReaction.Retroactive)
            {
                c.displayName = "Trigger previous reaction retroactively";
            }
            else
            {
                c.displayName = "Trigger One-shot reaction";
            }
        }
        return ScriptPlayable<NarrativeSignalMixer>.Create (graph, inputCount);
    }
}
