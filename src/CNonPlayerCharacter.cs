using System;

using UnityEngine;

/// <summary>
/// The class associated with a character marked as 'NPC' in Vane.
/// </summary>
class CNonPlayerCharacter : CCharacter
{
    // The actor that will be interacted with when we click on this NPC.
    private CActor m_theActor;

    // The point we are trying to head to.
    private Vector3 m_desiredDestination;

    // The orientation we will aim at when we reach our destination.
    private Vector2 m_desiredOrientation;

    // The range we aggro the player.
    public float m_aggroRange;

    // The ID of the monster.
    private int m_monsterID;

    // The report to use when we die.
    private CDeathReport m_deathReport;

    // Any convoscreen associated with this character.
    private ConversationHUD m_convoScreen;   
    
    // The time we expect to have finished;
    public double m_desiredETA; // In milliseconds time.

    // The time since we last received a position.
    public float m_timeSinceLastPoint;

    // The id of the missile this NPC fires
    public int m_missile_id;

    // The speed of missiles fired by this NPC (not yet used)
    public double m_missile_speed;

    /// <summary>
    /// Data for this NPC held elsewhere; Move reads m_serverID and m_currentDistance from it, so it
    /// must be set before the first Move.
    /// </summary>
    public CBasicNPC m_basicNPC;

    // This character is locked to an owner and should not be the target of tab-target processes
    private int m_lockedStatus; // 0 - not locked, 1 - locked

    /// <summary>
    /// Frame time held back while the base move is skipped; handed over in one call so throttled
    /// NPCs still cover the full elapsed time.
    /// </summary>
    private float m_totalTimeSinceLastMove;    

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="controller">Our controller.</param>
    internal CNonPlayerCharacter(CController controller, int in_monsterID):base(controller)
    {
        m_basicNPC = null;

        m_monsterID = in_monsterID;
        m_aggroRange = 0.0f;
        m_desiredDestination = new Vector3(0, 0, 0);
        m_timeSinceLastPoint = 0;

        m_mostRecentDamage = 4;

        m_attackTimer = 0.1f;

        m_desiredETA = 0;
        m_deathReport = null;
        m_convoScreen = null;
        m_refreshFloatyInfo = true;
    }

    /// <summary>
    /// Get the server time.
    /// </summary>
    internal override double ServerTime
    {
        get 
        {
            return m_Controller.m_networkManager.getServerTime();
        }
    }

    /// <summary>
    /// Disable the floaty for this NPC.
    /// </summary>
    protected override void JustDied()
    {
        m_modelController.EnableFloatyLabel(false);
        base.JustDied();
    }

    public override void shouldDrawName(bool enable)
    {
        if ((m_modelController.Character.CharacterData.GetNameType() == CCharacterData.DISPLAY_NAME_TYPE.DNT_ALWAYS_OFF) ||
            ((m_modelController.Character.CharacterData.CharacterDetails.GetHealth() <= 0) &&
            m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD &&
            GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB))
        {
            m_modelController.m_currentModel.enableFloatyLabelText(this, false);
        }
        else
        {
            m_modelController.m_currentModel.enableFloatyLabelText(this, enable);
        }        
    }

    /// <summary>
    /// Set our current conversation.
    /// </summary>
    /// <param name="convoHud"></param>
    internal void SetConvoHud(ConversationHUD convoHud)
    {
        m_convoScreen = convoHud;
    }

