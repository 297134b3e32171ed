// Stand-in of the Unity engine API: the legacy Input class (only what the toolkit calls).
// Stand-in-only setters (SetKey, SetMousePosition, SetTouches, SetAxis, AddAxis) are the host's part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        sealed class Axis
        {
            public readonly List<KeyCode> positive = new List<KeyCode>(), negative = new List<KeyCode>();
            public float value;
        }

        static readonly Dictionary<string, Axis> s_Axes = new Dictionary<string, Axis>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];

        static Input() => Reset();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_Touches.Length;
        public static Touch GetTouch(int index) => s_Touches[index];

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        /// <summary>Keys give -1/0/1; a value set with SetAxis wins when larger. No smoothing: GetAxis equals GetAxisRaw.</summary>
        public static float GetAxisRaw(string axisName)
        {
            Axis a = Find(axisName, "Axis");
            float keys = (Any(a.positive, s_Held) ? 1f : 0f) - (Any(a.negative, s_Held) ? 1f : 0f);
            return Math.Abs(a.value) > Math.Abs(keys) ? a.value : keys;
        }

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static bool GetButtonDown(string buttonName) => Button(buttonName, s_Down);

        // ---- stand-in only: the host's part ----

        /// <summary>Presses (true) or releases (false) a key: GetKeyDown is true in this frame only.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key)) s_Down.Add(key);
            else if (!pressed) s_Held.Remove(key);
        }
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetTouches(params Touch[] touches) => s_Touches = touches ?? new Touch[0];

        /// <summary>Sets an axis value (a stick, "Mouse X"...), kept until set again; an unknown name becomes an axis.</summary>
        public static void SetAxis(string axisName, float value) => Get(axisName).value = value;

        /// <summary>Adds an axis or button to the Input Manager, or more keys to an existing one.</summary>
        public static void AddAxis(string axisName, KeyCode positiveKey = KeyCode.None, KeyCode negativeKey = KeyCode.None)
        {
            Axis a = Get(axisName);
            if (positiveKey != KeyCode.None) a.positive.Add(positiveKey);
            if (negativeKey != KeyCode.None) a.negative.Add(negativeKey);
        }

        /// <summary>Called by the engine loop after LateUpdate: pressed keys become held.</summary>
        public static void EndFrame() => s_Down.Clear();

        /// <summary>Nothing pressed, no touches, mouse at the origin and only the default Input Manager axes.</summary>
        public static void Reset()
        {
            s_Held.Clear(); s_Down.Clear();
            s_Touches = new Touch[0];
            mousePosition = default;
            s_Axes.Clear();
            AddAxis("Horizontal", KeyCode.RightArrow, KeyCode.LeftArrow); AddAxis("Horizontal", KeyCode.D, KeyCode.A);
            AddAxis("Vertical", KeyCode.UpArrow, KeyCode.DownArrow); AddAxis("Vertical", KeyCode.W, KeyCode.S);
            foreach (var k in new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 }) AddAxis("Fire1", k);
            foreach (var k in new[] { KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1 }) AddAxis("Fire2", k);
            foreach (var k in new[] { KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2 }) AddAxis("Fire3", k);
            foreach (var k in new[] { KeyCode.Space, KeyCode.JoystickButton3 }) AddAxis("Jump", k);
            foreach (var k in new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space, KeyCode.JoystickButton0 }) AddAxis("Submit", k);
            foreach (var k in new[] { KeyCode.Escape, KeyCode.JoystickButton1 }) AddAxis("Cancel", k);
            AddAxis("Mouse X"); AddAxis("Mouse Y"); AddAxis("Mouse ScrollWheel");
        }

        static Axis Get(string name)
        {
            if (!s_Axes.TryGetValue(name, out Axis a)) s_Axes[name] = a = new Axis();
            return a;
        }

        static Axis Find(string name, string kind)
        {
            if (name != null && s_Axes.TryGetValue(name, out Axis a)) return a;
            throw new ArgumentException($"Input {kind} {name} is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }

        static bool Button(string name, HashSet<KeyCode> state)
        {
            Axis a = Find(name, "Button");
            return Any(a.positive, state) || Any(a.negative, state);
        }

        static bool Any(List<KeyCode> keys, HashSet<KeyCode> state)
        {
            foreach (var k in keys) if (state.Contains(k)) return true;
            return false;
        }
    }
}
