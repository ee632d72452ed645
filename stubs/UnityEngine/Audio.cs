// Stand-in for the game engine's audio: sources and clips are property holders, nothing is heard.
// A source plays from Play until Stop, or until a clip of known length that does not loop has run
// its length (with Time.time).
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_playing;
		float m_started;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public float maxDistance { get; set; } = 500f;

		public bool isPlaying
		{
			get
			{
				if (m_playing && !loop && clip != null && clip.length > 0f && Time.time - m_started >= clip.length) m_playing = false;
				return m_playing;
			}
		}

		public void Play()
		{
			m_playing = true;
			m_started = Time.time;
		}

		public void Stop() { m_playing = false; }
	}
}
