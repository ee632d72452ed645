/*
 * Shows a yes/no confirmation for deleting one inventory item, with the item's description in an
 * embedded CItemPopup that has every action button hidden. Start and SetUpData may run in either
 * order, and the description popup is built by whichever of them runs second. Pressing yes looks
 * the item up again by server ID and sends a delete request to the network manager. Important
 * items first open a second ImportantItemPopup confirmation. Every way of closing destroys this
 * object and then calls the owner's DeletePopupClosed.
 */
using UnityEngine;

public class ItemDeletePopup : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, IButtonHandler
{
	private GameObject m_lblTitle;
	private GameObject m_btnNo;
	private GameObject m_btnYes;
	private GameObject m_imgItemDelBack;
	private GameObject m_objItemDeletePopup;
	private CItemPopup m_descriptionPopup;
	private CItemTemplate m_template;
	private IItemDeletePopupHandler m_owner;
	private ImportantItemPopup m_importantPop;
	private CGame m_game;
	/// <summary>
	/// Only the ID is stored, so each action looks the item up again; if the item has left the
	/// inventory, the popup closes without sending anything.
	/// </summary>
	private int m_serverID;
	/// <summary>
	/// Tells Start that SetUpData has already supplied the template and game.
	/// </summary>
	private bool m_dataSet;
	
	private void Start()
	{
		m_lblTitle = CUtilities.RecursiveFind(this.gameObject,"lblTitle");
		m_btnNo = CUtilities.RecursiveFind(this.gameObject,"btnNo");
		m_btnYes = CUtilities.RecursiveFind(this.gameObject,"btnYes");
		m_imgItemDelBack = CUtilities.RecursiveFind(this.gameObject,"imgItemDelBack");
		
		m_objItemDeletePopup = CUtilities.RecursiveFind(this.gameObject,"objItemDeletePopup");
		CController.resizeObject(m_objItemDeletePopup);
		
		
		
		CUtilities.SetUpButtonManager(this);
		
		
		// Data arrived before Start, so the description popup is built here; otherwise SetUpData
		// builds it.
		if( m_dataSet )
		{
			SetUpItemPopup();
		}
		
		//Layer stuff
		CUtilities.SetLayerRecursively(m_objItemDeletePopup, 10);
	}
	/// <summary>
	/// Needs m_objItemDeletePopup from Start and m_template and m_game from SetUpData. It reparents
	/// the popup under the delete panel and copies its layer, then turns off its collider, dragging
	/// and closing cross.
	/// </summary>
	private void SetUpItemPopup()
	{
		m_descriptionPopup = new CItemPopup(m_game, this,gameObject,m_template, 0,0, -1,52);
		m_descriptionPopup.PnlPopup.transform.parent = m_objItemDeletePopup.transform;
		m_descriptionPopup.PnlPopup.layer = m_objItemDeletePopup.layer;
		
		m_descriptionPopup.SetPopupColliderActive(false);
		m_descriptionPopup.ResizePopup(280,190);
		m_descriptionPopup.CanDrag = false;
		m_descriptionPopup.HasClosingCross = false;
		m_descriptionPopup.SetNewBackground("popup_no_x");
		
		m_descriptionPopup.showUse(false );
		m_descriptionPopup.showDrop(false );
		m_descriptionPopup.showBuy(false );
		m_descriptionPopup.showPrice(false );
		m_descriptionPopup.showSell(false );
		m_descriptionPopup.showUnequip(false );
		m_descriptionPopup.showEquip(false );
	}
	internal void SetUpData(CItemTemplate itemTemp, int serverID, CGame game, IItemDeletePopupHandler owner)
	{
		m_serverID = serverID;
		m_template = itemTemp;
		m_dataSet = true;
		m_game = game;
		//The start function has been called!!
		if( m_lblTitle != null)
		{
			SetUpItemPopup();
		}
		//Inform the owner when the popup is closed
		m_owner = owner;
	}
	
	private void Update()
	{
		
	}
	internal void Destroy()
	{
		GameObject.Destroy(gameObject);
	}

	#region iButtonHandler
	public GameObject ButtonContainingObject
	{
		get
		{
			return this.gameObject;
		}
	}
	
