// Stand-in for Unity's Input System package (InputActionAsset), written for this project from its
// callers in src/. A host builds one in code with ScriptableObject.CreateInstance and AddAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        private bool _enabled;

        /// <summary>Raised for every phase of every action in the asset (PlayerInput relays it).</summary>
        internal event Action<InputAction.CallbackContext> Triggered;

        /// <summary>
        /// Finds an action by name, ignoring case; "Map/Action" matches on the part after the slash.
        /// Returns null when there is none, or throws if asked to.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
            {
                throw new ArgumentNullException(nameof(actionNameOrId));
            }
            string name = actionNameOrId;
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            foreach (InputAction action in _actions)
            {
                if (string.Equals(action.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{this.name}'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            _enabled = true;
            foreach (InputAction action in _actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            _enabled = false;
            foreach (InputAction action in _actions)
            {
                action.Disable();
            }
        }

        /// <summary>Host: adds an action by name (enabled with the asset, e.g. by a PlayerInput) and returns it.</summary>
        public InputAction AddAction(string name)
        {
            var action = new InputAction(name) { asset = this };
            _actions.Add(action);
            if (_enabled)
            {
                action.Enable();
            }
            return action;
        }

        internal void RaiseTriggered(InputAction.CallbackContext context)
        {
            InputSystem.InvokeSafe(Triggered, context);
        }
    }
}
