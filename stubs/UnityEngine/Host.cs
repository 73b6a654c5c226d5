// Stand-in for the Unity engine's player loop: the frame loop that a host (the example or a test)
// drives, with Time, Debug and Application. Written for this project from its callers in src/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine: run frames, reset the world between runs.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Object> Assets = new List<Object>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float at)> PendingDestroys = new List<(Object, float)>();
        private static FrameContext Context = new FrameContext();
        private static float _fixedAccumulator;

        /// <summary>Errors and exceptions the game logged, for a host to read back.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Raised at the start of each frame, before Update (input devices update here).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Raised after LateUpdate, where a frame would be rendered.</summary>
        public static event Action Render;

        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
        }

        private sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            private readonly SemaphoreSlim _posted = new SemaphoreSlim(0);
            private int _running;

            public override void Post(SendOrPostCallback d, object state)
            {
                Queue.Enqueue((d, state));
                _posted.Release();
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref _running);
            public override void OperationCompleted() => Interlocked.Decrement(ref _running);

            /// <summary>
            /// While an `async void` method awaits with nothing posted yet (a real-time delay), waits
            /// for its continuation, so the frame count a wait takes never depends on the clock.
            /// </summary>
            internal void AwaitRunning()
            {
                while (Volatile.Read(ref _running) > 0 && Queue.IsEmpty && _posted.Wait(10000)) { }
            }
        }

        /// <summary>Makes this thread the game's main thread, so `async` continuations run on frames.</summary>
        private static void UseThisThread() => SynchronizationContext.SetSynchronizationContext(Context);

        /// <summary>Destroys every object and clears all engine state (a new play session).</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObjects.Where(g => g.transform.parent == null).ToList())
                go.DestroyNow();
            GameObjects.Clear();
            Assets.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroys.Clear();
            Errors.Clear();
            // Continuations awaited in the old session post to the old context and never run.
            Context = new FrameContext();
            UseThisThread();
            Time.ResetClock();
            _fixedAccumulator = 0f;
            ResetHooks?.Invoke();
        }

        /// <summary>Lets other parts of the stand-in clear their own state on Reset.</summary>
        internal static event Action ResetHooks;

        /// <summary>
        /// Turns a GameObject the host built (inactive, so no messages were sent) into a prefab asset:
        /// out of the scene, active, and only its copies made by Instantiate live in the scene.
        /// </summary>
        public static T MakePrefab<T>(T root) where T : Component
        {
            foreach (GameObject go in root.gameObject.Subtree()) GameObjects.Remove(go);
            root.gameObject.activeSelfRaw = true;
            return root;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
            => Invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.time + delay, Repeat = repeat });

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (PendingDestroys.Any(p => ReferenceEquals(p.obj, obj) && p.at <= Time.time + delay)) return;
            PendingDestroys.Add((obj, Time.time + delay));
        }

        /// <summary>Runs one frame of the given length in seconds (unscaled).</summary>
        public static void Step(float deltaSeconds = 1f / 60f)
        {
            UseThisThread();
            Context.AwaitRunning();
            Time.Advance(deltaSeconds);

            RunStarts();

            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                ForEachActive(b => Messages.Call(b, "FixedUpdate"));
                ResumeCoroutines(Coroutine.Phase.FixedUpdate);
            }

            BeforeUpdate?.Invoke();
            ForEachActive(b => Messages.Call(b, "Update"));

            RunInvokes();
            ResumeCoroutines(Coroutine.Phase.Update);
            PumpAsync();
            RunStarts();

            ForEachActive(b => Messages.Call(b, "LateUpdate"));
            Render?.Invoke();

            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys();
        }

        /// <summary>Runs frames.</summary>
        public static void Run(int frames, float deltaSeconds = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaSeconds);
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void RunFor(float seconds, float deltaSeconds = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds - deltaSeconds * 0.5f;
            while (Time.unscaledTime < end) Step(deltaSeconds);
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames. Returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 2000, float deltaSeconds = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(deltaSeconds);
            }
            return condition();
        }

        /// <summary>What the editor does when it draws the scene view: OnDrawGizmos on each enabled behaviour of an active object (Gizmos records the calls).</summary>
        public static void DrawGizmos()
        {
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (!b.destroyed && b.isEnabledNow) Messages.Call(b, "OnDrawGizmos");
        }

        private static void ForEachActive(Action<MonoBehaviour> message)
        {
            foreach (MonoBehaviour b in Behaviours.ToList())
            {
                if (b.destroyed || !b.isEnabledNow) continue;
                if (!b.started) b.RunStart();
                if (!b.destroyed && b.isEnabledNow) message(b);
            }
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in Behaviours.ToList())
                {
                    if (b.started || b.destroyed || !b.isEnabledNow) continue;
                    any = true;
                    b.RunStart();
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in Invokes.ToList())
            {
                if (!Invokes.Contains(entry) || entry.At > Time.time) continue;
                if (entry.Owner.destroyed)
                {
                    Invokes.Remove(entry);
                    continue;
                }
                if (entry.Repeat > 0f) entry.At += entry.Repeat;
                else Invokes.Remove(entry);
                if (!entry.Owner.gameObject.activeInHierarchy && entry.Repeat > 0f) continue;
                Messages.Call(entry.Owner, entry.Method, null, true);
            }
        }

        private static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine c in Coroutines.ToList())
                if (c.Ready(phase)) c.Step();
        }

        private static void PumpAsync()
        {
            int count = Context.Queue.Count;
            for (int i = 0; i < count && Context.Queue.TryDequeue(out var work); i++)
            {
                try
                {
                    work.Item1(work.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunDestroys()
        {
            foreach (var pending in PendingDestroys.Where(p => p.at <= Time.time).ToList())
            {
                PendingDestroys.Remove(pending);
                if (!pending.obj.destroyed) pending.obj.DestroyNow();
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static float levelLoadTime;

        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
            unscaledTime += unscaled;
            realtimeSinceStartup += unscaled;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                Host.Errors.Add(message?.ToString());
            if (type != LogType.Log || Environment.GetEnvironmentVariable("UNITY_LOG") == "1")
                Console.Error.WriteLine($"[{type}] {message}");
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }
}
