using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Base for every on-screen character; type checks throughout go through the virtual
/// GetCharacterType, which returns NONE at this level, and the mob branches cast this to
/// CNonPlayerCharacter.
/// </summary>
internal class CCharacter 
{
	/// <summary>
	/// NONE is -1 so the real types start at zero; TakeDamage counts both player values as players,
	/// and the value is cast to int when sent as the target type of an item-use request.
	/// </summary>
	public enum CHARACTER_TYPE 
	{
		CHARACTER_TYPE_NONE = -1,
		CHARACTER_TYPE_THE_PLAYER = 0,
		CHARACTER_TYPE_OTHER_PLAYER,
		CHARACTER_TYPE_MOB
	};//CHARACTER_TYPE;

	/// <summary>
	/// DEAD is set by Update; COMBAT and TALKING are entered through StartAttacking and
	/// StartTalking and left through StopBehaviorState, which falls back to NORMAL.
	/// </summary>
	public enum CHARACTER_BEHAVIOUR_STATE 
	{
		CHARACTER_BEHAVIOUR_STATE_NONE = 0,
		CHARACTER_BEHAVIOUR_STATE_NORMAL,
		CHARACTER_BEHAVIOUR_STATE_TALKING,
		CHARACTER_BEHAVIOUR_STATE_COMBAT,
		CHARACTER_BEHAVIOUR_STATE_ATTACKING,
		CHARACTER_BEHAVIOUR_STATE_DEAD,
		CHARACTER_BEHAVIOUR_STATE_STANDING,

	};//CHARACTER_BEHAVIOUR_STATE;

	public enum CHARACTER_SKILLS
	{
		CHARACTER_SKILLS_NONE = -1,
		CHARACTER_SKILLS_ATTACK = 0,
		CHARACTER_SKILLS_HEAL,		
	}//CHARACTER_SKILLS;


	/// <summary>
	/// ReportDamage sets SUCCESS and then overwrites it with FAILED when the reported skill ID is
	/// negative.
	/// </summary>
	public enum CHARACTER_SKILLS_STATUS 
	{
		CHARACTER_SKILLS_STATUS_NONE = 0,
		CHARACTER_SKILLS_STATUS_CHARGING,
		CHARACTER_SKILLS_STATUS_SUCCESS,
		CHARACTER_SKILLS_STATUS_FAILED 
	}//CHARACTER_SKILLS_STATUS;

	
	/// <summary>
	/// Turns world speed into run playback speed in Move: at 3.5 units per second the run plays at
	/// 3.5 × 0.21 = 0.735.
	/// </summary>
	protected const float HW_C_CHARACTER_RUN_ANIMATION_OFFSET = 0.21f;
	protected const float HW_C_CHARACTER_WALK_ANIMATION_OFFSET = 0.5f;
	protected const float HW_C_CHARACTER_RUN_START_SPEED = 4.5f;
	protected const float HW_C_CHARACTER_RUN_STOP_SPEED = 4.0f;
	/// <summary>
	/// One value with three uses: the gap between pending-damage clean-ups in Update, the age past
	/// which CleanUpPendingDamage plays a queued report, and how long a zero-health character waits
	/// for its final damage before dying anyway.
	/// </summary>
	protected const float HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME = 5.0f;
	protected const float HW_CHAR_DAMAGE_TEXT_SCALE = 0.64f;
	protected const float HW_CHAR_DAMAGE_ICON_SCALE = 0.48f;
	
	protected const float C_CHARACTER_DAMAGE_X = 0.0f;
	/// <summary>
	/// Height a damage text rises above initY before UpdateDamageText destroys it; it is also the
	/// span its scale and fade are measured against.
	/// </summary>
	static internal float C_CHARACTER_DAMAGE_ENDING_DIFF_Y = 1.0f;
	/// <summary>
	/// Rise per unit of game tick, multiplied by the carry modifier in UpdateDamageText.
	/// </summary>
	static internal float C_CHARACTER_DAMAGE_INCREMENT_Y = 0.5f;
	/// <summary>
	/// Fallback start height for damage text, replaced by base height × appearance scale whenever
	/// character data exists.
	/// </summary>
	static internal float C_CHARACTER_DAMAGE_STARTING_Y = 2.0f;

	/// <summary>
	/// Far end of the name-scaling range in the one-argument GetTextScaleForDist.
	/// </summary>
	static internal float HW_NPC_NAME_DRAWING_DISTANCE = 22.5f;
	static internal float HW_NAME_FADEOUT_BEFORE_MIN_DIST = 0.5f;
	static internal float HW_NAME_FADEOUT_PORTION_OF_MAX_DIST = 10.0f;
	static internal float HW_NPC_NAME_MIN_DRAWING_DISTANCE = 2.5f;
	/// <summary>
	/// Distance below which names keep full scale; changeNameSize also adds it to the user's
	/// overhead text scale setting.
	/// </summary>
	static internal float HW_NPC_NAME_MIN_SCALE_DISTANCE = 0.2f;
	/// <summary>
	/// Share of the scale lost across the whole span: at the far end a name drops to 1 - 0.7 = 0.3,
	/// which the 0.4 floor then raises.
	/// </summary>
	static internal float HW_NAME_SCALE_RATE_MODIFIER = 0.7f;
	
	/// <summary>
	/// Squared x/z distance a target must exceed before a projectile is launched; at zero it only
	/// excludes a target on exactly the same spot.
	/// </summary>
	private const float HW_CHAR_MIN_PROJECTILE_RANGE = 0.0f;

	/// <summary>
	/// Smallest vertical gap AddNewDamageText keeps between a new damage text and the one shown
	/// just before it.
	/// </summary>
	private const float HW_MIN_DAMAGE_SPACE = 0.3f;

	private const float HW_BASE_ATTACK_SPEED = 1.0f;

	private const string HW_MISS_TEXT = "miss";	
	private const string HW_DODGE_TEXT = "dodge";
	private const string HW_BLOCK_TEXT = "block";
	private const string HW_PARRY_TEXT = "parry";

	
	
	private const float HW_DAMAGE_MIN_DRAWING_DISTANCE = 1.0f;					
	/// <summary>
	/// Band beyond the 1-unit hide distance in DrawLatestDamage over which the icon alpha fades in.
	/// </summary>
	private const float HW_DAMAGE_FADEOUT_BEFORE_MIN_DIST = 0.5f;
	/// <summary>
	/// Band beyond the hide distance over which damage text is shrunk, never below
	/// HW_DAMAGE_LOWEST_SCALE.
	/// </summary>
	private const float HW_DAMAGE_SCALE_BEFORE_MIN_DIST = 2.0f;
	private const float HW_DAMAGE_LOWEST_SCALE = 0.5f;

	
	/// <summary>
	/// Animation progress past which UpdateAttacks lands the hit; SetSubType switches to the bow
	/// value for bow wielders and back for any other weapon.
	/// </summary>
	private const float HW_DEFAULT_DAMAGE_ANIM_PROGRESS = 0.5f;	
	private const float HW_BOW_DAMAGE_ANIM_PROGRESS = 0.579f;

	private const float HW_WAIT_ONCE_IN_RANGE_TIME = 5.0f; //seconds before giving up if target stops moving towards you, but remaining still

	/// <summary>
	/// UpdateCombat stops at 80% of the skill or attack range, but never more than
	/// HW_RANGE_MAX_DECREASE short of it, so the target is still in range after small drifts.
	/// </summary>
	private const float HW_RANGE_DECREASE_PERCENT = .8f;
	private const float HW_RANGE_MAX_DECREASE = 1f;

	//status types
	const int STATUS_EFFECT_TYPE_HIDE = 9;
	/// <summary>
	/// Effect type codes compared with m_statusEffectTemplate.m_effectType in updateStatusEffects
	/// and SetCharacterTarget.
	/// </summary>
	const int STATUS_EFFECT_TYPE_INVISIBILITY = 19;
	const int STATUS_EFFECT_TYPE_CAMO = 22;
	const int STATUS_EFFECT_TYPE_CAMO2 = 26;
	const int STATUS_EFFECT_TYPE_FREEZE = 28;
	const int STATUS_EFFECT_TYPE_PLAY_DEAD = 29;
	const int STATUS_EFFECT_TYPE_STUN_2 = 31;

	
	internal const int C_CHARACTER_MIN_DISTANCE_TO_START_RUNNING = 1;

	/// <summary>
	/// Walk-cycle points at which footsteps sound; a step plays when progress lands between a start
	/// and start plus the 0.2 threshold, so 0.085 to 0.285 and 0.585 to 0.785.
	/// </summary>
	private const float PLAYER_FOOTSTEP_1_PROGRESS_START = 0.085f;
	private const float PLAYER_FOOTSTEP_2_PROGRESS_START = 0.585f;
	private const float PLAYER_FOOTSTEP_ERROR_THRESHOLD = 0.2f;

	/// <summary>
	/// Run-cycle windows 0.45 to 0.65 and 0.95 to 1.15; the top of the second lies past 1.0, and
	/// TimeToPlayFootsteps reaches it by adding 1 to a progress that has wrapped round.
	/// </summary>
	private const float PLAYER_RUN_FOOTSTEP_1_PROGRESS_START = 0.45f;
	private const float PLAYER_RUN_FOOTSTEP_2_PROGRESS_START = 0.95f;
	private const float PLAYER_RUN_FOOTSTEP_ERROR_THRESHOLD = 0.2f;

	/// <summary>
	/// Set when the target or model changes; Update then pushes the floating label details once and
	/// clears it.
	/// </summary>
	public bool m_refreshFloatyInfo = false;
	private float m_damageAnimationProgress;
	/// <summary>
	/// Set when UpdateCombat finds the attack target in range with no pending action; for
	/// HW_WAIT_ONCE_IN_RANGE_TIME after it UpdateCombat returns at once, and zero means no wait is
	/// running.
	/// </summary>
	private double m_reachedAttackRangeTime;
	
	protected CHARACTER_SKILLS_STATUS m_currentSkillStatus = CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_NONE;

	/// <summary>
	/// Consecutive Move steps whose final position strayed from the intended one by more than 10%
	/// of the step; any accurate step resets it to zero.
	/// </summary>
	protected int m_movementErrors = 0;
	
	/// <summary>
	/// Set by CheckPendingDamageValues when a skill or attack report is still queued.
	/// </summary>
	protected bool m_attackDamagePending;
	protected bool m_skillDamagePending;
	protected double m_timeOfLastPendingDamageCheck;
	/// <summary>
	/// Set when a queued report will take this character to zero health; Update delays death while
	/// it holds, for up to HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME after m_finalDamageTime.
	/// </summary>
	protected bool m_finalDamagePending;
	protected double m_finalDamageTime;

	
	private const int MISS_COUNT = 4;
	/// <summary>
	/// Size of the m_latestDamage ring that holds this character's floating damage texts.
	/// </summary>
	protected const int C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN = 5;

    /// <summary>
    /// False from StartAttack until UpdateAttacks lands the hit; skill casts also set it true, so
    /// an attack swing never plays attack damage during a skill.
    /// </summary>
    protected bool m_damageApplied;
    protected bool m_blockWithOffhand;


    /// <summary>
    /// Index of the newest damage text in m_latestDamage; UpdateDamageText and DrawLatestDamage
    /// walk the ring oldest first, starting one slot after it.
    /// </summary>
    protected int m_mostRecentDamage;
	protected CDamageText[] m_latestDamage = new CDamageText[C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN];
	protected List<CCombatSplash> m_combatSplashes = new List<CCombatSplash>();


	protected bool m_drawnThisFrame;

	
	protected CMD5_ModelController m_modelController;
	
	protected CMD5_Model m_modelBase;
	
	/// <summary>
	/// Reports from ReportDamage waiting for their moment; entries are matched by attack type,
	/// target ID plus mob flag, and sometimes attack or damage ID, and are removed when played,
	/// cancelled or timed out.
	/// </summary>
	protected List<CDamageReport> m_pendingDamage = new List<CDamageReport>();
	
	/// <summary>
	/// Animation and progress from the previous checkPlayFootsteps call, so a wrap or an animation
	/// change can be detected.
	/// </summary>
	protected BASIC_ANIMATIONS m_lastFrameAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_NONE;
	
	
	protected CCombatManager m_theCombatManager;

	/// <summary>
	/// Unit facing on the ground plane; SetDirection normalises it and Move scales it by speed and
	/// frame time.
	/// </summary>
	protected float m_directionX;
	protected float m_directionZ;
	protected float m_percentageSpeed;
	protected float m_maxSpeed;	
	protected float m_currentSpeed;
	
	protected CHARACTER_BEHAVIOUR_STATE m_behaviourState;
	/// <summary>
	/// World position owned by this object; Move writes it and the model is kept in step by the
	/// controller calls there.
	/// </summary>
	protected Vector3 m_position;
	/// <summary>
	/// Baseline height the damage texts rise from: base height × scale for others, zero for the
	/// local player, set on each AddNewDamageText.
	/// </summary>
	protected float initY;

	
	/// <summary>
	/// Selected or conversation target, separate from the target of the auto attack.
	/// </summary>
	protected CCharacter m_characterTarget;
	protected CCharacter m_attackTarget;
	protected CCharacter m_currentSkillTarget;
	protected CCharacter m_nextSkillTarget;
	protected CCharacter m_pendingActionTarget;
	/// <summary>
	/// Former attack target kept after SetAttackTarget(null) while its attack damage is still
	/// queued, so UpdateAttacks and AttemptToPlayProcSkill can still land that damage on it.
	/// </summary>
	protected CCharacter m_finishingBlowTarget;

	/// <summary>
	/// Seconds per attack; StartAttack speeds the swing up when it is under one second.
	/// </summary>
	protected float m_attackTimer;
	protected float m_currentSkillTotalTimer;
	/// <summary>
	/// m_isAnimating marks an animation that blocks movement and attacks; m_animatingInterruptible
	/// marks an emote or reaction that movement may replace.
	/// </summary>
	protected bool m_isAnimating;	
	protected bool m_animatingInterruptible;
    /// <summary>
    /// When set, Move runs the ground correction even at zero speed.
    /// </summary>
    protected bool m_PositionUpdated;

    protected int m_lastStandVariationPlayed;
    protected float m_lastFrameAnimationProcess;
    private bool m_footstep1Played;
    private bool m_footstep2Played;

	/// <summary>
	/// Seconds of standing still before Move plays an idle variation; reset to a random value after
	/// each one.
	/// </summary>
	protected float m_idleStandCondition = 20.0f;
    
	/// <summary>
	/// Skill IDs, -1 when empty; m_pendingAction holds a skill ID or an item server ID depending on
	/// m_pendingActionSkill.
	/// </summary>
	protected int m_currentSkill;
	protected int m_nextSkill;
	protected int m_pendingAction;
	protected bool m_pendingActionSkill;
	
	/// <summary>
	/// Set by StartAttacking and, oddly for talk, by StartTalking; SetBehaviourState only stops
	/// combat when it is true.
	/// </summary>
	protected bool m_attacking;
	protected float m_offlineTimer;
	protected float m_radius;
	
	protected float m_animationSpeed;
	
	
	/// <summary>
	/// Set by StartAttack and cleared by SkillInterrupted or CancelCurrentAttack; UpdateCombat does
	/// no steering while it is true.
	/// </summary>
	protected bool m_actionInProgress;
	protected bool m_actionInProgressLastFrame;
	
	/// <summary>
	/// Main-hand weapon subtype from SetSubType; every animation request passes it so the model can
	/// pick the weapon-specific clip.
	/// </summary>
	protected int m_animationSubType;
	/// <summary>
	/// Off-hand subtype usable as an alternate swing, -1 when none; chosen in SetOffHandType.
	/// </summary>
	protected int m_animationSecondaryAttackType;
	
	/// <summary>
	/// Length of the death animation over which UpdateYOffset lowers the character's Y offset to
	/// zero.
	/// </summary>
	public float m_deathDropDuration = 1.0f; 
	protected bool m_deathSoundPlayed;
	
	protected int m_offhandSubType;
	
	/// <summary>
	/// Absolute time, in the controller's system seconds, when the current skill effect stops
	/// blocking.
	/// </summary>
	protected double m_timeTillActionWillComplete;
	
	protected bool m_inCombat;
	

	protected List<CCharacterStatusEffect> m_currentStatusEffects = new List<CCharacterStatusEffect>();

    // player skills
    internal List<CSkill> m_Skills = new List<CSkill>();
	/// <summary>
	/// Zero at this level; virtual so other character kinds can supply a real clock.
	/// </summary>
	internal virtual double ServerTime
	{
		get { return 0D; }
	}//ServerTime;

	private CCharacterData m_characterData;
	
	internal CController m_Controller;

	
	public bool m_killedByPlayer;
    public bool m_CheatMode;

	public bool m_visible;
	
	public bool bShowHelmet;

	private Color HW_ENEMY_DAMAGE_COL = Color.white;
	private Color HW_ENEMY_HEALING_COL = Color.green;
	private Color HW_ENEMY_REACTION_TEXT_COL = Color.white;
	private Color HW_PLAYER_HEALING_COL = Color.green;
	private Color HW_PLAYER_DAMAGE_COL = Color.red;
	private Color HW_PLAYER_REACTION_TEXT_COL = Color.red;

	private string[] MISS_TEXT = new string[] { "", "miss", "dodge", "block" };
	
	
	/// <summary>
	/// Builds an idle, invisible character with no model; LoadModel must run before anything that
	/// touches m_modelController or m_modelBase without a null check.
	/// </summary>
	internal CCharacter( CController controller ) 
	{
		m_Controller = controller;
		m_animationSubType = 0;

		m_drawnThisFrame = false;
		m_killedByPlayer = false;
        m_CheatMode = false;
				
		bShowHelmet = true;
		m_PositionUpdated = false;
		
		
		m_visible = false;

		m_deathSoundPlayed = false;

		
		m_percentageSpeed = 0.0f;
		m_position = new Vector3( 0.0f, 0.0f, 0.0f );
		m_maxSpeed = 5.0f;
		m_currentSpeed = 0.0f;
		
		m_damageAnimationProgress = HW_DEFAULT_DAMAGE_ANIM_PROGRESS;
		
		// With 0.1 here StartAttack would compute 1 / 0.1 = 10 and cap the speed at 3 until
		// SetAttackTimer supplies a real value.
		m_attackTimer = 0.1f;
		
		m_directionX = 0.0f;
		// Facing starts along +z, which SetDirection's atan2(x, z) maps to 0 degrees.
		m_directionZ = 1.0f;
		
		m_currentSkill = -1;
		m_nextSkill = -1;
		m_pendingAction = -1;
		// ClearPendingAction restores this same default of true.
		m_pendingActionSkill = true;

		m_animationSpeed = 1.0f; //animation speed multiplier

		m_attacking = false;

		m_characterData = new CCharacterData();
		
		m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;

		m_isAnimating = false;
		m_animatingInterruptible = false;

		m_currentSkillTotalTimer = -1.0f;

		m_radius = 1.0f;
		m_movementErrors = 0;

		m_offlineTimer = m_attackTimer;
		
		for(int i = 0; i<C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN;i++)
		{
			m_latestDamage[i] = null;
		}
		
		// Starts at the last slot: the first AddNewDamageText computes 4 + 1 = 5, which is 4 or
		// more, subtracts 4 and writes slot 1.
		m_mostRecentDamage = C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1;

		m_actionInProgress = false;
		m_actionInProgressLastFrame = false;
		
		
        // Starting true keeps UpdateAttacks from landing damage before StartAttack clears it.
        m_damageApplied = true;
        m_timeOfLastPendingDamageCheck = 0;

		m_animationSecondaryAttackType = -1;
        m_blockWithOffhand = false;

		m_offhandSubType = 0;
		
		
		m_reachedAttackRangeTime = 0.0;
		
		m_timeTillActionWillComplete = 0.0;
		
		m_finalDamageTime = 0.0;
		m_finalDamagePending = false;
		
		m_inCombat = false;

        m_footstep1Played = false;
        m_footstep2Played = false;
	}//Constructor;




