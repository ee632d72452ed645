/*
 * Flies a spell or missile projectile from a caster toward a target character, moving an optional
 * spawned model and particle emitter. Both constructors copy the model, bone and scale settings
 * from their component, call setup for shared state, then SetActionVariables so the base class can
 * report the hit. With zero start delay, they aim at the target's mid-height and place the
 * projectile through updatePos. update homes on the target's current position and returns false on
 * arrival, overshoot, or a missing caster or target; removeReferences nulls characters so that
 * update stops, and Destroy removes the scene objects.
 */
using System;
using UnityEngine;

// CProjectile

internal class CProjectileSpellEffect : CBasicSpellEffect
{
	private Color m_col1;
	private Vector3 m_destinationPos;
	private Vector3 m_direction;
	
	private float m_speed;
	private float m_scale;
	private double m_leaveDelay;
	private bool m_tooClose;
	
	private double m_lastElapsedTime;
	
	private float m_pc_length;
	private BONE_POSITION m_targetBone1;
	private Vector3 m_targetBone1Offset;
	private BONE_POSITION m_targetBone2;
	private Vector3 m_targetBone2Offeset;
	private GameObject m_spellObjectRoot;
	private GameObject m_spellObject;
	/// <summary>
	/// Largest renderer bounds width times m_pc_length. updatePos uses it to push the model forward
	/// along m_direction from the bone point.
	/// </summary>
	private float m_objectLength;
	
	private CCharacter m_destinationCharacter;
	private CCharacter m_caster;
	private Texture2D m_projectileSplash;
	
	/// <summary>
	/// The model is tinted with the skill colour only when the component asks for it, and is white
	/// otherwise. The emitter receives the component's orientate-to-bones flag.
	/// </summary>
	public CProjectileSpellEffect(CGame game, Color skillColour, CSkillEffectComponent component, CCharacter destinationCharacter, ATTACK_TYPE actionType, int actionID, CCharacter caster, float speed)
	{
		m_pc_length = component.m_pc_length;
		
		if(component.m_3dsFile != null)
		{
			m_spellObject = (GameObject)UnityEngine.Object.Instantiate(component.m_3dsFile);
			if(m_spellObject != null)
			{
				Renderer [] childObjects = m_spellObject.GetComponentsInChildren<Renderer>();
				if(childObjects != null)
				{
					// Keeps the maximum scaled width across all child renderers; it stays 0 if
					// there are none.
					for(int i=0; i<childObjects.Length; i++)
					{
						if((childObjects[i].bounds.size.x * m_pc_length) > m_objectLength)
							m_objectLength = childObjects[i].bounds.size.x * m_pc_length;
					}
				}
			}
			
			// The spawned model is parented to a new root, and position and rotation are applied
			// to the root.
			m_spellObjectRoot = new GameObject(component.m_3dsFile.name + " root");
			m_spellObject.transform.parent = m_spellObjectRoot.transform; 
		}
		
		m_caster = caster;
		
		m_targetBone1 = component.m_attachBone1;
		m_targetBone1Offset = component.m_attachBone1Offset;
		m_targetBone2 = component.m_attachBone2;
		m_targetBone2Offeset = component.m_attachBone2Offset;
		
		Color c = Color.white;
		if(component.m_3ds_uses_skill_colour)
		{
			c = skillColour;
		}
		
		Texture2D ps = null;
		// setup runs before m_currentPos is assigned, so its distance and direction are measured
		// from the field's current value; with zero delay, the block below sets both again from
		// the caster.
		setup(game, c, destinationCharacter, component.m_scale, component.m_startTime, speed, ps);
		SetActionVariables(actionType, actionID, caster, destinationCharacter);
		
		m_particleEmitter = null;
		// m_leaveDelay comes from the component's start time through setup. Only at zero is the
		// launch point fixed here; otherwise update keeps the projectile on the caster until the
		// delay passes.
		if(m_leaveDelay == 0)
		{
			// Mid-height is position plus scale times base height over 2. For example, scale 1.5
			// and height 2 lift the point by 1.5.
			m_currentPos = caster.GetPos() + new Vector3(0,caster.CharacterData.GetAppearance().GetScale() * caster.CharacterData.m_baseHeight/2, 0);
			m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale() * m_destinationCharacter.CharacterData.m_baseHeight/2, 0);
			Vector3 dis = m_destinationPos - m_currentPos;
			float mag = dis.magnitude;
			m_direction = dis/mag;
			
			if(m_spellObjectRoot != null)
				m_spellObjectRoot.transform.rotation = Quaternion.LookRotation(m_direction);
			
			updatePos();
		}

