// Stands in for the engine-community SplineController script: moves its object (the menu camera) along a spline through
// the child points of a spline object for Duration seconds, then calls CallbackFunc.
using System.Collections.Generic;
using UnityEngine;

public class SplineController : MonoBehaviour
{
	public delegate void OnEndCallback();

	/// <summary>Seconds that one follow of a spline takes.</summary>
	public float Duration = 10f;

	/// <summary>Called once when the object reaches the spline's last point.</summary>
	public OnEndCallback CallbackFunc;

	private readonly List<Vector3> m_positions = new List<Vector3>();
	private readonly List<Quaternion> m_rotations = new List<Quaternion>();
	private float m_elapsed;
	private bool m_following;

	/// <summary>
	/// Starts following the spline whose points are the children of the object, in the order of
	/// their names, from the first point; positions and rotations are local ones.
	/// </summary>
	public void FollowNewSpline(GameObject spline)
	{
		List<Transform> points = new List<Transform>(spline.GetComponentsInChildren<Transform>());
		points.Remove(spline.transform);
		points.Sort((a, b) => a.name.CompareTo(b.name));
		m_positions.Clear();
		m_rotations.Clear();
		foreach (Transform point in points) {
			m_positions.Add(point.localPosition);
			m_rotations.Add(point.localRotation);
		}
		m_elapsed = 0f;
		m_following = m_positions.Count > 0;
		if (m_following) {
			Place(0f);
		}
	}

	void Update()
	{
		if (!m_following) {
			return;
		}
		m_elapsed += Time.deltaTime;
		float t = Duration > 0f ? m_elapsed / Duration : 1f;
		if (t >= 1f) {
			Place(1f);
			m_following = false;
			if (CallbackFunc != null) {
				CallbackFunc();
			}
			return;
		}
		Place(t);
	}

	// t from 0 (first point) to 1 (last point): Catmull-Rom through the positions, rotations slerped per segment
	private void Place(float t)
	{
		int count = m_positions.Count;
		if (count == 1) {
			transform.localPosition = m_positions[0];
			transform.localRotation = m_rotations[0];
			return;
		}
		float scaled = t * (count - 1);
		int segment = Mathf.Min((int)scaled, count - 2);
		float u = scaled - segment;
		Vector3 p0 = m_positions[Mathf.Max(segment - 1, 0)];
		Vector3 p1 = m_positions[segment];
		Vector3 p2 = m_positions[segment + 1];
		Vector3 p3 = m_positions[Mathf.Min(segment + 2, count - 1)];
		float u2 = u * u;
		float u3 = u2 * u;
		transform.localPosition = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		transform.localRotation = Quaternion.Slerp(m_rotations[segment], m_rotations[segment + 1], u);
	}
}
