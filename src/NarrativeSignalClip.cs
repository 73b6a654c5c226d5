/*
 * Timeline clip asset for the narrative signal track. CreatePlayable gives each clip a copy of its
 * template, which carries its trigger mode to NarrativeSignalMixer.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class NarrativeSignalClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps => ClipCaps.None;
    public NarrativeSignalBehaviour template = new();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<NarrativeSignalBehaviour>.Create(graph, template);
        var clone = playable.GetBehaviour();

        return playable;
    }
}
