// Stand-in for the Unity engine's Collider: a live shape in the physics world that the queries and the contact
// messages test for real (subclasses give the shape).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_enabled = true;
		bool m_isTrigger;
		PhysicMaterial m_sharedMaterial;
		bool m_materialIsInstance;

		public Collider()
		{
			if ((object)gameObject != null)
			{
				PhysicsWorld.Register(this);
			}
		}

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_isTrigger; }
			set { m_isTrigger = value; }
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; (object)t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		public PhysicMaterial sharedMaterial
		{
			get { return m_sharedMaterial; }
			set
			{
				m_sharedMaterial = value;
				m_materialIsInstance = false;
			}
		}

		// Like the engine, reading material makes this collider its own copy of the shared one.
		public PhysicMaterial material
		{
			get
			{
				if (!m_materialIsInstance || m_sharedMaterial == null)
				{
					m_sharedMaterial = m_sharedMaterial != null ? m_sharedMaterial.Copy() : new PhysicMaterial();
					m_materialIsInstance = true;
				}
				return m_sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		// World-space axis-aligned box around the collider.
		public Bounds bounds
		{
			get { return ComputeBounds(); }
		}

		public Vector3 ClosestPoint(Vector3 position)
		{
			List<PhysicsShape> shapes = new List<PhysicsShape>();
			BuildShapes(shapes);
			return Physics.ClosestOf(shapes, position);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			bool startsInside;
			return Physics.CastCollider(this, ray.origin, ray.direction, maxDistance, 0f, out hitInfo, out startsInside);
		}

		// ---- for the physics world ----

		// Enabled, attached and on an active object.
		internal bool IsLive
		{
			get { return m_enabled && IsAlive && gameObject.activeInHierarchy; }
		}

		internal virtual Bounds ComputeBounds()
		{
			List<PhysicsShape> shapes = new List<PhysicsShape>();
			BuildShapes(shapes);
			if (shapes.Count == 0)
			{
				return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
			}
			Bounds result = shapes[0].GetBounds();
			for (int i = 1; i < shapes.Count; i++)
			{
				result.Encapsulate(shapes[i].GetBounds());
			}
			return result;
		}

		// The collider's world-space shapes.
		internal virtual void BuildShapes(List<PhysicsShape> shapes)
		{
		}

		internal static Vector3 AbsVector(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}
	}
}
