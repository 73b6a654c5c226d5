// Stand-in for the Unity engine's UnityEngine.Animator, written for this project from its callers in src/.
// Records parameters so they read back (by name or hash); no state machine runs: there is one
// current state whose time advances with game time while the Animator is active and enabled.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private const float StateLength = 1f;
        private static readonly List<Animator> Running = new List<Animator>();

        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private string _stateName = "";
        private float _stateTime;

        static Animator()
        {
            Host.Render += Tick;
            Host.ResetHooks += () => Running.Clear();
        }

        /// <summary>A stable id for a parameter or state name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float value) ? value : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => _ints.TryGetValue(id, out int value) ? value : 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;

        /// <summary>Reads a bool parameter, or whether a trigger is set (triggers are never consumed here).</summary>
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool value) && value;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _bools[id] = false;

        /// <summary>Enters a state at the given normalized time (from 0 when left out and the state changes).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            bool changed = stateName != _stateName;
            _stateName = stateName ?? "";
            if (!float.IsNegativeInfinity(normalizedTime)) _stateTime = normalizedTime * StateLength;
            else if (changed) _stateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo(_stateTime / StateLength);

        internal override void OnEnabled() => Running.Add(this);

        internal override void OnDisabled() => Running.Remove(this);

        private static void Tick()
        {
            foreach (Animator animator in Running.ToArray())
                if (!animator.destroyed) animator._stateTime += Time.deltaTime;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly float _normalizedTime;

        internal AnimatorStateInfo(float normalizedTime)
        {
            _normalizedTime = normalizedTime;
        }

        /// <summary>Time in the state in loops of its length: the integer part counts loops.</summary>
        public float normalizedTime => _normalizedTime;
    }
}