	/// <summary>
	/// Steers toward the attack target, or toward the target of a queued skill or item, and fires
	/// the queued action once in range; nothing is done while an action is in progress.
	/// </summary>
	protected void UpdateCombat( CGame theGame )
	{
		if( !m_actionInProgress )
		{
			// After reaching range with a plain attack the character stands still for
			// HW_WAIT_ONCE_IN_RANGE_TIME; once the wait has passed it is cleared and steering
			// resumes.
			if(m_reachedAttackRangeTime>0.0)
			{
				double currentTime = m_Controller.SystemcurrentTimeSeconds();
				if(m_reachedAttackRangeTime+HW_WAIT_ONCE_IN_RANGE_TIME>currentTime)
				{
					return;//no need to check anything as we are still waiting on a timeout on attempts to reach target
				}
				else
				{
					m_reachedAttackRangeTime = 0.0;
				}
			}
			
			// The default range is the weapon's attack range; a queued skill or item replaces it
			// with its skill template's range.
			float range = m_characterData.CharacterDetails.GetAttackRange();
			CCharacter combatTarget = m_attackTarget;
			
			if( m_pendingAction >= 0 )
			{
				// A queued action with no target cannot be used, so it is dropped;
				// m_actionInProgressLastFrame is still updated before leaving.
				if( m_pendingActionTarget == null )
				{
					ClearPendingAction();
					
					m_actionInProgressLastFrame = m_actionInProgress;
					return;
				}
				
				CSkillTemplate theSkillTemplate = null;
				
				if(m_pendingActionSkill)
				{
					CSkill theSkill = null;
					
					theSkill = getSkillForID(m_pendingAction);
					
					if(theSkill != null)
					{
						theSkillTemplate = theSkill.GetTemplate();
					}
				}
				else
				{
					// For items m_pendingAction is an inventory server ID; only items linked to a
					// skill have a range to close.
					CItem theItem = m_characterData.GetInventory().getItemFromServerID( m_pendingAction );
					
					if (theItem != null && m_Controller.m_game != null )
					{
						if(theItem.m_itemTemplate.m_skillLinkID >= 0)
						{
							theSkillTemplate = m_Controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(theItem.m_itemTemplate.m_skillLinkID);
						}
					}
				}
				
				// No template means no range to aim for, so the queued action is dropped.
				if(theSkillTemplate == null)
				{
					ClearPendingAction();
					
					m_actionInProgressLastFrame = m_actionInProgress;
					return;
				}

				range = theSkillTemplate.GetRange();

				combatTarget = m_pendingActionTarget;										
			}

			// Stop distance: range 3 gives 0.8 × 3 = 2.4; range 10 gives 8, but the 2-unit
			// shortfall is over HW_RANGE_MAX_DECREASE, so it becomes 10 - 1 = 9.
			float minAttackDist = range*HW_RANGE_DECREASE_PERCENT;
			float rangeLeft = range-minAttackDist;
			
			if(rangeLeft > HW_RANGE_MAX_DECREASE)
			{
				minAttackDist = range-HW_RANGE_MAX_DECREASE;
			}
			
			range = minAttackDist;
			
			if( combatTarget != null )
			{
				// A dead target ends a plain attack, but a queued skill or item still goes ahead
				// against it.
				if( combatTarget.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD
				&& m_pendingAction < 0 )
				{
					StopAttacking();
					return;
				}
				else
				{					
					Vector3 posDiff = combatTarget.GetPos() - m_position;
					posDiff.y = 0.0f;

					// Edge-to-edge ground distance: centres 5 apart with radii 1 and 0.5 give 3.5.
					float dist = posDiff.magnitude - m_radius - combatTarget.GetRadius();
					
					// More than a unit beyond the stop distance runs at 70% speed, within that
					// unit walks at 50%, inside it acts.
					if( dist > range + HW_RANGE_MAX_DECREASE )
					{
						SetDirection( posDiff.x, posDiff.z );
						
						SetMovementSpeed(70.0f);
					}
					else if( dist > range )
					{
						SetDirection( posDiff.x, posDiff.z );
						
						SetMovementSpeed(50.0f);
					}
					else
					{
						if(m_pendingAction >= 0)
						{
							if(m_pendingActionSkill)
							{
								// A skill is handed to the combat manager and the queue cleared in
								// the same step, so it fires only once.
								m_theCombatManager.UseSkill(this, m_pendingActionTarget, m_pendingAction);
								ClearPendingAction();
							}
							else
							{
								CItem theItem = m_characterData.GetInventory().getItemFromServerID( m_pendingAction );
								
								if (theItem != null && m_Controller.m_game != null)
								{
									// Only the local player sends the item-use request; with no
									// target the ID and type go out as -1.
									if(this == m_Controller.m_game.GetPlayer())
									{
										int characterTargetType = -1;
										
										int characterTargetID = -1;
										
										combatTarget = GetPendingActionTarget();
										
										if(combatTarget != null)
										{
											characterTargetType = (int)combatTarget.GetCharacterType();
											
											characterTargetID = (int)combatTarget.CharacterData.m_ServerCharacter_id;
										}
										
										m_Controller.m_networkManager.requestUseItem(theItem.m_ServerInventoryID, characterTargetID, characterTargetType);
									}
								}
								ClearPendingAction();
							}
						}
						else
						{
							// A plain attack in range starts the in-range wait instead of doing
							// anything here.
							m_reachedAttackRangeTime = m_Controller.SystemcurrentTimeSeconds();
						}
					}
				}
			}
		}
		
		
		// Recorded on every path that gets this far so the next call can compare the flags.
		m_actionInProgressLastFrame = m_actionInProgress;
	}//UpdateCombat;

	/// <summary>
	/// Walks up to the conversation target and stops about one unit away, facing it; the
	/// conversation ends if the target dies or is not a mob.
	/// </summary>
	protected void UpdateTalk( CGame theGame )
	{
		if(m_characterTarget != null)
		{
			if(m_characterTarget.CharacterData.CharacterDetails.GetHealth() <= 0 || m_characterTarget.GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
			{
				StopTalking();
				return;
			}
			
			float minRange = 1.0f;

			Vector3 posTarget = m_characterTarget.GetPos();
			
			Vector3 posDiff = posTarget - m_position;

			// Full 3D centre distance, unlike the radius-adjusted ground distance used in combat.
			float dist = (float)Math.Sqrt( posDiff.x * posDiff.x + posDiff.y * posDiff.y + posDiff.z * posDiff.z );

			// Beyond 2 units it moves at 70%, between 1 and 2 at 20%, and within 1 it stops.
			if( dist > minRange + 1.0f )
			{
				SetDirection( posDiff.x, posDiff.z );
				
				SetMovementSpeed(70.0f);
			}
			else if( dist > minRange )
			{
				SetDirection( posDiff.x, posDiff.z );
				
				SetMovementSpeed(20.0f);
			}
			else
			{
				// Turning is skipped while an animation blocks, so the clip is not twisted
				// mid-play.
				if( !m_isAnimating )
				{
					SetDirection( posDiff.x, posDiff.z );
				}
				
				SetMovementSpeed(0.0f);
			}
		}
	}//UpdateTalk;

	/// <summary>
	/// Clears both animation flags once the model reports its clip finished; with no model only the
	/// blocking flag is cleared, since nothing can play.
	/// </summary>
	protected void ResetAnimation()
	{
		if( m_modelController != null )
		{
			if( m_isAnimating || m_animatingInterruptible )
			{
				if( m_modelController.AnimationFinished() )
				{
					m_isAnimating = false;
					
					m_animatingInterruptible = false;
				}
			}
		}
		else
		{
			m_isAnimating = false;
		}
	}//ResetAnimation;

	/// <summary>
	/// Writes a new floating text into the next ring slot, destroying whatever was there, and
	/// starts it far enough below the previous text to keep them apart.
	/// </summary>
	protected void AddNewDamageText(string theText, Color textColour, string texName, int casterID, int damageID)
	{
		int textToRemove = m_mostRecentDamage;
		
		// The wrap subtracts 4 once the index reaches 4: from 2 the next slot is 3, from 3 it is
		// 0, and textToRemove, the previous slot, is wrapped the same way.
		int mostRecent = m_mostRecentDamage + 1;
		
		if(mostRecent >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1)
		{
			mostRecent -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1;
		}
		
		if(textToRemove >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1)
		{
			textToRemove -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1;
		}
		if(textToRemove < 0)
		{
			textToRemove = 0;
		}
		
		if(m_latestDamage[mostRecent]!= null)
		{
			m_latestDamage[mostRecent].Destroy();
		}
		
		m_latestDamage[mostRecent] = null;

		float startingY = C_CHARACTER_DAMAGE_STARTING_Y;
		
		if(m_characterData!= null)
		{
			// Text starts at the top of the model, base height × appearance scale; for the local
			// player both start and initY are zero.
			startingY = m_characterData.m_baseHeight*m_characterData.GetAppearance().GetScale();
		}
		
		float trueStartingPos = startingY;
		
		initY = startingY;
		
		if( GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
		{
			trueStartingPos = 0.0f;
			initY = 0.0f;
		}
		
		CDamageText lastText = m_latestDamage[textToRemove];
		
		// Keeps a 0.3 gap: if the previous text sits at 2.1 and the new one would start at 2.0,
		// the gap is 0.1, so the new one starts at 2.1 - 0.3 = 1.8.
		if(lastText != null)
		{
			float lastY = lastText.GetY();
			
			float newY = lastY - trueStartingPos;
			
			if(newY < HW_MIN_DAMAGE_SPACE)
			{
				trueStartingPos = lastY - HW_MIN_DAMAGE_SPACE;
			}
		}

		m_latestDamage[mostRecent] = new CDamageText( theText, C_CHARACTER_DAMAGE_X, trueStartingPos,
										0.0f, textColour, casterID, damageID, m_Controller.m_game, texName,GetCharacterType(),GetPos());

		// Updated last so the oldest-first loops in UpdateDamageText and DrawLatestDamage start
		// after the newest slot.
		m_mostRecentDamage = mostRecent;
	}//AddNewDamageText;
	
	
	
	
	/// <summary>
	/// Resolves the target from its server ID and mob flag, then plays matching queued damage;
	/// returns false with no game or no matching damage.
	/// </summary>
	private bool PlayDamages(ATTACK_TYPE damageType, int attackID, bool targetIsMob, int targetID, bool showEffects, bool onlyPlayFirst)
	{
		if(m_Controller.m_game != null)
		{
			CCharacter target = m_Controller.m_game.GetCharacterForID( targetID, targetIsMob );

			bool success = PlayDamages(damageType, attackID, showEffects, target, onlyPlayFirst);
			
			return success;
		}
		
		return false;
	}//PlayDamages;

	/// <summary>
	/// Plays an emote as an interruptible animation and hides both weapons for its length, but only
	/// if the animation actually started.
	/// </summary>
	internal void PlayEmote(int AnimationNumber)
	{
		startInteruptableAnimation(AnimationNumber);

		if(m_modelController != null && m_animatingInterruptible)
		{
			m_modelController.HideOffhandForDurationOfCurrentAnimation(true);
			m_modelController.HideMainhandForDurationOfCurrentAnimation(true);
		}
	}//PlayEmote;
	
	
	internal CCharacterData CharacterData 
	{
		get{ return m_characterData; }
		
		set{ m_characterData = value;}
	}//CharacterData


	/// <summary>
	/// Acts only on a real change; showing lets the model choose its culling again and unhides it,
	/// hiding forces it to always animate and hides it.
	/// </summary>
	internal bool Visible 
	{ 
		set 
		{
			if(value != m_visible)
			{
				m_visible = value;

				if( m_modelBase != null && m_modelController != null)
				{
					if(m_visible)
					{
						GetModelBase().AllowToCheckCullType();
						GetModelController().SetHidden(false);
					}
					else
					{
						GetModelBase().SetToAlwaysAnimate();
						GetModelController().SetHidden(true);
					}
				}
			}
		}			
	}//Visible;
	
	/// <summary>
	/// False until a model exists and reports itself fully loaded.
	/// </summary>
	internal bool FullyLoaded
	{
		get
		{
			bool loaded = false;
			
			if(m_modelBase != null)
			{
				loaded = m_modelBase.m_isFullyLoaded;
			}
			
			return loaded;
		}
	}//FullyLoaded
	

	/// <summary>
	/// Tears down the model and any floating texts and splashes, which would otherwise linger once
	/// updates stop.
	/// </summary>
	public void DestroyModel()
	{
		if( m_modelController != null )
		{
			m_modelController.DestroyModel();
		}
		
		
		for(int i = 0; i<m_latestDamage.Length;i++)
		{
			if(m_latestDamage[i] != null)
			{
				m_latestDamage[i].Destroy();//manually destroy the old damage icons as they dont get updated anymore
				m_latestDamage[i] = null;
			}
		}
		
		for(int i = 0; i<m_combatSplashes.Count; i++)
		{
			if(m_combatSplashes[i] != null)
			{
				m_combatSplashes[i].Destroy();//manually destroy the old splashes
				m_combatSplashes[i] = null;;
			}
		}
		
		m_combatSplashes.Clear();
	}//DestroyModel

	
	/// <summary>
	/// Returns to NORMAL and clears every combat, skill and pending-action reference so nothing
	/// from the previous life carries over.
	/// </summary>
	public virtual void Respawn()
	{
		m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;
			
		// The combat manager is told to stop only if an attack target was set.
		if( m_attackTarget != null )
		{
			SetAttackTarget( null );
			
			if(m_theCombatManager!=null)
			{
				m_theCombatManager.StopAttacking( this );
			}
			
			m_attacking = false;
		}

		SetCharacterTarget( null );

		SetCurrentSkill( -1 );

		SetCurrentSkillTarget( null );

		SetNextSkill( -1 );

		SetNextSkillTarget( null );
		
		ClearPendingAction();

		SetFinishingBlowTarget( null );

		CMD5_Model theModel = GetModelBase();

		if( theModel != null )
		{
			theModel.ClearCurrentAnim();

			theModel.AllowToCheckCullType();
		}

		m_isAnimating = false;
		
		m_animatingInterruptible = false;
	}//Respawn


	/// <summary>
	/// Reads the flag that updateStatusEffects copies from active play-dead effects; false without
	/// a model.
	/// </summary>
	public bool getPlayingDead()
	{
		if(m_modelController != null)
		{
			return m_modelController.m_playingDead;
		}
		return false;
	}//getPlayingDead;

    /// <summary>
    /// Set by updateStatusEffects from freeze and stun effects; Move and StartAttack refuse to act
    /// while it is true.
    /// </summary>
    public bool getFrozen()
    {
        if (m_modelController != null)
        {
            return m_modelController.m_frozen;
        }
        return false;
    }//getFrozen;


    internal CMD5_Model GetModelBase()
	{
		return m_modelBase;
	}//GetModelBase;


    public CMD5_ModelController GetModelController()
	{
		return m_modelController;
	}//GetModelController;


    /// <summary>
    /// Rebuilds the model from the current character data, reloads particle attachments, resets the
    /// off-hand and weapon details, and re-applies the hidden state.
    /// </summary>
    public void RefreshModel( CBGLoadingTask.Priority priority )
	{
		if( m_modelBase != null )
		{
			m_modelBase.SetToAlwaysAnimate();
		}

		m_modelBase.RefreshModel( m_characterData, priority );

		m_modelController.loadParticleAttachments();
		
		m_refreshFloatyInfo = true;
			
		m_modelBase.setLabel( m_characterData.GetName() + " (" + m_characterData.m_ServerCharacter_id + ")" );
		
		m_modelController.SetOffhandHidden( false );

		SetDetailsForCurrentWeapon();

		if( m_modelBase != null )
		{
			m_modelBase.AllowToCheckCullType();
		}
		
		// Setting m_visible true first makes the Visible setter see a change, so the model is
		// really hidden.
		if(!m_visible)
		{
			m_visible = true;
			Visible = false;
		}
	}//RefreshModel;

	
	/// <summary>
	/// Creates the model and its controller, scales them from the appearance, starts the stand
	/// animation and applies weapon details; the same m_visible trick as RefreshModel forces the
	/// hidden state.
	/// </summary>
	internal virtual void LoadModel( GameObject parent, CResourceManager resourceManager, CHARACTER_TYPE characterType, CBGLoadingTask.Priority priority )
	{
		m_modelBase = new CMD5_Model( resourceManager, m_Controller, m_characterData, characterType , m_characterData.GetName() + " (" + m_characterData.m_ServerCharacter_id + ")", priority);
			
		if(parent != null)
		{
			m_modelBase.m_rootObject.transform.parent = parent.transform;
		}
		
		
		m_modelController = new CMD5_ModelController( m_Controller, m_modelBase, m_characterData.GetAppearance().GetScale());
		
		m_modelController.Character = this;
		
		m_modelController.SetEntityType( C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER );

		m_modelBase.setScale(m_characterData.GetAppearance().GetScale());
		
		m_modelController.setAnimation( BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType );

		m_modelController.SetHeight( m_characterData.m_baseHeight );
		
		SetDetailsForCurrentWeapon();

		if(!m_visible)
		{
			m_visible = true;
			Visible = false;
		}
	}//LoadModel;


	public void SetAttackingState( bool in_state )
	{
		m_attacking = in_state;
	}//SetAttackingState;


	/// <summary>
	/// Normalises the input, stores it and turns the model; returns true when either component
	/// changed by more than 0.001.
	/// </summary>
	internal virtual bool SetDirection( float dirX, float dirZ )
	{
		float origDirX = m_directionX;
		
		float origDirZ = m_directionZ;

		float mag = (float)Math.Sqrt( dirX*dirX + dirZ*dirZ );

		if( mag > 0 )
		{
			dirX /= mag;
			dirZ /= mag;
			
			m_directionX = dirX;
			m_directionZ = dirZ;
		
			if( m_modelController != null )
			{
				// Heading in degrees from atan2(x, z): (0, 1) is 0, (1, 0) is 90, (0, -1) is 180.
				float yRotation = (float)(( Math.Atan2( dirX, dirZ ) * 180.0f) / Math.PI);
				
				m_modelController.setAngle(yRotation);
			}
			
			return Math.Abs( origDirX - m_directionX ) > 0.001f || 
				Math.Abs( origDirZ - m_directionZ ) > 0.001f;
		}
		else
		{
			// A zero vector has no heading, so the character is stopped and the result is whether
			// the speed changed.
			return SetMovementSpeed( 0.0f );
		}
	}//SetDirection;


	/// <summary>
	/// Faces a heading in degrees; returns false and keeps the old direction when the helper gives
	/// a zero vector.
	/// </summary>
	internal virtual bool SetDirection( float angle )
	{
		float origDirX = m_directionX;
		float origDirZ = m_directionZ;

		m_directionX = (float)Math.Sin( Math.PI / 180.0 * angle);
		m_directionZ = (float)Math.Cos( Math.PI / 180.0 * angle);
		
		
		Vector3 theDirection = CUtilities.GetDirectionFromYAngle(angle);
		m_directionX = theDirection.x;
		m_directionZ = theDirection.z;

		float mag = (float)Math.Sqrt( m_directionX*m_directionX + m_directionZ*m_directionZ );

		if( mag > 0 )
		{
			m_directionX = m_directionX / mag;
			m_directionZ = m_directionZ / mag;

			if( m_modelController != null )
			{
				m_modelController.setAngle( angle );
			}
		}
		else
		{
			m_directionX = origDirX;
			m_directionZ = origDirZ;

			return false;
		}

		return true;
	}//SetDirection;


	internal Vector2 GetDirection()
	{
		return new Vector2(m_directionX,m_directionZ);
	}//GetDirection;


	/// <summary>
	/// Sets speed as a percentage of the character's max speed; returns true only if the resulting
	/// speed differs from before.
	/// </summary>
	public virtual bool SetMovementSpeed( float percentageSpeed )
	{
		float prevCurrentSpeed = m_currentSpeed;

		if( percentageSpeed > 100.0f )
		{
			percentageSpeed = 100.0f;
		}
		else if( percentageSpeed < 0.0f )
		{
			percentageSpeed = 0.0f;
		}
		else
		{
			m_percentageSpeed = percentageSpeed;
		}

		if( m_characterData != null && m_characterData.CharacterDetails != null )
		{
			// Max speed is reread from the character details on every call, so stat changes apply
			// the next time speed is set.
			m_maxSpeed = m_characterData.CharacterDetails.GetMaxSpeed();
		}
		
		// At max speed 5, 70% gives 5 × 70 × 0.01 = 3.5 units per second.
		m_currentSpeed = m_maxSpeed * percentageSpeed * .01f;
        
		// A blocking animation pins speed to zero whatever was asked.
		if(m_isAnimating)
		{
			m_currentSpeed = 0.0f;
		}

		return !( prevCurrentSpeed == m_currentSpeed );
	}//SetMovementSpeed;


    /// <summary>
    /// Called by Update when it switches the character to DEAD; empty here.
    /// </summary>
    virtual protected void JustDied()
    {
    }

        /// <summary>
        /// Per-frame update: damage text, pending-damage clean-up, death detection, attack landing,
        /// model update, status effects, label refresh and Y offset, in that order.
        /// </summary>
        public virtual void Update( CGame theGame, float timeSinceLastMove )
	{
		bool animationStarted = false;
		
		double timeSinceAppStarted = 0.0;

		UpdateDamageText( theGame, timeSinceLastMove );
		timeSinceAppStarted = m_Controller.timeSinceAppStarted();

		//clean up old damage reports
		if(m_pendingDamage.Count > 0 && timeSinceAppStarted - m_timeOfLastPendingDamageCheck > HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME)
		{
			CleanUpPendingDamage();
		}
		
		// Already dead: only the label keeps facing the camera.
		if(m_characterData.CharacterDetails.GetHealth()<=0 && m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
		{
			m_modelController.UpdateFloatyLabelAngle();
		}
		else if (m_characterData.CharacterDetails.GetHealth() <= 0 && (!m_finalDamagePending || timeSinceAppStarted - m_finalDamageTime > HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME))
		{
			//victim is at 0 health and has not yet ceased being alive, 
			//and either the damage has been dealt or the timeout on damage time has finished
			m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD;
			// Death is declared when no final damage is awaited, or it has waited more than 5
			// seconds; for example final damage queued at 100 s is given up on after 105 s.
			JustDied();

			CUtilities.logDebug( m_characterData.GetName() + " has just died !!!!!!!!!!!!!!!!!!!!!!!!!!!!!" );
			SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_DIE, m_characterData.m_mobRace, GetGender(), 0);
			EventManager.instance.QueueEvent(new CHEvent( CelticHeroesEvent.PlaySound, s1));

			if (m_modelController != null)
			{
				ResetAnimation();

				// A death animation already running is left alone.
				if (m_modelController.GetAnimation() != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 && m_modelController.GetAnimation() != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2)
				{
					if (m_modelController.m_currentModel != null)
					{
						m_modelController.m_currentModel.SetToAlwaysAnimate();
					}

					m_animationSpeed = 1.0f;

					// Each death clip is chosen when Next(2) returns its value, and the first clip
					// is always used if the second is missing for this weapon subtype.
					if (CommonValues.m_rand.Next(2) == 0 || !m_modelController.getAnimationIsAvailable(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType))
					{
						m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1, m_animationSubType);
					}
					else
					{
						m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType);
					}

					m_modelController.playAnimation(true, false);
					m_isAnimating = true;

					CUtilities.logDebug("animation complete=" + m_modelController.isAnimationComplete() + " animating=" + m_isAnimating);
				}
			}
			
			if( m_Controller.m_game != null )
			{
				// Other characters drop targets and queued damage aimed at this one.
				m_Controller.m_game.InformAllEntitiesOfEntityDeath(this);
			}
		}
        else if (m_characterData.CharacterDetails.GetHealth() <= 0)
		{
			// Health is zero but the killing blow is still queued; the death waits until
			// TakeDamage shows it or the timeout passes.
			CUtilities.logDebug(m_characterData.GetName() + " knows they are dead, they are waiting for the damage to be dealt");

			//victim is dead... but as of yet no damage has been created... wait until it is before informing everyone
		}
		else
		{
			if(m_modelController != null && !animationStarted)
			{
				animationStarted = true;
			}
			
			// Only the living land attack damage.
			UpdateAttacks();
		}

        if (m_modelController != null && !animationStarted)
		{
			animationStarted = true;
		}

        if (m_modelController != null)
        {
            m_modelController.update();
        }

        // Runs every frame so tint, frozen and play-dead flags follow the effect list.
        updateStatusEffects();

		if(m_refreshFloatyInfo)
		{
            m_modelBase.setFloatyLabelDetails(this);
			m_refreshFloatyInfo = false;
		}

        // Runs after the model update so the offset applies to the current animation frame.
        UpdateYOffset();
    }//Update;

