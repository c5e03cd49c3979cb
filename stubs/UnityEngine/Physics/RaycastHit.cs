// Stand-in for the Unity engine's RaycastHit: what a ray or sweep query found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_collider;

		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Vector3 barycentricCoordinate { get; set; }

		public int triangleIndex { get; internal set; }

		public Collider collider
		{
			get { return m_collider; }
		}

		public Transform transform
		{
			get { return m_collider != null ? m_collider.transform : null; }
		}

		public Rigidbody rigidbody
		{
			get { return m_collider != null ? m_collider.attachedRigidbody : null; }
		}
	}
}
