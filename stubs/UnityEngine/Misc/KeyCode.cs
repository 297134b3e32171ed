// Stand-in of the Unity engine API: KeyCode, the codes the toolkit and the host's part name, with Unity's numeric values.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, Y = 121, Z = 122,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304,
        LeftControl = 306, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, JoystickButton0 = 330,
        JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334,
        JoystickButton5 = 335, JoystickButton8 = 338, JoystickButton9 = 339
    }
}
