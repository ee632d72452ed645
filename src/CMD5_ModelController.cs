/*
 * Wraps one loaded CMD5_Model and drives it for a character: it chooses and starts animation
 * clips, hides and shows hand slots and their particles, moves and turns the model, and finds key
 * bone positions for effects. setAnimation is the main entry point. It compares the request with
 * m_animInfo, fetches a clip and a fallback clip from the model, and updates the idle-stand
 * bookkeeping that update() then advances each frame. Particle emitters are built once, in the
 * constructor through init(), from the rig's key bone list and the model's particle templates.
 * Every bone lookup afterwards goes through the m_keyBones list that this builds.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Values are compared with CKeyBoneInfo.m_bone_id. NONE and GROUND are answered from the model
/// position without any bone lookup in getKeyBonePos and getKeyBoneOrientation.
/// </summary>
public enum BONE_POSITION
{
	BONE_POSITION_NONE = 0,
	BONE_POSITION_GROUND = 1,
	BONE_POSITION_TORS = 2,
	BONE_POSITION_NECK = 3,
	BONE_POSITION_SHOULDER_LEFT = 4,
	BONE_POSITION_SHOULDER_RIGHT = 5,
	BONE_POSITION_UPPER_ARM_LEFT = 6,
	BONE_POSITION_UPPER_ARM_RIGHT = 7,
	BONE_POSITION_WRIST_LEFT = 8,
	BONE_POSITION_WRIST_RIGHT = 9,
	BONE_POSITION_HAND_LEFT = 10,
	BONE_POSITION_HAND_RIGHT = 11,
	BONE_POSITION_WEAPON1 = 12,
	BONE_POSITION_WEAPON2 = 13,
	BONE_POSITION_HEAD = 14,
	BONE_POSITION_END = 15,
	BONE_PARTICLE_HEAD = 16,
	BONE_PARTICLE_RFOOT = 17,
	BONE_FOOT_RIGHT = 18,
	BONE_PARTICLE_LFOOT = 19,
	BONE_FOOT_LEFT = 20,
	BONE_PARTICLE_COMBAT_TEXT = 21
}

/// <summary>
/// Pairs a rig bone id and name with the Transform found for it in the model. Lookups read the
/// transform when asked, so they follow the animated pose.
/// </summary>
class CKeyBoneInfo
{
	internal int m_bone_id;
	internal string m_bone_name;
	internal Transform m_keyBoneTransform;
	internal Vector3 m_pos;
	private Quaternion m_orient;
	
	internal CKeyBoneInfo (int bone_id, string bone_name, Transform boneTransform)
	{
		m_bone_id = bone_id;
		m_bone_name = bone_name;
		m_keyBoneTransform = boneTransform;
		
		// Quaternion's indexer covers components 0 to 3, so this zeroes all four.
		for (int i=0; i<4; i++)
			m_orient[i] = 0;
	}
}

/// <summary>
/// Bundle handed to the model through addParticle. The dummy objects are only created for templates
/// that are not oriented to bones.
/// </summary>
class CParticleAttachment
{
	internal CEmitter m_Emitter;
	
	internal CModelIDParticleComponent m_ParticleTemplate;
	internal GameObject dummy1;
	internal GameObject dummy2;
}

public class CMD5_ModelController : C3DEntity
{
	internal CCharacter Character 
	{
		get { return m_character ; }
		set { m_character = value ; }
	}
	
	/// <summary>
	/// Only the first overload of GetTextScaleForDist reads these constants; it uses the drawing
	/// distance, the minimum scale distance and the rate modifier.
	/// </summary>
	private const float HW_NPC_NAME_DRAWING_DISTANCE = 22.5f;
	private const float HW_NAME_FADEOUT_PORTION_OF_MAX_DIST = 10f;
	private const float HW_NPC_NAME_MIN_DRAWING_DISTANCE = 2.5f;
	private const float HW_NAME_FADEOUT_BEFORE_MIN_DIST = 0.5f;
	private const float HW_NPC_NAME_MIN_SCALE_DISTANCE = 0.2f;
	private const float HW_NAME_SCALE_RATE_MODIFIER = 0.7f;
	private const float HW_MAX_MODEL_TEXT_SCALE = 0.8f;
	private const float HW_MAX_MODEL_IMAGE_SCALE = 0.8f;
	
	private CCharacter m_character;
	
	//control hiding parts of the model
	private bool m_hideOffhandOutOfCombat = false;
	/// <summary>
	/// These flags record what this controller last applied to the hand slots. They are compared
	/// before hiding or showing, so the model is not asked twice for the same state.
	/// </summary>
	private bool m_offhandHidden = false;
	private bool m_mainHandHidden = false;
	
	/// <summary>
	/// Slot 5 is the slot every offhand path in this class passes. The flag set here lets
	/// HideOffhandIfRequired undo the hiding when a later animation is set.
	/// </summary>
	internal void HideOffhandForDurationOfCurrentAnimation (bool hidden)
	{
		setHiddenPartsOfType(5, hidden);
		m_offhandHidden = hidden;
	}
	internal void HideMainhandForDurationOfCurrentAnimation (bool hidden)
	{
		setHiddenPartsOfType(0, hidden);
		m_mainHandHidden = hidden;
	}
	
	/// <summary>
	/// Particles attached to the slot are switched first, then the mesh parts of the same slot.
	/// </summary>
	internal void setHiddenPartsOfType (int slot, bool hidden)
	{
		SetHiddenParticlesAttachedToSlot(slot, hidden);
		m_currentModel.SetHiddenOnPartsOfType(hidden, slot);
	}
	
	void SetHiddenParticlesAttachedToSlot(int slot, bool hidden)
	{
		m_currentModel.SetHiddenParticlesAttachedToSlot(slot, hidden);
	}
	
	/// <summary>
	/// Runs when setAnimation fetches a new clip. Without auto-hiding, a hidden offhand is simply
	/// shown again. With auto-hiding, it is shown for ATTACK1 and EMOTE_WEAPON and hidden for every
	/// other animation.
	/// </summary>
	void HideOffhandIfRequired (BASIC_ANIMATIONS newAnimation)
	{
		if (m_currentModel == null)
			return;
		if (m_offhandHidden && !m_hideOffhandOutOfCombat)
		{
			setHiddenPartsOfType(5, false);
			m_offhandHidden = false;
		}
		else if (m_hideOffhandOutOfCombat)//if this is ment to automatically hide the offhand we need to hide it in passive states
		{
			bool passiveMode = (newAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1 || newAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_EMOTE_WEAPON);
			if (passiveMode && m_offhandHidden)
			{
				// Outside the game, or while active screen 0 is showing, the offhand comes back.
				// On any other screen it stays hidden.
				if (m_Controller.m_game == null || (m_Controller.m_game != null && m_Controller.m_game.m_activeScreen == 0))
				{
					setHiddenPartsOfType(5, false);
					m_offhandHidden = false;
				}
			}
			else if (!passiveMode && !m_offhandHidden)
			{
				setHiddenPartsOfType(5, true);
				m_offhandHidden = true;
			}
			
		}
	}
	
	/// <summary>
	/// The current hand flags travel with the request, so the model receives them together with the
	/// overall hidden state.
	/// </summary>
	internal void SetHidden (bool makeHidden)
	{
		m_currentModel.SetHiddenOnAllParts(makeHidden, m_mainHandHidden,m_offhandHidden);
	}
	
	/// <summary>
	/// Used on every re-fetch, so a main hand hidden by a skill animation comes back with the next
	/// clip.
	/// </summary>
	void UnhideMainHandIfRequired ()
	{
		if (m_currentModel == null || !m_mainHandHidden)
			return;
		
		m_mainHandHidden = false;
		setHiddenPartsOfType(0, false);
	}
	
	public bool m_frozen = false;
	
	/// <summary>
	/// Only a real change does anything. Unfreezing sets speed to 1, not to any earlier speed. With
	/// no model, only the flag changes.
	/// </summary>
	public bool Frozen
	{
		set {
			if(m_frozen != value)
			{
				if(m_currentModel != null)
				{
					if(value)
					{
						SetAnimationSpeed(0.0f);
					}else
					{
						SetAnimationSpeed(1.0f);
					}
				}
				m_frozen = value;
			}
		}
	}
	/// <summary>
	/// Walks every AnimationState in the primary object's legacy Animation component.
	/// </summary>
	private void SetAnimationSpeed (float speed)
	{
	foreach (AnimationState state in m_currentModel.m_primaryObject.animation)
			state.speed = speed;
	}
	
	/// <summary>
	/// Has no effect until a model exists.
	/// </summary>
	internal Color TintColour
	{
		set
		{
			if (m_currentModel != null)
			{
				m_currentModel.TintColour = value;
			}
		}
	}

	
	//QD particles stuff
	private List <CKeyBoneInfo> m_keyBones = new List<CKeyBoneInfo>();

	/// <summary>
	/// Supplies settings, the game and screen state, system time and the emitter list.
	/// </summary>
	CController m_Controller;
	internal Vector3 m_pos;
	internal Vector3 m_destinationpos;
	bool m_animating;
	internal bool m_loopAnimation;
	float m_pace;
	internal float m_yAngle;
	/// <summary>
	/// Passed to the model on every update, and multiplied into each particle template's scale.
	/// </summary>
	internal float m_scale;
	private float m_baseHeight;
	
	private float m_selectRadius;
	private float m_selectHeight;
	internal bool m_alwaysDraw = false;
	
	/// <summary>
	/// Set on every setAnimation and setAttackAnimation call, even when no new clip is fetched.
	/// </summary>
	BASIC_ANIMATIONS m_animationNo; // animation we are playing
	int m_lastAnimationSet; // animation set last used for the banimation we are playing
	
	double current_time;
	internal bool m_playingDead = false;
	
	/// <summary>
	/// Holds the last requested animation, set and clip. setAnimation compares the next request
	/// with it.
	/// </summary>
	internal CAnim_Info m_animInfo;
	
	internal CMD5_Model m_currentModel = null;
	
	internal float IdleStandCounter 
	{
		get { return m_idleStandCounter ; }
		set { m_idleStandCounter = value ; }
	}
	
	internal bool m_bInStandAnimation = false;
	/// <summary>
	/// Read and reset by other code; update() grows it while a stand animation plays.
	/// </summary>
	private float m_idleStandCounter = 0.0f;
	/// <summary>
	/// -1 means that no idle period has started yet; otherwise the time up to which idle time
	/// has been added to the counter.
	/// </summary>
	private double m_idleStandStart = -1;
	
	/// <summary>
	/// The model is assigned before TintColour and init(), so both the tint and the particle setup
	/// reach it. Scale is applied to the model last.
	/// </summary>
	internal CMD5_ModelController(CController controller, CMD5_Model currentModel, float scale)
	{
		m_Controller = controller;
		m_currentModel = currentModel;
		m_animationNo = BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;
		m_yAngle = 0;
		m_pos = new Vector3(0,0,0);
		current_time = 0;
		m_lastAnimationSet = 0;
		m_selected = false;
		m_alwaysDraw = false;
		m_scale = scale;
		m_baseHeight = 1.8f;
		m_hideOffhandOutOfCombat = false;
		m_offhandHidden = false;
		m_mainHandHidden = false;
		TintColour = Color.white;
		
		m_frozen = false;
		m_playingDead = false;
		
		m_selectHeight = 1.8f;
		m_selectRadius = 1;
		
		init();
		if (m_currentModel != null)
		{
			m_currentModel.setScale(scale);
		}
	}
	
	private enum OVERHEAD_TEXT_TYPE
	{
		OTT_NONE = 0,
		OTT_PLAYER_CLAN,
		OTT_MOB_INFO,
		OTT_PLAYER_FRIENDLY,
		OTT_PLAYER_HOSTILE,
		OTT_MOB_FRIENDLY,
		OTT_MOB_NO_AGGRO,
		OTT_MOB_AGGRO,
	};
	
	private void init()
	{
		m_animInfo = new CAnim_Info ();
		
		loadParticleAttachments();
	}
	
	internal bool getAnimationIsAvailable (BASIC_ANIMATIONS animation, int animationSetID)
	{
		bool result = false;
		if (m_currentModel != null)
		{
			result = m_currentModel.GetAnimAvailable (animation, m_lastAnimationSet);
		}
		return result;
	}
	
	/// <summary>
	/// Returns false when there is no model. Otherwise the model is asked about ATTACK1 in the
	/// given set.
	/// </summary>
	internal bool AttackIsAvailable (int animationSetID)
	{
		bool result = false;
		if (m_currentModel != null)
		{
			result = m_currentModel.GetAnimAvailableForSubtype (BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1, animationSetID);
		}
		return result;
	}
	
	/// <summary>
	/// The clip is re-fetched when the animation or set differs, when the stored clip does not
	/// loop, or when the model has no current animation. Repeating a looping animation with the
	/// same set leaves it playing untouched. Nothing happens if the model has no mesh.
	/// </summary>
	internal void setAnimation (BASIC_ANIMATIONS animation, int animationSetID)
	{
		if (!m_currentModel.m_bMeshExists)
			return;
		
		int animationID = (int) animation;
		int animationSet = animationSetID;
		
		
		// made this a setting, so some users don't even want to check for this information
		if(!m_Controller.m_settings.GetLowMemory())
		{
			//sort idle counter if we are in/out of idle/stand animation
			if (animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND || animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE)
			{
				// Idle tracking only runs when the low-memory setting is off.
				m_bInStandAnimation = true;
				// A start time is taken only when none exists, so a repeated stand request keeps
				// the running count.
				if (m_idleStandStart == -1)
					m_idleStandStart = m_Controller.SystemcurrentTimeSeconds();
			}
			else
			{
				// Leaving stand clears both the counter and the start sentinel.
				m_idleStandCounter = 0.0f;
				m_idleStandStart = -1;
				m_bInStandAnimation = false;
			}
		}
		
		//play the requested animation
		if (m_animInfo.m_animation != animation || 
			(m_animInfo.m_anim != null && m_animInfo.m_anim.wrapMode != WrapMode.Loop) 
			|| m_animInfo.m_animationSet != animationSetID || m_currentModel.cur_animation == null)
		{
			// This may be null; the null case is logged further down.
			AnimationClip newAnim = m_currentModel.GetAnim (animationID, animationSet);
			//always reset when required or the anim looks like it isn't going to loop
			
			HideOffhandIfRequired(animation);
			// The hands are restored before the skill check below, so a skill animation still ends
			// up with both hands hidden.
			UnhideMainHandIfRequired();
			
			//reset current animation to stop it interupting 
			if (m_animInfo.m_animation == animation)
			{
				// Replaying the same animation rewinds it, so it starts again from its first
				// frame.
				resetAnimation(m_loopAnimation);
			}
			m_animInfo.Reset ();
			
			// These three skill animations hide both hands until the next re-fetch restores them.
			if (animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_SKILL_GENERAL || animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_SKILL_TOWARDS
					||	animation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_SKILL_GENERAL_LONG)
			{
				HideOffhandForDurationOfCurrentAnimation(true);
				HideMainhandForDurationOfCurrentAnimation(true);
			}
			
			if(newAnim != null)
			{
				// The fallback is stand, or attack-mode stand while the character is in combat.
				int substitue = (int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;
				if(m_character != null && m_character.GetInCombat())
				{
					substitue = (int) BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;
				}
				
				AnimationClip substituteClip = m_currentModel.GetAnim (substitue, animationSet);
				if(substituteClip == null)
				{
					Debug.LogError( "Couldn't find an fallback " + (BASIC_ANIMATIONS)substitue + " animation for " + m_Actor.getName());
				}
				
				// The fallback is skipped when it is the same clip (compared by name) or when the
				// animation is a death animation, so a death clip is played without the fallback.
				if(substituteClip != null && newAnim.name != substituteClip.name && animation != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 &&
					animation != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2)
				{
					m_currentModel.setAnimation (newAnim, substituteClip);
				}
				else
				{
					m_currentModel.setAnimation (newAnim);
				}
			}
			else
			{
				Debug.LogError ("Couldn't find a viable animation for " + m_Actor.getName());
			}
			// Stored even when null, so the next request with a non-looping or missing clip will
			// re-fetch.
			m_animInfo.m_anim = newAnim;
		}
		
		m_animationNo = animation;
		m_lastAnimationSet = animationSetID;
		m_animInfo.m_animation = animation;
		m_animInfo.m_animationSet = animationSetID;
	}
	
	/// <summary>
	/// Unlike setAnimation, this has no re-fetch check, so the attack restarts on every call. The
	/// clip comes from the rig, the fallback is always attack-mode stand, and the idle counters are
	/// left alone.
	/// </summary>
	internal void setAttackAnimation (int animationSetID)
	{
		m_animationNo = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1;
		
		HideOffhandIfRequired(BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1);
		
		UnhideMainHandIfRequired();
		
		AnimationClip newAnim = m_currentModel.GetRig().GetAttackAnimation(animationSetID);
		
		m_animInfo.m_anim = newAnim;
		m_animInfo.m_animation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1;
		m_animInfo.m_animationSet = animationSetID;
		
		if (newAnim != null)
		{
			AnimationClip substituteClip = m_currentModel.GetAnim ((int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND, animationSetID);
			if(substituteClip != null && newAnim.name != substituteClip.name)
			{
				m_currentModel.setAnimation (newAnim, substituteClip);
			}
			else
			{
				m_currentModel.setAnimation (newAnim);
			}
		}
	}
	
	internal void setLayer (int layer)
	{
		m_currentModel.setLayer (layer);
	}
	
	public BASIC_ANIMATIONS GetAnimation ()
	{
		return (m_animationNo);
	}
	
	/// <summary>
	/// The model returns the position it actually took. The label and the yaw are only touched when
	/// the angle changes.
	/// </summary>
	public Vector3 translate (Vector3 pos, float yAngle)
	{
		m_pos = m_currentModel.translate (pos);
		
		if (yAngle != m_yAngle) {
			if (m_character != null)
			{
				if (m_character.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
				{
					CUtilities.logDebug ("translate angle =" + yAngle);
				}
			}
			m_currentModel.setFloatyLabelAngle(m_Controller.m_game);
			
			m_yAngle = yAngle;
			m_currentModel.setYAngle (yAngle);
		}
		return m_pos;
	}
	
	/// <summary>
	/// Unlike translate, this always reapplies the label angle and the yaw. The setAngle call finds
	/// the angle already set and only refreshes the label again.
	/// </summary>
	public Vector3 setPos (Vector3 pos, float yAngle)
	{
		m_pos = m_currentModel.setPosition (pos);
		m_currentModel.setFloatyLabelAngle(m_Controller.m_game);
		m_currentModel.setYAngle (yAngle);
		setAngle (yAngle);
		m_yAngle = yAngle;
		
		return m_pos;
	}
	
	public void setAngle (float angle)
	{
		if( angle != m_yAngle )
		{
			m_yAngle = angle;
			m_currentModel.setYAngle (angle);
		}
		m_currentModel.setFloatyLabelAngle(m_Controller.m_game);
	}
	
	internal void EnableFloatyLabel (bool enable)
	{
		m_currentModel.FloatyLabelActive = enable;
	}
	
	internal void UpdateFloatyLabelAngle ()
	{
		m_currentModel.setFloatyLabelAngle (m_Controller.m_game);
	}
	
	public void resetAngle ()
	{
		m_currentModel.setYAngle (m_yAngle);
	}
	
	/// <summary>
	/// Each frame adds the time since the previous frame, times 100. For example, frames 0.5 s
	/// apart add 50.
	/// </summary>
	internal void update ()
	{
		m_currentModel.update (m_pos, m_scale);
		if (m_bInStandAnimation)
		{
			// Counted in hundredths of a second, as its readers take it; each frame adds only the
			// time since the last one, so a reader's reset to 0 starts the count again.
			double now = m_Controller.SystemcurrentTimeSeconds();
			m_idleStandCounter += (float)((now - m_idleStandStart) * 100.0);
			m_idleStandStart = now;
		}
	}
	
	/// <summary>
	/// For example, with m_pos (2,0,3) and offset (0,0.5,0): NONE gives (2,1.5,3) and GROUND gives
	/// (2,0.5,3). A matched bone gives its world position plus the offset.
	/// </summary>
	internal Vector3 getKeyBonePos (BONE_POSITION bone_id, Vector3 offset)
	{
		if (bone_id == BONE_POSITION.BONE_POSITION_NONE)
		{
			return m_pos + offset + Vector3.up;
		}
		if (bone_id == BONE_POSITION.BONE_POSITION_GROUND)
		{
			return m_pos + offset;
		}
		for (int i = 0; i < m_keyBones.Count; i++)
		{
			if (m_keyBones [i].m_bone_id == (int) bone_id && m_keyBones [i].m_keyBoneTransform != null)
			{
				Vector3 keyBonePos = m_keyBones [i].m_keyBoneTransform.position + offset;
				return keyBonePos;
			}
		}
		
		// When no key bone matches, the offset is ignored and the result is one unit above m_pos.
		return m_pos + new Vector3(0,1,0);
	}
	
	/// <summary>
	/// Existing attachments are cleared through the model, and key bones are appended from the rig
	/// for every name the model can resolve. Then each particle template gets an emitter. Oriented
	/// templates attach to their first bone; the others attach to the root and carry two offset
	/// dummy objects.
	/// </summary>
	internal void loadParticleAttachments ()
	{
		CUtilities.logDebug("Load particle attachments");
		//clear old particle attachments
		clearParticleAttachments ();
		
		if (m_currentModel != null && m_currentModel.GetRig() != null)
		{
			//get the rig file default configuration
			//links key bones in the code to bones in the model
			CRigFileIDStorage rigInfo = m_currentModel.GetRig().m_baseRigInfo;
			
			if (rigInfo != null)
			{
				for (int i = 0; i < rigInfo.m_keyBones.Count; i++)
				{
					Transform boneTransform = m_currentModel.SearchForBone(rigInfo.m_keyBones [i].m_bone_name);
					if (boneTransform != null)
					{
						CKeyBoneInfo keyBone = new CKeyBoneInfo (rigInfo.m_keyBones [i].m_bone_id, rigInfo.m_keyBones [i].m_bone_name, boneTransform);
						m_keyBones.Add (keyBone);
					}
				}
			}
		}
		
		//goes through the model's custom particles and inits the actual emitters/particle systems
		for (int i = 0; i < m_currentModel.m_particleTemplates.Count; i++)
		{
			CModelIDParticleComponent particleTemplate = m_currentModel.m_particleTemplates [i];
			CEmitter emitter = null;
			CParticleAttachment attachmentPoints = new CParticleAttachment();
			// If SearchForBone returns null, reading .gameObject throws. The catch logs it,
			// attachTo stays null, and the root is used instead.
			if (particleTemplate.m_orientateToBones)
			{
				GameObject attachTo = null;
				
				//orientation on however many bones
				for (int k = 0; k < m_keyBones.Count; k++)
				{
					if (m_keyBones [k].m_bone_id == (int) particleTemplate.m_attachBone1)
					{
						try
						{
							Transform bone = m_currentModel.SearchForBone (m_keyBones [k].m_bone_name);
							attachTo = bone.gameObject;
							
						}
						catch (Exception e)
						{
							CUtilities.logDebug ("failed to find " + m_keyBones [k].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
						}
						break;
					}
				}
				if (attachTo == null)
				{
					//if the bone didn't exist just attach to the model root
					attachTo = m_currentModel.m_rootObject;
				}
				
				// Emitter scale is the template scale times the model scale; for example 0.5 × 2
				// gives 1.
				emitter = m_Controller.m_Emitters.Append (attachTo, particleTemplate, m_Controller.SystemcurrentTimeSeconds(),particleTemplate.m_scale * m_scale, 5.0f);
			}
			else
			{
				//dummy attach point on 2 bones
				for (int k = 0; k < m_keyBones.Count; k++)
				{
					// If both attach bones are the same id, one key bone entry fills dummy1 and
					// then dummy2 before the loop breaks.
					if (m_keyBones [k].m_bone_id == (int) particleTemplate.m_attachBone1)
					{
						try
						{
							Transform bone1 = m_currentModel.SearchForBone (m_keyBones [k].m_bone_name);
							attachmentPoints.dummy1 = new GameObject("dummy1");
							attachmentPoints.dummy1.transform.parent = bone1;
							attachmentPoints.dummy1.transform.localPosition = particleTemplate.m_attachBone1Offset;
						}
						catch (Exception e)
						{
							CUtilities.logDebug ("failed to find " + m_keyBones [k].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
						}
						// The search only ends once both dummy attach points have been created.
						if (attachmentPoints.dummy1 != null && attachmentPoints.dummy2 != null)
							break;
					}
					if (m_keyBones [k].m_bone_id == (int) particleTemplate.m_attachBone2)
					{
						try
						{
							Transform bone2 = m_currentModel.SearchForBone (m_keyBones [k].m_bone_name);
							attachmentPoints.dummy2 = new GameObject("dummy2");
							attachmentPoints.dummy2.transform.parent = bone2;
							attachmentPoints.dummy2.transform.localPosition = particleTemplate.m_attachBone2Offset;
						}
						catch (Exception e)
						{
							CUtilities.logDebug ("failed to find " + m_keyBones [k].m_bone_name + " in " + m_currentModel.m_rootObject.name + "\n" + e.Message + "\n" + e.StackTrace);
						}
						if (attachmentPoints.dummy1 != null && attachmentPoints.dummy2 != null)
							break;
					}
				}
				// Non-oriented emitters always sit on the model root; only the dummies follow the
				// bones.
				emitter = m_Controller.m_Emitters.Append (m_currentModel.m_rootObject, particleTemplate, m_Controller.SystemcurrentTimeSeconds(), particleTemplate.m_scale * m_scale, 5.0f);
			}
			attachmentPoints.m_Emitter = emitter;
			// A template whose emitter could not be created is not registered with the model.
			if (emitter != null)
			{
				attachmentPoints.m_ParticleTemplate = particleTemplate;
				attachmentPoints.m_Emitter.m_orientated = particleTemplate.m_orientateToBones;
				m_currentModel.addParticle (attachmentPoints);
			}
		}
	}
	
	private void clearParticleAttachments ()
	{
		m_currentModel.clearParticleAttachments();
	}
	
	/// <summary>
	/// A looping animation never counts as finished. Otherwise the model's completion test decides.
	/// </summary>
	internal bool AnimationFinished ()
	{
		if (m_loopAnimation)
			return false;
		
		if (m_animInfo != null)
		{
			if (m_currentModel.isAnimationComplete())
			{
				return true;
			}
		}
		return (false);
	}
	
	public void DestroyModel ()
	{
		m_currentModel.DestroyGameObjects(true);
	}
	
	internal float GetCurrentAnimationProgress()
	{
		return m_currentModel.GetCurrentAnimationProgress();
		
	}
	
	/// <summary>
	/// Unlike AnimationFinished, this ignores m_loopAnimation and only asks whether the model is
	/// playing.
	/// </summary>
	internal bool isAnimationComplete()
	{
		return !m_currentModel.isPlaying();
	}
	
	internal BASIC_ANIMATIONS GetCurrentAnimationID ()
	{
		return m_animationNo;
	}
	
	internal void SetHeight (float newVal)
	{
		m_baseHeight = newVal;
	}
	
	private float GetHeight ()
	{
		return m_baseHeight;
	}
	
	/// <summary>
	/// Turning this on hides the offhand at once, unless the current animation is attack-mode stand
	/// or ATTACK1. Turning it off shows the offhand again.
	/// </summary>
	internal void SetHideOffhandOutOfCombat (bool newVal)
	{
		m_hideOffhandOutOfCombat = newVal;
		if (m_currentModel != null)
		{
			if (m_hideOffhandOutOfCombat && !m_offhandHidden)
			{
				if (m_animationNo != BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND && m_animationNo != BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1)
				{
					setHiddenPartsOfType(5,true);
					m_offhandHidden = true;
				}
			}
			else if (!m_hideOffhandOutOfCombat && m_offhandHidden)
			{
				setHiddenPartsOfType(5, false);
				m_offhandHidden = false;
			}
		}
	}
	
	internal bool GetHideOffhandOutOfCombat ()
	{
		return m_hideOffhandOutOfCombat;
	}
	
	internal bool GetOffhandHidden ()
	{
		return m_offhandHidden;
	}
	
	/// <summary>
	/// Changes only the flag. The model's parts are not touched, so later hide and show checks act
	/// on this value.
	/// </summary>
	internal void SetOffhandHidden (bool newVal)
	{
		m_offhandHidden = newVal;
	}
	
	/// <summary>
	/// Gives identity for NONE, GROUND and unmatched ids; otherwise the bone's world rotation.
	/// </summary>
	internal Quaternion getKeyBoneOrientation (BONE_POSITION bone_id)
	{
		if (bone_id == BONE_POSITION.BONE_POSITION_NONE)
		{
			return Quaternion.identity;
		}
		if (bone_id == BONE_POSITION.BONE_POSITION_GROUND)
		{
			return Quaternion.identity;
		}
		for (int i = 0; i < m_keyBones.Count; i++)
		{
			if (m_keyBones [i].m_bone_id == (int) bone_id && m_keyBones [i].m_keyBoneTransform != null)
			{
				Quaternion orient = m_keyBones [i].m_keyBoneTransform.rotation;
				return orient;
			}
		}
		
		return Quaternion.identity;
	}
	
	
	
	/// <summary>
	/// Scale is 1 up to 0.2 units, then 1 − (dist − 0.2)·0.7/22.3, clamped to [0.4, 1]. For
	/// example, dist 11.35 gives 0.65, and dist 22.5 gives 0.3, clamped to 0.4.
	/// </summary>
	private float GetTextScaleForDist (float dist)
	{
		//get modifyer based on range
		float maxScale = 1.0f;
		float minScale = 0.4f;
		float mindistance = HW_NPC_NAME_MIN_SCALE_DISTANCE;
		
		//the name is going to be always within our range
		float scale = maxScale;
		if (dist > mindistance)
		{
			scale *= (1 - (dist - mindistance)*HW_NAME_SCALE_RATE_MODIFIER / (HW_NPC_NAME_DRAWING_DISTANCE - mindistance));
			if (scale > maxScale)
				scale = maxScale;
			if (scale < minScale)
				scale = minScale;
		}
		return scale;
	}
	
	/// <summary>
	/// Same curve with the limits passed in. If farDistCutOff is below closeDistCutOff, the slope
	/// turns positive and the upper clamp holds the result at 1.
	/// </summary>
	private float GetTextScaleForDist (float dist, float closeDistCutOff, float farDistCutOff, float minValue, float scaleModifyer)
	{
		//get modifyer based on range
		float maxScale = 1.0f;
		float minScale = minValue;
		float mindistance = closeDistCutOff;
		float closeDistance = farDistCutOff;
		
		//the name is going to be always within our range
		float scale = maxScale;
		if (dist > mindistance)
		{
			scale *= (1 - (dist - mindistance)*scaleModifyer / (closeDistance - mindistance));
			if (scale > maxScale)
				scale = maxScale;
			if (scale < minScale)
				scale = minScale;
		}
		return scale;
	}
	
	/// <summary>
	/// Only records looping in both this controller and m_animInfo. AnimationFinished reads
	/// m_loopAnimation.
	/// </summary>
	internal void playAnimation(bool reset, bool looping)
	{
		m_animating = true;
		m_animInfo.anim_looping = looping;
		m_loopAnimation = looping;
	}
	
	/// <summary>
	/// Clearing cur_animation forces the next setAnimation call to fetch the clip again.
	/// </summary>
	internal void resetAnimation(bool looping)
	{
		m_animInfo.Reset ();
		if (m_currentModel.m_primaryObject != null && m_currentModel.m_primaryObject.animation != null)
		{
			m_currentModel.m_primaryObject.animation.Rewind ();
		}
		if(m_currentModel != null)
		{
			m_currentModel.cur_animation = null;
		}
		
		
		m_loopAnimation = looping;
	}
}
