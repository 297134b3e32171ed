/*
 * Builds the bracket's UI hierarchy. It clears the root, creates one empty centred column per
 * round, and fills a column with prefab slot instances that are sized, bound to the manager and
 * reset. Columns and slots can opt out of layout, so parent layout groups leave their positions
 * alone.
 */
#region Using
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
#endregion

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal static class TournamentUIFactory
    {
        public static void DestroyAllChildren(RectTransform root)
        {
            if (root == null) 
                return;

            for (int i = root.childCount - 1; i >= 0; i--)
            {
                // Object.Destroy is deferred to the end of the frame, so the old children still
                // exist and are counted until then.
                UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
            }
        }

        public static RectTransform CreateColumn(RectTransform root, int roundIndex, bool ignoreLayoutGroups)
        {
            if (root == null)
                throw new InvalidOperationException(
                    "TournamentUIFactory: root is null.");

            // The name uses a zero-based index, so round 0 becomes Round_1; the column also takes
            // the root's layer.
            var go = new GameObject($"Round_{roundIndex + 1}",
                typeof(RectTransform));
            go.layer = root.gameObject.layer;

            var colRt = (RectTransform)go.transform;
            // Passing false keeps the local values. The column is then reset to a zero-size point
            // at the parent's centre.
            colRt.SetParent(root, false);
            TournamentRectUtils.ForceNoStretchCentered(colRt);
            colRt.anchoredPosition = Vector2.zero;
            colRt.sizeDelta = Vector2.zero;

            if (ignoreLayoutGroups)
            {
                var le = go.GetComponent<LayoutElement>();
                if (le == null)
                    le = go.AddComponent<LayoutElement>();
                le.ignoreLayout = true;
            }

            return colRt;
        }

        public static List<Mn_TournamentParticipantSlot> CreateSlotsInColumn(
            RectTransform colRt,
            Mn_TournamentParticipantSlot prefab,
            int roundIndex,
            int count,
            float slotWidth,
            float slotHeight,
            bool ignoreLayoutGroups,
            Mn_TournamentManager mgr)
        {
            if (colRt == null)
                throw new InvalidOperationException(
                    "TournamentUIFactory: colRt is null.");
            if (prefab == null)
                throw new InvalidOperationException(
                    "TournamentUIFactory: prefab is null.");

            // A negative count throws here, because the List capacity constructor rejects negative
            // values; zero returns an empty list.
            var instances = new List<Mn_TournamentParticipantSlot>(count);

            for (int i = 0; i < count; i++)
            {
                var inst = UnityEngine.Object.Instantiate(prefab, colRt);
                var rt = inst.GetComponent<RectTransform>();
                
                if (rt != null)
                {
                    TournamentRectUtils.ForceNoStretchCentered(rt);
                    rt.sizeDelta = new Vector2(slotWidth, slotHeight);
                }

                if (ignoreLayoutGroups)
                {
                    var le = inst.GetComponent<LayoutElement>();
                    if (le == null)
                        le = inst.gameObject.AddComponent<LayoutElement>();
                    le.ignoreLayout = true;
                }

                // Index i is the slot's position in this round and is sent back to the manager on
                // click. ClearName(true) then leaves the slot blank, available and in the Default
                // state.
                inst.BindMeta(mgr, roundIndex, i);
                inst.ClearName(true);

                instances.Add(inst);
            }

            return instances;
        }
    }
}
