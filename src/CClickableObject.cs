using UnityEngine;

/// <summary>
/// The scene object of an item lying in the zone, which the player can tap and pick up. Its pick
/// collider is named "obj " and the spawn id, on the pick layer 11, and it glows in a colour
/// cycle.
/// </summary>
internal class CClickableObject : C3DEntity
{
	private const int PICK_LAYER = 11;
	/// <summary>
	/// Seconds for one full glow cycle.
	/// </summary>
	private const double COLOUR_CYCLE_TIME = 2.0;

	internal int m_itemSpawnID;
	internal CItemTemplate m_itemTemplate;
	private GameObject m_rootObject;
	private Color m_currentColour;

	internal CClickableObject(GameObject parent, int itemSpawnID, CItemTemplate itemTemplate, Vector3 location)
	{
		m_EntityType = ENTITY_TYPE.ENTITY_3DS_PICKUP;
		m_itemSpawnID = itemSpawnID;
		m_itemTemplate = itemTemplate;
		m_currentColour = Color.white;

		m_rootObject = new GameObject("obj " + itemSpawnID);
		if (parent != null)
		{
			m_rootObject.transform.parent = parent.transform;
		}
		// The scene's axes have x and z negated, as for the characters.
		m_rootObject.transform.position = new Vector3(-location.x, location.y, -location.z);
		m_rootObject.layer = PICK_LAYER;

		BoxCollider collider = m_rootObject.AddComponent<BoxCollider>();
		collider.center = new Vector3(0.0f, 0.25f, 0.0f);
		collider.size = new Vector3(0.5f, 0.5f, 0.5f);
	}

	/// <summary>
	/// Moves the glow along its cycle, from white to gold and back, and colours the object's
	/// renderers with it.
	/// </summary>
	internal void cycleColor(double time)
	{
		float phase = (float)((time % COLOUR_CYCLE_TIME) / COLOUR_CYCLE_TIME);
		float blend = 0.5f - 0.5f * Mathf.Cos(phase * 2.0f * Mathf.PI);
		m_currentColour = Color.Lerp(Color.white, new Color(1.0f, 0.84f, 0.0f, 1.0f), blend);

		if (m_rootObject == null)
		{
			return;
		}
		Renderer[] renderers = m_rootObject.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i].material != null)
			{
				renderers[i].material.color = m_currentColour;
			}
		}
	}

	internal void destroyObjects()
	{
		if (m_rootObject != null)
		{
			Object.Destroy(m_rootObject);
			m_rootObject = null;
		}
		m_selected = false;
	}
}
