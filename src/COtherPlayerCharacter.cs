using UnityEngine;

/// <summary>
/// The class associated with a character marked as 'PC' in Vane
/// </summary>
class COtherPlayerCharacter : CCharacter
{
    // Whether we are lagging.
    internal bool m_lagging;

    // What kind of connection this player has.
    internal HW_PC_CONNECTION_TO_PLAYER m_connectionToPlayer;

    // The position we want to head to.
    public Vector3 m_DesiredDestination;      

    public Vector2 m_DesiredOrientation;

    public double m_serverTimeAtLastUpdate;

    public bool m_stopped;

    public double m_timeOfLastUpdate;

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="controller">Our controller.</param>
    internal COtherPlayerCharacter(CController controller):base(controller)
    {
        m_refreshFloatyInfo = true;
    }

    /// <summary>
    /// Get the server time from the network manager.
    /// </summary>
    internal override double ServerTime
    {
        get
        {
            // In addition to the measured 'ping', we want to process events slightly in advance.
            // This allows us to offset lag with an imprecise prediction of when to realize an event 'over the wire.'
            return m_Controller.m_networkManager.getServerTime() + 1.0;
        }
    }

    /// <summary>
    /// Moves this character according to its movement state.
    /// </summary>
    /// <param name="theGame"></param>
    /// <param name="timeSinceLastMove"></param>
    public override void Move(CGame theGame, float timeSinceLastMove)
    {
        // Don't update movement if we seem to be at our destination and we aren't updating our orientation.
         if ( (m_DesiredDestination - m_position).sqrMagnitude > 0f )
        {
            // set our new position
            HeadToNextPoint(timeSinceLastMove);                  
        }
        else 
        {
            m_currentSpeed = 0.0f;
            // Final facing is applied only once stopped and no animation is playing, so moves and
            // attacks keep their own facing.
            if (m_stopped && !m_isAnimating && !m_animatingInterruptible)
            {                
                m_directionX = m_DesiredOrientation.x;
                m_directionZ = m_DesiredOrientation.y;           
            
                SetDirection(m_DesiredOrientation.x, m_DesiredOrientation.y);   
                UpdateDirection();                 		            
            }
        }

        base.Move(theGame, timeSinceLastMove);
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
            // Dead, dying or frozen players skip animation, combat and footsteps, but base.Update
            // has already run.
            return;
        }

        ResetAnimation();        

        if (m_behaviourState == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
        {
            UpdateCombat(theGame);
        }

        checkPlayFootsteps();
    }

    /// <summary>
    /// Get the type of the character.
    /// </summary>
    /// <returns></returns>
    public override CCharacter.CHARACTER_TYPE GetCharacterType()
    {
        return CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER;
    }

    /// <summary>
    /// Handles head to next point
    /// </summary>
    /// <param name="timeSinceLastMove"></param>
    public void HeadToNextPoint(float timeSinceLastMove)
    {
        float distance = 0;
        float desiredSpeed = 0;

        Vector3 pointDifference = m_DesiredDestination - m_position;

        // find our current distance        
        float hDistance = C3DMath.Magnitude2D(pointDifference);
        distance = hDistance;

        // Calculate speed to complete current path segment in the time left
        float timeLeft;

        // If they aren't there yet, we want them to travel at a speed that will
        // get them there when we know they will stop at their destination
        if (m_stopped)
        {
            // When stopped, speed holds at the current rate, at least 1, until arrival.
            if (m_currentSpeed > 1.0f)
            {
                timeLeft = distance / m_currentSpeed;
            }
            else
            {
                timeLeft = distance / 1.0f;
            }
        }
        else
        {            
            // Cancel combat animations for subsequent movements - the character is moving again
            m_animatingInterruptible = false;

            // When moving, they already know where they are supposed to be.
            timeLeft = (float)(m_serverTimeAtLastUpdate - m_Controller.m_networkManager.getServerTime() - timeSinceLastMove);
        }

        if (timeLeft <= 0.0)
        {            
            // Late updates get a tiny time left, making the speed high enough to snap on.
            timeLeft = 0.01f;
        }

        float totalDistThroughThisSegment = distance;
        desiredSpeed = totalDistThroughThisSegment / timeLeft;

        // Speeds below 0.01 count as standing still.
        if (desiredSpeed < 0.01)
        {
            desiredSpeed = 0.0f;
        }

        m_currentSpeed = desiredSpeed;
        
        // how far will we move per millisecond
        float perMilliSecondMoveDistance = m_currentSpeed * timeSinceLastMove;

        if (distance <= perMilliSecondMoveDistance )
        {            
	        // arrived at the destination		        		 
            if (m_modelController != null)
			{
				m_position = m_modelController.setPos(m_DesiredDestination, m_modelController.m_yAngle);
			}
			else
			{
				m_position = m_DesiredDestination;
			}

            m_currentSpeed = 0.0f;
            
            // On arrival the character takes the server-given facing.
            SetDirection(m_DesiredOrientation.x, m_DesiredOrientation.y);            
        }
		else // not there yet! keep pushing towards the goal!
		{					
            SetDirection(pointDifference.x, pointDifference.z);
		}
	}

    /// <summary>
    /// Enable/disable the floaty.
    /// </summary>
    /// <param name="enable">Whether to enable or disable.</param>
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

    public void setDestination(Vector3 destination, Vector2 orientation, bool stopped, double serverTime)
    {

        m_DesiredDestination = destination;
        m_DesiredOrientation = orientation;

        m_stopped = stopped;
        m_serverTimeAtLastUpdate = serverTime;
    }

    /// <summary>
    /// Set whether there is a connection error.
    /// </summary>
    /// <param name="newVal"></param>
    public void SetLagging(bool newVal)
    {
        m_lagging = newVal;
    }

    /// <summary>
    /// Check if there is a connection error.
    /// </summary>
    /// <returns></returns>
    public bool GetLagging()
    {
        return m_lagging;
    }

    /// <summary>
    /// Set what kind of connection this player has.
    /// </summary>
    /// <param name="newVal"></param>
    internal void SetConnectionToPlayer(HW_PC_CONNECTION_TO_PLAYER newVal)
    {
        m_connectionToPlayer = newVal;
    }

    /// <summary>
    /// Return whether to ignore attack distance checks when drawing attack animations/effects for this character
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public override bool IgnoreAttackDistance(CCharacter target)
    {
        bool ignoreDistance = false;

        // Still query a damage of some kind to ensure the player is a valid attack target
        if (GetDamageOfType(ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, target, false) != null)
        {                                       
            ignoreDistance = true;
        }

        return ignoreDistance;
    }
}
