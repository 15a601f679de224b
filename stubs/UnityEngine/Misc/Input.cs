// Stand-in for the Unity engine's Input, Touch and TouchPhase: no device here; the host or a test presses keys and sets touches through the Set* calls; mouse buttons, buttons and axes stay at rest.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        // Per key or mouse button: held now, the frame it went down, the frame it went up.
        sealed class KeyState { public bool held; public int downFrame = -1, upFrame = -1; }
        static readonly Dictionary<string, KeyState> keys = new Dictionary<string, KeyState>();
        static Touch[] touchList = new Touch[0];

        static bool Held(string name) => keys.TryGetValue(name, out var s) && s.held;
        static bool Down(string name) => keys.TryGetValue(name, out var s) && s.downFrame == Time.frameCount;
        static bool Up(string name) => keys.TryGetValue(name, out var s) && s.upFrame == Time.frameCount;
        static string Name(KeyCode k) => "key:" + k;
        static string Mouse(int b) => "mouse:" + b;
        static string Button(string b) => "button:" + b;
        // Key names as the engine spells them ("up", "left shift", "a", "escape") map to KeyCodes.
        static string Name(string key)
        {
            string k = (key ?? "").Trim().ToLowerInvariant();
            switch (k)
            {
                case "up": return Name(KeyCode.UpArrow);
                case "down": return Name(KeyCode.DownArrow);
                case "left": return Name(KeyCode.LeftArrow);
                case "right": return Name(KeyCode.RightArrow);
                case "enter": return Name(KeyCode.Return);
                case "left shift": return Name(KeyCode.LeftShift);
                case "right shift": return Name(KeyCode.RightShift);
                case "left ctrl": return Name(KeyCode.LeftControl);
                case "right ctrl": return Name(KeyCode.RightControl);
            }
            if (k.Length == 1 && ((k[0] >= 'a' && k[0] <= 'z') || (k[0] >= '0' && k[0] <= '9'))) return Name((KeyCode)k[0]);
            if (Enum.TryParse(k.Replace(" ", ""), true, out KeyCode c)) return Name(c);
            throw new ArgumentException("Input Key named: " + key + " is unknown");
        }
        // A change made between frames belongs to the next frame; one made inside a frame, to that frame.
        static int ChangeFrame => EngineLoop.InFrame ? Time.frameCount : Time.frameCount + 1;
        static void Press(string name, bool pressed)
        {
            if (!keys.TryGetValue(name, out var s)) keys[name] = s = new KeyState();
            if (pressed && !s.held) s.downFrame = ChangeFrame;
            if (!pressed && s.held) s.upFrame = ChangeFrame;
            s.held = pressed;
        }

        // ---- stand-in controls (host / tests) ----
        /// Presses or releases a key; GetKeyDown/GetKeyUp answer true during the frame of the change.
        public static void SetKey(KeyCode key, bool pressed) => Press(Name(key), pressed);
        public static void SetKey(string key, bool pressed) => Press(Name(key), pressed);
        /// The touches reported from now on (each keeps the phase given until set again).
        public static void SetTouches(params Touch[] touches) => touchList = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        /// Releases everything.
        public static void ResetAll() { keys.Clear(); touchList = new Touch[0]; mousePosition = Vector3.zero; }

        // ---- engine API ----
        public static bool GetKey(KeyCode key) => Held(Name(key));
        public static bool GetKeyDown(KeyCode key) => Down(Name(key));
        public static bool GetKeyUp(string name) => Up(Name(name));
        public static bool GetMouseButton(int button) => Held(Mouse(button));
        public static bool GetMouseButtonDown(int button) => Down(Mouse(button));
        public static bool GetMouseButtonUp(int button) => Up(Mouse(button));
        public static bool GetButtonDown(string buttonName) => Down(Button(buttonName));
        public static float GetAxis(string axisName) => 0f;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Length) throw new ArgumentException("Index out of bounds.");
            return touchList[index];
        }
        public static bool touchSupported { get; set; } = true;
        public static bool multiTouchEnabled { get; set; } = true;
    }
}
