// Stand-in for TextMesh Pro's TMPro.TMP_Dropdown, written for this project from its callers in src/.
// The list is not drawn; options, the clamped value and its change event are real.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text = "";

            public OptionData() { }

            public OptionData(string text) => _text = text;

            public string text
            {
                get => _text;
                set => _text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform _template;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        /// <summary>The hidden list shown when the dropdown opens.</summary>
        public RectTransform template
        {
            get => _template;
            set => _template = value;
        }

        public List<OptionData> options
        {
            get => _options;
            set => _options = value;
        }

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        /// <summary>Clamped to the options; ignored while there are none. Raises onValueChanged on change.</summary>
        public int value
        {
            get => _value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int input, bool sendCallback)
        {
            if (input == _value || _options.Count == 0) return;
            _value = Mathf.Clamp(input, 0, _options.Count - 1);
            if (sendCallback) _onValueChanged.Invoke(_value);
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string option in optionList) _options.Add(new OptionData(option));
        }

        public void AddOptions(List<OptionData> optionList) => _options.AddRange(optionList);

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
        }
    }
}
