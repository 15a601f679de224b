/*
 * Converts a value from 0 to 1, such as a scrollbar position, into a value on the named
 * cross-platform input axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class InputAxisScrollbar : MonoBehaviour
    {
        public string axis;


        private void Update()
        {
        }

        public void HandleInput(float value)
        {
            // Maps 0..1 onto -1..1, so 0.75 becomes 0.5 and the midpoint 0.5 gives 0.
            CrossPlatformInputManager.SetAxis(axis, (value*2) - 1);
        }
    }
}
