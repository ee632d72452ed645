using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// This class manages particle files configs in the scene.
/// In summary, a CParticleFile config is a particle file that is used to support dynamically created
/// particle systems that are designed to be efficiently reused multiple times in the scene.
/// </summary>
internal class CParticleFileConfigManager
{
    CController m_Controller;

    List<CParticleFileConfig> m_ParticleFileConfigs = new List<CParticleFileConfig>();

    internal CParticleFileConfigManager(CController controller)
    {
        // Load up the reference data file 
        m_Controller = controller;

        TextAsset particleData = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/particle_effects.txt");

        using (StringReader reader = new StringReader(particleData.text))
        {
            string strLine;

            while ((strLine = reader.ReadLine()) != null)
            {
                // read out a classification, value pair line:
                string[] stringValues = strLine.Split(',');
                int config_id = Int32.Parse(stringValues[0]);

                string particle_template_name = stringValues[1];
                           
                CParticleTemplate particleTemplate = (CParticleTemplate)m_Controller.m_resourceManager.addParticleTemplate(particle_template_name);

                // Parsing uses the invariant culture, so the data file's dot decimal separator is
                // read the same on every device locale.
                float defaultRange = Single.Parse(stringValues[2], System.Globalization.CultureInfo.InvariantCulture);
                   
                CParticleFileConfig parsedResult = new CParticleFileConfig(config_id, particleTemplate, defaultRange);
                m_ParticleFileConfigs.Add(parsedResult);
            }
        }
    }

    /// <summary>
    /// Get the particle file config for the input id.
    /// </summary>
    /// <param name="config_id">The ID of the particle configuration.</param>
    /// <returns>The particle file config for the input id.</returns>
    public CParticleFileConfig getConfig(int config_id)
    {
        // Linear search returning the first match, so a duplicate id in the file is shadowed by
        // the earlier one; an unknown id returns null.
        for (int i = 0; i < m_ParticleFileConfigs.Count; i++)
        {
            if (m_ParticleFileConfigs[i].m_config_id == config_id)
            {
                return (m_ParticleFileConfigs[i]);
            }
        }

        return null;
    }
}
