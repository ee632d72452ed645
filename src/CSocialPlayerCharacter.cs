/*
 * Holds one player entry for the social lists (clan, friends, blocked, regional and grouped) and
 * drives the UI row that shows it. Either constructor fills the data. One of the two
 * setupGameObject overloads then binds or instantiates a row, and setLabels writes name,
 * class-zone and rank text into it. Merge folds another record for the same player into this one,
 * ORing in the list flag it came from, and DeMerge clears a flag and returns true when none
 * remain. Selected and Online keep their fields and the row's toggles in step once a row exists.
 */
using System;
using UnityEngine;

public class CSocialPlayerCharacter
{
    /// <summary>
    /// Each list has its own bit, so one entry can be on several lists at once; m_flags stores
    /// their OR, e.g. Friend|Grouped is 2|16 = 18.
    /// </summary>
    public enum Flags : int
    {
		ClanMember = 1 << 0,
		Friend = 1 << 1,
		Blocked = 1 << 2,
		Regional = 1 << 3,
		Grouped = 1 << 4,
    }

    public bool m_selected;
    public GameObject m_GameObject = null;
    public int m_serverID;
    public string m_name;
    public string m_clanName;
    /// <summary>
    /// -1 means no rank is known; Merge never overwrites a known rank with -1, and setLabels then
    /// shows m_clanName in the rank slot instead.
    /// </summary>
    public int m_clanRank = -1;
    public int m_zoneID;
    internal CBasicPC m_basicPCLink;
    public int m_level;
    public CLASS_TYPE m_classType;
    public int m_raceID;
    internal bool m_online;
    CController m_controller;
    /// <summary>
    /// Bitmask of Flags values; zero means the entry belongs to no list, the case DeMerge reports
    /// as true.
    /// </summary>
    internal int m_flags;

    public CSocialPlayerCharacter()
    {
        m_name = string.Empty;
        m_clanName = string.Empty;
    }

    /// <summary>
    /// Copies identity, zone, level, class, race and clan name from the character data, casting
    /// numeric fields to int; the entry starts offline with no flags and rank -1.
    /// </summary>
    internal CSocialPlayerCharacter(CCharacterData baseData)
    {
        m_serverID = (int)baseData.m_ServerCharacter_id;
        m_name = baseData.GetName();
        m_zoneID = (int)baseData.m_zone_id;
        m_level = (int)baseData.m_level;
        m_classType = (CLASS_TYPE)baseData.GetClassType();
        m_raceID = (int)baseData.GetRaceType();
        m_online = false;
        m_clanName = baseData.ClanName;
    }

    public bool Selected
    {
        get { return m_selected; }
        // Stores the value and, only once a row is bound, pushes it to the UIToggle on the row's
        // root so the highlight matches.
        set
        {
            m_selected = value;
            if (m_GameObject != null)
            {
                m_GameObject.GetComponent<UIToggle>().value = value;
            }
        }
    }

    public GameObject gameObject
    {
        get { return m_GameObject; }
    }

    public bool Online
    {
        get { return m_online; }
        // Mirrors the state into the toggle on the row's chkOnline child; before a row is bound
        // only the field changes, and setupGameObject copies it across later.
        set
        {
            m_online = value;
            if (m_GameObject != null)
            {
                m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online;
            }
        }
    }

    public bool Friend
    {
        // Tests the Friend bit alone, so other bits in m_flags do not affect the result; the four
        // properties below follow the same pattern with their own bit.
        get { return (m_flags & ((int)Flags.Friend)) > 0; }
        set
        {
            m_flags |= ((int)Flags.Friend);
        }
    }

    public bool Regional
    {
        get { return (m_flags & ((int)Flags.Regional)) > 0; }
        set
        {
            m_flags |= ((int)Flags.Regional);
        }
    }

    public bool ClanMember
    {
        get { return (m_flags & ((int)Flags.ClanMember)) > 0; }
        set
        {
            m_flags |= ((int)Flags.ClanMember);
        }
    }

    public bool Blocked
    {
        get { return (m_flags & ((int)Flags.Blocked)) > 0; }
        set
        {
            m_flags |= ((int)Flags.Blocked);
        }
    }

    public bool Grouped
    {
        get { return (m_flags & ((int)Flags.Grouped)) > 0; }
        set
        {
            m_flags |= ((int)Flags.Grouped);
        }
    }

    public void DestroyGameObject()
    {
        if (m_GameObject != null)
        {
            GameObject.Destroy(m_GameObject);
            GameObject.Destroy(m_GameObject);
            m_GameObject = null;
        }
    }

