// Stand-in for the game engine's Screen, SleepTimeout, SystemInfo and QualitySettings: holders.
// Settings (environment variables): SCREEN_WIDTH and SCREEN_HEIGHT, in pixels (default 1024 x 768,
// a tablet's), SCREEN_DPI (default 132).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		static int Setting(string name, int fallback)
		{
			int value;
			return int.TryParse(Environment.GetEnvironmentVariable(name), out value) && value > 0 ? value : fallback;
		}

		public static int width { get { return Setting("SCREEN_WIDTH", 1024); } }
		public static int height { get { return Setting("SCREEN_HEIGHT", 768); } }
		public static float dpi { get { return Setting("SCREEN_DPI", 132); } }

		/// Seconds of no touch before the device dims; SleepTimeout.NeverSleep keeps it lit.
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// What this machine is.
	public static class SystemInfo
	{
		/// Stable on this machine: a hash of its name.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceModel
		{
			get
			{
				const string product = "/sys/class/dmi/id/product_name";
				try
				{
					if (File.Exists(product)) return File.ReadAllText(product).Trim();
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
				return RuntimeInformation.OSDescription;
			}
		}

		/// Megabytes of memory the program may use.
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

		/// No graphics device is used here.
		public static int graphicsMemorySize { get { return 0; } }
		public static bool supportsShadows { get { return false; } }
	}

	public static class QualitySettings
	{
		static int s_level;

		public static int GetQualityLevel() { return s_level; }
		public static void SetQualityLevel(int index) { s_level = index; }
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4,
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}
}
