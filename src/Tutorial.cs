using System.Collections.Generic;

/// <summary>
/// A tutorial the player is going through: its stages in order and the stage it is at. The stages
/// that may come next are tested when something has changed; the furthest one whose conditions
/// pass becomes the current stage, undoing the actions of the stage before and taking its own.
/// </summary>
class Tutorial
{
    private int m_tutorialID;
    private List<TutorialStage> m_stages;
    private int m_currentStage = -1;

    /// <summary>
    /// Results of the last test of the stages that may come next, for the events to re-check.
    /// </summary>
    private List<TutorialStageContainer> m_results = new List<TutorialStageContainer>();
    private bool m_recheckRequired = true;
    private bool m_tutorialComplete = false;
    private bool m_freeStageActive = false;

    internal Tutorial( int tutorialID, List<TutorialStage> stages )
    {
        m_tutorialID = tutorialID;
        m_stages = stages;
    }

    internal int TutorialID
    {
        get { return m_tutorialID; }
    }

    internal bool TutorialComplete
    {
        get { return m_tutorialComplete; }
        set { m_tutorialComplete = value; }
    }

    /// <summary>
    /// While a free stage is active, any later stage may follow, not only the next one and those
    /// that can be skipped to.
    /// </summary>
    internal void SetFreeStageActive( bool active, CController controller )
    {
        m_freeStageActive = active;
        m_recheckRequired = true;
    }

    /// <summary>
    /// Reads the conditions and actions of every stage from the database.
    /// </summary>
    internal void Start( CController controller )
    {
        for ( int i = 0; i < m_stages.Count; i++ )
        {
            m_stages[i].ReadAllConditionsFromDatabase();
            m_stages[i].ReadAllActionsFromDatabase();
        }
        m_recheckRequired = true;
    }

    /// <summary>
    /// Undoes the actions of the current stage (its images, locks) as the tutorial ends.
    /// </summary>
    internal void Stop( CController controller )
    {
        if ( m_currentStage >= 0 )
        {
            m_stages[m_currentStage].UndoActions( controller );
            m_currentStage = -1;
        }
        m_results.Clear();
    }

    internal void RecheckRequired()
    {
        m_recheckRequired = true;
    }

    internal void Update( CController controller )
    {
        bool changed = m_recheckRequired;
        for ( int i = 0; i < m_results.Count && !changed; i++ )
        {
            changed = m_results[i].TimeUpdated( controller );
        }
        if ( changed )
        {
            Evaluate( controller );
        }
    }

    internal void DidMove( CController controller )
    {
        for ( int i = 0; i < m_results.Count; i++ )
        {
            if ( m_results[i].PositionUpdated( controller ) )
            {
                m_recheckRequired = true;
                return;
            }
        }
    }

    internal void CharacterDied( CController controller )
    {
        for ( int i = 0; i < m_results.Count; i++ )
        {
            if ( m_results[i].CharacterDied( controller ) )
            {
                m_recheckRequired = true;
                return;
            }
        }
    }

    internal void CharacterSelectionChange( CController controller )
    {
        for ( int i = 0; i < m_results.Count; i++ )
        {
            if ( m_results[i].CharacterSelectionChanged( controller ) )
            {
                m_recheckRequired = true;
                return;
            }
        }
    }

    internal void CameraChange( CController controller )
    {
        for ( int i = 0; i < m_results.Count; i++ )
        {
            if ( m_results[i].CharacterCameraChanged( controller ) )
            {
                m_recheckRequired = true;
                return;
            }
        }
    }

    /// <summary>
    /// A stage may come next when it is not done and: at the start, it can start; later, it is the
    /// next one, or it lies ahead and can be skipped to (or a free stage is active).
    /// </summary>
    private bool IsCandidate( int stageIndex )
    {
        TutorialStage stage = m_stages[stageIndex];
        if ( stageIndex == m_currentStage || stage.Complete )
        {
            return false;
        }
        if ( m_currentStage < 0 )
        {
            return stage.CanStart;
        }
        if ( stageIndex == m_currentStage + 1 )
        {
            return true;
        }
        return stageIndex > m_currentStage && ( stage.CanSkipTo || m_freeStageActive );
    }

    private static bool Passes( TutorialStageCondition.PassType passType )
    {
        return passType == TutorialStageCondition.PassType.CompletePass ||
               passType == TutorialStageCondition.PassType.PassesCondition ||
               passType == TutorialStageCondition.PassType.CurrentPass;
    }

    private void Evaluate( CController controller )
    {
        m_recheckRequired = false;
        m_results.Clear();
        if ( m_tutorialComplete )
        {
            return;
        }
        for ( int i = m_stages.Count - 1; i >= 0; i-- )
        {
            if ( !IsCandidate( i ) )
            {
                continue;
            }
            TutorialStageContainer result = m_stages[i].TestConditions( controller );
            if ( Passes( result.PassLevel ) )
            {
                ChangeStage( i, controller );
                // The stages after the new one are tested on the next update.
                m_results.Clear();
                m_recheckRequired = true;
                return;
            }
            m_results.Add( result );
        }
    }

    private void ChangeStage( int stageIndex, CController controller )
    {
        if ( m_currentStage >= 0 )
        {
            TutorialStage previous = m_stages[m_currentStage];
            previous.UndoActions( controller );
            previous.Complete = true;
        }
        m_currentStage = stageIndex;
        CUtilities.logDebug( "Tutorial " + m_tutorialID + " stage " + m_stages[stageIndex].StageID );
        m_stages[stageIndex].TakeAction( controller, this );
    }
}
