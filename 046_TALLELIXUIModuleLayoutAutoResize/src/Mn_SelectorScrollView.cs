/*
 * Steps a horizontal ScrollRect between the children of content, one child per index, easing
 * toward the chosen child every frame. ScrollToNext and ScrollToPrevious move currentIndex,
 * recompute the normalized target through UpdateTargetPosition, and raise their event with the
 * newly chosen child. Update lerps the scroll position toward that target and, once it has
 * settled, raises an arrival event, but only when the index is the first or last child. Start must
 * run before the scroll methods: until then totalItems is 0, so both do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace TALLELIX.UIModule.LayoutAutoResize
{
    public class Mn_SelectorScrollView : MonoBehaviour
    {
        #region Properties
        public ScrollRect scrollRect;
        public float transitionSpeed = 5f;
        public RectTransform content;

        public int currentIndex = 0;
        private int totalItems = 0;
        /// <summary>
        /// Normalized horizontal position from 0 (first child) to 1 (last child) that Update eases
        /// toward.
        /// </summary>
        private float targetPosition;
        /// <summary>
        /// Cleared by every target change and set by the first settled frame, so arrival events
        /// fire at most once per target.
        /// </summary>
        private bool hasArrived = false;

        [SerializeField] public UnityEvent<GameObject> OnScrollToNext;
        [SerializeField] public UnityEvent<GameObject> OnScrollToPrevious;
        [SerializeField] public UnityEvent<GameObject> OnNextElementArrived;
        [SerializeField] public UnityEvent<GameObject> OnPreviousElementArrived;
        #endregion

        void Start()
        {
            // The child count is read once here; children added or removed later are not counted.
            totalItems = content.childCount;
            UpdateTargetPosition();
        }

        void Update()
        {
            float previousHorizontal = scrollRect.horizontalNormalizedPosition;
            // Each frame covers a fraction of the remaining gap, e.g. speed 5 at 0.02 s per frame
            // closes 10%, so the position only approaches the target and arrival needs a
            // tolerance.
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(previousHorizontal, targetPosition, Time.deltaTime * transitionSpeed);

            // The check uses the position from before this frame's lerp, and it fires once per
            // target while settled.
            if(!hasArrived && totalItems > 0 && Mathf.Abs(previousHorizontal - targetPosition) < 0.001f)
            {
                hasArrived = true;
                GameObject currentGameobject = content.GetChild(currentIndex).gameObject;
                // With a single child, index 0 is also the last index, so this branch wins and the
                // previous-arrival event never fires.
                if(currentIndex == totalItems - 1){
                    OnNextElementArrived?.Invoke(currentGameobject);
                }
                else if(currentIndex == 0){
                    OnPreviousElementArrived?.Invoke(currentGameobject);
                }
            }
        }

        public void ScrollToNext()
        {
            if (currentIndex < totalItems - 1)
            {
                currentIndex++;
                UpdateTargetPosition();

                GameObject currentGameobject = content.GetChild(currentIndex).gameObject;
                OnScrollToNext?.Invoke(currentGameobject);
            }
        }

        public void ScrollToPrevious()
        {
            if (currentIndex > 0)
            {
                currentIndex--;
                UpdateTargetPosition();

                GameObject currentGameobject = content.GetChild(currentIndex).gameObject;
                OnScrollToPrevious?.Invoke(currentGameobject);
            }
        }

        private void UpdateTargetPosition()
        {
            hasArrived = false;
            // Zero or one child would make the divisor zero or negative, so the target is pinned
            // to the start.
            if(totalItems <= 1){
                targetPosition = 0f;
                return;
            }
            // Five children at index 2 give 2 / 4 = 0.5, the middle of the scroll range.
            targetPosition = (float)currentIndex / (totalItems - 1);
        }
    }
}
