// Stand-in for the game's servers (not a rebuilt server): starting and stopping the patch server and the two worlds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace StandInServer
{
	/// <summary>
	/// The whole stand-in: the patch server on http://127.0.0.1:patchPort/ and two worlds on 127.0.0.1, world 2
	/// on UDP worldPort and world 3 on worldPort + 1 (the client skips worlds 0 and 1 when it picks one itself).
	/// Start and Stop let a test run it in its own process; Start forgets the accounts of an earlier run.
	/// </summary>
	public static class Server
	{
		/// <summary>Where the servers write one line a request handled (standard output unless Start is given another writer).</summary>
		internal static TextWriter Log = Console.Out;

		private static PatchServer s_patch;
		private static readonly List<WorldServer> s_worlds = new List<WorldServer>();

		public static IReadOnlyList<WorldServer> Worlds
		{
			get { return s_worlds; }
		}

		public static void Start(int patchPort, int worldPort, TextWriter log = null)
		{
			Stop();
			Log = TextWriter.Synchronized(log ?? Console.Out);
			Accounts.Reset();
			s_worlds.Add(new WorldServer(2, "Highland", worldPort));
			s_worlds.Add(new WorldServer(3, "Lowland", worldPort + 1));
			foreach (WorldServer world in s_worlds) {
				world.Start();
			}
			s_patch = new PatchServer(patchPort, s_worlds);
			s_patch.Start();
		}

		public static void Stop()
		{
			if (s_patch != null) {
				s_patch.Stop();
				s_patch = null;
			}
			foreach (WorldServer world in s_worlds) {
				world.Stop();
			}
			s_worlds.Clear();
		}
	}

	public static class Program
	{
		/// <summary>Settings: PATCH_PORT (default 8480) and WORLD_PORT (default 14242; the second world uses the next port).</summary>
		public static int Main(string[] args)
		{
			int patchPort = ReadPort("PATCH_PORT", 8480);
			int worldPort = ReadPort("WORLD_PORT", 14242);
			Server.Start(patchPort, worldPort);
			Console.WriteLine("patch server on http://127.0.0.1:" + patchPort + "/");
			foreach (WorldServer world in Server.Worlds) {
				Console.WriteLine("world " + world.WorldId + " (" + world.Name + ") on udp 127.0.0.1:" + world.Port);
			}
			Console.WriteLine("Ctrl+C stops it.");
			ManualResetEventSlim stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			Server.Stop();
			return 0;
		}

		private static int ReadPort(string name, int defaultPort)
		{
			int port;
			string value = Environment.GetEnvironmentVariable(name);
			return int.TryParse(value, out port) ? port : defaultPort;
		}
	}
}
