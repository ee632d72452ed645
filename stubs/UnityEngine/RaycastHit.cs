// Stand-in for the game engine's RaycastHit: what Physics.Raycast found.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_collider;

		public float distance { get; internal set; }
		public Collider collider { get { return m_collider; } }
	}
}