	public void ButtonPressed(GameObject button)
	{
		if(button == m_btnYes)
		{
			//Ask are you sure?
			CItem theItem = m_game.m_playersInvent.getItemFromServerID(this.m_serverID);
			if( theItem != null)
			{
				if( theItem.m_itemTemplate.m_importantItem)
				{
					ShowImportantDropPopup(true);
				}else
				{
					m_game.m_controller.m_networkManager.sendDeleteItem(theItem);
					CloseDeletePopup();
				}
			}else
			{//Something wrong
				//Close everything!
				CloseDeletePopup();
			}
		}else if(button == m_btnNo)
		{
			CloseDeletePopup();
		}
	}
	
	#endregion
	/// <summary>
	/// Unity defers Destroy until the end of the frame, so the owner still receives a live
	/// component.
	/// </summary>
	private void CloseDeletePopup()
	{
		Destroy();
		if( m_owner != null)
		{
			m_owner.DeletePopupClosed(this);
		}
	}
	/// <summary>
	/// With show true and the item still present, any earlier important popup is replaced. In every
	/// other case the existing one is just removed.
	/// </summary>
	void ShowImportantDropPopup(bool show)
	{
		CItem theItem = m_game.m_playersInvent.getItemFromServerID(this.m_serverID);
		if( show && theItem != null)
		{
			//Check
			if( m_importantPop != null)
			{
				m_importantPop.Destroy();
				m_importantPop = null;
			}
			GameObject thePopup = ((GameObject)Resources.Load( "prefabs/objImportantItemPopup"));
			GameObject newObj = (GameObject)GameObject.Instantiate(thePopup);
			
			ImportantItemPopup newPop = newObj.GetComponent<ImportantItemPopup>();
			m_importantPop= newPop;
			newPop.transform.parent = gameObject.transform;
			// Negative local z places the confirmation in front of the delete panel.
			newPop.transform.localPosition = new Vector3( 0,0,-1);
			newPop.transform.localScale = new Vector3( 1,1,1);
			
			//Find out which gender we are
			GENDER myGender = GENDER.GENDER_MALE;
			CCharacter myChar = m_game.GetPlayer();
			if( myChar != null)
			{
				myGender = myChar.GetGender();
			}
			
			newPop.SetData(this, m_game.m_controller.m_masterItemsManager, theItem, CItemManager.STRING_IDS.STRING_ID_DROP_IMPORTANT_ITEM_HEADER, CItemManager.STRING_IDS.STRING_ID_DROP_IMPORTANT_ITEM_BODY, myGender);
			newPop.gameObject.layer = gameObject.layer;
			CController.resizeObject(newPop.gameObject);
			
			//Only get the 1 popup
			m_objItemDeletePopup.SetActive(false);
			CUtilities.SetLayerRecursively(newPop.gameObject, 10);
			
		}else if( m_importantPop != null)
		{
			//Check
			m_importantPop.Destroy();
			m_importantPop = null;
		}
	}
	
	#region IItemPopupHandler
	//please note these are dummy functions, will not do anything after being called
	public void equipSelectedItem(int serverID)
	{
		
	}
	
	/// <summary>
	/// These can stay empty because SetUpItemPopup hides every action button and the closing cross
	/// of the description popup.
	/// </summary>
	public void unEquipSelectedItem(int serverID)
	{
		
	}
	
	
	public void sellSelectedItem(int serverID)
	{
		
	}
	
	public void buySelectedItem(int serverID)
	{
		
	}
	
	public void useSelectedItem(int serverID)
	{
		
	}
	
	public void dropSelectedItem(int serverID)
	{
		
	}
	
	public void closePopup()
	{
		
	}
	#endregion
	//IImportantItemPopupHandler
	public void ImportantItemPopup_YesPressed(CItem  theItem)
	{
		//Delete the item
		CItem itemDel = m_game.m_playersInvent.getItemFromServerID( this.m_serverID);
		// The theItem argument is ignored, and the item is looked up again by m_serverID.
		if( itemDel != null)
		{
			m_game.m_controller.m_networkManager.sendDeleteItem(itemDel);
		}
		//Close
		this.Destroy();
		if( m_owner != null)
		{
			m_owner.DeletePopupClosed(this);
		}
	}
	/// <summary>
	/// Closes without deleting. The important popup is a child of this object, so it is destroyed
	/// along with it.
	/// </summary>
	public void ImportantItemPopup_NoPressed(CItem  theItem)
	{
		//Destroy this, call back etc
		this.Destroy();
		if( m_owner != null)
		{
			m_owner.DeletePopupClosed(this);
		}
	}
	public void backToPremiumPopup(int serverID)
	{
		
	}
}
