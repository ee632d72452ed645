using UnityEngine;

/// <summary>
/// An item lying in the zone, as the server spawned it: its spawn id, its template and where it
/// lies. The clickable scene object is made only while the player is near it.
/// </summary>
internal class CClickableObjectLoc
{
	internal int m_itemSpawnID;
	internal CItemTemplate m_itemTemplate;
	internal Vector3 m_location;
	/// <summary>
	/// The scene object of the item while it is built; null while the player is far away.
	/// </summary>
	internal CClickableObject m_clickableObject;

	internal CClickableObjectLoc(int itemSpawnID, CItemTemplate itemTemplate, Vector3 location)
	{
		m_itemSpawnID = itemSpawnID;
		m_itemTemplate = itemTemplate;
		m_location = location;
		m_clickableObject = null;
	}
}
