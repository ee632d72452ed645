/*
 * Reads six text resources into in-memory template tables when the manager is built, then serves
 * lookups by id and the player-customisation cycling over them. Meshes and textures are loaded
 * first because skins and model ID templates resolve their mesh and texture ids to template
 * objects as they are parsed. A missing id becomes a null reference rather than an error. Face,
 * hair, face accessory, skin colour and hair colour entries go into a full list, and those not
 * flagged npcOnly also go into a matching player list. The next, previous and random helpers work
 * only on those player lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One model ID entry from modelids_list: its id, its appearance flags, and the mesh components and
/// particle components read from the lines that follow its header.
/// </summary>
class CModelIDTemplate
{
    internal int m_modelIDTemplate_id;
    internal bool m_npcOnly;
    internal bool m_keepHair;
    internal bool m_removeHead;
    internal bool m_removeBeard;

    /// <summary>
    /// Filled through addComponent in the order the component lines appear in the file.
    /// </summary>
    internal List<CModelIDComponent> m_components = new List<CModelIDComponent>();
    /// <summary>
    /// Appended to directly by loadModelIDTemplates, after all mesh components of the same entry.
    /// </summary>
    internal List<CModelIDParticleComponent> m_particleComponents = new List<CModelIDParticleComponent>();

    /// <summary>
    /// Only stores the id and flags; both component lists start empty and are filled by the loader.
    /// </summary>
    internal CModelIDTemplate(int modelIDTemplate_id, bool npcOnly, bool keepHair, bool removeHead, bool removeBeard)
    {
        m_modelIDTemplate_id = modelIDTemplate_id;
        m_npcOnly = npcOnly;
        m_keepHair = keepHair;
        m_removeHead = removeHead;
        m_removeBeard= removeBeard;
    }

    /// <summary>
    /// Wraps the arguments in one CModelIDComponent and appends it. No check is made here, so a
    /// null mesh or texture template returned by a failed lookup is stored as given.
    /// </summary>
    internal void addComponent(
       CMeshTemplate meshTemplate,
       CTextureTemplate textureTemplate,
       GENDER gender,
       RENDER_RANGE min_range,
       RENDER_RANGE max_range,
       bool skinUnderlay,
       RACE_TYPE race_id,
       int tex1_colour, 
       CTextureTemplate texture2Template,
       ShaderSpecification shaderSpecification,
       float alphaCutoff)
    {
        CModelIDComponent mIDC = new CModelIDComponent(meshTemplate, textureTemplate, gender, min_range, max_range, skinUnderlay, race_id, tex1_colour, texture2Template,shaderSpecification, alphaCutoff);
        m_components.Add(mIDC);
    }
}
/// <summary>
/// Appearance of one mob: twenty model ID template ids, a base height and a death drop duration.
/// </summary>
public class CMobAppearanceTemplate
{
    public int m_mobAppearanceTemplate_id;
    public float m_baseHeight;
    public GENDER m_gender;

    /// <summary>
    /// Twenty entries, matching the twenty id columns that loadMobAppearanceTemplates reads into
    /// indexes 0 to 19.
    /// </summary>
    public int[] m_ModelIDTemplate_Ids = new int[20];
    /// <summary>
    /// Stays 1 unless the template line has a 23rd field.
    /// </summary>
    public float m_deathDropDuration = 1;

    public CMobAppearanceTemplate(int mobAppearanceTemplate_id)
    {
        m_mobAppearanceTemplate_id = mobAppearanceTemplate_id;
        // Marks every entry -1 so an id the constructor's caller never writes reads as -1 rather
        // than 0.
        for (int i=0; i< 20; i++)
        {
            m_ModelIDTemplate_Ids[i] = -1;
        }
    }
}

/// <summary>
/// Owns every appearance template table and fills them all from text resources during construction.
/// </summary>
class CModelIDTemplateManager
{
    /// <summary>
    /// Used to reach the shader manager while parsing components, and handed to each particle
    /// component.
    /// </summary>
    internal CController m_Controller;

    internal List<CMeshTemplate> m_MeshTemplates = new List<CMeshTemplate>();
    internal List<CTextureTemplate> m_TextureTemplates = new List<CTextureTemplate>();

    internal List<CColourTemplate> m_HairAndBeardColourTemplates = new List<CColourTemplate>();
    /// <summary>
    /// Holds the same CColourTemplate objects as m_HairAndBeardColourTemplates, minus those flagged
    /// npcOnly; face accessory colours use these lists too.
    /// </summary>
    internal List<CColourTemplate> m_PCHairAndBeardColourTemplates = new List<CColourTemplate>();    
    internal List<CColourTemplate> m_CreatureSkinColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_SkinColourTemplates = new List<CColourTemplate>();
    internal List<CColourTemplate> m_ComponentColourTemplates = new List<CColourTemplate>();

    internal List<CSkinTemplate> m_SkinTemplates = new List<CSkinTemplate>();

    /// <summary>
    /// One list per equipment slot number, indexed directly by the slot value read from
    /// modelids_list, so that value must lie between 0 and 19.
    /// </summary>
    internal List<CModelIDTemplate>[] m_EquipmentModeIDTemplates = new List<CModelIDTemplate>[20];

    internal List<CModelIDTemplate> m_FaceModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_HairModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_FaceAccessoryModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_CreatureSkinModelIDTemplates = new List<CModelIDTemplate>();

    internal List<CMobAppearanceTemplate> m_MobAppearanceTemplates = new List<CMobAppearanceTemplate>();

    /// <summary>
    /// The player lists hold the same objects as their full counterparts, limited to entries whose
    /// npcOnly flag is false.
    /// </summary>
    internal List<CColourTemplate> m_PCSkinColourTemplates = new List<CColourTemplate>();
    internal List<CModelIDTemplate> m_PCFaceModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_PCHairModelIDTemplates = new List<CModelIDTemplate>();
    internal List<CModelIDTemplate> m_PCFaceAccessoryModelIDTemplates = new List<CModelIDTemplate>();
    
    internal List<CRigNameHolder> m_rigFiles = new List<CRigNameHolder>();
    
    /// <summary>
    /// Builds every table at once; after construction the lists are read by the getters and are not
    /// reloaded here.
    /// </summary>
    internal CModelIDTemplateManager(CController controller)
    {
        m_Controller = controller;

        // The equipment lists must exist before loadModelIDTemplates adds to them by slot index.
        for (int i = 0; i< m_EquipmentModeIDTemplates.Length; i++)
        {
            m_EquipmentModeIDTemplates[i] = new List<CModelIDTemplate>();
        }
        // Order matters: skins and model ID components look up textures and meshes while parsing,
        // so those two lists must already be full.
        loadMeshList();
        loadTextureList();
        loadSkinTemplates();
        loadColourTemplates();
        // Also calls the controller's shader manager for each component, so that manager has to be
        // ready before this manager is built.
        loadModelIDTemplates();
        loadMobAppearanceTemplates();
    }

    /// <summary>
    /// Each line is "id,path"; fields after the second are ignored. Blank lines are not skipped,
    /// and int.Parse("") throws a FormatException.
    /// </summary>
    public void loadMeshList()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/meshes_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string textureLine;
            while ((textureLine = reader.ReadLine()) != null)
            {
                // Duplicate ids are all appended; getMeshTemplate returns the first one.
                string[] split = textureLine.Split(',');
                int meshid = int.Parse(split[0]);
                string meshpath = split[1];
                CMeshTemplate meshTemplate = new CMeshTemplate(meshid, meshpath);
                m_MeshTemplates.Add(meshTemplate);
            }
        }
    }
    /// <summary>
    /// Same "id,path" format and handling as the mesh list, into the texture table that
    /// getTextureTemplate searches.
    /// </summary>
    public void loadTextureList()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/textures_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string textureLine;
            while ((textureLine = reader.ReadLine()) != null)
            {
                string[] split = textureLine.Split(',');
                int textureid = int.Parse(split[0]);
                string texturepath = split[1];
                CTextureTemplate texturetemplate = new CTextureTemplate(textureid, texturepath);
                m_TextureTemplates.Add(texturetemplate);
            }
        }
    }

    /// <summary>
    /// A header line opens each entry: slot, template id, component count, npcOnly, particle count,
    /// keepHair, then optional removeHead and removeBeard. The counted component lines follow, then
    /// the counted particle lines. All of them are read from the same reader, so the counts must
    /// match the lines that are there.
    /// </summary>
    public void loadModelIDTemplates()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/modelids_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string textureLine;
            while ((textureLine = reader.ReadLine()) != null)
            {
                // Blank lines are skipped only where a header is expected, not between component
                // lines.
                if (textureLine.Length > 0)
                {
                    // Example header "3,105,2,0,1,1": slot 3, id 105, two component lines, not npc
                    // only, one particle line, keepHair true; removeHead and removeBeard stay
                    // false because there are only six fields.
                    string[] split = textureLine.Split(',');
                    int equipmentSlot = int.Parse(split[0]);
                    int templateid = int.Parse(split[1]);
                    int numComponents = int.Parse(split[2]);
                    // Only the exact text "1" counts as true here; any other value, including "2",
                    // gives false.
                    bool npcOnly = (split[3] == "1" ? true : false);
                    int numParticleComponent = int.Parse(split[4]);
                    bool keepHair = (split[5] == "1" ? true : false);
                    bool removeHead = false;
                    // The seventh and eighth fields are optional, but when present they go through
                    // int.Parse, so they must be numeric.
                    if (split.Length > 6)
                    {
                        removeHead = (int.Parse(split[6]) == 1 ? true : false);
                    }
                    bool removeBeard = false;
                    if (split.Length > 7)
                    {
                        removeBeard = (int.Parse(split[7]) == 1 ? true : false);
                    }

                    // Equipment slots and the face-like slots use different component line
                    // layouts; any other slot value falls through to default.
                    switch ((HW_CHARACTER_SLOT_IDS)equipmentSlot)
                    {
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
                            // Equipment component lines have twelve fields: mesh, texture, gender,
                            // min range, max range, skin underlay, race, first texture colour,
                            // second texture, slot, shader id and alpha cutoff.
                            CModelIDTemplate modelIDTemplate = new CModelIDTemplate(templateid, npcOnly, keepHair, removeHead, removeBeard);
                            for (int i = 0; i < numComponents; i++)
                            {
                                string componentLine = reader.ReadLine();
                                string[] componentSplit = componentLine.Split(',');

                                int meshid = int.Parse(componentSplit[0]);
                                CMeshTemplate meshtemplate = getMeshTemplate(meshid);

                                // TryParse leaves 0 when the field is not a number, so a blank
                                // texture field looks up texture id 0, which gives null unless a
                                // texture with id 0 exists.
                                int textureid = 0;
                                int.TryParse(componentSplit[1], out textureid);
                                CTextureTemplate textureTemplate = getTextureTemplate(textureid);

                                int gender = int.Parse(componentSplit[2]);
                                int minrange = int.Parse(componentSplit[3]);
                                int maxrange = int.Parse(componentSplit[4]);
                                // Skin underlay is true only for exactly "1".
                                bool skinunderlay = (componentSplit[5] == "1");
                                RACE_TYPE race_type = (RACE_TYPE)int.Parse(componentSplit[6]);
                                int tex1_colour = int.Parse(componentSplit[7]);
                                int texture2id = int.Parse(componentSplit[8]);
                                int _overrideSlot = equipmentSlot;
                                int.TryParse(componentSplit[9], out _overrideSlot);

                                int shaderTemplateID = int.Parse(componentSplit[10]);
                                
                                // Resolves the shader id through the controller's shader manager
                                // during loading.
                                ShaderSpecification shaderSpec = m_Controller.m_shaderManager.getShaderSpec(shaderTemplateID);
                                // The invariant culture makes "0.5" parse the same on machines
                                // whose locale uses a comma as decimal separator.
                                float alphaCutoff = float.Parse(componentSplit[11], System.Globalization.CultureInfo.InvariantCulture);

                                // A second-texture id that no texture template has gives null
                                // here.
                                CTextureTemplate texture2Template = getTextureTemplate(texture2id);
                                modelIDTemplate.addComponent(
                                   meshtemplate,
                                   textureTemplate,
                                   (GENDER)gender,
                                   (RENDER_RANGE)minrange,
                                   (RENDER_RANGE)maxrange,
                                   skinunderlay,
                                   race_type,
                                   tex1_colour,
                                   texture2Template,
                                   shaderSpec,
                                   alphaCutoff);

                            }

                            // Particle lines are read after all of this entry's component lines.
                            // Each whole line is handed, with the slot, to the particle component
                            // constructor to parse.
                            for (int i = 0; i < numParticleComponent; i++)
                            {
                                string componentLine = reader.ReadLine();
                                CModelIDParticleComponent component = new CModelIDParticleComponent(m_Controller, componentLine, equipmentSlot);
                                modelIDTemplate.m_particleComponents.Add(component);
                            }
                            // The slot number is the array index, so the slot enum values used
                            // above must be below 20.
                            m_EquipmentModeIDTemplates[equipmentSlot].Add(modelIDTemplate);
                            break;

                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                        case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:

                            // Face, hair, face accessory and creature skin component lines have
                            // nine fields: mesh, texture, gender, min range, max range, race,
                            // second texture, shader id and alpha cutoff.
                            CModelIDTemplate appearanceModelIDTemplate = new CModelIDTemplate(templateid, npcOnly, keepHair, removeHead, removeBeard);
                            for (int i = 0; i < numComponents; i++)
                            {
                                string componentLine = reader.ReadLine();
                                string[] componentSplit = componentLine.Split(',');

                                int meshid = int.Parse(componentSplit[0]);
                                CMeshTemplate meshtemplate = getMeshTemplate(meshid);

                                // Unlike the equipment branch, int.Parse is used here, so a
                                // non-numeric texture field throws instead of falling back to id
                                // 0.
                                int textureid = int.Parse(componentSplit[1]);
                                CTextureTemplate textureTemplate = getTextureTemplate(textureid);

                                int gender = int.Parse(componentSplit[2]);
                                int minrange = int.Parse(componentSplit[3]);
                                int maxrange = int.Parse(componentSplit[4]);
                                RACE_TYPE race_type = (RACE_TYPE)int.Parse(componentSplit[5]);
                                int texture2id = int.Parse(componentSplit[6]);
                                int shaderTemplateID = int.Parse(componentSplit[7]);
                                float alphaCutoff = float.Parse(componentSplit[8], System.Globalization.CultureInfo.InvariantCulture);

                                // Same shader manager lookup as the equipment branch.
                                ShaderSpecification shaderSpec = m_Controller.m_shaderManager.getShaderSpec(shaderTemplateID);

                                CTextureTemplate texture2Template = getTextureTemplate(texture2id);
                                // These lines have no skin underlay or colour columns, so false
                                // and -1 are passed in their place.
                                appearanceModelIDTemplate.addComponent(
                                   meshtemplate,
                                   textureTemplate,
                                   (GENDER)gender,
                                   (RENDER_RANGE)minrange,
                                   (RENDER_RANGE)maxrange,
                                   false,
                                   race_type,
                                   -1,
                                   texture2Template,
                                   shaderSpec,
                                   alphaCutoff);
                            }

                            // Particle lines follow the component lines, as in the equipment
                            // branch.
                            for (int i = 0; i < numParticleComponent; i++)
                            {
                                string componentLine = reader.ReadLine();
                                CModelIDParticleComponent component = new CModelIDParticleComponent(m_Controller, componentLine, equipmentSlot);
                                appearanceModelIDTemplate.m_particleComponents.Add(component);
                            }
                            // Each entry goes into its full list, and also into the player list
                            // unless it is npcOnly. Creature skins have no player list.
                            switch ((HW_CHARACTER_SLOT_IDS)equipmentSlot)
                            {
                                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                                    m_FaceModelIDTemplates.Add(appearanceModelIDTemplate);
                                    if (!appearanceModelIDTemplate.m_npcOnly)
                                    {
                                        m_PCFaceModelIDTemplates.Add(appearanceModelIDTemplate);
                                    }
                                    break;
                                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                                    m_HairModelIDTemplates.Add(appearanceModelIDTemplate);
                                    if (!appearanceModelIDTemplate.m_npcOnly)
                                    {
                                        m_PCHairModelIDTemplates.Add(appearanceModelIDTemplate);
                                    }
                                    break;
                                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
                                    m_FaceAccessoryModelIDTemplates.Add(appearanceModelIDTemplate);
                                    if (!appearanceModelIDTemplate.m_npcOnly)
                                    {
                                        m_PCFaceAccessoryModelIDTemplates.Add(appearanceModelIDTemplate);
                                    }
                                    break;
                                case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
                                    m_CreatureSkinModelIDTemplates.Add(appearanceModelIDTemplate);
                                    break;
                            }


                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each line has seven fields: skin id, gender, race, then naked, torso, legs and feet texture
    /// ids. Blank lines are not skipped.
    /// </summary>
    public void loadSkinTemplates()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/skins_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string currentLine;

            while ((currentLine = reader.ReadLine()) != null)
            {
                string[] split = currentLine.Split(',');
                int skinid = int.Parse(split[0]);
                int genderid = int.Parse(split[1]);
                RACE_TYPE raceID = (RACE_TYPE)int.Parse(split[2]);
                int nakedTextureID = int.Parse(split[3]);
                // Texture ids are resolved to templates now, so textures must already be loaded;
                // an unknown id stores null in the skin template.
                CTextureTemplate nakedTexture = getTextureTemplate(nakedTextureID);
                int torsoTextureID = int.Parse(split[4]);
                CTextureTemplate torsoTexture = getTextureTemplate(torsoTextureID);
                int legsTextureID = int.Parse(split[5]);
                CTextureTemplate legsTexture = getTextureTemplate(legsTextureID);
                int feetTextureID = int.Parse(split[6]);
                CTextureTemplate feetTexture = getTextureTemplate(feetTextureID);

                CSkinTemplate skintemplate = new CSkinTemplate(skinid, (GENDER)genderid, raceID, nakedTexture, torsoTexture, legsTexture, feetTexture);
                m_SkinTemplates.Add(skintemplate);
            }
        }
    }

    /// <summary>
    /// The file holds a block of four sections, each made of a count line followed by that many
    /// colour lines: hair and beard, creature skin, skin, then equipment component colours.
    /// Whenever more lines follow the last section, a new block begins, and its colours are
    /// appended to the same lists.
    /// </summary>
    public void loadColourTemplates()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/colours_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string currentLine;
            while ((currentLine = reader.ReadLine()) != null)
            {
                // Example: "2", "1,200,150,90,0", "2,40,30,20,1", then "0" three times. This adds
                // hair colours 1 and 2 to the full list, puts only colour 1 in the player list,
                // and leaves the other three sections empty.
                int num = int.Parse(currentLine);
                for (int subcount = 0; subcount < num; subcount++)
                {
                    string colourline = reader.ReadLine();
                    string[] split = colourline.Split(',');
                    int colourid = int.Parse(split[0]);
                    int colourred = int.Parse(split[1]);
                    int colourgreen = int.Parse(split[2]);
                    int colourblue = int.Parse(split[3]);
                    bool npcOnly = (split[4] == "1" ? true : false);

                    CColourTemplate colour = new CColourTemplate(colourid, colourred, colourgreen, colourblue, npcOnly);
                    m_HairAndBeardColourTemplates.Add(colour);
                    if (!npcOnly)
                    {
                        m_PCHairAndBeardColourTemplates.Add(colour);
                    }
                }

                // Each block must contain all four count lines; if the text ends early, ReadLine
                // returns null and int.Parse(null) throws an ArgumentNullException.
                int num2 = int.Parse(reader.ReadLine());
                for (int subcount = 0; subcount < num2; subcount++)
                {
                    string colourline = reader.ReadLine();
                    string[] split = colourline.Split(',');
                    int colourid = int.Parse(split[0]);
                    int colourred = int.Parse(split[1]);
                    int colourgreen = int.Parse(split[2]);
                    int colourblue = int.Parse(split[3]);

                    // Creature skin colours have no npcOnly column and go only into the creature
                    // skin list.
                    CColourTemplate colour = new CColourTemplate(colourid, colourred, colourgreen, colourblue);
                    m_CreatureSkinColourTemplates.Add(colour);
                }

                int rawSkinColsCount = int.Parse(reader.ReadLine());
                for (int subcount = 0; subcount < rawSkinColsCount; subcount++)
                {
                    string colourline = reader.ReadLine();
                    string[] split = colourline.Split(',');
                    int colourid = int.Parse(split[0]);
                    int colourred = int.Parse(split[1]);
                    int colourgreen = int.Parse(split[2]);
                    int colourblue = int.Parse(split[3]);
                    bool npcOnly = (split[4] == "1" ? true : false);

                    // Skin colours, like hair and beard colours, pass npcOnly into the template; the
                    // player skin list below holds the colours where it is false.
                    CColourTemplate colour = new CColourTemplate(colourid, colourred, colourgreen, colourblue, npcOnly);
                    m_SkinColourTemplates.Add(colour);
                    if (!npcOnly)
                    {
                        m_PCSkinColourTemplates.Add(colour);
                    }
                }

                // Equipment component colours also have no npcOnly column; getComponentColour
                // searches this list.
                int equipmentColsCount = int.Parse(reader.ReadLine());
                for (int subcount = 0; subcount < equipmentColsCount; subcount++)
                {
                    string colourline = reader.ReadLine();
                    string[] split = colourline.Split(',');
                    int colourid = int.Parse(split[0]);
                    int colourred = int.Parse(split[1]);
                    int colourgreen = int.Parse(split[2]);
                    int colourblue = int.Parse(split[3]);

                    CColourTemplate colour = new CColourTemplate(colourid, colourred, colourgreen, colourblue);
                    m_ComponentColourTemplates.Add(colour);

                }
            }
        }
    }

    /// <summary>
    /// Each line is the template id, twenty model ID template ids, the base height, and an optional
    /// death drop duration.
    /// </summary>
    public void loadMobAppearanceTemplates()
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/template_list.txt");
        using (System.IO.StringReader reader = new System.IO.StringReader(textFile.text))
        {
            string currentLine;

            while ((currentLine = reader.ReadLine()) != null)
            {
                string[] split = currentLine.Split(',');
                int mobAppearanceTemplate_id = int.Parse(split[0]);

                CMobAppearanceTemplate mobTemplate = new CMobAppearanceTemplate(mobAppearanceTemplate_id);
                // Overwrites all twenty -1 defaults, so a loaded template holds -1 only where the
                // file itself has -1.
                for (int i = 0; i < 20; i++)
                {
                    mobTemplate.m_ModelIDTemplate_Ids[i] = int.Parse(split[i + 1]);
                }
                // A line with fewer than 22 fields throws an IndexOutOfRangeException here.
                mobTemplate.m_baseHeight = float.Parse(split[21], System.Globalization.CultureInfo.InvariantCulture);
                // Example: with 23 fields the duration comes from field 22; with exactly 22 it
                // keeps the default of 1.
                if (split.Length > 22)
                {
                    mobTemplate.m_deathDropDuration = float.Parse(split[22], System.Globalization.CultureInfo.InvariantCulture);
                }

                m_MobAppearanceTemplates.Add(mobTemplate);
            }

        }
    }

    /// <summary>
    /// Linear search that returns the first rig whose id matches, or null.
    /// </summary>
    public CRigNameHolder getRigForID(int rigid)
    {
        for (int i = 0; i < m_rigFiles.Count; i++)
        {
            if (m_rigFiles[i].m_rigTemplateID == rigid)
            {
                return m_rigFiles[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search that returns the first texture with the id, or null. The loaders call it once
    /// per texture field, so loading time grows with the number of lines times the number of
    /// textures.
    /// </summary>
    public CTextureTemplate getTextureTemplate(int textureTemplateID)
    {
        for (int i = 0; i < m_TextureTemplates.Count; i++)
        {
            if (textureTemplateID == m_TextureTemplates[i].m_texture_template_id)
            {
                return m_TextureTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search that returns the first mesh with the id, or null.
    /// </summary>
    public CMeshTemplate getMeshTemplate(int meshTemplateID)
    {
        for (int i = 0; i < m_MeshTemplates.Count; i++)
        {
            if (meshTemplateID == m_MeshTemplates[i].m_mesh_template_id)
            {
                return m_MeshTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Skin id, gender and race must all match. The same skin id under another gender or race is a
    /// separate template, and no match gives null.
    /// </summary>
    public CSkinTemplate GetSkinTemplate(int skinID, GENDER gender, RACE_TYPE race)
    {
        for (int i = 0; i < m_SkinTemplates.Count; i++)
        {
            if (m_SkinTemplates[i].m_skin_id == skinID && m_SkinTemplates[i].m_gender_id == gender && m_SkinTemplates[i].m_race_id == race)
            {
                return m_SkinTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the full face list, so npc-only faces are found too.
    /// </summary>
    public CModelIDTemplate getFaceTemplate(int faceID)
    {
        for (int i = 0; i < m_FaceModelIDTemplates.Count; i++)
        {
            if (m_FaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                return m_FaceModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The slot id indexes the array directly; a value outside 0 to 19 throws an
    /// IndexOutOfRangeException before any search.
    /// </summary>
    public CModelIDTemplate getEquipmentTemplate(int slotID, int equipmentID)
    {
        for (int i = 0; i < m_EquipmentModeIDTemplates[slotID].Count; i++)
        {
            if (m_EquipmentModeIDTemplates[slotID][i].m_modelIDTemplate_id == equipmentID)
            {
                return m_EquipmentModeIDTemplates[slotID][i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the full hair list, npc-only entries included.
    /// </summary>
    public CModelIDTemplate getHairTemplate(int hairID)
    {
        for (int i = 0; i < m_HairModelIDTemplates.Count; i++)
        {
            if (m_HairModelIDTemplates[i].m_modelIDTemplate_id == hairID)
            {
                return m_HairModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the full face accessory list, npc-only entries included.
    /// </summary>
    public CModelIDTemplate getFaceAccessoryTemplate(int faceAccessoryID)
    {
        for (int i = 0; i < m_FaceAccessoryModelIDTemplates.Count; i++)
        {
            if (m_FaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == faceAccessoryID)
            {
                return m_FaceAccessoryModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first creature skin entry with the id, or null.
    /// </summary>
    public CModelIDTemplate getCreatureSkinTemplate(int creatureSkinID)
    {
        for (int i = 0; i < m_CreatureSkinModelIDTemplates.Count; i++)
        {
            if (m_CreatureSkinModelIDTemplates[i].m_modelIDTemplate_id == creatureSkinID)
            {
                return m_CreatureSkinModelIDTemplates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Color is a struct, so a missing id gives white instead of null; callers cannot tell a
    /// missing colour from one that really is white.
    /// </summary>
    public Color getCreatureSkinColour(int creatureSkinColourID)
    {
        for (int i = 0; i < m_CreatureSkinColourTemplates.Count; i++)
        {
            if (m_CreatureSkinColourTemplates[i].m_colour_id == creatureSkinColourID)
            {
                return m_CreatureSkinColourTemplates[i].m_colour;
            }
        }
        return Color.white; ;
    }

    /// <summary>
    /// Face accessory colours are looked up in the hair and beard colour table; there is no
    /// separate accessory colour list.
    /// </summary>
    public Color getFaceAccessoryColor(int faceAccessoryColourID)
    {
        for (int i = 0; i < m_HairAndBeardColourTemplates.Count; i++)
        {
            if (m_HairAndBeardColourTemplates[i].m_colour_id == faceAccessoryColourID)
            {
                return m_HairAndBeardColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Searches the full skin colour list, so npc-only colours resolve too; white when the id is
    /// absent.
    /// </summary>
    public Color getSkinColour(int skinColourID)
    {
        for (int i = 0; i < m_SkinColourTemplates.Count; i++)
        {
            if (m_SkinColourTemplates[i].m_colour_id == skinColourID)
            {
                return m_SkinColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Looks up equipment component colours; white when the id is absent.
    /// </summary>
    public Color getComponentColour(int componentColourID)
    {
        for (int i = 0; i < m_ComponentColourTemplates.Count; i++)
        {
            if (m_ComponentColourTemplates[i].m_colour_id == componentColourID)
            {
                return m_ComponentColourTemplates[i].m_colour;
            }
        }
        return Color.white;
    }


    /// <summary>
    /// Returns null when no skin matches all three keys; otherwise the skin template chooses the
    /// texture name for the slot.
    /// </summary>
    public string getSkinTexture(int slotID, int skinID, GENDER gender, RACE_TYPE race)
    {
        CSkinTemplate skin = GetSkinTemplate(skinID, gender, race);
        if (skin != null)
        {
            return skin.getSkinTextureName(slotID);
        }
        return null;
    }

    #region PlayerCustomization
    /// <summary>
    /// Finds the face in the player list and returns the id after it, wrapping at the end. Example:
    /// ids 4, 7, 9 and faceID 9 give index 2, then 3, which wraps to 0, so 4 is returned. An id not
    /// in the list leaves the index at 0, so the second entry, 7, is returned. An empty list fails
    /// when it is indexed.
    /// </summary>
    public int getNextValidFace(int faceID)
    {
        int faceIndex = 0;
        for (int i = 0; i < m_PCFaceModelIDTemplates.Count; i++)
        {
            if (m_PCFaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                faceIndex = i;
                break;
            }
        }
        faceIndex++;
        if (faceIndex >= m_PCFaceModelIDTemplates.Count)
        {
            faceIndex = 0;
        }
        return m_PCFaceModelIDTemplates[faceIndex].m_modelIDTemplate_id;
    } 
    
    /// <summary>
    /// Mirror of getNextValidFace. With ids 4, 7, 9, faceID 4 gives index 0, then -1, which wraps
    /// to 2, so 9 is returned. An id not in the list also starts at 0, so the last entry is
    /// returned.
    /// </summary>
    public int getPrevValidFace(int faceID)
    {
        int faceIndex = 0;
        for (int i = 0; i < m_PCFaceModelIDTemplates.Count; i++)
        {
            if (m_PCFaceModelIDTemplates[i].m_modelIDTemplate_id == faceID)
            {
                faceIndex = i;
                break;
            }
        }
        faceIndex--;
        if (faceIndex < 0)
        {
            faceIndex = m_PCFaceModelIDTemplates.Count - 1;
        }
        return m_PCFaceModelIDTemplates[faceIndex].m_modelIDTemplate_id;
    } 
    /// <summary>
    /// Same wrap-around stepping over the player skin colours, which exclude npc-only colours. An
    /// unknown id behaves like the first entry, so the second colour is returned.
    /// </summary>
    public int getNextValidSkinColour(int skinColourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCSkinColourTemplates.Count; i++)
        {
            if (m_PCSkinColourTemplates[i].m_colour_id == skinColourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex++;
        if (colIndex >= m_PCSkinColourTemplates.Count)
        {
            colIndex = 0;
        }
        return m_PCSkinColourTemplates[colIndex].m_colour_id;
    } 
    
    /// <summary>
    /// Steps backward through the player skin colours, wrapping from the first to the last; an
    /// unknown id returns the last colour.
    /// </summary>
    public int getPrevValidSkinColour(int skinColourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCSkinColourTemplates.Count; i++)
        {
            if (m_PCSkinColourTemplates[i].m_colour_id == skinColourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex--;
        if (colIndex < 0)
        {
            colIndex = m_PCSkinColourTemplates.Count - 1;
        }
        return m_PCSkinColourTemplates[colIndex].m_colour_id;
    } 

    /// <summary>
    /// Steps forward through the player hair list with the same wrap and unknown-id rules as
    /// getNextValidFace.
    /// </summary>
    public int getNextValidHair(int hairid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairModelIDTemplates.Count; i++)
        {
            if (m_PCHairModelIDTemplates[i].m_modelIDTemplate_id == hairid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex++;
        if (colIndex >= m_PCHairModelIDTemplates.Count)
        {
            colIndex = 0;
        }
        return m_PCHairModelIDTemplates[colIndex].m_modelIDTemplate_id;
    } 
    /// <summary>
    /// Steps backward through the player hair list; an unknown id returns the last hair.
    /// </summary>
    public int getPrevValidHair(int hairid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairModelIDTemplates.Count; i++)
        {
            if (m_PCHairModelIDTemplates[i].m_modelIDTemplate_id == hairid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex--;
        if (colIndex < 0)
        {
            colIndex = m_PCHairModelIDTemplates.Count - 1;
        }
        return m_PCHairModelIDTemplates[colIndex].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Steps forward through the player hair and beard colours, the same list the accessory colour
    /// helpers step through.
    /// </summary>
    public int getNextValidHairColour(int haircolourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; i++)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == haircolourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex++;
        if (colIndex >= m_PCHairAndBeardColourTemplates.Count)
        {
            colIndex = 0;
        }
        return m_PCHairAndBeardColourTemplates[colIndex].m_colour_id;
    }
    
    /// <summary>
    /// Steps backward through the player hair and beard colours; an unknown id returns the last
    /// colour.
    /// </summary>
    public int getPrevValidHairColour(int haircolourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; i++)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == haircolourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex--;
        if (colIndex < 0)
        {
            colIndex = m_PCHairAndBeardColourTemplates.Count - 1;
        }
        return m_PCHairAndBeardColourTemplates[colIndex].m_colour_id;
    } 
    
    /// <summary>
    /// Steps backward through the player face accessories; an unknown id returns the last
    /// accessory.
    /// </summary>
    public int getPrevValidAccessory(int accessoryid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCFaceAccessoryModelIDTemplates.Count; i++)
        {
            if (m_PCFaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == accessoryid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex--;
        if (colIndex < 0)
        {
            colIndex = m_PCFaceAccessoryModelIDTemplates.Count - 1;
        }
        return m_PCFaceAccessoryModelIDTemplates[colIndex].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Steps forward through the player face accessories; an unknown id returns the second
    /// accessory, or the first when there is only one.
    /// </summary>
    public int getNextValidAccessory(int accessoryid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCFaceAccessoryModelIDTemplates.Count; i++)
        {
            if (m_PCFaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == accessoryid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex++;
        if (colIndex >= m_PCFaceAccessoryModelIDTemplates.Count)
        {
            colIndex = 0;
        }
        return m_PCFaceAccessoryModelIDTemplates[colIndex].m_modelIDTemplate_id;
    }
    
    /// <summary>
    /// Accessory colours come from the same player hair and beard colour list, so this walks in
    /// step with getPrevValidHairColour.
    /// </summary>
    public int getPrevValidAccessoryColour(int accessoryColourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; i++)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == accessoryColourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex--;
        if (colIndex < 0)
        {
            colIndex = m_PCHairAndBeardColourTemplates.Count - 1;
        }
        return m_PCHairAndBeardColourTemplates[colIndex].m_colour_id;
    } 
    
    /// <summary>
    /// Uses the same list as getNextValidHairColour and gives the same result for the same id.
    /// </summary>
    public int getNextValidAccessoryColour(int accessoryColourid)
    {
        int colIndex = 0;
        for (int i = 0; i < m_PCHairAndBeardColourTemplates.Count; i++)
        {
            if (m_PCHairAndBeardColourTemplates[i].m_colour_id == accessoryColourid)
            {
                colIndex = i;
                break;
            }
        }
        colIndex++;
        if (colIndex >= m_PCHairAndBeardColourTemplates.Count)
        {
            colIndex = 0;
        }
        return m_PCHairAndBeardColourTemplates[colIndex].m_colour_id;
    }
    /// <summary>
    /// The index is drawn against the player list count, so only faces that are not npc-only can be
    /// picked.
    /// </summary>
    public int getRandomFace()
    {
        int faceIndex = CommonValues.m_rand.Next(m_PCFaceModelIDTemplates.Count);
        return m_PCFaceModelIDTemplates[faceIndex].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Picks from player skin colours only, never from npc-only ones.
    /// </summary>
    public int getRandomSkinColour()
    {
        int skinColourIndex = CommonValues.m_rand.Next(m_PCSkinColourTemplates.Count); ;
        return m_PCSkinColourTemplates[skinColourIndex].m_colour_id;
    }

    /// <summary>
    /// Picks from the player hair list only.
    /// </summary>
    public int getRandomHair()
    {
        int hairIndex = CommonValues.m_rand.Next(m_PCHairModelIDTemplates.Count); ;
        return m_PCHairModelIDTemplates[hairIndex].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Picks from the player hair and beard colour list, which also serves accessory colours.
    /// </summary>
    public int getRandomHairColour()
    {
        int hairColIndex = CommonValues.m_rand.Next(m_PCHairAndBeardColourTemplates.Count); ;
        return m_PCHairAndBeardColourTemplates[hairColIndex].m_colour_id;
    }

    /// <summary>
    /// Picks from the player face accessory list only.
    /// </summary>
    public int getRandomAccessory()
    {
        int accessoryIndex = CommonValues.m_rand.Next(m_PCFaceAccessoryModelIDTemplates.Count); ;
        return m_PCFaceAccessoryModelIDTemplates[accessoryIndex].m_modelIDTemplate_id;
    }

    /// <summary>
    /// Searches the full face list; the first entry with the id decides by its npcOnly flag, and an
    /// id that is not found gives false.
    /// </summary>
    public bool getFaceIsValidForPlayer(int modelID)
    {
        bool retVal = false;
        for (int i = 0; i < m_FaceModelIDTemplates.Count; i++)
        {
            if (m_FaceModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                if (!m_FaceModelIDTemplates[i].m_npcOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Searches the full skin colour list; the first match decides by its npcOnly flag, and an
    /// unknown id gives false.
    /// </summary>
    public bool getSkinColourIsValidForPlayer(int modelID)
    {
        bool retVal = false;
        for (int i = 0; i < m_SkinColourTemplates.Count; i++)
        {
            if (m_SkinColourTemplates[i].m_colour_id == modelID)
            {
                if (!m_SkinColourTemplates[i].m_npcOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Searches the full hair list; the first match decides by its npcOnly flag, and an unknown id
    /// gives false.
    /// </summary>
    public bool getHairIsValidForPlayer(int modelID)
    {
        bool retVal = false;
        for (int i = 0; i < m_HairModelIDTemplates.Count; i++)
        {
            if (m_HairModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                if (!m_HairModelIDTemplates[i].m_npcOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// The result depends on the m_npcOnly stored in the hair and beard colour template. The loader
    /// builds those templates with the flag, and it also sorts them into the player list
    /// separately.
    /// </summary>
    public bool getHairColourIsValidForPlayer(int modelID)
    {
        bool retVal = false;
        for (int i = 0; i < m_HairAndBeardColourTemplates.Count; i++)
        {
            if (m_HairAndBeardColourTemplates[i].m_colour_id == modelID)
            {
                if (!m_HairAndBeardColourTemplates[i].m_npcOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Searches the full face accessory list; the first match decides by its npcOnly flag, and an
    /// unknown id gives false.
    /// </summary>
    public bool getAccessoryIsValidForPlayer(int modelID)
    {
        bool retVal = false;
        for (int i = 0; i < m_FaceAccessoryModelIDTemplates.Count; i++)
        {
            if (m_FaceAccessoryModelIDTemplates[i].m_modelIDTemplate_id == modelID)
            {
                if (!m_FaceAccessoryModelIDTemplates[i].m_npcOnly)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        return retVal;
    }
    #endregion

    /// <summary>
    /// Linear search that returns the first mob appearance template with the id, or null.
    /// </summary>
    public CMobAppearanceTemplate getMobAppearanceTemplate(int templateID)
    {
        for (int i = 0; i < m_MobAppearanceTemplates.Count; i++)
        {
            if (m_MobAppearanceTemplates[i].m_mobAppearanceTemplate_id == templateID)
            {
                return m_MobAppearanceTemplates[i];
            }
        }
        return null;
    }
}
