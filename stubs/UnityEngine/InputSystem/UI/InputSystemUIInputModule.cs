// Stand-in for Unity's Input System package (UnityEngine.InputSystem.UI.InputSystemUIInputModule),
// written for this project from its callers in src/. It holds the submit and cancel actions the game
// listens to and enables them while enabled; it does not drive UI navigation from them.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] private InputActionReference m_SubmitAction;
        [SerializeField] private InputActionReference m_CancelAction;
        private bool _actionsEnabled;

        public InputActionReference submit
        {
            get => m_SubmitAction;
            set => Swap(ref m_SubmitAction, value);
        }

        public InputActionReference cancel
        {
            get => m_CancelAction;
            set => Swap(ref m_CancelAction, value);
        }

        /// <summary>Gives the module its own "Submit" and "Cancel" actions, as the editor does on adding it.</summary>
        public void AssignDefaultActions()
        {
            submit = InputActionReference.Create(new InputAction("Submit"));
            cancel = InputActionReference.Create(new InputAction("Cancel"));
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_SubmitAction == null && m_CancelAction == null)
            {
                AssignDefaultActions();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _actionsEnabled = true;
            m_SubmitAction?.action?.Enable();
            m_CancelAction?.action?.Enable();
        }

        protected override void OnDisable()
        {
            _actionsEnabled = false;
            m_SubmitAction?.action?.Disable();
            m_CancelAction?.action?.Disable();
            base.OnDisable();
        }

        private void Swap(ref InputActionReference field, InputActionReference value)
        {
            if (_actionsEnabled)
            {
                field?.action?.Disable();
                value?.action?.Enable();
            }
            field = value;
        }
    }
}
