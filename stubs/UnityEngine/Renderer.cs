// Stand-in for the game engine's renderers: material holders, nothing is drawn. As in the
// engine, material / materials give this renderer's own copies of the shared materials,
// made on first use.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_shared = new Material[0];
		readonly HashSet<Material> m_own = new HashSet<Material>();

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_shared.Length > 0 ? m_shared[0] : null; }
			set { if (m_shared.Length == 0) m_shared = new Material[1]; m_shared[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_shared.Clone(); }
			set { m_shared = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Material material
		{
			get { return m_shared.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; if (value != null) m_own.Add(value); }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_shared.Length; i++) Own(i);
				return (Material[])m_shared.Clone();
			}
		}

		Material Own(int index)
		{
			Material m = m_shared[index];
			if (m != null && !m_own.Contains(m))
			{
				m = new Material(m);
				m.name = m_shared[index].name + " (Instance)";
				m_shared[index] = m;
				m_own.Add(m);
			}
			return m;
		}

		// the world box of what is drawn: a point at the object where no mesh says more
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// the world box round a box in this object's local space
		internal Bounds WorldBounds(Bounds local)
		{
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			}
			return b;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }

		// the mesh's box
		public Bounds localBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }

		public override Bounds bounds { get { return WorldBounds(localBounds); } }
	}
}
