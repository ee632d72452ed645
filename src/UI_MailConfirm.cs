/*
 * Shows the last confirmation step before a draft mail is sent. Awake pulls the mailbox and draft
 * from CGame, registers itself with UI_MailCompose, turns off that panel and its social colliders
 * and hides the chat switch button. It then fills the recipient and postage labels, sets the
 * attachment toggles from the draft, and scales everything to the screen. The camera is switched
 * on at the first Update. OK runs SendMail; Cancel hands control back to the compose screen; both
 * end by destroying this object.
 */
using UnityEngine;
using System;

public class UI_MailConfirm : MonoBehaviour ,IButtonHandler
{
    /// <summary>
    /// Reference resolution that resize uses to turn the background's authored size into a fraction
    /// of the real screen.
    /// </summary>
    private float originalScreenHeight = 320;
    private float originalScreenWidth = 480;

    /// <summary>
    /// Both come from CGame in Awake and stay null when no CGame is found; the draft is
    /// null-checked before the attachment toggles are set.
    /// </summary>
    private CMailbox m_mailBox;
    private CPlayerMail m_draftMail;
    internal CGame m_game;
    /// <summary>
    /// When this is set, openConfirmItemBox reopens it with Open instead of loading the prefab
    /// again.
    /// </summary>
    internal ConfirmItemBox m_confirmItemBox;
    
    private Camera m_mailConfirmCamera;
    private UISprite m_imgBackground;
    private BoxCollider m_boxCollider;
    private GameObject m_pnlMail;
    private GameObject m_lblName;
    private GameObject m_lblClass;
    private GameObject m_lblLevel;
    private GameObject m_lblPostage;
    private GameObject m_lblPostageCost;
    private GameObject m_lblTitle;

    private GameObject m_btnOk;
    private GameObject m_btnCancel;    
    private GameObject m_chkItemsAttached;
    private GameObject m_chkGoldAttached;
    
    /// <summary>
    /// Makes sure the camera is enabled once, on the first Update after Awake.
    /// </summary>
    private bool m_bFirstUpdate = true;

    private UI_MailCompose m_mailCompose;

#region IButtonHandler functions


    GameObject IButtonHandler.ButtonContainingObject { get { return gameObject; } }

    void IButtonHandler.ButtonPressed(GameObject button)
    {
        // The attachment toggles only display state: whatever a click did to them, they are set
        // back to match the draft.
        if (button == m_btnOk){            
            SendMail();
        }else if(button == m_btnCancel){
            // Cancel undoes, one for one, the changes Awake made to the HUD button and to the
            // compose panel, its colliders and its flags.
            m_game.m_hud.m_SwitchHud.m_btnChatSwitch.SetActive(true);
            m_mailCompose.enablePanel(true);
            m_mailCompose.disableSocialBoxColliders(false);
            m_mailCompose.m_finalConfirmShowing = false;
            Destroy(gameObject);
		}else if(button == m_chkItemsAttached){
            // A draft with items keeps the box ticked and also opens the item confirmation box. A
            // draft with no items forces it unticked.
            if(m_draftMail.GetAttachedInventory().m_InventoryItems.Count > 0){
                    m_chkItemsAttached.GetComponent<UIToggle>().value = true;
                openConfirmItemBox();
            }else{
                m_chkItemsAttached.GetComponent<UIToggle>().value = false;
            }
        }else if(button == m_chkGoldAttached){
			if(m_draftMail.GetAttachedGold() == 0){
                m_chkGoldAttached.GetComponent<UIToggle>().value = false;
            }else{
                m_chkGoldAttached.GetComponent<UIToggle>().value = true;
			}
		}
    }

#endregion



