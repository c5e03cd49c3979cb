// Stand-in for the Unity engine's Collision and ContactPoint: what OnCollisionEnter/Stay/Exit receive.
namespace UnityEngine
{
	public struct ContactPoint
	{
		internal Vector3 m_point;
		internal Vector3 m_normal;
		internal Collider m_thisCollider;
		internal Collider m_otherCollider;
		internal float m_separation;

		public Vector3 point
		{
			get { return m_point; }
		}

		public Vector3 normal
		{
			get { return m_normal; }
		}

		public Collider otherCollider
		{
			get { return m_otherCollider; }
		}

		public float separation
		{
			get { return m_separation; }
		}
	}

	public class Collision
	{
		internal Collider m_collider;
		internal Vector3 m_relativeVelocity;
		/// <summary>
		/// Nothing here reads m_impulse or ContactPoint's m_thisCollider, while Unity exposes them
		/// as Collision.impulse and ContactPoint.thisCollider.
		/// </summary>
		internal Vector3 m_impulse;
		internal ContactPoint[] m_contacts = new ContactPoint[0];

		// The other object's collider.
		public Collider collider
		{
			get { return m_collider; }
		}

		public Rigidbody rigidbody
		{
			get { return m_collider != null ? m_collider.attachedRigidbody : null; }
		}

		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null)
				{
					return body.transform;
				}
				return m_collider != null ? m_collider.transform : null;
			}
		}

		public GameObject gameObject
		{
			get
			{
				Transform t = transform;
				return t != null ? t.gameObject : null;
			}
		}

		public Vector3 relativeVelocity
		{
			get { return m_relativeVelocity; }
		}

		public ContactPoint[] contacts
		{
			get { return (ContactPoint[])m_contacts.Clone(); }
		}

	}
}
