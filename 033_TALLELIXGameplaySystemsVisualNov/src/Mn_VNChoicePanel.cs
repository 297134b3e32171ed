/*
 * Rebuilds a list of choice buttons under a container every time Show is called, and each button
 * passes its option to the callback it was given. Show and Hide both go through Clear first, so
 * buttons from earlier calls are destroyed before new ones are made. The callback is stored in a
 * field and read only when a button is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TALLELIX.GameplaySystems.VisualNovel
{
    /// <summary>
    /// Spawns N buttons from S_VNChoiceOption list.
    /// 
    /// Setup:
    /// - root: a container RectTransform
    /// - buttonPrefab: prefab with Button + TextMeshProUGUI inside
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_VNChoicePanel : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private RectTransform root;
        [SerializeField] private Button buttonPrefab;

        /// <summary>
        /// When true, a null or empty option list deactivates root; when false, root stays active
        /// but holds no buttons.
        /// </summary>
        [SerializeField] private bool hideWhenEmpty = true;

        private readonly List<Button> spawned = new List<Button>(16);
        private Action<S_VNChoiceOption> onSelected;

        public void Show(List<S_VNChoiceOption> options, Action<S_VNChoiceOption> onOptionSelected)
        {
            onSelected = onOptionSelected;

            // Runs before the checks below, so old buttons are removed even when this call returns
            // early on empty or misconfigured input.
            Clear();

            bool has = options != null && options.Count > 0;
            if (root != null)
            {
                root.gameObject.SetActive(has || !hideWhenEmpty);
            }

            if (!has) return;

            if (root == null || buttonPrefab == null)
            {
                Debug.LogError("[VN] ChoicePanel missing root/buttonPrefab.", this);
                return;
            }

            for (int i = 0; i < options.Count; i++)
            {
                var opt = options[i];
                var b = Instantiate(buttonPrefab, root);
                spawned.Add(b);

                var tmp = b.GetComponentInChildren<TextMeshProUGUI>();
                if (tmp != null)
                    tmp.text = opt.text ?? $"Choice {i}";

                b.onClick.RemoveAllListeners();
                // opt is declared inside the loop, so each lambda captures its own option rather
                // than the last one.
                b.onClick.AddListener(() => onSelected?.Invoke(opt));
            }
        }

        public void Hide()
        {
            Clear();
            if (root != null)
            {
                root.gameObject.SetActive(false);
            }
        }

        private void Clear()
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                if (spawned[i] != null)
                    Destroy(spawned[i].gameObject);
            }
            spawned.Clear();
        }

    }
}
