// Stand-in of the Unity engine API: the contact data of collision messages; the host's part builds them (stand-in-only constructors).
namespace UnityEngine
{
    public class Collision
    {
        /// <summary>Stand-in only: a contact with the given collider, as the host sends it with OnCollisionEnter.</summary>
        public Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public class Collision2D
    {
        /// <summary>Stand-in only: a contact with the given collider, as the host sends it with OnCollisionEnter2D.</summary>
        public Collision2D(Collider2D collider) { this.collider = collider; }

        public Collider2D collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }
}
