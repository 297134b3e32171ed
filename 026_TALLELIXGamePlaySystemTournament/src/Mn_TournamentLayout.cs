/*
 * Positions a tournament bracket's column and slot RectTransforms, which the manager exposes,
 * through interchangeable layout strategies. Each strategy reads sizes and gaps from
 * Mn_TournamentManager and places columns along the round axis and slots along the other axis.
 * When RootEqualsContent is set, it then sizes the root around the slots, and finally it asks the
 * manager to rebuild connectors. The bracket strategies spread each column's slots by a step that
 * doubles per column. The midpoint strategies place each later slot halfway between two slots of
 * the previous column, through LayoutUtils. TournamentLayoutFactory turns an orientation value
 * into one of the bracket strategies.
 */
using System.Collections.Generic;
using UnityEngine;


namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    // ============================================================
    // LAYOUT STRATEGIES (único archivo)
    // ============================================================

    internal sealed class LayoutBracketButterfly : ITournamentLayoutStrategy
    {
        /// <summary>
        /// Chooses the round axis: when true, columns spread along X and slots along Y; when false,
        /// the reverse.
        /// </summary>
        private readonly bool _horizontal; // true => eje X, false => eje Y

        public LayoutBracketButterfly(bool horizontal) => _horizontal = horizontal;

        public void ApplyLayout(Mn_TournamentManager m)
        {
            // Nothing is positioned, and neither the root nor the connectors are touched, until
            // the manager reports HasBuiltUI.
            if (!m.HasBuiltUI) return;

            bool axisIsX = _horizontal;

            // roundStep is the distance between neighbouring column centres, and sameStep is the
            // base distance between slot centres in the first column. Example on X with SlotWidth
            // 520, RoundGap 80, SlotHeight 80 and MatchGap 24: roundStep is 600 and sameStep is
            // 104.
            float roundStep = (axisIsX ? m.SlotWidth : m.SlotHeight) + m.RoundGap;
            float sameStep  = (axisIsX ? m.SlotHeight : m.SlotWidth) + m.MatchGap;

            // Columns are centred on zero: with 3 columns, center is 1 and the columns land at
            // -600, 0 and 600.
            float center = (m.Columns - 1) * 0.5f;

            for (int c = 0; c < m.Columns; c++)
            {
                RectTransform colRect = m.GetColumnRect(c);
                // A missing column is skipped, and the others still use their own index, so their
                // positions do not shift.
                if (colRect == null) continue;

                TournamentRectUtils.ForceNoStretchCentered(colRect);

                float pos = (c - center) * roundStep;

                if (axisIsX) colRect.anchoredPosition = new Vector2(pos, 0f);
                else colRect.anchoredPosition = new Vector2(0f, pos);

                int cnt = m.GetSlotCount(c);
                // The slot step doubles per column (1 << c), so when each following column has
                // half as many slots, every slot sits midway between the two slots before it.
                // Example: column 0 with 4 slots and step 104 gives v of -156, -52, 52 and 156.
                // Column 1 with 2 slots and step 208 gives -104 and 104, the midpoints of each
                // pair.
                float sideStep = sameStep * (1 << c);

                for (int i = 0; i < cnt; i++)
                {
                    RectTransform s = m.GetSlotRect(c, i);
                    if (s == null) continue;

                    TournamentRectUtils.ForceNoStretchCentered(s);

                    // v centres the column's slots on zero. On X it is negated into Y, so slot 0
                    // is topmost; on Y it is used as X, so slot 0 is leftmost.
                    float v = (i - (cnt - 1) * 0.5f) * sideStep;

                    // Ascender/descender (según orden)
                    if (axisIsX) s.anchoredPosition = new Vector2(0f, -v);
                    else s.anchoredPosition = new Vector2(v, 0f);
                }
            }

            // The root fit and the connector rebuild run only after every column and slot has its
            // final position.
            if (m.RootEqualsContent)
                TournamentRootFitter.FitRootToSlots(m.RootRect, m.InternalSlots, m.HorizontalPadding, m.VerticalPadding, m.MinRootSize);

            m.Internal_RebuildConnectors();
        }
    }

    internal sealed class LayoutBracketStandard : ITournamentLayoutStrategy
    {
        /// <summary>
        /// _axisIsX picks the round axis the same way as the butterfly strategy does, and _dir
        /// decides from which end column 0 starts.
        /// </summary>
        private readonly bool _axisIsX;
        private readonly float _dir;

        public LayoutBracketStandard(bool axisIsX, float dir)
        {
            _axisIsX = axisIsX;
            // _dir keeps only the sign of dir, so the magnitude passed in never scales the
            // spacing.
            _dir = Mathf.Sign(dir) == 0 ? 1f : Mathf.Sign(dir);
        }

        public void ApplyLayout(Mn_TournamentManager m)
        {
            if (!m.HasBuiltUI) return;

            float roundStep = (_axisIsX ? m.SlotWidth : m.SlotHeight) + m.RoundGap;
            float sameStep  = (_axisIsX ? m.SlotHeight : m.SlotWidth) + m.MatchGap;

            // startOffset puts column 0 at -(Columns-1)/2 round steps, which centres the columns.
            // With 4 columns and roundStep 600, they sit at -900, -300, 300 and 900 before _dir is
            // applied, so a _dir of -1 puts column 0 at +900.
            float startOffset = -(roundStep * (m.Columns - 1)) * 0.5f;

            for (int c = 0; c < m.Columns; c++)
            {
                RectTransform colRect = m.GetColumnRect(c);
                if (colRect == null) continue;

                TournamentRectUtils.ForceNoStretchCentered(colRect);

                float pos = startOffset + c * roundStep;

                if (_axisIsX) colRect.anchoredPosition = new Vector2(pos * _dir, 0f);
                else colRect.anchoredPosition = new Vector2(0f, pos * _dir);

                int cnt = m.GetSlotCount(c);
                // The slot spacing doubles per column, which keeps each slot centred between its
                // two feeder slots when the slot counts halve.
                float sideStep = sameStep * (1 << c);

                for (int i = 0; i < cnt; i++)
                {
                    RectTransform s = m.GetSlotRect(c, i);
                    if (s == null) continue;

                    TournamentRectUtils.ForceNoStretchCentered(s);

                    float v = (i - (cnt - 1) * 0.5f) * sideStep;

                    if (_axisIsX) s.anchoredPosition = new Vector2(0f, -v);
                    else s.anchoredPosition = new Vector2(v, 0f);
                }
            }

            if (m.RootEqualsContent)
                TournamentRootFitter.FitRootToSlots(m.RootRect, m.InternalSlots, m.HorizontalPadding, m.VerticalPadding, m.MinRootSize);

            m.Internal_RebuildConnectors();
        }
    }

   /// <summary>
   /// Base for the midpoint strategies: subclasses choose the axis the slots spread along and where
   /// each column sits, while ApplyLayout computes slot centres from the first column outward.
   /// </summary>
   public abstract class LayoutMidpointBase : ITournamentLayoutStrategy
    {
        /// <summary>
        /// These fields are copied from the manager at the start of each ApplyLayout, so the
        /// virtual step and offset methods read the current values.
        /// </summary>
        protected int Columns;
        protected float SlotWidth;
        protected float SlotHeight;
        protected float MatchGap;
        protected float RoundGap;

        protected abstract LayoutUtils.E_Axis SlotsAxis { get; }
        protected abstract Vector2 ColumnOffset(int column, float roundStep, int columns);

        // Centers along SlotsAxis (fixed for all columns)
        protected virtual float GetSlotStep()
            => ((SlotsAxis == LayoutUtils.E_Axis.X ? SlotWidth : SlotHeight) + MatchGap);

        /// <summary>
        /// The round step uses the slot dimension across SlotsAxis. For example, with slots along
        /// Y, columns advance by SlotWidth + RoundGap, which is 600 for 520 and 80.
        /// </summary>
        protected virtual float GetRoundStep()
            => ((SlotsAxis == LayoutUtils.E_Axis.Y ? SlotWidth : SlotHeight) + RoundGap); // root travels perpendicular

        public void ApplyLayout(Mn_TournamentManager mgr)
        {
            Columns = mgr.Columns;
            SlotWidth = mgr.SlotWidth;
            SlotHeight = mgr.SlotHeight;
            MatchGap = mgr.MatchGap;
            RoundGap = mgr.RoundGap;

            // With no columns, the method returns before resizing the root or rebuilding
            // connectors.
            if (Columns <= 0) return;

            float slotStep = GetSlotStep();
            float roundStep = GetRoundStep();

            // centers holds one list per column, with one entry per slot, so centers[c][i] lines
            // up with GetSlotRect(c, i).
            List<List<float>> centers = LayoutUtils.ComputeMidpointsAxis(mgr, SlotsAxis, slotStep);

            for (int c = 0; c < Columns; c++)
            {
                RectTransform col = mgr.GetColumnRect(c);
                if (col == null) continue;

                // Column placement is left entirely to the subclass's ColumnOffset.
                col.anchoredPosition = ColumnOffset(c, roundStep, Columns);

                int slotCount = mgr.GetSlotCount(c);
                for (int i = 0; i < slotCount; i++)
                {
                    RectTransform slot = mgr.GetSlotRect(c, i);
                    if (slot == null) continue;

                    float v = centers[c][i];
                    // Slots move only along SlotsAxis. With Y, the value goes to y, so slot 0 of
                    // the first column sits lowest because it has the most negative centre.
                    slot.anchoredPosition =
                        (SlotsAxis == LayoutUtils.E_Axis.X)
                        ? new Vector2(v, 0f)
                        : new Vector2(0f, v);
                }
            }

            // ResizeRootToFitContent changes nothing unless RootEqualsContent is set and the root
            // exists.
            LayoutUtils.ResizeRootToFitContent(mgr);
            mgr.Internal_RebuildConnectors();
        }
    }

    // ------------------------------------------------------------
    // 1) Horizontal Right: Round1 (right) -> Final (left)
    //    Rounds travel horizontal, slots change along Y.
    // ------------------------------------------------------------
    public sealed class LayoutHorizontalRightMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.Y;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // Columns are centred on zero and advance toward positive X: 4 columns with roundStep
            // 600 land at -900, -300, 300 and 900.
            float centerOffset = -((columns - 1) * roundStep) * 0.5f;
            return new Vector2(centerOffset + column * roundStep, 0f);
        }
    }

    // ------------------------------------------------------------
    // 2) Horizontal Left: Round1 (left) -> Final (right)
    // ------------------------------------------------------------
    public sealed class LayoutHorizontalLeftMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.Y;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // Negating the same centred sequence puts column 0 at +900 and the last column at -900
            // when there are 4 columns.
            float centerOffset = -((columns - 1) * roundStep) * 0.5f;
            // Mirror on X
            return new Vector2(-(centerOffset + column * roundStep), 0f);
        }
    }

    // ------------------------------------------------------------
    // 3) Vertical Up: Round1 (bottom) -> Final (top)
    //    Rounds travel vertical, slots change along X.
    // ------------------------------------------------------------
    public sealed class LayoutVerticalUpMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.X;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // Uses the same centred sequence as the horizontal case but applied to Y, so column 0
            // has the most negative Y.
            float centerOffset = -((columns - 1) * roundStep) * 0.5f;
            return new Vector2(0f, centerOffset + column * roundStep);
        }
    }

    // ------------------------------------------------------------
    // 4) Vertical Down: Round1 (top) -> Final (bottom)
    // ------------------------------------------------------------
    public sealed class LayoutVerticalDownMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.X;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // The negation gives column 0 the most positive Y.
            float centerOffset = -((columns - 1) * roundStep) * 0.5f;
            // Mirror on Y
            return new Vector2(0f, -(centerOffset + column * roundStep));
        }
    }

    // ------------------------------------------------------------
    // 5) Butterfly Horizontal: Final center, parents outside toward sides
    //    Slots change along Y; columns separate on X with center at middle.
    // ------------------------------------------------------------
    public sealed class LayoutButterflyHorizontalMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.Y;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // mid is the integer half of the column count. The column at mid sits at the origin,
            // and every other column steps outward by its distance from mid. Example: 5 columns
            // put columns 0 to 4 at -2, -1, 0, 1 and 2 round steps, while 4 columns give -2, -1, 0
            // and 1.
            int mid = columns / 2;
            if (column == mid) return Vector2.zero;

            if (column < mid)
                return new Vector2(-(mid - column) * roundStep, 0f); // left side
            else
                return new Vector2((column - mid) * roundStep, 0f); // right side
        }
    }

    // ------------------------------------------------------------
    // 6) Butterfly Vertical: Final center, parents outside toward top/bottom
    //    Slots change along X; columns separate on Y with center at middle.
    // ------------------------------------------------------------
    public sealed class LayoutButterflyVerticalMidpoint : LayoutMidpointBase
    {
        protected override LayoutUtils.E_Axis SlotsAxis => LayoutUtils.E_Axis.X;

        protected override Vector2 ColumnOffset(int column, float roundStep, int columns)
        {
            // Uses the same distance-from-mid rule as the horizontal butterfly, but columns before
            // mid go to positive Y and columns after it go to negative Y.
            int mid = columns / 2;
            if (column == mid) return Vector2.zero;

            if (column < mid)
                return new Vector2(0f, (mid - column) * roundStep); // top side
            else
                return new Vector2(0f, -(column - mid) * roundStep); // bottom side
        }
    }

   public static class LayoutUtils
    {
        public enum E_Axis { X, Y }

        /// <summary>
        /// Returns the slot centres along one axis for each column. Column 0 is stacked evenly
        /// around zero with slotStep spacing. Each later slot i is the average of slots 2i and 2i+1
        /// of the previous column, so column c-1 must hold at least twice as many centres as column
        /// c has slots, or the indexing throws. Example: 4 first-column slots with step 104 give
        /// -156, -52, 52 and 156, then -104 and 104, then 0.
        /// </summary>
        public static List<List<float>> ComputeMidpointsAxis(
            Mn_TournamentManager mgr,
            E_Axis axis,
            float slotStep
        )
        {
            List<List<float>> results = new List<List<float>>(mgr.Columns);
            int columns = mgr.Columns;
            // A zero or negative column count yields an empty list.
            if (columns <= 0) return results;

            // First column: centered stacking
            int firstCount = mgr.GetSlotCount(0);
            List<float> first = new List<float>(firstCount);

            float startOffset = -((firstCount - 1) * slotStep) * 0.5f;
            for (int i = 0; i < firstCount; i++)
                first.Add(startOffset + i * slotStep);

            results.Add(first);

            // Next columns: midpoints of previous
            for (int c = 1; c < columns; c++)
            {
                int count = mgr.GetSlotCount(c);
                List<float> list = new List<float>(count);

                for (int i = 0; i < count; i++)
                {
                    float p1 = results[c - 1][i * 2];
                    float p2 = results[c - 1][i * 2 + 1];
                    list.Add((p1 + p2) * 0.5f);
                }

                results.Add(list);
            }

            return results;
        }

        /// <summary>
        /// Sets the root's sizeDelta to the bounding box of all slots plus padding on each side,
        /// never below MinRootSize. Example: slots centred between x -600 and 600 with SlotWidth
        /// 520 span -860 to 860. HorizontalPadding 24 then makes the width 1720 + 48 = 1768.
        /// </summary>
        public static void ResizeRootToFitContent(Mn_TournamentManager mgr)
        {
            if (!mgr.RootEqualsContent) return;

            RectTransform root = mgr.RootRect;
            if (root == null) return;

            bool any = false;
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;

            int columns = mgr.Columns;

            for (int c = 0; c < columns; c++)
            {
                var col = mgr.GetColumnRect(c);
                if (col == null) continue;

                int slots = mgr.GetSlotCount(c);
                for (int i = 0; i < slots; i++)
                {
                    var slot = mgr.GetSlotRect(c, i);
                    if (slot == null) continue;

                    // Column + slot offset
                    Vector2 p = col.anchoredPosition + slot.anchoredPosition;

                    // Usamos tamaño lógico del slot (más estable que slot.rect / escalas)
                    float halfW = mgr.SlotWidth * 0.5f;
                    float halfH = mgr.SlotHeight * 0.5f;

                    // Each slot's edges come from its centre plus or minus half the logical slot
                    // size, and they widen the running minimum and maximum on both axes.
                    minX = Mathf.Min(minX, p.x - halfW);
                    maxX = Mathf.Max(maxX, p.x + halfW);
                    minY = Mathf.Min(minY, p.y - halfH);
                    maxY = Mathf.Max(maxY, p.y + halfH);

                    any = true;
                }
            }

            // When no slot was found, the infinite bounds are never used, and the root gets
            // MinRootSize but at least 1 by 1 unit.
            if (!any)
            {
                root.sizeDelta = Vector2.Max(mgr.MinRootSize, Vector2.one);
                return;
            }

            // Negative padding counts as zero, so it can't shrink the box below the slots' extent.
            float padX = Mathf.Max(0f, mgr.HorizontalPadding);
            float padY = Mathf.Max(0f, mgr.VerticalPadding);

            float width = (maxX - minX) + padX * 2f;
            float height = (maxY - minY) + padY * 2f;

            width = Mathf.Max(width, mgr.MinRootSize.x);
            height = Mathf.Max(height, mgr.MinRootSize.y);

            // El root es hijo directo del manager => coords locales del manager
            root.sizeDelta = new Vector2(width, height);
        }
        /// <summary>
        /// Centres the anchors and pivot so that anchoredPosition is the offset of this rect's
        /// centre from the parent's centre, and resets scale to 1. A null rect is ignored.
        /// </summary>
        public static void ForceNoStretchCentered(RectTransform rt)
        {
            if (rt == null) return;

            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
        }
    }

   internal static class TournamentLayoutFactory
{
    /// <summary>
    /// Maps an orientation to a bracket strategy. HorizontalRight and any value not listed here get
    /// an X-axis standard layout with direction +1.
    /// </summary>
    public static ITournamentLayoutStrategy Create(E_TournamentLayoutOrientation orientation)
    {
        switch (orientation)
        {
            case E_TournamentLayoutOrientation.ButterflyHorizontal:
                return new LayoutBracketButterfly(true);

            case E_TournamentLayoutOrientation.ButterflyVertical:
                return new LayoutBracketButterfly(false);

            case E_TournamentLayoutOrientation.VerticalUp:
                return new LayoutBracketStandard(false, +1f);

            case E_TournamentLayoutOrientation.VerticalDown:
                return new LayoutBracketStandard(false, -1f);

            case E_TournamentLayoutOrientation.HorizontalLeft:
                return new LayoutBracketStandard(true, -1f);

            case E_TournamentLayoutOrientation.HorizontalRight:
            default:
                return new LayoutBracketStandard(true, +1f);
        }
    }
}
}
