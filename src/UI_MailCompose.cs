/*
 * Runs the mail compose screen. On Awake it looks up its UI objects by name, builds a coin-entry
 * number box, scales the layout to the screen, fills the social list, and restores the recipient
 * and subject of a saved draft. The social panel shows one of five lists, and the arrow buttons
 * cycle them through SetNextList, pageChanged and listUpdated, which rebuild m_playerObjects each
 * time. ButtonPressed handles all presses: picking an entry fills the To field, the checkboxes
 * open the item box or coin box, and Send copies the form into the mailbox draft and requests send
 * info over the network. Many steps check m_game for null, because it is only set when a
 * "GameController" object with a CGame is found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

/// <summary>
/// Implements IButtonHandler so presses reach ButtonPressed, and INumBoxOwner so the coin number
/// box reports confirmed values back to NumBox_ConfirmPressed.
/// </summary>
public class UI_MailCompose : MonoBehaviour, INumBoxOwner, IButtonHandler
{
	#region Variables
	private Camera m_mailComposeCamera;
	private GameObject m_btnBack;
	internal GameObject m_pnlMain;
	private GameObject m_lblTotalStampsAvail;
	private GameObject m_imgStamps;
	private GameObject m_pnlInput;
	private GameObject m_chkGoldAttached;
	private GameObject m_lblGoldAttached;
	private GameObject m_chkItemsAttached;
	private GameObject m_btnSendMessage;
	private GameObject m_imgStamp;
	private GameObject m_inptSendTo;
	private GameObject m_bodyAnchor;
	private UISprite m_imgBodyBackground;
	private GameObject m_inptBody;
	private GameObject m_inptSubject;
	private GameObject m_lblMessage;
	private GameObject m_lblNoOfStampsCost;
	private GameObject m_lblSubject;
	private GameObject m_lblTo;
	
	private GameObject m_pnlSocial;
	private GameObject m_imgTitle;
	private GameObject m_btnLeftArrow;
	private GameObject m_btnRightArrow;
	private GameObject m_tmpSocialItem;
	private GameObject m_pnlMessage;
	private GameObject m_objScrollMessage;
	private UISprite m_imgMessageScrollBack;
	private UIScrollBar m_scrollMessage;
	
	internal UI_MailConfirm m_finalConfirmation;
	private UI_NumBox m_coinBox;
	/// <summary>
	/// Every use here checks for null first, so the open and hide steps are skipped while no box is
	/// held.
	/// </summary>
	internal ItemTransferBox m_itemTransferBox;
	
	/// <summary>
	/// Defaults to Friends, so the pageChanged call in Awake first shows the friends list.
	/// </summary>
	private MAIL_SOCIAL_LISTS m_activeList = MAIL_SOCIAL_LISTS.Friends;
	/// <summary>
	/// Items picked for attachment. A new draft takes this inventory in RequestSendInfo, and its
	/// item count decides the items checkbox state.
	/// </summary>
	internal CInventory m_attachedItems = new CInventory();
	/// <summary>
	/// Set only by NumBox_ConfirmPressed, clamped to the player's coins. It is the coin box's
	/// starting value and becomes the draft's attached gold on send.
	/// </summary>
	private int m_currentlyAddedCoins = 0;
	
	/// <summary>
	/// Reference layout size (480x320) that resize uses to turn the social panel's clip size into
	/// fractions of the screen.
	/// </summary>
	private float originalScreenHeight = 320f;
	private float originalScreenWidth = 480f;
	
	internal CGame m_game;
	/// <summary>
	/// Entries currently shown in the social panel. listUpdated destroys their objects and clears
	/// the list, ButtonPressed matches pressed objects against it, and disableSocialBoxColliders
	/// toggles their colliders.
	/// </summary>
	private System.Collections.Generic.List<CSocialPlayerCharacter> m_playerObjects = new System.Collections.Generic.List<CSocialPlayerCharacter>();
	
	internal bool m_finalConfirmShowing = false;
	/// <summary>
	/// Server ID of the selected entry, or -1 for none; pageChanged resets it on every list change.
	/// </summary>
	private int m_selectedPlayer;
	/// <summary>
	/// Stays true until the first Update. While true, listUpdated skips its scroll resets, so the
	/// list built during Awake leaves the scroll view alone.
	/// </summary>
	private bool m_bFirstUpdate = true;
	#endregion
	
	// Use this for initialization
	private void Awake()
	{
		UnityEngine.Debug.Log("Mail Compose page start awake");
		CUtilities.SetUpButtonManager(this);
		// A failed lookup is logged and swallowed, leaving m_game null; later code then falls
		// back, for example to generated list entries and a stamp count of 0.
		try{
			m_game = GameObject.Find ("GameController").GetComponent<CGame>();
			m_game.m_UI_MailCompose = this;
		}catch(System.Exception e){
			CUtilities.logDebug(e.Message + e.StackTrace);
		}
		
		// Found under this object; it is only enabled on the first Update, through EnableCameras.
		m_mailComposeCamera = CUtilities.RecursiveFind(gameObject, "UI_MailComposeCamera").GetComponent<Camera>();
		
		m_btnBack = CUtilities.RecursiveFind (this.gameObject, "btnBack");
		// GameObject.Find searches every active object in the scene, while RecursiveFind searches
		// only under this object.
		m_pnlMain = GameObject.Find("UI_MailComposePanel");
		m_lblTotalStampsAvail = GameObject.Find("lblTotalStampsAvail");
		m_imgStamps = GameObject.Find("imgStamps");
		m_pnlSocial = GameObject.Find("pnlSocial");
		m_imgTitle = GameObject.Find("imgTitle");
		m_imgStamp = GameObject.Find("imgStamp");	
		m_btnLeftArrow = GameObject.Find("btnLeftArrow");
		m_btnRightArrow = GameObject.Find ("btnRightArrow");
		m_pnlInput = GameObject.Find("pnlInput");
		m_lblTo = GameObject.Find ("lblTo");
		m_lblSubject = CUtilities.RecursiveFind(this.gameObject, "lblSubject");
		m_lblNoOfStampsCost = GameObject.Find("lblNoOfStampsCost");
		m_lblMessage = CUtilities.RecursiveFind(this.gameObject, "lblMessage");
		m_bodyAnchor = CUtilities.RecursiveFind(this.gameObject, "bodyAnchor");
		m_imgBodyBackground = CUtilities.RecursiveFind(m_bodyAnchor, "Background").GetComponent<UISprite>();
		m_inptBody = GameObject.Find ("inptBody");
		// Only the body is cleared here; restoring a draft below fills just the To and Subject
		// fields.
		m_inptBody.GetComponent<UIInput>().value = string.Empty;
		m_inptSubject = GameObject.Find("inptSubject");
		m_inptSendTo = GameObject.Find("inptSendTo");
		m_chkGoldAttached = CUtilities.RecursiveFind(this.gameObject, "chkGoldAttached");
		m_lblGoldAttached = GameObject.Find ("lblGoldAttached");
		m_chkItemsAttached = CUtilities.RecursiveFind(this.gameObject, "chkItemsAttached");
		m_btnSendMessage = GameObject.Find("btnSendMessage");
		m_finalConfirmShowing = false;
		m_selectedPlayer = -1;
		// Template for every list entry; its BoxCollider height also sets the row spacing in the
		// lists.
		m_tmpSocialItem = Resources.Load("prefabs/tmpSocialItem") as GameObject;
		
		m_objScrollMessage = CUtilities.RecursiveFind(this.gameObject, "objScrollMessage");
		GameObject temp = CUtilities.RecursiveFind(this.gameObject, "scrollMessage");
		m_scrollMessage = temp.GetComponent<UIScrollBar>();
		m_imgMessageScrollBack = m_objScrollMessage.transform.FindChild("imgMessageScrollBack").GetComponent<UISprite>();
		m_pnlMessage = CUtilities.RecursiveFind(this.gameObject, "pnlMessage");
		
		UnityEngine.Debug.Log("Recursive Find methods all called");
		
		// The coin box is created once per screen, put on layer 10, and placed in front of the
		// main panel at local z -25.
		GameObject numBoxLoad = Resources.Load("Prefabs/pnlNumBox") as GameObject;
		GameObject numBox = Object.Instantiate(numBoxLoad) as GameObject;
		UnityEngine.Debug.Log ("Numbox Instantiated called");
		
		CUtilities.SetLayerRecursively(numBox.gameObject, 10);
		
		m_coinBox = numBox.GetComponent<UI_NumBox>();
		// Without a main panel the box stays at the scene root, so the localPosition below then
		// acts as a world position.
		if(m_pnlMain != null) { m_coinBox.transform.parent = m_pnlMain.transform; }
		
		m_coinBox.transform.localPosition = new Vector3(0f, 0f, -25f);
		m_coinBox.transform.localScale = new Vector3(1f, 1f, 1f);
		
		m_coinBox.name = "pnlNumBoxGold";
		// Registers this component as owner, so confirm and cancel callbacks arrive in the
		// INumBoxOwner methods below.
		m_coinBox.SetUp(this);

		// resize must run before pageChanged, because listUpdated places entries from the social
		// panel's clip range x, which resize rewrites.
		resize ();
		
		pageChanged();
		
		CPlayerMail draftMail = null;
		//Load the Draft Mail, if there is one:
		CMailbox playerMail = null;
		if(m_game != null)
		{	
		    playerMail = m_game.GetPlayerMail();
			
			// A draft is restored only if both sender name and subject are non-null. The sender
			// name goes into the To field, matching how RequestSendInfo stores the To text with
			// SetSenderName.
			draftMail = (CPlayerMail)playerMail.GetDraftMail();
			
			if(draftMail != null && draftMail.GetSenderName() != null && draftMail.GetSubject() != null) {
				m_inptSendTo.GetComponent<UIInput>().value = draftMail.GetSenderName ();
				m_inptSubject.GetComponent<UIInput>().value = draftMail.GetSubject ();
			}
		}

		//Get player stamps
		refreshTotalStamps ();
		
		//Make sure the hide/show button is active
		if(m_game != null)
		{
			m_game.m_hud.m_SwitchHud.setChatSwitchMenuToActive(true);
		}
		
		UnityEngine.Debug.Log ("End of Mail Compose Awake method");
	}
	
	private void EnableCameras()
	{	
		m_mailComposeCamera.enabled = true;
	}
	
	private void resetLineRestriction(){
		m_inptBody.GetComponentInChildren<UILabel>().maxLineCount = 0;
	}
	
	/// <summary>
	/// Scales the listed objects through CController.resizeObject, and the title and stamp label by
	/// m_uiScaling on all three axes.
	/// </summary>
	private void resize(){
		
		CController.resizeObject (m_btnBack);
		CController.resizeObject (m_btnLeftArrow);
		CController.resizeObject (m_btnRightArrow);
		CController.resizeObject (m_imgStamps);
		CController.resizeObject (m_objScrollMessage);
		CController.resizeObject (m_pnlInput);
		
		Vector3 scale = m_imgTitle.transform.localScale;
		m_imgTitle.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
											scale.y * CController.m_uiScaling,
											scale.z * CController.m_uiScaling);

		scale = m_lblTotalStampsAvail.transform.localScale;
		m_lblTotalStampsAvail.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
											scale.y * CController.m_uiScaling,
											scale.z * CController.m_uiScaling);

		// Keeps the social panel's clip size at the same share of the screen as in the 480x320
		// layout. Example: clip width 240 is 0.5 of 480, so on a 1920-wide screen it becomes 960,
		// and x becomes -960 + 480 = -480, putting the panel's left edge at the screen's left
		// edge.
		Vector4 socialRange = m_pnlSocial.GetComponent<UIPanel>().clipRange;
		float width_ratio = socialRange.z / originalScreenWidth;
		float height_ratio = socialRange.w / originalScreenHeight;
		float newX = socialRange.x / originalScreenWidth;
		float newY = socialRange.y / originalScreenHeight;
		
		float newWidth = width_ratio * Screen.width;
		float newHeight = height_ratio * Screen.height;
		float realNewX = -Screen.width/2 + newWidth/2f;
		// The y centre is a fixed fraction of screen height, e.g. about -44.9 on a 1080-high
		// screen.
		float realNewY = -0.0416f * Screen.height;
		
		m_pnlSocial.GetComponent<UIPanel>().clipRange = new Vector4(realNewX, realNewY, newWidth, newHeight);
	}
	
	// Update is called once per frame
	private void Update()
	{
		// Runs once: enables the camera and tells the game that the ComposeMail screen has
		// finished loading.
		if(m_bFirstUpdate)
		{	
			EnableCameras();
			if(m_game != null) { m_game.screenFinishedLoading(CGame.GameScreen.ComposeMail); }
			m_bFirstUpdate = false;
		}
		
		// While the body is being edited, maxLineCount is reset to 0 every frame; on an NGUI label
		// 0 means no line limit.
		if(m_inptBody.GetComponent<UIInput>().isSelected){
			resetLineRestriction();
		}
		
		//Close the item transfer box when the chat switch is toggled on
		if(m_game != null && m_game.m_hud.m_SwitchHud.m_btnChatSwitch.GetComponent<UIToggle>().value && m_itemTransferBox != null && m_itemTransferBox.isOpen){
			// Also undoes openItemTransferPanel by showing the input panel again and re-enabling
			// the list colliders.
			m_itemTransferBox.Hide();
			this.enablePanel(true);
			this.disableSocialBoxColliders(false);
		}
	}
	
	internal void refreshTotalStamps()
	{
		int numStamps = 0;
		
		// Counts inventory item 21948 and shows the total as "N available"; without a game the
		// count is 0.
		if(m_game != null) { numStamps = m_game.m_playersInvent.getInventoryCount(21948); }
		
		m_lblTotalStampsAvail.GetComponent<UILabel>().text = numStamps.ToString() +" available";
		
	}
	
	/// <summary>
	/// Passing true disables the collider on each listed entry so it cannot be pressed while the
	/// item box is open. Entries without a BoxCollider are skipped.
	/// </summary>
	internal void disableSocialBoxColliders(bool disabled)
	{
		for(int i=0; i<m_playerObjects.Count; i++) {
			if(m_playerObjects[i].m_GameObject.GetComponent<BoxCollider>() != null){
				m_playerObjects[i].m_GameObject.GetComponent<BoxCollider>().enabled = !disabled;
			}
		}
	}

	/// <summary>
	/// Sets the scroll background sprite to the given height and the scrollbar's background and
	/// foreground to that height minus the gap the two had before. Example: sprite 200 and bar 180
	/// give a gap of 20, so a height of 300 gives 300 and 280. With no sprite the gap is 0.
	/// </summary>
	private void SetHeightOfMessageScrollBar(float height) {
		float delta = 0;
		if(m_imgMessageScrollBack != null) {
			int l = m_imgMessageScrollBack.height;
			l = (int)height;
			delta = m_imgMessageScrollBack.height - m_scrollMessage.backgroundWidget.height;
			m_imgMessageScrollBack.height = l;
		}
		int k = m_scrollMessage.backgroundWidget.height;
		k = (int)(height - delta);	
		m_scrollMessage.backgroundWidget.height = k;
		m_scrollMessage.foregroundWidget.height = k;
	}
	
	private void RequestSendInfo()
	{
		//Check if this is an EDIT to a saved draft, or a complete NEW send.
		CPlayerMail draft = null;
		CMailbox playerMail = null;
		if(m_game != null) {
			playerMail = m_game.GetPlayerMail();
			draft = (CPlayerMail)playerMail.GetDraftMail();

			// With no saved draft, a new one is created and stored in the mailbox before it is
			// filled.
			if(draft == null)
			{
				draft = new CPlayerMail();
				playerMail.SetDraftMail(draft);
			}
		}

		// The draft is null only when m_game is null, and then nothing is sent.
		if(draft != null)
		{	
			// Copies the text of each input's child label, not UIInput.value.
			draft.SetSenderName(m_inptSendTo.GetComponentInChildren<UILabel>().text);
			draft.SetSubject(m_inptSubject.GetComponentInChildren<UILabel>().text);
			draft.SetMessage(m_inptBody.GetComponentInChildren<UILabel>().text);
			draft.SetAttachedGold(m_currentlyAddedCoins);
			// The item attachment is only set when the draft has none yet. An inventory already on
			// the draft is kept, and the items-attached flag follows its current item count.
			CInventory attached = draft.GetAttachedInventory();
			if(attached == null) {
				draft.SetAttachedInventory(m_attachedItems);
				attached = m_attachedItems;
			}
			if(attached.m_InventoryItems.Count > 0){
				draft.SetItemsAttached(true);
			}
			else{
				draft.SetItemsAttached(false);
			}

			// Marks the mailbox as waiting for recipient data and clears any earlier recipient
			// before the request goes out.
			playerMail.SetWaitingForRecipientData(true);
			playerMail.SetDraftRecipient(null);

			// Sends the whole filled draft through the mail network handler.
			m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestSendInfo(draft);
		}
	}
	
	internal void setCheckItems(bool notEmpty)
	{
		if(notEmpty){
			m_chkItemsAttached.GetComponent<UIToggle>().value = true;
		}else{
			m_chkItemsAttached.GetComponent<UIToggle>().value = false;
		}
	}
	
	internal void upgradeCost(int newCost)
	{
		// Shows the cost as newCost plus one, e.g. 2 shows "3".
		m_lblNoOfStampsCost.GetComponent<UILabel>().text = (1 + newCost).ToString();
	}
	
	private void openItemTransferPanel()
	{
		// Hides the input panel and locks the list first; Update reverses both when the chat
		// switch is toggled on.
		this.enablePanel(false);
		disableSocialBoxColliders(true);

		// When no box is held, the prefab is created under the main panel at local (0, -18, -2)
		// and named "ItemTransferBox".
		if(m_itemTransferBox == null) {
			GameObject pnlItemBoxLoad = Resources.Load("prefabs/pnlItemTransferBox") as GameObject;
			if(pnlItemBoxLoad != null) {
				GameObject pnlItemBox = Object.Instantiate(pnlItemBoxLoad) as GameObject;
				pnlItemBox.name = "ItemTransferBox";
				pnlItemBox.transform.parent = m_pnlMain.transform; 
				pnlItemBox.transform.localPosition = new Vector3(0f, -18f, -2f);
			}
			UnityEngine.Debug.Log("Item transfer box Instantiated called");
		}

		if(m_itemTransferBox != null) {
			m_itemTransferBox.Open();
		}
	}
	
	internal void pageChanged()
	{
		// Sets the title sprite for the active list; a value outside these five cases leaves the
		// sprite unchanged. The selection is then cleared and the list rebuilt.
		switch(m_activeList)
		{
		case MAIL_SOCIAL_LISTS.Zone:
			m_imgTitle.GetComponent<UISprite>().spriteName = "mail_social_titles_area";
			break;
		case MAIL_SOCIAL_LISTS.Clan:
			m_imgTitle.GetComponent<UISprite>().spriteName = "mail_social_titles_clan";
			break;
		case MAIL_SOCIAL_LISTS.Friends:
			m_imgTitle.GetComponent<UISprite>().spriteName = "mail_social_titles_friends";
			break;
		case MAIL_SOCIAL_LISTS.Group:
			m_imgTitle.GetComponent<UISprite>().spriteName = "mail_social_titles_group";
			break;
		case MAIL_SOCIAL_LISTS.AltCharacters:
			m_imgTitle.GetComponent<UISprite>().spriteName = "mail_social_titles_alts";
			break;
		}
		
		m_selectedPlayer = -1;
		listUpdated();
	}
	
	internal void listUpdated()
	{
		//Remove any players from the list
		for(int i = 0; i < m_playerObjects.Count; i++){
			m_playerObjects[i].DestroyGameObject();
		}
		m_playerObjects.Clear();
		
		// Entries start 5 scaled units to the right of the clip range's x.
		float newX = m_pnlSocial.GetComponent<UIPanel>().clipRange.x + 5.0f * CController.m_uiScaling;
		
		// Skipped during Awake, while m_bFirstUpdate is still true.
		if(!m_bFirstUpdate)
		{
			m_pnlSocial.GetComponent<UIScrollView>().ResetPosition();
		}
		
		if(m_game != null) {
			switch(m_activeList)
			{
				case MAIL_SOCIAL_LISTS.Clan:
					// Clan members are listed only when the clan ID is not -1, online members
					// first, then by clan rank descending.
					if(m_game.GetClan().GetClanID() != -1) {
						IEnumerable<CSocialPlayerCharacter> onlineClanMembers = null;
						// The first row sits at screen height / 4.9, and each row moves down by
						// the template collider height times m_uiScaling. Example: height 1080
						// gives 220.4, and a collider height of 60 at scaling 1 puts the next row
						// at 160.4.
						float newY = Screen.height / 4.9f;
						onlineClanMembers = from p in m_game.GetGlobalSocialList() where p.ClanMember == true orderby p.Online descending, p.m_clanRank descending select p; 
						
						//Show Clan Members
						foreach(CSocialPlayerCharacter thePlayer in onlineClanMembers) {
							if(thePlayer == null) { continue; }
							
							Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
							Vector3 newSize = boxSize * CController.m_uiScaling;
							
							//This will load new object, set it up, and set it in the grid
							thePlayer.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newX, newY, false);
							
							//Push it onto the list, that will be used for touch, etc
							m_playerObjects.Add(thePlayer);
							
							newY = newY - (newSize.y);
						}
					}
					break;
				case MAIL_SOCIAL_LISTS.Zone:
					IEnumerable<CSocialPlayerCharacter> zonePlayers = null;
					float curY = Screen.height / 4.9f;
					zonePlayers = from p in m_game.GetGlobalSocialList() where p.Regional == true orderby p.m_name select p;
						
					//Show Zone Players
					foreach(CSocialPlayerCharacter thePlayer in zonePlayers) {
						if(thePlayer == null) { continue; }
						Vector3 socialItemSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						// The other lists shrink the step by using m_uiScaling - 0.04. At scaling
						// 1.0 and collider height 60, rows are 57.6 apart.
						Vector3 newSize = socialItemSize * (CController.m_uiScaling - 0.04f);
						
						//This will load new object, set it up, and set it in the grid
						thePlayer.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newX, curY, false);
						
						m_playerObjects.Add(thePlayer);
						
						curY = curY - (newSize.y);
					}
					break;
				case MAIL_SOCIAL_LISTS.Friends:
					IEnumerable<CSocialPlayerCharacter> friendPlayers = null;
					float d_cur_y = Screen.height / 4.9f;
					friendPlayers = from p in m_game.GetGlobalSocialList() where p.Friend == true orderby p.m_name select p;
					
					//Show Friends
					foreach(CSocialPlayerCharacter thePlayer in friendPlayers) {
						if(thePlayer == null) { continue; }
						Vector3 socialItemSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 newSize = socialItemSize * (CController.m_uiScaling - 0.04f);
						
						//This will load new object, set it up, and set it in the grid
						thePlayer.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newX, d_cur_y, false);
						
						m_playerObjects.Add(thePlayer);
						
						d_cur_y = d_cur_y - (newSize.y);
					}
					break;
				case MAIL_SOCIAL_LISTS.Group:
					IEnumerable<CSocialPlayerCharacter> groupPlayers = null;
					float e_cur_y = Screen.height / 4.9f;
					groupPlayers = from p in m_game.GetGlobalSocialList() where p.Grouped == true orderby p.m_name select p;
					
					//Show Group Members
					foreach(CSocialPlayerCharacter thePlayer in groupPlayers) {
						if(thePlayer == null) { continue; }
						Vector3 socialItemSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 newSize = socialItemSize * (CController.m_uiScaling - 0.04f);
						
						//This will load new object, set it up, and set it in the grid
						thePlayer.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newX, e_cur_y, false);
						
						m_playerObjects.Add(thePlayer);
						
						e_cur_y = e_cur_y - (newSize.y);
					}
					break;
				case MAIL_SOCIAL_LISTS.AltCharacters:
					IEnumerable<CSocialPlayerCharacter> altPlayers = null;
					float f_cur_y = Screen.height / 4.9f;
					// This list comes from the controller's own character list, not the global
					// social list.
					altPlayers = from p in m_game.m_controller.getOwnCharacterList() orderby p.m_name select p;
					
					//Show Alt Characters
					foreach(CSocialPlayerCharacter thePlayer in altPlayers) {
						if(thePlayer == null) { continue; }
						Vector3 socialItemSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
						Vector3 newSize = socialItemSize * (CController.m_uiScaling - 0.04f);
						
						//This will load new object, set it up, and set it in the grid
						thePlayer.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, newX, f_cur_y, false);
						
						m_playerObjects.Add(thePlayer);
						
						f_cur_y = f_cur_y - (newSize.y);
					}
					break;
			}
		}
		else
		{
			// With no game, a generated list is shown instead.
			LoadFakeFreinds();
		}
		
		if(!m_bFirstUpdate)
		{
			// After the rebuild, the scroll view is reset and the panel position and clip offset
			// are zeroed, so the new list starts from the panel's origin.
			m_pnlSocial.GetComponent<UIScrollView>().ResetPosition();
			m_pnlSocial.transform.localPosition = new Vector3(0f, 0f, 0f);
			m_pnlSocial.GetComponent<UIPanel>().clipOffset = new Vector2(0f, 0f);
		}
	}

	private void ResizePanel(UIPanel panel, Vector2 initialStartLeft, Vector2 initialStartRight, Vector2 initialEndLeft, Vector2 initialEndRight)
	{
		Vector4 range = panel.baseClipRegion;
		
		Vector3 startLeft = new Vector3(range.x, range.y, 0f);
		Vector3 startRight = new Vector3(range.z, range.w, 0f);
		
		Vector3 endLeft = new Vector3();
		endLeft.x = startLeft.x - (startRight.x * 0.5f);
		endLeft.y = startLeft.y + (startRight.y * 0.5f);
		endLeft.z = startLeft.z;
		
		Vector3 endRight = new Vector3();
		endRight.x = startLeft.x + (startRight.x * 0.5f);
		endRight.y = startLeft.y - (startRight.y * 0.5f);
		endRight.z = startLeft.z;
		
	}

	private void LoadFakeFreinds()
	{
		// Unlike listUpdated, x here is half the clip width minus 5 scaled units.
		float newX = m_pnlSocial.GetComponent<UIPanel>().clipRange.z/2f - 5.0f * CController.m_uiScaling;
		
		System.Collections.Generic.List<CSocialPlayerCharacter> playerList = new System.Collections.Generic.List<CSocialPlayerCharacter>(100);

		// Builds 100 entries named "Name_0" to "Name_99" with server IDs 0 to 99. Odd indices are
		// online, and class types cycle from 1 to 5.
		for(int i = 0; i < 100; i++){
				
			CSocialPlayerCharacter socialPlayer = new CSocialPlayerCharacter();
			socialPlayer.m_serverID = i;
			socialPlayer.m_name = "Name_" + i;
			
			if(i % 2 == 0) { socialPlayer.Online = false; } else { socialPlayer.Online = true; }
			
			socialPlayer.m_zoneID = 1;
			socialPlayer.m_level = 1;
			socialPlayer.m_classType = (CLASS_TYPE)((i % 5) + 1);
			
			playerList.Add(socialPlayer);
		}
		
		
		float newY = Screen.height / 4.9f;
		
		//Show fake players
		foreach(CSocialPlayerCharacter thePlayer in playerList) {
			if(thePlayer == null) { continue; }
			Vector3 boxSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
			Vector3 newSize = boxSize * CController.m_uiScaling;
			
			//This will load new object, set it up, and set it in the grid
			thePlayer.setupGameObject(null, m_tmpSocialItem, m_pnlSocial, newX, newY, false);
			
			//Push it onto the list, that will be used for touch, etc
			m_playerObjects.Add(thePlayer);
			
			newY = newY - (newSize.y);
		}
	}
	
	internal void enablePanel(bool enable)
	{
		CUtilities.logDebug("Input panel is active : " + enable);
		m_pnlInput.SetActive(enable);
	}

	internal void AddClanList()
	{
		CClan c = m_game.GetClan();
		// Returns when there is no clan or its ID is -1. Entries are appended to m_playerObjects
		// without clearing it, unlike listUpdated.
		if(c == null || c.GetClanID() == -1) { return; }

		//Clan Leaders
		System.Collections.Generic.List<CSocialPlayerCharacter> clanLeaders = c.GetClanMembers(true);
		float widthConstant = 100f;
		if(clanLeaders != null)
		{
		  for (int i = 0; i < clanLeaders.Count; i++)
		  {
			CSocialPlayerCharacter clanLeaderItem = clanLeaders[i];
			if (clanLeaderItem == null) { continue; }

			//This will load new object, set it up, and set it in the grid
			clanLeaderItem.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, -135f, widthConstant, false);

			//Push it onto the list, that will be used for touch, etc
			m_playerObjects.Add(clanLeaderItem);

			widthConstant -= 65.0f;
		  }
		}
		//Clan Members
		System.Collections.Generic.List<CSocialPlayerCharacter> clanMembers = c.GetClanMembers(false);
		if(clanMembers != null)
		{
			for (int j = 0; j < clanMembers.Count; j++)
			{
				CSocialPlayerCharacter clanMemberItem = clanMembers[j];
				if (clanMemberItem == null) { continue; }
				string rankStuff = m_game.GetClan().GetStringForRank (clanMemberItem.m_clanRank);
				
				//This will load new object, set it up, and set it in the grid
				clanMemberItem.setupGameObject(m_game.m_controller, m_tmpSocialItem, m_pnlSocial, -135f, widthConstant, false);
				
				//Push it onto the list, that will be used for touch, etc
				m_playerObjects.Add(clanMemberItem);
						
				widthConstant -= 465.0f;
			}
		}
	}

	private void SetNextList(MAIL_SOCIAL_LISTS socialType)
	{
		// Wraps the arrows around: a value below 0 becomes AltCharacters, and one past
		// AltCharacters becomes Zone.
		if(socialType < 0)
		{
			socialType = MAIL_SOCIAL_LISTS.AltCharacters;
		}
		else if(socialType > MAIL_SOCIAL_LISTS.AltCharacters)
		{
			socialType = MAIL_SOCIAL_LISTS.Zone;
		}
		
		m_activeList = socialType;
		pageChanged();
	}
	
	private void showGoldAdd(bool in_bool)
	{
		if(in_bool)
		{
			// Needs m_game. The box opens with the coins already added as its value and the
			// player's total coins as the other bound; passing false closes it.
			int coins = m_game.m_playersInvent.getCoins();
			m_coinBox.Open (m_currentlyAddedCoins, coins, "How many coins do you want to trade?", 0, 0);	
		}
		else
		{
			m_coinBox.Close ();
		}
	}
	
	#region IButtonHandler implementation
	public GameObject ButtonContainingObject {
		get {
			return this.gameObject;
		}
	}

	public void ButtonPressed (GameObject button)
	{
		if(button == m_btnBack)
		{
			// Back returns to the mail inbox screen.
			m_game.setNextScreen(CGame.GameScreen.MailInbox);
		}
		else if(button == m_btnSendMessage)
		{
			RequestSendInfo();
		}
		else if(button == m_btnLeftArrow)
		{
			SetNextList((MAIL_SOCIAL_LISTS)((int)m_activeList - 1));
		}
		else if(button == m_btnRightArrow)
		{
			SetNextList((MAIL_SOCIAL_LISTS)((int)m_activeList + 1));
		}
		else if(button == m_chkItemsAttached)
		{
			// The checkbox is forced to match whether any items are attached, overriding the
			// toggle's own click change, before the item box opens.
			if(m_attachedItems.m_InventoryItems.Count == 0) {
				m_chkItemsAttached.GetComponent<UIToggle>().value = false;
			}
			else{
				m_chkItemsAttached.GetComponent<UIToggle>().value = true;
			}
				
			openItemTransferPanel();
		}
		else if(button == m_chkGoldAttached)
		{
			// The gold checkbox follows m_attachedItems.m_coins, not m_currentlyAddedCoins; its
			// final state is set again in NumBox_ConfirmPressed.
			if(m_attachedItems.m_coins == 0) {
				m_chkGoldAttached.GetComponent<UIToggle>().value = false;
			}
			else{
				m_chkGoldAttached.GetComponent<UIToggle>().value = true;
			}
			
			showGoldAdd(true);
		}
		else
		{
			// Any other button is treated as a possible list entry. The matching entry is selected
			// and all others deselected. On a match the To field gets the name from the game's
			// social lookup of that server ID; otherwise it is emptied.
			m_selectedPlayer = -1;
			for(int i = 0; i < m_playerObjects.Count; i++){
				if(m_playerObjects[i].m_GameObject == button){
					m_selectedPlayer = m_playerObjects[i].m_serverID;
					m_playerObjects[i].Selected = true;
				}
				else
				{
					m_playerObjects[i].Selected = false;
				}
				
				if(m_selectedPlayer != -1){
					m_inptSendTo.GetComponent<UIInput>().value = ((CSocialPlayerCharacter)m_game.GetSocialPC(m_selectedPlayer)).m_name;
				}
				else
				{
					m_inptSendTo.GetComponent<UIInput>().value = string.Empty;
				}
			}
		}
	}
	#endregion

	#region INumBoxOwner implementation
	/// <summary>
	/// No change is made while the number is being edited.
	/// </summary>
	public void NumBox_NumberChanged (ref int newNumber, UI_NumBox numBox)
	{
	}

	public void NumBox_ConfirmPressed (int finalValue, UI_NumBox numBox)
	{
		// Clamps the confirmed amount to the player's coins, e.g. 500 with 300 owned stores 300. A
		// positive amount ticks the checkbox and shows it; 0 or less unticks it and clears the
		// label. The draft receives the amount only on send.
		int coins = m_game.m_playersInvent.getCoins();
		if(finalValue > coins) { finalValue = coins; }
		
		m_currentlyAddedCoins = finalValue;
		
		if(m_currentlyAddedCoins > 0) {
			m_chkGoldAttached.GetComponent<UIToggle>().value = true;
			m_lblGoldAttached.GetComponent<UILabel>().text = m_currentlyAddedCoins.ToString();
		} else {
			m_chkGoldAttached.GetComponent<UIToggle>().value = false;
			m_lblGoldAttached.GetComponent<UILabel>().text = string.Empty;
		}
	}

	/// <summary>
	/// Cancelling keeps the last confirmed amount in m_currentlyAddedCoins.
	/// </summary>
	public void NumBox_CancelPressed (UI_NumBox numBox)
	{
	}

	public void NumBox_BoxClosed (UI_NumBox numBox)
	{
	}
	#endregion
}
