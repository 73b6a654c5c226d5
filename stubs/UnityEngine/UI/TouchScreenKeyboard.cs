// Stand-in for the Unity engine's UnityEngine.TouchScreenKeyboard, written for this project from its
// callers in src/ (the input-field forms). There is no on-screen keyboard: it is not supported and its
// area is empty unless a host sets it.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible,
            Done,
            Canceled,
            LostFocus
        }

        public static bool isSupported { get; set; }

        public static Rect area { get; set; }
    }
}
