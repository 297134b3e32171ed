/*
 * Pans the plotContent RectTransform inside plotArea by pointer drag, and zooms it by scroll wheel
 * around the pointer. A drag records its origin on its first OnDrag, and OnEndDrag clears it.
 * Unless infiniteMode is on, each drag position is clamped so the content stays tied to the view's
 * edges.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TALLELIX.UIModule.LineChart
{
    [RequireComponent(typeof(RectTransform))]
    public class Mn_LineChartPanZoom : MonoBehaviour, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public RectTransform plotContent;
        public RectTransform plotArea;

        /// <summary>
        /// When true, dragging skips the clamp, so content can be moved any distance.
        /// </summary>
        [SerializeField] private bool infiniteMode = false;
        [SerializeField] [Min(0.1f)] private float minZoom = 0.1f;
        [SerializeField] [Min(1f)] private float maxZoom = 5f;
        [SerializeField] private float zoomSpeed = 0.1f;

        /// <summary>
        /// The pointer and content positions are captured at the first OnDrag of a gesture, and
        /// each later drag is measured from them rather than from the previous event.
        /// </summary>
        private Vector2 panStart;
        private Vector2 contentStartPos;
        private bool isDragging;

        private void Awake()
        {
            // If unassigned, content falls back to this object's RectTransform and the view falls
            // back to the parent's.
            if (plotContent == null)
            {
                plotContent = GetComponent<RectTransform>();
            }

            if (plotArea == null && transform.parent != null)
            {
                plotArea = transform.parent.GetComponent<RectTransform>();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (plotContent == null || plotArea == null)
            {
                return;
            }

            if (!isDragging)
            {
                isDragging = true;
                panStart = eventData.position;
                contentStartPos = plotContent.anchoredPosition;
            }

            Vector2 delta = eventData.position - panStart;
            Vector2 newPosition = contentStartPos + delta;

            if (!infiniteMode)
            {
                // Example: a view with xMin -100 and xMax 100 and content with xMin -200 and xMax
                // 200 give offsets 100 and -100, so x is held between -100 and 100.
                Rect viewRect = plotArea.rect;
                Rect contentRect = plotContent.rect;
                // Clamp range comes from edge offsets in local rect space; the clamp does not take
                // the current zoom scale into account. Content larger than the view gives the
                // lower bound from the max edges, smaller content from the min edges.
                newPosition.x = Mathf.Clamp(newPosition.x,
                    Mathf.Min(viewRect.xMin - contentRect.xMin, viewRect.xMax - contentRect.xMax),
                    Mathf.Max(viewRect.xMin - contentRect.xMin, viewRect.xMax - contentRect.xMax));
                newPosition.y = Mathf.Clamp(newPosition.y,
                    Mathf.Min(viewRect.yMin - contentRect.yMin, viewRect.yMax - contentRect.yMax),
                    Mathf.Max(viewRect.yMin - contentRect.yMin, viewRect.yMax - contentRect.yMax));
            }

            plotContent.anchoredPosition = newPosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (plotContent == null || plotArea == null)
            {
                return;
            }

            // A null camera converts the screen point as for a Screen Space Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                plotArea, eventData.position, null, out Vector2 pointerLocal);

            float scrollDelta = eventData.scrollDelta.y * zoomSpeed;
            // Scale is set uniformly, so the x component stands for every axis.
            float currentScale = plotContent.localScale.x;
            float newScale = Mathf.Clamp(currentScale + scrollDelta, minZoom, maxZoom);

            if (Mathf.Approximately(newScale, currentScale))
            {
                return;
            }

            // Keeps the content point under the pointer fixed. With the pointer at x 50, content
            // at 0 and scale going from 1 to 2, the point 50 from the pivot moves to 100, so the
            // content shifts to -50.
            Vector2 localPoint = pointerLocal - plotContent.anchoredPosition;
            plotContent.localScale = Vector3.one * newScale;
            plotContent.anchoredPosition = pointerLocal - localPoint * (newScale / currentScale);
        }
    }
}
