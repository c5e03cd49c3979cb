// Stand-in for the Unity engine's BoxCollider: a box (center, size) in the object's space.
using System.Collections.Generic;

namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public BoxCollider()
		{
			// Like the engine, a box added to an object with a mesh fits the mesh.
			if ((object)gameObject == null)
			{
				return;
			}
			MeshFilter filter = gameObject.GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			if (mesh != null && mesh.vertexCount > 0)
			{
				center = mesh.bounds.center;
				size = mesh.bounds.size;
			}
		}

		public Vector3 center { get; set; } = Vector3.zero;

		public Vector3 size { get; set; } = Vector3.one;

		internal override void BuildShapes(List<PhysicsShape> shapes)
		{
			Transform t = transform;
			if ((object)t == null)
			{
				return;
			}
			Vector3 half = AbsVector(Vector3.Scale(size * 0.5f, t.lossyScale));
			shapes.Add(PhysicsShape.Box(t.TransformPoint(center), t.rotation, half));
		}
	}
}
