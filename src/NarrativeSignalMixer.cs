/*
 * Fires signal emitters on a SignalReceiver when timeline playback crosses them, grouping emitters
 * by the clip they fall inside. OnGraphStart finds the timeline's NarrativeSignalTrack and
 * records, for each clip, the signal emitters strictly inside it. ProcessFrame then asks
 * GetEmitterToTrigger for an emitter lying between the previous and current root time and notifies
 * the bound receiver. A clip set to Retroactive swaps that emitter for the latest earlier emitter
 * in its group.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class NarrativeSignalMixer : PlayableBehaviour
{
    /// <summary>
    /// Holds one list per clip, in GetClips order.
    /// </summary>
    private readonly List<List<Marker>> _clipMarkerGroups = new();
    private bool _movingForward;

    public override void OnGraphStart(Playable playable)
    {
        var currentTrack = GetCurrentTrackAsset(playable);
        GatherClipMarkerGroups(currentTrack);
    }

    // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (playerData is not SignalReceiver trackBinding)
        {
            return;
        }

        // Uses the root playable's time, so it compares directly with marker times.
        double currentTime = playable.GetGraph().GetRootPlayable(0).GetTime();
        double previousTime = playable.GetGraph().GetRootPlayable(0).GetPreviousTime();

        if (currentTime > previousTime && !_movingForward)
        {
            _movingForward = true;
        }
        else if (currentTime < previousTime && _movingForward)
        {
            _movingForward = false;
        }

        var inputCount = playable.GetInputCount();

        SignalEmitter emitterToTrigger = null;
        // Each input above half weight overwrites the result, so the last such input wins, even
        // when it finds nothing.
        for (var i = 0; i < inputCount; i++)
        {
            var inputWeight = playable.GetInputWeight(i);
            if (inputWeight > 0.5f)
            {
                emitterToTrigger = GetEmitterToTrigger(playable, i, currentTime, previousTime);
            }
        }

        if (emitterToTrigger is null)
        {
            return;
        }


        var signal = emitterToTrigger.asset;
        trackBinding.OnNotify(playable, emitterToTrigger, signal);
        Debug.Log($"notified receiver of emitter at time {emitterToTrigger.time}");
    }

    private TrackAsset GetCurrentTrackAsset(Playable playable)
    {
        TrackAsset currentTrack = null;
        if (playable.GetGraph().GetResolver() is PlayableDirector {playableAsset: TimelineAsset playableAsset})
        {
            currentTrack = playableAsset.GetOutputTracks()
                .FirstOrDefault(chapterTrack => chapterTrack.GetType() == typeof(NarrativeSignalTrack));
        }

        return currentTrack;
    }

    private void GatherClipMarkerGroups(TrackAsset track)
    {
        foreach (TimelineClip clip in track.GetClips())
        {
            var groupSignalEmitters = new List<Marker>();
            foreach (IMarker marker in track.GetMarkers())
            {
                // The bounds are exclusive, so a marker exactly at a clip's start or end belongs
                // to no group. Only markers whose exact type is SignalEmitter are kept.
                if (marker.GetType() == typeof(SignalEmitter) && marker.time > clip.start && marker.time < clip.end)
                {
                    groupSignalEmitters.Add(marker as Marker);
                }
            }

            _clipMarkerGroups.Add(groupSignalEmitters);
        }
    }

    private SignalEmitter GetEmitterToTrigger(Playable playable, int i, double currentTime, double previousTime)
    {
        SignalEmitter emitterToTrigger = null;
        var inputPlayable = (ScriptPlayable<NarrativeSignalBehaviour>) playable.GetInput(i);
        var input = inputPlayable.GetBehaviour();


        // Searches all groups, not only clip i's, and takes the first group with a marker strictly
        // between the two times. The inner FirstOrDefault relies on UnityEngine.Object's
        // conversion to bool. Because a marker must lie above currentTime and below previousTime,
        // this matches only after time has moved backward.
        var markerGroup = _clipMarkerGroups.FirstOrDefault(markerGroup =>
            markerGroup.FirstOrDefault(marker => marker.time > currentTime && marker.time < previousTime));

        if (markerGroup == null) return null;

        emitterToTrigger = (SignalEmitter) markerGroup.FirstOrDefault(marker =>
            marker.time > currentTime && marker.time < previousTime);

        if (input.whenToTriggerReaction == NarrativeSignalBehaviour.WhenToTriggerReaction.Retroactive)
        {
            var previousEmitter = GetPreviousEmitterFromMarkerGroup(emitterToTrigger, markerGroup);
            if (previousEmitter != null)
            {
                emitterToTrigger = previousEmitter;
            }
        }

        return emitterToTrigger;
    }

    /// <summary>
    /// Returns the latest emitter earlier than the given one, with the search starting at 0. For
    /// group times 2, 4 and 6 and a trigger at 6, it takes 2, then 4, and returns 4. An emitter at
    /// time 0 is never returned.
    /// </summary>
    private SignalEmitter GetPreviousEmitterFromMarkerGroup(SignalEmitter emitterToTrigger, List<Marker> markerGroup)
    {
        SignalEmitter emitter = null;

        foreach (SignalEmitter markerEmmiter in markerGroup)
        {
            double time = emitter == null ? 0 : emitter.time;
            if (markerEmmiter.time < emitterToTrigger.time && markerEmmiter.time > time)
            {
                emitter = markerEmmiter;
            }
        }

        return emitter;
    }
}
