using UnityEngine;

/// <summary>
/// One zone point: a trigger volume in the zone that leads to another zone, with the level and
/// the quest that the player needs to pass. Its scene object carries the trigger collider and a
/// ZonePointCollisionHandler.
/// </summary>
internal class CZonePointObject
{
	internal int m_zonePointObject_id;
	internal ZONEPOINT_OBJECT_TYPES m_type;
	internal int m_destinationZone;
	internal int m_min_level;
	/// <summary>
	/// The quest that must be completed first; -1 when none.
	/// </summary>
	internal int m_quest_completed;
	internal GameObject m_gameObject;

	/// <param name="position">The centre, in the game's coordinates.</param>
	/// <param name="size">For a box, its size; for a cylinder, the radius, the height and an
	/// unused value. A cylinder's trigger is the box around it.</param>
	internal CZonePointObject(int id, ZONEPOINT_OBJECT_TYPES type, Vector3 position, Vector3 size, int destinationZone, int minLevel, int questCompleted, GameObject parent)
	{
		m_zonePointObject_id = id;
		m_type = type;
		m_destinationZone = destinationZone;
		m_min_level = minLevel;
		m_quest_completed = questCompleted;

		m_gameObject = new GameObject("ZonePoint " + id);
		if (parent != null)
		{
			m_gameObject.transform.parent = parent.transform;
		}
		// The scene's axes have x and z negated, as for the characters.
		m_gameObject.transform.position = new Vector3(-position.x, position.y, -position.z);

		BoxCollider trigger = m_gameObject.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		if (type == ZONEPOINT_OBJECT_TYPES.ZONEPOINT_OBJECT_AACYLINDER)
		{
			trigger.size = new Vector3(size.x * 2.0f, size.y, size.x * 2.0f);
		}
		else
		{
			trigger.size = size;
		}
		m_gameObject.AddComponent<ZonePointCollisionHandler>();
	}

	internal void DestroyObject()
	{
		if (m_gameObject != null)
		{
			Object.Destroy(m_gameObject);
			m_gameObject = null;
		}
	}
}
