// Stand-in for the game engine's rendering settings: holders, nothing is drawn.
namespace UnityEngine
{
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }

	public enum LightmapsMode { Single = 0, Dual = 1, Directional = 2 }

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}

	public class LightmapData
	{
		public Texture2D lightmapNear;
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
		public static LightmapsMode lightmapsMode = LightmapsMode.Single;
	}

	// Static batching only merges meshes for drawing; with nothing drawn the objects stay as they are.
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
