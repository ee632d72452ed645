using UnityEngine;

public class ShopItem : MonoBehaviour
{
	private GameObject m_objShopItem; // the object representing this item
	private string m_textureName = string.Empty; // the name of the texture to use
	private UITexture m_imgItemTex; // the image for this item
	private UISprite m_imgShopItemCoins; // icon
	internal UIToggle m_chkItemBack; // the background object
	private string m_itemName = string.Empty; // item name
	private UILabel m_lblItemName; // label for name

	private int m_itemCost = -1; // cost
	private UILabel m_lblItemCost; // label for cost

	private IIconProcessor m_iconHolder; // the icon holder
	private bool m_dataSet = false; // flag to check if we've set the data yet
	private CItemTemplate m_itemTemplate; // the IWS template for this item

	private bool m_selected = false; // flag to set whether this item is selected or not

	private float m_shopItemWidth = 214f; // the default shop item width

	private int m_premiumItemStockID = -1;


	internal UIEventListener.VectorDelegate DragFunction = null;
	internal UIEventListener.BoolDelegate PressFunction = null;
	internal UIEventListener.VoidDelegate ClickFunction = null;

	internal CItemTemplate ItemTemplate
	{
		get
		{
			return m_itemTemplate;
		}
	}

	internal bool Selected
	{
		set
		{
			m_selected = value;
			if (m_chkItemBack != null)
			{
				m_chkItemBack.value = m_selected;
			}
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Every child looked up here must exist in the prefab; a missing one leaves a null object
		// and the GetComponent call throws.
		GameObject originObj = gameObject;
		GameObject currentObj = null;
		currentObj = CUtilities.RecursiveFind(gameObject, "imgItemTex");
		m_imgItemTex = currentObj.GetComponent<UITexture>();
		currentObj = CUtilities.RecursiveFind(gameObject, "imgShopItemCoins");
		m_imgShopItemCoins = currentObj.GetComponent<UISprite>();
		currentObj = CUtilities.RecursiveFind(gameObject, "chkItemBack");
		m_chkItemBack = currentObj.GetComponent<UIToggle>();
		m_chkItemBack.isChecked = m_selected;
		currentObj = CUtilities.RecursiveFind(gameObject, "lblItemCost");
		m_lblItemCost = currentObj.GetComponent<UILabel>();
		currentObj = CUtilities.RecursiveFind(gameObject, "lblItemName");
		m_lblItemName = currentObj.GetComponent<UILabel>();

		// SetData may have been called before Start, when the widgets were still null; this
		// applies that stored data now.
		SetUpGameObjects();

		// Handlers must be assigned before Start runs; ones set later are not hooked up.
		if (DragFunction != null)
		{
			UIEventListener.Get(m_chkItemBack.gameObject).onDrag += DragFunction;
		}

		if (PressFunction != null)
		{
			UIEventListener.Get(m_chkItemBack.gameObject).onPress += PressFunction;
		}

		if (ClickFunction != null)
		{
			UIEventListener.Get(m_chkItemBack.gameObject).onClick += ClickFunction;
		}

		if (m_chkItemBack != null)
		{
			// Applies any width set through SetShopWidth before the toggle was found.
			SetShopItemWidth(m_shopItemWidth);
		}
	}

	/// <summary>
	/// Set up the game objects with any required data
	/// </summary>
	private void SetUpGameObjects()
	{
		if (m_dataSet && m_imgItemTex != null && m_lblItemName != null && m_lblItemCost != null)
		{
			// The texture is only reloaded when the name changes, so repeated SetData calls with
			// the same icon do not reload it.
			if (m_imgItemTex.mainTexture == null || m_imgItemTex.mainTexture.name != m_textureName)
			{
				bool loaded = false;
				if (m_iconHolder != null)
				{
					Texture2DAtlasManager man = null;
					if (m_iconHolder != null)
					{
						man = m_iconHolder.GetAtlasForSprite(m_textureName);
					}
					if (man != null)
					{
						loaded = man.LoadTexture(m_imgItemTex, m_textureName);
					}
				} 
				// Falls back to loading from the Icons folder when there is no icon holder, no
				// atlas for the name, or the atlas load fails.
				if (!loaded)
				{
					m_imgItemTex.mainTexture = CController.LoadTextureForFilename("Icons/" + m_textureName);
				}
			}

			if (m_lblItemName.text != m_itemName)
			{
				m_lblItemName.text = m_itemName;
			}

			// Label text is only assigned when it differs, to avoid needless label updates.
			if (m_lblItemCost.text != m_itemCost.ToString())
			{
				m_lblItemCost.text = m_itemCost.ToString();
			}
		}
	}

	/// <summary>
	/// Set the data
	/// </summary>
	/// <param name="textureName">the filename of the texture for the image object</param>
	/// <param name="itemName">the name of the item to display</param>
	/// <param name="itemCost">the cost of the item to display</param>
	/// <param name="iconHolder">the class holding the icons</param>
	internal void SetData (string textureName, string itemName, int itemCost, IIconProcessor iconHolder)
	{
		m_textureName = textureName;
		m_itemName = itemName;
		m_itemCost = itemCost;
		m_iconHolder = iconHolder;
		m_dataSet = true;
		SetUpGameObjects();
	}

	/// <summary>
	/// Set the data
	/// </summary>
	/// <param name="textureName">the filename of the texture for the image object</param>
	/// <param name="itemName">the name of the item to display</param>
	/// <param name="itemCost">the cost of the item to display</param>
	/// <param name="iconHolder">the class holding the icons</param>
	internal void SetData (string textureName, string itemName, int itemCost, IIconProcessor iconHolder, int premiumStockID)
	{
		m_textureName = textureName;
		m_itemName = itemName;
		m_itemCost = itemCost;
		m_iconHolder = iconHolder;
		m_premiumItemStockID = premiumStockID;
		m_dataSet = true;
		SetUpGameObjects();
	}

	internal int GetPremiumStockID()
	{
		return m_premiumItemStockID;
	}

	/// <summary>
	/// Sets the template IWS object for this object
	/// </summary>
	/// <param name="itemTemplate">template for this item</param>
	internal void SetTemplate(CItemTemplate itemTemplate)
	{
		m_itemTemplate = itemTemplate;
	}

	internal void SetPos(Vector3 newPos)
	{
		// Y is negated because callers pass positions growing downward, while local Y grows
		// upward.
		transform.localPosition = new Vector3(newPos.x, -newPos.y, newPos.z);
	}

	/// <summary>
	/// Unity function
	/// </summary>
	private void Update ()
	{
	}

	/// <summary>
	/// Set the width of this shop item
	/// </summary>
	/// <param name="width">The width to set</param>
	internal void SetShopWidth(float width)
	{
		// set overall UI values
		m_shopItemWidth = width;
		if (m_chkItemBack != null)
		{
			SetShopItemWidth(width);
		}
	}

	private void SetShopItemWidth(float width)
    {
        // get the background and checkmark sprites of the toggle
        UISprite background = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Background").GetComponent<UISprite>();
        UISprite check = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Checkmark").GetComponent<UISprite>();
        if (background != null)
        {
            Vector3 scaleVec = background.transform.localScale;
            scaleVec.x = width;
			// Only the widget width is changed; the copied scale is not written back.
			background.width = (int) scaleVec.x;
        }
        if (check != null)
        {
            Vector3 scaleVec = check.transform.localScale;
            scaleVec.x = width;
			check.width = (int) scaleVec.x;
        }

        // also set the width of its bounding box
		BoxCollider bounds = m_chkItemBack.GetComponent<BoxCollider>();
        if (bounds != null)
        {
            Vector3 boundsCentre = bounds.center;
            Vector3 boundsSize = bounds.size;
            boundsSize.x = width;
            // The centre moves by half the size change, so the collider's left edge stays fixed,
            // e.g. size 200 to 214 moves the centre by 7.
            boundsCentre.x += (width - bounds.size.x) * 0.5f;
            bounds.center = boundsCentre;
            bounds.size = boundsSize;
        }
    }
}
