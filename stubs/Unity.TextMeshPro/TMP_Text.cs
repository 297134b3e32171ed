// Stand-in of TextMeshPro: TMP_Text. textInfo is rebuilt by ForceMeshUpdate and on a text or colour change: one character
// entry per character of text (no rich-text parsing), visible unless whitespace, four vertices each in meshInfo[0] whose
// colors32 take the colour; preferredWidth is a fixed-advance estimate (fontSize * 0.5 per character of the longest line).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum TMP_VertexDataUpdateFlags { Colors32 = 16 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        TMP_TextInfo m_TextInfo;
        bool m_TextInfoDirty = true;

        public virtual string text
        {
            get => m_text;
            set { value = value ?? ""; if (m_text == value) return; m_text = value; m_TextInfoDirty = true; SetVerticesDirty(); }
        }
        public override Color color { get => base.color; set { if (base.color == value) return; base.color = value; m_TextInfoDirty = true; } }
        public float fontSize { get => m_fontSize; set { if (m_fontSize == value) return; m_fontSize = value; m_TextInfoDirty = true; SetVerticesDirty(); } }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set { if (m_maxVisibleCharacters == value) return; m_maxVisibleCharacters = value; SetVerticesDirty(); } }

        /// <summary>The same instance each time (refilled in place), as TextMeshPro keeps it.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_TextInfo.textComponent != this) { m_TextInfo = new TMP_TextInfo { textComponent = this }; m_TextInfoDirty = true; }
                if (m_TextInfoDirty) { m_TextInfo.Fill(m_text, m_fontSize, color); m_TextInfoDirty = false; }
                return m_TextInfo;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_TextInfoDirty = true;
            _ = textInfo;
        }
        /// <summary>Pushes the edited textInfo mesh to the renderer: nothing is drawn in the stand-in.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in (m_text ?? "").Split('\n')) longest = Mathf.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

        /// <summary>Lays the characters out at a fixed advance, one quad of four vertices per character.</summary>
        internal void Fill(string text, float fontSize, Color32 color)
        {
            int n = text.Length;
            characterCount = n;
            characterInfo = new TMP_CharacterInfo[n];
            var mesh = new TMP_MeshInfo { vertices = new Vector3[n * 4], colors32 = new Color32[n * 4] };
            float advance = fontSize * 0.5f, lineHeight = fontSize * 1.2f, x = 0f, y = 0f;
            for (int i = 0; i < n; i++)
            {
                char ch = text[i];
                characterInfo[i] = new TMP_CharacterInfo { character = ch, isVisible = !char.IsWhiteSpace(ch), materialReferenceIndex = 0, vertexIndex = i * 4 };
                mesh.vertices[i * 4] = new Vector3(x, y - lineHeight, 0f);
                mesh.vertices[i * 4 + 1] = new Vector3(x, y, 0f);
                mesh.vertices[i * 4 + 2] = new Vector3(x + advance, y, 0f);
                mesh.vertices[i * 4 + 3] = new Vector3(x + advance, y - lineHeight, 0f);
                for (int k = 0; k < 4; k++) mesh.colors32[i * 4 + k] = color;
                if (ch == '\n') { x = 0f; y -= lineHeight; }
                else x += advance;
            }
            meshInfo[0] = mesh;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
    }
}
