// Stand-in helper for the Unity engine's physics scene: the live colliders and bodies, the fixed-step integration
// (hooked on EngineLoop.PhysicsStep) and the trigger/collision messages sent when collider bounds start, keep and
// stop overlapping.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class PhysicsWorld
	{
		struct Pair
		{
			public Collider first;
			public Collider second;

			public Pair(Collider a, Collider b)
			{
				if (a.GetInstanceID() <= b.GetInstanceID())
				{
					first = a;
					second = b;
				}
				else
				{
					first = b;
					second = a;
				}
			}
		}

		sealed class PairComparer : IEqualityComparer<Pair>
		{
			public bool Equals(Pair x, Pair y)
			{
				return ReferenceEquals(x.first, y.first) && ReferenceEquals(x.second, y.second);
			}

			public int GetHashCode(Pair p)
			{
				return p.first.GetInstanceID() * 397 ^ p.second.GetInstanceID();
			}
		}

		static readonly List<Collider> s_colliders = new List<Collider>();
		static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		// Touching pairs of the last step, with whether they touch as triggers.
		static Dictionary<Pair, bool> s_touching = new Dictionary<Pair, bool>(new PairComparer());
		static readonly HashSet<Pair> s_ignored = new HashSet<Pair>(new PairComparer());
		static bool s_hooked;

		internal static void Register(Collider collider)
		{
			Hook();
			s_colliders.Add(collider);
		}

		internal static void Register(Rigidbody body)
		{
			Hook();
			s_bodies.Add(body);
		}

		// An asset's collider or body is no part of the world.
		internal static void Forget(Component component)
		{
			s_colliders.Remove(component as Collider);
			s_bodies.Remove(component as Rigidbody);
		}

		static void Hook()
		{
			if (!s_hooked)
			{
				s_hooked = true;
				EngineLoop.PhysicsStep += Step;
			}
		}

		// Enabled colliders on active objects (destroyed ones are dropped from the list).
		internal static List<Collider> LiveColliders()
		{
			List<Collider> live = new List<Collider>(s_colliders.Count);
			s_colliders.RemoveAll(c => !c.IsAlive);
			foreach (Collider c in s_colliders)
			{
				if (c.IsLive)
				{
					live.Add(c);
				}
			}
			return live;
		}

		internal static void SetIgnored(Collider a, Collider b, bool ignore)
		{
			if ((object)a == null || (object)b == null)
			{
				return;
			}
			Pair pair = new Pair(a, b);
			if (ignore)
			{
				s_ignored.Add(pair);
			}
			else
			{
				s_ignored.Remove(pair);
			}
		}

		// One fixed step: integrate the bodies, then send the contact messages.
		static void Step(float dt)
		{
			s_bodies.RemoveAll(b => !b.IsAlive);
			foreach (Rigidbody body in s_bodies.ToArray())
			{
				if (body.IsLive)
				{
					body.Integrate(dt);
				}
			}
			UpdateContacts();
		}

		static void UpdateContacts()
		{
			s_ignored.RemoveWhere(p => !p.first.IsAlive || !p.second.IsAlive);
			List<Collider> live = LiveColliders();
			int count = live.Count;
			Bounds[] bounds = new Bounds[count];
			Rigidbody[] bodies = new Rigidbody[count];
			for (int i = 0; i < count; i++)
			{
				bounds[i] = live[i].bounds;
				Rigidbody body = live[i].attachedRigidbody;
				bodies[i] = body != null && body.IsLive ? body : null;
			}
			Dictionary<Pair, bool> touching = new Dictionary<Pair, bool>(new PairComparer());
			for (int i = 0; i < count; i++)
			{
				Rigidbody bodyA = bodies[i];
				if ((object)bodyA == null || !bodyA.detectCollisions)
				{
					continue;
				}
				for (int j = 0; j < count; j++)
				{
					Rigidbody bodyB = bodies[j];
					if (i == j || ReferenceEquals(bodyA, bodyB) || ((object)bodyB != null && j < i))
					{
						continue;
					}
					if ((object)bodyB != null && !bodyB.detectCollisions)
					{
						continue;
					}
					// Only the axis-aligned bounds are compared here, so two colliders whose boxes
					// meet but whose shapes do not still count as touching, unlike Unity, which
					// tests the colliders' actual shapes.
					if (!bounds[i].Intersects(bounds[j]))
					{
						continue;
					}
					bool trigger = live[i].isTrigger || live[j].isTrigger;
					if (!trigger && bodyA.isKinematic && ((object)bodyB == null || bodyB.isKinematic))
					{
						continue;
					}
					Pair pair = new Pair(live[i], live[j]);
					if (s_ignored.Contains(pair))
					{
						continue;
					}
					touching[pair] = trigger;
				}
			}
			Dictionary<Pair, bool> previous = s_touching;
			s_touching = touching;
			foreach (KeyValuePair<Pair, bool> entry in touching)
			{
				string phase = previous.ContainsKey(entry.Key) ? "Stay" : "Enter";
				Send(entry.Key, entry.Value, phase);
			}
			foreach (KeyValuePair<Pair, bool> entry in previous)
			{
				// As the engine, no exit is sent for a destroyed or deactivated collider.
				if (!touching.ContainsKey(entry.Key) && entry.Key.first.IsLive && entry.Key.second.IsLive)
				{
					Send(entry.Key, entry.Value, "Exit");
				}
			}
		}

		static void Send(Pair pair, bool trigger, string phase)
		{
			Collider a = pair.first;
			Collider b = pair.second;
			if (!a.IsLive || !b.IsLive)
			{
				return;
			}
			if (trigger)
			{
				string message = "OnTrigger" + phase;
				SendTo(a, message, b);
				if (b.IsLive && a.IsLive)
				{
					SendTo(b, message, a);
				}
				return;
			}
			string collisionMessage = "OnCollision" + phase;
			bool aListens = Listens(a, collisionMessage);
			bool bListens = Listens(b, collisionMessage);
			if (!aListens && !bListens)
			{
				return;
			}
			ContactPoint contact = new ContactPoint();
			bool withContact = phase != "Exit";
			if (withContact)
			{
				contact = MakeContact(a, b);
			}
			if (aListens)
			{
				SendTo(a, collisionMessage, MakeCollision(a, b, withContact, contact));
			}
			if (bListens && b.IsLive && a.IsLive)
			{
				contact.m_normal = -contact.m_normal;
				contact.m_thisCollider = b;
				contact.m_otherCollider = a;
				SendTo(b, collisionMessage, MakeCollision(b, a, withContact, contact));
			}
		}

		static readonly Collision s_probe = new Collision();

		// Whether a script on the collider's object or its body's object has the message.
		static bool Listens(Collider receiver, string message)
		{
			Rigidbody body = receiver.attachedRigidbody;
			return Listens(receiver.gameObject, message) || (body != null && Listens(body.gameObject, message));
		}

		static bool Listens(GameObject go, string message)
		{
			foreach (Component component in go.m_components)
			{
				if (component is MonoBehaviour && component.IsAlive && EngineLoop.FindMessage(component.GetType(), message, s_probe) != null)
				{
					return true;
				}
			}
			return false;
		}

		// The message goes to the collider's object and to its body's object.
		static void SendTo(Collider receiver, string message, object argument)
		{
			GameObject go = receiver.gameObject;
			Rigidbody body = receiver.attachedRigidbody;
			GameObject bodyObject = body != null ? body.gameObject : null;
			EngineLoop.SendMessageTo(go, message, argument);
			if (bodyObject != null && !ReferenceEquals(bodyObject, go))
			{
				EngineLoop.SendMessageTo(bodyObject, message, argument);
			}
		}

		// The contact as collider a sees it: worked out on the larger collider under the smaller one's centre, its
		// normal pointing from b towards a.
		static ContactPoint MakeContact(Collider a, Collider b)
		{
			Bounds aBounds = a.bounds;
			Bounds bBounds = b.bounds;
			bool aSmaller = Volume(aBounds) <= Volume(bBounds);
			Collider large = aSmaller ? b : a;
			Bounds smallBounds = aSmaller ? aBounds : bBounds;
			Bounds largeBounds = aSmaller ? bBounds : aBounds;
			Vector3 smallCenter = smallBounds.center;
			Vector3 point = large.ClosestPoint(smallCenter);
			Vector3 away = smallCenter - point;
			Vector3 normal;
			float separation;
			Vector3 overlapMin = Vector3.Max(aBounds.min, bBounds.min);
			Vector3 overlapMax = Vector3.Min(aBounds.max, bBounds.max);
			Vector3 depth = overlapMax - overlapMin;
			if (away.sqrMagnitude > 1e-10f)
			{
				normal = away.normalized;
				separation = -Mathf.Max(0f, Mathf.Min(depth.x, Mathf.Min(depth.y, depth.z)));
			}
			else
			{
				int axis = depth.x <= depth.y && depth.x <= depth.z ? 0 : (depth.y <= depth.z ? 1 : 2);
				normal = Vector3.zero;
				normal[axis] = smallCenter[axis] >= largeBounds.center[axis] ? 1f : -1f;
				separation = -depth[axis];
				point = (overlapMin + overlapMax) * 0.5f;
			}
			ContactPoint contact = new ContactPoint();
			contact.m_point = point;
			contact.m_normal = aSmaller ? normal : -normal;
			contact.m_thisCollider = a;
			contact.m_otherCollider = b;
			contact.m_separation = separation;
			return contact;
		}

		// The collision as the receiver sees it: relativeVelocity is its velocity less the other's.
		static Collision MakeCollision(Collider self, Collider other, bool withContact, ContactPoint contact)
		{
			Collision collision = new Collision();
			collision.m_collider = other;
			Rigidbody selfBody = self.attachedRigidbody;
			Rigidbody otherBody = other.attachedRigidbody;
			Vector3 selfVelocity = selfBody != null ? selfBody.velocity : Vector3.zero;
			Vector3 otherVelocity = otherBody != null ? otherBody.velocity : Vector3.zero;
			collision.m_relativeVelocity = selfVelocity - otherVelocity;
			if (withContact)
			{
				// Each message carries a single contact point built by MakeContact, whereas Unity
				// can report several contacts for one collision.
				collision.m_contacts = new ContactPoint[] { contact };
				float mass = selfBody != null ? selfBody.mass : 1f;
				// The impulse here is an estimate: the receiver's mass (1 without a body) times
				// its approaching speed along the contact normal, which is zero when the two are
				// not closing. Unity instead reports the impulse its solver applied.
				collision.m_impulse = contact.m_normal * (Mathf.Max(0f, -Vector3.Dot(collision.m_relativeVelocity, contact.m_normal)) * mass);
			}
			return collision;
		}

		static float Volume(Bounds b)
		{
			Vector3 size = b.size;
			return size.x * size.y * size.z;
		}
	}
}
