/*
 * Timeline clip asset whose playable carries a copy of its template, which carries the clip's
 * panel state to the mixer. ClipCaps.None gives the clip no blending, looping or speed options.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
[DisplayName("Panel State Clip")]
public class NarrativePanelControllerClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps => ClipCaps.None;

    public NarrativePanelControllerBehaviour template = new();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<NarrativePanelControllerBehaviour>.Create(graph, template);
        var clone = playable.GetBehaviour();
        
        return playable;
    }

    void OnValidate()
    {
    }
}
