/*
 * Wraps loaded resources for the animation system. CBaseResource ties a resource to its
 * CBGLoadingTask. CAnimationObject provides one clip, either preloaded from its bundle at
 * construction or fetched on demand from an AnimationCache. CBasicAnimationSet maps slot numbers
 * to CAnimationObjects obtained through CResourceManager and reads clips via the static
 * CController.m_AnimationCache. AnimationCache holds up to a fixed number of clips and evicts the
 * entry with the oldest timestamp when full.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
public class CBaseResource {

   
    public RESOURCE_TYPE m_ResourceType;
    public string m_ResourceFilename;
	public CBGLoadingTask m_loadingTask;
    /// <summary>
    /// Starts at 1 when the resource is constructed.
    /// </summary>
    public int m_RefCount;


	public CBaseResource()
	{
		m_ResourceFilename = string.Empty;
		m_RefCount = 1;
	}
	
	public void decreaseLoaderReference()
	{
		// Stages below 3 are PreInit, LoadingWWW and LoadingAsset. Only a load still in progress
		// gives back its reference, and dispose then unloads the bundle if no reference remains.
		if ((int) m_loadingTask.m_LoadingStage < 3)

		{
			m_loadingTask.dereference();
		}
		m_loadingTask.dispose();
	}
    /* setting the resource filename is nice for handling things like audio, where the asset discovery mechanism doesnt always return
     * the filename the resource is expecting
     */
	public void setFilename(string filename)
	{
		m_ResourceFilename = filename;
	}
}

internal class CAnimationObject : CBaseResource
{
    public GameObject m_GameObject;
    
    
    
    private AnimationClip m_AnimationClip;
    private  CAnimationFileNameIDStorage m_fileStorage;
    
    /// <summary>
    /// Caches only a positive result, so a found clip is never looked up again.
    /// </summary>
    private bool m_found = false;
	
	/// <summary>
	/// When preloading, the bundle is loaded at once and its main GameObject kept. UnloadFalse then
	/// drops the bundle but keeps the loaded object, and the clip named like the file is taken from
	/// that object's Animation component.
	/// </summary>
	internal CAnimationObject(CAnimationFileNameIDStorage fileStorage)
	{
		m_ResourceType = RESOURCE_TYPE.ANIM_RESOURCE;
        setFilename(fileStorage.m_fileName);
        m_fileStorage = fileStorage;
        if (fileStorage.m_preload)
        {
            m_loadingTask = new CBGLoadingTask(fileStorage.m_fileName, typeof(GameObject), CBGLoadingTask.Priority.Immediate);
            if (m_loadingTask.m_assetBundle  != null)
            {
                m_GameObject = (GameObject)m_loadingTask.getAsset();
                m_loadingTask.UnloadFalse();
            }
            if (m_GameObject != null)
            {
                m_AnimationClip = m_GameObject.animation.GetClip(fileStorage.m_fileName);
                if (m_AnimationClip != null)
                {
                    m_found = true;
                    
                }
            }
        }
        
	}
    /// <summary>
    /// Preloaded objects return their stored clip. Others ask the cache, which may load the clip
    /// and evict another entry.
    /// </summary>
    internal AnimationClip getAnimationClip(AnimationCache cache)
    {
        if (m_fileStorage.m_preload)
        {
            return m_AnimationClip;
        }
        else
        {
            return cache.getAnimationClip(m_fileStorage);
            

        }
    }
    /// <summary>
    /// A miss is not remembered, so the next call checks again; for clips that are not preloaded,
    /// that check can load a bundle through the cache.
    /// </summary>
    internal bool isAvailable(AnimationCache animationCache)
    {
        if (m_found)
        {
            return true;
        }
        if (m_fileStorage.m_preload)
        {
            m_found = m_AnimationClip != null;
        }
        else
        {
            m_found = animationCache.getAnimationClip(m_fileStorage) != null;
        }
        return m_found;

    }
}

