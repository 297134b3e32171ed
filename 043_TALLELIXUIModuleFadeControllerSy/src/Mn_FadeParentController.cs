/*
 * Shows or hides groups of UI objects by changing the alpha of every component under given parent
 * objects that has a public Color named color. Two parent lists are set up in the Inspector, and
 * the public sequence methods fade one list out and then the other in, each leg as a coroutine.
 * When manageParentActivation is on, parents are switched on before a fade-in and off after a
 * fade-out. Init snaps both lists to their resting state without animating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UIModule.FadeControllerSystem
{
    public class Mn_FadeParentController : MonoBehaviour
    {
        
        /// <summary>
        /// Used as the divisor for fade progress. A value of zero or less skips the animation loop,
        /// so the fade jumps straight to its end alpha.
        /// </summary>
        [Header("Fade duration in seconds")]
        public float fadeDuration = 1f;

        [Header("Parents whose children will fade in (visible)")] public List<GameObject> fadeInParents;

        [Header("Parents whose children will fade out (invisible)")]
        public List<GameObject> fadeOutParents;

        /// <summary>
        /// When false, every method here leaves each parent's active state unchanged and only
        /// changes alpha.
        /// </summary>
        [Header("Automatically activate/deactivate parents")]
        public bool manageParentActivation = true;

        
        #region Parent activation
        
        /// <summary>
        /// Null entries in the list are skipped, both here and in the deactivation method below.
        /// </summary>
        public void ActiveAllFadeOutParents()
        {
            if (!manageParentActivation) return;

            foreach (var parent in fadeOutParents)
            {
                if (parent != null)
                    parent.SetActive(true);
            }
        }

        public void DeactiveAllFadeOutParents()
        {
            if (!manageParentActivation) return;

            foreach (var parent in fadeOutParents)
            {
                if (parent != null)
                    parent.SetActive(false);
            }
        }
        

        #endregion
        

        /// <summary>
        /// The fade-in list ends up active and opaque, the fade-out list inactive and fully
        /// transparent.
        /// </summary>
        public void Init()
        {
            SetAlphaInstant(fadeInParents, 1f, true);
            SetAlphaInstant(fadeOutParents, 0f, false);
        }

        /// <summary>
        /// This fades fadeOutParents out first, and fadeInParents in only when that leg completes.
        /// StopAllCoroutines cancels any running leg, and with it a second leg that has not started
        /// yet.
        /// </summary>
        public void FadeInFirstThenFadeOutSecond()
        {
            StopAllCoroutines();
            StartCoroutine(
                FadeRoutine(fadeOutParents, false, () => { StartCoroutine(FadeRoutine(fadeInParents, true, null)); }));
        }

        /// <summary>
        /// This mirrors the method above: fadeInParents fade out, then fadeOutParents fade in.
        /// </summary>
        public void FadeOutFirstThenFadeInSecond()
        {
            StopAllCoroutines();
            StartCoroutine(
                FadeRoutine(fadeInParents, false, () => { StartCoroutine(FadeRoutine(fadeOutParents, true, null)); }));
        }

        private IEnumerator FadeRoutine(List<GameObject> parentList, bool fadeIn, Action onComplete)
        {
            float startAlpha = fadeIn ? 0f : 1f;
            float endAlpha = fadeIn ? 1f : 0f;
            float elapsed = 0f;

            bool parentsActivated = false;

            // Если это fadeIn, сразу активируем всех родителей до старта
            if (fadeIn && manageParentActivation)
            {
                foreach (var parent in parentList)
                {
                    if (parent != null && !parent.activeSelf)
                        parent.SetActive(true);
                }

                parentsActivated = true;
            }

            // The start alpha is applied before the first frame, so parents that were just
            // activated never show a stale alpha.
            SetAlphaRecursive(parentList, startAlpha);

            while (elapsed < fadeDuration)
            {
                // For example, with fadeDuration 1 and elapsed 0.25 during a fade-out, t is 0.25
                // and alpha is 0.75.
                float t = elapsed / fadeDuration;
                float currentAlpha = Mathf.Lerp(startAlpha, endAlpha, t);

                if (fadeIn && !parentsActivated && currentAlpha > 0.001f && manageParentActivation)
                {
                    foreach (var parent in parentList)
                    {
                        if (parent != null && !parent.activeSelf)
                            parent.SetActive(true);
                    }

                    parentsActivated = true;
                }

                SetAlphaRecursive(parentList, currentAlpha);

                // The loop can exit with elapsed past fadeDuration. The line after the loop snaps
                // alpha to the exact end value.
                elapsed += Time.deltaTime;
                yield return null;
            }

            SetAlphaRecursive(parentList, endAlpha);

            // Deactivation waits until alpha has reached zero, so the fade-out stays visible while
            // it runs.
            if (!fadeIn && manageParentActivation)
            {
                foreach (var parent in parentList)
                {
                    if (parent != null && parent.activeSelf)
                        parent.SetActive(false);
                }
            }

            onComplete?.Invoke();
        }


        /// <summary>
        /// The true argument includes inactive children, so hidden objects are prepared before they
        /// are shown. Color is a struct, so the code copies it, sets alpha and writes it back. The
        /// Approximately check skips redundant writes. A public property takes precedence over a
        /// public field of the same name.
        /// </summary>
        private void SetAlphaRecursive(List<GameObject> parentList, float alpha01)
        {
            foreach (var parent in parentList)
            {
                if (parent == null) continue;

                foreach (var component in parent.GetComponentsInChildren<Component>(true))
                {
                    if (component == null) continue;

                    Type t = component.GetType();

                    var colorProp = t.GetProperty("color", System.Reflection.BindingFlags.Public |
                                                           System.Reflection.BindingFlags.Instance);

                    if (colorProp != null && colorProp.CanRead && colorProp.CanWrite &&
                        colorProp.PropertyType == typeof(Color))
                    {
                        var c = (Color)colorProp.GetValue(component);
                        if (!Mathf.Approximately(c.a, alpha01))
                        {
                            c.a = alpha01;
                            colorProp.SetValue(component, c);
                        }

                        continue;
                    }

                    var colorField = t.GetField("color", System.Reflection.BindingFlags.Public |
                                                         System.Reflection.BindingFlags.Instance);
                    if (colorField != null && colorField.FieldType == typeof(Color))
                    {
                        var c = (Color)colorField.GetValue(component);
                        if (!Mathf.Approximately(c.a, alpha01))
                        {
                            c.a = alpha01;
                            colorField.SetValue(component, c);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Parent activation is applied before alpha, and it happens only when
        /// manageParentActivation is on. Alpha is still written to inactive children.
        /// </summary>
        public void SetAlphaInstant(List<GameObject> parentList, float alpha01, bool activateParent)
        {
            foreach (var parent in parentList)
            {
                if (parent == null) continue;

                if (manageParentActivation)
                {
                    if (activateParent && !parent.activeSelf)
                        parent.SetActive(true);

                    if (!activateParent && parent.activeSelf)
                        parent.SetActive(false);
                }
            }

            SetAlphaRecursive(parentList, alpha01);
        }
    }
}
