// Stand-in for the game engine's CharacterController. Move sweeps the box round its capsule
// along the motion against the other active, solid colliders (not those it already overlaps,
// nor those of no size such as other characters' zero-size controllers, nor pairs set apart by
// Physics.IgnoreCollision), stops at the first contact and slides along it with what is left;
// isGrounded tells whether the last Move was stopped from below.
using System.Collections.Generic;

namespace UnityEngine
{
	public class CharacterController : Collider
	{
		const float Skin = 0.01f;

		public float radius { get; set; }
		public float height { get; set; }
		public Vector3 center { get; set; }
		public float slopeLimit { get; set; }
		public float stepOffset { get; set; }
		public bool isGrounded { get; private set; }

		public CharacterController() { radius = 0.5f; height = 2f; slopeLimit = 45f; stepOffset = 0.3f; }

		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalExtents { get { return new Vector3(radius, System.Math.Max(height * 0.5f, radius), radius); } }

		public void Move(Vector3 motion)
		{
			isGrounded = false;
			List<Bounds> solids = new List<Bounds>();
			Bounds self = bounds;
			foreach (Collider c in Active())
			{
				if (c == this || c.isTrigger || c.gameObject == gameObject || Physics.IsIgnored(this, c)) continue;
				Bounds b = c.bounds;
				if (!b.Intersects(self) && b.size != Vector3.zero) solids.Add(b);
			}
			Vector3 position = transform.position;
			for (int step = 0; step < 3 && motion.sqrMagnitude > 1e-12f; step++)
			{
				float first = 1f;
				int axis = -1;
				foreach (Bounds b in solids)
				{
					float t;
					int hitAxis;
					if (Sweep(self, motion, b, out t, out hitAxis) && t < first) { first = t; axis = hitAxis; }
				}
				if (axis < 0)
				{
					position += motion;
					break;
				}
				float len = motion.magnitude;
				float travel = System.Math.Max(0f, first * len - Skin);
				Vector3 moved = motion / len * travel;
				position += moved;
				self.center += moved;
				if (axis == 1 && motion.y < 0f) isGrounded = true;
				motion -= moved;
				motion[axis] = 0f;
			}
			transform.position = position;
		}

		// the fraction of motion at which box a first touches box b, and along which axis
		static bool Sweep(Bounds a, Vector3 motion, Bounds b, out float t, out int axis)
		{
			Vector3 lo = b.min - a.extents, hi = b.max + a.extents, o = a.center;
			float tmin = 0f, tmax = 1f;
			t = 0f;
			axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(motion[i]) < 1e-12f)
				{
					if (o[i] <= lo[i] || o[i] >= hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / motion[i], t2 = (hi[i] - o[i]) / motion[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 >= tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			t = tmin;
			return axis >= 0;
		}
	}
}
