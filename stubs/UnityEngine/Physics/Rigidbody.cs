// Stand-in for the Unity engine's Rigidbody, ForceMode and RigidbodyConstraints: velocity state moved by Physics.Step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass has no public property in this stub, unlike Unity's Rigidbody.mass, so scripts can
        /// only set it through serialized data.
        /// </summary>
        [SerializeField] float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f;
        [SerializeField] bool m_UseGravity = true, m_IsKinematic;
        [SerializeField] RigidbodyConstraints m_Constraints;
        Vector3 m_Velocity, m_AngularVelocity, force;
        bool sleeping;

        public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; sleeping = false; } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; sleeping = false; } }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>
        /// The transform is set at once, even on a kinematic body, unlike Unity, which moves the
        /// body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;

        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (m_IsKinematic) return;
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: force += f / m_Mass; break;
                case ForceMode.Acceleration: force += f; break;
                case ForceMode.Impulse: m_Velocity += f / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += f; break;
            }
        }

        // One fixed step: forces, gravity, drag, constraints, then the move.
        internal void Integrate(float dt, Vector3 gravity)
        {
            if (m_IsKinematic || sleeping) { force = Vector3.zero; return; }
            Vector3 v = m_Velocity + force * dt;
            if (m_UseGravity) v += gravity * dt;
            v *= 1f / (1f + m_Drag * dt);
            Vector3 w = m_AngularVelocity * (1f / (1f + m_AngularDrag * dt));
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            force = Vector3.zero;
            var c = m_Constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            m_Velocity = v; m_AngularVelocity = w;
            if (v != Vector3.zero) transform.position += v * dt;
            float ang = w.magnitude;
            if (ang > 1e-6f) transform.rotation = Quaternion.AngleAxis(ang * dt * Mathf.Rad2Deg, w / ang) * transform.rotation;
        }
    }
}
