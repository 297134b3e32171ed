/*
 * Holds four padding sides as a serializable value type whose property setters and constructor
 * clamp negative values to zero. A default instance has every side at zero.
 */
using UnityEngine;

namespace TALLELIX.UIModule.LayoutAutoResize
{
    [System.Serializable]
    public struct S_Padding
    {
        #region Properties
        [SerializeField] private float top;
        public float Top { 
            get { return top; }
            // Negative input is stored as zero, e.g. setting Top to -3 leaves it at 0, while 2.5
            // is kept as is.
            set { top = Mathf.Max(0f, value); }
        }
        
        [SerializeField] private float bottom;
        public float Bottom {
            get { return bottom; }
            set { bottom = Mathf.Max(0f, value); }
        }
            
        [SerializeField] private float left;
        public float Left {
            get { return left; }
            set { left = Mathf.Max(0f, value); }
        }
            
        [SerializeField] private float right;
        public float Right {
            get { return right; }
            set { right = Mathf.Max(0f, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Each argument gets the same clamp as the setters, so (4, -2, 0, 1) stores bottom as 0.
        /// </summary>
        public S_Padding(float top, float bottom, float left, float right)
        {
            this.top = Mathf.Max(0f, top);
            this.bottom = Mathf.Max(0f, bottom);
            this.left = Mathf.Max(0f, left);
            this.right = Mathf.Max(0f, right);
        }
        #endregion
    }  
}
