using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads TextFiles/skill_effects.txt when it is constructed, in the form of missiles.txt: a
/// header line "config id,component count,sound action id,blocking time in seconds" followed by
/// exactly that many component lines (see CSkillEffectComponent). It starts the skill effects
/// that the characters play and steps them every frame.
/// </summary>
internal class CSkillEffectConfigManager
{
	private CGame m_game;
	private List<CSkillEffectConfig> m_configs = new List<CSkillEffectConfig>();
	private List<CSkillEffect> m_activeEffects = new List<CSkillEffect>();

	internal CSkillEffectConfigManager(CGame game)
	{
		m_game = game;
		TextAsset st = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/skill_effects.txt");
		using (StringReader reader = new StringReader(st.text))
		{
			string header;
			while ((header = reader.ReadLine()) != null)
			{
				string[] sections = header.Split(',');
				int configID = int.Parse(sections[0]);
				int componentCount = int.Parse(sections[1]);
				HW_SOUND_EFFECT_ID soundActionID = (HW_SOUND_EFFECT_ID)int.Parse(sections[2]);
				double blockingTime = double.Parse(sections[3], System.Globalization.CultureInfo.InvariantCulture);
				CSkillEffectConfig config = new CSkillEffectConfig(configID, soundActionID, blockingTime);
				for (int count = 0; count < componentCount; count++)
				{
					config.m_components.Add(new CSkillEffectComponent(game, reader.ReadLine()));
				}
				m_configs.Add(config);
			}
		}
	}

	private CSkillEffectConfig getConfig(int configID)
	{
		for (int i = 0; i < m_configs.Count; i++)
		{
			if (m_configs[i].m_configID == configID)
			{
				return m_configs[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Starts the effect of this config from the caster at the target. Null when the config is
	/// not known.
	/// </summary>
	internal CSkillEffect addEffect(int configID, CCharacter caster, CCharacter target, ATTACK_TYPE actionType, int actionID, Color skillColour)
	{
		CSkillEffectConfig config = getConfig(configID);
		if (config == null)
		{
			CUtilities.logDebug("no skill effect config " + configID);
			return null;
		}
		CSkillEffect effect = new CSkillEffect(m_game, config, caster, target, actionType, actionID, skillColour);
		m_activeEffects.Add(effect);
		return effect;
	}

	/// <summary>
	/// Steps every running effect; a finished one reports to its caster and is removed.
	/// </summary>
	internal void update()
	{
		for (int i = m_activeEffects.Count - 1; i >= 0; i--)
		{
			if (!m_activeEffects[i].update())
			{
				m_activeEffects[i].Finish();
				m_activeEffects.RemoveAt(i);
			}
		}
	}
}
