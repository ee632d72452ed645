// Stands in for the Twitter plug-in and the game's Twitter session. There is no Twitter here: nobody is signed in and
// a tweet is not sent (logged only).
using UnityEngine;

public class TwitterController
{
	private readonly CController m_controller;

	internal TwitterController(CController controller)
	{
		m_controller = controller;
	}

	/// <summary>Tweets the text: nobody is signed in, so nothing is sent and the server is not told of a post.</summary>
	public void postTweet(string text, SOCIAL_NETWORKING_POST_TYPE postType, int postValue)
	{
		Debug.Log("Twitter: tweet not sent (nobody signed in): " + postType + " " + postValue + ": " + text);
	}

	/// <summary>Tells the server that the user follows the game, if he does: nobody is signed in, so nothing is sent.</summary>
	public void SendFollowsOnTwitterIfTrue()
	{
		Debug.Log("Twitter: follow not checked (nobody signed in)");
	}
}