    /// <summary>
    /// Binds an existing row object instead of creating one: it activates it, unchecks its toggle,
    /// moves it to ypos keeping its x and z, fills the labels and online toggle, and wires clicks
    /// to the social screen when that screen exists.
    /// </summary>
    internal virtual void setupGameObject(CController controller, UnityEngine.GameObject gameObject, float ypos, bool clanNameOnly, bool clanLabelsSet)
    {
        m_controller = controller;
        m_GameObject = gameObject;
        m_GameObject.active = true;

        UIToggle m_selectedSocialItemButtonToggle = m_GameObject.GetComponent<UIToggle>();
        m_selectedSocialItemButtonToggle.isChecked = false;

        Vector3 localPosition = m_GameObject.transform.localPosition;
        m_GameObject.transform.localPosition = new Vector3(localPosition.x, ypos, localPosition.z);
        setLabels(clanNameOnly, clanLabelsSet);
        m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online; //chkOnline
		if (m_controller != null && m_controller.m_game.m_UI_Social != null) {
			UIEventListener.Get(m_GameObject).onClick += m_controller.m_game.m_UI_Social.ButtonPressed;

		}

    }

    /// <summary>
    /// Builds a fresh row from the template under the parent scroll view, replacing any row this
    /// entry already had; this overload always passes false for clanNameOnly.
    /// </summary>
    internal virtual void setupGameObject(CController controller, GameObject template,
                                 GameObject parent, float xpos, float ypos,
                                 bool clanLabelsSet)
    {
        // template is the prefab, parent is the parent scrollview container

        DestroyGameObject();
        m_controller = controller;

        // The new instance is assigned before setLabels because setLabels looks up its child
        // labels under m_GameObject.
        m_GameObject = (GameObject)(GameObject.Instantiate(template));
        setLabels(false, clanLabelsSet);

        Vector4 clipRange = parent.GetComponent<UIPanel>().clipRange;
        m_GameObject.transform.parent = parent.transform;
        m_GameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);	//this is only relevant if we are scaling the scrollview clipping

        CController.resizeObject(m_GameObject);

        // x and y come from the caller, while z is fixed at -2.
        m_GameObject.transform.localPosition = new Vector3(xpos, ypos, -2.0f);

        //scalling position of mailitem if we are in the compose state
        if (controller != null && controller.m_game.m_UI_MailCompose != null)
        {
            // With the mail compose screen present the row shrinks to 96% and its x moves out by
            // 4%, e.g. x = 50 becomes 52 and a scale of 1 becomes 0.96.
            Vector3 savedScale = m_GameObject.transform.localScale;
            m_GameObject.transform.localScale = new Vector3(savedScale.x * 0.96f, savedScale.y * 0.96f, savedScale.z * 0.96f);
            Vector3 savedPos = m_GameObject.transform.localPosition;
            m_GameObject.transform.localPosition = new Vector3(savedPos.x * 1.04f, savedPos.y, savedPos.z);
            }

        tmpSocialItem socialItem = m_GameObject.GetComponent<tmpSocialItem>();

        // Item length and widget width come from the z component of the parent panel's clip range,
        // the width divided by the UI scaling, e.g. 600 with scaling 2 gives a 300-unit widget.
        float uiHeight = clipRange.z;
        socialItem.ItemLength = uiHeight;
        m_GameObject.GetComponent<UIWidget>().width = (int)(uiHeight / CController.m_uiScaling);

        m_GameObject.transform.FindChild("chkOnline").gameObject.GetComponent<UIToggle>().value = m_online; //chkOnline

        UIToggle m_plyyerToggle = m_GameObject.GetComponent<UIToggle>();
        m_plyyerToggle.isChecked = false;

        // Clicks go to the social screen when it exists; only otherwise are they routed to mail
        // compose, which also moves the row to layer 10.
        if (controller != null && controller.m_game.m_UI_Social != null)
        {
            UIEventListener.Get(m_GameObject).onClick += controller.m_game.m_UI_Social.ButtonPressed;
        }
        else if (controller != null && controller.m_game.m_UI_MailCompose != null)
        {
            UIEventListener.Get(m_GameObject).onClick += controller.m_game.m_UI_MailCompose.ButtonPressed;
            m_GameObject.layer = 10;
        }

