// Stand-in for Unity's Input System package (Vector2Control, ButtonControl), written for this
// project from its callers in src/. The host sets their state; it reads back at once.
namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        private Vector2 _value;

        public Vector2 ReadValue()
        {
            return _value;
        }

        /// <summary>Host: sets the control's value.</summary>
        public void Set(Vector2 value)
        {
            _value = value;
        }
    }

    public class ButtonControl
    {
        private bool _pressed;

        public bool isPressed => _pressed;

        /// <summary>Host: holds the button down.</summary>
        public void Press()
        {
            _pressed = true;
        }

        /// <summary>Host: lets the button go.</summary>
        public void Release()
        {
            _pressed = false;
        }
    }
}
