// Stand-in for Unity's UnityEngine.Timeline.TimelineAsset, written for this project from its callers
// in src/. A host builds a timeline in code with CreateTrack and TrackAsset.CreateClip/CreateMarker.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        /// <summary>Adds a track at the root of the timeline.</summary>
        public T CreateTrack<T>(string trackName) where T : TrackAsset, new()
        {
            var track = CreateInstance<T>();
            track.name = trackName ?? typeof(T).Name;
            track.Attach(this);
            m_Tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks.ToList();

        /// <summary>The end of the last clip or marker on any track.</summary>
        public override double duration => m_Tracks.Count == 0 ? 0d : m_Tracks.Max(t => t.duration);

        public override IEnumerable<PlayableBinding> outputs
            => m_Tracks.Select(t => new PlayableBinding(t.name, t, t.BindingType)).ToList();

        /// <summary>Builds the timeline's root playable with one mixer (from each track) per output.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            PlayableGraphData data = graph.RequireData();
            PlayableNode root = data.AddNode(null, 0);
            root.Duration = duration;
            foreach (TrackAsset track in m_Tracks)
            {
                List<TimelineClip> clips = track.GetClips().ToList();
                Playable mixer = track.CreateTrackMixer(graph, owner, clips.Count);
                if (!mixer.IsValid()) continue;
                mixer.Node.SetInputCount(clips.Count);
                var clipNodes = new List<PlayableNode>();
                for (int i = 0; i < clips.Count; i++)
                {
                    Playable clipPlayable = clips[i].asset is PlayableAsset asset ? asset.CreatePlayable(graph, owner) : Playable.Null;
                    PlayableNode node = clipPlayable.Node;
                    if (node != null)
                    {
                        node.Duration = clips[i].duration;
                        PlayableGraphData.Connect(node, mixer.Node, i);
                    }
                    clipNodes.Add(node);
                }
                PlayableGraphData.Connect(mixer.Node, root, root.Inputs.Count);
                root.Weights[root.Weights.Count - 1] = 1f;
                data.Outputs.Add(new TimelineOutput(track, mixer.Node, clips, clipNodes));
            }
            return new Playable(root);
        }
    }

    /// <summary>
    /// A track's part of a director's graph: its mixer, whose inputs are the clips' playables weighted
    /// 1 while the time is inside the clip and 0 outside, and the markers the track sends.
    /// </summary>
    internal sealed class TimelineOutput
    {
        internal readonly TrackAsset Track;
        private readonly PlayableNode _mixer;
        private readonly List<TimelineClip> _clips;
        private readonly List<PlayableNode> _clipNodes;

        internal TimelineOutput(TrackAsset track, PlayableNode mixer, List<TimelineClip> clips, List<PlayableNode> clipNodes)
        {
            Track = track;
            _mixer = mixer;
            _clips = clips;
            _clipNodes = clipNodes;
        }

        /// <summary>A clip is in force from its start up to its end; at the timeline's end, up to and including it.</summary>
        private static bool Inside(TimelineClip clip, double time, double timelineEnd)
            => time >= clip.start && (time < clip.end || time <= clip.end && clip.end >= timelineEnd);

        internal void SetTime(double now, double before, double timelineEnd)
        {
            _mixer.Time = now;
            _mixer.PreviousTime = before;
            for (int i = 0; i < _clips.Count; i++)
            {
                TimelineClip clip = _clips[i];
                bool inside = Inside(clip, now, timelineEnd);
                _mixer.Weights[i] = inside ? 1f : 0f;
                PlayableNode node = _clipNodes[i];
                if (node == null) continue;
                node.Time = now - clip.start + clip.clipIn;
                node.PreviousTime = before - clip.start + clip.clipIn;
                node.State = inside ? PlayState.Playing : PlayState.Paused;
            }
        }

        internal void Process(FrameData frame, object playerData)
        {
            Prepare(_mixer, frame);
            ProcessNode(_mixer, frame, playerData);
        }

        private static void Prepare(PlayableNode node, FrameData frame)
        {
            if (node.Behaviour != null) PlayableGraphData.Call(() => node.Behaviour.PrepareFrame(new Playable(node), frame));
            for (int i = 0; i < node.Inputs.Count; i++)
                if (node.Inputs[i] != null && node.Weights[i] > 0f)
                    Prepare(node.Inputs[i], new FrameData(frame.deltaTime, frame.weight * node.Weights[i]));
        }

        private static void ProcessNode(PlayableNode node, FrameData frame, object playerData)
        {
            for (int i = 0; i < node.Inputs.Count; i++)
                if (node.Inputs[i] != null && node.Weights[i] > 0f)
                    ProcessNode(node.Inputs[i], new FrameData(frame.deltaTime, frame.weight * node.Weights[i]), playerData);
            if (node.Behaviour != null) PlayableGraphData.Call(() => node.Behaviour.ProcessFrame(new Playable(node), frame, playerData));
        }

        /// <summary>Sends the track's notification markers in [from, to) (to included at the end) to the binding's receivers.</summary>
        internal void Notify(double from, double to, bool atEnd, Object binding)
        {
            GameObject target = binding as GameObject ?? (binding as Component)?.gameObject;
            if (target == null) return;
            foreach (IMarker marker in Track.GetMarkers().OrderBy(m => m.time))
            {
                if (!(marker is INotification notification)) continue;
                if (marker.time < from || marker.time > to || marker.time == to && !atEnd) continue;
                foreach (INotificationReceiver receiver in target.GetComponents<INotificationReceiver>())
                    PlayableGraphData.Call(() => receiver.OnNotify(new Playable(_mixer), notification, null));
            }
        }
    }
}
