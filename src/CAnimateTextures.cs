using UnityEngine;
using System.Collections.Generic;

// I apologise for this hack, I just don't have time to re-write 
//  all the code that uses it to take advantage of Unity's animation system.
public class AnimateTexture : MonoBehaviour
{
    public List<CAnimatedTexture>   m_animatedTextures  = new List<CAnimatedTexture>();

    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void LateUpdate ()
    {
        for(int i = 0 ; i < m_animatedTextures.Count; i++)
        {
            // Entries marked redundant are never removed here and would fail on their null
            // material and config.
            m_animatedTextures[i].update();
        }
    }

    public void addConfig(CAnimatedTexture newTexture)
    {
        m_animatedTextures.Add(newTexture);
    }
}

public class CAnimatedTexture
{
    public bool                 redundant;
    public Material             m_material;
    public CAnimatedTextureConfig   m_config;
    public bool                 m_animating;
    
    public double               m_frame;

    public CAnimatedTexture (CAnimatedTextureConfig newConfig, Material material)
    {
        m_material = material;
        m_config   = newConfig;
        m_animating= true;
    }

    public void update()
    {
        if(m_animating)
        {
            // Offset per frame is frame rate times elapsed time times the UV step, e.g. 30 fps,
            // 0.5 s, (0.01,0) gives (0.15,0).
            Vector2 offsetChange = (float)(m_config.m_frameRate * Time.deltaTime) * m_config.m_uvAnim;
            
            if(offsetChange.sqrMagnitude > 0)
            {
                if(m_material.HasProperty("_MainTex"))
                    m_material.SetTextureOffset("_MainTex", m_material.GetTextureOffset("_MainTex") + offsetChange);
            }

            if(m_config.m_numFrames > 1)
            {
                // The frame counter accumulates unbounded and is never wrapped to the frame count.
                m_frame += m_config.m_frameRate * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Drops the references so the material and config can be released; update must not run
    /// afterwards.
    /// </summary>
    public void markRedundant()
    {
        redundant   = true;
        m_material  = null;
        m_config    = null;
    }
}
