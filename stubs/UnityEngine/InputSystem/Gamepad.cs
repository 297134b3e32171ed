// Stand-in of Unity's Input System package: a gamepad's trigger controls. Gamepad.current is null until the host's part
// makes one current; the host presses a trigger with the stand-in-only ButtonControl.SetValue.
namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Gamepad
    {
        static Gamepad() => EngineLoop.Resetting += () => current = null;

        public static Gamepad current { get; private set; }

        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();

        public void MakeCurrent() => current = this;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        float m_Value;

        public float ReadValue() => m_Value;

        /// <summary>Stand-in only (the host's part): the device reports a new value.</summary>
        public void SetValue(float value) => m_Value = value;
    }
}
