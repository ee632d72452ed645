using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trade screen with another player: the player's own tradeable items (a tap offers the item),
/// the items and coins that the player offers (a tap takes the item back), what the other player
/// offers, and the two ready boxes. The server keeps the offers: every change comes back as a trade
/// screen update that fills the offers and lays the page out again, and clears both ready boxes.
/// The trade completes when both players are ready; Back cancels it.
/// </summary>
class CUI_Trade : MonoBehaviour, IButtonHandler
{
	//! vertical distance between two item rows
	private const float ROW_SPACING = 30.0f;

	private CGame m_game;
	private int m_tradingCharacterID = -1;

	//! the offers, filled by the trade network handler
	internal CInventory m_localTrade = new CInventory();
	internal CInventory m_remoteTrade = new CInventory();
	internal bool m_localReady = false;
	internal bool m_remoteReady = false;

	private Camera m_tradeCamera;
	private GameObject m_btnBack;
	private GameObject m_chkReady;
	private GameObject m_chkRemoteReady;
	private GameObject m_btnOfferCoins;
	private UIInput m_inptCoins;
	private UILabel m_lblTradingWith;
	private UILabel m_lblLocalCoins;
	private UILabel m_lblRemoteCoins;
	private GameObject m_pnlInventory;
	private GameObject m_pnlLocalOffer;
	private GameObject m_pnlRemoteOffer;
	//! the row that the item rows are copied from; it stays hidden
	private GameObject m_tmpItemRow;

	//! the rows on screen and the item each shows
	private readonly List<GameObject> m_rows = new List<GameObject>();
	private readonly Dictionary<GameObject, CItem> m_inventoryRows = new Dictionary<GameObject, CItem>();
	private readonly Dictionary<GameObject, CItem> m_offerRows = new Dictionary<GameObject, CItem>();

	GameObject IButtonHandler.ButtonContainingObject
	{
		get { return gameObject; }
	}

	void IButtonHandler.ButtonPressed(GameObject button)
	{
		if (button == m_btnBack)
		{
			cancelTrade();
		}
		else if (button == m_chkReady)
		{
			m_localReady = m_chkReady.GetComponent<UIToggle>().value;
			m_game.m_controller.m_networkManager.TradeNetworkHandler.toggleTradeReady(m_localReady);
		}
		else if (button == m_btnOfferCoins)
		{
			offerCoins();
		}
	}

	private void Awake()
	{
		m_tradeCamera = CUtilities.RecursiveFind(gameObject, "TradeCamera").GetComponent<Camera>();
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_chkReady = CUtilities.RecursiveFind(gameObject, "chkReady");
		m_chkRemoteReady = CUtilities.RecursiveFind(gameObject, "chkRemoteReady");
		m_btnOfferCoins = CUtilities.RecursiveFind(gameObject, "btnOfferCoins");
		m_inptCoins = CUtilities.RecursiveFind(gameObject, "inptCoins").GetComponent<UIInput>();
		m_lblTradingWith = CUtilities.RecursiveFind(gameObject, "lblTradingWith").GetComponent<UILabel>();
		m_lblLocalCoins = CUtilities.RecursiveFind(gameObject, "lblLocalCoins").GetComponent<UILabel>();
		m_lblRemoteCoins = CUtilities.RecursiveFind(gameObject, "lblRemoteCoins").GetComponent<UILabel>();
		m_pnlInventory = CUtilities.RecursiveFind(gameObject, "pnlInventory");
		m_pnlLocalOffer = CUtilities.RecursiveFind(gameObject, "pnlLocalOffer");
		m_pnlRemoteOffer = CUtilities.RecursiveFind(gameObject, "pnlRemoteOffer");
		m_tmpItemRow = CUtilities.RecursiveFind(gameObject, "tmpItemRow");
		m_tmpItemRow.SetActive(false);

		CUtilities.SetUpButtonManager(this);

		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_Trade = this;
			SetTradingCharacterID(m_game.m_tradeCharacterID);
		}
		catch (Exception e)
		{
			CUtilities.logDebug(e.Message + e.StackTrace);
		}

		CController.resizeObject(m_btnBack);

		layout();
		refreshCheckbox();

