using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The movements of tutorial images, read from TextFiles/tutorial_ui_movements.txt with one line a
/// movement: "id,x offset,y offset,period in seconds".
/// </summary>
class TutorialUIMovementManager
{
    private List<TutorialUIMovement> m_movements = new List<TutorialUIMovement>();

    internal TutorialUIMovementManager()
    {
        TextAsset ta = (TextAsset)CUtilities.loadResourceImmediate( typeof(TextAsset), "TextFiles/tutorial_ui_movements.txt" );
        if ( ta == null )
        {
            CUtilities.logDebug( "failed to load tutorial movements" );
            return;
        }
        using ( StringReader reader = new StringReader( ta.text ) )
        {
            string line;
            while ( ( line = reader.ReadLine() ) != null )
            {
                string[] values = line.Split( ',' );
                if ( values.Length < 4 )
                {
                    continue;
                }
                Vector2 offset = new Vector2( float.Parse( values[1], CultureInfo.InvariantCulture ), float.Parse( values[2], CultureInfo.InvariantCulture ) );
                m_movements.Add( new TutorialUIMovement( int.Parse( values[0] ), offset, float.Parse( values[3], CultureInfo.InvariantCulture ) ) );
            }
        }
    }

    /// <summary>
    /// The movement with that ID, or null for an image that stays still.
    /// </summary>
    internal TutorialUIMovement GetMovementForID( int id )
    {
        for ( int i = 0; i < m_movements.Count; i++ )
        {
            if ( m_movements[i].ID == id )
            {
                return m_movements[i];
            }
        }
        return null;
    }
}
