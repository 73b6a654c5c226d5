// Stand-in for the Unity engine's UnityEngine.RectOffset (layout padding), written for this project from
// its callers in src/.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int _left;
        [SerializeField] private int _right;
        [SerializeField] private int _top;
        [SerializeField] private int _bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            _left = left;
            _right = right;
            _top = top;
            _bottom = bottom;
        }

        public int left { get => _left; set => _left = value; }
        public int right { get => _right; set => _right = value; }
        public int top { get => _top; set => _top = value; }
        public int bottom { get => _bottom; set => _bottom = value; }
        /// <summary>
        /// Unity's RectOffset also has vertical (top plus bottom); this stub offers only
        /// horizontal.
        /// </summary>
        public int horizontal => _left + _right;
    }
}
