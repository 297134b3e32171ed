/*
 * Runs a dash as a coroutine. It multiplies the movement component's speed and restores it after
 * dashDuration. After dashCooldown it sends EndDashing to the controller's jump state machine.
 */
using System.Collections;
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public class Mn_DashComponent : MonoBehaviour
    {
        [SerializeField] private float dashSpeedMultiplier = 2f;
        [SerializeField] private float dashDuration = 0.5f;
        [SerializeField] private float dashCooldown = 1f;

        [SerializeField] protected Mn_CharacterController characterController;
        [SerializeField] private Mn_CharacterMovementComponent characterMovementComponent;

        public void DoDash()
        {
            StartCoroutine(Dash());
        }

        public IEnumerator Dash()
        {
            // Caching the speed allows an exact restore: with the defaults, 5 becomes 10 for 0.5
            // s, then returns to 5.
            var originalSpeed = characterMovementComponent.GetSpeed();

            characterMovementComponent.SetSpeed(characterMovementComponent.GetSpeed() * dashSpeedMultiplier);

            yield return new WaitForSeconds(dashDuration);

            characterMovementComponent.SetSpeed(originalSpeed);

            yield return new WaitForSeconds(dashCooldown);

            // EndDashing arrives dashDuration plus dashCooldown after the start, 1.5 s by default.
            characterController.GetStateMachine().InvokeStateEvent("EndDashing");
        }
    }
}
