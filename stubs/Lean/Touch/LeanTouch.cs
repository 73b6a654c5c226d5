// Stand-in for Lean Touch (Lean.Touch.LeanTouch), written for this project from its callers in src/.
// No touch screen is read: the host raises a gesture with the fingers it made.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanTouch : MonoBehaviour
    {
        private const float DefaultTapThreshold = 0.2f;

        static LeanTouch()
        {
            Host.ResetHooks += () =>
            {
                OnGesture = null;
                CurrentTapThreshold = DefaultTapThreshold;
            };
        }

        /// <summary>Raised each frame a gesture is in progress, with the fingers taking part.</summary>
        public static event Action<List<LeanFinger>> OnGesture;

        /// <summary>Seconds a finger may be down and still count as a tap; the host may change it.</summary>
        public static float CurrentTapThreshold { get; set; } = DefaultTapThreshold;

        /// <summary>Host: raises OnGesture with the given fingers.</summary>
        public static void RaiseGesture(List<LeanFinger> fingers)
        {
            OnGesture?.Invoke(fingers);
        }
    }
}
