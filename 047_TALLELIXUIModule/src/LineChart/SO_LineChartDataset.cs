/*
 * Defines a point-list chart dataset held in a ScriptableObject asset, where each series has a
 * name, color, mode, marker prefab and a list of index/value points. The mutating methods and
 * OnValidate bump a version counter that wraps to 0 after int.MaxValue. The class raises no event,
 * so this counter is its only change signal. Invalid series or point indexes are ignored and leave
 * the version unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace TALLELIX.UIModule.LineChart
{
    [Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PentagramDataPoint")]
    public class LineChartDataPoint
    {
        public int xIndex;
        public int yIndex;
        public float yValue;
    }

    [Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PentagramSeries")]
    public class LineChartSeries
    {
        public string name = "Series";
        public bool enabled = true;
        public Color color = Color.black;

        public LineChartSeriesMode mode;
        public GameObject markerPrefab;

        public List<LineChartDataPoint> points = new List<LineChartDataPoint>();
    }

    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PentagramSeriesMode")]
    public enum LineChartSeriesMode
    {
        Discrete,
        Numeric
    }

    [CreateAssetMenu(fileName = "LineChartDataset", menuName = "TALLELIX/Line Chart Dataset")]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "SO_PentagramDataset")]
    public class SO_LineChartDataset : ScriptableObject
    {
        /// <summary>
        /// This is a public list, and edits made to it directly do not change Version.
        /// </summary>
        public List<LineChartSeries> series = new List<LineChartSeries>();

        [SerializeField]
        [HideInInspector]
        private int version;

        public int Version => version;

        private void OnValidate()
        {
            version = version == int.MaxValue ? 0 : version + 1;
        }

        /// <summary>
        /// Empties each series' points but keeps the series themselves, and bumps the version even
        /// when nothing was removed.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < series.Count; i++)
            {
                if (series[i] != null && series[i].points != null)
                {
                    series[i].points.Clear();
                }
            }

            version = version == int.MaxValue ? 0 : version + 1;
        }

        public void AddPoint(int seriesIndex, LineChartDataPoint point)
        {
            if (!IsSeriesIndexValid(seriesIndex))
            {
                return;
            }

            // A null point is replaced by a new one at x 0, y 0 with value 0.
            if (point == null)
            {
                point = new LineChartDataPoint();
            }

            if (series[seriesIndex].points == null)
            {
                series[seriesIndex].points = new List<LineChartDataPoint>();
            }

            series[seriesIndex].points.Add(point);
            version = version == int.MaxValue ? 0 : version + 1;
        }

        public void UpdatePoint(int seriesIndex, int pointIndex, LineChartDataPoint point)
        {
            if (!IsSeriesIndexValid(seriesIndex))
            {
                return;
            }

            // Unlike AddPoint, this method rejects a null point rather than replacing it.
            if (point == null)
            {
                return;
            }

            if (series[seriesIndex].points == null)
            {
                return;
            }

            if (pointIndex < 0 || pointIndex >= series[seriesIndex].points.Count)
            {
                return;
            }

            // Stores the given instance itself, so later changes to that object show in the series
            // without a version change.
            series[seriesIndex].points[pointIndex] = point;
            version = version == int.MaxValue ? 0 : version + 1;
        }

        public void RemovePoint(int seriesIndex, int pointIndex)
        {
            if (!IsSeriesIndexValid(seriesIndex))
            {
                return;
            }

            if (series[seriesIndex].points == null)
            {
                return;
            }

            if (pointIndex < 0 || pointIndex >= series[seriesIndex].points.Count)
            {
                return;
            }

            series[seriesIndex].points.RemoveAt(pointIndex);
            version = version == int.MaxValue ? 0 : version + 1;
        }

        /// <summary>
        /// Checks the list, the index range and that the slot is not null, so callers can then
        /// index series[seriesIndex] without a further null check.
        /// </summary>
        private bool IsSeriesIndexValid(int seriesIndex)
        {
            if (series == null)
            {
                return false;
            }

            if (seriesIndex < 0 || seriesIndex >= series.Count)
            {
                return false;
            }

            return series[seriesIndex] != null;
        }
    }
}
