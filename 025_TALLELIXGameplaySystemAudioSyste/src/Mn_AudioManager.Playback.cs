/*
 * Routes sound ids to playback. Play first tries a spatial emitter registered for the id and
 * otherwise uses a pooled 2D controller chosen by the sound's channel. Each successful play stores
 * a per-id route, and Pause, Resume and Stop follow it. Without a usable route they look up a
 * pooled controller by clip, and Stop also stops every spatial emitter of the id. OnEnable
 * prepares channels and spatial instances and subscribes to the global AudioEvents, and OnDisable
 * removes the same listeners.
 */
using UnityEngine;
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.Data.SaveSystem;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystems.PoolingSystem;
using System.Collections.Generic;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager : Mn_Singleton<Mn_AudioManager>, IAutoSaveObject
    {
        #region Variables

        [Header("Database & Settings")]
        [SerializeField] protected SO_AudioDatabase database;
        /// <summary>
        /// Holds the per-channel volume and mute state that every computed source volume is read
        /// from.
        /// </summary>
        [SerializeField] protected AudioSettings settings;

        /// <summary>
        /// Holds one pool of Mn_AudioController per playable channel. GetPoolForChannel maps Music,
        /// Environment and Effects to these three, and Master has none.
        /// </summary>
        [Header("2D Pools (legacy behaviour)")]
        [SerializeField] protected Mn_Pooler musicPool;
        [SerializeField] protected Mn_Pooler environmentPool;
        [SerializeField] protected Mn_Pooler effectsPool;

        [Header("Spatial (3D)")]
        [Tooltip("If set, spawned spatial sources will be parented here (optional).")]
        [SerializeField] private Transform spatialRoot;
        [Tooltip("Optional prefab containing Mn_SpatialAudioEmitter + AudioSource. If null, manager creates a GO dynamically.")]
        [SerializeField] private Mn_SpatialAudioEmitter spatialPrefab;
        /// <summary>
        /// Read on each OnEnable, so every enable adds this many more spare instances to the spawn
        /// stack.
        /// </summary>
        [Tooltip("How many spawned spatial emitters to keep prewarmed (optional).")]
        [SerializeField, Min(0)] private int spatialPrewarm = 0;
        /// <summary>
        /// If no layer has this name, spawned objects get Ignore Raycast, or keep their layer when
        /// that layer is missing too.
        /// </summary>
        [Tooltip("Layer name assigned to spawned spatial objects (best effort).")]
        [SerializeField] private string spawnedSpatialLayerName = "TALLELIX_Audio";

        [Header("Debug")]
        [SerializeField] private bool warnIfMultipleAudioListeners = true;
        /// <summary>
        /// Gates the warnings from id resolution and pooled playback. The channel-type error in
        /// CheckCorrectlyChannel is logged either way.
        /// </summary>
        [SerializeField] private bool logWarnings = true;

        // Spatial registry: track id -> emitters candidates (searching done manager-side)
        private readonly Dictionary<string, List<Mn_SpatialAudioEmitter>> _spatialByTrack =
            new Dictionary<string, List<Mn_SpatialAudioEmitter>>();

        /// <summary>
        /// Holds every registered emitter, scene-placed or spawned, even one without a track id.
        /// Volume changes are pushed through this set, and its Add result keeps registration from
        /// running twice.
        /// </summary>
        private readonly HashSet<Mn_SpatialAudioEmitter> _allSpatialEmitters =
            new HashSet<Mn_SpatialAudioEmitter>();

        // Spawn pool (for PlaySpatialAt)
        private readonly Stack<Mn_SpatialAudioEmitter> _spawnedSpatialInactive =
            new Stack<Mn_SpatialAudioEmitter>();

        private readonly HashSet<Mn_SpatialAudioEmitter> _spawnedSpatialActive =
            new HashSet<Mn_SpatialAudioEmitter>();

        // Last route cache for Pause/Resume/Stop(id)
        private enum E_LastRouteType { None, Pooled2D, Spatial3D }

        /// <summary>
        /// Records where each id last started. A newer play of the same id overwrites the entry
        /// without stopping the earlier sound.
        /// </summary>
        private readonly Dictionary<string, LastRoute> _lastRouteById =
            new Dictionary<string, LastRoute>();

        /// <summary>
        /// Only the reference that matches type is set. If that reference is null, for example
        /// after its object was destroyed, callers take the clip-search path.
        /// </summary>
        private struct LastRoute
        {
            public E_LastRouteType type;
            public Mn_AudioController pooledController;
            public Mn_SpatialAudioEmitter spatialEmitter;
        }
        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// SetChannels runs first so the channel objects are ready before any event can reach
        /// settings or the volume math. Three volume events go straight to settings, while
        /// VolumeChanged only makes the manager push the mix to sources already playing.
        /// </summary>
        protected void OnEnable()
        {
            SetChannels();
            CheckCorrectlyChannel();
            PrewarmSpatialIfNeeded();
            ValidateAudioListeners();

            AudioEvents.AudioPlay.AddListener(OnPlay);
            AudioEvents.AudioPause.AddListener(OnPause);
            AudioEvents.AudioResume.AddListener(OnResume);
            AudioEvents.AudioStop.AddListener(OnStop);
            AudioEvents.VolumeChange.AddListener(settings.OnVolumeChange);
            AudioEvents.MuteChannel.AddListener(settings.OnMuteChannel);
            AudioEvents.UnmuteChannel.AddListener(settings.OnUnmuteChannel);
            AudioEvents.VolumeChanged.AddListener(OnVolumeChanged);
        }

        /// <summary>
        /// Removes the listeners added in OnEnable. The settings handlers are matched as delegates
        /// on the settings object, so removal only matches if settings is still the same object it
        /// was at enable time.
        /// </summary>
        protected void OnDisable()
        {
            AudioEvents.AudioPlay.RemoveListener(OnPlay);
            AudioEvents.AudioPause.RemoveListener(OnPause);
            AudioEvents.AudioResume.RemoveListener(OnResume);
            AudioEvents.AudioStop.RemoveListener(OnStop);
            AudioEvents.VolumeChange.RemoveListener(settings.OnVolumeChange);
            AudioEvents.MuteChannel.RemoveListener(settings.OnMuteChannel);
            AudioEvents.UnmuteChannel.RemoveListener(settings.OnUnmuteChannel);
            AudioEvents.VolumeChanged.RemoveListener(OnVolumeChanged);
        }

        #endregion

        #region Events

        public void OnPlay(string id) => Play(id);
        public void OnPause(string id) => Pause(id);
        public void OnResume(string id) => Resume(id);
        public void OnStop(string id) => Stop(id);

        /// <summary>
        /// A channel changed through the settings (events from Mn_AudioUser included): playing
        /// sources hold their volumes, so the mix is pushed to them again.
        /// </summary>
        private void OnVolumeChanged(float volume, E_AudioChannelType channelType) => ApplyVolumesToAllActive();

        #endregion

        #region Initialization / Connection API (ID-based controls ONLY)

        /// <summary>
        /// Plays by ID: tries smart spatial first (scene-driven), then pooled 2D.
        /// </summary>
        public void Play(string id)
        {
            // Smart routing only finds emitters already registered under this id. If none is
            // active it returns false, and the sound plays through the 2D pool.
            if (TryPlaySpatialSmart(id, null))
                return;

            PlayPooled2D(id);
        }

        /// <summary>
        /// Optional helper: plays by ID but prefers an explicit spatial emitter.
        /// If emitter is inactive or mismatched, falls back to smart routing.
        /// </summary>
        public void Play(string id, Mn_SpatialAudioEmitter emitter)
        {
            // TryPlaySpatialExact checks these conditions again. When the emitter is unusable or
            // its play fails, Play(id) may pick another emitter of the same track or the 2D pool.
            if (emitter != null && emitter.isActiveAndEnabled && emitter.TrackId == id)
            {
                if (TryPlaySpatialExact(id, emitter))
                    return;
            }

            Play(id);
        }

        public void Pause(string id)
        {
            // Without a route only the pooled controllers are searched by clip, and spatial
            // emitters of this id are left playing.
            if (!_lastRouteById.TryGetValue(id, out var route))
            {
                // Safety net: if something was played without caching route info,
                // try best-effort controller search as a fallback.
                var fallbackController = GetController(id);
                if (fallbackController.Item1 && fallbackController.Item2 != null)
                    fallbackController.Item2.Pause();
                return;
            }

            if (route.type == E_LastRouteType.Spatial3D && route.spatialEmitter != null)
            {
                route.spatialEmitter.ManagerPause();
                return;
            }

            if (route.type == E_LastRouteType.Pooled2D && route.pooledController != null)
            {
                route.pooledController.Pause();
                return;
            }

            SafeFallbackPause(id);
        }

        public void Resume(string id)
        {
            if (!_lastRouteById.TryGetValue(id, out var route))
            {
                var fallbackController = GetController(id);
                if (fallbackController.Item1 && fallbackController.Item2 != null)
                    fallbackController.Item2.Resume();
                return;
            }

            if (route.type == E_LastRouteType.Spatial3D && route.spatialEmitter != null)
            {
                route.spatialEmitter.ManagerResume();
                return;
            }

            if (route.type == E_LastRouteType.Pooled2D && route.pooledController != null)
            {
                route.pooledController.Resume();
                return;
            }

            SafeFallbackResume(id);
        }

        public void Stop(string id)
        {
            // With no route, the clip-matched pooled controller is stopped and returned to its
            // pool, and every registered spatial emitter of the id is stopped as well.
            if (!_lastRouteById.TryGetValue(id, out var route))
            {
                // Fallback: stop best-effort pooled controller + all spatial currently registered.
                var fallbackController = GetController(id);
                if (fallbackController.Item1 && fallbackController.Item2 != null)
                {
                    fallbackController.Item2.Stop();
                    DeactivateControllerFromPool(id, fallbackController.Item2);
                }

                StopAllSpatial(id);
                return;
            }

            if (route.type == E_LastRouteType.Spatial3D && route.spatialEmitter != null)
            {
                // The spatial route stays in the map here. For spawned emitters,
                // OnSpawnedSpatialFinished removes it when the emitter reports Finished.
                route.spatialEmitter.ManagerStop();
                return;
            }

            if (route.type == E_LastRouteType.Pooled2D && route.pooledController != null)
            {
                route.pooledController.Stop();
                // The controller goes back to its channel's pool, and then the route is dropped so
                // that later controls on this id take the clip-search path.
                DeactivateControllerFromPool(id, route.pooledController);
                _lastRouteById.Remove(id);
                return;
            }

            SafeFallbackStop(id);
        }
        #endregion
    }
}
