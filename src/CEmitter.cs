/*
 * Wraps one spawned particle GameObject together with its position, orientation and visibility
 * flags. The object is switched on or off only through TempInvisible, which activates it only when
 * it is visible and not temporarily hidden.
 */
using System.Xml.Serialization;
using UnityEngine;

public class CEmitter
{
    internal UnityEngine.Vector3 m_pos;
    internal Quaternion m_orientation;
    internal bool m_visible;
    internal bool m_tempInvisible;
	internal bool m_orientated;
	internal float m_yangle;

	internal CEmitter()
	{
		m_pos = new Vector3(0,0,0);
		m_orientation = Quaternion.identity;
		m_visible = true;
		m_orientated = false;
		m_tempInvisible = false;
		m_yangle = 0.0f;
	}

    internal bool TempInvisible
    {
		get { return m_tempInvisible; }
		set {
			m_tempInvisible = value;
			// Needs EmitterObject set first. If m_visible is false, the object stays inactive
			// whatever value is assigned.
			m_EmitterObject.SetActive(!m_tempInvisible && m_visible);
		}
	}

	internal static bool DebugEmitters = false;

	private GameObject m_EmitterObject;
	internal GameObject EmitterObject {
		get { return m_EmitterObject; }
		set { m_EmitterObject = value; }
	}

    private void setAirSpeed()
    {
    }

    private void setAirVector()
    {
    }

	internal void setTintColor(Color m_col1)
	{
        // Changes the start colour of the root ParticleSystem only, not of any child systems.
        ParticleSystem aEmitter = m_EmitterObject.GetComponent<ParticleSystem>(); 

        aEmitter.startColor = m_col1;
	}
}
