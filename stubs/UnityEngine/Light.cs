// Stand-in for the game engine's Light: a property holder, nothing is lit.
namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
	}
}
