// Stand-in helper for the Unity engine's physics: world-space box, capsule (sphere) and triangle shapes with real
// closest-point, ray, sweep and overlap maths used by the colliders and the Physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal enum ShapeKind
	{
		Box,
		Capsule,
		Triangle
	}

	internal sealed class PhysicsShape
	{
		const float Epsilon = 1e-6f;

		public ShapeKind kind;
		// Box: center, unit axes and half extents.
		public Vector3 center;
		public Vector3 axisX, axisY, axisZ;
		public Vector3 half;
		// Capsule: segment a-b and radius (a sphere when a == b). Triangle: a, b, c.
		public Vector3 a, b, c;
		public float radius;

		public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			PhysicsShape shape = new PhysicsShape();
			shape.kind = ShapeKind.Box;
			shape.center = center;
			shape.axisX = rotation * Vector3.right;
			shape.axisY = rotation * Vector3.up;
			shape.axisZ = rotation * Vector3.forward;
			shape.half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
			return shape;
		}

		public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
		{
			PhysicsShape shape = new PhysicsShape();
			shape.kind = ShapeKind.Capsule;
			shape.a = a;
			shape.b = b;
			shape.radius = Mathf.Abs(radius);
			shape.center = (a + b) * 0.5f;
			return shape;
		}

		public static PhysicsShape Triangle(Vector3 a, Vector3 b, Vector3 c)
		{
			PhysicsShape shape = new PhysicsShape();
			shape.kind = ShapeKind.Triangle;
			shape.a = a;
			shape.b = b;
			shape.c = c;
			shape.center = (a + b + c) / 3f;
			return shape;
		}

		Vector3 Axis(int i)
		{
			return i == 0 ? axisX : (i == 1 ? axisY : axisZ);
		}

		public Vector3 FrontNormal
		{
			get { return Vector3.Cross(b - a, c - a).normalized; }
		}

		public Bounds GetBounds()
		{
			switch (kind)
			{
				case ShapeKind.Box:
					Vector3 ext = new Vector3(
						half.x * Mathf.Abs(axisX.x) + half.y * Mathf.Abs(axisY.x) + half.z * Mathf.Abs(axisZ.x),
						half.x * Mathf.Abs(axisX.y) + half.y * Mathf.Abs(axisY.y) + half.z * Mathf.Abs(axisZ.y),
						half.x * Mathf.Abs(axisX.z) + half.y * Mathf.Abs(axisY.z) + half.z * Mathf.Abs(axisZ.z));
					return new Bounds(center, ext * 2f);
				case ShapeKind.Capsule:
					Bounds capsule = new Bounds(a, Vector3.zero);
					capsule.Encapsulate(b);
					capsule.Expand(radius * 2f);
					return capsule;
				default:
					Bounds tri = new Bounds(a, Vector3.zero);
					tri.Encapsulate(b);
					tri.Encapsulate(c);
					return tri;
			}
		}

		// ---- closest points ----

		public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float len = Vector3.Dot(ab, ab);
			if (len < Epsilon)
			{
				return a;
			}
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
			return a + ab * t;
		}

		Vector3 ClosestOnBox(Vector3 p)
		{
			Vector3 d = p - center;
			Vector3 result = center;
			for (int i = 0; i < 3; i++)
			{
				Vector3 axis = Axis(i);
				float dist = Mathf.Clamp(Vector3.Dot(d, axis), -half[i], half[i]);
				result += axis * dist;
			}
			return result;
		}

		static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a;
			Vector3 ac = c - a;
			Vector3 ap = p - a;
			float d1 = Vector3.Dot(ab, ap);
			float d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
			{
				return a;
			}
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp);
			float d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
			{
				return b;
			}
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				return a + ab * (d1 / (d1 - d3));
			}
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp);
			float d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
			{
				return c;
			}
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				return a + ac * (d2 / (d2 - d6));
			}
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
			{
				return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			}
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}

		// Closest point of the shape's core (the segment for a capsule).
		public Vector3 ClosestOnCore(Vector3 p)
		{
			switch (kind)
			{
				case ShapeKind.Box:
					return ClosestOnBox(p);
				case ShapeKind.Capsule:
					return ClosestOnSegment(p, a, b);
				default:
					return ClosestOnTriangle(p, a, b, c);
			}
		}

		// Closest point of the shape (p itself when inside a solid shape).
		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 core = ClosestOnCore(p);
			if (kind != ShapeKind.Capsule)
			{
				return core;
			}
			Vector3 d = p - core;
			float len = d.magnitude;
			if (len <= radius)
			{
				return p;
			}
			return core + d * (radius / len);
		}

		// Distance from p to the shape (0 inside).
		public float Distance(Vector3 p)
		{
			float d = (p - ClosestOnCore(p)).magnitude;
			if (kind == ShapeKind.Capsule)
			{
				d -= radius;
			}
			return Mathf.Max(0f, d);
		}

		// ---- rays and sphere sweeps ----

		// First hit of a sphere of radius sweep moving from origin along dir (unit). The caller handles a start
		// inside the shape (no hit is reported here for it).
		public bool Sweep(Vector3 origin, Vector3 dir, float maxDistance, float sweep, out float distance, out Vector3 point, out Vector3 normal)
		{
			distance = 0f;
			point = Vector3.zero;
			normal = Vector3.zero;
			float t = float.PositiveInfinity;
			Vector3 faceNormal = Vector3.zero;
			switch (kind)
			{
				case ShapeKind.Capsule:
					t = RayCapsule(origin, dir, a, b, radius + sweep);
					break;
				case ShapeKind.Box:
					if (sweep <= 0f)
					{
						t = RayBox(origin, dir, center, half, out faceNormal);
					}
					else
					{
						t = SweepBox(origin, dir, sweep);
					}
					break;
				case ShapeKind.Triangle:
					Vector3 n = FrontNormal;
					if (Vector3.Dot(dir, n) >= 0f || n == Vector3.zero)
					{
						return false;
					}
					Vector3 offset = n * sweep;
					t = RayTriangle(origin, dir, a + offset, b + offset, c + offset);
					if (sweep > 0f)
					{
						t = Mathf.Min(t, RayCapsule(origin, dir, a, b, sweep));
						t = Mathf.Min(t, RayCapsule(origin, dir, b, c, sweep));
						t = Mathf.Min(t, RayCapsule(origin, dir, c, a, sweep));
					}
					faceNormal = n;
					break;
			}
			if (float.IsInfinity(t) || float.IsNaN(t) || t < 0f || t > maxDistance)
			{
				return false;
			}
			distance = t;
			Vector3 at = origin + dir * t;
			Vector3 core = ClosestOnCore(at);
			Vector3 away = at - core;
			if (away.sqrMagnitude > Epsilon * Epsilon)
			{
				normal = away.normalized;
			}
			else
			{
				normal = faceNormal != Vector3.zero ? faceNormal : -dir;
			}
			point = kind == ShapeKind.Capsule ? core + normal * radius : core;
			if (sweep <= 0f)
			{
				point = at;
			}
			return true;
		}

		// Ray against a box given by this shape's axes; answers +inf when missed or started inside.
		float RayBox(Vector3 origin, Vector3 dir, Vector3 boxCenter, Vector3 boxHalf, out Vector3 faceNormal)
		{
			faceNormal = Vector3.zero;
			Vector3 d = origin - boxCenter;
			float tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				Vector3 axis = Axis(i);
				float o = Vector3.Dot(d, axis);
				float v = Vector3.Dot(dir, axis);
				float h = boxHalf[i];
				if (Mathf.Abs(v) < Epsilon)
				{
					if (o < -h || o > h)
					{
						return float.PositiveInfinity;
					}
					continue;
				}
				float t1 = (-h - o) / v;
				float t2 = (h - o) / v;
				float sign = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					sign = 1f;
				}
				if (t1 > tEnter)
				{
					tEnter = t1;
					faceNormal = axis * sign;
				}
				tExit = Mathf.Min(tExit, t2);
				if (tEnter > tExit)
				{
					return float.PositiveInfinity;
				}
			}
			if (tEnter < 0f)
			{
				return float.PositiveInfinity;
			}
			return tEnter;
		}

		// Sphere sweep against a box: the box grown by a sphere is three grown boxes plus twelve edge capsules.
		float SweepBox(Vector3 origin, Vector3 dir, float sweep)
		{
			float best = float.PositiveInfinity;
			Vector3 unused;
			for (int i = 0; i < 3; i++)
			{
				Vector3 grown = half;
				grown[i] += sweep;
				best = Mathf.Min(best, RayBox(origin, dir, center, grown, out unused));
			}
			for (int i = 0; i < 3; i++)
			{
				int j = (i + 1) % 3;
				int k = (i + 2) % 3;
				for (int sj = -1; sj <= 1; sj += 2)
				{
					for (int sk = -1; sk <= 1; sk += 2)
					{
						Vector3 mid = center + Axis(j) * (half[j] * sj) + Axis(k) * (half[k] * sk);
						Vector3 along = Axis(i) * half[i];
						best = Mathf.Min(best, RayCapsule(origin, dir, mid - along, mid + along, sweep));
					}
				}
			}
			return best;
		}

		static float RaySphere(Vector3 origin, Vector3 dir, Vector3 centre, float r)
		{
			Vector3 oc = origin - centre;
			float bb = Vector3.Dot(oc, dir);
			float cc = Vector3.Dot(oc, oc) - r * r;
			float h = bb * bb - cc;
			if (h < 0f)
			{
				return float.PositiveInfinity;
			}
			float t = -bb - Mathf.Sqrt(h);
			return t >= 0f ? t : float.PositiveInfinity;
		}

		// Ray against a capsule; +inf when missed or started inside.
		static float RayCapsule(Vector3 origin, Vector3 dir, Vector3 pa, Vector3 pb, float r)
		{
			if ((origin - ClosestOnSegment(origin, pa, pb)).sqrMagnitude < r * r)
			{
				return float.PositiveInfinity;
			}
			float best = Mathf.Min(RaySphere(origin, dir, pa, r), RaySphere(origin, dir, pb, r));
			Vector3 ba = pb - pa;
			float baba = Vector3.Dot(ba, ba);
			if (baba < Epsilon)
			{
				return best;
			}
			Vector3 oa = origin - pa;
			float bard = Vector3.Dot(ba, dir);
			float baoa = Vector3.Dot(ba, oa);
			float rdoa = Vector3.Dot(dir, oa);
			float oaoa = Vector3.Dot(oa, oa);
			float qa = baba - bard * bard;
			if (qa > Epsilon)
			{
				float qb = baba * rdoa - baoa * bard;
				float qc = baba * oaoa - baoa * baoa - r * r * baba;
				float h = qb * qb - qa * qc;
				if (h >= 0f)
				{
					float t = (-qb - Mathf.Sqrt(h)) / qa;
					float y = baoa + t * bard;
					if (t >= 0f && y > 0f && y < baba)
					{
						best = Mathf.Min(best, t);
					}
				}
			}
			return best;
		}

		// Two-sided ray/triangle test (the caller culls back faces).
		static float RayTriangle(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 p = Vector3.Cross(dir, e2);
			float det = Vector3.Dot(e1, p);
			if (Mathf.Abs(det) < 1e-9f)
			{
				return float.PositiveInfinity;
			}
			float inv = 1f / det;
			Vector3 s = origin - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f)
			{
				return float.PositiveInfinity;
			}
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(dir, q) * inv;
			if (v < 0f || u + v > 1f)
			{
				return float.PositiveInfinity;
			}
			float t = Vector3.Dot(e2, q) * inv;
			return t >= 0f ? t : float.PositiveInfinity;
		}

		// Barycentric coordinate of a point of this triangle.
		public Vector3 Barycentric(Vector3 p)
		{
			Vector3 v0 = b - a;
			Vector3 v1 = c - a;
			Vector3 v2 = p - a;
			float d00 = Vector3.Dot(v0, v0);
			float d01 = Vector3.Dot(v0, v1);
			float d11 = Vector3.Dot(v1, v1);
			float d20 = Vector3.Dot(v2, v0);
			float d21 = Vector3.Dot(v2, v1);
			float denom = d00 * d11 - d01 * d01;
			if (Mathf.Abs(denom) < 1e-12f)
			{
				return new Vector3(1f, 0f, 0f);
			}
			float v = (d11 * d20 - d01 * d21) / denom;
			float w = (d00 * d21 - d01 * d20) / denom;
			return new Vector3(1f - v - w, v, w);
		}

		// ---- overlaps ----

		public bool OverlapsSphere(Vector3 position, float r)
		{
			return Distance(position) <= r;
		}

		// Overlap with a solid box (query shape of kind Box).
		public bool OverlapsBox(PhysicsShape box)
		{
			switch (kind)
			{
				case ShapeKind.Capsule:
					return SegmentBoxDistance(a, b, box) <= radius;
				case ShapeKind.Box:
					List<Vector3> axes = new List<Vector3>(15);
					for (int i = 0; i < 3; i++)
					{
						axes.Add(Axis(i));
						axes.Add(box.Axis(i));
						for (int j = 0; j < 3; j++)
						{
							axes.Add(Vector3.Cross(Axis(i), box.Axis(j)));
						}
					}
					return SeparatingAxesFail(axes, box);
				default:
					List<Vector3> triAxes = new List<Vector3>(13);
					Vector3[] edges = { b - a, c - b, a - c };
					triAxes.Add(Vector3.Cross(edges[0], edges[1]));
					for (int i = 0; i < 3; i++)
					{
						triAxes.Add(box.Axis(i));
						for (int j = 0; j < 3; j++)
						{
							triAxes.Add(Vector3.Cross(box.Axis(i), edges[j]));
						}
					}
					return SeparatingAxesFail(triAxes, box);
			}
		}

		// True when no axis separates this shape (box or triangle) from the box.
		bool SeparatingAxesFail(List<Vector3> axes, PhysicsShape box)
		{
			foreach (Vector3 raw in axes)
			{
				if (raw.sqrMagnitude < 1e-10f)
				{
					continue;
				}
				Vector3 axis = raw.normalized;
				float minA, maxA, minB, maxB;
				Project(axis, out minA, out maxA);
				box.Project(axis, out minB, out maxB);
				if (maxA < minB || maxB < minA)
				{
					return false;
				}
			}
			return true;
		}

		void Project(Vector3 axis, out float min, out float max)
		{
			if (kind == ShapeKind.Box)
			{
				float mid = Vector3.Dot(center, axis);
				float r = half.x * Mathf.Abs(Vector3.Dot(axisX, axis)) + half.y * Mathf.Abs(Vector3.Dot(axisY, axis)) + half.z * Mathf.Abs(Vector3.Dot(axisZ, axis));
				min = mid - r;
				max = mid + r;
				return;
			}
			float pa = Vector3.Dot(a, axis);
			float pb = Vector3.Dot(b, axis);
			float pc = Vector3.Dot(c, axis);
			min = Mathf.Min(pa, Mathf.Min(pb, pc));
			max = Mathf.Max(pa, Mathf.Max(pb, pc));
		}

		// Distance between a segment and a box: convex along the segment, so a ternary search finds it.
		static float SegmentBoxDistance(Vector3 p0, Vector3 p1, PhysicsShape box)
		{
			float lo = 0f;
			float hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				if (box.Distance(Vector3.Lerp(p0, p1, m1)) <= box.Distance(Vector3.Lerp(p0, p1, m2)))
				{
					hi = m2;
				}
				else
				{
					lo = m1;
				}
			}
			return box.Distance(Vector3.Lerp(p0, p1, (lo + hi) * 0.5f));
		}
	}
}
