using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.UIModule.LayoutAutoResize
{
    /// <summary>
    /// Parents items under itself, stacks them top to bottom inside the padding (each stretched
    /// to the width, keeping its height, spacing between them) and sets its own height to fit.
    /// The children it has on Awake are its first items.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mn_LayoutAutoResize : MonoBehaviour
    {
        #region Properties
        [SerializeField] protected S_Padding padding;
        [SerializeField] protected float spacing;
        protected List<GameObject> items = new List<GameObject>();
        #endregion

        protected virtual void Awake()
        {
            foreach (Transform child in transform) items.Add(child.gameObject);
            UpdateLayout();
        }

        /// <summary>
        /// Items change size after they are added (texts, pooled rows), so the stack follows every frame.
        /// </summary>
        protected virtual void LateUpdate()
        {
            UpdateLayout();
        }

        /// <summary>
        /// Parents the item here and puts it at index, or last when index is -1 or past the end.
        /// </summary>
        public void AddItem(GameObject item, int index = -1)
        {
            item.transform.SetParent(transform, false);
            if (index < 0 || index > items.Count) index = items.Count;
            items.Insert(index, item);
            item.transform.SetSiblingIndex(index);
            UpdateLayout();
        }

        /// <summary>
        /// Takes the item out of the stack and deactivates it, so a pooled item is free again.
        /// </summary>
        public void RemoveItem(GameObject item)
        {
            if (!items.Remove(item)) return;
            item.SetActive(false);
            UpdateLayout();
        }

        /// <summary>
        /// A copy of the items, top to bottom.
        /// </summary>
        public List<GameObject> GetAllItems()
        {
            return new List<GameObject>(items);
        }

        /// <summary>
        /// Destroys the items in the stack and empties it. Removed items are left alone, since
        /// their pool may hand them out again before the end of the frame.
        /// </summary>
        public void ClearChildren()
        {
            foreach (GameObject item in items) Destroy(item);
            items.Clear();
            UpdateLayout();
        }

        /// <summary>
        /// Places the active items from the top down and fits this rect's height to them.
        /// </summary>
        public void UpdateLayout()
        {
            float y = padding.Top;
            int shown = 0;
            foreach (GameObject item in items)
            {
                if (item == null || !item.activeSelf) continue;
                RectTransform rect = (RectTransform)item.transform;
                float height = rect.rect.height;
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = Vector2.one;
                rect.pivot = new Vector2(0.5f, 1f);
                rect.sizeDelta = new Vector2(-(padding.Left + padding.Right), height);
                rect.anchoredPosition = new Vector2((padding.Left - padding.Right) / 2f, -y);
                y += height + spacing;
                shown++;
            }
            if (shown > 0) y -= spacing;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y + padding.Bottom);
        }
    }
}
