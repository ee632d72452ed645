using UnityEngine;

/// <summary>
/// A texture shared between model components, fetched by a background loading task.
/// </summary>
class CTextureResource : CBaseResource
{
	public Texture2D m_Texture;
	public bool m_failed;

	internal CTextureResource(CBGLoadingTask loadingTask)
	{
		m_loadingTask = loadingTask;
		m_ResourceType = RESOURCE_TYPE.TEXTURE_RESOURCE;
		setFilename(loadingTask.m_filename);
		checkComplete();
	}

	/// <summary>
	/// True once the task has finished, either with the texture or failed (the failed texture stays
	/// null so the material keeps its own).
	/// </summary>
	internal bool checkComplete()
	{
		if (m_Texture != null || m_failed)
		{
			return true;
		}
		if (m_loadingTask.m_LoadingStage == CBGLoadingTask.LoadingStage.CompleteSuccess)
		{
			m_Texture = m_loadingTask.getAsset() as Texture2D;
			if (m_Texture == null)
			{
				m_failed = true;
			}
			return true;
		}
		if (m_loadingTask.m_LoadingStage == CBGLoadingTask.LoadingStage.CompleteFailed)
		{
			m_failed = true;
			return true;
		}
		return false;
	}
}