public class CBasicAnimationSet
{
    /// <summary>
    /// Initial number of null slots; SetAnimation grows the list past this when needed.
    /// </summary>
    private const int BASIC_ANIMATIONS_LENGTH = 30;
    int m_typeID;
    int m_animationSetID;
    GameObject m_rigObject;
    int m_numberOfAttackAnims;
    private CAnimationManager m_animationManager;
    private CResourceManager m_resourceManager;
    private System.Collections.Generic.List<CAnimationObject> m_animationArray;

    internal CBasicAnimationSet(int animationSetID, CResourceManager resourceManager, CAnimationManager animationManager)
    {
        NilAllPointers();
        SetUp(animationSetID, resourceManager, animationManager);
    }

    #region Constructors

    /// <summary>
    /// Pre-fills the list with 30 nulls so slots 0 to 29 can be assigned by index without growing
    /// it first.
    /// </summary>
    void NilAllPointers()
    {
        m_animationArray = new System.Collections.Generic.List<CAnimationObject>(BASIC_ANIMATIONS_LENGTH);
        m_animationSetID = 0;
        m_numberOfAttackAnims = 0;
        m_animationManager = null;
        m_resourceManager = null;

        for (int i = 0; i < BASIC_ANIMATIONS_LENGTH; i++)
        {
            m_animationArray.Add(null);
        }
    }

    void SetUp(int animationSetID, CResourceManager resourceManager, CAnimationManager animationManager)
    {
        m_animationSetID = animationSetID;
        m_animationManager = animationManager;
        m_resourceManager = resourceManager;
    }

    #endregion

    /// <summary>
    /// retrieves animation based on setting and number
    /// </summary>
    /// <param name="animationNumber"></param>
    /// <returns></returns>
    internal AnimationClip GetAnimation(int animationNumber)
    {
        // Negative, out-of-range or unset slots give null instead of throwing.
        if (animationNumber < m_animationArray.Count && animationNumber >= 0)
        {
            if (m_animationArray[animationNumber] != null)
            {
                return m_animationArray[animationNumber].getAnimationClip(CController.m_AnimationCache);
            }
        }
        return null;
    }
    /// <summary>
    /// determines if an animation is available, that's all
    /// </summary>
    /// <param name="animationNumber"></param>
    /// <returns></returns>
    public bool isAvailable(int animationNumber)
    {
        if (animationNumber < m_animationArray.Count && animationNumber >= 0)
        {
            if (m_animationArray[animationNumber] != null)
            {
                return  m_animationArray[animationNumber].isAvailable(CController.m_AnimationCache);
            }
        }
        return false;
    }
    internal GameObject GetObject()
    {
        return m_rigObject;
    }


    internal AnimationClip GetAttackAnimation()
    {
        if (m_numberOfAttackAnims <= 0)
        {
            return null;
        }
        // Attack clips sit in slots 7 to 9. With two counted, Next(2) yields 0 or 1, so slot 7 or
        // 8 is chosen.
        int id = 7;                                                             // Animations are not offset
        id += CommonValues.m_rand.Next(m_numberOfAttackAnims);
        AnimationClip returnAnim = GetAnimation(id);
        return returnAnim;
    }

