/*
 * Holds the server's last reported position and direction, with the server time of that update.
 */
using UnityEngine;

class MovementProjectionData
{
	public double m_serverTimeAtLastUpdate;
	public Vector3 m_serverPosition;
	public Vector2 m_serverDirection;
}
