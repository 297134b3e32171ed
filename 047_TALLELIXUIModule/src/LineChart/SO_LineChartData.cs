/*
 * Stores a line chart as x labels plus series whose value lists run parallel to those labels.
 * Every change goes through IncrementRevision, which bumps a revision and raises OnDataChanged.
 * The editing methods grow lists as needed, and SetValue also creates missing series and labels. A
 * missing value is stored as NaN and read back as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UIModule.LineChart
{
    [CreateAssetMenu(fileName = "LineChartData", menuName = "TALLELIX/Line Chart Data")]
    public class SO_LineChartData : ScriptableObject
    {
        /// <summary>
        /// Raised after every revision change, including inspector edits that arrive through
        /// OnValidate.
        /// </summary>
        public event Action OnDataChanged;

        [SerializeField]
        [HideInInspector]
        private int revision;

        /// <summary>
        /// These guards stop OnValidate and IncrementRevision from re-entering themselves, for
        /// example when an OnDataChanged handler edits the data again.
        /// </summary>
        private bool isInOnValidate;
        private bool isIncrementing;

        public int Revision => revision;

        [Header("X Axis Labels")]
        public List<string> xLabels = new List<string>();

        [Header("Series")]
        public List<LineChartSeriesData> series = new List<LineChartSeriesData>();

        private void OnValidate()
        {
            if (isInOnValidate)
            {
                return;
            }

            isInOnValidate = true;
            IncrementRevision();
            isInOnValidate = false;
        }

        public void IncrementRevision()
        {
            if (isIncrementing)
            {
                return;
            }

            isIncrementing = true;
            // Wraps to 0 after int.MaxValue instead of overflowing to a negative number.
            revision = revision == int.MaxValue ? 0 : revision + 1;
            // Raised while isIncrementing is still set, so edits made by a handler change the data
            // but do not bump the revision again.
            OnDataChanged?.Invoke();
            isIncrementing = false;
        }

        public void SetXLabels(IList<string> labels)
        {
            if (labels == null)
            {
                return;
            }

            xLabels.Clear();
            xLabels.AddRange(labels);
            // Only pads series up to the label count. With 3 labels, a series holding 5 values
            // keeps all 5.
            EnsureValuesCount();
            IncrementRevision();
        }

        public void AddXLabel(string label)
        {
            xLabels.Add(label);
            EnsureValuesCount();
            IncrementRevision();
        }

        public void RemoveXLabel(int index)
        {
            if (index < 0 || index >= xLabels.Count)
            {
                return;
            }

            xLabels.RemoveAt(index);

            // Drops the same column from each series, skipping any series too short to have it.
            for (int i = 0; i < series.Count; i++)
            {
                if (series[i].values != null && index < series[i].values.Count)
                {
                    series[i].values.RemoveAt(index);
                }
            }

            IncrementRevision();
        }

        public void SetValue(int seriesIndex, int xIndex, float? value, string metadata = null)
        {
            // Example on empty data: SetValue(2, 4, v) adds series Serie 1 to 3, then labels Label
            // 1 to 5, then pads only series 2 to five values. Series 0 and 1 stay empty, and the
            // revision rises four times.
            EnsureSeriesExists(seriesIndex);
            EnsureXIndex(xIndex);

            if (series[seriesIndex].values == null)
            {
                series[seriesIndex].values = new List<LineChartValue>();
            }

            while (series[seriesIndex].values.Count <= xIndex)
            {
                series[seriesIndex].values.Add(new LineChartValue());
            }

            series[seriesIndex].values[xIndex].SetValue(value);
            // A null metadata keeps whatever metadata the value already had.
            if (metadata != null)
            {
                series[seriesIndex].values[xIndex].metadata = metadata;
            }

            IncrementRevision();
        }

        /// <summary>
        /// Returns null both for out-of-range indexes and for a slot holding NaN.
        /// </summary>
        public float? GetValue(int seriesIndex, int xIndex)
        {
            if (!IsValidIndex(seriesIndex, xIndex))
            {
                return null;
            }

            return series[seriesIndex].values[xIndex].GetValue();
        }

        /// <summary>
        /// An unset name or color keeps the LineChartSeriesData default. The new series starts with
        /// one empty value per existing label.
        /// </summary>
        public void AddSeries(string name = null, Color? color = null)
        {
            LineChartSeriesData newSeries = new LineChartSeriesData();
            if (name != null)
            {
                newSeries.name = name;
            }

            if (color != null)
            {
                newSeries.color = color.Value;
            }

            newSeries.values = new List<LineChartValue>();
            EnsureValuesCount(newSeries);

            series.Add(newSeries);
            IncrementRevision();
        }

        public void RemoveSeries(int index)
        {
            if (index < 0 || index >= series.Count)
            {
                return;
            }

            series.RemoveAt(index);
            IncrementRevision();
        }

        private void EnsureSeriesExists(int index)
        {
            while (series.Count <= index)
            {
                // Auto-created series are named from their 1-based position.
                AddSeries($"Serie {series.Count + 1}");
            }
        }

        private void EnsureXIndex(int xIndex)
        {
            while (xLabels.Count <= xIndex)
            {
                xLabels.Add($"Label {xLabels.Count + 1}");
            }
        }

        private void EnsureValuesCount()
        {
            for (int i = 0; i < series.Count; i++)
            {
                EnsureValuesCount(series[i]);
            }
        }

        private void EnsureValuesCount(LineChartSeriesData seriesData)
        {
            if (seriesData.values == null)
            {
                seriesData.values = new List<LineChartValue>();
            }

            while (seriesData.values.Count < xLabels.Count)
            {
                seriesData.values.Add(new LineChartValue());
            }
        }

        private bool IsValidIndex(int seriesIndex, int xIndex)
        {
            if (seriesIndex < 0 || seriesIndex >= series.Count)
            {
                return false;
            }

            if (series[seriesIndex].values == null)
            {
                return false;
            }

            return xIndex >= 0 && xIndex < series[seriesIndex].values.Count;
        }
    }

    [Serializable]
    public class LineChartSeriesData
    {
        public string name = "Serie";
        public Color color = Color.black;
        public bool visible = true;
        public List<LineChartValue> values = new List<LineChartValue>();
    }

    [Serializable]
    public class LineChartValue
    {
        /// <summary>
        /// NaN marks an empty slot, so a real NaN cannot be stored as a value.
        /// </summary>
        public float value = float.NaN;
        public string metadata;

        public bool HasValue => !float.IsNaN(value);

        public float? GetValue()
        {
            return HasValue ? (float?)value : null;
        }

        public void SetValue(float? v)
        {
            value = v.HasValue ? v.Value : float.NaN;
        }
    }
}
