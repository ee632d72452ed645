/*
 * Builds a table of missile definitions from the TextFiles/missiles.txt resource when
 * CMissileManager is constructed, and answers lookups by missile id. The text is read as records:
 * a header line gives a missile id and a component count, and exactly that many following lines
 * are each parsed by CMissileComponent. Each component resolves its model prefab through the
 * controller's 3DS config list and its particle effect through the particle config manager, so
 * both must be filled before the manager is built. The table is not changed after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One visual part of a missile, built from a single comma-separated line whose field order is
/// fixed by the constructor below.
/// </summary>
class CMissileComponent
{
    int m_component_id;
	internal GameObject m_3dsFile=null;
	internal CParticleFileConfig m_particleEffect=null;
	internal int m_splash=0;
	internal float m_scale=0.0f;
	internal BONE_POSITION  m_attachBone1=BONE_POSITION.BONE_POSITION_NONE;
	internal Vector3 m_attachBone1Offset=Vector3.zero;
	internal BONE_POSITION  m_attachBone2=BONE_POSITION.BONE_POSITION_NONE;
	internal Vector3 m_attachBone2Offset=Vector3.zero;
	internal double m_startTime=0.0;
	internal float m_pc_length=0.0f;
	internal Color m_colour=new Color(1.0f,1.0f,1.0f,1.0f);
	/// <summary>
	/// Fields in order: 0 id, 1 3DS config id, 2 particle config id, 3 splash, 4 scale, 5 first
	/// bone, 6–8 its offset, 9 second bone, 10–12 its offset, 13 start time, 14 length, 15–18 RGBA
	/// colour. A line with fewer than 19 fields throws IndexOutOfRangeException, and a non-numeric
	/// field throws FormatException.
	/// </summary>
	internal CMissileComponent ( CGame game, string detString)
	{
		string[] sections=detString.Split(',');
		m_component_id = int.Parse(sections[0]);
		int missileConfigID=int.Parse(sections[1]);
		C3DSConfigs configToLoad=null;
		// Linear search that keeps the first config with a matching id; with no match configToLoad
		// stays null and m_3dsFile ends up null.
		for (int count=0;count<game.m_controller.m_3DSConfigs.Count;count++)
		{
			if (game.m_controller.m_3DSConfigs[count].m_configID==missileConfigID)
			{
				configToLoad=game.m_controller.m_3DSConfigs[count];
				break;
			}
		}
		GameObject object3ds=null;
		try
		{
			if(configToLoad!=null)
				object3ds=(GameObject)Resources.Load("Props/"+configToLoad.m_mipConfigArray[0].m_strfilename);
		}
		catch(Exception)
		{
			CUtilities.logDebug("failed to load missile object "+configToLoad.m_mipConfigArray[0].m_strfilename);
		}
		m_3dsFile=object3ds;
		m_particleEffect=game.m_controller.m_ParticleFileConfigManager.getConfig(int.Parse(sections[2]));
		m_splash=int.Parse(sections[3]);
		// Floats use InvariantCulture, so "0.5" parses the same on any machine locale; the integer
		// fields use the current culture.
		m_scale = float.Parse(sections[4], CultureInfo.InvariantCulture);
		// The int-to-enum cast is unchecked, so any integer is stored even if BONE_POSITION has no
		// member for it.
		m_attachBone1 = (BONE_POSITION)( int.Parse(sections[5]));
		m_attachBone1Offset = new Vector3(float.Parse(sections[6], CultureInfo.InvariantCulture),float.Parse(sections[7], CultureInfo.InvariantCulture),float.Parse(sections[8], CultureInfo.InvariantCulture)); 
		m_attachBone2 = (BONE_POSITION)( int.Parse(sections[9]));
		m_attachBone2Offset = new Vector3(float.Parse(sections[10], CultureInfo.InvariantCulture),float.Parse(sections[11], CultureInfo.InvariantCulture),float.Parse(sections[12], CultureInfo.InvariantCulture)); ;
		m_startTime = double.Parse(sections[13], CultureInfo.InvariantCulture);
		m_pc_length = float.Parse(sections[14], CultureInfo.InvariantCulture);
		float r = float.Parse(sections[15], CultureInfo.InvariantCulture);
		float g = float.Parse(sections[16], CultureInfo.InvariantCulture);
		float b = float.Parse(sections[17], CultureInfo.InvariantCulture);
		float a = float.Parse(sections[18], CultureInfo.InvariantCulture);
		m_colour=new Color(r,g,b,a);

	}
}

/// <summary>
/// A missile id plus its ordered list of components, filled by CMissileManager while reading the
/// file.
/// </summary>
class CMissile
{
	CGame m_Game;
	internal int m_missile_id;
	internal List<CMissileComponent> m_missileComponents=new List<CMissileComponent>();
	public CMissile(CGame game,int missile_id)
	{
		m_Game=game;
		m_missile_id=missile_id;
	}
}
class CMissileManager
{
	CGame m_Game;
	private List<CMissile> m_missiles=new List<CMissile>();

	public CMissileManager(CGame game)
	{
		// Lines are consumed in order: a header "id,count" followed by count component lines, then
		// the next header.
		TextAsset st=(TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset),"TextFiles/missiles.txt");
		using(StringReader reader=new StringReader(st.text))
		{
			while(true)
			{
				string detString=reader.ReadLine();
				// End of text ends the load; an empty line is not skipped, so it reaches int.Parse
				// and throws.
				if(detString==null)
					break;
				string[] sections=detString.Split(',');
				int missile_id=int.Parse(sections[0]);
				int componentCount=int.Parse(sections[1]);
				CMissile newMissile=new CMissile(game,missile_id);
				for(int count=0;count<componentCount;count++)
				{
					 // If the text ends before count lines are read, ReadLine returns null and the
					 // component constructor's Split throws.
					 string component=reader.ReadLine();
					 CMissileComponent newComponent=new CMissileComponent(game,component);
					 newMissile.m_missileComponents.Add(newComponent);
				}
				m_missiles.Add(newMissile);
			}
		}

	}
	/// <summary>
	/// Linear scan returning the first missile with the id, so with duplicate ids the earlier
	/// record wins; null when absent.
	/// </summary>
	public CMissile getMissile(int missile_id)
	{
		for(int count=0;count<m_missiles.Count;count++)
		{
			if(m_missiles[count].m_missile_id==missile_id)
			return m_missiles[count];
		}
		return null;
	}
}
