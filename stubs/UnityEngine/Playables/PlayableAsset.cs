// Stand-in for Unity's UnityEngine.Playables.PlayableAsset and PlayableBinding, written for this
// project from its callers in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>An asset that builds playables into a graph (a timeline, a track's clip).</summary>
    [Serializable]
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>Infinite unless the asset knows better, as in Unity.</summary>
        public virtual double duration => double.PositiveInfinity;

        /// <summary>The outputs a director binds objects to.</summary>
        public virtual IEnumerable<PlayableBinding> outputs
        {
            get { yield break; }
        }
    }

    /// <summary>One output of a PlayableAsset: the key (e.g. a track) a director binds an object to.</summary>
    public struct PlayableBinding
    {
        internal PlayableBinding(string streamName, Object sourceObject, Type outputTargetType)
        {
            this.streamName = streamName;
            this.sourceObject = sourceObject;
            this.outputTargetType = outputTargetType;
        }

        public string streamName { get; set; }

        public Object sourceObject { get; set; }

        public Type outputTargetType { get; }
    }
}
