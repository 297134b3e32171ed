/*
 * Checks the movement components: moving an owner by direction × speed, speed and direction
 * events, pause and resume, and the coordinate and collider-bounds limits. `Mover` builds an
 * activated mover that moves its own object.
 */
using TALLELIX.ComponentModule.MovementComponent;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P017_MovementTests : EngineTest
    {
        static T Mover<T>(Vector3 direction, float speed) where T : Mn_MovementComponent
        {
            var m = Host.Add<T>().Set("direction", direction).Set("speed", speed);
            m.gameObject.SetActive(true);
            return m;
        }

        [Fact]
        public void MovesOwnerByDirectionTimesSpeed_AndRaisesEvents()
        {
            var owner = new GameObject("owner");
            var m = Host.Add<Mn_MovementComponent>().Set("direction", Vector3.right).Set("speed", 6f).Set("owner", owner);
            int starts = 0, stops = 0; float speed = 0; Vector3 dir = default;
            m.OnStartMoving.AddListener(() => starts++);
            m.OnStopMoving.AddListener(() => stops++);
            m.OnSpeedChange.AddListener(s => speed = s);
            m.OnDirectionChange.AddListener(d => dir = d);
            m.gameObject.SetActive(true);

            EngineLoop.Step(0.5f);
            // Movement applies to `owner`, not to the component's object: right × 6 × 0.5 gives x
            // 3, and the component stays at the origin.
            Assert.Equal(new Vector3(3, 0, 0), owner.transform.position);
            Assert.Equal(Vector3.zero, m.transform.position);
            Assert.Equal(1, starts);

            m.SetDirection(Vector3.up);
            m.IncreaseSpeed(2f);
            // IncreaseSpeed(2) takes speed from 6 to 8. The speed and direction events report 8
            // and up.
            Assert.Equal((8f, Vector3.up), (speed, dir));
            m.DecreaseSpeed(8f);
            EngineLoop.Step(0.5f);
            Assert.Equal((1, 1), (starts, stops));
            // DecreaseSpeed(8) brings speed to 0, which raises OnStopMoving once and leaves the
            // owner at x 3.
            Assert.Equal(new Vector3(3, 0, 0), owner.transform.position);
        }

        [Fact]
        public void Pause_StopsMovement_AndResumeRestoresThePausedSpeed()
        {
            var m = Mover<Mn_MovementComponent>(Vector3.right, 2f);
            float changed = -1;
            m.OnSpeedChange.AddListener(s => changed = s);
            m.OnPause();
            // This speed is set while paused and does not survive resume.
            m.SetSpeed(9f);
            EngineLoop.Step(1f);
            Assert.Equal(Vector3.zero, m.transform.position);

            m.OnResume();
            // Resume restores the speed in force at pause time, 2, rather than the 9 set during
            // the pause.
            Assert.Equal(2f, changed);
            EngineLoop.Step(1f);
            Assert.Equal(new Vector3(2, 0, 0), m.transform.position);
        }

        [Fact]
        public void CoordinatesLimit_ClampsEachAxis_EvenWhilePaused()
        {
            var m = Mover<Mn_CoordinatesMovementComponent>(new Vector3(20, 0, -30), 1f);
            EngineLoop.Step(1f);
            // A one-second step along (20, 0, -30) is clamped to ±10, giving (10, 0, -10).
            Assert.Equal(new Vector3(10, 0, -10), m.transform.position);

            m.OnPause();
            m.transform.position = new Vector3(-50, 50, 0);
            EngineLoop.Step();
            // The clamp still applies while paused, and Y is clamped as well: (-50, 50, 0) becomes
            // (-10, 10, 0).
            Assert.Equal(new Vector3(-10, 10, 0), m.transform.position);
        }

        [Fact]
        public void SurfaceLimit_KeepsOwnerInsideColliderBounds_OrLeavesItFreeWithoutOne()
        {
            var area = new GameObject("area").AddComponent<BoxCollider>();
            area.transform.position = new Vector3(5, 0, 0);
            area.size = new Vector3(4, 2, 2);
            // Logging is silenced while the mover runs without a bounds collider.
            Debug.silent = true;
            var m = Mover<Mn_SurfaceMovementComponent>(new Vector3(100, 100, 0), 1f);
            EngineLoop.Step(1f);
            // With no collider, the mover travels freely to (100, 100, 0).
            Assert.Equal(new Vector3(100, 100, 0), m.transform.position);

            m.SetMovementBoundsCollider(area);
            EngineLoop.Step(1f);
            // The box centred at x 5 with size (4, 2, 2) spans x [3, 7] and y [-1, 1], so the
            // position clamps to (7, 1, 0).
            Assert.Equal(new Vector3(7, 1, 0), m.transform.position);
        }
    }
}
