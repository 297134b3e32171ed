// Stand-in of Unity's UI package: Text (its metrics are a fixed-advance estimate: fontSize * 0.5 per character, fontSize * 1.2 per line).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get => m_Text; set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public virtual float preferredWidth => TextMetrics.Width(m_Text, m_FontSize);
        public virtual float preferredHeight => TextMetrics.Height(m_Text, m_FontSize);
    }

    /// <summary>Stand-in only: the plain fixed-advance text estimate shared with TextMeshPro's stand-in.</summary>
    public static class TextMetrics
    {
        public static float Width(string text, float fontSize)
        {
            int longest = 0;
            foreach (var line in (text ?? "").Split('\n')) longest = Mathf.Max(longest, line.Length);
            return longest * fontSize * 0.5f;
        }

        public static float Height(string text, float fontSize) =>
            string.IsNullOrEmpty(text) ? 0f : (text.Split('\n').Length) * fontSize * 1.2f;
    }
}
