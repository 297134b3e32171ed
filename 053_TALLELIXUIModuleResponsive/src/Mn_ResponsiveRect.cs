/*
 * Keeps a child rect inset inside this rect by fractions of this rect's width and height, and sets
 * every TextMeshPro text below it to a size taken from this rect's shorter side. Apply runs on
 * enable and on each dimension change, in edit mode as well as play mode, and sets padding before
 * text scaling.
 */
using TMPro;
using UnityEngine;

namespace TALLELIX.UIModule.Responsive
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class Mn_ResponsiveRect : MonoBehaviour
    {
        [Header("References (auto if null)")]
        [SerializeField] private RectTransform root;
        [SerializeField] private RectTransform content;

        [Header("Padding (relative %)")]
        [Range(0f, 0.5f)]
        [SerializeField] private float horizontalPaddingPercent = 0.05f;
        [Range(0f, 0.5f)]
        [SerializeField] private float verticalPaddingPercent = 0.15f;

        [Header("Text Scaling")]
        [SerializeField] private bool autoScaleText = true;
        [SerializeField] private float minFontSize = 10f;
        [SerializeField] private float maxFontSize = 40f;
        [SerializeField] private float fontSizeFactor = 0.35f;

        private Vector2 _lastSize;

        private void Reset()
        {
            root = GetComponent<RectTransform>();
            // Content defaults to the first child, or stays null if that child has no
            // RectTransform.
            if (transform.childCount > 0)
                content = transform.GetChild(0) as RectTransform;
        }

        private void Awake()
        {
            if (root == null)
                root = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            Apply();
        }

        private void OnRectTransformDimensionsChange()
        {
            Apply();
        }

        private void Apply()
        {
            if (root == null)
                return;

            // The cached size starts at zero, so a zero-size root is skipped until it grows.
            Vector2 size = root.rect.size;

            // Avoid unnecessary recalculation
            if (size == _lastSize)
                return;

            // Only size is compared, so edits to padding or font fields take effect after the next
            // size change.
            _lastSize = size;

            ApplyPadding(size);

            if (autoScaleText)
                ApplyTextScaling(size);
        }

        private void ApplyPadding(Vector2 size)
        {
            if (content == null)
                return;

            float padX = size.x * horizontalPaddingPercent;
            float padY = size.y * verticalPaddingPercent;

            // Stabilize anchors
            content.anchorMin = Vector2.zero;
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 0.5f);

            // For an 800x600 root at 0.05 and 0.15, padX is 40 and padY is 90, giving offsetMin
            // (40, 90) and offsetMax (-40, -90).
            content.offsetMin = new Vector2(padX, padY);
            content.offsetMax = new Vector2(-padX, -padY);
        }

        /// <summary>
        /// Sizes every text under this rect to fontSizeFactor of the root's shorter side, kept
        /// within minFontSize..maxFontSize.
        /// </summary>
        private void ApplyTextScaling(Vector2 size)
        {
            // A 400x200 root with factor 0.35 gives 70, clamped to 40.
            float fontSize = Mathf.Clamp(Mathf.Min(size.x, size.y) * fontSizeFactor, minFontSize, maxFontSize);
            // Passing true includes inactive texts.
            foreach (TMP_Text text in GetComponentsInChildren<TMP_Text>(true))
                text.fontSize = fontSize;
        }
    }
}
