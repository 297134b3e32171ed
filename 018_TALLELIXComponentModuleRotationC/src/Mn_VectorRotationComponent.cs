/*
 * Turns the owner from its rotation at the start of the cycle to a fixed world orientation given
 * in Euler angles, easing by the base class's curve value.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.RotationComponent
{
    /// <summary>
    /// Rotate a constant vector
    /// </summary>
    public class Mn_VectorRotationComponent : Mn_RotationComponent
    {
        [SerializeField] private Vector3 targetEulerAngles;
        
        private Quaternion initialRotation;
        private Quaternion targetRotation;

        protected override void InitializeRotation()
        {
            initialRotation = this.Owner.transform.rotation;
            
            // The target is absolute rather than relative to the start. In a continuous loop,
            // later cycles therefore start and end at the same pose and the owner stays still.
            targetRotation = Quaternion.Euler(targetEulerAngles);
        }

        protected override void ApplyRotation(float curveValue)
        {
            this.Owner.transform.rotation = Quaternion.Slerp(initialRotation, targetRotation, curveValue);
        }
    }
}
