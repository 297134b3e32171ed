/*
 * Tests the rotation components: rotating by an offset along a curve, copying a target's rotation,
 * looking at a target, rotating to fixed Euler angles, and continuous rotation that only ends when
 * stopped. `Rotator` adds a component with the given duration. `Near` compares rotations within a
 * tolerance.
 */
using TALLELIX.ComponentModule.RotationComponent;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P018_RotationTests : EngineTest
    {
        static T Rotator<T>(float duration = 1f) where T : Mn_RotationComponent
        {
            return Host.Add<T>().Set("rotationDuration", duration);
        }

        /// <summary>
        /// q and -q are the same rotation, so the absolute dot product is compared. A value above
        /// 0.99999 means nearly identical.
        /// </summary>
        static void Near(Quaternion expected, Quaternion actual) => Assert.True(Mathf.Abs(Quaternion.Dot(expected, actual)) > 0.99999f, $"{expected.eulerAngles} vs {actual.eulerAngles}");

        [Fact]
        public void DirectionOffset_RotatesOverTheDurationAlongTheCurve_ThenRaisesEnd()
        {
            var r = Rotator<Mn_DirectionRotationComponent>().Set("rotationDirection", new Vector3(0, 90, 0));
            int starts = 0, ends = 0;
            r.onStartRotating.AddListener(() => starts++);
            r.onEndRotating.AddListener(() => ends++);
            r.gameObject.SetActive(true);
            r.transform.rotation = Quaternion.Euler(0, 10, 0);

            r.StartRotating();
            EngineLoop.Step(0.5f);
            // Halfway through the one-second duration, the rotation has moved from 10° to 55°,
            // half of the 90° offset.
            Near(Quaternion.Euler(0, 55, 0), r.transform.rotation);
            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);
            Near(Quaternion.Euler(0, 100, 0), r.transform.rotation);
            // The extra half-second step past the duration leaves the rotation at 100°. Start and
            // end each fire once.
            Assert.Equal((1, 1), (starts, ends));
        }

        [Fact]
        public void CopyTarget_LookAt_AndFixedVector_ReachTheirPoseOnTriggerOnStart()
        {
            var target = new GameObject("target").transform;
            target.position = new Vector3(10, 0, 0);
            target.rotation = Quaternion.Euler(0, 0, 45);
            var copy = Rotator<Mn_CopyTargetRotationComponent>().Set("targetObject", target);
            var look = Rotator<Mn_LookAtTargetComponent>().Set("targetObject", target);
            var fixedV = Rotator<Mn_VectorRotationComponent>().Set("targetEulerAngles", new Vector3(30, 0, 0));
            foreach (var r in new Mn_RotationComponent[] { copy, look, fixedV })
            {
                // Each component rotates on its own after activation, with no StartRotating call.
                r.Set("TriggerRotationOnStart", true);
                r.gameObject.SetActive(true);
            }

            // 70 frames are run, enough to pass the one-second rotation duration.
            EngineLoop.Run(70);
            Near(target.rotation, copy.transform.rotation);
            // The target lies along +X from the origin, so looking at it equals
            // LookRotation(Vector3.right).
            Near(Quaternion.LookRotation(Vector3.right), look.transform.rotation);
            Near(Quaternion.Euler(30, 0, 0), fixedV.transform.rotation);
        }

        [Fact]
        public void Continuous_AddsUpCycles_UntilStopped()
        {
            var r = Rotator<Mn_DirectionRotationComponent>(0.5f).Set("rotationDirection", new Vector3(0, 0, 40));
            r.continuosRotation = true;
            int ends = 0;
            r.onEndRotating.AddListener(() => ends++);
            r.gameObject.SetActive(true);

            r.StartRotating();
            for (int i = 0; i < 4; i++) EngineLoop.Step(0.25f);
            // Four quarter-second steps make two 0.5 s cycles of 40°, adding up to 80°. No cycle
            // raises an end.
            Near(Quaternion.Euler(0, 0, 80), r.transform.rotation);
            Assert.Equal(0, ends);

            r.StopRotating();
            r.StopRotating();
            EngineLoop.Step(0.25f);
            // The second StopRotating adds no extra end event. After stopping, the rotation stays
            // at 80°.
            Assert.Equal(1, ends);
            Near(Quaternion.Euler(0, 0, 80), r.transform.rotation);
        }
    }
}
