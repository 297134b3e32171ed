/*
 * Moves a serialized target object by a stored direction and speed, with setters and a getter so
 * other code can change both before each Move call.
 */
using UnityEngine;

namespace TALLELIX.Base.PhysicalControllerSystem
{
    public abstract partial class Mn_MovementComponent : MonoBehaviour
    {
        [SerializeField]
        protected GameObject objectToMove;
        [SerializeField]
        protected float speed = 5.0f;
        protected Vector3 direction;

        protected void Move()
        {
            // Scaling by frame time makes the step frame-rate independent: direction (1,0,0),
            // speed 5 and deltaTime 0.02 move 0.1 units. The direction's length also scales the
            // step.
            objectToMove.transform.position += direction * speed * Time.deltaTime;
        }

        public void SetSpeed(float newSpeed)
        {
            speed = newSpeed;
        }

        public float GetSpeed()
        {
            return speed;
        }

        public void SetDirection(Vector3 newDirection)
        {
            direction = newDirection;
        }
    }
}
