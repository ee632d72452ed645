// Stand-in for the game engine's colliders: Physics tests rays and CharacterController moves
// against the active ones. A collider is a box in its object's local space (BoxCollider:
// center and size; CharacterController: the box round its capsule).
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get; set; }

		internal abstract Vector3 LocalCenter { get; }
		internal abstract Vector3 LocalExtents { get; }

		// the world-aligned box round the collider's box as its transform places it
		internal Bounds bounds
		{
			get
			{
				Vector3 c = LocalCenter, e = LocalExtents;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					b.Encapsulate(transform.TransformPoint(c + corner));
				}
				return b;
			}
		}

		// the ray tested against the box in the collider's local space; the distance along a
		// normalized world ray is the same parameter there
		internal bool Raycast(Ray ray, out float distance)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = LocalCenter - LocalExtents, hi = LocalCenter + LocalExtents;
			float tmin = 0f, tmax = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			distance = tmin;
			return true;
		}

		// the enabled colliders of the scene's active objects
		internal static List<Collider> Active()
		{
			List<Collider> result = new List<Collider>();
			foreach (Object o in FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c.m_enabled) result.Add(c);
			}
			return result;
		}
	}
}
