// Stand-in for the standard assets' CrossPlatformInputManager: virtual axes set by on-screen controls, else the engine's Input.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> virtualAxes = new Dictionary<string, float>();

        public static void SetAxis(string name, float value) { virtualAxes[name] = value; }

        public static float GetAxis(string name)
        {
            return virtualAxes.TryGetValue(name, out float value) ? value : Input.GetAxis(name);
        }

        public static bool GetButtonDown(string name) { return Input.GetButtonDown(name); }
    }
}
