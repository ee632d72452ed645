using System.Collections.Generic;

/// <summary>
/// Meshes and textures loaded ahead for one gender of the model viewer, so that character create
/// shows faces, hair and starting gear without waiting. The repository holds a reference on each
/// resource, which keeps it loaded, until deReferenceResources gives them back to the resource
/// manager.
/// </summary>
class PreLoadedRepository
{
	private readonly CController m_controller;
	private readonly GENDER m_gender;

	private readonly List<MeshTemplate> m_meshes = new List<MeshTemplate>();
	private readonly List<CTextureResource> m_textures = new List<CTextureResource>();

	internal PreLoadedRepository(CController controller, GENDER gender)
	{
		m_controller = controller;
		m_gender = gender;
	}

	internal PreLoadedRepository(CController controller, int gender)
		: this(controller, (GENDER)gender)
	{
	}

	/// <summary>
	/// Starts loading the mesh of a body part and the textures that its shader uses, as a model
	/// component would load them.
	/// </summary>
	internal void AddItem(CResourceManager resourceManager, CMeshData meshData, CBGLoadingTask.Priority priority)
	{
		string meshName = meshData.GetMeshName();
		if (!string.IsNullOrEmpty(meshName))
		{
			m_meshes.Add(resourceManager.addMeshTemplate(meshName, null, priority));
		}

		ShaderSpecification shader = meshData.m_ShaderSpecification;
		if (shader == null)
		{
			return;
		}
		if (shader.m_hasPrimary)
		{
			AddTexture(resourceManager, meshData.GetTexture0(), shader.m_hasMaskPrimary, priority);
		}
		if (shader.m_hasDetail)
		{
			AddTexture(resourceManager, meshData.GetTexture1(), shader.m_hasMaskDetail, priority);
		}
	}

	private void AddTexture(CResourceManager resourceManager, string texture, bool masked, CBGLoadingTask.Priority priority)
	{
		if (string.IsNullOrEmpty(texture))
		{
			return;
		}
		if (masked)
		{
			// a masked texture comes as an RGB part and a mask part
			m_textures.Add(resourceManager.AddTexture(CUtilities.getMaskName(texture), priority));
			texture = CUtilities.getRGBName(texture);
		}
		m_textures.Add(resourceManager.AddTexture(texture, priority));
	}

	/// <summary>
	/// The number of resources still loading; 0 once everything has arrived (or failed).
	/// </summary>
	internal int checkComplete()
	{
		int left = 0;
		for (int i = 0; i < m_meshes.Count; i++)
		{
			if (!m_meshes[i].checkComplete())
			{
				left++;
			}
		}
		for (int i = 0; i < m_textures.Count; i++)
		{
			if (!m_textures[i].checkComplete())
			{
				left++;
			}
		}
		return left;
	}

	/// <summary>
	/// Gives back the references, so the resource manager frees what no model uses.
	/// </summary>
	internal void deReferenceResources()
	{
		CResourceManager resourceManager = m_controller.m_resourceManager;
		if (resourceManager != null)
		{
			for (int i = 0; i < m_meshes.Count; i++)
			{
				resourceManager.RemoveReference(m_meshes[i]);
			}
			for (int i = 0; i < m_textures.Count; i++)
			{
				resourceManager.RemoveReference(m_textures[i]);
			}
		}
		CUtilities.logDebug("released " + (m_meshes.Count + m_textures.Count) + " preloaded resources of " + m_gender);
		m_meshes.Clear();
		m_textures.Clear();
	}
}
