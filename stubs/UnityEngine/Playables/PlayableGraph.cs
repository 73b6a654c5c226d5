// Stand-in for Unity's UnityEngine.Playables.PlayableGraph (and UnityEngine.IExposedPropertyTable),
// written for this project from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine
{
    /// <summary>What a graph resolves its references through; the PlayableDirector is one.</summary>
    public interface IExposedPropertyTable
    {
    }
}

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal readonly PlayableGraphData Data;

        internal PlayableGraph(PlayableGraphData data)
        {
            Data = data;
        }

        internal PlayableGraphData RequireData()
        {
            if (!IsValid()) throw new InvalidOperationException("The PlayableGraph is invalid. It has either been Destroyed or was never created.");
            return Data;
        }

        public bool IsValid() => Data != null && !Data.Destroyed;

        public IExposedPropertyTable GetResolver() => RequireData().Resolver;

        /// <summary>The playables that are no other playable's input, in creation order.</summary>
        public Playable GetRootPlayable(int index)
        {
            PlayableGraphData data = RequireData();
            List<PlayableNode> roots = data.Nodes.Where(n => !data.Nodes.Any(o => o.Inputs.Contains(n))).ToList();
            if (index < 0 || index >= roots.Count) throw new IndexOutOfRangeException($"Root playable index {index} is out of range.");
            return new Playable(roots[index]);
        }
    }

    /// <summary>A graph's nodes, its resolver and, for a timeline, one output per track.</summary>
    internal sealed class PlayableGraphData
    {
        internal readonly IExposedPropertyTable Resolver;
        internal readonly List<PlayableNode> Nodes = new List<PlayableNode>();
        internal readonly List<TimelineOutput> Outputs = new List<TimelineOutput>();
        internal bool Destroyed;
        internal bool Started;

        internal PlayableGraphData(IExposedPropertyTable resolver)
        {
            Resolver = resolver;
        }

        internal PlayableNode AddNode(PlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode(this, behaviour, inputCount);
            Nodes.Add(node);
            return node;
        }

        internal static void Connect(PlayableNode source, PlayableNode destination, int port)
        {
            destination.SetInputCount(port + 1);
            destination.Inputs[port] = source;
        }

        /// <summary>Runs a behaviour callback; like Unity, an exception is logged and play goes on.</summary>
        internal static void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
