/*
 * Holds one plotted point's series, x index, value, labels and metadata. It forwards pointer
 * enter, exit and click to optional callbacks, passing itself so a listener can read those fields.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TALLELIX.UIModule.LineChart
{
    public class Mn_LineChartPoint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public int seriesIndex;
        public int xIndex;
        public float value;
        public string xLabel;
        public string seriesName;
        public string metadata;

        /// <summary>
        /// An unassigned callback is skipped, so the point does nothing for that event.
        /// </summary>
        public Action<Mn_LineChartPoint> onHoverEnter;
        public Action<Mn_LineChartPoint> onHoverExit;
        public Action<Mn_LineChartPoint> onClick;

        public void OnPointerEnter(PointerEventData eventData)
        {
            onHoverEnter?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onHoverExit?.Invoke(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick?.Invoke(this);
        }
    }
}
