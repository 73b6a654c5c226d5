// Stand-in for Lean Touch (Lean.Touch.LeanFinger), written for this project from its callers in src/.
// The host fills in each finger's state.
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        /// <summary>True in the frame the finger was lifted.</summary>
        public bool Up;

        /// <summary>Seconds since the finger went down.</summary>
        public float Age;

        public Vector2 StartScreenPosition;

        public Vector2 ScreenPosition;
    }
}
