using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    /// <summary>
    /// Component for handling object movement.
    /// </summary>
    public partial class Mn_MovementComponent : MonoBehaviour
    {
        /// <summary>
        /// Update the movement of the object.
        /// </summary>
        protected virtual void Update()
        {
            Move();
        }
    }
}
