/*
 * Turns the owner by a fixed Euler offset from its rotation at the start of each cycle, easing
 * between the two poses by the base class's curve value.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.RotationComponent
{
    /// <summary>
    /// Rotate in a constant direction
    /// </summary>
    public class Mn_DirectionRotationComponent : Mn_RotationComponent
    {
        [SerializeField] private Vector3 rotationDirection = Vector3.up;
        
        private Quaternion initialRotation;
        private Quaternion targetRotation;
    
        protected override void InitializeRotation()
        {
            initialRotation = this.Owner.transform.rotation;
            // Multiplying on the right applies the offset about the owner's own axes. With the
            // default Vector3.up, the offset is only one degree about Y.
            targetRotation = initialRotation * Quaternion.Euler(rotationDirection);
        }

        protected override void ApplyRotation(float curveValue)
        {
            this.Owner.transform.rotation = Quaternion.Slerp(initialRotation, targetRotation, curveValue);
        }
    }
}
