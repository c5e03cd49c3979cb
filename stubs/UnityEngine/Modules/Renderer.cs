// Stand-in for the engine's Renderer: keeps its materials and settings; draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		static Material s_defaultMaterial;

		bool m_enabled = true;
		// A new renderer shows the engine's shared default material, as primitives do.
		Material[] m_materials = new Material[] { DefaultMaterial };

		static Material DefaultMaterial
		{
			get
			{
				if (s_defaultMaterial == null)
				{
					s_defaultMaterial = new Material(Shader.Find("Standard"));
					s_defaultMaterial.name = "Default-Material";
				}
				return s_defaultMaterial;
			}
		}

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isVisible
		{
			// In this stub isVisible is true whenever the renderer is enabled and its object is
			// active in the hierarchy, while Unity reports it only when some camera can see the
			// renderer.
			get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
		}
		public int sortingOrder { get; set; }
		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if (m_materials.Length == 0)
				{
					m_materials = new Material[1];
				}
				m_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// As the engine: the first read makes this renderer's own copy of the shared material.
		public Material material
		{
			get
			{
				if (m_materials.Length == 0)
				{
					return null;
				}
				m_materials[0] = Instanced(m_materials[0]);
				return m_materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; i++)
				{
					m_materials[i] = Instanced(m_materials[i]);
				}
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Instanced(Material shared)
		{
			if (shared == null || shared.instanceOwner == this)
			{
				return shared;
			}
			Material copy = new Material(shared);
			copy.name = shared.name + " (Instance)";
			copy.instanceOwner = this;
			return copy;
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetBoundsMesh();
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Bounds local = mesh.bounds;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		internal virtual Mesh GetBoundsMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}
	}
}
