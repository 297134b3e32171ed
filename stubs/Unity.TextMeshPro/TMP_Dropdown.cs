// Stand-in of TextMeshPro: TMP_Dropdown (the dropdown body of the UI stand-in, with a TMP caption).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownBase<TMP_Dropdown.OptionData>
    {
        [Serializable] public class OptionData : DropdownOptionData { }

        [SerializeField] TMP_Text m_CaptionText;

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

        protected override void ShowCaption(string text) { if (m_CaptionText != null) m_CaptionText.text = text; }
    }
}
