using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.LineChart
{
    /// <summary>
    /// Wraps the text component of an axis label, a TextMeshPro text or a legacy Text on the label or
    /// its children, so the chart writes text, size and colour the same way for both.
    /// </summary>
    internal class LineChartTextProxy
    {
        private readonly GameObject gameObject;
        private readonly TMP_Text tmpText;
        private readonly Text legacyText;

        private LineChartTextProxy(GameObject gameObject)
        {
            this.gameObject = gameObject;
            tmpText = gameObject.GetComponentInChildren<TMP_Text>(true);
            legacyText = gameObject.GetComponentInChildren<Text>(true);
        }

        /// <summary>
        /// Null for a null object; a proxy over an object without text is returned but not valid.
        /// </summary>
        public static LineChartTextProxy Bind(GameObject gameObject)
        {
            return gameObject != null ? new LineChartTextProxy(gameObject) : null;
        }

        public bool IsValid()
        {
            return tmpText != null || legacyText != null;
        }

        public RectTransform GetRectTransform()
        {
            return gameObject != null ? gameObject.GetComponent<RectTransform>() : null;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetText(string text)
        {
            if (tmpText != null) tmpText.text = text;
            else if (legacyText != null) legacyText.text = text;
        }

        public void SetFontSize(int size)
        {
            if (tmpText != null) tmpText.fontSize = size;
            else if (legacyText != null) legacyText.fontSize = size;
        }

        public void SetColor(Color color)
        {
            if (tmpText != null) tmpText.color = color;
            else if (legacyText != null) legacyText.color = color;
        }
    }
}
