// Stand-in of Unity's UI package: Dropdown, and what it shares with TextMeshPro's TMP_Dropdown (options, value clamped
// to them; onValueChanged when value changes through the setter, not through SetValueWithoutNotify; the caption shows the option).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Stand-in only: the option data both dropdowns share (each declares its own OptionData on it).</summary>
    [Serializable]
    public class DropdownOptionData
    {
        [SerializeField] string m_Text;

        public string text { get => m_Text; set => m_Text = value; }
    }

    /// <summary>Stand-in only: the body both dropdowns share; the caption's text component differs.</summary>
    public abstract class DropdownBase<TOptionData> : Selectable where TOptionData : DropdownOptionData, new()
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<TOptionData> m_Options = new List<TOptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<TOptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected abstract void ShowCaption(string text);

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            ShowCaption(data != null && data.text != null ? data.text : "");
        }

        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new TOptionData { text = o }); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
    }

    public class Dropdown : DropdownBase<Dropdown.OptionData>
    {
        [Serializable] public class OptionData : DropdownOptionData { }

        [SerializeField] Text m_CaptionText;

        protected override void ShowCaption(string text) { if (m_CaptionText != null) m_CaptionText.text = text; }
    }
}
