// Stand-in for Unity's contact data: Collision2D and ContactPoint2D (what the host sends with
// OnCollisionEnter2D and its kin), and the 3D Collision that OnCollisionEnter receives.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        private Vector2 m_Point;
        private Vector2 m_Normal;

        // Host: a contact at a world point with the normal pointing at the receiver.
        public ContactPoint2D(Vector2 point, Vector2 normal)
        {
            m_Point = point;
            m_Normal = normal;
        }

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
    }

    public class Collision2D
    {
        private Collider2D m_Collider;
        private ContactPoint2D[] m_Contacts;

        // Host: the other collider and the contact points.
        public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
        {
            m_Collider = collider;
            m_Contacts = contacts ?? new ContactPoint2D[0];
        }

        public Collider2D collider { get { return m_Collider; } }
        public ContactPoint2D[] contacts { get { return m_Contacts; } }
    }

    public class Collision
    {
    }
}
