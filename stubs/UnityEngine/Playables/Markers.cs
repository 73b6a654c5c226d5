// Stand-in for Unity's UnityEngine.Timeline markers and signals (IMarker, Marker, SignalAsset,
// SignalEmitter, SignalReceiver), written for this project from its callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public interface IMarker
    {
        double time { get; set; }

        TrackAsset parent { get; }
    }

    /// <summary>A point in time on a track (made with TrackAsset.CreateMarker).</summary>
    public abstract class Marker : ScriptableObject, IMarker
    {
        [SerializeField] private double m_Time;

        internal TrackAsset parentTrack;

        public double time
        {
            get => m_Time;
            set => m_Time = value;
        }

        public TrackAsset parent => parentTrack;
    }

    /// <summary>The identity of a signal; a SignalReceiver maps it to a reaction.</summary>
    public class SignalAsset : ScriptableObject
    {
    }

    /// <summary>A marker that sends its SignalAsset to the receivers on the track's binding.</summary>
    public class SignalEmitter : Marker, INotification
    {
        [SerializeField] private SignalAsset m_Asset;

        public SignalAsset asset
        {
            get => m_Asset;
            set => m_Asset = value;
        }
    }

    /// <summary>Runs the UnityEvent mapped to the signal of each emitter it is notified of.</summary>
    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        [SerializeField] private List<SignalAsset> m_Signals = new List<SignalAsset>();
        [SerializeField] private List<UnityEvent> m_Events = new List<UnityEvent>();

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (!(notification is SignalEmitter emitter) || emitter.asset == null) return;
            GetReaction(emitter.asset)?.Invoke();
        }

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            if (m_Signals.Contains(asset)) throw new ArgumentException($"SignalAsset {asset.name} already used.");
            m_Signals.Add(asset);
            m_Events.Add(reaction);
        }

        public UnityEvent GetReaction(SignalAsset key)
        {
            int index = m_Signals.IndexOf(key);
            return index >= 0 ? m_Events[index] : null;
        }
    }
}
