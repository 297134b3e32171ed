using System.Collections;
using System.Collections.Generic;
using TALLELIX.ComponentModule.GenericComponent;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.ComponentModule.ShootingSystem
{
    /// <summary>
    /// Component to manage shooting.
    /// </summary>
    public class Mn_ShooterComponent : Mn_TALLELIXComponent
    {
        [SerializeField]
        private bool canShoot = true;

        [SerializeField]
        private float shootDelayForMultipleProjectiles = 0.5f;

        [SerializeField]
        private float shootInterval = 1f;

        [SerializeField]
        private Mn_Pooler projectilePooler;

        [SerializeField]
        public Mn_MunitionsComponent munitionsComponent;

        #region Events

        [SerializeField]
        public UnityEvent onShootSuccess;

        [SerializeField]
        public UnityEvent onShootFail;

        #endregion

        /// <summary>
        /// Counts down each frame until it is no longer positive; a shot is allowed only once it is
        /// at or below 0.
        /// </summary>
        private float shootTimer = 0;

        /// <summary>
        /// Time at which a new volley may start: the running volley's duration plus the shoot interval.
        /// </summary>
        private float volleyReadyTime = 0;

        protected override void Awake()
        {
            base.Awake();
        }

        void Update()
        {
            if (shootTimer > 0)
            {
                shootTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Wrapper to shoot multiple projectiles in different directions.
        /// If can shoot, it starts a coroutine to shoot the projectiles.
        /// Otherwise, it invokes the onShootFail event.
        /// </summary>
        /// <param name="directions"> List of directions for each projectile to shoot. </param>
        public void ShootMultipleProjectiles(List<Vector3> directions)
        {
            // The ammunition check covers the whole volley up front, but the cooldown and canShoot
            // are only checked inside the coroutine.
            if (munitionsComponent.HasEnoughMunitions(directions.Count))
            {
                StartCoroutine(ShootMultipleProjectilesCourutine(directions));
            }
            else
            {
                onShootFail?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onShootFail invoked");
                }
            }
        }

        /// <summary>
        /// Coroutine to shoot multiple projectiles in different directions.
        /// </summary>
        /// <param name="directions"> List of directions for each projectile to shoot. </param>
        /// <returns> An IEnumerator for the coroutine. </returns>
        public IEnumerator ShootMultipleProjectilesCourutine(List<Vector3> directions)
        {
            // The gate is checked once before the volley, so shots after the first rely on the
            // per-shot check in ShootSingleProjectile, which can still fail if ammunition or
            // canShoot change in between.
            if (IsAbleToShoot() && Time.time >= volleyReadyTime)
            {
                // Iterating a copy means callers can modify or reuse their list while the volley
                // is still running.
                var copyOfDirections = new List<Vector3>(directions);
                volleyReadyTime = Time.time + copyOfDirections.Count * shootDelayForMultipleProjectiles + shootInterval;

                foreach (var direction in copyOfDirections)
                {
                    ShootSingleProjectile(direction, true);
                    // A delay is also waited after the last shot, so the cooldown starts one delay
                    // later: 3 shots at 0.5 s begin the 1 s interval after 1.5 s.
                    yield return new WaitForSeconds(shootDelayForMultipleProjectiles);
                }

                // The cooldown is set only after the whole volley so the per-shot timer bypass
                // does not block the remaining shots.
                shootTimer = shootInterval;
            }
            else
            {
                onShootFail?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onShootFail invoked");
                }
            }
        }

        /// <summary>
        /// Shoot a single projectile in the specified direction.
        /// Checks if the shooting component is able to shoot before spawning the projectile.
        /// If able to shoot, it spawns the projectile and invokes the onShootSuccess event.
        /// Otherwise, it invokes the onShootFail event.
        /// </summary>
        /// <param name="direction"> The direction to shoot the projectile. </param>
        /// <param name="ignoreShootTimer"> If true, the shoot timer is not reset after shooting. Used for multiple projectiles in the coroutine ShootMultipleProjectilesCourutine. </param>
        public void ShootSingleProjectile(Vector3 direction, bool ignoreShootTimer = false)
        {
            if (IsAbleToShoot())
            {
                SpawnProjectile(direction);

                // Volley shots skip this so the timer stays at 0 between staggered shots.
                if (!ignoreShootTimer)
                {
                    shootTimer = shootInterval;
                }

                onShootSuccess?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onShootSuccess invoked");
                }
            }
            else
            {
                onShootFail?.Invoke();
                if (debugMode)
                {
                    Debug.Log("onShootFail invoked");
                }
            }
        }

        /// <summary>
        /// Check conditions to shoot a projectile.
        /// </summary>
        /// <returns> True if can shoot, otherwise false. </returns>
        protected bool IsAbleToShoot() => canShoot && munitionsComponent.CanShoot() && shootTimer <= 0;

        /// <summary>
        /// Spawn a projectile in the specified direction.
        /// </summary>
        /// <param name="direction"> The direction to shoot the projectile. </param>
        /// <returns> The spawned projectile. </returns>
        protected virtual Mn_BaseProjectile SpawnProjectile(Vector3 direction)
        {
            var projectileToSpawn = projectilePooler.GetFirstAvailableComponent<Mn_BaseProjectile>();
            // Init runs after activation, so the projectile's coroutine can start on an active
            // object.
            projectilePooler.ActivateComponent(projectileToSpawn, false);

            projectileToSpawn.Init(this, direction);

            // Ammunition is spent after Init, so listeners on onMunitionsEmpty see the projectile
            // already launched.
            if (!munitionsComponent.IsInfiniteMunitions())
            {
                munitionsComponent.RemoveMunitions(1);
            }

            return projectileToSpawn;
        }

        /// <summary>
        /// This method is called by the projectile to return to the pool.
        /// </summary>
        public void BackToPool(Mn_BaseProjectile projectile)
        {
            projectilePooler.DeactivateComponent(projectile);
        }

        /// <summary>
        /// Sets the ability to shoot to true.
        /// </summary>
        public void AbleShoot()
        {
            canShoot = true;
        }

        /// <summary>
        /// Sets the ability to shoot to false.
        /// </summary>
        public void DisableShoot()
        {
            canShoot = false;
        }
    }
}