    /// <summary>
    /// Lowers the character's Y offset to zero over the death drop and applies the offset to the
    /// model only when it changed.
    /// </summary>
    private void UpdateYOffset()
    {
        float theNewYOffset = m_characterData.CharacterYOffset;

        if (m_modelController != null && m_characterData.CharacterYOffset != 0 && !m_modelController.m_loopAnimation)
        {
            if (m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 || m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2)
            {
                float currAnimProgress = m_modelController.GetCurrentAnimationProgress();
                if (currAnimProgress > m_deathDropDuration || m_modelController.AnimationFinished())
                {
                    theNewYOffset = 0;
                }
                else
                {
                    if (theNewYOffset != 0 && m_deathDropDuration != 0)
                    {
                        // Linear drop: offset 0.6, duration 1.0 and progress 0.25 give 0.6 × (1 -
                        // 0.25) = 0.45.
                        float animationPercentage = (1 - (currAnimProgress / m_deathDropDuration));
                        theNewYOffset = (m_characterData.CharacterYOffset * animationPercentage);
                    }
                }
            }
        }

        if (m_characterData.CurrentYOffset != theNewYOffset)
        {
            m_characterData.CurrentYOffset = theNewYOffset;
            if (m_modelController != null && m_modelController.m_currentModel != null)
            {
                m_modelController.m_currentModel.setPrimaryOffset(m_characterData.CurrentYOffset);
            }
        }
    }

