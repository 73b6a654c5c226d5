// Stand-in for Unity's UnityEngine.Playables.PlayableDirector, written for this project from its
// callers in src/. It builds and evaluates its asset's graph for real (see TimelineOutput).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3,
    }

    /// <summary>
    /// Plays a PlayableAsset (a TimelineAsset) on a graph: evaluates it on Evaluate, on Play and,
    /// while playing outside Manual mode, once a frame before Update. At the end of its duration it
    /// stops (Unity's wrap mode None): graph torn down, time back to 0, state Paused.
    /// </summary>
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private static readonly List<PlayableDirector> Playing = new List<PlayableDirector>();
        private static bool _hooked;

        /// <summary>
        /// Unlike Unity's director, this stub has no playOnAwake, initialTime or extrapolationMode,
        /// and no played, paused or stopped events. Nothing plays until Play is called, and nothing
        /// is raised on play, pause or stop.
        /// </summary>
        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private DirectorUpdateMode m_TimeUpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private List<Object> m_BindingKeys = new List<Object>();
        [SerializeField] private List<Object> m_BindingValues = new List<Object>();

        private PlayableGraphData _graph;
        private PlayableNode _root;
        private double _time;
        private double _lastEvaluatedTime;
        private double _notifiedTime;
        private PlayState _state = PlayState.Paused;

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set
            {
                if (ReferenceEquals(m_PlayableAsset, value)) return;
                DestroyGraph();
                m_PlayableAsset = value;
            }
        }

        public DirectorUpdateMode timeUpdateMode
        {
            get => m_TimeUpdateMode;
            set => m_TimeUpdateMode = value;
        }

        public PlayState state => _state;

        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

        /// <summary>The root playable's time while there is a graph.</summary>
        public double time
        {
            get => _root != null ? _root.Time : _time;
            set
            {
                _time = value;
                if (_root != null) _root.Time = value;
            }
        }

        public PlayableGraph playableGraph => new PlayableGraph(_graph);

        public void SetGenericBinding(Object key, Object value)
        {
            int index = m_BindingKeys.FindIndex(k => ReferenceEquals(k, key));
            if (index >= 0)
            {
                m_BindingValues[index] = value;
                return;
            }
            m_BindingKeys.Add(key);
            m_BindingValues.Add(value);
        }

        public Object GetGenericBinding(Object key)
        {
            int index = m_BindingKeys.FindIndex(k => ReferenceEquals(k, key));
            return index >= 0 ? m_BindingValues[index] : null;
        }

        public void RebuildGraph()
        {
            DestroyGraph();
            BuildGraph();
        }

        public void Play()
        {
            if (m_PlayableAsset == null) return;
            if (_graph == null) BuildGraph();
            _state = PlayState.Playing;
            if (!Playing.Contains(this)) Playing.Add(this);
            HookFrameLoop();
            EvaluateGraph(0f, true, false);
        }

        public void Pause()
        {
            if (_state != PlayState.Playing) return;
            _state = PlayState.Paused;
            Playing.Remove(this);
            if (_graph != null) SyncPlayStates(new FrameData(0f, 1f));
        }

        /// <summary>Stops playing, tears the graph down and puts the time back to 0.</summary>
        public void Stop()
        {
            _state = PlayState.Paused;
            Playing.Remove(this);
            DestroyGraph();
            _time = 0d;
        }

        public void Evaluate()
        {
            if (m_PlayableAsset == null) return;
            if (_graph == null) BuildGraph();
            EvaluateGraph(0f, false, false);
        }

        internal override void OnDestroyed()
        {
            Stop();
            base.OnDestroyed();
        }

        private void BuildGraph()
        {
            if (m_PlayableAsset == null) return;
            _graph = new PlayableGraphData(this);
            Playable root = m_PlayableAsset.CreatePlayable(new PlayableGraph(_graph), gameObject);
            _root = root.Node ?? _graph.AddNode(null, 0);
            // Playables are made at time 0 and then moved to the director's time, so the first
            // evaluation reports 0 as the previous time.
            _root.Time = _time;
            _root.PreviousTime = 0d;
            _lastEvaluatedTime = 0d;
        }

        private void DestroyGraph()
        {
            PlayableGraphData graph = _graph;
            if (graph == null) return;
            _time = _root.Time;
            SyncPlayStates(new FrameData(0f, 1f), true);
            if (graph.Started)
                foreach (PlayableNode node in graph.Nodes.ToList())
                    if (node.Behaviour != null) PlayableGraphData.Call(() => node.Behaviour.OnGraphStop(new Playable(node)));
            foreach (PlayableNode node in graph.Nodes.ToList())
                if (node.Behaviour != null) PlayableGraphData.Call(() => node.Behaviour.OnPlayableDestroy(new Playable(node)));
            graph.Destroyed = true;
            if (_graph == graph)
            {
                _graph = null;
                _root = null;
            }
        }

        /// <summary>OnBehaviourPlay/OnBehaviourPause as each playable starts or stops playing.</summary>
        private void SyncPlayStates(FrameData frame, bool stopping = false)
        {
            foreach (PlayableNode node in _graph.Nodes.ToList())
            {
                bool playing = !stopping && _state == PlayState.Playing && node.State == PlayState.Playing;
                if (playing == node.PlayNotified) continue;
                node.PlayNotified = playing;
                if (node.Behaviour == null) continue;
                if (playing) PlayableGraphData.Call(() => node.Behaviour.OnBehaviourPlay(new Playable(node), frame));
                else PlayableGraphData.Call(() => node.Behaviour.OnBehaviourPause(new Playable(node), frame));
            }
        }

        private void EvaluateGraph(float deltaTime, bool playback, bool atEnd)
        {
            PlayableGraphData graph = _graph;
            if (graph == null) return;
            var frame = new FrameData(deltaTime, 1f);
            if (!graph.Started)
            {
                graph.Started = true;
                _notifiedTime = _root.Time;
                foreach (PlayableNode node in graph.Nodes.ToList())
                    if (node.Behaviour != null) PlayableGraphData.Call(() => node.Behaviour.OnGraphStart(new Playable(node)));
                if (graph.Destroyed) return;
            }

            double now = _root.Time;
            double before = _lastEvaluatedTime;
            _root.PreviousTime = before;
            _lastEvaluatedTime = now;

            foreach (TimelineOutput output in graph.Outputs) output.SetTime(now, before, duration);
            SyncPlayStates(frame);
            foreach (TimelineOutput output in graph.Outputs.ToList())
            {
                if (graph.Destroyed) return;
                output.Process(frame, GetGenericBinding(output.Track));
            }
            // Markers are sent only while playing forward, from where the last evaluation left off.
            double from = _notifiedTime;
            _notifiedTime = now;
            if (playback && now > from && !graph.Destroyed)
                foreach (TimelineOutput output in graph.Outputs.ToList())
                    output.Notify(from, now, atEnd, GetGenericBinding(output.Track));
        }

        /// <summary>One frame of game time: advance by the root's speed, stop after the duration.</summary>
        private void Tick()
        {
            if (_graph == null || _state != PlayState.Playing || destroyed || !isActiveAndEnabled) return;
            float deltaTime;
            switch (m_TimeUpdateMode)
            {
                case DirectorUpdateMode.Manual:
                    return;
                case DirectorUpdateMode.GameTime:
                    deltaTime = Time.deltaTime;
                    break;
                // DSPClock falls through to this branch as well, so it runs on unscaled frame
                // time. Unity drives that mode from the audio DSP clock instead.
                default:
                    deltaTime = Time.unscaledDeltaTime;
                    break;
            }
            _root.Time += deltaTime * _root.Speed;
            double end = duration;
            // Reaching the end always stops the director here, whatever Unity's extrapolationMode
            // (Hold, Loop or None) would choose, so there is no holding on the last frame and no
            // looping. For example, with duration 5 and time 4.99, a 0.02 step clamps the time to
            // 5, evaluates once with atEnd set, and then Stop puts the time back to 0.
            if (_root.Time >= end)
            {
                _root.Time = end;
                EvaluateGraph(deltaTime, true, true);
                Stop();
                return;
            }
            EvaluateGraph(deltaTime, true, false);
        }

        private static void HookFrameLoop()
        {
            if (_hooked) return;
            _hooked = true;
            Host.BeforeUpdate += () =>
            {
                foreach (PlayableDirector director in Playing.ToList())
                {
                    if (director.destroyed)
                    {
                        Playing.Remove(director);
                        continue;
                    }
                    director.Tick();
                }
            };
            Host.ResetHooks += () => Playing.Clear();
        }
    }
}
