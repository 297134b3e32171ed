/*
 * RectTransform helpers for placing bracket elements: one centres anchors and pivot, and one finds
 * a child's centre in another rect's local space.
 */
#region Imports
using UnityEngine;
#endregion
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    internal static class TournamentRectUtils
    {
        /// <summary>
        /// A shared buffer reused by each call so no corner array is allocated.
        /// </summary>
        private static readonly Vector3[] _corners = new Vector3[4];

        public static void ForceNoStretchCentered(RectTransform rt)
        {
            if (rt == null) return;

            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
        }

        public static Vector2 GetCenterInLocalOf(RectTransform root, RectTransform child)
        {
            if (root == null || child == null) 
                return Vector2.zero;

            child.GetWorldCorners(_corners);
            
            // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the centre in
            // world space.
            var center = (_corners[0] + _corners[2]) * 0.5f; 
            return root.InverseTransformPoint(center);
        }
    }
}
