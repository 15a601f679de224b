using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    [RequireComponent(typeof (ThirdPersonCharacter))]
    public class ThirdPersonUserControl : MonoBehaviour
    {
        private ThirdPersonCharacter m_Character; // A reference to the ThirdPersonCharacter on the object
        private Vector3 m_Move;                   // the world-relative desired move direction, calculated from the user input.
        private bool m_Jump;


        private void Start()
        {
            // Only a warning; the camera is not used below.
            if (CameraMain.main != null) {

            } else {
                Debug.LogWarning(
                    "Warning: no main camera found. Third person character needs a Camera tagged \"MainCamera\", for camera-relative controls.", null);
            }
            // get the third person character ( this should never be null due to require component )
            m_Character = GetComponent<ThirdPersonCharacter>();
        }


        private void Update()
        {
            // Latched here so a press between physics steps isn't lost; cleared once passed on.
            if (!m_Jump)
            {
                m_Jump = CrossPlatformInputManager.GetButtonDown("Jump");
            }
        }


        // Fixed update is called in sync with physics
        private void FixedUpdate() {

            float hMove = CrossPlatformInputManager.GetAxis("Horizontal");
            float vMove = CrossPlatformInputManager.GetAxis("Vertical");
            bool sprint = Input.GetKey(KeyCode.C);

            // calculate move direction to pass to character
            m_Move = vMove * Vector3.forward + hMove * Vector3.right;

            // walk speed multiplier
            if (Input.GetKey(KeyCode.LeftShift))
                m_Move *= 0.5f;

            // pass all parameters to the character control script
            m_Character.Move(m_Move, sprint, m_Jump);
            m_Jump = false;
        }
    }
}
