using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial images on one page (the HUD), with the movements they can make.
/// </summary>
class TutorialImageHolder
{
    private GameObject m_parent;
    private TutorialUIMovementManager m_movementManager;
    private List<TutorialImage> m_images = new List<TutorialImage>();

    internal TutorialImageHolder( GameObject parent )
    {
        m_parent = parent;
        m_movementManager = new TutorialUIMovementManager();
    }

    internal TutorialUIMovementManager MovementManager
    {
        get { return m_movementManager; }
    }

    /// <summary>
    /// An image at its position on the page that fades in over the given seconds.
    /// </summary>
    internal void AddImage( string filename, float widthPixels, float heightPixels, TutorialPositionInfo position, CController controller, int fadeInSeconds )
    {
        m_images.Add( new TutorialImage( m_parent, filename, widthPixels, heightPixels, position, null, null, fadeInSeconds ) );
    }

    /// <summary>
    /// An image placed at its position's offset from the target widget, moving as described.
    /// </summary>
    internal void AddImage( string filename, float widthPixels, float heightPixels, TutorialPositionInfo position, CController controller, GameObject target, TutorialUIMovement movement )
    {
        m_images.Add( new TutorialImage( m_parent, filename, widthPixels, heightPixels, position, target, movement, 0.0f ) );
    }

    internal void RemoveImage( string filename, TutorialPositionInfo position, CController controller )
    {
        for ( int i = m_images.Count - 1; i >= 0; i-- )
        {
            if ( m_images[i].Matches( filename, position ) )
            {
                m_images[i].Destroy();
                m_images.RemoveAt( i );
            }
        }
    }

    internal void Update( double currentTime, CController controller )
    {
        for ( int i = 0; i < m_images.Count; i++ )
        {
            m_images[i].Update( currentTime );
        }
    }
}
