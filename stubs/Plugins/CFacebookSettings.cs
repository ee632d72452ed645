// Stands in for the Facebook plug-in and the game's Facebook session. There is no Facebook here: nobody is signed in,
// a login attempt fails at once (LastLoginFailed), and a post is not sent (logged only).
using UnityEngine;

public class CFacebookSettings
{
	private readonly CController m_controller;
	private bool m_signedIn;
	private string m_userID = string.Empty;
	private string m_username = string.Empty;
	private string m_name = string.Empty;
	private bool m_lastLoginFailed;

	internal CFacebookSettings(CController controller)
	{
		m_controller = controller;
	}

	public bool GetSignedIn()
	{
		return m_signedIn;
	}

	/// <summary>The signed-in user's Facebook id; empty when nobody is signed in.</summary>
	public string GetUserID()
	{
		return m_userID;
	}

	public string GetUsername()
	{
		return m_username;
	}

	/// <summary>The signed-in user's display name; empty when nobody is signed in.</summary>
	public string GetName()
	{
		return m_name;
	}

	/// <summary>True when the last Login did not sign anybody in.</summary>
	public bool LastLoginFailed
	{
		get { return m_lastLoginFailed; }
	}

	/// <summary>Starts a login: Facebook cannot be reached here, so it fails.</summary>
	public void Login()
	{
		Debug.Log("Facebook: login failed: Facebook is not available on this machine");
		m_signedIn = false;
		m_lastLoginFailed = true;
	}

	public void Logout()
	{
		Debug.Log("Facebook: logout " + m_userID);
		m_signedIn = false;
		m_userID = string.Empty;
		m_username = string.Empty;
		m_name = string.Empty;
		m_lastLoginFailed = false;
	}

	/// <summary>Whether level-ups are posted: only for a signed-in user.</summary>
	public bool GetPostLevel()
	{
		return m_signedIn;
	}

	/// <summary>Posts to the user's wall: nobody is signed in, so nothing is sent.</summary>
	public void Post(string text)
	{
		Debug.Log("Facebook: post not sent (nobody signed in): " + text);
	}

	/// <summary>Tells the server that the user likes the game's page, if he does: nobody is signed in, so nothing is sent.</summary>
	public void SendLikedOnFacebookIfTrue()
	{
		Debug.Log("Facebook: page like not checked (nobody signed in)");
	}
}
