/*
 * Loads a conversation from an XML file through LoadXML and lets callers move between its lines by
 * tag. CConversation_Lookup pairs a conversation ID with a file name. Conversation keeps the
 * parser's start points and lines, with m_line as the current line, and Respond follows the chosen
 * option's goto tag. GetConversationFromFile must run before IsParsed, and m_line must be set
 * before Respond.
 */
using UnityEngine;
using System.Collections.Generic;

public class CConversation_Lookup
{
    public int m_conversation_id;
    public string m_Filename;

    public CConversation_Lookup(int conversation_id, string filename)
    {
        m_conversation_id = conversation_id;
        m_Filename = filename;
    }
}


class Conversation
{
    public List<ConvoStart> m_startPoints = new List<ConvoStart>();
    public List<ConvoLine> m_convoLines = new List<ConvoLine>();
    public ConvoLine m_line = null;

    public LoadXML convoParser = null;

    public Conversation()
    {
        m_startPoints.Clear();
        m_convoLines.Clear();
        m_line = null;
        convoParser = null;
    }

    public bool IsParsed()
    {        
        // This throws if it is called before GetConversationFromFile, because the parser is null
        // until then.
        return convoParser.bParsingFinished;
    }

    public bool GetConversationFromFile(string in_convo, string playerClassName)
    {
        convoParser = new LoadXML();

        // An empty name returns false, but only after a new parser has replaced the old one.
        if(in_convo.Equals(string.Empty))
        {
            CUtilities.logDebug("NPC Conversation tag set to 'none' - aborting conversation load.");
            return false;
        }
       
        convoParser.bParsingFinished = false;
        convoParser.parseXMLFile("conversation_xml/" + in_convo, playerClassName);

        // Parsing is checked straight after the call; on success, the parser's own lists replace
        // the current ones.
        if (IsParsed())
        {
            m_startPoints = convoParser.XMLStarts;
            m_convoLines = convoParser.XMLLines;
        }
        else
        {
            CUtilities.logDebug("Conversation did not parse, see log for error code.");
            return false;
        }
        
        return true;
    }

    public ConvoLine ReturnLineFromTag(string in_tag)
    {
        // A tag of "-1" ends the conversation and returns null without logging an error.
        if (in_tag.Equals("-1"))
        {
            return null;
        }

        //Returns a ConversationLine with the matching tag.
        for (int i = 0; i < m_convoLines.Count; i++)
        {
            if (m_convoLines[i].lineTag.Equals(in_tag) == true)
                return m_convoLines[i];
        }
        CUtilities.logDebug("CV: ERROR, no such line tag.");
        return null;
    }

    public ConvoLine Respond(int in_response)
    {
        // A goto tag of "-1" sets m_line to null, so any further call to Respond would throw.
        m_line = ReturnLineFromTag(m_line.options[in_response].gotoTag);
        return m_line;
    }

    public ConvoLine GetLineFromTag(string in_tag)
    {
        for (int i = 0; i < m_convoLines.Count; i++)
        {
            if (m_convoLines[i].lineTag.Equals(in_tag) == true)
                return m_convoLines[i];
        }

        CUtilities.logDebug("ERROR: No such lineTag as " + in_tag);
        return null;
    }
}
