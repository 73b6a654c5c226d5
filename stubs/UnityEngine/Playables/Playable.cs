// Stand-in for Unity's UnityEngine.Playables playables (Playable, ScriptPlayable<T>, PlayState,
// FrameData), written for this project from its callers in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    /// <summary>What a behaviour is told about the frame being evaluated.</summary>
    public struct FrameData
    {
        internal FrameData(float deltaTime, float weight)
        {
            this.deltaTime = deltaTime;
            this.weight = weight;
        }

        public float deltaTime { get; }

        public float weight { get; }
    }

    /// <summary>One node of a graph: its behaviour, inputs with weights, local time and play state.</summary>
    internal sealed class PlayableNode
    {
        internal readonly PlayableGraphData Graph;
        internal readonly PlayableBehaviour Behaviour;
        internal readonly List<PlayableNode> Inputs = new List<PlayableNode>();
        internal readonly List<float> Weights = new List<float>();
        internal double Time;
        internal double PreviousTime;
        internal double Speed = 1d;
        internal double Duration = double.PositiveInfinity;
        internal PlayState State = PlayState.Playing;
        internal bool PlayNotified;

        internal PlayableNode(PlayableGraphData graph, PlayableBehaviour behaviour, int inputCount)
        {
            Graph = graph;
            Behaviour = behaviour;
            SetInputCount(inputCount);
        }

        internal void SetInputCount(int count)
        {
            while (Inputs.Count < count)
            {
                Inputs.Add(null);
                Weights.Add(0f);
            }
        }
    }

    public struct Playable
    {
        internal readonly PlayableNode Node;

        internal Playable(PlayableNode node)
        {
            Node = node;
        }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
            => new Playable(graph.RequireData().AddNode(null, inputCount));

        private PlayableNode Valid()
        {
            if (!IsValid()) throw new InvalidOperationException("The Playable is invalid. It has either been Disposed or was never created.");
            return Node;
        }

        public bool IsValid() => Node != null && !Node.Graph.Destroyed;

        public PlayableGraph GetGraph() => new PlayableGraph(Valid().Graph);

        public int GetInputCount() => Valid().Inputs.Count;

        public Playable GetInput(int inputPort)
        {
            PlayableNode node = Valid();
            return inputPort >= 0 && inputPort < node.Inputs.Count ? new Playable(node.Inputs[inputPort]) : Null;
        }

        public float GetInputWeight(int inputIndex)
        {
            PlayableNode node = Valid();
            return inputIndex >= 0 && inputIndex < node.Weights.Count ? node.Weights[inputIndex] : 0f;
        }

        public double GetTime() => Valid().Time;

        public double GetPreviousTime() => Valid().PreviousTime;

        public void SetSpeed(double value) => Valid().Speed = value;
    }

    /// <summary>A playable driven by a PlayableBehaviour of type T.</summary>
    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly PlayableNode _node;

        private ScriptPlayable(PlayableNode node)
        {
            _node = node;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
            => Make(graph, new T(), inputCount);

        /// <summary>The behaviour is a copy of the template's serialized fields, as Unity makes it.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            var behaviour = (T)Activator.CreateInstance(template != null ? template.GetType() : typeof(T));
            if (template != null) SerializedData.CopyFields(template, behaviour, new Dictionary<object, object>());
            return Make(graph, behaviour, inputCount);
        }

        private static ScriptPlayable<T> Make(PlayableGraph graph, T behaviour, int inputCount)
        {
            PlayableNode node = graph.RequireData().AddNode(behaviour, inputCount);
            PlayableGraphData.Call(() => behaviour.OnPlayableCreate(new Playable(node)));
            return new ScriptPlayable<T>(node);
        }

        public T GetBehaviour() => _node?.Behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable._node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.Node != null && !(playable.Node.Behaviour is T))
                throw new InvalidCastException($"Can't cast Playable to ScriptPlayable<{typeof(T).Name}>.");
            return new ScriptPlayable<T>(playable.Node);
        }
    }
}
