// Stand-in for the Unity engine's coroutines and yield instructions (UnityEngine.Coroutine,
// WaitForSeconds, WaitUntil, ...), written for this project from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            // Time.realtimeSinceStartup in this stub moves only as the host steps frames, by each
            // frame's unscaled length, so this wait ends after that much stepped time, unlike
            // Unity, where it follows the wall clock.
            _until = Time.realtimeSinceStartup + time;
        }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => _predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, EndOfFrame, FixedUpdate }

        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeAt;
        internal Phase phase = Phase.Update;
        internal string methodName;
        internal bool done;
        internal readonly IEnumerator Root;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Root = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            _owner.coroutines.Remove(this);
            Host.Coroutines.Remove(this);
        }

        /// <summary>True when this coroutine may resume in the given phase of the frame.</summary>
        internal bool Ready(Phase now)
        {
            if (done || now != phase) return false;
            switch (_waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= _resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case IEnumerator custom: return !custom.MoveNext();
                default: return true;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        internal void Step()
        {
            _waitingOn = null;
            phase = Phase.Update;
            while (!done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    Debug.LogException(e);
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case WaitForSeconds wait:
                        _resumeAt = Time.time + wait.seconds;
                        _waitingOn = wait;
                        return;
                    case WaitForEndOfFrame _:
                        phase = Phase.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        phase = Phase.FixedUpdate;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) return;
                        _waitingOn = custom;
                        return;
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    default:
                        _waitingOn = current;
                        return;
                }
            }
        }
    }

    /// <summary>Finds and calls a script's message method by name, private and inherited ones included.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.GetParameters().Length > 1 || m.IsGenericMethodDefinition) continue;
                    if (found == null || m.GetParameters().Length == 0) found = m;
                }
                if (found != null) break;
            }
            Cache[(type, name)] = found;
            return found;
        }

        /// <summary>Calls the method; returns its result. Exceptions are logged as Unity logs them.</summary>
        internal static object Call(MonoBehaviour target, string name, object arg = null, bool required = false)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                if (required) Debug.LogError($"Method {name} not found on {target.GetType().Name}");
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { arg };
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
