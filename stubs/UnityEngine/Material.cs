// Stand-in for the game engine's Material: a shader and named properties (colours, floats,
// textures and their offsets); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		const string MainTex = "_MainTex";
		const string MainColor = "_Color";

		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();

		/// <summary>
		/// Unlike Unity, this stub gives a material made this way the shader's name, or an empty
		/// name when the shader is null.
		/// </summary>
		public Material(Shader shader) { this.shader = shader; m_name = shader != null ? shader.name : string.Empty; }

		public Material(Material source)
		{
			shader = source.shader;
			m_name = source.name;
			foreach (KeyValuePair<string, Color> p in source.m_colors) m_colors[p.Key] = p.Value;
			foreach (KeyValuePair<string, float> p in source.m_floats) m_floats[p.Key] = p.Value;
			foreach (KeyValuePair<string, Texture> p in source.m_textures) m_textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.m_offsets) m_offsets[p.Key] = p.Value;
		}

		internal Material() : this(Shader.Find("Diffuse")) { }

		public Shader shader { get; set; }

		// the shader's queue: transparent shaders 3000, cut-out ones 2450, others 2000 (geometry)
		public int renderQueue
		{
			get
			{
				string name = shader != null ? shader.name : string.Empty;
				return name.Contains("Cutout") ? 2450 : name.Contains("Transparent") ? 3000 : 2000;
			}
		}

		public Color color { get { return GetColor(MainColor); } set { SetColor(MainColor, value); } }
		public Texture mainTexture { get { return GetTexture(MainTex); } set { SetTexture(MainTex, value); } }

		// every shader here has a main texture and colour; other properties exist once set
		public bool HasProperty(string propertyName)
		{
			return propertyName == MainTex || propertyName == MainColor || m_colors.ContainsKey(propertyName)
				|| m_floats.ContainsKey(propertyName) || m_textures.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }
		public Color GetColor(string propertyName) { Color c; return m_colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; return m_floats.TryGetValue(propertyName, out f) ? f : 0f; }
		public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return m_textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return m_offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
	}
}
