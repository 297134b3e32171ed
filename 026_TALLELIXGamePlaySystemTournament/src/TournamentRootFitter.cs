/*
 * Resizes a bracket root so it encloses every slot, plus padding on each side, and never shrinks
 * it below a minimum size. Slots come as rows. Each slot's four world corners are converted into
 * the root's local space and folded into one bounding box, and the extent of that box sets the
 * root's width and height. Only the size is set; the root is not moved.
 */
using System.Collections.Generic;
using TALLELIX.GamePlaySystem.TournamentSystem;
using UnityEngine;

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal static class TournamentRootFitter
    {
        private static readonly Vector3[] _corners = new Vector3[4];

        public static void FitRootToSlots(
            RectTransform root, 
            IReadOnlyList<IReadOnlyList<Mn_TournamentParticipantSlot>> slots,
            float horizontalPadding,
            float verticalPadding,
            Vector2 minSize)
        {
            if (root == null || slots == null || slots.Count == 0)
                return;

            // Tracks whether any corner has been seen, so the first corner seeds the box instead
            // of a false zero bound.
            bool has = false;
            float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;

            for (int r = 0; r < slots.Count; r++)
            {
                var rowSlots = slots[r];
                // Null rows, null slots and slots without a RectTransform are skipped; if none
                // remain, the root is left unchanged.
                if (rowSlots == null) continue;

                for (int i = 0; i < rowSlots.Count; i++)
                {
                    var slot = rowSlots[i];
                    if (slot == null) continue;

                    var rt = slot.GetComponent<RectTransform>();
                    if (rt == null) continue;

                    rt.GetWorldCorners(_corners);
                    for (int c = 0; c < 4; c++)
                    {
                        var worldCorner = _corners[c];
                        var localCorner = root.InverseTransformPoint(worldCorner);

                        if (!has)
                        {
                            has = true;
                            minX = maxX = localCorner.x;
                            minY = maxY = localCorner.y;
                            continue;
                        }

                        if (localCorner.x < minX) 
                            minX = localCorner.x;
                        
                        if (localCorner.x > maxX) 
                            maxX = localCorner.x;
                        
                        if (localCorner.y < minY) 
                            minY = localCorner.y;
                        
                        if (localCorner.y > maxY) 
                            maxY = localCorner.y;
                    }
                }
            }

            if (!has) 
                return;

            // Padding is added on both sides. Example: corners from x = -150 to 150 with
            // horizontalPadding 20 give 340, which becomes 400 if minSize.x is 400.
            float width = (maxX - minX) + horizontalPadding * 2f;
            float height = (maxY - minY) + verticalPadding * 2f;

            width = Mathf.Max(width, minSize.x);
            height = Mathf.Max(height, minSize.y);

            root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}
