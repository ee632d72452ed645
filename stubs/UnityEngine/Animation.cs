// Stand-in for the game engine's legacy Animation: clips and their states are held, nothing is
// posed. A playing state's time runs with Time.time (times its speed), so lengths, progress and
// the end of clips that do not loop behave as in the engine; fades are taken as instant.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1, BasedOnClipBounds = 2, BasedOnUserBounds = 3 }

	public sealed class AnimationClip : Object
	{
		public float length { get; internal set; }
		public WrapMode wrapMode { get; set; }
	}

	[Serializable]
	public sealed class AnimationState
	{
		internal AnimationClip m_clip;
		internal string m_name;
		internal bool m_enabled;
		float m_time;
		float m_since;
		float m_speed = 1f;

		public float speed
		{
			get { return m_speed; }
			set { Fold(); m_speed = value; }
		}

		// how many times through the clip; past 1 on a looping clip
		public float normalizedTime
		{
			get { Settle(); float l = Length; return l > 0f ? Raw / l : 0f; }
		}

		float Length { get { return m_clip != null ? m_clip.length : 0f; } }
		float Raw { get { return m_enabled ? m_time + (Time.time - m_since) * m_speed : m_time; } }

		void Fold() { m_time = Raw; m_since = Time.time; }

		internal void Rewind() { m_time = 0f; m_since = Time.time; }

		// a clip that plays once stops and rewinds when it reaches its end
		internal void Settle()
		{
			if (m_enabled && (m_clip.wrapMode == WrapMode.Once || m_clip.wrapMode == WrapMode.Default) && Raw >= Length)
			{
				m_enabled = false;
				Rewind();
			}
		}

		internal void Start()
		{
			Settle();
			if (!m_enabled) Rewind();
			m_enabled = true;
		}

		internal void Stop()
		{
			m_enabled = false;
			Rewind();
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> m_states = new List<AnimationState>();
		List<string> m_queued = new List<string>();

		public AnimationCullingType cullingType { get; set; }

		public AnimationState this[string name]
		{
			get
			{
				Settle();
				foreach (AnimationState s in m_states) if (s.m_name == name) return s;
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) throw new NullReferenceException("AddClip: the clip is null.");
			AnimationState state = this[newName];
			if (state == null)
			{
				state = new AnimationState();
				state.m_name = newName;
				m_states.Add(state);
			}
			state.m_clip = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.m_clip : null;
		}

		// stops the others; a state already playing goes on without rewinding
		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			m_queued.Clear();
			foreach (AnimationState s in m_states) if (s != target) s.Stop();
			target.Start();
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }

		public void Blend(string animation)
		{
			AnimationState target = this[animation];
			if (target != null) target.Start();
		}

		// plays once nothing else plays
		public void CrossFadeQueued(string animation)
		{
			if (this[animation] == null) return;
			m_queued.Add(animation);
			Settle();
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.m_enabled;
		}

		public void Rewind()
		{
			foreach (AnimationState s in m_states) s.Rewind();
		}

		public IEnumerator GetEnumerator()
		{
			Settle();
			return m_states.GetEnumerator();
		}

		void Settle()
		{
			foreach (AnimationState s in m_states) s.Settle();
			while (m_queued.Count > 0 && !m_states.Exists(s => s.m_enabled))
			{
				AnimationState next = m_states.Find(s => s.m_name == m_queued[0]);
				m_queued.RemoveAt(0);
				if (next != null) next.Start();
			}
		}
	}
}
