// Stand-in for the game engine's WWW: a real HTTP GET (POST with a form body) through HttpClient,
// running in the background; file:// addresses and plain paths read the file. Yielding it in a
// coroutine waits until isDone.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();

		private readonly string m_url;
		private readonly Task m_task;
		private byte[] m_bytes;
		private string m_error;
		private AssetBundle m_assetBundle;

		public WWW(string url) : this(url, (byte[])null) { }

		public WWW(string url, byte[] postData)
		{
			m_url = url;
			string file = LocalFile(url);
			m_task = file != null ? Task.Run(() => ReadFile(file)) : Task.Run(() => Fetch(url, postData));
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_task.IsCompleted; } }
		public ThreadPriority threadPriority { get; set; }

		/// Null while running and when it succeeded.
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone && m_bytes != null ? m_bytes : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		/// The bundle of a file address (see AssetBundle); null on failure.
		public AssetBundle assetBundle
		{
			get
			{
				if (!isDone || m_error != null) return null;
				if (m_assetBundle == null)
				{
					string file = LocalFile(m_url);
					if (file == null)
					{
						file = Path.Combine(Application.temporaryCachePath, Path.GetFileName(new Uri(m_url).LocalPath));
						File.WriteAllBytes(file, m_bytes);
					}
					m_assetBundle = AssetBundle.CreateFromFile(file);
				}
				return m_assetBundle;
			}
		}

		public void Dispose() { }

		/// The path of a file address (file://..., or a plain path), else null.
		static string LocalFile(string url)
		{
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring(5));
				if (Path.DirectorySeparatorChar == '/') return "/" + path.TrimStart('/');
				return path.TrimStart('/');
			}
			return Path.IsPathRooted(url) ? url : null;
		}

		void ReadFile(string file)
		{
			if (File.Exists(file)) m_bytes = File.ReadAllBytes(file);
			else m_error = "Couldn't open file " + file;
		}

		async Task Fetch(string url, byte[] postData)
		{
			try
			{
				HttpResponseMessage response = postData == null
					? await s_http.GetAsync(url)
					: await s_http.PostAsync(url, new ByteArrayContent(postData));
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
		}
	}
}
