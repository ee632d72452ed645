using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The zone points of the current zone, read from the file that the zone's ZONE_POINTS line
/// names. Each line of it is one zone point, comma separated:
///   id, type (0 = cylinder, 1 = box, as ZONEPOINT_OBJECT_TYPES), x, y, z (centre),
///   size x, size y, size z (for a cylinder: radius, height, unused), destination zone,
///   minimum level, quest to have completed (-1 = none)
/// for example "1,1,10,0,25,4,3,4,2,5,-1".
/// </summary>
internal class CZonePointManager
{
	private CGame m_game;
	private List<CZonePointObject> m_zonePointObjects = new List<CZonePointObject>();

	internal CZonePointManager(CGame game)
	{
		m_game = game;
	}

	internal void loadZonePointObjects(string filename)
	{
		TextAsset textAsset = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), filename);
		if (textAsset == null)
		{
			CUtilities.logDebug("failed to load zone points " + filename);
			return;
		}
		// The zone points go under the game's zone objects.
		GameObject parent = null;
		Transform zoneObjects = m_game.transform.Find("Game Objects/Zone Objects");
		if (zoneObjects != null)
		{
			parent = zoneObjects.gameObject;
		}

		using (StringReader reader = new StringReader(textAsset.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				string[] split = line.Split(',');
				int id = int.Parse(split[0]);
				ZONEPOINT_OBJECT_TYPES type = (ZONEPOINT_OBJECT_TYPES)int.Parse(split[1]);
				Vector3 position = new Vector3(float.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[4], System.Globalization.CultureInfo.InvariantCulture));
				Vector3 size = new Vector3(float.Parse(split[5], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[6], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[7], System.Globalization.CultureInfo.InvariantCulture));
				int destinationZone = int.Parse(split[8]);
				int minLevel = int.Parse(split[9]);
				int questCompleted = int.Parse(split[10]);

				m_zonePointObjects.Add(new CZonePointObject(id, type, position, size, destinationZone, minLevel, questCompleted, parent));
			}
		}
	}

	/// <summary>
	/// The zone point whose trigger object this is, or null.
	/// </summary>
	internal CZonePointObject testZonePointObjects(GameObject collisionObject)
	{
		for (int i = 0; i < m_zonePointObjects.Count; i++)
		{
			if (m_zonePointObjects[i].m_gameObject == collisionObject)
			{
				return m_zonePointObjects[i];
			}
		}
		return null;
	}

	internal void DestroyObjects()
	{
		for (int i = 0; i < m_zonePointObjects.Count; i++)
		{
			m_zonePointObjects[i].DestroyObject();
		}
		m_zonePointObjects.Clear();
	}
}
