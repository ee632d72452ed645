// Stand-in for the game engine's ParticleSystem: a property holder, nothing is emitted.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
	}
}