		m_tradeCamera.enabled = true;
		m_game.screenFinishedLoading(CGame.GameScreen.Trade);
	}

	internal int GetTradingCharacterID()
	{
		return m_tradingCharacterID;
	}

	/// <summary>
	/// The character traded with; -1 when that character has gone.
	/// </summary>
	internal void SetTradingCharacterID(int characterID)
	{
		m_tradingCharacterID = characterID;

		string name = string.Empty;
		if (characterID >= 0)
		{
			CBasicPC other = m_game.getBasicPC(characterID);
			if (other != null)
			{
				name = other.m_name;
			}
		}
		m_lblTradingWith.text = name;
	}

	/// <summary>
	/// Builds the three lists again from the player's inventory and the two offers.
	/// </summary>
	internal void layout()
	{
		for (int i = 0; i < m_rows.Count; i++)
		{
			Destroy(m_rows[i]);
		}
		m_rows.Clear();
		m_inventoryRows.Clear();
		m_offerRows.Clear();

		CInventory playersInventory = m_game.m_playersInvent;
		if (playersInventory != null)
		{
			int row = 0;
			for (int i = 0; i < playersInventory.m_InventoryItems.Count; i++)
			{
				CItem item = playersInventory.m_InventoryItems[i];
				// equipped and bound items cannot be traded
				if (!item.m_equiped && !item.m_bound)
				{
					m_inventoryRows.Add(addRow(m_pnlInventory, item, row++, true), item);
				}
			}
		}

		for (int i = 0; i < m_localTrade.m_InventoryItems.Count; i++)
		{
			CItem item = m_localTrade.m_InventoryItems[i];
			m_offerRows.Add(addRow(m_pnlLocalOffer, item, i, true), item);
		}
		for (int i = 0; i < m_remoteTrade.m_InventoryItems.Count; i++)
		{
			addRow(m_pnlRemoteOffer, m_remoteTrade.m_InventoryItems[i], i, false);
		}

		m_lblLocalCoins.text = m_localTrade.m_coins.ToString();
		m_lblRemoteCoins.text = m_remoteTrade.m_coins.ToString();
	}

	private GameObject addRow(GameObject panel, CItem item, int index, bool pressable)
	{
		GameObject row = (GameObject)GameObject.Instantiate(m_tmpItemRow);
		row.name = "item" + item.m_ServerInventoryID;
		row.transform.parent = panel.transform;
		row.transform.localScale = m_tmpItemRow.transform.localScale;
		row.transform.localPosition = new Vector3(0, -ROW_SPACING * index, 0);
		row.SetActive(true);

		string text = item.getItemName();
		if (item.getNumber() > 1)
		{
			text += " x" + item.getNumber();
		}
		CUtilities.RecursiveFind(row, "lblItem").GetComponent<UILabel>().text = text;

		if (pressable)
		{
			UIEventListener.Get(row).onClick += rowPressed;
		}
		m_rows.Add(row);
		return row;
	}

	/// <summary>
	/// An item of the inventory is offered, an item of the offer is taken back, whole stacks.
	/// </summary>
	private void rowPressed(GameObject row)
	{
		CItem item;
		bool transferToTrade;
		if (m_inventoryRows.TryGetValue(row, out item))
		{
			transferToTrade = true;
		}
		else if (m_offerRows.TryGetValue(row, out item))
		{
			transferToTrade = false;
		}
		else
		{
			return;
		}
		m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeItem(transferToTrade, item.GetTemplateID(), item.m_ServerInventoryID, item.getNumber());
	}

	private void offerCoins()
	{
		int coins;
		if (!int.TryParse(m_inptCoins.value, out coins) || coins < 0)
		{
			m_game.AddLine("Please enter a number of coins.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			return;
		}
		m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeMoney(coins);
	}

	internal void refreshCheckbox()
	{
		m_chkReady.GetComponent<UIToggle>().value = m_localReady;
		m_chkRemoteReady.GetComponent<UIToggle>().value = m_remoteReady;
	}

	private void cancelTrade()
	{
		if (m_tradingCharacterID >= 0)
		{
			m_game.m_controller.m_networkManager.TradeNetworkHandler.cancelTrade(m_tradingCharacterID);
		}
		m_game.m_tradeCharacterID = -1;
		m_game.m_pending[0] = false;
		m_game.setNextScreen(CGame.GameScreen.Game);
	}

	/// <summary>
	/// Closes the page at once, when the other player has cancelled.
	/// </summary>
	internal void destroy()
	{
		if (m_game.m_UI_Trade == this)
		{
			m_game.m_UI_Trade = null;
		}
		m_game.m_tradeCharacterID = -1;
		Destroy(gameObject);
	}
}
