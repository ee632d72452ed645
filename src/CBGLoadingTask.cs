/*
 * Loads one Unity asset bundle, whose file name is built from the object type and file name, and
 * keeps its asset. Immediate priority loads synchronously in the constructor through
 * CUtilities.loadUncompressedImmediate. Low and High only build a StreamingAssets path and leave
 * the work to repeated update calls, which move through PreInit, LoadingWWW and LoadingAsset to
 * CompleteSuccess or CompleteFailed. m_references counts users: dereference lowers it, and once it
 * is zero or below, update and dispose unload the bundle together with its loaded objects.
 */
using System;
using UnityEngine;
using Ionic.Zlib;


/// <summary>
/// Loads an asset bundle either immediately or in the background through a WWW object,
/// and holds a reference to the loaded asset.
/// </summary>
public class CBGLoadingTask {
    public enum LoadingStage
    {
       PreInit,
       LoadingWWW,
       LoadingAsset,
       CompleteSuccess,
       CompleteFailed,
    }
    public enum Priority
    {
        Low,
        High,
        Immediate,
    }	
	public Type m_objectType;
	public string m_filename;
	private WWW  m_www;
	public AssetBundle m_assetBundle;
	/// <summary>
	/// Starts at 1 for Low and High tasks and at 0 for Immediate ones.
	/// </summary>
	public int m_references;
    public Priority m_priority;
    public LoadingStage m_LoadingStage;

    private UnityEngine.Object m_asset;

	private string m_fullPath;
	private AssetBundleRequest m_request;
	private string m_error;
	

	public CBGLoadingTask(string filename,System.Type objectType, Priority priority)
	{
        m_priority = priority;
        // Immediate tasks keep m_references at 0, and dereference ignores them. As a result, a
        // later dispose or update unloads their bundle straight away.
        if (priority != Priority.Immediate)
        {
            m_references = 1;
        }
		m_objectType= objectType;
		m_filename = filename;
        if (priority == Priority.Immediate)
        {
            m_assetBundle = CUtilities.loadUncompressedImmediate(objectType, filename);
            if (m_assetBundle != null)
            {
                m_asset = m_assetBundle.mainAsset;
                m_LoadingStage = LoadingStage.CompleteSuccess;
            }
            else
            {
                Debug.LogError("Loading stage failed to complete");
                m_LoadingStage = LoadingStage.CompleteFailed;
            }
        }
        else
        {

            if (Application.platform == RuntimePlatform.Android)
            {

                m_fullPath = Application.streamingAssetsPath + "/" +
                            objectType.Name + "_" +
                            m_filename + ".unity3d";
            }
            else
            {
                m_fullPath = "file:///" + Application.streamingAssetsPath + "/" +
                            objectType.Name + "_" +
                            m_filename + ".unity3d";

            }
        }
	}
    public UnityEngine.Object Asset
    {
        get
        {
            return m_asset; 
        }
    }
	public void dereference()
	{
        if (m_priority != Priority.Immediate)
        {
            m_references--;
        }

	}
    public void UnloadFalse()
    {
        if (m_assetBundle != null)
        {
            m_assetBundle.Unload(false);
            m_assetBundle = null;
        }
    }
	public UnityEngine.Object getAsset()
	{
		if (m_asset!= null)
		{
			return m_asset;
		}
		if (m_assetBundle!= null) 
		{
			return m_assetBundle.mainAsset;
		}
		Debug.LogError("Couldn't find asset or assetbundle for "+m_filename);

		return null;
	}
	public void dispose()
	{
		if (m_references <= 0)
		{
			if (m_assetBundle != null)
			{
				m_assetBundle.Unload(true);
				m_assetBundle = null;
				m_asset = null;
			}
            m_request = null;
		}
	}

	/// <summary>
	/// Returns true when the task is finished with: either the references are gone and it has been
	/// reset to PreInit, or the load failed. It returns false while loading and after success.
	/// </summary>
	public bool update ()
	{
		if (m_references <= 0)
		{
			dispose();
            if (m_www != null)
            {
                CUtilities.logDebug("found outstanding www for " + m_filename);
                m_www.Dispose();
                m_www = null;
            }
            m_LoadingStage = LoadingStage.PreInit;
            return true;
		}

		switch (m_LoadingStage)
		{
		case LoadingStage.PreInit: 
            m_www = new WWW(m_fullPath);
                // Making sure models have their own thread priorities so we render them ASAP
            if (m_priority == Priority.High)
            {
                m_www.threadPriority = ThreadPriority.High;
            }
			m_LoadingStage = LoadingStage.LoadingWWW;
			break;
		case LoadingStage.LoadingWWW:
            if (m_www == null)
            {
				Debug.LogError ("www stream == null");
			}
			
			if (m_www.isDone)
			{
				if (m_www.assetBundle == null) 
				{
					m_error = "Asset failed to load " + m_filename;
					Debug.LogError(m_error);
					m_LoadingStage = LoadingStage.CompleteFailed;
                    m_references = 0;
                    m_www.Dispose();
                    m_www = null;
                    return true;
				}
				else
				{
                    m_assetBundle = m_www.assetBundle;
					// The WWW is disposed once its bundle is taken; the asset is then loaded
					// asynchronously by name and type from that bundle.
					m_request = m_assetBundle.LoadAsync(m_filename,m_objectType);
					m_LoadingStage = LoadingStage.LoadingAsset;
                    m_www.Dispose();
                    m_www = null;
				}
			}
			else
			{
				if (m_www.error != null) 
				{
				    Debug.LogError("WWW returned an error " + m_www.error + " for " + m_filename); 
					m_error = m_www.error;			
					m_LoadingStage = LoadingStage.CompleteFailed;
                    m_references = 0;
                    m_www.Dispose();
                    m_www = null;
                    return true;
	        	}
			}
			break;
		case LoadingStage.LoadingAsset:
			if (m_request != null && m_request.isDone)
			{
				m_asset = m_request.asset;
				m_request = null;
				m_LoadingStage = LoadingStage.CompleteSuccess;
			}
			else if (m_request == null && m_references > 0)
			{
				Debug.LogError("request null for "+m_filename+" and still has " + m_references);
				m_LoadingStage = LoadingStage.PreInit;
			}
			break;
		}
		return false;
	}
}
