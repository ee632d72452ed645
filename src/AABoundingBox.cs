using UnityEngine;

/// <summary>
/// An axis-aligned bounding box put on an object in the scene; Wipe looks it up on its own
/// object. The box is the centre and size set on the component.
/// </summary>
public class AABoundingBox : MonoBehaviour
{
	public Vector3 m_centre;
	public Vector3 m_size = new Vector3(1.0f, 1.0f, 1.0f);
}
