// Stand-in for the Unity engine's legacy UnityEngine.Animation and AnimationState, written for this
// project from its callers in src/. Nothing is sampled onto transforms: each state keeps its time,
// which advances with game time while it plays, and a non-looping state stops after its length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private static readonly List<Animation> Running = new List<Animation>();

        [SerializeField] private AnimationClip _clip;
        [SerializeField] private List<AnimationClip> _clips = new List<AnimationClip>();
        [SerializeField] private List<string> _clipNames = new List<string>();
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        static Animation()
        {
            Host.Render += Tick;
            Host.ResetHooks += () => Running.Clear();
        }

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        /// <summary>Adds a clip under a state name (the host's way to give a component its clips).</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            _clips.Add(clip);
            _clipNames.Add(newName);
            _states.Remove(newName);
        }

        /// <summary>The state of a clip by name; the default clip always has one.</summary>
        public AnimationState this[string name] => GetState(name);

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in _states.Values)
                    if (state.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name) => _states.TryGetValue(name, out AnimationState state) && state.enabled;

        public bool Play() => _clip != null && Play(_clip.name);

        /// <summary>Plays a state from its current time and stops the others.</summary>
        public bool Play(string animation)
        {
            AnimationState target = GetState(animation);
            if (target == null)
            {
                Debug.LogWarning($"The AnimationClip '{animation}' used by the Animation component '{name}' could not be found.");
                return false;
            }
            foreach (AnimationState state in _states.Values)
                if (state != target) state.StopNow();
            target.enabled = true;
            target.weight = 1f;
            return true;
        }

        /// <summary>Stops all states and rewinds them.</summary>
        public void Stop()
        {
            foreach (AnimationState state in _states.Values) state.StopNow();
        }

        private AnimationState GetState(string name)
        {
            if (name == null) return null;
            if (_states.TryGetValue(name, out AnimationState state)) return state;
            AnimationClip found = null;
            for (int i = 0; i < _clips.Count && found == null; i++)
                if (_clipNames[i] == name) found = _clips[i];
            if (found == null && _clip != null && _clip.name == name) found = _clip;
            if (found == null) return null;
            state = new AnimationState(name, found);
            _states[name] = state;
            return state;
        }

        internal override void OnEnabled() => Running.Add(this);

        internal override void OnDisabled() => Running.Remove(this);

        private static void Tick()
        {
            foreach (Animation animation in Running.ToArray())
            {
                if (animation.destroyed) continue;
                foreach (AnimationState state in animation._states.Values)
                    if (state.enabled) state.Advance(Time.deltaTime);
            }
        }
    }

    public class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public string name { get; set; }

        public AnimationClip clip { get; }

        public bool enabled { get; set; }

        public float weight { get; set; }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length => clip.length;

        public float normalizedTime
        {
            get => length > 0f ? time / length : 0f;
            set => time = value * length;
        }

        internal void StopNow()
        {
            enabled = false;
            time = 0f;
        }

        /// <summary>Moves time on; a Once/Clamp/Default state stops and rewinds when it passes an end.</summary>
        internal void Advance(float deltaTime)
        {
            time += deltaTime * speed;
            if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return;
            if ((speed > 0f && time >= length) || (speed < 0f && time <= 0f)) StopNow();
        }
    }
}
