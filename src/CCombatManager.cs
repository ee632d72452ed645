/*
 * Tracks the characters currently in combat and, once per game tick, moves each one through its
 * attack or skill cycle. UseSkill and BeginAttacking add a character to the shared list, without
 * duplicates. For the player, they also check the request or send a network message. Update counts
 * down each busy character's attack timer and resolves the finished skill or attack when it
 * reaches zero. For an idle character, Update starts the next queued skill, finishing blow or
 * auto-attack, or drops the character once it has nothing left to do. StopAttacking,
 * RemoveReferencesTo and ClearAllCombats take characters out of the list, and a skill ID of -1
 * means no skill.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The idea of the combat manager is to handle calculations relating to combat once the communications system receives all the correct information.
/// </summary>
/// 
internal class CCombatManager
{
	#region fields

    /// <summary>
    /// Gives access to the player, the controller clock, the network manager, the HUD, the chat box
    /// and the skill template manager.
    /// </summary>
    private CGame m_game;

	// stores characters that are attacking
	private List<CCharacter> m_attackingCharacters = new List<CCharacter>();

    /// <summary>
    /// The minimum Speed in seconds a character can make an attack.
    /// </summary>
    private const float HW_COMBAT_MANAGER_MIN_ATTACK_TIME = 0.1f;
    /// <summary>
    /// In Update, a non-player caster farther than this from the player has its finished skill
    /// carried out whatever status was reported, unless the status is FAILED.
    /// </summary>
    private const float HW_COMBAT_SKILL_OTHER_CASTER_DISTANCE = 40.0f;

    /// <summary>
    /// A shared static delay added to every timer set by StartAttack; at zero, the attack timer is
    /// just the character's attack speed.
    /// </summary>
    internal static float ATTACK_DELAY = 0.0f;

	#endregion fields
	#region constructors
    /// <summary>
    /// Constructor that takes the game.
    /// </summary>
    public CCombatManager(CGame game)
    {
        m_game = game;
    }
	#endregion constructors

	#region public_methods
	
    /// <summary>
    /// Per tick update function for the combat manager, for example counts down the time for a character attack and then attacks if time is up.
    /// </summary>
    /// <param name="theGame"> The game object.</param>
    internal void Update(CGame theGame)
    {
		
		// Compared with each character's action completion time, so a new action starts only after
		// the previous one has run its course.
		double currentTime = m_game.m_controller.SystemcurrentTimeSeconds();
        CCharacter currentCharacter = null;

        if (m_attackingCharacters.Count > 0)
        {
            // Walks backwards so that RemoveAt never shifts an unvisited entry; removing index 3
            // of 5 moves old index 4 into a slot already handled.
            for (int charCount = m_attackingCharacters.Count - 1; charCount >= 0; charCount--)
            {

                currentCharacter = m_attackingCharacters[charCount];

                // Entries that are null or have no character data fall to the final else branch
                // and are removed.
                if (currentCharacter != null && currentCharacter.CharacterData != null)
                {
                    // Dead characters fall to the matching else branch and leave the list,
                    // together with their combat references.
                    if (currentCharacter.CharacterData.CharacterDetails.GetHealth() > 0)
                    {
                        // A busy character only has its timer advanced and its result resolved;
                        // new actions are started in the branch further down.
                        if (currentCharacter.GetActionInProgress())
                        {
                            // Uses the tick of the game passed in; with a timer of 0.5 and a tick
                            // of 0.2, the timer reads 0.3, then 0.1, then -0.1, and the action
                            // resolves on the third tick.
                            currentCharacter.SetAttackTimer(currentCharacter.GetAttackTimer() - theGame.GetGameTick());



                            if (currentCharacter.GetAttackTimer() <= 0)
                            {
								
                                // A current skill with a target takes priority over finishing
                                // blows and normal attacks.
                                if (currentCharacter.GetCurrentSkill() >= 0 && currentCharacter.GetCurrentSkillTarget() != null)
                                {
									
                                    // Non-player casters start out as successful; the player
                                    // starts as unsuccessful and must pass the checks on its own
                                    // skill.
                                    bool skillSuccessful = currentCharacter.GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER;

                                    if (skillSuccessful)
                                    {
                                        CCharacter.CHARACTER_SKILLS_STATUS skillState = currentCharacter.GetCurrentSkillStatus();

                                        // If the status is something else and the caster is within
                                        // range of the player, the result stays false without
                                        // failing. The action stays in progress, so this check
                                        // runs again on the next tick.
                                        skillSuccessful =  ((currentCharacter.GetPos() - m_game.GetPlayer().GetPos()).magnitude  > HW_COMBAT_SKILL_OTHER_CASTER_DISTANCE || skillState == CCharacter.CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_SUCCESS
                                            || skillState == CCharacter.CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_NONE);

                                        // A FAILED status overrides the distance test, and it ends
                                        // the action without casting.
                                        if (skillState == CCharacter.CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_FAILED)
                                        {
                                            skillSuccessful = false;
                                            currentCharacter.FailedSkill();
                                            currentCharacter.SetActionInProgress(false);
                                        }
                                    }
                                    else if(!skillSuccessful)
                                    {
                                        // The player's result comes from the player's own copy of
                                        // the skill, not from a reported status.
                                        int skillID = currentCharacter.GetCurrentSkill();
                                        CSkill skill = m_game.GetPlayer().getSkillForID(skillID);

                                        if (skill != null)
                                        {
                                            // While the skill is still processing, the result
                                            // stays false and the action stays in progress, so the
                                            // check is repeated each tick.
                                            bool shouldCarryOut = !skill.GetIsProcessing();

                                            if (shouldCarryOut)
                                            {
                                                // Once processing ends, only a skill in the CHARGE
                                                // state is cast; any other state fails the skill and
                                                // ends the action.
                                                if (skill.m_state != CSkill.SKILL_STATE.SKILL_STATE_CHARGE)
                                                {
                                                    skillSuccessful = false;
                                                    
                                                    currentCharacter.FailedSkill();
                                                    currentCharacter.SetActionInProgress(false);
                                                }
                                                else
                                                {
                                                    skillSuccessful = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Character doesn't have the skill, so send the confirmation!
                                            skillSuccessful = true;
                                        }
                                    }
            
                                    // Should we carry out the skill? 
                                    if (skillSuccessful && currentCharacter.GetCurrentSkill() >= 0 && currentCharacter.GetCurrentSkillTarget() != null)
                                    {
                                        // CarryOutSkill clears the current skill and target, so
                                        // this branch cannot fire again for the same cast.
                                        CarryOutSkill(currentCharacter);
                                        currentCharacter.SetActionInProgress(false);
                                    }
                                }
                                else if (currentCharacter.GetFinishingBlowTarget() != null)
                                {
                                    // A finishing blow target is resolved before the normal attack
                                    // target.
                                    CarryOutAttack(currentCharacter, currentCharacter.GetFinishingBlowTarget());
                                    currentCharacter.SetActionInProgress(false);
                                }
                                else if (currentCharacter.GetAttackTarget() != null)
                                {
                                    CarryOutAttack(currentCharacter, currentCharacter.GetAttackTarget());
                                    currentCharacter.SetActionInProgress(false);
                                }
                                else
                                {
									// The timer ran out with nothing to resolve, so the action
									// ends and the idle branch can start something new on the next
									// tick.
									currentCharacter.SetActionInProgress(false);
                                }
                            }
                        }
                        else if (currentCharacter.GetTimeTillActionWillComplete() < currentTime && (currentCharacter.CharacterData.CharacterDetails.GetHealth() > 0))
                        {
							// While an action is pending, the character is skipped for this tick
							// but stays in the list.
							if(currentCharacter.GetPendingAction() >= 0)
							{
								continue;
							}
							
                            // Queued skills are started for any skill ID of zero or above; -1
                            // means nothing is queued.
                            if (currentCharacter.GetNextSkill() >= 0 && currentCharacter.GetNextSkillTarget() != null)
                            {
                                // A queued skill is started ahead of a finishing blow or an
                                // auto-attack.
                                StartNextSkill(currentCharacter);
                            }
                            else if (currentCharacter.GetFinishingBlowTarget() != null)
                            {
                                // A finishing blow target that is no longer an enemy is cleared,
                                // so later ticks fall through to the normal attack target.
                                if (currentCharacter.IsEnemyOf(currentCharacter.GetFinishingBlowTarget()))
                                {
                                    StartAttack(currentCharacter, currentCharacter.GetFinishingBlowTarget());
                                }
                                else
                                {
                                    currentCharacter.SetFinishingBlowTarget(null);
                                }
                            }
                            else if (currentCharacter.GetAttackTarget() != null)
                            {
                                // A character that is not ready is only logged; it stays in the
                                // list and is tried again on the next tick.
                                if (currentCharacter.ReadyToAttack())
                                {
                                    // Non-player characters attack their target without an enemy
                                    // check, while the player attacks only enemies and otherwise
                                    // stops attacking.
                                    if ((currentCharacter.GetCharacterType() != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER) ||
                                        currentCharacter.IsEnemyOf(currentCharacter.GetAttackTarget()))
                                    {
                                        StartAttack(currentCharacter, currentCharacter.GetAttackTarget());
                                    }
                                    else if (currentCharacter.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
                                    {
										currentCharacter.StopAttacking();
                                    }
                                }
                                else
                                {
                                    CUtilities.logDebug(currentCharacter.CharacterData.GetName() + " not ready to attack");
                                }
                            }
                            else
                            {
                                if (m_attackingCharacters[charCount] != null)
                                {
                                    m_attackingCharacters[charCount].RemoveAllCombatReferences();
                                }

                                // Nothing is queued or targeted, so the idle character leaves the
                                // list after dropping its combat references.
                                m_attackingCharacters.RemoveAt(charCount);
                            }
                        }
                    }
                    else
                    {
                        if (m_attackingCharacters[charCount] != null)
                        {
                            m_attackingCharacters[charCount].RemoveAllCombatReferences();
                        }

                        m_attackingCharacters.RemoveAt(charCount);
                    }
                }
                else
                {
                    if (m_attackingCharacters[charCount] != null)
                    {
                        m_attackingCharacters[charCount].RemoveAllCombatReferences();
                    }

                    m_attackingCharacters.RemoveAt(charCount);
                }
            }
        }
    }

    /// <summary>
    /// Queues a skill on the caster and enlists the caster so that Update later calls
    /// StartNextSkill. For the player, the server is told only when the skill is known and the
    /// target is in range with enough energy. A null target is ignored before anything is queued.
    /// </summary>
    internal void UseSkill(CCharacter theCaster, CCharacter theTarget, int theSkill)
    {
        // can not do anything whithout legit target
        if (theTarget == null)
        {
            return;
        }

        // Set when the caster is already in the list, so it is not added twice.
        bool die = false;   // bool to check if we got the attacker already
        
        theCaster.SetNextSkillTarget(theTarget);
        theCaster.SetNextSkill(theSkill);

        // Only a player-type caster is checked here; any other caster is enlisted with the queued
        // skill at once.
        if (theCaster.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
        {
            CCharacter.CHARACTER_TYPE targetType = theTarget.GetCharacterType();
            CPlayableCharacter player = m_game.GetPlayer();
            CSkill skillToUse = player.getSkillForID(theCaster.GetNextSkill());

            Vector3 casterPos = theCaster.GetPos();
            Vector3 targetPos = theTarget.GetPos();

            // Uses horizontal distance only, with height ignored, and subtracts both radii. A gap
            // of x 3 and z 4 gives 5, and with radii of 1 each the distance is 3.
            Vector3 distance3 = new Vector3(casterPos.x - targetPos.x, 0, casterPos.z - targetPos.z);

            float distance = distance3.magnitude - theCaster.GetNextSkillTarget().GetRadius() - theCaster.GetRadius();

            // An unknown skill clears the queue and returns without enlisting the caster.
            if (skillToUse == null)
            {
                theCaster.SetNextSkillTarget(null);
                theCaster.SetNextSkill(-1);
                return;
            }

            CSkillTemplate skill = skillToUse.GetTemplate();
            CSkillTemplateLevelComponent skillLevel = skillToUse.GetTemplateLevel(false);

            float skillRange = skill.GetRange();

            int casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy();
            int skillEnergy = skillLevel.m_energyCost;

            // Only send to the server if we are the Player
            if (distance <= skillRange && casterEnergy >= skillEnergy && player == theCaster)
            {
                // The server ID is cast to int for the message; the local cast itself begins
                // later, when Update calls StartNextSkill.
                m_game.m_controller.m_networkManager.sendUseSkill((int)theTarget.CharacterData.m_ServerCharacter_id, theSkill, (int)targetType);
            }
            else if (player == theCaster)
            {
                // When both checks fail, the out-of-range message is the one shown.
                if (distance > skillRange)
                {
                    m_game.AddLine("Target is out of range", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
                }
                else
                {
                    m_game.AddLine("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
                }

                // Clearing the queue here means that the failed request is not retried by Update.
                theCaster.SetNextSkillTarget(null);
                theCaster.SetNextSkill(-1);
                return;
            }
        }

        // Linear scan for the caster, so that each character appears in the list at most once.
        for (int charCount = 0; charCount < m_attackingCharacters.Count; charCount++)
            if (m_attackingCharacters[charCount] == theCaster)
            {
                die = true;
                break;
            }

        if (!die)        
        {
            m_attackingCharacters.Add(theCaster);
        }
    }

    /// <summary>
    /// Sets a Character attacking the target.
    /// </summary>
    /// <param name="theCaster"> The character that is attacking.</param>
    /// <param name="theTarget"> The target that is being attacked.</param>
    internal void BeginAttacking(CCharacter theCaster, CCharacter theTarget)
    {
        // check to see if the attacker is already there
        bool die = false;   // bool to check if we got the attacker already
        // An existing entry just has its target replaced; the caster is not added a second time.
        for (int charCount = 0; charCount < m_attackingCharacters.Count; charCount++)
            if (m_attackingCharacters[charCount] == theCaster)
            {
                m_attackingCharacters[charCount].SetAttackTarget(theTarget);
                die = true;
                break;
            }

        if (!die)
        {
            theCaster.SetAttackTarget(theTarget);
            // The target may be null here, and it is still stored; Update later removes an idle
            // caster that has no target.
            m_attackingCharacters.Add(theCaster);

        }

        // The network message is sent only for the player and only with a real target.
        if (theCaster == m_game.GetPlayer() && theTarget != null)
        {
            m_game.m_controller.m_networkManager.sendStartAttackingMessage(theTarget.CharacterData.m_ServerCharacter_id, theTarget.GetCharacterType());
        }
    }

    /// <summary>
    /// Stops a given character from attacking it's Target.
    /// </summary>
    /// <param name="theCaster"> The character to stop attacking.</param>
    internal void StopAttacking(CCharacter theCaster)
    {
        // Recorded so that the stop message is sent only if the player was actually in combat.
        bool attackingFound = false;
        // Find the character
        for (int charCount = m_attackingCharacters.Count -1 ; charCount >= 0; charCount--)
        {
            if (m_attackingCharacters[charCount] == theCaster)
            {
                CCharacter attackingCharacter = m_attackingCharacters[charCount];
                attackingCharacter.SetAttackTarget(null);
                // The character stays in the list while a queued skill, a current skill or a
                // finishing blow is still pending, so these can still resolve.
                if (attackingCharacter.GetNextSkill() < 0 && attackingCharacter.GetCurrentSkill() < 0 && attackingCharacter.GetFinishingBlowTarget() == null)
                {
                    if (m_attackingCharacters[charCount] != null)
                    {
                        m_attackingCharacters[charCount].RemoveAllCombatReferences();
                    }
                    m_attackingCharacters.RemoveAt(charCount);
                }
                
                // A skill cast already under way is left to finish, while an auto-attack in
                // progress is abandoned.
                if (attackingCharacter.GetCurrentSkill() < 0)
                {
                    theCaster.SetActionInProgress(false);
                }
                attackingFound = true;
                break;
            }
        }

        // Remove the auto attack now !
        theCaster.SetAttackTarget(null);

        if (theCaster == m_game.GetPlayer() && attackingFound)
        {
            m_game.m_controller.m_networkManager.sendStopAttackingMessage();
        }
    }

    /// <summary>
    /// Removes all attacking target/caster references to the removedCharacter. Allows us to clean up dead characters.
    /// </summary>
    /// <param name="removedCharacter"> The Character to remove references to.</param>
    internal void RemoveReferencesTo(CCharacter removedCharacter)
    {
        if (removedCharacter == null)
        {
            return;
        }

        // Find the character
        for (int charCount = m_attackingCharacters.Count - 1; charCount >= 0; charCount--)
        {
            // Every remaining entry drops any target or reference that points at the removed
            // character.
            m_attackingCharacters[charCount].RemoveCombatReferencesTo(removedCharacter);

            if (m_attackingCharacters[charCount] == removedCharacter)
            {
                if (m_attackingCharacters[charCount] != null)
                {
                    m_attackingCharacters[charCount].RemoveAllCombatReferences();
                }
                m_attackingCharacters.RemoveAt(charCount);                
            }
        }

        // The action is cleared even when the character was not in the list.
        removedCharacter.SetActionInProgress(false);
    }

    /// <summary>
    /// Clears all attacking data.
    /// </summary>
    public void ClearAllCombats()
    {
        // Unlike the other removal paths, this does not call RemoveAllCombatReferences, so targets
        // stored on the characters remain.
        m_attackingCharacters.Clear();
    }

	#endregion public_methods
	#region private_methods

    /// <summary>
    /// Starts the attacking sequence between 2 characters. Checks to see if the character is in range and begins the weapon charge.
    /// </summary>
    /// <param name="theCaster"> The character that is attacking.</param>
    /// <param name="theTarget"> The target that is being attacked.</param>
    /// <returns>True if the attack starts correctly.</returns>
    private bool StartAttack(CCharacter theCaster, CCharacter theTarget)
    {
        Vector3 casterPos = theCaster.GetPos();
        Vector3 targetPos = theTarget.GetPos();

        Vector3 distance3 = new Vector3(casterPos.x - targetPos.x, 0, casterPos.z - targetPos.z);

        // Horizontal edge-to-edge distance, with both radii subtracted, in the same way as in
        // UseSkill.
        float distance = distance3.magnitude - theTarget.GetRadius() - theCaster.GetRadius();

        // Work out the attack ranges
        float attackRange = CommonValues.HW_CHARACTER_DEFAULT_RANGE;
        // Falls back to the default range when the character data or details are null.
        if (theCaster.CharacterData != null && theCaster.CharacterData.CharacterDetails != null)
        {
            attackRange = theCaster.CharacterData.CharacterDetails.GetAttackRange();
        }

        if (distance <= attackRange || theCaster.IgnoreAttackDistance(theTarget))
        {
            float attackSpeed = theCaster.CharacterData.CharacterDetails.GetAttackSpeed();
            // Converts attack speed from milliseconds to seconds: 1000 gives 1.0 second, and 0 or
            // less is raised to 0.1 second, before ATTACK_DELAY is added.
            float time = attackSpeed / 1000.0f;

            if (time <= 0)
            {
                time = HW_COMBAT_MANAGER_MIN_ATTACK_TIME;
            }

            time += ATTACK_DELAY;

            // Variable with attack speed in it!
            theCaster.SetAttackTimer(time);

            // This timer is what Update counts down before it calls CarryOutAttack.
            theCaster.StartAttack();

            return true;
        }
        else
        {
            // Out of range, so no timer is set; the caster keeps its target and Update tries again
            // on a later tick.
            return false;
        }   
    }

    /// <summary>
    /// Carries out the physical act of attacking after all the animations and casting times.
    /// </summary>
    /// <param name="theCaster"> The character that is attacking.</param>
    /// <param name="theTarget"> The target that is being attacked.</param>
    /// <returns>Always false.</returns>
    private bool CarryOutAttack(CCharacter theCaster, CCharacter theTarget)
    {
        // Stop the attack! - As we may still be attacking!
        if (theTarget != null)
        {
            // Ends the attack only when there is a target; the result is always false and is not
            // used by Update.
            theCaster.EndAttack();
        }

        return false;
    }
    
    /// <summary>
    /// Turns the queued skill into the current skill and sets the attack timer to its casting time.
    /// The caller must make sure a next-skill target exists. The queue is cleared whatever the
    /// outcome, and the method always returns false.
    /// </summary>
    internal bool StartNextSkill(CCharacter theCaster)
    {              
        Vector3 casterPos = theCaster.GetPos();
        CCharacter theTarget = theCaster.GetNextSkillTarget();
        Vector3 targetPos = theTarget.GetPos();

        Vector3 distance3 = new Vector3(casterPos.x - targetPos.x, 0, casterPos.z - targetPos.z);

        float distance = distance3.magnitude - theCaster.GetNextSkillTarget().GetRadius() - theCaster.GetRadius();

        CPlayableCharacter player = m_game.GetPlayer();
        // The lookup goes through the player's skills for any caster, but its result is used only
        // when the caster is the player.
        CSkill skillToUse = player.getSkillForID(theCaster.GetNextSkill());

        CSkillTemplate skillTemplate = null;
        if (theCaster != player)
        {
            // A non-player caster gets its template from the template manager by skill ID.
            skillTemplate = m_game.GetSkillTemplateManager().GetSkillTemplateForID(theCaster.GetNextSkill());
        }
        else if (skillToUse != null)
        {
            skillTemplate = skillToUse.GetTemplate();
        }

        // No template means that the skill cannot be resolved, so the queue is dropped.
        if (skillTemplate == null)
        {
            theCaster.SetNextSkill(-1);
            theCaster.SetNextSkillTarget(null);
            return false;
        }

        CSkillTemplateLevelComponent skillLevel = null;
        float skillRange = 0;

        // For a non-player caster, these stay at zero, so the timer is 0 and the skill resolves on
        // the next tick of Update.
        float casterCastingTime = 0;
        int casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy();
        int skillEnergy = 0;

        // We need some more detailed parameters if its the player...
        if (skillToUse != null && theCaster == player)
        {
            skillTemplate = skillToUse.GetTemplate();
            skillLevel = skillToUse.GetTemplateLevel(false);
            skillRange = skillTemplate.GetRange();
            casterCastingTime = skillToUse.getCastingTime(false);
            casterEnergy = theCaster.CharacterData.CharacterDetails.GetEnergy();
            skillEnergy = skillLevel.m_energyCost;
        }

        // Range and energy are checked only for the player.
        if (theCaster != player || (distance <= skillRange && casterEnergy >= skillEnergy))
        {
            // The casting time becomes the countdown that Update uses to decide when the skill
            // fires.
            theCaster.SetAttackTimer(casterCastingTime);
            theCaster.SetCurrentSkillTarget(theCaster.GetNextSkillTarget());
            theCaster.SetCurrentSkill(theCaster.GetNextSkill());
            theCaster.SetNextSkill(-1);
            theCaster.SetNextSkillTarget(null);
            theCaster.SetActionInProgress(true);
            
            theCaster.StartCasting();
            
            // Here skillToUse is never null, because the player would have had no template without
            // it.
            if (player == theCaster && m_game.m_hud != null && skillToUse.GetIsProcessing())
            {
                // Add this to the HUD skill progress display
                skillToUse.SetTimeout(m_game.m_controller.SystemcurrentTimeSeconds());
                m_game.m_hud.StartSkillProcess(skillToUse, CSkill.SKILL_STATE.SKILL_STATE_CAST);
            }
        }
        else if (player == theCaster)
        {
            if (distance > skillRange)
            {
                m_game.AddLine("Target is out of range", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
            else
            {
                m_game.AddLine("Not enough energy to cast this skill", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            }
        }

        theCaster.SetNextSkill(-1);
        theCaster.SetNextSkillTarget(null);

        return false;
    }

    internal bool CarryOutSkill(CCharacter theCaster)
    {
        // Clearing the skill afterwards stops Update from casting it again on the next tick.
        theCaster.CarryOutSkill();
        theCaster.SetCurrentSkill(-1);
        theCaster.SetCurrentSkillTarget(null);
        return false;
    }

	#endregion private_methods
}
