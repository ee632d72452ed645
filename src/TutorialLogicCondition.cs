using System.Collections.Generic;

/// <summary>
/// An And or Or over other conditions of the stage, whose IDs are its parameters. And gives the
/// worst result of its conditions, Or the best (CompletePass is best, CompleteFail worst).
/// </summary>
class TutorialLogicCondition : TutorialStageCondition
{
    private List<TutorialStageCondition> m_internalConditions = new List<TutorialStageCondition>();

    internal TutorialLogicCondition( int conditionID, ConditionType conditionType, bool inverted, List<float> parameters )
        : base( conditionID, conditionType, inverted, parameters )
    {
    }

    internal List<TutorialStageCondition> InternalConditions
    {
        get { return m_internalConditions; }
    }

    /// <summary>
    /// Every inner condition is tested, so each records itself in the results for the re-checks
    /// that events trigger. With no inner conditions And passes and Or fails.
    /// </summary>
    internal override PassType PassesConditions( CController controller, TutorialStageContainer resultContainer, bool addToResults )
    {
        PassType result = PassType.FailsCondition;
        if ( m_conditionType == ConditionType.And )
        {
            result = PassType.PassesCondition;
            for ( int i = 0; i < m_internalConditions.Count; i++ )
            {
                PassType pass = m_internalConditions[i].PassesConditions( controller, resultContainer, addToResults );
                if ( pass > result )
                {
                    result = pass;
                }
            }
        }
        else if ( m_conditionType == ConditionType.Or )
        {
            for ( int i = 0; i < m_internalConditions.Count; i++ )
            {
                PassType pass = m_internalConditions[i].PassesConditions( controller, resultContainer, addToResults );
                if ( pass < result )
                {
                    result = pass;
                }
            }
        }

        if ( m_inverted )
        {
            result = InvertPassType( result );
        }
        return result;
    }
}