    /// <summary>
    /// Do periodic updates.
    /// </summary>
    /// <param name="theGame">The current game.</param>
    /// <param name="timeSinceLastMove">The time since the game was last updated.</param>
    public override void Update(CGame theGame, float timeSinceLastMove)
    {
        base.Update(theGame, timeSinceLastMove);

        if (m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD ||
            CharacterData.CharacterDetails.GetHealth() <= 0 ||
            getFrozen())
        {
            if (m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {
                ResetAnimation();

                if (m_modelController != null && m_isAnimating == false)
                {
                    // Sinks the corpse into the ground once its death animation has finished; the
                    // terrain height and the model transform are moved by the same amount.
                    m_position.y -= timeSinceLastMove * 30f * (1.5f / 1.2f) / 1000.0f; ;
                    m_modelController.m_currentModel.m_rootObject.transform.Translate(0.0f,
                        -timeSinceLastMove * 30f * (1.5f / 1.2f) / 1000.0f,
                        0.0f);                  

                    if (m_deathReport != null && theGame != null)
                    {
                        // The death report is played once, then cleared, so later frames of
                        // sinking do not replay it.
                        theGame.PlayMobDeathReport(m_deathReport);
                        m_deathReport = null;
                    }
                }
            }
        }

        if (m_inCombat &&
            m_behaviourState != CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT &&
            m_behaviourState != CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            SetBehaviourState(CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
        }
        else if (!m_inCombat &&
            m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
        {
            SetBehaviourState(CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL);
        }

        // This counter is reset to zero whenever the NPC is within 0.1 units (squared 0.01) of its
        // destination.
        m_timeSinceLastPoint += (float)theGame.GetGameTick();       

        switch (m_behaviourState)
        {

            case CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL:
                {
                    // If we are close to where we want to be, just sit there.
                    Vector3 distFromDestination = m_position - m_desiredDestination;
                    // Squared horizontal distance, so 0.01 here means 0.1 world units.
                    float diff = C3DMath.Magnitude2DSquared(distFromDestination);

                    if (diff == 0)
                    {
                        m_timeSinceLastPoint = 0;
                    }
                    else if (diff < 0.01f)
                    {                        
                        m_timeSinceLastPoint = 0;
                    }
                    
                    if (CharacterData.CharacterDetails.GetHealth() > 0)
                    {
                        // Idle NPCs keep turning to the server-given facing each frame, but only
                        // while alive.
                        SetDirection(m_desiredOrientation.x, m_desiredOrientation.y);
                        UpdateDirection();
                    }                   
                }
                break;

            case CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING:
                {
                    if (m_modelController != null && theGame.m_thePlayer.GetCharacterTarget() == this)
                    {                        
                        // Faces the camera while the player is talking to it, then keeps only the
                        // yaw so the model stays upright.
                        m_modelController.m_currentModel.m_rootObject.transform.LookAt(theGame.m_gameCamera.transform);
                        m_modelController.m_currentModel.m_rootObject.transform.localEulerAngles = new Vector3(0.0f, m_modelController.m_currentModel.m_rootObject.transform.localEulerAngles.y, 0.0f);
                        m_modelController.m_currentModel.setFloatyLabelAngle(m_Controller.m_game);
                    }
                }
                break;

            case CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT:
                {
                    UpdateCombat();
                }
                break;

            case CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_ATTACKING:
                {
                }
                break;

            case CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD:
                {
                }
                break;

            default:
                {
                    // Within about 0.32 units (squared 0.1) the NPC snaps onto its destination
                    // instead of walking the last bit.
                    if (C3DMath.Magnitude2DSquared(m_position - m_desiredDestination) < 0.1)
                    {
                        if (m_modelController != null)
                        {
                            m_position = m_modelController.setPos(m_desiredDestination, m_modelController.m_yAngle);
                        }
                        else
                        {
                            m_position = m_desiredDestination;
                        }

                        m_timeSinceLastPoint = 0;
                    }                    

                    if (CharacterData.CharacterDetails.GetHealth() > 0)
                    {
                        SetDirection(m_desiredOrientation.x, m_desiredOrientation.y);
                        UpdateDirection();
                    }
                }
                break;
        }

        // Called again after the state switch so the animation matches any state change made
        // above.
        ResetAnimation();

        // A conversation screen now showing a different character is dropped, letting this NPC
        // walk again.
        if (m_convoScreen != null && m_convoScreen.m_convoTarget != this)
        {
            SetConvoHud(null);
        }

        if (m_convoScreen != null)
        {
            if (m_modelController != null)
            {
                m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_IN_CONVO, m_animationSubType);
            }
        }
        else
        {            
            // NPCs in conversation stay put and play the conversation animation instead of moving.
            Move(theGame, timeSinceLastMove);
        }

        checkPlayFootsteps();
    }

    /// <summary>
    /// Update our orientation to match that of our target.
    /// </summary>
    private void UpdateCombat()
    {
        if (m_attackTarget != null)
        {
            // Don't update if we're frozen.
            if (m_modelController == null || m_modelController.m_frozen == false)
            {
                if (m_attackTarget.CharacterData.CharacterDetails.GetHealth() <= 0)
                {
                    // Stop attacking.
                    StopAttacking();
                    return;
                }

                // Aim at our target.
                Vector3 playerPos = m_attackTarget.GetPos();                
                Vector3 directionToFace = playerPos - m_position;                
                SetDirection(directionToFace.x, directionToFace.z);
                UpdateDirection();
            }            
        }
    }

    /// <summary>
    /// Update the behaviour state of the NPC.
    /// </summary>
    /// <param name="newVal"></param>
    internal override void SetBehaviourState(CCharacter.CHARACTER_BEHAVIOUR_STATE newVal)
    {
        // Leaving combat while still attacking has to stop the attack, or it would keep playing in
        // the new state.
        if (m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT &&
            newVal != CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT &&
            m_attacking == true)
        {
            // We're not in combat anymore, so stop attacking.
            StopAttacking();
        }

        m_behaviourState = newVal;
    }

    internal override void LoadModel(GameObject parent, CResourceManager resourceManager, CCharacter.CHARACTER_TYPE characterType, CBGLoadingTask.Priority priority)
    {
        base.LoadModel(parent, resourceManager, characterType, priority);
        if (m_modelController != null)
        {
            m_modelController.SetEntityType(C3DEntity.ENTITY_TYPE.ENTITY_NPC);
        }
    }

    /// <summary>
    /// Get the actor associated with us.
    /// </summary>
    /// <returns></returns>
	public CActor GetActor()
    {
        return m_theActor;
    }

    /// <summary>
    /// Set the actor associated with us.
    /// </summary>
    /// <param name="newVal"></param>
	public void SetActor(CActor newVal)
    {
        m_theActor = newVal;
    }

    /// <summary>
    /// Get the monster ID.
    /// </summary>
    /// <returns></returns>
    public int getMonsterID()
    {
        return m_monsterID;
    }

    /// <summary>
    /// Set the point we are trying to head to.
    /// </summary>
    /// <param name="desiredDestination"></param>
	public void SetDestination(Vector3 desiredDestination, Vector2 desiredOrientation, double desiredETA)
    {
        m_desiredDestination = desiredDestination;
        // The destination keeps our current height, so path distance and arrival checks only use x
        // and z.
        m_desiredDestination.y = m_position.y;
        m_desiredOrientation = desiredOrientation;
        m_desiredETA = desiredETA;
    }

    /// <summary>
    /// Set our orientation.
    /// </summary>
    /// <param name="desiredOrientation"></param>
    public void SetDesiredOrientation(Vector2 desiredOrientation)
    {
        m_desiredOrientation = desiredOrientation;
    }

    /// <summary>
    /// Getthe point we are trying to head to.
    /// </summary>
    /// <param name="desiredDestination"></param>
	public Vector3 GetDestination()
    {
        return m_desiredDestination;
    }

    /// <summary>
    /// Take damage.
    /// </summary>
    /// <param name="theDamage">The amount of damage taken.</param>
    /// <param name="showEffects">Whether to show vfx.</param>
    public override void TakeDamage(CDamageReport theDamage, bool showEffects)
    {
        base.TakeDamage(theDamage, showEffects);
    }

    /// <summary>
    /// Move the NPC per their desired destination
    /// </summary>
    /// <param name="theGame"></param>
    /// <param name="timeSinceLastMove"></param>
    public override void Move(CGame theGame, float timeSinceLastMove)
    {
        bool stopped = false;
        m_PositionUpdated = false;

        Vector3 distToDestination = m_desiredDestination - m_position;

        if (!m_isAnimating)
        {        
            float distSq = C3DMath.Magnitude2DSquared(distToDestination);

            // Any nonzero horizontal gap, however small, sends the NPC on toward the destination.
            if (distSq > 0f)
            {
                HeadToNextPoint(theGame, timeSinceLastMove);
                m_PositionUpdated = true;
            }
            else
            {
                // Close to the target - sit still and face desired facing.                
                m_currentSpeed = 0.0f;

                if (m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL)
                {
                    m_directionX = m_desiredOrientation.x;
                    m_directionZ = m_desiredOrientation.y;
                }

                stopped = true;                
            }
        }        

        m_totalTimeSinceLastMove += timeSinceLastMove;

        var guid = m_basicNPC.m_serverID;
        // Base move runs every step frames, where step grows with distance; for example a distance
        // value of 100 gives max(30, 2) - 1 = 29, while very close NPCs get step 1 and update
        // every frame.
        var step = Math.Max((int)(Math.Sqrt(m_basicNPC.m_currentDistance) * 3.0), 2) - 1;    
        // Stopped or visible NPCs, or those held back more than 0.5 time units, always update
        // regardless of the frame spread; the server ID staggers which frames each NPC uses.
        if ((guid + Time.frameCount) % step == 0 || stopped || m_modelBase.isVisible() || m_totalTimeSinceLastMove > 0.5f)
        {
            base.Move(theGame, m_totalTimeSinceLastMove);
            m_totalTimeSinceLastMove = 0;
        }
    }

    /// <summary>
	/// Handles head to next point
	/// </summary>
	/// <param name="timeSinceLastMove"></param>
    private void HeadToNextPoint(float timeSinceLastMove)
    {
        Vector3 pointDifference = m_desiredDestination - m_position;

        // find our current distance
        float distance = C3DMath.Magnitude2D(pointDifference);

        // Calculate speed to complete current path segment in the time left
        float totalDistThroughThisSegment = distance;
        // Time remaining until the server-given arrival time, in the same units as ServerTime.
        float timeLeft = (float)(m_desiredETA - ServerTime);
        float desiredSpeed = totalDistThroughThisSegment / timeLeft;        

        // This cap is overwritten by the positive-speed branch below, so desiredSpeed is used as
        // computed.
        if (desiredSpeed > 10.0f)
        {
            m_currentSpeed = 10.0f;
        }

        if (desiredSpeed > 0.0f)
        {
            m_currentSpeed = desiredSpeed;
        }
        else
        {
            m_currentSpeed = 0.0f;
        }

        float perMilliSecondMoveDistance = m_currentSpeed * timeSinceLastMove;

        // Arrived at the destination!
        if (distance < perMilliSecondMoveDistance || perMilliSecondMoveDistance <= 0.0f)
        {
            if (m_modelController != null)
            {
                m_position = m_modelController.setPos(m_desiredDestination, m_modelController.m_yAngle);
            }
            else
            {
                m_position.x = m_desiredDestination.x;                
                m_position.z = m_desiredDestination.z;                
            }

            m_currentSpeed = 0.0f;
        }
        else // Not there yet! Keep pushing towards the goal!
        {
            m_directionX = pointDifference.x / distance;
            m_directionZ = pointDifference.z / distance;
        }
    }

    /// <summary>
    /// Set our current direction.
    /// </summary>
    /// <param name="dirX"></param>
    /// <param name="dirZ"></param>
    internal override bool SetDirection(float dirX, float dirZ)
    {
        float beforeX = m_directionX;
        float beforeY = m_directionZ;

        // Input need not be normalised; a zero vector leaves direction unchanged and sets speed to
        // zero instead.
        float magnitude = (float)Math.Sqrt((dirX * dirX) + (dirZ * dirZ));
        if (magnitude > 0.0f)
        {
            dirX /= magnitude;
            dirZ /= magnitude;

            m_directionX = dirX;
            m_directionZ = dirZ;

            if (m_modelController != null)
            {
                // Atan2(x, z) gives the yaw in degrees measured from +Z, as the model controller
                // expects.
                float angle = (float)(Math.Atan2(dirX, dirZ) * 180.0f / Math.PI);
                m_modelController.setAngle(angle);
            }

            // Reports a change only when either component moved by more than 0.001, filtering
            // float noise.
            return (Math.Abs(beforeX - m_directionX) > 0.001f || Math.Abs(beforeY - m_directionZ) > 0.001f);
        }
        else
        {
            return SetMovementSpeed(0);
        }
    }

    /// <summary>
    /// Set our direction based on an angle.
    /// </summary>
    /// <param name="angle"></param>
    internal override bool SetDirection(float angle)
    {
        float beforeX = m_directionX;
        float beforeY = m_directionZ;

        m_directionX = (float)-Math.Sin(Mathf.Deg2Rad * angle);
        m_directionZ = (float)Math.Cos(Mathf.Deg2Rad * angle);

        // This result replaces the sine/cosine values computed just above.
        Vector3 direction = CUtilities.GetDirectionFromYAngle(angle);

        m_directionX = direction.x;
        m_directionZ = direction.z;

        float magnitude = (float)Math.Sqrt((m_directionX * m_directionX) + (m_directionZ * m_directionZ));
        if (magnitude > 0.0f)
        {
            m_directionX = m_directionX / magnitude;
            m_directionZ = m_directionZ / magnitude;
        }
        else
        {
            m_directionX = beforeX;
            m_directionZ = beforeY;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Set our movement speed in percentage terms.
    /// </summary>
    /// <param name="percentageSpeed">100f equals max speed.</param>
    private bool SetMovementSpeed(float percentageSpeed)
    {
        float previousSpeed = m_currentSpeed;

        // Out-of-range input is clamped for the speed calculation, but m_percentageSpeed is stored
        // only when already within 0 to 100.
        if (percentageSpeed > 100.0f)
        {
            percentageSpeed = 100.0f;
        }
        else if (percentageSpeed < 0.0f)
        {
            percentageSpeed = 0.0f;
        }
        else
        {
            m_percentageSpeed = percentageSpeed;
        }        

        if (CharacterData != null && CharacterData.CharacterDetails != null)
        {
            m_maxSpeed = CharacterData.CharacterDetails.GetMaxSpeed();
        }

        // Percentage becomes a fraction of max speed, e.g. 50 with max 6 gives 3.
        m_currentSpeed = m_maxSpeed * percentageSpeed * 0.01f;

        if (m_isAnimating == true)
        {
            m_currentSpeed = 0.0f;
        }

        return !(previousSpeed == m_currentSpeed);        
    }

    /// <summary>
    /// Handles head to next point
    /// </summary>
    /// <param name="timeSinceLastMove"></param>
    public void HeadToNextPoint(CGame theGame, float timeSinceLastMove)
    {
        Vector3 pointDifference = m_desiredDestination - m_position;

        // find our current distance
        float distance = C3DMath.Magnitude2D(pointDifference);

        // Calculate speed to complete current path segment in the time left
        float totalDistThroughThisSegment = distance;
        float timeLeft = (float)(m_desiredETA - ServerTime);

        // An ETA equal to now would divide by zero; treating it as late sends it through the snap
        // branch below.
        if (timeLeft == 0f) // Infinite velocity. Snap now!
        {
            timeLeft = -1f;
        }

        // Distance divided by time left; e.g. 4 units with 2 ms left gives 2 units per ms.
        float desiredSpeed = totalDistThroughThisSegment / timeLeft;

        if (desiredSpeed > 10.0f)
        {
            m_currentSpeed = 10.0f;
        }

        if (desiredSpeed > 0.0f)
        {
            m_currentSpeed = desiredSpeed;
        }
        // Might get a negative desiredSpeed if we're late; we want to snap if we're close.
        else if (timeLeft < 0.0f && distance < 10.0f)
        {
            m_currentSpeed = 10.0f;
        }
        else
        {
            m_currentSpeed = 0.0f;
        }

        float perMilliSecondMoveDistance = m_currentSpeed * timeSinceLastMove;

        // Arrived at the destination!
        if (distance < perMilliSecondMoveDistance || perMilliSecondMoveDistance <= 0.0f)
        {
            if (m_modelController != null)
            {
                m_position = m_modelController.setPos(m_desiredDestination, m_modelController.m_yAngle);
            }
            else
            {                
                m_position.x = m_desiredDestination.x;
                m_position.z = m_desiredDestination.z;
            }

            m_currentSpeed = 0.0f;
        }
        else // Not there yet! Keep pushing towards the goal!
        {            
            m_directionX = pointDifference.x / distance;
            m_directionZ = pointDifference.z / distance;
        }
    }

    /// <summary>
    /// Get our charcater type.
    /// </summary>
    /// <returns></returns>
    public override CCharacter.CHARACTER_TYPE GetCharacterType()
    {
        return CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB;
    }

    /// <summary>
    /// Set the aggro range for the NPC.
    /// </summary>
    /// <param name="newVal"></param>
    public void SetAggroRange(float newVal)
    {
        m_aggroRange = newVal;
    }

    /// <summary>
    /// Set the death report for the NPC.
    /// </summary>
    /// <param name="newVal"></param>
    public void SetDeathReport(CDeathReport theReport)
    {
        m_deathReport = theReport;
    }

    /// <summary>
    /// Get how much I like this other character.
    /// </summary>
    /// <param name="otherCharacter">The character to check.</param>
    /// <returns>The opinion we have of the character.</returns>
    public override int GetOpinionOf(CCharacter otherCharacter)
    {
        // Only player characters (this device's player and the others) use the actor's opinion;
        // everything else, or an NPC with no actor, gets 100.
        if ((otherCharacter.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER || otherCharacter.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER) && m_theActor != null)
        {
            return m_theActor.GetOpinion();
        }
        return 100;
    }

    /// <summary>
    /// Get the lock status.
    /// </summary>
    /// <returns></returns>
    internal int GetLockStatus()
    {
        return (m_lockedStatus);
    }

    /// <summary>
    /// Set the lock status.
    /// </summary>
    /// <param name="newVal"></param>
    internal void SetLockStatus(int newVal)
    {
        // Floaty info is refreshed only on a real change, so redundant calls cost nothing.
        if (newVal != m_lockedStatus)
        {
            m_refreshFloatyInfo = true;
            m_lockedStatus = newVal;
        }
    }       
}
