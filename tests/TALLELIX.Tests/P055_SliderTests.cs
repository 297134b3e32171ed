/*
 * Checks a controller that moves its Slider to a target instantly, at a fixed speed, or over a
 * fixed total time. Build sets a speed of 2 per second and a total time of 0.5 seconds, and logs
 * the start and end events and every value change. Moves over time raise start when called and end
 * on arrival; instant sets raise neither.
 */
using System.Collections.Generic;
using TALLELIX.UIModule.SliderSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    public class P055_SliderTests : EngineTest
    {
        readonly List<string> log = new List<string>();

        Mn_SliderController Build(E_UpdateMode mode, bool instant = false)
        {
            var c = Host.Add<Mn_SliderController>();
            c.updateMode = mode;
            c.speed = 2f;
            c.totalTime = 0.5f;
            c.instantSetMode = instant;
            c.onStartSliderValueChanged.AddListener(() => log.Add("start"));
            c.onEndSliderValueChanged.AddListener(() => log.Add("end"));
            c.GetComponent<Slider>().onValueChanged.AddListener(v => log.Add("value " + v));
            c.gameObject.SetActive(true);
            return c;
        }

        [Fact]
        public void Instant_SetsTheSliderAtOnce_ClampedToTheLimits_WithoutStartOrEnd()
        {
            var c = Build(E_UpdateMode.Speed, instant: true);
            c.UpdateSliderToValue(5f);
            // The target 5 is clamped to the slider maximum of 1, and only one value change is
            // logged.
            Assert.Equal(new[] { "value 1" }, log);
            Assert.Equal(1f, c.GetComponent<Slider>().value);
        }

        [Fact]
        public void BySpeed_MovesSpeedUnitsPerSecond_ThenEnds()
        {
            var c = Build(E_UpdateMode.Speed);
            var slider = c.GetComponent<Slider>();
            c.UpdateSliderToValue(0.8f);
            Assert.Equal(new[] { "start" }, log);
            EngineLoop.Run(12);
            // At 2 units per second, 12 frames of 1/60 s move the value 2 * 12 / 60 = 0.4 from 0.
            Assert.Equal(2f * 12 / 60, slider.value, 3);
            // About 12 more frames cover the last 0.4; the limit of 60 only bounds the wait.
            Assert.True(EngineLoop.RunUntil(() => log.Contains("end"), 60));
            Assert.Equal(0.8f, slider.value);
        }

        [Fact]
        public void ByTime_TakesTotalTimeWhateverTheDistance_AndANewTargetCancelsTheOldEnd()
        {
            var c = Build(E_UpdateMode.Time);
            var slider = c.GetComponent<Slider>();
            c.UpdateSliderToValue(0.2f);
            EngineLoop.Run(5);
            float from = slider.value;
            c.UpdateSliderToValue(1f);
            EngineLoop.Run(15);
            // Time mode covers any distance in 0.5 s, which is 30 frames, so after 1 + 15 steps it
            // is 16/30 of the way from the retarget point to 1.
            Assert.Equal(from + (1f - from) * (1 + 15) / 30, slider.value, 3); // the first step runs in the call
            EngineLoop.Run(15);
            Assert.Equal(1f, slider.value);
            // The first move never raises end: the new target starts a second move with its own
            // start, and only that move ends.
            Assert.Equal(new[] { "start", "start", "end" }, log.FindAll(s => !s.StartsWith("value")));
        }
    }
}
