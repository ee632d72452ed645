/*
 * Loads class and race display names from comma-separated text resources when the manager is
 * built, and answers lookups by type. Each class row can also carry a list of starting item
 * numbers, stored on its CCharacterClassNameHolder. Lookups walk the lists in file order and
 * return the first matching entry, or null when no row matches, so a type listed twice resolves to
 * its first row. The constructor fills both lists before any getter can run. Calling a Read method
 * again appends its rows rather than replacing the earlier ones.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Pairs one race type with its display name; the two-argument constructor stores a null name as an
/// empty string.
/// </summary>
class CCharacterRaceNameHolder
{
    RACE_TYPE m_raceType;
    string m_raceName;
    public CCharacterRaceNameHolder(RACE_TYPE raceType, string raceName)
    {
        m_raceType = raceType;
        if (raceName != null)
        {
            m_raceName = raceName;
        }
        else
        {
            m_raceName = string.Empty;
        }		
    }
    /// <summary>
    /// Leaves the type at its enum default and the name null, because only the other constructor
    /// turns a null name into an empty one.
    /// </summary>
    public CCharacterRaceNameHolder()
    {

    }
    public RACE_TYPE GetRaceType()
    {
        return m_raceType;
    }
    public string GetRaceName()
    {
        return m_raceName;
    }

}
/// <summary>
/// Holds a class type, its name and a starting equipment list. The list starts empty and
/// ReadFromFile fills it through GetStartingEquipment, which hands out the stored list itself.
/// </summary>
public class CCharacterClassNameHolder
{
    CLASS_TYPE m_classType;
    string m_className;

    List<int> m_startingEquipment;

    public CCharacterClassNameHolder(CLASS_TYPE classType, string className)
    {
        m_classType = classType;
        if (className != null)
        {
            m_className = className;
        }
        else
        {
            m_className = string.Empty;
        }

        m_startingEquipment = new List<int>();

    }
    public CLASS_TYPE GetClassType()
    {
        return m_classType;
    }
    public string GetClassName()
    {
        return m_className;
    }
    public List<int> GetStartingEquipment()
    {
        return m_startingEquipment;
    }
}
public class CCharacterClassNameManager
{
    List<CCharacterClassNameHolder> m_classNames;
    List<CCharacterRaceNameHolder> m_raceNames;

    public CCharacterClassNameManager()
    {
        m_classNames = new List<CCharacterClassNameHolder>();
        m_raceNames = new List<CCharacterRaceNameHolder>();
        ReadFromFile("class_names");
        ReadRaceFromFile("race_names");
    }

    public void ReadFromFile(string filename)
    {
        // The resource path is "TextFiles/<filename>.txt", so "class_names" loads
        // "TextFiles/class_names.txt".
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + filename + ".txt");
        
        using (StringReader reader = new StringReader(textFile.text))
        {
            while (true)
            {
                string inputString = reader.ReadLine();
                if (inputString == null)
                {
                    break;
                }
                // Each row is type,name[,items]. A row with fewer than two fields makes
                // splitString[1] throw, and a non-numeric first field makes int.Parse throw;
                // either one ends the whole read. Example: "4,Name,10^11" adds a class of type
                // (CLASS_TYPE)4 with items 10 and 11.
                string[] splitString = inputString.Split(',');
                
				int classNum = int.Parse(splitString[0]);
				string className = splitString[1];
                string listOfStartingEquipment = null;
                
				CCharacterClassNameHolder theClass = new CCharacterClassNameHolder((CLASS_TYPE)classNum, className);
				// The holder is added before its items are parsed, so a row without a third field
				// still gets an entry, with an empty item list; fields after the third are
				// ignored.
				m_classNames.Add(theClass);

                if (splitString.Length > 2)
                {
                    listOfStartingEquipment = splitString[2];

                    // Items are separated by '^' and each piece must parse as an integer, so an
                    // empty third field (a trailing comma) yields one empty piece and int.Parse
                    // throws.
                    string[] startingEquipmentSplit = listOfStartingEquipment.Split('^');

                    List<int> listOfStarterItems = theClass.GetStartingEquipment();
                    for (int s = 0; s < startingEquipmentSplit.Length; s++)
                    {
                        int itemNum = int.Parse(startingEquipmentSplit[s]);
                        listOfStarterItems.Add(itemNum);
                    }


                    
                    
                }
                

            }
        }

    }
    public void ReadRaceFromFile(string filename)
    {
        TextAsset textFile = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/" + filename + ".txt");
        
        using (StringReader reader = new StringReader(textFile.text))
        {
            while (true)
            {
                string inputString = reader.ReadLine();
                if (inputString == null)
                {
                    break;
                }
                // Uses the same type,name layout as class rows; any fields after the name are
                // ignored.
                string[] splitString = inputString.Split(',');
 
                int classNum = int.Parse(splitString[0]);
                string className = splitString[1];

                CCharacterRaceNameHolder theRace = new CCharacterRaceNameHolder((RACE_TYPE)classNum, className);
				m_raceNames.Add(theRace);

            }
        }

    }
    public string GetClassNameForType(CLASS_TYPE classType)
    {
        int numClasses = m_classNames.Count;
        for (int c = 0; c < numClasses; c++)
        {
            CCharacterClassNameHolder theClass = m_classNames[c];
            if (theClass != null)
            {
                CLASS_TYPE currentClass = theClass.GetClassType();
                if (currentClass == classType)
                {
                    string theName = theClass.GetClassName();
                    return theName;
                }
            }
        }
        return null;
    }
    public string GetRaceNameForType(RACE_TYPE raceType)
    {
        int numRaces = m_raceNames.Count;
        for (int c = 0; c < numRaces; c++)
        {
            CCharacterRaceNameHolder theRace = m_raceNames[c];
            if (theRace != null)
            {
                RACE_TYPE currentRace = theRace.GetRaceType();
                if (currentRace == raceType)
                {
                    string theName = theRace.GetRaceName();
                    return theName;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Counts every row read, including rows that repeat a type.
    /// </summary>
    public int GetTotalClasses()
    {
        return m_classNames.Count;
    }
    public int GetTotalRaces()
    {
        return m_raceNames.Count;
    }

    /// <summary>
    /// Returns the holder's own list, so adding to or removing from the result changes what later
    /// calls return. Returns null when no loaded class has this type.
    /// </summary>
    public List<int> GetStartingEqiupmentForClass(CLASS_TYPE classType)
    {
        int numClasses = m_classNames.Count;
        for (int c = 0; c < numClasses; c++)
        {
            CCharacterClassNameHolder theClass = m_classNames[c];
            if (theClass != null)
            {
                CLASS_TYPE currentClass = theClass.GetClassType();
                if (currentClass == classType)
                {
                    return theClass.GetStartingEquipment();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Maps 1 to 5 to fixed classes; 0 and every other value give CLASS_TYPE_UNDEFINED. The mapping
    /// does not depend on the loaded file.
    /// </summary>
    public CLASS_TYPE GetClassFromInt(int in_num)
    {
        switch (in_num)
        {
            case 0:
                {
                    return CLASS_TYPE.CLASS_TYPE_UNDEFINED;
                }
            case 1:
                {
                    return CLASS_TYPE.CLASS_TYPE_WARRIOR;
                }
            case 2:
                {
                    return CLASS_TYPE.CLASS_TYPE_DRUID;
                }
            case 3:
                {
                    return CLASS_TYPE.CLASS_TYPE_MAGE;
                }
            case 4:
                {
                    return CLASS_TYPE.CLASS_TYPE_RANGER;
                }
            case 5:
                {
                    return CLASS_TYPE.CLASS_TYPE_ROGUE;
                }
            default:
                {
                    return CLASS_TYPE.CLASS_TYPE_UNDEFINED;
                }
        }

    }
    /// <summary>
    /// Only 1 maps to RACE_TYPE_HIGHLANDER; every other value, including 0 and negatives, falls to
    /// the default RACE_TYPE_IRRELEVANT.
    /// </summary>
    public RACE_TYPE GetRaceFromInt(int in_num)
    {
        switch (in_num)
        {
            default:
                {
                    return RACE_TYPE.RACE_TYPE_IRRELEVANT;
                }
            case 1:
                {
                    return RACE_TYPE.RACE_TYPE_HIGHLANDER;
                }
        }

    }
}
