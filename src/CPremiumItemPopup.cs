using UnityEngine;

/// <summary>
/// The popup of an item of the premium item shop, bought with platinum. It is built from the
/// same view as the item popup ("Prefabs/pnlPopup"): the item's name and icon, its shop
/// description, the price in platinum, and the buttons Buy, View Item (the item's own popup) and
/// the closing cross; their presses go to the shop page with the item's stock id. It can be
/// dragged by its background like the item popup.
/// </summary>
internal class CPremiumItemPopup : IButtonHandler
{
	private CGame m_game;
	private iPremiumItemPopupHandler m_popupHandler;
	private CPremiumShopItem m_premiumShopItem;
	private ShopItem m_shopItem;
	private int m_stockID;

	private GameObject m_pnlPopup;
	private UILabel m_lblCoins;
	private GameObject m_imgCoins;
	private GameObject m_btnBuy;
	private GameObject m_btnViewItem;
	private CIcon m_icon;
	private Vector3 m_cursorDown;

	internal CPremiumItemPopup(CGame game, iPremiumItemPopupHandler popupHandler, GameObject parent, CPremiumShopItem premiumShopItem, ShopItem shopItem, float startX, float startY, int stockID, float iconsize)
	{
		m_game = game;
		m_popupHandler = popupHandler;
		m_premiumShopItem = premiumShopItem;
		m_shopItem = shopItem;
		m_stockID = stockID;

		GameObject thePrefab = (GameObject)Resources.Load("Prefabs/pnlPopup");
		m_pnlPopup = (GameObject)GameObject.Instantiate(thePrefab);
		m_pnlPopup.transform.parent = parent.transform;
		m_pnlPopup.transform.localPosition = new Vector3(startX, startY, -50f);
		CController.resizeObject(m_pnlPopup);
		m_pnlPopup.name = "pnlPremiumPopup";

		UILabel title = FindComponent<UILabel>("lblTitle");
		if (title != null)
		{
			title.text = premiumShopItem.GetName();
		}
		UILabel details = FindComponent<UILabel>("lblDetails");
		if (details != null)
		{
			details.text = premiumShopItem.GetDescription();
		}
		m_lblCoins = FindComponent<UILabel>("lblCoins");
		m_imgCoins = CUtilities.RecursiveFind(m_pnlPopup, "imgCoins");
		m_btnBuy = CUtilities.RecursiveFind(m_pnlPopup, "btnBuy");
		m_btnViewItem = CUtilities.RecursiveFind(m_pnlPopup, "btnViewItem");

		// Only buying and viewing are offered here.
		string[] unusedButtons = { "btnEquip", "btnUse", "btnUnequip", "btnDrop", "btnSell", "btnBack" };
		for (int i = 0; i < unusedButtons.Length; i++)
		{
			GameObject button = CUtilities.RecursiveFind(m_pnlPopup, unusedButtons[i]);
			if (button != null)
			{
				CUtilities.SetActiveRecursively(button, false);
			}
		}

		CItemTemplate template = premiumShopItem.GetItemTemplate();
		string iconName = "inv_rightboxiconbg";
		if (template != null && game.m_thePlayer != null)
		{
			iconName = template.getIconImage(game.m_thePlayer.CharacterData.GetAppearance().GetGender());
		}
		UIFont font = (details != null) ? details.bitmapFont : null;
		m_icon = new CIcon(null, iconName, m_pnlPopup, "inv_rightboxiconbg", -1, -1, stockID, ICON_TYPE.NONE, iconsize, font, false);
		m_icon.setLocalPosition(new Vector3(112f, 54f, -0.1f));
		m_icon.setDepth(10);

		PopupHandler popupDragHandler = m_pnlPopup.GetComponentInChildren<PopupHandler>();
		if (popupDragHandler != null)
		{
			popupDragHandler.setPremiumItemPopup(this);
		}

		CUtilities.SetUpButtonManager(this);
	}

	private T FindComponent<T>(string childName) where T : Component
	{
		GameObject child = CUtilities.RecursiveFind(m_pnlPopup, childName);
		if (child == null)
		{
			return null;
		}
		return child.GetComponent<T>();
	}

	internal CPremiumShopItem GetPremiumShopItem()
	{
		return m_premiumShopItem;
	}

	internal ShopItem GetShopItem()
	{
		return m_shopItem;
	}

	internal void show(bool show)
	{
		if (m_pnlPopup != null)
		{
			m_pnlPopup.SetActive(show);
		}
	}

	internal void showBuy(bool show)
	{
		if (m_btnBuy != null)
		{
			CUtilities.SetActiveRecursively(m_btnBuy, show);
		}
	}

	internal void showViewItem(bool show)
	{
		if (m_btnViewItem != null)
		{
			CUtilities.SetActiveRecursively(m_btnViewItem, show);
		}
	}

	/// <summary>
	/// The price label and the platinum image are shown or hidden together.
	/// </summary>
	internal void showPrice(bool show)
	{
		if (m_lblCoins != null)
		{
			CUtilities.SetActiveRecursively(m_lblCoins.gameObject, show);
		}
		if (m_imgCoins != null)
		{
			CUtilities.SetActiveRecursively(m_imgCoins, show);
		}
	}

	internal void SetPrice(int amount)
	{
		if (m_lblCoins != null)
		{
			m_lblCoins.text = amount.ToString();
		}
	}

	internal void setLayer(int layer)
	{
		CUtilities.SetLayerRecursively(m_pnlPopup, layer);
	}

	internal void Destroy()
	{
		GameObject.Destroy(m_pnlPopup);
		m_pnlPopup = null;
	}

	public GameObject ButtonContainingObject
	{
		get { return m_pnlPopup; }
	}

	public void ButtonPressed(GameObject button)
	{
		if (button == m_btnBuy)
		{
			m_popupHandler.buySelectedPremiumItem(m_stockID);
		}
		else if (button == m_btnViewItem)
		{
			m_popupHandler.viewItem(m_stockID);
		}
	}

	/// <summary>
	/// A release within 50 units of the top-left corner is a press on the closing cross; any
	/// other release ends a drag, which moves the popup by what is left of the pointer's offset.
	/// </summary>
	internal void popupPressed(bool down)
	{
		if (!down)
		{
			GameObject popupSprite = CUtilities.RecursiveFind(m_pnlPopup, "SlicedSprite (popup)");
			Vector3 pointer = CGame.getPointerPos();
			if (popupSprite != null)
			{
				float x = pointer.x + (popupSprite.transform.localScale.x - Screen.width) / 2 - m_pnlPopup.transform.localPosition.x;
				float y = popupSprite.transform.localScale.y - (pointer.y + (popupSprite.transform.localScale.y - Screen.height) / 2 - m_pnlPopup.transform.localPosition.y);
				if (x < 50 && y < 50)
				{
					m_popupHandler.closePremiumPopup();
					return;
				}
			}
			m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + (pointer - m_cursorDown);
		}
		else
		{
			m_cursorDown = CGame.getPointerPos();
		}
	}

	/// <summary>
	/// Moves the popup by the pointer's movement since the last drag event.
	/// </summary>
	internal void popupDragged()
	{
		Vector3 pointer = CGame.getPointerPos();
		m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + (pointer - m_cursorDown);
		m_cursorDown = pointer;
	}
}
