/*
 * Builds the world map table from a text resource when the manager is constructed. It also looks
 * up maps by zone ID and tracks which map is current. Each CMap keeps its edges, its derived
 * centre and size, and its points. Points are either zone links or named stones. Lookups scan
 * m_maps in file order, so for a duplicated zone ID the first entry wins.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MapLinkOrientation = CSRetroMapLayout.MapLinkOrientation;

	/// <summary>
	/// Tells zone links from named stones; NONE is the constructor default.
	/// </summary>
	public enum POINT_TYPE {
		POINT_NONE = 0,
		POINT_LINK,
		POINT_STONE
	};

    // CMapPoint
public class CMapPoint
{
	// Variables used by CMapPoint.
	
	// Coordinates.
	public float   m_x;
	public float   m_y;
	public float   m_z;

	// Point name.
	public string  m_pointName;
	
	// Type.
	public POINT_TYPE  m_type;

	// Destination zone id;
	public int     m_destinationZoneID;
	public int     m_spawnPointID;
	public int     m_minLevel;
	public bool	     m_freeTravel;
	public MapLinkOrientation m_mappointOrientation;
		
	/// <summary>
	/// The default IDs of -1 and the null name remain on whatever a factory does not set.
	/// </summary>
	public CMapPoint(){
		m_pointName = null;
		m_type = POINT_TYPE.POINT_NONE;
		m_destinationZoneID = -1;
		m_spawnPointID = -1;
		m_minLevel = 1;
		m_freeTravel = false;
		m_mappointOrientation=MapLinkOrientation.TOP;
	}
	
	/// <summary>
	/// Link points keep spawn ID -1 and a null name.
	/// </summary>
	public static CMapPoint CreateLink( float x, float y, float z, int destinationZoneID, int minLevel, MapLinkOrientation mappointOrientation){
		
		CMapPoint linkPoint = new CMapPoint();
		linkPoint.m_x = x;
		linkPoint.m_y = y;
		linkPoint.m_z = z;
		linkPoint.m_destinationZoneID = destinationZoneID;
		linkPoint.m_type = POINT_TYPE.POINT_LINK;
		linkPoint.m_minLevel = minLevel;
		linkPoint.m_mappointOrientation=mappointOrientation;
		return linkPoint;
	}

	/// <summary>
	/// The caller passes the zone the stone belongs to as destinationZoneID.
	/// </summary>
	public static CMapPoint CreateStone( float x, float y, float z, string name, int destinationZoneID, int spawnPointID, bool freeTravel, MapLinkOrientation mappointOrientation){
		CMapPoint stonePoint = new CMapPoint();
		stonePoint.m_x = x;
		stonePoint.m_y = y;
		stonePoint.m_z = z;
		stonePoint.m_pointName = name;
		stonePoint.m_destinationZoneID = destinationZoneID;
		stonePoint.m_spawnPointID = spawnPointID;
		stonePoint.m_type = POINT_TYPE.POINT_STONE;
		stonePoint.m_freeTravel = freeTravel;
		stonePoint.m_mappointOrientation=mappointOrientation;
		return stonePoint;
	}

}	;	

    // CMap
public class CMap
{
	// Variables used by CMap.
	
	// Filename of map.
	public string  m_mapFile;
	
	// There are 4 edges surrounding the map.
	public float   m_top;
	public float   m_left;
	public float   m_right;
	public float   m_bottom;

	/// <summary>
	/// Derived in LoadMaps. For example, left −100, right 300, bottom 0 and top 200 give centre
	/// (100,100), width 400 and height 200.
	/// </summary>
	public Vector2 m_CentrePoint;
	public float   m_Width;
	public float   m_Height;

	public int	   m_zoneID;	
	
	public List <CMapPoint> m_mapPoints = new List<CMapPoint>();

	public CMap(){
		m_mapFile = null;
	}
}

class CMapManager {

	/// <summary>
	/// An index into m_maps, set to −1 after a failed SetCurrentMap.
	/// </summary>
	public int m_currentMap;

	public List <CMap> m_maps = new List <CMap>();

	public CMapManager ()
	{
		m_currentMap = 0;
		LoadMaps (); // Self-loading class
	}
	
	public CMap GetMapFromZoneID(int zoneID)
	{
		for(int i=0;i<m_maps.Count;i++)
		{
			CMap map=m_maps[i];
			if( map.m_zoneID == zoneID)
				return map;
		}
		return null;
	}

	/// <summary>
	/// Sets −1 before searching, so a failed search leaves −1 and LoadMap can detect it.
	/// </summary>
	public void SetCurrentMap(int zoneID)
	{
		m_currentMap = -1;
		for(int i=0;i<m_maps.Count;i++)
		{
			CMap map=m_maps[i];
			if( map.m_zoneID == zoneID)
			{
				m_currentMap = i;
				return;
			}
		}
		CUtilities.logDebug("ERROR: Map " + zoneID + " not found");
	}

	/// <summary>
	/// Needs a valid index; after a failed SetCurrentMap, −1 would throw.
	/// </summary>
	public CMap GetCurrentMap(){
		return m_maps[m_currentMap];
	}
	
	public int GetMapNumfromZoneID(int in_zone)
	{
		for( int i=0 ; i < m_maps.Count ; i++ )
		{
			if( in_zone == m_maps[i].m_zoneID )
			{
				return i;
			}
		}
		return -1;
	}
	
	// Load a new map from file.
	public string LoadMap (int zoneID) {
		// Changes the current map as a side effect, even when null is returned.
		SetCurrentMap(zoneID);
		if (m_currentMap == -1) 
		{
			return null; // No map Found
		}
		return GetCurrentMap().m_mapFile;
	}
	
	/// <summary>
	/// Returns the first match across all maps. Link points keep spawn ID −1 and a null name, so
	/// asking for −1 returns null from the first such link.
	/// </summary>
	public string GetTeleportLocationNameForID(int spawnPointID)
	{
		for(int i=0;i<m_maps.Count;i++)
		{
			CMap map=m_maps[i];
			if(map!=null)
			{
				for(int k=0;k<map.m_mapPoints.Count;k++)
				{
					CMapPoint mappoint=map.m_mapPoints[k];
					if(mappoint!=null && mappoint.m_spawnPointID==spawnPointID)
					{
						return mappoint.m_pointName;
					}
				}
			}
		}	
		return null;
	}

	/// <summary>
	/// Each map is a header line followed by its link lines and then its stone lines. The counts
	/// for those lines come from the header. A file that ends early makes Split run on a null line
	/// and throw.
	/// </summary>
	public void LoadMaps (){
		
		TextAsset mapsListDoc = (TextAsset) CUtilities.loadResourceImmediate (typeof(TextAsset),"TextFiles/map_list.txt");

		
		using( StringReader reader = new StringReader (mapsListDoc.text) ){
			
			while(true){

				//read line
				string line = reader.ReadLine();
				if(line == null)
					break;
				
				// Header fields: zone ID, link count, stone count, map file, then left, right,
				// bottom and top.
				string[] values = line.Split(',');
				CMap newMap = new CMap();
				// Floats are parsed with the invariant culture, so the file's dot decimals read the
				// same on every machine.
				newMap.m_zoneID = int.Parse (values[0]);
				int numLinkPoints = int.Parse (values[1]);
				int numStonePoints = int.Parse (values[2]);
				newMap.m_mapFile = values[3];
				
				//Coordinates
				newMap.m_left = float.Parse(values[4], CultureInfo.InvariantCulture);
				newMap.m_right = float.Parse(values[5], CultureInfo.InvariantCulture);
				newMap.m_bottom = float.Parse(values[6], CultureInfo.InvariantCulture);
				newMap.m_top = float.Parse(values[7], CultureInfo.InvariantCulture);
				
				newMap.m_CentrePoint=new Vector2((newMap.m_left+newMap.m_right)/2,(newMap.m_top+newMap.m_bottom)/2);
				newMap.m_Width = newMap.m_right-newMap.m_left;
				newMap.m_Height = newMap.m_top-newMap.m_bottom;
				
				// Link fields are comma separated: destination zone, minimum level, x, y, z, and
				// orientation as the seventh field.
				for(int i = 0; i < numLinkPoints; i++){
					//read line
					line = reader.ReadLine();
					values = line.Split(',');
					int destination_zoneID = int.Parse (values[0]);
					int minLevel = int.Parse (values[1]);
					float point_x = float.Parse (values[2], CultureInfo.InvariantCulture);
					float point_y = float.Parse (values[3], CultureInfo.InvariantCulture);
					float point_z = float.Parse (values[4], CultureInfo.InvariantCulture);
					MapLinkOrientation mappointOrientation;
					mappointOrientation=(MapLinkOrientation)(int.Parse (values[6]));
					
					
				
					CMapPoint linkPoint = CMapPoint.CreateLink (point_x,point_y, point_z, destination_zoneID,minLevel,mappointOrientation);
					newMap.m_mapPoints.Add (linkPoint);
				}

				// Stone lines are split on semicolons, so a stone name may contain commas. Fields:
				// spawn point ID, name, x, y, z, free travel flag and orientation.
				for(int i = 0; i < numStonePoints; i++){
					//read line
					line = reader.ReadLine();
					values = line.Split(';');
					int destination_spawnPointID = int.Parse (values[0]);
					string stoneName = values[1];
					float stone_x = float.Parse (values[2], CultureInfo.InvariantCulture);
					float stone_y = float.Parse (values[3], CultureInfo.InvariantCulture);
					float stone_z = float.Parse (values[4], CultureInfo.InvariantCulture);
					// Only the exact text "1" means free travel.
					bool freeTravel = (values [5] == "1");
					MapLinkOrientation mappointOrientation;
					mappointOrientation=(MapLinkOrientation)(int.Parse (values[6]));
					
					// The stone's destination zone is the zone of the map being read.
					CMapPoint stonePoint = CMapPoint.CreateStone (stone_x, stone_y, stone_z, stoneName,newMap.m_zoneID, destination_spawnPointID, freeTravel,mappointOrientation);
					newMap.m_mapPoints.Add (stonePoint);
				}
				m_maps.Add (newMap);
				
				
			}
			
		}
	
	}
	
}
