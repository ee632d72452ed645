/*
 * Keeps the player's running tutorials in a list, at most one per tutorial ID, and passes recheck
 * requests, updates and events (death, movement, selection, camera) on to each of them.
 * AddTutorial has the master manager build a tutorial, starts it and then stores it.
 * RemoveTutorial and Update stop a tutorial before dropping it, so the actions of its current
 * stage are undone.
 */
using System.Collections.Generic;

/// <summary>
/// The tutorials the player is going through, started and ended by the server; passes on the
/// player's updates and events to them and drops those that are complete.
/// </summary>
class PlayerTutorialManager
{
    private List<Tutorial> m_tutorials = new List<Tutorial>();

    internal void AddTutorial( TutorialManager masterManager, int tutorialID, CController controller )
    {
        // An ID that is already running is ignored, so a repeated start neither adds a second copy
        // nor restarts the tutorial.
        if ( GetTutorialForID( tutorialID ) != null )
        {
            return;
        }
        Tutorial tutorial = masterManager.CreateTutorial( tutorialID );
        // When the master manager gives null, nothing is started or stored.
        if ( tutorial != null )
        {
            tutorial.Start( controller );
            m_tutorials.Add( tutorial );
        }
    }

    internal void RemoveTutorial( int tutorialID, CController controller )
    {
        Tutorial tutorial = GetTutorialForID( tutorialID );
        if ( tutorial != null )
        {
            tutorial.Stop( controller );
            m_tutorials.Remove( tutorial );
        }
    }

    internal Tutorial GetTutorialForID( int tutorialID )
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            if ( m_tutorials[i].TutorialID == tutorialID )
            {
                return m_tutorials[i];
            }
        }
        // Null when no running tutorial has that ID; AddTutorial and RemoveTutorial rely on this.
        return null;
    }

    /// <summary>
    /// Something the conditions may depend on has changed (quests, screens, conversations).
    /// </summary>
    internal void RecheckRequired()
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            m_tutorials[i].RecheckRequired();
        }
    }

    internal void Update( CController controller )
    {
        // Walks backwards so that RemoveAt(i) doesn't shift entries not yet visited; with three
        // tutorials and index 2 complete, removing it still leaves 1 and 0 to visit.
        for ( int i = m_tutorials.Count - 1; i >= 0; i-- )
        {
            Tutorial tutorial = m_tutorials[i];
            if ( tutorial.TutorialComplete )
            {
                // Stopping before removal undoes the actions of the tutorial's current stage.
                tutorial.Stop( controller );
                m_tutorials.RemoveAt( i );
            }
            else
            {
                tutorial.Update( controller );
            }
        }
    }

    internal void CharacterDied( CController controller )
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            m_tutorials[i].CharacterDied( controller );
        }
    }

    internal void DidMove( CController controller )
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            m_tutorials[i].DidMove( controller );
        }
    }

    internal void CharacterSelectionChange( CController controller )
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            m_tutorials[i].CharacterSelectionChange( controller );
        }
    }

    internal void CameraChange( CController controller )
    {
        for ( int i = 0; i < m_tutorials.Count; i++ )
        {
            m_tutorials[i].CameraChange( controller );
        }
    }
}
