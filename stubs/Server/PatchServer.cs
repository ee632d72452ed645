// Stand-in for the game's servers (not a rebuilt server): the patch server's pages over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
	/// <summary>
	/// The pages that the client asks on http://127.0.0.1:PORT/ (CUtilities.PATCH_SERVER_ROOT): the patch
	/// version and world list, the server status, and the account pages of the sign-in screens. Each answers
	/// plain text lines, computed from the worlds and Accounts. Under obb/ it serves the Android expansion
	/// file (CUtilities.OBB_DOWNLOAD_ADDR): a zip of the files of the folder OBB_SOURCE_DIR (setting; none
	/// by default, then the file is not found) under assets/, dated by the newest of them.
	/// </summary>
	public class PatchServer
	{
		/// <summary>The patch version offered: the one the client has (GameSettings.GetLocalPatchVersion), so nothing is patched.</summary>
		public const int PatchVersion = 1;

		/// <summary>The latest client version: the client's CUtilities.INTERNAL_APP_VERSION, so the client may play.</summary>
		public const int LatestClientVersion = 100;

		private static readonly string[] s_maleNames = { "Aldric", "Bran", "Cormac", "Duncan", "Ewan", "Fergus", "Gavin", "Hamish", "Ivor", "Lachlan" };
		private static readonly string[] s_femaleNames = { "Aileen", "Briana", "Catriona", "Deirdre", "Eilidh", "Fiona", "Gillian", "Isla", "Mairi", "Morag" };

		private readonly int m_port;
		private readonly IList<WorldServer> m_worlds;
		private readonly Random m_random = new Random();
		private HttpListener m_listener;
		private Thread m_thread;

		public PatchServer(int port, IList<WorldServer> worlds)
		{
			m_port = port;
			m_worlds = worlds;
		}

		public string Root
		{
			get { return "http://127.0.0.1:" + m_port + "/"; }
		}

		public void Start()
		{
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(Root);
			m_listener.Start();
			m_thread = new Thread(Loop) { IsBackground = true, Name = "patch server" };
			m_thread.Start();
		}

		public void Stop()
		{
			if (m_listener != null) {
				m_listener.Close();
				m_listener = null;
			}
			if (m_thread != null) {
				m_thread.Join();
				m_thread = null;
			}
		}

		private void Loop()
		{
			HttpListener listener = m_listener;
			while (true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch (Exception) {
					return;	// closed
				}
				try {
					Answer(context);
				} catch (Exception e) {
					Server.Log.WriteLine("[patch] " + e.Message);
					context.Response.Abort();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string page = context.Request.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
			if (page.StartsWith("obb/")) {
				AnswerExpansionFile(context.Response, page);
				return;
			}
			Dictionary<string, string> query = ParseQuery(context.Request.Url.Query);
			string body;
			lock (Accounts.Sync) {
				switch (page) {
					case "patchinfo.aspx":
						body = PatchInfo(query);
						break;
					case "serverstatus.aspx":
						body = ServerStatus();
						break;
					case "accountavailability.aspx":
						body = Accounts.Find(Get(query, "uname")) == null ? "Y" : "N";
						break;
					case "createaccount.aspx":
						body = CreateAccount(Params(query));
						break;
					case "createaccountguest.aspx":
						body = "1 " + Accounts.CreateGuest().Name;
						break;
					case "registerguestaccount.aspx":
						body = RegisterGuestAccount(Params(query));
						break;
					case "namegenerator.aspx":
						body = NameGenerator(query);
						break;
					default:
						body = null;
						break;
				}
			}
			Server.Log.WriteLine("[patch] /" + page + (body == null ? " not found" : " -> " + body.Split('\n')[0]));
			HttpListenerResponse response = context.Response;
			if (body == null) {
				response.StatusCode = 404;
				body = "not found";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			response.ContentType = "text/plain; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// <summary>
		/// What FileDownloader reads: the zip with its length and its Last-Modified date (it needs both).
		/// </summary>
		private void AnswerExpansionFile(HttpListenerResponse response, string page)
		{
			string source = Environment.GetEnvironmentVariable("OBB_SOURCE_DIR");
			if (string.IsNullOrEmpty(source) || !Directory.Exists(source) || !page.EndsWith(".obb")) {
				Server.Log.WriteLine("[patch] /" + page + " not found");
				response.StatusCode = 404;
				response.Close();
				return;
			}
			MemoryStream zip = new MemoryStream();
			DateTime newest = DateTime.MinValue;
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true)) {
				foreach (string file in Directory.GetFiles(source)) {
					archive.CreateEntryFromFile(file, "assets/" + Path.GetFileName(file));
					DateTime written = File.GetLastWriteTimeUtc(file);
					if (written > newest) {
						newest = written;
					}
				}
			}
			byte[] bytes = zip.ToArray();
			Server.Log.WriteLine("[patch] /" + page + " -> " + bytes.Length + " bytes");
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = bytes.Length;
			response.Headers.Set("Last-Modified", newest.ToString("R"));
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// <summary>
		/// What NetworkManager.connectToPatch parses: "ok"; patch version, latest client version; the stats
		/// address; the patch count; the world count; a line a world: id, name, address, port, has characters of
		/// the asking account (uname, regt), blocked, a flag, population.
		/// </summary>
		private string PatchInfo(Dictionary<string, string> query)
		{
			Account account = Accounts.Find(Get(query, "uname"));
			StringBuilder b = new StringBuilder();
			b.Append("ok\n");
			b.Append(PatchVersion).Append(',').Append(LatestClientVersion).Append('\n');
			b.Append(Root).Append("stats.aspx\n");
			b.Append(PatchVersion).Append('\n');
			b.Append(m_worlds.Count).Append('\n');
			foreach (WorldServer world in m_worlds) {
				bool hasCharacters = account != null && Accounts.CharactersOf(account, world.WorldId).Count > 0;
				b.Append(world.WorldId).Append(',').Append(world.Name).Append(",127.0.0.1,").Append(world.Port);
				b.Append(hasCharacters ? ",1" : ",0").Append(",0,0,").Append(world.Population).Append('\n');
			}
			return b.ToString();
		}

		/// <summary>What ServerStatusTask reads: "OK^colour^message".</summary>
		private string ServerStatus()
		{
			int players = 0;
			foreach (WorldServer world in m_worlds) {
				players += world.Population;
			}
			return "OK^00FF00^" + m_worlds.Count + " worlds up, " + players + " players online.";
		}

		/// <summary>
		/// CreateAccountTask: user ^ Hash(password) ^ model ^ generation ^ system version ^ platform ^ e-mail ^
		/// client version ^ registration type. "0" made; "1 NAME" taken, NAME is free; "2 MESSAGE" refused.
		/// </summary>
		private string CreateAccount(string[] p)
		{
			if (p.Length < 9 || p[0].Length == 0 || p[1].Length == 0) {
				return "2 A user name and a password are needed.";
			}
			string name = p[0].ToLowerInvariant();
			if (Accounts.Find(name) != null) {
				return "1 " + Accounts.FreeNameLike(name);
			}
			int type;
			int.TryParse(p[8], out type);
			Accounts.Create(name, (RegistrationType)type, p[1], p[6]);
			return "0";
		}

		/// <summary>
		/// RegisterGuestAccountTask: user ^ Hash(password) ^ guest name ^ guest device password ^ registration
		/// type. The guest account, with its characters, becomes the named account. Answers as CreateAccount.
		/// </summary>
		private string RegisterGuestAccount(string[] p)
		{
			if (p.Length < 5 || p[0].Length == 0 || p[1].Length == 0) {
				return "2 A user name and a password are needed.";
			}
			string name = p[0].ToLowerInvariant();
			Account guest = Accounts.Find(p[2]);
			if (guest == null || guest.Type != RegistrationType.Guest ||
				(guest.DeviceKey != null && guest.DeviceKey != Accounts.Hash(guest.Name + p[3]))) {
				return "2 The guest account was not found.";
			}
			if (Accounts.Find(name) != null) {
				return "1 " + Accounts.FreeNameLike(name);
			}
			int type;
			int.TryParse(p[4], out type);
			Accounts.Rename(guest, name);
			guest.Type = (RegistrationType)type;
			guest.PasswordHash = p[1];
			guest.DeviceKey = null;
			return "0";
		}

		/// <summary>RandomCharNames: "0", then names of the gender (gen) that no character of the world (world) has.</summary>
		private string NameGenerator(Dictionary<string, string> query)
		{
			int worldId;
			int.TryParse(Get(query, "world"), out worldId);
			string[] names = Get(query, "gen") == "2" ? s_femaleNames : s_maleNames;
			StringBuilder b = new StringBuilder("0\n");
			int start = m_random.Next(names.Length);
			for (int i = 0, found = 0; i < names.Length && found < 5; ++i) {
				string name = names[(start + i) % names.Length];
				if (!Accounts.CharacterNameTaken(worldId, name)) {
					b.Append(name).Append('\n');
					++found;
				}
			}
			return b.ToString();
		}

		/// <summary>The query's values, unescaped; a '+' stays itself (the client sends base 64 unescaped).</summary>
		private static Dictionary<string, string> ParseQuery(string query)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				values[Uri.UnescapeDataString(key).ToLowerInvariant()] = Uri.UnescapeDataString(value);
			}
			return values;
		}

		private static string Get(Dictionary<string, string> query, string key)
		{
			string value;
			return query.TryGetValue(key, out value) ? value : string.Empty;
		}

		/// <summary>The "params" value: base 64 of fields joined with '^'.</summary>
		private static string[] Params(Dictionary<string, string> query)
		{
			try {
				return Encoding.UTF8.GetString(Convert.FromBase64String(Get(query, "params"))).Split('^');
			} catch (FormatException) {
				return new string[0];
			}
		}
	}
}
