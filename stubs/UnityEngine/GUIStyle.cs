// Stand-in for the game engine's GUIStyle (immediate-mode GUI look): a holder, nothing is drawn.
namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize { get; set; }
	}
}
