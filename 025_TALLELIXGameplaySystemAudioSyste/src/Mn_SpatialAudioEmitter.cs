/*
 * Drives one AudioSource as a positional sound whose loudness is computed here rather than by
 * Unity's rolloff. Each Update finds the listener, derives distance, facing and occlusion factors,
 * and sets spatial blend and stereo pan by distance. ApplyFinalVolume then multiplies those
 * factors with the master, channel and local volumes. A Mn_AudioManager registers the emitter in
 * OnEnable, gives it a clip and mix through ManagerInit and ManagerApplyMix, and controls playback
 * through the Manager methods; Finished reports the end of a non-looping 2D sound. While playing,
 * spectral onsets spawn random ray bursts that are only drawn as bounced-path gizmos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystem.AudioSystem
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AudioSource))]
    public sealed class Mn_SpatialAudioEmitter : MonoBehaviour
    {
        [Header("Identity")]
        [Tooltip("Audio ID in SO_AudioDatabase.")]
        [SerializeField] private string trackId;

        [Tooltip("If true, this emitter can be auto-picked by manager when Play(id) is called.")]
        [SerializeField] private bool eligibleForSmartRouting = true;

        [Header("Auto")]
        [SerializeField] private bool playOnStart;

        [Header("Distances")]
        [SerializeField, Min(0f)] private float minDistance = 1f;
        [SerializeField, Min(0f)] private float maxDistance = 15f;

        [Header("Local Power")]
        [SerializeField, Range(0f, 1f)] private float localVolume = 1f;

        [Header("Non-interactive Layer (best effort)")]
        [SerializeField] private bool forceNonInteractiveLayer = true;
        [SerializeField] private string preferredLayerName = "TALLELIX_Audio";

        [Header("Occlusion")]
        [Tooltip("Which layers can occlude the audio (ray listener <-> source).")]
        [SerializeField] private LayerMask occlusionMask = ~0;

        [Tooltip("If true, triggers can occlude too.")]
        [SerializeField] private bool occlusionHitTriggers = false;

        [Header("Runtime (read-only)")]
        [SerializeField] private E_AudioChannelType resolvedChannelType = E_AudioChannelType.Effects;

        private AudioSource _source;

        /// <summary>
        /// Mix factors in 0..1 that ApplyFinalVolume multiplies together; the first two come from
        /// the manager, and the other three are recomputed every Update.
        /// </summary>
        private float _masterAudible = 1f;
        private float _channelAudible = 1f;
        private float _directionFactor = 1f;
        private float _occlusionFactor = 1f;
        private float _distanceFactor = 1f;

        /// <summary>
        /// Set from ManagerInit's is2D flag; together with _isInitializedFromManager it decides
        /// whether Finished is raised.
        /// </summary>
        private bool _autoDisableOnFinish;
        private bool _isInitializedFromManager;

        public string TrackId { get => trackId; internal set => trackId = value; }
        public bool EligibleForSmartRouting => eligibleForSmartRouting;
        public E_AudioChannelType ChannelType => resolvedChannelType;
        public AudioSource Source => _source;
        public event Action<Mn_SpatialAudioEmitter> Finished;

        /// <summary>
        /// Burst tuning: 24 rays per burst, each burst lives 0.35 s, onset bursts are at least 0.08
        /// s apart, and a fallback burst is emitted every 0.25 s while none is alive.
        /// </summary>
        private const int K_RAYS_PER_ONSET = 24;
        private const float K_RAY_PERSIST_SECONDS = 0.35f;
        private const float K_MIN_BURST_INTERVAL = 0.08f;
        private const float K_FALLBACK_BURST_EVERY = 0.25f;
        private const int K_MAX_BOUNCES = 2;
        private const float K_BOUNCE_EPSILON = 0.01f;
        /// <summary>
        /// GetSpectrumData needs a power-of-two array length between 64 and 8192; 512 bins are
        /// used.
        /// </summary>
        private const int K_SPECTRUM_SIZE = 512;
        private static readonly FFTWindow K_FFT_WINDOW = FFTWindow.BlackmanHarris;
        /// <summary>
        /// The onset threshold is the running flux average, plus 1.6 times its running deviation,
        /// plus 0.03; see DetectOnset.
        /// </summary>
        private const float K_ONSET_SENSITIVITY = 1.6f;
        private const float K_ONSET_BIAS = 0.03f;

        /// <summary>
        /// Live bursts, capped at 64 by EmitBurst and pruned by age; only the gizmo drawing reads
        /// them.
        /// </summary>
        private readonly List<RayBurst> _bursts = new List<RayBurst>(64);
        /// <summary>
        /// Starting far in the past means neither the first onset burst nor the first fallback
        /// burst is throttled.
        /// </summary>
        private float _lastOnsetTime = -999f;
        private float _lastFallbackTime = -999f;

        private float[] _spectrumPrev;
        private float[] _spectrumNow;
        private float _fluxEma;
        private float _fluxDevEma;

        /// <summary>
        /// Finds an existing manager without creating one, and returns null outside play mode so
        /// editor-time calls never reach it.
        /// </summary>
        private static Mn_AudioManager TryGetManagerNoCreate()
        {
            if (!Application.isPlaying)
            {
                return null;
            }

            return FindFirstObjectByType<Mn_AudioManager>();
        }

        private void Awake()
        {
            // The source is cached first because every later step writes to it. Until the manager
            // supplies a mix, the volume is effectively localVolume.
            _source = GetComponent<AudioSource>();
            EnsureNonInteractiveLayer();
            EnsureSpectrumBuffers();
            ApplyAudioSourceBaseSettings();
            ApplyFinalVolume();
        }

        private void OnEnable()
        {
            // Registration happens whatever playOnStart says. With no manager in the scene the
            // emitter stays unregistered, and playOnStart has no effect.
            Mn_AudioManager am = TryGetManagerNoCreate();
            if (am != null)
            {
                am.RegisterSpatialEmitter(this);
            }

            if (!playOnStart || !Application.isPlaying)
            {
                return;
            }

            if (am != null)
            {
                am.Play(trackId, this);
            }
        }

        private void OnDisable()
        {
            Mn_AudioManager am = TryGetManagerNoCreate();
            if (am != null)
            {
                am.UnregisterSpatialEmitter(this);
            }
        }

        private void Update()
        {
            Transform listener = ResolveListenerTransformSafe();

            // These are sanitised copies; maxD is kept strictly above minD so InverseLerp never
            // works on a zero range.
            float minD = Mathf.Max(0f, minDistance);
            float maxD = Mathf.Max(minD + 0.0001f, maxDistance);

            // Without a listener the distance counts as maxD, which makes the distance factor 0
            // and silences the source.
            float dist = (listener != null) ? Vector3.Distance(listener.position, transform.position) : maxD;

            // Spatial blend rises from 0 at minD to 1 at maxD. With min 1, max 15 and distance 8
            // it is 0.5, so near sounds play almost 2D and distant ones fully 3D.
            float dirBlend01 = Mathf.Clamp01(Mathf.InverseLerp(minD, maxD, dist));

            _distanceFactor = ComputeDistanceFactor(dist, minD, maxD);

            ApplySpatialSettings(dirBlend01, minD, maxD);
            RecomputeDirectionFactor(listener, dirBlend01);
            RecomputeOcclusionFactor(listener);

            // Applied after all three factors are refreshed, so the volume matches this frame's
            // position.
            ApplyFinalVolume();

            if (Application.isPlaying && _source != null && _source.isPlaying)
            {
                // Unscaled time keeps burst throttling and lifetimes running while Time.timeScale
                // is 0.
                float now = Time.unscaledTime;

                // DetectOnset runs on every playing frame, even when a burst would be throttled,
                // so its running averages and previous spectrum stay current.
                bool onset = DetectOnset(Time.unscaledDeltaTime);
                if (onset && (now - _lastOnsetTime) >= K_MIN_BURST_INTERVAL)
                {
                    _lastOnsetTime = now;
                    EmitBurst();
                }

                // The fallback keeps at least one burst visible for sounds without sharp onsets.
                if (_bursts.Count == 0 && (now - _lastFallbackTime) >= K_FALLBACK_BURST_EVERY)
                {
                    _lastFallbackTime = now;
                    EmitBurst();
                }

                CleanupExpiredBursts(now);
            }
            else
            {
                // Bursts still expire while the source is stopped or paused.
                CleanupExpiredBursts(Time.unscaledTime);
            }

            // Finished is raised only for manager-initialised, non-looping 2D emitters that have a
            // clip, on any Update where the source is not playing.
            if (!_autoDisableOnFinish || _source == null || !_isInitializedFromManager || _source.loop)
            {
                return;
            }

            if (_source.clip == null)
            {
                return;
            }

            if (!_source.isPlaying)
            {
                Finished?.Invoke(this);
            }
        }

        /// <summary>
        /// The manager calls this before playback, and is2D decides whether the end of the clip
        /// raises Finished. The source lookup covers calls made before Awake has cached it.
        /// </summary>
        internal void ManagerInit(AudioClip clip, bool loop, E_AudioChannelType channelType, bool is2D, float masterVol, float channelVol)
        {
            if (_source == null)
            {
                _source = GetComponent<AudioSource>();
            }

            _isInitializedFromManager = true;
            _autoDisableOnFinish = is2D;

            resolvedChannelType = channelType;

            _source.clip = clip;
            _source.loop = loop;

            _masterAudible = Mathf.Clamp01(masterVol);
            _channelAudible = Mathf.Clamp01(channelVol);

            EnsureSpectrumBuffers();
            ApplyAudioSourceBaseSettings();
            ApplyFinalVolume();
        }

        /// <summary>
        /// Only the master and channel factors change; distance, direction and occlusion keep their
        /// values from the last Update.
        /// </summary>
        internal void ManagerApplyMix(float masterAudible, float channelAudible)
        {
            _masterAudible = Mathf.Clamp01(masterAudible);
            _channelAudible = Mathf.Clamp01(channelAudible);
            ApplyFinalVolume();
        }

        /// <summary>
        /// Nothing plays without a clip. Base settings are reapplied so the flat custom rolloff
        /// holds, and Play is skipped while already playing so repeated calls do not restart the
        /// clip.
        /// </summary>
        internal void ManagerPlay()
        {
            if (_source == null || _source.clip == null)
            {
                return;
            }

            ApplyAudioSourceBaseSettings();
            ApplyFinalVolume();

            if (!_source.isPlaying)
            {
                _source.Play();
            }
        }

        /// <summary>
        /// For manager-initialised 2D emitters, Finished is raised here at once instead of waiting
        /// for Update.
        /// </summary>
        internal void ManagerStop()
        {
            if (_source == null)
            {
                return;
            }

            _source.Stop();

            if (_autoDisableOnFinish && _isInitializedFromManager)
            {
                Finished?.Invoke(this);
            }
        }

        internal void ManagerPause()
        {
            if (_source == null)
            {
                return;
            }

            _source.Pause();
        }

        internal void ManagerResume()
        {
            if (_source == null)
            {
                return;
            }

            _source.UnPause();
        }

        /// <summary>
        /// The value is stored clamped in the serialized field and applied at once.
        /// </summary>
        public void SetLocalVolume(float value01)
        {
            localVolume = Mathf.Clamp01(value01);
            ApplyFinalVolume();
        }

        /// <summary>
        /// Only stores the values; they reach the AudioSource in the next Update, where maxDistance
        /// is again pushed just above minDistance.
        /// </summary>
        public void SetDistances(float newMin, float newMax)
        {
            minDistance = Mathf.Max(0f, newMin);
            maxDistance = Mathf.Max(minDistance, newMax);
        }

        private void ApplyFinalVolume()
        {
            if (_source == null)
            {
                return;
            }

            // Example: master 1, channel 0.8, local 1, distance 0.5, direction 0.6 and occlusion 1
            // give 0.24.
            float final = _masterAudible * _channelAudible * localVolume * _distanceFactor * _directionFactor * _occlusionFactor;

            _source.volume = Mathf.Clamp01(final);

            if (_distanceFactor <= 0.000001f && _source.isPlaying)
            {
                _source.volume = 0f;
            }
        }

        /// <summary>
        /// Linear fade that is 1 up to minD and 0 from maxD onward; with min 1, max 15 and distance
        /// 8 it gives 1 - 7/14 = 0.5.
        /// </summary>
        private float ComputeDistanceFactor(float dist, float minD, float maxD)
        {
            if (dist >= maxD)
            {
                return 0f;
            }

            if (dist <= minD)
            {
                return 1f;
            }

            float t = Mathf.InverseLerp(minD, maxD, dist);
            return 1f - t;
        }

        /// <summary>
        /// Doppler is off, no spatializer plugin is used, and the custom rolloff is a flat curve of
        /// 1. Unity therefore adds no distance attenuation of its own, and loudness over distance
        /// comes only from _distanceFactor.
        /// </summary>
        private void ApplyAudioSourceBaseSettings()
        {
            if (_source == null)
            {
                return;
            }

            _source.dopplerLevel = 0f;
            _source.spatialize = false;
            _source.rolloffMode = AudioRolloffMode.Custom;
            _source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AnimationCurve.Constant(0f, 1f, 1f));
        }

        private void ApplySpatialSettings(float dirBlend01, float minD, float maxD)
        {
            if (_source == null)
            {
                return;
            }

            // With the flat rolloff curve these distances do not change loudness.
            _source.minDistance = minD;
            _source.maxDistance = maxD;

            _source.spatialBlend = dirBlend01;
        }

        private void RecomputeDirectionFactor(Transform listener, float dirBlend01)
        {
            // Near the listener (blend about 0), or with no listener, facing has no effect and the
            // sound stays centred.
            if (listener == null || dirBlend01 <= 0.0001f)
            {
                _directionFactor = 1f;

                if (_source != null)
                {
                    _source.panStereo = 0f;
                }

                return;
            }

            Vector3 to = (transform.position - listener.position);
            float sqr = to.sqrMagnitude;

            // The source sits at the listener position, so there is no direction to measure.
            if (sqr < 0.000001f)
            {
                _directionFactor = 1f;

                if (_source != null)
                {
                    _source.panStereo = 0f;
                }

                return;
            }

            Vector3 toN = to / Mathf.Sqrt(sqr);

            // Maps facing to 0..1: 1 straight ahead, 0.5 to the side, 0 directly behind.
            float dot01 = Mathf.Clamp01((Vector3.Dot(listener.forward, toN) + 1f) * 0.5f);

            float eased = Mathf.SmoothStep(0f, 1f, dot01);

            // Behind the listener the sound drops to 0.6, ahead it stays at 1. A source straight
            // behind gives 0.6 at blend 1 and 0.8 at blend 0.5.
            float skewed = Mathf.Lerp(0.6f, 1f, eased);

            _directionFactor = Mathf.Lerp(1f, skewed, dirBlend01);

            if (_source != null)
            {
                // Pan follows the sideways component scaled by the blend; a source fully to the
                // right pans to 1 at maxD and to 0.5 at blend 0.5.
                float side = Vector3.Dot(listener.right, toN);
                _source.panStereo = Mathf.Clamp(side * dirBlend01, -1f, 1f);
            }
        }

        /// <summary>
        /// Casts one ray from the listener to the source and multiplies the gain factors of every
        /// Mn_AudioOccluder it hits. Hits on this emitter's own collider, or on colliders without
        /// an occluder, are ignored.
        /// </summary>
        private void RecomputeOcclusionFactor(Transform listener)
        {
            if (listener == null)
            {
                _occlusionFactor = 1f;
                return;
            }

            Vector3 origin = listener.position;
            Vector3 target = transform.position;

            Vector3 dir = target - origin;
            float dist = dir.magnitude;

            if (dist < 0.0001f)
            {
                _occlusionFactor = 1f;
                return;
            }

            dir /= dist;

            QueryTriggerInteraction trig = occlusionHitTriggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore;

            // Uses the shared 16-slot static buffer, so at most 16 hits count; hits come back
            // unordered, which does not matter for a product.
            int count = Physics.RaycastNonAlloc(origin, dir, _hits, dist, occlusionMask, trig);

            float factor = 1f;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _hits[i];
                Collider col = hit.collider;

                if (col == null)
                {
                    continue;
                }

                if (col.transform == transform)
                {
                    continue;
                }

                if (col.TryGetComponent(out Mn_AudioOccluder occluder))
                {
                    factor *= occluder.GetGainFactor();

                    // Once the product is effectively zero, the remaining hits are skipped.
                    if (factor <= 0.0001f)
                    {
                        factor = 0f;
                        break;
                    }
                }
            }

            _occlusionFactor = Mathf.Clamp01(factor);
        }

        /// <summary>
        /// Prefers the manager's listener and falls back to the first AudioListener found in the
        /// scene; returns null when neither exists.
        /// </summary>
        private Transform ResolveListenerTransformSafe()
        {
            Mn_AudioManager am = TryGetManagerNoCreate();

            if (am != null)
            {
                Transform listenerTransform = am.GetListenerTransformSafe();
                if (listenerTransform != null)
                {
                    return listenerTransform;
                }
            }

            AudioListener listener = FindFirstObjectByType<AudioListener>();
            return listener != null ? listener.transform : null;
        }

        /// <summary>
        /// NameToLayer returns -1 for unknown names. A missing preferred layer falls back to Ignore
        /// Raycast, and if that is missing too the layer is left unchanged.
        /// </summary>
        private void EnsureNonInteractiveLayer()
        {
            if (!forceNonInteractiveLayer)
            {
                return;
            }

            int layer = LayerMask.NameToLayer(preferredLayerName);

            if (layer >= 0)
            {
                gameObject.layer = layer;
                return;
            }

            int ignore = LayerMask.NameToLayer("Ignore Raycast");
            if (ignore >= 0)
            {
                gameObject.layer = ignore;
            }
        }

        /// <summary>
        /// Static, so all emitters share it; it is filled and read within a single
        /// RecomputeOcclusionFactor call.
        /// </summary>
        private static readonly RaycastHit[] _hits = new RaycastHit[16];

        /// <summary>
        /// One burst holds its creation time, used for expiry, and its unit ray directions, used
        /// for drawing.
        /// </summary>
        private struct RayBurst
        {
            public float birthTime;
            public Vector3[] dirs;
        }

        /// <summary>
        /// Reallocates only when a buffer is missing or the wrong size, so repeated calls from
        /// Awake and ManagerInit keep existing data.
        /// </summary>
        private void EnsureSpectrumBuffers()
        {
            if (_spectrumNow == null || _spectrumNow.Length != K_SPECTRUM_SIZE)
            {
                _spectrumNow = new float[K_SPECTRUM_SIZE];
            }

            if (_spectrumPrev == null || _spectrumPrev.Length != K_SPECTRUM_SIZE)
            {
                _spectrumPrev = new float[K_SPECTRUM_SIZE];
            }
        }

        /// <summary>
        /// Spectral-flux onset detector. It sums only the rising bins between this frame's and the
        /// last frame's channel-0 spectrum, then tracks an exponential average of the flux and of
        /// its deviation.
        /// </summary>
        private bool DetectOnset(float dt)
        {
            if (_source == null)
            {
                return false;
            }

            _source.GetSpectrumData(_spectrumNow, 0, K_FFT_WINDOW);

            float flux = 0f;

            for (int i = 0; i < K_SPECTRUM_SIZE; i++)
            {
                float d = _spectrumNow[i] - _spectrumPrev[i];
                if (d > 0f)
                {
                    flux += d;
                }
            }

            // The current spectrum becomes the baseline for the next call.
            Array.Copy(_spectrumNow, _spectrumPrev, K_SPECTRUM_SIZE);

            // Smoothing scales with frame time: at 60 fps alpha is about 0.17, and frames of 0.1 s
            // or longer replace the averages outright.
            float alpha = Mathf.Clamp01(dt * 10f);
            _fluxEma = Mathf.Lerp(_fluxEma, flux, alpha);
            float dev = Mathf.Abs(flux - _fluxEma);
            _fluxDevEma = Mathf.Lerp(_fluxDevEma, dev, alpha);

            // Example: an average of 0.2 and a deviation of 0.05 give a threshold of 0.2 + 0.08 +
            // 0.03 = 0.31.
            float thr = _fluxEma + (_fluxDevEma * K_ONSET_SENSITIVITY) + K_ONSET_BIAS;

            // The absolute floor keeps silence from counting as an onset.
            return flux > thr && flux > 1e-5f;
        }

        /// <summary>
        /// Creates 24 random unit directions stamped with the current unscaled time.
        /// </summary>
        private void EmitBurst()
        {
            RayBurst burst = new RayBurst
            {
                birthTime = Time.unscaledTime,
                dirs = new Vector3[K_RAYS_PER_ONSET]
            };

            for (int i = 0; i < K_RAYS_PER_ONSET; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                if (d.sqrMagnitude < 1e-6f)
                {
                    d = Vector3.forward;
                }

                burst.dirs[i] = d.normalized;
            }

            _bursts.Add(burst);

            // Above 64 bursts, the oldest one is dropped.
            if (_bursts.Count > 64)
            {
                _bursts.RemoveAt(0);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip entries.
        /// </summary>
        private void CleanupExpiredBursts(float now)
        {
            for (int i = _bursts.Count - 1; i >= 0; i--)
            {
                if ((now - _bursts[i].birthTime) >= K_RAY_PERSIST_SECONDS)
                {
                    _bursts.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// In play mode, range spheres and bursts are drawn for every emitter. When the emitter is
        /// selected, the range spheres also show in edit mode.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            DrawDistanceGizmos();
            DrawBurstsGizmos();
        }

        private void OnDrawGizmosSelected()
        {
            DrawDistanceGizmos();

            if (!Application.isPlaying)
            {
                return;
            }

            DrawBurstsGizmos();
        }

        /// <summary>
        /// Wire spheres at the minimum and maximum distances, with the maximum kept at least the
        /// minimum.
        /// </summary>
        private void DrawDistanceGizmos()
        {
            float minD = Mathf.Max(0f, minDistance);
            float maxD = Mathf.Max(minD, maxDistance);

            Gizmos.DrawWireSphere(transform.position, minD);
            Gizmos.DrawWireSphere(transform.position, maxD);
        }

        private void DrawBurstsGizmos()
        {
            if (_bursts == null || _bursts.Count == 0)
            {
                return;
            }

            float minD = Mathf.Max(0f, minDistance);
            float maxD = Mathf.Max(minD + 0.0001f, maxDistance);

            for (int b = 0; b < _bursts.Count; b++)
            {
                RayBurst burst = _bursts[b];

                for (int i = 0; i < burst.dirs.Length; i++)
                {
                    Vector3 dir = burst.dirs[i];

                    // Each ray from the emitter is traced up to maxD, including reflections;
                    // points tells how many of p0..p3 make up the path.
                    int points = BuildBouncedPath(transform.position, dir, maxD, K_MAX_BOUNCES, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);

                    if (points >= 2)
                    {
                        Gizmos.DrawLine(p0, p1);
                    }

                    if (points >= 3)
                    {
                        Gizmos.DrawLine(p1, p2);
                    }

                    if (points >= 4)
                    {
                        Gizmos.DrawLine(p2, p3);
                    }
                }
            }
        }

        /// <summary>
        /// Traces a ray through all non-trigger colliders with up to two reflections, spending one
        /// shared distance budget, and returns the count of valid points (2 to 4). With a budget of
        /// 15, a wall at 5 leaves 10 and a second hit 4 along the reflection leaves about 6. p3
        /// then lies 6 further along the second reflection and is not raycast.
        /// </summary>
        private int BuildBouncedPath(Vector3 origin, Vector3 dir, float maxDist, int maxBounces, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p0 = origin;
            p1 = origin;
            p2 = origin;
            p3 = origin;

            Vector3 curOrigin = origin;
            Vector3 curDir = dir.normalized;
            float remaining = maxDist;

            if (Physics.Raycast(curOrigin, curDir, out RaycastHit hit, remaining, -1, QueryTriggerInteraction.Ignore))
            {
                p1 = hit.point;
                remaining -= Vector3.Distance(curOrigin, p1);

                if (maxBounces <= 0 || remaining <= 0.0001f)
                {
                    return 2;
                }

                curDir = Vector3.Reflect(curDir, hit.normal).normalized;
                // Starting the reflected ray 0.01 off the surface keeps it from hitting the
                // surface it just left.
                curOrigin = p1 + curDir * K_BOUNCE_EPSILON;

                if (Physics.Raycast(curOrigin, curDir, out RaycastHit hit2, remaining, -1, QueryTriggerInteraction.Ignore))
                {
                    p2 = hit2.point;
                    remaining -= Vector3.Distance(curOrigin, p2);

                    if (maxBounces <= 1 || remaining <= 0.0001f)
                    {
                        return 3;
                    }

                    curDir = Vector3.Reflect(curDir, hit2.normal).normalized;
                    curOrigin = p2 + curDir * K_BOUNCE_EPSILON;

                    p3 = curOrigin + curDir * remaining;
                    return 4;
                }

                p2 = curOrigin + curDir * remaining;
                return 3;
            }

            // With no hit, the path is one straight segment of full length.
            p1 = origin + curDir * remaining;
            return 2;
        }
    }
}
