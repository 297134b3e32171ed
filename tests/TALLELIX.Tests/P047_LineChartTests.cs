/*
 * Builds line charts the way a scene holds them and checks their geometry, data and helpers. Chart
 * adds a 400 x 200 RectTransform with the chart component, lets the caller fill Inspector fields
 * before activation, then runs one frame. The named roots (gridRoot, itemsRoot, labelsBottomRoot
 * and so on) are read back through Get. Shown sorts their active children by position, so pooled
 * objects compare in a stable order. Expected values follow from the 80 x 40 cell: column i, row j
 * sits at ((i + 0.5) * 80, (j + 0.5) * 40). Later tests cover pan and zoom, the tooltip, the axis
 * label builders, SO_LineChartData and the Pentagram aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLELIX.UIModule.LineChart;
using TALLELIX.UIModule.Pentagram;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P047_LineChartTests : EngineTest
    {
        /// <summary>
        /// The view size and the cell size the assertions assume. A 400 x 200 view spans five
        /// columns and five rows.
        /// </summary>
        const float ViewW = 400f, ViewH = 200f, CellX = 80f, CellY = 40f;

        /// <summary>A chart as a scene holds it: a RectTransform with the grid, Inspector fields set, woken, one frame run.</summary>
        static T Chart<T>(Action<T> inspector = null) where T : Mn_LineChartGrid
        {
            // The chart's fields are set before SetActive, so it wakes with them in place.
            var rt = Host.Add<RectTransform>("Chart");
            rt.sizeDelta = new Vector2(ViewW, ViewH);
            var chart = rt.gameObject.AddComponent<T>();
            inspector?.Invoke(chart);
            rt.gameObject.SetActive(true);
            EngineLoop.Step();
            return chart;
        }

        /// <summary>
        /// Shortcut for the plain grid chart.
        /// </summary>
        static Mn_LineChartGrid Chart(Action<Mn_LineChartGrid> inspector = null) => Chart<Mn_LineChartGrid>(inspector);

        /// <summary>
        /// The steps value counts intervals, so Numeric(0, 100, 4) yields five labels: 0, 25, 50,
        /// 75 and 100.
        /// </summary>
        static YAxisSettings Numeric(float min, float max, int steps) =>
            new YAxisSettings { mode = YAxisMode.NumericRange, min = min, max = max, steps = steps };

        /// <summary>
        /// Pattern labels, one per column. With default settings column k is labelled with k + 1,
        /// as the scroll test expects of "W{i}".
        /// </summary>
        static AxisLabelSettings Columns(int count, string pattern = "C{i}") =>
            new AxisLabelSettings { mode = AxisLabelMode.Pattern, pattern = new PatternSettings { pattern = pattern, count = count } };

        /// <summary>
        /// Parses a member name of the non-public nested enum LineChartVisualizationMode through
        /// reflection, so the private visualizationMode field can be set.
        /// </summary>
        static object Mode(string name) =>
            Enum.Parse(typeof(Mn_LineChartGrid).GetNestedType("LineChartVisualizationMode", System.Reflection.BindingFlags.NonPublic), name);

        static RectTransform Root(Mn_LineChartGrid chart, string field) => chart.Get<RectTransform>(field);

        /// <summary>The active children in position order (pools hand objects out in any order).</summary>
        static List<RectTransform> Shown(RectTransform root) =>
            Enumerable.Range(0, root.childCount).Select(i => (RectTransform)root.GetChild(i)).Where(c => c.gameObject.activeSelf)
                      .OrderBy(c => c.anchoredPosition.x).ThenBy(c => c.anchoredPosition.y).ToList();

        /// <summary>
        /// Anchored positions in the same sorted order as Shown.
        /// </summary>
        static List<Vector2> Positions(RectTransform root) => Shown(root).Select(c => c.anchoredPosition).ToList();

        /// <summary>
        /// Uses the TMP_Text if there is one, otherwise the legacy Text. A child with neither
        /// throws NullReferenceException.
        /// </summary>
        static List<string> Texts(RectTransform row) => Shown(row).Select(c =>
            c.GetComponent<TMP_Text>() != null ? c.GetComponent<TMP_Text>().text : c.GetComponent<Text>().text).ToList();

        /// <summary>
        /// Compares vectors with a 0.01 tolerance, for positions that come out of rotations and
        /// averages.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual) =>
            Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");

        /// <summary>
        /// The scroll amount goes into scrollDelta.y, which the zoom test reads as wheel steps.
        /// </summary>
        static PointerEventData Pointer(float x, float y, float scroll = 0f) =>
            new PointerEventData(null) { position = new Vector2(x, y), scrollDelta = new Vector2(0f, scroll) };

        [Fact]
        public void Build_CreatesHierarchyGridAndAxisLabelRows()
        {
            var x = new List<string> { "Jan", "Feb", "Mar" };
            var y = new List<string> { "Low", "Mid", "High" };
            var chart = Chart(c => c.Set("xAxis", new AxisLabelSettings { categories = x }).Set("yAxis", new YAxisSettings { labels = y }));

            var scroll = chart.transform.Find("LineChartScrollRect").GetComponent<ScrollRect>();
            Assert.Same(chart.transform.Find("LineChartScrollRect/Viewport"), scroll.viewport);
            Assert.Same(scroll.viewport.Find("Content"), scroll.content);
            Assert.False(scroll.viewport.GetComponent<Mask>().showMaskGraphic);
            Assert.Equal(new[] { "Grid", "Items", "Lines", "Bars", "Area" },
                         Enumerable.Range(0, scroll.content.childCount).Select(i => scroll.content.GetChild(i).name));
            var gutters = chart.transform.Find("Gutters");
            Assert.NotNull(gutters.GetComponent<RectMask2D>());
            Assert.Equal(new[] { "LabelsTop", "LabelsBottom", "LabelsLeft", "LabelsRight" },
                         Enumerable.Range(0, gutters.childCount).Select(i => gutters.GetChild(i).name));

            // 3 x 3 cells: 4 + 4 grid lines, then the two axis lines.
            Assert.Equal(new Vector2(x.Count * CellX, y.Count * CellY), scroll.content.sizeDelta);
            // With 3 x 3 cells the content is 240 x 120.
            var lines = Shown(Root(chart, "gridRoot"));
            Assert.Equal(8, lines.Count(l => l.name == "GridLine"));
            Assert.Equal(2, lines.Count(l => l.name == "AxisLine"));
            // Vertical grid lines are the ones taller than wide. They sit at x = 0, 80, 160 and
            // 240.
            Assert.Equal(new[] { 0f, CellX, 2 * CellX, 3 * CellX },
                         lines.Where(l => l.name == "GridLine" && l.sizeDelta.x < l.sizeDelta.y).Select(l => l.anchoredPosition.x));

            // Visible slots: ceil(view / cell) + 1 per row; the ones past the labels are hidden.
            var bottom = Root(chart, "labelsBottomRoot");
            // 400 / 80 = 5, plus 1, gives 6 slots for 3 labels, so 3 are hidden.
            Assert.Equal(Mathf.CeilToInt(ViewW / CellX) + 1, bottom.childCount);
            Assert.Equal(x, Texts(bottom));
            // Bottom labels are centred in their columns 12 below the axis. Top labels sit 12
            // above the view height, at y = 212, and left labels sit 12 left of it.
            Assert.Equal(x.Select((_, i) => new Vector2((i + 0.5f) * CellX, -12f)), Positions(bottom));
            Assert.Equal(x, Texts(Root(chart, "labelsTopRoot")));
            Assert.Equal(x.Select((_, i) => new Vector2((i + 0.5f) * CellX, ViewH + 12f)), Positions(Root(chart, "labelsTopRoot")));
            Assert.Equal(y, Texts(Root(chart, "labelsLeftRoot")));
            Assert.Equal(y.Select((_, i) => new Vector2(-12f, (i + 0.5f) * CellY)), Positions(Root(chart, "labelsLeftRoot")));
            // With default display settings the right label row is inactive.
            Assert.False(Root(chart, "labelsRightRoot").gameObject.activeSelf);
        }

        [Fact]
        public void DisplaySettings_ChooseRowsOffsetsFontColourAndLabelPrefab()
        {
            var prefab = new GameObject("LabelPrefab", typeof(RectTransform));
            prefab.AddComponent<TextMeshProUGUI>();
            // The top and left rows are switched off and the right row is switched on, 30 past the
            // view's right edge.
            var display = new AxisDisplaySettings { showTop = false, showLeft = false, showRight = true, rightOffset = 30f, fontSize = 20, labelColor = Color.red, labelPrefab = prefab };
            var chart = Chart(c => c.Set("axisDisplay", display).Set("yAxis", new YAxisSettings { labels = new List<string> { "a", "b" } }));

            Assert.False(Root(chart, "labelsTopRoot").gameObject.activeSelf);
            Assert.False(Root(chart, "labelsLeftRoot").gameObject.activeSelf);
            var right = Root(chart, "labelsRightRoot");
            Assert.True(right.gameObject.activeSelf);
            Assert.Equal(new[] { "a", "b" }, Texts(right));
            // x = ViewW + 30 = 430.
            Assert.Equal(new[] { ViewW + 30f, ViewW + 30f }, Positions(right).Select(p => p.x));
            var label = Shown(right)[0].GetComponent<TMP_Text>();
            Assert.Equal(20f, label.fontSize);
            Assert.Equal(Color.red, label.color);
            // The label has no legacy Text, so it was cloned from the TMP prefab.
            Assert.Null(label.GetComponent<Text>());
        }

        [Fact]
        public void DataApi_WritesTheDatasetAndRedrawsMarkersAndSegments()
        {
            var data = ScriptableObject.CreateInstance<SO_LineChartDataset>();
            var chart = Chart(c => c.Set("dataset", data));
            chart.SetAxes(new[] { "A", "B", "C", "D" }, new[] { "0", "1", "2" });
            // AddItem takes series, column and row. The dataset keeps insertion order (2, 0, 3),
            // while Shown sorts the markers by x.
            chart.AddItem(0, 2, 1);
            chart.AddItem(0, 0, 0);
            chart.AddItem(0, 3, 2);

            Assert.Equal(new[] { 2, 0, 3 }, data.series[0].points.Select(p => p.xIndex));
            var markers = Positions(Root(chart, "itemsRoot"));
            // For example, point (2, 1) sits at (2.5 * 80, 1.5 * 40) = (200, 60).
            Assert.Equal(new[] { (0, 0), (2, 1), (3, 2) }.Select(p => new Vector2((p.Item1 + 0.5f) * CellX, (p.Item2 + 0.5f) * CellY)), markers);
            var segments = Shown(Root(chart, "linesRoot"));
            // Three points give two segments, one between each pair of neighbours in x order.
            Assert.Equal(2, segments.Count);
            for (int i = 0; i < 2; i++)
            {
                var delta = markers[i + 1] - markers[i];
                // Each segment is centred on the midpoint of its two markers. Its width equals the
                // distance between them, and it is rotated so its right axis points along that
                // distance.
                Near((markers[i] + markers[i + 1]) * 0.5f, segments[i].anchoredPosition);
                Assert.Equal(delta.magnitude, segments[i].sizeDelta.x, 3);
                Near(delta.normalized, segments[i].rotation * Vector3.right);
            }

            // Stored index 1 is the point at column 0, since the order is 2, 0, 3. It moves to
            // column 1, row 2, that is (120, 100).
            chart.UpdateItem(0, 1, 1, 2);
            Assert.Contains(new Vector2(1.5f * CellX, 2.5f * CellY), Positions(Root(chart, "itemsRoot")));
            // Removing stored index 0 drops the column-2 point, leaving columns 1 and 3.
            chart.RemoveItem(0, 0);
            Assert.Equal(new[] { 1, 3 }, data.series[0].points.Select(p => p.xIndex));
            Assert.Equal(2, Shown(Root(chart, "itemsRoot")).Count);
            chart.ClearItems();
            // ClearItems leaves exactly one series in the dataset and hides every marker and
            // segment.
            Assert.Single(data.series);
            Assert.Empty(Shown(Root(chart, "itemsRoot")));
            Assert.Empty(Shown(Root(chart, "linesRoot")));
        }

        [Fact]
        public void NumericRange_LabelsSitOnTheLinesOfTheirValues()
        {
            // Five intervals from 0 to 100 give labels every 20, and five rows make the content 5
            // * 40 = 200 high.
            var chart = Chart(c => c.Set("xAxis", Columns(4)).Set("yAxis", Numeric(0f, 100f, 5)));
            chart.AddItem(0, 1, 40f);
            chart.AddItem(0, 2, 100f);
            chart.AddItem(0, 3, 0f);

            var left = Root(chart, "labelsLeftRoot");
            Assert.Equal(Enumerable.Range(0, 6).Select(i => (i * 20f).ToString("0.##")), Texts(left));
            var labelY = Texts(left).Zip(Positions(left), (t, p) => (t, p.y)).ToDictionary(l => l.t, l => l.y);
            var markers = Positions(Root(chart, "itemsRoot"));
            // Each marker's y equals the y of the label for its value. For example, 40 sits where
            // the "40" label sits.
            Assert.Equal(new[] { labelY["40"], labelY["100"], labelY["0"] }, markers.Select(m => m.y));
            Assert.Equal(5 * CellY, Root(chart, "content").sizeDelta.y);

            // A row-indexed point on the numeric axis clamps to the grid's top row.
            chart.AddItem(1, 0, 5);
            // Five rows put the top row's centre at 4.5 * 40 = 180. This point is in column 0, so
            // it sorts first.
            Assert.Equal(4.5f * CellY, Positions(Root(chart, "itemsRoot"))[0].y);
        }

        [Fact]
        public void Bars_GrowFromTheZeroBaselineWithTheBarWidth()
        {
            // Four intervals from -50 to 50 give content 160 high. Value 0 lies halfway up, at y =
            // 80, which is the bar baseline. No dataset asset is used.
            var chart = Chart(c => c.Set("xAxis", Columns(3)).Set("yAxis", Numeric(-50f, 50f, 4)).Set("visualizationMode", Mode("Bars")).Set("useScriptableObject", false));
            chart.AddItem(0, 0, 25f);
            chart.AddItem(0, 1, -25f);
            chart.AddItem(0, 2, 0f);

            Assert.True(Root(chart, "barsRoot").gameObject.activeSelf);
            Assert.False(Root(chart, "linesRoot").gameObject.activeSelf);
            float baseline = Root(chart, "content").sizeDelta.y * 0.5f;
            var markers = Positions(Root(chart, "itemsRoot"));
            var bars = Shown(Root(chart, "barsRoot"));
            // Only two bars are shown, so the value lying on the baseline draws none.
            Assert.Equal(2, bars.Count);
            for (int i = 0; i < 2; i++)
            {
                // Bars are 26 wide. Each is as tall as the gap between its marker and the baseline
                // and is centred halfway between them, for the positive and the negative value
                // alike.
                Near(new Vector2(26f, Mathf.Abs(markers[i].y - baseline)), bars[i].sizeDelta);
                Near(new Vector2(markers[i].x, (markers[i].y + baseline) * 0.5f), bars[i].anchoredPosition);
            }
        }

        [Fact]
        public void Area_FillsThePolygonUnderThePoints()
        {
            var data = ScriptableObject.CreateInstance<SO_LineChartDataset>();
            var chart = Chart(c => c.Set("dataset", data).Set("xAxis", Columns(3)).Set("yAxis", Numeric(0f, 100f, 4)).Set("visualizationMode", Mode("Area")));
            // The series is added before any points, so the points join this blue series.
            data.series.Add(new LineChartSeries { color = Color.blue });
            chart.AddItem(0, 0, 10f);
            chart.AddItem(0, 1, 80f);
            chart.AddItem(0, 2, 30f);
            EngineLoop.Step();

            var fills = Root(chart, "areaRoot").GetComponentsInChildren<Mn_LineChartAreaFill>();
            var fill = Assert.Single(fills);
            // The fill uses the series colour at alpha 0.25.
            Assert.Equal(new Color(0f, 0f, 1f, 0.25f), fill.color);
            var markers = Positions(Root(chart, "itemsRoot"));
            // Each point adds two vertices: one at y = 0 under it, then one at the point itself.
            Assert.Equal(markers.SelectMany(m => new[] { new Vector3(m.x, 0f, 0f), new Vector3(m.x, m.y, 0f) }),
                         fill.meshVertices.Select(v => v.position));
            // Each neighbouring pair of points forms a quad of two triangles. Points 0 and 1 use
            // vertices 0, 1, 3 and 3, 2, 0, and the next pair repeats this shifted by 2.
            Assert.Equal(new[] { 0, 1, 3, 3, 2, 0, 2, 3, 5, 5, 4, 2 }, fill.meshIndices);
        }

        [Fact]
        public void ScrolledContent_MovesTheVisibleLabels()
        {
            var chart = Chart(c => c.Set("xAxis", Columns(12, "W{i}")));
            chart.transform.GetComponentInChildren<ScrollRect>().horizontalNormalizedPosition = 1f;
            EngineLoop.Step();

            // Twelve columns make the content 960 wide. Scrolled to the end, it is offset by 960 -
            // 400 = 560, so the first visible column is floor(560 / 80) = 7.
            float scrolled = 12 * CellX - ViewW;
            int first = Mathf.FloorToInt(scrolled / CellX);
            var bottom = Root(chart, "labelsBottomRoot");
            // Columns 7 to 11 carry labels W8 to W12. Column 7's centre sits at 7.5 * 80 - 560 =
            // 40 in view space.
            Assert.Equal(Enumerable.Range(first + 1, 12 - first).Select(i => "W" + i), Texts(bottom));
            Assert.Equal((first + 0.5f) * CellX - scrolled, Positions(bottom)[0].x, 3);
        }

        /// <summary>Plot content with the pan/zoom component inside a plot area (Unity's default anchors and pivots).</summary>
        static Mn_LineChartPanZoom Plot(Vector2 contentSize)
        {
            var area = Host.Add<RectTransform>("PlotArea");
            area.sizeDelta = new Vector2(ViewW, ViewH);
            var pan = Host.Add<Mn_LineChartPanZoom>("Plot", area);
            ((RectTransform)pan.transform).sizeDelta = contentSize;
            area.gameObject.SetActive(true);
            pan.gameObject.SetActive(true);
            return pan;
        }

        [Fact]
        public void PanZoom_DragStaysInsideTheView()
        {
            // Content of 960 x 400 in a 400 x 200 view may move at most 280 sideways and 100 up or
            // down.
            var pan = Plot(new Vector2(960f, 400f));
            var content = (RectTransform)pan.transform;
            var drag = (IDragHandler)pan;

            drag.OnDrag(Pointer(100f, 0f));
            drag.OnDrag(Pointer(-1000f, 500f));
            // The expected offsets match a drag measured from the first OnDrag pointer at (100,
            // 0). The jump to (-1000, 500) asks for (-1100, 500), which clamps to (-280, 100).
            Assert.Equal(new Vector2(-(960f - ViewW) / 2f, (400f - ViewH) / 2f), content.anchoredPosition);
            drag.OnDrag(Pointer(150f, -20f));
            // (150, -20) - (100, 0) = (50, -20) lies inside the limits, so it is kept as it is.
            Assert.Equal(new Vector2(50f, -20f), content.anchoredPosition);
            ((IEndDragHandler)pan).OnEndDrag(Pointer(150f, -20f));

            // After the drag ends, the content is shrunk below the view size. Now it may move only
            // within the view: at most (400 - 100) / 2 = 150 and (200 - 50) / 2 = 75.
            content.sizeDelta = new Vector2(100f, 50f);
            content.anchoredPosition = Vector2.zero;
            drag.OnDrag(Pointer(0f, 0f));
            drag.OnDrag(Pointer(500f, -500f));
            Assert.Equal(new Vector2((ViewW - 100f) / 2f, -(ViewH - 50f) / 2f), content.anchoredPosition);
        }

        [Fact]
        public void PanZoom_ScrollZoomsAboutThePointerWithinTheLimits()
        {
            var pan = Plot(new Vector2(100f, 100f));
            var content = (RectTransform)pan.transform;
            var scroll = (IScrollHandler)pan;
            var pointer = new Vector3(60f, -30f, 0f);
            // The content-space point under the pointer, which must stay under it through every
            // zoom.
            var underPointer = content.InverseTransformPoint(pointer);

            // Each wheel step adds 0.1 to the scale, so 5 steps give 1.5. The position shifts so
            // the point under the pointer stays put.
            scroll.OnScroll(Pointer(pointer.x, pointer.y, 5f));
            Assert.Equal(1f + 5f * 0.1f, content.localScale.x, 4);
            Near(pointer, content.TransformPoint(underPointer));

            // 100 steps clamp the scale to 5. A further zoom at the limit leaves the position
            // unchanged.
            scroll.OnScroll(Pointer(pointer.x, pointer.y, 100f));
            Assert.Equal(5f, content.localScale.x, 4);
            var atMax = content.anchoredPosition;
            scroll.OnScroll(Pointer(0f, 0f, 1f));
            Assert.Equal(atMax, content.anchoredPosition);
            // Zooming out by -100 clamps the scale to 0.1, still about the pointer.
            scroll.OnScroll(Pointer(pointer.x, pointer.y, -100f));
            Assert.Equal(0.1f, content.localScale.x, 4);
            Near(pointer, content.TransformPoint(underPointer));
        }

        [Fact]
        public void Markers_HoverShowsTheirPointInTheTooltipAndClickReportsIt()
        {
            var canvas = Host.Add<RectTransform>("Canvas");
            canvas.position = new Vector3(100f, 50f, 0f);
            var tooltip = Host.Add<RectTransform>("Tooltip", canvas).gameObject.AddComponent<Mn_LineChartTooltip>();
            var label = Host.Add<Text>("Label", tooltip.transform);
            var value = Host.Add<Text>("Value", tooltip.transform);
            var series = Host.Add<Text>("Series", tooltip.transform);
            tooltip.Set("labelText", label).Set("valueText", value).Set("seriesText", series);
            canvas.gameObject.SetActive(true);
            tooltip.gameObject.SetActive(true);
            // The tooltip hides itself when it wakes, even though it was just activated.
            Assert.False(tooltip.gameObject.activeSelf);

            var data = ScriptableObject.CreateInstance<SO_LineChartDataset>();
            data.series.Add(new LineChartSeries { name = "Sales" });
            var prefab = new GameObject("MarkerPrefab", typeof(RectTransform), typeof(Mn_LineChartPoint));
            // The markers are clones of a prefab that carries Mn_LineChartPoint, so each marker
            // takes pointer events.
            var chart = Chart(c => c.Set("dataset", data).Set("markerPrefab", prefab).Set("tooltip", tooltip)
                                    .Set("xAxis", new AxisLabelSettings { categories = new List<string> { "Jan", "Feb", "Mar" } }).Set("yAxis", Numeric(0f, 10f, 5)));
            chart.AddItem(0, 0, 7f);
            chart.AddItem(0, 2, 3.14159f);

            // Sorted by x, index 1 is the point in column 2.
            var point = Shown(Root(chart, "itemsRoot"))[1].GetComponent<Mn_LineChartPoint>();
            point.OnPointerEnter(Pointer(0f, 0f));
            Assert.True(tooltip.gameObject.activeSelf);
            // Hovering shows that column's category "Mar", the value with two decimals ("3.14")
            // and the series name.
            Assert.Equal(new[] { "Mar", "3.14", "Sales" }, new[] { label.text, value.text, series.text });
            Assert.Equal(1f, tooltip.GetComponent<CanvasGroup>().alpha);
            // The tooltip is placed at the point's offset from the canvas plus (10, 10).
            Assert.Equal((Vector2)point.transform.position - (Vector2)canvas.position + new Vector2(10f, 10f), ((RectTransform)tooltip.transform).anchoredPosition);
            Mn_LineChartPoint clicked = null;
            point.onClick = p => clicked = p;
            point.OnPointerClick(Pointer(0f, 0f));
            Assert.Same(point, clicked);
            // Leaving the marker hides the tooltip again and sets its CanvasGroup alpha to 0.
            point.OnPointerExit(Pointer(0f, 0f));
            Assert.False(tooltip.gameObject.activeSelf);
            Assert.Equal(0f, tooltip.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void AxisUtils_BuildCategoryDatePatternAndNumericLabels()
        {
            var categories = new List<string> { "a", "b" };
            // In category mode the list is returned with its contents unchanged.
            Assert.Equal(categories, LineChartAxisUtils.BuildXLabels(new AxisLabelSettings { categories = categories }));

            var months = new AxisLabelSettings { mode = AxisLabelMode.DateRange };
            // Date-range mode with no range set yields one "MMM dd" label per month of the year
            // used in the expected list.
            Assert.Equal(Enumerable.Range(1, 12).Select(m => new DateTime(2024, m, 1).ToString("MMM dd")), LineChartAxisUtils.BuildXLabels(months));
            // The start date is after the end date, yet weekly steps still come out in ascending
            // order: 01, 08, 15.
            months.dateRange = new DateRangeSettings { startDate = new LineChartDate(2024, 3, 15), endDate = new LineChartDate(2024, 3, 1), step = DateStep.Week, format = "dd" };
            Assert.Equal(new[] { "01", "08", "15" }, LineChartAxisUtils.BuildXLabels(months));
            // An impossible day does not throw. It converts to the fixed fallback shown in the
            // assertion.
            Assert.Equal(new DateTime(2000, 1, 1), new LineChartDate(2023, 2, 30).ToDateTime());

            var pattern = new AxisLabelSettings { mode = AxisLabelMode.Pattern, pattern = new PatternSettings { pattern = "Item {i}", startIndex = 1, count = 3, step = 2 } };
            // The pattern starts at 1 and steps by 2, three times.
            Assert.Equal(new[] { "Item 1", "Item 3", "Item 5" }, LineChartAxisUtils.BuildXLabels(pattern));

            Assert.Equal(new[] { "0", "25", "50", "75", "100" }, LineChartAxisUtils.BuildYLabels(Numeric(0f, 100f, 4), out var min, out var max));
            Assert.Equal((0f, 100f), (min, max));
            // A range with min equal to max is widened by one, so 7 to 7 yields "7" and "8".
            Assert.Equal(new[] { "7", "8" }, LineChartAxisUtils.BuildYLabels(Numeric(7f, 7f, 1), out min, out max));
            var list = new YAxisSettings { labels = new List<string> { "x", "y", "z" } };
            Assert.Equal(list.labels, LineChartAxisUtils.BuildYLabels(list, out min, out max));
            // With a label list, min is 0 and max is the last index, 2.
            Assert.Equal((0f, 2f), (min, max));
        }

        [Fact]
        public void ChartData_GrowsPadsAndKeepsColumnsAligned()
        {
            var data = ScriptableObject.CreateInstance<SO_LineChartData>();
            int changes = 0, revision = data.Revision;
            data.OnDataChanged += () => changes++;

            // Writing series 1, column 2 grows the table to two series and three columns, named
            // from 1. The write raises three change notifications, and the other cells read null.
            data.SetValue(1, 2, 5f, "note");
            Assert.Equal(new[] { "Serie 1", "Serie 2" }, data.series.Select(s => s.name));
            Assert.Equal(new[] { "Label 1", "Label 2", "Label 3" }, data.xLabels);
            Assert.Equal(5f, data.GetValue(1, 2));
            Assert.Null(data.GetValue(1, 0));
            Assert.Equal("note", data.series[1].values[2].metadata);
            Assert.Equal(3, changes);

            // Removing column 0 shifts the value from column 2 to column 1.
            data.RemoveXLabel(0);
            Assert.Equal(5f, data.GetValue(1, 1));
            data.SetXLabels(new[] { "a", "b", "c", "d" });
            // Setting four labels pads every series to four values.
            Assert.All(data.series, s => Assert.Equal(4, s.values.Count));
            // Revision advanced once for each OnDataChanged counted here.
            Assert.Equal(revision + changes, data.Revision);
        }

        [Fact]
        public void PentagramAliases_WorkAsTheLineChartTypes()
        {
#pragma warning disable CS0618
            // CS0618 is suppressed because the Pentagram types are marked obsolete. The Pentagram
            // chart is a Mn_LineChartGrid, so the same private field names and nested enum apply.
            var data = ScriptableObject.CreateInstance<SO_PentagramDataset>();
            var chart = Chart<Mn_PentagramGridChart>(c => c.Set("dataset", data).Set("visualizationMode", Mode("Area")));
            chart.AddItem(0, 1, 0);
            chart.AddItem(0, 2, 1);
            Assert.Equal(2, data.series[0].points.Count);
            Assert.Equal(2, Shown(Root(chart, "itemsRoot")).Count);

            var fill = Host.Add<Mn_PentagramAreaFill>("Fill");
#pragma warning restore CS0618
            fill.gameObject.SetActive(true);
            // Four points give four mesh vertices once a frame has run.
            fill.SetPoints(new List<Vector2> { new Vector2(0f, 0f), new Vector2(0f, 5f), new Vector2(10f, 7f), new Vector2(10f, 0f) });
            EngineLoop.Step();
            Assert.Equal(4, fill.meshVertices.Length);
        }
    }
}
