// Stand-in for the game engine's AssetBundle and AssetBundleRequest. A bundle is a file (any
// content); the asset names in it resolve as Resources.Load does. Its main asset is named by the
// file's name: "<Type>_<name>.unity3d" (the loading tasks' naming, e.g. GameObject_sword.unity3d)
// gives the asset <name> of that type; another file name gives the asset of that name, any type.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly string m_assetName;
		private readonly Type m_assetType = typeof(Object);

		private AssetBundle(string path)
		{
			name = Path.GetFileNameWithoutExtension(path);
			m_assetName = name;
			int split = name.IndexOf('_');
			if (split > 0)
			{
				Type type = EngineTypes.Find(name.Substring(0, split));
				if (type != null && typeof(Object).IsAssignableFrom(type))
				{
					m_assetType = type;
					m_assetName = name.Substring(split + 1);
				}
			}
		}

		/// The bundle in the file, or null (with an error logged) when there is no such file.
		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Couldn't open file " + path);
				return null;
			}
			return new AssetBundle(path);
		}

		public Object mainAsset { get { return Load(m_assetName, m_assetType); } }

		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type) { return m_destroyed ? null : Resources.Load(name, type); }

		/// Done after a frame.
		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest { m_asset = Load(name, type), m_readyFrame = Time.frameCount + 1 };
		}

		/// The bundle is closed; assets taken from it stay usable (they belong to Resources here).
		public void Unload(bool unloadAllLoadedObjects) { m_destroyed = true; }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return isDone ? m_asset : null; } }
	}
}
