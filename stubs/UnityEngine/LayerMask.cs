// Stand-in for the game engine's LayerMask: a bit per layer, interchangeable with int.
namespace UnityEngine
{
	public struct LayerMask
	{
		int m_mask;

		public static implicit operator int(LayerMask mask) { return mask.m_mask; }
		public static implicit operator LayerMask(int mask) { LayerMask m = new LayerMask(); m.m_mask = mask; return m; }
	}
}
