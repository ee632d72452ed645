using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Help screen: a list of help topics on the left (one topic button per entry of the help topics
/// file) and the chosen topic's title and text on the right. Its buttons go through the game's
/// buttonPressed, which hands them to this page while the help screen is active.
/// </summary>
class CUI_HelpPage : MonoBehaviour
{
	//! vertical distance between two topic buttons
	private const float TOPIC_BUTTON_SPACING = 45.0f;

	private CGame m_game;

	private Camera m_helpCamera;
	private GameObject m_objPnlLeft;
	private GameObject m_btnBack;
	private UILabel m_lblTitle;
	private UILabel m_lblBody;

	//! topic titles and texts, matched by their IDs
	private readonly List<CStringsForID> m_topics = new List<CStringsForID>();
	private readonly List<CStringsForID> m_topicTexts = new List<CStringsForID>();
	private readonly List<GameObject> m_topicButtons = new List<GameObject>();

	private void Awake()
	{
		m_helpCamera = CUtilities.RecursiveFind(gameObject, "HelpCamera").GetComponent<Camera>();
		m_objPnlLeft = CUtilities.RecursiveFind(gameObject, "pnlLeft");
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_lblTitle = CUtilities.RecursiveFind(gameObject, "lblTitle").GetComponent<UILabel>();
		m_lblBody = CUtilities.RecursiveFind(gameObject, "lblBody").GetComponent<UILabel>();

		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_HelpPage = this;

			UIEventListener.Get(m_btnBack).onClick += m_game.buttonPressed;

			CStringsForID.ReadStringIDsIntoVector(m_topics, "help_topics");
			CStringsForID.ReadStringIDsIntoVector(m_topicTexts, "help_text");
			buildTopicButtons();
		}
		catch (Exception e)
		{
			CUtilities.logDebug(e.Message + e.StackTrace);
		}

		CController.resizeObject(m_btnBack);

		if (m_topics.Count > 0)
		{
			showTopic(0);
		}
		else
		{
			m_lblTitle.text = string.Empty;
			m_lblBody.text = "No help topics";
		}

		m_helpCamera.enabled = true;
		m_game.screenFinishedLoading(CGame.GameScreen.Help);
	}

	/// <summary>
	/// A topic button per topic, stacked down the left panel.
	/// </summary>
	private void buildTopicButtons()
	{
		GameObject topicButton = (GameObject)Resources.Load("Prefabs/btnHelpTopic");
		if (topicButton == null)
		{
			return;
		}

		for (int i = 0; i < m_topics.Count; i++)
		{
			GameObject button = (GameObject)GameObject.Instantiate(topicButton);
			button.name = "btnHelpTopic" + m_topics[i].m_stringID;
			button.transform.parent = m_objPnlLeft.transform;
			button.transform.localScale = new Vector3(1, 1, 1);
			button.transform.localPosition = new Vector3(0, -TOPIC_BUTTON_SPACING * i, -5);

			Transform label = button.transform.Find("lblText");
			if (label != null)
			{
				label.GetComponent<UILabel>().text = m_topics[i].m_theString;
			}

			UIEventListener.Get(button).onClick += m_game.buttonPressed;
			m_topicButtons.Add(button);
		}
	}

	/// <summary>
	/// Shows the topic's title and text and ticks its button.
	/// </summary>
	private void showTopic(int index)
	{
		CStringsForID topic = m_topics[index];
		m_lblTitle.text = topic.m_theString;

		string text = CStringsForID.GetStringForID(m_topicTexts, topic.m_stringID);
		m_lblBody.text = (text != null) ? text : string.Empty;

		for (int i = 0; i < m_topicButtons.Count; i++)
		{
			UIToggle toggle = m_topicButtons[i].GetComponent<UIToggle>();
			if (toggle != null)
			{
				toggle.value = (i == index);
			}
		}
	}

	/// <summary>
	/// Back returns to the game; a topic button shows its topic.
	/// </summary>
	internal void buttonPressed(GameObject button)
	{
		if (button == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
			return;
		}

		int index = m_topicButtons.IndexOf(button);
		if (index >= 0)
		{
			showTopic(index);
		}
	}
}
