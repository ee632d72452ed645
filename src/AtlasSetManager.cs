/*
 * Loads atlas set records from a comma-separated text resource into a list when constructed, and
 * looks them up by ID. A static helper swaps a UIAtlas to a resolution-specific replacement, built
 * from the folder and prefix of CController's selected device specification. The lookup and the
 * replacement are independent: ReplaceAtlas reads only CController state, not the loaded list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

internal class AtlasSetManager
{
	// Enums Constants and Typedefs.

	// Member Variables
    private List<AtlasSet> m_atlasSets  = new List<AtlasSet>();

	// Member functions.
    internal AtlasSetManager( )
	{
        TextAsset file = (TextAsset)CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/atlas_sets.txt" );

        // If the resource does not load, the list stays empty and every lookup returns null.
        if (file != null)
        {
            using (StringReader reader = new StringReader(file.text))
            {
                while (true)
                {
                    string line = reader.ReadLine();

                    if (line == null)
                        break;

                    string[] input_array = line.Split(',');

                    // A blank line splits into one field and is skipped, as is any line with fewer
                    // than four fields; fields after the fourth are ignored. The first field must
                    // parse as an integer or int.Parse throws.
                    if (input_array.Length >= 4)
                    {
                        int atlasSetID = int.Parse(input_array[0]);
                        string atlasName = input_array[1];
                        string folderName = input_array[2];
                        string filePrefix = input_array[3];

                        AtlasSet theSet = new AtlasSet(atlasSetID, atlasName, folderName, filePrefix);
                        m_atlasSets.Add(theSet);
                    }
                }
            }
        }
	}

	internal AtlasSet AtlasSetForID( int atlasSetID )
	{
		// Linear scan that returns the first match, so with duplicate IDs the earliest line wins;
		// an unknown ID gives null.
		for( int i = 0 ; i < m_atlasSets.Count ; i++ )
		{
            AtlasSet theSet = m_atlasSets[i];

            if(theSet.AtlasSetID == atlasSetID)
            {
                return theSet;
            }
		}

		return null;
	}

    internal static void ReplaceAtlas (UIAtlas altas)
    {
        string theBaseAtlasName = altas.name;

        if(CController.m_SelectedDeviceSpecification == null)
        {
            return;
        }

        string theResFilePrefix = CController.m_SelectedDeviceSpecification.GetFilePrefix();
        
        // An empty prefix means the base atlas is used as is, so any earlier replacement is
        // cleared.
        if (theResFilePrefix == string.Empty)
        {
            altas.replacement = null;
        }
        else if (altas.replacement == null || !theBaseAtlasName.StartsWith(theResFilePrefix))
        {
            // Example: folder "hd" and prefix "x2" on atlas "Main" give the resource path
            // "Atlas/hd/x2_Main".
            string theAtlasNameWithRes = "Atlas/" + CController.m_SelectedDeviceSpecification.GetFolderName() + "/" + theResFilePrefix + "_" + theBaseAtlasName;

            // Resources.Load returns null for a missing asset, so a missing resolution atlas
            // leaves the replacement null.
            UIAtlas theResAtlas = Resources.Load (theAtlasNameWithRes, typeof(UIAtlas)) as UIAtlas;

            altas.replacement = theResAtlas;
        }
    }
};
