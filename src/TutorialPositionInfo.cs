using UnityEngine;

/// <summary>
/// Where a tutorial image goes: the page (a CGame.GameScreen number) and the position on it, in
/// pixels from the centre of the page's HUD.
/// </summary>
class TutorialPositionInfo
{
    private int m_id;
    private int m_pageID;
    private Vector2 m_position;

    internal TutorialPositionInfo( int id, int pageID, Vector2 position )
    {
        m_id = id;
        m_pageID = pageID;
        m_position = position;
    }

    internal int ID
    {
        get { return m_id; }
    }

    internal int PageID
    {
        get { return m_pageID; }
    }

    internal Vector2 Position
    {
        get { return m_position; }
    }
}
