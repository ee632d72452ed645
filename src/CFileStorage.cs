/*
 * Loads comma-separated ID-to-name tables from text resources under TextFiles and looks up entries
 * by numeric ID. A caller passes a list to ReadFilenameIDsIntoVector, which appends one record per
 * line, and then queries that same list with GetStorageForID. The animation variant works the same
 * way but also reads a preload flag from a third field. Lookups are linear scans, so the list
 * needs no sorting and keeps file order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#pragma warning disable 618
#pragma warning disable 168
#pragma warning disable 219

class CFileNameIDStorage {
    public int m_fileID;
    public string m_fileName;

    public CFileNameIDStorage() {
        //nothing
    }

    public CFileNameIDStorage(int fileID, string fileName) {
        m_fileName = null;
        m_fileID = fileID;
        if (fileName != null) {
            m_fileName = fileName;
        }
    }


    /// <summary>
    /// Each line must hold at least an integer and a name separated by commas; for example,
    /// "3,hero" gives ID 3 and name "hero". Further fields are ignored and the name is not trimmed.
    /// A line that fails to parse throws out of the method, and the records from earlier lines stay
    /// in the list.
    /// </summary>
    public static void ReadFilenameIDsIntoVector(List<CFileNameIDStorage> theVector, string theFileName) {
        if (theVector == null) {
            CUtilities.logDebug("failed to load file " + theFileName);
            return;
        }
        TextAsset ta = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + theFileName + ".txt");
        using (StringReader sr = new StringReader(ta.text)) {
            string line;
            while ((line = sr.ReadLine()) != null) {
                string[] lineData = line.Split(',');
                int fileID = int.Parse(lineData[0]);
                string fileName = lineData[1];
                CFileNameIDStorage fileIDStorage = new CFileNameIDStorage(fileID, fileName);
                theVector.Add(fileIDStorage);
            }
        }
    }

    /// <summary>
    /// Returns the first entry whose ID matches, so with duplicate IDs the earlier line wins. Null
    /// entries are skipped, and a null list or no match yields null.
    /// </summary>
    public static CFileNameIDStorage GetStorageForID(List<CFileNameIDStorage> theVector, int theID) {
        if (theVector == null) {
            return null;
        }
        for (int i = 0; i < theVector.Count; i++) {
            CFileNameIDStorage thisStorage = theVector[i];
            if (thisStorage != null) {
                if (thisStorage.m_fileID == theID) {
                    return thisStorage;
                }
            }
        }
        return null;
    }
}
class CAnimationFileNameIDStorage : CFileNameIDStorage {
    public bool m_preload;

    public CAnimationFileNameIDStorage(int fileID, string fileName, bool preload) {
        m_fileName = null;
        m_fileID = fileID;
        m_preload = preload;
        if (fileName != null) {
            m_fileName = fileName;
        }
    }


    public static void ReadFilenameIDsIntoVector(List<CAnimationFileNameIDStorage> theVector, string theFileName) {
        if (theVector == null) {
            CUtilities.logDebug("failed to load file " + theFileName);
            return;
        }
        TextAsset ta = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + theFileName + ".txt");
        using (StringReader sr = new StringReader(ta.text)) {
            string line;
            while ((line = sr.ReadLine()) != null) {
                string[] lineData = line.Split(',');
                int fileID = int.Parse(lineData[0]);
                string fileName = lineData[1];
                // Only the exact text "1" sets preload; "true", " 1" and "0" all give false, and a
                // line without a third field throws.
                bool preload = lineData[2] == "1";
                CAnimationFileNameIDStorage fileIDStorage = new CAnimationFileNameIDStorage(fileID, fileName, preload);
                theVector.Add(fileIDStorage);
            }
        }
    }

    public static CAnimationFileNameIDStorage GetStorageForID(List<CAnimationFileNameIDStorage> theVector, int theID) {
        if (theVector == null) {
            return null;
        }
        for (int i = 0; i < theVector.Count; i++) {
            CAnimationFileNameIDStorage thisStorage = theVector[i];
            if (thisStorage != null) {
                if (thisStorage.m_fileID == theID) {
                    return thisStorage;
                }
            }
        }
        return null;
    }
}
