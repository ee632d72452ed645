using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads, shares and releases the resources of models: textures and meshes through the background
/// loading tasks, rigs and animations from their files, and particle templates from Resources.
/// A resource asked for again is shared and counted; it is released once its last user removes it.
/// </summary>
public class CResourceManager
{
	private CController m_controller;
	private List<CBaseResource> m_resources = new List<CBaseResource>();

	internal CResourceManager(CController controller)
	{
		m_controller = controller;
	}

	/// <summary>
	/// Finds a loaded resource by file name and type and counts the new user.
	/// </summary>
	private CBaseResource findResource(string filename, RESOURCE_TYPE resourceType)
	{
		for (int i = 0; i < m_resources.Count; i++)
		{
			CBaseResource resource = m_resources[i];
			if (resource.m_ResourceType == resourceType && resource.m_ResourceFilename == filename)
			{
				resource.m_RefCount++;
				return resource;
			}
		}
		return null;
	}

	/// <summary>
	/// A texture is fetched by a background task of the given priority; the resource reports when it
	/// has arrived through checkComplete.
	/// </summary>
	internal CTextureResource AddTexture(string filename, CBGLoadingTask.Priority priority)
	{
		CTextureResource texture = (CTextureResource)findResource(filename, RESOURCE_TYPE.TEXTURE_RESOURCE);
		if (texture == null)
		{
			CBGLoadingTask task = m_controller.m_BGLoadingTaskManager.AddTask(filename, typeof(Texture2D), priority);
			texture = new CTextureResource(task);
			m_resources.Add(texture);
		}
		return texture;
	}

	/// <summary>
	/// The mesh is shared between models; each rig that uses it gets its bone lookups added.
	/// </summary>
	internal MeshTemplate addMeshTemplate(string filename, CCharacterRig characterRig, CBGLoadingTask.Priority priority)
	{
		MeshTemplate mesh = (MeshTemplate)findResource(filename, RESOURCE_TYPE.MESH_RESOURCE);
		if (mesh == null)
		{
			CBGLoadingTask task = m_controller.m_BGLoadingTaskManager.AddTask(filename, typeof(GameObject), priority);
			mesh = new MeshTemplate(task);
			m_resources.Add(mesh);
		}
		if (characterRig != null)
		{
			mesh.addRig(characterRig);
		}
		return mesh;
	}

	internal CBaseResource addAnimResource(CAnimationFileNameIDStorage animation)
	{
		CBaseResource anim = findResource(animation.m_fileName, RESOURCE_TYPE.ANIM_RESOURCE);
		if (anim == null)
		{
			anim = new CAnimationObject(animation);
			m_resources.Add(anim);
		}
		return anim;
	}

	/// <summary>
	/// Rigs are read from their text file through the controller's animation manager.
	/// </summary>
	internal CCharacterRig addRigResource(string filename, int rigID)
	{
		CCharacterRig rig = (CCharacterRig)findResource(filename, RESOURCE_TYPE.RIG_RESOURCE);
		if (rig == null)
		{
			rig = new CCharacterRig(this, m_controller.GetAnimationManager(), filename, rigID);
			m_resources.Add(rig);
		}
		return rig;
	}

	internal CBaseResource addParticleTemplate(string filename)
	{
		CBaseResource particle = findResource(filename, RESOURCE_TYPE.PARTICLE_TEMPLATE);
		if (particle == null)
		{
			particle = new CParticleTemplate(filename);
			m_resources.Add(particle);
		}
		return particle;
	}

	/// <summary>
	/// One user less; the last one releases the resource's loading task and forgets it. A resource
	/// already dropped by destroyAssets has been released and is left alone.
	/// </summary>
	internal void RemoveReference(CBaseResource resource)
	{
		if (resource == null || !m_resources.Contains(resource))
		{
			return;
		}
		resource.m_RefCount--;
		if (resource.m_RefCount <= 0)
		{
			releaseResource(resource);
			m_resources.Remove(resource);
		}
	}

	private void releaseResource(CBaseResource resource)
	{
		if (resource.m_loadingTask != null)
		{
			resource.decreaseLoaderReference();
		}
	}

	/// <summary>
	/// Drops everything the old game loaded (textures, meshes, rigs, animations and the animation
	/// cache); the particle templates belong to the controller's managers and stay.
	/// </summary>
	internal void destroyAssets()
	{
		for (int i = m_resources.Count - 1; i >= 0; i--)
		{
			CBaseResource resource = m_resources[i];
			if (resource.m_ResourceType != RESOURCE_TYPE.PARTICLE_TEMPLATE)
			{
				releaseResource(resource);
				m_resources.RemoveAt(i);
			}
		}
		if (CController.m_AnimationCache != null)
		{
			CController.m_AnimationCache.clearCache();
		}
	}
}
