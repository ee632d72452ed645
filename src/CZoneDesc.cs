/*
 * Holds a zone's file name, index and screen name. Both strings start null until their setters
 * run, and m_index keeps its default of zero.
 */
using UnityEngine;

class CZoneDesc
{
    internal string m_fileName;
    internal int m_index;
    internal string m_screenName;

    internal CZoneDesc()
    {
        m_fileName = null;
        m_screenName = null;

    }

    internal void setFileName(string filename)
    {
        m_fileName = filename;
    }

    internal void setScreenName(string screenname)
    {
        m_screenName = screenname;
    }
}
