/*
 * Loads ability IDs and names from a comma-separated text resource into a list, and returns a name
 * for an ID. CAbilityListItem pairs an ability ID with a base level and a combined level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CAbilityListItem
{
    public CAbilityListItem(int ability_id, int level)
    {
        m_ability_id   = ability_id;
        m_level        = level;
        // The combined level starts out equal to the base level.
        m_combinedLevel= level;
    }

    /// <summary>
    /// Copy constructor that copies all three fields, including any combined level changed since
    /// creation.
    /// </summary>
    public CAbilityListItem (CAbilityListItem oldItem)
    {
        m_ability_id    = oldItem.m_ability_id;
        m_level         = oldItem.m_level;
        m_combinedLevel = oldItem.m_combinedLevel;
    }


    public int m_ability_id;
    public int m_level;
    public int m_combinedLevel;
}

public class CAbilityDescriptor
{
    public CAbilityDescriptor(int ability_id, string name)
    {
        m_ability_id = ability_id;
        m_name = name;
    }

    public int m_ability_id;
    public string m_name;
}

public class CAbilityDescManager
{
    public List<CAbilityDescriptor> m_abilityDescList     = new List<CAbilityDescriptor>();

    public CAbilityDescManager()
    {
        TextAsset file = (TextAsset)CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/ability_list.txt" );

        // file.text is read without a null check, so the resource must load or construction
        // throws.
        using(StringReader reader = new StringReader(file.text))
        {
            while (true)
            {
                string line = reader.ReadLine();

                if (line == null)
                    break;

                string[] input_array = line.Split(',');

                // Every line, including any trailing one, needs at least two fields with an
                // integer first, or parsing throws; a blank line has only one field.
                int ability_id = int.Parse(input_array[0]);
                string name = input_array[1];

                CAbilityDescriptor theDescriptor = new CAbilityDescriptor(ability_id, name);
                m_abilityDescList.Add(theDescriptor);
            }
        }
    }

    public string getDescription(int ability_id)
    {
        // The first matching ID wins, and an unknown ID returns null.
        for(int i = 0; i < m_abilityDescList.Count; i++)
        {
            if(m_abilityDescList[i].m_ability_id == ability_id)
            {
                return m_abilityDescList[i].m_name;
            }
        }

        return null;
    }

}
