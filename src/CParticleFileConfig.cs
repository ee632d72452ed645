/*
 * Holds one particle configuration: an id, a particle template and a default range, all set by the
 * constructor.
 */
using UnityEngine;

public class CParticleFileConfig
{
    // Data
    internal int m_config_id;

    internal CParticleTemplate m_particleTemplate;

    internal float m_defaultRange;

    public CParticleFileConfig(int config_id, CParticleTemplate particleTemplate, float defaultRange)
    {
        m_config_id = config_id;
        m_particleTemplate = particleTemplate;
        m_particleTemplate = particleTemplate;
        m_defaultRange = defaultRange;
    }

}