    // Use this for initialization
	private void Awake () 
    {
        // ButtonPressed compares the pressed object with the button fields found further down this
        // method.
        CUtilities.SetUpButtonManager(this);
        
        m_game = GameObject.Find("GameController").GetComponent<CGame>();
        m_mailCompose = GameObject.Find("UI_MailCompose").GetComponent<UI_MailCompose>();
        m_mailConfirmCamera = CUtilities.RecursiveFind(gameObject,"UI_MailConfirmCamera").GetComponent<Camera>();
        m_imgBackground = CUtilities.RecursiveFind(gameObject,"imgBackground").GetComponent<UISprite>();
        m_pnlMail = CUtilities.RecursiveFind(gameObject,"UI_MailConfirmPanel");
        m_boxCollider = m_pnlMail.GetComponent<BoxCollider>();
        
        if (m_game != null){
            m_mailBox = m_game.GetPlayerMail();
            m_draftMail = m_mailBox.GetDraftMail();
        }                     
        // Registers this screen with the compose screen and blocks that panel's input until Cancel
        // restores it.
        m_mailCompose.m_finalConfirmation = this;
        m_mailCompose.enablePanel(false);
        m_mailCompose.disableSocialBoxColliders(true);
                
        m_lblClass = CUtilities.RecursiveFind(gameObject,"lblClass");
        m_lblName = CUtilities.RecursiveFind(gameObject,"lblName");        
        m_lblLevel = CUtilities.RecursiveFind(gameObject,"lblLevel");
        m_lblPostage = CUtilities.RecursiveFind(gameObject,"lblPostage");
        m_lblPostageCost = CUtilities.RecursiveFind(gameObject,"lblPostageCost");
        m_lblTitle = CUtilities.RecursiveFind(gameObject,"lblTitle");
		
        m_btnOk = CUtilities.RecursiveFind(gameObject,"btnOk");
        m_btnCancel = CUtilities.RecursiveFind(gameObject,"btnCancel");
        m_chkItemsAttached = CUtilities.RecursiveFind(gameObject,"chkItemsAttached");
        m_chkGoldAttached = CUtilities.RecursiveFind(gameObject,"chkGoldAttached");
		
        // fillLabels reads m_mailBox, so it must run after the lookup above.
        fillLabels();
        if(m_draftMail != null)
        {
            updateGoldAttached(m_draftMail.GetAttachedGold());
            updateItemsAttached(m_draftMail.GetAttachedInventory().m_InventoryItems.Count > 0);
        }
        // resize scales every label and button found above, so it must come after all the lookups.
        resize();
        m_game.m_hud.m_SwitchHud.m_btnChatSwitch.SetActive(false);
    }

	private void EnableCameras() 
    {
        m_mailConfirmCamera.enabled = true;
    }

    /// <summary>
    /// The four controls are scaled by CController.resizeObject, and each label's local scale is
    /// multiplied by m_uiScaling; for example, with scaling 2 a scale of (1,1,1) becomes (2,2,2).
    /// The background keeps its share of the 480x320 reference. A 240-wide sprite is 0.5 of 480, so
    /// on a 960-wide screen it becomes 480 wide; height works the same way against 320.
    /// </summary>
    private void resize()
    {                
        CController.resizeObject(m_chkItemsAttached);
		CController.resizeObject(m_btnCancel);
		CController.resizeObject(m_btnOk);
        CController.resizeObject(m_chkGoldAttached);
        
        Vector3 tempScale = m_lblClass.transform.localScale;
        m_lblClass.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        tempScale = m_lblLevel.transform.localScale;
        m_lblLevel.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        tempScale = m_lblName.transform.localScale;
        m_lblName.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        tempScale = m_lblPostage.transform.localScale;
        m_lblPostage.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        tempScale = m_lblPostageCost.transform.localScale;
        m_lblPostageCost.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        tempScale = m_lblTitle.transform.localScale;
        m_lblTitle.transform.localScale = new Vector3(tempScale.x*CController.m_uiScaling,tempScale.y*CController.m_uiScaling,tempScale.z*CController.m_uiScaling);
        
        
        int newWidth = m_imgBackground.width;
        int newHeight = m_imgBackground.height;
        float widthRatio = newWidth / originalScreenWidth;
        float heightRatio = newHeight / originalScreenHeight;
        float sizeWidth = widthRatio * Screen.width;
        float sizeHeight = heightRatio * Screen.height;
        m_imgBackground.width = ((int)sizeWidth);
        m_imgBackground.height = ((int)sizeHeight);
        
        
        // The panel's collider is stretched to cover the whole screen with zero depth.
        m_boxCollider.size = new Vector3(Screen.width,Screen.height,0);
        
    }

