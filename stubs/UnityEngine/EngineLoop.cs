// Stand-in for the game engine's player loop. The engine is a host that is not rebuilt, so this type
// of the stand-in's own runs it: the start (and the tests) call EngineLoop.Step() once a frame.
// A frame: Time advances; pending Starts; Update; coroutines; LateUpdate; a level load asked for by
// Application.LoadLevel*; the Destroys of the frame; Input's presses of the frame are dropped. Application.Quit sets QuitRequested.
// Between SetPaused(true) and SetPaused(false) (the app in the background) no frame runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_toDestroy = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static double s_lastStep = -1;
		static bool s_paused;

		/// Set by Application.Quit: the start ends its loop.
		public static bool QuitRequested { get; internal set; }

		/// Raised after Application.LoadLevel / LoadLevelAdditive / LoadLevelAsync took effect, with the
		/// level's name; no scene files are written, so the start makes what the level holds here.
		public static event Action<string> LevelLoaded;

		internal static double RealTime { get { return s_clock.Elapsed.TotalSeconds; } }

		/// One frame, with the time passed since the previous Step (at most a third of a second).
		public static void Step()
		{
			double now = RealTime;
			float dt = s_lastStep < 0 ? 1f / 30f : (float)Math.Min(now - s_lastStep, 1.0 / 3.0);
			s_lastStep = now;
			Step(dt);
		}

		/// One frame of the given length in seconds; none while the app is in the background, as the engine's loop stands still there.
		public static void Step(float deltaTime)
		{
			if (s_paused) return;
			Time.Advance(deltaTime);
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_live && !mb.m_started && !mb.m_destroyed)
				{
					mb.m_started = true;
					Call(mb, "Start", null, false);
				}
			}
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_live && mb.m_started && !mb.m_destroyed) Call(mb, "Update", null, false);
			StepCoroutines();
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_live && mb.m_started && !mb.m_destroyed) Call(mb, "LateUpdate", null, false);
			Application.FinishLevelLoad();
			while (s_toDestroy.Count > 0)
			{
				Object[] batch = s_toDestroy.ToArray();
				s_toDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			Input.EndFrame();
		}

		/// OnApplicationPause(paused) to every live script, as when the app goes to or comes from the background.
		public static void SetPaused(bool paused)
		{
			s_paused = paused;
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_live && !mb.m_destroyed) Call(mb, "OnApplicationPause", paused, false);
		}

		internal static void RaiseLevelLoaded(string level)
		{
			if (LevelLoaded != null) LevelLoaded(level);
		}

		/// Brings the scripts under go (and its descendants when recursive) in line with their
		/// objects' state: Awake once when first active, OnEnable / OnDisable as they go live or not.
		internal static void Sync(GameObject go, bool recursive = true)
		{
			List<GameObject> targets = recursive ? go.transform.Subtree().ToList() : new List<GameObject> { go };
			foreach (GameObject g in targets)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_destroyed || g.m_isAsset) continue;
					if (!mb.m_awoken && !g.m_destroyed && g.activeInHierarchy)
					{
						mb.m_awoken = true;
						Call(mb, "Awake", null, false);
					}
					bool live = !mb.m_destroyed && !g.m_destroyed && mb.m_enabled && g.activeInHierarchy;
					if (live && !mb.m_live)
					{
						mb.m_live = true;
						Call(mb, "OnEnable", null, false);
					}
					else if (!live && mb.m_live)
					{
						mb.m_live = false;
						Call(mb, "OnDisable", null, false);
					}
				}
			}
		}

		/// Calls the named method of the script if it has one (private too, base classes too); with
		/// asMessage a method of one parameter gets the value. Exceptions are logged, as the engine does.
		internal static bool Call(MonoBehaviour mb, string name, object value, bool asMessage)
		{
			MethodInfo[] found = Methods(mb.GetType(), name);
			MethodInfo m = null;
			foreach (MethodInfo candidate in found)
			{
				int n = candidate.GetParameters().Length;
				if (n == 1 && (value != null || asMessage)) { m = candidate; break; }
				if (n == 0 && m == null) m = candidate;
			}
			if (m == null) return false;
			try
			{
				object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { value } : null);
				IEnumerator routine = result as IEnumerator;
				if (routine != null) StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogError(mb.GetType().Name + "." + name + ": " + e.Message);
			}
			return true;
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			MethodInfo[] found;
			if (s_methods.TryGetValue((type, name), out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo[] here = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(mi => mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition).ToArray();
				if (here.Length > 0) { found = here; break; }
			}
			s_methods[(type, name)] = found;
			return found;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { m_owner = owner, m_routine = routine, m_startFrame = Time.frameCount };
			if (Resume(co)) s_coroutines.Add(co);
			return co;
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				MonoBehaviour owner = co.m_owner;
				if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
				{
					co.m_done = true;
					s_coroutines.Remove(co);
					continue;
				}
				if (co.m_startFrame == Time.frameCount || !Ready(co)) continue;
				if (!Resume(co)) s_coroutines.Remove(co);
			}
		}

		static bool Ready(Coroutine co)
		{
			if (Time.time < co.m_resumeAt) return false;
			object w = co.m_waitingFor;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		/// Runs the routine to its next yield; false when it has finished.
		static bool Resume(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				co.m_done = true;
				return false;
			}
			object y = co.m_routine.Current;
			co.m_waitingFor = y;
			co.m_resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).m_seconds : 0f;
			return true;
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!s_toDestroy.Contains(obj)) s_toDestroy.Add(obj);
		}

		/// OnDisable, then OnDestroy (for scripts that woke), on the object and all below it; then
		/// it is gone: null to == and to bool, out of its parent, out of the scene.
		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				List<GameObject> sub = go.transform.Subtree().ToList();
				foreach (GameObject g in sub)
					foreach (Component c in g.m_components.ToArray())
						Disable(c as MonoBehaviour);
				foreach (GameObject g in sub)
					foreach (Component c in g.m_components.ToArray())
						Destroyed(c as MonoBehaviour);
				foreach (GameObject g in sub)
				{
					foreach (Component c in g.m_components) c.m_destroyed = true;
					g.m_destroyed = true;
				}
				go.transform.Detach();
				GameObject.s_scene.RemoveAll(g => g.m_destroyed);
				s_behaviours.RemoveAll(b => b.m_destroyed);
			}
			else if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
					return;
				}
				Disable(comp as MonoBehaviour);
				Destroyed(comp as MonoBehaviour);
				comp.m_destroyed = true;
				if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
				if (comp is MonoBehaviour) s_behaviours.Remove((MonoBehaviour)comp);
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb == null || !mb.m_live) return;
			mb.m_live = false;
			Call(mb, "OnDisable", null, false);
		}

		static void Destroyed(MonoBehaviour mb)
		{
			if (mb == null || !mb.m_awoken || mb.m_destroyed) return;
			Call(mb, "OnDestroy", null, false);
		}
	}
}
