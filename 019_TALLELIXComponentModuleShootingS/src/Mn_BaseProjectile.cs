using System.Collections;
using TALLELIX.ComponentModule.MovementComponent;
using TALLELIX.GameplaySystems.PauseSystem;
using UnityEngine;

namespace TALLELIX.ComponentModule.ShootingSystem
{
    /// <summary>
    /// Projectile taken from a shooter's pool; it returns through that shooter on collision or when
    /// its lifetime ends.
    /// </summary>
    public class Mn_BaseProjectile : MonoBehaviour, IPausable
    {
        [SerializeField]
        private bool debugMode = false;

        [SerializeField]
        private Mn_MovementComponent projectileMovementComponent;

        [SerializeField]
        private bool disableAfterHandlingCollision = true;

        [SerializeField]
        private float lifeTime = 5f;

        private Mn_ShooterComponent shooterComponent;
        private bool isPaused = false;

        private void OnValidate()
        {
            // Keeps the lifetime at -1 or more in the inspector; any value of 0 or below means no
            // timed expiry.
            lifeTime = Mathf.Max(-1, lifeTime);
        }

        #region Life cycle

        /// <summary>
        /// Initializes the projectile with the shooter and direction.
        /// </summary>
        /// <param name="_shooterComponent"> The shooter component that spawned this projectile. </param>
        /// <param name="direction"> The direction to move the projectile. </param>
        public void Init(Mn_ShooterComponent _shooterComponent, Vector3 direction)
        {
            shooterComponent = _shooterComponent;
            projectileMovementComponent.SetDirection(direction);

            // Each Init starts a fresh coroutine, so a pooled projectile gets a new countdown
            // every time it is fired.
            if (lifeTime > 0)
            {
                StartCoroutine(LifeCycle());
            }
        }

        IEnumerator LifeCycle()
        {
            if (debugMode)
            {
                Debug.Log("Starting projectile lifecycle.");
            }

            float timer = 0;
            while (timer < lifeTime)
            {
                // Paused frames add no time, so a 5 s lifetime counts only unpaused play.
                if (!isPaused)
                {
                    timer += Time.deltaTime;
                }
                yield return null;
            }

            // Skips returning to the pool if something else already deactivated this object before
            // the timer ran out.
            if (gameObject.activeSelf)
            {
                DisableProjectile();
            }
        }

        #endregion

        /// <summary>
        /// Disables the projectile and returns it to the pool.
        /// </summary>
        public void DisableProjectile()
        {
            // Does nothing before Init, since no shooter is set to return it to.
            shooterComponent?.BackToPool(this);
        }

        /// <summary>
        /// Handles the collision of the projectile.
        /// Can be overridden in derived classes to implement custom behavior.
        /// </summary>
        /// <param name="collision"> The collision information. </param>
        public virtual void OnCollision(Collision collision)
        {
            // The global event is raised before the projectile is possibly disabled, so listeners
            // see it still active.
            ShootingEvents.projectileCollision.Invoke(this, collision);

            if (disableAfterHandlingCollision)
            {
                DisableProjectile();
            }
        }

        public void OnPause()
        {
            isPaused = true;
        }

        public void OnResume()
        {
            isPaused = false;
        }
    }
}
