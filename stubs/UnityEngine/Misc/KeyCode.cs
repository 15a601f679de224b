// Stand-in for the Unity engine's KeyCode: the key names (values as the engine numbers them).
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13, Escape = 27,
        C = 99, G = 103,
        O = 111,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
    }
}
