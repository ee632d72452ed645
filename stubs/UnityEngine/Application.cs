// Stand-in for the game engine's Application, AsyncOperation and RuntimePlatform.
// Settings (environment variables):
//   UNITY_PLATFORM  the platform the code sees, a RuntimePlatform name (e.g. Android); default: this
//                   machine's player (LinuxPlayer, WindowsPlayer or OSXPlayer).
//   GAME_DATA_DIR   persistentDataPath (PlayerPrefs, downloads); default: <local app data>/Game.
// No scene files are written: LoadLevel destroys every root object that DontDestroyOnLoad did not
// keep, at the end of the frame, then raises EngineLoop.LevelLoaded for the start to fill the level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Application
	{
		struct PendingLoad { public string name; public bool additive; public AsyncOperation operation; }
		static readonly List<PendingLoad> s_pending = new List<PendingLoad>();

		public static RuntimePlatform platform
		{
			get
			{
				RuntimePlatform p;
				string setting = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
				if (!string.IsNullOrEmpty(setting) && Enum.TryParse(setting, true, out p)) return p;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		/// The folder of the program.
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string dir = Path.Combine(Path.GetTempPath(), "Game");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// Ends the start's frame loop (EngineLoop.QuitRequested).
		public static void Quit() { EngineLoop.QuitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static void LoadLevel(string name) { Queue(name, false); }
		/// By build index; LevelLoaded gets the index as its name ("0" is the first scene).
		public static void LoadLevel(int index) { Queue(index.ToString(), false); }
		public static void LoadLevelAdditive(string name) { Queue(name, true); }

		/// Done once the load has taken effect at the end of the frame.
		public static AsyncOperation LoadLevelAsync(string levelName) { return Queue(levelName, false); }

		static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			s_pending.Add(new PendingLoad { name = name, additive = additive, operation = op });
			return op;
		}

		/// Called by EngineLoop at the end of a frame.
		internal static void FinishLevelLoad()
		{
			while (s_pending.Count > 0)
			{
				PendingLoad load = s_pending[0];
				s_pending.RemoveAt(0);
				if (!load.additive)
				{
					foreach (GameObject go in GameObject.s_scene.ToArray())
						if (!go.m_destroyed && go.transform.m_parent == null && !go.m_keepOnLoad)
							EngineLoop.DestroyNow(go);
				}
				EngineLoop.RaiseLevelLoaded(load.name);
				load.operation.m_done = true;
			}
		}
	}

	/// A load in progress; usable as a coroutine yield.
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal int m_readyFrame = int.MaxValue;

		public bool isDone { get { return m_done || Time.frameCount >= m_readyFrame; } }
	}

	/// The engine's platform numbers.
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}
}