	private void fillLabels()
    {
        // Name, class and level are written only when a recipient exists; the postage label is
        // always written. The class text comes from the class name manager, keyed by the
        // recipient's class type.
        CSocialPlayerCharacter recipient = m_mailBox.GetDraftRecipient();
        int postage = m_mailBox.GetDraftPostage();
        
		if(recipient != null){
			UILabel lblName = m_lblName.GetComponent<UILabel>();
    		lblName.text = recipient.m_name;

    		string className = m_game.m_controller.GetClassNameManager().GetClassNameForType(recipient.m_classType);
    		UILabel lblClass = m_lblClass.GetComponent<UILabel>();
    		lblClass.text = className;
		
    		UILabel lblLevel = m_lblLevel.GetComponent<UILabel>();
    		lblLevel.text = recipient.m_level.ToString();
        }
		
        UILabel lblPostageCost = m_lblPostageCost.GetComponent<UILabel>();
        lblPostageCost.text = postage.ToString();
    }

	// Update is called once per frame
	private void Update () 
    {       
        // Destroy is deferred to the end of the frame, so the first-update step below can still
        // run on the frame the compose screen disappears.
        if (m_mailCompose == null){
            Destroy(gameObject);
        }

        if(m_bFirstUpdate){
            EnableCameras();
            m_bFirstUpdate = false;
        }
	}

    /// <summary>
    /// Positive gold ticks the box and shows the amount in its child label, so 150 shows "150".
    /// Zero or less unticks it and blanks the label.
    /// </summary>
    private void updateGoldAttached(int goldAttached)
    {
        
        if(goldAttached > 0)
        {
            m_chkGoldAttached.GetComponent<UIToggle>().value = true;
            UILabel lblGold = m_chkGoldAttached.GetComponentInChildren<UILabel>();
            lblGold.text = goldAttached.ToString();
        }
        else
        {            
            m_chkGoldAttached.GetComponent<UIToggle>().value = false;
            UILabel lblGold = m_chkGoldAttached.GetComponentInChildren<UILabel>();
            lblGold.text = string.Empty;
        }
    }

	private void updateItemsAttached(bool hasItemsAttached)
    {
        
        if(hasItemsAttached == true)
        {
            m_chkItemsAttached.GetComponent<UIToggle>().value = true;
			
        }
        else
        {            
            m_chkItemsAttached.GetComponent<UIToggle>().value = false;
        }
    }
    /// <summary>
    /// With no box recorded, the pnlConfirmItemBox prefab is loaded from Resources, then
    /// instantiated and named "ConfirmItemBox". Otherwise the existing box is reopened.
    /// </summary>
    private void openConfirmItemBox()
    {
        if(m_confirmItemBox == null)
        {
            UnityEngine.Object confirmItemBox = (GameObject)UnityEngine.Resources.Load("prefabs/pnlConfirmItemBox");
			if(confirmItemBox != null){				
				GameObject _confirmItemBox = (GameObject)Instantiate(confirmItemBox);    
                    _confirmItemBox.name = "ConfirmItemBox";
                }

            if(confirmItemBox != null)
            {
                 m_confirmItemBox.transform.parent = m_pnlMail.transform;
            }
        }
        else
        {
            m_confirmItemBox.Open();
        }
    }

    /// <summary>
    /// Reads the mailbox, draft, recipient and postage from the game again rather than using the
    /// fields set in Awake. It returns and leaves this panel open if there is no draft or
    /// recipient, or if recipient data is still awaited. Otherwise it passes postage, draft and
    /// recipient to the mail network handler, asks for the inbox screen and destroys this object.
    /// </summary>
    internal void SendMail()
    {                            
        CMailbox playerMail = m_game.GetPlayerMail();
        CPlayerMail draftMail = playerMail.GetDraftMail();
        CSocialPlayerCharacter recipient = playerMail.GetDraftRecipient();
        int draftPostage = playerMail.GetDraftPostage();
        
        if(draftMail == null || recipient == null || playerMail.GetWaitingForRecipientData()){
            return;
        }

        m_game.m_controller.m_networkManager.MailNetworkHandler.SendMail(draftPostage,draftMail,recipient);

		m_game.setNextScreen(CGame.GameScreen.MailInbox);

        Destroy(gameObject);
    }
}
