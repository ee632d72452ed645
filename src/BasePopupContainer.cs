using UnityEngine;

/// <summary>
/// A popup on screen: the view Prefabs/pnlConfirmPopup made under the overlay anchor, with a title,
/// a text and OK/Cancel buttons. Closing hides it at once; its owner destroys it after Closed()
/// reports true.
/// </summary>
class BasePopupContainer
{
	private GameObject m_rootObject;
	private PopupObject m_popupObject;
	private bool m_stayOpen;
	private bool m_closing;

	/// <param name="parent">the anchor the popup is made under</param>
	/// <param name="depth">added to the popup panel's depth, so later popups can draw over earlier ones</param>
	/// <param name="confirmOnly">only an OK button</param>
	/// <param name="stayOpen">a button press does not close the popup; its owner closes it</param>
	internal BasePopupContainer(GameObject parent, int depth, bool confirmOnly, bool stayOpen, string title, string mainText)
	{
		m_stayOpen = stayOpen;
		m_closing = false;

		GameObject prefab = (GameObject)Resources.Load("Prefabs/pnlConfirmPopup");
		m_rootObject = NGUITools.AddChild(parent, prefab);
		UIPanel panel = m_rootObject.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.depth += depth;
		}
		m_popupObject = m_rootObject.GetComponent<PopupObject>();
		m_popupObject.SetUp(this, confirmOnly, title, mainText);
	}

	internal PopupObject PopupObject
	{
		get { return m_popupObject; }
	}

	/// <summary>
	/// Called by the view after a button's callback has run.
	/// </summary>
	internal void ButtonPressed()
	{
		if (!m_stayOpen)
		{
			PrepareToClose();
		}
	}

	internal void PrepareToClose()
	{
		m_closing = true;
		if (m_rootObject != null)
		{
			m_rootObject.SetActive(false);
		}
	}

	internal bool Closed()
	{
		return m_closing;
	}

	internal void Destroy()
	{
		if (m_rootObject != null)
		{
			Object.Destroy(m_rootObject);
			m_rootObject = null;
		}
		m_popupObject = null;
	}
}
