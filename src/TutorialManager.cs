using System.Collections.Generic;

/// <summary>
/// The tutorials of the game, read once from the table tutorial_stages of text.db (tutorial_id,
/// tutorial_stage_id, base_condition_id, can_start, can_skip_to). A tutorial is made afresh for the
/// player each time one starts.
/// </summary>
class TutorialManager
{
    /// <summary>
    /// The stage rows in stage order: tutorial ID, stage ID, base condition ID, can start (0/1)
    /// and can skip to (0/1).
    /// </summary>
    private List<int[]> m_stageRows = new List<int[]>();

    internal TutorialManager()
    {
        SQLiteDB db = new SQLiteDB();
        db.Open( CUtilities.getStreamingPath() + "text.db" );
        SQLiteQuery query = new SQLiteQuery( db, "select * from tutorial_stages order by tutorial_id, tutorial_stage_id" );
        while ( query.Step() )
        {
            int[] row = new int[5];
            row[0] = query.GetInteger( "tutorial_id" );
            row[1] = query.GetInteger( "tutorial_stage_id" );
            row[2] = query.GetInteger( "base_condition_id" );
            row[3] = query.GetInteger( "can_start" );
            row[4] = query.GetInteger( "can_skip_to" );
            m_stageRows.Add( row );
        }
        query.Release();
        db.Close();
    }

    /// <summary>
    /// A new tutorial with its stages, or null for a tutorial that has no stages.
    /// </summary>
    internal Tutorial CreateTutorial( int tutorialID )
    {
        List<TutorialStage> stages = new List<TutorialStage>();
        for ( int i = 0; i < m_stageRows.Count; i++ )
        {
            int[] row = m_stageRows[i];
            if ( row[0] == tutorialID )
            {
                stages.Add( new TutorialStage( row[0], row[2], row[1], row[3] == 1, row[4] == 1 ) );
            }
        }
        if ( stages.Count == 0 )
        {
            CUtilities.logDebug( "no stages for tutorial " + tutorialID );
            return null;
        }
        return new Tutorial( tutorialID, stages );
    }
}
