/*
 * Loads ID-to-text pairs from a text resource into a caller-supplied list and finds text by ID
 * with a linear scan. The list is only appended to, so when an ID repeats, the first entry loaded
 * is the one found.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class CStringsForID
{		
	public int m_stringID;
	public string m_theString;
	
	public CStringsForID(int stringID, string theString)
	{
		m_theString = null;
		m_stringID = stringID;
		if (theString != null)
		{
			m_theString = theString;
		}
	}
	
	public static void ReadStringIDsIntoVector(List<CStringsForID> theVector, string theFileName)
	{
		if (theVector == null)
		{
			CUtilities.logDebug("failed to load file " + theFileName);
			return;
		}
	
		TextAsset asset = (TextAsset) CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/strings_for_id/" + theFileName + ".txt");
		
		using (StringReader reader = new StringReader(asset.text))
		{
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				// split the line by the first comma
				int split1Find = line.IndexOf(",");
				// A line is an ID, a skipped second field, then text running to the line's end
				// that may itself contain commas; lines with fewer than two commas are ignored,
				// and a non-numeric ID makes int.Parse throw.
				if (split1Find == -1)
				{
					continue; // bad line
				}
				
				string stringID = line.Substring(0, split1Find);
				string otherHalf = line.Substring(split1Find + 1);
				
				int split2Find = otherHalf.IndexOf(",");
				if (split2Find == -1)
				{
					continue; // bad line
				}
				
				int stringIDInt = int.Parse(stringID);
				string stringStr = otherHalf.Substring(split2Find + 1);
				// Each two-character backslash-n becomes a real newline, so 12,x,Hi\nthere yields
				// ID 12 and two lines of text.
				stringStr = stringStr.Replace("\\n", "\n");
				CStringsForID newString = new CStringsForID(stringIDInt, stringStr);
				
				theVector.Add(newString);
	        }
		}
	}
	
	public static CStringsForID GetStorageForID(List<CStringsForID> theVector, int theID)
	{
		if (theVector == null)
		{
			return null;
		}
		
		for (int i = 0; i < theVector.Count; ++i)
		{
			CStringsForID storage = theVector[i];
			if (storage != null)
			{
				if (storage.m_stringID == theID)
				{
					return storage;
				}
			}
		}
		
		return null;
	}
	
	public static string GetStringForID(List<CStringsForID> theVector, int theID)
	{
		CStringsForID storage = GetStorageForID(theVector, theID);
		if (storage != null)
		{
			return storage.m_theString;
		}
		
		return null;
	}
}
