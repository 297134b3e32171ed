/*
 * Blends the owner's rotation from its pose at the start of each cycle toward the target
 * transform's world rotation, using the curve value that the base coroutine passes in each frame.
 */
using UnityEngine;

namespace TALLELIX.ComponentModule.RotationComponent
{
    /// <summary>
    /// Copy target object rotation
    /// </summary>
    public class Mn_CopyTargetRotationComponent : Mn_RotationComponent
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
                Quaternion targetRotation = targetObject.rotation;
                // The target's rotation is read again every frame, so a turning target is
                // followed. At a curve value of 1 the owner matches it exactly.
                this.Owner.transform.rotation = Quaternion.Slerp(initialRotation, targetRotation, curveValue);
            }
            else
            {
                Debug.LogWarning("Target object not assigned!");
            }
        }
    }
}
