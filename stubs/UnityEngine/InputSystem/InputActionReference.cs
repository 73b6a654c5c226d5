// Stand-in for Unity's Input System package (InputActionReference), written for this project from
// its callers in src/.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference._action = action;
            return reference;
        }
    }
}
