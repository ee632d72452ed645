using UnityEngine;

/// <summary>
/// Marks an object of the scene as having an axis-aligned bounding box; Wipe looks it up on its
/// own object, and nothing reads more from it.
/// </summary>
public class AABoundingBox : MonoBehaviour
{
}
