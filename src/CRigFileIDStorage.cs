/*
 * Loads rig records, each carrying a list of key bones, from a text resource and finds them by ID.
 * The file puts a header line for each rig followed by that rig's bone lines.
 * ReadRigFileIDsIntoVector therefore consumes the bone lines in its inner loop before the outer
 * loop reads the next header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#pragma warning disable 219

public class CRigKeyBone {
    public int m_bone_id;
    public string m_bone_name;

    public CRigKeyBone(int bone_id, string bone_name) {
        m_bone_id = bone_id;
        m_bone_name = bone_name;
    }
}
public class CRigFileIDStorage {
    public int m_fileID;
    public string m_fileName;
    /// <summary>
    /// Initialised per instance, so every rig gets its own bone list, even one with no key bones.
    /// </summary>
    public List<CRigKeyBone> m_keyBones = new List<CRigKeyBone>();

    public CRigFileIDStorage(int fileID, string fileName) {
        m_fileName = null;
        m_fileID = fileID;
        if (fileName != null) {
            m_fileName = fileName;
        }
    }

    public static void ReadRigFileIDsIntoVector(List<CRigFileIDStorage> theVector, string theFileName) {
        if (theVector == null) {
            CUtilities.logDebug("failed to load file " + theFileName);
            return;
        }
        TextAsset ta = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + theFileName + ".txt");
        using (StringReader sr = new StringReader(ta.text)) {
            string line;
            while ((line = sr.ReadLine()) != null) {
                //filename id, file name, numnber of key bones
                string[] lineData = line.Split(',');
                int fileID = int.Parse(lineData[0]);
                string fileName = lineData[1];
                // The count says how many following lines belong to this rig; for example,
                // "7,rigA,2" makes the next two lines bone entries. A count of zero or less
                // consumes none.
                int numKeyBones = int.Parse(lineData[2]);

                CRigFileIDStorage fileIDStorage = new CRigFileIDStorage(fileID, fileName);

                for (int i = 0; i < numKeyBones; i++) {
                    //bone_id string bone_name string
                    string keyBoneLine = sr.ReadLine();
                    string[] keyBoneData = keyBoneLine.Split(',');
                    int key_bone_id = int.Parse(keyBoneData[0]);
                    string key_bone_name = keyBoneData[1];
                    CRigKeyBone rigKeyBone = new CRigKeyBone(key_bone_id, key_bone_name);
                    fileIDStorage.m_keyBones.Add(rigKeyBone);
                }

                theVector.Add(fileIDStorage);
            }
        }
    }

    public static CRigFileIDStorage GetStorageForID(List<CRigFileIDStorage> theVector, int theID) {
        if (theVector == null) {
            return null;
        }
        for (int i = 0; i < theVector.Count; i++) {
            CRigFileIDStorage thisStorage = theVector[i];
            if (thisStorage != null) {
                if (thisStorage.m_fileID == theID) {
                    return thisStorage;
                }
            }
        }
        return null;
    }

}
