/*
 * Checks the dynamic-track segment player against a synthetic 4-second clip with short bursts at
 * 1, 2 and 3 s, and checks the ParentCaller and ChildMover pair. The constructor builds the clip
 * and registers it with an audio manager as the music track beat. It then binds an active player
 * to that track and records the player's start, end and syncopation events in lists. The tests
 * read those lists after stepping the engine loop.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.GameplaySystem.AudioSystem;
using TALLELIX.GameplaySystems.DynamicTrackAudioSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P027_DynamicTrackTests : EngineTest
    {
        /// <summary>
        /// Burst times in seconds; the analysis is expected to place a segment start and a
        /// syncopation at each one.
        /// </summary>
        static readonly float[] Beats = { 1f, 2f, 3f };
        readonly Mn_AudioManager m;
        readonly Mn_DynamicTrackSegmentPlayer player;
        readonly List<(int index, float start, float duration)> started = new List<(int, float, float)>();
        readonly List<int> ended = new List<int>();
        readonly List<float> syncs = new List<float>();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own clip, manager,
        /// player and event lists.
        /// </summary>
        public P027_DynamicTrackTests()
        {
            // 4 s of silence with a 0.1 s burst on each beat
            var clip = AudioScene.Clip("beat", 4f);
            // The indices treat the clip as 8000 samples per second. Each burst fills about 800
            // samples from b * 8000 with values alternating between +0.8 and -0.8; e.g. from
            // sample 8000 for the beat at 1 s.
            var data = new float[clip.samples];
            foreach (var b in Beats)
                for (int i = (int)(b * 8000); i < (int)((b + 0.1f) * 8000); i++) data[i] = i % 2 == 0 ? 0.8f : -0.8f;
            clip.SetData(data, 0);
            m = AudioScene.Manager(new[] { 1f, 1f, 1f, 1f }, ("beat", clip, AudioScene.Music));
            // The player plays the track registered as beat.
            player = Host.Add<Mn_DynamicTrackSegmentPlayer>().Set("trackId", "beat");
            player.gameObject.SetActive(true);
            player.OnSegmentStarted.AddListener((i, s, d) => started.Add((i, s, d)));
            player.OnSegmentEnded.AddListener(ended.Add);
            player.OnSyncopationDetected.AddListener(syncs.Add);
        }

        [Fact]
        public void Play_FindsSegmentsAndSyncopationsOnTheBeats_AndAnnouncesThemInTime()
        {
            player.PlayFromStart();
            var segments = player.GetSegmentStartTimes();
            Assert.Equal(0f, segments[0]);
            // After the start at 0, the remaining segment starts, rounded to 0.1 s, fall on the
            // beats.
            Assert.Equal(Beats, segments.Skip(1).Select(t => (float)System.Math.Round(t, 1)));
            Assert.Equal(Beats, player.GetSyncopationTimes().Select(t => (float)System.Math.Round(t, 1)));

            EngineLoop.Step();
            // The first frame announces segment 0, starting at 0 and lasting until segment 1.
            Assert.Equal((0, 0f, segments[1]), Assert.Single(started));
            EngineLoop.RunUntil(() => started.Count == 2, 120);
            Assert.Equal((1, segments[1], segments[2] - segments[1]), started[1]);
            // Time.time plus hitTolerance lands between segment 1's start and 20 ms after it, so
            // segment 1 is announced about hitTolerance ahead of its start.
            Assert.InRange(Time.time + player.hitTolerance, segments[1], segments[1] + 0.02f);
            EngineLoop.Run(10);
            Assert.Equal(new[] { 0 }, ended);
            // By then only segment 0 has ended, and only the first syncopation has been reported.
            Assert.Equal(player.GetSyncopationTimes().Take(1), syncs);
        }

        [Fact]
        public void TogglePauseResume_StopAndSeek_MoveThePlayhead()
        {
            player.PlayFromStart();
            EngineLoop.Step();
            // The toggle pauses playback: the music pool's voice stops, and 120 frames bring no
            // new segment.
            player.TogglePlay();
            var voice = m.Voice("musicPool");
            Assert.False(voice.isPlaying);
            EngineLoop.Run(120);
            Assert.Single(started);
            // A second toggle resumes playback, and within 60 frames segment 1 starts.
            player.TogglePlay();
            Assert.True(voice.isPlaying);
            EngineLoop.Run(60);
            Assert.Equal(2, started.Count);

            // After seeking to half the track, segment 3 is the next one announced, and segment 2
            // is skipped.
            player.SeekNormalized(0.5f);
            EngineLoop.Run(60);
            Assert.Equal(new[] { 0, 1, 3 }, started.Select(s => s.index));
            // The seek cancels the running end timers: segment 1 is not announced as ended during segment 3.
            Assert.DoesNotContain(1, ended);
            // Stopping halts the voice, and no further segment starts.
            player.StopPlayback();
            Assert.False(voice.isPlaying);
            EngineLoop.Run(60);
            Assert.Equal(3, started.Count);
        }

        [Fact]
        public void TuningSetters_RebuildWithTheNewGaps()
        {
            // Gives the player the manager's private database, then sets the track, which analyses
            // it again and yields four segments.
            player.Set("databaseOptional", m.Get<SO_AudioDatabase>("database")).SetTrackId("beat");
            Assert.Equal(4, player.GetSegmentStartTimes().Count);
            // A 1500 ms minimum gap leaves two segments, at least 1.5 s apart.
            player.SetMinSegmentGapMs(1500f);
            var segments = player.GetSegmentStartTimes();
            Assert.Equal(2, segments.Count);
            Assert.True(segments[1] - segments[0] >= 1.5f);
            // With a 1500 ms syncopation gap, the beat at 2 s comes only 1 s after the one at 1 s
            // and is dropped. The beat at 3 s comes 2 s after it and is kept.
            player.SetMinSyncGapMs(1500f);
            Assert.Equal(new[] { 1f, 3f }, player.GetSyncopationTimes().Select(t => (float)System.Math.Round(t, 1)));
        }

        [Fact]
        public void ParentCaller_TriggersAllChildren_AndSendsOneNewChildMovingEachCall()
        {
            // Each moving child's speed is expected to fall between 2 and 4.
            var parent = Host.Add<ParentCaller>().Set("minSpeed", 2f).Set("maxSpeed", 4f);
            var movers = Enumerable.Range(0, 3).Select(i =>
            {
                // Each child carries an Animator and a ChildMover and starts at x 0, 1 or 2.
                var c = new GameObject("child" + i, typeof(Animator), typeof(ChildMover)).GetComponent<ChildMover>();
                c.transform.SetParent(parent.transform);
                c.transform.position = new Vector3(i, 0, 0);
                return c;
            }).ToList();
            parent.gameObject.SetActive(true);
            EngineLoop.Step();
            // One frame after activation, every child is inactive.
            Assert.All(movers, c => Assert.False(c.gameObject.activeSelf));

            // Two calls send two different children moving and set MusicReceived on every child's
            // Animator.
            parent.CallAnimator();
            parent.CallAnimator();
            var moving = movers.Where(c => c.gameObject.activeSelf).ToList();
            Assert.Equal(2, moving.Count);
            Assert.All(movers, c => Assert.True(c.GetComponent<Animator>().GetBool("MusicReceived")));
            Assert.All(moving, c => Assert.InRange(c.moveSpeed, 2f, 4f));
            EngineLoop.Run(180);
            // After 180 frames, each moving child has reached its target z and kept its x and y.
            Assert.All(moving, c => Assert.Equal(new Vector3(movers.IndexOf(c), 0, c.targetZ), c.transform.position));
            // A third call activates the last child as well.
            parent.CallAnimator();
            Assert.All(movers, c => Assert.True(c.gameObject.activeSelf));

            var childless = Host.Add<ParentCaller>();
            childless.gameObject.SetActive(true);
            // With no children, the call does not throw.
            Assert.Null(Record.Exception(childless.CallAnimator));
        }
    }
}
