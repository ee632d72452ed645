/*
 * Runs the locally controlled player on the client, on top of the shared CCharacter logic. Each
 * frame Update advances tutorials and guidance arrows, the duel countdown, the recent-event log
 * and any pending request before the base update, then runs pickup, combat or talk and moves the
 * character. Joypad input, speed changes, attacks and casts that turn the character set
 * m_timeBetweenPositionUpdates on the game to 0.2, and SendPositionUpdate sends a PlayerMove
 * message only when position, speed or direction differs from what was last sent. Help entries
 * move through opening, active and closing lists. Skills started in CarryOutSkill are tracked as
 * pending records until EffectCompletionNotification removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

class CPlayableCharacter : CCharacter
{
    /// <summary>
    /// Age limit in seconds for entries in m_recentEvents. UpdateRecentEvents compares it with
    /// Lidgren's NetTime.Now, so an event whose ActionedNetTime is 100 is dropped once the clock
    /// passes 700.
    /// </summary>
    internal static float MAX_EVENT_LIFE = 600.0f;
    /// <summary>
    /// Numbering starts at 1, so EndTutorial is 2 and TutorialComplete is 3, and an integer 0 cast
    /// to this type matches no member.
    /// </summary>
    internal enum Tutorial_Message_type
    {
        StartTutorial = 1,
        EndTutorial,
        TutorialComplete
    }

    /// <summary>
    /// Draw2DDamage anchors player damage text this far above the bottom edge. Because the centre
    /// offset uses integer division, a 1080-pixel screen gives -540 + 50 = -490.
    /// </summary>
    const float PLAYER_DAMAGE_SPACE_FROM_BOTTOM = 50f;
    /// <summary>
    /// Seconds that must pass between starting the pick-up animation and calling PickupObject,
    /// measured against CController.m_UpdateLoopStart.
    /// </summary>
    const float PICKUP_DELAY = 1.0f;
    
    int m_baseVitality;
    int m_baseFocus;
    int m_baseStrength;
    int m_baseDexterity;
    /// <summary>
    /// Server character IDs of other players. AddToHateList does not check for duplicates, and
    /// IsOnHateList scans the list in order.
    /// </summary>
    List<int> m_hateList = new List<int>();
    /// <summary>
    /// The three m_lastSent fields hold the state in the last PlayerMove message.
    /// SendPositionUpdate compares against them, and SetMovementSpeed compares speed against
    /// m_lastSentSpeed. The direction's x holds m_directionX and its y holds m_directionZ.
    /// </summary>
    Vector3 m_lastSentPosition;
    float m_lastSentSpeed;
    Vector2 m_lastSentDirection;
    /// <summary>
    /// Destination, zone, mob and target type that RefreshHelpArrow copies into a new
    /// directing-arrow HelpInfo. The zone starts at -1, so the arrow is only rebuilt after
    /// SetHelpZoneID gives a zone the game can be in.
    /// </summary>
    Vector3 m_helpDestination = new Vector3();
    int m_helpZoneID = -1;
    int m_helpMobID = -1;
    double m_lastSentTime;
    bool m_helpArrowOn;
    /// <summary>
    /// Both flags are set by ReportDamage on the first basic-attack hit against the current attack
    /// target and cleared by SetAttackTarget. IgnoreAttackDistance also clears
    /// m_ignoreAttackDistance each time it is read.
    /// </summary>
    bool m_readyToAttack;
    bool m_ignoreAttackDistance;
    HelpInfo.TargetType m_helpType;
    /// <summary>
    /// When these flags are false, CarryOutSkill and CameraChanged add nothing to m_recentEvents.
    /// </summary>
    bool m_recordSkillEvents;
    bool m_recordCameraEvents;

    bool m_footstep1Played = false;
    bool m_footstep2Played = false;

    bool m_isCheatCharacter;
    int m_platinum;

    PlayerTutorialManager m_tutorialManager = new PlayerTutorialManager();
    /// <summary>
    /// While this is non-null, Update runs UpdateWalkTowardsObject in place of combat or talk
    /// handling. A value of 0 in m_pickupStart means the pick-up animation has not started yet.
    /// </summary>
    CClickableObjectLoc m_objectToPickUp;
    double m_pickupStart;
    CPendingActionRecordManager m_pendingActions;
    /// <summary>
    /// At most one outstanding request. CreateRequest replaces it, and Update drops it once
    /// shouldBeDestroyed reports that it has expired.
    /// </summary>
    CPendingRequest m_pendingRequest;
    /// <summary>
    /// A HelpInfo sits in one of these three lists at a time. AddHelp puts it in opening, and
    /// UpdateHelpInfo moves it to active and then closing before destroying it.
    /// </summary>
    List<HelpInfo> m_openingHelp = new List<HelpInfo>();
    List<HelpInfo> m_activeHelp = new List<HelpInfo>();
    List<HelpInfo> m_closingHelp = new List<HelpInfo>();
    CDuelTarget m_currentDuelTarget;
    /// <summary>
    /// Kept in insertion order. UpdateRecentEvents only checks the first entry each frame.
    /// </summary>
    List<CharacterEvent> m_recentEvents = new List<CharacterEvent>();
    List<int> m_knownZones = new List<int>();
    List<int> m_knownTeleportPoints = new List<int>();

    internal CPlayableCharacter(CController controller) : base(controller)
    {
        CUtilities.logDebug("creating player");
        m_baseVitality = 0;
        m_baseFocus = 0;
        m_baseStrength = 0;
        m_baseDexterity = 0;
        // Draw2DDamage starts reading at m_mostRecentDamage + 1 and wraps at 5. With 4, it reads
        // slots 0, 1, 2, 3, 4 in that order.
        m_mostRecentDamage = 4;
        m_attackTimer = 0.1f;
        m_pendingActions = null;
        m_currentDuelTarget = null;
        m_pendingRequest = null;

        m_lastSentSpeed = 0f;
        m_lastSentPosition = new Vector3(0f, 0f, 0f);
        m_lastSentDirection = new Vector2(0f, 0f);
        m_objectToPickUp = null;
        // CarryOutSkill, EffectCompletionNotification and SkillDamageHasYetToReport use this
        // manager without a null check, so it has to exist from construction on.
        m_pendingActions = new CPendingActionRecordManager();
        m_refreshFloatyInfo = false;        
    }

    internal PlayerTutorialManager TutorialManager
    {
        get { return m_tutorialManager; }
    }

    internal override double ServerTime
    {
        // Comes from the network manager's server clock, not the local system clock that Update
        // uses for duels and requests.
        get { return m_Controller.m_networkManager.getServerTime(); }
    }

    internal List<CharacterEvent> RecentEvents
    {
        get { return m_recentEvents; }
    }

    internal bool RecordSkillEvents
    {
        get { return m_recordSkillEvents; }
        set { m_recordSkillEvents = value; }
    }

    internal bool RecordCameraEvents 
    {
        get { return m_recordCameraEvents; }
        set { m_recordCameraEvents = value; }
    }

    public override void Update(CGame theGame, float timeSinceLastMove)
    {
        // Tutorials and help arrows advance before the death check, so they keep updating while
        // the player is dead.
        UpdateTutorials(theGame);

        // Update Duel
        double currentTimeSeconds = m_Controller.SystemcurrentTimeSeconds();
        if (m_currentDuelTarget != null)
        {
            // The duel gets both the server time and the local time. Once it reports
            // ReadyToBeDestroyed, the countdown and timer labels are hidden and the reference is
            // dropped.
            m_currentDuelTarget.Update(m_Controller, m_Controller.m_networkManager.getServerTime(), currentTimeSeconds, this);

            if (m_currentDuelTarget.ReadyToBeDestroyed(currentTimeSeconds, m_Controller))
            {
                m_currentDuelTarget = null;
                m_Controller.m_game.m_hud.m_lblCountdownToStart.SetActive(false);
                m_Controller.m_game.m_hud.m_lblTimer.SetActive(false);
            }
        }

        UpdateRecentEvents();

        // Charater Request timeout check
        if (m_pendingRequest != null)
        {            
            // Expiry is judged on the local system clock, matching the deadline CreateRequest
            // computes.
            if (m_pendingRequest.shouldBeDestroyed(currentTimeSeconds))
            {
                m_pendingRequest = null;
            }
        }

        // Normal character stuff
        base.Update(theGame, timeSinceLastMove);

        // Dead monsters will sometime take a few frames to actually die.  If we encounter
        // one of those while in combat, leave combat to prevent the monster attacking the
        // player from beyond the grave. 
        if (m_characterTarget != null)
        {
            // Compared against a fixed 20 units. Beyond that the attack and talk are stopped and
            // the selection is cleared, but only the selection is cleared if the player is not
            // attacking.
            Vector3 distanceVec = m_characterTarget.GetPos() - this.m_position;

            if (distanceVec.magnitude > 20f)
            {
                if (this.m_attacking)
                {
                    StopAttacking();
                    StopTalking();
                }
                if (theGame != null)
                    theGame.ResetSelection();
            }
        }

        // Death handling runs only in the DEAD state. If health is 0 or less but the state is not
        // DEAD yet, this frame skips both death handling and the living branch, so the character
        // does not move.
        if ((m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) || (CharacterData.CharacterDetails.GetHealth() <=0))
        {            
           
            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {
                if (m_attacking)
                {
                    StopAttacking();
                    theGame.m_hud.ActionInUse(false);
                }
                
                // m_deathSoundPlayed is reset in the living branch, so the death sound and the
                // tutorial's CharacterDied run once per death.
                if (!m_deathSoundPlayed)
                {
                    
                    m_deathSoundPlayed = true;
                    if (theGame != null)
                    {
                        SoundInfo newSound = new SoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_DIE, CharacterData.m_mobRace, GetGender(), 0);
                        EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, newSound));
                    }

                    m_tutorialManager.CharacterDied(m_Controller);
                }
            }
            
        }
        else
        {
            m_deathSoundPlayed = false;
            // Any attack, skill or pending-action target forces the combat state before the branch
            // below picks what to update.
            if (m_attackTarget != null || m_nextSkillTarget != null || m_currentSkillTarget != null || m_pendingActionTarget != null)
            {
                SetBehaviourState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
            }
            // Walking to an object to pick it up takes priority over combat and talk updates for
            // this frame.
            if (m_objectToPickUp != null)
            {
                UpdateWalkTowardsObject();
            }
            else if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
            {
                UpdateCombat(theGame);
            }
            else if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
            {
                UpdateTalk(theGame);
            }

            // Animation reset, movement and footsteps run every frame the player is alive,
            // whichever branch ran above.
            ResetAnimation();
            Move(theGame, timeSinceLastMove);
            checkPlayFootsteps();
        }
    }

    internal void UpdateTutorials(CGame theGame)
    {
        // Help entries only move between their lists while the guidance arrow setting is on.
        if (m_Controller.m_settings.GetGuidenceArrowEnabled())
        {
            UpdateHelpInfo(theGame);

        }
        // If the manager is missing it is recreated here, and its Update is skipped until the next
        // call.
        if (m_tutorialManager == null)
        {
            m_tutorialManager = new PlayerTutorialManager();
        }
        else
        {
            m_tutorialManager.Update(m_Controller);
        }
    }

    internal void RefreshHelpArrow()
    {
        // The existing arrows are gathered before the new one is added, so the closing loop below
        // closes only the older arrows and leaves the new one opening.
        List<HelpInfo> helpList = GetHelpInfo(HelpInfo.ActionType.DirectingArrow);

        if (m_helpArrowOn)
        {
            
            // A new arrow is only built when the current zone equals m_helpZoneID. Otherwise the
            // old arrows are still closed and none replaces them.
            if (m_Controller != null && m_Controller.m_game != null && m_Controller.m_game.m_zone == m_helpZoneID)
            {
                HelpInfo newHelp = null;

                newHelp = new HelpInfo(HelpInfo.ActionType.DirectingArrow, m_helpType, m_helpMobID);
                
                // Only position-type help gets a destination. The other target types rely on the
                // mob ID passed to the constructor.
                if ( m_helpType == HelpInfo.TargetType.Position)
                {
                    newHelp.TargetPosition = m_helpDestination;
                }
                

                AddHelp(newHelp);
            }
           
        }

        for (int i =0; i < helpList.Count; i++)
        {
            HelpInfo info = helpList[i];           
            // Close is given the current local time, which the HelpInfo presumably uses to time
            // its closing transition while UpdateHelpInfo keeps updating it.
            info.Close( m_Controller.SystemcurrentTimeSeconds());

        }
    }

    public override void StopBehaviorState(CHARACTER_BEHAVIOUR_STATE stateToStop)
    {
        base.StopBehaviorState(stateToStop);
        // Zeroing speed goes through this class's SetMovementSpeed, so stopping from a moving
        // state also shortens the next position-update interval.
        SetMovementSpeed(0.0f);
    }

    internal void UpdateHelpInfo(CGame theGame)
    {
        // Each list is walked backwards so Remove does not shift entries that have not been
        // visited yet. Because closing is handled before active and active before opening, an
        // entry promoted this frame lands in a list that has already been processed and is updated
        // only once.
        double currentTimeSeconds = m_Controller.SystemcurrentTimeSeconds();

        // We need to find help end transitions first to ensure that no one gets transitioned multiple times
        for (int i = m_closingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_closingHelp[i];
            info.Update(currentTimeSeconds, m_Controller, this);
            if (info.TransitionStage != HelpInfo.HelpInfoStage.Closing)
            {
                // An entry that has left the Closing stage is finished, so it is destroyed instead
                // of being moved.
                info.Destroy();
                m_closingHelp.Remove(info);
            }
        }

        // then active
        for (int i = m_activeHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_activeHelp[i];
            info.Update(currentTimeSeconds, m_Controller, this);
            if (info.TransitionStage != HelpInfo.HelpInfoStage.Open)
            {
                m_closingHelp.Add(info);
                m_activeHelp.Remove(info);
            }
        }

        // then opening.  This prevents things from flickering when they change state.
        for (int i = m_openingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_openingHelp[i];
            info.Update(currentTimeSeconds, m_Controller, this);
            if (info.TransitionStage != HelpInfo.HelpInfoStage.Opening)
            {
                m_activeHelp.Add(info);
                m_openingHelp.Remove(info);
            }
        }

    }

    /// <summary>
    /// A negative targetID matches every target. Results come from opening, then active, then
    /// closing, each list read back to front.
    /// </summary>
    internal List<HelpInfo> GetHelpInfo(HelpInfo.ActionType actionType, HelpInfo.TargetType targetType, int targetID)
    {
        List<HelpInfo> result = new List<HelpInfo>();

        for (int i = m_openingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_openingHelp[i];
            if (info.TargetID == targetID || targetID < 0)
            {
                if (info.HelpTargetType == targetType && info.HelpActionType == actionType)
                {
                    result.Add(info);
                }
            }
        }

        for (int i = m_activeHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_activeHelp[i];
            if (info.TargetID == targetID || targetID < 0)
            {
                if (info.HelpTargetType == targetType && info.HelpActionType == actionType)
                {
                    result.Add(info);
                }
            }
        }

        for (int i = m_closingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_closingHelp[i];
            if (info.TargetID == targetID || targetID < 0)
            {
                if (info.HelpTargetType == targetType && info.HelpActionType == actionType)
                {
                    result.Add(info);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Matches on action type alone, in the same list order as the overload above. RefreshHelpArrow
    /// uses it to find every directing arrow.
    /// </summary>
    internal List<HelpInfo> GetHelpInfo(HelpInfo.ActionType actionType)
    {
        List<HelpInfo> result = new List<HelpInfo>();


        for (int i = m_openingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_openingHelp[i];            
            if (info.HelpActionType == actionType)
            {
                result.Add(info);
            }
        }

        for (int i = m_activeHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_activeHelp[i];            
            if (info.HelpActionType == actionType)
            {
                result.Add(info);
            }
        }

        for (int i = m_closingHelp.Count - 1; i >= 0; i--)
        {
            HelpInfo info = m_closingHelp[i];
            if (info.HelpActionType == actionType)
            {
                result.Add(info);
            }
        }

        return result;
    }

    internal void AddHelp(HelpInfo newHelp)
    {
        // Duplicates are not checked, so the same kind of help can be opening more than once.
        m_openingHelp.Add(newHelp);
    }

    /// <summary>
    /// Updates Damage Display for player character 
    /// </summary>
    /// <param name="theGame">CGame object</param>
    /// <param name="timeSinceLastUpdate">Time since last update</param>
    override protected void UpdateDamageText( CGame theGame, float timeSinceLastUpdate)
    {
        // check base first
        base.UpdateDamageText(theGame, timeSinceLastUpdate);
        // draw with no rotation and/or translation
        Draw2DDamage();
    }

    /// <summary>
    /// Draws the damage value updates for player character 
    /// </summary>
    private void Draw2DDamage()
    {
        // Scales each report's Y value into a screen offset. A GetY of 0.5 places the container 50
        // units above the anchor.
        float damagePosn = 100.0f;
        for (int i = 1; i <= 5; i++)
        {
            // Wraps the index into the range 0 to 4, so the loop reads all five slots once,
            // starting just after m_mostRecentDamage and ending on it.
            int index = (m_mostRecentDamage + i);
            if (index >= 5)
            {
                index -= 5;
            }
            CDamageText displayInformation = m_latestDamage[index];
            if (m_modelController != null && displayInformation != null && m_Controller.m_game != null)
            {
                Vector3 playerDamagePositionAdjust = new Vector3(0.0f, -(Screen.height/2) + PLAYER_DAMAGE_SPACE_FROM_BOTTOM, 0.0f);           

                Vector3 pos = playerDamagePositionAdjust + new Vector3(
                        displayInformation.GetX(),
                        displayInformation.GetY() * damagePosn,
                        displayInformation.GetZ());

                float damageScale = displayInformation.GetScale();
                float iconDimensions = HW_CHAR_DAMAGE_ICON_SCALE * damageScale;

                float alphaVal = 1;

                // multiply existing alpha (may need to change)
                Color currentCol = displayInformation.GetColour();
                alphaVal = currentCol.a;

                // set the container position
                Vector3 damagePos = pos;

                GameObject damageContainer = displayInformation.DamageContainer;

                if (damageContainer != null)
                {
                    if (!damageContainer.activeInHierarchy)
                        damageContainer.SetActive(true);

                    // The container takes the global UI scale and keeps its own z, so only x and y
                    // follow the report.
                    damageContainer.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                    damageContainer.transform.localPosition = new Vector3(damagePos.x, damagePos.y, damageContainer.transform.localPosition.z);
                }

                if (displayInformation.TextObject != null)
                {
                    // now set the alpha
                    displayInformation.TextObject.color = currentCol;
                    // The text uses twice the report's scale, and the colour set above carries the
                    // alpha.
                    displayInformation.TextObject.transform.localScale = new Vector3(displayInformation.GetScale() * 2f, displayInformation.GetScale() * 2f, displayInformation.GetScale() * 2f);
                }

                if (displayInformation.IconObject != null)
                {
                    // now set the alpha
                    displayInformation.IconObject.color = new Color(1, 1, 1, alphaVal);
                }
                
            }

        }
    }

    /// <summary>
    /// Characters will need to figure out if they should or I guess can 
    /// protect themselves (ie: start their counter attack)
    /// </summary>
    /// <param name="theDamage">Damage report detailing damage casting character, target etc</param>
    /// <param name="showEffects">whether to show particles</param>
    public override void TakeDamage(CDamageReport theDamage, bool showEffects)
    {

        // check base first
        base.TakeDamage(theDamage, showEffects);
        // then other particulars if needed
        if (m_Controller.m_game != null && theDamage != null)
        {
            // only if there is damage here (there still is a damage report)
            int damageAmount = theDamage.GetDamage();
            // A damage of 0 still counts, so a hit that does no damage can still start a counter
            // attack.
            if (damageAmount >= 0)
            {
                CCharacter damagingCharacter = m_Controller.m_game.GetCharacterForID(theDamage.GetCasterID(), theDamage.GetCasterIsMob());
                // Self-inflicted damage, attackers that cannot be found and non-enemies are
                // ignored.
                if (this != damagingCharacter && damagingCharacter != null && IsEnemyOf(damagingCharacter))
                {
                    // Only reacts when nothing is selected or the attacker is already selected, so
                    // another selection is not replaced.
                    if ((m_characterTarget == null || m_characterTarget == damagingCharacter)) // start change to not care about skill targets and attack targets
                    {
                        if (m_attackTarget == null && CharacterData.CharacterDetails.GetHealth() > 0 && damagingCharacter.CharacterData.CharacterDetails.GetHealth() > 0 && !getPlayingDead()) // stop change to not care about skill targets and attack targets
                        {
                            // only attack if not casting 
                            bool attackEnemy = false;
                            // A skill only counts as hostile when its template targets enemies.
                            // Skills with an unknown template never trigger auto-attack.
                            if (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL)
                            {
                                CSkillTemplate skillTemplate = m_Controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(theDamage.GetAttackID());
                                if (skillTemplate != null)
                                {
                                    attackEnemy = (skillTemplate.GetCastTarget() == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_ENEMY);
                                }
                            }
                            bool autoAttack = m_Controller.GetSettings().GetAutoAttack();
                            // Auto-attack only starts while the player is standing still and the
                            // auto-attack setting is on.
                            if (m_currentSpeed <= 0f && autoAttack)
                            {
                                if (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL && attackEnemy))
                                {
                                    // dont attack characters who have attacked you before your last position correction
                                    if (theDamage.GetTimeReported() > m_Controller.m_game.GetTimeAtLastServerPositionCorrection())
                                    {
                                        StartAttacking(damagingCharacter);
                                    }
                                }
                            }

                            // The attacker is selected whenever the checks above pass, even if no
                            // attack was started.
                            m_Controller.m_game.SelectEntityWithIndex(
                                    damagingCharacter.GetModelController(), false);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Send relevant position updates to the server
    /// </summary>
    public void SendPositionUpdate()
    {
        // Movement threshold in world units. A change of exactly 1.0 does not trigger a send on
        // its own.
        float positionChange = 1.0f; //distance player has to move
        double serverTime = 0;
        NetworkManager networkInstance = null;
        
        // Check if we can send data first
        if (m_Controller.m_game != null)
        {
            networkInstance = m_Controller.m_networkManager;
            serverTime = networkInstance.getServerTime();
            // A negative server time is clamped here, but the message writes a fresh value from
            // getServerTime.
            if (serverTime < 0)
                serverTime = 0;
        }

        // Any speed or direction change is compared exactly, so even a tiny float difference sends
        // an update, while position needs a move of more than one unit.
        if (((m_lastSentPosition - m_position).magnitude > positionChange) || (m_lastSentSpeed != m_currentSpeed) ||
            (m_lastSentDirection.x != m_directionX) || (m_lastSentDirection.y != m_directionZ))
        {
            // Can we send the message and if so is the client in a state
            if (m_Controller.m_game != null)
            {
                NetOutgoingMessage msg = networkInstance.createMessage(NetworkManager.NetworkCommandType.PlayerMove);
                // Field order is server time, x, y, z, yaw, speed. Whatever reads PlayerMove has
                // to read them in the same order.
                msg.Write(networkInstance.getServerTime());
                msg.Write(m_position.x);
                msg.Write(m_position.y);
                msg.Write(m_position.z);
                if (m_modelController != null)
                {
                    msg.Write(m_modelController.m_yAngle);
                }
                else
                {
                    // Without a model controller the yaw is sent as 0 to keep the message layout
                    // fixed.
                    msg.Write( 0.0f );
                }
                msg.Write(m_currentSpeed);
                // Lidgren's ReliableSequenced delivery drops a message that arrives after a newer
                // one on the same channel, so stale positions are discarded.
                networkInstance.m_client.SendMessage(msg, NetDeliveryMethod.ReliableSequenced);
            }
            m_lastSentPosition = m_position;
            m_lastSentSpeed = m_currentSpeed;
            m_lastSentDirection.x = m_directionX;
            m_lastSentDirection.y = m_directionZ;
        }
    }

    public override void Respawn()
    {
        // After the base respawn, the selection is cleared, the help arrow is rebuilt for the
        // current zone, and the tutorial is told of movement and death.
        base.Respawn();
        if (m_Controller.m_game != null)
        {
            m_Controller.m_game.ResetSelection();
        }
        RefreshHelpArrow();
        m_tutorialManager.DidMove(m_Controller);
        m_tutorialManager.CharacterDied(m_Controller);
    }

    internal void AddTeleportationPointID(int newTeleportationPointID)
    {
        // IDs are appended without checking for duplicates. KnownTeleportationPoint only tests
        // whether the ID is present.
        m_knownTeleportPoints.Add(newTeleportationPointID);
    }

    internal bool KnownTeleportationPoint(int teleportationPointID)
    {
        return m_knownTeleportPoints.Contains(teleportationPointID);
    }

    /// <summary>
    /// Handle the joypad control
    /// </summary>
    /// <param name="diffX">player Difference X</param>
    /// <param name="diffZ">player Difference Z</param>
    /// <param name="percentStrength"> percentage strength of joy push</param>
    /// <returns>True if player is moving</returns>
    internal bool ProcessJoyPad(float diffX, float diffZ, float percentStrength)
    {
        // Any positive push cancels combat, pickup, talk, current and queued skills (telling the
        // server when in game) and pending actions, then forces the NORMAL state before any
        // movement is applied.
        if (percentStrength > 0)
        {
            // A dead or frozen character is brought to a stop and the push is reported as no
            // movement.
            if ((m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) || getFrozen())
            {
                SetMovementSpeed(0.0f);
                return false;
            }
                

            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
            {
                CUtilities.logDebug("trying to stop combat");
                StopAttacking();
                SetAttackTarget((CCharacter)null);
            }
            m_objectToPickUp = null;

            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
            {
                StopTalking();
            }
            if (m_currentSkillTarget != null)
            {
                if (m_Controller.m_game != null)
                {
                    m_Controller.m_networkManager.sendCancelSkill(m_currentSkill);
                }
                SkillInterrupted(m_currentSkill);
            }
            if (m_nextSkillTarget != null)
            {
                if (m_Controller.m_game != null)
                {
                    m_Controller.m_networkManager.sendCancelSkill(m_nextSkill);
                }
                SetNextSkill(-1);
                SetNextSkillTarget(null);
            }
            ClearPendingAction();
            m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;
            // Everything above has already been cancelled when this returns false, so pushing
            // during an animation still interrupts actions.
            if (m_isAnimating)
            {
                // if we are animating we cant really move anyway
                return false;
            }
            else
            {
                // not animating (make sure we are not uninteruptable all the time)
                m_animatingInterruptible = false;
                // set direction accordingly
                bool changeDirection = SetDirection(diffX, diffZ);
                if (changeDirection)
                {
                   // A turn brings the next position update forward to 0.2.
                   m_Controller.m_game.m_timeBetweenPositionUpdates = 0.2;
                }

                // calculate new y Angle (in degrees)
                m_modelController.m_yAngle = (float)(System.Math.Atan2(diffX, diffZ) * 180.0 / System.Math.PI);                
                bool changeSpeed = SetMovementSpeed(percentStrength);

                // Returns as soon as direction or speed changed enough, so the tutorial update and
                // DidMove below only run on pushes that changed neither.
                if (changeDirection || changeSpeed)
                {
                    return true;
                }
                UpdateTutorials(m_Controller.m_game);
                m_tutorialManager.DidMove(m_Controller);
            }
        }
        else
        {
            
            // With no push, speed drops to 0 unless the character is attacking. A true result
            // tells the caller a stop worth reporting happened.
            if ((m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_ATTACKING) &&
                SetMovementSpeed(percentStrength))
            {
                // if player stops moving, send update to server on next Update
                return true;
            }
        }
        return false;
    }

    public override void Move(CGame theGame, float timeSinceLastMove)
    {
        // We put this in case we need to take some actions when the base class is moving the character
        base.Move(theGame, timeSinceLastMove);
        // Tutorials
        if (m_currentSpeed > 0)
            m_tutorialManager.DidMove(m_Controller);
    }
    /// <summary>
    /// Only needed so that NPC overlaps know what type this is
    /// </summary>
    /// <returns>type of character, the player in this case</returns>
    public override CHARACTER_TYPE GetCharacterType()
    {
        return CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER;
    }

    /// <returns>True if change is great enough to warrant server update</returns>
    public override bool SetMovementSpeed(float percentageSpeed)
    {
        float previousSpeed = m_currentSpeed;
        bool changeSpeedEnough = base.SetMovementSpeed(percentageSpeed);
        // see if have transitioned between any states which warrant a position update next frame
        double speedDifference = System.Math.Abs(m_lastSentSpeed - m_currentSpeed);
        if (m_Controller.m_game != null)
        {
            // Starting to move from rest or coming to a stop always brings the next position
            // update forward.
            if (((previousSpeed == 0.0f) && (m_currentSpeed != 0.0f)) ||
                ((previousSpeed != 0.0f) && (m_currentSpeed == 0.0f)))
            {
                m_Controller.m_game.m_timeBetweenPositionUpdates = 0.20;
            }
            else if (speedDifference > 0.2) // going from running to walking
            {
                m_Controller.m_game.m_timeBetweenPositionUpdates = 0.20;
            }
        }

        // The base result is returned unchanged. The interval changes above do not affect it.
        return changeSpeedEnough;
    }

    private int GetPlatinum()
    {
        return m_platinum;
    }

    public void SetPlatinum(int newVal)
    {
        // The inventory copy is only written when the inventory exists, but m_platinum is always
        // updated.
        if (CharacterData != null && CharacterData.GetInventory() != null)
        {
            CharacterData.GetInventory().setPlatCoins(newVal);
        }
        m_platinum = newVal;
    }

    internal CClickableObjectLoc GetObjectToPickUp()
    {
        return m_objectToPickUp;
    }

    internal void WalkTowardsObject( CClickableObjectLoc objectToPickUp)
    {
        // Passing null cancels the walk. Otherwise Update starts steering toward the object's
        // location on the next frame.
        m_objectToPickUp = objectToPickUp;
    }

    private void UpdateWalkTowardsObject()
    {
        // Casting a skill abandons the pickup.
        if (m_currentSkillTarget != null)
        {
            m_objectToPickUp = null;
            return;
        }
        float targetRange = 1.0f;
        Vector3 targetLocation = m_objectToPickUp.m_location;
        Vector3 directionVec = targetLocation - m_position;
        // Distance is measured in 2D. At 2.5 units the player walks at 70, at 1.5 units at 50, and
        // at 1 unit or less the pickup begins.
        float magnitude = C3DMath.Magnitude2D(directionVec);

        if (magnitude >= (targetRange + 1.0f))
        {
            SetDirection(directionVec.x, directionVec.z);            
            SetMovementSpeed(70.0f);


        }
        else if (magnitude > targetRange)
        {
            SetDirection(directionVec.x, directionVec.z);            
            SetMovementSpeed(50.0f);
        }
        else
        {
            // The first frame in range starts the uninterruptible pick-up animation, stops the
            // player and records the loop time.
            if (m_pickupStart == 0)
            {                
                startUninteruptableAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_PICK_UP);
                SetMovementSpeed(0.0f);
                m_pickupStart = CController.m_UpdateLoopStart;
            }
            // More than PICKUP_DELAY seconds must pass. The object is then picked up only when a
            // game exists, but the target and timer are cleared either way.
            if (CController.m_UpdateLoopStart - m_pickupStart > PICKUP_DELAY)
            {
                if (m_Controller.m_game != null)
                {
                    m_Controller.m_game.PickupObject( m_objectToPickUp);
                }
                m_objectToPickUp = null;
                m_pickupStart = 0.0;
            }
        }

    }

    // Returns whether the current character is hidden, from which the given mob will see them
    internal bool IsHiddenFrom(CNonPlayerCharacter mob)
    {
        bool isHidden = false;

        // A null mob is treated as able to see the player.
        if (mob == null)
        {
            return false;
        }
        // Check enmity
        if (mob.GetAttackTarget() == this)
        {
            return false;
        }

        //Check status effects
        for (int i = 0; i < m_currentStatusEffects.Count; i++)
        {
            CCharacterStatusEffect statusEffect = m_currentStatusEffects[i];
            CStatusEffectLevel statusEffectLevel = statusEffect.GetEffectLevel();
            if (statusEffectLevel != null)
            {
                //Voodoo
                if (statusEffectLevel.m_templateID == 9)
                {
                    if (mob.CharacterData.m_level <= statusEffectLevel.m_amount)
                    {
                        return true;
                    }
                }
                //Sneak or Sleep sand
                if (statusEffectLevel.m_templateID == 29 || statusEffectLevel.m_templateID == 30)
                {
                    return true;
                }
            }
        }
        return isHidden;

    }

    public bool IsInCombat()
    {
        // An attack target alone counts as combat. A skill target only counts when it is an enemy,
        // so healing a friend does not.
        if (m_attackTarget != null)
        {
            return true;
        }

        if (m_currentSkillTarget != null && IsEnemyOf(m_currentSkillTarget))
        {
            return true;
        }

        return false;
    }

    // Item usages
    internal void UseItem(CCharacter target, CItem theItem)
    {
        if (theItem == null)
        {
            return;
        }

        // A null target means the item is used on the player.
        if (target == null)
        {
            target = this;
        }
        bool hitRange = AttemptToUseItem(target, theItem);
        // When the item could not be sent right away, the use is handed to SetUpUseItem with the
        // server inventory ID.
        if (!hitRange)
        {
            SetUpUseItem(target, theItem.m_ServerInventoryID);
        }
    }

    /// <summary>
    /// Attempt to use an item on a target, return true if useItem sent, false if set up
    /// </summary>
    /// <param name="target">Target of item effect</param>
    /// <param name="theItem">Item to use</param>
    /// <returns>Sent</returns>
    private bool AttemptToUseItem(CCharacter target, CItem theItem)
    {
        bool sent = false;
        if (theItem == null)
            return sent;

        // Only the game's own player sends item use. For any other character this returns false
        // and UseItem sets up the use instead.
        if ((theItem != null) && (m_Controller.m_game != null) && (this == m_Controller.m_game.GetPlayer()))
        {
            int targetType = -1;
            int targetID = -1;
            CCharacter targetChar = null;
            targetChar = target;
            // The item's skill link decides range and valid targets. With no matching template
            // nothing is sent.
            CSkillTemplate template = m_Controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(theItem.m_itemTemplate.m_skillLinkID);


            if (targetChar != null && template != null)
            {
                targetType = (int)targetChar.GetCharacterType();
                targetID = (int)targetChar.CharacterData.m_ServerCharacter_id;

                Vector3 targetPosn = targetChar.GetPos();
                Vector3 diffVec = targetPosn - m_position;
                diffVec.y = 0; // ignore height differences

                float reqdRange = template.GetRange();
                // Edge-to-edge distance. Centres 5 units apart with radii of 0.5 each give 4,
                // which must be within the template range.
                float distanceApart = C3DMath.Magnitude2D(diffVec) - m_radius - targetChar.GetRadius();
                CSkillTemplate.SKILL_TARGET skillTarget = template.GetCastTarget();
                // By operator precedence this reads as (an invalid target for a friendly or group
                // skill) or (any self skill). Either case redirects the use onto the player with
                // zero distance, so it always passes the range check.
                if (!template.GetIsValidTarget(this, targetChar)
                    && (skillTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY || skillTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP)
                    || skillTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF
                    )
                {
                    distanceApart = 0f; //we stil use direction but don't need to go there.
                    targetType = 0; //character type player, use players own direction
                    targetID = (int)CharacterData.m_ServerCharacter_id;

                }
                if (distanceApart <= reqdRange)
                {
                    // we are in range, so lets fire the skill
                    m_Controller.m_networkManager.requestUseItem(theItem.m_ServerInventoryID, targetID, targetType);
                    sent = true;
                }
            }
        }
        return sent;
    }

    public virtual bool ReadyToAttack()
    {
        return m_readyToAttack;
    }

    public override bool IgnoreAttackDistance(CCharacter target)
    {
        // Returns the stored flag and clears it, so after ReportDamage sets it only the first call
        // answers true.
        bool oldIgnoreAttackDistVal = m_ignoreAttackDistance;
        m_ignoreAttackDistance = false;
        return oldIgnoreAttackDistVal;
    }

    public override bool SkillDamageHasYetToReport(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
    {
        bool result = false;

        // Any match on the current or queued skill ID answers true whatever the target, and
        // otherwise a pending record must match target, type and ID.
        result = (m_currentSkill == attackID) || (m_nextSkill == attackID) || m_pendingActions.ActionRecordExistsForReport(targetID, targetIsMob, attackType, attackID);

        return result;
    }

    public override void StartCasting()
    {
        // The direction is captured before the base call, so a turn the base makes while casting
        // or attacking brings the next position update forward to 0.2.
        float oldDirectionX = m_directionX;
        float oldDirectionZ = m_directionZ;
        base.StartCasting();

        if (m_Controller.m_game != null)
        {
            if ((oldDirectionX != m_directionX) ||
                (oldDirectionZ != m_directionZ))
            {
                m_Controller.m_game.m_timeBetweenPositionUpdates = 0.2;
            }
        }
    }

    public override void StartAttack()
    {
        float oldDirectionX = m_directionX;
        float oldDirectionZ = m_directionZ;
        base.StartAttack();

        if (m_Controller.m_game != null)
        {
            if ((oldDirectionX != m_directionX) ||
                (oldDirectionZ != m_directionZ))
            {
                m_Controller.m_game.m_timeBetweenPositionUpdates = 0.2;
            }
        }
    }

    public override void CarryOutSkill()
    {
        // A pending record is added before the base carries out the skill, keyed by the target's
        // server ID and whether it is a mob. EffectCompletionNotification removes it later.
        if (m_currentSkillTarget != null && m_Controller != null &&
            m_currentSkill >= 0)
        {
            m_pendingActions.AddRecord((int)m_currentSkillTarget.CharacterData.m_ServerCharacter_id,
                                       m_currentSkillTarget.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB,
                                       ATTACK_TYPE.ATTACK_TYPE_SKILL, m_currentSkill, m_Controller.timeSinceAppStarted());
            if (m_recordSkillEvents)
            {
                List<float> param = new List<float>();
                // The skill ID is stored as a float, the only parameter type CharacterEvent takes
                // here.
                param.Add(m_currentSkill);
                CharacterEvent theEvent = new CharacterEvent(CharacterEvent.EventType.SkillUsed, param);
                this.RecentEvents.Add(theEvent);

            }
        }
        base.CarryOutSkill();
    }

    public override void EffectCompletionNotification(ATTACK_TYPE attackType, int attackID, int targetID, bool targetIsMob)
    {
        // The record is removed before the base handles completion, so SkillDamageHasYetToReport
        // no longer matches it from then on.
        m_pendingActions.RemoveRecordFor(targetID, targetIsMob, attackType, attackID);

        base.EffectCompletionNotification(attackType, attackID, targetID, targetIsMob);
    }

    internal override bool IsInPartyWith(CCharacter otherCharacter)
    {
        if (otherCharacter == this)
        {
            return true;
        }
        else
        {
            // Only other players can be party members. Mobs and NPCs always return false.
            if (otherCharacter.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER)
            {
                if (m_Controller.m_game != null)
                {
                    if (m_Controller.m_game.GetPartyMembers().Count > 0)
                    {
                        List<CSocialPlayerCharacter> partyMembers = m_Controller.m_game.GetPartyMembers();
                        for (int i = 0; i < partyMembers.Count; i++)
                        {
                            // Party entries are matched by server ID, not by object, so a rebuilt
                            // character object still matches.
                            if (partyMembers[i].m_serverID == otherCharacter.CharacterData.m_ServerCharacter_id)
                                return true;
                        }
                    }
                }
            }
        }

        return false;
    }   
    #region Hate list

    public override bool IsOnHateList(CCharacter otherCharacter)
    {
        // Only other players can be on the hate list. Any other character type returns false.
        if (otherCharacter.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER)
        {
            int ID = (int)otherCharacter.CharacterData.m_ServerCharacter_id;
            return IsOnHateList(ID);
        }
        return false;
    }

    internal void AddToHateList(int newID)
    {
        m_hateList.Add(newID);
    }

    internal bool IsOnHateList(int characterID)
    {
        for (int i = 0; i < m_hateList.Count; i++)
        {
            if (characterID == m_hateList[i])
            {
                return true;
            }
        }
        return false;
    }

    internal void ClearHateList()
    {
        m_hateList.Clear();
    }

    #endregion
    #region Duel

    internal void SetUpDuel(uint targetID, double serverStartTime, double serverEndTime)
    {
        // Replaces any current duel. Without a game no duel is created and the call does nothing.
        if (m_Controller.m_game != null)
        {
            m_currentDuelTarget = new CDuelTarget(targetID, serverStartTime, serverEndTime, m_Controller.m_game);
        }

    }

    internal void EndDuel(int endCondition, uint characterID)
    {
        if (m_currentDuelTarget != null)
        {
            // Ending only informs the duel. Update clears it once it reports ReadyToBeDestroyed.
            m_currentDuelTarget.DuelEnded(endCondition, characterID, m_Controller, m_Controller.SystemcurrentTimeSeconds());

        }

    }

    #endregion
    #region Requests

    internal bool HasPendingRequest()
    {
        return (m_pendingRequest != null);
    }

    internal void EndPendingRequest(int requestType, int requestTargetID)
    {
        // Cleared only when both the target ID and the request type match, so an answer to an
        // older request leaves the current one in place.
        if (m_pendingRequest != null && m_pendingRequest.IsRequestFor(requestTargetID, (CPendingRequest.REQUEST_TYPE)requestType))
        {
            m_pendingRequest = null;
        }
    }

    internal void CreateRequest(int requestType, int requestTargetID, double timeAlive = 30)
    {
        m_pendingRequest = null;
        // The deadline is local time plus timeAlive seconds. At a local time of 100 with the
        // default it expires after 130.
        m_pendingRequest = new CPendingRequest(requestTargetID, (CPendingRequest.REQUEST_TYPE)requestType, m_Controller.SystemcurrentTimeSeconds() + timeAlive);
    }
    #endregion
    internal int GetBaseVitality()
    {
        return m_baseVitality;
    }

    internal int GetBaseFocus()
    {
        return m_baseFocus;
    }

    internal int GetBaseStrength()
    {
        return m_baseStrength;
    }

    internal int GetBaseDexterity()
    {
        return m_baseDexterity;
    }

    internal void SetBaseVitality(int newVal)
    {
        m_baseVitality = newVal;
    }

    internal void SetBaseFocus(int newVal)
    {
        m_baseFocus = newVal;
    }

    internal void SetBaseStrength(int newVal)
    {
        m_baseStrength = newVal;
    }

    internal void SetBaseDexterity(int newVal)
    {
        m_baseDexterity = newVal;
    }

    /// <summary>
    /// Set character to be the target for this character and show relevant UI info for target etc
    /// Note this should not change behaviour state ie is NOT for starting an attack / talking
    /// </summary>
    /// <param name="newTarget">new character to attack</param>
    public override void SetCharacterTarget(CCharacter newTarget)
    {
        CCharacter oldTarget = m_characterTarget;
        // The tutorial is told of a selection change only when the target object actually changed.
        base.SetCharacterTarget(newTarget);
        if (m_characterTarget != oldTarget)
        {
            m_tutorialManager.CharacterSelectionChange(m_Controller);
        }        
    }

    /// <summary>
    /// Start attacking the target set in m_game (need not already be targeted)
    /// Set attack target ie will try to ATTACK with this char
    /// this will fail if there is no target set...
    /// The animations (and linking to target) are handled elsewhere, this is so that we can check for critical hits etc
    /// before these things happen
    /// </summary>
    /// <param name="newTarget">attack this target from tha action bar</param>
    public override void SetAttackTarget(CCharacter newTarget)
    {
        CCharacter oldTarget = m_attackTarget;
        base.SetAttackTarget(newTarget);
        if (m_attackTarget != oldTarget)
        {
            m_tutorialManager.CharacterSelectionChange(m_Controller);
        }
        // The attack flags are reset even when the same target is set again, so the first-hit
        // sequence starts over.
        m_readyToAttack = false;
        m_ignoreAttackDistance = false;
    }

    internal override void ReportDamage(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, int damage,
                                        double reportedTime, int targetHealth, CCharacter target, int reaction, int damageID)
    {
        base.ReportDamage(targetID, targetIsMob, attackType, attackID, damage, reportedTime, targetHealth, target, reaction, damageID);
        // we have done our first attack (usually how we know to move onto next phase)
        if (!m_readyToAttack && attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK
            && m_attackTarget != null && m_attackTarget == target)
        {
            m_readyToAttack = true;
            m_ignoreAttackDistance = true;
        }
    }

    /**
    * Called after damage info has been processed, to actually play the skill graphical effects correctly
    * 
    */
    public override void DealWithInstantPlayDamage(CDamageReport theDamage, CCharacter target)
    {
        if (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL && m_Controller.m_game != null)
        {
            CSkillTemplate skillTemplate = m_Controller.m_game.m_skillTemplateManager.GetSkillTemplateForID(theDamage.GetAttackID());

            // Nothing is played unless the skill has an effect config (not -1) and both characters
            // have model controllers.
            if (skillTemplate != null && skillTemplate.m_skillEffectConfigID != -1 && target != null && target.GetModelController() != null && GetModelController() != null)
            {
                // A living caster turns to face any target other than itself before the effect
                // starts, and a dead one keeps its direction.
                if (GetBehaviourState() != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
                {
                    if (target != null && target != this)
                    {
                        Vector3 targetPosn = target.GetPos();
                        Vector3 direction = targetPosn - m_position;
                        SetDirection(direction.x, direction.z);
                    }
                    UpdateDirection();
                }

                CSkillEffect skillEffect = m_Controller.m_game.m_SkillEffectConfigManager.addEffect(skillTemplate.m_skillEffectConfigID, this, target,
                                                                      ATTACK_TYPE.ATTACK_TYPE_SKILL, m_currentSkill,
                                                                      skillTemplate.m_SkillColour );

                if (skillEffect != null && m_modelBase != null)
                {
                    // note, there will be a problem playing a sound if someone has opened the shop...
                    if ((int)(skillEffect.m_skillEffectConfig.m_soundActionID) >= 0)
                    {
                        SoundInfo newSound = new SoundInfo(m_modelBase.getSoundObject(), skillEffect.m_skillEffectConfig.m_soundActionID, CharacterData.m_mobRace, GetGender(), m_animationSubType);
                        EventManager.instance.QueueEvent(new CHEvent(CelticHeroesEvent.PlaySound, newSound));
                    }
                }
            }
        }
    }

    internal void CameraChanged(float diffX, float diffY)
    {
        if (m_recordCameraEvents)
        {
            // Camera movement accumulates into the first CameraMovement event. Calls of (2, 1) and
            // then (3, -1) leave it at (5, 0).
            CharacterEvent existingEvent = CharacterEvent.GetFirstEventOfType(this.RecentEvents, CharacterEvent.EventType.CameraMovement);
            if (existingEvent != null)
            {
                existingEvent.Parameters[0] += diffX;
                existingEvent.Parameters[1] += diffY;
            }
            else
            {
                List<float> param = new List<float>();
                param.Add(diffX);
                param.Add(diffY);
                existingEvent = new CharacterEvent(CharacterEvent.EventType.CameraMovement, param);
                m_recentEvents.Add(existingEvent);
            }
            // The tutorial only hears about camera changes while recording is on.
            m_tutorialManager.CameraChange(m_Controller);
        }
    }

    internal CLASS_TYPE GetClass()
    {
        return CharacterData.GetClassType();
    }

    /// <summary>
    /// These setters only store values. The arrow reflects them the next time RefreshHelpArrow
    /// runs.
    /// </summary>
    internal void SetHelpDestination(Vector3 newVal)
    {
        m_helpDestination = newVal;
    }

    internal void SetHelpArrowOn(bool newVal)
    {
        m_helpArrowOn = newVal;
    }

    internal bool GetHelpArrowOn()
    {
        return m_helpArrowOn;
    }

    internal void SetHelpZoneID(int newVal)
    {
        m_helpZoneID = newVal;
    }

    internal int GetHelpZoneID()
    {
        return m_helpZoneID;
    }

    internal void SetHelpType(HelpInfo.TargetType newVal)
    {
        m_helpType = newVal;
    }

    internal HelpInfo.TargetType GetHelpType()
    {
        return m_helpType;
    }

    internal void SetHelpMobID(int newVal)
    {
        m_helpMobID = newVal;
    }

    internal int GetHelpMobID()
    {
        return m_helpMobID;
    }

    private void UpdateRecentEvents()
    {
        double currentTime = NetTime.Now;
        if (m_recentEvents.Count > 0)
        {
            CharacterEvent event0 = m_recentEvents[0];
            // Only the head is examined, so at most one expired event is removed per frame, and an
            // old event behind a newer head waits its turn.
            if (event0.ActionedNetTime + MAX_EVENT_LIFE < currentTime)
            {
                m_recentEvents.RemoveAt(0);
            }
        }
    }
}
