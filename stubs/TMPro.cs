// Stand-in for TextMeshPro (TMPro): TMP_Text and TextMeshProUGUI hold their text, TMP_InputField
// its text and TMP_Dropdown its options and a value kept inside them, as Unity's do.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();


        /// <summary>A new value is clamped into the options; with no options it is ignored.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                // No caption is refreshed here, unlike TMP's dropdown, which shows the option at
                // the new value.
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (var s in optionList) m_Options.Add(new OptionData(s));
        }
    }
}
