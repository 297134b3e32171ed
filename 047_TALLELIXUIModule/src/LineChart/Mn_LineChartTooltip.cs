/*
 * Shows a hover box with a point's x label, series name and value beside a screen position, and
 * hides it by deactivating its GameObject. Awake finds or adds the RectTransform and CanvasGroup
 * it needs and then starts hidden. UpdatePosition moves a shown tooltip without changing its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.LineChart
{
    public class Mn_LineChartTooltip : MonoBehaviour
    {
        [SerializeField] private RectTransform tooltipRect;
        [SerializeField] private Text labelText;
        [SerializeField] private Text valueText;
        [SerializeField] private Text seriesText;
        [SerializeField] private CanvasGroup canvasGroup;

        private void Awake()
        {
            if (tooltipRect == null)
            {
                tooltipRect = GetComponent<RectTransform>();
            }

            // An existing CanvasGroup on this object is reused; otherwise one is added, so Show
            // and Hide have one to set.
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }

            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            Hide();
        }

        public void Show(string xLabel, string seriesName, float value, string metadata, Vector2 worldPosition)
        {
            if (labelText != null)
            {
                labelText.text = xLabel ?? "";
            }

            if (seriesText != null)
            {
                seriesText.text = seriesName ?? "";
            }

            if (valueText != null)
            {
                // Uses two decimals, so 3.14159 shows as 3.14.
                valueText.text = value.ToString("F2");
            }

            if (tooltipRect != null)
            {
                Vector2 localPos;
                // The position is converted as a screen point with no camera into the parent's
                // space, then offset 10 units right and up.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    tooltipRect.parent as RectTransform, worldPosition, null, out localPos);
                tooltipRect.anchoredPosition = localPos + new Vector2(10f, 10f);
            }

            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
                // The tooltip does not take raycasts, so it cannot catch pointer events meant for
                // the points beneath it.
                canvasGroup.blocksRaycasts = false;
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
            }

            gameObject.SetActive(false);
        }

        public void UpdatePosition(Vector2 worldPosition)
        {
            if (tooltipRect != null)
            {
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    tooltipRect.parent as RectTransform, worldPosition, null, out localPos);
                tooltipRect.anchoredPosition = localPos + new Vector2(10f, 10f);
            }
        }
    }
}
