/*
 * Builds the label text and display settings for a line chart's axes, and keeps a pool of reusable
 * label objects. BuildXLabels picks one of three sources by mode: a copied category list, dates
 * stepped between two bounds, or a numbered text pattern. BuildYLabels either copies fixed labels
 * or produces evenly spaced numbers, and reports the value range those labels cover through its
 * out parameters. The pool keeps every object it creates: ReleaseAll deactivates them all and
 * makes them available again, Get reuses one or creates a new one, and Clear destroys them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace TALLELIX.UIModule.LineChart
{
    /// <summary>
    /// Date point for calendar based charts.
    /// </summary>
    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PentagramDate")]
    public struct LineChartDate
    {
        public int year;
        public int month;
        public int day;

        public LineChartDate(int year, int month, int day)
        {
            this.year = year;
            this.month = month;
            this.day = day;
        }

        public DateTime ToDateTime()
        {
            try
            {
                // Month and day are clamped, but a day past the month's end still throws (for
                // example 2024-02-30), as does a year outside DateTime's range; either case falls
                // back to 2000-01-01.
                return new DateTime(year, Mathf.Clamp(month, 1, 12), Mathf.Clamp(day, 1, 31));
            }
            catch
            {
                return new DateTime(2000, 1, 1);
            }
        }
    }

    /// <summary>
    /// Configurable axis labels.
    /// </summary>
    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "AxisLabelSettings")]
    public class AxisLabelSettings
    {
        public AxisLabelMode mode = AxisLabelMode.CategoryList;
        public List<string> categories = new List<string>();
        public DateRangeSettings dateRange = new DateRangeSettings();
        public PatternSettings pattern = new PatternSettings();
    }

    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "DateRangeSettings")]
    public class DateRangeSettings
    {
        public LineChartDate startDate = new LineChartDate(2024, 1, 1);
        public LineChartDate endDate = new LineChartDate(2024, 12, 31);
        public DateStep step = DateStep.Month;
        /// <summary>
        /// Min only limits Inspector input; BuildDateLabels clamps stepCount to at least 1 again.
        /// </summary>
        [Min(1)] public int stepCount = 1;
        public string format = "MMM dd";
    }

    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PatternSettings")]
    public class PatternSettings
    {
        /// <summary>
        /// Each "{i}" in this text is replaced by the running index in BuildPatternLabels.
        /// </summary>
        public string pattern = "Item {i}";
        public int startIndex = 1;
        [Min(1)] public int count = 10;
        [Min(1)] public int step = 1;
    }

    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "YAxisSettings")]
    public class YAxisSettings
    {
        public YAxisMode mode;
        public float min = 0f;
        public float max = 100f;
        [Min(1)] public int steps = 5;
        public string format = "0.##";
        public List<string> labels = new List<string>();
    }

    [System.Serializable]
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "AxisDisplaySettings")]
    public class AxisDisplaySettings
    {
        public bool showTop = true;
        public bool showBottom = true;
        public bool showLeft = true;
        public bool showRight = false;
        [Min(0f)] public float topOffset = 12f;
        [Min(0f)] public float bottomOffset = 12f;
        [Min(0f)] public float leftOffset = 12f;
        [Min(0f)] public float rightOffset = 12f;
        [Min(8)] public int fontSize = 14;
        public Color labelColor = Color.white;
        public GameObject labelPrefab;
    }

    /// <summary>
    /// Helpers to build axis labels from axis settings.
    /// </summary>
    [MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "PentagramAxisUtils")]
    public static class LineChartAxisUtils
    {
        public static List<string> BuildXLabels(AxisLabelSettings settings)
        {
            var result = new List<string>();
            if (settings == null) return result;

            // A mode not handled below returns the empty list.
            switch (settings.mode)
            {
                case AxisLabelMode.CategoryList:
                    if (settings.categories != null)
                        result.AddRange(settings.categories);
                    break;
                case AxisLabelMode.DateRange:
                    result = BuildDateLabels(settings.dateRange);
                    break;
                case AxisLabelMode.Pattern:
                    result = BuildPatternLabels(settings.pattern);
                    break;
            }

            return result;
        }

        public static List<string> BuildYLabels(YAxisSettings settings, out float min, out float max)
        {
            var labels = new List<string>();
            min = 0f;
            // These defaults are what callers get when settings is null.
            max = 1f;

            if (settings == null) return labels;

            if (settings.mode == YAxisMode.LabelList)
            {
                if (settings.labels != null)
                    labels.AddRange(settings.labels);

                min = 0f;
                // In label-list mode the range is the label indices, so 5 labels give min 0 and
                // max 4; with zero or one label, max stays at 1 so the range is never empty.
                max = Mathf.Max(1f, labels.Count - 1);
                return labels;
            }

            min = settings.min;
            // Equal bounds are widened by one unit so the step below is not zero.
            max = Mathf.Approximately(settings.max, settings.min) ? settings.min + 1f : settings.max;
            var steps = Mathf.Max(1, settings.steps);

            // The loop emits steps + 1 labels that include both ends; min 0, max 100 and steps 5
            // give a step of 20 and labels 0, 20, 40, 60, 80, 100.
            float step = (max - min) / steps;
            for (int i = 0; i <= steps; i++)
            {
                var value = min + step * i;
                labels.Add(value.ToString(settings.format));
            }

            return labels;
        }

        private static List<string> BuildDateLabels(DateRangeSettings settings)
        {
            var labels = new List<string>();
            if (settings == null) return labels;

            var start = settings.startDate.ToDateTime();
            var end = settings.endDate.ToDateTime();
            // Reversed bounds are swapped, so the labels always run forward in time.
            if (end < start)
            {
                (start, end) = (end, start);
            }

            var increment = Mathf.Max(1, settings.stepCount);
            // The end date is included when a step lands on it exactly; the default January 1 to
            // December 31 with a monthly step gives 12 labels, one per month. AddMonths clamps to
            // the month's last day, so stepping from January 31 moves to February 29 in 2024 and
            // keeps day 29 after that.
            for (var d = start; d <= end; )
            {
                labels.Add(d.ToString(settings.format));
                switch (settings.step)
                {
                    case DateStep.Day:
                        d = d.AddDays(increment);
                        break;
                    case DateStep.Week:
                        d = d.AddDays(7 * increment);
                        break;
                    case DateStep.Month:
                        d = d.AddMonths(increment);
                        break;
                }
            }

            return labels;
        }

        private static List<string> BuildPatternLabels(PatternSettings settings)
        {
            var labels = new List<string>();
            if (settings == null) return labels;

            // Count and step are clamped to at least 1, so at least one label is produced;
            // startIndex 1, step 2 and count 3 give "Item 1", "Item 3", "Item 5".
            var total = Mathf.Max(1, settings.count);
            var step = Mathf.Max(1, settings.step);
            var value = settings.startIndex;

            for (int i = 0; i < total; i++)
            {
                labels.Add(settings.pattern.Replace("{i}", value.ToString()));
                value += step;
            }

            return labels;
        }
    }

    /// <summary>
    /// Simple pooling helper for label objects.
    /// </summary>
    internal class LineChartGameObjectPool
    {
        /// <summary>
        /// Every object the pool has created, used by ReleaseAll to rebuild the available set and
        /// by Clear to destroy them.
        /// </summary>
        private readonly List<GameObject> _all = new List<GameObject>();
        /// <summary>
        /// Objects ready for reuse by Get; it is filled only by ReleaseAll.
        /// </summary>
        private readonly Stack<GameObject> _inactive = new Stack<GameObject>();

        public void ReleaseAll()
        {
            for (int i = 0; i < _all.Count; i++)
            {
                if (_all[i] != null)
                {
                    _all[i].SetActive(false);
                }
            }

            // The stack is rebuilt from _all rather than added to, so an object is never pushed
            // twice; destroyed entries are skipped but stay in _all.
            _inactive.Clear();
            for (int i = 0; i < _all.Count; i++)
            {
                if (_all[i] != null)
                {
                    _inactive.Push(_all[i]);
                }
            }
        }

        public GameObject Get(Transform parent, GameObject prefab, string name)
        {
            GameObject obj = null;
            // Destroyed objects left on the stack are popped and thrown away until a live one is
            // found.
            while (_inactive.Count > 0)
            {
                obj = _inactive.Pop();
                if (obj != null)
                {
                    break;
                }
            }

            if (obj == null)
            {
                // A new object is registered in _all, so the next ReleaseAll makes it reusable.
                obj = prefab != null
                    ? UnityEngine.Object.Instantiate(prefab)
                    : new GameObject(name);
                _all.Add(obj);
            }

            obj.name = name;
            // Passing false keeps the object's local position, rotation and scale under the new
            // parent.
            obj.transform.SetParent(parent, false);
            obj.SetActive(true);
            return obj;
        }

        public void Clear()
        {
            for (int i = 0; i < _all.Count; i++)
            {
                if (_all[i] != null)
                {
                    // DestroyImmediate removes the objects at once, and also works outside Play
                    // mode.
                    UnityEngine.Object.DestroyImmediate(_all[i]);
                }
            }

            _all.Clear();
            _inactive.Clear();
        }
    }
}
