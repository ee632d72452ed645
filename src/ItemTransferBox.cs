/*
 * Lets the player drag item icons between a working copy of their inventory and a separate mail
 * inventory, then hands the mail inventory to the mail compose window when OK is pressed. Awake
 * finds the compose window, copies the player's inventory into m_playerInventory, builds the drag
 * panel and number box, and sets up one InventoryContainer per panel. A drag runs IconPressed,
 * then IconDragged, then IconUp; IconPressed records m_draggingIcon and m_startingPanel, and
 * IconUp reads them to choose a transfer, a reorder or a return to the start slot. Transfers go
 * through AttemptTransaction, which moves single items at once and opens the number box for
 * stacks; NumBox_ConfirmPressed finishes a stack move. Each attach from the player's side needs
 * getInventoryCount(21948) minus one to be at least the mail item count plus one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//This class lets the user transfer items to the mail compose window
//Each item transferred counts as one Mail Stamp
//This window can be shown to the player and will let the player move between his own inventory and the Mail Inventory section
class ItemTransferBox : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Returns this component's own GameObject.
    /// </summary>
    public GameObject ButtonContainingObject { get { return base.gameObject; } }
    /// <summary>
    /// Each branch matches the pressed object against one of the controls found in Awake. OK closes
    /// the box and copies m_mailInventory into the compose window's attached items. The three
    /// filter toggles only switch which category the player panel shows.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnOk.gameObject)
        {
            // Clearing m_isOpen is enough to hide the box, because Update deactivates the
            // GameObject on its next frame.
            m_isOpen = false;
            m_mailCompose.enablePanel(true);
            m_mailCompose.disableSocialBoxColliders(false);
            // The compose window gets new CItem objects built from the mail inventory, so later
            // edits here do not change its list.
            CloneInventory(m_mailInventory, m_mailCompose.m_attachedItems);

            if (m_mailCompose.m_attachedItems.m_InventoryItems.Count > 0)
            {
                m_mailCompose.setCheckItems(true);
                // The cost passed on is the number of attached entries, not the sum of their stack
                // sizes: one stack of 5 counts as 1.
                m_mailCompose.upgradeCost(m_mailCompose.m_attachedItems.m_InventoryItems.Count);
            }
            else
            {
                m_mailCompose.setCheckItems(false);
                m_mailCompose.upgradeCost(0);
            }
            m_mailCompose.refreshTotalStamps();
        }
        else if (button == m_chkArmour.gameObject)
        {
            setInventoryFilter(FILTER_TYPE.ARMOUR);
        }
        else if (button == m_chkWeapons.gameObject)
        {
            setInventoryFilter(FILTER_TYPE.WEAPONS);
        }
        else if (button == m_chkOther.gameObject)
        {
            setInventoryFilter(FILTER_TYPE.OTHER);
        }

    }

    /// <summary>
    /// Starts a drag. The icon is detached from whichever container owns it and reparented under
    /// m_dragPanelObject, so it can move freely over both panels. m_startingPanel records the
    /// source so IconUp can tell a transfer from a reorder. If the object maps to no icon,
    /// m_draggingIcon is set to null and later drag events do nothing.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {
        CIcon icon = getIcon(gameObject);

        m_draggingIcon = icon;

        if (icon != null)
        {
            // A non-null m_dragIconOldPanel makes IconDragged discard the first drag delta after
            // the press.
            m_dragIconOldPanel = m_draggingIcon.m_uiTexture.panel;
            // Any icon not in the player container's list is treated as coming from the mail
            // container.
            if (m_playerInventoryItemContainer.IconList.Contains(icon))
            {
                m_draggingIcon = icon;
                m_playerInventoryItemContainer.DetatchIcon(icon, m_dragPanelObject.GetComponent<UIPanel>(), base.gameObject);
                m_startingPanel = m_pnlInventory;

            }
            else
            {
                m_draggingIcon = icon;
                m_mailInventoryItemContainer.DetatchIcon(icon, m_dragPanelObject.GetComponent<UIPanel>(), base.gameObject);
                m_startingPanel = m_pnlMailInventory;
            }



          
        }
    }
    /// <summary>
    /// Ends a drag by finding which panel the icon is over. Dropping it on the other panel starts a
    /// transfer, dropping it on its own panel reorders or opens the item popup, and dropping it
    /// anywhere else sends it back to its slot. The mail panel is tested first, so it wins where
    /// the two panels overlap.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon LiftedIcon = m_draggingIcon;
        if (LiftedIcon != null)
        {
            Vector3 iconLocalPos = LiftedIcon.getLocalPosition();
            // Only the width is used in the hit test below, which lets the icon count as inside
            // once its centre is within half an icon of the left edge.
            float iconWidth = 72.0f * CController.m_uiScaling;  
            float iconHeight = 72.0f * CController.m_uiScaling;

            GameObject panelOverWhichIconIsBeingDropped = null;

            // calculate drop zone for the mail inventory
            if (m_mailInventoryItemContainer.IconWithinInventory(LiftedIcon) == true)
            {
                // Whether the icon is over the mail panel is decided by the container's
                // IconWithinInventory. The clip-range sums below only feed the log line.
                panelOverWhichIconIsBeingDropped = m_pnlMailInventory;
                Vector4 dropZone = m_pnlMailInventory.GetComponent<UIPanel>().clipRange;
                Vector3 invMailPos = m_pnlMailInventory.transform.localPosition;
                dropZone.x += invMailPos.x;
                dropZone.y += invMailPos.y;

                UnityEngine.Debug.Log("invClip area=" + dropZone.ToString() + " ||| iconPos=" + iconLocalPos.ToString());

            }

            // if the mail inventory wasn't hit, calculate drop zone for the player inventory
            if (m_pnlInventory != null && panelOverWhichIconIsBeingDropped == null)
            {
                // clipRange holds the centre in x,y and the size in z,w, relative to the panel.
                // Adding the panel's local position puts the rectangle in the same space as the
                // icon's local position.
                Vector4 invClip = m_pnlInventory.GetComponent<UIPanel>().clipRange;
                Vector3 invPos = m_pnlInventory.transform.localPosition;
                invClip.x += invPos.x;
                invClip.y += invPos.y;
                UnityEngine.Debug.Log("invClip area=" + invClip.ToString() + " ||| iconPos=" + iconLocalPos.ToString());

                float invClipLeft = invClip.x - ((invClip.z) / 2.0f);
                float invClipRight = invClip.x + ((invClip.z) / 2.0f);
                float invClipBottom = invClip.y - ((invClip.w) / 2.0f);
                float invClipTop = invClip.y + ((invClip.w) / 2.0f);

                // Example: clip (0,0,200,100) with the panel at (50,20) gives left -50, right 150,
                // bottom -30 and top 70. An icon at x = -80 with a 72-wide icon has -80 + 36 =
                // -44, which is greater than -50, so it counts as inside. The y, right and top
                // tests use the icon position alone.
                if ((iconLocalPos.x + iconWidth / 2.0f) > invClipLeft &&
                    iconLocalPos.y > invClipBottom &&
                    iconLocalPos.x < invClipRight &&
                    iconLocalPos.y < invClipTop)
                {
                    panelOverWhichIconIsBeingDropped = m_pnlInventory;

                }
            }

            // A null panel means neither hit test passed.
            if (panelOverWhichIconIsBeingDropped != null)
            {
                //if not dragging the icon back to the same place it came from, transfer it to the other inventory
                if (panelOverWhichIconIsBeingDropped != m_startingPanel)
                {
                    // m_selectedInventory always names the source inventory. A drop onto the
                    // player panel therefore means the item came from the mail inventory.
                    if (panelOverWhichIconIsBeingDropped == m_pnlInventory)
                    {
                        m_selectedInventory = m_mailInventory;
                        AttemptTransaction();
                    } else {
                        m_selectedInventory = m_playerInventory;

                        // Attaching from the player's side runs three gates in order: trade
                        // restrictions, the important-item confirmation, and the count check. Each
                        // early exit first puts the icon back in its slot.
                        CItem selectedItem = m_selectedInventory.getItemFromServerID(LiftedIcon.m_server_id);

                        if (selectedItem.m_bound == true || selectedItem.m_itemTemplate.m_noTrade == true)
                        {
                            m_game.m_controller.CreateAlert(string.Empty, "You cannot trade this item");
                            ReturnIconToStartPos(LiftedIcon);
                            return;
                        }

                        if (selectedItem.m_itemTemplate.m_importantItem == true)
                        {
                            // The transfer is deferred to ImportantItemPopup_YesPressed. The icon
                            // goes back now because the popup works with the CItem and not with
                            // the lifted icon.
                            ShowImportantItemPopup(true, selectedItem);
                            ReturnIconToStartPos(LiftedIcon);
                        }
                        else
                        {
                            CUtilities.logDebug("Inventory count for stamps "+m_playerInventory.getInventoryCount(21948));
                            CUtilities.logDebug("Mail Inventory count : " + m_mailInventory.m_InventoryItems.Count);

                            //Check to see if they have enough mail stamps for this transfer, factoring in the element of this transfer as well
                            if (m_playerInventory.getInventoryCount(21948) - 1 < m_mailInventory.m_InventoryItems.Count + 1)
                            {
                                // The check allows the attach only when the count is at least the
                                // current mail count plus two. With a count of 5 and 3 items
                                // attached, 4 < 4 is false and the attach goes ahead; with 4
                                // attached, 4 < 5 is true and it is refused.
                                m_game.m_controller.CreateAlert(string.Empty, "You need more stamps to attach this item");
                                ReturnIconToStartPos(LiftedIcon);
                                return;
                            }
                            AttemptTransaction();
                        }

                    }
                } else {
                    // A drop on its own panel is a reorder. CheckDragInv and CheckMailInv return
                    // -1 when the container reports the icon outside itself, and only that case
                    // needs the explicit return here.
                    int iconIndexSwappedInto = -1;
                    if(panelOverWhichIconIsBeingDropped == m_pnlInventory)
                    {
                        iconIndexSwappedInto = CheckDragInv(LiftedIcon);
                    } else {
                        iconIndexSwappedInto = CheckMailInv(LiftedIcon);
                    }

                    if(iconIndexSwappedInto < 0)
                    {
                        // move the icon drop point back to the location they started from
                        ReturnIconToStartPos(LiftedIcon);
                    }
                }
            }
            else
            {
                // move the icon drop point back to the location they started from
                ReturnIconToStartPos(LiftedIcon);
            }


        }

        // The mail scroll view is reset after every release, whether or not anything moved.
        m_pnlMailInventory.GetComponent<UIScrollView>().ResetPosition();
        m_draggingIcon = null;
    }
    public void IconDragged(GameObject gameObject) { }
    /// <summary>
    /// Moves the lifted icon by the raw drag delta in local units. The first event after a press is
    /// swallowed by zeroing the delta and clearing m_dragIconOldPanel, so the reparenting in
    /// IconPressed is not followed by a jump.
    /// </summary>
    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
        CIcon icon = m_draggingIcon;
        if(icon != null)
        {
            if (m_dragIconOldPanel != null)
            {
                dragAmount = new Vector2(0, 0);
                m_dragIconOldPanel = null;
            }
            else
            {
                Vector3 iconLocalPos = icon.getLocalPosition();
                Vector3 delta = new Vector3(dragAmount.x, dragAmount.y, 0);
                Vector3 newPos = iconLocalPos + delta;
                icon.setLocalPosition(newPos);
            }
        }
    }
    public void IconClicked(GameObject gameObject) { }

    #region IIconProcessor
    /// <summary>
    /// Builds the icon background material on first access and caches it in m_iconBackground, so
    /// the texture is loaded at most once per instance.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D tex = null;

            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                tex = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");


                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", tex);
            }
            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every sprite name gets the same shared atlas manager.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }
    #endregion IIconProcessor

    #region iItemPopupHandler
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
    /// <summary>
    /// The popup calls this explicit interface method, which destroys and clears the popup without
    /// the null check that the public closePopup has.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        m_itemPopup.Destroy();
        m_itemPopup = null;
    }
    #endregion iItemPopupHandler

    #region iNumBoxOwner
    public void NumBox_NumberChanged( ref int newNumber, UI_NumBox numBox )
    {
    }

    /// <summary>
    /// Completes a stack transfer started by ShowNumItem. The source is m_selectedInventory and the
    /// destination is the other inventory. The item is found by numBox.InfoID, which matches the
    /// server inventory ID passed to the number box. If the chosen amount exceeds what the source
    /// holds, nothing changes.
    /// </summary>
    public void NumBox_ConfirmPressed( int finalValue, UI_NumBox numBox )
    {
        CItem selectedItem = null;
        CInventory destinationInventory = null;
        if(m_selectedInventory != null){
            selectedItem = m_selectedInventory.getItemFromServerID(numBox.InfoID);
        }

        // When m_selectedInventory is null, neither branch runs and the null check below returns.
        if(m_selectedInventory == m_playerInventory)
        {
            destinationInventory = m_mailInventory;
        } else if(m_selectedInventory != null) {
            destinationInventory = m_playerInventory;
        }

        if(selectedItem == null || destinationInventory == null )
        {
            return;
        }

        if(selectedItem.m_number < finalValue)
        {
            return;
        }

        // An item with the same server ID already in the destination is merged into; otherwise a
        // new CItem copy carries the chosen amount. Example: a stack of 10 with 4 chosen leaves 6
        // in the source and adds 4 to the destination.
        CItem existingItem = destinationInventory.getItemFromServerID(numBox.InfoID); 

        if(existingItem != null)
        {
            existingItem.m_number += finalValue;
        } else {
            CItem newItem = new CItem(selectedItem);
            newItem.m_number = finalValue;

            destinationInventory.addToInventory(newItem);
        }

        // A stack that is moved in full is removed from the source, so no zero-count entry stays
        // behind.
        selectedItem.m_number -= finalValue;
        if(selectedItem.m_number <= 0)
        {
            m_selectedInventory.removeItem(selectedItem);
            selectedItem = null;

        }

        // layout also destroys any icon still held in m_draggingIcon before both panels are
        // rebuilt.
        layout();
    }

    public void NumBox_CancelPressed( UI_NumBox numBox )
    {
    }

    public void NumBox_BoxClosed( UI_NumBox numBox )
    {
    }
    #endregion

    //inventory this window is showing
    private InventoryContainer m_playerInventoryItemContainer = new InventoryContainer();
    private InventoryContainer m_mailInventoryItemContainer = new InventoryContainer();
    /// <summary>
    /// Records the current player-panel filter; the container itself holds the value it filters by.
    /// </summary>
    private FILTER_TYPE panelType = FILTER_TYPE.NONE; 
    /// <summary>
    /// Working copy of the player's inventory, filled by CloneInventory in Awake. Transfers change
    /// this copy and not m_game.m_playersInvent.
    /// </summary>
    internal CInventory m_playerInventory = new CInventory();
    /// <summary>
    /// Items currently attached to the mail. The OK button copies this list to the compose window.
    /// </summary>
    internal CInventory m_mailInventory = new CInventory();
    private CGame m_game;

    //Mail Compose
    private UI_MailCompose m_mailCompose;
    //background sprite
    private UISprite m_imgBackground;
    /// <summary>
    /// Source inventory of the transfer in progress, set in IconUp before AttemptTransaction or the
    /// important-item popup runs.
    /// </summary>
    private CInventory m_selectedInventory;

    /// <summary>
    /// Panel the dragged icon was lifted from, compared in IconUp to tell a transfer from a
    /// reorder.
    /// </summary>
    private GameObject m_startingPanel;
    /// <summary>
    /// Temporary parent for the lifted icon, so it is drawn outside both clipped inventory panels.
    /// </summary>
    private GameObject m_dragPanelObject;
    private Material m_iconBackground;
    /// <summary>
    /// Prevents setInventoryFilter from resetting the scroll view on the call made from Awake.
    /// </summary>
    private bool m_bFirstUpdate = true;

    //the icon being dragged
    private CIcon m_draggingIcon;
    /// <summary>
    /// Non-null only between a press and the first drag event; IconDragged uses it to swallow that
    /// event.
    /// </summary>
    private UIPanel m_dragIconOldPanel;

    //NumBox for selecting the number of items to transfer
    private UI_NumBox m_numbox;
    //item popup for the icon dragged
    private CItemPopup m_itemPopup;

    private ImportantItemPopup m_importantPop;

    //inventory scroll bars
    private GameObject m_objScrollInventory;
    private UISprite m_imgInventoryScrollBack;
    private UIScrollBar m_scrollInventory;

    private GameObject m_objScrollMailInventory;
    private UISprite m_imgMailInventoryScrollBack;
    private UIScrollBar m_scrollMailInventory;

    //Gender used for the item icons
    private GENDER m_currentGender = GENDER.GENDER_MALE;
    //Controls
    private GameObject m_chkArmour;
    private GameObject m_chkWeapons;
    private GameObject m_chkOther;
    private GameObject m_btnOk;

    private UIPanel m_pnlMain;
    private GameObject m_pnlInventory;
    private GameObject m_pnlMailInventory;
    //Atlas for manipulation
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    //is this window being shown to the user
    private bool m_isOpen;
    internal bool isOpen { get { return m_isOpen; } }
    //parameters to resize the item area
    private float originalScreenWidth = 480.0f;
    private float originalScreenHeight = 320.0f;

    /// <summary>
    /// Setup order matters here. The compose window supplies m_game, the player inventory is copied
    /// before the containers are set up, and resize and the filter run before the first layout
    /// fills both panels.
    /// </summary>
    void Awake()
    {
        CUtilities.SetUpButtonManager(this);
        //set this window to be opened
        m_isOpen = true;
        
        //get the mail compose window
        m_mailCompose = GameObject.Find( "UI_MailCompose" ).GetComponent<UI_MailCompose>();
        // Gives the compose window a reference back to this box.
        m_mailCompose.m_itemTransferBox = this;
        m_game = m_mailCompose.m_game;

        //get all the widgets
        m_imgBackground = GameObject.Find( "img_background" ).GetComponent<UISprite>();
        m_chkArmour = GameObject.Find( "chkArmour" );
        m_chkOther = GameObject.Find( "chkOther" );
        m_chkWeapons = GameObject.Find( "chkWeapons" );
        m_btnOk = GameObject.Find( "btnOk" );
        m_pnlMain = gameObject.GetComponent<UIPanel>();
        m_pnlInventory = GameObject.Find("pnlInventory");
        m_pnlMailInventory = GameObject.Find("pnlMailInventory");

        m_dragPanelObject = new GameObject("dragPanelObject");
        m_dragPanelObject.transform.parent = this.transform;
        //We are using a cheap panel here just to autoposition the icons
        m_dragPanelObject.AddComponent(typeof(UIPanel));
        // Depth 15 and layer 10 keep the lifted icon on the same UI layer as the rest of the box
        // while drawing it above the inventory panels.
        m_dragPanelObject.GetComponent<UIPanel>().depth = 15;
        m_dragPanelObject.GetComponent<UIPanel>().transform.localScale = new Vector3(1,1,1);
        m_dragPanelObject.layer = 10;

        if(m_dragPanelObject == null)
        {
            Debug.Log("NULL DRAG PANEL");
        }

        if (m_game != null)
        {
            fillAtlasManager();
            // Clones rather than shares the game inventory, so a cancelled or partly finished
            // transfer leaves the real inventory unchanged.
            CloneInventory(m_game.m_playersInvent, m_playerInventory);
        }

        //inventory scrollbar located in prefabs folder
        m_objScrollInventory = CUtilities.RecursiveFind(this.gameObject, "objScrollInventory");
        GameObject scrollInv = CUtilities.RecursiveFind(this.gameObject, "scrollInventory");
        m_scrollInventory = scrollInv.GetComponent<UIScrollBar>();
        GameObject objImgInventoryScrollBar = CUtilities.RecursiveFind(this.gameObject, "imgInventoryScrollBack");
        if (objImgInventoryScrollBar != null)
        {
            m_imgInventoryScrollBack = objImgInventoryScrollBar.GetComponent<UISprite>();
        }


        m_objScrollMailInventory = CUtilities.RecursiveFind(this.gameObject, "objScrollMailInventory");
        GameObject scrollMailInv = CUtilities.RecursiveFind(this.gameObject, "scrollMailInventory");
        m_scrollMailInventory = scrollMailInv.GetComponent<UIScrollBar>();
        GameObject objImgMailInventoryScrollBar = CUtilities.RecursiveFind(this.gameObject, "imgMailInventoryScrollBack");
        if (objImgMailInventoryScrollBar != null)
        {
            m_imgMailInventoryScrollBack = objImgMailInventoryScrollBar.GetComponent<UISprite>();
        }

        //NumBox
        GameObject numberBoxPrefab = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject tempNumBox = (GameObject)GameObject.Instantiate(numberBoxPrefab);
        CUtilities.SetLayerRecursively(tempNumBox.gameObject, 10);
        m_numbox = tempNumBox.GetComponent<UI_NumBox>();
        // The number box is parented to the main panel when one exists and is then placed at z -25
        // with unit scale in that parent's space.
        if (m_pnlMain != null)
        {
            m_numbox.transform.parent = m_pnlMain.transform;
        }
        m_numbox.transform.localPosition = new Vector3(0, 0, -25);
        m_numbox.transform.localScale = new Vector3(1, 1, 1);
        m_numbox.name = "pnlNumBoxItem";
        // Its panel depth is raised by one over the prefab's value.
        m_numbox.GetComponent<UIPanel>().depth = m_numbox.GetComponent<UIPanel>().depth + 1;
        m_numbox.SetUp(this);

        //Set up the container for icons
        m_mailInventoryItemContainer.SetUp(m_pnlMailInventory, m_pnlMailInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
        // The arguments are fractions of the screen. The mail grid sits at 0.1 of the width and
        // the player grid at 0.53, both starting 0.22 down.
        m_mailInventoryItemContainer.Resize(0.1f, 0.22f, 0.376f, 0.55f);
        //Set up the container for icons
        m_playerInventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
        m_playerInventoryItemContainer.Resize(0.53f, 0.22f, 0.376f, 0.6f);



        //finish with resize and the various window pieces
        resize();


        // Because m_bFirstUpdate is still true here, this first filter call does not reset the
        // player scroll view.
        setInventoryFilter(FILTER_TYPE.ARMOUR);
        m_chkWeapons.GetComponent<UIToggle>().value = false;
        m_chkArmour.GetComponent<UIToggle>().value = true;
        m_chkOther.GetComponent<UIToggle>().value = false;
        layout();

        CUtilities.logDebug("Item Transfer Box successfully created. End of Awake() hit");
    }

    /// <summary>
    /// Matches the compose window's scale and sizes the background to nine tenths of the screen.
    /// Screen.width / 10 is integer division, so a 1024 wide screen gives 102 * 9 = 918.
    /// </summary>
    private void resize()
    {
        transform.localScale = m_mailCompose.transform.localScale;
        float newWidth = Screen.width / 10 * 9;
        float newHeight = Screen.height / 10 * 9;

        m_imgBackground.height = (int)newHeight;
        m_imgBackground.width = (int)newWidth;


        CController.resizeObject(m_objScrollInventory);
        CController.resizeObject(m_objScrollMailInventory);

        // The scroll bars take 60 percent of the screen height, divided by the UI scaling factor
        // so the figure is in local units.
        float trueHeight = Screen.height * 0.6f;  
        float newScrollHeight = trueHeight / CController.m_uiScaling;
        SetHeightOfInvScrollBar(newScrollHeight);
        SetHeightOfMailScrollBar(newScrollHeight);
        CController.resizeObject(m_btnOk);
        CController.resizeObject(m_chkArmour);
        CController.resizeObject(m_chkOther);
        CController.resizeObject(m_chkWeapons);
        
    }

    /// <summary>
    /// Keeps the GameObject's active state in step with m_isOpen and destroys the box once the
    /// compose window is gone. Unity stops calling Update on an inactive object, so reopening has
    /// to go through Open.
    /// </summary>
    private void Update()
    {
        if (m_isOpen)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }

        if(m_mailCompose == null)
        {
            //garbage collection
            Destroy(this.gameObject);
        }
    }

    //Set ScrollVars
    private void SetHeightOfInvScrollBar(float height)
    {
        // The gap between the back image and the bar background is measured before the back image
        // is resized and then kept. Example: back 300 and bar 280 give a gap of 20, so a height of
        // 400 sets the back to 400 and both bar widgets to 380. Without a back image the gap is 0
        // and the bar takes the full height.
        float newScrollHeight = 0;
        if (m_imgInventoryScrollBack != null)
        {
            Vector3 scrollScale = m_imgInventoryScrollBack.transform.localScale;
            scrollScale.y = (height);

            newScrollHeight = (m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height);

            m_imgInventoryScrollBack.height = (int)scrollScale.y;
        }

        int origScrollBarHeight = m_scrollInventory.backgroundWidget.height;
        origScrollBarHeight = (int)(height - newScrollHeight);
        m_scrollInventory.backgroundWidget.height = origScrollBarHeight;
        m_scrollInventory.foregroundWidget.height = origScrollBarHeight;
    }
    /// <summary>
    /// Same sizing rule as SetHeightOfInvScrollBar, applied to the mail inventory's back image and
    /// scroll bar.
    /// </summary>
    private void SetHeightOfMailScrollBar(float height)
    {
        float newScrollHeight = 0;
        if (m_imgMailInventoryScrollBack != null)
        {
            Vector3 scrollScale = m_imgMailInventoryScrollBack.transform.localScale;
            scrollScale.y = (height);

            newScrollHeight = (m_imgMailInventoryScrollBack.height - m_scrollMailInventory.backgroundWidget.height);
           
            m_imgMailInventoryScrollBack.height = (int)scrollScale.y;
        }

        int origScrollBarHeight = m_scrollMailInventory.backgroundWidget.height;
        origScrollBarHeight = (int)(height - newScrollHeight);
        m_scrollMailInventory.backgroundWidget.height = origScrollBarHeight;
        m_scrollMailInventory.foregroundWidget.height = origScrollBarHeight;
    }

    /// <summary>
    /// Rebuilds both panels from their inventories. Any icon still lifted is destroyed first,
    /// because the containers create fresh icons.
    /// </summary>
    private void layout()
    {
        if(m_draggingIcon != null)
        {
            m_draggingIcon.Destroy();
            m_draggingIcon = null;
        }

        if (m_game != null)
        {
            fillAtlasManager();
        }

        RefreshInventory();
        RefreshMailInventory();
    }

    //copy the entire inventory
    internal static void CloneInventory(CInventory inventoryToClone, CInventory destinationInventory)
    {
        // Equipped items are cleared too, but only m_InventoryItems entries are copied. Null
        // entries are skipped, so the destination can be shorter than the source.
        destinationInventory.clearEquipedItems();
        destinationInventory.clearInventoryItems();
        for (int i = 0; i < inventoryToClone.m_InventoryItems.Count; i++)
        {
            CItem newItem = inventoryToClone.m_InventoryItems[i];

            if (newItem != null)
            {
                CItem clonedItem = new CItem(newItem);
                destinationInventory.m_InventoryItems.Add(clonedItem);
            }
        }
    }

    /// <summary>
    /// Sets the active state directly, since Update is not called while the box is inactive.
    /// </summary>
    internal void Open()
    {
        CUtilities.logDebug("Open the item transfer box");
        m_isOpen = true;
        this.gameObject.SetActive(true);
    }

    internal void Hide()
    {
        CUtilities.logDebug("Hide the item transfer box");
        m_isOpen = false;
        this.gameObject.SetActive(false);
    }

    //show the numbox to see how many of the item they want to use
    private void ShowNumItem(bool in_bool, CItem theItem)
    {
        // With in_bool true, opens the number box for a choice between 1 and the stack's m_number,
        // tagged with the item's server inventory ID. With in_bool false it only closes the box.
        CUtilities.logDebug("Numbox set to :" + in_bool);
        int maxNum = 0;

        if (in_bool == true)
        {
            CUtilities.logDebug("ShowNumItem attempting to open");
            maxNum = theItem.m_number;
            m_numbox.Open(1, maxNum, "Select number of items", 1, theItem.m_ServerInventoryID);
        }
        else
        {
            CUtilities.logDebug("Numbox closed");
            m_numbox.Close();
        }
     
    }

    //All functions relating to inventory
    private void setInventoryFilter(FILTER_TYPE newFilter)
    {
        Debug.Log("setInventoryFilter:"+ newFilter.ToString()+" checked");
        if(newFilter == FILTER_TYPE.WEAPONS)
        {
            m_chkWeapons.GetComponent<UIToggle>().value = true;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = false;

        } else if(newFilter == FILTER_TYPE.ARMOUR)
        {
            m_chkWeapons.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = true;
            m_chkOther.GetComponent<UIToggle>().value = false;

        } else if(newFilter == FILTER_TYPE.OTHER)
        {
            m_chkWeapons.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = true;
        }

        //The scroll position is not reset the first time the filter is set
        if (!m_bFirstUpdate)
        {
            //The scrollbar is resetting itself after the contents have moved
            m_pnlInventory.GetComponent<UIScrollView>().ResetPosition();
        }

        m_bFirstUpdate = false;

        m_playerInventoryItemContainer.InventFilter = newFilter;
        panelType = newFilter;
        fillAtlasManager();
        RefreshInventory();
    }

    /// <summary>
    /// Creates an empty inventory if m_playerInventory has been set to null, so the container
    /// always receives a list.
    /// </summary>
    private void RefreshInventory()
    {
        if(m_playerInventory == null)
        {
            m_playerInventory = new CInventory();
        }

        m_playerInventoryItemContainer.RefreshInventory(m_playerInventory.m_InventoryItems);


    }

    private void RefreshMailInventory()
    {
        m_mailInventoryItemContainer.RefreshInventory(m_mailInventory.m_InventoryItems);
    }

    //transfer an item from one inventory to the other
    private void AttemptTransaction()
    {
        if (m_draggingIcon == null)
        {
            return;
        }

        CItem theItem = m_selectedInventory.getItemFromServerID(m_draggingIcon.m_server_id);
        CItemTemplate template = theItem.m_itemTemplate;
        bool isStack = (template.m_stackable && theItem.getNumber() > 1);
        if (isStack == true)
        {
            ShowNumItem(true, theItem);
        }
        else if (m_selectedInventory == m_mailInventory)
        {
            m_mailInventory.m_InventoryItems.Remove(theItem);
            m_playerInventory.m_InventoryItems.Add(theItem);
        }
        else
        {
            m_playerInventory.m_InventoryItems.Remove(theItem);
            m_mailInventory.m_InventoryItems.Add(theItem);
        }

        layout();
    }

    /// <summary>
    /// Same rules as the parameterless overload, for callers that already hold the CItem, such as
    /// the important-item confirmation, where the icon has already been returned and m_draggingIcon
    /// may be null.
    /// </summary>
    private void AttemptTransaction(CItem theItem)
    {
 
        CItemTemplate template = theItem.m_itemTemplate;
        bool isStack = (template.m_stackable && theItem.getNumber() > 1);
        if (isStack == true)
        {
            ShowNumItem(true, theItem);
        }
        else if (m_selectedInventory == m_mailInventory)
        {
            m_mailInventory.m_InventoryItems.Remove(theItem);
            m_playerInventory.m_InventoryItems.Add(theItem);
        }
        else
        {
            m_playerInventory.m_InventoryItems.Remove(theItem);
            m_mailInventory.m_InventoryItems.Add(theItem);
        }

        layout();
    }

    /// <summary>
    /// The lifted icon has been detached from both containers, so neither lookup finds it. When it
    /// is still lifted and matches, it is returned in place of either container result.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        CIcon icon = null;

        if (icon == null)
        {
            icon = m_playerInventoryItemContainer.GetIconForGameObject(gameObject);
        }

        if (icon == null)
        {
            icon = m_mailInventoryItemContainer.GetIconForGameObject(gameObject);
        }

        //check to see if the lifted icon is what is touched as it has been removed from the panel list
        if (m_draggingIcon != null && gameObject == m_draggingIcon.m_ImageObject)
        {
            return m_draggingIcon;
        }

        return icon;
    }

    //Bring up the item popup window
    private int CheckDragInv(CIcon icon)
    {
        int iconIndexSwappedInto = -1;

        Vector3 iconLocalPos = icon.getLocalPosition();
        Vector3 iconPos = icon.GetPosition();
        //check if not being dragged
        //if icon was dropped somewhere else other tan an inventory, skip
        if (m_playerInventoryItemContainer.IconWithinInventory(icon) == true)
        {
            //find the icon under the cursor and swap  - passing in the x offset to account for the fact that the wigit returns an invalid slot position on the edge of the slot. 
            iconIndexSwappedInto = m_playerInventoryItemContainer.GetIndexAtScreenPosition(iconPos, 0f);

            //if the new icon index is the same as the one already there then just replace the icon that we lift out
            //if not, swap their on-screen order
            if (iconIndexSwappedInto == icon.m_index || (iconIndexSwappedInto >= m_playerInventoryItemContainer.IconList.Count) || (iconIndexSwappedInto < 0))
            {
                // ReplaceIconAtIndex hands back the icon that held the slot, and that icon is
                // destroyed so no duplicate stays on screen.
                CIcon temp = m_playerInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                if (temp != null)
                {
                    temp.Destroy();
                }
               
                if (iconIndexSwappedInto == icon.m_index)
                {
                    CInventory inventory = m_game.m_playersInvent;
                    CItem selectedItem;
                    selectedItem = inventory.getItemFromServerID(icon.m_server_id);
                    
                    setupPopup(selectedItem);
                }
            }
            else
            {
                // The server ID is read before the lifted icon is destroyed, because the swap
                // needs it afterwards.
                int draggingServerID = m_draggingIcon.m_server_id;

                CIcon iconInSlot = m_playerInventoryItemContainer.GetIconAtIndex(iconIndexSwappedInto);

                m_draggingIcon.Destroy();
                m_draggingIcon = null;

                if (iconInSlot != null)
                {
                    m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, draggingServerID, iconInSlot.m_server_id);
                }
                RefreshInventory();
            }
        }

        return iconIndexSwappedInto;
    }

    /// <summary>
    /// Mail-panel version of CheckDragInv. It bounds the index by the mail item count, looks items
    /// up in m_mailInventory, and rebuilds both panels through layout after a swap.
    /// </summary>
    private int CheckMailInv(CIcon icon)
    {
        int iconIndexSwappedInto = -1;
        Vector3 iconLocalPos = icon.getLocalPosition();
        Vector3 iconPos = icon.GetPosition();
        //check if not being dragged
        //if icon was dropped somewhere else other tan an inventory, skip
        if (m_mailInventoryItemContainer.IconWithinInventory(icon) == true)
        {
            //find the icon under the cursor and swap  - passing in the x offset to account for the fact that the wigit returns an invalid slot position on the edge of the slot. 
            iconIndexSwappedInto = m_mailInventoryItemContainer.GetIndexAtScreenPosition(iconPos, 0f);

            //if the new icon index is the same as the one already there then just replace the icon that we lift out
            //if not, swap their on-screen order
            if (iconIndexSwappedInto == icon.m_index || (iconIndexSwappedInto >= m_mailInventory.m_InventoryItems.Count) || (iconIndexSwappedInto < 0))
            {
                CIcon temp = m_mailInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                if (temp != null)
                {
                    temp.Destroy();
                }

                if (iconIndexSwappedInto == icon.m_index)
                {
                    CInventory inventory = m_mailInventory;
                    CItem selectedItem;
                    selectedItem = inventory.getItemFromServerID(icon.m_server_id);

                    setupPopup(selectedItem);
                }
            }
            else
            {
                int draggingServerID = m_draggingIcon.m_server_id;

                CIcon iconInSlot = m_mailInventoryItemContainer.GetIconAtIndex(iconIndexSwappedInto);

                m_draggingIcon.Destroy();
                m_draggingIcon = null;

                if (iconInSlot != null)
                {
                    m_mailInventory.swapSlotsWithServerIDs(m_game.m_controller, draggingServerID, iconInSlot.m_server_id);
                }
                layout();
            }
        }
        return iconIndexSwappedInto;
    }

    /// <summary>
    /// Finds the container to return the icon to by checking which inventory holds its server ID,
    /// player first. ReplaceIconAtIndex puts the icon back at its own index and returns the icon it
    /// replaced, which is destroyed. If neither inventory holds the ID, nothing happens.
    /// </summary>
    private void ReturnIconToStartPos(CIcon icon)
    {
        CUtilities.logDebug("ReturnIconToStartPos");
       int server_id = icon.m_server_id;
       int iconIndex = icon.m_index;

        //check whether the icon originated from the player's inventory or the mail inventory
        if(m_playerInventory.getItemFromServerID(server_id) != null)
        {
            CIcon temp = m_playerInventoryItemContainer.ReplaceIconAtIndex(icon, iconIndex);
            temp.Destroy();
        } else if(m_mailInventory.getItemFromServerID(server_id) != null) {
            CIcon temp = m_mailInventoryItemContainer.ReplaceIconAtIndex(icon, iconIndex);
            temp.Destroy();
        }

    }

    //setup the item popup window for the selected item
    private void setupPopup(CItem item)
    {
        if (item == null)
        {
            return;
        }

        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

        m_itemPopup = new CItemPopup(m_game, this, this.gameObject, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, 72f);
        m_itemPopup.showUse(false);
        m_itemPopup.showDrop(false);
        m_itemPopup.showBuy(false);
        m_itemPopup.showPrice(false);
        m_itemPopup.showSell(false);
        m_itemPopup.showEquip(false);
        m_itemPopup.showUnequip(false);
        m_itemPopup.setLayer(10);
    }

    public void closePopup()
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
    }

    //A quick way to destroy the trade box
    internal void destroy()
    {
        Destroy(this.gameObject);
    }
    
    /// <summary>
    /// Sorts the icon names of the real game inventory by equip slot. Main and off hand count as
    /// weapons, the five body slots as armour, and unequipable or non-physical slots as other.
    /// Items without a template are logged and skipped.
    /// </summary>
    private void fillAtlasManager()
    {
        CUtilities.logDebug("FillAtlasManager");
        List<string> armourAssets = new List<string>();
        List<string> weaponAssets = new List<string>();
        List<string> skillAssets = new List<string>();
        List<string> otherAssets = new List<string>();

        
        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem item = m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate template = item.m_itemTemplate;

            if (template == null)
            {
                CUtilities.logDebug("can't find template "+item.m_ServerInventoryID);
            }
            else if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND ||
                template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_MAINHAND)
            {
                weaponAssets.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS ||
                        template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO ||
                        template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD ||
                        template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET ||
                        template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                armourAssets.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if ((template.m_EquipSlot >= CInventory.EQUIP_SLOT.EQUIP_SLOT_END_PHYSICAL)||
                        (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE))
            {
                otherAssets.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
        }
    }

    //the player confirmed attaching an important item
    public void ImportantItemPopup_YesPressed(CItem theItem)
    {
        if (m_game != null)
        {
            CItem selectedItem = theItem;

            // This stamp check matches the drag check, counting the item being attached.
            if (selectedItem != null && ((m_playerInventory.getInventoryCount(21948) - 1) >= (m_mailInventory.m_InventoryItems.Count + 1)))
            {
                AttemptTransaction(selectedItem);
            }

        }
        ShowImportantItemPopup(false, null);
    }

    //the player declined attaching an important item
    public void ImportantItemPopup_NoPressed(CItem theItem)
    {
        ShowImportantItemPopup(false, null);
    }

    //show or hide the confirmation popup for important items
    private void ShowImportantItemPopup(bool show, CItem item)
    {
        if (show == true)
        {
            closePopup();
            if (item == null)
            {
                CUtilities.logDebug("ShowImportantItemPopup item == null");
                return;
            }

            if (m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }

            GameObject importantItemPopupPrefab = (GameObject)Resources.Load("Prefabs/objImportantItemPopup");
            GameObject importantItemPopupObj = (GameObject)GameObject.Instantiate(importantItemPopupPrefab);
            ImportantItemPopup importantItemPopupScript = importantItemPopupObj.GetComponent<ImportantItemPopup>();

            m_importantPop = importantItemPopupScript;

            if (m_pnlMain != null)
            {
                importantItemPopupScript.transform.parent = m_pnlMain.transform;
            }
            importantItemPopupScript.transform.localPosition = new Vector3(0, 0, -50);
            importantItemPopupScript.transform.localScale = new Vector3(1, 1, 1);

            GENDER genderIn = m_currentGender;
            importantItemPopupScript.SetData(this, m_game.m_controller.m_masterItemsManager, item, CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_HEADER,
            CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_BODY,
            genderIn);

            importantItemPopupScript.gameObject.layer = m_pnlMain.gameObject.layer;

            CController.resizeObject(importantItemPopupScript.gameObject);
        }
        else
        {
            if (m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }
        }
    }


    public void backToPremiumPopup(int serverID)
    {
    }
}
