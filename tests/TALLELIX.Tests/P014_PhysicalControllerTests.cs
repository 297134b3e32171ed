/*
 * Drives the player, AI, jump and dash components through simulated input and frame steps, and
 * checks the state-machine events they raise and the positions they reach. `Machine` builds a
 * state machine backed by a pooled events controller. `Character` attaches two such machines, one
 * for walking and one for jumping, to a controller with a movement component. `Record` subscribes
 * to named events and logs them in the order they fire, so each test can compare both the event
 * sequence and the transform.
 */
using System.Collections.Generic;
using TALLELIX.Base.PhysicalControllerSystem;
using TALLELIX.DesignPattern.StateMachine;
using TALLELIX.UtilitySystems.EventSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P014_PhysicalControllerTests : EngineTest
    {
        /// <summary>A state machine with one state and a pooled events controller, as a scene would hold it.</summary>
        public static Mn_StateMachine Machine()
        {
            // The pooled template is kept inactive, and the pool's `poolStack` is 4.
            var template = new GameObject("event");
            template.SetActive(false);
            template.AddComponent<Mn_Event_ZeroParameters>();
            var pool = Host.Add<Mn_Pooler>().Set("poolableObject", template).Set("poolStack", 4)
                .Set("activeParent", new GameObject("on")).Set("deactiveParent", new GameObject("off"));
            pool.gameObject.SetActive(true);
            var events = Host.Add<Mn_ZeroParametersController>().Set("eventsPooler", pool);
            events.gameObject.SetActive(true);
            var states = new GameObject("states");
            // The machine's only state sits under the `states` parent and is also its starting
            // state.
            var idle = Host.Add<Mn_State>("idle", states.transform);
            var machine = Host.Add<Mn_StateMachine>().Set("statesParent", states).Set("startingState", idle).Set("eventsController", events);
            machine.gameObject.SetActive(true);
            return machine;
        }

        /// <summary>
        /// Each listener captures its own name `n` and appends it to the one shared list, so the
        /// list holds every event across all names in firing order.
        /// </summary>
        static List<string> Record(Mn_StateMachine m, params string[] names)
        {
            var seen = new List<string>();
            foreach (var n in names) m.eventsController.SubScribeToEvent(n, () => seen.Add(n));
            return seen;
        }

        /// <summary>
        /// Walking and jumping each get a separate machine, so their events land in separate lists.
        /// The movement component sits on the controller's own GameObject and moves that object.
        /// The object is activated only after both components are configured.
        /// </summary>
        static (TC controller, TM move, List<string> walk, List<string> jump) Character<TC, TM>(float speed = 5f)
            where TC : Mn_CharacterController where TM : Mn_CharacterMovementComponent
        {
            var walk = Machine();
            var jump = Machine();
            var c = Host.Add<TC>().Set("walkStateMachine", walk).Set("jumpStateMachine", jump);
            var move = c.gameObject.AddComponent<TM>().Set("characterController", c).Set("objectToMove", c.gameObject).Set("speed", speed);
            c.gameObject.SetActive(true);
            return (c, move, Record(walk, "StartMoving", "EndMoving"), Record(jump, "StartJumping", "StartDashing", "EndDashing"));
        }

        /// <summary>
        /// The target position is given to the AI as its `playerTransform`.
        /// </summary>
        static Mn_AiController Chaser<TM>(Vector3 target, float speed) where TM : Mn_CharacterMovementComponent
        {
            var ai = Character<Mn_AiController, TM>(speed).controller;
            ai.playerTransform = new GameObject("player").transform;
            ai.playerTransform.position = target;
            return ai;
        }

        [Fact]
        public void Player_AxesAndButtons_BecomeStateEventsAndGroundMovement()
        {
            // No `Dash` axis exists until this line adds one bound to LeftShift.
            Input.AddAxis("Dash", KeyCode.LeftShift);
            var (player, _, walk, jump) = Character<Mn_PlayerController, Mn_CharacterMovementComponent>();
            Input.SetAxis("Horizontal", 1f);
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Step(0.5f);
            Input.SetKey(KeyCode.LeftShift, true);
            EngineLoop.Step(0.5f);
            // After two half-second steps at speed 5 with Horizontal at 1, x is 1 × 5 × 0.5 × 2 =
            // 5. The Dash key pressed for the second step leaves the position unchanged from plain
            // walking.
            Assert.Equal(new Vector3(5, 0, 0), player.transform.position);
            Input.SetAxis("Horizontal", 0f);
            Input.SetAxis("Vertical", -1f);
            EngineLoop.Step(0.5f);
            // Vertical at -1 for half a second at speed 5 gives z = -2.5, while x stays at 5.
            Assert.Equal(new Vector3(5, 0, -2.5f), player.transform.position);
            Input.SetAxis("Vertical", 0f);
            EngineLoop.Run(2);

            // Only the first five walk events are compared. The expected list opens with EndMoving
            // before any StartMoving.
            Assert.Equal(new[] { "EndMoving", "StartMoving", "StartMoving", "StartMoving", "EndMoving" }, walk.GetRange(0, 5));
            // Space and LeftShift stay held across several steps, yet the jump list must hold
            // exactly one StartJumping and one StartDashing.
            Assert.Equal(new[] { "StartJumping", "StartDashing" }, jump);
        }

        [Fact]
        public void Ai_ChasesItsTarget_WithUnitInput()
        {
            var ai = Chaser<Mn_CharacterMovementComponent>(new Vector3(3, 0, 4), 5f);
            EngineLoop.Step(1f);
            EngineLoop.Step(1f);
            // The target at (3, 0, 4) is 5 units away, so at speed 5 the AI covers the distance in
            // the first second. The second step checks that it stays there and does not overshoot.
            Assert.Equal(new Vector3(3, 0, 4), ai.transform.position);
        }

        [Fact]
        public void LimitedMovement_ClampsXZToCoordinatesOrToABoxCollider()
        {
            var byCoords = Chaser<Mn_CharacterCoordinateLimitedMovementComponent>(new Vector3(100, 0, -100), 100f);
            var box = new GameObject("floor").AddComponent<BoxCollider>();
            box.size = new Vector3(4, 1, 6);
            var byBox = Chaser<Mn_CharacterObjectLimitedMovementComponent>(new Vector3(100, 5, -100), 100f);
            byBox.GetComponent<Mn_CharacterObjectLimitedMovementComponent>().Set("colliderSurface", box);
            byBox.transform.position = new Vector3(0, 5, 0);

            EngineLoop.Step(1f);
            // The coordinate-limited mover heads toward (100, 0, -100) at speed 100. The test
            // expects it to stop at ±10 on X and Z.
            Assert.Equal(new Vector3(10, 0, -10), byCoords.transform.position);
            // The box of size (4, 1, 6) sits at the origin, so X is limited to [-2, 2] and Z to
            // [-3, 3]. Y keeps its value of 5, which gives (2, 5, -3).
            Assert.Equal(new Vector3(2, 5, -3), byBox.transform.position);
        }

        [Fact]
        public void Jump_CountsJumps_WaitsCooldown_AppliesImpulse_AndTouchesFloorByTag()
        {
            var rb = new GameObject("body").AddComponent<Rigidbody>();
            rb.mass = 2f;
            var jump = Host.Add<Mn_JumpComponent>().Set("rb", rb).Set("objectsNamesTagsCanJumpOn", new List<string> { "Ground" });
            int ok = 0, fail = 0, floor = 0;
            // On each successful start, the listener both performs the jump and starts the
            // cooldown.
            jump.Get<UnityEngine.Events.UnityEvent>("startJumpSuccess").AddListener(() => { ok++; jump.Jump(); jump.StartJumpCooldown(); });
            jump.Get<UnityEngine.Events.UnityEvent>("startJumpFail").AddListener(() => fail++);
            jump.Get<UnityEngine.Events.UnityEvent>("touchFloor").AddListener(() => { floor++; jump.ResetJumps(); });
            jump.gameObject.SetActive(true);

            jump.TriggerJump();
            // With mass 2, the first jump leaves an upward velocity of 3.5.
            Assert.Equal(new Vector3(0, 3.5f, 0), rb.velocity);
            jump.TriggerJump();
            EngineLoop.Step(0.6f);
            jump.TriggerJump();
            EngineLoop.Step(0.6f);
            jump.TriggerJump();
            // The first and third triggers succeed. The second fails inside the cooldown. The
            // fourth fails even though 1.2 s have passed, because the jump count is used up.
            Assert.Equal((2, 2), (ok, fail));

            // This collider has no `Ground` tag, so `touchFloor` is not raised.
            jump.OnCollisionHandler(new Collision(new GameObject("wall").AddComponent<BoxCollider>()));
            var ground = new GameObject("g") { tag = "Ground" }.AddComponent<BoxCollider>();
            jump.OnCollisionHandler(new Collision(ground));
            Assert.Equal(1, floor);
            EngineLoop.Step(0.6f);
            // Touching the floor reset the jumps, so after the cooldown this third jump succeeds.
            jump.TriggerJump();
            Assert.Equal(3, ok);
        }

        [Fact]
        public void Dash_MultipliesSpeedForItsDuration_ThenEndsAfterCooldown()
        {
            var (ai, move, _, jumpEvents) = Character<Mn_AiController, Mn_CharacterMovementComponent>();
            var dash = Host.Add<Mn_DashComponent>().Set("characterController", ai).Set("characterMovementComponent", move);
            dash.gameObject.SetActive(true);

            dash.DoDash();
            // While dashing, speed doubles from 5 to 10, and half a second later it is back to 5.
            Assert.Equal(10f, move.GetSpeed());
            EngineLoop.Step(0.5f);
            Assert.Equal(5f, move.GetSpeed());
            EngineLoop.Step(0.9f);
            Assert.Empty(jumpEvents);
            // EndDashing arrives between 1.4 s and 1.6 s after `DoDash`.
            EngineLoop.Step(0.2f);
            Assert.Equal(new[] { "EndDashing" }, jumpEvents);
        }
    }
}
