// Stand-in for the Unity engine's Rigidbody: velocity, forces, torques, drag and gravity integrated on the fixed
// step (no contact solver); position and rotation go through the object's Transform.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		// Velocity change per second (forces) and at once (impulses), gathered until the next fixed step.
		Vector3 m_linearRate;
		Vector3 m_linearChange;
		Vector3 m_angularRate;
		Vector3 m_angularChange;
		float m_mass = 1f;
		/// <summary>
		/// Only Sleep sets this, so a body here never falls asleep by itself; Unity also puts a
		/// body to sleep once its energy drops below the sleep threshold.
		/// </summary>
		bool m_sleeping;
		bool m_hasCenterOfMass;
		Vector3 m_centerOfMass;

		public Rigidbody()
		{
			if ((object)gameObject != null)
			{
				PhysicsWorld.Register(this);
			}
		}

		public Vector3 velocity
		{
			get { return m_velocity; }
			set
			{
				m_velocity = value;
				WakeUp();
			}
		}

		public Vector3 angularVelocity
		{
			get { return m_angularVelocity; }
			set
			{
				m_angularVelocity = value;
				WakeUp();
			}
		}

		public float mass
		{
			get { return m_mass; }
			set { m_mass = Mathf.Max(value, 1e-7f); }
		}

		public float drag { get; set; }

		public float angularDrag { get; set; } = 0.05f;

		public float maxAngularVelocity { get; set; } = 7f;

		public bool useGravity { get; set; } = true;

		public bool isKinematic { get; set; }

		public bool detectCollisions { get; set; } = true;

		public RigidbodyConstraints constraints { get; set; }

		/// <summary>
		/// Stored only: this stub never smooths the Transform between steps, whatever the mode,
		/// unlike Unity.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }

		public Vector3 centerOfMass
		{
			// Until set, this stub gives zero (the object's origin), where Unity works the centre
			// out from the attached colliders.
			get { return m_hasCenterOfMass ? m_centerOfMass : Vector3.zero; }
			set
			{
				m_centerOfMass = value;
				m_hasCenterOfMass = true;
			}
		}

		public Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		public Vector3 position
		{
			get { return transform.position; }
			// The Transform moves at once here, while Unity moves the body and updates the
			// Transform after the next physics step.
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void Sleep()
		{
			m_sleeping = true;
			m_velocity = Vector3.zero;
			m_angularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
			m_sleeping = false;
		}

		// ---- forces ----

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					m_linearRate += force / m_mass;
					break;
				case ForceMode.Acceleration:
					m_linearRate += force;
					break;
				case ForceMode.Impulse:
					m_linearChange += force / m_mass;
					break;
				case ForceMode.VelocityChange:
					m_linearChange += force;
					break;
			}
			WakeUp();
		}

		public void AddForce(float x, float y, float z)
		{
			AddForce(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void AddRelativeForce(Vector3 force)
		{
			AddForce(transform.TransformDirection(force), ForceMode.Force);
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode)
		{
			AddForce(transform.TransformDirection(force), mode);
		}

		// Torque over a unit inertia scaled by mass (the stand-in has no inertia tensor maths).
		public void AddTorque(Vector3 torque)
		{
			AddTorque(torque, ForceMode.Force);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force:
					m_angularRate += torque / m_mass;
					break;
				case ForceMode.Acceleration:
					m_angularRate += torque;
					break;
				case ForceMode.Impulse:
					m_angularChange += torque / m_mass;
					break;
				case ForceMode.VelocityChange:
					m_angularChange += torque;
					break;
			}
			WakeUp();
		}

		public void AddRelativeTorque(Vector3 torque)
		{
			AddTorque(transform.TransformDirection(torque), ForceMode.Force);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			AddTorque(transform.TransformDirection(torque), mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			AddForceAtPosition(force, position, ForceMode.Force);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// ---- the fixed step ----

		internal bool IsLive
		{
			get { return IsAlive && gameObject.activeInHierarchy; }
		}

		internal void Integrate(float dt)
		{
			Transform t = transform;
			if (isKinematic)
			{
				ClearForces();
				return;
			}
			if (m_sleeping)
			{
				ClearForces();
				return;
			}
			Vector3 v = m_velocity + m_linearChange + m_linearRate * dt;
			if (useGravity)
			{
				v += Physics.gravity * dt;
			}
			v *= Mathf.Max(0f, 1f - drag * dt);
			Vector3 w = m_angularVelocity + m_angularChange + m_angularRate * dt;
			w *= Mathf.Max(0f, 1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity)
			{
				w = w.normalized * maxAngularVelocity;
			}
			ClearForces();
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
			m_velocity = v;
			m_angularVelocity = w;
			t.position = t.position + v * dt;
			float speed = w.magnitude;
			if (speed > 1e-6f)
			{
				t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * t.rotation;
			}
		}

		void ClearForces()
		{
			m_linearRate = Vector3.zero;
			m_linearChange = Vector3.zero;
			m_angularRate = Vector3.zero;
			m_angularChange = Vector3.zero;
		}
	}
}