	/// <summary>
	/// Lands the current swing once the attack animation passes m_damageAnimationProgress, either
	/// by launching projectiles or by playing the queued attack damage and any triggered skill.
	/// </summary>
	private void UpdateAttacks()
	{ 
		// The finishing-blow target takes precedence, so a hit queued before the target was
		// cleared still lands on it.
		CCharacter finishOff = m_finishingBlowTarget;
		
		if(finishOff == null)
		{
			finishOff = m_attackTarget;
		}
		
		// During a skill the swing carries no attack damage.
		if(m_currentSkillTarget != null)  
		{			
			m_damageApplied = true;
		}
		
		if( m_isAnimating && finishOff != null && m_modelController != null && !m_damageApplied)
		{
			float currAnimProgress = m_modelController.GetCurrentAnimationProgress();
						
			if(currAnimProgress>m_damageAnimationProgress )
			{
				
				if(m_animationSubType == 11)
				{
					if(GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
					{
						if(finishOff != null && m_Controller.m_game != null)
						{
							Vector3 posDiff = finishOff.GetPos() - m_position;
							
							if(C3DMath.Magnitude2DSquared(posDiff)>HW_CHAR_MIN_PROJECTILE_RANGE)
							{
								// Slot 5 is treated as the off hand; its template supplies the
								// missile and speed.
								CItem offHandItem = m_characterData.GetInventory().m_EquipedItems[5];
								
								float theSpeed = 20.0f;
								
								int theArrowIndex = -1;
							
								Color theColour = Color.white;//default colour
	
								if(offHandItem != null)
								{
									theSpeed = (float)offHandItem.m_itemTemplate.m_missile_speed;
	
									theArrowIndex = offHandItem.m_itemTemplate.m_missileID;
								} else {
									// With no off-hand item a fixed item template supplies the
									// missile and speed; if that template is missing no missile is
									// fired and the damage plays at once.
									CItemTemplate theBasicArrow = m_Controller.m_masterItemsManager.GetItemTemplateForID(15038);
									if(theBasicArrow!=null) {
										theSpeed = (float)theBasicArrow.m_missile_speed;
										theArrowIndex = theBasicArrow.m_missileID;
									}
								}
								// Each component of the missile becomes its own projectile; damage
								// is not played here, and m_damageApplied just marks the swing as
								// used.
								if(theArrowIndex >= 0)
								{
									CMissile theMissile = m_Controller.m_game.m_MissileManager.getMissile( theArrowIndex );
									for(int i1=0; i1<theMissile.m_missileComponents.Count; ++i1)
									{
										CProjectileSpellEffect theArrow = new CProjectileSpellEffect(m_Controller.m_game,theMissile.m_missileComponents[i1], finishOff, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, theSpeed);
																								
										if(theArrow != null && m_Controller.m_game )
										{
											m_Controller.m_game.m_projectiles.Add(theArrow);
										}
									}
								}
								else
								{
									PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, finishOff, false);
									
									AttemptToPlayProcSkill();
								}
								
								m_damageApplied = true;	
								
								// The off-hand item is hidden for the rest of the clip, since it
								// has just been fired.
								m_modelController.HideOffhandForDurationOfCurrentAnimation( true );
							}							
						}
					}
					else
					{
						if(GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
						{
							CNonPlayerCharacter thisMob = (CNonPlayerCharacter)this;
							
							if(thisMob.m_missile_id >= 0)
							{
								if(finishOff != null && m_Controller.m_game )
								{
									Vector3 posDiff = finishOff.GetPos() - m_position;
									
									if(C3DMath.Magnitude2DSquared(posDiff)>HW_CHAR_MIN_PROJECTILE_RANGE)
									{
										CMissile theMissile = m_Controller.m_game.m_MissileManager.getMissile( thisMob.m_missile_id );
										for(int i2=0; i2<theMissile.m_missileComponents.Count; ++i2)
										{
											CProjectileSpellEffect theArrow = new CProjectileSpellEffect(m_Controller.m_game,theMissile.m_missileComponents[i2], finishOff, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, (float)thisMob.m_missile_speed );
											if(theArrow != null)
											{
												m_Controller.m_game.m_projectiles.Add(theArrow);
											}
										}
										
										m_damageApplied = true;
									}
								}
							}							
						}
					}

					// When no projectile was launched, the queued attack damage and any triggered
					// skill play directly.
					if(!m_damageApplied)
					{
						PlayDamages( ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, finishOff, false);					
						
						AttemptToPlayProcSkill();

						m_damageApplied = true;
					}
				}
				else
				{
					
					// Mobs with a missile ID shoot projectiles whatever their weapon subtype.
					if(GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
					{
						CNonPlayerCharacter thisMob = (CNonPlayerCharacter)this;
						
						if(thisMob.m_missile_id >= 0)
						{
							if( m_Controller.m_game != null)
							{								
								if(finishOff != null)
								{
									Vector3 posDiff = finishOff.GetPos() - m_position;
									
									if(C3DMath.Magnitude2DSquared(posDiff)>HW_CHAR_MIN_PROJECTILE_RANGE)
									{
										CMissile theMissile = m_Controller.m_game.m_MissileManager.getMissile( thisMob.m_missile_id );
										for(int i3=0; i3<theMissile.m_missileComponents.Count; ++i3)
										{
											CProjectileSpellEffect theArrow = new CProjectileSpellEffect(m_Controller.m_game, theMissile.m_missileComponents[i3], finishOff, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, (float)thisMob.m_missile_speed );
											
											if(theArrow != null)
											{
												m_Controller.m_game.m_projectiles.Add(theArrow);
											}
										}
										
										m_damageApplied = true;
									}
								}
							}
						}
						
					}
					else if( GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
					{
						// Slot 0 is treated as the main hand; a main-hand template with a missile
						// ID launches projectiles instead of playing damage.
						CItem mainHand = m_characterData.GetInventory().m_EquipedItems[0];
						
						float theSpeed = 20.0f;
						
						int theMissile = -1;
	
						Color theColour = Color.white;//default colour
							
						if(mainHand != null)
						{
							if(mainHand.m_itemTemplate != null)
							{
								if(mainHand.m_itemTemplate.m_missileID >= 0)
								{
									if(finishOff != null && m_Controller.m_game )
									{
										Vector3 posDiff = finishOff.GetPos() - m_position;
										
										if(C3DMath.Magnitude2DSquared(posDiff)>HW_CHAR_MIN_PROJECTILE_RANGE)
										{
											theSpeed = (float)mainHand.m_itemTemplate.m_missile_speed;
	
											theMissile = mainHand.m_itemTemplate.m_missileID;
											CMissile theMissileObj = m_Controller.m_game.m_MissileManager.getMissile( theMissile );
											for(int i4=0; i4<theMissileObj.m_missileComponents.Count; ++i4)
											{
												CProjectileSpellEffect theArrow = new CProjectileSpellEffect(m_Controller.m_game, theMissileObj.m_missileComponents[i4], finishOff, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, theSpeed);
												if(theArrow != null)
												{
													m_Controller.m_game.m_projectiles.Add(theArrow);
												}
											}
											m_damageApplied = true;
										}
									}
								}
							}
						}
					}
					
					if(!m_damageApplied)
					{
						PlayDamages( ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, finishOff, false);					

                        AttemptToPlayProcSkill();
						
						// After a melee hit lands on a finishing-blow target, that target is
						// released.
						if(m_finishingBlowTarget != null)
						{
							SetFinishingBlowTarget(null);
						}
						
						m_damageApplied = true;
					}
				}
				
				
			}
		}
	}//UpdateAttacks


    /// <summary>
    /// Plays a queued triggered skill for the current or finishing target, as a skill effect if its
    /// template has one, otherwise as plain damage.
    /// </summary>
    private void AttemptToPlayProcSkill()
    {
        CCharacter finishOff = m_finishingBlowTarget;

        if (finishOff == null)
        {
            finishOff = m_attackTarget;
        }

        // Looked up without removal; the queued report is consumed later when the effect or
        // PlayDamages plays it.
        CDamageReport skillReport = GetDamageOfType(ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, -1, finishOff, false);

        if (skillReport != null)
        {
            if (finishOff != null && finishOff != this)
            {
                Vector3 finishOffPos = finishOff.GetPos();
                Vector3 posDiff = finishOffPos - m_position;

                SetDirection(posDiff.x, posDiff.z);
            }

            // The character stops and faces the target before the effect starts.
            m_isAnimating = false;
            SetMovementSpeed(0.0f);
            UpdateDirection();

            int skillID = skillReport.GetAttackID();

            bool controlledUsedEffect = false;

            if (m_modelController != null && m_Controller.m_game != null)
            {
                CSkillTemplate theTemplate = m_Controller.m_game.m_skillTemplateManager.GetSkillTemplateForID(skillID);
                if (theTemplate != null)
                {
                    if (theTemplate.m_skillEffectConfigID != -1)
                    {
                        CSkillEffect theEffect = m_Controller.m_game.m_SkillEffectConfigManager.addEffect(theTemplate.m_skillEffectConfigID, this, finishOff, ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, skillID, theTemplate.m_SkillColour);

                        if (theEffect != null)
                        {
                            SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), theEffect.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
                            EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, s1));

                            controlledUsedEffect = true;
                        }
                    }
                }
            }

            // Without a visual effect the triggered skill's damage plays at once.
            if (!controlledUsedEffect)
            {
                PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, skillID, true, finishOff, false);
            }
        }

    }//AttemptToPlayProcSkill;


        
        
	/// <summary>
	/// Moves the character one frame and picks the matching animation; blocked, dead, zero-health
	/// or frozen characters only turn their label.
	/// </summary>
	public virtual void Move(CGame theGame, float timeSinceLastMove ) // caller ensures canAnimate()
	{
		float currSpeed = 0.0f;

		//sometimes this is true even if the actor is not visible or can animate... make sure that all is correct.
		if(m_isAnimating && m_modelBase != null)
		{
			m_modelBase.checkIsVisible();
			
			if(!m_modelBase.isVisible())
			{
				m_isAnimating = false;//problem sometimes of animations getting stuck because actor was too far from camera, but for some reason not got unset.
			}
		}

        if ( m_isAnimating || m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD || m_characterData.CharacterDetails.GetHealth() <= 0 || getFrozen() )
        {
			if(m_modelController != null && m_modelController.m_currentModel != null)
			{
				m_modelController.UpdateFloatyLabelAngle();
			}
        }
		else
		{
			currSpeed = m_currentSpeed;

			if( m_CheatMode )
			{
                // Cheat mode triples speed and, further down, follows the camera pitch vertically.
                currSpeed *= 3.0f;
			}
			
			BASIC_ANIMATIONS nextAnimation;
			
			BASIC_ANIMATIONS prevAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;

			float dirX = m_directionX * timeSinceLastMove * currSpeed;
			float dirZ = m_directionZ * timeSinceLastMove * currSpeed;

			float x = GetPos().x + dirX;

			float z = GetPos().z + dirZ;

			float y = GetPos().y;
			// Moving adds 0.2 to y; the ground correction below then sets the final height for
			// characters other than the local player.
			if(m_currentSpeed > 0.0f)
            {
                //maintain height above ground, with moving bump factor
                y += 0.2f;
            }

			Vector3 theOriginalPos = GetPos();

			// prevAnimation is always STAND here, so only the 0.5 ratio applies: at max 5, speed
			// 3.5 runs with playback 0.735, speed 2.5 walks at 1.25, speed 1 walks at 0.5.
			if( ((currSpeed / m_maxSpeed) > 0.5) || 
				(prevAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN && 
                (currSpeed / m_maxSpeed) > 0.4) )
			{
				nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN;

				m_animationSpeed = currSpeed * HW_C_CHARACTER_RUN_ANIMATION_OFFSET;
				//we don't want to interupt their movement
				m_animatingInterruptible = false;
			}
			else if( currSpeed > 0.0f )
			{
				m_animatingInterruptible = false;
				//we don't want to interupt their movement

				nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK;

				m_animationSpeed = currSpeed * 0.5f;
			}
			else
			{
                m_animationSpeed = 1.0f;

                //still, leave animations be
                if (m_animatingInterruptible)
                {
                    // A still character keeps its emote running instead of snapping back to stand.
                    if (m_modelController != null && m_modelController.m_currentModel != null)
                    {
                        m_modelController.UpdateFloatyLabelAngle();
                    }
                    return;
                }

                if (!m_Controller.m_settings.GetLowMemory() && m_modelController.m_bInStandAnimation)
				{
					// IdleStandCounter counts hundredths of a second; after m_idleStandCondition
					// seconds a variation is picked from the whole seconds modulo 4, so 21.7
					// seconds gives 1, and a repeat of the last one falls back to plain stand.
					float secondsInStand = m_modelController.IdleStandCounter/100.0f;
					
					if(secondsInStand > m_idleStandCondition && m_modelBase != null)
					{
						m_modelController.IdleStandCounter = 0;
						// The int overload of Random.Range excludes its upper bound, so the next
						// wait is 10 to 19 seconds.
						m_idleStandCondition = (float)(UnityEngine.Random.Range(10,20));
						
						int standVariation = (int)(secondsInStand % 4);
						if(standVariation == m_lastStandVariationPlayed)
						{
							standVariation = 0;
						}
						
						bool playedAnim = false;
						
						switch (standVariation)
						{
							case 0:
								m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType);
								playedAnim = true;
							break;
							
							case 1:
								if(m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1, m_animationSubType))
								{
									startInteruptableAnimation((int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1);
									m_lastStandVariationPlayed = standVariation;
									playedAnim = true;
								}
							break;
							
							case 2:
								if(m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2, m_animationSubType))
								{
									startInteruptableAnimation((int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2);
									m_lastStandVariationPlayed = standVariation;
									playedAnim = true;
								}
							break;

							case 3:
								if(m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3, m_animationSubType))
								{
									startInteruptableAnimation((int)BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION3);
									m_lastStandVariationPlayed = standVariation;
									playedAnim = true;
								}
							break;
						}
						
						if(!playedAnim)
						{
							m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType);
						}
					}					
				}
				
				nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;
				
				// In combat a still character uses the combat stand instead.
				if(m_inCombat)
				{
					nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;
				}
			}
			


			if( m_CheatMode )
			{
				// Vertical change follows the camera pitch: sin(pitch) × frame time × speed.
				y -= (float)Math.Sin( theGame.m_xangle * Math.PI / 180.0 ) * timeSinceLastMove * currSpeed;

				theOriginalPos.Set(x, y, z);
			}
			else
			{
                theOriginalPos.Set(x, y, z);

                if (currSpeed != 0.0f || m_PositionUpdated)
                {

                    // Other players and mobs are snapped to the ground: the model moves by the x/z
                    // change with a downward push of 2, and the result is kept if it stays within
                    // 1 unit, squared, of the intended spot, else the controller positions it
                    // directly.
                    if (GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
                    {
                        //as this is a client to client position change, need to correct z value
                        Vector3 posBefore = m_modelController.m_currentModel.m_rootObject.transform.position;

                        float xTrans = theOriginalPos.x - posBefore.x;
                        float zTrans = theOriginalPos.z - posBefore.z;

                        Vector3 possiblePos = m_modelController.m_currentModel.translate(new Vector3(xTrans, -2.0f, zTrans));
                        if (C3DMath.Magnitude2DSquared(possiblePos - theOriginalPos) > 1.0f)
                        {
                            theOriginalPos = m_modelController.setPos(theOriginalPos, m_modelController.m_yAngle);
                        }
                        else
                        {
                            theOriginalPos.y = possiblePos.y;
                        }

                        m_modelController.m_pos = theOriginalPos;
                    }
                
                }
            } 

			SetPos(theOriginalPos);

			// Tolerance is 10% of the step: dir (1, 0), frame 0.02 s and speed 5 give a 0.1 step,
			// so a 0.05 correction counts as an error.
			if(Math.Abs(theOriginalPos.x - x) > Math.Abs(m_directionX * timeSinceLastMove * currSpeed * 0.1f) ||
				Math.Abs(theOriginalPos.z - z) > Math.Abs(m_directionZ * timeSinceLastMove * currSpeed * 0.1f))
			{
				m_movementErrors++;
			}
			else
			{
				m_movementErrors = 0;
			}
		
			float yRotation = (float)(( Math.Atan2( m_directionX, m_directionZ ) * 180.0f ) / Math.PI);
			
			if( m_modelController != null )
			{
				bool loopAnimation = true;

				// A play-dead effect replaces the chosen clip with a non-looping death pose,
				// preferring the second death clip.
				if( getPlayingDead() )
				{
					if(m_modelController.getAnimationIsAvailable(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType))
					{
						nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2;
					}
					else{
						nextAnimation = BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1;
					}

					loopAnimation = false;
				}
				
				// Movement has already cleared this flag, so only a still character playing an
				// emote gets here.
				if(m_animatingInterruptible)
                {
					return;//dont update any animation
		        }

	            m_modelController.setAnimation( nextAnimation, m_animationSubType);
				
				m_modelController.playAnimation(false, loopAnimation);
				
				bool conversationWithPlayer = false;
				
				if(theGame.showingConversation())
				{
					CCharacter player = theGame.GetPlayer();
					
					if( GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB && 
						player != null &&
						player.GetCharacterTarget() == this )
					{
						conversationWithPlayer = true;
					}
				}
				
				if(GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
				{
					// The local player's model is moved through the controller with its rotation;
					// others only turn.
					m_modelController.translate( new Vector3( dirX, -2.0f, dirZ ), yRotation);
				}
				else
				{
					// A mob talking to the player turns to face the camera on the yaw axis only,
					// instead of its movement heading.
					if(!conversationWithPlayer)
					{
						m_modelController.setAngle(yRotation);
					}
					else if(theGame.m_thePlayer.GetCharacterTarget()==this)
					{
						m_modelController.m_currentModel.m_rootObject.transform.LookAt(theGame.m_gameCamera.transform);
						
						m_modelController.m_currentModel.m_rootObject.transform.localEulerAngles = 
								new Vector3(0,m_modelController.m_currentModel.m_rootObject.transform.localEulerAngles.y ,0);
						
						m_modelController.m_currentModel.setFloatyLabelAngle(m_Controller.m_game);
						
					}
				}
			}
		}
	}//Move;

	/// <summary>
	/// Vector3 is a struct, so callers get a copy and must use SetPos to change the position.
	/// </summary>
	public Vector3 GetPos()
	{
		return m_position;
	}//GetPos;

	public void SetPos( Vector3 newPos )
	{
		m_position.x = newPos.x;

		m_position.y = newPos.y;

		m_position.z = newPos.z;
	}//SetPos;
	
	/// <summary>
	/// Changes x and z only, keeping the current height.
	/// </summary>
	public void SetPos2D( Vector3 newPos )
	{
		m_position.x = newPos.x;
		
		m_position.z = newPos.z;
	}//SetPos2D;

	



	public bool GetAttackState()
	{
		if( m_attackTarget != null )
		{
			return true;
		}
		
		return false;
	}//GetAttackState;


	public CCharacter GetCharacterTarget()
	{
		return m_characterTarget;
	}//GetCharacterTarget;

	/// <summary>
	/// Refuses an enemy that is dead, and any target playing dead whose effect level is at least
	/// this character's level; either case leaves the target null.
	/// </summary>
	public virtual void SetCharacterTarget( CCharacter newTarget )
	{
		bool target_playing_dead = false;
		if((newTarget != null) && (newTarget.getPlayingDead()))
        {
			for (int i=0; i<newTarget.GetStatusEffects().Count && !target_playing_dead; i++)
            {
                CCharacterStatusEffect effect = newTarget.GetStatusEffects()[i];

                if (effect != null && effect.GetEffectLevel() != null && effect.m_statusEffectTemplate != null && effect.m_statusEffectTemplate.m_effectType == STATUS_EFFECT_TYPE_PLAY_DEAD)
                {
                    // Example: a level 20 character cannot select a target whose play-dead effect
                    // has an unmodified amount of 25.
                    if (GetLevel() <= effect.GetEffectLevel().getUnModifiedAmount())
                    {
                        target_playing_dead = true;
                    }
                }
            }	
		}
		
		if ((newTarget != null) && (newTarget.IsEnemyOf(this)) && (newTarget.GetBehaviourState () == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) || target_playing_dead )
		{
			newTarget = null;
		}
		
		m_characterTarget = newTarget;
	}//SetCharacterTarget;

	public CCharacter GetAttackTarget()
	{
		return m_attackTarget;
	}//GetAttackTarget;

	/// <summary>
	/// Changing target flushes queued attack damage: clearing it keeps the old target as
	/// finishing-blow target if attack damage is still queued for it, any other change plays every
	/// queued attack on other entities.
	/// </summary>
	public virtual void SetAttackTarget( CCharacter newTarget )
	{
		if( (m_attackTarget != newTarget) )
		{
			if( newTarget == null && m_attackTarget != null )
			{
				CDamageReport ownAttackDamage = GetDamageOfType( ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, m_attackTarget, false);
				
				if(ownAttackDamage != null)
				{
					SetFinishingBlowTarget(m_attackTarget);//for death... set to null when complete
				}
			}
			else
			{
				//removing non important damages on the set up of a new target
				RemoveAllAttacksOnEntityOtherThanTarget(true, false, false, -1, newTarget );
			}
		}
		
		// The label is refreshed even when the target is unchanged.
		m_refreshFloatyInfo = true;
		
		m_attackTarget = newTarget;
	}//SetAttackTarget;

	public CCharacter GetFinishingBlowTarget()
	{
		return m_finishingBlowTarget;
	}//GetFinishingBlowTarget;
	
	/// <summary>
	/// When a finishing-blow target is replaced and is not also the attack target, its queued
	/// attack damage is played before the reference is dropped.
	/// </summary>
	public virtual void SetFinishingBlowTarget( CCharacter newTarget )
	{
		if( m_finishingBlowTarget != null && m_attackTarget != m_finishingBlowTarget && m_finishingBlowTarget != newTarget)
		{
			CUtilities.logDebug("SetFinishingBlowTarget clearing damage for " + m_finishingBlowTarget.CharacterData.GetName() );
			
			RemoveAllAttacksOnTarget(true, false, false,-1,m_finishingBlowTarget);
		}
		
		m_finishingBlowTarget = newTarget;
	}//SetFinishingBlowTarget;

	public CCharacter GetCurrentSkillTarget()
	{
		return m_currentSkillTarget;
	}//GetCurrentSkillTarget;

	public void SetCurrentSkillTarget( CCharacter newTarget )
	{
		m_currentSkillTarget = newTarget;
	}//SetCurrentSkillTarget;

	public CCharacter GetNextSkillTarget()
	{
		return m_nextSkillTarget;
	}//GetNextSkillTarget;

	public void SetNextSkillTarget( CCharacter newTarget )
	{
		m_nextSkillTarget = newTarget;
	}//SetNextSkillTarget;

	public CCharacter GetPendingActionTarget()
	{
		return m_pendingActionTarget;
	}//GetPendingActionTarget;

	public void SetPendingActionTarget( CCharacter newTarget )
	{
		m_pendingActionTarget = newTarget;
	}//SetPendingActionTarget;



	internal void SetDeathDropDuration( float newVal )
	{
		m_deathDropDuration = newVal;
	}//SetDeathDropDuration;


	/// <summary>
	/// Uses a skill at once when in range or when cast by anyone but the local player; an
	/// out-of-range local player queues it for UpdateCombat to walk into range.
	/// </summary>
	public void UseSkill( CCharacter targetCharacter, int skillID )
	{
		if( targetCharacter == null )
		{
			return;
		}
	    
		CSkill theSkill = getSkillForID(skillID);
		
		CSkillTemplate theSkillTemplate = null;
		
		if(theSkill != null)
		{
			theSkillTemplate = theSkill.GetTemplate();
		}
		else
		{
			// Characters other than the local player have no skill list here, so the template is
			// looked up by ID.
			if(GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER && m_Controller.m_game != null )
			{
				theSkillTemplate = m_Controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(skillID);
			}
		}
		
		if(theSkillTemplate == null)
		{
			return;
		}
		
		//bring char closer if needed
		float range = theSkillTemplate.GetRange();
		Vector3 posTarget = targetCharacter.GetPos();
		
		Vector3 posDiff = posTarget - m_position;
		posDiff.y = 0.0f;
		
		// Same edge-to-edge ground distance as UpdateCombat, but compared with the full range
		// rather than the reduced stop distance.
		float dist = posDiff.magnitude - m_radius - targetCharacter.GetRadius();		

		if( range > dist || GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
		{
			// A running basic attack swing is cancelled so the skill can start.
			CancelCurrentAttack();
			
			m_theCombatManager.UseSkill( this, targetCharacter, skillID );	
		}
		else
		{
			SetUpPendingSkill(targetCharacter, skillID);
		} 
	}//UseSkill;


	public CHARACTER_BEHAVIOUR_STATE GetBehaviourState()
	{
		return m_behaviourState;
	}//GetBehaviourState;

	/// <summary>
	/// Leaving COMBAT while attacking stops the attack through the combat manager first.
	/// </summary>
	internal virtual void SetBehaviourState(CHARACTER_BEHAVIOUR_STATE newVal)
	{
		if( m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT && newVal != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT && m_attacking )
		{
			StopAttacking();
		}
		
		m_behaviourState = newVal;
	}//SetBehaviourState;

	/// <summary>
	/// Only clears the named state, so a late stop request does not cancel a newer state.
	/// </summary>
	public virtual void StopBehaviorState(CHARACTER_BEHAVIOUR_STATE stateToStop)
	{
		if(m_behaviourState != stateToStop)
		{
			return;
		}
		
		m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;
	}//StopBehaviorState;

	public void SetCombatManager( CCombatManager newVal )
	{
		m_theCombatManager = newVal;
	}//SetCombatManager;


	public CCombatManager GetCombatManager()
	{
		return m_theCombatManager;
	}//GetCombatManager;

	
	/// <summary>
	/// Starts one attack swing: faces the target, stops, picks the primary or off-hand swing and
	/// speeds it up to match the attack timer; refused while animating, casting or frozen.
	/// </summary>
	public virtual void StartAttack()
	{
		if(m_isAnimating || m_animatingInterruptible || m_currentSkillTarget != null || ( m_modelController != null && m_modelController.m_frozen ) )
		{
			return;
		}
		
		CUtilities.logDebug(m_characterData.GetName() + " starting attack");
		
		CCharacter finishOff = m_finishingBlowTarget;
		
		if(finishOff == null)
		{
			finishOff = m_attackTarget;
		}				

		// Marks an action in progress, which pauses UpdateCombat's steering until the action ends.
		SetActionInProgress(true);
		
		CUtilities.logDebug("In start Attacking, number of pending attacks = "+m_pendingDamage.Count);
		
		// Clearing this arms UpdateAttacks to land the hit partway through the swing.
		m_damageApplied = false;

		int animationSubType = m_animationSubType;

		if(finishOff != null)
		{
			Vector3 finishOffPos = finishOff.GetPos();
			Vector3 posDiff = finishOffPos - m_position;

			SetDirection(posDiff.x,posDiff.z);
		}
			
		SetMovementSpeed(0.0f);
		UpdateDirection();
		
		if(m_modelController != null)
		{
			
			// The off-hand swing is used when Next(100) returns more than 50.
			if(m_animationSecondaryAttackType >=0 && CommonValues.m_rand.Next(100)>50)
            { 
                animationSubType = m_animationSecondaryAttackType;
			}
			
            m_modelController.setAttackAnimation(animationSubType);

            m_animationSpeed = 1.0f;
            float baseAttackAnimationTime = 1.0f;

            // Faster attacks speed up the clip: timer 0.5 gives 1 / 0.5 = 2; timer 0.25 would give
            // 4 and is capped at 3; timers of 1 or more keep speed 1.
            if(m_attackTimer < baseAttackAnimationTime && m_attackTimer > 0.0f)
            {
				m_animationSpeed = baseAttackAnimationTime / m_attackTimer;               
                if (m_animationSpeed > 3.0f)
                {
                    m_animationSpeed = 3.0f;
                }
            }

            m_modelController.playAnimation(true, false);

			m_isAnimating = true;
		}
	}//StartAttack;
	
	public virtual void EndAttack()
	{
	}//EndAttack;
	
	/// <summary>
	/// Faces the skill target, unless it is self, and stops while the cast charges.
	/// </summary>
	public virtual void StartCasting()
	{
		if(m_currentSkillTarget != null && m_currentSkillTarget != this)
		{
			Vector3 currentSkillTarget = m_currentSkillTarget.GetPos();
			Vector3 posDiff = currentSkillTarget - m_position;

			SetDirection(posDiff.x,posDiff.z);
		}

		SetMovementSpeed(0.0f);
		
		UpdateDirection();
	}//StartCasting;
	
	/// <summary>
	/// Releases both animation flags, but only if a model exists.
	/// </summary>
	public virtual void EndCasting()
	{
		if(m_modelController != null)
		{
			m_isAnimating = false;
			m_animatingInterruptible = false;
		}
	}//EndCasting;
	
	/// <summary>
	/// Fires the current skill: a template without an effect config plays the general skill
	/// animation, otherwise the effect is added and its blocking time sets when the action
	/// completes; the current skill slot is then cleared.
	/// </summary>
	public virtual void CarryOutSkill()
	{
		if(m_currentSkillTarget != null && m_currentSkillTarget != this)
		{
			Vector3 currentSkillTarget = m_currentSkillTarget.GetPos();
			Vector3 posDiff = currentSkillTarget - m_position;

			SetDirection(posDiff.x,posDiff.z);
		}
		
		m_isAnimating = false;
			
		SetMovementSpeed(0.0f);
		
		UpdateDirection();
		
		if(m_modelController != null && m_Controller.m_game != null)
		{
			CSkillTemplate currentSkillTemplate = m_Controller.m_game.m_skillTemplateManager.GetSkillTemplateForID(m_currentSkill);
			if(currentSkillTemplate != null)
			{
				if(currentSkillTemplate.m_skillEffectConfigID == -1)
				{
					startUninteruptableAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_SKILL_GENERAL);
				}
				else
				{
					CSkillEffect theSkillToPlay = m_Controller.m_game.m_SkillEffectConfigManager.addEffect(currentSkillTemplate.m_skillEffectConfigID,this,m_currentSkillTarget,ATTACK_TYPE.ATTACK_TYPE_SKILL,m_currentSkill, currentSkillTemplate.m_SkillColour );
					
					if(theSkillToPlay != null)
					{
						double currentTime = m_Controller.SystemcurrentTimeSeconds();
						
						double totalTime = theSkillToPlay.GetBlockingTime();
						
						SetTimeTillActionWillComplete(currentTime + totalTime);
						
						SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), theSkillToPlay.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
						EventManager.instance.QueueEvent(new CHEvent( CelticHeroesEvent.PlaySound, s1));
					}
				}
			}
		}
		
		SetCurrentSkill( -1 );

		SetCurrentSkillTarget( null );
	}//CarryOutSkill;
	
	/// <summary>
	/// Plays queued attacks on other entities, then a fixed level-up effect; the character is left
	/// interruptible and its action completion time covers the effect.
	/// </summary>
	internal void LevelUp()
	{
        RemoveAllAttacksOnEntityOtherThanTarget(true, false, false, -1, null);

		CSkillEffect lvUp = m_Controller.m_game.m_SkillEffectConfigManager.addEffect(148,this,this,ATTACK_TYPE.ATTACK_TYPE_NONE,0, Color.white );
		
		m_animatingInterruptible = true;
		m_isAnimating = false;
		
		if(lvUp != null)
		{
			double currentTime = m_Controller.SystemcurrentTimeSeconds();
			
			double totalTime = lvUp.GetBlockingTime();
			
			SetTimeTillActionWillComplete(currentTime + totalTime);

			SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), lvUp.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
			EventManager.instance.QueueEvent(new CHEvent( CelticHeroesEvent.PlaySound, s1));
		}
	}//LevelUp;

	/// <summary>
	/// Releases the animation flags and empties the current skill slot.
	/// </summary>
	public virtual void FailedSkill()
	{
		m_isAnimating = false;
		m_animatingInterruptible = false;
		
		SetCurrentSkill( -1 );

		SetCurrentSkillTarget( null );
	}//FailedSkill;

	/// <summary>
	/// Drops every target slot that points at a character being removed, then purges all damage
	/// queued against it.
	/// </summary>
	public void RemoveCombatReferencesTo(CCharacter removedCharacter)
	{
		if( m_attackTarget == removedCharacter )
		{
			SetAttackTarget( null );
			m_theCombatManager.StopAttacking( this );

			m_attacking = false;
		}
		if( m_characterTarget == removedCharacter )
		{
			SetCharacterTarget(null);
			if(m_Controller.m_game != null)
			{
				// Clearing the selected target also resets the game's selection.
				m_Controller.m_game.ResetSelection();
			}
		}
		if( m_currentSkillTarget == removedCharacter )
		{
			SetCurrentSkill( -1 );

			SetCurrentSkillTarget( null );
		}
		if( m_nextSkillTarget == removedCharacter )
		{
			SetNextSkill( -1 );

			SetNextSkillTarget( null );
		}
		if( m_finishingBlowTarget == removedCharacter )
		{
			SetFinishingBlowTarget( null );
		}
		
		if(removedCharacter != null)
		{
			RemoveAllDamagesOnTarget(removedCharacter);
		}
	}//RemoveCombatReferencesTo;
	
	/// <summary>
	/// Unlike RemoveCombatReferencesTo, the character target and pending action are kept.
	/// </summary>
	public void RemoveAllCombatReferences()
	{
		SetAttackTarget( null );
		SetCurrentSkill( -1 );
		SetCurrentSkillTarget( null );
		SetNextSkill( -1 );
		SetNextSkillTarget( null );
		SetFinishingBlowTarget( null );
	}//RemoveAllCombatReferences;
	
	public double GetTimeTillActionWillComplete()
	{
		return m_timeTillActionWillComplete;
	}//GetTimeTillActionWillComplete;
	
	public void SetTimeTillActionWillComplete(double newTime)
	{
		m_timeTillActionWillComplete = newTime;
	}//SetTimeTillActionWillComplete;
	
	/// <summary>
	/// Enemy when the other character's opinion of this one is under 50, or this one hates it; with
	/// the default opinion, 0 or 100, the hate list alone decides.
	/// </summary>
	internal bool IsEnemyOf(CCharacter otherCharacter)
	{
		bool isEnemy = false;

		int opinionOfTarget = otherCharacter.GetOpinionOf(this);
		
		bool targetIsOnHateList = IsOnHateList(otherCharacter);
        if (opinionOfTarget < 50 || targetIsOnHateList)
        {
			isEnemy = true;
		}
		
		return isEnemy;
	}//IsEnemyOf
	
	/// <summary>
	/// Players hate no one at this level.
	/// </summary>
	public virtual bool IsOnHateList(CCharacter otherCharacter)
	{
		return false;//default for players
	}//IsOnHateList;
	
	public virtual int GetOpinionOf(CCharacter otherCharacter)
	{
		bool isOnHateList = IsOnHateList(otherCharacter);
		
		if(isOnHateList)
		{
			return 0;
		}
		
		return 100;
	}//GetOpinionOf
	
	public virtual bool ReadyToAttack()
	{
		return true;
	}//ReadyToAttack
	
	public virtual bool IgnoreAttackDistance(CCharacter target)
	{
		return false;//usually for when there are cutscenes in progress
	}//IgnoreAttackDistance
	
	
	/// <summary>
	/// Selects the target, enters COMBAT and hands the attack loop to the combat manager; the
	/// combat manager must be set first.
	/// </summary>
	public void StartAttacking( CCharacter newTarget )
	{
		SetCharacterTarget( newTarget );
		m_attacking = true;

		SetBehaviourState( CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT );
		
		m_theCombatManager.BeginAttacking( this, newTarget );
	}//StartAttacking;

	/// <summary>
	/// Only acts while attacking, so repeated calls are harmless.
	/// </summary>
	public void StopAttacking()
	{
		if( m_attacking )
		{
			m_attacking = false;
			
			m_animatingInterruptible = false;

			m_theCombatManager.StopAttacking( this );
			
			StopBehaviorState( CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT );
		}
	}//StopAttacking;

	
	/// <summary>
	/// Ignores an interrupt for any skill other than the one being cast.
	/// </summary>
	public void SkillInterrupted( int skillID )
	{
		if( m_currentSkillTarget != null && m_currentSkill == skillID)
		{
			SetCurrentSkillTarget( null );

			SetCurrentSkill( -1 );

			m_isAnimating = false;
			
			m_animatingInterruptible = false;
			
			if( m_modelController != null )
			{
				m_modelController.playAnimation(false, false);
			}

			SetActionInProgress(false);
		}
	}//SkillInterrupted;


	/// <summary>
	/// Only targets whose actor has a conversation ID of zero or more start a conversation;
	/// anything else is ignored.
	/// </summary>
	public void StartTalking( CCharacter newTarget )
	{
		bool setTarget = false;
		
		if(newTarget != null && newTarget.GetModelController() != null)
		{
			CActor actor = newTarget.GetModelController().m_Actor;
			
			if(actor != null && actor.m_conversation_id>=0)
			{
				setTarget = true;
			}
		}
		if(setTarget)
		{
			SetCharacterTarget( newTarget );
			m_attacking = true;

			SetBehaviourState( CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING );
		}
	}//StartTalking;

	/// <summary>
	/// m_attacking is cleared only when leaving TALKING, matching StartTalking.
	/// </summary>
	public void StopTalking()
	{
		if( m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING )
		{
			m_attacking = false;
			
			StopBehaviorState( CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING );
		}
	}//StopTalking;

	public bool GetTalkingState()
	{
		if( m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING )
		{
			return true;
		}
		
		return false;
	}//GetTalkingState;



	public int GetNextSkill()
	{
		return m_nextSkill;
	}//GetNextSkill;
	
	public  int GetCurrentSkill()
	{
		return m_currentSkill;
	}//GetCurrentSkill;
	
	public int GetPendingAction()
	{
		return m_pendingAction;
	}//GetPendingAction;


	public float GetAttackTimer()
	{
		return m_attackTimer;
	}//GetAttackTimer;


	public void SetNextSkill( int newVal )
	{
		m_nextSkill = newVal;
	}//SetNextSkill;

	public void SetCurrentSkill( int newVal )
	{
		m_currentSkill = newVal;
	}//SetCurrentSkill;
	
	public void SetPendingAction( int newVal )
	{
		m_pendingAction = newVal;
	}//SetPendingAction;


	/// <summary>
	/// The timer arrives as a double and is stored as a float.
	/// </summary>
	public void SetAttackTimer( double newVal )
	{
		m_attackTimer = (float)newVal;
	}//SetAttackTimer;



	/// <summary>
	/// Returns m_pendingAction even when it holds an item server ID.
	/// </summary>
	internal int GetPendingSkill()
	{
		return m_pendingAction;
	}//GetPendingSkill;


	public float GetRadius()
	{
		return m_radius;
	}//GetRadius;


	public void SetRadius( float newVal )
	{
		m_radius = newVal;
	}//SetRadius;


	
	/// <summary>
	/// Starts a blocking animation that stops movement and attacks until ResetAnimation sees it
	/// finish; does nothing if the clip is missing for this weapon subtype.
	/// </summary>
	public void startUninteruptableAnimation(BASIC_ANIMATIONS AnimationNumber)
	{
		if(m_modelController != null)
		{
			bool available = m_modelController.getAnimationIsAvailable(AnimationNumber, m_animationSubType);
			
			
			if(available)
			{
				m_modelController.setAnimation(AnimationNumber, m_animationSubType);
				
				m_animationSpeed = 1.0f;

				m_modelController.playAnimation(true, false);

				m_isAnimating = true;
				m_animatingInterruptible = false;
			}
		}
	}//startUninteruptableAnimation;

	/// <summary>
	/// Starts an animation that movement may replace; refused while a blocking animation runs or
	/// while playing dead.
	/// </summary>
	public void startInteruptableAnimation( int AnimationNumber )
	{
		if( !m_isAnimating && m_modelController != null && !getPlayingDead() )
		{
			bool available = m_modelController.getAnimationIsAvailable((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);
			
			
			if(available)
			{
				m_animationSpeed = 1.0f;
				m_modelController.setAnimation((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);

                m_modelController.playAnimation(true, false);

				m_animatingInterruptible = true;
			}
		}
	}//startInteruptableAnimation;
	
	/// <summary>
	/// Plays the clip without setting either flag, so it neither blocks nor holds off a still
	/// character's stand, and it never replaces an interruptible animation.
	/// </summary>
	public void startSoftInteruptableAnimation( int AnimationNumber )
	{
		if( !m_isAnimating && m_modelController != null && !getPlayingDead() && !m_animatingInterruptible)
		{
			bool available = m_modelController.getAnimationIsAvailable((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);
			
			
			if(available)
			{
				m_animationSpeed = 1.0f;
				m_modelController.setAnimation((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);

                m_modelController.playAnimation(true, false);
			}
		}
	}//startSoftInteruptableAnimation;

	public void UpdateDirection()
	{
	}//UpdateDirection;
	

	public virtual CHARACTER_TYPE GetCharacterType()
	{
		return CHARACTER_TYPE.CHARACTER_TYPE_NONE;
	}//GetCharacterType;


	public bool GetActionInProgress()
	{
		return m_actionInProgress;
	}//GetActionInProgress;


	public void SetActionInProgress( bool newVal )
	{
		m_actionInProgress = newVal;
	}//SetActionInProgress;


	public List<CCharacterStatusEffect> GetStatusEffects()
	{
		return m_currentStatusEffects;
	}//GetStatusEffects;
	
	public GENDER GetGender()
	{
		return m_characterData.GetAppearance().GetGender();
	}//GetGender;
	
	public int GetLevel()
	{
		return (int)m_characterData.m_level;
	}//GetLevel;


	/// <summary>
	/// Linear search of the skill list; first match or null.
	/// </summary>
	internal CSkill getSkillForID(int skillID)
	{
	    for(int a = 0; a < m_Skills.Count; ++a) 
		{
			if(m_Skills[a].GetTemplate().GetSkillID() == skillID) 
			{
				return m_Skills[a];
			}
		}
	    
	    return null; 
	}//getSkillForID;
	
	//Used just after player zone if the skills effective speed are somehow incorrect
	internal void ResetAllSkills()
	{
		// Reapplies each skill's level through SetCompiledLevel so derived values are rebuilt.
		for(int i=0; i<m_Skills.Count; i++)
		{
			CSkill theSkill = m_Skills[i];
			
			theSkill.SetCompiledLevel(theSkill.m_Level);
		}
	}//ResetAllSkills
	
	public virtual void shouldDrawOverheadSymbol(bool enable) {
        m_modelController.m_currentModel.enableFloatyLabelDetails(this, enable);
	}//shouldDrawOverheadSymbol;
	
	public virtual void shouldDrawName(bool enable) {
        m_modelController.m_currentModel.enableFloatyLabelText(this, enable);
	}//shouldDrawName
	
	/// <summary>
	/// The overhead label scale is 0.2 plus the user setting: a setting of 0.8 gives 1.0 in x and
	/// y.
	/// </summary>
	public virtual void changeNameSize() {
		float scale = m_Controller.GetSettings().GetOverHeadTextScale();
        m_modelController.m_currentModel.m_floatyLabelObject.transform.localScale = new Vector3(HW_NPC_NAME_MIN_SCALE_DISTANCE + scale,HW_NPC_NAME_MIN_SCALE_DISTANCE+ scale,1.0f);
	}//changeNameSize
	
	public void SetCurrentSkillStatus(CHARACTER_SKILLS_STATUS newVal)
	{
		m_currentSkillStatus = newVal;
	}//SetCurrentSkillStatus
	
	public CHARACTER_SKILLS_STATUS GetCurrentSkillStatus()
	{
		return m_currentSkillStatus;
	}//GetCurrentSkillStatus
	
	/// <summary>
	/// Reads the main hand from slot 0 and the off hand from slot 5; SetSubType must run before
	/// SetOffHandType, which reads the main-hand subtype.
	/// </summary>
	internal void SetDetailsForCurrentWeapon()
	{
		CInventory theInventory = null;
		CCharacterDetails theDetails = m_characterData.CharacterDetails;
		
		theInventory = m_characterData.GetInventory();
		
		if( theInventory != null && theDetails != null)
		{
			CItem mainHand = theInventory.m_EquipedItems[0];
			CItemTemplate mainHandTemplate = null;
			if( mainHand != null ) {
				mainHandTemplate = mainHand.m_itemTemplate;
			}
			
			CItem offHand = theInventory.m_EquipedItems[5];
			
			CItemTemplate offHandTemplate = null;
			
			if(offHand != null)
			{
				offHandTemplate = offHand.m_itemTemplate;
			}
			
			if(mainHand != null)
			{
				if(mainHandTemplate != null)
				{
					float theRange = mainHandTemplate.getRange();
					
					if (mainHandTemplate.m_subtype == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_BOW && offHand!=null && offHandTemplate != null)
					{
						theRange +=offHandTemplate.getRange();
					}
					
					SetSubType(mainHandTemplate.m_subtype);
				}
				else {
					SetSubType(0);
				}
			}
			else
			{
				SetSubType(0);
			}
			
			if(offHandTemplate != null) {
				SetOffHandType(offHandTemplate.m_subtype);
			} else {
				SetOffHandType(-1);
			}
		}
	}//SetDetailsForCurrentWeapon;
	
	/// <summary>
	/// Stores the main-hand subtype, picks the damage timing and off-hand hiding for bows, and
	/// places the floating label above the model.
	/// </summary>
	public void SetSubType( int newVal)
	{
		m_animationSubType = newVal;
		
		if(m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_BOW)
		{
			if(m_modelController != null)
			{
				m_modelController.SetHideOffhandOutOfCombat(true);
			}	
			//for custom bow animation
			m_damageAnimationProgress = HW_BOW_DAMAGE_ANIM_PROGRESS;
		}
		else
		{
			if(m_modelController != null)
			{
				m_modelController.SetHideOffhandOutOfCombat(false);
			}
			m_damageAnimationProgress = HW_DEFAULT_DAMAGE_ANIM_PROGRESS;
		}
		
		
		// Label height is base height × scale + Y offset + 0.1: base 2, scale 1 and offset 0 give
		// 2.1, and the three tall subtypes use 2 × 1.2 + 0.1 = 2.5.
		float offsetHeight = CharacterData.m_baseHeight*CharacterData.GetAppearance().GetScale() + CharacterData.CharacterYOffset + 0.1f;

		if (m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_HORSE || m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_GHOST_HORSESPECTER || m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_TREE)
		{
			offsetHeight = CharacterData.m_baseHeight*CharacterData.GetAppearance().GetScale()*1.2f + CharacterData.CharacterYOffset + 0.1f;
		}
						
		if(m_modelBase != null)
		{
			m_modelBase.setFloatyLabelOffset(offsetHeight);
		}
	}//SetSubType;

	
	public int GetSubType()
	{
		return m_animationSubType;
	}//GetSubType;

	/// <summary>
	/// Queues a skill for UpdateCombat to fire once in range.
	/// </summary>
	public void SetUpPendingSkill(CCharacter newTarget, int skillID)
	{
		SetPendingAction(skillID);
		
		SetPendingActionTarget(newTarget);
		m_pendingActionSkill = true;
	}//SetUpPendingSkill;
	
	
	/// <summary>
	/// Queues an item use; m_pendingAction then holds the item's server ID.
	/// </summary>
	public void SetUpUseItem(CCharacter newTarget, int itemServerID)
	{
		SetPendingAction(itemServerID);
		
		SetPendingActionTarget(newTarget);
		m_pendingActionSkill = false;
	}//SetUpUseItem;
	
	public void ClearPendingAction()
	{
		SetPendingAction(-1);
		
		SetPendingActionTarget(null);
		m_pendingActionSkill = true;
	}//ClearPendingAction
	
	/// <summary>
	/// Marks that the killing blow is still queued and records when, so Update can wait for it for
	/// up to 5 seconds.
	/// </summary>
	public void RecievedFinalDamageInfo()
	{
		m_finalDamagePending = true;

		if( m_Controller.m_game != null )
		{
			m_finalDamageTime = m_Controller.m_game.m_controller.timeSinceAppStarted();
		}
	}//RecievedFinalDamageInfo

	/// <summary>
	/// The queued killing blow was dropped, so Update may declare death straight away.
	/// </summary>
	public void FinalDamageInfoDiscarded()
	{
		m_finalDamagePending = false;
	}//FinalDamageInfoDiscarded

	
	/// <summary>
	/// Sorts a damage report: some play immediately, some are queued for an animation or effect to
	/// play, and duplicates or negative status-effect IDs are dropped.
	/// </summary>
	internal virtual void ReportDamage( int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, 
				int damage, double reportedTime, int targetHealth, CCharacter target, int reaction, int damageID )
	{
		bool discardMessage = false;
		bool replayAnyway = false;

		CHARACTER_TYPE theCharacterType = GetCharacterType();

		// For non-player casters the report also drives the cast: any queued next-skill damage is
		// played first, then the reported skill is used on the target, with a negative ID meaning
		// a failed cast.
		if( attackType == ATTACK_TYPE.ATTACK_TYPE_SKILL )
		{
			if( theCharacterType != CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
			{
				if( m_nextSkill > -1 )
				{
					bool duplicateFound = CheckForDuplicateDamageReport(attackType, attackID, damage, reportedTime, targetHealth);
										
					if( !duplicateFound )
						PlayDamages(ATTACK_TYPE.ATTACK_TYPE_SKILL, m_nextSkill, false, m_nextSkillTarget, true );
					else
					{
						discardMessage = true;
					}
				}
				
				UseSkill( target, (attackID < 0 ? -attackID : attackID) );
				
				SetCurrentSkillStatus( CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_SUCCESS );
				
				if( attackID < 0 )
				{
					SetCurrentSkillStatus( CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_FAILED );
				}
			}
			else if( SkillDamageHasYetToReport( targetID, targetIsMob, attackType, attackID ) )
			{
				bool duplicateFound = CheckForDuplicateDamageReport(attackType, attackID, damage, reportedTime, targetHealth);
					
				if(duplicateFound)
				{
					discardMessage = true;
				}
			}
			else
			{
				replayAnyway = true;//our most recent skill
			}
		}
		else if( attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK )
		{
			// Attacks and triggered skills on the current attack target wait for the swing; on any
			// other target they show at once.
			if( GetAttackTarget() != target )
			{
				replayAnyway = true;//different attack target! show damage anyway!
			}
		}
		else if(attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
		{
			if( GetAttackTarget() != target )
			{	
				replayAnyway = true;
			}
		}
		else if(attackType != ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
		{
			replayAnyway = true;
		}
		
		if(attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT && attackID < 0)
		{
			discardMessage = true;
		}


		if( !discardMessage )
		{
			CDamageReport thisDamageReport = new CDamageReport( targetID, targetIsMob, attackType, 
				attackID, damage, reportedTime, targetHealth, reaction, (int)m_characterData.m_ServerCharacter_id, GetCharacterType () == CHARACTER_TYPE.CHARACTER_TYPE_MOB, damageID);

			if(!replayAnyway)
			{
				// A queued report that kills its target makes the target wait for it before dying.
				if(targetHealth<=0 && target != null)
				{
					CUtilities.logDebug( "Death Damage Recieved by "+ target.m_characterData.GetName() + " will die of action type = " + attackType + " attackID = "+attackID+" killed by "+m_characterData.GetName());

					target.RecievedFinalDamageInfo();
				}

				m_pendingDamage.Add( thisDamageReport );
			}
			else
			{
				
				if(attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
				{
					CUtilities.logDebug( "immediate show of Attack Damage " + damage );
				}
				else if(attackType == ATTACK_TYPE.ATTACK_TYPE_SKILL)
				{
					CUtilities.logDebug( "immediate show of skill Damage " + damage + " SkillID " + attackID);
				}
				else if(attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT)
				{
					double timeOfPlay = m_Controller.SystemcurrentTimeSeconds();
					
					CUtilities.logDebug( "immediate show of status effect Damage " + damage + " SkillID " + attackID + " time "+timeOfPlay);
				}
				else
				{
					CUtilities.logDebug( "immediate show of other kind Damage " + damage + " attackID " + attackID );	
				}
				
				// DealWithInstantPlayDamage runs first, then the damage shows without reaction
				// effects.
				DealWithInstantPlayDamage(thisDamageReport, target);
				
				PlayDamage(thisDamageReport,false, target);
			}
		}
		else
		{
			if( attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK )
			{
				CUtilities.logDebug( "Discarding Attack Damage " + damage );
			}
			else if( attackType == ATTACK_TYPE.ATTACK_TYPE_SKILL )
			{
				CUtilities.logDebug( "Discarding skill Damage " + damage + " SkillID " + attackID );
			}
			else if(attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT)
			{
				double timeOfPlay = m_Controller.SystemcurrentTimeSeconds();
			}
		}
	}//ReportDamage;
	
	
	/// <summary>
	/// A report is a duplicate if a queued one was reported within 0.2 seconds and has the same
	/// target health, damage, attack ID and attack type.
	/// </summary>
	private bool CheckForDuplicateDamageReport(ATTACK_TYPE attackType, int attackID,
							int damage, double reportTime, int targetHealth )
	{
		bool duplicateFound = false;
		
		for( int i = 0; i < m_pendingDamage.Count && !duplicateFound; ++i )
		{
			CDamageReport damage1 = m_pendingDamage[i];
			
			if(damage1 != null)
			{
				double timeDiff = damage1.GetTimeReported() - reportTime;
				
				if(timeDiff<0.0)
				{
					timeDiff *= -1.0;
				}
				
				if( timeDiff < 0.2 && damage1.GetTargetHealth() == targetHealth )
				{
					if(damage1.GetDamage() == damage && damage1.GetAttackID() == attackID && damage1.GetAttackType() == attackType)
					{
						duplicateFound = true;
						CUtilities.logDebug("Duplicate damage found type "+attackType);
					}
				}
			}
		}
		
		return duplicateFound;
	}//CheckForDuplicateDamageReport;
	
	/// <summary>
	/// Shows a damage report on this character: picks text, colour and icon from the reaction and
	/// attack type, adds the floating text, and plays the reaction animation and sound.
	/// </summary>
	public virtual void TakeDamage( CDamageReport theDamage, bool showEffects)
	{
		CHARACTER_TYPE charType = GetCharacterType();
		
		CSpecialHitInfo specialHitInfo = m_Controller.GetSpecialHitInfo();
		
		bool theCharacterIsPlayer = false;;
		
		if(charType == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER || charType == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER)
		{
			theCharacterIsPlayer = true;
		}
		
		
		
		int theValue = theDamage.GetDamage();
		
		int theTargetHealth = theDamage.GetTargetHealth();
		
		// The killing blow has arrived, so Update may declare death.
		if(theTargetHealth<=0)
			m_finalDamagePending = false;
		
		CUtilities.logDebug(m_characterData.GetName()+ " health after damage="+theTargetHealth);
		

		int textToRemove = m_mostRecentDamage;
		
		int mostRecent = m_mostRecentDamage + 1;
		
		if(mostRecent >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1)
		{
			mostRecent -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1;
		}
		
		if(textToRemove >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1)
		{
			textToRemove -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1;
		}
		if(textToRemove < 0)
		{
			textToRemove = 0;
		}
		
		ATTACK_TYPE damageType = theDamage.GetAttackType();
		int attackID = theDamage.GetAttackID();
		
				
		int reaction = theDamage.GetReaction();
		
		
		string theText = null;
		Color textColour = Color.white;
		
		string theReactionText = specialHitInfo.GetDamageTextForReaction(reaction);
		
		// Positive values are damage, red on players and white on others, and play the hit sound;
		// negative values are healing, shown as their absolute value in green; zero shows no
		// number.
		if(theValue>0 && theReactionText!=null)
		{
			if(theCharacterIsPlayer)
			{
				theText = CUtilities.CreateFormattedString(theReactionText,Mathf.Abs(theValue));
				
				textColour = HW_PLAYER_DAMAGE_COL;
			}
			else
			{
				theText = CUtilities.CreateFormattedString(theReactionText,Mathf.Abs(theValue));
				textColour = HW_ENEMY_DAMAGE_COL;
			}
			if (m_Controller.m_game != null)
			{
				SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_HIT, m_characterData.m_mobRace, GetGender(), 0);
				EventManager.instance.QueueEvent(new CHEvent( CelticHeroesEvent.PlaySound, s1));
			}
		}
		else if(theValue<0&&theReactionText!=null)
		{ 
			theText = CUtilities.CreateFormattedString(theReactionText,Mathf.Abs(theValue));
			
			if(theCharacterIsPlayer)
			{
				textColour = HW_PLAYER_HEALING_COL;
			}
			else
			{
				textColour = HW_ENEMY_HEALING_COL;
			}
		}
		
		string preDamageText = null;
		
		string preDamageTexture = specialHitInfo.GetPreDamageTextForReaction(reaction);
		
		// A reaction texture turns the colour to the reaction colour; it shows as a separate text
		// before the number, or alone when there is no number.
		if(preDamageTexture!=null)
		{
			if(theCharacterIsPlayer)
			{
				textColour = HW_PLAYER_REACTION_TEXT_COL;
			}
			else
			{
				textColour = HW_ENEMY_REACTION_TEXT_COL;
			}
			
			
			if(theText!=null)
			{
				preDamageText = preDamageTexture;
			}else{
				theText = preDamageTexture;
			}
		}

		
		string skillIcon = null;
		
		if(m_Controller.m_game != null && attackID>=0)
		{
			if(damageType == ATTACK_TYPE.ATTACK_TYPE_SKILL || damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL
				 || damageType == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
			{			
				// Negative skill and status IDs are flipped before the icon lookup.
				int skillID = attackID;

				if(skillID < 0)
				{
					skillID *=-1;
				}
				
				skillIcon = m_Controller.m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skillID);

				CSkillTemplate theSkillTemplate = null;
				
				if(theSkillTemplate == null)
				{
					CUtilities.logDebug( m_characterData.GetName() + " taking skill Damage " + attackID + " SkillID " + skillID );
				}
			}
			else if(damageType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT)
			{
				int statusEffectID = attackID;

				if(statusEffectID < 0)
				{
					statusEffectID *=-1;
				}
				
				CStatusEffectInfo theInfo = m_Controller.m_game.GetStatusManager().GetStatusEffectInfoForID(statusEffectID);
				
				if(theInfo != null)
				{
					int iconId = theInfo.m_iconID;
					
					skillIcon = m_Controller.m_game.GetSkillTemplateManager().getSkillIconFilenameForIconID(iconId);
				}
			}
		}
		
		//standard damage
		if( theText != null)
		{
			if(preDamageText != null)
                AddNewDamageText(preDamageText, textColour, null, theDamage.GetCasterID(), theDamage.GetDamageID());
			
			
			AddNewDamageText(theText, textColour, skillIcon, theDamage.GetCasterID(), theDamage.GetDamageID());
		}

		if(m_Controller.m_game!=null && showEffects)
		{
			// Reaction animations play only on a living character that is not already animating,
			// and never replace another animation.
			if( !m_isAnimating && !m_animatingInterruptible && m_modelController!=null && m_behaviourState!=CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD && showEffects)
			{
				int newAnimation = specialHitInfo.GetAnimationNumForReaction(reaction);
							
				if(newAnimation >= 0)
				{
					startInteruptableAnimation(newAnimation);
				}
			}
			
			if(m_behaviourState!=CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD&&showEffects)
			{
				HW_SOUND_EFFECT_ID theReactionSoundEffect = specialHitInfo.GetSoundEffectForReaction(reaction);
				
				if((int)theReactionSoundEffect >= 0)
				{
					SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), theReactionSoundEffect, m_characterData.m_mobRace, GetGender(), 0);
					EventManager.instance.QueueEvent(new CHEvent( CelticHeroesEvent.PlaySound, s1));
				}
			}
		}
	}//TakeDamage;
	
	/// <summary>
	/// Finds the first queued report of the given type for the target, optionally removing it;
	/// attacks and triggered skills match any attack ID, other types need an exact ID.
	/// </summary>
	public CDamageReport GetDamageOfType(ATTACK_TYPE type, int attackID, CCharacter target, bool removeOnDiscovery)
	{
		bool isMob = false;
		
		CDamageReport theDamageToTake = null;
		
		if(target == null)
		{
			CUtilities.logDebug( "GetDamageOfType tried to find damages for null target attack type "+type+" attackID "+attackID );

			return theDamageToTake;
		}
		
		CHARACTER_TYPE charType = target.GetCharacterType();
		
		if(charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
		{
			isMob = true;
		}
		
		int targetID = (int)target.CharacterData.m_ServerCharacter_id;
		
		
		for(int i = 0; i<m_pendingDamage.Count&&theDamageToTake == null; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport damageElement = m_pendingDamage[i];
			
			if(damageElement != null && damageElement.GetAttackType() == type)
			{
				if(damageElement.GetTargetIsMob() == isMob && damageElement.GetTargetID() == targetID)
				{
					//attack and attackID -1 both indicate a normal attack
					if( type == ATTACK_TYPE.ATTACK_TYPE_ATTACK || type == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL || damageElement.GetAttackID() == attackID)
					{
						theDamageToTake = m_pendingDamage[i];
						
						if(removeOnDiscovery)
						{
							removeDamageRow = true;
						}
					}
				}
			}
			
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		return theDamageToTake;
	}//GetDamageOfType;
	
	/// <summary>
	/// Plays queued reports of one type for a target and reports whether the first play found a
	/// target; skill and triggered-skill calls also play matching AOE reports, which carry their
	/// own target.
	/// </summary>
	public bool PlayDamages(ATTACK_TYPE damageType, int attackID, bool showEffects, CCharacter target, bool onlyPlayFirst)
	{
		bool isMob = false;
		
		if(target == null)
		{
			CUtilities.logDebug( "PlayDamages tried to play damages for null target attack type "+damageType+" attackID "+attackID );

			return false;
		}
		
		CHARACTER_TYPE charType = target.GetCharacterType();
		
		if(charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
		{
			isMob = true;
		}
		
		int targetID = (int)target.CharacterData.m_ServerCharacter_id;
		
		int playedMessages = 0;
		
		bool playedATMessage = false;
		
		bool success = false;
		
		// With onlyPlayFirst, a plain attack or status effect stops after one report, while a
		// skill or triggered skill plays its first report plus any matching AOE reports and leaves
		// later reports of its own type queued.
		bool attackTypeIsAttackLike = damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL || damageType == ATTACK_TYPE.ATTACK_TYPE_SKILL;
		
		int playedATsThisMessage = 0;
		
		for(int i = 0; i<m_pendingDamage.Count && !playedATMessage; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport damageElement = m_pendingDamage[i];
			
			if(damageElement != null)
			{
				ATTACK_TYPE currentMessage = damageElement.GetAttackType();
				
				bool messageTypeIsPlayable = (currentMessage == damageType);
								
				if(!messageTypeIsPlayable && attackTypeIsAttackLike)
				{
					messageTypeIsPlayable = (currentMessage == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL);
				}
				
				if(messageTypeIsPlayable)
				{
					if( currentMessage == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL ||  (damageElement.GetTargetIsMob() == isMob && damageElement.GetTargetID() == targetID))
					{
						//attack and attackID -1 both indicate a normal attack
						if( damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK || 
							damageElement.GetAttackID() == attackID)
						{
							
							if(  onlyPlayFirst && playedATsThisMessage>0 && damageType == currentMessage)
							{
								//skipping second damage number, it stays pending
							}
							else
							{
								CCharacter attackEntity = target;
								
								if(currentMessage == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
								{
									int newTargetID = damageElement.GetTargetID();
									bool newTargetIsMob = damageElement.GetTargetIsMob();
									// AOE reports resolve their own target; one that no longer
									// exists is removed without being shown.
									attackEntity = m_Controller.m_game.GetCharacterForID(newTargetID, newTargetIsMob);
								}

                                if (attackEntity != null)
                                {
                                    // Only the first played report can show reaction effects;
                                    // later ones show numbers only.
                                    if (!success)
                                    {
                                        success = PlayDamage(damageElement, showEffects, attackEntity);
                                    }
                                    else
                                    {
                                        PlayDamage(damageElement, false, attackEntity);
                                    }
                                }

								removeDamageRow = true;

								playedMessages++;
								
								if(damageType == currentMessage)
								{
									playedATsThisMessage++;
								}
								
								if(onlyPlayFirst  && !attackTypeIsAttackLike)
								{
									playedATMessage = true;
								}
							}
						} 
					}
				}
			}
			else if(damageElement == null)
			{
				removeDamageRow = true;
			}
			
			// The index steps back after a removal so the next entry is not skipped.
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		if(!success)
		{
			if( damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK )
			{
				UnityEngine.Debug.Log("Playing Attack Damage failed:damage not found");
			}
			else if( damageType == ATTACK_TYPE.ATTACK_TYPE_SKILL )
			{
				CUtilities.logDebug("Playing Skill Damage failed:damage not found");
			}
			else{
				CUtilities.logDebug("Playing Unknown Damage failed:damage not found");
			}
		}
		
		return success;
	}//PlayDamages;
	
	
	/// <summary>
	/// Shows one report on its target, resolving the target from the report's IDs when none is
	/// given; false when there is no report, game or target.
	/// </summary>
	public bool PlayDamage(CDamageReport theDamage, bool showEffects, CCharacter target)
	{
		if(theDamage == null || m_Controller.m_game == null)
		{
			return false;
		}
		
		bool success = false;
		
		if(target == null)
		{
			bool isMob = theDamage.GetTargetIsMob();
			
			target = m_Controller.m_game.GetCharacterForID( theDamage.GetTargetID(), isMob );
		}
		
		
		if(target != null)
		{
			if(theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
			{
				CUtilities.logDebug("Playing Attack Damage");
			}
			else if(theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL)
			{
				CUtilities.logDebug("Playing Skill Damage");
			}
			
			target.TakeDamage(theDamage,showEffects);
			
			success = true;
		}
		else
		{
			if(theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
			{
				CUtilities.logDebug("Playing Attack Damage failed:null target");
			}
			else if(theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL)
			{
				CUtilities.logDebug("Playing Skill Damage:null target");
			}
		}
		
		return success;
	}//PlayDamage;
	
	//attempt to remove all damage associated with a finished animation... the animation is finished so we will only allow damage that has a matching ID
	public bool AttemptToCancelDamage(bool targetIsMob, int targetID, int damageID)
	{
		// Walks backwards so RemoveAt never skips an entry; every report with this damage ID and
		// target is removed, not just the first.
		bool success = false;
		
		for(int i = m_pendingDamage.Count-1; i>=0;i--)
		{
			CDamageReport pendingDamage = m_pendingDamage[i];
			
			if(pendingDamage != null)
			{
				if(pendingDamage.GetDamageID() == damageID)
				{
					if(pendingDamage.GetTargetIsMob() == targetIsMob)
					{
						if(pendingDamage.GetTargetID() == targetID)
						{
							m_pendingDamage.RemoveAt(i);

							success = true;
						}	
					}
				}
			}
		}
		
		return success;	
	}//AttemptToCancelDamage;
	
	internal void PullDamageFromDisplay( int casterID, int damageID )
	{
		// Cancels any floating text already showing for this caster and damage ID.
		for(int i = 0; i< m_latestDamage.Length; i++)
		{
			CDamageText damage = m_latestDamage[i];
			
			if(damage != null)
			{
				if(damage.GetDamageID() == damageID && damage.GetCasterID() == casterID)
				{
					damage.CancelDamage(m_Controller);
				}
			}
		}		
	}//PullDamageFromDisplay

	
	/// <summary>
	/// Plays or silently drops every queued attack and triggered-skill report for one target; the
	/// target may be given directly or by ID and mob flag.
	/// </summary>
	public bool RemoveAllAttacksOnTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target )
	{
		if(target == null)
		{
			if(m_Controller.m_game != null)
			{
				bool isMob = targetIsMob;
				
				target = m_Controller.m_game.GetCharacterForID( targetID, isMob );
			}
		}
		else
		{
			targetID = (int)target.CharacterData.m_ServerCharacter_id;
			CHARACTER_TYPE charType = target.GetCharacterType();
			targetIsMob = (charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB);
		}
		
		bool success = false;
		
		for(int i = 0; i<m_pendingDamage.Count; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport pendingDamage = m_pendingDamage[i];
			
			if(pendingDamage != null)
			{
				if(pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
				{
					if(pendingDamage.GetTargetIsMob() == targetIsMob && pendingDamage.GetTargetID() == targetID)
					{
						// The result reflects only the last report played.
						if(playOnDiscovery)
						{
							success = PlayDamage(pendingDamage, showEffects, target);
						}
						removeDamageRow = true;
					}
				}
			}
			else
			{
				removeDamageRow = true;
			}
			
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		return success;
	}//RemoveAllAttacksOnTarget;
	
	/// <summary>
	/// Drops every queued report for the target, of any type, without showing it.
	/// </summary>
	public bool RemoveAllDamagesOnTarget(CCharacter target )
	{
		if(target == null)
		{
			return false;
		}
		
		bool isMob;
		int targetID = (int)target.CharacterData.m_ServerCharacter_id;
			CHARACTER_TYPE charType = target.GetCharacterType();
			isMob = (charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB);
		
		for(int i = 0; i<m_pendingDamage.Count; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport pendingDamage = m_pendingDamage[i];
			
			if(pendingDamage != null)
			{
					if(pendingDamage.GetTargetIsMob() == isMob && pendingDamage.GetTargetID() == targetID)
					{
						removeDamageRow = true;
					}
			}
			else
			{
				removeDamageRow = true;
			}
			
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		return false;
	}//RemoveAllDamagesOnTarget;
	
	
	/// <summary>
	/// Plays or drops every queued attack and triggered-skill report aimed anywhere except the
	/// given target; with a null target and no match by ID, every such report is affected.
	/// </summary>
	public bool RemoveAllAttacksOnEntityOtherThanTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target )
	{
		if(target == null)
		{
			if(m_Controller.m_game != null)
			{
				bool isMob = targetIsMob;
				
				target = m_Controller.m_game.GetCharacterForID( targetID, isMob );
			}
		}
		else
		{
			targetID = (int)target.CharacterData.m_ServerCharacter_id;
			CHARACTER_TYPE charType = target.GetCharacterType();
			targetIsMob = (charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB);
		}
		
		bool success = false;
		
		for(int i = 0; i<m_pendingDamage.Count; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport pendingDamage = m_pendingDamage[i];
			
			if(pendingDamage != null)
			{
				if(pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
				{
					if(pendingDamage.GetTargetIsMob() != targetIsMob || pendingDamage.GetTargetID() != targetID)
					{
						if(playOnDiscovery)
						{
							success = PlayDamage(pendingDamage, showEffects, null);
						}
						else
						{
							// A dropped killing blow tells its victim to stop waiting for it.
							int theHealth = pendingDamage.GetTargetHealth();

							if(theHealth <= 0 && m_Controller.m_game != null)
							{
								CCharacter theEntity = m_Controller.m_game.GetCharacterForID(pendingDamage.GetTargetID(), pendingDamage.GetTargetIsMob());
								
								if(theEntity != null)
								{
									theEntity.FinalDamageInfoDiscarded();
								}
							}
						}
						removeDamageRow = true;
					}
				}
			}
			else
			{
				removeDamageRow = true;
			}
			
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		return success;
	}//RemoveAllAttacksOnEntityOtherThanTarget;


	
	//clean up old pending damage stuff so that the lists dont overload with old useless junk you may not want
	public void CleanUpPendingDamage()
	{
		// Reports older than 5 seconds are played rather than lost, then the pending flags are
		// rebuilt and the check time reset.
		PlayTimedOutDamages(HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME, true, false);
		
		CheckPendingDamageValues();
		
		if(m_Controller.m_game != null)
		{
			m_timeOfLastPendingDamageCheck = m_Controller.timeSinceAppStarted();
		}
	}//CleanUpPendingDamage;
	
	/// <summary>
	/// Rebuilds the skill and attack pending flags from scratch and removes null entries.
	/// </summary>
	private void CheckPendingDamageValues()
	{
		m_skillDamagePending = false;
		m_attackDamagePending = false;

		for(int i = 0; i<m_pendingDamage.Count; i++)
		{
			bool deleteDamage = false;
			
			CDamageReport damage = m_pendingDamage[i];
			
			if(damage != null)
			{
				if(damage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL)
				{
					m_skillDamagePending = true;
				}
				else if(damage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
				{
					m_attackDamagePending = true;
				}
			}
			else
			{
				deleteDamage = true;
			}
			
			if(deleteDamage)
			{
				m_pendingDamage[i] = null;
				m_pendingDamage.Remove(m_pendingDamage[i]);
				
				i--;
			}
			
		}
	}//CheckPendingDamageValues;
	
	/// <summary>
	/// Plays or drops every report older than maxTimeAlive, measured on the controller's app-start
	/// clock; a dropped killing blow frees its victim to die.
	/// </summary>
	public void PlayTimedOutDamages(double maxTimeAlive, bool playOnDiscovery, bool showEffects)
	{
		if(m_Controller.m_game == null)
		{
			return;
		}
		
		double timeNow = m_Controller.timeSinceAppStarted();
		
		bool timeFound = false;
		
		for(int i = 0; i<m_pendingDamage.Count && !timeFound; i++)
		{
			bool damageExpired = false;
			
			CDamageReport damageInstance = m_pendingDamage[i];

			if(damageInstance != null)
			{
				double damageMessageReceiveDate = damageInstance.GetTimeReported();
				
				double timeAlive = timeNow - damageMessageReceiveDate;
				
				if(timeAlive>maxTimeAlive)
				{
					damageExpired = true;

					if(playOnDiscovery)
					{
						PlayDamage(damageInstance, showEffects, null);
					}
					else
					{
						int theHealth = damageInstance.GetTargetHealth();
						
						if(theHealth <= 0)
						{
							CCharacter theEntity = m_Controller.m_game.GetCharacterForID(damageInstance.GetTargetID(), damageInstance.GetTargetIsMob());
							
							if(theEntity != null)
							{
								theEntity.FinalDamageInfoDiscarded();
							}
						}
					}
				}
			}
			else
			{
				damageExpired = true;
			}
			
			if(damageExpired)
			{
				m_pendingDamage[i] = null;
				m_pendingDamage.Remove(m_pendingDamage[i]);
				
				i--;
			}
		}
	}//PlayTimedOutDamages;

	public virtual void EffectCompletionNotification(ATTACK_TYPE attackType, int attackID, int targetID, bool targetIsMob)
	{
		// An attack effect finishing plays all its queued damage, any triggered skill, and
		// releases the finishing-blow target; other types play their first report only.
		if(attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
		{
			PlayDamages(attackType, attackID, targetIsMob, targetID, true, false );
				
			AttemptToPlayProcSkill();
			
			if (m_finishingBlowTarget != null)
			{
				SetFinishingBlowTarget(null);
			}
		}
		else if( attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
		{
			PlayDamages(attackType, attackID, targetIsMob, targetID, true,false);
        }
        else
        {
			PlayDamages(attackType, attackID, targetIsMob, targetID, true,true);
		}
	}//EffectCompletionNotification;
	
	/// <summary>
	/// Hook run before an immediately shown report; empty here.
	/// </summary>
	public virtual void DealWithInstantPlayDamage(CDamageReport theDamage, CCharacter target)
	{
	}//DealWithInstantPlayDamage
	
	/// <summary>
	/// Drops references to a character that died and flushes every skill and attack damage still
	/// queued against it, so the numbers show before it disappears.
	/// </summary>
	public void ReactToEntityDeath(CCharacter deadEntity)
	{
		if(m_attackTarget == deadEntity)
		{
			SetAttackTarget( null );
            m_theCombatManager.StopAttacking(this);
            m_attacking = false;
		}
		
		if(m_characterTarget == deadEntity)
		{
			SetCharacterTarget(null);
			if( GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER && m_Controller.m_game != null)
			{
				m_Controller.m_game.ResetSelection();
			}
		}
		
		
		
		if(deadEntity != null)
		{
			RemoveAllSkillsOnTarget(true, false, deadEntity.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, (int)deadEntity.CharacterData.m_ServerCharacter_id, deadEntity);
			RemoveAllAttacksOnTarget(true, false, deadEntity.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, (int)deadEntity.CharacterData.m_ServerCharacter_id, deadEntity);
		}
	}//ReactToEntityDeath;
	
	
	//some deaths need to happen after a skill has taken place..... this removes all skills
	private bool RemoveAllSkillsOnTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target )
	{
		// Same pattern as RemoveAllAttacksOnTarget, but for direct and AOE skill reports.
		if(target == null)
		{
			if(m_Controller.m_game != null)
			{
				bool isMob = targetIsMob;
				
				target = m_Controller.m_game.GetCharacterForID( targetID, isMob );
			}
		}
		else
		{
			targetID = (int)target.CharacterData.m_ServerCharacter_id;
			CHARACTER_TYPE charType = target.GetCharacterType();
			targetIsMob = (charType == CHARACTER_TYPE.CHARACTER_TYPE_MOB);
		}
		
		if(target == null)
		{
			CUtilities.logDebug( "RemoveAllAttacksOnTarget tried to play damages for null target" );
		}

		bool success = false;
		
		for(int i = 0; i<m_pendingDamage.Count; i++)
		{
			bool removeDamageRow = false;
			
			CDamageReport pendingDamage = m_pendingDamage[i];
			
			if(pendingDamage != null)
			{
				if(pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL || pendingDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
				{
					if(pendingDamage.GetTargetIsMob() == targetIsMob && pendingDamage.GetTargetID() == targetID)
					{
						if(playOnDiscovery)
						{
							success = PlayDamage(pendingDamage, showEffects, target);
						}
						else
						{
							int theHealth = pendingDamage.GetTargetHealth();
							
							if(theHealth <= 0 && m_Controller.m_game != null)
							{
								CCharacter theEntity = m_Controller.m_game.GetCharacterForID(pendingDamage.GetTargetID(), pendingDamage.GetTargetIsMob());
								
								if(theEntity != null)
								{
									theEntity.FinalDamageInfoDiscarded();
								}
							}
						}
						removeDamageRow = true;
					}
				}
			}
			else
			{
				removeDamageRow = true;
			}
			
			if(removeDamageRow)
			{
				m_pendingDamage.RemoveAt(i);
				
				i--;
			}
		}
		
		return success;
	}//RemoveAllSkillsOnTarget;
	
	//Offhand
	public void SetOffHandType( int offHandType)
	{
		// Blocking with the off hand comes from a shield, a bow, or no main-hand weapon; reads
		// m_animationSubType, so SetSubType must run first.
		m_offhandSubType = offHandType;
		
		m_animationSecondaryAttackType = -1;
        m_blockWithOffhand = false;

        if (offHandType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_SHIELD
		|| m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_BOW
		|| m_animationSubType == (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_NONE)
        {
            m_blockWithOffhand = true;
        }

		//if 2nd attack is available, please setup chance that it will be used!
		if(m_modelController!= null && offHandType != (int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_NONE
		&& m_modelController.AttackIsAvailable(offHandType) && m_animationSubType!=(int)INVENTORY_WEAPON_TYPE.INVENTORY_WEAPON_TYPE_STAFF)
		{
			// An off-hand subtype with its own attack clip becomes the alternate swing in
			// StartAttack, except with a staff in the main hand.
			m_animationSecondaryAttackType = offHandType;
		}
	}//SetOffHandType;
	
	public void UpdateScale()
	{
		if(m_modelController != null)
		{
			m_modelController.m_scale = m_characterData.GetAppearance().GetScale();
		}
	}//UpdateScale;
	
	//Combat Splashes
	internal void addSplash(string splashTexture, float scale, float duration, bool randomisePosition)
	{
		// Places a splash at a random spot on the body: x and z within about a quarter radius of
		// centre, height from half the body up by a further third, nudged one unit against the
		// game's forward vector.
		float height = m_characterData.m_baseHeight*m_characterData.GetAppearance().GetScale();
		float halfRadius = m_radius/2.0f;
		float minY = height/2;
		float rangeY = minY + height/3.0f;
		
		float displacementY = rangeY - minY;
		
		float displacementX = 0.0f;
		float displacementZ = 0.0f;
		float displacementUp = 0.0f;
		
		if(randomisePosition)
		{
			// Random offsets work in hundredths: radius 1 gives Next(50) / 100 - 0.25, so -0.25 to
			// 0.24; height 2 gives Next(66) / 100, so 0 to 0.65.
			int scaleByThis = (int)(halfRadius*100);
			
			int displacementUpScale = (int)(displacementY*100);
			
			if(scaleByThis <=0)
			{
				scaleByThis = 1;
			}
			if(displacementUpScale <= 0)
			{
				displacementUpScale = 1;
			}
						
			displacementX = CommonValues.m_rand.Next(scaleByThis)/(100.0f)-halfRadius/2.0f;
			displacementZ = CommonValues.m_rand.Next(scaleByThis)/(100.0f)-halfRadius/2.0f;
			displacementUp = CommonValues.m_rand.Next(displacementUpScale)/(100.0f);
		}

		Vector3 theSplashStartPos = m_position + new Vector3( displacementX, (minY + displacementUp) + scale/4.0f,displacementZ );
		
		theSplashStartPos += m_Controller.m_game.GetForwardVector()*-1;
		
		Color splashColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		
		CCombatSplash theSplash = new CCombatSplash(splashTexture, splashColor, theSplashStartPos, scale,(double)duration,m_Controller.m_game,new Vector3( 0.0f,0.0f,0.0f ) );
	
		m_combatSplashes.Add( theSplash );
	}//addSplash;
	
	private float GetTextScaleForDist(float dist)
	{
		// Name scale shrinks linearly past 0.2 units, clamped to 0.4 to 1: at 11.55 units, 1 -
		// (11.35 × 0.7) / 22.3 ≈ 0.644.
		float maxScale = 1;
		float minScale = 0.4f;
		
		float closeDistCutOff = HW_NPC_NAME_MIN_SCALE_DISTANCE;
		
		float currScale = maxScale;
		if(dist > closeDistCutOff)//beyond the cut off the scale shrinks with distance
			{
				currScale -= (( (dist-closeDistCutOff) * HW_NAME_SCALE_RATE_MODIFIER) /  (HW_NPC_NAME_DRAWING_DISTANCE - closeDistCutOff));
				if(currScale > maxScale)
				{
					currScale = maxScale;
				}
				if(currScale < minScale)
				{
					currScale = minScale;
				}
			}
		return currScale;
	}//GetTextScaleForDist;
	
	//version for combat damage!
	private float GetTextScaleForDist(float dist, float closeDistCutOff, float farDistCutOff, float minValue, float scaleModifyer)
	{
		// Same linear fall-off with caller-given bounds; DrawLatestDamage passes a reversed
		// distance so the result rises from the floor to 1 as the text moves away.
		float maxScale = 1;
		float minScale = minValue;
		
		float currScale = maxScale;
		if(dist > closeDistCutOff)//beyond the cut off the scale shrinks with distance
		{
			currScale -= (( (dist-closeDistCutOff) *scaleModifyer) /  (farDistCutOff - closeDistCutOff));
			if(currScale > maxScale)
			{
				currScale = maxScale;
			}
			if(currScale < minScale)
			{
				currScale = minScale;
			}
		}
		return currScale;
	}//GetTextScaleForDist;
	



	/// <summary>
	/// Advances combat splashes and floating damage text each frame, then positions the text for
	/// everyone but the local player.
	/// </summary>
	protected virtual void UpdateDamageText( CGame theGame, float timeSinceLastUpdate)
	{
		for(int i = 0; i<m_combatSplashes.Count; i++)
		{
			CCombatSplash theSplash = m_combatSplashes[i];
			
			if(theSplash != null)
			{
				theSplash.Update(timeSinceLastUpdate, theGame);
			
				// Completed splashes are destroyed and removed, and the index steps back so none
				// is skipped.
				if(m_combatSplashes[i].Complete())
				{
					theSplash.Destroy();
					
					m_combatSplashes.Remove(theSplash);
					
					i--;
				}
			}
		}
		
        float carryModifier = 1.0f;
		
		CDamageText latestDamage = m_latestDamage[m_mostRecentDamage];
		
		if(latestDamage != null)
		{
			// A newest text that started below initY makes the whole stack rise faster: starting
			// 0.5 below gives a ratio of 1.5 and a modifier of 2.25.
			float newDist = latestDamage.GetY();
			
			if(newDist < initY)
			{
				float currDist = C_CHARACTER_DAMAGE_ENDING_DIFF_Y + (initY - newDist);
				float displacementRatio = (currDist/C_CHARACTER_DAMAGE_ENDING_DIFF_Y);
				
				if(displacementRatio>1.0f)
				{
					carryModifier = displacementRatio*displacementRatio;
				}
			}
		}
		
		float diffToUse = C_CHARACTER_DAMAGE_ENDING_DIFF_Y;
		
		for( int i = 1; i <= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN; ++i )
		{
	        int currPosInArray = m_mostRecentDamage + i;

			if(currPosInArray >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN)
			{
				currPosInArray -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN;
			}
			
			CDamageText tempText = m_latestDamage[currPosInArray];

			if(tempText != null)
			{
				float prevY = tempText.GetY();
				
				// Each text rises by tick × 0.5 × modifier; its scale grows with height above
				// initY, and its alpha is sin(ratio × pi), peaking halfway and fading to zero at
				// the top.
				float newtY = (float)(prevY + (theGame.GetGameTick() * C_CHARACTER_DAMAGE_INCREMENT_Y) * carryModifier);
				
				float displacementFromInit = newtY - initY;
				
				float displacementRatio = displacementFromInit/diffToUse;
				
				float newScale = tempText.DAMAGE_INFO_START_SCALE + tempText.DAMAGE_INFO_END_SCALE_DIFF * displacementRatio;
				
				Color theColor = tempText.GetColour();
				
				theColor.a = Mathf.Sin(displacementRatio*Mathf.PI);
				 
				tempText.SetColour(theColor);
				
				tempText.SetScale(newScale);
				
				tempText.SetY(newtY);

				// Text more than 1 unit above initY is destroyed and its slot freed.
				if(tempText.GetY() > initY + C_CHARACTER_DAMAGE_ENDING_DIFF_Y)
				{
					tempText.Destroy();
					m_latestDamage[currPosInArray] = null;
				}
			}
		}

		if( GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER )
		{
			DrawLatestDamage( m_Controller.m_game.m_activeCameraPos );
		}
	}//UpdateDamageText;
	
	/// <summary>
	/// Places each damage text in front of the character facing the camera, hiding it within 1 unit
	/// of the camera plane, fading its icon out and shrinking it as it gets close.
	/// </summary>
	private void DrawLatestDamage( Vector3 camPos )
	{
		if( m_Controller.m_game == null )
		{
			return;
		}

		Vector3 activeCameraPos = m_Controller.m_game.m_activeCameraPos;
	
		Vector3 upVector = m_Controller.m_game.GetUpVector();
	
		Vector3 rightVector = m_Controller.m_game.GetRightVector();
	
		Vector3 forwardVector = m_Controller.m_game.GetForwardVector();

		for( int i = 1; i <= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN; ++i )
		{
	        int currPosInArray = m_mostRecentDamage + i;

			if(currPosInArray >= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN)
			{
				currPosInArray -= C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN;
			}
			
			CDamageText theDamageToShow = m_latestDamage[currPosInArray];
			
			if(m_modelController != null && m_latestDamage[currPosInArray] != null && m_Controller.m_game != null)
			{
				float disX = 1.0f;
				Vector3 thePosition = GetPos()
						 + new Vector3(m_latestDamage[currPosInArray].GetX(),
						m_latestDamage[currPosInArray].GetY(),
						m_latestDamage[currPosInArray].GetZ())
						+ (disX) * -forwardVector;

				float scale = m_latestDamage[currPosInArray].GetScale();

				float scaleOfText = HW_CHAR_DAMAGE_TEXT_SCALE * scale;
				
				float scaleOfIcon = HW_CHAR_DAMAGE_ICON_SCALE * scale;
						
				float	colourA = 1.0f;
				
				Color innateColour = m_latestDamage[currPosInArray].GetColour();
				
				float closeDist = 1.0f;
				
				float distToPlane = CUtilities.GetDistanceFromPointToPlane(activeCameraPos,thePosition,-forwardVector);
						
				GameObject damageContainer = m_latestDamage[currPosInArray].DamageContainer;
				
				float multiplier = 1.0f;
				
				if(distToPlane < closeDist)
				{
					if(damageContainer != null)
					{
						damageContainer.SetActive(false);
					}
				}
				else
				{
					// Fade band: at 1.2 units the reversed distance is 0.3, so alpha is 1 - 0.3 /
					// 0.5 = 0.4.
					if(distToPlane < closeDist + HW_DAMAGE_FADEOUT_BEFORE_MIN_DIST)
					{
						float distFromMinDrawingDist = distToPlane - closeDist;
						
						float reverseDistFromMinDrawingDist = HW_DAMAGE_FADEOUT_BEFORE_MIN_DIST-distFromMinDrawingDist;
			
						multiplier = GetTextScaleForDist(reverseDistFromMinDrawingDist, 0.0f, HW_DAMAGE_FADEOUT_BEFORE_MIN_DIST,0.0f, 1 );
					}
				
					float scaleModifier = 1.0f;
					
					// Shrink band: at 2.5 units the scale is 1 - 0.5 / 2 = 0.75, and at 2 units it
					// reaches the 0.5 floor.
					if(distToPlane < closeDist + HW_DAMAGE_SCALE_BEFORE_MIN_DIST)
					{
						float distFromMinDrawingDist = distToPlane - closeDist;
						
						float reverseDistFromMinDrawingDist = HW_DAMAGE_SCALE_BEFORE_MIN_DIST-distFromMinDrawingDist;
			
						scaleModifier = GetTextScaleForDist(reverseDistFromMinDrawingDist, 0.0f, HW_DAMAGE_SCALE_BEFORE_MIN_DIST,HW_DAMAGE_LOWEST_SCALE, 1 );

						scaleOfText *= scaleModifier;

						scaleOfIcon *= scaleModifier;
					}
					
					colourA = innateColour.a * multiplier;
							
					if(theDamageToShow.TextObject != null)
					{
						theDamageToShow.TextObject.color = innateColour;
					}
					
					if(damageContainer != null)
					{
						if(!damageContainer.activeInHierarchy)
						{
							damageContainer.SetActive(true);
						}
						
						damageContainer.transform.localPosition = thePosition;
						
						damageContainer.transform.localScale = new Vector3(scaleModifier,scaleModifier,1f);
						
						damageContainer.transform.forward = forwardVector;
						
						if(!damageContainer.activeSelf)
						{
							damageContainer.SetActive(true);
						}
					}
					
					if(theDamageToShow.IconObject != null)
					{
						theDamageToShow.IconObject.color = new Color(1f,1f,1f,colourA);
					}
				}
			}
		}
	}//DrawLatestDamage;
	
	/// <summary>
	/// A skill report is still expected when its ID is the current or the next skill.
	/// </summary>
	public virtual bool SkillDamageHasYetToReport( int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID )
	{
		bool skillHasYetToReport = false;
		
		if( m_currentSkill == attackID || m_nextSkill == attackID )
		{
			skillHasYetToReport = true;
		} 

		return skillHasYetToReport;
	}//SkillDamageHasYetToReport;
	
	/// <summary>
	/// Only a basic attack swing is cancelled; skills and other animations keep running.
	/// </summary>
	public void CancelCurrentAttack()
	{
		//if its an attack animation, cancel it out!
        if (m_currentSkillTarget == null && m_modelController != null && m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1)
        {
			CUtilities.logDebug("attack cancelled");
			m_isAnimating = false;
			m_animatingInterruptible = false;
			m_actionInProgress = false;
		}
	}//CancelCurrentAttack;
	
	/// <summary>
	/// Combined level of the first matching ability, or 0 for -1 or an unknown ID.
	/// </summary>
	public double GetCombinedAbilityLevel(int abilityID)
	{
		if(abilityID == -1)
		{
			return 0;
		}
		
		for(int i = 0;i<m_characterData.m_abilityList.Count;i++)
		{
			if(abilityID == m_characterData.m_abilityList[i].m_ability_id)
			{
				return m_characterData.m_abilityList[i].m_combinedLevel;
			}
		}
		
		return 0;
	}//GetCombinedAbilityLevel;
	
	
	public float GetAttackSpeed()
	{
		if(m_characterData != null && m_characterData.CharacterDetails != null)
		{
			return m_characterData.CharacterDetails.GetAttackSpeed();
		}
		
		return 0;
	}//GetAttackSpeed

	public bool GetInCombat()
	{
		return m_inCombat;
	}//GetInCombat
	
	public void SetInCombat(bool newVal)
	{
		m_inCombat = newVal;
	}//SetInCombat
	
	public void updateSkillsWithNewAttackSpeed()
	{
	}//updateSkillsWithNewAttackSpeed;
	
	/// <summary>
	/// Only the character itself counts as party at this level.
	/// </summary>
	internal virtual bool IsInPartyWith(CCharacter otherCharacter)
	{
		if(otherCharacter == this)//same player
		{
			return true;
		}
		
		return false;
	}//IsInPartyWith
	
	//player skill function

	internal void addSkill( CSkill skill)
	{
		m_Skills.Add(skill);
	}//addSkill;

	internal void clearSkills()
	{
		m_Skills.Clear();
	}//clearSkills;

	/// <summary>
	/// First skill whose template ID matches, or null.
	/// </summary>
	internal CSkill getSkillWithID(int id)
	{
		for (int i=0; i<m_Skills.Count; i++)
		{
			if (m_Skills[i].GetTemplate().GetSkillID () == id)
			{
				return m_Skills[i];
			}
		}
		return null;
	}//getSkillWithID;

	/// <summary>
	/// Decides whether a footstep sounds between two animation samples, playing each of the cycle's
	/// two steps at most once per loop.
	/// </summary>
	protected bool TimeToPlayFootsteps(BASIC_ANIMATIONS initAnimation, float initProgress, BASIC_ANIMATIONS endAnimation, float endProgress)
    {
        bool playFootstepSound = false;

        // if animation has wrapped around (if so force 2nd part of animation if missed)
        bool forceWrapping = false;
        if (initAnimation == endAnimation)
        {
            // An early cut is a previous sample already past the second step, which must have
            // played, so no wrap is forced.
            bool earlyCut = endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN && initProgress > PLAYER_RUN_FOOTSTEP_2_PROGRESS_START
                            || endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK && initProgress > PLAYER_FOOTSTEP_2_PROGRESS_START;
            if (endProgress < initProgress)
            {
                // When progress wraps before the second step has sounded, 1 is added so it can
                // still be caught: run progress 0.9 then 0.02 becomes 1.02, inside 0.95 to 1.15.
                if (false == m_footstep2Played && false == earlyCut)
                {
                    endProgress += 1.0f;
                    forceWrapping = true;
                }
                else
                {
                    m_footstep1Played = false;
                    m_footstep2Played = false;
                    initProgress = 0.0f;
                }
            }
        }
        else
        {
            // A different animation starts a fresh cycle.
            m_footstep1Played = false;
            m_footstep2Played = false;
            initProgress = 0.0f;
        }

        if (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN)
        {
            if (false == m_footstep1Played && endProgress > PLAYER_RUN_FOOTSTEP_1_PROGRESS_START && endProgress < PLAYER_RUN_FOOTSTEP_1_PROGRESS_START + PLAYER_RUN_FOOTSTEP_ERROR_THRESHOLD)
            {
                playFootstepSound = true;
                m_footstep1Played = true;
            }
            else if (false == m_footstep2Played && endProgress > PLAYER_RUN_FOOTSTEP_2_PROGRESS_START && endProgress < PLAYER_RUN_FOOTSTEP_2_PROGRESS_START + PLAYER_RUN_FOOTSTEP_ERROR_THRESHOLD)
            {
                playFootstepSound = true;
                m_footstep2Played = true;
            }
        }
        else if (endAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK)
        {
            if (false == m_footstep1Played && endProgress > PLAYER_FOOTSTEP_1_PROGRESS_START && endProgress < PLAYER_FOOTSTEP_1_PROGRESS_START + PLAYER_FOOTSTEP_ERROR_THRESHOLD)
            {
                playFootstepSound = true;
                m_footstep1Played = true;
            }
            else if (false == m_footstep2Played && endProgress > PLAYER_FOOTSTEP_2_PROGRESS_START && endProgress < PLAYER_FOOTSTEP_2_PROGRESS_START + PLAYER_FOOTSTEP_ERROR_THRESHOLD)
            {
                playFootstepSound = true;
                m_footstep2Played = true;
            }
        }

        // After a forced wrap both steps are re-armed for the new loop.
        if (forceWrapping)
        {
            m_footstep1Played = false;
            m_footstep2Played = false;
        }

        return playFootstepSound;
    }//TimeToPlayFootsteps;

    /// <summary>
    /// Compares this frame's animation sample with the last one and queues a walk or run footstep
    /// sound when due; weapon subtype 21 and a footsteps setting turned off stay silent.
    /// </summary>
    protected void checkPlayFootsteps()
    {
        BASIC_ANIMATIONS animID = BASIC_ANIMATIONS.BASIC_ANIMATIONS_NONE;
        float animProgress = 0.0f;

        if (m_modelController != null)
        {
            animID = m_modelController.GetCurrentAnimationID();
            animProgress = m_modelController.GetCurrentAnimationProgress();
        }

        bool playFootstepSound = TimeToPlayFootsteps(m_lastFrameAnimation, m_lastFrameAnimationProcess, animID, animProgress);

        if (playFootstepSound && m_Controller.m_game != null && m_animationSubType != 21 && m_Controller.m_settings != null && m_Controller.m_settings.GetPlayFootsteps())
        {
            if (animID == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN)
            {
                SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_FOOTSTEP_RUN, m_characterData.m_mobRace, GetGender(), 0);
                EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, s1));
            }
            else if (animID == BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK)
            {
                SoundInfo s1 = new SoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_FOOTSTEP_WALK, m_characterData.m_mobRace, GetGender(), 0);
                EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, s1));
            }
        }

        // Saved every frame, including silent ones, so the next comparison has a baseline.
        m_lastFrameAnimationProcess = animProgress;
        m_lastFrameAnimation = animID;
    }//checkPlayFootsteps;
	
	
	//status effects

	internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel newStatusEffect, double expiryTime, float casterAbilityLevel, float statModifer)
	{
		// Each call adds a new entry; an effect of the same kind already in the list stays
		// alongside it.
		CCharacterStatusEffect newEffectCopy = new CCharacterStatusEffect( statusEffectTemplate, newStatusEffect, expiryTime, casterAbilityLevel, statModifer );

		m_currentStatusEffects.Add( newEffectCopy );

        CUtilities.logDebug("AddStatusEffect : " + statusEffectTemplate.m_name);


    }//AddStatusEffect;

	internal void ClearStatusEffects()
	{
		m_currentStatusEffects.Clear();
	}//ClearStatusEffects;

	/// <summary>
	/// Rebuilds tint, frozen and play-dead flags from the whole effect list each frame and pushes
	/// the list to the player or target HUD panel.
	/// </summary>
	internal void updateStatusEffects()
	{
		Color tintColour = Color.white;
		
		bool invisible = false;
		bool frozen = false;
		bool playingDead = false;
        
		for(int i = 0; i < m_currentStatusEffects.Count; ++i)
		{
			int statusEffectType = m_currentStatusEffects[i].m_statusEffectTemplate.m_effectType;
			
			switch ( statusEffectType )
			{
				// When several effects tint, the last in the list wins, except that camouflage
				// only tints when no earlier hide, invisibility or freeze effect has.
				case STATUS_EFFECT_TYPE_HIDE:
					tintColour = new Color(0.5f,0.5f,0.5f, 0.25f);

					invisible = true;
				break;
				
				case STATUS_EFFECT_TYPE_INVISIBILITY:
					tintColour = new Color(0.8f,0.8f,0.8f, 0.25f);
				
					invisible = true;
				break;
				
				case STATUS_EFFECT_TYPE_CAMO:
				case STATUS_EFFECT_TYPE_CAMO2:
					if (!invisible && !frozen) {
						tintColour = new Color(0.93f,0.93f,0.93f, 0.8f);
					}
				break;
				
				case STATUS_EFFECT_TYPE_FREEZE:
					tintColour = new Color(0.7f,0.7f,1.0f, 0.5f);
					frozen = true;
				break;
	
				case STATUS_EFFECT_TYPE_STUN_2:
					frozen = true;
				break;
				
				// Every frame with a play-dead effect informs all entities again.
				case STATUS_EFFECT_TYPE_PLAY_DEAD:
					playingDead = true;
					if(m_Controller.m_game != null)
					{
						m_Controller.m_game.InformAllEntitiesOfPlayingDead(this, m_currentStatusEffects[i]);
					}
				break;
			}
		}
		
		if(m_modelController != null)
		{
			m_modelController.TintColour = tintColour;
			
			m_modelController.Frozen = frozen;
			
			m_modelController.m_playingDead = playingDead;
		}
		
		
		if(m_Controller != null && m_Controller.m_game != null)
		{
			if(GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
			{
				// Other characters update the target panel only when they are the local player's
				// current target.
				m_Controller.m_game.m_hud.m_playerStatusEffects.UpdateStatusEffects( m_currentStatusEffects );
			}
			else
			{
				CCharacter player = m_Controller.m_game.GetPlayer();
				
				CCharacter target = player.GetCharacterTarget();
				
				if(target == this)
				{
					m_Controller.m_game.m_hud.m_targetStatusEffects.UpdateStatusEffects( m_currentStatusEffects );
				}
			}
		}
	}//updateStatusEffects;

	//killed by someone who was playing dead
	internal void ReactToPlayDead(CCharacter deadEntity, CCharacterStatusEffect theEffect)
	{
		// Drops the target only when this character's level does not exceed the effect's
		// unmodified amount; the local player also clears the selection.
		if(m_characterTarget == deadEntity && (GetLevel() <= theEffect.GetEffectLevel().getUnModifiedAmount()))
		{
			SetCharacterTarget(null);
			if( GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER && m_Controller.m_game != null )
			{
				m_Controller.m_game.ResetSelection();
			}
		}
	}//ReactToPlayDead;


}//CCharacter;