		if(component.m_particleEffect != null)
		{
			CUtilities.logDebug("spell projectile particle");
			// The emitter starts at the current position and is tinted with m_col1 from setup.
			m_particleEmitter = game.m_controller.m_Emitters.Append(null, component.m_particleEffect, game.m_controller.SystemcurrentTimeSeconds(), m_currentPos.x, m_currentPos.y, m_currentPos.z, component.m_scale, 5, 30, component.m_orientateToBones);
			m_particleEmitter.setTintColor(m_col1);	
		}
	}
	
	/// <summary>
	/// Missile form: the colour always comes from the component, and the emitter is not orientated
	/// to bones.
	/// </summary>
	public CProjectileSpellEffect(CGame game, CMissileComponent missileComponent, CCharacter destinationCharacter, ATTACK_TYPE actionType, int actionID, CCharacter caster, float speed)
	{
		m_pc_length = missileComponent.m_pc_length;
		
		if(missileComponent.m_3dsFile != null)
		{
			m_spellObject = (GameObject)UnityEngine.Object.Instantiate(missileComponent.m_3dsFile);
			if(m_spellObject != null)
			{
				Renderer [] childObjects = m_spellObject.GetComponentsInChildren<Renderer>();
				if(childObjects != null)
				{
					for(int i=0; i<childObjects.Length; i++)
					{
						if((childObjects[i].bounds.size.x * m_pc_length) > m_objectLength)
							m_objectLength = childObjects[i].bounds.size.x * m_pc_length;
					}
				}
			}
			
			m_spellObjectRoot = new GameObject(missileComponent.m_3dsFile.name + " root");
			m_spellObject.transform.parent = m_spellObjectRoot.transform; 
		}
		m_caster = caster;
		
		m_targetBone1 = missileComponent.m_attachBone1;
		m_targetBone1Offset = missileComponent.m_attachBone1Offset;
		m_targetBone2 = missileComponent.m_attachBone2;
		m_targetBone2Offeset = missileComponent.m_attachBone2Offset;
		
		Color c = Color.white;
		Texture2D ps = null;
		setup(game, missileComponent.m_colour, destinationCharacter, missileComponent.m_scale, missileComponent.m_startTime, speed, ps);
		SetActionVariables(actionType, actionID, caster, destinationCharacter);
		
		m_particleEmitter = null;
		if(m_leaveDelay == 0)
		{
			m_currentPos = caster.GetPos() + new Vector3(0,caster.CharacterData.GetAppearance().GetScale() * caster.CharacterData.m_baseHeight/2, 0);
			m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale() * m_destinationCharacter.CharacterData.m_baseHeight/2, 0);
			Vector3 dis = m_destinationPos - m_currentPos;
			float mag = dis.magnitude;
			m_direction = dis/mag;
			
			if(m_spellObjectRoot != null)
				m_spellObjectRoot.transform.rotation = Quaternion.LookRotation(m_direction);
			
			updatePos();
		}
		
		if(missileComponent.m_particleEffect != null)
		{
			CUtilities.logDebug("missile projectile particle");
			m_particleEmitter = game.m_controller.m_Emitters.Append(null, missileComponent.m_particleEffect, game.m_controller.SystemcurrentTimeSeconds(), m_currentPos.x, m_currentPos.y, m_currentPos.z, missileComponent.m_scale, 5, 30, false);
			m_particleEmitter.setTintColor(m_col1);	
		}
	}
	
	
	/// <summary>
	/// Stores the shared state and sets m_startTime to now, so update measures elapsed time from
	/// construction.
	/// </summary>
	private void setup(CGame game, Color col1, CCharacter destinationCharacter, float scale, double leaveDelay, float speed, Texture2D projectileSplash)
	{
		m_game = game;
		m_EffectType = SpellEffectType.EFFECT_TYPE_PROJECTILE;
		m_col1 = col1;
		m_scale = scale;
		m_leaveDelay = leaveDelay;
		m_destinationCharacter = destinationCharacter;
		
		m_projectileSplash = projectileSplash;
		
		m_destinationPos = destinationCharacter.GetModelController().m_pos + new Vector3(0, destinationCharacter.CharacterData.GetAppearance().GetScale() * destinationCharacter.CharacterData.m_baseHeight/2, 0);
		Vector3 dis = m_destinationPos - m_currentPos;
		float mag = dis.magnitude;

		// m_tooClose is set when the target is under MIN_MISSILE_DRAW_DISTANCE, which is 1.0.
		if(mag < MIN_MISSILE_DRAW_DISTANCE)
		{
			m_tooClose = true;
		}
		else
		{
			m_tooClose = false;
		}

		m_direction = (m_destinationPos - m_currentPos).normalized;
		
		m_startTime = m_game.m_controller.SystemcurrentTimeSeconds();
		if(m_spellObject != null)
		{
			// position/rotate 3DS object
		}
		
		m_lastElapsedTime = 0.0;
		m_speed = speed;
	}
	
	/// <summary>
	/// Each call re-aims at the target's current mid-height. The frame time is the elapsed time
	/// minus the previous call's elapsed time.
	/// </summary>
	public override bool update()
	{		
		if(m_destinationCharacter != null && m_caster != null)
		{
			double now = m_game.m_controller.SystemcurrentTimeSeconds();

			m_destinationPos = m_destinationCharacter.GetPos() + new Vector3(0, m_destinationCharacter.CharacterData.GetAppearance().GetScale() * m_destinationCharacter.CharacterData.m_baseHeight/2, 0);
			Vector3 newPos = m_destinationPos - m_currentPos;
			float distance = newPos.magnitude;
			
			// How far did we move this frame?
			double elapsedTime = now - m_startTime;
			double frameTime = elapsedTime - m_lastElapsedTime;
			
			// Have we reached the end?
			if(distance < (m_speed * frameTime))
			{
				// Arrival: with speed 10 and a frame of 0.05, the step is 0.5, so a remaining
				// distance of 0.4 ends the flight.
				return false;
			}
			
			Vector3 newDirection = newPos/distance;
			// Updated only after the arrival test, so the next frame measures its step from here.
			m_lastElapsedTime = elapsedTime;
			
			// Past the delay, the projectile overshoots when the dot product of the remaining
			// vector with m_direction is negative. m_direction isn't changed in this branch, so it
			// keeps the launch heading while movement follows newDirection toward the moving
			// target.
			if(elapsedTime > m_leaveDelay)
			{
				// check for overshoot
				if(Vector3.Dot(newPos, m_direction) < 0)
				{
					// overshot deaded
					// cleanup
					return false;
				}
				
				// we're pointing in the right direction - good
				// move projectile object
				m_currentPos = m_currentPos + newDirection * m_speed * (float)frameTime;
				if(m_spellObjectRoot != null)
					m_spellObjectRoot.transform.position = m_currentPos;
				
				if(m_particleEmitter != null)
					m_particleEmitter.EmitterObject.transform.position = m_currentPos;
				
				if(distance > 0.1f)
				{
					m_tooClose = false;
				}
				else
				{
					m_tooClose = true;
				}
			}
			else
			{
				// if the spell is delayed then keep it attached to its start position...
				// might be cool for the skeleton spell...
				m_direction = newDirection;
				// While delayed, the heading tracks the target and the position tracks the
				// caster's bones.
				updatePos();
				if(distance > MIN_MISSILE_DRAW_DISTANCE)
				{
					m_tooClose = false;
				}
				else
				{
					m_tooClose = true;
				}
			}
			
			// The emitter's m_pos is kept in step with the projectile in both branches.
			if(m_particleEmitter != null)
				m_particleEmitter.m_pos = m_currentPos;
		}
		else
		{
			// kill spell
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Nulling either character makes the next update return false.
	/// </summary>
	internal void removeReferences(CCharacter character)
	{
		if(m_destinationCharacter == character)
			m_destinationCharacter = null;
		if(m_caster == character)
			m_caster = null;
	}
	
	/// <summary>
	/// Launch point: NONE gives the caster's mid-height, GROUND gives the feet, and otherwise bone1
	/// is used, averaged with the feet or with bone2. Only the bone case moves the model root.
	/// </summary>
	private void updatePos()
	{
		if(m_targetBone1 == BONE_POSITION.BONE_POSITION_NONE)
		{
			m_currentPos = m_caster.GetPos() + new Vector3(0,m_caster.CharacterData.GetAppearance().GetScale() * m_caster.CharacterData.m_baseHeight/2, 0);
		}
		else if(m_targetBone1 == BONE_POSITION.BONE_POSITION_GROUND)
		{
			m_currentPos = m_caster.GetPos();
		}
		else
		{
			Vector3 pos1 = m_caster.GetModelController().getKeyBonePos(m_targetBone1, m_targetBone1Offset);
			if(m_targetBone2 == BONE_POSITION.BONE_POSITION_NONE)
			{
				m_currentPos = pos1;
			}
			else if(m_targetBone2 == BONE_POSITION.BONE_POSITION_GROUND)
			{
				// For example, bone1 at (0,2,0) with the caster at the origin gives (0,1,0).
				m_currentPos = (pos1 + m_caster.GetPos())/2;
			}
			else
			{
				m_currentPos = (pos1 + m_caster.GetModelController().getKeyBonePos(m_targetBone2, m_targetBone2Offeset))/2;
			}
			
			// The root is pushed forward by the model length along the heading.
			if(m_spellObjectRoot != null)
				m_spellObjectRoot.transform.localPosition = m_currentPos + m_direction * m_objectLength;
		}
	}

	/// <summary>
	/// Destroying the root also destroys the child model; the emitter's object is destroyed
	/// separately.
	/// </summary>
	internal void Destroy()
	{
		if(m_spellObjectRoot != null)
		{
			UnityEngine.Object.Destroy(m_spellObjectRoot);
			m_spellObjectRoot = null;
			m_spellObject = null;
		}
		
		if(m_particleEmitter != null)
		{
			UnityEngine.Object.Destroy(m_particleEmitter.EmitterObject);
		}
	}
}
