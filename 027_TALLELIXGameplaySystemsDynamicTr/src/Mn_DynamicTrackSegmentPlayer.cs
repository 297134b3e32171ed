/*
 * Turns the configured track's AudioClip into two ascending time lists, segment starts and
 * syncopation peaks, and replays them as UnityEvents against its own playhead. Analysis runs in
 * stages: downmix to mono, per-frame mean absolute level smoothed into an envelope, an adaptive
 * threshold that leaves a novelty curve, then peak picking and one of three segment strategies.
 * AudioEvents messages for the matching id start, pause and stop the playhead, which is advanced
 * by frame time rather than read from the audio. Two cursors index the next pending segment and
 * peak, and rebuilds, restarts and seeks reset or realign them and stop pending segment-end
 * coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.GameplaySystem.AudioSystem;
using TALLELIX.Data.DatabaseSystem; // opzionale: se usi il database SO

namespace TALLELIX.GameplaySystems.DynamicTrackAudioSystem
{
    /// <summary>
    /// Dynamic track player basato su id:
    /// - Si registra a AudioBus e ascolta AudioPlayed/AudioStop/AudioStopped/AudioPause/AudioResume per l'id configurato.
    /// - Quando parte, estrae i dati dal Mn_AudioController (query) e analizza il clip.
    /// - Emette eventi di inizio/fine segmento e di sincopi.
    /// - Non ha bisogno di UI: il compositore gestisce cosa mostrare. La scena può ascoltare gli eventi qui.
    /// </summary>
    public class Mn_DynamicTrackSegmentPlayer : MonoBehaviour
    {
        [Header("Track")]
        [SerializeField] private string trackId;

        [Tooltip("Opzionale: database per risolvere l'AudioClip dall'ID quando non è in riproduzione.")]
        [SerializeField] private SO_AudioDatabase databaseOptional;

        [Header("Segment Strategy")]
        public bool autoDetectSegments = true;

        /// <summary>
        /// Number of equal-energy slices requested. The builders also raise anything below 2 to 2,
        /// and the minimum-gap cleanup can leave fewer.
        /// </summary>
        [Min(2)] public int segmentCount = 100;

        [Header("Sensitivity")]
        [Range(0f, 1f)] public float sensitivity = 0.25f;
        /// <summary>
        /// Minimum spacing between syncopation peaks. It is converted to samples and compared
        /// against frame distance times frame size in PeakPick.
        /// </summary>
        public float minSyncGapMs = 120f;
        /// <summary>
        /// Minimum spacing between segment starts, applied in seconds by CleanAndSortTimes and
        /// TimesFromPeaks.
        /// </summary>
        public float minSegmentGapMs = 220f;
        /// <summary>
        /// In seconds. Segments and peaks are dispatched up to this much before their time, and a
        /// seek skips anything within this margin after the seek point.
        /// </summary>
        public float hitTolerance = 0.06f;

        [Header("Envelope/Threshold (advanced)")]
        public float frameMs = 10f;
        /// <summary>
        /// Smoothing window, later turned into whole frames. At 44100 Hz, 25 ms is 1103 samples,
        /// which is 2 frames of 441.
        /// </summary>
        public float envelopeSmoothMs = 25f;
        /// <summary>
        /// Decay of the running mean and variance in BuildNovelty. At 0.95 each new frame
        /// contributes 5%.
        /// </summary>
        [Range(0.5f, 0.999f)] public float thresholdEma = 0.95f;
        public float thresholdK = 1.2f;

        [Header("Events")]
        public UnityEvent<int, float, float> OnSegmentStarted; // (index, startSec, duration)
        /// <summary>
        /// Raised once the segment's duration has passed in playing time. Pauses delay it, and a
        /// cursor reset cancels it.
        /// </summary>
        public UnityEvent<int>               OnSegmentEnded;   // (index)
        public UnityEvent<float>             OnSyncopationDetected; // t sec

        // Analisi privata
        private AudioClip _clip;
        /// <summary>
        /// _mono holds one value per sample, while _envelope and _novelty hold one value per
        /// analysis frame. Frame indices convert to seconds through _frameSamples and _sr.
        /// </summary>
        private float[] _mono, _envelope, _novelty;
        private float _sr;
        private int _frameSamples, _smoothSamples;
        /// <summary>
        /// Both lists are kept ascending, and after EnsureAnalysis _segmentTimes starts at 0.
        /// Update's cursor walk depends on that order.
        /// </summary>
        private List<float> _segmentTimes = new List<float>();
        private List<float> _syncPeaks = new List<float>();

        // Stato player
        private bool _isPlaying;
        /// <summary>
        /// Only AudioPlayed, PlayFromStart and SeekNormalized set it directly. Otherwise it grows
        /// by Time.deltaTime in Update while _isPlaying.
        /// </summary>
        private float _playhead; // tempo della traccia (sec)
        /// <summary>
        /// Equals the list Count once every segment has been dispatched.
        /// </summary>
        private int _nextSeg;    // prossimo segmento (indice)
        private int _nextSync;   // prossima vetta

        // ---- AudioBus lifecycle ----
        private void OnEnable()  => SubscribeToAudioBus();
        /// <summary>
        /// Subscriptions exist only while the component is enabled, so a disabled player misses bus
        /// events, including an AudioPlayed that would reset it.
        /// </summary>
        private void OnDisable() => UnsubscribeFromAudioBus();

        private void SubscribeToAudioBus()
        {
            AudioEvents.AudioPlayed   .AddListener(OnAudioPlayed);
            AudioEvents.AudioPause    .AddListener(OnAudioPause);
            AudioEvents.AudioResume   .AddListener(OnAudioResume);
            AudioEvents.AudioStop     .AddListener(OnAudioStop);
            AudioEvents.AudioStopped  .AddListener(OnAudioStopped);
        }

        private void UnsubscribeFromAudioBus()
        {
            AudioEvents.AudioPlayed   .RemoveListener(OnAudioPlayed);
            AudioEvents.AudioPause    .RemoveListener(OnAudioPause);
            AudioEvents.AudioResume   .RemoveListener(OnAudioResume);
            AudioEvents.AudioStop     .RemoveListener(OnAudioStop);
            AudioEvents.AudioStopped  .RemoveListener(OnAudioStopped);
        }

        // ---- Handlers eventi del bus ----
        private void OnAudioPlayed(string id)
        {
            // Ordinal comparison: ids must match exactly, case included.
            if (!string.Equals(id, trackId, StringComparison.Ordinal)) return;

            // 1) normalmente il controller è già nel manager poiché appena partito:
            var controllerLookup = Mn_AudioManager.Instance.GetController(id);
            // Item1 reports whether the manager found a controller. The clip is taken only when a
            // non-null controller came back too.
            if (controllerLookup.Item1 && controllerLookup.Item2 != null)
            {
                _clip = controllerLookup.Item2.GetClip();
            }
            // 2) fallback: database (se previsto)
            if (_clip == null) _clip = ResolveClipFromDatabase(trackId);

            // Se abbiamo un clip disponibile, prepara analisi
            if (_clip) EnsureAnalysis();

            // Allinea i cursori all'inizio della traccia
            _isPlaying = true;
            // A fresh play starts at zero with every segment still ahead, so segment 0 is
            // announced on the next Update.
            _playhead  = 0f; // la Play parte da 0
            ResetPlaybackCursors();
        }

        private void OnAudioPause(string id)
        {
            if (!string.Equals(id, trackId, StringComparison.Ordinal)) return;
            _isPlaying = false;
        }

        private void OnAudioResume(string id)
        {
            if (!string.Equals(id, trackId, StringComparison.Ordinal)) return;
            _isPlaying = true;
        }

        private void OnAudioStop(string id)
        {
            if (!string.Equals(id, trackId, StringComparison.Ordinal)) return;
            // Stop and Stopped halt the playhead without rewinding it. A later AudioResume
            // continues from the same time; only AudioPlayed starts again from zero.
            _isPlaying = false;
        }

        private void OnAudioStopped(string id)
        {
            if (!string.Equals(id, trackId, StringComparison.Ordinal)) return;
            _isPlaying = false;
        }

        // ---- Runtime: aggiorna playhead e fire eventi di segmento/sync ----
        private void Update()
        {
            // Without a clip nothing advances or fires, even after the bus reported play.
            if (!_isPlaying || _clip == null) return;

            // Aggiorna playhead con deltaTime
            _playhead += Time.deltaTime;

            // Dispatch segmenti (consumiamo tutti quelli già passati)
            while (_nextSeg < _segmentTimes.Count && _playhead + hitTolerance >= _segmentTimes[_nextSeg])
            {
                float start = _segmentTimes[_nextSeg];
                // The last segment runs to the clip end. For example, starts [0, 4.2] in a 10 s
                // clip give durations 4.2 and 5.8.
                float end   = (_nextSeg < _segmentTimes.Count - 1) ? _segmentTimes[_nextSeg + 1] : _clip.length;
                // Clamped so a segment never reports a negative duration.
                float dur   = Mathf.Max(0f, end - start);

                OnSegmentStarted?.Invoke(_nextSeg, start, dur);
                // Each segment gets its own end timer; a restart or seek cancels the running ones.
                StartCoroutine(CoEndSegment(_nextSeg, dur));
                _nextSeg++;
            }

            // Dispatch sync peaks
            while (_nextSync < _syncPeaks.Count && _playhead + hitTolerance >= _syncPeaks[_nextSync])
            {
                OnSyncopationDetected?.Invoke(_syncPeaks[_nextSync]);
                _nextSync++;
            }
        }

        private IEnumerator CoEndSegment(int segIndex, float dur)
        {
            // A zero duration skips the wait, so OnSegmentEnded fires inside StartCoroutine, right
            // after the matching OnSegmentStarted.
            if (dur > 0f)
            {
                float t = 0f;
                while (t < dur)
                {
                    // Time counts only while playing, so a pause lengthens the wait by its own
                    // length.
                    if (_isPlaying) t += Time.deltaTime;
                    yield return null;
                }
            }
            OnSegmentEnded?.Invoke(segIndex);
        }

        // ------------------ API PUBBLICHE (facoltative) ------------------

        /// <summary>Imposta un nuovo ID traccia e pre-carica il clip da database (se disponibile).</summary>
        public void SetTrackId(string newId, bool autoRebuild = true)
        {
            trackId = newId ?? string.Empty;
            // Here the clip comes only from the database. It replaces any clip found through the
            // audio manager and becomes null when the lookup fails.
            _clip = ResolveClipFromDatabase(trackId);

            // With autoRebuild false or no clip, the earlier analysis lists and cursors stay until
            // RebuildSegments or the next AudioPlayed.
            if (autoRebuild && _clip != null)
            {
                EnsureAnalysis();
                ResetPlaybackCursors();
            }
        }

        /// <summary>Ricostruisce i segmenti/sincopi col clip corrente (anche se il Play parte dopo).</summary>
        public void RebuildSegments()
        {
            // prova di nuovo a risolvere il clip
            if (_clip == null)
            {
                // The database is tried only when no clip is known. An existing clip is reanalysed
                // with the current settings.
                _clip = ResolveClipFromDatabase(trackId);
                if (_clip == null)
                {
                    Debug.LogWarning($"[DynamicTrack] Nessun AudioClip per id '{trackId}'. L’analisi verrà eseguita quando partirà la traccia (AudioPlayed).");
                    return;
                }
            }

            EnsureAnalysis();
            // The cursors return to zero while _playhead is left alone. During playback,
            // everything before the playhead is therefore dispatched again on the next Update.
            ResetPlaybackCursors();
        }

        /// <summary>Play → Ferma → Play (riparte da zero).</summary>
        public void PlayFromStart()
        {
            if (string.IsNullOrEmpty(trackId)) { Debug.LogWarning("[DynamicTrack] trackId vuoto."); return; }

            // resetta il nostro playhead e i cursori
            _playhead = 0f;
            ResetPlaybackCursors();

            // passa dal manager per creare/avviare il controller corretto
            Mn_AudioManager.Instance.OnPlay(trackId);
            // l'event listener OnAudioPlayed popolerà anche _clip (se non è già risolto qui)
        }

        /// <summary>Toggle Play/Pause dal bus: se stimi che sia in play, manda pausa; se in pausa, riprendi.</summary>
        public void TogglePlay()
        {
            // Non abbiamo accesso diretto allo stato del manager: usiamo il nostro flag.
            if (_isPlaying)
            {
                // This component is itself a listener, so the invoke flips _isPlaying through
                // OnAudioPause or OnAudioResume, along with any other subscriber.
                AudioEvents.AudioPause.Invoke(trackId);
                // l’aggiornamento reale arriva su AudioBus.
            }
            else
            {
                AudioEvents.AudioResume.Invoke(trackId);
            }
        }

        /// <summary>Stop esplicito (come messaggio al manager).</summary>
        public void StopPlayback()
        {
            // Local state changes only if an AudioStop or AudioStopped for this id comes back over
            // the bus.
            Mn_AudioManager.Instance.OnStop(trackId);
        }

        /// <summary>Spostati su una posizione normalizzata [0..1] della durata del clip. Ri-allinea cursori.</summary>
        public void SeekNormalized(float t01)
        {
            if (_clip == null) return;
            t01 = Mathf.Clamp01(t01);
            // Keeps the seek just under the clip end: t01 = 1 on a 10 s clip gives 9.9999 s.
            float tSec = t01 * Mathf.Max(0.0001f, _clip.length - 0.0001f);

            // Only this component's playhead moves; nothing is sent to the audio manager.
            _playhead = tSec;
            RealignCursorsToTime(_playhead);
        }

        /// <summary>Aggiorna la sensibilità e riallinea segmenti/sincopi.</summary>
        public void SetSensitivity(float v01)
        {
            // Each of these setters clamps its value and calls RebuildSegments, which reanalyses
            // at once and rewinds both cursors.
            sensitivity = Mathf.Clamp01(v01);
            RebuildSegments();
        }

        /// <summary>Aggiorna il gap minimo tra sincopi (ms) e riallinea.</summary>
        public void SetMinSyncGapMs(float ms)
        {
            minSyncGapMs = Mathf.Clamp(ms, 20f, 2000f);
            RebuildSegments();
        }

        /// <summary>Aggiorna il gap minimo tra inizi segmento (ms) e riallinea.</summary>
        public void SetMinSegmentGapMs(float ms)
        {
            minSegmentGapMs = Mathf.Clamp(ms, 60f, 4000f);
            RebuildSegments();
        }

        /// <summary>Soglia adattiva (k * sigma) per la novelty dell'inviluppo e riallineamento.</summary>
        public void SetThresholdK(float k)
        {
            thresholdK = Mathf.Clamp(k, 0.1f, 8f);
            RebuildSegments();
        }

        /// <summary>Slope dell'inviluppo (smoothing) e riallineamento.</summary>
        public void SetEnvelopeSmoothMs(float ms)
        {
            envelopeSmoothMs = Mathf.Clamp(ms, 5f, 200f);
            RebuildSegments();
        }

        /// <summary>Ritorna in sola-lettura le startTimes dei segmenti correnti.</summary>
        public IReadOnlyList<float> GetSegmentStartTimes() => _segmentTimes;

        /// <summary>Ritorna in sola-lettura le vette sincopate correnti.</summary>
        public IReadOnlyList<float> GetSyncopationTimes() => _syncPeaks;

        // ------------------ Core analysis helpers ------------------

        private void EnsureAnalysis()
        {
            if (_clip == null) return;

            _sr = _clip.frequency;
            _frameSamples  = Mathf.Clamp(Mathf.RoundToInt(_sr * frameMs * 0.001f), 64, 8192);
            // Smoothing is at least one frame and at most 32768 samples, so the moving-average
            // window is never below 1 frame.
            _smoothSamples = Mathf.Clamp(Mathf.RoundToInt(_sr * envelopeSmoothMs * 0.001f), _frameSamples, 32768);

            BuildMono(_clip, out _mono);
            BuildEnvelope(_mono, _frameSamples, _smoothSamples, out _envelope);
            // Each stage reads the previous stage's output, so they must run in this order.
            BuildNovelty(_envelope, thresholdEma, thresholdK, sensitivity, out _novelty);

            // Sincopi (vette)
            _syncPeaks = PeakPick(_novelty,
                                  MsToSamples(minSyncGapMs),
                                  sensitivity,
                                  thresholdK,
                                  dyn: true);
            // Keeps the ascending order the Update cursor needs.
            _syncPeaks.Sort();

            // Segmenti
            _segmentTimes = BuildSegmentsEqualEnergy(_envelope, segmentCount, MsToSamples(minSegmentGapMs));
            // Fallback order is equal-energy slices, then syncopation peaks with a forced zero,
            // then evenly spaced frames. Each is used only if the one before gave fewer than two
            // times.
            if (_segmentTimes.Count < 2) _segmentTimes = TimesFromPeaks(_syncPeaks, forceZero: true);
            if (_segmentTimes.Count < 2) _segmentTimes = BuildSegmentsUniformByEnergy(_envelope, segmentCount, MsToSamples(minSegmentGapMs));

            // pulizia
            CleanAndSortTimes(_segmentTimes, MsToSec(minSegmentGapMs), _clip.length);
            // Guarantees a segment starting at 0 even when cleanup dropped it or every strategy
            // came back empty.
            if (_segmentTimes.Count == 0 || _segmentTimes[0] > 0.0001f) _segmentTimes.Insert(0, 0f);
        }

        private AudioClip ResolveClipFromDatabase(string id)
        {
            if (databaseOptional == null || string.IsNullOrEmpty(id)) return null;
            // Any exception along the lookup chain is caught and turns into a null clip.
            try { return databaseOptional.GetElement(id).Item2.GetInfo().clip; }
            catch { return null; }
        }

        private void ResetPlaybackCursors()
        {
            // Stopping all coroutines cancels pending CoEndSegment timers, so those segments never
            // raise OnSegmentEnded.
            StopAllCoroutines();
            _nextSeg = 0;
            _nextSync = 0;
        }

        private void RealignCursorsToTime(float t)
        {
            // segmenti già passati prima di t non devono ri-triggerare
            StopAllCoroutines();
            // Skips every segment starting at or before t + hitTolerance, so nothing at the seek
            // point is announced again.
            _nextSeg = 0;
            while (_nextSeg < _segmentTimes.Count && _segmentTimes[_nextSeg] <= t + hitTolerance) _nextSeg++;

            _nextSync = 0;
            while (_nextSync < _syncPeaks.Count && _syncPeaks[_nextSync] <= t + hitTolerance) _nextSync++;
        }

        private void BuildMono(AudioClip clip, out float[] mono)
        {
            // GetData fills interleaved samples: frame i, channel c sits at i * channels + c.
            float[] data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);
            int total = clip.samples, ch = clip.channels;
            mono = new float[total];

            if (ch == 1) Array.Copy(data, mono, total);
            else
            {
                for (int i = 0; i < total; i++)
                {
                    float s = 0f;
                    for (int c = 0; c < ch; ++c) s += data[i * ch + c];
                    // Averages the channels, so a stereo pair (0.5, -0.1) becomes 0.2.
                    mono[i] = s / ch;
                }
            }
        }

        private void BuildEnvelope(float[] mono, int frameSamples, int smoothSamples, out float[] envelope)
        {
            // Integer division drops a trailing partial frame: 1000 samples at 441 per frame give
            // 2 frames, and the last 118 samples are ignored. A clip shorter than one frame still
            // yields one frame.
            int frames = Mathf.Max(1, mono.Length / frameSamples);
            float[] raw = new float[frames];
            for (int f = 0; f < frames; f++)
            {
                int s = f * frameSamples;
                int e = Mathf.Min(s + frameSamples, mono.Length);
                double acc = 0;
                int count  = e - s;
                for (int i = s; i < e; i++) acc += Math.Abs(mono[i]);
                // Mean absolute amplitude of the frame. A frame with no samples reads as 0.
                raw[f] = count > 0 ? (float)(acc / count) : 0f;
            }

            // Window in whole frames, for example 1103 / 441 = 2.
            int win = Mathf.Max(1, smoothSamples / frameSamples);
            envelope = MovingAverage(raw, win);
        }

        private void BuildNovelty(float[] env, float ema, float k, float sens, out float[] novelty)
        {
            novelty = new float[env.Length];
            double mean = 0, var = 0;
            // Up to the first 10 frames only warm up the running statistics and produce 0 novelty.
            int warm = Mathf.Min(10, env.Length);

            for (int i = 0; i < warm; i++)
            {
                double x = env[i];
                // Mean and variance are exponential moving averages starting from 0, so early
                // values are pulled toward 0. The warm-up frames keep that bias out of the output.
                mean = ema * mean + (1f - ema) * x;
                double d = x - mean;
                var  = ema * var + (1f - ema) * d * d;
                novelty[i] = 0f;
            }
            for (int i = warm; i < env.Length; i++)
            {
                double x = env[i];
                mean = ema * mean + (1f - ema) * x;
                double d = x - mean;
                var  = ema * var + (1f - ema) * d * d;
                // The 1e-12 floor keeps the standard deviation above zero on silent stretches.
                double std = Math.Sqrt(Math.Max(1e-12, var));
                // The mean already includes the current frame. With k = 1.2 and sensitivity 0.25,
                // this is mean + 1.5 × std.
                double th  = mean + k * std * (0.5 + (1f - (double)sens));
                // Only the excess above the threshold survives, so steady passages become 0.
                novelty[i] = (float)Math.Max(0, x - th);
            }
        }

        private List<float> BuildSegmentsEqualEnergy(float[] env, int desired, int minGapSmp)
        {
            desired = Mathf.Max(2, desired);
            var times = new List<float>();
            // Fewer than 4 frames or a silent envelope return an empty list, which sends
            // EnsureAnalysis to its fallbacks.
            if (env == null || env.Length < 4) return times;

            double[] prefix = new double[env.Length];
            double acc = 0;
            for (int i = 0; i < env.Length; i++) { acc += env[i]; prefix[i] = acc; }
            if (acc <= 1e-9) return times;

            for (int i = 0; i < desired; i++)
            {
                // Targets split the total energy evenly: desired 4 with total 100 aims at 0, 25,
                // 50 and 75. i = 0 always maps to frame 0.
                double target = acc * i / desired;
                int idx = LowerBound(prefix, target);
                times.Add(FramesToSec(idx));
            }

            // The gap arrives in samples and is converted back to seconds here.
            CleanAndSortTimes(times, (float)SamplesToSec(minGapSmp), _clip.length);
            return times;
        }

        private List<float> BuildSegmentsUniformByEnergy(float[] env, int desired, int minGapSmp)
        {
            desired = Mathf.Max(2, desired);
            var times = new List<float>(desired);
            int frames = env.Length;
            for (int i = 0; i < desired; i++)
            {
                // Spreads boundaries over frame indices without reading envelope values: 101
                // frames and desired 4 give frames 0, 25, 50 and 75.
                int idx = Mathf.RoundToInt((frames - 1) * (float)i / desired);
                times.Add(FramesToSec(idx));
            }
            CleanAndSortTimes(times, (float)SamplesToSec(minGapSmp), _clip.length);
            return times;
        }

        private List<float> TimesFromPeaks(List<float> peaks, bool forceZero)
        {
            var times = new List<float>();
            if (peaks == null || peaks.Count == 0) return times;

            // A previous time of -999 lets the first in-range peak through.
            float last = -999f; float minGap = MsToSec(minSegmentGapMs);
            foreach (var t in peaks)
            {
                if (t < 0f || t >= _clip.length) continue;
                if (t - last >= minGap) { times.Add(t); last = t; }
            }
            // A peak within the gap after the inserted 0 is dropped by the cleanup below. Peaks
            // 0.1 and 0.5 with a 0.22 s gap end as 0 and 0.5.
            if (forceZero) { if (times.Count == 0 || times[0] > 0.0001f) times.Insert(0, 0f); }
            CleanAndSortTimes(times, minGap, _clip.length);
            return times;
        }

        private List<float> PeakPick(float[] novelty, int minGapSamples, float baseSensitivity, float k, bool dyn)
        {
            var peaks = new List<float>();
            if (novelty == null || novelty.Length == 0) return peaks;
            int n = novelty.Length;
            // Starting one gap back lets the spacing test pass for the first candidate.
            int lastPeak = -minGapSamples;

            // The first and last frames lack two neighbours and are never picked.
            for (int i = 1; i < n - 1; i++)
            {
                float p = novelty[i];
                if (p <= 0f) continue;
                // A peak must exceed the previous frame and be no lower than the next, so on a
                // flat top the first frame wins.
                if (p <= novelty[i - 1] || p < novelty[i + 1]) continue;
                // Frame distance becomes samples before the comparison: 120 ms at 44100 Hz is 5292
                // samples, or 12 frames of 441.
                if ((i - lastPeak) * _frameSamples < minGapSamples) continue;

                // The local mean is scaled from 1.4 at sensitivity 0 down to 0.6 at 1.
                float floor = dyn ? DynamicFloor(novelty, i) * (0.6f + 0.8f * (1f - baseSensitivity)) : 0f;
                if (p <= floor) continue;

                peaks.Add(FramesToSec(i));
                lastPeak = i;
            }
            return peaks;
        }

        private float DynamicFloor(float[] v, int c, int hw = 8)
        {
            int n = v.Length;
            // The window covers up to 17 frames centred on c, including c, and is cut short at the
            // array edges.
            int lo = Mathf.Max(0, c - hw), hi = Mathf.Min(n - 1, c + hw);
            float sum = 0; int cnt = 0;
            for (int i = lo; i <= hi; i++) { sum += v[i]; cnt++; }
            return cnt > 0 ? sum / cnt : 0f;
        }

        private float[] MovingAverage(float[] x, int win)
        {
            win = Mathf.Max(1, win);
            float[] y = new float[x.Length];
            double acc = 0;
            for (int i = 0; i < x.Length; i++)
            {
                acc += x[i];
                // Trailing window: a value leaves the sum once it is win frames back.
                if (i >= win) acc -= x[i - win];
                // Early outputs average only what has been seen, so win 2 on [2, 4, 6] gives [2,
                // 3, 5].
                int count = Math.Min(i + 1, win);
                y[i] = (float)(acc / count);
            }
            return y;
        }

        /// <summary>
        /// Sorts, then keeps a time only if it lies in [0, clipLen) and sits at least minGap after
        /// the last kept one. With a 0.22 s gap, [0, 0.1, 0.3, 0.45] becomes [0, 0.3].
        /// </summary>
        private void CleanAndSortTimes(List<float> times, float minGap, float clipLen)
        {
            times.Sort();
            var final = new List<float>(times.Count + 1);
            float last = -999f;
            foreach (var t in times)
            {
                if (t < 0f || t >= clipLen) continue;
                if (t - last < minGap) continue;
                final.Add(t);
                last = t;
            }
            // The result is written back into the caller's list.
            times.Clear();
            times.AddRange(final);
        }

        private int LowerBound(double[] arr, double target)
        {
            int lo = 0, hi = arr.Length;
            // Binary search for the first index whose value is not below target.
            while (lo < hi) { int mid = (lo + hi) >> 1; if (arr[mid] < target) lo = mid + 1; else hi = mid; }
            // When every value is below target, the result is clamped to the last index.
            return Mathf.Clamp(lo, 0, arr.Length - 1);
        }

        private float FramesToSec(int frameIndex)
        {
            // Frame 100 at 441 samples per frame and 44100 Hz is 1.0 s. Returns 0 before any
            // analysis has set _sr.
            int sample = frameIndex * _frameSamples;
            return _sr > 0 ? sample / _sr : 0f;
        }

        private int MsToSamples(float ms)
        {
            // Falls back to 44100 Hz before the first analysis, and the result is at least 1
            // sample.
            float sr = _sr > 0 ? _sr : 44100f;
            return Mathf.Max(1, Mathf.RoundToInt(sr * (ms * 0.001f)));
        }

        private float MsToSec(float ms) => ms * 0.001f;

        private double SamplesToSec(int s) => (_sr > 0) ? (double)s / _sr : 0.0;

        /// <summary>Facoltativo: permette a un componente esterno di leggere l'ID.</summary>
        public string GetTrackId() => trackId;
    }
}
