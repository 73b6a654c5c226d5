// Stand-in for Unity's UnityEngine.Timeline.TrackAsset, written for this project from its callers in
// src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>A timeline track: clips (each with a PlayableAsset), markers and the mixer it builds.</summary>
    [Serializable]
    public abstract class TrackAsset : PlayableAsset
    {
        private const double DefaultClipDuration = 5d;

        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] private List<ScriptableObject> m_Markers = new List<ScriptableObject>();
        [SerializeField] private TimelineAsset m_Parent;

        public PlayableAsset parent => m_Parent;

        internal void Attach(TimelineAsset timeline) => m_Parent = timeline;

        internal Type BindingType => GetType().GetCustomAttribute<TrackBindingTypeAttribute>(true)?.type;

        public IEnumerable<TimelineClip> GetClips() => m_Clips.ToArray();

        public IEnumerable<IMarker> GetMarkers() => m_Markers.OfType<IMarker>().ToArray();

        /// <summary>The end of the last clip or marker.</summary>
        public override double duration
            => Math.Max(m_Clips.Count == 0 ? 0d : m_Clips.Max(c => c.end), m_Markers.OfType<IMarker>().Select(m => m.time).DefaultIfEmpty(0d).Max());

        /// <summary>Adds a clip with a new asset of type T, placed after the last clip.</summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset => AddClip(ScriptableObject.CreateInstance<T>());

        /// <summary>Adds a clip whose asset is the track's first [TrackClipType].</summary>
        public TimelineClip CreateDefaultClip()
        {
            Type type = GetType().GetCustomAttributes<TrackClipTypeAttribute>(true).FirstOrDefault()?.inspectedType;
            if (type == null) throw new InvalidOperationException($"{GetType().Name} has no TrackClipType.");
            return AddClip((PlayableAsset)ScriptableObject.CreateInstance(type));
        }

        private TimelineClip AddClip(PlayableAsset asset)
        {
            double assetDuration = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset,
                displayName = asset.GetType().Name,
                start = m_Clips.Count == 0 ? 0d : m_Clips.Max(c => c.end),
                duration = assetDuration > 0d && !double.IsInfinity(assetDuration) ? assetDuration : DefaultClipDuration,
            };
            m_Clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker
        {
            var marker = ScriptableObject.CreateInstance<T>();
            marker.time = time;
            if (marker is Marker m) m.parentTrack = this;
            m_Markers.Add(marker);
            return marker;
        }

        /// <summary>The track's mixer; Unity's default is a plain playable with one input per clip.</summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
            => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Null;
    }

    /// <summary>A clip on a track: where it lies in time and the asset that makes its playable.</summary>
    [Serializable]
    public class TimelineClip
    {
        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration;
        [SerializeField] private double m_ClipIn;
        [SerializeField] private Object m_Asset;
        [SerializeField] private string m_DisplayName = "";

        public double start
        {
            get => m_Start;
            set => m_Start = value;
        }

        public double duration
        {
            get => m_Duration;
            set => m_Duration = value;
        }

        public double end => m_Start + m_Duration;

        public double clipIn
        {
            get => m_ClipIn;
            set => m_ClipIn = value;
        }

        public Object asset
        {
            get => m_Asset;
            set => m_Asset = value;
        }

        public string displayName
        {
            get => m_DisplayName;
            set => m_DisplayName = value;
        }
    }
}
