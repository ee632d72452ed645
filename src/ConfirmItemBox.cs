/*
 * Shows the items attached to the player's draft mail inside a confirm box that belongs to the
 * UI_MailConfirm object in the scene. Awake links the two both ways and reads the game, the gender
 * and the draft-mail inventory from the confirm screen. It then finds the child widgets by name,
 * fills an InventoryContainer with the mail items and rescales everything to the screen. Releasing
 * an icon looks up the mail item by its server id and opens a view-only item popup. The Ok button
 * clears m_isOpen, Update turns that flag into the object's active state each frame, and Update
 * also destroys the box once its UI_MailConfirm is gone.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConfirmItemBox : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{

    /// <summary>
    /// Built on first use by BackgroundMaterial and reused for every icon background after that.
    /// </summary>
    private UnityEngine.Material m_iconBackground;
    /// <summary>
    /// Holds at most one popup. setupPopup destroys the old popup before making a new one, and both
    /// closePopup versions set this to null after destroying it.
    /// </summary>
    private CItemPopup m_itemPopup = null;
    private CGame m_game;

    private UI_MailConfirm m_mailConfirm;
    /// <summary>
    /// The draft mail's attached inventory, set in Awake only when the game is available; IconUp
    /// resolves released icons against it.
    /// </summary>
    private CInventory m_mailInventory;

    private UIPanel m_pnlMain;
    private GameObject m_pnlMailInventory;
    private GameObject m_btnOk;
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    private InventoryContainer m_mailInventoryItemContainer = new InventoryContainer();
    private GameObject m_objScrollMailInventory;
    private UISprite m_imgMailInventoryScrollBack;
    private UIScrollBar m_scrollMailInventory;
    GENDER m_currentGender = GENDER.GENDER_MALE;

    /// <summary>
    /// Controls visibility: Update copies it into SetActive each frame, ButtonPressed clears it and
    /// Open sets it.
    /// </summary>
    private bool m_isOpen = false;

    /// <summary>
    /// The design resolution the panel's clip range was authored for; resize divides by these
    /// values to get fractions of the screen.
    /// </summary>
    private float originalScreenHeight = 320.0f;
    private float originalScreenWidth = 480.0f;

    /// <summary>
    /// Explicit interface version reached through iItemPopupHandler; it does the same work as the
    /// public closePopup.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        this.m_itemPopup.Destroy();
        this.m_itemPopup = null;
    }

    void Awake()
    {
        CUtilities.SetUpButtonManager(this);
        this.m_isOpen = true;
        // Needs an object named UI_MailConfirm with that component in the scene; GetComponent is
        // called straight on the Find result.
        this.m_mailConfirm = GameObject.Find("UI_MailConfirm").GetComponent<UI_MailConfirm>();
        // Registers this box on the confirm screen so the screen can reach it.
        this.m_mailConfirm.m_confirmItemBox = this;
        this.m_game = this.m_mailConfirm.m_game;
        if (this.m_game != null)
        {
            // Runs only after m_game is known, because it reads the player's inventory from the
            // game.
            this.fillAtlasManager();
            this.m_currentGender = this.m_game.GetPlayer().GetGender();
            this.m_mailInventory = this.m_game.GetPlayerMail().GetDraftMail().GetAttachedInventory();
        }

        this.m_pnlMain = this.gameObject.GetComponent<UIPanel>();
        this.m_btnOk = CUtilities.RecursiveFind(this.gameObject, "btnOk");
        this.m_pnlMailInventory = CUtilities.RecursiveFind(this.gameObject, "pnlMailInventory");
        this.m_objScrollMailInventory = CUtilities.RecursiveFind(this.gameObject, "objScrollMailInventory");
        GameObject scroll = CUtilities.RecursiveFind(this.gameObject, "scrollMailInventory");
        this.m_scrollMailInventory = scroll.GetComponent<UIScrollBar>();
        GameObject sprite =CUtilities.RecursiveFind(this.gameObject, "imgMailInventoryScrollBack");
        if (sprite != null)
        {
            this.m_imgMailInventoryScrollBack = sprite.GetComponent<UISprite>();
        }

        // The container is set up first, then sized, then filled with the draft mail's items.
        this.m_mailInventoryItemContainer.SetUp(this.m_pnlMailInventory, this.m_pnlMailInventory.GetComponent<UIPanel>(), this, this.m_currentGender, this.m_game.m_NumberFont);
        this.m_mailInventoryItemContainer.Resize(0.33f, 0.18f, 0.37f, 0.55f);
        this.m_mailInventoryItemContainer.RefreshInventory(this.m_mailInventory.m_InventoryItems);

        // Runs last, so it works on the finished widget tree.
        this.resize();
    }

    /// <summary>
    /// Unity stops calling Update on an inactive object. Once this hides the box after the Ok
    /// button, only Open can show it again.
    /// </summary>
    void Update()
    {
        if (this.m_isOpen)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        // Unity's overloaded equality makes a destroyed UI_MailConfirm compare equal to null, so
        // the box removes itself when its parent screen is gone.
        if (this.m_mailConfirm == null)
        {
            Destroy(this.gameObject);
        }
    }

    private void resize()
    {
        // Copies the confirm screen's scale so both appear at the same size.
        this.transform.localScale = new Vector3(m_mailConfirm.transform.localScale.x, m_mailConfirm.transform.localScale.y, m_mailConfirm.transform.localScale.z);

        // Rescales the clip rectangle from the 480x320 design size to the current screen. For
        // example, a clip of (0, 0, 240, 160) on a 960x640 screen becomes (0, 0, 480, 320).
        Vector4 baseRect = this.m_pnlMain.GetComponent<UIPanel>().clipRange;
        float widthRatio = baseRect.z / this.originalScreenWidth;
        float heightRatio = baseRect.w / this.originalScreenHeight;
        float X = baseRect.x / this.originalScreenWidth;
        float Y = baseRect.y / this.originalScreenHeight;
        float newWidth = widthRatio * Screen.width;
        float newHeight = heightRatio * Screen.height;
        float newX = X * Screen.width;
        float newY = Y * Screen.height;
        this.m_pnlMain.GetComponent<UIPanel>().clipRange = new Vector4(newX, newY, newWidth, newHeight);

        CController.resizeObject(m_btnOk);
        CController.resizeObject(m_objScrollMailInventory);

        // The scroll bar takes 65% of the screen height, converted to UI units by the shared
        // scaling factor. At 640 pixels high with a scaling of 2, this gives 208.
        float scrollHeight = Screen.height * 0.65f;
        float barscrollHeight = scrollHeight / CController.m_uiScaling;

        this.SetHeightOfMailScrollBar(barscrollHeight);
    }

    /// <summary>
    /// Sets the back image to the given height and gives the bar that height minus the gap the back
    /// already had over the bar, so the margin stays the same. With a back of 220, a bar of 200 and
    /// a height of 208, the back becomes 208 and both bar widgets 188. Without a back image, the
    /// bar takes the full height.
    /// </summary>
    private void SetHeightOfMailScrollBar(float height)
    {
        float increaseBack = 0;
        if (this.m_imgMailInventoryScrollBack != null)
        {
            Vector3 currentScale = m_imgMailInventoryScrollBack.transform.localScale;
            currentScale.y = height;
            increaseBack = m_imgMailInventoryScrollBack.height - m_scrollMailInventory.backgroundWidget.height;
            m_imgMailInventoryScrollBack.height = (int)currentScale.y;
        }

        int barHeight = m_scrollMailInventory.backgroundWidget.height;
        barHeight = (int)(height - increaseBack);
        m_scrollMailInventory.backgroundWidget.height = barHeight;
        m_scrollMailInventory.foregroundWidget.height = barHeight;
    }

    /// <summary>
    /// Sets both the flag and the active state, because Update does not run while the object is
    /// inactive.
    /// </summary>
    internal void Open()
    {
        this.m_isOpen = true;
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null item does nothing. Otherwise any existing popup is replaced by one with every action
    /// button hidden, so it only shows the item's details.
    /// </summary>
    private void setupPopup(CItem item)
    {
        if (item == null)
        {
            return;
        }
        else
        {
            if (this.m_itemPopup != null)
            {
                this.m_itemPopup.Destroy();
                this.m_itemPopup = null;
            }
            this.m_itemPopup = new CItemPopup(this.m_game, this, this.gameObject, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, 72);
            this.m_itemPopup.showUse(false);
            this.m_itemPopup.showDrop(false);
            this.m_itemPopup.showBuy(false);
            this.m_itemPopup.showPrice(false);
            this.m_itemPopup.showSell(false);
            this.m_itemPopup.showEquip(false);
            this.m_itemPopup.showUnequip(false);

            this.m_itemPopup.setLayer(10);
        }
    }

    public void closePopup()
    {
        this.m_itemPopup.Destroy();
        this.m_itemPopup = null;
    }

    internal void destroy()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Maps an icon's GameObject back to its CIcon through the container that created it.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        return this.m_mailInventoryItemContainer.GetIconForGameObject(gameObject);
    }

    /// <summary>
    /// Sorts the icon image names of the player's own inventory, not the mail's, into weapon,
    /// armour and misc lists by equip slot. Items without a template are logged and skipped.
    /// </summary>
    private void fillAtlasManager()
    {
        CUtilities.logDebug("FillAtlasManager");
        List<string> weaponsTextureNames = new List<string>();
        List<string> armourTextureNames = new List<string>();
        List<string> usableTextureNames = new List<string>();
        List<string> miscTextureNames = new List<string>();

        for (int i = 0; i < this.m_game.m_playersInvent.m_InventoryItems.Count; ++i)
        {
            CItem nextItem = this.m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate template = nextItem.m_itemTemplate;
            if (template == null)
            {
                CUtilities.logDebug("can't find template " + nextItem.m_ServerInventoryID);
            }
            else if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_WEAPON)
            {
                weaponsTextureNames.Add(nextItem.m_itemTemplate.getIconImage(this.m_currentGender));
            }
            else if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD
                 || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                armourTextureNames.Add(nextItem.m_itemTemplate.getIconImage(this.m_currentGender));
            }
            else if (template.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_USABLE_1 || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                miscTextureNames.Add(nextItem.m_itemTemplate.getIconImage(this.m_currentGender));
            }
        }
    }

    public void equipSelectedItem(int serverID)
    {
    }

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


    public GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    /// <summary>
    /// Only the Ok button is handled; it clears m_isOpen, and Update hides the box on the next
    /// frame.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == this.m_btnOk)
        {
            this.m_isOpen = false;
        }
    }

    public void IconPressed(GameObject gameObject)
    {
    }

    /// <summary>
    /// Runs when an icon is released. The icon's server id selects the item in the draft-mail
    /// inventory and setupPopup shows it; if the lookup gives null, no popup appears.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon icon = this.getIcon(gameObject);
        CItem item = this.m_mailInventory.getItemFromServerID(icon.m_server_id);
        this.setupPopup(item);
    }

    public void IconDragged(GameObject gameObject)
    {
    }
    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
    }
    public void IconClicked(GameObject gameObject)
    {
    }

    /// <summary>
    /// Created on first access from the inv_rightboxiconbg texture and an unlit transparent shader,
    /// then cached in m_iconBackground.
    /// </summary>
    public Material BackgroundMaterial
    {
        get {
            Texture2D backgroundTexture = null;
            if (this.m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                backgroundTexture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                this.m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                this.m_iconBackground.SetTexture("_MainTex", backgroundTexture);
            }
            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every sprite name maps to the same atlas manager.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return this.m_iconAtlasManager;
    }

    public void backToPremiumPopup(int serverID)
    {
    }
}