        // Links the row's drag handler to the parent's scroll view so dragging a row scrolls the
        // list.
        m_GameObject.GetComponent<UIDragScrollView>().scrollView = parent.GetComponent<UIScrollView>();
    }

    /// <summary>
    /// Needs m_GameObject bound, since the nameContainer, classContainer and rankContainer children
    /// are looked up on it.
    /// </summary>
    public void setLabels(bool clanNameOnly, bool clanLabelsActive)
    {
        string lblName = m_name + ", " + m_level;
        string lblClassName = "Unknown";
        // Without a controller the class line stays Unknown; with one it reads class name, a dash
        // and the zone name.
        if (m_controller)
        {
            lblClassName = m_controller.GetClassNameManager().GetClassNameForType(m_classType) + " - " + m_controller.getZoneName(m_zoneID);
        }

        string lblRankName = string.Empty;
        // clanNameOnly forces the clan name; otherwise a known rank is turned into its rank string
        // through the clan, and a missing rank falls back to the clan name.
        if (clanNameOnly == true)
        {
            lblRankName = m_clanName;
        }
        else
        {
            if (m_clanRank != -1)
            {
                lblRankName = m_controller.m_game.GetClan().GetStringForRank(m_clanRank);
            }
            else
            {
                lblRankName = m_clanName;

            }
        }

        GameObject container = m_GameObject.transform.FindChild("nameContainer").gameObject;
        UILabel label = container.transform.FindChild("lblName").gameObject.GetComponent<UILabel>();
        label.text = lblName;

        container = m_GameObject.transform.FindChild("classContainer").gameObject;
        UILabel label2 = container.transform.FindChild("lblClass").gameObject.GetComponent<UILabel>();
        label2.text = lblClassName;

        container = m_GameObject.transform.FindChild("rankContainer").gameObject;
        UILabel label3 = container.transform.FindChild("lblRank").gameObject.GetComponent<UILabel>();

        // Capitalises the first character, e.g. officer becomes Officer; a text of zero or one
        // character leaves the label empty.
        if (lblRankName.Length > 1)
        {
            string out_Firstchar = lblRankName.Substring(0, 1);
            string out_RestChar = lblRankName.Substring(1);

            out_Firstchar = out_Firstchar.ToUpper();
            lblRankName = out_Firstchar + out_RestChar;

            label3.text = lblRankName;
        }
        else
        {
            label3.text = string.Empty;
        }

        // Applied last so it overrides whatever rank text was chosen above.
        if (clanLabelsActive == false)
        {
            label3.text = string.Empty;
        }
    }

    /// <summary>
    /// Adds a space after every closing parenthesis, e.g. (Tag)Name becomes (Tag) Name.
    /// </summary>
    public string GetNameWithSpace()
    {
        return m_name.Replace(")", ") ");
    }


    /// <summary>
    /// The list flag is ORed in, and clan name, rank and character link are taken only when the
    /// incoming value is set (non-empty, not -1, non-null).
    /// </summary>
    internal void Merge(CSocialPlayerCharacter newSocialPlayer, CSocialPlayerCharacter.Flags flag, bool oldVersion)
    {
        m_flags |= (int)flag;

        if (newSocialPlayer.m_clanName != string.Empty)
        {
            m_clanName = newSocialPlayer.m_clanName;
        }

        if (newSocialPlayer.m_clanRank != -1)
        {
            m_clanRank = newSocialPlayer.m_clanRank;
        }

        if (newSocialPlayer.m_basicPCLink != null)
        {
            m_basicPCLink = newSocialPlayer.m_basicPCLink;
        }

        // The test is on the whole mask: only flags of exactly Blocked (4) force the entry
        // offline, while e.g. Friend|Blocked (6) still takes online, level and zone, unless
        // oldVersion is true, which keeps them as they were.
        if (m_flags != (int)Flags.Blocked) // we don't want to truncate data if the user is blocked
        {
            if (oldVersion == false)
            {
                m_online = newSocialPlayer.Online;
                m_level = newSocialPlayer.m_level;
                m_zoneID = newSocialPlayer.m_zoneID;
            }
        }
        else
        {
            m_online = false;
        }

    }

    /// <summary>
    /// Example: flags 18 (Friend|Grouped) minus Grouped leaves 2 and returns false; then minus
    /// Friend leaves 0 and returns true.
    /// </summary>
    internal bool DeMerge(CSocialPlayerCharacter removePlayer, CSocialPlayerCharacter.Flags flag) // returns true if we really need to dalete this person's info
    {
        if (flag == CSocialPlayerCharacter.Flags.Grouped)
        {
            // Leaving the group drops the character link on the passed-in record, not on this one.
            removePlayer.m_basicPCLink = null;
        }

        // The bit is checked first because XOR on an unset bit would set it.
        if ((m_flags & (int)flag) > 0)
        {
            m_flags = m_flags ^ (int)flag;
        }

        if (m_flags == 0)
        {
            return true;
        }

        return false;
    }

}
