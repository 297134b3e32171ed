/*
 * Sets a UI element's local Y rotation to exactly 0 or 180 degrees in one step and keeps its X and
 * Z rotation. The target defaults to this object's RectTransform; it is filled in on Reset and
 * again in Awake when empty. Awake can also apply a chosen starting flip. Toggle reads the current
 * Y angle and switches to the other state.
 */
using UnityEngine;

namespace TALLELIX.UIModule.Utility
{
    [AddComponentMenu("TALLELIX/UI/Mn UI Instant Y Flip")]
    [DisallowMultipleComponent]
    public class Mn_UIInstantYFlip : MonoBehaviour
    {
        public enum E_FlipY
        {
            Y0 = 0,
            Y180 = 180
        }

        [Header("Target")]
        [Tooltip("If null, uses this RectTransform (or Transform as fallback).")]
        [SerializeField] private RectTransform target;

        [Header("Initial State")]
        [Tooltip("If true, applies initial flip on Awake.")]
        [SerializeField] private bool applyOnAwake = true;

        [SerializeField] private E_FlipY initialFlip = E_FlipY.Y0;

        [Header("Debug")]
        [SerializeField] private bool log = false;

        private void Reset()
        {
            target = GetComponent<RectTransform>();
        }

        private void Awake()
        {
            AutoAssign();

            if (applyOnAwake)
                SetFlip(initialFlip);
        }

        private void AutoAssign()
        {
            if (target == null)
                target = GetComponent<RectTransform>();
        }

        public void SetY0()
        {
            SetFlip(E_FlipY.Y0);
        }

        public void SetY180()
        {
            SetFlip(E_FlipY.Y180);
        }

        public void SetFlip(E_FlipY flip)
        {
            // When target is still null, for example on an object without a RectTransform, this
            // component's own Transform is rotated instead.
            Transform t = target != null ? target.transform : transform;
            if (t == null)
                return;

            Vector3 euler = t.localEulerAngles;
            euler.y = (flip == E_FlipY.Y180) ? 180f : 0f;
            t.localEulerAngles = euler;

            if (log)
                Debug.Log($"[Mn_UIInstantYFlip] Set Y = {euler.y} on {t.name}");
        }

        // Opcional: se quiser alternar com um botão
        public void Toggle()
        {
            Transform t = target != null ? target.transform : transform;
            if (t == null)
                return;

            // Example: a Y of -180 becomes -180 after %, then +360 gives 180, so it counts as
            // flipped. A Y of 540 also reduces to 180.
            float currentY = NormalizeAngle(t.localEulerAngles.y);
            // Any angle not within 0.1 of 180, such as 90, counts as unflipped, so Toggle sets
            // 180.
            bool is180 = Mathf.Abs(currentY - 180f) < 0.1f;

            SetFlip(is180 ? E_FlipY.Y0 : E_FlipY.Y180);
        }

        private static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            if (angle < 0f) angle += 360f;
            return angle;
        }
    }
}
