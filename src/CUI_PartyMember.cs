/*
 * Drives one party member's entry on the HUD, keyed by a server ID. SetUp hands in the game, HUD
 * and local player, and Start looks up the name label, health slider and background toggle by
 * child name. Update fills in the name once, after Start has run and a game is present. Each frame
 * the toggle follows the local player's current target, and the health bar appears only while the
 * member is within 20 units. ButtonPressed targets the member or clears the target, depending on
 * the toggle's value.
 */
using System.Collections.Generic;
using UnityEngine;

// A class to interact with one of the UI elements for the main HUD
class CUI_PartyMember : MonoBehaviour, IButtonHandler
{
	private UILabel m_lblPartyMember;
	private UISlider m_pbHealth;
    internal UIToggle m_chkBackground;

	//=========================================================================================
	// NGUI HUD SETUP
	// TEMPORARY STATES
	//=========================================================================================
	internal int m_serverID;
	/// <summary>
	/// Set through SetUp; Update and ButtonPressed do nothing while it is null, and once it is set
	/// they also use m_thePlayer, so SetUp must supply both.
	/// </summary>
	internal CGame m_game;
    internal CUI_Hud m_hud;
    internal CPlayableCharacter m_thePlayer;
	private float	m_fHealth;
	private float	m_fTotalHealth;
	private float	m_fPercentageHealth;
	private List<CSocialPlayerCharacter> m_partyMemberList;
	//=========================================================================================
    internal bool m_StartComplete = false;
    internal bool m_SetUpDepenanciesComplete = false;
	
    internal void SetUp(int serverID, CGame game, CUI_Hud hud, CPlayableCharacter player)
    {
        m_serverID = serverID;
        m_game = game;
        m_hud = hud;
        m_thePlayer = player;

    }
	
	internal void Start()
	{	
        // Each lookup assumes that the named child exists and carries the component.
        GameObject partyMember = CUtilities.RecursiveFind(this.gameObject,"lbl_partyMember");
        m_lblPartyMember = partyMember.GetComponent<UILabel>();

        GameObject pbHealth = CUtilities.RecursiveFind(this.gameObject, "pbHealth");
        m_pbHealth = pbHealth.GetComponent<UISlider>();

        GameObject chkBackground = CUtilities.RecursiveFind(this.gameObject, "chkBackground");
        m_chkBackground = chkBackground.GetComponent<UIToggle>();
        // The toggle starts unchecked, and Update and ButtonPressed set it from then on.
        m_chkBackground.value = false;

        CUtilities.SetUpButtonManager(this);

        m_StartComplete = true;
	}
	
	internal void SetUpDependancies()
	{
        if (m_game != null)
        {
            CSocialPlayerCharacter player = m_game.GetPartyPC(m_serverID);

            if (player != null)
            {
                m_lblPartyMember.text = player.m_name;
            }

            // Marked complete whenever a game is present, even if no party member was found, so
            // the name is not retried; only a null game makes Update call this again.
            m_SetUpDepenanciesComplete = true;
        }
	}
	
	// ----------------------------------
	// Update
	// ----------------------------------
	/// <summary>
	/// Our NGUI method called on a per-frame basis.
	/// Used to check for state changes, etc.
	/// </summary>
	internal void Update ()
	{
        if (m_StartComplete && !m_SetUpDepenanciesComplete)
        {
            SetUpDependancies();
        }

        if (m_game != null)
        {
            CSocialPlayerCharacter player = m_game.GetPartyPC(m_serverID);
            CCharacter character = m_game.GetCharacterForID(m_serverID);

            // The toggle changes only while the player has a target: it is checked when the target
            // is this member, cleared for anyone else, and left as it is when there is no target.
            if (m_thePlayer.GetCharacterTarget() != null && m_thePlayer.GetCharacterTarget() == character)
            {
                m_chkBackground.value = true;
            }

            else if (m_thePlayer.GetCharacterTarget() != null && m_thePlayer.GetCharacterTarget() != character)
            {
                m_chkBackground.value = false;
            }

            if (player != null)
            {

                // Without a linked basic PC there is no health to show, so the bar is hidden and
                // the highlight cleared.
                if (player.m_basicPCLink == null)
                {
                    m_pbHealth.gameObject.SetActive(false);

                    if (m_chkBackground.value == true)
                    {
                        m_chkBackground.value = false;
                    }
                }

                if (player.m_basicPCLink != null)
                {
                    CBasicPC basicPC = player.m_basicPCLink;

                    if (character != null && basicPC != null)
                    {
                        // Within 20 units the bar shows health; m_currentPercentHealth is on a 0
                        // to 100 scale, so 75 becomes a slider value of 0.75.
                        if ((character.GetPos() - m_thePlayer.GetPos()).magnitude <= 20.0f)
                        {
                            m_pbHealth.gameObject.SetActive(true);

                            m_fPercentageHealth = basicPC.m_currentPercentHealth;
                            m_pbHealth.value = m_fPercentageHealth / 100.0f;
                        }

                        else
                        {
                            // When the member is out of range or has no character, the bar is
                            // hidden and the highlight cleared, as for a missing link.
                            m_pbHealth.gameObject.SetActive(false);
                            m_chkBackground.value = false;
                        }
                        
                    }

                    else
                    {
                        m_pbHealth.gameObject.SetActive(false);
                        m_chkBackground.value = false;
                    }

                }
            }

        }
    }

  //=========================================================================================
  //  IButtonHandler members
  //=========================================================================================
    public GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    public void ButtonPressed(GameObject button)
    {
        if (m_game != null)
        {
            // The toggle's value at the time of the press decides the action: checked targets this
            // member, and unchecked drops the player's target.
            if (m_chkBackground.value == true)
            {
                CCharacter target = m_game.GetCharacterForID(m_serverID);

                if(target == null)
                {
                    m_chkBackground.value = false;
                    return;
                }

                if (target != null)
                {
                    // Targeting uses the same 20 unit range as the health bar, and a member
                    // farther away unchecks the toggle instead.
                    if ((target.GetPos() - m_thePlayer.GetPos()).magnitude <= 20.0f)
                    {
                        m_thePlayer.SetCharacterTarget(target);
                        // All party icons are cleared before this toggle is set, so this entry
                        // ends checked even if the clear also covers it.
                        m_hud.SetAllPartyMemberIconsToFalse();
                        m_chkBackground.value = true;
                        m_game.GetPlayer().SetCharacterTarget(target);
                        m_game.SelectEntityWithIndex(target.GetModelController(), true);
                        m_game.m_hud.SetHudActionMode();
                    }

                    else
                    {
                        target = null;
                        m_chkBackground.value = false;
                    }
                    
                }
            }

            else if (m_chkBackground.value == false)
            {
                m_game.GetPlayer().SetCharacterTarget(null);
                m_game.m_hud.SetHudActionMode();
            }

        }
    }
}
