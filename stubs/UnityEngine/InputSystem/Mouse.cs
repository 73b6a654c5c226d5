// Stand-in for Unity's Input System package (Mouse), written for this project from its callers in
// src/. The host sets the position and presses the left button; WarpCursorPosition moves the position.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        static Mouse()
        {
            current = new Mouse();
            InputSystem.EnsureInitialized();
        }

        /// <summary>The mouse in use (one exists by default); a host may set null for no mouse.</summary>
        public static Mouse current { get; set; }

        public Vector2Control position { get; } = new Vector2Control();

        public ButtonControl leftButton { get; } = new ButtonControl();

        public void WarpCursorPosition(Vector2 position)
        {
            this.position.Set(position);
        }
    }
}
