/*
 * Resurrection popup with two buttons: one uses a resurrection scroll from the player's inventory,
 * trying the HP scroll before the FICUS scroll, and sends its server inventory ID. The other sends
 * a resurrection request with no item. If the player has neither scroll, the popup hides itself
 * and raises a confirm popup offering the item shop. SetUp must hand it the game before any button
 * is pressed.
 */
using UnityEngine;

public class RespawnPopup : MonoBehaviour, IButtonHandler
{
	private GameObject m_btnResWithItem;
	private GameObject m_btnResWithLaystone;
	private GameObject m_objResPopup;
	private CGame m_game;


    void Start()
	{
		m_btnResWithItem = CUtilities.RecursiveFind(gameObject, "btnResWithItem");
		m_btnResWithLaystone = CUtilities.RecursiveFind(gameObject, "btnResWithLeystone");
		m_objResPopup = gameObject;
	
		Resize();
        CUtilities.SetUpButtonManager(this);
	}

    /// <summary>
    /// Must be called before ButtonPressed, which reaches the inventory, controller and player
    /// through this reference.
    /// </summary>
    internal void SetUp(CGame game)
    {
        m_game = game;
    }
	
	//===============Resizing===================
	private void Resize()
	{
		CController.resizeObject(m_objResPopup);
	}
	//=========================================
	
    void Update()
	{

    }
	
	internal void Destroy()
	{
		GameObject.Destroy(gameObject);
	}


    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }

    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnResWithItem)
        {
            CItem item = m_game.m_playersInvent.GetItemOfInventoryIDType((int)CItemTemplate.ITEM_ID.HP_RESURRECTION_SCROLL);
            // If they didn't have one of the items then try the ficus scroll
            if (item == null)
            {
                // Fallback when no HP scroll is held.
                item = m_game.m_playersInvent.GetItemOfInventoryIDType((int)CItemTemplate.ITEM_ID.FICUS_RESURRECTION_SCROLL);
            }

            if (item != null)
            {
                NetworkManager nm = m_game.m_controller.m_networkManager;
                // true marks a resurrection that uses an item, identified by its server-side
                // inventory ID.
                nm.SendResurrectionMessage(true, item.m_ServerInventoryID);
            }
            else
            {
                // need to pass the popup container in rather than just calling SystemPopup otherwise it doesn't know to load the item shop when the popup comes up
                gameObject.SetActive(false); // obscures the popup
                // The name comes from the FICUS template; if the template is missing, the message
                // shows an empty name.
                CItemTemplate template = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID((int)CItemTemplate.ITEM_ID.FICUS_RESURRECTION_SCROLL);
                string itemName = string.Empty;
                if (template != null)
                {
                    itemName = template.getName();
                }
                // Passes the player's server character ID along with the popup.
                m_game.m_controller.AddConfirmPopup("You do not have a " + itemName + ".\n Go to the item shop?",
                    PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
                    (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id);
            }
        }

        else if (button == m_btnResWithLaystone)
        {
            NetworkManager nm = m_game.m_controller.m_networkManager;
            // false with -1 requests resurrection without any item.
            nm.SendResurrectionMessage(false, -1);
        }
    }    
}
