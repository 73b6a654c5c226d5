// Stand-in for Unity UI's UnityEngine.UI.Button, written for this project from its callers in src/.
// A host clicks a button with OnSubmit (only while active and interactable) or onClick.Invoke().
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        /// <summary>A submit or click: invokes onClick when the button is active and interactable.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            _onClick.Invoke();
        }
    }
}
