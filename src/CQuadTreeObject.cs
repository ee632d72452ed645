using UnityEngine;

/// <summary>
/// A spawned item as an entry of the quadtree of spawned items.
/// </summary>
internal class CQuadTreeObject
{
	internal CClickableObjectLoc m_spawnedItem;

	internal CQuadTreeObject(CClickableObjectLoc spawnedItem)
	{
		m_spawnedItem = spawnedItem;
	}
}
