// Stand-in for the Unity engine's Collision, RaycastHit and QueryTriggerInteraction: plain result records of the physics stand-in.
namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Ignore = 1, which this stub leaves out.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
    }
}
