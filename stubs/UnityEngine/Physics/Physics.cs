// Stand-in for the Unity engine's Physics: gravity and the ray, sweep and overlap queries, tested for real against
// the enabled colliders of active objects (layer masks and trigger rules as the engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool queriesHitTriggers { get; set; } = true;

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			IgnoreCollision(collider1, collider2, true);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			PhysicsWorld.SetIgnored(collider1, collider2, ignore);
		}

		// ---- Raycast ----

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastFirst(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction, out hitInfo);
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastAll(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(CastAll(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction), results);
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
		}

		// ---- SphereCast ----

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastFirst(origin, direction, maxDistance, radius, layerMask, queryTriggerInteraction, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastAll(origin, direction, maxDistance, radius, layerMask, queryTriggerInteraction).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		// ---- BoxCast ----

		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return BoxCast(center, halfExtents, direction, out hit, orientation, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction)
		{
			return BoxCast(center, halfExtents, direction, Quaternion.identity);
		}

		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude < 1e-12f)
			{
				return false;
			}
			Vector3 dir = direction.normalized;
			orientation = Orientation(orientation);
			PhysicsShape start = PhysicsShape.Box(center, orientation, halfExtents);
			// An infinite maxDistance is cut to 10000 units here, unlike Unity, whose box cast
			// reaches without that limit.
			float reach = float.IsInfinity(maxDistance) ? 1e4f : maxDistance;
			Bounds swept = start.GetBounds();
			swept.Encapsulate(PhysicsShape.Box(center + dir * reach, orientation, halfExtents).GetBounds());
			// Unity sweeps the box analytically; here the box moves in steps of its smallest half
			// extent, at least 0.005, and the first overlapping step is narrowed by 24 halvings,
			// so for halfExtents (0.5, 0.2, 1) the steps are 0.2 and the distance is found to
			// about 0.2 / 2^24.
			float step = Mathf.Max(0.005f, Mathf.Min(Mathf.Abs(halfExtents.x), Mathf.Min(Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z))));
			bool found = false;
			float best = float.PositiveInfinity;
			List<PhysicsShape> shapes = new List<PhysicsShape>();
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				if (!c.bounds.Intersects(swept))
				{
					continue;
				}
				shapes.Clear();
				c.BuildShapes(shapes);
				if (OverlapsAny(shapes, start))
				{
					continue;
				}
				// Only the stretch where the moving box's bounds can meet the collider's bounds is walked.
				Bounds grown = c.bounds;
				grown.Expand(start.GetBounds().size);
				float enter, back;
				if (!grown.IntersectRay(new Ray(center, dir), out enter) || !grown.IntersectRay(new Ray(center + dir * reach, -dir), out back))
				{
					continue;
				}
				float limit = Mathf.Min(Mathf.Min(reach, best), reach - back + step);
				float previous = Mathf.Max(0f, enter - step);
				for (float t = previous + step; previous < limit; t += step)
				{
					float at = Mathf.Min(t, limit);
					if (OverlapsAny(shapes, PhysicsShape.Box(center + dir * at, orientation, halfExtents)))
					{
						float lo = previous;
						float hi = at;
						for (int i = 0; i < 24; i++)
						{
							float mid = (lo + hi) * 0.5f;
							if (OverlapsAny(shapes, PhysicsShape.Box(center + dir * mid, orientation, halfExtents)))
							{
								hi = mid;
							}
							else
							{
								lo = mid;
							}
						}
						if (hi < best)
						{
							best = hi;
							found = true;
							Vector3 boxCenter = center + dir * hi;
							Vector3 point = ClosestOf(shapes, boxCenter);
							Vector3 away = boxCenter - point;
							hitInfo = new RaycastHit();
							hitInfo.m_collider = c;
							hitInfo.distance = hi;
							hitInfo.point = point;
							hitInfo.normal = away.sqrMagnitude > 1e-10f ? away.normalized : -dir;
							hitInfo.triangleIndex = -1;
						}
						break;
					}
					previous = at;
				}
			}
			return found;
		}

		// ---- overlaps ----

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return OverlapSphereList(position, radius, layerMask, queryTriggerInteraction, false).ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> found = OverlapSphereList(position, radius, layerMask, queryTriggerInteraction, false);
			int count = Math.Min(found.Count, results.Length);
			for (int i = 0; i < count; i++)
			{
				results[i] = found[i];
			}
			return count;
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return OverlapBoxList(center, halfExtents, orientation, layerMask, queryTriggerInteraction, false).ToArray();
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return OverlapBoxList(center, halfExtents, orientation, layerMask, queryTriggerInteraction, true).Count > 0;
		}

		// ---- the work ----

		static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
		{
			bool hitTriggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in PhysicsWorld.LiveColliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				if (c.isTrigger && !hitTriggers)
				{
					continue;
				}
				yield return c;
			}
		}

		static Quaternion Orientation(Quaternion q)
		{
			// A default(Quaternion) argument stands for the identity, as the engine's default parameter.
			return q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q;
		}

		static bool OverlapsAny(List<PhysicsShape> shapes, PhysicsShape box)
		{
			foreach (PhysicsShape shape in shapes)
			{
				if (shape.OverlapsBox(box))
				{
					return true;
				}
			}
			return false;
		}

		internal static Vector3 ClosestOf(List<PhysicsShape> shapes, Vector3 position)
		{
			Vector3 best = position;
			float bestDistance = float.PositiveInfinity;
			foreach (PhysicsShape shape in shapes)
			{
				Vector3 p = shape.ClosestPoint(position);
				float d = (p - position).sqrMagnitude;
				if (d < bestDistance)
				{
					bestDistance = d;
					best = p;
				}
			}
			return best;
		}

		static List<Collider> OverlapSphereList(Vector3 position, float radius, int layerMask, QueryTriggerInteraction query, bool firstOnly)
		{
			Bounds area = new Bounds(position, Vector3.one * (radius * 2f));
			return OverlapList(area, shape => shape.OverlapsSphere(position, radius), layerMask, query, firstOnly);
		}

		static List<Collider> OverlapBoxList(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction query, bool firstOnly)
		{
			PhysicsShape box = PhysicsShape.Box(center, Orientation(orientation), halfExtents);
			Bounds area = box.GetBounds();
			return OverlapList(area, shape => shape.GetBounds().Intersects(area) && shape.OverlapsBox(box), layerMask, query, firstOnly);
		}

		// The colliders within the area that have a shape the test accepts.
		static List<Collider> OverlapList(Bounds area, Func<PhysicsShape, bool> overlaps, int layerMask, QueryTriggerInteraction query, bool firstOnly)
		{
			List<Collider> found = new List<Collider>();
			List<PhysicsShape> shapes = new List<PhysicsShape>();
			foreach (Collider c in Candidates(layerMask, query))
			{
				if (!c.bounds.Intersects(area))
				{
					continue;
				}
				shapes.Clear();
				c.BuildShapes(shapes);
				foreach (PhysicsShape shape in shapes)
				{
					if (overlaps(shape))
					{
						found.Add(c);
						break;
					}
				}
				if (firstOnly && found.Count > 0)
				{
					break;
				}
			}
			return found;
		}

		static bool CastFirst(Vector3 origin, Vector3 direction, float maxDistance, float radius, int layerMask, QueryTriggerInteraction query, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in CastAll(origin, direction, maxDistance, radius, layerMask, query, true))
			{
				if (!found || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		// One hit per collider, nearest first. A sphere that starts inside a collider gives a hit at distance 0
		// (skipped when only the first real hit is wanted, as the engine's SphereCast).
		static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, float radius, int layerMask, QueryTriggerInteraction query, bool skipStartInside = false)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
			{
				return hits;
			}
			Vector3 dir = direction.normalized;
			Ray ray = new Ray(origin, dir);
			foreach (Collider c in Candidates(layerMask, query))
			{
				Bounds b = c.bounds;
				if (radius > 0f)
				{
					b.Expand(radius * 2f);
				}
				float entry;
				if (!b.IntersectRay(ray, out entry) || entry > maxDistance)
				{
					continue;
				}
				RaycastHit hit;
				bool startsInside;
				if (CastCollider(c, origin, dir, maxDistance, radius, out hit, out startsInside))
				{
					hits.Add(hit);
				}
				else if (startsInside && !skipStartInside)
				{
					hit = new RaycastHit();
					hit.m_collider = c;
					hit.distance = 0f;
					hit.point = Vector3.zero;
					hit.normal = -dir;
					hit.triangleIndex = -1;
					hits.Add(hit);
				}
			}
			// Hits come sorted nearest first here, while Unity gives RaycastAll, SphereCastAll and
			// RaycastNonAlloc results in no guaranteed order.
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		// Ray (radius 0) or sphere sweep against one collider.
		internal static bool CastCollider(Collider c, Vector3 origin, Vector3 dir, float maxDistance, float radius, out RaycastHit hitInfo, out bool startsInside)
		{
			hitInfo = new RaycastHit();
			startsInside = false;
			if (dir.sqrMagnitude < 1e-12f)
			{
				return false;
			}
			dir = dir.normalized;
			List<PhysicsShape> shapes = new List<PhysicsShape>();
			c.BuildShapes(shapes);
			if (radius > 0f)
			{
				foreach (PhysicsShape shape in shapes)
				{
					if (shape.Distance(origin) <= radius)
					{
						startsInside = true;
						return false;
					}
				}
			}
			bool isMesh = c is MeshCollider && !((MeshCollider)c).convex;
			bool found = false;
			for (int i = 0; i < shapes.Count; i++)
			{
				float distance;
				Vector3 point, normal;
				if (shapes[i].Sweep(origin, dir, maxDistance, radius, out distance, out point, out normal) && (!found || distance < hitInfo.distance))
				{
					found = true;
					hitInfo = new RaycastHit();
					hitInfo.m_collider = c;
					hitInfo.distance = distance;
					hitInfo.point = point;
					hitInfo.normal = normal;
					hitInfo.triangleIndex = isMesh ? i : -1;
					hitInfo.barycentricCoordinate = isMesh ? shapes[i].Barycentric(point) : Vector3.zero;
				}
			}
			return found;
		}

		static int Fill(List<RaycastHit> hits, RaycastHit[] results)
		{
			int count = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < count; i++)
			{
				results[i] = hits[i];
			}
			return count;
		}
	}
}
