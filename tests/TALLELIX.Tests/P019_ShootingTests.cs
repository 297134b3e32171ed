/*
 * Covers shooting: pooled projectiles fired by a shooter that spends munitions, the shot interval,
 * multi-shot delays, munitions limits and events, and projectile lifetime and collision return.
 * `Shooter` builds a pool of two projectile objects, a munitions store and a shooter, and records
 * the pool's inactive parent in `parked`. `Flying` counts projectiles through FindObjectsOfType,
 * which finds only active objects, so it counts the ones in flight.
 */
using System.Collections.Generic;
using TALLELIX.ComponentModule.MovementComponent;
using TALLELIX.ComponentModule.ShootingSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P019_ShootingTests : EngineTest
    {
        /// <summary>
        /// The pool's inactive parent, kept so a test can check that a spent projectile returns
        /// under it.
        /// </summary>
        GameObject parked;

        Mn_ShooterComponent Shooter(int munitions, float lifeTime = 5f)
        {
            var template = new GameObject("bullet");
            template.SetActive(false);
            var move = template.AddComponent<Mn_MovementComponent>();
            template.AddComponent<Mn_BaseProjectile>().Set("projectileMovementComponent", move).Set("lifeTime", lifeTime);
            parked = new GameObject("parked");
            var pool = Host.Add<Mn_Pooler>().Set("poolableObject", template).Set("poolStack", 2)
                .Set("activeParent", new GameObject("gun")).Set("deactiveParent", parked);
            pool.gameObject.SetActive(true);
            var ammo = Host.Add<Mn_MunitionsComponent>().Set("currentMunitions", munitions);
            ammo.gameObject.SetActive(true);
            var shooter = Host.Add<Mn_ShooterComponent>().Set("projectilePooler", pool).Set("munitionsComponent", ammo);
            shooter.gameObject.SetActive(true);
            return shooter;
        }

        static List<Mn_BaseProjectile> Flying() => new List<Mn_BaseProjectile>(Object.FindObjectsOfType<Mn_BaseProjectile>());

        [Fact]
        public void ShootSingle_FiresAPooledProjectile_SpendsAmmo_AndWaitsTheInterval()
        {
            var shooter = Shooter(10);
            int ok = 0, fail = 0;
            shooter.onShootSuccess.AddListener(() => ok++);
            shooter.onShootFail.AddListener(() => fail++);

            shooter.ShootSingleProjectile(Vector3.forward);
            var bullet = Assert.Single(Flying());
            EngineLoop.Step(0.5f);
            // The forward projectile has moved 2.5 units in half a second.
            Assert.Equal(new Vector3(0, 0, 2.5f), bullet.transform.position);
            // One shot has spent one of the 10 munitions.
            Assert.False(shooter.munitionsComponent.HasEnoughMunitions(10));

            shooter.ShootSingleProjectile(Vector3.right);
            // The immediate second shot falls within the shot interval and fails.
            Assert.Equal((1, 1), (ok, fail));
            EngineLoop.Step(0.6f);
            shooter.ShootSingleProjectile(Vector3.right);
            Assert.Equal(2, ok);
            Assert.Equal(2, Flying().Count);
            shooter.DisableShoot();
            EngineLoop.Step(2f);
            shooter.ShootSingleProjectile(Vector3.right);
            // After DisableShoot, shooting fails even once the interval has long passed.
            Assert.Equal(2, fail);
        }

        [Fact]
        public void ShootMultiple_FiresOnePerDelay_OrFailsWithoutEnoughAmmo()
        {
            var shooter = Shooter(3);
            int fail = 0;
            shooter.onShootFail.AddListener(() => fail++);
            shooter.ShootMultipleProjectiles(new List<Vector3> { Vector3.up, Vector3.up, Vector3.up, Vector3.up });
            // Four directions with only 3 munitions fail as a whole, and nothing is fired.
            Assert.Equal(1, fail);
            Assert.Empty(Flying());

            shooter.ShootMultipleProjectiles(new List<Vector3> { Vector3.up, Vector3.forward, Vector3.right });
            // The first projectile leaves at once, and each further one follows after another half
            // second.
            Assert.Single(Flying());
            EngineLoop.Step(0.5f);
            Assert.Equal(2, Flying().Count);
            EngineLoop.Step(0.5f);
            Assert.Equal(3, Flying().Count);
            Assert.False(shooter.munitionsComponent.CanShoot());
        }

        [Fact]
        public void Munitions_CapAtMax_StopAtZero_Recharge_AndInfinite()
        {
            var ammo = Host.Add<Mn_MunitionsComponent>().Set("currentMunitions", 8);
            var seen = new List<string>();
            ammo.onMunitionsFull.AddListener(() => seen.Add("full"));
            ammo.onMunitionsAdded.AddListener(() => seen.Add("added"));
            ammo.onMunitionsEmpty.AddListener(() => seen.Add("empty"));
            ammo.onMunitionsRemoved.AddListener(() => seen.Add("removed"));
            ammo.onMunitionsRecharged.AddListener(() => seen.Add("recharged"));
            ammo.gameObject.SetActive(true);

            ammo.AddMunitions(5);
            // Starting from 8, adding 5 caps at 10: 10 is enough, 11 is not.
            Assert.True(ammo.HasEnoughMunitions(10) && !ammo.HasEnoughMunitions(11));
            // Removing 12 from 10 stops at zero rather than going negative.
            ammo.RemoveMunitions(12);
            Assert.False(ammo.CanShoot());
            ammo.SetMaxMunitions(4);
            ammo.Recharge();
            // After the maximum drops to 4, Recharge fills to exactly 4.
            Assert.True(ammo.HasEnoughMunitions(4) && !ammo.HasEnoughMunitions(5));
            // The log has exactly five entries: full and added from the add, empty and removed
            // from the removal, then recharged.
            Assert.Equal(new[] { "full", "added", "empty", "removed", "recharged" }, seen);

            ammo.RemoveMunitions(4);
            ammo.SetInfiniteMunitions(true);
            // With infinite munitions, an empty store can still shoot and reports enough for any
            // amount.
            Assert.True(ammo.CanShoot() && ammo.HasEnoughMunitions(100));
        }

        [Fact]
        public void Projectile_ReturnsToPool_AfterUnpausedLifetime_OrOnCollision()
        {
            var shooter = Shooter(10, lifeTime: 1f);
            shooter.munitionsComponent.SetInfiniteMunitions(true);
            shooter.ShootSingleProjectile(Vector3.up);
            var bullet = Assert.Single(Flying());
            bullet.OnPause();
            // Time spent paused does not count toward the 1 s lifetime.
            EngineLoop.Step(0.6f);
            bullet.OnResume();
            EngineLoop.Step(0.6f);
            // Only 0.6 s of unpaused time has counted, so the projectile is still active.
            Assert.True(bullet.gameObject.activeSelf);
            EngineLoop.Step(0.6f);
            // At 1.2 s the lifetime has passed. One more frame is stepped before the projectile is
            // expected to be inactive.
            EngineLoop.Step();
            Assert.False(bullet.gameObject.activeSelf);
            // The expired projectile is reparented under the pool's inactive parent.
            Assert.Equal(parked.transform, bullet.transform.parent);
            // Infinite munitions kept the count untouched.
            Assert.True(shooter.munitionsComponent.HasEnoughMunitions(10));

            // Waits out the shot interval before the next shot.
            EngineLoop.Step(1f);
            shooter.ShootSingleProjectile(Vector3.up);
            var hit = Assert.Single(Flying());
            var wall = new Collision(new GameObject("wall").AddComponent<BoxCollider>());
            (Mn_BaseProjectile, Collision) reported = default;
            UnityEngine.Events.UnityAction<Mn_BaseProjectile, Collision> listener = (p, c) => reported = (p, c);
            // `projectileCollision` is static and shared, so the listener is removed right after
            // use to stop it from catching events in other tests.
            ShootingEvents.projectileCollision.AddListener(listener);
            hit.OnCollision(wall);
            ShootingEvents.projectileCollision.RemoveListener(listener);
            Assert.Equal((hit, wall), reported);
            // After reporting the collision, the projectile is no longer among the active ones.
            Assert.Empty(Flying());
        }
    }
}
