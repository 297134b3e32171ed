/*
 * Turns the owner from its rotation at the start of the cycle toward facing the target's position.
 * The facing is recomputed each frame, so movement of either the owner or the target is tracked
 * during the blend.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.RotationComponent
{
    /// <summary>
    /// Rotate to LookAt Target
    /// </summary>
    public class Mn_LookAtTargetComponent : Mn_RotationComponent
    {
        [SerializeField] private Transform targetObject;
        
        private Quaternion initialRotation;

        protected override void InitializeRotation()
        {
            initialRotation = this.Owner.transform.rotation;
        }

        protected override void ApplyRotation(float curveValue)
        {
            if (targetObject != null)
            {
                // The direction from the owner to the target becomes the forward axis, with world
                // up as the up hint. If the two positions coincide the direction is zero and gives
                // no usable facing.
                Quaternion targetRotation = Quaternion.LookRotation(targetObject.position - this.Owner.transform.position);
                
                this.Owner.transform.rotation = Quaternion.Slerp(initialRotation, targetRotation, curveValue);
            }
            else
            {
                Debug.LogWarning("Target object not assigned!");
            }
        }
    }
}