    public void SetAnimation(int animationID, int animationNumber)
    {
        if (animationNumber < 0)
        {
            return;
        }

        // Get Init info for this animation - will contain resource & priority type
        CAnimationFileNameIDStorage animation = m_animationManager.GetAnimationInfoForID(animationID);
        if (animation == null)
        {
            return;
        }

        // Get the animation Object;
        CAnimationObject animationResource = (CAnimationObject)m_resourceManager.addAnimResource(animation);

        if (animationResource == null)
        {
            return;
        }

        // The first registered resource's GameObject becomes the rig, and later ones do not
        // replace it.
        if (m_rigObject == null)
        {
            m_rigObject = animationResource.m_GameObject;
        }

        // While there are too few animations, pad out with nulls
        while (animationNumber >= m_animationArray.Count)
        {
            m_animationArray.Add(null);
        }

        m_animationArray[animationNumber] = animationResource;
        // for now, count how many attack animations we have
        if (animationNumber >= 7 && animationNumber <= 9)
        {
            m_numberOfAttackAnims = 0;
            for (int i = 7; i <= 9; i++)
            {
                if (m_animationArray[i] != null)
                {
                    m_numberOfAttackAnims++;
                }
                else
                {
                    return;                                 // our other animations are not set yet
                }
            }
        }

    }
}
internal class AnimationCacheObject
{
    internal string m_filename;
    internal int m_fileID;
    /// <summary>
    /// Set from Lidgren's NetTime.Now when the entry is created; eviction compares these values.
    /// </summary>
    internal double timestamp;
    internal UnityEngine.AnimationClip m_clip;
    internal UnityEngine.AssetBundle m_assetBundle;
    public AnimationCacheObject()
    {

    }
    public void dispose()
    {
        if (m_assetBundle != null)
        {
            m_assetBundle.Unload(true);
            m_assetBundle = null;
        }
    }
}
internal class AnimationCache
{
    private int m_CacheSize;
    List<AnimationCacheObject> m_AnimationCache;

    internal AnimationCache(int cacheSize)
    {
        m_CacheSize = cacheSize;
        m_AnimationCache = new List<AnimationCacheObject>(cacheSize);
    }

    /// <summary>
    /// Matches on m_fileID only. A hit returns the stored clip, even a null one, without reloading.
    /// </summary>
    internal AnimationClip getAnimationClip(CAnimationFileNameIDStorage fileStorage)
    {
        for (int idx = 0; idx < m_AnimationCache.Count; idx++)
        {
            if (m_AnimationCache[idx].m_fileID == fileStorage.m_fileID)
            {
                if (m_AnimationCache[idx].m_clip != null)
                {
                    return m_AnimationCache[idx].m_clip;
                }
                else
                {
                    return null;
                }
            }
        }
        // kill the oldest clip
        if (m_AnimationCache.Count >= m_CacheSize)
        {
            int oldestEntryIndex = 0;
            for (int idx = 1; idx < m_AnimationCache.Count; idx++)
            {
                if (m_AnimationCache[oldestEntryIndex].timestamp > m_AnimationCache[idx].timestamp)
                {
                    oldestEntryIndex = idx;
                }
            }
            m_AnimationCache[oldestEntryIndex].dispose();
            m_AnimationCache.RemoveAt(oldestEntryIndex);
        }

        AnimationCacheObject cacheObject = new AnimationCacheObject();
        cacheObject.m_filename = fileStorage.m_fileName;
        cacheObject.m_fileID = fileStorage.m_fileID;
        cacheObject.timestamp = NetTime.Now;
		
        // get it
        cacheObject.m_assetBundle = CUtilities.loadUncompressedImmediate(typeof(UnityEngine.GameObject), fileStorage.m_fileName);
         UnityEngine.GameObject gameObj=null;
        if (cacheObject.m_assetBundle != null)
        {
            gameObj = (GameObject)cacheObject.m_assetBundle.mainAsset;
            cacheObject.m_assetBundle.Unload(false);
            cacheObject.m_assetBundle = null;
        }
        if (gameObj != null)
        {
            cacheObject.m_clip = gameObj.animation.GetClip(fileStorage.m_fileName);
        }
        // put it into the cache
        m_AnimationCache.Add(cacheObject);
        return cacheObject.m_clip;
    }
    /// <summary>
    /// Unloads every entry's bundle, if one is still held, then empties the list; the next lookup
    /// reloads from disk.
    /// </summary>
    internal void clearCache()
    {
        for (int idx = 0; idx < m_AnimationCache.Count; idx++)
        {
           m_AnimationCache[idx].dispose(); 
         }
        m_AnimationCache.Clear();
    }
}
