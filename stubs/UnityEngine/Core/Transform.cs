// Stand-in for the engine's Transform: a real hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		protected Transform()
		{
		}

		public bool hasChanged { get; set; } = true;

		void Changed()
		{
			hasChanged = true;
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == (object)m_parent)
			{
				return;
			}
			if ((object)parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("SetParent: " + name + " cannot become a child of its own descendant " + parent.name);
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			LinkParent(parent);
			if (worldPositionStays)
			{
				m_localPosition = (object)m_parent == null ? worldPosition : m_parent.InverseTransformPoint(worldPosition);
				m_localRotation = (object)m_parent == null ? worldRotation : Quaternion.Inverse(m_parent.rotation) * worldRotation;
				m_localScale = (object)m_parent == null ? worldScale : Divide(worldScale, m_parent.lossyScale);
			}
			Changed();
			if ((object)gameObject != null)
			{
				EngineLoop.RefreshActivation(gameObject);
			}
		}

		// Re-links the hierarchy only (local values and messages untouched).
		internal void LinkParent(Transform parent)
		{
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if ((object)parent != null)
			{
				parent.m_children.Add(this);
			}
		}

		internal void SetLocalValues(Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
		{
			m_localPosition = localPosition;
			m_localRotation = localRotation;
			m_localScale = localScale;
			Changed();
		}

		public Transform root
		{
			get
			{
				Transform current = this;
				while ((object)current.m_parent != null)
				{
					current = current.m_parent;
				}
				return current;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_children[index];
		}

		public Transform Find(string n)
		{
			if (n == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform current = this; (object)current != null; current = current.m_parent)
			{
				if ((object)current == (object)parent)
				{
					return true;
				}
			}
			return false;
		}

		public int GetSiblingIndex()
		{
			return (object)m_parent != null ? m_parent.m_children.IndexOf(this) : 0;
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++)
			{
				yield return m_children[i];
			}
		}

		// ---- local values ----

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set
			{
				m_localPosition = value;
				Changed();
			}
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set
			{
				m_localRotation = value.normalized;
				Changed();
			}
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set
			{
				m_localScale = value;
				Changed();
			}
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- world values ----

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		// ---- space conversions ----

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 inParent = m_localRotation * Vector3.Scale(m_localScale, position) + m_localPosition;
			return (object)m_parent == null ? inParent : m_parent.TransformPoint(inParent);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 inParent = (object)m_parent == null ? position : m_parent.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition), m_localScale);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 inParent = m_localRotation * Vector3.Scale(m_localScale, vector);
			return (object)m_parent == null ? inParent : m_parent.TransformVector(inParent);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 inParent = (object)m_parent == null ? vector : m_parent.InverseTransformVector(vector);
			return Divide(Quaternion.Inverse(m_localRotation) * inParent, m_localScale);
		}

		static Vector3 Divide(Vector3 value, Vector3 scale)
		{
			return new Vector3(
				scale.x != 0f ? value.x / scale.x : 0f,
				scale.y != 0f ? value.y / scale.y : 0f,
				scale.z != 0f ? value.z / scale.z : 0f);
		}

		// ---- movement ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			position += (object)relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion delta = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = m_localRotation * delta;
			}
			else
			{
				rotation = delta * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		public void LookAt(Transform target)
		{
			LookAt(target, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			if ((object)target != null)
			{
				LookAt(target.position, worldUp);
			}
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 1e-12f)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}
	}
}
