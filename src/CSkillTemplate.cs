/*
 * Loads skill definitions from text resources into templates, and builds the per-character skill
 * state from them. CSkillTemplateManager reads each '^'-delimited skill line and the
 * comma-separated level lines that follow it. From these it builds a CSkillTemplate per skill, a
 * CSkillTemplateLevel per distinct level number, and a PvE or PvP CSkillTemplateLevelComponent per
 * level line. CSkill wraps one template and caches the level object for its compiled level, from
 * which it derives casting time and cooldown checks. Templates also check targets and weapon
 * requirements, and fill description placeholders with computed damage and status effect values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Groups the PvE and PvP variants of one level number of a skill. Each variant is filled
/// separately by addComponent, and either may stay null if its line never appears.
/// </summary>
class CSkillTemplateLevel
{
	// Member Data
	CSkillTemplateLevelComponent m_pveLevel;
	CSkillTemplateLevelComponent m_pvpLevel;

	/// <summary>
	/// Level number taken from column 0 of the first level line seen for this level; lookups in
	/// CSkillTemplate match on it.
	/// </summary>
	internal int m_templateLevel;
	/// <summary>
	/// Player level needed to use this skill level; getMaxLevel compares it against the player's
	/// level.
	/// </summary>
	internal int m_min_level;

	// Member Functions
	public CSkillTemplateLevel( string[] array )
	{
		// Only columns 0 and 7 are read here; the stats come from addComponent, so the same line
		// must also be passed there.
		m_templateLevel = Int32.Parse(array[0]);
		m_min_level = Int32.Parse( array[ 7 ] );
	}

	internal void addComponent( string[] array )
	{
		// Column 9 equal to exactly "1" marks a PvP line, and any other value is treated as PvE. A
		// second line with the same flag replaces the earlier component.
		bool isPvp = (array[9] == "1");
		if( isPvp )
		{
			m_pvpLevel = new CSkillTemplateLevelComponent( array );
		}
		else
		{
			m_pveLevel = new CSkillTemplateLevelComponent( array );
		}
	}
	
	/// <summary>
	/// May return null when no line of the requested mode was loaded for this level.
	/// </summary>
	internal CSkillTemplateLevelComponent GetComponent(bool pvp)
	{
		if ( pvp )
		{
			return m_pvpLevel;
		}

		return m_pveLevel;
	}

}

/// <summary>
/// Parsed stats for one level in one mode (PvE or PvP), built from a single comma-separated level
/// line.
/// </summary>
class CSkillTemplateLevelComponent
{
	// Member Data

	internal double m_initialDamage;	// base damage done by the skill
	/// <summary>
	/// Only read through getBaseCastingTime; CSkill adds any weapon delay on top of it.
	/// </summary>
	double m_castingTime;			// casting time
	/// <summary>
	/// Added outside the damage scaling in both damage getters.
	/// </summary>
	double m_baseDamage;				// weapon bonus applies to this
	/// <summary>
	/// isTimingOut adds this to the skill's timeout to find when the skill is usable again.
	/// </summary>
	internal double m_rechargeTime;		// time before next skill can be used (server will tell us when)
	internal int m_energyCost;			// amount of energy the character must have to cast the skill
	internal int m_chanceOfSuccess;		// chance skill will have the desired effect.
	internal int m_chargingProtection;	// percentage damage avoided when skill is in charging state

	// Member Functions

	public CSkillTemplateLevelComponent( string[] array )
	{
		// Columns 1 to 6 hold initial damage, cast time, recharge, energy cost, success chance and
		// charging protection, and column 8 the base damage (column 0 is the level number).
		m_initialDamage	 = Double.Parse( array[ 1 ] );

		m_castingTime = Double.Parse( array[ 2 ] );
		m_rechargeTime = Double.Parse( array[ 3 ] );
		m_energyCost = Int32.Parse( array[ 4 ] );
		m_chanceOfSuccess = Int32.Parse( array[ 5 ] );
		m_chargingProtection = Int32.Parse( array[ 6 ] );
		m_baseDamage = Double.Parse( array[ 8 ] );
	}

	/// <summary>
	/// Sums base and initial damage and rounds up; for example, 10 + 20.2 = 30.2 gives 31.
	/// </summary>
	public int getUnModifiedDamage()
	{
		return ( int ) Math.Ceiling( m_baseDamage + m_initialDamage );
	}

	/// <summary>
	/// Only the initial damage is scaled, by 1 plus the square roots of abilityLevel/100 and of
	/// statModifier. For example, base 10, initial 20, ability 25 and modifier 4 give 10 + 20 * (1
	/// + 0.5 + 2) = 80.
	/// </summary>
	public int getModifiedDamage( double abilityLevel, float statModifier )
	{
		return ( int ) Math.Ceiling( m_baseDamage + m_initialDamage * ( 1.0 + Math.Sqrt( abilityLevel / 100.0 ) + Math.Sqrt( statModifier ) ) );
	}

	public float getBaseCastingTime()
	{
		return ( float ) m_castingTime;
	}
}

/// <summary>
/// Static definition of one skill: identity, display data, targeting rule, weapon requirements and
/// its list of levels.
/// </summary>
class CSkillTemplate
{
	// Data Types
	public enum SKILL_TARGET
	{
		/// <summary>
		/// -1 is stored for "no target"; any value outside this enum falls through to the default
		/// case in the target checks and is rejected.
		/// </summary>
		SKILL_TARGET_NONE = -1,
		SKILL_TARGET_ENEMY = 0,
		SKILL_TARGET_SELF = 1,
		SKILL_TARGET_FRIENDLY = 2,
		SKILL_TARGET_GROUP = 3
	};

	/// <summary>
	/// The skill ID given the extra dead-target rule in GetIsValidTarget.
	/// </summary>
	const int SKILL_ID_REVIVE = 144;

	// Member Data

	string m_desc;
	int m_AOE;
	int m_castRange;

	internal int m_skillID;
	internal string m_name;
	internal int m_iconID;
	SKILL_TARGET m_castTarget;
	internal int m_abilityID;
	internal int m_skillEffectConfigID;
	internal Color m_SkillColour;
	int m_statusEffectID;

	/// <summary>
	/// Index of the base stat that scales damage; a negative value or a non-positive divisor
	/// disables stat scaling in GetDescription.
	/// </summary>
	internal int m_primary_stat_modifier;
	float m_primary_stat_divisor;
	
	/// <summary>
	/// When set, CSkill adds a weapon delay to the casting time.
	/// </summary>
	internal bool m_includes_weapon_attack;
	internal int m_avoidanceType;

	/// <summary>
	/// Unordered; lookups scan linearly and return the first entry whose level number matches.
	/// </summary>
	List<CSkillTemplateLevel> m_SkillTemplateLevels = new List<CSkillTemplateLevel>();

	// Member Functions
	
	public CSkillTemplate( int skillID, string name, int aoe, int castRange, int iconID, string desc, int castTarget, int in_abilityID, int skillEffectConfigID, Color skillColour, int statusEffectID,
						   int primary_stat_modifier, float primary_stat_divisor, bool includes_weapon_attack, int avoidanceType )
	{
		m_skillID = skillID;
		m_name = name;
		m_AOE = aoe;
		m_castRange = castRange;
		m_iconID = iconID;
		m_desc = desc;
		m_castTarget = ( SKILL_TARGET ) castTarget;
		m_abilityID = in_abilityID;
		m_skillEffectConfigID = skillEffectConfigID;
		m_SkillColour = skillColour;
		m_statusEffectID = statusEffectID;
		m_primary_stat_modifier = primary_stat_modifier;
		m_primary_stat_divisor = primary_stat_divisor;
		m_includes_weapon_attack = includes_weapon_attack;
		m_avoidanceType = avoidanceType;
	}

	/// <summary>
	/// Returns null when no level with this number has been added; the loader relies on this to
	/// decide whether to create a new level.
	/// </summary>
	internal CSkillTemplateLevel getSkillTemplateLevel( int level )
	{
		for( int i = 0 ; i < m_SkillTemplateLevels.Count ; i++ )
		{
			if ( m_SkillTemplateLevels[i].m_templateLevel == level )
			{
				return m_SkillTemplateLevels[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Like getSkillTemplateLevel but returns the PvE or PvP component directly, so it also returns
	/// null when the level exists but lacks that mode.
	/// </summary>
	internal CSkillTemplateLevelComponent getSkillTemplateLevelComponent( int level, bool pvp )
	{
		for( int i = 0 ; i < m_SkillTemplateLevels.Count ; i++ )
		{
			if ( m_SkillTemplateLevels[i].m_templateLevel == level )
			{
				return m_SkillTemplateLevels[i].GetComponent(pvp);
			}
		}
		return null;
	}
	
	internal SKILL_TARGET GetCastTarget()
	{
		return m_castTarget;
	}

	internal int GetSkillID()
	{
		return m_skillID;
	}

	internal float GetRange()
	{
		return m_castRange;
	}

	/// <summary>
	/// Decides whether the caster may target this character with this skill, or target nothing when
	/// target is null.
	/// </summary>
	internal bool GetIsValidTarget( CCharacter caster, CCharacter target )
	{
		bool valid = false;

		// With no target, self, friendly and group skills are allowed (presumably acting on the
		// caster), while enemy, none and revive are rejected.
		if ( target == null )
		{
			if ( m_skillID == SKILL_ID_REVIVE )
			{
				valid = false;
				return valid;
			}

			if ( m_castTarget == SKILL_TARGET.SKILL_TARGET_SELF )
			{
				return true;
			}

			if ( m_castTarget == SKILL_TARGET.SKILL_TARGET_FRIENDLY )
			{
				return true;
			}

			if ( m_castTarget == SKILL_TARGET.SKILL_TARGET_GROUP )
			{
				return true;
			}

			return false;
		}

		if ( caster == null || target == null )
		{
			return false;
		}

		// Revive may only be cast on a character whose behaviour state is dead, whatever the cast
		// target says.
		if ( m_skillID == SKILL_ID_REVIVE && target.GetBehaviourState() != CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD )
		{
			valid = false;
			return valid;
		}

		// Friendly also accepts the caster itself, since the caster is checked before the enemy
		// test; group needs a party relation.
		switch ( m_castTarget )
		{
			case SKILL_TARGET.SKILL_TARGET_SELF:
				if ( caster == target )
				{
					valid = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_FRIENDLY:
				if ( caster == target || !( caster.IsEnemyOf( target ) ) )
				{
					valid = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_ENEMY:
				if ( caster.IsEnemyOf( target ) )
				{
					valid = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_GROUP:
				if ( caster.IsInPartyWith( target ) )
				{
					valid = true;
				}
				break;
			default:
				break;
		}

		return valid;
	}

	/// <summary>
	/// Static form of the same relation check, without the revive rule, and with a null target
	/// always rejected.
	/// </summary>
	internal static bool CheckTargetConnection( CCharacter caster, CCharacter target, SKILL_TARGET castTarget )
	{
		bool okay = false;

		if ( target == null )
		{
			return false;
		}

		if ( caster == null || target == null )
		{
			return false;
		}

		switch ( castTarget )
		{
			case SKILL_TARGET.SKILL_TARGET_SELF:
				if ( caster == target )
				{
					okay = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_FRIENDLY:
				if ( caster == target || !( caster.IsEnemyOf( target ) ) )
				{
					okay = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_ENEMY:
				if ( caster.IsEnemyOf( target ) )
				{
					okay = true;
				}
				break;
			case SKILL_TARGET.SKILL_TARGET_GROUP:
				if ( caster.IsInPartyWith( target ) )
				{
					okay = true;
				}
				break;
			default:
				break;
		}
		return okay;
	}

	/// <summary>
	/// An empty requirement list means any equipment subtype is allowed; otherwise the subtype's
	/// integer value must be listed.
	/// </summary>
	internal bool EquipmentPassesRequirement( ITEM_SUB_TYPE equipmentSubtype )
	{
		if ( m_skillWeaponRequirements.Count == 0 )
		{
			return true;
		}

		for ( int i = 0; i < m_skillWeaponRequirements.Count; i++ )
		{
			if ( m_skillWeaponRequirements[ i ] == ( int ) equipmentSubtype )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Highest level number the player may use, that is, among levels whose minimum player level is
	/// at most playerLevel. For example, levels 1 and 2 with minimums 1 and 10 give 1 for player
	/// level 5, and 0 when none qualify.
	/// </summary>
	int getMaxLevel( int playerLevel )
	{
		int result = 0;
		for( int i = 0 ; i < m_SkillTemplateLevels.Count ; i++ )
		{
			if ( m_SkillTemplateLevels[i].m_min_level <= playerLevel && m_SkillTemplateLevels[i].m_templateLevel > result )
			{
				result = m_SkillTemplateLevels[i].m_templateLevel;
			}
		}

		return result;
	}

	/// <summary>
	/// Highest level number loaded, ignoring player level; 0 when the list is empty.
	/// </summary>
	internal int GetMaxLevel()
	{
		int result = 0;

		for ( int i = 0; i < m_SkillTemplateLevels.Count; i++ )
		{
			if ( m_SkillTemplateLevels[ i ].m_templateLevel > result )
			{
				result = m_SkillTemplateLevels[ i ].m_templateLevel;
			}
		}

		return result;
	}

	internal void addTemplateLevel( CSkillTemplateLevel newLevel )
	{
		m_SkillTemplateLevels.Add( newLevel );
	}

	/// <summary>
	/// Equipment subtype values parsed from the comma list in column 9 of the skill line.
	/// </summary>
	internal List< int > m_skillWeaponRequirements = new List< int >();

	/// <summary>
	/// Builds the tooltip text by replacing placeholders in the raw description with PvE values for
	/// skillLevel and stats from game.m_thePlayer. Returns the raw description when no PvE
	/// component is found.
	/// </summary>
	internal string GetDescription( CGame game, int skillLevel, float castingTime )
	{
		CUtilities.logDebug("get description");
		string desc = null;

		string skillDescription = m_desc;

		CSkillTemplateLevelComponent levelComponent = null;
		// The level number is compared with the count of loaded levels, so only numbers below that
		// count are looked up.
		if ( skillLevel < this.m_SkillTemplateLevels.Count)
			levelComponent = this.getSkillTemplateLevelComponent( skillLevel, false );

		if ( levelComponent == null )
		{
			desc = skillDescription;
			return desc;
		}

		// Substitute the details of the skill into the text
		string statusEffectName = string.Empty;
		int statusEffectAmount = 0;
		int statusEffectModifiedAmount = 0;

		// Flat weapon damage is added only to the <IDAW> value, not to the scaled damage.
		double weaponDamage = game.m_thePlayer.CharacterData.CharacterDetails.GetWeaponDamage();
		double abilityLevel = (double) game.m_thePlayer.GetCombinedAbilityLevel( this.m_abilityID );
		float statModifier = 0.0f;

		// Divides the chosen base stat by the divisor; for example, strength 50 with divisor 25
		// gives a modifier of 2.0. A stat index that matches no case leaves it at 0.
		if ( m_primary_stat_divisor > 0.0f && m_primary_stat_modifier > -1 )
		{
			switch ( m_primary_stat_modifier )
			{
				case ( int) PlayerBaseStats.BASE_STAT_TYPE_STRENGTH:
				{
					statModifier = game.m_thePlayer.CharacterData.CharacterDetails.GetStrength() / m_primary_stat_divisor;
					break;
				}
				case ( int) PlayerBaseStats.BASE_STAT_TYPE_DEXTERITY:
				{
					statModifier = game.m_thePlayer.CharacterData.CharacterDetails.GetDexterity() / m_primary_stat_divisor;
					break;
				}
				case ( int) PlayerBaseStats.BASE_STAT_TYPE_FOCUS:
				{
					statModifier = game.m_thePlayer.CharacterData.CharacterDetails.GetFocus() / m_primary_stat_divisor;
					break;
				}
				case ( int) PlayerBaseStats.BASE_STAT_TYPE_VITALITY:
				{
					statModifier = game.m_thePlayer.CharacterData.CharacterDetails.GetVitality() / m_primary_stat_divisor;
					break;
				}
			}
		}

		// Status effect placeholders stay empty and 0 unless the skill has a positive status
		// effect ID.
		if ( this.m_statusEffectID > 0 )
		{
			statusEffectName = game.GetStatusManager().GetStatusEffectInfoForID( this.m_statusEffectID ).m_name;
			statusEffectAmount = game.GetStatusManager().GetStatusEffectLevel( this.m_statusEffectID, skillLevel ).getUnModifiedAmount( );
			statusEffectModifiedAmount = game.GetStatusManager().GetStatusEffectLevel( this.m_statusEffectID, skillLevel ).getModifiedAmount( ( int ) abilityLevel, statModifier );
		}

		// Uses the same ability level and stat modifier as the status effect amount, so both scale
		// from the same player data.
		int modifiedDamage = levelComponent.getModifiedDamage( abilityLevel, statModifier );
		int modifiedDamageWeapon = modifiedDamage + ( int ) weaponDamage;

		// Each token ends in '>', so "<ID>" does not match inside "<IDA>" or "<-ID>". For example,
		// initial damage 15 yields "15" for <ID> and "-15" for <-ID>, and F0 rounds 12.6 to "13".
		string output = skillDescription.Replace( "<ID>", levelComponent.m_initialDamage.ToString( "F0" ) );
		string output2 = output.Replace( "<-ID>", ( -levelComponent.m_initialDamage ).ToString( "F0" ) );
		// The casting time is passed in by the caller rather than read from the component, so it
		// can include weapon delay; F1 prints 2 as "2.0".
		string output3 = output2.Replace( "<CT>", castingTime.ToString( "F1" ) );
		string output4 = output3.Replace( "<RT>", levelComponent.m_rechargeTime.ToString() );
		string output5 = output4.Replace( "<EC>", levelComponent.m_energyCost.ToString() );
		string output6 = output5.Replace( "<CS>", levelComponent.m_chanceOfSuccess.ToString() );
		string output7 = output6.Replace( "<CP>", levelComponent.m_chargingProtection.ToString() );
		string output8 = output7.Replace( "<AOE>", m_AOE.ToString() );
		string output9 = output8.Replace( "<R>", this.GetRange().ToString() );
		
		string output10 = output9.Replace( "<SES>", statusEffectName );
		string output11 = output10.Replace( "<AM>", statusEffectAmount.ToString() );
		string output12 = output11.Replace( "<-AM>", ( -statusEffectAmount ).ToString() );

		// Negated forms give text such as heals shown as negative damage; a modified damage of 80
		// becomes "-80".
		string output13 = output12.Replace( "<IDA>", modifiedDamage.ToString() );
		string output14 = output13.Replace( "<-IDA>", ( -modifiedDamage ).ToString() );
		string output15 = output14.Replace( "<AMA>", statusEffectModifiedAmount.ToString() );
		string output16 = output15.Replace( "<-AMA>", ( -statusEffectModifiedAmount ).ToString() );
		string output17 = output16.Replace( "<IDAW>", modifiedDamageWeapon.ToString() );

		return output17;
	}
}

////////////////////////////////////////////////////////////////////////////////

internal class CSkill
{
	// Data Types

	public enum SKILL_STATE
	{
		/// <summary>
		/// Lifecycle of a skill use: ready, being cast, then charging.
		/// </summary>
		SKILL_STATE_READY,  
		SKILL_STATE_CAST,
		SKILL_STATE_CHARGE
	};

	// Member Data
	private float m_timeLastActive;
	/// <summary>
	/// Reference time that recharge is measured from in isTimingOut.
	/// </summary>
	private double m_timeout;
	private CSkillTemplate m_skillTemplate;
	private CSkillTemplateLevel m_skillTemplateLevel;
	/// <summary>
	/// Level number whose template level is cached in m_skillTemplateLevel; see SetCompiledLevel.
	/// </summary>
	private int m_compiledLevel;
	private int m_maxLevel;
	internal CSkill.SKILL_STATE m_state;
	/// <summary>
	/// Flag held for callers through the IsProcessing accessors; nothing in this class reads it.
	/// </summary>
	private bool m_processing;
	internal int m_Level;
	/// <summary>
	/// Extra casting time in the scaled units computed by setWeaponDelay; 0 for skills without a
	/// weapon attack.
	/// </summary>
	private float m_weapon_delay;


	// Member Functions

	internal CSkill( CSkillTemplate skillTemplate, int level, int maxLevel, double timeout, float weapon_delay )
	{
		m_skillTemplate = skillTemplate;
		m_Level = level;
		m_maxLevel = maxLevel;
		m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
		m_timeout = timeout;
		m_processing = false;
		// The cache is empty at this point, so the level lookup always runs here, even for level
		// 0.
		SetCompiledLevel( m_Level );
		if ( skillTemplate.m_includes_weapon_attack )
		{
			setWeaponDelay( weapon_delay );
		}
		else
		{
			m_weapon_delay = 0.0f;
		}
	}

	internal double GetTimeout()
	{
		return m_timeout;
	}

	internal void SetTimeout( double newVal )
	{
		if ( m_timeout != newVal )
		{
			m_timeout = newVal;
		}
	}

	float GetTimeLastActive()
	{
		return m_timeLastActive;
	}

	internal CSkillTemplate GetTemplate()
	{
		return m_skillTemplate;
	}


	/// <summary>
	/// Uses the level cached by SetCompiledLevel, so a level that was never found makes this fail;
	/// it can also return null for a missing mode.
	/// </summary>
	internal CSkillTemplateLevelComponent GetTemplateLevel( bool pvp )
	{
		return m_skillTemplateLevel.GetComponent(pvp);
	}

	int GetSkillID()
	{
		return m_skillTemplate.GetSkillID();
	}

	void SetTimeLastActive( float newVal )
	{
		m_timeLastActive = newVal;
	}

	/// <summary>
	/// True while in_time is before the timeout plus PvE recharge, or before the PvE casting time
	/// itself. For example, timeout 100 and recharge 5 report timing out for any time under 105.
	/// </summary>
	internal bool isTimingOut( double in_time )
	{
		CSkillTemplateLevelComponent templateLevel = GetTemplateLevel(false);
		
		if ( in_time < m_timeout + templateLevel.m_rechargeTime
				|| in_time < getCastingTime(false) )
		{
			return true;
		}

		return false;
	}

	internal void SetLevel( int newVal )
	{
		m_Level = newVal;
	}

	internal void SetIsProcessing( bool newVal )
	{
		m_processing = newVal;
	}

	internal bool GetIsProcessing()
	{
		return m_processing;
	}

	void setWeaponDelay( float delay )
	{
		if ( m_skillTemplate.m_includes_weapon_attack )
		{
			// Scales the given delay by 0.35 and divides by 1000, so a delay of 2000 adds 0.7 to
			// the casting time.
			m_weapon_delay = delay * 0.35f / 1000.0f;
		}
	}

	string getDescription( CGame game )
	{
		string description = m_skillTemplate.GetDescription( game, m_Level, getCastingTime( false ) );
		return description;
	}

	public void SetMaxLevel( int newVal )
	{
		m_maxLevel = newVal;
	}

	public int GetMaxLevel()
	{
		return m_maxLevel;
	}

	internal float getCastingTime( bool pvp  )
	{
		CSkillTemplateLevelComponent templateLevel = GetTemplateLevel(pvp);
		// For example, a base casting time of 1.5 with a weapon delay of 0.7 gives 2.2.
		return templateLevel.getBaseCastingTime() + m_weapon_delay;
	}

	public int GetCompiledLevel()
	{
		return m_compiledLevel;
	}

	public void SetCompiledLevel( int newVal )
	{
		// getSkillTemplateLevel is slow.  Yet it is used in a lot of places.
		// only do it when it changes.
		if ( m_compiledLevel != newVal || m_skillTemplateLevel == null )
		{
			// Looks the level up again when the number changes, or when the last lookup found
			// nothing, so a missing level is searched on every call.
			m_skillTemplateLevel = m_skillTemplate.getSkillTemplateLevel( newVal );
		}

		// Stored even when no matching level exists, which leaves the cached template level null.
		m_compiledLevel = newVal;
	}

}

////////////////////////////////////////////////////////////////////////////////

internal class CSkillIconName
{
	// Member Data

	internal int m_iconID;
	internal string m_filename;

	// Member Functions

	internal CSkillIconName( int iconID, string filename )
	{
		m_iconID = iconID;
		m_filename = filename;
	}
}


/// <summary>
/// Owns all skill templates, icon file names and skill text strings, all loaded once in the
/// constructor.
/// </summary>
class CSkillTemplateManager
{
	// Data Types

	internal enum STRING_IDS
	{
		/// <summary>
		/// String IDs used with GetStringForID on the skill_templates_text strings.
		/// </summary>
		SID_AVOIDANCE_TYPE = 1,
		SID_AVOIDANCE_TYPE_ABILITY_HEADER = 2
	}

	// Member Data

	List< CStringsForID > m_strings = new List< CStringsForID >();

	List< CStringsForID > m_avoidanceStrings = new List< CStringsForID >();

	List<CSkillTemplate> m_skillTemplates = new List<CSkillTemplate>();
	List< CSkillIconName > m_skillIconNames = new List< CSkillIconName >();

	// Member Functions

	internal CSkillTemplateManager()
	{
		// Load icons
		loadSkillIcons();

		// Load templates
		loadSkillTemplates();

		// Text strings are loaded after the templates.
		CStringsForID.ReadStringIDsIntoVector( m_strings, "skill_templates_text" );
		CStringsForID.ReadStringIDsIntoVector( m_avoidanceStrings, "avoidance_types" );
	}
	
	void loadSkillTemplates()
	{
		// File format: one '^'-delimited skill line, followed by as many comma-separated level
		// lines as its column 1 says, repeated to the end of the file.
		TextAsset textAsset = ( TextAsset ) CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/skills_list.txt" );
		using( System.IO.StringReader reader = new System.IO.StringReader(textAsset.text) )
		{
			string read;

			while ((read = reader.ReadLine()) != null)
			{
				// Deconstruct from the '^'-delimited stuff
				//skill_id,num_levels,name,aoe,castRange,icon,desc,cast_target,ability_id,weapon requirements,skill effect id,red,green,blue,alpha, status id,primary stat modifier, primary stat divisor, includes weapon attack, avoidance type
				//rest comes when levels are parsed
				string[] array = read.Split( new char[]{ '^' } );

				// Get out basic info
				int skillID = int.Parse(array[0]);
				// Counts level lines, not distinct levels: a PvE line and a PvP line for the same
				// level are two lines.
				int numLevels = int.Parse(array[1]);
				string name = array[2];
				int aoe = int.Parse(array[3]);
				int castRange = int.Parse(array[4]);
				int iconID = int.Parse(array[5]);
				string desc = array[6];
				int castTarget = int.Parse(array[7]);
				int ability_id = int.Parse( array[ 8 ] );
				// Empty when the skill has no weapon requirement.
				string skillWeaponRequirements = array[ 9 ];
				int skill_effect_id = int.Parse( array[ 10 ] );
				int red = int.Parse(array[11]);
				int green = int.Parse(array[12]);
				int blue = int.Parse(array[13]);
				int alpha = int.Parse(array[14]);
				int statusEffectID = int.Parse(array[15]);
				int stat_modifier = int.Parse( array[ 16 ] );
				float stat_modifier_divisor = float.Parse( array[ 17 ] , System.Globalization.CultureInfo.InvariantCulture);
				// Only the exact text "True" enables the weapon attack; "true" or "1" leave it
				// off.
				bool includes_weapon_attack = array[ 18 ] == "True";
				int avoidanceType = int.Parse( array[ 19 ] );

				// Colour channels are 0-255 integers scaled to 0-1, so 255 becomes 1.0 and 128
				// about 0.5.
				CSkillTemplate newSkillTemplate = new CSkillTemplate( skillID, name, aoe, castRange, iconID, desc, castTarget, ability_id, skill_effect_id, new Color( red / 255.0f, green / 255.0f, blue / 255.0f, alpha / 255.0f ), statusEffectID,
																	  stat_modifier, stat_modifier_divisor, includes_weapon_attack, avoidanceType );

				// get all the equipment subtypes that can use the skill this template represents
				if ( skillWeaponRequirements.Length > 0 )
				{
					string[] subArray = skillWeaponRequirements.Split( new char[] { ',' } );
					for ( int i = 0; i < subArray.Length; i++ )
					{
						newSkillTemplate.m_skillWeaponRequirements.Add( int.Parse( subArray[ i ] ) );
					}
				}

				// Now get the content for each template level
				CSkillTemplateLevel templateLevel = null;
				for ( int i=0 ; i<numLevels ; ++i )
				{
					// Reads straight from the same reader, so a skill line whose level count is
					// too high consumes the next skill's lines.
					string line = reader.ReadLine();
					string[] a2 = line.Split( new char[] { ',' } );
					int newTemplateLevel = Int32.Parse(a2[0]);

					// Reuses the current level while consecutive lines share a level number, and
					// otherwise searches the levels already added before creating a new one.
					if(templateLevel == null || templateLevel.m_templateLevel != newTemplateLevel)
					{
						templateLevel = newSkillTemplate.getSkillTemplateLevel(newTemplateLevel);

						if ( templateLevel == null )
						{
							templateLevel = new CSkillTemplateLevel( a2 );
							newSkillTemplate.addTemplateLevel( templateLevel );
						}
					}

					// Every line becomes a PvE or PvP component of its level, including the first
					// line that created the level.
					templateLevel.addComponent( a2 );
				}

				// Add the template into the list
				m_skillTemplates.Add( newSkillTemplate );
			}
		}
	}

	void loadSkillIcons()
	{
		TextAsset textAsset = ( TextAsset ) CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/skill_icon_list.txt" );
		using( System.IO.StringReader reader = new System.IO.StringReader(textAsset.text) )
		{
			string read;
			while ((read = reader.ReadLine()) != null)
			{
				// Each line is "id,filename"; duplicate IDs are kept, but lookups return the
				// first.
				string[] array = read.Split(new char[]{','});
				int id = Int32.Parse(array[0]);
				string fileName = array[1];
				
				m_skillIconNames.Add(new CSkillIconName(id, fileName));
			}
		}
	}
	
	internal CSkillTemplate GetSkillTemplateForID( int skillID )
	{
		// -1 is treated as "no skill" and returns null without searching.
		if ( skillID == -1 )
		{
			return null;
		}

		for( int i = 0 ; i < m_skillTemplates.Count ; i++ )
		{
			if ( m_skillTemplates[i].GetSkillID() == skillID )
			{
				return m_skillTemplates[i];
			}
		}
		return null;
	}

	List<CSkillTemplate> GetSkills()
	{
		return m_skillTemplates;
	}

	internal string getSkillIconFilenameForIconID(int icon_id)
	{
		for(int i = 0 ; i < m_skillIconNames.Count ; i++)
		{
			if(m_skillIconNames[i].m_iconID == icon_id)
			{
				return m_skillIconNames[i].m_filename;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null when either the skill ID or its icon ID has no entry.
	/// </summary>
	internal string getSkillIconFilenameForSkillID(int skill_id)
	{
		CSkillTemplate skill_template = GetSkillTemplateForID(skill_id);
		if(skill_template == null)
		{
			return null;
		}
		return getSkillIconFilenameForIconID(skill_template.m_iconID);
	}

	/// <summary>
	/// Finds the first template using this icon; -1 means none.
	/// </summary>
	CSkillTemplate GetSkillTemplateForIconID(int iconID)
	{
		if ( iconID == -1 )
		{
			return null;
		}

		for (int i = 0; i < m_skillTemplates.Count; i++)
		{
			if ( m_skillTemplates[i].m_iconID == iconID)
			{
				return m_skillTemplates[i];
			}
		}
		return null;
	}

	internal string GetStringForID( int stringID )
	{
		return CStringsForID.GetStringForID( m_strings, stringID );
	}

	/// <summary>
	/// Looks up the text loaded from the avoidance_types strings by avoidance type ID.
	/// </summary>
	internal string GetAvoidanceTypeText( int avoidanceID )
	{
		return CStringsForID.GetStringForID( m_avoidanceStrings, avoidanceID );
	}
}
