/*
 * Keeps the game's user options and last-login account details in memory and stores them in Unity
 * PlayerPrefs under fixed string keys. The constructor sets the controller and then calls init,
 * which assigns defaults and then calls LoadSettings. Stored values therefore replace the defaults
 * key by key, and any key that is missing keeps its default. Most setters change a field and then
 * call SaveSettings, which writes the general keys, calls SaveAccountData for the login keys,
 * flushes the store and applies the sound flag to NGUI's volume. The draw and detail distances are
 * written only by their own setters, and some setters also push values to the running game, the
 * sound manager or the network manager.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

class GameSettings
{
    // constants
    public const float DRAWDISTANCE_MAX = 1.0f;
    public const float DRAWDISTANCE_MIN = 0.0f;
	public const string PASS_KEY = "YOUR_PASS_KEY";

    /// <summary>
    /// SetOverHeadTextScale keeps this between 0 and 1, but a value loaded from OVERHEAD_TEXT is
    /// used exactly as stored.
    /// </summary>
    public float m_OverHeadTextSize;
    public bool m_bcameraInvertY;
    public bool m_bcameraInvertX;
    public bool m_autoAttack;
    public bool m_bdrawNames;
    public bool m_bdrawShouts;
    public bool m_bdrawSymbols;
    public bool m_bprofanityFilter;
    /// <summary>
    /// These initializers are assigned again in init, which the constructor always runs, so the
    /// init values are the ones that take effect.
    /// </summary>
    public bool m_bTutorialEnabled = true;
    public bool m_bGuidenceArrowEnabled = true;
    public bool m_bUseNativeKeyboard = true;
    public bool m_bINVShowDeletePrompt;
    public  bool m_bINVShowHelmet;
    public bool m_bINVShowReplacePrompt;
    public bool m_bSHOPShowBuyPrompt;
    public bool m_bSHOPShowSellPrompt;
    public bool m_bSKILLShowConfirmPrompt;
    public bool m_bShowHelpOverlay;
    public bool m_bSoundOn;
    public bool m_bPreventCancelAttacksInCombat;    
    public bool m_bMusicOn;
    public bool m_bLowMemory;
    public bool m_bplayFootsteps;
	/// <summary>
	/// SetSoundOn sets this to true, and nothing in this class sets it back to false.
	/// </summary>
	public bool m_bSoundChanged;
	/// <summary>
	/// Starts as today's date in init. It is stored as DateTime.ToString text under TAC_ACCEPT and
	/// read back with TryParse, so text that cannot be parsed leaves the default in place.
	/// </summary>
	internal System.DateTime m_lastTACAccept;
	
	public string m_LastLoginUserName;
	public string m_LastLoginPassword;
	/// <summary>
	/// Starts at -1 and is stored under WORLD_ID by SaveAccountData.
	/// </summary>
	public int m_lastSelectedWorldID = -1;
	/// <summary>
	/// GetLastUsername returns this value when the last login type is Guest. It is stored under the
	/// GUEST_PASS enum name.
	/// </summary>
	private string m_guestPass = string.Empty;
	private bool m_registerRequired = false;
	/// <summary>
	/// Stored as a plain int and cast to CController.Registration_Type in GetLastUsername. A value
	/// that matches none of the three handled members gives an empty name.
	/// </summary>
	internal int m_lastLoginType = -1; 
	internal string m_lastOtherLogin = string.Empty;
	internal string m_lastOtherLoginDisplay = string.Empty;
	internal int m_lastSelectedCharacterID = -1;
	/// <summary>
	/// Starts at -1. It is persisted only by SetDetailDistance under DETAIL_DISTANCE and is never
	/// written by SaveSettings.
	/// </summary>
	internal float m_detailDistance;
	/// <summary>
	/// Starts at -1. It is persisted only by SetDrawDistance under DRAW_DISTANCE and is never
	/// written by SaveSettings.
	/// </summary>
	internal float m_drawDistance;
	internal bool m_facebookPostForLevel;
    public bool m_bbeenToSocialNetworking;
	internal bool m_savePassword ;
	internal bool m_accountActuallyRegistered;
	internal bool m_twitterAuthorised;
	internal bool m_tweetForLevel;
		
    internal float m_cameraSensitivity;

    /// <summary>
    /// Gives access to the running game, the sound manager and the network manager. LoadSettings
    /// reads m_control.m_game, so this must be set before init runs.
    /// </summary>
    internal CController m_control;

	/// <summary>
	/// Starts at 91 in init and is stored under PATCH by SaveAccountData.
	/// </summary>
	internal int m_localPatchVersion;
	internal float m_musicVolume;
	internal  bool m_emailNotifications;
	internal bool m_deviceNotifications;
	
	/// <summary>
	/// Starts at DateTime.MinValue. SaveAccountData writes it as ToString text under OBB_DATE, and
	/// LoadSettings reads it back with DateTime.Parse.
	/// </summary>
	internal DateTime m_obbDate;

	/// <summary>
	/// Each storage key is the member name produced by ToString, for example "GUEST_PASS", not the
	/// number. Renaming a member changes its key and leaves earlier saved data unread.
	/// </summary>
	private enum Settings_Keys {
		
		GUEST_PASS = 30,
		GUEST_REGISTER_REQ = 31,
		OTHER_LOGIN_ID = 32,
		OTHER_LOGIN_DISPLAY_NAME = 33,
		LAST_LOGIN_TYPE = 34,
		PREVENT_COMBAT_ATTACKS = 35,
	}
	
	
	/// <summary>
	/// The controller is assigned first because init ends in LoadSettings, which reads
	/// m_control.m_game.
	/// </summary>
	public GameSettings(CController in_controller)
	{
		m_control = in_controller;
		init();
	}
    /// <summary>
    /// Setting the property saves everything at once. SaveSettings writes TWITTER_AUTHORISED, and
    /// LoadSettings reads it back near its end.
    /// </summary>
    public bool TwitterAuthorised
    {
        get
        {
            return m_twitterAuthorised;
        }
        set
        {
            m_twitterAuthorised = value;
            SaveSettings();
        }
    }
    // default
    public void init ()
    {
		
		m_LastLoginUserName = string.Empty;
		m_LastLoginPassword = string.Empty;
		m_lastTACAccept = System.DateTime.Today;
        m_bINVShowReplacePrompt = false;
        m_bSoundOn = true;
        m_bMusicOn = true;
        m_bShowHelpOverlay = true;
        m_bPreventCancelAttacksInCombat = true;
        m_bINVShowDeletePrompt = true;
        m_bINVShowHelmet = true;
        m_bINVShowReplacePrompt = false;
        m_bSHOPShowBuyPrompt = true;
        m_bSHOPShowSellPrompt = true;
        m_bSKILLShowConfirmPrompt = true;
        m_bbeenToSocialNetworking = false;

        m_autoAttack = true;
        m_bdrawShouts = true;
        m_bprofanityFilter = true;
        m_bdrawNames = true;
        m_bdrawSymbols = true;
        m_bLowMemory = false;
        m_bplayFootsteps = true;
        // These negative values stay until DRAW_DISTANCE or DETAIL_DISTANCE exists in PlayerPrefs
        // or a distance setter runs.
        m_drawDistance = -1.0f;
        m_detailDistance = -1.0f;
        m_OverHeadTextSize = 0.5f;
        m_musicVolume = 0.75f;

        m_cameraSensitivity = 0.3f;
        m_bcameraInvertY = false;
        m_bcameraInvertX = false;
        m_facebookPostForLevel = false;
        m_tweetForLevel = false;

		m_LastLoginUserName = string.Empty;
		m_LastLoginPassword = string.Empty;
		m_lastTACAccept = System.DateTime.Today;
		m_lastSelectedWorldID = -1;
		m_lastSelectedCharacterID = -1;
		m_savePassword = true;
		m_accountActuallyRegistered = true;
		m_twitterAuthorised = false;
		
		m_localPatchVersion = 91;
		
		m_deviceNotifications = false;
		m_emailNotifications = false;
		m_bTutorialEnabled = true;
		m_bGuidenceArrowEnabled = true;
		m_bUseNativeKeyboard = true;
		m_obbDate = System.DateTime.MinValue;
		
        // This must come after the defaults so that stored values override them and absent keys
        // keep them.
        LoadSettings();
    }

    /// <summary>
    /// Booleans are written as 1 or 0 because PlayerPrefs has no bool type. LoadSettings treats
    /// only 1 as true, so any other stored number reads as false.
    /// </summary>
    public void SaveSettings ()
    {
        CUtilities.logDebug("SETTINGS: Saving settings...");
        // LoadSettings reads the SOUND, MUSIC, MUSIC_VOLUME and PLAY_FOOTSTEPS keys only when this
        // flag is 1. SaveAccountData sets it as well.
        PlayerPrefs.SetInt("SAVED", 1);
		PlayerPrefs.SetInt("SOUND", (m_bSoundOn) ? 1 : 0);
		PlayerPrefs.SetInt("MUSIC", (m_bMusicOn) ? 1 : 0);
		PlayerPrefs.SetInt("PLAY_FOOTSTEPS", (m_bplayFootsteps) ? 1 : 0);
		PlayerPrefs.SetInt("SHOWHELP", (m_bShowHelpOverlay) ? 1 : 0);
        PlayerPrefs.SetInt(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString(), (m_bPreventCancelAttacksInCombat) ? 1 : 0);

        PlayerPrefs.SetInt("INV_DELETE", (m_bINVShowDeletePrompt) ? 1 : 0);
        PlayerPrefs.SetInt("INV_HELMET", (m_bINVShowHelmet) ? 1 : 0);
		PlayerPrefs.SetInt("INV_REPLACE", (m_bINVShowReplacePrompt) ? 1 : 0);
        PlayerPrefs.SetInt("SHOP_BUY", (m_bSHOPShowBuyPrompt) ? 1 : 0);
        PlayerPrefs.SetInt("SHOP_SELL", (m_bSHOPShowSellPrompt) ? 1 : 0);
        PlayerPrefs.SetInt("SKILL_CONFIRM", (m_bSKILLShowConfirmPrompt) ? 1 : 0);

		PlayerPrefs.SetInt("DRAW_NAMES", (m_bdrawNames) ? 1 : 0);
		PlayerPrefs.SetInt("DRAW_SYMBOLS", (m_bdrawSymbols) ? 1 : 0);
		PlayerPrefs.SetInt("LOW_MEMORY", (m_bLowMemory) ? 1 : 0);
        PlayerPrefs.SetFloat("OVERHEAD_TEXT", m_OverHeadTextSize);
        PlayerPrefs.SetInt("DRAW_SHOUT", (m_bdrawShouts) ? 1 : 0);
        PlayerPrefs.SetInt("AUTO_ATTACK", (m_autoAttack) ? 1 : 0);
        PlayerPrefs.SetInt("PROFANITY_FILTER", (m_bprofanityFilter) ? 1 : 0);
        PlayerPrefs.SetFloat("MUSIC_VOLUME", m_musicVolume);

        PlayerPrefs.SetInt("CAMERA_INVERT_Y", (m_bcameraInvertY) ? 1 : 0);
        PlayerPrefs.SetInt("CAMERA_INVERT_X", (m_bcameraInvertX) ? 1 : 0);
        PlayerPrefs.SetFloat("CAMERA_SENSITIVITY", m_cameraSensitivity);
		PlayerPrefs.SetInt("FACEBOOK_POST_LEVEL", (m_facebookPostForLevel) ? 1 : 0);
        PlayerPrefs.SetInt("TWITTER_TWEET_LEVEL", (m_tweetForLevel) ? 1 : 0);
        PlayerPrefs.SetInt("BEEN_TO_SOCIAL_NET_PAGE", (m_bbeenToSocialNetworking) ? 1 : 0);
		
		PlayerPrefs.SetInt("INTRO_TUTORIAL_ON", (m_bTutorialEnabled) ? 1 : 0);
		PlayerPrefs.SetInt("GUIDENCE_ARROW_ON", (m_bGuidenceArrowEnabled) ? 1 : 0);
		PlayerPrefs.SetInt("USE_NATIVE_KEYBOARD", (m_bUseNativeKeyboard) ? 1 : 0);
		
		PlayerPrefs.SetInt("TWITTER_AUTHORISED", (m_twitterAuthorised) ? 1 : 0);
				
		// Flushes the general keys. SaveAccountData then writes the account keys and flushes a
		// second time.
		PlayerPrefs.Save();
		
		SaveAccountData();
		
		// NGUI's sound volume becomes 1 or 0 from the sound flag. This runs on every save, so any
		// setter that saves applies the sound flag again.
		NGUITools.soundVolume = (GetSoundOn())?1:0;
    }
	

    /// <summary>
    /// Each key is applied only when it exists. For example, if only SOUND was ever stored, every
    /// other option keeps the value init gave it.
    /// </summary>
    public void LoadSettings ()
    {
        CUtilities.logDebug("SETTINGS: Loading settings...");
        // Only the sound and music group depends on the SAVED flag; all keys after this block are
        // read whether or not it is set.
        if (PlayerPrefs.GetInt("SAVED") == 1)
        {
            if (PlayerPrefs.HasKey("SOUND"))
                m_bSoundOn = PlayerPrefs.GetInt("SOUND") == 1;
            if (PlayerPrefs.HasKey("MUSIC"))
                m_bMusicOn = PlayerPrefs.GetInt("MUSIC") == 1;
            if (PlayerPrefs.HasKey("MUSIC_VOLUME"))
                m_musicVolume = PlayerPrefs.GetFloat("MUSIC_VOLUME");
            if (PlayerPrefs.HasKey("PLAY_FOOTSTEPS"))
                m_bplayFootsteps = PlayerPrefs.GetInt("PLAY_FOOTSTEPS") == 1;
        }


        if (PlayerPrefs.HasKey(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString()))
            m_bPreventCancelAttacksInCombat = PlayerPrefs.GetInt(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString()) == 1;

        if (PlayerPrefs.HasKey("INV_DELETE"))
            m_bINVShowDeletePrompt = PlayerPrefs.GetInt("INV_DELETE") == 1;
        if (PlayerPrefs.HasKey("INV_REPLACE"))
            m_bINVShowReplacePrompt = PlayerPrefs.GetInt("INV_REPLACE") == 1;
         if (PlayerPrefs.HasKey("INV_HELMET"))
            m_bINVShowHelmet = PlayerPrefs.GetInt("INV_HELMET") == 1;
        if (PlayerPrefs.HasKey("SHOP_BUY"))
            m_bSHOPShowBuyPrompt = PlayerPrefs.GetInt("SHOP_BUY") == 1;
        if (PlayerPrefs.HasKey("SHOP_SELL"))
            m_bSHOPShowSellPrompt = PlayerPrefs.GetInt("SHOP_SELL") == 1;
        if (PlayerPrefs.HasKey("SKILL_CONFIRM"))
            m_bSKILLShowConfirmPrompt = PlayerPrefs.GetInt("SKILL_CONFIRM") == 1;

        if (PlayerPrefs.HasKey("DRAW_DISTANCE"))
            m_drawDistance = PlayerPrefs.GetFloat("DRAW_DISTANCE");
        if (PlayerPrefs.HasKey("DETAIL_DISTANCE"))
            m_detailDistance = PlayerPrefs.GetFloat("DETAIL_DISTANCE");
        if (PlayerPrefs.HasKey("LOW_MEMORY"))
            m_bLowMemory = PlayerPrefs.GetInt("LOW_MEMORY") == 1;
        if (PlayerPrefs.HasKey("DRAW_NAMES"))
            m_bdrawNames = PlayerPrefs.GetInt("DRAW_NAMES") == 1;
        if (PlayerPrefs.HasKey("DRAW_SYMBOLS"))
            m_bdrawSymbols = PlayerPrefs.GetInt("DRAW_SYMBOLS") == 1;
        if (PlayerPrefs.HasKey("OVERHEAD_TEXT"))
            m_OverHeadTextSize = PlayerPrefs.GetFloat("OVERHEAD_TEXT");
        if (PlayerPrefs.HasKey("DRAW_SHOUT"))
            m_bdrawShouts = PlayerPrefs.GetInt("DRAW_SHOUT") == 1;
        if (PlayerPrefs.HasKey("AUTO_ATTACK"))
            m_autoAttack = PlayerPrefs.GetInt("AUTO_ATTACK") == 1;
        if (PlayerPrefs.HasKey("PROFANITY_FILTER"))
            m_bprofanityFilter = PlayerPrefs.GetInt("PROFANITY_FILTER") == 1;

        if (PlayerPrefs.HasKey("CAMERA_INVERT_Y"))
            m_bcameraInvertY = PlayerPrefs.GetInt("CAMERA_INVERT_Y") == 1;
        if (PlayerPrefs.HasKey("CAMERA_INVERT_X"))
            m_bcameraInvertX = PlayerPrefs.GetInt("CAMERA_INVERT_X") == 1;
        if (PlayerPrefs.HasKey("CAMERA_SENSITIVITY"))
            m_cameraSensitivity = PlayerPrefs.GetFloat("CAMERA_SENSITIVITY");
        if (PlayerPrefs.HasKey("FACEBOOK_POST_LEVEL"))
            m_facebookPostForLevel = PlayerPrefs.GetInt("FACEBOOK_POST_LEVEL") == 1;
        if (PlayerPrefs.HasKey("TWITTER_TWEET_LEVEL"))
            m_tweetForLevel = PlayerPrefs.GetInt("TWITTER_TWEET_LEVEL") == 1;
        if (PlayerPrefs.HasKey("BEEN_TO_SOCIAL_NET_PAGE"))
            m_bbeenToSocialNetworking = PlayerPrefs.GetInt("BEEN_TO_SOCIAL_NET_PAGE") == 1;
		if (PlayerPrefs.HasKey("INTRO_TUTORIAL_ON"))
            m_bTutorialEnabled = PlayerPrefs.GetInt("INTRO_TUTORIAL_ON") == 1;
		if (PlayerPrefs.HasKey("GUIDENCE_ARROW_ON"))
            m_bGuidenceArrowEnabled = PlayerPrefs.GetInt("GUIDENCE_ARROW_ON") == 1;
		if (PlayerPrefs.HasKey("USE_NATIVE_KEYBOARD"))
            m_bUseNativeKeyboard = PlayerPrefs.GetInt("USE_NATIVE_KEYBOARD") == 1;
		

		// SaveAccountData always writes OBB_DATE, so after any save this branch runs and parses
		// the text that ToString produced.
		if (PlayerPrefs.HasKey("OBB_DATE"))
		{
			m_obbDate = DateTime.Parse(PlayerPrefs.GetString("OBB_DATE"));
			Debug.Log("loading OBB_DATE " + m_obbDate);
		} else
		{
			Debug.Log("couldn't find OBB_DATE");
		}
			

        // Clamps the loaded volume to 0 through 1. For example, a stored 1.4 becomes 1.0 and -0.2
        // becomes 0.
        if (m_musicVolume > 1.0f)
            m_musicVolume = 1.0f;
        if (m_musicVolume < 0.0f)
            m_musicVolume = 0.0f;

        // The camera's AudioSource follows the sound flag only when a game exists. Before that
        // point this step is skipped and nothing else applies the flag to it here.
        if (m_control.m_game != null)
        {
			m_control.m_game.m_gameCamera.GetComponent<AudioSource>().enabled = (GetSoundOn());
		}
		
		if (PlayerPrefs.HasKey("TWITTER_AUTHORISED"))
            m_twitterAuthorised = PlayerPrefs.GetInt("TWITTER_AUTHORISED") == 1;

		
		// The account keys are loaded last. If USER is missing, this call writes the current
		// account data instead of reading it.
		LoadAccountData();
        CUtilities.logDebug("SETTINGS: Settings loaded.");
    }
	
	/// <summary>
	/// Reads the login, world and character selection, the dates and the patch number. Each value
	/// is applied only when its key exists.
	/// </summary>
	internal void LoadAccountData()
	{
		// If USER is absent, the current in-memory account values are written out and flushed, and
		// nothing is read.
		if (!PlayerPrefs.HasKey("USER"))
		{
			SaveAccountData();
			return;
		}
		
		if ( PlayerPrefs.HasKey("USER") )
		{
			string value = PlayerPrefs.GetString("USER");
			if ( value != null )
			{
				m_LastLoginUserName = value;
			}
		}
		
		if ( PlayerPrefs.HasKey( "PASS" ) )
		{
			string value = PlayerPrefs.GetString( "PASS" );
			if ( value != null )
			{
				m_LastLoginPassword = value;	
			}
		}
		
		if ( PlayerPrefs.HasKey( Settings_Keys.GUEST_PASS.ToString() ) )
		{
			string value = PlayerPrefs.GetString( Settings_Keys.GUEST_PASS.ToString() );
			if ( value != null )
			{
				m_guestPass = value;	
			}	
		}
		
		if ( PlayerPrefs.HasKey( Settings_Keys.GUEST_REGISTER_REQ.ToString() ) )
		{
			int val = PlayerPrefs.GetInt( Settings_Keys.GUEST_REGISTER_REQ.ToString() );
			// Only a stored 1 sets the flag. Any other value leaves m_registerRequired unchanged,
			// which is false by default.
			if ( val == 1 ) //true
			{
				m_registerRequired = true;	
			}
		}
		
		if ( PlayerPrefs.HasKey( Settings_Keys.LAST_LOGIN_TYPE.ToString() ) )
		{
			m_lastLoginType =  PlayerPrefs.GetInt( Settings_Keys.LAST_LOGIN_TYPE.ToString() );	
		}
		
		if ( PlayerPrefs.HasKey( Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString() ) )
		{
			string value = PlayerPrefs.GetString( Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString() );
			if ( value != null )
			{
				m_lastOtherLoginDisplay = value;	
			}	
		}
		
		
		if ( PlayerPrefs.HasKey( Settings_Keys.OTHER_LOGIN_ID.ToString() ) )
		{
			string value = PlayerPrefs.GetString( Settings_Keys.OTHER_LOGIN_ID.ToString() );
			if ( value != null )
			{
				m_lastOtherLogin = value;	
			}	
		}
		
		if ( PlayerPrefs.HasKey( "WORLD_ID" ) )
		{
			m_lastSelectedWorldID = PlayerPrefs.GetInt( "WORLD_ID" );	
		}
		
		if ( PlayerPrefs.HasKey( "CHAR_ID" ) )
		{
			m_lastSelectedCharacterID = PlayerPrefs.GetInt( "CHAR_ID" );	
		}
		if ( PlayerPrefs.HasKey( "SAVE_PASS" ) )
		{
			m_savePassword = PlayerPrefs.GetInt( "SAVE_PASS" ) == 1;	
		}
		
		if ( PlayerPrefs.HasKey( "TAC_ACCEPT" ) )
		{
			System.DateTime tacAccept;
			// If the text cannot be parsed, m_lastTACAccept keeps the date init gave it, which is
			// today.
			if ( System.DateTime.TryParse( PlayerPrefs.GetString( "TAC_ACCEPT" ), out tacAccept ) )
			{
				m_lastTACAccept = tacAccept;
			}
		}
		
		if ( PlayerPrefs.HasKey( "PATCH" ) )
		{
			m_localPatchVersion = PlayerPrefs.GetInt( "PATCH");	
		}
	}
	
	/// <summary>
	/// Called by SaveSettings, and by LoadAccountData when USER is missing. It writes every account
	/// key and then flushes the store.
	/// </summary>
	internal void SaveAccountData()
	{
		PlayerPrefs.SetInt("SAVED", 1);
		PlayerPrefs.SetString( "USER", m_LastLoginUserName );
		
		// When password saving is off, PASS is overwritten rather than given m_LastLoginPassword.
		// A later load therefore does not bring back the in-memory password.
		if ( m_savePassword == false ) 
		{
			PlayerPrefs.SetString( "PASS", null); //!< set it to null
		}
		else
		{
			// need this, weird bug			
			string str = PlayerPrefs.GetString( "PASS");
			PlayerPrefs.SetString( "PASS", m_LastLoginPassword );	
		}
		PlayerPrefs.SetString( Settings_Keys.GUEST_PASS.ToString(), m_guestPass);	
		int regVal = (m_registerRequired) ? 1 : 0;
		PlayerPrefs.SetInt( Settings_Keys.GUEST_REGISTER_REQ.ToString(), regVal); 
		PlayerPrefs.SetString( Settings_Keys.OTHER_LOGIN_ID.ToString(), m_lastOtherLogin); 
		PlayerPrefs.SetString( Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString(), m_lastOtherLoginDisplay); 
		PlayerPrefs.SetInt( Settings_Keys.LAST_LOGIN_TYPE.ToString(), m_lastLoginType); 
		PlayerPrefs.SetInt( "WORLD_ID", m_lastSelectedWorldID ); 
		PlayerPrefs.SetInt( "CHAR_ID", m_lastSelectedCharacterID ); 
		PlayerPrefs.SetInt( "SAVE_PASS", (m_savePassword)?1 : 0 ); 
		// DateTime.ToString uses the current culture's format, and the loaders parse it back the
		// same way.
		PlayerPrefs.SetString( "TAC_ACCEPT", m_lastTACAccept.ToString());//! this is a date time don't know the ramifications of saving this with player prefs
		PlayerPrefs.SetString( "OBB_DATE", m_obbDate.ToString());//! this is a date time don't know the ramifications of saving this with player prefs
		PlayerPrefs.SetInt( "PATCH", m_localPatchVersion);
		
		PlayerPrefs.Save(); 
		
		CUtilities.logDebug( "Settings Saved");
	}
    public float GetDrawDistance()
    {
        return m_drawDistance;
    }
    public float GetDetailDistance()
    {
        return m_detailDistance;
    }
    /// <summary>
    /// Clamps only from above. For example, 1.5 becomes 1.0 while -0.5 is kept. Both distances are
    /// sent to a running game, and DRAW_DISTANCE is set without PlayerPrefs.Save, so it is flushed
    /// by the next Save call.
    /// </summary>
    public void SetDrawDistance(float in_distance)
    {
        if (in_distance > GameSettings.DRAWDISTANCE_MAX)
            in_distance = GameSettings.DRAWDISTANCE_MAX;

        m_drawDistance = in_distance;
        if (m_control.m_game != null)
            m_control.m_game.setDrawDistance(m_drawDistance, m_detailDistance);

        PlayerPrefs.SetFloat("DRAW_DISTANCE", m_drawDistance);
		Debug.Log("Persisting draw settings: " + m_drawDistance );
    }

    /// <summary>
    /// Follows the same rules as SetDrawDistance, clamping only from above. It writes only
    /// DETAIL_DISTANCE, and the game always receives both distances together.
    /// </summary>
    public void SetDetailDistance(float in_distance)
    {
        if (in_distance > GameSettings.DRAWDISTANCE_MAX)
            in_distance = GameSettings.DRAWDISTANCE_MAX;

        m_detailDistance = in_distance;
        if (m_control.m_game != null)
            m_control.m_game.setDrawDistance(m_drawDistance, m_detailDistance);

        PlayerPrefs.SetFloat("DETAIL_DISTANCE", m_detailDistance);
		Debug.Log("Persisting detail settings: " + m_detailDistance );
    }

    public bool GetSoundOn()
    {
        return m_bSoundOn;
    }
    /// <summary>
    /// Saving first updates NGUI's volume through SaveSettings. The changed flag is set only after
    /// that.
    /// </summary>
    public void SetSoundOn(bool in_bool)
    {
        m_bSoundOn = in_bool;
        SaveSettings();
		m_bSoundChanged = true;
    }

    public bool GetMusicOn()
    {
        return m_bMusicOn;
    }
    /// <summary>
    /// The flag changes only when it differs from the current value and a controller exists. In
    /// that case playMusic is called with m_control.m_game's area track. SaveSettings runs in every
    /// case.
    /// </summary>
    public void SetMusicOn(bool in_bool)
    {
        if (m_bMusicOn != in_bool)
        {
            if (m_control != null)
            {
                m_bMusicOn = in_bool;
                // start music
                m_control.SoundManager.playMusic(m_control.m_game.m_areaMusicFilename, true);
            }
        }

        SaveSettings();
    }

    public bool GetPlayFootsteps()
    {
        return m_bplayFootsteps;
    }
    public void SetPlayFootsteps(bool in_bool)
    {
        m_bplayFootsteps = in_bool;
        SaveSettings();
    }

    public float GetMusicVolume()
    {
        return m_musicVolume;
    }
    /// <summary>
    /// Clamps to 0 through 1, so 1.3 becomes 1.0. The sound manager is told only when the clamped
    /// value differs from the current one, but the settings are saved every time.
    /// </summary>
    public void SetMusicVolume(float newVal)
    {
        if (newVal > 1.0f)
        {
            newVal = 1.0f;
        }
        if (newVal < 0.0f)
        {
            newVal = 0.0f;
        }

        if (m_musicVolume != newVal)
        {
            if (m_control != null)
			{
                if (m_control.SoundManager != null)
                {
                    m_control.SoundManager.SetVolume(newVal);
                }
			}

            m_musicVolume = newVal;
        }
        SaveSettings();
    }

    public bool GetINVShowHelmet()
    {
        return m_bINVShowHelmet;
    }
    /// <summary>
    /// Like most boolean setters below, this writes one field and then calls SaveSettings, so each
    /// toggle rewrites and flushes every general key and account key.
    /// </summary>
    public void SetINVShowHelmet(bool in_showHelmet)
    {
        m_bINVShowHelmet = in_showHelmet;
        SaveSettings();
    }

    public bool GetINVShowReplacePrompt()
    {
        return m_bINVShowReplacePrompt;
    }
    public void SetINVShowReplacePrompt(bool in_showReplace)
    {
        m_bINVShowReplacePrompt = in_showReplace;
        SaveSettings();
    }

    public bool GetINVShowDeletePrompt()
    {
        return m_bINVShowDeletePrompt;
    }
    public void SetINVShowDeletePrompt(bool in_showDelete)
    {
        m_bINVShowDeletePrompt = in_showDelete;
        SaveSettings();
    }

    public bool GetSKILLShowConfirmPrompt()
    {
        return m_bSKILLShowConfirmPrompt;
    }
    public void SetSKILLShowConfirmPrompt(bool in_val)
    {
        m_bSKILLShowConfirmPrompt = in_val;
        SaveSettings();
    }

    public bool GetSHOPShowBuyPrompt()
    {
        return m_bSHOPShowBuyPrompt;
    }
    public void SetSHOPShowBuyPrompt(bool in_val)
    {
        m_bSHOPShowBuyPrompt = in_val;
        SaveSettings();
    }

    public bool GetSHOPShowSellPrompt()
    {
        return m_bSHOPShowSellPrompt;
    }
    public void SetSHOPShowSellPrompt(bool in_val)
    {
        m_bSHOPShowSellPrompt = in_val;
        SaveSettings();
    }

    public bool GetShowHelpOverlay()
    {
        return m_bShowHelpOverlay;
    }
    public void SetShowHelpOverlay(bool in_val)
    {
        m_bShowHelpOverlay = in_val;
        SaveSettings();
    }
    public bool GetPreventCancelAttackInCombat()
    {
        return m_bPreventCancelAttacksInCombat;
    }
    public void SetPreventCancelAttackInCombat(bool in_val)
    {
        m_bPreventCancelAttacksInCombat = in_val;
        SaveSettings();
    }
    public bool GetLowMemory()
    {
        return m_bLowMemory;
    }
    public void SetLowMemory(bool in_val)
    {
        m_bLowMemory = in_val;
        SaveSettings();
    }

    public bool GetShowNames()
    {
        return m_bdrawNames;
    }
    public void SetShowNames(bool newVal)
    {
        m_bdrawNames = newVal;
        SaveSettings();
    }
	
	
	
    

    public bool GetShowSymbols()
    {
        return m_bdrawSymbols;
    }
    public void SetShowSymbols(bool newVal)
    {
        m_bdrawSymbols = newVal;
        SaveSettings();
    }
    public bool GetAutoAttack()
    {
        return m_autoAttack;
    }
    public void SetAutoAttack(bool newVal)
    {
        m_autoAttack = newVal;
        SaveSettings();
    }

    public bool GetProfanityFilter()
    {
        return m_bprofanityFilter;
    }
    public void SetProfanityFilter(bool newVal)
    {
        m_bprofanityFilter = newVal;
        SaveSettings();
    }

    public bool GetDrawShouts()
    {
        return m_bdrawShouts;
    }
    public void SetDrawShouts(bool newVal)
    {
        m_bdrawShouts = newVal;
        SaveSettings();
    }

    public float GetOverHeadTextScale()
    {
        return m_OverHeadTextSize;
    }
    /// <summary>
    /// Clamps to 0 through 1 before storing. For example, -0.3 becomes 0 and 2.0 becomes 1.0.
    /// </summary>
    public void SetOverHeadTextScale(float newVal)
    {
        if (newVal > 1.0f) 
        {
            newVal = 1.0f;
        }
        if (newVal < 0.0f) 
        {
            newVal = 0.0f;
        }
        m_OverHeadTextSize = newVal;

        SaveSettings();
    }

    public bool GetCameraInvertY()
    {
        return m_bcameraInvertY;
    }
    public void SetCameraInvertY(bool newVal)
    {
        m_bcameraInvertY = newVal;
        SaveSettings();
    }

    public bool GetCameraInvertX()
    {
        return m_bcameraInvertX;
    }
    public void SetCameraInvertX(bool newVal)
    {
        m_bcameraInvertX = newVal;
        SaveSettings();
    }

    public float GetCameraSensitivity()
    {
        return m_cameraSensitivity;
    }
    /// <summary>
    /// Sets only a lower limit. For example, 0 becomes 0.001, and large values are kept as given.
    /// </summary>
    public void SetCameraSensitivity(float newVal)
    {
        if (newVal < 0.001f)
            newVal = 0.001f;
        m_cameraSensitivity = newVal;
        SaveSettings();
    }

    public bool GetTutorialEnabled()
    {
        return m_bTutorialEnabled;
    }
    public void SetTutorialEnabled(bool enable)
    {
        m_bTutorialEnabled = enable;
        SaveSettings();
    }
    public bool GetGuidenceArrowEnabled()
    {
        return m_bGuidenceArrowEnabled;
    }
    public void SetGuidenceArrowEnabled(bool enable)
    {
        m_bGuidenceArrowEnabled = enable;
        SaveSettings();
    }
    public bool GetUseNativeKeyboard()
    {
        return m_bUseNativeKeyboard;
    }
    public void SetUseNativeKeyboard(bool enable)
    {
        m_bUseNativeKeyboard = enable;
        SaveSettings();
    }
    public bool GetPostLevel()
    {
        return m_facebookPostForLevel;
    }
    public void SetPostLevel(bool newVal)
    {
        m_facebookPostForLevel = newVal;
        SaveSettings();
    }
    public bool GetTweetLevel()
    {
        return m_tweetForLevel;
    }
    public void SetTweetLevel(bool newVal)
    {
        m_tweetForLevel = newVal;
        SaveSettings();
    }

    /// <summary>
    /// Saves only when the value changes, so setting the same value again does not write.
    /// </summary>
    public void SetBeenToSocialNetworking(bool newVal)
    {
        if (m_bbeenToSocialNetworking != newVal)
        {
            m_bbeenToSocialNetworking = newVal;
            SaveSettings();
        }
    }
    public bool GetBeenToSocialNetworking()
    {
        return m_bbeenToSocialNetworking;
    }
	
	public string GetLastLoginUserName()
	{
		return this.m_LastLoginUserName;
	}
	
	public void SetLastLoginUserName( string newVal )
	{
		m_LastLoginUserName = newVal;
		SaveSettings();
	}
	
	public string GetLastLoginPassword()
	{
		return m_LastLoginPassword;
	}
	
	/// <summary>
	/// Does not save. The password reaches PlayerPrefs on the next SaveSettings or SaveAccountData
	/// call, and only while m_savePassword is true.
	/// </summary>
	public void SetLastLoginPassword( string newVal )
	{
		m_LastLoginPassword = newVal;
	}
	
	public int GetLastSelectedWorldID()
	{
		return m_lastSelectedWorldID;
	}
	
	/// <summary>
	/// Persisted through SaveAccountData under WORLD_ID.
	/// </summary>
	public void SetLastSelectedWorldID( int newVal )
	{
		m_lastSelectedWorldID = newVal;
		SaveSettings();
	}
	
	public string GetGuestPass()
	{
		return m_guestPass;
	}
	
	/// <summary>
	/// Persisted through SaveAccountData under the GUEST_PASS enum name.
	/// </summary>
	public void SetGuestPass( string newVal )
	{
		m_guestPass = newVal;
		SaveSettings();
	}
	
	public bool GetGuestRegisterRequired()
	{
		return m_registerRequired;
	}
	
	public void SetGuestRegisterRequired( bool newVal )
	{
		m_registerRequired = newVal;
		SaveSettings();
	}
	
	public int GetLastLoginType()
	{
		return m_lastLoginType;
	}
	
	/// <summary>
	/// Changes which field GetLastUsername returns, and saves that choice under the LAST_LOGIN_TYPE
	/// enum name.
	/// </summary>
	public void SetLastLoginType( int newVal )
	{
		m_lastLoginType = newVal;
		SaveSettings();
	}
	
	/// <summary>
	/// Chooses the stored identity by login type: Facebook returns m_lastOtherLogin, Normal returns
	/// m_LastLoginUserName and Guest returns m_guestPass. The default of -1 reaches the default
	/// branch unless that enum defines -1.
	/// </summary>
	internal string GetLastUsername()
	{
		switch ((CController.Registration_Type)m_lastLoginType)
		{
		case CController.Registration_Type.Facebook:
			return m_lastOtherLogin;
		case CController.Registration_Type.Normal:
			return m_LastLoginUserName;
		case CController.Registration_Type.Guest:
			return m_guestPass;
		default:
			return string.Empty;
		}
		
	}
	
	public string GetLastLastOtherLogin()
	{
		return m_lastOtherLogin;
	}
	
	public void SetLastOtherLogin( string newVal )
	{
		m_lastOtherLogin = newVal;
		SaveSettings();
	}
	
	public string GetLastLastOtherDisplay()
	{
		return m_lastOtherLoginDisplay;
	}
	
	public void SetLastOtherDisplay( string newVal )
	{
		m_lastOtherLoginDisplay = newVal;
		SaveSettings();
	}
	public int GetLastSelectedCharacterID()
	{
		return m_lastSelectedCharacterID;
	}
	
	/// <summary>
	/// Persisted through SaveAccountData under CHAR_ID.
	/// </summary>
	public void SetLastSelectedCharacterID( int newVal )
	{
		m_lastSelectedCharacterID = newVal;
		SaveSettings();
	}
	
	public bool GetSavePassword()
	{
		return m_savePassword;
	}
	
	/// <summary>
	/// The save that follows uses this flag to decide whether PASS receives the current password or
	/// is overwritten.
	/// </summary>
	public void SetSavePassword( bool newVal )
	{
		m_savePassword = newVal;
		SaveSettings();
	}
	
	public System.DateTime GetLastTACAccept()
	{
		return m_lastTACAccept;
	}
	
	/// <summary>
	/// Does not save. The date is written as TAC_ACCEPT on the next SaveSettings or SaveAccountData
	/// call.
	/// </summary>
	public void SetLastTACAccept( System.DateTime newData )
	{
		m_lastTACAccept = newData;
	}
	
	public bool GetAccountActuallyRegistered()
	{
		return m_accountActuallyRegistered;
	}
	
	/// <summary>
	/// Nothing in this class writes this flag to PlayerPrefs, so it returns to true in init on each
	/// start.
	/// </summary>
	public void SetAccountActuallyRegistered( bool newVal )
	{
		m_accountActuallyRegistered = newVal;
		SaveSettings();
	}
	
	public int GetLocalPatchVersion() 
	{  
		return 1;
	}
	
	public void SetLocalPatchVersion( int newVal )
	{
		m_localPatchVersion = newVal;
		SaveSettings();
	}
	
	public bool GetEmailNotifications()
	{
		return m_emailNotifications;
	}
	
	/// <summary>
	/// Nothing in this class writes this flag to PlayerPrefs, so it starts as false on each start.
	/// The network manager is called only when updateServer is true.
	/// </summary>
	public void SetEmailNotifications( bool newVal, bool updateServer )
	{
		m_emailNotifications = newVal;
		if (updateServer)
		{
			m_control.m_networkManager.SendSettingInfo();
		}
	}
	
	internal bool GetDeviceNotifications()
	{
		return m_deviceNotifications;
	}
	
	/// <summary>
	/// Same pattern as SetEmailNotifications: the value is held in memory only, and the server
	/// update is optional.
	/// </summary>
	internal void SetDeviceNotifications( bool newVal, bool updateServer )
	{
		m_deviceNotifications = newVal;
		if (updateServer)
		{
			m_control.m_networkManager.SendSettingInfo();
		}
	}

	/// <summary>
	/// Persisted through SaveSettings, whose SaveAccountData call writes OBB_DATE. LoadSettings
	/// reads it back with DateTime.Parse.
	/// </summary>
	internal void SetObbDate(DateTime dateTime)
	{
		m_obbDate = dateTime;
		Debug.Log("setting OBB_DATE=" + dateTime);
		SaveSettings();
	}
	
	
	
	internal DateTime GetObbDate()
	{
		return m_obbDate;
	}
}
