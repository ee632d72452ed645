using UnityEngine;

/// <summary>
/// A shader template: the forward and deferred shaders with their transparent variants, and which
/// properties (colour, alpha cutoff, primary and detail textures with their masks) the shader takes.
/// </summary>
class ShaderSpecification
{
	internal int m_id;
	internal Shader m_shader;
	internal Shader m_shaderTransparent;
	internal Shader m_deferredShader;
	internal Shader m_deferredShaderTransparent;
	internal bool m_hasColour;
	internal bool m_hasAlphaCutoff;
	internal bool m_hasPrimary;
	internal bool m_hasMaskPrimary;
	internal bool m_hasDetail;
	internal bool m_hasMaskDetail;

	internal ShaderSpecification(int id, string shaderName, string transparentName, string deferredName, string deferredTransparentName)
	{
		m_id = id;
		m_shader = Shader.Find(shaderName);
		m_shaderTransparent = Shader.Find(transparentName);
		m_deferredShader = Shader.Find(deferredName);
		m_deferredShaderTransparent = Shader.Find(deferredTransparentName);
	}

	/// <summary>
	/// True when the shader is one of this template's four, compared by name.
	/// </summary>
	internal bool usesShader(Shader shader)
	{
		if (shader == null)
		{
			return false;
		}
		return isShader(m_shader, shader) || isShader(m_shaderTransparent, shader) ||
			isShader(m_deferredShader, shader) || isShader(m_deferredShaderTransparent, shader);
	}

	private static bool isShader(Shader own, Shader shader)
	{
		return own != null && own.name == shader.name;
	}
}
