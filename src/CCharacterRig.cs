using UnityEngine;
using System.IO;


/// <summary>
/// <para>This class reads in details of a character's rig that will be used to create an Unity Rig</para>
/// </summary>
class CCharacterRig : CBaseResource
{

    /// <summary>
    /// <para> Used to store the unique identifier for this character rig</para>
    /// </summary>
    private int m_characterRigID;

    /// <summary>
    /// <para> An array of animation clips that have been retrieved from the rig file</para>
    /// </summary>
    private CRigAnimationHolder m_animations;

    /// <summary>
    /// <para> Pointer to the resource manager</para>
    /// </summary>
    private CResourceManager m_resourceManager;

    /// <summary>
    /// <para> Pointer to the animation manager</para>
    /// </summary>
    private CAnimationManager m_animationManager;

    /// <summary>
    /// Filled from the animation holder after the rig file is read; may stay null.
    /// </summary>
    private GameObject m_rigObject;

    /// <summary>
    /// Names of every Transform under the rig object, inactive ones included, in
    /// GetComponentsInChildren order, root first.
    /// </summary>
    public string[] m_rigBoneNames;

    /// <summary>
    /// <para> The number of joints that this character rig supports</para>
    /// </summary>
    private int m_num_joints;

    /// <summary>
    /// <para> This is the information required to exactly map the inverse bind pose matrices
    ///  to the bones in an Unity3d Rig.</para>
    /// </summary>
    private Matrix4x4 m_invMatrices;

    /// <summary>
    /// Looked up from the first line of the rig file; null when that ID is unknown to the animation
    /// manager.
    /// </summary>
    public CRigFileIDStorage m_baseRigInfo;

    /// <summary>
    /// <para>Constructs a character rig</para>
    /// </summary>
    /// <param name="resourceManager">pointer to the resource manager</param>
    /// <param name="animationManager">pointer to the animation manager</param>
    /// <param name="filename">name off the rig file to read in</param>
    /// <param name="characterRigID">the unique identifier for this character rig</param>
    internal CCharacterRig(CResourceManager resourceManager, 
                           CAnimationManager animationManager, 
                           string filename, 
                           int characterRigID)
    {
        // Clears fields before SetUp so reading the file starts from a known empty state.
        NilAllPointers();
        SetUp(resourceManager, animationManager, filename, characterRigID);
    }

    /// <summary>
    /// Same holder that GetAnimationHolder returns.
    /// </summary>
    internal CRigAnimationHolder Animations
    {
        get { return m_animations; }
    }

    /// <summary>
    /// <para> Sets all pointers to NULL</para>
    /// </summary>
    private void NilAllPointers()
    {
        m_animations = null;

        m_resourceManager = null;
        m_animationManager = null;

        // Nothing shown sets this again, so GetNumJoints reports 0.
        m_num_joints = 0;
    }

    /// <summary>
    /// <para>Sets up the character rig</para>
    /// </summary>
    /// <param name="resourceManager">pointer to the resource manager</param>
    /// <param name="animationManager">pointer to the animation manager</param>
    /// <param name="filename">name off the rig file to read in</param>
    /// <param name="characterRigID">the unique identifier for this character rig</param>
    private void SetUp(CResourceManager resourceManager, 
                       CAnimationManager animationManager, 
                       string filename,
                       int characterRigID)
    {
        // Marks this resource as a rig before the file is read.
        m_ResourceType = RESOURCE_TYPE.RIG_RESOURCE;

        m_resourceManager = resourceManager;
        m_animationManager = animationManager;
        

        m_characterRigID = characterRigID;

        // Needs both managers set first, because reading calls into the animation manager and
        // builds the holder from them.
        ReadCharacterRigFromFile(filename);
    }

    /// <param name="filename">not in use, may be in the future</param>
    public void ReadJointsFromBaseRig(string filename)
    {

    }

    /// <summary>
    /// <para> Reads in a character rig from a character rig file</para>
    /// </summary>
    /// <param name="filename"> the name of the character rig file</param>
    public void ReadCharacterRigFromFile(string filename)
    {
        setFilename(filename);

        // The holder is kept if one exists, so rereading a file adds animations to the existing
        // sets.
        if (m_animations == null)
        {
            m_animations = new CRigAnimationHolder(m_resourceManager, m_animationManager);
        }
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + filename + ".txt");
        
