// Stand-in for the game engine's Physics: rays against the active colliders' boxes, nearest
// first, within the layer mask and the distance.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		static readonly List<KeyValuePair<Collider, Collider>> s_ignored = new List<KeyValuePair<Collider, Collider>>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Collider.Active())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float d;
				// This stub fills only the hit's collider and distance. Unity's RaycastHit also
				// carries the point, the normal and other hit data.
				if (c.Raycast(ray, out d) && d <= distance && (!found || d < hitInfo.distance))
				{
					found = true;
					hitInfo.m_collider = c;
					hitInfo.distance = d;
				}
			}
			return found;
		}

		public static void IgnoreCollision(Collider a, Collider b)
		{
			lock (s_ignored)
			{
				if (!IsIgnored(a, b)) s_ignored.Add(new KeyValuePair<Collider, Collider>(a, b));
			}
		}

		internal static bool IsIgnored(Collider a, Collider b)
		{
			lock (s_ignored)
			{
				s_ignored.RemoveAll(p => p.Key == null || p.Value == null);
				foreach (KeyValuePair<Collider, Collider> p in s_ignored)
				{
					if ((ReferenceEquals(p.Key, a) && ReferenceEquals(p.Value, b)) || (ReferenceEquals(p.Key, b) && ReferenceEquals(p.Value, a))) return true;
				}
				return false;
			}
		}
	}
}
