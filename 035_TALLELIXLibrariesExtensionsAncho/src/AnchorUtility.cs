/*
 * Re-anchors a UI RectTransform either to one of nine fixed points of its parent or, in match
 * mode, to anchors placed where its current edges already sit. SetAnchor picks the anchor pair
 * from the enum and writes it. For fixed points it then puts back the position, size and pivot
 * read beforehand. Match mode asks GetAnchorsToMatchRectTransform for the pair and then clears the
 * offsets, so the anchors alone carry the edges.
 */
using UnityEngine;

namespace TALLELIX.LibrariesExtensions.AnchorLibrary
{
    public static class AnchorUtility
    {
        /// <summary>
        /// Extension method; a null target only logs an error and changes nothing.
        /// </summary>
        public static void SetAnchor(this RectTransform rectTransform, E_AnchorPosition eAnchorPosition)
        {
            if (rectTransform == null)
            {
                Debug.LogError("Invalid RectTransform.");
                return;
            }

            // These are captured before anchorMin and anchorMax are written, so the fixed-point
            // cases can restore them and anchoredPosition, sizeDelta and pivot read the same after
            // the call as before.
            var reset_anchoredPosition = rectTransform.anchoredPosition;
            var reset_sizeDelta = rectTransform.sizeDelta;
            var reset_pivot = rectTransform.pivot;

            Vector2[] anchors = null;

            switch (eAnchorPosition)
            {
                case E_AnchorPosition.TopLeft:
                    anchors = new Vector2[] { new Vector2(0, 1), new Vector2(0, 1) };
                    break;
                case E_AnchorPosition.TopCenter:
                    anchors = new Vector2[] { new Vector2(0.5f, 1), new Vector2(0.5f, 1) };
                    break;
                case E_AnchorPosition.TopRight:
                    anchors = new Vector2[] { new Vector2(1, 1), new Vector2(1, 1) };
                    break;
                case E_AnchorPosition.MiddleLeft:
                    anchors = new Vector2[] { new Vector2(0, 0.5f), new Vector2(0, 0.5f) };
                    break;
                case E_AnchorPosition.MiddleCenter:
                    anchors = new Vector2[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f) };
                    break;
                case E_AnchorPosition.MiddleRight:
                    anchors = new Vector2[] { new Vector2(1, 0.5f), new Vector2(1, 0.5f) };
                    break;
                case E_AnchorPosition.BottomLeft:
                    anchors = new Vector2[] { new Vector2(0, 0), new Vector2(0, 0) };
                    break;
                case E_AnchorPosition.BottomCenter:
                    anchors = new Vector2[] { new Vector2(0.5f, 0), new Vector2(0.5f, 0) };
                    break;
                case E_AnchorPosition.BottomRight:
                    anchors = new Vector2[] { new Vector2(1, 0), new Vector2(1, 0) };
                    break;
                case E_AnchorPosition.MatchRectTransform:
                    anchors = GetAnchorsToMatchRectTransform(rectTransform);
                    break;
                // Any value outside the named members, such as an int cast to the enum, falls back
                // to the centre point.
                default:
                    anchors = new Vector2[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f) };
                    break;
            }

            if (anchors != null)
            {
                rectTransform.anchorMin = anchors[0];
                rectTransform.anchorMax = anchors[1];
                
                // Match mode zeroes both offsets, so the rect spans exactly its new anchors. With
                // the zero-size parent fallback both anchors are the centre, which leaves a rect
                // of zero size.
                if (eAnchorPosition == E_AnchorPosition.MatchRectTransform)
                {
                    rectTransform.offsetMin = Vector2.zero;
                    rectTransform.offsetMax = Vector2.zero;
                    return;
                }
                
                rectTransform.anchoredPosition = reset_anchoredPosition;
                rectTransform.sizeDelta = reset_sizeDelta;
                rectTransform.pivot = reset_pivot;
            }
        }

        /// <summary>
        /// Turns the current offsets into fractions of the parent's size and adds them to the
        /// current anchors. With a parent 200 by 100, anchors at (0.5, 0.5), offsetMin (-50, -25)
        /// and offsetMax (50, 25), the result is (0.25, 0.25) to (0.75, 0.75).
        /// </summary>
        private static Vector2[] GetAnchorsToMatchRectTransform(RectTransform rectTransform)
        {
            var parentRectTransform = rectTransform.parent as RectTransform;
            // Without a RectTransform parent there is no size to divide by, so full stretch from
            // (0, 0) to (1, 1) is returned.
            if (parentRectTransform == null)
            {
                return new Vector2[] { Vector2.zero, Vector2.one };
            }

            float parentWidth = parentRectTransform.rect.width;
            float parentHeight = parentRectTransform.rect.height;

            // Guards the divisions below against a zero or negative parent size.
            if (parentWidth <= 0 || parentHeight <= 0)
            {
                return new Vector2[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f) };
            }

            Vector2 minAnchor = new Vector2(
                rectTransform.anchorMin.x + (rectTransform.offsetMin.x / parentWidth),
                rectTransform.anchorMin.y + (rectTransform.offsetMin.y / parentHeight)
            );

            Vector2 maxAnchor = new Vector2(
                rectTransform.anchorMax.x + (rectTransform.offsetMax.x / parentWidth),
                rectTransform.anchorMax.y + (rectTransform.offsetMax.y / parentHeight)
            );

            return new Vector2[] { minAnchor, maxAnchor };
        }
    }
}
