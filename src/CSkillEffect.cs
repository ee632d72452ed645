using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One playing skill effect: its config, and a spell visual for each component, a projectile
/// flying to the target or an effect placed on the target (on the caster when there is none).
/// When all its visuals have ended it tells the caster once, so that the caster shows the
/// damage that waited for it.
/// </summary>
internal class CSkillEffect
{
	internal CSkillEffectConfig m_skillEffectConfig;

	private CGame m_game;
	private List<CProjectileSpellEffect> m_projectiles = new List<CProjectileSpellEffect>();
	private List<CBasicSpellEffect> m_placedEffects = new List<CBasicSpellEffect>();
	private List<GameObject> m_placedObjects = new List<GameObject>();
	/// <summary>
	/// Holds who did what to whom, for the one report at the end.
	/// </summary>
	private CBasicSpellEffect m_reporter;

	internal CSkillEffect(CGame game, CSkillEffectConfig config, CCharacter caster, CCharacter target, ATTACK_TYPE actionType, int actionID, Color skillColour)
	{
		m_game = game;
		m_skillEffectConfig = config;

		m_reporter = new CBasicSpellEffect();
		m_reporter.m_game = game;
		m_reporter.SetActionVariables(actionType, actionID, caster, target);

		double now = game.m_controller.SystemcurrentTimeSeconds();
		for (int i = 0; i < config.m_components.Count; i++)
		{
			CSkillEffectComponent component = config.m_components[i];
			if (component.m_effectType == SpellEffectType.EFFECT_TYPE_PROJECTILE && target != null && caster != null && target.GetModelController() != null)
			{
				m_projectiles.Add(new CProjectileSpellEffect(game, skillColour, component, target, actionType, actionID, caster, component.m_speed));
			}
			else
			{
				AddPlacedEffect(component, (target != null) ? target : caster, skillColour, now);
			}
		}
	}

	private void AddPlacedEffect(CSkillEffectComponent component, CCharacter onCharacter, Color skillColour, double now)
	{
		CBasicSpellEffect effect = new CBasicSpellEffect();
		effect.m_game = m_game;
		effect.m_EffectType = component.m_effectType;
		effect.m_startTime = now + component.m_startTime;
		effect.m_duration = component.m_duration;
		effect.m_currentPos = GetPlacePosition(component, onCharacter);
		m_placedEffects.Add(effect);

		Color tint = component.m_3ds_uses_skill_colour ? skillColour : Color.white;
		if (component.m_3dsFile != null)
		{
			GameObject placed = (GameObject)Object.Instantiate(component.m_3dsFile);
			placed.transform.position = effect.m_currentPos;
			placed.transform.localScale = new Vector3(component.m_scale, component.m_scale, component.m_scale);
			Renderer[] renderers = placed.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i].material != null)
				{
					renderers[i].material.color = tint;
				}
			}
			m_placedObjects.Add(placed);
		}
		if (component.m_particleEffect != null)
		{
			effect.m_particleEmitter = m_game.m_controller.m_Emitters.Append(null, component.m_particleEffect, now, effect.m_currentPos.x, effect.m_currentPos.y, effect.m_currentPos.z, component.m_scale, 5, 30, component.m_orientateToBones);
			effect.m_particleEmitter.setTintColor(tint);
		}
	}

	/// <summary>
	/// Mid-height of the character, its feet, one bone, or half way between a bone and the
	/// feet or between two bones, as for a projectile's start.
	/// </summary>
	private Vector3 GetPlacePosition(CSkillEffectComponent component, CCharacter character)
	{
		if (character == null)
		{
			return Vector3.zero;
		}
		Vector3 feet = character.GetPos();
		if (component.m_attachBone1 == BONE_POSITION.BONE_POSITION_NONE)
		{
			return feet + new Vector3(0, character.CharacterData.GetAppearance().GetScale() * character.CharacterData.m_baseHeight / 2, 0);
		}
		if (component.m_attachBone1 == BONE_POSITION.BONE_POSITION_GROUND || character.GetModelController() == null)
		{
			return feet;
		}
		Vector3 pos1 = character.GetModelController().getKeyBonePos(component.m_attachBone1, component.m_attachBone1Offset);
		if (component.m_attachBone2 == BONE_POSITION.BONE_POSITION_NONE)
		{
			return pos1;
		}
		if (component.m_attachBone2 == BONE_POSITION.BONE_POSITION_GROUND)
		{
			return (pos1 + feet) / 2;
		}
		return (pos1 + character.GetModelController().getKeyBonePos(component.m_attachBone2, component.m_attachBone2Offset)) / 2;
	}

	/// <summary>
	/// Seconds for which the caster is busy with this effect.
	/// </summary>
	internal double GetBlockingTime()
	{
		return m_skillEffectConfig.m_blockingTime;
	}

	/// <summary>
	/// Steps the visuals, removing those that have ended. False once none is left.
	/// </summary>
	internal bool update()
	{
		for (int i = m_projectiles.Count - 1; i >= 0; i--)
		{
			if (!m_projectiles[i].update())
			{
				m_projectiles[i].Destroy();
				m_projectiles.RemoveAt(i);
			}
		}
		for (int i = m_placedEffects.Count - 1; i >= 0; i--)
		{
			if (!m_placedEffects[i].update())
			{
				if (m_placedEffects[i].m_particleEmitter != null)
				{
					Object.Destroy(m_placedEffects[i].m_particleEmitter.EmitterObject);
				}
				m_placedEffects.RemoveAt(i);
			}
		}
		if (m_placedEffects.Count == 0)
		{
			for (int i = 0; i < m_placedObjects.Count; i++)
			{
				Object.Destroy(m_placedObjects[i]);
			}
			m_placedObjects.Clear();
		}
		return m_projectiles.Count > 0 || m_placedEffects.Count > 0;
	}

	/// <summary>
	/// Tells the caster that the effect has reached its target.
	/// </summary>
	internal void Finish()
	{
		m_reporter.ReportBack();
	}
}
