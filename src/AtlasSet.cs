/*
 * Record that pairs an atlas set ID with an atlas name, a folder name and a file prefix. The
 * internal constructor fills it once, and get-only properties read it back, so nothing changes it
 * after construction.
 */
using System;

internal class AtlasSet
{
	// Constants and Enums
	
	internal AtlasSet( int atlasSetID, string atlasName, string folderName, string filePrefix )
    {
        m_atlasSetID    = atlasSetID;
        m_atlasName     = atlasName;
        m_folderName    = folderName;
        m_filePrefix    = filePrefix;
	}

    internal int AtlasSetID 
    { 
        get 
        { 
            return m_atlasSetID; 
        } 
    }

    internal string AtlasName 
	{ 
		get 
		{ 
			return m_atlasName; 
		} 
	}

    internal string FolderName
	{ 
		get 
		{ 
			return m_folderName; 
		} 
	}

    internal string FilePrefix
	{ 
		get 
		{ 
			return m_filePrefix; 
		} 
	}

	// Member variables

    private int     m_atlasSetID    = -1;
    /// <summary>
    /// These defaults only matter until the constructor runs, and it always overwrites all four
    /// fields.
    /// </summary>
    private string  m_atlasName     = String.Empty;
    private string  m_folderName    = String.Empty;
    private string  m_filePrefix    = String.Empty;
};	
