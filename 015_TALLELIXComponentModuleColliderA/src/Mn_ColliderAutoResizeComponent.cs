/*
 * Keeps the Owner's BoxCollider2D the same size as the Owner's RectTransform rect, with each axis
 * at least MinSize. The resize runs at Start, every Update and on inspector validation, and it
 * also runs in edit mode.
 */
using System.Linq;
using TALLELIX.ComponentModule.GenericComponent;
using UnityEngine;

namespace TALLELIX.ComponentModule.ColliderAutoResizeComponent
{
    [ExecuteInEditMode]
    public class Mn_ColliderAutoResizeComponent : Mn_TALLELIXComponent
    {
        #region Unity Variables
        BoxCollider2D boxCollider;
        RectTransform rectTransform;
        #endregion

        #region Const
        const float MinSize = 0.01f;
        #endregion

        /// <summary>
        /// Caches the components after base setup. If either component is missing, every later
        /// resize is skipped.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InitializeComponents();
        }

        void Start()
        {
            AdjustColliderSize();
        }

        void Update()
        {
            AdjustColliderSize();
        }

        void InitializeComponents()
        {
            // The null checks make repeated calls from OnValidate look up each component only
            // until it is found.
            if (boxCollider == null)
            {
                boxCollider = Owner.GetComponent<BoxCollider2D>();
            }
            if (rectTransform == null)
            {
                rectTransform = Owner.GetComponent<RectTransform>();
            }
        }

        void AdjustColliderSize()
        {
            if (rectTransform != null && boxCollider != null)
            {
                Vector2 newSize = rectTransform.rect.size;
                // A 0 by 50 rect gives a 0.01 by 50 collider.
                newSize.x = Mathf.Max(newSize.x, MinSize);
                newSize.y = Mathf.Max(newSize.y, MinSize);

                if (boxCollider.size != newSize)
                {
                    boxCollider.size = newSize;
                }
            }
        }
        /// <summary>
        /// The resize depends on the cached components, so they are initialized here before it
        /// runs.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            InitializeComponents();
            AdjustColliderSize();
        }
    }
}
