/*
 * Reads the image positions once, in the constructor, into a list. Lookups scan that list by ID
 * and return null when none matches.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The positions of tutorial images, read from TextFiles/tutorial_ui_positions.txt with one line a
/// position: "id,page id,x,y".
/// </summary>
class TutorialPositionInfoManager
{
    private List<TutorialPositionInfo> m_positions = new List<TutorialPositionInfo>();

    internal TutorialPositionInfoManager()
    {
        TextAsset ta = (TextAsset)CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/tutorial_ui_positions.txt" );
        // Without the file the list stays empty, so every lookup gives null.
        if ( ta == null )
        {
            CUtilities.logDebug( "failed to load tutorial positions" );
            return;
        }
        using ( StringReader reader = new StringReader( ta.text ) )
        {
            string line;
            while ( ( line = reader.ReadLine() ) != null )
            {
                string[] values = line.Split( ',' );
                // Skips lines with fewer than four fields, such as blank ones, and ignores any
                // extra fields.
                if ( values.Length < 4 )
                {
                    continue;
                }
                // The coordinates read the same in any locale. A malformed number throws and ends
                // the constructor.
                Vector2 position = new Vector2( float.Parse( values[2], CultureInfo.InvariantCulture ), float.Parse( values[3], CultureInfo.InvariantCulture ) );
                m_positions.Add( new TutorialPositionInfo( int.Parse( values[0] ), int.Parse( values[1] ), position ) );
            }
        }
    }

    internal TutorialPositionInfo GetTutorialPositionInfoForID( int id )
    {
        for ( int i = 0; i < m_positions.Count; i++ )
        {
            // With duplicate IDs, the first line in the file wins.
            if ( m_positions[i].ID == id )
            {
                return m_positions[i];
            }
        }
        return null;
    }
}
