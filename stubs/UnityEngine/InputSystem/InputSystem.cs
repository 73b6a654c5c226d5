// Stand-in for Unity's Input System package (UnityEngine.InputSystem.InputSystem), written for this
// project from its callers in src/. Input the host raises is queued and applied at the start of the
// next frame, as device events are, followed by onAfterUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        private static readonly List<Action> Pending = new List<Action>();

        /// <summary>Raised once a frame, after the input the host raised for that frame was applied.</summary>
        public static event Action onAfterUpdate;

        static InputSystem()
        {
            Host.BeforeUpdate += RunUpdate;
            Host.ResetHooks += ResetState;
        }

        /// <summary>Runs the static constructor, so the frame hooks are in place.</summary>
        internal static void EnsureInitialized()
        {
        }

        /// <summary>Queues a piece of input to be applied at the next input update.</summary>
        internal static void Queue(Action apply)
        {
            Pending.Add(apply);
        }

        /// <summary>Calls each handler, logging an exception instead of letting it escape, as Unity does.</summary>
        internal static void InvokeSafe<T>(Action<T> handlers, T argument)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    ((Action<T>)handler)(argument);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunUpdate()
        {
            var batch = new List<Action>(Pending);
            Pending.Clear();
            foreach (Action apply in batch)
            {
                apply();
            }

            Action handlers = onAfterUpdate;
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    ((Action)handler)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void ResetState()
        {
            Pending.Clear();
            onAfterUpdate = null;
            Mouse.current = new Mouse();
        }
    }
}
