/*
 * Evaluates one tutorial-stage test against quest, zone, player, target, recent-event or screen
 * state and grades it as one of six PassType values. PassesConditions reads the float parameters
 * by position for each condition type and picks a raw result. It flips that result with
 * InvertPassType when the condition is inverted, and can record Current results in a
 * TutorialStageContainer. Most types return FailsCondition early, before inversion, when they have
 * too few parameters. Text-keyed tests read ConditionString, which is set after construction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

class TutorialStageCondition
{
    internal enum ConditionType
    {
        None = 0,
        And     = 1,
        Or      = 2,
        InZone              = 3,
        QuestAvailable      = 4,
        OnQuestStage        = 5,
        QuestComplete       = 6,
        LevelGreaterThan    = 7,
        InRangeOfPosition   = 11,
        TargetSelected      = 12,
        CharacterIsDead     = 16,
        StageComplete       = 30,
        PlayerIsAttackingTarget = 31,
        HasCastSkill     = 32,
        TimeSinceEvent = 33,
        CamDragYOver = 34,
        CamDragXOver = 35,
        OnPage = 36,
        InConversation = 37
    };

    private enum AccountConditionsOptions
    {
        // let even = 0.  Bad if blank or zero defaults to even!
        Even            = 1,
        GreaterThan     = 2
    };

    /// <summary>
    /// Selected by TargetSelected's parameter 2. None accepts any target. SpawnID and MobTemplateID
    /// compare parameter 3 with the target mob's server ID or template number.
    /// </summary>
    internal enum CharacterCheckType
    {
        None = 0,
        SpawnID = 1,
        MobTemplateID = 2
    };

    /// <summary>
    /// Three pairs that InvertPassType swaps: CompletePass/CompleteFail,
    /// PassesCondition/FailsCondition and CurrentPass/CurrentFail. Only the Current pair is
    /// recorded in the result container.
    /// </summary>
    internal enum PassType
    {
        CompletePass,
        PassesCondition,
        CurrentPass,
        CurrentFail,
        FailsCondition,
        CompleteFail
    };

    protected bool m_inverted = false;
    protected DateTime m_paramDate = new DateTime();
    protected ConditionType m_conditionType = ConditionType.None;
    protected List<float> m_parameters;
    protected int m_conditionID = -1;

    /// <summary>
    /// The name of the Generic event that TimeSinceEvent looks up. It must match the m_message
    /// given to a RegisterCharacterEvent action.
    /// </summary>
    protected string m_conditionString = "";
    
    internal TutorialStageCondition( int conditionID, ConditionType conditionType, bool inverted, List<float> parameters )
    {
        m_conditionType = conditionType;
        m_inverted = inverted;
        m_parameters = parameters;
        m_conditionID = conditionID;
    }

    internal bool Inverted{ get { return m_inverted; } }
    internal ConditionType Type{ get { return m_conditionType; } }
    internal List<float> Parameters{ get { return m_parameters; } }
    internal int ConditionID{ get { return m_conditionID; } }
    internal DateTime ParamDate
    {
        get
        {
            return m_paramDate;
        }
        set
        {
            m_paramDate = value;
        }
    }
    internal string ConditionString
    {
        get
        {
            return m_conditionString;
        }
        set
        {
            m_conditionString = value;
        }
    }
    
    /// <summary>
    /// The result starts as FailsCondition, and each case raises it only when its test holds. In
    /// the default case and in the early returns for short parameter lists, inversion and recording
    /// are skipped. addToResults controls whether a Current result is added to resultContainer.
    /// </summary>
    internal virtual PassType PassesConditions( CController controller, TutorialStageContainer resultContainer, bool addToResults )
    {
        PassType result = PassType.FailsCondition;
        CGame game = controller.m_game;

        CPlayableCharacter player = null;
        if (controller.m_game != null)
        {
            player = controller.m_game.GetPlayer();
        }

        switch( m_conditionType )
        {
            // Parameter [0] is a quest ID. The result is PassesCondition while the quest is
            // available, and otherwise stays FailsCondition.
            case ConditionType.QuestAvailable:
                if ( m_parameters.Count > 0 )
                {
                    int questID = (int)m_parameters[0];
                    if ( game.m_quests.IsAvailable( questID ) )
                    {
                        result = PassType.PassesCondition;
                    }
                }
                else
                {
                    return result;
                }
            break;

            // A completed quest yields CompletePass rather than PassesCondition.
            case ConditionType.QuestComplete:
                if ( m_parameters.Count > 0 )
                {
                    int questID = (int)m_parameters[0];
                    if ( game.m_quests.IsCompleted( questID ) )
                    {
                        result = PassType.CompletePass;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.OnQuestStage:
                // Needs [0] quest ID and [1] stage ID. It passes when that stage is available.
                if ( m_parameters.Count > 1 )
                {
                    int questID = (int)m_parameters[0];
                    int questStageID = (int)m_parameters[1];

                    if ( game.m_quests.IsStageAvailable( questID, questStageID ) )
                    {
                        result = PassType.PassesCondition;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.LevelGreaterThan:
                if ( m_parameters.Count > 0 )
                {
                    int levelCheck = (int)m_parameters[0];
                    // Strictly greater than: with a limit of 5, level 5 fails and level 6 gives
                    // CompletePass.
                    if ( player.GetLevel() > levelCheck )
                    {
                        result = PassType.CompletePass;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.InZone:
                if ( m_parameters.Count > 0 )
                {
                    int zoneCheck = (int)m_parameters[0];
                    // Compares the game's current zone number with parameter [0].
                    if ( game.m_zone == zoneCheck )
                    {
                        result = PassType.PassesCondition;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.InRangeOfPosition:
                // Params : range, x, y, z
                if ( m_parameters.Count > 3 )
                {
                    float range = m_parameters[0];
                    float x = m_parameters[1];
                    float y = m_parameters[2];
                    float z = m_parameters[3];

                    Vector3 checkPos = new Vector3(x,y,z);

                    // Compares squared values so no square root is needed, and the result is
                    // strict. Range 5 gives 25, so a squared distance of 16 is a CurrentPass and
                    // 25 is a CurrentFail.
                    float rangeSquared = range * range;
                    double playerDistSquared = C3DMath.Magnitude2DSquared(player.GetPos() - checkPos);

                    if ( rangeSquared > playerDistSquared )
                    {
                        result = PassType.CurrentPass;
                    }
                    else
                    {
                        result = PassType.CurrentFail;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.CharacterIsDead:

                // Either way the result is a Current one, so it is recorded when addToResults is
                // set.
                if ( player.GetBehaviourState() == CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD )
                {
                    result = PassType.CurrentPass;
                }
                else
                {
                    result = PassType.CurrentFail;
                }
            break;

            case ConditionType.TargetSelected:
                // Needs [0] character type, [1] cast-target code and [2] ID check type, and [3] is
                // an optional ID that defaults to -1. All three tests must hold, and having no
                // target is a CurrentFail.
                if ( m_parameters.Count > 2 )
                {
                    CCharacter currentTarget = player.GetCharacterTarget();
                    if ( currentTarget != null )
                    {
                        CCharacter.CHARACTER_TYPE charCheckType = (CCharacter.CHARACTER_TYPE)(int)m_parameters[0];
                        CSkillTemplate.SKILL_TARGET castTargetType = (CSkillTemplate.SKILL_TARGET)(int)m_parameters[1];
                        CharacterCheckType idCheckType = (CharacterCheckType)(int)m_parameters[2];

                        int targetID = -1;
                        if ( m_parameters.Count > 3 )
                        {
                            targetID = (int)m_parameters[3];
                        }
                        bool idCheck = TargetPassesIDCheck( currentTarget, idCheckType, targetID );

                        if ( currentTarget != null && currentTarget.GetCharacterType() == charCheckType && 
                            CSkillTemplate.CheckTargetConnection( player, currentTarget, castTargetType ) && idCheck )
                        {
                            result = PassType.CurrentPass;
                        }
                        else
                        {
                            result = PassType.CurrentFail;
                        }
                    }
                    else
                    {
                        result = PassType.CurrentFail;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.PlayerIsAttackingTarget:
                // Passes only when a target is selected and it is the same object as the attack
                // target, so two nulls do not count.
                if ( player.GetCharacterTarget() == player.GetAttackTarget() && player.GetCharacterTarget() != null )
                {
                    result = PassType.CurrentPass;
                }
                else
                {
                    result = PassType.CurrentFail;
                }
                
            break;

            // Parameter [0] is a skill ID looked up among the player's recent skill-used events.
            // With no parameters the result stays FailsCondition.
            case ConditionType.HasCastSkill:
                if ( m_parameters.Count > 0 )
                {
                    int skillID = (int)m_parameters[0];
                    
                    CharacterEvent skillUsedEv = CharacterEvent.GetSkillUsed(player.RecentEvents, skillID);
                    if ( skillUsedEv != null )
                    {
                        result = PassType.CurrentPass;
                    }
                    else
                    {
                        result = PassType.CurrentFail;
                    }
                }
            break;

            case ConditionType.TimeSinceEvent:
                
                // Parameter [0] is in seconds. If the event was actioned at network time 10.0 and
                // the limit is 3, then at 13.5 the difference is 3.5 and the result is
                // PassesCondition. A missing event is a CurrentFail.
                if ( m_parameters.Count > 0 )
                {
                    CharacterEvent checkEvent = CharacterEvent.GetGenericEvent(player.RecentEvents, m_conditionString);
                    result = PassType.CurrentFail;

                    if ( checkEvent != null )
                    {
                        double diffTime = Lidgren.Network.NetTime.Now - checkEvent.ActionedNetTime;
                        
                        if ( diffTime > m_parameters[0] )
                        {
                            result = PassType.PassesCondition;
                        }
                    }
                    
                }
            break;

            case ConditionType.CamDragYOver:
                // Uses index 1 of the first CameraMovement event's parameters; CamDragXOver uses
                // index 0. With no event the value is 0, so a threshold of 0 or more fails.
                // Otherwise the drag must be strictly greater than the threshold.
                if ( m_parameters.Count > 0 )
                {
                    float val = m_parameters[0];
                    CharacterEvent camMoveEV = CharacterEvent.GetFirstEventOfType( player.RecentEvents, CharacterEvent.EventType.CameraMovement );
                    float checkVal = 0.0f;
                    if ( camMoveEV != null )
                    {
                        checkVal = camMoveEV.Parameters[1];
                    }

                    if ( val < checkVal )
                    {
                        result = PassType.CurrentPass;
                    }
                    else
                    {
                        result = PassType.CurrentFail;
                    }
                }
                else
                {
                    return result;
                }

            break;

            case ConditionType.CamDragXOver:
                if ( m_parameters.Count > 0 )
                {
                    float val = m_parameters[0];
                    CharacterEvent camMoveEV = CharacterEvent.GetFirstEventOfType(player.RecentEvents, CharacterEvent.EventType.CameraMovement);
                    float checkVal = 0.0f;
                    if ( camMoveEV != null )
                    {
                        checkVal = camMoveEV.Parameters[0];
                    }

                    if ( val < checkVal )
                    {
                        result = PassType.CurrentPass;
                    }
                    else
                    {
                        result = PassType.CurrentFail;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.OnPage:
                // Parameter [0] is a screen code that must equal the active screen.
                if ( m_parameters.Count > 0 )
                {
                    CGame.GameScreen screenCheck = (CGame.GameScreen)(int)m_parameters[0];

                    if ( screenCheck == controller.m_game.m_activeScreen )
                    {
                        result = PassType.PassesCondition;
                    }
                }
                else
                {
                    return result;
                }
            break;

            case ConditionType.InConversation:

                if ( controller.m_game.m_convoScreen != null ) // NOTE: Only checking if convo screen window is on
                {
                    if ( controller.m_game.m_convoScreen.bShowWindow == true )
                    {
                        result = PassType.PassesCondition;
                    }
                }
            break;

            default:
                // None, And, Or and StageComplete have no case here. They return FailsCondition
                // without inversion or recording.
                return result;
        }

        if ( m_inverted )
        {
            result = InvertPassType(result);
        }

        if ( addToResults )
        {
            // Each recorded result goes in as a one-element list, with true marking a pass and
            // false a fail.
            if ( result == PassType.CurrentPass )
            {
                List<TutorialStageCondition> passCondition = new List<TutorialStageCondition>();
                passCondition.Add(this);
                resultContainer.AddConditions( passCondition, true );
            }
            else if ( result == PassType.CurrentFail )
            {
                List<TutorialStageCondition> failCondition = new List<TutorialStageCondition>();
                failCondition.Add(this);
                resultContainer.AddConditions( failCondition, false );
            }
        }

        return result;
    }

    /// <summary>
    /// SpawnID and MobTemplateID succeed only for mob targets, so other character types fail those
    /// checks. None always succeeds, and an unlisted check type fails.
    /// </summary>
    private bool TargetPassesIDCheck( CCharacter currentTarget, CharacterCheckType checkType, int targetID )
    {
        bool result = false;

        switch ( checkType )
        {
            case CharacterCheckType.None:
                result = true;
            break;

            case CharacterCheckType.SpawnID:
                if ( currentTarget.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB )
                {
                    CNonPlayerCharacter targetMob = (CNonPlayerCharacter)currentTarget;

                    if ( targetMob != null && targetMob.m_basicNPC.m_serverID == targetID )
                    {
                        result = true;
                    }
                }
            break;

            case CharacterCheckType.MobTemplateID:
                if ( currentTarget.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB )
                {
                    CNonPlayerCharacter targetMob = (CNonPlayerCharacter)currentTarget;

                    if ( targetMob != null && targetMob.m_basicNPC.m_templateNumber == targetID )
                    {
                        result = true;
                    }
                }
            break;
        }

        return result;
    }

    /// <summary>
    /// Swaps each pass type with its opposite at the same level. Any value outside the six maps to
    /// FailsCondition.
    /// </summary>
    internal PassType InvertPassType( PassType passType )
    {
        PassType result = PassType.FailsCondition;
        switch ( passType )
        {
            case PassType.CompleteFail:
                result = PassType.CompletePass;
            break;

            case PassType.CurrentFail:
                result = PassType.CurrentPass;
            break;

            case PassType.CurrentPass:
                result = PassType.CurrentFail;
            break;

            case PassType.FailsCondition:
                result = PassType.PassesCondition;
            break;

            case PassType.PassesCondition:
                result = PassType.FailsCondition;
            break;

            case PassType.CompletePass:
                result = PassType.CompleteFail;
            break;

            default:
                result = PassType.FailsCondition;
            break;
        }

        return result;
    }
}
