/// <summary>
/// Wraps one received chat message and builds its display line: a channel colour prefix, a channel
/// header with the sender's name, the message, and a closing tag. The display line is cached in
/// m_processedText when the wrapper is built. getProcessedText rebuilds it when the caller's filter
/// flag differs from the one the cache was built with. With the filter on, the pre-filtered
/// alternate text replaces the original wherever one was supplied.
/// </summary>
public class CChatTextWrapper
{   
    /// <summary>
    /// "%@" marks the spot for the sender name; each template is passed with m_theName to
    /// CUtilities.CreateFormattedString.
    /// </summary>
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_GLOBAL = "%@ tells the world";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_LOCAL = "%@ says";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_ZONE = "%@ shouts";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER = "%@ whispers to you";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER_OUT = "You whisper to %@";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_TEAM = "%@ tells the group";
    private const string HW_C_INGAME_TEXT_BOX_NAME_SETUP_CLAN = "%@ tells the clan";

    /// <summary>
    /// Bracketed colour prefixes go in front of the header; every formatted line ends with "[-]"
    /// after the text.
    /// </summary>
    private const string HW_C_IN_GAME_TEXT_BOX_TEAM_TEXT_COLOUR = "[00FF00]";
    private const string HW_C_IN_GAME_TEXT_BOX_CLAN_TEXT_COLOUR = "[00B2FF]";
    private const string HW_C_IN_GAME_TEXT_BOX_GLOBAL_TEXT_COLOUR = "[FFFF80]";
    private const string HW_C_IN_GAME_TEXT_BOX_ZONE_TEXT_COLOUR = "[FF0000]";
    private const string HW_C_IN_GAME_TEXT_BOX_WHISPER_TEXT_COLOUR = "[B200FF]";
    private const string HW_C_IN_GAME_TEXT_BOX_WHISPER_OUT_TEXT_COLOUR = "[B200FF]";
    private const string HW_C_IN_GAME_TEXT_BOX_LOCAL_TEXT_COLOUR = "[FFFF80]";
    private const string HW_C_IN_GAME_TEXT_BOX_SYSTEM_TEXT_COLOUR = "[FFFFFF]";

    private string m_theText;
    private string m_theName;
    private string m_processedText;
    /// <summary>
    /// Holds the filter flag the current m_processedText was built with, which getProcessedText
    /// compares against the caller's flag.
    /// </summary>
    private bool m_profanityActive = false;


    private int m_textID;
    private HW_CHAT_BOX_CHANNEL m_textChannel;
    private double m_timeRecieved;

    /// <summary>
    /// Holds the alternate text used while the filter flag is on. Empty means no alternate exists,
    /// so the original text is shown either way.
    /// </summary>
    private string m_filteredText = string.Empty;

    public CChatTextWrapper(string theName, string theText, HW_CHAT_BOX_CHANNEL theChannel, int textID, double timeReceived,string filteredString, bool profanityActive)
    {
        NilAllPointers();
        SetUpText(theName,theText, theChannel, textID,  timeReceived, filteredString, profanityActive);
    }
    private void NilAllPointers()
    {
        m_theText = null;
        m_theName = null;
        m_textID = -1;
    }
    /// <summary>
    /// SetProcessedText has to run last, because it reads the name, text, filtered text and channel
    /// set just before it.
    /// </summary>
    private void SetUpText(string theName,string theText, HW_CHAT_BOX_CHANNEL theChannel, int textID, double timeReceived, string filteredString, bool profanityActive)
    {
        m_profanityActive = profanityActive;
        SetName(theName);
        SetText(theText);
        m_filteredText = filteredString;
        SetID(textID);
        SetChannel(theChannel);
        SetTimeRecieved(timeReceived);
        SetProcessedText(profanityActive);
    }
    /// <summary>
    /// Setters only change their field. m_processedText is rebuilt in SetUpText and, on a flag
    /// change, in getProcessedText, but not here.
    /// </summary>
    public void SetText(string newVal)
    {
        m_theText = newVal;
    }
    public string GetText()
    {
        return m_theText;
    }
    public void SetName(string newVal)
    {
        m_theName = newVal;
    }
    public string GetName()
    {
        return m_theName;
    }
    public int GetID()
    {
        return m_textID;
    }
    public void SetID( int newVal)
    {
        m_textID = newVal;
    }
    public HW_CHAT_BOX_CHANNEL GetChannel()
    {
        return m_textChannel;
    }
    public void SetChannel(HW_CHAT_BOX_CHANNEL textChannel)
    {
        m_textChannel = textChannel;
    }

    public double GetTimeReceived()
    {
        return m_timeRecieved;
    }
    public void SetTimeRecieved(double newVal)
    {
        m_timeRecieved = newVal;
    }

    private void SetProcessedText(bool profanityActive)
    {
        m_processedText = CalcProcessedText(profanityActive);
    }
    /// <summary>
    /// Rebuilds only when the flag differs from the cached one and a filtered version exists. With
    /// no filtered text both flags yield the same string, so the cached line is returned and
    /// m_profanityActive stays unchanged.
    /// </summary>
    public string getProcessedText(bool profanityActive)
    {
        if (profanityActive != m_profanityActive && m_filteredText.Length > 0)
        {
            m_profanityActive = profanityActive;
            SetProcessedText(profanityActive);
        }
        return m_processedText;
    }

    private string CalcProcessedText(bool profanityActive)
    {
        string textToUse = m_theText;

        if (profanityActive)
        {
            if (m_filteredText.Length > 0)
            {
                textToUse = m_filteredText;
            }
        }

        // Creates the actual string to be inserted into the 
        // text boxes nicely, with the correct name header
        switch (m_textChannel)
        {
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL:
                {
                    return ( HW_C_IN_GAME_TEXT_BOX_LOCAL_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_LOCAL,  m_theName) + ": " + textToUse + "[-]");
                }

            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_GLOBAL_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_GLOBAL,  m_theName) + ": " + textToUse + "[-]");
                }

            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_ZONE_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_ZONE,  m_theName) + ": " + textToUse + "[-]");
                }

            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_TEAM_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_TEAM,  m_theName) + ": " + textToUse + "[-]");
                }
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_CLAN_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_CLAN, m_theName) + ": " + textToUse + "[-]");
                }

            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_WHISPER_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER,  m_theName) + ": " + textToUse + "[-]");
                }
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING:
                {
                    return (HW_C_IN_GAME_TEXT_BOX_WHISPER_OUT_TEXT_COLOUR + CUtilities.CreateFormattedString(HW_C_INGAME_TEXT_BOX_NAME_SETUP_WHISPER_OUT,  m_theName) + ": " + textToUse + "[-]");
                }

            // Channels without a case here return the chosen text alone, with no colour, header or
            // closing tag.
            default:
                {
                    return textToUse;
                }

        }
    }


}
