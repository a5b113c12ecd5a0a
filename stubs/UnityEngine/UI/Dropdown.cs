// Stand-in for Unity's UnityEngine.UI.Dropdown: option list, selected index and caption text.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Dropdown, no list opens: clicks, submit and cancel are not handled.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int input, bool notify)
        {
            if (m_Options.Count == 0)
            {
                return;
            }
            // Clamping comes before the equality check, so input that clamps to the current index
            // sends no callback; Unity compares the raw input first and invokes.
            int newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            RefreshShownValue();
            if (notify)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
            {
                return;
            }
            if (m_Options.Count > 0)
            {
                m_CaptionText.text = m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text;
            }
            else
            {
                m_CaptionText.text = string.Empty;
            }
        }
    }
}
