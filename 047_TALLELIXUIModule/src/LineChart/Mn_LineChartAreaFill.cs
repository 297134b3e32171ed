using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.LineChart
{
    /// <summary>
    /// Fills the area under a series. SetPoints takes the polygon the chart builds: the data points
    /// closed down to the baseline under the first and last point. Each data point gives a baseline
    /// vertex and a point vertex, and each pair of neighbours a quad, so dips are filled correctly.
    /// </summary>
    public class Mn_LineChartAreaFill : MaskableGraphic
    {
        private readonly List<Vector2> polygon = new List<Vector2>();

        public void SetPoints(List<Vector2> points)
        {
            polygon.Clear();
            if (points != null) polygon.AddRange(points);
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (polygon.Count < 4) return;

            float baseline = polygon[0].y;
            Color32 fill = color;
            for (int i = 1; i < polygon.Count - 1; i++)
            {
                vh.AddVert(new Vector3(polygon[i].x, baseline, 0f), fill, Vector2.zero);
                vh.AddVert(polygon[i], fill, Vector2.zero);
                if (i == 1) continue;

                int v = vh.currentVertCount - 4;
                vh.AddTriangle(v, v + 1, v + 3);
                vh.AddTriangle(v + 3, v + 2, v);
            }
        }
    }
}
