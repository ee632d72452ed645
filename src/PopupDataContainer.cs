using UnityEngine;

/// <summary>
/// A queued popup: when it was raised, how long it lives, its texts and type, and the popup on
/// screen that shows it (null while it waits in the queue).
/// </summary>
class PopupDataContainer
{
	/// <summary>
	/// What the popup asks; the confirm popup HUD runs the yes and no action for each type.
	/// </summary>
	internal enum POPUP_TYPE
	{
		POPUP_ZONE,
		POPUP_NO_ZONE,
		POPUP_TRADE,
		POPUP_FRIEND,
		POPUP_GROUP,
		POPUP_CLAN,
		POPUP_DUEL,
		POPUP_TELEPORT,
		POPUP_NO_TELEPORT,
		POPUP_REGISTER_ACCOUNT,
		POPUP_BUY_ITEM,
		POPUP_SELL_ITEM,
		POPUP_BLOCK,
		POPUP_OPEN_EMAIL,
		POPUP_DELETE_MAIL,
		POPUP_RETURN_MAIL,
		POPUP_TO_ITEM_SHOP,
		POPUP_CLAN_CREATE,
		POPUP_CLAN_PROMOTE,
		POPUP_CLAN_DEMOTE,
		POPUP_CLAN_LEAVE,
		POPUP_CLAN_DISBAND,
		POPUP_RES_TO_ITEMSHOP,
		POPUP_BIND,
		POPUP_LEAVE_GAME,
		POPUP_GRAPHICS_RESTART
	}

	private double m_startTime;
	private double m_timeToLive;
	private bool m_confirmOnly;
	private string m_title;
	private string m_mainText;
	private POPUP_TYPE m_popupType;
	protected BasePopupContainer m_popupLink;

	internal PopupDataContainer(double startTime, double timeToLive, bool confirmOnly, string title, string mainText, POPUP_TYPE popupType)
	{
		m_startTime = startTime;
		m_timeToLive = timeToLive;
		m_confirmOnly = confirmOnly;
		m_title = title;
		m_mainText = mainText;
		m_popupType = popupType;
		m_popupLink = null;
	}

	internal double StartTime
	{
		get { return m_startTime; }
	}

	/// <summary>
	/// Seconds the popup stays up; 0 keeps it until it is answered.
	/// </summary>
	internal double TimeToLive
	{
		get { return m_timeToLive; }
	}

	/// <summary>
	/// True when the popup only has a close button instead of yes and no.
	/// </summary>
	internal bool ConfirmOnly
	{
		get { return m_confirmOnly; }
	}

	internal string Title
	{
		get { return m_title; }
	}

	internal string MainText
	{
		get { return m_mainText; }
	}

	internal POPUP_TYPE PopupType
	{
		get { return m_popupType; }
	}

	internal virtual BasePopupContainer PopupLink
	{
		get { return m_popupLink; }
		set { m_popupLink = value; }
	}
}
