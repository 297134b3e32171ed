/*
 * Builds and maintains a scrollable Unity UI chart. It finds or creates a ScrollRect, viewport,
 * content and layer roots, then draws grid and axis lines inside the scrolling content and keeps
 * axis labels in fixed gutters outside it. Each series is plotted as markers plus connected lines,
 * bars or a filled area. Edits only set dirty flags: Update applies them through
 * HandleAutoRefresh, with a delay in edit mode, and then re-places labels only when the visible
 * cell window has moved. Points come from a ScriptableObject dataset when one is selected and
 * assigned, otherwise from a serialized local list; BuildData compares each source's version
 * number with a cached one to skip redundant rebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.LineChart
{
    /// <summary>
    /// ExecuteAlways makes Awake, OnEnable, Update and OnValidate run in edit mode too, so the
    /// hierarchy is built and redrawn without entering play mode.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "TALLELIX.UIModule.Pentagram", "TALLELIX.UIModule.Pentagram", "Mn_PentagramGridChart")]
    public class Mn_LineChartGrid : MonoBehaviour
    {
        /// <summary>
        /// OnValidate clamps each component of cellSize to at least this value, which keeps the
        /// divisions by cell size in UpdateVisibleLabels away from zero when the size is set in the
        /// inspector.
        /// </summary>
        private const float MIN_CELL_SIZE = 4f;

        [Header("Auto Build")]
        [SerializeField] private bool autoBuild = true;
        /// <summary>
        /// In edit mode with autoBuild on, this makes HandleAutoRefresh apply pending work at most
        /// once per delay window instead of every editor Update.
        /// </summary>
        [SerializeField] private bool autoRebuildInEditor = true;
        /// <summary>
        /// Seconds of real time, measured with Time.realtimeSinceStartup, between the moment a
        /// rebuild is scheduled and the moment it is applied.
        /// </summary>
        [SerializeField, Min(0.05f)] private float editorRebuildDelay = 0.2f;

        [Header("Axes")]
        [SerializeField] private AxisLabelSettings xAxis = new AxisLabelSettings();
        [SerializeField] private YAxisSettings yAxis = new YAxisSettings();
        [SerializeField] private AxisDisplaySettings axisDisplay = new AxisDisplaySettings();

        [Header("Grid")]
        [SerializeField] private bool showGrid = true;
        /// <summary>
        /// Width of one column and height of one row in content units. The grid is column count
        /// times x by row count times y, for example 6 columns and 5 rows at 80 by 40 give 480 by
        /// 200.
        /// </summary>
        [SerializeField] private Vector2 cellSize = new Vector2(80f, 40f);
        [SerializeField, Min(1)] private int majorLineEvery = 4;
        [SerializeField, Min(0.5f)] private float minorLineThickness = 1f;
        [SerializeField, Min(0.5f)] private float majorLineThickness = 2f;
        [SerializeField] private Color minorLineColor = new Color(1f, 1f, 1f, 0.15f);
        [SerializeField] private Color majorLineColor = new Color(1f, 1f, 1f, 0.35f);
        [SerializeField] private bool showAxes = true;
        [SerializeField, Min(0.5f)] private float axisLineThickness = 2f;
        [SerializeField] private Color axisLineColor = Color.black;
        /// <summary>
        /// Together with axisLineThickness this sets the smallest distance of the bottom and left
        /// labels from the grid edge. The offset used is the larger of the configured offset and
        /// thickness plus padding, for example max(0, 2 + 6) = 8.
        /// </summary>
        [SerializeField, Min(0f)] private float labelPadding = 6f;

        [Header("Visualization")]
        [SerializeField] private bool showMarkers = true;
        /// <summary>
        /// Markers are square, with this value used for both width and height.
        /// </summary>
        [SerializeField] private float markerSize = 10f;
        /// <summary>
        /// Height of each line segment rect, measured across the segment because the rect is
        /// rotated along it.
        /// </summary>
        [SerializeField] private float lineThickness = 2f;
        /// <summary>
        /// Bars keep this fixed width whatever the cell width is.
        /// </summary>
        [SerializeField] private float barWidth = 26f;
        [SerializeField] private LineChartVisualizationMode visualizationMode = LineChartVisualizationMode.Lines;
        /// <summary>
        /// Used when a series has no marker prefab of its own. It may be null, and the pool then
        /// receives null as its prefab.
        /// </summary>
        [SerializeField] private GameObject markerPrefab;

        [Header("References")]
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform viewport;
        [SerializeField] private RectTransform content;
        [SerializeField] private RectTransform gridRoot;
        [SerializeField] private RectTransform labelsTopRoot;
        [SerializeField] private RectTransform labelsBottomRoot;
        [SerializeField] private RectTransform labelsLeftRoot;
        [SerializeField] private RectTransform labelsRightRoot;
        /// <summary>
        /// Parent of the four label gutters. It sits under this component's transform, outside the
        /// scrolling content, and gets a RectMask2D so labels outside it are clipped.
        /// </summary>
        [SerializeField] private RectTransform labelsRoot;
        [SerializeField] private RectTransform itemsRoot;
        [SerializeField] private RectTransform linesRoot;
        [SerializeField] private RectTransform barsRoot;
        [SerializeField] private RectTransform areaRoot;
        [SerializeField] private Mn_LineChartTooltip tooltip;

        [Header("Data")]
        [SerializeField] private bool useScriptableObject = true;
        [SerializeField] private SO_LineChartDataset dataset;
        [SerializeField] private LineChartData localData = new LineChartData();

        [Serializable]
        private class LineChartData
        {
            [HideInInspector]
            public int version;
            public List<LineChartSeries> series = new List<LineChartSeries>();
        }

        /// <summary>
        /// Each kind of object has its own pool instance, so releasing one kind during a rebuild
        /// leaves the others alone.
        /// </summary>
        private readonly LineChartGameObjectPool gridLinePool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool topLabelPool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool bottomLabelPool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool leftLabelPool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool rightLabelPool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool markerPool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool linePool = new LineChartGameObjectPool();
        private readonly LineChartGameObjectPool barPool = new LineChartGameObjectPool();
        /// <summary>
        /// Proxies for the label slots currently allocated in each gutter. UpdateVisibleLabels
        /// compares their counts with the number of visible cells.
        /// </summary>
        private readonly List<LineChartTextProxy> topLabels = new List<LineChartTextProxy>();
        private readonly List<LineChartTextProxy> bottomLabels = new List<LineChartTextProxy>();
        private readonly List<LineChartTextProxy> leftLabels = new List<LineChartTextProxy>();
        private readonly List<LineChartTextProxy> rightLabels = new List<LineChartTextProxy>();
        /// <summary>
        /// Fill components created for the current data build. They are not pooled: BuildData
        /// clears this list and destroys every child of areaRoot.
        /// </summary>
        private readonly List<Mn_LineChartAreaFill> areaFills = new List<Mn_LineChartAreaFill>();

        /// <summary>
        /// -1 matches no real version, so the next BuildData call does not skip. MarkDirty resets
        /// it to -1 whenever layout or labels change.
        /// </summary>
        private int cachedDataVersion = -1;
        /// <summary>
        /// Makes BuildData rebuild even when the source version equals cachedDataVersion. BuildData
        /// clears it after a rebuild.
        /// </summary>
        private bool forceDataRebuild = true;
        private bool hierarchyBuilt;
        /// <summary>
        /// A value of 0 means no edit-mode rebuild is scheduled. Otherwise it is the
        /// realtimeSinceStartup at which the next ApplyDirty may run.
        /// </summary>
        private float editorNextRebuildTime;
        /// <summary>
        /// Starts as All so the first ApplyDirty builds the grid, labels and data.
        /// </summary>
        private DirtyFlags dirtyFlags = DirtyFlags.All;
        private List<string> xLabels = new List<string>();
        private List<string> yLabels = new List<string>();
        /// <summary>
        /// yMin and yMax are filled as out parameters by BuildYLabels in EnsureLabelsCache. Until
        /// then they default to the range 0 to 1.
        /// </summary>
        private float yMin;
        private float yMax = 1f;
        /// <summary>
        /// Snapshot of the last label window placed by UpdateVisibleLabels. The -1 and
        /// float.MinValue starting values ensure that the first unforced call does not match it.
        /// </summary>
        private int lastXStart = -1;
        private int lastXCount = -1;
        private float lastXOffset = float.MinValue;
        private int lastYStart = -1;
        private int lastYCount = -1;
        private float lastYOffset = float.MinValue;

        /// <summary>
        /// ApplyDirty treats Layout as a full rebuild of grid, labels and data. Labels and Data
        /// trigger only their own build steps.
        /// </summary>
        [Flags]
        private enum DirtyFlags
        {
            None = 0,
            Layout = 1 << 0,
            Labels = 1 << 1,
            Data = 1 << 2,
            All = Layout | Labels | Data
        }

        /// <summary>
        /// BuildData shows only the root that matches the selected mode and builds only that mode's
        /// shapes.
        /// </summary>
        private enum LineChartVisualizationMode
        {
            Lines,
            Bars,
            Area
        }

        /// <summary>
        /// Static, so every chart instance shares one 1x1 white sprite that is tinted through
        /// Image.color.
        /// </summary>
        private static Sprite _fallbackSprite;

        /// <summary>
        /// Builds the hierarchy as early as possible so the root references exist before the first
        /// Update.
        /// </summary>
        private void Awake()
        {
            if (autoBuild)
            {
                BuildOrRepair();
            }
        }

        /// <summary>
        /// BuildOrRepair reuses children it finds by name and only creates what is missing. Marking
        /// everything dirty makes a re-enabled chart redraw on its next Update.
        /// </summary>
        private void OnEnable()
        {
            if (autoBuild)
            {
                BuildOrRepair();
            }

            MarkDirty(DirtyFlags.All);
        }

        /// <summary>
        /// Besides clamping inspector values, this bumps the local version so that edits to
        /// localData made in the inspector pass the version check in BuildData.
        /// </summary>
        private void OnValidate()
        {
            if (cellSize.x < MIN_CELL_SIZE) cellSize.x = MIN_CELL_SIZE;
            if (cellSize.y < MIN_CELL_SIZE) cellSize.y = MIN_CELL_SIZE;
            if (majorLineEvery < 1) majorLineEvery = 1;

            localData.version = localData.version == int.MaxValue ? 0 : localData.version + 1;

            if (autoBuild)
            {
                BuildOrRepair();
            }

            MarkDirty(DirtyFlags.All);
        }

        /// <summary>
        /// Pending rebuilds run before label placement, so labels are placed against the current
        /// content size. The unforced call returns early when the scroll window has not changed.
        /// </summary>
        private void Update()
        {
            HandleAutoRefresh();
            UpdateVisibleLabels(false);
        }

        /// <summary>
        /// Does nothing until BuildOrRepair has run, because the build steps need the root
        /// references. Outside the throttled edit-mode case, ApplyDirty runs every frame and
        /// returns at once when nothing is dirty.
        /// </summary>
        private void HandleAutoRefresh()
        {
            if (!hierarchyBuilt)
            {
                return;
            }

            if (autoBuild && !Application.isPlaying && autoRebuildInEditor)
            {
                if (editorNextRebuildTime <= 0f)
                {
                    // The first frame with no deadline schedules one. For example, at t = 10 with
                    // a 0.2 delay, work is applied on the first Update at or after 10.2, and the
                    // deadline then resets to 0.
                    editorNextRebuildTime = Time.realtimeSinceStartup + editorRebuildDelay;
                }
                if (Time.realtimeSinceStartup >= editorNextRebuildTime)
                {
                    editorNextRebuildTime = 0f;
                    ApplyDirty();
                }
                return;
            }

            ApplyDirty();
        }

        /// <summary>
        /// EnsureHierarchy reports true only when the ScrollRect, Viewport or Content had to be
        /// created. Layers added by EnsureLayer do not count, so adding only those does not mark
        /// the chart dirty here.
        /// </summary>
        public void BuildOrRepair()
        {
            bool created = EnsureHierarchy();
            hierarchyBuilt = true;
            if (created)
            {
                MarkDirty(DirtyFlags.All);
            }
        }

        /// <summary>
        /// Applies the rebuild right away instead of waiting for the next Update to call
        /// ApplyDirty.
        /// </summary>
        public void RebuildAll()
        {
            BuildOrRepair();
            MarkDirty(DirtyFlags.All);
            ApplyDirty();
        }

        /// <summary>
        /// MarkDirty(Labels) also resets the data cache, but ApplyDirty then rebuilds only labels
        /// unless a Data flag is already pending. The data is redrawn on the next Data or Layout
        /// apply.
        /// </summary>
        public void RefreshLabels()
        {
            BuildOrRepair();
            MarkDirty(DirtyFlags.Labels);
            ApplyDirty();
        }

        /// <summary>
        /// forceDataRebuild is needed because the dataset edit paths set cachedDataVersion to the
        /// dataset's current version before calling here. Without it, BuildData would see equal
        /// versions and skip the rebuild.
        /// </summary>
        public void RefreshData()
        {
            BuildOrRepair();
            forceDataRebuild = true;
            MarkDirty(DirtyFlags.Data);
            ApplyDirty();
        }

        /// <summary>
        /// With a dataset, clearing is left to the dataset. Locally, only the point lists are
        /// emptied, so each series keeps its other settings and its position in the list.
        /// </summary>
        public void ClearItems()
        {
            var active = GetActiveDataset();
            if (active != null)
            {
                active.Clear();
                cachedDataVersion = active.Version;
            }
            else
            {
                for (int i = 0; i < localData.series.Count; i++)
                {
                    if (localData.series[i] != null && localData.series[i].points != null)
                    {
                        localData.series[i].points.Clear();
                    }
                }
                localData.version = localData.version == int.MaxValue ? 0 : localData.version + 1;
            }

            RefreshData();
        }

        /// <summary>
        /// A null argument leaves that axis unchanged. The labels are copied into new lists, so
        /// later changes to the caller's lists do not reach the chart. Nothing is drawn here: the
        /// All flag is applied on the next Update.
        /// </summary>
        public void SetAxes(IList<string> xAxisLabels, IList<string> yAxisLabels)
        {
            if (xAxisLabels != null)
            {
                xAxis.mode = AxisLabelMode.CategoryList;
                xAxis.categories = new List<string>(xAxisLabels);
            }

            if (yAxisLabels != null)
            {
                yAxis.mode = YAxisMode.LabelList;
                yAxis.labels = new List<string>(yAxisLabels);
            }

            MarkDirty(DirtyFlags.All);
        }

        /// <summary>
        /// Shortcut that adds to series 0 as a row-index point.
        /// </summary>
        public void AddItem(int xIndex, int yIndex)
        {
            AddItem(0, xIndex, yIndex);
        }

        /// <summary>
        /// Discrete point: yIndex picks a row and yValue is unused. The series mode is overwritten
        /// on every add, so mixing overloads on one series changes how all of its points are
        /// plotted.
        /// </summary>
        public void AddItem(int seriesIndex, int xIndex, int yIndex)
        {
            var point = new LineChartDataPoint { xIndex = xIndex, yIndex = yIndex, yValue = 0f };
            AddPointToSeries(seriesIndex, point, LineChartSeriesMode.Discrete);
        }

        /// <summary>
        /// Numeric point: yValue is mapped through the yMin to yMax range, and yIndex is left at 0.
        /// </summary>
        public void AddItem(int seriesIndex, int xIndex, float yValue)
        {
            var point = new LineChartDataPoint { xIndex = xIndex, yIndex = 0, yValue = yValue };
            AddPointToSeries(seriesIndex, point, LineChartSeriesMode.Numeric);
        }

        /// <summary>
        /// In the local branch, out-of-range indices return before RefreshData, so nothing changes
        /// or redraws. The dataset branch always refreshes.
        /// </summary>
        public void RemoveItem(int seriesIndex, int pointIndex)
        {
            var active = GetActiveDataset();
            if (active != null)
            {
                active.RemovePoint(seriesIndex, pointIndex);
                cachedDataVersion = active.Version;
            }
            else
            {
                if (seriesIndex < 0 || seriesIndex >= localData.series.Count) return;
                if (localData.series[seriesIndex].points == null) return;
                if (pointIndex < 0 || pointIndex >= localData.series[seriesIndex].points.Count) return;

                localData.series[seriesIndex].points.RemoveAt(pointIndex);
                localData.version = localData.version == int.MaxValue ? 0 : localData.version + 1;
            }

            RefreshData();
        }

        /// <summary>
        /// Replaces a point with row-index coordinates and switches the series to Discrete mode.
        /// </summary>
        public void UpdateItem(int seriesIndex, int pointIndex, int xIndex, int yIndex)
        {
            var point = new LineChartDataPoint { xIndex = xIndex, yIndex = yIndex, yValue = 0f };
            UpdatePointInSeries(seriesIndex, pointIndex, point, LineChartSeriesMode.Discrete);
        }

        /// <summary>
        /// Replaces a point with a numeric value and switches the series to Numeric mode.
        /// </summary>
        public void UpdateItem(int seriesIndex, int pointIndex, int xIndex, float yValue)
        {
            var point = new LineChartDataPoint { xIndex = xIndex, yIndex = 0, yValue = yValue };
            UpdatePointInSeries(seriesIndex, pointIndex, point, LineChartSeriesMode.Numeric);
        }

        /// <summary>
        /// seriesIndex must not be negative, because the series list is indexed directly after
        /// padding. For example, a list of 1 series with index 3 grows to 4, with empty series at 1
        /// and 2.
        /// </summary>
        private void AddPointToSeries(int seriesIndex, LineChartDataPoint point, LineChartSeriesMode mode)
        {
            var active = GetActiveDataset();
            if (active != null)
            {
                EnsureSeriesExists(active.series, seriesIndex);
                active.series[seriesIndex].mode = mode;
                active.AddPoint(seriesIndex, point);
                cachedDataVersion = active.Version;
            }
            else
            {
                EnsureSeriesExists(localData.series, seriesIndex);
                localData.series[seriesIndex].mode = mode;
                if (localData.series[seriesIndex].points == null)
                    localData.series[seriesIndex].points = new List<LineChartDataPoint>();
                localData.series[seriesIndex].points.Add(point);
                localData.version = localData.version == int.MaxValue ? 0 : localData.version + 1;
            }

            RefreshData();
        }

        /// <summary>
        /// In the local branch the series is padded and its mode set even when pointIndex is
        /// invalid. The method then returns without bumping the version or refreshing.
        /// </summary>
        private void UpdatePointInSeries(int seriesIndex, int pointIndex, LineChartDataPoint point, LineChartSeriesMode mode)
        {
            var active = GetActiveDataset();
            if (active != null)
            {
                EnsureSeriesExists(active.series, seriesIndex);
                active.series[seriesIndex].mode = mode;
                active.UpdatePoint(seriesIndex, pointIndex, point);
                cachedDataVersion = active.Version;
            }
            else
            {
                EnsureSeriesExists(localData.series, seriesIndex);
                localData.series[seriesIndex].mode = mode;
                if (localData.series[seriesIndex].points == null) return;
                if (pointIndex < 0 || pointIndex >= localData.series[seriesIndex].points.Count) return;
                localData.series[seriesIndex].points[pointIndex] = point;
                localData.version = localData.version == int.MaxValue ? 0 : localData.version + 1;
            }

            RefreshData();
        }

        /// <summary>
        /// Appends default series until seriesIndex is a valid index. A list already long enough is
        /// left as it is.
        /// </summary>
        private void EnsureSeriesExists(List<LineChartSeries> list, int seriesIndex)
        {
            if (list == null) return;
            while (list.Count <= seriesIndex)
            {
                list.Add(new LineChartSeries());
            }
        }

        /// <summary>
        /// Layout and label changes can change xLabels.Count and the y row count, which
        /// GetXPosition and GetYRows use to place points. That is why they also invalidate the data
        /// cache.
        /// </summary>
        private void MarkDirty(DirtyFlags flags)
        {
            dirtyFlags |= flags;
            if ((flags & (DirtyFlags.Layout | DirtyFlags.Labels)) != 0)
            {
                cachedDataVersion = -1;
                forceDataRebuild = true;
            }
        }

        /// <summary>
        /// The Layout path runs the grid first because BuildGrid refreshes xLabels, yLabels and the
        /// y range through EnsureLabelsCache, and the later steps read them. Without Layout, the
        /// steps use lists refreshed by the last EnsureLabelsCache call.
        /// </summary>
        private void ApplyDirty()
        {
            if (dirtyFlags == DirtyFlags.None)
            {
                return;
            }

            // Labels are placed before data in both paths.
            if ((dirtyFlags & DirtyFlags.Layout) != 0)
            {
                BuildGrid();
                BuildLabels();
                BuildData();
            }
            else
            {
                if ((dirtyFlags & DirtyFlags.Labels) != 0)
                {
                    BuildLabels();
                }
                if ((dirtyFlags & DirtyFlags.Data) != 0)
                {
                    BuildData();
                }
            }

            // Every flag is cleared after one pass, including any the build steps might have set.
            dirtyFlags = DirtyFlags.None;
        }

        /// <summary>
        /// Re-reads the axis settings, releases all pooled grid and axis lines and draws them
        /// again. When both grid and axes are hidden, it returns before resizing content, so the
        /// content keeps its previous size.
        /// </summary>
        private void BuildGrid()
        {
            EnsureLabelsCache();

            gridLinePool.ReleaseAll();
            if (gridRoot != null)
            {
                gridRoot.gameObject.SetActive(showGrid || showAxes);
            }
            if (!showGrid && !showAxes)
            {
                return;
            }

            // With no x labels there is still one column, so the grid and content never collapse
            // to zero width.
            int xCount = Mathf.Max(1, xLabels.Count);
            int yCount = GetYRows();
            Vector2 gridSize = new Vector2(xCount * cellSize.x, yCount * cellSize.y);
            if (content != null)
            {
                content.sizeDelta = gridSize;
            }

            if (gridRoot == null)
            {
                return;
            }

            // Build grid lines
            if (showGrid)
            {
                // Draws xCount + 1 vertical lines so both outer edges get one. For example, 6
                // columns at 80 give lines at x = 0, 80, ..., 480.
                for (int i = 0; i <= xCount; i++)
                {
                    bool major = i % majorLineEvery == 0;
                    CreateGridLine(true, i, major, gridSize);
                }

                // Draws yCount + 1 horizontal lines, one at each row boundary from the bottom.
                for (int i = 0; i <= yCount; i++)
                {
                    bool major = i % majorLineEvery == 0;
                    CreateGridLine(false, i, major, gridSize);
                }
            }

            // Build axis lines last so they appear above the grid
            if (showAxes)
            {
                // Vertical axis line (at x = 0)
                CreateAxisLine(true, gridSize);
                
                // Horizontal axis line (at y = 0)
                CreateAxisLine(false, gridSize);
            }
        }

        /// <summary>
        /// EnsureRect anchors at the bottom-left with a centred pivot, so anchoredPosition is the
        /// line's centre. A vertical line at index i sits at i * cellSize.x and is centred at half
        /// the grid height so it spans the whole grid.
        /// </summary>
        private void CreateGridLine(bool vertical, int index, bool major, Vector2 gridSize)
        {
            var go = gridLinePool.Get(gridRoot, null, "GridLine");
            var rect = EnsureRect(go);
            var image = go.GetComponent<Image>();
            if (image == null) image = go.AddComponent<Image>();
            ApplyBasicImageStyle(image, GetFallbackSprite(), major ? majorLineColor : minorLineColor);

            float thickness = major ? majorLineThickness : minorLineThickness;
            // Rotation is reset because the pool may hand back an object that was used with a
            // rotation.
            rect.localRotation = Quaternion.identity;

            if (vertical)
            {
                rect.sizeDelta = new Vector2(thickness, gridSize.y);
                rect.anchoredPosition = new Vector2(index * cellSize.x, gridSize.y * 0.5f);
            }
            else
            {
                rect.sizeDelta = new Vector2(gridSize.x, thickness);
                rect.anchoredPosition = new Vector2(gridSize.x * 0.5f, index * cellSize.y);
            }
        }

        /// <summary>
        /// Uses the grid-line pool, so axis lines are released together with the grid in BuildGrid.
        /// Because they are drawn after the grid lines, they draw over them.
        /// </summary>
        private void CreateAxisLine(bool vertical, Vector2 gridSize)
        {
            var go = gridLinePool.Get(gridRoot, null, "AxisLine");
            var rect = EnsureRect(go);
            var image = go.GetComponent<Image>();
            if (image == null) image = go.AddComponent<Image>();
            ApplyBasicImageStyle(image, GetFallbackSprite(), axisLineColor);

            rect.localRotation = Quaternion.identity;

            if (vertical)
            {
                // Vertical axis at x = 0 (left edge)
                rect.sizeDelta = new Vector2(axisLineThickness, gridSize.y);
                rect.anchoredPosition = new Vector2(0f, gridSize.y * 0.5f);
            }
            else
            {
                // Horizontal axis at y = 0 (bottom edge)
                rect.sizeDelta = new Vector2(gridSize.x, axisLineThickness);
                rect.anchoredPosition = new Vector2(gridSize.x * 0.5f, 0f);
            }
        }

        /// <summary>
        /// Only the top and right rows are emptied here. The bottom and left rows keep their slots,
        /// and the forced UpdateVisibleLabels call re-places every row whatever the scroll
        /// position.
        /// </summary>
        private void BuildLabels()
        {
            if (labelsTopRoot != null)
            {
                // Each row shows as its axis display setting says; top and right are emptied on
                // every label rebuild and refilled by UpdateVisibleLabels while shown.
                labelsTopRoot.gameObject.SetActive(axisDisplay.showTop);
            }
            if (labelsRightRoot != null)
            {
                labelsRightRoot.gameObject.SetActive(axisDisplay.showRight);
            }

            ReleaseLabelRow(topLabels, topLabelPool);
            ReleaseLabelRow(rightLabels, rightLabelPool);

            if (labelsBottomRoot != null)
            {
                labelsBottomRoot.gameObject.SetActive(axisDisplay.showBottom);
            }
            if (labelsLeftRoot != null)
            {
                labelsLeftRoot.gameObject.SetActive(axisDisplay.showLeft);
            }

            UpdateVisibleLabels(true);
        }

        /// <summary>
        /// Releases the whole pool and allocates count new slots, so a row is rebound in full
        /// whenever its visible count changes. Example: widening the viewport from 5 to 6 visible
        /// cells rebuilds all 6.
        /// </summary>
        private void EnsureLabelCount(List<LineChartTextProxy> cache, LineChartGameObjectPool pool, int count, RectTransform root)
        {
            pool.ReleaseAll();
            cache.Clear();

            for (int i = 0; i < count; i++)
            {
                var go = pool.Get(root, axisDisplay.labelPrefab, "Label");
                if (go.GetComponent<RectTransform>() == null) go.AddComponent<RectTransform>();

                // Ensure we have a valid proxy/component
                var proxy = LineChartTextProxy.Bind(go);
                // When the label prefab yields no usable proxy, a legacy Text with the built-in
                // Arial font is added so the slot can still show text.
                if (proxy == null || !proxy.IsValid())
                {
                    var text = go.GetComponent<Text>();
                    if (text == null) text = go.AddComponent<Text>();
                    text.text = string.Empty;
                    if (text.font == null)
                    {
                        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                    }
                    text.alignment = TextAnchor.MiddleCenter;
                    proxy = LineChartTextProxy.Bind(go);
                }

                // Bottom-left anchor with a centred pivot, matching how PlaceLabel positions each
                // label by its centre.
                var rect = go.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.zero;
                rect.pivot = new Vector2(0.5f, 0.5f);
                cache.Add(proxy);
            }
        }

        /// <summary>
        /// Empties the slot list and releases its pooled objects together, so the list never holds
        /// a proxy for a released object.
        /// </summary>
        private void ReleaseLabelRow(List<LineChartTextProxy> cache, LineChartGameObjectPool pool)
        {
            cache.Clear();
            pool.ReleaseAll();
        }

        /// <summary>
        /// Works out which cells the viewport shows and places one label slot per visible column
        /// and row. It runs every frame from Update and returns early when the window is unchanged,
        /// unless force is set. It needs the bottom and left roots, the viewport and the content.
        /// </summary>
        private void UpdateVisibleLabels(bool force)
        {
            if (labelsBottomRoot == null || labelsLeftRoot == null || viewport == null || content == null)
            {
                return;
            }

            EnsureLabelsCache();

            float bottomOffset = Mathf.Max(axisDisplay.bottomOffset, axisLineThickness + labelPadding);
            float leftOffset = Mathf.Max(axisDisplay.leftOffset, axisLineThickness + labelPadding);

            float viewportW = viewport.rect.width;
            float viewportH = viewport.rect.height;
            // Content moves in the negative direction as the user scrolls right or up, so the
            // negated position is the scroll distance in content units.
            float baseX = -content.anchoredPosition.x;
            float baseY = -content.anchoredPosition.y;
            // Example: cell width 80 with content at x = -200 gives baseX 200, startX 2 and
            // offsetX 40. A viewport 300 wide gives countX = ceil(3.75) + 1 = 5. The extra slot
            // covers partly visible cells at both edges.
            int startX = Mathf.Max(0, Mathf.FloorToInt(baseX / cellSize.x));
            int startY = Mathf.Max(0, Mathf.FloorToInt(baseY / cellSize.y));
            int countX = Mathf.Max(1, Mathf.CeilToInt(viewportW / cellSize.x) + 1);
            int countY = Mathf.Max(1, Mathf.CeilToInt(viewportH / cellSize.y) + 1);

            // When the content is pulled past its start, startX is clamped to 0 and the offset
            // turns negative, so the labels move right with the content.
            float offsetX = baseX - (startX * cellSize.x);
            float offsetY = baseY - (startY * cellSize.y);

            // Float offsets are compared with Mathf.Approximately, so tiny scroll jitter does not
            // re-place every label.
            if (!force && startX == lastXStart && countX == lastXCount && Mathf.Approximately(offsetX, lastXOffset) &&
                startY == lastYStart && countY == lastYCount && Mathf.Approximately(offsetY, lastYOffset))
            {
                return;
            }

            lastXStart = startX;
            lastXCount = countX;
            lastXOffset = offsetX;
            lastYStart = startY;
            lastYCount = countY;
            lastYOffset = offsetY;

            // Bottom and left rows are always kept at the visible count. Top and right are filled
            // only while shown; otherwise they stay empty, and PlaceLabel returns for them because
            // the slot is beyond the row.
            if (bottomLabels.Count != countX)
            {
                EnsureLabelCount(bottomLabels, bottomLabelPool, countX, labelsBottomRoot);
            }
            if (axisDisplay.showTop && topLabels.Count != countX)
            {
                EnsureLabelCount(topLabels, topLabelPool, countX, labelsTopRoot);
            }
            if (leftLabels.Count != countY)
            {
                EnsureLabelCount(leftLabels, leftLabelPool, countY, labelsLeftRoot);
            }
            if (axisDisplay.showRight && rightLabels.Count != countY)
            {
                EnsureLabelCount(rightLabels, rightLabelPool, countY, labelsRightRoot);
            }

            for (int i = 0; i < countX; i++)
            {
                // Label gutters sit outside the scrolling content, so each label is moved by hand.
                // It is centred in its cell and shifted back by the sub-cell offset to follow the
                // scroll. The top row sits above the viewport.
                float x = i * cellSize.x - offsetX + cellSize.x * 0.5f;
                PlaceLabel(bottomLabels, i, new Vector2(x, -bottomOffset), xLabels, startX + i);
                PlaceLabel(topLabels, i, new Vector2(x, viewportH + axisDisplay.topOffset), xLabels, startX + i);
            }

            // A numeric range labels the grid lines its values fall on; a label list names rows,
            // so its labels sit in the middle of their cell.
            float yLabelShift = yAxis.mode == YAxisMode.NumericRange ? 0f : cellSize.y * 0.5f;
            for (int i = 0; i < countY; i++)
            {
                // In numeric-range mode the shift is 0, so the label for value index i sits on
                // grid line i. For example, with 40-high cells and no scroll, label 2 is at y =
                // 80.
                float y = i * cellSize.y - offsetY + yLabelShift;
                PlaceLabel(leftLabels, i, new Vector2(-leftOffset, y), yLabels, startY + i);
                PlaceLabel(rightLabels, i, new Vector2(viewportW + axisDisplay.rightOffset, y), yLabels, startY + i);
            }
        }

        /// <summary>
        /// Moves one slot and shows it only when index names an existing label. Slots past the last
        /// column or row are hidden, and their old text is left in place.
        /// </summary>
        private void PlaceLabel(List<LineChartTextProxy> row, int slot, Vector2 position, List<string> texts, int index)
        {
            if (slot >= row.Count) return;
            var rect = EnsureRect(row[slot]);
            if (rect == null) return;

            rect.anchoredPosition = position;
            bool active = index >= 0 && index < texts.Count;
            row[slot].SetActive(active);
            if (active)
            {
                row[slot].SetText(texts[index]);
                row[slot].SetFontSize(axisDisplay.fontSize);
                row[slot].SetColor(axisDisplay.labelColor);
            }
        }

        /// <summary>
        /// Needs all four data roots. It rebuilds only when forced or when the active source's
        /// version differs from the cached one, and it updates the cache before drawing.
        /// </summary>
        private void BuildData()
        {
            if (itemsRoot == null || linesRoot == null || barsRoot == null || areaRoot == null)
            {
                return;
            }

            var active = GetActiveDataset();
            int version = active != null ? active.Version : localData.version;
            if (!forceDataRebuild && version == cachedDataVersion)
            {
                return;
            }

            cachedDataVersion = version;
            forceDataRebuild = false;

            markerPool.ReleaseAll();
            linePool.ReleaseAll();
            barPool.ReleaseAll();
            areaFills.Clear();

            // Area fills are not pooled. Every child of areaRoot is destroyed, in reverse order so
            // the child indices stay valid while removing.
            for (int i = areaRoot.childCount - 1; i >= 0; i--)
            {
                DestroySafe(areaRoot.GetChild(i).gameObject);
            }

            // Only the selected mode's root is active. Markers live under itemsRoot and appear in
            // every mode while showMarkers is on.
            linesRoot.gameObject.SetActive(visualizationMode == LineChartVisualizationMode.Lines);
            barsRoot.gameObject.SetActive(visualizationMode == LineChartVisualizationMode.Bars);
            areaRoot.gameObject.SetActive(visualizationMode == LineChartVisualizationMode.Area);

            var allSeries = active != null ? active.series : localData.series;
            if (allSeries == null)
            {
                return;
            }

            // Numeric series map onto the full grid height, which is at least one row. Example: 5
            // y labels at 40 each give 200 (160 for a numeric range, see GetYRows).
            float chartHeight = GetYRows() * cellSize.y;

            for (int sIdx = 0; sIdx < allSeries.Count; sIdx++)
            {
                var series = allSeries[sIdx];
                // Series that are null, disabled or empty are skipped, but their index still
                // advances, so marker series indices match positions in the source list.
                if (series == null || !series.enabled || series.points == null || series.points.Count == 0) continue;

                // Sorting a copy leaves the stored point order untouched and connects lines and
                // areas in x order. List.Sort is not stable, so points with the same x may be
                // joined in either order.
                var sorted = new List<LineChartDataPoint>(series.points);
                sorted.Sort((a, b) => a.xIndex.CompareTo(b.xIndex));

                var chartPoints = new List<Vector2>();
                for (int i = 0; i < sorted.Count; i++)
                {
                    var p = sorted[i];
                    float x = GetXPosition(p.xIndex);
                    // Each point uses its own series' mode: numeric values are scaled over the
                    // whole chart height, and discrete points go to the centre of their row.
                    float y = series.mode == LineChartSeriesMode.Numeric ? GetYPosition(p.yValue, chartHeight) : GetYPositionFromIndex(p.yIndex);
                    chartPoints.Add(new Vector2(x, y));

                    if (showMarkers)
                    {
                        CreateMarker(series, sIdx, p, new Vector2(x, y));
                    }

                    if (visualizationMode == LineChartVisualizationMode.Bars)
                    {
                        CreateBar(series, new Vector2(x, y), chartHeight);
                    }
                }

                if (visualizationMode == LineChartVisualizationMode.Lines)
                {
                    CreateLines(series, chartPoints);
                }

                if (visualizationMode == LineChartVisualizationMode.Area)
                {
                    CreateArea(series, chartPoints, chartHeight);
                }
            }
        }

        /// <summary>
        /// A series' own marker prefab takes priority over the chart-wide one. The marker is
        /// centred on the plotted point and tinted with the series colour.
        /// </summary>
        private void CreateMarker(LineChartSeries series, int seriesIndex, LineChartDataPoint data, Vector2 position)
        {
            var go = markerPool.Get(itemsRoot, series.markerPrefab != null ? series.markerPrefab : markerPrefab, "Marker");
            var rect = EnsureRect(go);
            rect.sizeDelta = new Vector2(markerSize, markerSize);
            rect.anchoredPosition = position;

            var image = go.GetComponent<Image>();
            if (image == null) image = go.AddComponent<Image>();
            ApplyBasicImageStyle(image, GetFallbackSprite(), series.color);

            // A marker prefab carrying a point gets the plotted values and shows them in the tooltip on hover.
            var point = go.GetComponent<Mn_LineChartPoint>();
            if (point == null) return;
            point.seriesIndex = seriesIndex;
            point.xIndex = data.xIndex;
            point.value = series.mode == LineChartSeriesMode.Numeric ? data.yValue : data.yIndex;
            // The x label index is clamped. For example, xIndex 9 with 6 labels shows the label at
            // index 5, and with no labels the text is empty.
            point.xLabel = xLabels.Count > 0 ? xLabels[Mathf.Clamp(data.xIndex, 0, xLabels.Count - 1)] : "";
            point.seriesName = series.name;
            // The delegate fields are overwritten rather than added to, so a pooled marker reused
            // in a later build never keeps earlier handlers.
            point.onHoverEnter = ShowTooltip;
            point.onHoverExit = HideTooltip;
        }

        /// <summary>
        /// Passes the marker's world position so the tooltip can be placed next to the hovered
        /// point.
        /// </summary>
        private void ShowTooltip(Mn_LineChartPoint point)
        {
            if (tooltip != null) tooltip.Show(point.xLabel, point.seriesName, point.value, point.metadata, point.transform.position);
        }

        private void HideTooltip(Mn_LineChartPoint point)
        {
            if (tooltip != null) tooltip.Hide();
        }

        /// <summary>
        /// Draws each pair of neighbouring points as a rect stretched to the segment length,
        /// centred at the midpoint and rotated by its angle. Example: from (40,20) to (120,80) the
        /// delta is (80,60), giving length 100, centre (80,50) and an angle of about 36.87 degrees.
        /// Segments of 0.01 or less, from coincident points, are skipped.
        /// </summary>
        private void CreateLines(LineChartSeries series, List<Vector2> points)
        {
            if (points.Count < 2) return;

            for (int i = 0; i < points.Count - 1; i++)
            {
                var start = points[i];
                var end = points[i + 1];
                var delta = end - start;
                float length = delta.magnitude;
                if (length <= 0.01f) continue;

                var go = linePool.Get(linesRoot, null, "Line");
                var rect = EnsureRect(go);
                rect.sizeDelta = new Vector2(length, lineThickness);
                rect.anchoredPosition = (start + end) * 0.5f;
                rect.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);

                var image = go.GetComponent<Image>();
                if (image == null) image = go.AddComponent<Image>();
                ApplyBasicImageStyle(image, GetFallbackSprite(), series.color);
            }
        }

        /// <summary>
        /// The bar runs between the baseline and the point, so values below the baseline hang
        /// downward. Example: baseline 80 and point y 20 give height 60 centred at y = 50. Bars of
        /// 0.01 or less are not created.
        /// </summary>
        private void CreateBar(LineChartSeries series, Vector2 point, float chartHeight)
        {
            float baseline = GetBaseline(chartHeight);
            float height = Mathf.Abs(point.y - baseline);
            if (height <= 0.01f) return;

            var go = barPool.Get(barsRoot, null, "Bar");
            var rect = EnsureRect(go);
            rect.sizeDelta = new Vector2(barWidth, height);
            rect.anchoredPosition = new Vector2(point.x, (point.y + baseline) * 0.5f);

            var image = go.GetComponent<Image>();
            if (image == null) image = go.AddComponent<Image>();
            ApplyBasicImageStyle(image, GetFallbackSprite(), series.color);
        }

        /// <summary>
        /// Closes the polygon down to the baseline: first (x0, baseline), then the points, then
        /// (xn, baseline). A new fill object is created per series on each data build, and its
        /// alpha is fixed at 0.25 whatever the series colour's alpha.
        /// </summary>
        private void CreateArea(LineChartSeries series, List<Vector2> points, float chartHeight)
        {
            if (points.Count < 2) return;
            float baseline = GetBaseline(chartHeight);

            var polyPoints = new List<Vector2>();
            polyPoints.Add(new Vector2(points[0].x, baseline));
            polyPoints.AddRange(points);
            polyPoints.Add(new Vector2(points[points.Count - 1].x, baseline));

            var fillGo = new GameObject("AreaFill", typeof(RectTransform), typeof(Mn_LineChartAreaFill));
            fillGo.transform.SetParent(areaRoot, false);
            var fillRect = fillGo.GetComponent<RectTransform>();
            // The fill's pivot and anchors sit at the content's bottom-left, so the polygon points
            // can use the same coordinates as markers and lines.
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = Vector2.zero;
            fillRect.pivot = Vector2.zero;

            var area = fillGo.GetComponent<Mn_LineChartAreaFill>();
            area.color = new Color(series.color.r, series.color.g, series.color.b, 0.25f);
            area.SetPoints(polyPoints);
            areaFills.Add(area);
        }

        /// <summary>
        /// The baseline is the height of value 0 on the numeric scale. Example: range -50 to 50 on
        /// a chart 160 high gives 80. For a range of 10 to 20, zero maps to the bottom at 0.
        /// </summary>
        private float GetBaseline(float chartHeight)
        {
            float baseline = GetYPosition(0f, chartHeight);
            if (baseline < 0f || baseline > chartHeight) baseline = 0f;
            return baseline;
        }

        /// <summary>
        /// Returns the centre of the point's column. Indices outside the labels are pinned to the
        /// first or last column; for example, index 2 at width 80 gives 200.
        /// </summary>
        private float GetXPosition(int xIndex)
        {
            int cols = Mathf.Max(1, xLabels.Count);
            xIndex = Mathf.Clamp(xIndex, 0, cols - 1);
            return xIndex * cellSize.x + cellSize.x * 0.5f;
        }

        /// <summary>
        /// One row per y label, except for a numeric range: its steps + 1 labels sit on the lines
        /// around steps rows, so its values span the grid from bottom to top line.
        /// </summary>
        private int GetYRows()
        {
            // With no labels at all there is still one row, so chartHeight and the row clamps stay
            // positive.
            return Mathf.Max(1, yAxis.mode == YAxisMode.NumericRange ? yLabels.Count - 1 : yLabels.Count);
        }

        /// <summary>
        /// Returns the centre of a row, with the index clamped to the existing rows. For example,
        /// row 1 at height 40 gives 60.
        /// </summary>
        private float GetYPositionFromIndex(int yIndex)
        {
            int rows = GetYRows();
            yIndex = Mathf.Clamp(yIndex, 0, rows - 1);
            return yIndex * cellSize.y + cellSize.y * 0.5f;
        }

        /// <summary>
        /// Mathf.InverseLerp clamps, so out-of-range values land on the top or bottom edge. Equal
        /// bounds are widened by 1 so the range never has zero width. Example: 25 in 0 to 100 on a
        /// chart 160 high gives 40.
        /// </summary>
        private float GetYPosition(float value, float chartHeight)
        {
            float min = yMin;
            float max = Mathf.Approximately(yMax, yMin) ? yMin + 1f : yMax;
            return Mathf.InverseLerp(min, max, value) * chartHeight;
        }

        /// <summary>
        /// Regenerates both label lists and the numeric y range from the axis settings. It runs on
        /// every grid build and on every UpdateVisibleLabels pass, before the early-out check.
        /// </summary>
        private void EnsureLabelsCache()
        {
            xLabels = LineChartAxisUtils.BuildXLabels(xAxis);
            yLabels = LineChartAxisUtils.BuildYLabels(yAxis, out yMin, out yMax);
        }

        /// <summary>
        /// Returns null when the local list is selected or when no dataset is assigned, and every
        /// caller then uses localData.
        /// </summary>
        private SO_LineChartDataset GetActiveDataset()
        {
            return useScriptableObject ? dataset : null;
        }

        /// <summary>
        /// Overwrites whatever anchors and pivot an object or prefab had. Every chart item is
        /// positioned from its parent's bottom-left corner by its own centre.
        /// </summary>
        private RectTransform EnsureRect(GameObject obj)
        {
            var rect = obj.GetComponent<RectTransform>();
            if (rect == null) rect = obj.AddComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            return rect;
        }

        private void ApplyBasicImageStyle(Image image, Sprite sprite, Color color)
        {
            if (image == null) return;
            // A sprite already on the image, for example from a prefab, is kept. The fallback is
            // only filled in when none is set.
            if (image.sprite == null && sprite != null)
            {
                image.sprite = sprite;
            }
            image.type = Image.Type.Simple;
            image.color = color;
            // Chart graphics are made non-raycast so that they do not take pointer events.
            image.raycastTarget = false;
        }

        /// <summary>
        /// Created once on first use and shared. A 1x1 white texture lets each Image show exactly
        /// its tint colour.
        /// </summary>
        private static Sprite GetFallbackSprite()
        {
            if (_fallbackSprite != null)
            {
                return _fallbackSprite;
            }

            var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            _fallbackSprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            return _fallbackSprite;
        }

        /// <summary>
        /// Returns null when the proxy or its RectTransform is missing, and PlaceLabel then skips
        /// that slot.
        /// </summary>
        private RectTransform EnsureRect(LineChartTextProxy proxy)
        {
            if (proxy == null) return null;
            var rect = proxy.GetRectTransform();
            if (rect == null) return null;

            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            return rect;
        }

        /// <summary>
        /// For the ScrollRect, Viewport and Content, it uses the serialized reference first, then
        /// looks for an existing child, and creates one only as a last resort. It returns whether
        /// any of those three was created. The ScrollRect search includes inactive children.
        /// </summary>
        private bool EnsureHierarchy()
        {
            bool created = false;

            if (scrollRect == null)
            {
                scrollRect = GetComponentInChildren<ScrollRect>(true);
            }

            if (scrollRect == null)
            {
                var go = new GameObject("LineChartScrollRect", typeof(RectTransform), typeof(ScrollRect));
                go.transform.SetParent(transform, false);
                scrollRect = go.GetComponent<ScrollRect>();
                created = true;
            }

            SetupStretchRect(scrollRect.GetComponent<RectTransform>());

            if (viewport == null)
            {
                var viewportTransform = scrollRect.transform.Find("Viewport");
                if (viewportTransform != null)
                {
                    viewport = viewportTransform.GetComponent<RectTransform>();
                }
            }
            if (viewport == null)
            {
                // The Mask clips the content to the viewport, and showMaskGraphic off keeps the
                // viewport's Image from being drawn.
                var viewportGo = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(Mask));
                viewportGo.transform.SetParent(scrollRect.transform, false);
                viewport = viewportGo.GetComponent<RectTransform>();
                var mask = viewportGo.GetComponent<Mask>();
                mask.showMaskGraphic = false;
                created = true;
            }
            SetupStretchRect(viewport);

            if (content == null)
            {
                var contentTransform = viewport.transform.Find("Content");
                if (contentTransform != null)
                {
                    content = contentTransform.GetComponent<RectTransform>();
                }
            }
            if (content == null)
            {
                var contentGo = new GameObject("Content", typeof(RectTransform));
                contentGo.transform.SetParent(viewport.transform, false);
                content = contentGo.GetComponent<RectTransform>();
                created = true;
            }
            SetupContentRect(content);

            scrollRect.viewport = viewport;
            scrollRect.content = content;
            scrollRect.horizontal = true;
            scrollRect.vertical = true;

            // The cast requires this component to be on an object with a RectTransform. The
            // gutters are placed outside the scroll content so labels stay fixed while the content
            // moves.
            labelsRoot = EnsureLayer((RectTransform)transform, labelsRoot, "Gutters");
            SetupStretchRect(labelsRoot);
            if (labelsRoot.GetComponent<RectMask2D>() == null)
            {
                labelsRoot.gameObject.AddComponent<RectMask2D>();
            }

            // When created fresh, each layer is appended as the last child in this order. Unity UI
            // draws later siblings over earlier ones, so new area fills draw over bars, lines and
            // markers.
            gridRoot = EnsureLayer(content, gridRoot, "Grid");
            labelsTopRoot = EnsureLayer(labelsRoot, labelsTopRoot, "LabelsTop");
            labelsBottomRoot = EnsureLayer(labelsRoot, labelsBottomRoot, "LabelsBottom");
            labelsLeftRoot = EnsureLayer(labelsRoot, labelsLeftRoot, "LabelsLeft");
            labelsRightRoot = EnsureLayer(labelsRoot, labelsRightRoot, "LabelsRight");
            itemsRoot = EnsureLayer(content, itemsRoot, "Items");
            linesRoot = EnsureLayer(content, linesRoot, "Lines");
            barsRoot = EnsureLayer(content, barsRoot, "Bars");
            areaRoot = EnsureLayer(content, areaRoot, "Area");

            return created;
        }

        /// <summary>
        /// Looks for the layer by reference, then by child name, and creates it if neither exists.
        /// A layer found under another parent is moved here. Anchors, pivot and position are reset
        /// to the parent's bottom-left on every call, so manual offsets on a layer are undone.
        /// </summary>
        private RectTransform EnsureLayer(RectTransform parent, RectTransform current, string name)
        {
            if (current == null)
            {
                var child = parent.Find(name);
                if (child != null)
                {
                    current = child.GetComponent<RectTransform>();
                }
            }

            if (current == null)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                current = go.GetComponent<RectTransform>();
            }
            else if (current.transform.parent != parent)
            {
                current.transform.SetParent(parent, false);
            }

            current.anchorMin = Vector2.zero;
            current.anchorMax = Vector2.zero;
            current.pivot = Vector2.zero;
            current.anchoredPosition = Vector2.zero;
            return current;
        }

        /// <summary>
        /// Makes the rect fill its parent exactly, with no margins.
        /// </summary>
        private void SetupStretchRect(RectTransform rect)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// The position is reset only when the anchors or pivot actually change. BuildOrRepair runs
        /// on every refresh call and on each OnEnable or OnValidate, and an unconditional reset
        /// would jump the scroll back to the origin each time.
        /// </summary>
        private void SetupContentRect(RectTransform rect)
        {
            if (rect == null) return;
            bool needsReset = rect.anchorMin != Vector2.zero || rect.anchorMax != Vector2.zero || rect.pivot != Vector2.zero;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;
            if (needsReset)
            {
                rect.anchoredPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Unity does not allow Destroy in edit mode, so DestroyImmediate is used there. In play
        /// mode Destroy defers removal to the end of the frame.
        /// </summary>
        private void DestroySafe(GameObject obj)
        {
            if (obj == null) return;
            if (Application.isPlaying)
            {
                Destroy(obj);
            }
            else
            {
                DestroyImmediate(obj);
            }
        }
    }
}
