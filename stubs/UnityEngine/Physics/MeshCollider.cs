// Stand-in for the Unity engine's MeshCollider: the mesh's triangles (a convex one is tested as its bounding box).
using System.Collections.Generic;

namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		public MeshCollider()
		{
			// Like the engine, a mesh collider takes the mesh of the object's filter.
			if ((object)gameObject == null)
			{
				return;
			}
			MeshFilter filter = gameObject.GetComponent<MeshFilter>();
			if (filter != null)
			{
				sharedMesh = filter.sharedMesh;
			}
		}

		public Mesh sharedMesh { get; set; }

		public bool convex { get; set; }

		internal override Bounds ComputeBounds()
		{
			PhysicsShape box = BoundsShape();
			return box != null ? box.GetBounds() : new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
		}

		PhysicsShape BoundsShape()
		{
			Transform t = transform;
			Mesh mesh = sharedMesh;
			if ((object)t == null || mesh == null)
			{
				return null;
			}
			Bounds local = mesh.bounds;
			Vector3 half = AbsVector(Vector3.Scale(local.extents, t.lossyScale));
			return PhysicsShape.Box(t.TransformPoint(local.center), t.rotation, half);
		}

		internal override void BuildShapes(List<PhysicsShape> shapes)
		{
			// Unity tests a convex mesh collider against the mesh's convex hull, which fits
			// tighter than this box wherever the mesh is not itself box-shaped.
			if (convex)
			{
				PhysicsShape box = BoundsShape();
				if (box != null)
				{
					shapes.Add(box);
				}
				return;
			}
			Transform t = transform;
			Mesh mesh = sharedMesh;
			if ((object)t == null || mesh == null)
			{
				return;
			}
			Vector3[] vertices = mesh.vertices;
			int[] triangles = mesh.triangles;
			Matrix4x4 toWorld = t.localToWorldMatrix;
			Vector3[] world = new Vector3[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				world[i] = toWorld.MultiplyPoint3x4(vertices[i]);
			}
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int i0 = triangles[i], i1 = triangles[i + 1], i2 = triangles[i + 2];
				if (i0 < world.Length && i1 < world.Length && i2 < world.Length)
				{
					shapes.Add(PhysicsShape.Triangle(world[i0], world[i1], world[i2]));
				}
			}
		}
	}
}
