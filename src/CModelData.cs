/*
 * Defines data holders that describe character models: texture, mesh and rig-name templates,
 * colour and skin templates, a mesh-plus-texture component with a render-range class, and a
 * particle attachment parsed from a text line. The holders keep references to one another, so a
 * CSkinTemplate or CModelIDComponent reads its texture names through the CTextureTemplate objects
 * it was given. Most are filled through constructors and exposed as fields; only
 * CModelIDParticleComponent parses text itself, taking its effect from the controller's particle
 * config manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------
//------------------------------------------------------------------
public class CTextureTemplate
{
    public int m_texture_template_id;
    public string m_texture_template_name;

    public CTextureTemplate(int texture_template_id, string texture_template_name)
    {
        m_texture_template_id = texture_template_id;
        // Drops the last four characters of the given name, e.g. "hair_01.png" becomes "hair_01";
        // a name shorter than four characters throws ArgumentOutOfRangeException.
        m_texture_template_name = texture_template_name.Substring(0,texture_template_name.Length-4);
    }
};

//------------------------------------------------------------------
//------------------------------------------------------------------
public class CMeshTemplate
{
    public int m_mesh_template_id;
    public string m_mesh_template_name;

    public CMeshTemplate(int mesh_template_id, string mesh_template_name)
    {
        m_mesh_template_id = mesh_template_id;
        m_mesh_template_name = mesh_template_name;
    }
};

//------------------------------------------------------------------
//------------------------------------------------------------------
public class CRigNameHolder
{
    private string m_rigName;
    public int m_rigTemplateID;
    /// <summary>
    /// Names are appended in call order and may repeat, since AddAnimation does no duplicate check.
    /// </summary>
    private List<string> m_animFiles=new List<string>();

    public CRigNameHolder(int rigTemplateID, string rigName)
    {
        m_rigTemplateID = rigTemplateID;
        m_rigName = rigName;
    }

    public string GetRigName() 
	{
		return m_rigName; 
	}

    public List<string> GetAnims() 
	{ 
		// Returns the live list, so a caller that adds to it changes this holder.
		return m_animFiles; 
	}

    public void AddAnimation( string newAnimName ) 
	{ 
		m_animFiles.Add( newAnimName ); 
	}
};

//------------------------------------------------------------------
//------------------------------------------------------------------
public class CColourTemplate
{
    public int m_colour_id;
    public Color m_colour;
    public bool m_npcOnly;

    public CColourTemplate(int colour_id, int r, int g, int b)
    {
        m_colour_id = colour_id;
        // Integer channels are divided by 255f, so 255 maps to 1.0 and 128 to about 0.502; alpha
        // is always fully opaque.
        m_colour = new Color(r / 255f, g / 255f, b / 255f, 1.0f);
		// The four-argument constructor always marks the colour as usable by all, not only NPCs.
		m_npcOnly=false;
    }
    public CColourTemplate(int colour_id, int r, int g, int b, bool npcOnly)
    {
        m_colour_id = colour_id;
        m_colour = new Color(r / 255f, g / 255f, b / 255f, 1.0f);
		m_npcOnly=npcOnly;
    }
};



//------------------------------------------------------------------
//------------------------------------------------------------------
public class CSkinTemplate
{
    public int m_skin_id;
    public GENDER m_gender_id;
    public RACE_TYPE m_race_id;
    public CTextureTemplate m_torsoTextureTemplate;
    public CTextureTemplate m_legsTextureTemplate;
    public CTextureTemplate m_feetTextureTemplate;
    public CTextureTemplate m_handsTextureTemplate;
    public CSkinTemplate(int skin_id, GENDER gender, RACE_TYPE race_id, CTextureTemplate torsoTextureTemplate, CTextureTemplate legsTextureTemplate, CTextureTemplate feetTextureTemplate, CTextureTemplate handsTextureTemplate)
    {
        m_skin_id = skin_id;
        m_gender_id = gender;
        m_race_id = race_id;
        m_torsoTextureTemplate = torsoTextureTemplate;
        m_legsTextureTemplate = legsTextureTemplate;
        m_feetTextureTemplate = feetTextureTemplate;
        m_handsTextureTemplate = handsTextureTemplate;
    }

    /// <summary>
    /// Only the four slot ids in the switch return a name; any other slot returns null, and a slot
    /// whose template is null throws.
    /// </summary>
    public string getSkinTextureName(int slotID)
    {
        switch ((HW_CHARACTER_SLOT_IDS)slotID)
        {
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                return m_torsoTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                return m_legsTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                return m_feetTextureTemplate.m_texture_template_name;
            case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                return m_handsTextureTemplate.m_texture_template_name;
        }
        return null;
    }
};
//------------------------------------------------------------------
//------------------------------------------------------------------
class CModelIDComponent
{
	internal CMeshTemplate m_meshTemplate;
	internal CTextureTemplate m_textureTemplate;
	internal CTextureTemplate m_texture2Template;
	internal bool m_skinUnderlay;
	internal GENDER m_gender;
    internal HW_MD5_MODEL_RANGE m_Range;
    internal RACE_TYPE m_race_id;
    internal int m_tex1Colour;
	internal ShaderSpecification m_shaderSpecification;
	internal float m_alphaCutoff;

    /// <summary>
    /// The texture2 template and shader settings are stored as given; the two render ranges are
    /// reduced to one model range below.
    /// </summary>
    internal CModelIDComponent(CMeshTemplate meshTemplate, 
				CTextureTemplate textureTemplate, 
				GENDER gender, RENDER_RANGE min_range, 
				RENDER_RANGE max_range, bool skinUnderlay, 
				RACE_TYPE race_id, 
                int tex1_colour,
				CTextureTemplate texture2Template,
				ShaderSpecification shaderSpecification,
				float alphaCutoff)
	{
		m_meshTemplate = meshTemplate;
		m_textureTemplate = textureTemplate;
		m_gender = gender;
        m_skinUnderlay = skinUnderlay;
        m_race_id = race_id;
        m_tex1Colour = tex1_colour;
		m_texture2Template=texture2Template;
		m_shaderSpecification=shaderSpecification;
		m_alphaCutoff=alphaCutoff;

        // Both ranges at 0 mean unset; then the pairs low/low, medium/medium, high/high and
        // low/medium map to their own values, and every other pair, such as medium/high or
        // low/high, falls to HIGH_MED.
        if ((int)min_range==0 && (int)max_range==0 )
        {
            m_Range =HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_UNSET;
        }
        else if (min_range == RENDER_RANGE.RANGE_LOW_DETAIL && max_range == RENDER_RANGE.RANGE_LOW_DETAIL)
        {
            m_Range = HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_LOW;
        }
        else if (min_range == RENDER_RANGE.RANGE_MEDIUM_DETAIL && max_range == RENDER_RANGE.RANGE_MEDIUM_DETAIL)
        {
            m_Range = HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_MED;
        }
        else if (min_range == RENDER_RANGE.RANGE_HIGH_DETAIL && max_range == RENDER_RANGE.RANGE_HIGH_DETAIL)
        {
            m_Range = HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_HIGH;
        }
        else if (min_range == RENDER_RANGE.RANGE_LOW_DETAIL && max_range == RENDER_RANGE.RANGE_MEDIUM_DETAIL)
        {
            m_Range = HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_MED_LOW;
        }
        else
        {
            m_Range = HW_MD5_MODEL_RANGE.HW_MD5_MODEL_RANGE_HIGH_MED;
        }

	}
	//-------------------------------------------------------
	//-------------------------------------------------------
	internal string getTextureName()
	{
		// Returns an empty string instead of null when no template was given; the other two name
		// getters follow the same rule.
		if(m_textureTemplate!=null)
			return m_textureTemplate.m_texture_template_name;

		return string.Empty;
	}
	//-------------------------------------------------------
	//-------------------------------------------------------
	internal string getTexture2Name()
	{
		if(m_texture2Template!=null)
			return m_texture2Template.m_texture_template_name;
		
		return string.Empty;
	}
	//-------------------------------------------------------
	//-------------------------------------------------------
	internal string getMeshName()
	{
		if(m_meshTemplate!=null)
			return m_meshTemplate.m_mesh_template_name;
		
		return string.Empty;
	}
};

//------------------------------------------------------------------
//------------------------------------------------------------------
public class CModelIDParticleComponent
{
    public int m_component_id;
    public CParticleFileConfig m_particleEffect = null;
    public float m_scale = 0.0f;
    public BONE_POSITION m_attachBone1 = BONE_POSITION.BONE_POSITION_NONE;
    public Vector3 m_attachBone1Offset=Vector3.zero;
    public BONE_POSITION m_attachBone2 = BONE_POSITION.BONE_POSITION_NONE;
    public Vector3 m_attachBone2Offset=Vector3.zero;
    public bool m_orientateToBones = false;
    public CInventory.EQUIP_SLOT m_slot = CInventory.EQUIP_SLOT.EQUIP_SLOT_NONE;


    /// <summary>
    /// Fields in order: 0 id, 1 particle config id, 2 scale, 3 first bone, 4–6 its offset, 7 second
    /// bone, 8–10 its offset, 11 orientation flag. The slot comes from the caller, not the line.
    /// </summary>
    internal CModelIDParticleComponent(CController controller,string detString, int slot)
    {
        string[] sections = detString.Split(',');
        m_component_id = int.Parse(sections[0]);
        int particleConfigID = int.Parse(sections[1]);
        m_particleEffect = controller.m_ParticleFileConfigManager.getConfig(particleConfigID);   
        m_scale = float.Parse(sections[2], System.Globalization.CultureInfo.InvariantCulture);
        m_attachBone1 = (BONE_POSITION)(int.Parse(sections[3]));
        m_attachBone1Offset = new Vector3(float.Parse(sections[4], System.Globalization.CultureInfo.InvariantCulture),float.Parse(sections[5], System.Globalization.CultureInfo.InvariantCulture),float.Parse(sections[6], System.Globalization.CultureInfo.InvariantCulture));
        m_attachBone2 = (BONE_POSITION)(int.Parse(sections[7]));
        m_attachBone2Offset = new Vector3(float.Parse(sections[8], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[9], System.Globalization.CultureInfo.InvariantCulture), float.Parse(sections[10], System.Globalization.CultureInfo.InvariantCulture));
        // Only the exact text "1" sets the flag; "true", " 1" or any other value leaves it false.
        m_orientateToBones = sections[11]=="1" ? true : false;
        m_slot = (CInventory.EQUIP_SLOT)slot;
    }
};
