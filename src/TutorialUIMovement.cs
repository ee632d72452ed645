using UnityEngine;

/// <summary>
/// How a tutorial image moves to draw the eye: back and forth along an offset (in pixels), once
/// each period (in seconds).
/// </summary>
class TutorialUIMovement
{
    private int m_id;
    private Vector2 m_offset;
    private float m_period;

    internal TutorialUIMovement( int id, Vector2 offset, float period )
    {
        m_id = id;
        m_offset = offset;
        m_period = period;
    }

    internal int ID
    {
        get { return m_id; }
    }

    /// <summary>
    /// The offset after the given seconds: from none out to the full offset and back.
    /// </summary>
    internal Vector2 GetOffset( double seconds )
    {
        if ( m_period <= 0.0f )
        {
            return Vector2.zero;
        }
        float phase = (float)( seconds % m_period ) / m_period;
        float amount = 0.5f - 0.5f * Mathf.Cos( phase * 2.0f * Mathf.PI );
        return m_offset * amount;
    }
}
