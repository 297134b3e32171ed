/*
 * Receives motion samples as JSON through JS_OnMotion and turns each into a rotation, a
 * world-space acceleration, a velocity and a displacement, then raises Unity events for the
 * sample, jump/crouch, stationary changes, source switches and angle thresholds. A sample whose
 * source is "xr" takes the position-differencing path, and any other sample integrates
 * acceleration with velocity and step caps. The time step comes from the difference between sample
 * timestamps, clamped to 0–50 ms. Update separately counts down the jump/crouch cooldowns and
 * eases Shake01 every Unity frame. The XR baseline, the fallback velocity and the accumulated
 * displacement persist across calls until a reset method or a source switch clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.MobileSystems.MotionSystem
{
    [DisallowMultipleComponent]
    public class Mn_MotionManager : MonoBehaviour
    {


        // ===== Structs (JSON) =====
        [Serializable] public struct Vec3 { public float x, y, z; }
        [Serializable] public struct Quat { public float x, y, z, w; }
        [Serializable] public struct Accel { public float x, y, z; }
        [Serializable] public struct RotRate { public float alpha, beta, gamma; }
        [Serializable] public struct OrientationDeg { public float yaw, pitch, roll; public bool absolute; }

        [Serializable]
        public struct MotionSample
        {
            /// <summary>
            /// Only "xr", compared case-insensitively, selects the XR path; every other value, null
            /// included, goes through the sensors path.
            /// </summary>
            public string source;       // "xr" | "sensors"
            /// <summary>
            /// Consecutive timestamps are differenced and multiplied by 0.001, so they are treated
            /// as milliseconds.
            /// </summary>
            public double timestamp;    // XR elapsedTimeMs; Sensors epoch (usamos Δt del frame)
            public Vec3 origin;         // cm
            public float positionScale; // default 1
            public Vec3 position;       // cm (XR) o integración (Sensors)
            public Quat rotation;       // (x,y,z,w)
            public OrientationDeg orientation;
            /// <summary>
            /// This is the only acceleration field the code reads; it is rotated into world space
            /// by CurrentRotation before use.
            /// </summary>
            public Accel accel;                  // m/s^2 (sin gravedad)
            public Accel accelIncludingGravity;  // m/s^2 (con gravedad)
            public RotRate rotationRate;         // deg/s
            public float shake;                  // 0..1 (no-op por ahora)
        }

        // ===== Editor =====
        [Header("Connection")]
        [SerializeField] private string jsCallbackMethod = "JS_OnMotion";
        [SerializeField] private bool connectOnStart = true;
        [SerializeField] private bool visibilityPause = true;

        [Header("XR Preferences")]
        [SerializeField] private bool xrPreferred = true;

        [Header("Sensors Fallback Filters")]
        [SerializeField] private bool zeroVelWhenStationary = true;

        /// <summary>
        /// Compared against the square root of the sample variance of world acceleration over the
        /// window, on the sensors path only.
        /// </summary>
        [SerializeField] private float stationaryStdThreshold = 0.25f; // m/s^2
        [SerializeField] private float stationaryWindowSec = 0.35f;

        /// <summary>
        /// Used as the Slerp t on the sensors path only: 0 freezes the rotation and 1 takes each
        /// incoming rotation unchanged.
        /// </summary>
        [Range(0f, 1f)][SerializeField] private float rotationSmoothing = 0.15f; // slerp factor
        /// <summary>
        /// Lerp toward zero scales the acceleration by (1 - value), so 0.05 turns 2 m/s² into 1.9
        /// m/s².
        /// </summary>
        [Range(0f, 1f)][SerializeField] private float accelHighpass = 0.05f;     // lerp hacia 0

        [Header("Jump/Crouch (world Y accel)")]
        [SerializeField] private float jumpUpwardAccel = 4.0f;
        [SerializeField] private float crouchDownAccel = -4.5f;
        /// <summary>
        /// Seconds, counted down in Update with Time.deltaTime, so the cooldown follows Unity
        /// frames rather than sample timestamps.
        /// </summary>
        [SerializeField] private float eventCooldown = 0.6f;

        [Header("Shake")]
        [Range(0.1f, 3f)][SerializeField] private float shakeGain = 1f;
        [SerializeField] private float shakeSmoothing = 0.2f;

        [Header("Integration Caps (fallback)")]
        [SerializeField] private float maxVelocityCap = 6f; // m/s
        /// <summary>
        /// Caps the length of one sample's displacement step on the sensors path.
        /// </summary>
        [SerializeField] private float maxStepCap = 0.25f;

        [Header("Angle Threshold Events")]
        [SerializeField] private bool normalizeYaw360 = true;

        [Range(0f, 30f)]
        [SerializeField] private float defaultHysteresis = 1f; // deg

        /// <summary>
        /// When enabled, pitch is limited to -180..180 and roll to -90..90 before evaluation.
        /// </summary>
        [SerializeField] private bool clampPitchRoll = false;
        [SerializeField] private List<AngleThreshold> angleThresholds = new List<AngleThreshold>();

        [Serializable]
        public class AngleThreshold
        {
            public enum Axis { Yaw, Pitch, Roll }
            public enum Op { GreaterOrEqual, LessOrEqual }

            public Axis axis = Axis.Yaw;
            public Op op = Op.GreaterOrEqual;

            public float thresholdDeg = 45f;

            /// <summary>
            /// Any negative value makes the evaluator use defaultHysteresis instead.
            /// </summary>
            public float hysteresisDeg = -1f;

            public bool triggerOnceUntilRearm = false;

            public UnityEngine.Events.UnityEvent OnTriggered;

            /// <summary>
            /// True while the configured condition holds, for LessOrEqual as well; runtime-only, so
            /// it starts false on every load.
            /// </summary>
            [NonSerialized] public bool stateAbove;
            /// <summary>
            /// Cleared after firing when triggerOnceUntilRearm is set, and set again once the value
            /// leaves the threshold band.
            /// </summary>
            [NonSerialized] public bool armed = true;
        }


        // ===== Events =====
        [Header("Events")]
        public UnityEvent<MotionSample> OnSample;
        public UnityEvent OnJump;
        public UnityEvent OnCrouch;
        public UnityEvent<bool> OnStationary;
        public UnityEvent<float> OnShake;
        public UnityEvent<bool> OnXRActiveChanged;    // true si entra XR, false si vuelve a sensors



        // ===== State =====
        public Quaternion CurrentRotation { get; private set; } = Quaternion.identity;
        public bool IsXRActive { get; private set; }
        public bool IsStationary { get; private set; }
        public float Shake01 { get; private set; }

        /// <summary>
        /// On the XR path this is position units per second from differencing; on the sensors path
        /// it is the integrated fallback velocity.
        /// </summary>
        public Vector3 WorldVelocity { get; private set; }
        public Vector3 WorldDisplacementSinceReset { get; private set; }
        /// <summary>
        /// Returns the raw orientation of the last sample, before yaw normalization or pitch/roll
        /// clamping.
        /// </summary>
        public OrientationDeg CurrentOrientation => _lastSample.orientation;
        public MotionSample LastSample => _lastSample;
       
        /// <summary>
        /// The negative sentinel fails the &gt; 0 check, so the first sample gets a time step of 0.
        /// </summary>
        private double _lastTimestampMs = -1;

        // For sensors fallback integration
        private Vector3 _velFallback = Vector3.zero;
        private Vector3 _dispSinceReset = Vector3.zero;

        // For stationary detection
        private readonly Queue<Vector3> _accWindow = new Queue<Vector3>();
        private float _accWinTime;

        // For jump/crouch cooldown
        private float _cooldownJump;
        private float _cooldownCrouch;

        // For XR active-tracking
        private Vector3 _lastXRPos;
        /// <summary>
        /// When false, the next XR sample becomes the baseline instead of producing a displacement.
        /// </summary>
        private bool _hasLastXRPos;

        // ===== Lifecycle =====
        private void Awake()
        {
            // Unity hint: intenta 60 fps y sin vSync
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;
        }

        private void Start()
        {
        }


        // ===== Loop per-frame (ligero) =====
        private void Update()
        {
            // Cooldowns may dip slightly below zero; the checks in DetectJumpCrouch use <= 0, so
            // that is harmless.
            if (_cooldownJump > 0f) _cooldownJump -= Time.deltaTime;
            if (_cooldownCrouch > 0f) _cooldownCrouch -= Time.deltaTime;

            // Moves 20% of the remaining distance each frame; holding Space from 0 gives 0.2,
            // 0.36, 0.488, so the rate depends on frame rate.
            Shake01 = Mathf.Lerp(Shake01, Input.GetKey(KeyCode.Space) ? 1f : 0f, .2f);
            OnShake?.Invoke(Shake01);

        }

        // ===== Public API =====
        public void RequestPermission() {/* noop mobile */}
        public void ShowPermissionOverlay() {/* noop mobile */}
        public bool HasPermission() => true;
        public void StartMotion() { }
        public void StopMotion() { }

        public void SetXRPreferred(bool preferXR) => xrPreferred = preferXR;

        /// <summary>
        /// Clears the displacement and the XR baseline but leaves _velFallback, so sensor
        /// integration continues at its current velocity.
        /// </summary>
        public void SetOriginToCurrent()
        {
            _hasLastXRPos = false;        // resetea referencia para displacement XR
            _dispSinceReset = Vector3.zero;
            WorldDisplacementSinceReset = Vector3.zero;
        }

        public void SetPositionScale(float scale)
        {
        }

        public void ResetDisplacement()
        {
            _dispSinceReset = Vector3.zero;
            WorldDisplacementSinceReset = Vector3.zero;
            _hasLastXRPos = false;
        }

        // ===== Public Helpers =====
        public void Angle_RearmAll()
        {
            // Clearing stateAbove means any threshold whose condition still holds fires again on
            // the next sample.
            foreach (var ev in angleThresholds)
            {
                ev.armed = true;
                ev.stateAbove = false;
            }
        }

        // ===== JS Bridge (JSON) =====
        // El JS del WebView llamará (en iOS/Android) a este método (SendMessage) pasando el JSON
        public void JS_OnMotion(string json)
        {
            MotionSample s;
            // JSON that fails to parse is dropped silently; fields missing from the JSON default
            // to zero.
            try { s = JsonUtility.FromJson<MotionSample>(json); }
            catch { return; }

            bool isXR = string.Equals(s.source, "xr", StringComparison.OrdinalIgnoreCase);

            // On a source switch, the XR baseline and the fallback velocity are cleared so neither
            // path inherits the other's motion; accumulated displacement is kept.
            if (isXR != IsXRActive)
            {
                IsXRActive = isXR;
                try { OnXRActiveChanged?.Invoke(IsXRActive); } catch { }

                _hasLastXRPos = false;
                _velFallback = Vector3.zero;
            }

            float frameDt = 0f;
            if (_lastTimestampMs > 0.0)
            {
                // Timestamps 1000 and 1016 give 0.016 s; a 200 ms gap clamps to 0.05 s, and a
                // backwards timestamp gives 0.
                frameDt = Mathf.Clamp((float)((s.timestamp - _lastTimestampMs) * 0.001), 0f, 0.05f);
            }
            _lastTimestampMs = s.timestamp;

            // Rotación
            var qWorld = new Quaternion(s.rotation.x, s.rotation.y, s.rotation.z, s.rotation.w);
            // XR rotation is taken as-is; sensor rotation is smoothed toward the new value.
            CurrentRotation = isXR ? qWorld : Quaternion.Slerp(CurrentRotation, qWorld, rotationSmoothing);

            // Aceleración linear world-space
            Vector3 aBody = new Vector3(s.accel.x, s.accel.y, s.accel.z);
            if (!isXR) {
                aBody = Vector3.Lerp(aBody, Vector3.zero, accelHighpass);
            }
            // On the XR path, aWorld feeds only the jump/crouch detection.
            Vector3 aWorld = CurrentRotation * aBody;

            // Velocidad/displacement
            if (isXR)
            {
                var p = new Vector3(s.position.x, s.position.y, s.position.z);

                // The first XR sample after a reset or switch only sets the baseline: velocity
                // becomes zero and no displacement is added.
                if (!_hasLastXRPos)
                {
                    _hasLastXRPos = true;
                    _lastXRPos = p;
                    WorldVelocity = Vector3.zero;
                }
                else
                {
                    var d = p - _lastXRPos;
                    _lastXRPos = p;

                    // With a zero time step the previous WorldVelocity is kept, but the position
                    // change is still added to the displacement.
                    if (frameDt > 0f)
                        WorldVelocity = d / frameDt;
                    
                    _dispSinceReset += d;
                }
                WorldDisplacementSinceReset = _dispSinceReset;

                // detección estacionaria XR — basada en velocidad
                bool stillXR = WorldVelocity.magnitude * 0.01f < 0.03f; // cm/s -> m/s
                if (stillXR != IsStationary) {
                    IsStationary = stillXR;
                    try { OnStationary?.Invoke(IsStationary); } catch { }
                }
            }
            else
            {
                UpdateStationarySensors(aWorld);

                // Zeroing before integration means a stationary sample carries only this sample's
                // aWorld·dt into the velocity.
                if (zeroVelWhenStationary && IsStationary) {
                    _velFallback = Vector3.zero;
                }

                if (frameDt > 0f)
                {
                    _velFallback += aWorld * frameDt;
                    _velFallback = Vector3.ClampMagnitude(_velFallback, maxVelocityCap);

                    Vector3 step = _velFallback * frameDt;

                    // For example, at 6 m/s and dt 0.05 the step is 0.3, which is shortened to
                    // 0.25 in the same direction.
                    if (step.magnitude > maxStepCap) step = step.normalized * maxStepCap;

                    _dispSinceReset += step;
                }
                WorldVelocity = _velFallback;
                WorldDisplacementSinceReset = _dispSinceReset;
            }

            // Eventos (jump/crouch por dentro de la estructura del evento)
            DetectJumpCrouch(aWorld.y);

            // Guarda último sample para getters de orientación
            _lastSample = s;

            // Eventos de ángulo
            EvaluateAngleThresholds(s.orientation.yaw, s.orientation.pitch, s.orientation.roll);

            // Dispara el evento principal
            try { OnSample?.Invoke(s); } catch { }
        }

        private MotionSample _lastSample;

        /// <summary>
        /// Jump and crouch have separate cooldowns, so one does not suppress the other.
        /// </summary>
        private void DetectJumpCrouch(float verticalAccel)
        {
            // Jump (aceleración vertical alta positiva)
            if (_cooldownJump <= 0f && verticalAccel >= jumpUpwardAccel)
            {
                _cooldownJump = eventCooldown;
                try { OnJump?.Invoke(); } catch { }
            }

            // Crouch (aceleración vertical alta negativa)
            if (_cooldownCrouch <= 0f && verticalAccel <= crouchDownAccel)
            {
                _cooldownCrouch = eventCooldown;
                try { OnCrouch?.Invoke(); } catch { }
            }
        }

        // ---- Stationary detection (varianza de accel en ventana) ----
        private void UpdateStationarySensors(Vector3 aWorld)
        {
            // The window advances by Unity frame time, not by sample timestamps, so its length
            // assumes about one sample per frame.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            // Mantén ventana ~stationaryWindowSec
            _accWindow.Enqueue(aWorld);
            _accWinTime += dt;

            while (_accWinTime > stationaryWindowSec && _accWindow.Count > 1)
            {
                _accWindow.Dequeue();
                // Each dequeue subtracts window/max(2, count) rather than the removed sample's
                // time; for example, 0.35 s with 20 samples left subtracts 0.0175 s. At least one
                // sample always stays.
                _accWinTime = Mathf.Max(0f, _accWinTime - (stationaryWindowSec / Mathf.Max(2, _accWindow.Count)));
            }

            // Media
            Vector3 mean = Vector3.zero;
            foreach (var v in _accWindow) mean += v;
            if (_accWindow.Count > 0) mean /= _accWindow.Count;

            // Varianza media
            float variance = 0f;
            foreach (var v in _accWindow) variance += (v - mean).sqrMagnitude;
            // Sample variance over n-1. With a single sample variance stays 0, so the first sensor
            // reading always counts as stationary.
            if (_accWindow.Count > 1) variance /= (_accWindow.Count - 1);

            // For example, a standard deviation of 0.2 m/s² against 0.25 counts as still; the
            // event fires only on a change.
            bool still = Mathf.Sqrt(variance) < stationaryStdThreshold;
            if (still != IsStationary)
            {
                IsStationary = still;
                try { OnStationary?.Invoke(IsStationary); } catch { }
            }
        }

        // ===== Angle Threshold Evaluation =====
        private void EvaluateAngleThresholds(float yawDeg, float pitchDeg, float rollDeg)
        {
            if (angleThresholds == null || angleThresholds.Count == 0)
                return;

            if (normalizeYaw360)
                yawDeg = Mathf.Repeat(yawDeg, 360f);

            if (clampPitchRoll) {
                pitchDeg = Mathf.Clamp(pitchDeg, -180f, 180f);
                rollDeg  = Mathf.Clamp(rollDeg,  -90f,  90f);
            }


            for (int i = 0; i < angleThresholds.Count; i++)
            {
                var ev = angleThresholds[i];

                float val = ev.axis == AngleThreshold.Axis.Yaw ? yawDeg
                          : (ev.axis == AngleThreshold.Axis.Pitch ? pitchDeg : rollDeg);

                // A per-threshold hysteresis of zero is valid and disables the release band.
                float h = ev.hysteresisDeg >= 0f ? ev.hysteresisDeg : defaultHysteresis;

                // Condición actual
                bool aboveNow = ev.op == AngleThreshold.Op.GreaterOrEqual
                                ? (val >= ev.thresholdDeg)
                                : (val <= ev.thresholdDeg);

                // Transición a "true"
                if (!ev.stateAbove)
                {
                    if (aboveNow)
                    {
                        ev.stateAbove = true;

                        // Simplifies to firing when the threshold is not one-shot or is still
                        // armed.
                        if (!ev.triggerOnceUntilRearm || (ev.triggerOnceUntilRearm && ev.armed))
                        {
                            try { ev.OnTriggered?.Invoke(); } catch { }
                            if (ev.triggerOnceUntilRearm) ev.armed = false;
                        }
                    }
                }

                // Transición a "false" con histéresis
                else 
                {
                    // For GreaterOrEqual at 45 with h = 1, the event fires at 45 and releases at
                    // 44 or below; values between 44 and 45 change nothing.
                    bool untilFalse = ev.op == AngleThreshold.Op.GreaterOrEqual
                                    ? (val <= ev.thresholdDeg - h)
                                    : (val >= ev.thresholdDeg + h);

                    if (untilFalse)
                    {
                        ev.stateAbove = false;
                        if (ev.triggerOnceUntilRearm) ev.armed = true; // re-armar tras bajar del umbral
                    }
                }
            }
        }
    }
}
