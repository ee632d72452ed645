/*
 * Small holders that pair a kind of effect with a number: a damage, bonus, requirement or primary
 * stat type with an amount, an ability or skill template id with an amount, a class type on its
 * own, and an icon template id with an image name. Each constructor only stores its arguments in
 * public fields, which callers may read and change afterwards.
 */
using UnityEngine;

[AddComponentMenu("MyScripts/BonusTypes")]

public class CDamageType
{
	public DAMAGE_TYPE m_damageType;
	public int m_amount;
	
	public CDamageType(DAMAGE_TYPE damageType, int amount)
	{
		m_damageType = damageType;
		m_amount = amount;
	}
}

public class CBonusType
{
	public BONUS_TYPE m_bonusType;
	public int m_amount;
	
	public CBonusType(BONUS_TYPE bonusType, int amount)
	{
		m_bonusType = bonusType;
		m_amount = amount;
	}
}

public class CRequirementType
{
	public REQUIREMENT_TYPE m_requirementType;
	public int m_amount;
	
	public CRequirementType(REQUIREMENT_TYPE requirementType, int amount)
	{
		m_requirementType = requirementType;
		m_amount = amount;
	}
}

public class CClassType
{
	public int m_classType;
	
	public CClassType(int classType)
	{
		m_classType = classType;
	}
}

public class CPrimaryStatBonusType
{
	public PRIMARY_STAT_TYPE m_statBonus;
	public int m_amount;
	
	public CPrimaryStatBonusType(PRIMARY_STAT_TYPE statBonus, int amount)
	{
		m_statBonus = statBonus;
		m_amount = amount;
	}
}

public class CAbilityBonusType
{
	public int m_ability_id;
	public int m_amount;
	
	public CAbilityBonusType(int ability_id, int amount)
	{
		m_ability_id = ability_id;
		m_amount = amount;
	}
}

public class CSkillBonusType
{
	public int m_skill_template_id;
	public int m_amount;
	
	public CSkillBonusType(int skill_template_id, int amount)
	{
		m_skill_template_id = skill_template_id;
		m_amount = amount;
	}
}

/// <summary>
/// CItemManager builds one of these per line of the icon list, taking the id from the first
/// comma-separated field and the name from the second.
/// </summary>
public class CIconTemplate
{
	public int m_icon_template_id;
	public string m_icon_template_name;
	
	public CIconTemplate(int icon_template_id, string icon_template_name)
	{
		m_icon_template_id = icon_template_id;
		m_icon_template_name = icon_template_name;
	}
}
