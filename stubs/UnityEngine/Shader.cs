// Stand-in for the game engine's Shader: a named object; Find gives one shader per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		Shader(string name) { m_name = name; }

		public static Shader Find(string name)
		{
			if (name == null) return null;
			lock (s_shaders)
			{
				Shader shader;
				if (!s_shaders.TryGetValue(name, out shader) || shader == null)
				{
					shader = new Shader(name);
					s_shaders[name] = shader;
				}
				return shader;
			}
		}
	}
}
