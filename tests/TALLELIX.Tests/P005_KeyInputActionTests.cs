/*
 * Tests the key and axis action system in fixed 0.15 s frames. Key maps fire on press, repeat
 * while held and fire on release, repeat actions wait out a first delay, and axis ranges raise
 * enter, repeat and exit events.
 */
using System.Collections.Generic;
using TALLELIX.Data.DictionarySystem;
using TALLELIX.UtilitySystems.KeyInputActionSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static TALLELIX.UtilitySystems.KeyInputActionSystem.Mn_KeyInputActionSystem;

namespace TALLELIX.Tests
{
    public class P005_KeyInputActionTests : EngineTest
    {
        /// <summary>
        /// Builds a one-key map whose event records Time.time on each invocation, so tests can
        /// check both counts and spacing.
        /// </summary>
        static (S_Dictionary<KeyCode, UnityEvent> map, List<float> times) Map(KeyCode key)
        {
            var times = new List<float>();
            var evt = new UnityEvent();
            evt.AddListener(() => times.Add(Time.time));
            var map = new S_Dictionary<KeyCode, UnityEvent>();
            map[key] = evt;
            return (map, times);
        }

        static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(0.15f); }

        [Fact]
        public void LegacyMaps_FireOnDown_RepeatWhileHeld_AndOnRelease()
        {
            var (pressed, fired) = Map(KeyCode.A);
            var (released, releases) = Map(KeyCode.A);
            var sys = Host.Add<Mn_KeyInputActionSystem>().Set("keyInputActions", pressed).Set("keyInputReleaseActions", released);
            sys.gameObject.SetActive(true);

            // Holding A for five frames (0.75 s) should give three fires, the first two 0.3 s
            // apart, which is every second frame and not every frame. After release, one release
            // event and no further press fire are expected.
            Input.SetKey(KeyCode.A, true);
            Frames(5);
            Assert.Equal(3, fired.Count);
            Assert.Equal(0.3f, fired[1] - fired[0], 2);
            Assert.Empty(releases);
            Input.SetKey(KeyCode.A, false);
            Frames(3);
            Assert.Single(releases);
            Assert.Equal(3, fired.Count);
        }

        [Fact]
        public void KeyRepeatAction_WaitsTheFirstDelayWithoutImmediateFire_ThenRepeats()
        {
            int triggered = 0, releasedCount = 0;
            var action = new S_KeyRepeatAction { key = KeyCode.Space, invokeImmediatelyOnKeyDown = false, firstRepeatDelay = 0.5f, repeatInterval = 0.3f };
            action.onTriggered.AddListener(() => triggered++);
            action.onReleased.AddListener(() => releasedCount++);
            var sys = Host.Add<Mn_KeyInputActionSystem>().Set("keyRepeatActions", new List<S_KeyRepeatAction> { action });
            sys.gameObject.SetActive(true);

            // Without an immediate fire, 0.45 s of holding gives nothing under the 0.5 s first
            // delay. By 1.05 s two triggers are expected, the first after the delay and one 0.3 s
            // repeat. Release then adds one onReleased and no trigger.
            Input.SetKey(KeyCode.Space, true);
            Frames(3);
            Assert.Equal(0, triggered);
            Frames(4);
            Assert.Equal(2, triggered);
            Input.SetKey(KeyCode.Space, false);
            Frames(2);
            Assert.Equal((2, 1), (triggered, releasedCount));
        }

        [Fact]
        public void AxisRanges_EnterRepeatAndExit_WithDeadzone_SwappedBounds_AndUnknownAxesSkipped()
        {
            var log = new List<string>();
            S_AxisRangeRepeatAction Range(string axis, float min, float max, string name)
            {
                var r = new S_AxisRangeRepeatAction { axisName = axis, min = min, max = max, repeatInterval = 0.4f, deadzone = 0.3f };
                r.onTriggered.AddListener(() => log.Add(name));
                r.onExitRange.AddListener(() => log.Add(name + " exit"));
                return r;
            }
            // Joy9 is an axis unknown to Input and must be skipped without any log entry. high
            // gives its bounds as 1 to 0.8 and is expected to behave as 0.8 to 1.
            var sys = Host.Add<Mn_KeyInputActionSystem>().Set("axisRangeRepeatActions", new List<S_AxisRangeRepeatAction>
            {
                Range("Joy9", 0f, 1f, "unknown"), Range("Vertical", 1f, 0.8f, "high"), Range("Vertical", -0.1f, 0.1f, "middle"),
            });
            sys.gameObject.SetActive(true);

            // At rest, vertical 0 lies in middle only. At 0.9 for 0.6 s, high fires on entry and
            // once more after its 0.4 s interval, with middle's exit logged between them. 0.2 then
            // exits high and counts as middle again through the 0.3 deadzone, though it lies
            // outside -0.1 to 0.1.
            Frames(1);
            Assert.Equal(new[] { "middle" }, log);
            Input.SetAxis("Vertical", 0.9f);
            Frames(4);
            Input.SetAxis("Vertical", 0.2f);
            Frames(1);
            Assert.Equal(new[] { "middle", "high", "middle exit", "high", "high exit", "middle" }, log);
        }
    }
}
