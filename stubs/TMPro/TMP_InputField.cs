// Stand-in for TextMesh Pro's TMPro.TMP_InputField, written for this project from its callers in src/.
// No keyboard is read: a host types by setting text (raising onValueChanged when it changes) and submits
// with OnSubmit. Selecting the field raises onSelect and starts editing (shouldActivateOnSelect);
// deselecting ends editing (onEndEdit) and raises onDeselect.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [Serializable]
        public class TouchScreenKeyboardEvent : UnityEvent<TouchScreenKeyboard.Status> { }

        [SerializeField] private string _text = "";
        [SerializeField] private bool _shouldActivateOnSelect = true;
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent _onEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent _onSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent _onSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent _onDeselect = new SelectionEvent();
        [SerializeField] private TouchScreenKeyboardEvent _onTouchScreenKeyboardStatusChanged = new TouchScreenKeyboardEvent();

        private bool _isFocused;
        private int _caretPosition;

        public OnChangeEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }
        public SubmitEvent onEndEdit { get => _onEndEdit; set => _onEndEdit = value; }
        public SubmitEvent onSubmit { get => _onSubmit; set => _onSubmit = value; }
        public SelectionEvent onSelect { get => _onSelect; set => _onSelect = value; }
        public SelectionEvent onDeselect { get => _onDeselect; set => _onDeselect = value; }

        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged
        {
            get => _onTouchScreenKeyboardStatusChanged;
            set => _onTouchScreenKeyboardStatusChanged = value;
        }

        /// <summary>Whether selecting the field starts editing (true by default, as in TMP).</summary>
        public bool shouldActivateOnSelect
        {
            get => _shouldActivateOnSelect;
            set => _shouldActivateOnSelect = value;
        }

        /// <summary>Raises onValueChanged when the text changes.</summary>
        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (_text == value) return;
            _text = value;
            _caretPosition = Mathf.Clamp(_caretPosition, 0, _text.Length);
            if (sendCallback) _onValueChanged.Invoke(_text);
        }

        /// <summary>Starts editing (focus), as a click or submit on the field does.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            _isFocused = true;
        }

        /// <summary>Ends editing; raises onEndEdit if the field was being edited.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!_isFocused) return;
            _isFocused = false;
            _onEndEdit.Invoke(_text);
        }

        public void MoveTextEnd(bool shift) => _caretPosition = _text.Length;

        /// <summary>The submit button while the field is selected: raises onSubmit, and starts editing.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!_isFocused) _isFocused = true;
            _onSubmit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _onSelect.Invoke(_text);
            if (_shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            _onDeselect.Invoke(_text);
        }

        protected override void OnDisable()
        {
            _isFocused = false;
            base.OnDisable();
        }
    }
}
