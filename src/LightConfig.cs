using UnityEngine;

/// <summary>
/// A key light of the zone with its distance from the player, for picking the nearest lights.
/// </summary>
class LightConfig
{
	internal GameObject m_lightObject;
	internal Light m_light;
	internal float m_distance;

	internal LightConfig(GameObject lightObject)
	{
		m_lightObject = lightObject;
		m_light = lightObject.light;
		m_distance = 0.0f;
	}

	internal void setDistance(Vector3 position)
	{
		m_distance = Vector3.Distance(m_lightObject.transform.position, position);
	}
}
