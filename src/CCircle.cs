using UnityEngine;

/// <summary>
/// A circle on the ground plane, which the quadtrees use to bound their nodes and objects.
/// </summary>
internal class CCircle
{
	internal Vector2 m_centre;
	internal float m_radius;

	internal CCircle(Vector2 centre, float radius)
	{
		m_centre = centre;
		m_radius = radius;
	}
}
