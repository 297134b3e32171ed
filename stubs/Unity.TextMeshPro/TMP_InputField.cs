// Stand-in of TextMeshPro: TMP_InputField (text capped at characterLimit; onValueChanged when text changes through the setter;
// focus through ActivateInputField/DeactivateInputField or selection; the label (m_TextComponent) shows the text).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine = 0 }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        int m_AnchorPosition, m_FocusPosition;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused { get; private set; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }

        public int caretPosition { get => m_FocusPosition; set { selectionStringAnchorPosition = value; selectionStringFocusPosition = value; } }
        public int selectionStringAnchorPosition { get => m_AnchorPosition; set => m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionStringFocusPosition { get => m_FocusPosition; set => m_FocusPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        void SetText(string value, bool sendCallback)
        {
            value = (value ?? "").Replace("\0", "");
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_AnchorPosition = Mathf.Min(m_AnchorPosition, m_Text.Length);
            m_FocusPosition = Mathf.Min(m_FocusPosition, m_Text.Length);
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            ForceLabelUpdate();
        }

        /// <summary>The label shows the text.</summary>
        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        /// <summary>
        /// Focus is set at once here after only the active and interactable check; TextMeshPro also
        /// requires a text component and font, and focuses on the next update.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
        /// <summary>
        /// This only clears the flag. The clearSelection argument is ignored and onEndEdit is never
        /// sent, unlike TextMeshPro, which sends onEndEdit when a focused field deactivates.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }
    }
}
