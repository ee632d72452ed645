// Stand-in for the game engine's MonoBehaviour (the base of scripts), coroutines and WaitForSeconds.
// The messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause) are found by name by reflection, private ones too, and called by EngineLoop.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_live;
		internal bool m_started;

		/// Runs the routine up to its first yield now, then a step each frame (EngineLoop.Step).
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
	}

	public class YieldInstruction
	{
	}

	/// A running coroutine; yielding it waits for it to finish.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_waitingFor;
		internal float m_resumeAt;
		internal int m_startFrame;
		internal bool m_done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}
}
