using System.Collections.Generic;

/// <summary>
/// One skill effect of skill_effects.txt: the sound that its action plays, how long it keeps the
/// caster busy, and its visual components.
/// </summary>
internal class CSkillEffectConfig
{
	internal int m_configID;
	internal HW_SOUND_EFFECT_ID m_soundActionID;
	/// <summary>
	/// Seconds for which the caster cannot start another action.
	/// </summary>
	internal double m_blockingTime;
	internal List<CSkillEffectComponent> m_components = new List<CSkillEffectComponent>();

	internal CSkillEffectConfig(int configID, HW_SOUND_EFFECT_ID soundActionID, double blockingTime)
	{
		m_configID = configID;
		m_soundActionID = soundActionID;
		m_blockingTime = blockingTime;
	}
}
