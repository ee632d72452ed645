// Stand-in for the game engine's Mesh: only its bounding box is kept; nothing is drawn.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}
}
