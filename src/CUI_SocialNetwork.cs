/*
 * Runs the social networking screen. Awake finds the widgets, routes their presses to
 * ButtonPressed, records the visit, loads both checkboxes from the settings and labels the
 * Facebook button. Logging in is asynchronous: facebookSignInOut starts it and raises two flags
 * (this page's m_waitingForFacebook and the controller's SocialNetworkLogin), and Update polls the
 * Facebook settings each frame until the login succeeds or fails, then clears both flags and
 * relabels the button. Posting and tweeting both take the text from the one input box, refuse
 * empty text and clear the box once the text is sent.
 */
using System;
using UnityEngine;

/// <summary>
/// Social networking screen: signs the player in to or out of Facebook, sets whether level-ups are
/// posted to Facebook and tweeted (kept in the settings), and posts the player's own text to
/// Facebook or Twitter. Visiting it is remembered in the settings.
/// </summary>
class CUI_SocialNetwork : MonoBehaviour, IButtonHandler
{
	private CGame m_game;
	private CController m_controller;

	private Camera m_socialNetworkCamera;
	private GameObject m_btnBack;
	private GameObject m_btnFacebook;
	private UILabel m_lblFacebook;
	private GameObject m_chkPostLevel;
	private GameObject m_chkTweetLevel;
	private UIInput m_inptPost;
	private GameObject m_btnPostFacebook;
	private GameObject m_btnTweet;

	//! a Facebook login was started and has not answered yet
	private bool m_waitingForFacebook = false;

	GameObject IButtonHandler.ButtonContainingObject
	{
		get { return gameObject; }
	}

	/// <summary>
	/// Each press is matched against the stored widgets in turn; a press on any other object does
	/// nothing.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button)
	{
		if (button == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
		else if (button == m_btnFacebook)
		{
			facebookSignInOut();
		}
		else if (button == m_chkPostLevel)
		{
			// The setting takes the toggle's current value, so the screen and the settings stay
			// the same.
			m_controller.m_settings.SetPostLevel(m_chkPostLevel.GetComponent<UIToggle>().value);
		}
		else if (button == m_chkTweetLevel)
		{
			m_controller.m_settings.SetTweetLevel(m_chkTweetLevel.GetComponent<UIToggle>().value);
		}
		else if (button == m_btnPostFacebook)
		{
			postToFacebook();
		}
		else if (button == m_btnTweet)
		{
			tweet();
		}
	}

	private void Awake()
	{
		m_socialNetworkCamera = CUtilities.RecursiveFind(gameObject, "SocialNetworkCamera").GetComponent<Camera>();
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_btnFacebook = CUtilities.RecursiveFind(gameObject, "btnFacebook");
		m_lblFacebook = CUtilities.RecursiveFind(m_btnFacebook, "lblFacebook").GetComponent<UILabel>();
		m_chkPostLevel = CUtilities.RecursiveFind(gameObject, "chkPostLevel");
		m_chkTweetLevel = CUtilities.RecursiveFind(gameObject, "chkTweetLevel");
		m_inptPost = CUtilities.RecursiveFind(gameObject, "inptPost").GetComponent<UIInput>();
		m_btnPostFacebook = CUtilities.RecursiveFind(gameObject, "btnPostFacebook");
		m_btnTweet = CUtilities.RecursiveFind(gameObject, "btnTweet");

		// This runs outside the try below, so button routing is set up even if finding the game
		// object throws.
		CUtilities.SetUpButtonManager(this);

		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_SocialNetworkPage = this;
			m_controller = m_game.m_controller;

			m_controller.m_settings.SetBeenToSocialNetworking(true);
			m_chkPostLevel.GetComponent<UIToggle>().value = m_controller.m_settings.GetPostLevel();
			m_chkTweetLevel.GetComponent<UIToggle>().value = m_controller.m_settings.GetTweetLevel();
			refreshFacebook();
		}
		catch (Exception e)
		{
			CUtilities.logDebug(e.Message + e.StackTrace);
		}

		CController.resizeObject(m_btnBack);

		m_socialNetworkCamera.enabled = true;
		m_game.screenFinishedLoading(CGame.GameScreen.SocialNetworking);
	}

	private void Update()
	{
		// Nothing is polled unless a login started by facebookSignInOut is still pending.
		if (!m_waitingForFacebook)
		{
			return;
		}

		CFacebookSettings facebook = m_controller.getFacebookSettings();
		if (facebook.GetSignedIn())
		{
			m_waitingForFacebook = false;
			// Both outcomes clear SocialNetworkLogin; leaving the application signs the player out
			// again.
			m_controller.SocialNetworkLogin = false;
			refreshFacebook();
		}
		else if (facebook.LastLoginFailed)
		{
			m_waitingForFacebook = false;
			m_controller.SocialNetworkLogin = false;
			m_game.AddLine("Failed to log into Facebook", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			refreshFacebook();
		}
	}

	/// <summary>
	/// Signs out when signed in; otherwise starts a login, during which leaving the application (to
	/// the Facebook login) does not sign the player out of the game.
	/// </summary>
	private void facebookSignInOut()
	{
		CFacebookSettings facebook = m_controller.getFacebookSettings();
		if (facebook.GetSignedIn())
		{
			facebook.Logout();
			refreshFacebook();
		}
		else if (!m_waitingForFacebook)
		{
			m_waitingForFacebook = true;
			m_controller.SocialNetworkLogin = true;
			facebook.Login();
		}
	}

	private void refreshFacebook()
	{
		CFacebookSettings facebook = m_controller.getFacebookSettings();
		if (facebook.GetSignedIn())
		{
			m_lblFacebook.text = "Sign out " + facebook.GetName();
		}
		else
		{
			m_lblFacebook.text = "Sign in to Facebook";
		}
	}

	private string postText()
	{
		string text = m_inptPost.value;
		if (string.IsNullOrEmpty(text))
		{
			m_game.AddLine("Please enter something to post.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			// Null tells the caller not to post; the player has already been told why in the chat
			// box.
			return null;
		}
		return text;
	}

	private void postToFacebook()
	{
		CFacebookSettings facebook = m_controller.getFacebookSettings();
		// Sign-in is checked before the text, so a player who is not signed in gets only the
		// sign-in message.
		if (!facebook.GetSignedIn())
		{
			m_game.AddLine("Please sign in to Facebook first.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			return;
		}
		string text = postText();
		if (text != null)
		{
			facebook.Post(text);
			// The box is cleared only after the post is handed over, so refused text stays for
			// editing.
			m_inptPost.value = string.Empty;
		}
	}

	private void tweet()
	{
		TwitterController twitter = m_controller.GetTwitterBaseController();
		// The text is checked before the Twitter controller, so empty text is reported even
		// without a controller; with no controller the text stays in the box.
		string text = postText();
		if (twitter != null && text != null)
		{
			twitter.postTweet(text, SOCIAL_NETWORKING_POST_TYPE.SNPT_USER, 0);
			m_inptPost.value = string.Empty;
		}
	}
}
