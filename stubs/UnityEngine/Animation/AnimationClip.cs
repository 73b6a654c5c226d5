// Stand-in for the Unity engine's UnityEngine.AnimationClip and WrapMode, written for this project
// from its callers in src/. A clip holds no curves: only the length and wrap mode that playback uses.
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationClip : Object
    {
        /// <summary>Length in seconds; the host sets it (Unity derives it from the clip's curves).</summary>
        public float length { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        internal override Object CloneAsset()
        {
            var copy = (AnimationClip)base.CloneAsset();
            copy.length = length;
            copy.wrapMode = wrapMode;
            return copy;
        }
    }
}
