// Stand-in for Unity's Input System package (PlayerInput), written for this project from its callers
// in src/. The host picks the control scheme by setting currentControlScheme.
using System;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private InputSystemUIInputModule m_UIInputModule;
        private InputActionAsset _activeActions;
        private string _currentControlScheme;

        /// <summary>Raised for every started, performed and canceled of any action in the asset.</summary>
        public event Action<InputAction.CallbackContext> onActionTriggered;

        /// <summary>The actions, enabled while this component is enabled.</summary>
        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value)
                {
                    return;
                }
                bool active = isEnabledNow;
                if (active)
                {
                    Deactivate();
                }
                m_Actions = value;
                if (active)
                {
                    Activate();
                }
            }
        }

        /// <summary>The control scheme in use (e.g. "Gamepad"); set by the host.</summary>
        public string currentControlScheme
        {
            get => _currentControlScheme;
            set => _currentControlScheme = value;
        }

        public InputSystemUIInputModule uiInputModule
        {
            get => m_UIInputModule;
            set => m_UIInputModule = value;
        }

        private void OnEnable()
        {
            Activate();
        }

        private void OnDisable()
        {
            Deactivate();
        }

        private void Activate()
        {
            if (m_Actions == null)
            {
                return;
            }
            _activeActions = m_Actions;
            _activeActions.Triggered += Relay;
            _activeActions.Enable();
        }

        private void Deactivate()
        {
            if (_activeActions == null)
            {
                return;
            }
            _activeActions.Triggered -= Relay;
            _activeActions.Disable();
            _activeActions = null;
        }

        private void Relay(InputAction.CallbackContext context)
        {
            InputSystem.InvokeSafe(onActionTriggered, context);
        }
    }
}
