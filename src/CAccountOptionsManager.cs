/*
 * Holds the text for the account options screens. The constructor loads the strings from a named
 * text resource through CStringsForID, and GetStringForID maps an enum value to its stored string.
 * Each enum value is a numeric ID used in that resource, so the two must stay in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class CAccountOptionsManager
{
	// Constants and Enums

	// These are the enums that store the string ids in the correct places.
	// They need to mirror the string ids in the text file used to set up CAccountOptionsManager. 
	public enum STRING_IDS
	{
		/// <summary>
		/// Every value is explicit and starts at 1, so reordering entries keeps their IDs. 30 is
		/// skipped, so no value here requests ID 30.
		/// </summary>
		STRING_ID_MAIN_HEADING							= 1,
		STRING_ID_FORGET_PASS_ENTER_USERNAME			= 2, 
		STRING_ID_FORGET_PASS_ENTER_EMAIL				= 3,
        STRING_ID_FORGET_PASS_ALERT_USERNAME_TITLE      = 4,
        STRING_ID_FORGET_PASS_ALERT_USERNAME_BODY       = 5, 
        STRING_ID_FORGET_PASS_ALERT_EMAIL_TITLE         = 6, 
        STRING_ID_FORGET_PASS_ALERT_EMAIL_BODY          = 7, 
		STRING_ID_CHANGE_PASS_ENTER_CUR_PASS			= 8, 
		STRING_ID_CHANGE_PASS_ENTER_NEW_PASS			= 9, 
		STRING_ID_CHANGE_PASS_ENTER_NEW_PASS_CONFIRM	= 10,
        STRING_ID_CHANGE_PASS_ALERT_NO_PASS_TITLE       = 11,
        STRING_ID_CHANGE_PASS_ALERT_NO_PASS_BODY        = 12, 
        STRING_ID_CHANGE_PASS_ALERT_NEW_PASS_LEN_TITLE  = 13, 
        STRING_ID_CHANGE_PASS_ALERT_NEW_PASS_LEN_BODY   = 14, 
        STRING_ID_CHANGE_PASS_ALERT_NEW_PASS_MATCH_TITLE= 15, 
        STRING_ID_CHANGE_PASS_ALERT_NEW_PASS_MATCH_BODY = 16, 
		STRING_ID_LINK_EMAIL_ENTER_NAME					= 17,
		STRING_ID_LINK_EMAIL_ENTER_ENTER_PASSWORD		= 18, 
		STRING_ID_LINK_EMAIL_ENTER_ENTER_EMAIL			= 19,
        STRING_ID_LINK_EMAIL_ALERT_NO_PASS_TITLE        = 20, 
        STRING_ID_LINK_EMAIL_ALERT_NO_PASS_BODY         = 21, 
        STRING_ID_LINK_EMAIL_ALERT_NO_CHANGE_TITLE      = 22, 
        STRING_ID_LINK_EMAIL_ALERT_NO_CHANGE_BODY       = 23, 
        /// <summary>
        /// Entries 24, 25 and 31 to 34 use the SID_ prefix but are looked up exactly like the
        /// others.
        /// </summary>
        SID_CHANGE_PASSWORD_HELP_TEXT                   = 24,
        SID_LINK_EMAIL_HELP_TEXT                        = 25,
        STRING_ID_LINK_EMAIL_ALERT_INVALID_EMAIL_TITLE  = 26, 
        STRING_ID_LINK_EMAIL_ALERT_INVALID_EMAIL_BODY   = 27, 
        STRING_ID_LINK_EMAIL_ALERT_NO_MATCH_EMAIL_TITLE = 28, 
        STRING_ID_LINK_EMAIL_ALERT_NO_MATCH_EMAIL_BODY  = 29, 
        SID_MAIN_TITLE_IMAGE                            = 31, 
        SID_CHANGE_PASSWORD_TITLE_IMAGE                 = 32, 
        SID_LINK_EMAIL_TITLE_IMAGE                      = 33, 
		SID_HELP_BACK_IMAGE								= 34
	};

	// Member Variables

	private CController				m_controller;
	/// <summary>
	/// Filled once in the constructor and only read afterwards.
	/// </summary>
	private List<CStringsForID>		m_AccountOptionsTemplateStrings     = new List<CStringsForID>( );
	
	// Member Functions.
	internal CAccountOptionsManager( CController controller )
	{
		m_controller = controller;
		// Loading happens during construction, so lookups work as soon as the object exists.
		SetUpAccountOptionsManager();
	}

	private void SetUpAccountOptionsManager()
	{
		CStringsForID.ReadStringIDsIntoVector( m_AccountOptionsTemplateStrings, "account_options_text_new" );
	}

	internal string GetStringForID( STRING_IDS theID )
	{
		// The enum is cast to its integer ID; what a missing ID returns is decided by
		// CStringsForID.GetStringForID.
		return CStringsForID.GetStringForID( m_AccountOptionsTemplateStrings, (int)theID );
	}
};	
