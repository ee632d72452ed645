/*
 * Plain data holders for a model's render setup. C3DSConfigs carries opacity, lighting, animation
 * FPS, looping and projectile length, plus a list of C3DSMipConfigs, each giving an index, a
 * filename and a start and end value. A caller builds a config with the full constructor and then
 * appends mip entries one at a time through addMipConfig.
 */
using System.Collections.Generic;

public class C3DSMipConfigs
{
    public C3DSMipConfigs()
    {
        m_index = 0;
        // The default constructor leaves the filename null and both range values at zero.
        m_strfilename = null;
        m_mipStart = 0.0f;
        m_mipEnd = 0.0f;
    }

    public C3DSMipConfigs( int index, string strfilename, float mipStart, float mipEnd )
    {
        m_index = index;
        m_strfilename = strfilename;
        m_mipStart = mipStart;
        m_mipEnd = mipEnd;
    }

    public int m_index;
    public string m_strfilename;
    public float m_mipStart;
    public float m_mipEnd;
};

public class C3DSConfigs
{
    public C3DSConfigs()
    {
    }

    public C3DSConfigs(int configID, string strfilename, int numMipConfigs, bool opaque, bool dynamicallyLit, bool animated, float animationFPS, LOOPING_TYPE loopingType , float projectile_length)
    {
        m_configID          = configID;
        m_strfilename       = strfilename;
        // The count is stored exactly as passed in; adding entries does not update it, so it only
        // matches the list if the caller adds that many.
        m_numMipConfigs     = numMipConfigs;
        m_opaque            = opaque;
        m_dynamicallyLit    = dynamicallyLit;
        m_animated          = animated;
        m_animationFPS      = animationFPS;
        m_loopingType       = loopingType;
        m_projectile_length = projectile_length;
    }

    public void addMipConfig(int index, string strfilename, float mipStart, float mipEnd)
    {
        // Entries are appended in call order, with no check for a repeated index.
        m_mipConfigArray.Add(new C3DSMipConfigs(index, strfilename, mipStart, mipEnd));
    }

    // Member Variables
    public int                  m_configID;
    public string               m_strfilename;
    public bool                 m_opaque;

    public int                  m_numMipConfigs;
    /// <summary>
    /// Created with the object, so addMipConfig works after either constructor.
    /// </summary>
    public List<C3DSMipConfigs> m_mipConfigArray = new List<C3DSMipConfigs>();

    public bool                 m_dynamicallyLit;
    public bool                 m_animated;
    public float                m_animationFPS;
    public float                m_projectile_length;

    public LOOPING_TYPE         m_loopingType;

}
