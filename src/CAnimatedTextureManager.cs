using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The animated texture settings, read from TextFiles/animated_textures.txt with one line a
/// texture: "texture name,frame rate,u step,v step,number of frames".
/// </summary>
class CAnimatedTextureManager
{
	private List<CAnimatedTextureConfig> m_configs = new List<CAnimatedTextureConfig>();

	internal CAnimatedTextureManager()
	{
		TextAsset ta = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/animated_textures.txt");
		if (ta == null)
		{
			CUtilities.logDebug("failed to load animated textures");
			return;
		}
		using (StringReader reader = new StringReader(ta.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] values = line.Split(',');
				if (values.Length < 5)
				{
					continue;
				}
				float frameRate = float.Parse(values[1], CultureInfo.InvariantCulture);
				Vector2 uvAnim = new Vector2(float.Parse(values[2], CultureInfo.InvariantCulture), float.Parse(values[3], CultureInfo.InvariantCulture));
				m_configs.Add(new CAnimatedTextureConfig(values[0], frameRate, uvAnim, int.Parse(values[4])));
			}
		}
	}

	/// <summary>
	/// The settings for a texture by name, or null when the texture does not animate.
	/// </summary>
	internal CAnimatedTextureConfig getConfig(string textureName)
	{
		for (int i = 0; i < m_configs.Count; i++)
		{
			if (m_configs[i].m_textureName == textureName)
			{
				return m_configs[i];
			}
		}
		return null;
	}
}
