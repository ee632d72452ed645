using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the shader templates read from TextFiles/shader_specifications.txt. Each line is
/// "id,shader,transparent shader,deferred shader,deferred transparent shader,colour,alpha cutoff,
/// primary,primary mask,detail,detail mask" with the last six as 0 or 1.
/// </summary>
class ShaderManager
{
	private List<ShaderSpecification> m_shaderSpecs = new List<ShaderSpecification>();

	internal ShaderManager()
	{
		loadShaderSpecs();
	}

	private void loadShaderSpecs()
	{
		TextAsset ta = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/shader_specifications.txt");
		if (ta == null)
		{
			CUtilities.logDebug("failed to load shader specifications");
			return;
		}
		using (StringReader reader = new StringReader(ta.text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] values = line.Split(',');
				if (values.Length < 11)
				{
					continue;
				}
				ShaderSpecification spec = new ShaderSpecification(int.Parse(values[0]), values[1], values[2], values[3], values[4]);
				spec.m_hasColour = values[5] == "1";
				spec.m_hasAlphaCutoff = values[6] == "1";
				spec.m_hasPrimary = values[7] == "1";
				spec.m_hasMaskPrimary = values[8] == "1";
				spec.m_hasDetail = values[9] == "1";
				spec.m_hasMaskDetail = values[10] == "1";
				m_shaderSpecs.Add(spec);
			}
		}
	}

	/// <summary>
	/// The template with that id; an unknown id gives the first template, so a model still gets a
	/// shader.
	/// </summary>
	internal ShaderSpecification getShaderSpec(int id)
	{
		for (int i = 0; i < m_shaderSpecs.Count; i++)
		{
			if (m_shaderSpecs[i].m_id == id)
			{
				return m_shaderSpecs[i];
			}
		}
		CUtilities.logDebug("no shader specification " + id);
		if (m_shaderSpecs.Count > 0)
		{
			return m_shaderSpecs[0];
		}
		return null;
	}

	/// <summary>
	/// The template that a scenery material's shader belongs to, or null for a shader not listed.
	/// </summary>
	internal ShaderSpecification findShader(Shader shader)
	{
		for (int i = 0; i < m_shaderSpecs.Count; i++)
		{
			if (m_shaderSpecs[i].usesShader(shader))
			{
				return m_shaderSpecs[i];
			}
		}
		return null;
	}
}
