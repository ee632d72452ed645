using System;
using UnityEngine;

/// <summary>
/// One visual part of a skill effect, built from one comma-separated component line of
/// skill_effects.txt (see CSkillEffectConfigManager), in the order of a missile component line
/// with the skill's own fields after it:
///    0 component id, 1 3DS config id (-1: none), 2 particle config id (-1: none),
///    3 kind (SpellEffectType), 4 scale, 5 first bone (BONE_POSITION), 6-8 its offset x,y,z,
///    9 second bone, 10-12 its offset x,y,z, 13 start delay in seconds, 14 projectile length,
///   15 tinted with the skill's colour (0/1), 16 particles orientated to the bones (0/1),
///   17 duration in seconds (for the non-projectile kinds), 18 speed (for a projectile).
/// A missing or non-numeric field throws, as for the missile table.
/// </summary>
internal class CSkillEffectComponent
{
	internal int m_component_id;
	internal GameObject m_3dsFile = null;
	internal CParticleFileConfig m_particleEffect = null;
	internal SpellEffectType m_effectType;
	internal float m_scale = 0.0f;
	internal BONE_POSITION m_attachBone1 = BONE_POSITION.BONE_POSITION_NONE;
	internal Vector3 m_attachBone1Offset = Vector3.zero;
	internal BONE_POSITION m_attachBone2 = BONE_POSITION.BONE_POSITION_NONE;
	internal Vector3 m_attachBone2Offset = Vector3.zero;
	internal double m_startTime = 0.0;
	internal float m_pc_length = 0.0f;
	internal bool m_3ds_uses_skill_colour = false;
	internal bool m_orientateToBones = false;
	internal double m_duration = 0.0;
	internal float m_speed = 0.0f;

	internal CSkillEffectComponent(CGame game, string detString)
	{
		string[] sections = detString.Split(',');
		m_component_id = int.Parse(sections[0]);
		int configID = int.Parse(sections[1]);
		C3DSConfigs configToLoad = null;
		for (int count = 0; count < game.m_controller.m_3DSConfigs.Count; count++)
		{
			if (game.m_controller.m_3DSConfigs[count].m_configID == configID)
			{
				configToLoad = game.m_controller.m_3DSConfigs[count];
				break;
			}
		}
		if (configToLoad != null)
		{
			try
			{
				m_3dsFile = (GameObject)Resources.Load("Props/" + configToLoad.m_mipConfigArray[0].m_strfilename);
			}
			catch (Exception)
			{
				CUtilities.logDebug("failed to load skill effect object " + configToLoad.m_mipConfigArray[0].m_strfilename);
			}
		}
		m_particleEffect = game.m_controller.m_ParticleFileConfigManager.getConfig(int.Parse(sections[2]));
		m_effectType = (SpellEffectType)int.Parse(sections[3]);
		m_scale = float.Parse(sections[4], System.Globalization.CultureInfo.InvariantCulture);
		m_attachBone1 = (BONE_POSITION)int.Parse(sections[5]);
		m_attachBone1Offset = new Vector3(float.Parse(sections[6], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[7], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[8], System.Globalization.CultureInfo.InvariantCulture));
		m_attachBone2 = (BONE_POSITION)int.Parse(sections[9]);
		m_attachBone2Offset = new Vector3(float.Parse(sections[10], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[11], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[12], System.Globalization.CultureInfo.InvariantCulture));
		m_startTime = double.Parse(sections[13], System.Globalization.CultureInfo.InvariantCulture);
		m_pc_length = float.Parse(sections[14], System.Globalization.CultureInfo.InvariantCulture);
		m_3ds_uses_skill_colour = int.Parse(sections[15]) == 1;
		m_orientateToBones = int.Parse(sections[16]) == 1;
		m_duration = double.Parse(sections[17], System.Globalization.CultureInfo.InvariantCulture);
		m_speed = float.Parse(sections[18], System.Globalization.CultureInfo.InvariantCulture);
	}
}
