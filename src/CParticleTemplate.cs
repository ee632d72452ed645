/*
 * Loads a particle prefab from Particles/Character by name and substitutes a fixed smoke prefab
 * when that lookup fails.
 */
using UnityEngine;

public class CParticleTemplate : CBaseResource
{
	public GameObject m_objectTemplate;

	public CParticleTemplate(string filename)
	{
		m_ResourceFilename = filename;
		m_ResourceType = RESOURCE_TYPE.PARTICLE_TEMPLATE;
		m_objectTemplate = (GameObject)Resources.Load("Particles/Character/" + filename);
		if (m_objectTemplate == null)
		{
			CUtilities.logDebug("failed to find Particles/" + filename);
			m_objectTemplate = (GameObject)Resources.Load("Particles/smoke_smoke");
		}
	}
}
