/*
 * Drives a ScreenChooser through simulated orientation and screen-size changes and logs its events
 * as strings. Each device event (portrait, upside down, left, right) is expected to be followed by
 * a visual event (tall, wide). Build adds every listener before it activates the object, so the
 * report at start is logged too.
 */
using System.Collections.Generic;
using TALLELIX.UIModule.ScreenChooserSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P054_ScreenChooserTests : EngineTest
    {
        /// <summary>
        /// Shared by all listeners; tests compare slices of it to skip earlier entries.
        /// </summary>
        readonly List<string> log = new List<string>();

        ScreenChooser Build(bool continuous)
        {
            var chooser = Host.Add<ScreenChooser>();
            chooser.continuousUpdate = continuous;
            chooser.OnPortrait.AddListener(() => log.Add("portrait"));
            chooser.OnPortraitUpsideDown.AddListener(() => log.Add("upside down"));
            chooser.OnLandscapeLeft.AddListener(() => log.Add("left"));
            chooser.OnLandscapeRight.AddListener(() => log.Add("right"));
            chooser.OnVisualPortrait.AddListener(() => log.Add("tall"));
            chooser.OnVisualLandscape.AddListener(() => log.Add("wide"));
            chooser.gameObject.SetActive(true);
            return chooser;
        }

        [Fact]
        public void Start_ReportsTheOrientation_ThenEachChangeOnce()
        {
            var chooser = Build(continuous: false);
            EngineLoop.Step();
            // The starting state is landscape left on a wide screen, so start gives "left" then
            // "wide".
            Assert.Equal(new[] { "left", "wide" }, log);

            Screen.orientation = ScreenOrientation.Portrait;
            (Screen.width, Screen.height) = (1080, 1920);
            EngineLoop.Run(30);
            Assert.Equal(new[] { "left", "wide", "portrait", "tall" }, log);

            Screen.orientation = ScreenOrientation.PortraitUpsideDown;
            EngineLoop.Run(30);
            // The range from index 4 skips the four earlier entries; the size is still tall, so
            // "tall" comes again after the device event.
            Assert.Equal(new[] { "upside down", "tall" }, log.GetRange(4, log.Count - 4));

            // The expected range shows that re-enabling adds no entries of its own, and that a
            // size change without an orientation change raises only the visual event.
            chooser.gameObject.SetActive(false);
            chooser.gameObject.SetActive(true);
            Screen.orientation = ScreenOrientation.LandscapeRight;
            (Screen.width, Screen.height) = (1920, 1080);
            EngineLoop.Run(30);
            (Screen.width, Screen.height) = (1080, 1920);
            EngineLoop.Run(30);
            Assert.Equal(new[] { "right", "wide", "tall" }, log.GetRange(6, log.Count - 6));
        }

        [Fact]
        public void ContinuousUpdate_RepeatsTheEventsEveryFifthOfASecond()
        {
            Build(continuous: true);
            // One frame for the start report plus 60 frames, one second at 60 frames per second:
            // five repeats at 0.2 s, so 2 * (1 + 5) = 12 entries.
            EngineLoop.Run(1 + 60);
            Assert.Equal(2 * (1 + 5), log.Count);
            Assert.All(log, s => Assert.Contains(s, new[] { "left", "wide" }));
        }
    }
}
