// Stand-in for TextMeshPro's TMP_InputField and TMP_Dropdown (values and events work; nothing draws) (TextMeshPro can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable
    {
        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        private int m_Caret;
        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_Caret = Mathf.Min(m_Caret, value.Length);
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }

        /// <summary>
        /// Focus is set at once and without conditions here. TextMeshPro's field ignores the call
        /// when it is inactive or not interactable, and it only becomes focused at its next
        /// LateUpdate.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }

    public partial class TMP_Dropdown : Selectable
    {
        [Serializable]
        public partial class OptionData
        {
            public string text;
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        // As TMP: ignored while there are no options; clamped to them; raises onValueChanged.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> newOptions) => options.AddRange(newOptions);
    }
}
