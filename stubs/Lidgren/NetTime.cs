// Replaces the networking library Lidgren.Network (stand-in over UDP on this machine): the library's clock.
using System.Diagnostics;

namespace Lidgren.Network
{
	/// <summary>The time in seconds since the library was first used.</summary>
	public static class NetTime
	{
		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		/// <summary>Seconds since start, as a double.</summary>
		public static double Now
		{
			get { return s_clock.Elapsed.TotalSeconds; }
		}
	}
}
