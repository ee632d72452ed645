/*
 * Loads mob templates from a comma-separated text resource into a list and serves lookups by mob
 * id or by name, plus death text per mob. The manager constructor first fills the death-string
 * list through CStringsForID, then reads TextFiles/mob_data.txt; each non-empty line becomes one
 * CMobTemplate made with the id-only constructor and then filled through its setters and public
 * fields. Every lookup is a linear scan that returns the first match, so for duplicate ids or
 * names the earlier line wins. Templates are plain data holders and the manager does not change
 * them after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Per-mob settings read from one line of the mob data file; getters and setters are plain field
/// access with no checks.
/// </summary>
public class CMobTemplate
{
	private int m_mobID;
	private string m_name = null;
	private int m_templateID;
	/// <summary>
	/// Filled from the file's third field and used by the manager as the mob's radius.
	/// </summary>
	private float m_range;
	private int m_attackSpeed;
	private int m_weaponSubtype;
	private float m_attackRange;
	private CCharacterData.DISPLAY_NAME_TYPE m_nameType;
	private float m_offsetY;
	private int m_mob_race;
	/// <summary>
	/// Left public and written directly by the loader, unlike the private fields that go through
	/// setters.
	/// </summary>
	public float m_selectRadius;
	public float m_selectHeight;
	/// <summary>
	/// Stays at 0.0 and 0 until the loader assigns values from the file.
	/// </summary>
	public double m_missile_speed=0.0;
	public int m_missile_id = 0;

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public CMobTemplate ( int mobID, int level, string name, int templateID, float range, float selectRadius, float selectHeight )
	{
		// These three defaults are set only by this constructor; the id-only constructor skips
		// them, so there attack speed, subtype and attack range stay at the type defaults of 0
		// until a setter runs.
		m_attackSpeed = 1000;
		m_weaponSubtype = 0;
		m_attackRange = 0.5f;
		SetUp ( mobID, level, name, templateID, range, selectRadius, selectHeight );
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public CMobTemplate ( int mobID )
	{
		 // Defaults are an empty name, template 0, range 0.3, select radius 1.0 and select height
		 // 1.8; ReadItemsFromFile overwrites each of these for every loaded mob.
		 SetUp ( mobID, 1, string.Empty, 0, 0.3f, 1.0f, 1.8f);
	}

	public string Name
	{
		get{ return m_name;}
	}

	internal CCharacterData.DISPLAY_NAME_TYPE NameType
	{
		get{ return m_nameType;}
		set{m_nameType=value;}
	}
	internal float OffsetY
	{
		get{return m_offsetY;}
		set{m_offsetY=value;}
	}

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	private void SetUp ( int mobID, int level, string name, int templateID, float range, float selectRadius, float selectHeight)
	{
		// Stores all values except level, which this method receives but does not keep.
		m_mobID = mobID;
		m_name = name;
		m_templateID = templateID;
		m_range = range;
		m_selectRadius=selectRadius;
		m_selectHeight=selectHeight;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetID ()
	{
		return m_mobID;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetTemplateID ()
	{
		return m_templateID;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public float GetRange ()
	{
		return m_range;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetRange ( float newVal ){ m_range = newVal; }
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetName ( string newVal ){ m_name = newVal; }
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetTemplateID ( int newVal ){ m_templateID = newVal; }

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetAttackSpeed()
	{
		return m_attackSpeed;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetAttackSpeed(int newVal){m_attackSpeed = newVal;}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public float GetAttackRange()
	{
		return m_attackRange;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetAttackRange(float newVal){ m_attackRange = newVal;}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetWeaponSubtype()
	{
		return m_weaponSubtype;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetWeaponSubtype(int newVal){ m_weaponSubtype = newVal;}

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetMissileID()
	{
		return m_missile_id;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetMissileID(int newVal)
	{
		m_missile_id=newVal;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public int GetMobRace()
	{
		return m_mob_race;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void SetMobRace(int newVal){ m_mob_race = newVal;}
}


public class CMobTemplateManager
{
	public CMobTemplateManager ()
	{
		// The death strings are read before the mob data, though neither step depends on the
		// other's result.
		CStringsForID.ReadStringIDsIntoVector( m_deathStrings, "monster_death_text" );
		ReadItemsFromFile("mob_data");
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public void ReadItemsFromFile(string filename)
	{
		// The filename is wrapped as TextFiles/<name>.txt, e.g. "mob_data" becomes
		// TextFiles/mob_data.txt.
		TextAsset st=(TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset),"TextFiles/"+filename+".txt");
		using(StringReader reader=new StringReader(st.text))
		{
			while(true)
			{
				string detString=reader.ReadLine();
				if(detString==null)
					break;
				// Blank lines are skipped here, unlike end of text, which stops the loop.
				if(detString.Length==0)
				continue;
				// Fields 0–11 are required: id, template id, radius, name, attack speed, weapon
				// subtype, attack range, missile id, race, missile speed, select radius, select
				// height. Fewer than 12 throws IndexOutOfRangeException; a name containing a comma
				// shifts every later field.
				string[] sections=detString.Split(',');
				int mob_id=int.Parse(sections[0]);
				int templateID=int.Parse(sections[1]);
				float mobRadius=float.Parse(sections[2], CultureInfo.InvariantCulture);
				string mobname=sections[3];
				int attack_speed=int.Parse(sections[4]);
				int weapon_subtype=int.Parse(sections[5]);
				float attack_range=float.Parse(sections[6], CultureInfo.InvariantCulture);
				int missile_id=int.Parse(sections[7]);
				int mob_race=int.Parse(sections[8]);
				double missile_speed=double.Parse(sections[9], CultureInfo.InvariantCulture);
				float select_radius=float.Parse(sections[10], CultureInfo.InvariantCulture);
				float select_height=float.Parse(sections[11], CultureInfo.InvariantCulture);

				float offsetY=0.0f;
				CCharacterData.DISPLAY_NAME_TYPE nameType=CCharacterData.DISPLAY_NAME_TYPE.DNT_ALWAYS_ON;
				// Fields 12 and 13 are optional: a line of 12 fields keeps offset 0 and
				// DNT_ALWAYS_ON, a line of 13 sets only the offset, and 14 or more also sets the
				// name type.
				if(sections.Length>12)
				{
					offsetY=float.Parse(sections[12], CultureInfo.InvariantCulture);
				}
				if(sections.Length>13)
				{
					// The int-to-enum cast is unchecked, so an out-of-range number is stored as
					// is.
					nameType=(CCharacterData.DISPLAY_NAME_TYPE)int.Parse((sections[13]));
				}
				CMobTemplate mobTemplate=new CMobTemplate(mob_id);
				mobTemplate.SetName(mobname);
				mobTemplate.SetTemplateID(templateID);
				mobTemplate.SetRange(mobRadius);
				mobTemplate.SetAttackSpeed(attack_speed);
				mobTemplate.SetWeaponSubtype(weapon_subtype);
				mobTemplate.SetAttackRange(attack_range);
				mobTemplate.SetMissileID(missile_id);
				mobTemplate.SetMobRace(mob_race);
				mobTemplate.m_missile_speed=missile_speed;
				mobTemplate.m_selectRadius=select_radius;
				mobTemplate.m_selectHeight=select_height;
				mobTemplate.OffsetY=offsetY;
				mobTemplate.NameType=nameType;
				// Appends, so a second ReadItemsFromFile call adds to the existing templates
				// rather than replacing them.
				m_theMobTemplates.Add ( mobTemplate);

			}

		}

	}

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public CMobTemplate GetTemplateForID ( int mob_id )
	{
		// First template whose id matches, or null when none does.
		for ( int count = 0; count < m_theMobTemplates.Count; count++ )
		{
			if ( m_theMobTemplates[count].GetID() == mob_id )
			{
				return m_theMobTemplates[count];
			}
		}
		return null;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public CMobTemplate GetTemplateForName(string theName)
	{
		for(int i = 0; i < m_theMobTemplates.Count; i++)
		{
			// string.Equals is ordinal and case-sensitive, so "Wolf" does not match "wolf"; a
			// template whose name was set to null would throw here.
			if(m_theMobTemplates[i].Name.Equals(theName))
				return m_theMobTemplates[i];
		}
		return null;
	}
	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	public string GetMobName ( int mob_id )
	{
		for ( int count = 0; count < m_theMobTemplates.Count; count++ )
		{
			if ( m_theMobTemplates[count].GetID() == mob_id )
			{
				return m_theMobTemplates[count].Name;
			}
		}
		// Returns an empty string rather than null for an unknown id, unlike GetTemplateForID.
		return string.Empty; ;
	}

	public string GetDeathStringForID(int mobID)
	{
		// Lookup is done by CStringsForID over the list read in the constructor.
		return CStringsForID.GetStringForID( m_deathStrings, mobID );
	}

	//-----------------------------------------------------------------------------
	//-----------------------------------------------------------------------------
	private List<CMobTemplate>  m_theMobTemplates = new List<CMobTemplate>();
	/// <summary>
	/// Field initializers run before the constructor body, so both lists exist when the constructor
	/// fills them.
	/// </summary>
	private List<CStringsForID> m_deathStrings	  = new List<CStringsForID>();
};
