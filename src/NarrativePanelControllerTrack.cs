/*
 * Timeline track that binds a PanelParameters object, holds panel-state clips and mixes them with
 * NarrativePanelControllerMixerBehaviour.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0.4533114f, 0.3254717f)]
[TrackClipType(typeof(NarrativePanelControllerClip))]
[TrackBindingType(typeof(PanelParameters))]
public class NarrativePanelControllerTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // Customize clip display text
        var clips = GetClips() as TimelineClip[] ?? GetClips().ToArray();
        foreach (TimelineClip c in clips) {
            var playableAsset = c.asset as NarrativePanelControllerClip;
            if (playableAsset is null) continue;
            // Labels each clip with its state's enum name, so a Middle clip shows "Middle".
            c.displayName = playableAsset.template.panelState.ToString();
        }
        return ScriptPlayable<NarrativePanelControllerMixerBehaviour>.Create (graph, inputCount);
    }
}
