/*
 * Exercises the follow components: instant placement with a tolerance, speed and distance curve
 * modes, continuous re-following, and the mouse, touch and RectTransform followers. `Follower`
 * creates a target at a given position and a 3D follower that stops `distance` short of it.
 * Followers are configured before activation and are moved by stepping the engine loop.
 */
using TALLELIX.ComponentModule.FollowSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P016_FollowTests : EngineTest
    {
        static Mn_3DFollowComponent Follower(Vector3 targetAt, float distance)
        {
            var target = new GameObject("target").transform;
            target.position = targetAt;
            return Host.Add<Mn_3DFollowComponent>().Set("target", target).Set("distance", distance);
        }

        [Fact]
        public void Instant_PlacesOwnerAtDistanceFromTarget_OnlyOutsideTolerance()
        {
            var f = Follower(new Vector3(10, 0, 0), 2f).Set("instantFollow", true);
            f.gameObject.SetActive(true);
            EngineLoop.Step();
            // The follower starts at the origin and the target is at x 10, so stopping 2 units
            // short places it at x 8.
            Assert.Equal(new Vector3(8, 0, 0), f.transform.position);

            f.transform.position = new Vector3(7.95f, 0, 0);
            EngineLoop.Step();
            // At 0.05 from its resting spot, the follower is inside the tolerance and is not moved
            // back.
            Assert.Equal(new Vector3(7.95f, 0, 0), f.transform.position);
        }

        [Fact]
        public void SpeedMode_StepsBySpeedTimesCurve_AndStopsAtTheDistance()
        {
            var flat = Follower(new Vector3(10, 0, 0), 2f);
            var rising = Follower(new Vector3(0, 10, 0), 2f);
            // This curve rises from 1 to 3, so later steps move farther than earlier ones. The
            // flat follower keeps its default curve.
            rising.movementCurve = AnimationCurve.Linear(0, 1, 1, 3);
            int stops = 0;
            flat.OnStopMoving.AddListener(() => stops++);
            flat.gameObject.SetActive(true);
            rising.gameObject.SetActive(true);
            flat.StartFollow();
            rising.StartFollow();

            EngineLoop.Step(0.25f);
            float first = rising.transform.position.y;
            EngineLoop.Step(0.25f);
            // The flat follower covers 2.5 units in two quarter-second steps.
            Assert.Equal(new Vector3(2.5f, 0, 0), flat.transform.position);
            Assert.True(rising.transform.position.y - first > first, "the rising curve speeds the second step up");

            EngineLoop.Run(120);
            Assert.Equal(new Vector3(8, 0, 0), flat.transform.position);
            // After many frames the follower rests 2 units short of x 10, and OnStopMoving fires
            // exactly once.
            Assert.Equal(1, stops);
        }

        [Fact]
        public void DistanceMode_PlaysTheCurveOverTheTime_AndOnStartFollowsWhenAsked()
        {
            var f = Follower(new Vector3(10, 0, 0), 2f).Set("curveMode", CurveMode.Distance).Set("startFollowingOnStart", true);
            f.movementCurve = AnimationCurve.Linear(0, 0, 1, 1);
            int stops = 0;
            f.OnStopMoving.AddListener(() => stops++);
            f.gameObject.SetActive(true);

            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);
            // With `startFollowingOnStart` set, no `StartFollow` call is needed. After one second
            // the follower is expected at x 4, half of the 8-unit path.
            Assert.Equal(4f, f.transform.position.x, 3);
            EngineLoop.Step(0.5f);
            // By 1.5 s the follower has arrived at x 8 and stopped once.
            Assert.Equal(new Vector3(8, 0, 0), f.transform.position);
            Assert.Equal(1, stops);
        }

        [Fact]
        public void Continuous_StartsAgainWhenTheTargetMovesAway()
        {
            var f = Follower(new Vector3(1, 0, 0), 0f).Set("continuousFollowing", true);
            f.gameObject.SetActive(true);
            // With distance 0, the follower ends on the target itself.
            EngineLoop.Run(30);
            Assert.Equal(new Vector3(1, 0, 0), f.transform.position);

            // Moving the target away restarts following without any new `StartFollow` call,
            // because `continuousFollowing` is set.
            f.GetTarget().position = new Vector3(1, 0, 2);
            EngineLoop.Run(60);
            Assert.Equal(new Vector3(1, 0, 2), f.transform.position);
        }
    

        [Fact]
        public void PointerFollowers_FollowMouseAndFirstTouchOnScreen_2DFollowerItsRectTarget()
        {
            var cam = new GameObject("camera").AddComponent<Camera>();
            // Camera.main finds a camera by the MainCamera tag, so this camera is what Camera.main
            // returns during the test.
            cam.tag = "MainCamera";
            var mouse = Host.Add<Mn_MouseFollowComponent>().Set("instantFollow", true);
            var touch = Host.Add<Mn_TouchFollowComponent>().Set("instantFollow", true);
            var target = new GameObject("target", typeof(RectTransform)).GetComponent<RectTransform>();
            target.anchoredPosition = new Vector2(40, 30);
            var rect = Host.Add<Mn_2DFollowComponent>().Set("target", target).Set("instantFollow", true).Set("distance", 10f);
            mouse.transform.position = new Vector3(1, 1, 5);
            foreach (var f in new Mn_FollowComponent[] { mouse, touch, rect }) f.gameObject.SetActive(true);

            Input.SetMousePosition(new Vector3(300, 200, 0));
            // Only the first touch counts; the second one at (900, 900) is ignored.
            Input.SetTouches(new Touch { position = new Vector2(50, 60) }, new Touch { position = new Vector2(900, 900) });
            EngineLoop.Step();
            // The mouse follower takes x and y from the mouse but keeps its own z of 5.
            Assert.Equal(new Vector3(300, 200, 5), mouse.transform.position);
            Assert.Equal(new Vector3(50, 60, 0), touch.transform.position);
            // The rect target at (40, 30) is 50 units from the origin, so stopping 10 short scales
            // it by 40/50 and gives (32, 24).
            Assert.Equal(new Vector3(32, 24, 0), rect.transform.position);

            Input.SetMousePosition(new Vector3(-10, 200, 0));
            Input.SetTouches();
            EngineLoop.Step();
            // A mouse x of -10 lies off screen and an empty touch list gives no point, so both
            // followers stay where they are.
            Assert.Equal(new Vector3(300, 200, 5), mouse.transform.position);
            Assert.Equal(new Vector3(50, 60, 0), touch.transform.position);
        }
    }
}