        using (StringReader reader = new StringReader(textFile.text))
        {
            // Line 0 holds the base rig ID; every later line is "set=id,id,...". For example
            // "2=5,9" adds animation 5 at index 0 and 9 at index 1 of set 2.
            int currentLine = 0;
            while (true)
            {
                string inputString = reader.ReadLine();
                if (inputString == null)
                {
                    break;
                }
                if (currentLine > 0)
                {
                    int section = -1;
                    string aSetString = null;
                    string[] sectionSplit = inputString.Split('=');
                    // Lines without "=" are skipped; the section stays -1 and no animations are
                    // added.
                    if (sectionSplit.Length > 1)
                    {
                        string sectionString = sectionSplit[0];
                        // Throws if the part before "=" is not an integer.
                        section = int.Parse(sectionString);
                        aSetString = sectionSplit[1];
                    }

                    if (aSetString == null)
                    {
                        continue;
                    }

                    string[] splitString = aSetString.Split(',');

                    int amountOfSplits = splitString.Length;
                    // The position in the comma list becomes the animation number within the set.
                    for (int c = 0; c < amountOfSplits; c++)
                    {
                        string stringID = splitString[c];
                        int animationID = int.Parse(stringID);
                        m_animations.AddAnimation(c, animationID, section);
                    }
                }
                else
                {
                    // Throws if the first line is not an integer, even when the rest of the file
                    // is valid.
                    int baseRigID = int.Parse(inputString);
                    m_baseRigInfo = m_animationManager.GetRigInfoForID(baseRigID);
                    if (m_baseRigInfo != null)
                    {
                        ReadJointsFromBaseRig(m_baseRigInfo.m_fileName);
                    }
                }

                currentLine++;

            }
        }

        // Bone names are read only after all lines are parsed, from whatever rig object the holder
        // then reports.
        m_rigObject = m_animations.getRigObject();
        if (m_rigObject != null)
        {
            Component[] boneArray = m_rigObject.GetComponentsInChildren(typeof(Transform), true);
            m_rigBoneNames = new string[boneArray.Length];
            for (int c = 0; c < boneArray.Length; c++)
            {
                m_rigBoneNames[c] = boneArray[c].name;
            }
        }
        else
        {
            Debug.Log("no rig object for " + filename);
        }

    }

    /// <summary>
    /// <para>Gets the number of joints that this rig supports</para>
    /// </summary>
    /// <returns>number of joints that this rig has</returns>
    public int GetNumJoints()
    {
        return m_num_joints;
    }

    /// <summary>
    /// <para> Gets the specified animation from the animation holder</para>
    /// </summary>
    /// <param name="animationNumber"> animation to return</param>
    /// <param name="setID"> the set or model of animations that this rig uses</param>
    /// <returns> an Unity3d AnimationClip</returns>
    public AnimationClip GetAnimation(int animationNumber, int setID)
    {
        // Throws if the holder was never created; GetAnimationAvailable is the null-checked form.
        return m_animations.GetAnimation(animationNumber, setID);
    }

    /// <summary>
    /// <para> Gets the specified animation from the animation holder</para>
    /// </summary>
    /// <param name="setID"> the set or model of animations that this rig uses</param>
    /// <returns> an Unity3d AnimationClip</returns>
    public AnimationClip GetAttackAnimation(int setID)
    {
        return m_animations.GetAttackAnimation(setID);
    }

    /// <summary>
    /// <para> Sets the rig identifier for this character</para>
    /// </summary>
    /// <param name="newVal"> new value for the rig ID to use</param>
    public void SetRigID(int newVal)
    {
        m_characterRigID = newVal;
    }

    /// <summary>
    /// <para> Retrieves the rig identifier for this character</para>
    /// </summary>
    /// <returns>the character rig ID</returns>
    public int GetRigID()
    {
        return m_characterRigID;
    }

    public GameObject getRigObject()
    {
        return m_rigObject;
    }

    /// <summary>
    /// Returns false when there is no holder rather than throwing.
    /// </summary>
    public bool GetAnimationAvailable(int animationNumber, int setID)
    {
        bool animationAvailable = false;
        if(m_animations != null)
        {
            animationAvailable = m_animations.AnimationAvailable(animationNumber, setID);
        }
        return animationAvailable;
    }

    public CRigAnimationHolder GetAnimationHolder()
    {
        return m_animations;
    }
}
