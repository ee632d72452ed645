using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as its start joins it: the client (Game.dll, the start's frame loop and typed input)
/// in a process of its own, with its own data folder, against the game-server stand-in started in
/// this process on free ports.
/// </summary>
sealed class GameSession : IDisposable
{
	readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	readonly int m_patchPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
	readonly StringWriter m_serverLog = new StringWriter();
	readonly TextWriter m_serverLogWriter;
	readonly StringBuilder m_engineLog = new StringBuilder();

	internal GameSession()
	{
		int worldPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
		m_serverLogWriter = TextWriter.Synchronized(m_serverLog);
		StandInServer.Server.Start(m_patchPort, worldPort, m_serverLogWriter);
	}

	/// <summary>What the stand-in has logged so far: the requests it has carried out.</summary>
	internal string ServerLog
	{
		get { lock (m_serverLogWriter) return m_serverLog.ToString(); }
	}

	/// <summary>What the clients have written to standard error so far: the engine's log.</summary>
	internal string EngineLog
	{
		get { lock (m_engineLog) return m_engineLog.ToString(); }
	}

	/// <summary>Lines that sign in from the main menu as the account (password secret1), play the character the list shows, then the lines given.</summary>
	internal static string[] SignedIn(string account, params string[] then)
	{
		string[] first = { "frames 90", "click UIMainMenu/UIMainMenuPanel/container/btnSignIn", "frames 30",
			"type UISignIn/UISignInPanel/inptUsername " + account, "type UISignIn/UISignInPanel/inptPassword secret1",
			"click UISignIn/UISignInPanel/btnSignIn", "frames 180", "click UICharacterSelect/Panel/btnPlay", "frames 150" };
		string[] lines = new string[first.Length + then.Length];
		first.CopyTo(lines, 0);
		then.CopyTo(lines, first.Length);
		return lines;
	}

	/// <summary>The client's data folder (PlayerPrefs live there).</summary>
	internal string DataDir
	{
		get { return m_dataDir; }
	}

	/// <summary>Types the lines into the client, then "quit"; gives what it printed.</summary>
	internal string Run(params string[] lines)
	{
		return Run(m_dataDir, lines);
	}

	/// <summary>A second client beside this one, with its own data folder, against the same stand-in.</summary>
	internal string RunAnother(params string[] lines)
	{
		string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			return Run(dataDir, lines);
		}
		finally
		{
			if (Directory.Exists(dataDir))
			{
				Directory.Delete(dataDir, true);
			}
		}
	}

	string Run(string dataDir, string[] lines)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "Game.dll")
		{
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		info.Environment["GAME_DATA_DIR"] = dataDir;
		info.Environment["PATCH_SERVER_ROOT"] = "http://127.0.0.1:" + m_patchPort + "/";
		using (Process game = Process.Start(info))
		{
			game.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (m_engineLog) m_engineLog.AppendLine(e.Data); };
			game.BeginErrorReadLine();
			StringBuilder output = new StringBuilder();
			game.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			game.BeginOutputReadLine();
			foreach (string line in lines)
			{
				game.StandardInput.WriteLine(line);
			}
			game.StandardInput.WriteLine("quit");
			Assert.True(game.WaitForExit(120000), "the client did not end");
			game.WaitForExit();
			lock (output) return output.ToString();
		}
	}

	static int FreePort(SocketType socketType, ProtocolType protocol)
	{
		using (Socket socket = new Socket(AddressFamily.InterNetwork, socketType, protocol))
		{
			socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}
	}

	public void Dispose()
	{
		StandInServer.Server.Stop();
		if (Directory.Exists(m_dataDir))
		{
			Directory.Delete(m_dataDir, true);
		}
	}
}
