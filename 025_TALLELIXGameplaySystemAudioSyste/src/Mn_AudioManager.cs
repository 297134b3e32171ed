/*
 * Carries out both playback routes and the volume math behind them. Spatial emitters sit in a
 * registry keyed by track id. Smart routing picks from it, taking the eligible emitter nearest the
 * listener, or the first eligible one when there is no listener. Spawned emitters come from a
 * reuse stack and go back to it when they report Finished. Pooled 2D playback takes a free
 * controller from the pool of the sound's channel, and every volume sent to a source is built from
 * master and channel values, each read as 0 when muted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TALLELIX.Data.DatabaseSystem;
using TALLELIX.Data.SaveSystem;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.UtilitySystems.PoolingSystem;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    public partial class Mn_AudioManager
    {
        #region Spatial Play API
        /// <summary>
        /// Spawns an emitter, applies the optional overrides, then plays it through Play(id,
        /// emitter), which initializes it again as 3D and starts it. When only one distance is
        /// given, the other takes its default, so maxDistance 30 alone gives SetDistances(1, 30).
        /// Returns null when the id cannot be resolved.
        /// </summary>
        public Mn_SpatialAudioEmitter PlaySpatialAt(
            string id,
            Vector3 position,
            float? localVolume01 = null,
            float? minDistance = null,
            float? maxDistance = null)
        {
            var emitter = SpawnSpatial(id, position);
            if (emitter == null)
                return null;

            if (localVolume01.HasValue) emitter.SetLocalVolume(localVolume01.Value);
            if (minDistance.HasValue || maxDistance.HasValue)
                emitter.SetDistances(minDistance ?? 1f, maxDistance ?? 15f);

            Play(id, emitter);
            return emitter;
        }

        /// <summary>
        /// Positions, activates, initializes and registers an emitter but does not start it; the
        /// caller must play it. The id is resolved before an instance is taken, so an unknown id
        /// uses up no instance.
        /// </summary>
        public Mn_SpatialAudioEmitter SpawnSpatial(string id, Vector3 position)
        {
            if (!TryResolveAudioData(id, out var element, out var info))
                return null;

            var emitterInstance = GetSpawnedSpatialEmitterInstance();
            if (emitterInstance == null)
                return null;

            // The position and track id are set before activation, so the object is never active
            // at its previous spot and registers under this id.
            emitterInstance.transform.position = position;
            emitterInstance.TrackId = id;
            emitterInstance.gameObject.SetActive(true);

            // Audible values include mute, so a muted Master gives 0 here whatever the channel
            // volume is.
            var masterAudible = GetAudibleVolume(E_AudioChannelType.Master);
            var channelAudible = GetAudibleVolume(info.channelType);

            emitterInstance.ManagerInit(
                clip: info.clip,
                loop: info.loop,
                channelType: info.channelType,
                is2D: true,
                masterVol: masterAudible,
                channelVol: channelAudible);

            // Unsubscribing first keeps a single handler when a reused instance is spawned again.
            emitterInstance.Finished -= OnSpawnedSpatialFinished;
            emitterInstance.Finished += OnSpawnedSpatialFinished;

            _spawnedSpatialActive.Add(emitterInstance);

            // Also register as an available spatial track for other plays.
            RegisterSpatialEmitter(emitterInstance);
            return emitterInstance;
        }

        public void StopAllSpatial(string id)
        {
            if (!_spatialByTrack.TryGetValue(id, out var list))
                return;

            // Iterates a copy: if stopping raises Finished, OnSpawnedSpatialFinished removes the
            // emitter from this same list, which would break iteration over the live list.
            var snapshot = new List<Mn_SpatialAudioEmitter>(list);
            foreach (var e in snapshot)
            {
                if (e != null) e.ManagerStop();
            }
        }
        #endregion

        #region Mix & Distances
        /// <summary>
        /// Sets a per-id level clamped to 0..1. A spatial route receives it as the emitter's local
        /// volume. A pooled route receives master × channel × value, for example 0.8 × 0.5 × 0.5 =
        /// 0.2, which lasts until the next ApplyVolumesToAllActive sets the whole pool back to
        /// master × channel.
        /// </summary>
        public void SetAudioLocalPower(string id, float value01)
        {
            value01 = Mathf.Clamp01(value01);

            // If currently routed, update that specific route.
            if (_lastRouteById.TryGetValue(id, out var route))
            {
                if (route.type == E_LastRouteType.Spatial3D && route.spatialEmitter != null)
                {
                    route.spatialEmitter.SetLocalVolume(value01);
                    return;
                }
                if (route.type == E_LastRouteType.Pooled2D && route.pooledController != null)
                {
                    // A route exists only for an id that resolved when it was played, and this
                    // lookup relies on that.
                    var info = database.GetElement(id).Item2.GetInfo();
                    float final2D = (GetAudibleVolume(E_AudioChannelType.Master) *
                                     GetAudibleVolume(info.channelType)) * value01;
                    route.pooledController.SetVolume(final2D);
                    return;
                }
            }

            // Otherwise apply to any known spatial emitter for that track.
            if (_spatialByTrack.TryGetValue(id, out var list))
            {
                // Reached with no route, or with a route whose target is gone. Every registered
                // emitter of the id gets the level, busy or not.
                for (int i = 0; i < list.Count; i++)
                {
                    var e = list[i];
                    if (e != null) e.SetLocalVolume(value01);
                }
            }
        }

        /// <summary>
        /// Clamps so that 0 ≤ min ≤ max: (-2, 5) becomes (0, 5) and (3, 1) becomes (3, 3). Only a
        /// spatial route is used, and otherwise all registered emitters of the id are updated.
        /// </summary>
        public void SetSpatialDistances(string id, float min, float max)
        {
            min = Mathf.Max(0f, min);
            max = Mathf.Max(min, max);

            if (_lastRouteById.TryGetValue(id, out var route) &&
                route.type == E_LastRouteType.Spatial3D &&
                route.spatialEmitter != null)
            {
                route.spatialEmitter.SetDistances(min, max);
                return;
            }

            if (_spatialByTrack.TryGetValue(id, out var list))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var e = list[i];
                    if (e != null) e.SetDistances(min, max);
                }
            }
        }
        #endregion

        #region Spatial Route Helpers
        /// <summary>
        /// Final step of both spatial paths. It checks the data, the emitter's activity and its
        /// track id, initializes the emitter as 3D with the current audible master and channel
        /// volumes, starts it, and records a spatial route that replaces any earlier route for the
        /// id.
        /// </summary>
        private bool TryPlaySpatialExact(string id, Mn_SpatialAudioEmitter emitter)
        {
            if (!TryResolveAudioData(id, out _, out var info))
                return false;

            if (emitter == null || !emitter.isActiveAndEnabled)
                return false;

            if (emitter.TrackId != id)
                return false;

            float masterAudible = GetAudibleVolume(E_AudioChannelType.Master);
            float channelAudible = GetAudibleVolume(info.channelType);

            emitter.ManagerInit(
                clip: info.clip,
                loop: info.loop,
                channelType: info.channelType,
                is2D: false,
                masterVol: masterAudible,
                channelVol: channelAudible);

            emitter.ManagerPlay();

            _lastRouteById[id] = new LastRoute
            {
                type = E_LastRouteType.Spatial3D,
                spatialEmitter = emitter,
                pooledController = null
            };

            return true;
        }

        private bool TryPlaySpatialSmart(string id, Mn_SpatialAudioEmitter preferredEmitter)
        {
            // If explicit emitter is provided, exact route.
            if (preferredEmitter != null)
                return TryPlaySpatialExact(id, preferredEmitter);

            // Otherwise pick a free emitter for this track if any exist.
            if (!_spatialByTrack.TryGetValue(id, out var list) || list.Count == 0)
                return false;

            // Prefer closest to listener; otherwise pick first free.
            var listenerPos = GetListenerPosition(out bool hasListener);

            Mn_SpatialAudioEmitter best = null;
            float bestDist = float.MaxValue;

            // Walks backwards so that removing destroyed entries, which are null under Unity's
            // equality, does not skip the next item.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var e = list[i];
                if (e == null) { list.RemoveAt(i); continue; }
                if (!e.isActiveAndEnabled) continue;
                if (!e.EligibleForSmartRouting) continue;

                // Without a listener, the first eligible emitter met wins, and since the walk is
                // backwards that is the last one in the list.
                if (!hasListener)
                {
                    best = e;
                    break;
                }

                // The nearest emitter wins. With the listener at the origin and eligible emitters
                // 3 and 5 units away, the one at 3 is chosen. Because the comparison is strict, a
                // tie keeps the emitter met first.
                float d = Vector3.Distance(listenerPos, e.transform.position);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = e;
                }
            }

            if (best == null)
            {
                // No free emitters -> pick first active emitter even if busy.
                for (int i = 0; i < list.Count; i++)
                {
                    // This pass ignores EligibleForSmartRouting and scans from the front of the
                    // list.
                    var e = list[i];
                    if (e != null && e.isActiveAndEnabled)
                    {
                        best = e;
                        break;
                    }
                }
            }

            if (best == null)
                return false;

            return TryPlaySpatialExact(id, best);
        }
        #endregion

        #region Pooled 2D Route
        /// <summary>
        /// Activates the first available controller in the channel's pool, initializes it from the
        /// database element and sets master × channel, for example 0.5 × 0.8 = 0.4, or 0 when
        /// either is muted. On either failure it logs if enabled and returns without recording a
        /// route.
        /// </summary>
        private void PlayPooled2D(string id)
        {
            if (!TryResolveAudioData(id, out var element, out var info))
                return;

            var pooler = GetPoolForChannel(info.channelType);
            if (pooler == null)
            {
                if (logWarnings) Debug.LogWarning($"[Mn_AudioManager] Missing pool for channel '{info.channelType}'.", this);
                return;
            }

            var controller = pooler.GetFirstAvailableComponent<Mn_AudioController>();
            if (controller == null)
            {
                if (logWarnings) Debug.LogWarning($"[Mn_AudioManager] No available Mn_AudioController in pool for '{info.channelType}'.", this);
                return;
            }

            pooler.ActivateComponent(controller, true);
            controller.Init(element);

            float masterAudible = GetAudibleVolume(E_AudioChannelType.Master);
            float channelAudible = GetAudibleVolume(info.channelType);
            float final2D = masterAudible * channelAudible;

            controller.SetVolume(final2D);

            _lastRouteById[id] = new LastRoute
            {
                type = E_LastRouteType.Pooled2D,
                pooledController = controller,
                spatialEmitter = null
            };
        }

        /// <summary>
        /// A voice back in its pool no longer plays its id, so the routes that still point at it
        /// are dropped before the pool hands it to another sound.
        /// </summary>
        internal void ForgetVoice(Mn_AudioController controller)
        {
            // Copies the keys, because removing entries while enumerating the dictionary's key
            // collection would throw. Every id that points at this controller is removed, not just
            // one.
            foreach (var id in new List<string>(_lastRouteById.Keys))
            {
                if (_lastRouteById[id].pooledController == controller)
                    _lastRouteById.Remove(id);
            }
        }

        /// <summary>
        /// Master, None and any other value have no pool, so they give null.
        /// </summary>
        private Mn_Pooler GetPoolForChannel(E_AudioChannelType channel)
        {
            return channel switch
            {
                E_AudioChannelType.Music => musicPool,
                E_AudioChannelType.Environment => environmentPool,
                E_AudioChannelType.Effects => effectsPool,
                _ => null
            };
        }
        #endregion

        #region Lookup + Safe Control
        /// <summary>
        /// Returns true only with a non-null element and clip, and both outs are reset first so
        /// callers see defaults on failure. Exceptions from the database lookup are caught and
        /// turned into a warning and a false result.
        /// </summary>
        private bool TryResolveAudioData(
            string id,
            out DatabaseElement<S_AudioInfo> element,
            out S_AudioInfo info)
        {
            element = null;
            info = default;

            if (database == null) { if (logWarnings) Debug.LogWarning("[Mn_AudioManager] Audio database is null.", this); return false; }
            if (string.IsNullOrWhiteSpace(id)) { if (logWarnings) Debug.LogWarning("[Mn_AudioManager] Audio id is null/empty.", this); return false; }

            try
            {
                element = database.GetElement(id).Item2;
                if (element == null) { if (logWarnings) Debug.LogWarning($"[Mn_AudioManager] Audio id '{id}' not found in database.", this); return false; }

                info = element.GetInfo();
                if (info.clip == null) { if (logWarnings) Debug.LogWarning($"[Mn_AudioManager] Audio id '{id}' has null clip.", this); return false; }

                return true;
            }
            catch (Exception ex)
            {
                if (logWarnings) Debug.LogWarning($"[Mn_AudioManager] Failed resolving '{id}'. {ex.Message}", this);
                return false;
            }
        }

        private void DeactivateControllerFromPool(string id, Mn_AudioController controller)
        {
            if (controller == null) return;

            // The pool is chosen from the id's channel, not from where the controller came from.
            // For a channel without a pool, or a pool reference that is not set, nothing is
            // deactivated.
            var info = database.GetElement(id).Item2.GetInfo();
            switch (info.channelType)
            {
                case E_AudioChannelType.Music:
                    musicPool?.DeactivateObject(controller.gameObject);
                    break;

                case E_AudioChannelType.Environment:
                    environmentPool?.DeactivateObject(controller.gameObject);
                    break;

                case E_AudioChannelType.Effects:
                    effectsPool?.DeactivateObject(controller.gameObject);
                    break;
            }
        }

        /// <summary>
        /// These helpers share the clip search in GetController, so they act on the first active
        /// controller playing the id's clip in any pool.
        /// </summary>
        private void SafeFallbackPause(string id)
        {
            var controllerResult = GetController(id);
            if (controllerResult.Item1 && controllerResult.Item2 != null)
                controllerResult.Item2.Pause();
        }

        private void SafeFallbackResume(string id)
        {
            var controllerResult = GetController(id);
            if (controllerResult.Item1 && controllerResult.Item2 != null)
                controllerResult.Item2.Resume();
        }

        private void SafeFallbackStop(string id)
        {
            var controllerResult = GetController(id);
            if (controllerResult.Item1 && controllerResult.Item2 != null)
            {
                controllerResult.Item2.Stop();
                DeactivateControllerFromPool(id, controllerResult.Item2);
            }

            // Unlike the route-based Stop, this path also stops every spatial emitter of the id
            // and clears its route.
            StopAllSpatial(id);
            _lastRouteById.Remove(id);
        }
        #endregion

        #region Spawn Pool Internals
        /// <summary>
        /// Returns a spawned emitter to the reuse stack once it reports Finished. The route is
        /// dropped only if it still points at this emitter, since a newer play may have routed the
        /// id elsewhere. Unregistering needs TrackId to still hold the id it was registered under,
        /// and it does, because SpawnSpatial sets a new id only after popping the instance.
        /// </summary>
        private void OnSpawnedSpatialFinished(Mn_SpatialAudioEmitter emitter)
        {
            if (emitter == null) return;

            emitter.Finished -= OnSpawnedSpatialFinished;

            _spawnedSpatialActive.Remove(emitter);

            // Ensure routing map doesn't keep dead route.
            if (!string.IsNullOrWhiteSpace(emitter.TrackId) &&
                _lastRouteById.TryGetValue(emitter.TrackId, out var route) &&
                route.type == E_LastRouteType.Spatial3D &&
                route.spatialEmitter == emitter)
            {
                _lastRouteById.Remove(emitter.TrackId);
            }

            UnregisterSpatialEmitter(emitter);

            emitter.gameObject.SetActive(false);
            _spawnedSpatialInactive.Push(emitter);
        }

        private Mn_SpatialAudioEmitter GetSpawnedSpatialEmitterInstance()
        {
            if (_spawnedSpatialInactive.Count > 0)
                return _spawnedSpatialInactive.Pop();

            // Create new
            Mn_SpatialAudioEmitter emitter = null;

            if (spatialPrefab != null)
                emitter = Instantiate(spatialPrefab, spatialRoot);
            else
            {
                var go = new GameObject("TALLELIX_SpatialAudio");
                if (spatialRoot != null) go.transform.SetParent(spatialRoot, true);
                // The AudioSource is added before the emitter so that it already exists when the
                // emitter component is created.
                go.AddComponent<AudioSource>();
                emitter = go.AddComponent<Mn_SpatialAudioEmitter>();
            }

            // NameToLayer returns -1 for an unknown name, so the object falls back to Ignore
            // Raycast, and keeps its current layer if that is missing too.
            int layer = LayerMask.NameToLayer(spawnedSpatialLayerName);
            if (layer < 0) layer = LayerMask.NameToLayer("Ignore Raycast");
            if (layer >= 0) emitter.gameObject.layer = layer;

            emitter.gameObject.SetActive(false);
            return emitter;
        }

        /// <summary>
        /// Instances are collected first and pushed afterwards. Pushing inside the loop would let
        /// the next GetSpawnedSpatialEmitterInstance pop the same instance back, leaving only one.
        /// With spatialPrewarm 3, two enables leave six spare instances if none were used.
        /// </summary>
        private void PrewarmSpatialIfNeeded()
        {
            var prewarmed = new List<Mn_SpatialAudioEmitter>();
            for (int i = 0; i < spatialPrewarm; i++)
            {
                var e = GetSpawnedSpatialEmitterInstance();
                if (e != null) prewarmed.Add(e);
            }

            for (int i = 0; i < prewarmed.Count; i++)
                _spawnedSpatialInactive.Push(prewarmed[i]);
        }
        #endregion

        #region Volume Application
        /// <summary>
        /// Sets each active pooled controller to its pool's master × channel product; master 0.5
        /// and Music 0.8 give 0.4. This also replaces any per-id level set by SetAudioLocalPower.
        /// Each registered emitter instead receives the master value and its own channel's value
        /// through ManagerApplyMix.
        /// </summary>
        private void ApplyVolumesToAllActive()
        {
            // 2D pools
            float masterAudible = GetAudibleVolume(E_AudioChannelType.Master);
            ApplyVolumeToPool(musicPool, masterAudible * GetAudibleVolume(E_AudioChannelType.Music));
            ApplyVolumeToPool(environmentPool, masterAudible * GetAudibleVolume(E_AudioChannelType.Environment));
            ApplyVolumeToPool(effectsPool, masterAudible * GetAudibleVolume(E_AudioChannelType.Effects));

            // spatial emitters
            foreach (var emitter in _allSpatialEmitters)
            {
                if (emitter == null) continue;
                float channelAudible = GetAudibleVolume(emitter.ChannelType);
                emitter.ManagerApplyMix(masterAudible, channelAudible);
            }
        }

        private void ApplyVolumeToPool(Mn_Pooler pool, float volume)
        {
            if (pool == null) return;

            var activeControllers = pool.GetActiveComponents<Mn_AudioController>();
            for (int i = 0; i < activeControllers.Count; i++)
            {
                var controller = activeControllers[i];
                if (controller != null)
                    controller.SetVolume(volume);
            }
        }

        private float GetAudibleVolume(E_AudioChannelType channelType)
        {
            // A channel with no settings entry counts as full volume 1, a muted one as 0, and
            // stored values are clamped to 0..1.
            var ch = settings.GetAudioChannel(channelType);
            if (ch == null) return 1f;
            return ch.IsMuted() ? 0f : Mathf.Clamp01(ch.GetVolume());
        }
        #endregion

        #region Spatial Registration
        /// <summary>
        /// A repeated call returns at the set check before touching any list or the mix. An emitter
        /// with a blank TrackId stays in the set and gets later volume pushes, but it joins no
        /// track list and skips the immediate mix. A later call after it gets an id does not list
        /// it either, because the set check comes first.
        /// </summary>
        internal void RegisterSpatialEmitter(Mn_SpatialAudioEmitter emitter)
        {
            if (emitter == null) return;

            if (!_allSpatialEmitters.Add(emitter))
                return; // already registered

            string id = emitter.TrackId;
            if (string.IsNullOrWhiteSpace(id))
                return;

            if (!_spatialByTrack.TryGetValue(id, out var list))
            {
                list = new List<Mn_SpatialAudioEmitter>(2);
                _spatialByTrack.Add(id, list);
            }

            if (!list.Contains(emitter))
                list.Add(emitter);

            // Apply mix immediately so new emitter respects current volume.
            float masterAudible = GetAudibleVolume(E_AudioChannelType.Master);
            float channelAudible = GetAudibleVolume(emitter.ChannelType);
            emitter.ManagerApplyMix(masterAudible, channelAudible);
        }

        /// <summary>
        /// Looks the emitter up by its current TrackId and drops the list once it is empty, so
        /// TryPlaySpatialSmart finds no entry rather than an empty list.
        /// </summary>
        internal void UnregisterSpatialEmitter(Mn_SpatialAudioEmitter emitter)
        {
            if (emitter == null) return;

            _allSpatialEmitters.Remove(emitter);

            string id = emitter.TrackId;
            if (!string.IsNullOrWhiteSpace(id) && _spatialByTrack.TryGetValue(id, out var list))
            {
                list.Remove(emitter);
                if (list.Count == 0)
                    _spatialByTrack.Remove(id);
            }
        }
        #endregion
    }
} 
