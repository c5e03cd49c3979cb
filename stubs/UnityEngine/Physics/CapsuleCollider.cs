// Stand-in for the Unity engine's CapsuleCollider: a capsule (center, radius, height, direction 0/1/2 = X/Y/Z).
using System.Collections.Generic;

namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public int direction { get; set; } = 1;

		internal override void BuildShapes(List<PhysicsShape> shapes)
		{
			Transform t = transform;
			if ((object)t == null)
			{
				return;
			}
			int axis = Mathf.Clamp(direction, 0, 2);
			Vector3 scale = AbsVector(t.lossyScale);
			float radial = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (i != axis)
				{
					radial = Mathf.Max(radial, scale[i]);
				}
			}
			float r = radius * radial;
			float halfHeight = Mathf.Max(height * 0.5f * scale[axis], r);
			Vector3 localAxis = Vector3.zero;
			localAxis[axis] = 1f;
			Vector3 worldAxis = t.rotation * localAxis;
			Vector3 world = t.TransformPoint(center);
			Vector3 offset = worldAxis * (halfHeight - r);
			shapes.Add(PhysicsShape.Capsule(world - offset, world + offset, r));
		}
	}
}
