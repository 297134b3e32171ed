/*
 * Tests the motion manager by feeding it JSON motion samples through SendMessage and reading back
 * velocity, displacement, rotation and the events it raises. XR samples carry positions directly,
 * while sensor samples carry acceleration that gets integrated. Vertical acceleration and yaw
 * drive the jump, crouch and angle-threshold events. Timestamps are in milliseconds, so samples 20
 * ms apart turn a 1-unit move into 50 units per second.
 */
using System.Collections.Generic;
using System.Globalization;
using TALLELIX.MobileSystems.MotionSystem;
using UnityEngine;
using Xunit;
using static TALLELIX.MobileSystems.MotionSystem.Mn_MotionManager;

namespace TALLELIX.Tests
{
    public class P036_MotionTests : EngineTest
    {
        /// <summary>The page's part: one motion sample as its JS sends it.</summary>
        static void Send(Mn_MotionManager m, string source, double ms, Vector3 pos = default, Vector3 accel = default, Quaternion? rot = null, float yaw = 0f)
        {
            var q = rot ?? Quaternion.identity;
            // InvariantCulture keeps the decimal point a dot in every number, and the doubled
            // braces become literal JSON braces in the format string.
            m.SendMessage("JS_OnMotion", string.Format(CultureInfo.InvariantCulture,
                "{{\"source\":\"{0}\",\"timestamp\":{1},\"positionScale\":1,\"position\":{{\"x\":{2},\"y\":{3},\"z\":{4}}}," +
                "\"rotation\":{{\"x\":{5},\"y\":{6},\"z\":{7},\"w\":{8}}},\"orientation\":{{\"yaw\":{9},\"pitch\":0,\"roll\":0,\"absolute\":true}}," +
                "\"accel\":{{\"x\":{10},\"y\":{11},\"z\":{12}}},\"rotationRate\":{{\"alpha\":0,\"beta\":0,\"gamma\":0}},\"shake\":0}}",
                source, ms, pos.x, pos.y, pos.z, q.x, q.y, q.z, q.w, yaw, accel.x, accel.y, accel.z));
        }

        static Mn_MotionManager Manager()
        {
            var m = Host.Add<Mn_MotionManager>();
            m.gameObject.SetActive(true);
            return m;
        }

        [Fact]
        public void XrSamples_GiveVelocityDisplacementRotationAndStationary()
        {
            var m = Manager();
            var xr = new List<bool>(); var still = new List<bool>(); var samples = new List<MotionSample>();
            m.OnXRActiveChanged.AddListener(xr.Add);
            m.OnStationary.AddListener(still.Add);
            m.OnSample.AddListener(samples.Add);
            var turn = Quaternion.Euler(0, 90, 0);

            // Moving from x 5 to x 6 in 0.02 s gives 50 units per second and a displacement of 1.
            // The XR rotation is taken exactly as sent.
            Send(m, "xr", 1000, new Vector3(5, 0, 0));
            Send(m, "xr", 1020, new Vector3(6, 0, 0), rot: turn);
            Assert.Equal(new Vector3(50, 0, 0), m.WorldVelocity);
            Assert.Equal(new Vector3(1, 0, 0), m.WorldDisplacementSinceReset);
            Assert.Equal(turn, m.CurrentRotation);
            Send(m, "xr", 1040, new Vector3(6, 0, 0));
            Assert.Equal(Vector3.zero, m.WorldVelocity);

            // After a reset, displacement counts from the next sample, so the jump from 6 to 9 is
            // not added.
            m.ResetDisplacement();
            Send(m, "xr", 1060, new Vector3(9, 0, 0));
            Assert.Equal(Vector3.zero, m.WorldDisplacementSinceReset);
            Send(m, "sensors", 1080);
            // A sensor sample switches XR off again. Stationary flips to false on the move to 6
            // and back to true once the position holds. All five sends reach OnSample, the fourth
            // one with its raw x of 9.
            Assert.Equal(new[] { true, false }, xr);
            Assert.Equal(new[] { true, false, true }, still);
            Assert.Equal(5, samples.Count);
            Assert.Equal(9f, samples[3].position.x);
        }

        [Fact]
        public void SensorSamples_IntegrateDampedAccel_WithVelocityAndStepCaps_AndSmoothRotation()
        {
            var m = Manager();
            var still = new List<bool>();
            m.OnStationary.AddListener(still.Add);
            var up = new Vector3(0, 0, 100);

            Send(m, "sensors", 1000, accel: up);
            Send(m, "sensors", 1050, accel: -up);
            Send(m, "sensors", 1100, accel: -up);
            Assert.Equal(new[] { true, false }, still);
            // The expected first step is 0.95 of the 100 acceleration over the 0.05 s interval,
            // squared: 0.2375. Velocity is expected to stop at magnitude 6 and the next step at
            // 0.25, so z ends at -0.4875.
            float firstStep = 0.95f * 100f * 0.05f * 0.05f;
            Assert.Equal(6f, m.WorldVelocity.magnitude, 3);
            Assert.Equal(-firstStep - 0.25f, m.WorldDisplacementSinceReset.z, 3);

            // A sensor rotation is expected to move only 0.15 of the way from identity toward the
            // rotation sent.
            Send(m, "sensors", 1150, rot: Quaternion.Euler(0, 90, 0));
            Assert.True(Quaternion.Dot(Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(0, 90, 0), 0.15f), m.CurrentRotation) > 0.9999f);
        }

        [Fact]
        public void VerticalAccel_RaisesJumpAndCrouch_OncePerCooldown()
        {
            var m = Manager();
            int jumps = 0, crouches = 0;
            m.OnJump.AddListener(() => jumps++);
            m.OnCrouch.AddListener(() => crouches++);
            // Two upward spikes in a row count as one jump, and the downward spike counts as one
            // crouch.
            Send(m, "xr", 1000, accel: new Vector3(0, 5, 0));
            Send(m, "xr", 1020, accel: new Vector3(0, 5, 0));
            Send(m, "xr", 1040, accel: new Vector3(0, -5, 0));
            Assert.Equal((1, 1), (jumps, crouches));
            // After 0.7 s of engine time, another upward spike is a second jump, while the
            // downward spike after it is not expected to add a crouch.
            EngineLoop.Step(0.7f);
            Send(m, "xr", 1060, accel: new Vector3(0, 4, 0));
            Send(m, "xr", 1080, accel: new Vector3(0, -4, 0));
            Assert.Equal((2, 1), (jumps, crouches));
        }

        [Fact]
        public void AngleThreshold_FiresOnCrossing_ClearsOnlyPastHysteresis_OnNormalizedYaw()
        {
            var m = Manager();
            int fired = 0;
            var threshold = new AngleThreshold { thresholdDeg = 45f };
            threshold.OnTriggered = new UnityEngine.Events.UnityEvent();
            threshold.OnTriggered.AddListener(() => fired++);
            m.Set("angleThresholds", new List<AngleThreshold> { threshold });

            // All samples share one timestamp. Yaw 50 crosses 45 and fires; 44.5 stays inside the
            // hysteresis; 50 does not fire again; 43 clears; -300 normalises to 60 and fires; -10
            // clears. That gives two firings.
            foreach (var yaw in new[] { 50f, 44.5f, 50f, 43f, -300f, -10f })
                Send(m, "xr", 1000, yaw: yaw);
            Assert.Equal(2, fired);
            Assert.Equal(-10f, m.CurrentOrientation.yaw);
        }
    }
}
