/*
 * Builds an audio scene with a listener, a database asset, one voice pool per channel and the
 * manager. The tests cover playback by id, voice reuse, channel volumes, spatial emitters, saving
 * volumes to JSON, and the components that drive the manager. The played and stopped lists record
 * ids from the static AudioEvents; the constructor subscribes to them and Dispose unsubscribes, so
 * one test's events cannot reach another. An expected volume is the master volume times the
 * channel volume, for example 0.8 × 0.5 = 0.4 for music.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using TALLELIX.GameplaySystem.AudioSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using TALLELIX.UtilitySystems.RandomicListElementsSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AudioSettings = TALLELIX.GameplaySystem.AudioSystem.AudioSettings;

namespace TALLELIX.Tests
{
    /// <summary>An audio scene as a Unity project sets it up: listener, database asset, three pools and the manager.</summary>
    public static class AudioScene
    {
        /// <summary>
        /// Short names for the three channels used by the tests.
        /// </summary>
        public const E_AudioChannelType Music = E_AudioChannelType.Music, Env = E_AudioChannelType.Environment, Fx = E_AudioChannelType.Effects;

        /// <summary>
        /// Creates a mono clip at 8000 samples per second, so a 2-second clip holds 16000 samples.
        /// </summary>
        public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);

        /// <summary>
        /// The volumes go in the order master, music, environment, effects, matching the channels
        /// array below. Each track is stored under its id with its clip and channel.
        /// </summary>
        public static Mn_AudioManager Manager(float[] volumes, params (string id, AudioClip clip, E_AudioChannelType channel)[] tracks)
        {
            var db = ScriptableObject.CreateInstance<SO_AudioDatabase>();
            foreach (var t in tracks) db.AddElement(t.id, new S_AudioInfo { clip = t.clip, channelType = t.channel });
            Host.Add<AudioListener>("camera").gameObject.SetActive(true);
            var manager = Host.Add<Mn_AudioManager>();
            var settings = manager.Get<AudioSettings>("settings");
            var channels = new[] { settings.GetMaster(), settings.GetMusic(), settings.GetEnvironment(), settings.GetEffects() };
            for (int i = 0; i < 4; i++) channels[i].Set("volume", volumes[i]);
            // The field names of the pools are the names that Voices and Voice take.
            manager.Set("database", db).Set("musicPool", Pool()).Set("environmentPool", Pool()).Set("effectsPool", Pool());
            manager.gameObject.SetActive(true);
            return manager;
        }

        /// <summary>
        /// Each pool clones one inactive "voice" controller and keeps separate parents for active
        /// and inactive clones.
        /// </summary>
        static Mn_Pooler Pool()
        {
            var voice = Host.Add<Mn_AudioController>("voice");
            var pool = Host.Add<Mn_Pooler>("pool");
            pool.Set("poolableObject", voice.gameObject).Set("activeParent", new GameObject("active")).Set("deactiveParent", new GameObject("inactive"));
            pool.gameObject.SetActive(true);
            return pool;
        }

        /// <summary>The playing voices of a channel's pool.</summary>
        public static List<Mn_AudioController> Voices(this Mn_AudioManager m, string pool) => m.Get<Mn_Pooler>(pool).GetActiveComponents<Mn_AudioController>();

        /// <summary>
        /// Asserts that exactly one voice is playing in the pool and returns its AudioSource.
        /// </summary>
        public static AudioSource Voice(this Mn_AudioManager m, string pool) => Assert.Single(m.Voices(pool)).GetComponent<AudioSource>();

        /// <summary>
        /// The track id is set before activation, so the emitter has it when it starts.
        /// </summary>
        public static Mn_SpatialAudioEmitter Emitter(string track, Vector3 position)
        {
            var e = Host.Add<Mn_SpatialAudioEmitter>(track);
            e.Set("trackId", track).transform.position = position;
            e.gameObject.SetActive(true);
            return e;
        }
    }

    public class P025_AudioTests : EngineTest
    {
        readonly List<string> played = new List<string>(), stopped = new List<string>();
        /// <summary>
        /// Theme lasts 2 seconds and wind lasts 3 seconds.
        /// </summary>
        readonly AudioClip theme = AudioScene.Clip("theme", 2f), wind = AudioScene.Clip("wind", 3f);
        readonly Mn_AudioManager m;

        public P025_AudioTests()
        {
            // AudioEvents is static and outlives this test, which is why Dispose removes these
            // listeners.
            AudioEvents.AudioPlayed.AddListener(played.Add);
            AudioEvents.AudioStopped.AddListener(stopped.Add);
            m = AudioScene.Manager(new[] { 0.8f, 0.5f, 0.6f, 0.7f }, ("theme", theme, AudioScene.Music), ("wind", wind, AudioScene.Env));
        }

        public override void Dispose()
        {
            AudioEvents.AudioPlayed.RemoveListener(played.Add);
            AudioEvents.AudioStopped.RemoveListener(stopped.Add);
            base.Dispose();
        }

        [Fact]
        public void Manager_PlaysPausesResumesAndStopsAPooledVoiceById()
        {
            m.Play("theme");
            var voice = m.Voice("musicPool");
            Assert.Same(theme, voice.clip);
            // The voice volume is master times music: 0.8 × 0.5 = 0.4.
            Assert.Equal(0.8f * 0.5f, voice.volume, 5);
            Assert.True(voice.isPlaying);
            Assert.Equal(new[] { "theme" }, played);

            m.Pause("theme");
            // The voice stays paused across 120 steps and plays again after Resume.
            EngineLoop.Run(120);
            Assert.False(voice.isPlaying);
            m.Resume("theme");
            EngineLoop.Run(60);
            Assert.True(voice.isPlaying);
            // Stop returns the voice to its pool and raises the stopped event once.
            m.Stop("theme");
            Assert.False(voice.isPlaying);
            Assert.Empty(m.Voices("musicPool"));
            Assert.Equal(new[] { "theme" }, stopped);
        }

        [Fact]
        public void FinishedVoice_IsStoppedOnce_AndGoesBackToItsPool()
        {
            m.Play("theme");
            var first = Assert.Single(m.Voices("musicPool"));
            // After 150 steps the 2-second theme has ended: it is reported stopped once and its
            // voice is back in the pool.
            EngineLoop.Run(150);
            Assert.Equal(new[] { "theme" }, stopped);
            Assert.Empty(m.Voices("musicPool"));

            // Another sound takes the voice; stopping the ended one leaves it playing.
            m.Get<SO_AudioDatabase>("database").AddElement("jingle", new S_AudioInfo { clip = AudioScene.Clip("jingle", 5f), channelType = AudioScene.Music });
            m.Play("jingle");
            // The pool hands the same controller to the jingle.
            Assert.Same(first, Assert.Single(m.Voices("musicPool")));
            // Stopping "theme" by id does not stop the reused voice that now plays the jingle, and
            // no second stopped event is raised.
            m.Stop("theme");
            Assert.True(first.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(new[] { "theme" }, stopped);
        }

        [Fact]
        public void UnknownId_PlaysNothing()
        {
            // Logging is silenced only around the call with an id that is not in the database.
            Debug.silent = true;
            m.Play("nope");
            Debug.silent = false;
            Assert.Empty(m.Voices("musicPool"));
            Assert.Empty(played);
        }

        [Fact]
        public void SceneEmitter_PlaysTheTrack_WithVolumeByDistanceOcclusionAndFacing()
        {
            // Of two emitters for the same track, only the nearer one at 8 is expected to play,
            // and the track goes to that emitter rather than to a voice from the environment pool.
            var far = AudioScene.Emitter("wind", new Vector3(0, 0, 12));
            var near = AudioScene.Emitter("wind", new Vector3(0, 0, 8));
            m.Play("wind");
            EngineLoop.Step();
            Assert.False(far.Source.isPlaying);
            Assert.Same(wind, near.Source.clip);
            Assert.True(near.Source.isPlaying);
            Assert.Empty(m.Voices("environmentPool"));
            // distances 1..15: at 8 the fade is 1 - 7/14 and the spatial blend 7/14
            float ahead = 0.8f * 0.6f * 0.5f;
            Assert.Equal(ahead, near.Source.volume, 4);

            // a wall with an occluder (occlusion 0.6) between listener and emitter lets 0.4 through
            new GameObject("wall", typeof(BoxCollider), typeof(Mn_AudioOccluder)).transform.position = new Vector3(0, 0, 4);
            EngineLoop.Step();
            // The occluder lets 0.4 through: 0.24 × 0.4 = 0.096.
            Assert.Equal(ahead * 0.4f, near.Source.volume, 4);

            // behind the listener the facing factor is Lerp(1, 0.6, blend)
            Object.FindObjectOfType<AudioListener>().transform.forward = -Vector3.forward;
            EngineLoop.Step();
            // Lerp(1, 0.6, 0.5) = 0.8, so the volume becomes 0.096 × 0.8 = 0.0768.
            Assert.Equal(ahead * 0.4f * Mathf.Lerp(1f, 0.6f, 0.5f), near.Source.volume, 4);
        }

        [Fact]
        public void PlaySpatialAt_SpawnsA3DEmitterForTheTrack()
        {
            var e = m.PlaySpatialAt("wind", new Vector3(0, 0, 5), localVolume01: 0.5f);
            EngineLoop.Step();
            Assert.Equal("wind", e.TrackId);
            Assert.Equal(new Vector3(0, 0, 5), e.transform.position);
            Assert.True(e.Source.isPlaying);
            Assert.Same(wind, e.Source.clip);
            Assert.Empty(m.Voices("environmentPool"));
            // At distance 5 the blend is (5 − 1) / 14 = 4/14, and the volume is 0.48 × 0.5 local ×
            // 10/14 ≈ 0.171.
            Assert.Equal(4f / 14f, e.Source.spatialBlend, 4);
            Assert.Equal(0.8f * 0.6f * 0.5f * (1f - 4f / 14f), e.Source.volume, 4);
        }

        [Fact]
        public void ChannelVolume_ReachesPlayingVoicesAndEmitters()
        {
            var e = AudioScene.Emitter("wind", new Vector3(0, 0, 1));
            m.Play("theme");
            m.Play("wind");
            m.SetChannelVolume(AudioScene.Music, 0.25f);
            // 1.5 is expected to be clamped to 1; the emitter at distance 1 gets no fade, so its
            // volume is 0.8 × 1.
            m.SetChannelVolume(AudioScene.Env, 1.5f);
            EngineLoop.Step();
            Assert.Equal(0.8f * 0.25f, m.Voice("musicPool").volume, 5);
            Assert.Equal(0.8f * 1f, e.Source.volume, 5);
        }

        [Fact]
        public void MuteChannel_SilencesItsVoices_UnmuteRestoresThem()
        {
            m.Play("theme");
            m.MuteChannel(AudioScene.Music);
            // A muted channel's voice gets volume 0, other channels keep theirs (0.8 × 0.6 =
            // 0.48), and unmuting restores 0.4.
            Assert.Equal(0f, m.Voice("musicPool").volume);
            m.Play("wind");
            Assert.Equal(0.8f * 0.6f, m.Voice("environmentPool").volume, 5);
            m.UnmuteChannel(AudioScene.Music);
            Assert.Equal(0.8f * 0.5f, m.Voice("musicPool").volume, 5);
        }

        [Fact]
        public void Volumes_AreSavedToJson_AndLoadedBack()
        {
            string file = Path.Combine(Application.persistentDataPath, "audioSaveData.json");
            // The file is deleted first, so LoadData finds no save and the file afterwards holds
            // the volumes set up in the constructor.
            File.Delete(file);
            m.LoadData();
            Assert.Equal(new[] { 0.8f, 0.5f, 0.6f, 0.7f }, JObject.Parse(File.ReadAllText(file))["audioVolumes"].ToObject<float[]>());

            m.SetChannelVolume(AudioScene.Music, 0.2f);
            m.SaveData();
            // The snapshot taken right after saving is what HasChanged compares against. Loading
            // restores 0.2 to the music channel and to the playing voice, which gets 0.8 × 0.2 =
            // 0.16.
            var saved = m.GetCurrentData();
            Assert.Equal(0.2f, JObject.Parse(File.ReadAllText(file))["audioVolumes"][1].ToObject<float>());
            m.SetChannelVolume(AudioScene.Music, 0.9f);
            Assert.True(m.HasChanged(saved));
            m.Play("theme");
            m.LoadData();
            Assert.Equal(0.2f, m.GetVolume(AudioScene.Music));
            Assert.Equal(0.8f * 0.2f, m.Voice("musicPool").volume, 5);
            Assert.False(m.HasChanged(saved));
        }

        [Fact]
        public void SliderModifier_KeepsSliderAndChannelInStep_ButNotWhileDragging()
        {
            var slider = Host.Add<Slider>();
            slider.maxValue = 10f;
            var modifier = slider.gameObject.AddComponent<Mn_AudioSliderModifier>().Set("audioChannelType", AudioScene.Music);
            slider.gameObject.SetActive(true);
            // Enabling the modifier sets the slider to 0 to 1 with the music volume 0.5,
            // overriding the maxValue of 10 set above.
            Assert.Equal((0f, 1f, 0.5f), (slider.minValue, slider.maxValue, slider.value));

            m.Play("theme");
            slider.value = 0.2f;
            Assert.Equal(0.2f, m.GetVolume(AudioScene.Music));
            Assert.Equal(0.8f * 0.2f, m.Voice("musicPool").volume, 5);

            m.SetChannelVolume(AudioScene.Music, 0.7f);
            // Within 15 steps the slider follows the channel change. While the pointer is down it
            // stays at 0.7, and on pointer up it takes the channel's 0.3.
            EngineLoop.Run(15);
            Assert.Equal(0.7f, slider.value);
            var pointer = new PointerEventData(null);
            modifier.OnPointerDown(pointer);
            m.SetChannelVolume(AudioScene.Music, 0.3f);
            EngineLoop.Run(15);
            Assert.Equal(0.7f, slider.value);
            modifier.OnPointerUp(pointer);
            Assert.Equal(0.3f, slider.value);
            Assert.Equal(0.3f, m.GetVolume(AudioScene.Music));
        }

        [Fact]
        public void AudioObject_PlaysOnStart_AndDrivesItsTrack()
        {
            // With playOnStart set, the object plays its track during the first step.
            var o = Host.Add<Mn_AudioObject>().Set("track", "theme").Set("playOnStart", true);
            o.gameObject.SetActive(true);
            EngineLoop.Step();
            var voice = m.Voice("musicPool");
            Assert.True(voice.isPlaying);
            o.Pause();
            Assert.False(voice.isPlaying);
            o.Resume();
            Assert.True(voice.isPlaying);
            o.Stop();
            Assert.Empty(m.Voices("musicPool"));
        }

        [Fact]
        public void RandomClips_PlayByWeight_AndStopPauseResumeTheLastOne()
        {
            // Wind has weight 0 and theme has weight 100, so every draw is theme, and each Stop
            // ends the clip that was last played.
            var list = new RandomicList<string>();
            list.Elements.Add(new RandomicListElement<string>("wind", 0f));
            list.Elements.Add(new RandomicListElement<string>("theme", 100f));
            var user = Host.Add<Mn_AudioUserRandomClips>().Set("clips", list);
            user.gameObject.SetActive(true);
            for (int i = 0; i < 4; i++) { user.Play(); user.Stop(); }
            Assert.Equal(new[] { "theme", "theme", "theme", "theme" }, stopped);
            user.Play();
            var voice = m.Voice("musicPool");
            user.OnPause();
            Assert.False(voice.isPlaying);
            user.OnResume();
            Assert.True(voice.isPlaying);
            user.Stop();
            Assert.Empty(m.Voices("musicPool"));
        }

        [Fact]
        public void AudioUser_EventsReachTheManager()
        {
            // The user drives the music channel, so ChangeVolume(0.3) gives the voice 0.8 × 0.3 =
            // 0.24, and unmuting restores that value.
            var user = Host.Add<Mn_AudioUser>().Set("channelType", AudioScene.Music);
            user.gameObject.SetActive(true);
            user.Play("theme");
            var voice = m.Voice("musicPool");
            Assert.True(voice.isPlaying);
            user.ChangeVolume(0.3f);
            Assert.Equal(0.8f * 0.3f, voice.volume, 5);
            user.MuteChannel();
            Assert.Equal(0f, voice.volume);
            user.UnmuteChannel();
            Assert.Equal(0.8f * 0.3f, voice.volume, 5);
            user.Pause("theme");
            Assert.False(voice.isPlaying);
            user.Resume("theme");
            Assert.True(voice.isPlaying);
            user.Stop("theme");
            Assert.Equal(new[] { "theme" }, stopped);
        }
    }
}
