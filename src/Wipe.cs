/*
 * Caches the AABoundingBox on the same GameObject when Start runs; duration defaults to 2.
 */
using UnityEngine;

public class Wipe : MonoBehaviour {

    private AABoundingBox m_AABB;

    public Transform Center;

    public float m_Duration = 2.0f;

    public void Start()
    {
        m_AABB = GetComponent<AABoundingBox>();
    }
}
