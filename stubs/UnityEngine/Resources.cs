// Stand-in for the game engine's Resources and TextAsset. Assets come from the folder Resources
// beside the program (Game.csproj copies src/Resources there); paths are matched without regard to
// case, and without the file's extension, as the engine does:
//   <path>.prefab           a view (see ViewLoader): a GameObject tree, kept out of the scene
//   <path>.<other ext>      a data file (txt, xml, bytes, csv ...): a TextAsset
//   no file                 art (Texture2D, AudioClip, Material, Mesh, models ...) is a blank
//                           placeholder of the asked type named after the path (a model: a
//                           GameObject whose Animation holds a blank clip of that name; a component
//                           type: a GameObject with that component); a TextAsset is null.
//   a folder ("audio/new/") names no asset: null.
// Without a type, a missing asset's kind is taken from its folder: Icons/, Textures/ and Maps/ hold
// textures, audio/ sounds, anything else models (GameObjects).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<string>> s_files;
		static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();

		internal static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path.Replace('\\', '/').Trim('/').ToLowerInvariant();
			if (path.Replace('\\', '/').EndsWith("/")) return null;
			Object asset;
			if (s_loaded.TryGetValue((key, systemTypeInstance), out asset) && asset) return asset;
			asset = Resolve(path, key, systemTypeInstance);
			if (asset != null) s_loaded[(key, systemTypeInstance)] = asset;
			return asset;
		}

		static Object Resolve(string path, string key, Type type)
		{
			List<string> files;
			Files.TryGetValue(key, out files);
			string view = files?.FirstOrDefault(f => f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase));
			string data = files?.FirstOrDefault(f => f != view);
			return Resolve(path, type, view, data);
		}

		/// The asset of the asked type from a view file, a data file or neither (shared with AssetBundle).
		internal static Object Resolve(string path, Type type, string viewFile, string dataFile)
		{
			string name = path.Replace('\\', '/').TrimEnd('/');
			name = name.Substring(name.LastIndexOf('/') + 1);
			if (type == typeof(TextAsset) || (type == typeof(Object) && viewFile == null && dataFile != null))
				return dataFile != null ? new TextAsset(dataFile) : null;
			if (type == typeof(Object) && viewFile == null) type = KindOfFolder(path);
			if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = viewFile != null ? ViewLoader.Load(viewFile) : new GameObject(name, true);
				if (viewFile == null && typeof(Component).IsAssignableFrom(type) && type != typeof(Transform)) go.AttachNew(type);
				else if (viewFile == null)
				{
					// A model: its Animation holds a blank clip named after it, as an animation file's model does.
					Animation animation = (Animation)go.AttachNew(typeof(Animation));
					animation.AddClip(new AnimationClip { name = name }, name);
				}
				return typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
			}
			Object blank = Blank(type == typeof(Texture) ? typeof(Texture2D) : type);
			if (blank != null) blank.name = name;
			return blank;
		}

		static Type KindOfFolder(string path)
		{
			string folder = path.Replace('\\', '/').Split('/')[0].ToLowerInvariant();
			if (folder == "icons" || folder == "textures" || folder == "maps") return typeof(Texture2D);
			if (folder == "audio") return typeof(AudioClip);
			return typeof(GameObject);
		}

		/// A new object of the type, by its simplest constructor (numbers 1, others their default).
		static Object Blank(Type type)
		{
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
			if (ctor == null) return null;
			object[] args = ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
			return (Object)ctor.Invoke(args);
		}

		/// Every file under Resources by its path without extension, in lower case.
		static Dictionary<string, List<string>> Files
		{
			get
			{
				if (s_files != null) return s_files;
				s_files = new Dictionary<string, List<string>>();
				if (Directory.Exists(Folder))
				{
					foreach (string file in Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
						string key = Path.ChangeExtension(rel, null).ToLowerInvariant();
						List<string> list;
						if (!s_files.TryGetValue(key, out list)) s_files[key] = list = new List<string>();
						list.Add(file);
					}
				}
				return s_files;
			}
		}

		/// Drops the asset from what Load hands back, so the next Load reads it again.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in s_loaded.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList())
				s_loaded.Remove(key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			s_loaded.Clear();
			return new AsyncOperation { m_done = true };
		}
	}

	/// A data file's content.
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		internal TextAsset(string file)
		{
			m_bytes = File.ReadAllBytes(file);
			name = Path.GetFileNameWithoutExtension(file);
		}

		public byte[] bytes { get { return m_bytes; } }

		public string text
		{
			get
			{
				int bom = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, bom, m_bytes.Length - bom);
			}
		}
	}
}
