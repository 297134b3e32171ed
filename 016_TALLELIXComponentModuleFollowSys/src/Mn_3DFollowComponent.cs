using UnityEngine;

namespace TALLELIX.ComponentModule.FollowSystem
{
    public partial class Mn_3DFollowComponent : Mn_GameObjectFollowComponent<Transform>
    {
        /// <summary>
        /// The target's world position, or the owner's own position while there is no target.
        /// </summary>
        protected override Vector3 CalculateTargetPosition()
        {
            return target != null ? target.position : Owner.transform.position;
        }
    }
}
