// Stand-in for the Unity engine's SphereCollider: a sphere (center, radius) in the object's space.
using System.Collections.Generic;

namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public float radius { get; set; } = 0.5f;

		internal override void BuildShapes(List<PhysicsShape> shapes)
		{
			Transform t = transform;
			if ((object)t == null)
			{
				return;
			}
			Vector3 scale = AbsVector(t.lossyScale);
			float r = radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
			Vector3 world = t.TransformPoint(center);
			shapes.Add(PhysicsShape.Capsule(world, world, r));
		}
	}
}
