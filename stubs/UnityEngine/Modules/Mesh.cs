// Stand-in for the engine's Mesh: real vertex/index data, bounds, normals and CombineMeshes; never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		Color[] m_colors = new Color[0];
		List<int[]> m_subMeshes = new List<int[]> { new int[0] };
		Bounds m_bounds;

		// The filter whose .mesh made this copy.
		internal MeshFilter instanceOwner;

		public Mesh()
		{
			name = "";
		}

		public int vertexCount
		{
			get { return m_vertices.Length; }
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_normals.Clone(); }
			set { m_normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_tangents.Clone(); }
			set { m_tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])m_colors.Clone(); }
			set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		// All sub-meshes' indices together.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] sub in m_subMeshes)
				{
					all.AddRange(sub);
				}
				return all.ToArray();
			}
			set
			{
				m_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				RecalculateBounds();
			}
		}

		public Bounds bounds
		{
			get { return m_bounds; }
			set { m_bounds = value; }
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_tangents = new Vector4[0];
			m_uv = new Vector2[0];
			m_uv2 = new Vector2[0];
			m_colors = new Color[0];
			m_subMeshes = new List<int[]> { new int[0] };
			m_bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			for (int i = 1; i < m_vertices.Length; i++)
			{
				min = Vector3.Min(min, m_vertices[i]);
				max = Vector3.Max(max, m_vertices[i]);
			}
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted vertex normals from the triangles.
		public void RecalculateNormals()
		{
			Vector3[] result = new Vector3[m_vertices.Length];
			foreach (int[] sub in m_subMeshes)
			{
				for (int i = 0; i + 2 < sub.Length; i += 3)
				{
					int a = sub[i], b = sub[i + 1], c = sub[i + 2];
					Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
					result[a] += n;
					result[b] += n;
					result[c] += n;
				}
			}
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = result[i].normalized;
			}
			m_normals = result;
		}

		/// <summary>
		/// Unlike Unity, which derives tangents from the mesh's normals and UVs, this stub sets
		/// every vertex's tangent to (1, 0, 0, 1).
		/// </summary>
		public void RecalculateTangents()
		{
			m_tangents = new Vector4[m_vertices.Length];
			for (int i = 0; i < m_tangents.Length; i++)
			{
				m_tangents[i] = new Vector4(1f, 0f, 0f, 1f);
			}
		}

		// Appends the chosen sub-mesh of every instance; one sub-mesh in all, or one per instance.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector2> uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			bool hasNormals = true, hasUv = true, hasUv2 = true, hasColors = true;
			foreach (CombineInstance ci in combine)
			{
				Mesh src = ci.mesh;
				if (src == null)
				{
					continue;
				}
				int offset = verts.Count;
				Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
				int n = src.m_vertices.Length;
				for (int i = 0; i < n; i++)
				{
					verts.Add(m.MultiplyPoint3x4(src.m_vertices[i]));
				}
				hasNormals &= src.m_normals.Length == n;
				hasUv &= src.m_uv.Length == n;
				hasUv2 &= src.m_uv2.Length == n;
				hasColors &= src.m_colors.Length == n;
				if (hasNormals)
				{
					for (int i = 0; i < n; i++)
					{
						norms.Add(m.MultiplyVector(src.m_normals[i]).normalized);
					}
				}
				if (hasUv)
				{
					uvs.AddRange(src.m_uv);
				}
				if (hasUv2)
				{
					uvs2.AddRange(src.m_uv2);
				}
				if (hasColors)
				{
					cols.AddRange(src.m_colors);
				}
				int[] indices = ci.subMeshIndex >= 0 && ci.subMeshIndex < src.m_subMeshes.Count ? src.m_subMeshes[ci.subMeshIndex] : new int[0];
				int[] shifted = new int[indices.Length];
				for (int i = 0; i < indices.Length; i++)
				{
					shifted[i] = indices[i] + offset;
				}
				if (mergeSubMeshes)
				{
					merged.AddRange(shifted);
				}
				else
				{
					subs.Add(shifted);
				}
			}
			// Clear empties the tangents and nothing rebuilds them, so the combined mesh has no
			// tangents. Unity instead carries the sources' tangents over into the combined mesh.
			Clear();
			m_vertices = verts.ToArray();
			m_normals = hasNormals ? norms.ToArray() : new Vector3[0];
			m_uv = hasUv ? uvs.ToArray() : new Vector2[0];
			m_uv2 = hasUv2 ? uvs2.ToArray() : new Vector2[0];
			m_colors = hasColors ? cols.ToArray() : new Color[0];
			if (mergeSubMeshes)
			{
				subs.Add(merged.ToArray());
			}
			m_subMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
			RecalculateBounds();
		}

		internal void CopyFrom(Mesh source)
		{
			m_vertices = (Vector3[])source.m_vertices.Clone();
			m_normals = (Vector3[])source.m_normals.Clone();
			m_tangents = (Vector4[])source.m_tangents.Clone();
			m_uv = (Vector2[])source.m_uv.Clone();
			m_uv2 = (Vector2[])source.m_uv2.Clone();
			m_colors = (Color[])source.m_colors.Clone();
			m_subMeshes = new List<int[]>();
			foreach (int[] sub in source.m_subMeshes)
			{
				m_subMeshes.Add((int[])sub.Clone());
			}
			m_bounds = source.m_bounds;
			name = source.name;
		}
	}
}
