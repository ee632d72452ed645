/*
 * Shows a tutorial texture as a child of the given parent and keeps it placed and faded. The
 * constructor loads the texture from Resources, sizes it and places it at once. Each Update then
 * raises the alpha and adds the movement offset. The spot is the position's point, plus the
 * target's point in the parent's space when there is a target. The holder finds images with
 * Matches and frees them with Destroy.
 */
using UnityEngine;

/// <summary>
/// An image a tutorial shows on a page (a pointing hand, a highlight): a texture at its tutorial
/// position, or at that offset from the widget it points to, fading in and moving as set.
/// </summary>
class TutorialImage
{
    /// <summary>
    /// Every image draws at this one fixed widget depth.
    /// </summary>
    private const int IMAGE_DEPTH = 100;

    private string m_filename;
    private TutorialPositionInfo m_position;
    private GameObject m_parent;
    private GameObject m_target;
    private TutorialUIMovement m_movement;
    private float m_fadeInSeconds;
    /// <summary>
    /// Negative means the image has not been updated yet.
    /// </summary>
    private double m_startTime = -1.0;
    private GameObject m_imageObject;
    private UITexture m_texture;

    internal TutorialImage( GameObject parent, string filename, float width, float height, TutorialPositionInfo position, GameObject target, TutorialUIMovement movement, float fadeInSeconds )
    {
        m_parent = parent;
        m_filename = filename;
        m_position = position;
        m_target = target;
        m_movement = movement;
        m_fadeInSeconds = fadeInSeconds;

        m_imageObject = NGUITools.AddChild( parent );
        m_imageObject.name = "Tutorial_" + filename;
        m_texture = m_imageObject.AddComponent<UITexture>();
        m_texture.mainTexture = (Texture2D)Resources.Load( filename, typeof(Texture2D) );
        m_texture.width = (int)width;
        m_texture.height = (int)height;
        m_texture.depth = IMAGE_DEPTH;
        // With a fade the image starts hidden, otherwise it shows fully at once.
        m_texture.alpha = m_fadeInSeconds > 0.0f ? 0.0f : 1.0f;
        // Places the image before the first Update, with no movement offset.
        SetPosition( Vector2.zero );
    }

    internal bool Matches( string filename, TutorialPositionInfo position )
    {
        if ( m_filename != filename )
        {
            return false;
        }
        // Two null positions match each other, and a null never matches a non-null. Otherwise
        // positions match by ID, not by reference.
        if ( position == null || m_position == null )
        {
            return position == m_position;
        }
        return position.ID == m_position.ID;
    }

    /// <summary>
    /// Times start at the first update after the image was added.
    /// </summary>
    internal void Update( double currentTime )
    {
        if ( m_startTime < 0.0 )
        {
            m_startTime = currentTime;
        }
        double elapsed = currentTime - m_startTime;
        if ( m_fadeInSeconds > 0.0f )
        {
            // Rises linearly, for example a 2 s fade at 0.5 s elapsed gives 0.25. From 2 s on it
            // stays 1.
            m_texture.alpha = Mathf.Min( 1.0f, (float)( elapsed / m_fadeInSeconds ) );
        }
        Vector2 offset = Vector2.zero;
        if ( m_movement != null )
        {
            offset = m_movement.GetOffset( elapsed );
        }
        SetPosition( offset );
    }

    private void SetPosition( Vector2 offset )
    {
        Vector3 position = Vector3.zero;
        if ( m_position != null )
        {
            position = new Vector3( m_position.Position.x, m_position.Position.y, 0.0f );
        }
        if ( m_target != null )
        {
            // Converts the target into the parent's local space, the space the localPosition below
            // is set in.
            Vector3 targetPosition = m_parent.transform.InverseTransformPoint( m_target.transform.position );
            position += new Vector3( targetPosition.x, targetPosition.y, 0.0f );
        }
        m_imageObject.transform.localPosition = new Vector3( position.x + offset.x, position.y + offset.y, 0.0f );
    }

    internal void Destroy()
    {
        Object.Destroy( m_imageObject );
        // Update must not run after this, since SetPosition uses the image object.
        m_imageObject = null;
        m_texture = null;
    }
}
