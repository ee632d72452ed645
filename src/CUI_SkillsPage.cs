/*
 * Drives a hot-bar editing screen that has a scrolling list on one side, showing either the
 * player's skills or their usable inventory items, and a grid of hot-bar slots for the current
 * slot set on the other. Awake finds the widgets, scales the layout, fills one icon atlas and
 * builds both the list and the slot grid. Pressing an icon starts a drag: IconPressed lifts it,
 * IconDragged moves it by the pointer delta, and IconUp hit-tests the drop and writes slot changes
 * into the current CSlotSet before rebuilding the grid. A short tap opens an item or skill popup
 * instead, and the popup's callbacks (equip, unequip, use, close) edit the same slot set and
 * refresh the page.
 */
using System.Collections.Generic;
using System;
using UnityEngine;



class CUI_SkillsPage : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{
	enum ListVisible{
		Skills,
		Items
	}
	GameObject IButtonHandler.ButtonContainingObject{get{return this.gameObject;}}
	
	/// <summary>
	/// Arrow buttons page through slot sets held by the slot manager and then redraw the grid for
	/// the new set.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button)
	{
		if(button==m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
		else if(button==m_btnLeftArrow)
		{
			m_currentSlotSet=m_game.GetSlotManager().previousSet();
			buildCurrentHudPage();
		}
		else if(button == m_btnRightArrow)
		{
			// Moves forward only while the current set ID is below the last index; on the last set
			// it offers a trip to the item shop instead.
			if(m_currentSlotSet.GetSetID()<m_game.GetSlotManager().setCount()-1)
			{
				m_currentSlotSet=m_game.GetSlotManager().nextSet();
				buildCurrentHudPage();
			}
			else
			{
				m_game.m_controller.AddConfirmPopup("You do not have any extra hot bar slots. \n Go to the item shop?",PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP,HW_SOUND_EFFECT_ID.HW_SEI_POPUP,(int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id,30,19);
			}
		}
		
	}
	
	/// <summary>
	/// Render depths for the page's icons; DRAG_DEPTH is the highest, so a dragged icon draws above
	/// the rest.
	/// </summary>
	internal static int EQUIPMENT_DEPTH=2;
	internal static int INVENT_DEPTH=2;
	internal static int DRAG_DEPTH=3;
	/// <summary>
	/// Design resolution in which the scroll panel's clip region is authored; resize scales it to
	/// the real screen.
	/// </summary>
	float originalScreenHeight=480;
	float originalScreenWidth=800;
	/// <summary>
	/// Scroll-bar scale from screen size, e.g. a width of 960 gives 960/240/2 = 2.
	/// </summary>
	float realScaleX = Screen.width/240f/2f;
	float realScaleY = Screen.height/160f/2f;
	int m_lastSelectedIndex=-1;
	int BOX_SEPARATION=3;
	float BOX_SIZE=48;
	float LIST_BOX_SIZE = 38;
	internal CSlotSet getCurrentSlotSet() 
	{
		return m_currentSlotSet;
	}
	List<CListItem> m_ListItems = new List<CListItem>();
	internal CGame m_game;
	Camera m_skillsCamera;
	
	List<CIcon> m_SlotIcons = new List<CIcon>();
	
	GameObject m_btnBack;
	GameObject m_pnlMain;
	GameObject m_pnlScrolling;
	GameObject m_pnlLeft;
	GameObject m_btnLeftArrow;
	GameObject m_btnRightArrow;
	GameObject m_btnItems;
	GameObject m_btnSkills;
	GameObject m_scrollBar;
	
	GameObject m_objSkillPoints;
	public UIFont m_font;
	GameObject m_lblSkillPoints;
	UIToggle m_skillToggle;
	UIToggle m_itemToggle;
	CSlotSet m_currentSlotSet;
private ListVisible m_ListVisible;
	private CIcon m_DraggedIcon;
	private Vector3 m_lastMousePos;
	private CItemPopup m_itemPopup;
	private CSkillPopup m_skillPopup;
	/// <summary>
	/// Pixel size of one grid cell plus its gap, computed in resize; START_X and START_Y anchor the
	/// top row of the slot grid.
	/// </summary>
	int box_scale;
	int START_X;
	int START_Y;
	Material m_iconBackground;
	GENDER m_currentGender;

	/// <summary>
	/// The game controller lookup is wrapped so a missing controller is only logged; m_game then
	/// stays null and the list, atlas and slot grid are not built.
	/// </summary>
	void Awake()
	{

		CUtilities.SetUpButtonManager(this);
		m_skillsCamera = CUtilities.RecursiveFind(gameObject, "SkillsCamera").GetComponent<Camera>();
		m_btnBack = CUtilities.RecursiveFind(gameObject,"btnBack") as GameObject;
		m_pnlScrolling = CUtilities.RecursiveFind(gameObject,"pnlScrolling") as GameObject;
		m_pnlMain = CUtilities.RecursiveFind(gameObject,"pnlMain") as GameObject;
		m_pnlLeft = CUtilities.RecursiveFind(gameObject,"pnlLeft") as GameObject;
		m_btnLeftArrow = CUtilities.RecursiveFind(gameObject,"btnLeftArrow") as GameObject;
		m_btnRightArrow = CUtilities.RecursiveFind(gameObject,"btnRightArrow") as GameObject;
		m_btnItems = GameObject.Find("btnItems") as GameObject;
		m_btnSkills = GameObject.Find("btnSkills") as GameObject;
		m_lblSkillPoints = GameObject.Find("lblSkillPoints") as GameObject;
		m_scrollBar = CUtilities.RecursiveFind(gameObject,"Scroll Bar") as GameObject;
		m_objSkillPoints = CUtilities.RecursiveFind(gameObject,"objSkillPoints") as GameObject;
		
		m_itemToggle = m_btnItems.GetComponent<UIToggle>();
		m_skillToggle = m_btnSkills.GetComponent<UIToggle>();
		// resize runs before m_game is set and does not read it.
		resize();
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>() as CGame;
			m_game.m_UI_SkillsPage = this;
			m_font = m_game.m_NumberFont;
			m_currentGender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
		}
		catch(Exception e)
		{
			CUtilities.logDebug(e.Message+e.StackTrace);
		}
		
		if(m_game!=null)
		{
			// The atlas that GetAtlasForSprite returns is filled before any list item or slot icon
			// is created.
			FillAtlasManager();
			buildSkillsList();
			m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
			int sp = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
			UILabel lbl = m_lblSkillPoints.GetComponent<UILabel>();
			lbl.text = "Skill Points : "+sp;
			m_currentSlotSet = m_game.GetSlotManager().GetCurrentSet();
			buildCurrentHudPage();       
		}
	}
	void EnableCameras()
	{
		m_skillsCamera.enabled = true;
	}
	
	/// <summary>
	/// Scales buttons and the scroll panel to the current screen. LIST_BOX_SIZE is rewritten from
	/// the rounded box_scale, so each call starts from the value the last one left. With a scaling
	/// of 2: box_scale = (int)((38+3)*2) = 82 and LIST_BOX_SIZE becomes 41.
	/// </summary>
	void resize()
	{
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnLeftArrow);
		CController.resizeObject(m_btnRightArrow);
		CController.resizeObject(m_btnItems);
		CController.resizeObject(m_btnSkills);
		CController.resizeObject(m_objSkillPoints);
		box_scale = (int)((LIST_BOX_SIZE+BOX_SEPARATION)*CController.m_uiScaling);
		LIST_BOX_SIZE = box_scale/CController.m_uiScaling;
	// Integer division places the first column half a cell right of screen centre; START_Y lifts
	// the top row by one and a half cells.
	START_X = Screen.width/2+(BOX_SEPARATION+box_scale)/2;
		START_Y = Screen.height/2-(int)((BOX_SEPARATION+box_scale)*1.5f);
		Debug.Log("Start x= "+START_X+",Start y= "+START_Y);
		Vector4 scrollPanelCR=m_pnlScrolling.GetComponent<UIPanel>().baseClipRegion;
		// Clip region values are fractions of 800x480 re-applied to the screen, e.g. a width of
		// 400 on a 1600-pixel screen becomes 800.
		float scaleW = scrollPanelCR.z/originalScreenWidth;
		float scaleH = scrollPanelCR.w/originalScreenHeight;
		float scalePosX = scrollPanelCR.x/originalScreenWidth;
		float scalePosY = scrollPanelCR.y/originalScreenHeight;
		float newWidth = scaleW*Screen.width;
		float newHeight = scaleH*Screen.height;
		float newPosX = scalePosX*Screen.width;
		float newPosY = scalePosY*Screen.height;
		m_pnlScrolling.GetComponent<UIPanel>().baseClipRegion = new Vector4(newPosX,newPosY,newWidth,newHeight);
		m_scrollBar.transform.localScale = new Vector3(realScaleX*.8f,realScaleY*.65f,1);
		
		int scrBarHeight = Screen.height;
		int scrBarWidth = Screen.width;
		float posX = scrBarWidth/2-m_scrollBar.transform.localScale.x*14;
				
		m_scrollBar.transform.localPosition = new Vector3(posX,scrBarHeight*.18f,-1);
	}
	void Update()
	{
		
		// Runs once on the first frame: it enables the camera, reports the screen loaded and, if
		// an equip was requested elsewhere, opens the items list instead of skills.
		if(m_bFirstUpdate)
		{
			EnableCameras();
			m_game.screenFinishedLoading(CGame.GameScreen.SkillTree);
			m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);
			m_bFirstUpdate = false;
			//this button SHOULD correspond to the equip popup
			//so that dbl clicking on an item in the invent
			//page allows allows you to directly press the equip
			//button
			if(m_game.bEquipItemPressed)
			{
				m_btnItems.GetComponent<UIToggle>().value = true;
				m_skillToggle.value = false;
				btnItemsPressed(true);	
				
				m_game.bEquipItemPressed = false;
				
			}
			
		}
		
	}
	/// <summary>
	/// Toggle callback; only the checked state acts. Records the visible list so Refresh rebuilds
	/// the same one.
	/// </summary>
	void btnSkillsPressed(bool isChecked)
	{
		if(isChecked)
		{
			if(m_game !=null)
			{
				m_ListVisible = ListVisible.Skills;
				m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
				buildSkillsList();        
			}
		}
	}
	/// <summary>
	/// Each skill's list index equals its position in m_Skills; these indices stay below 1000,
	/// which marks list icons apart from slot icons.
	/// </summary>
	void buildSkillsList()
	{
		clearListItems();
		//add the skills
		for(int loop = 0; loop<m_game.GetPlayer().m_Skills.Count;loop++)
		{
			CSkill skillItem = m_game.GetPlayer().m_Skills[loop];
			CListItem listItem = new CListItem(this,skillItem,m_pnlScrolling,loop,m_font,box_scale);
			m_ListItems.Add(listItem);
		}
	}
	/// <summary>
	/// Destroys every list item's objects before the list is cleared, so rebuilding never stacks
	/// duplicates.
	/// </summary>
	void clearListItems()
	{
		for(int loop=0;loop<m_ListItems.Count;loop++)
		{
			m_ListItems[loop].Destroy();
		}
		m_ListItems.Clear();
	}
	void btnItemsPressed(bool isChecked)
	{
		if(isChecked)
		{
			if(m_game !=null)
			{
				m_ListVisible = ListVisible.Items;
				m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
				buildItemsList();        
			}
		}
	}
	
	void buildItemsList()
	{
		clearListItems();
		//add the items
		CInventory playersInvent = m_game.GetPlayer().CharacterData.GetInventory();
		// Only items with a template that is usable are listed.
		for(int loop=0;loop<playersInvent.m_InventoryItems.Count;loop++)
		{
			CItem itemItem = playersInvent.m_InventoryItems[loop];
			if(itemItem.m_itemTemplate!=null&&itemItem.m_itemTemplate.isUsable())
			{
				// Index is m_ListItems.Count, so skipped items leave no gaps: usable items at
				// inventory 0 and 3 get list indices 0 and 1.
				CListItem listItem = new CListItem(this,itemItem,m_pnlScrolling,m_ListItems.Count,m_font,box_scale);
				m_ListItems.Add(listItem);
			}
		}
	}
	
	/// <summary>
	/// Destroys all slot icons and rebuilds them from m_currentSlotSet. Slot icons get index
	/// 1000+slot, which IconUp and CreatePopup rely on to tell them from list icons. Slots fill
	/// columns of four, with columns going leftwards.
	/// </summary>
	void buildCurrentHudPage()
	{
		
		CUtilities.logDebug("building hud page");
		for(int loop=0;loop<m_SlotIcons.Count;loop++)
		{
			m_SlotIcons[loop].Destroy();
		}
		m_SlotIcons.Clear();
		//build the icons
		CInventory playersInvent = m_game.GetPlayer().CharacterData.GetInventory();
		for(var loop=0;loop<m_currentSlotSet.GetNumSlotsInSet();loop++)
		{
			// Example: slot 5 is column 5/4 = 1 and row 5%4 = 1, so it sits one cell left of
			// START_X and one cell below START_Y.
			int posX = START_X-(loop/4)*(box_scale+BOX_SEPARATION);
			int posY = ((loop%4)*(BOX_SEPARATION+box_scale))+START_Y;
			CHudItem currentSlot = m_currentSlotSet.GetSlot(loop);
			CIcon imageIcon = null;
			switch(currentSlot.m_itemType)
			{
				case ICON_TYPE.SKILL:
				
				CSkill skillForID = m_game.GetPlayer().getSkillWithID(currentSlot.m_serverID) ;
				string iconName = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skillForID.GetTemplate().GetSkillID());
				// Drops the four-character file extension, as FillAtlasManager does for the atlas
				// names.
				iconName = iconName.Substring(0,iconName.Length-4);
				imageIcon = new CIcon(this,iconName,m_pnlLeft,"inv_rightboxiconbg",1000+loop,0,skillForID.GetTemplate().GetSkillID(),ICON_TYPE.SKILL,box_scale,m_game.m_NumberFont,true);	
				break;
				case ICON_TYPE.CONSUMABLE:
				
				CItem itemForID = playersInvent.getItemFromServerID(currentSlot.m_serverID);
				// A consumable slot whose item is no longer in the inventory gets no icon and is
				// left out of m_SlotIcons.
				if(itemForID!=null)
				{
					string itemIcon = itemForID.m_itemTemplate.getIconImage(m_game.m_thePlayer.CharacterData.GetAppearance().GetGender());
					imageIcon = new CIcon(this,itemIcon,m_pnlLeft,"inv_rightboxiconbg",1000+loop,itemForID.m_number,itemForID.m_ServerInventoryID,ICON_TYPE.CONSUMABLE,box_scale,m_game.m_NumberFont,true);	
				}
				break;
				case ICON_TYPE.NONE:
				
				CItem currentItem = playersInvent.getItemFromServerID(currentSlot.m_serverID);
				imageIcon = new CIcon(this,String.Empty,m_pnlLeft,"inv_rightboxiconbg",1000+loop,-1,-1,ICON_TYPE.NONE,box_scale,m_game.m_NumberFont,true);	
				break;
			}
			if(imageIcon!=null)
			{
				Debug.Log(loop+"="+posX+","+posY);
				imageIcon.setPosition(new Vector3(posX,posY,0));
				m_SlotIcons.Add(imageIcon);	
			}
		}
		// Positions from the set's slot count up to 8 are shown as purchase icons, so the grid
		// always shows eight cells.
		for(var loop=m_currentSlotSet.GetNumSlotsInSet();loop<8;loop++)
		{
			int posX = START_X-(loop/4)*(box_scale+BOX_SEPARATION);
			int posY = ((loop%4)*(box_scale+BOX_SEPARATION))+START_Y;
			CIcon imageIcon = new CIcon(this,"skillpage_skillbutton_buyslot",m_pnlLeft,"skillpage_skillbutton_buyslot",1000+loop,0,-1,ICON_TYPE.PURCHASE,box_scale,m_font,true);
			imageIcon.setPosition(new Vector3(posX,posY,0));
			m_SlotIcons.Add(imageIcon);	
		}
		
		// The left arrow is enabled only when a set with a lower ID exists.
		int arrowIndex = m_currentSlotSet.GetSetID();
		if(arrowIndex>0)
		{
			m_btnLeftArrow.GetComponent<UIImageButton>().isEnabled = true;
		}
		else
		{
			m_btnLeftArrow.GetComponent<UIImageButton>().isEnabled = false;
		}
	}
	
	public void IconClicked(GameObject button)
	{
	}

	public void IconDragged(GameObject obj, Vector2 dragAmount)
	{
	}
	//the position has be calculated manually because the position returned is of the widget
	//not of the touch
	public void IconDragged(GameObject button)
	{
		if(m_DraggedIcon!=null && button==m_DraggedIcon.m_ImageObject)
		{
			Vector3 newPos = m_DraggedIcon.m_pos+new Vector3((CGame.getPointerPos().x-m_lastMousePos.x),-(CGame.getPointerPos().y-m_lastMousePos.y),0);
			m_DraggedIcon.setPosition(newPos);
			m_lastMousePos = CGame.getPointerPos();
		}
	
	}
	private Vector3 m_touchDownPos;
	/// <summary>
	/// Ends a drag. It hit-tests the pointer against the set's slots, then either clears, swaps,
	/// assigns or treats the press as a tap, and always destroys the dragged icon afterwards.
	/// </summary>
	public void IconUp(GameObject button)
	{
		Vector3 pointerPos = CGame.getPointerPos();
		CUtilities.logDebug("pointer pos="+pointerPos);
		if(m_DraggedIcon!=null)
		{
			//find which one is closest =
			//and then make the swap
			int foundPos=-1;
			for(var loop = 0;loop<m_currentSlotSet.GetNumSlotsInSet();loop++)
			{
				// Each cell's top-left corner is half a cell up and to the side of its layout
				// position, offset by the left panel; pointer y is flipped against Screen.height
				// so it is compared in the same downward sense as the rows.
				float posX=(float)(START_X-((loop/4)+(float)0.5)*(box_scale+BOX_SEPARATION)+m_pnlLeft.transform.localPosition.x);
				float posY=(float)(((loop%4)-(float)0.5)*(box_scale+BOX_SEPARATION)+START_Y-m_pnlLeft.transform.localPosition.y);
				if(pointerPos.x>=posX&&pointerPos.x<posX+(box_scale+BOX_SEPARATION)&&Screen.height-pointerPos.y>=posY&&Screen.height-pointerPos.y<posY+(box_scale+BOX_SEPARATION))
				{
					foundPos = loop;
					break;
				}
			}
			
			// Dropped outside all slots: a slot icon (index 1000 or more) empties its slot, e.g.
			// index 1005 clears slot 5.
			if(foundPos==-1)//its off the list so should be removed
			{
					
					//it has to be on the slot list
				if(m_DraggedIcon.m_index>=1000)
				{
					CHudItem newSlotItem = new CHudItem(ICON_TYPE.NONE,m_DraggedIcon.m_index%1000,-1);
					m_currentSlotSet.SetSlot(m_DraggedIcon.m_index%1000,newSlotItem);
					buildCurrentHudPage();
					
				}
				
				else
				{
					//then just disregard it if its in btwn (a possible single click?)
					if((m_touchDownPos-pointerPos).magnitude<box_scale*(3.0f/4))
					{
						CUtilities.logDebug("list not moved");	
						CreatePopup(m_DraggedIcon);
					}
				}
			}
			else
			{
				CHudItem currentSlotItem = m_currentSlotSet.GetSlot(foundPos);
				CUtilities.logDebug("foundPos="+foundPos+" dragged icon="+m_DraggedIcon.m_index);
				if(currentSlotItem==null)
				{
					CUtilities.logDebug("null slot item");
				}
				else if(m_DraggedIcon.m_index-1000==foundPos)
				{
					CUtilities.logDebug("lhs not moved");
					buildCurrentHudPage();
					CreatePopup(m_DraggedIcon);
				}
				else if(m_DraggedIcon.m_index>=1000)
				{
					CUtilities.logDebug("swap "+foundPos+" with "+(m_DraggedIcon.m_index%1000));
					
					CHudItem newSlotItem = new CHudItem(currentSlotItem.m_itemType,m_DraggedIcon.m_index%1000,currentSlotItem.m_serverID);
					m_currentSlotSet.SetSlot(m_DraggedIcon.m_index%1000,newSlotItem);
					
					CHudItem newLHSitem = new CHudItem(m_DraggedIcon.m_iconType,foundPos,m_DraggedIcon.m_server_id);
					m_currentSlotSet.SetSlot(foundPos,newLHSitem);
					buildCurrentHudPage();
				}
				else if(m_DraggedIcon.m_server_id == currentSlotItem.m_serverID&&m_DraggedIcon.m_iconType==currentSlotItem.m_itemType)
				{
					CUtilities.logDebug("dragged onto same icon");
					buildCurrentHudPage();
				}
				else
				{
					//check whether the dragged icon already exists in the currentslot
					//remove it if it does
					CItem droppedItem = m_game.m_playersInvent.getItemFromServerID(m_DraggedIcon.m_server_id);
					CSkill droppedSkill = m_game.GetPlayer().getSkillForID(m_DraggedIcon.m_server_id);
					for(var loop=0;loop<8;loop++)
					{
						currentSlotItem = m_currentSlotSet.GetSlot(loop);
						if(droppedItem!=null&&currentSlotItem!=null)
						{
							CHudItem emptySlot = new CHudItem(ICON_TYPE.NONE,0,-1);
							if(droppedItem.m_ServerInventoryID==currentSlotItem.m_serverID)
							{
								m_currentSlotSet.SetSlot(loop,emptySlot);
							}
							else
							{
								continue;
							}
						}
						else if(droppedSkill!=null&&currentSlotItem!=null)
						{
							CHudItem emptySlot = new CHudItem(ICON_TYPE.NONE,0,-1);
							if(droppedSkill.GetTemplate().m_skillID==currentSlotItem.m_serverID)
							{
								m_currentSlotSet.SetSlot(loop,emptySlot);
							}	
							else
							{
								continue;
							}
						}
					}
					CUtilities.logDebug("slotting new skill "+m_DraggedIcon.m_server_id);
					CHudItem newLHSitem = new CHudItem(m_DraggedIcon.m_iconType,foundPos,m_DraggedIcon.m_server_id);
					m_currentSlotSet.SetSlot(foundPos,newLHSitem);
					buildCurrentHudPage();
				}			
			}
			m_DraggedIcon.Destroy();
			m_DraggedIcon=null;
		}
	}
	/// <summary>
	/// The parameter shadows the field of the same name. Any open popup of the same kind is
	/// destroyed before a new one is made.
	/// </summary>
	void CreatePopup(CIcon m_DraggedIcon)
	{
		if(m_DraggedIcon.m_iconType==ICON_TYPE.CONSUMABLE)
		{
			if(m_itemPopup!=null)
			{
				m_itemPopup.Destroy();
				m_itemPopup=null;
			}
			CItem item = m_game.m_playersInvent.getItemFromServerID(m_DraggedIcon.m_server_id);
			if(item!=null)
			{
				m_itemPopup = new CItemPopup(m_game,this,m_pnlMain,item.m_itemTemplate,0,0,item.m_ServerInventoryID,BOX_SIZE);
				m_itemPopup.setLayer(10);
				m_itemPopup.showUse(item.m_itemTemplate.isUsable());
				m_itemPopup.showDrop(false);
				m_itemPopup.showBuy(false);
				m_itemPopup.showSell(false);
				m_itemPopup.showPrice(false);
				// A list icon offers Equip; a slot icon offers Unequip.
				if(m_DraggedIcon.m_index<1000)
				{
					m_itemPopup.showEquip(true);
					m_itemPopup.showUnequip(false);
				}
				else
				{
					m_itemPopup.showEquip(false);
					m_itemPopup.showUnequip(true);
				}
			}
		}
		else if(m_DraggedIcon.m_iconType==ICON_TYPE.SKILL)
		{
			if(m_skillPopup!=null)
			{
				m_skillPopup.Destroy();
				m_skillPopup=null;
			}
			CSkill skill = m_game.m_thePlayer.getSkillWithID(m_DraggedIcon.m_server_id);
			m_skillPopup = new CSkillPopup(m_game,m_pnlMain,skill,0,0,m_DraggedIcon.m_server_id,BOX_SIZE);
			m_skillPopup.setLayer(10);
			m_skillPopup.showNo(false);
			m_skillPopup.showYes(false);
			m_skillPopup.showUpgradeLabel(false);
			m_skillPopup.showIcon(true);
			// Equip is hidden when the skill's ID is already in one of the current set's slots.
			if(checkIconAgainstSlotsInCurrentSlotSet(m_DraggedIcon.m_server_id))
			{
				m_skillPopup.showEquip(false);
			}
			else
			{
				m_skillPopup.showEquip(true);
			}
			//show upgrade if there are skill points
			int iSkillPointsSpare = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
			// Upgrade shows only below max level and with at least one spare skill point.
			if(skill.m_Level<skill.GetMaxLevel()&&iSkillPointsSpare>0)
			{
				m_skillPopup.showUpgrade(true);
			}
			else
			{
				m_skillPopup.showUpgrade(false);	
			}
		}
	}
	/// <summary>
	/// Scans all eight slot positions and matches on server ID only, whatever the slot's type.
	/// </summary>
	public bool checkIconAgainstSlotsInCurrentSlotSet(int serverID)
	{
		for(var loop=0;loop<8;loop++)
		{
			if(m_currentSlotSet.GetSlot(loop).m_serverID==serverID)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first matching slot's own slot number, or -1 when no slot holds the ID.
	/// </summary>
	public int getSlotForIconInCurrentSet(int serverID)
	{
		for(var loop=0;loop<8;loop++)
		{
			if(m_currentSlotSet.GetSlot(loop).m_serverID==serverID)
			{
				return m_currentSlotSet.GetSlot(loop).m_slotNum;
			}
		}
		return -1;
	}

	
	/// <summary>
	/// A pressed slot icon is lifted into the main panel and replaced in m_SlotIcons by an empty
	/// placeholder at the same spot; purchase icons cannot be dragged.
	/// </summary>
	public void IconPressed(GameObject button)
	{
		//already has the icon - being dragged
		for(var loop=0;loop<m_SlotIcons.Count;loop++)
		{
			if(m_SlotIcons[loop].m_ImageObject==button)
			{
				if(m_SlotIcons[loop].m_iconType==ICON_TYPE.PURCHASE)
				{
					CUtilities.logDebug("purchase slot");	
				}
				else
				{
					m_DraggedIcon = m_SlotIcons[loop];
					m_DraggedIcon.select(m_pnlMain);
					m_DraggedIcon.setDepth(DRAG_DEPTH);
					//replace it with an empty slot
					CIcon emptyIcon = new CIcon(this,String.Empty,m_pnlMain,"inv_rightboxiconbg",-1,0,-1,ICON_TYPE.NONE,box_scale,m_font,true);
					// Converts from left-panel to main-panel coordinates; y is negated because the
					// layout's y runs downward, and z of -1 puts the icon in front.
					Vector3 panelPos = new Vector3(m_pnlLeft.transform.localPosition.x,-m_pnlLeft.transform.localPosition.y,0);
					emptyIcon.setPosition(m_DraggedIcon.m_pos+panelPos);
				
					m_DraggedIcon.setPosition(m_DraggedIcon.m_pos+new Vector3(0,0,-1)+panelPos);
					m_SlotIcons[loop]=emptyIcon;
					m_lastMousePos = CGame.getPointerPos();
					m_touchDownPos = m_lastMousePos;
					m_lastSelectedIndex=loop;
				}
				// Returns so a slot icon is never also matched against the list.
				return;
			}
		}
		//not the dragged icon yet so drag it
		for(var loop=0;loop<m_ListItems.Count;loop++)
		{
			if(m_ListItems[loop].m_Icon.m_ImageObject ==  button)
			{
				// The list's own icon becomes the dragged one, and a copy made before it is moved
				// goes back into the list item, so the list stays complete.
				m_DraggedIcon = m_ListItems[loop].m_Icon;
				
				CIcon selectedIcon = new CIcon(m_ListItems[loop].m_Icon);
				m_DraggedIcon.select(m_pnlMain);
				Vector3 scrollPos = m_pnlScrolling.transform.localPosition + m_ListItems[loop].m_rootObject.transform.localPosition;
				// Turns the scroll panel plus row position into the screen-centred, downward-y
				// coordinates the other icons use.
				Vector3 newPos = new Vector3(scrollPos.x+Screen.width/2,(Screen.height/2)-scrollPos.y,-1);
				m_DraggedIcon.setPosition(newPos);
				m_DraggedIcon.setDepth(DRAG_DEPTH);
				//replace the translucent list thing
				m_ListItems[loop].m_Icon = selectedIcon;
				m_lastMousePos = CGame.getPointerPos();
				m_touchDownPos = m_lastMousePos;
				break;
				
			}
		}
	}
	/// <summary>
	/// Created once on first read and cached in m_iconBackground.
	/// </summary>
	public Material BackgroundMaterial
	{
		get
		{		
			if(m_iconBackground==null)
	        {
	            CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
	            Texture2D mat = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
	            m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
	            m_iconBackground.SetTexture("_MainTex", mat);
	        }
	        return m_iconBackground;
		}
	}
	Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
	/// <summary>
	/// One atlas serves every sprite; texName is not used.
	/// </summary>
	public Texture2DAtlasManager GetAtlasForSprite(string texName)
	{
		return m_iconAtlasManager;
	}
	bool m_bFirstUpdate = true;
	/// <summary>
	/// Queues the background, every usable item's icon for the player's gender and every skill icon
	/// under "Icons/", then builds the atlas once. A missing skill icon name becomes an empty
	/// entry.
	/// </summary>
	void FillAtlasManager()
	{
		List<string> inventList = new List<string>();
		List<string> skillList = new List<string>();
		for (int loop = 0; loop < m_game.m_playersInvent.m_InventoryItems.Count; loop++)
        {
            CItem tempItem = m_game.m_playersInvent.m_InventoryItems[loop];
            CItemTemplate itemTemp = tempItem.m_itemTemplate;
            if (itemTemp == null)
            {
                CUtilities.logDebug("can't find template "+tempItem.m_ServerInventoryID);
                continue;
            }

            if (itemTemp.isUsable())
            {
				inventList.Add(tempItem.m_itemTemplate.getIconImage(m_currentGender));     	
			}	
		}
		for (int loop = 0; loop < m_game.GetPlayer().m_Skills.Count; loop++)
        {
            CSkill tempSkill = m_game.GetPlayer().m_Skills[loop];
            string itemIcon = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(tempSkill.GetTemplate().GetSkillID());
			if(itemIcon==null)
			{
				itemIcon=string.Empty;
			}
			//get rid of the .png as its appended in the manager
			if(itemIcon.Length>4)
			{
				itemIcon = itemIcon.Substring(0,itemIcon.Length-4);
			}
			skillList.Add(itemIcon);        
		}
		//load the overlay for the item page which each icon
		List<string> tempTextureList = new List<string>();
		tempTextureList.Add("inv_rightboxiconbg");
		
		tempTextureList.AddRange(inventList);
		tempTextureList.AddRange(skillList);
		for(int loop = 0; loop<tempTextureList.Count;loop++)
		{
			m_iconAtlasManager.AddTextureNameToLoadList("Icons/"+tempTextureList[loop]);
		}
		m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
	}
	
	/// <summary>
	/// Rebuilds whichever list is visible, recreating an open skill popup when skills are shown,
	/// and always rebuilds the slot grid.
	/// </summary>
	internal void Refresh()
	{
		//refresh the skill points - to ensure the correct number are shown when you have levelled up
		int sp = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
		UILabel lbl = m_lblSkillPoints.GetComponent<UILabel>();
		lbl.text = "Skill Points : "+sp;
		if(m_ListVisible==ListVisible.Skills)
		{
			buildSkillsList();
			if(m_skillPopup!=null)
			{
				restartPopup();		
			}
		}
		else
		{
			buildItemsList();
		}
		buildCurrentHudPage();
		
		
	}
	/// <summary>
	/// Refresh runs first, so a skill popup is recreated before it is destroyed here; when both
	/// popups exist only the item popup is closed.
	/// </summary>
	public void closePopup()
	{
		Refresh();
		if(m_itemPopup!=null)
		{
			m_itemPopup.Destroy();
			m_itemPopup=null;
		}
		else if(m_skillPopup!=null)
		{
			m_skillPopup.Destroy();
			m_skillPopup=null;
		}
	}
	
	/// <summary>
	/// Reads the icon ID and equip state before destroying the popup, then rebuilds it with the
	/// same settings and fresh skill data; an item popup is only closed.
	/// </summary>
	public void restartPopup()
	{
		if(m_skillPopup!=null)
		{
			int iconID = m_skillPopup.getIcon();
			bool equipable = m_skillPopup.getEquipable();
			m_skillPopup.Destroy();
			m_skillPopup=null;
			//refresh the popup
			CSkill skill = m_game.m_thePlayer.getSkillWithID(iconID);
			m_skillPopup = new CSkillPopup(m_game,m_pnlMain,skill,0,0,iconID,BOX_SIZE);
			m_skillPopup.setLayer(10);
			m_skillPopup.showNo(false);
			m_skillPopup.showYes(false);
			m_skillPopup.showUpgradeLabel(false);
			m_skillPopup.showIcon(true);
			m_skillPopup.showEquip(equipable);//the initial setting
	
			//show upgrade if there are skill points
			int iSkillPointsSpare = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
			skill = m_game.m_thePlayer.getSkillWithID(iconID);
			m_skillPopup.setDescription(skill,skill.GetCompiledLevel());
			if(skill.m_Level<skill.GetMaxLevel()&&iSkillPointsSpare>0)
			{
				m_skillPopup.showUpgrade(true);
			}
			else
			{
				m_skillPopup.showUpgrade(false);	
			}
		}
		else if(m_itemPopup!=null)
		{
			m_itemPopup.Destroy();
			m_itemPopup = null;
		}
	}
	
	
	
	/// <summary>
	/// Empties the first slot holding this server ID; nothing happens when no slot holds it.
	/// </summary>
	public void unEquipSelectedItem(int serverID)
	{
		//get the index
		int slotNum = getSlotForIconInCurrentSet(serverID);
		if(slotNum!=-1)
		{
			//replace the item
			CHudItem newLHSitem = new CHudItem(ICON_TYPE.NONE,slotNum,-1);
			m_currentSlotSet.SetSlot(slotNum,newLHSitem);
			buildCurrentHudPage();
			
		}
	}
	
	/// <summary>
	/// Puts the entry into the first NONE slot; if none is empty, foundPos stays 0 and slot 0 is
	/// replaced. The slot type comes from whichever popup is open.
	/// </summary>
	public void equipSelectedItem(int serverID)
	{
		
		CUtilities.logDebug("slotting new item "+serverID);
		//find the first blank slot
		int foundPos = 0;
		for(int loop=0;loop<m_currentSlotSet.GetNumSlotsInSet();loop++)
		{
			if(m_currentSlotSet.GetSlot(loop).m_itemType==ICON_TYPE.NONE)
			{
				foundPos = loop;
				break;
			}
		}
		//it has to be on the slot list
		CHudItem newLHSitem = null;
		if(m_itemPopup != null)
		{
			newLHSitem = new CHudItem(ICON_TYPE.CONSUMABLE,foundPos,serverID);
		}
		else if(m_skillPopup != null)
		{
			newLHSitem = new CHudItem(ICON_TYPE.SKILL,foundPos,serverID);
		}
		m_currentSlotSet.SetSlot(foundPos,newLHSitem);
		
		buildCurrentHudPage();
	}
	public void sellSelectedItem(int serverID)
	{
		
	}
	public void buySelectedItem(int serverID)
	{
	}
	/// <summary>
	/// Uses the item on the player's current character target; nothing happens if the item or
	/// player is missing.
	/// </summary>
	public void useSelectedItem(int serverID)
	{	
		CCharacter tempChar = null;
		CItem myItem = m_game.m_playersInvent.getItemFromServerID(serverID);
		if(m_game.m_thePlayer!=null&&myItem!=null)
		{
			tempChar = m_game.m_thePlayer.GetCharacterTarget();
			m_game.m_thePlayer.UseItem(tempChar, myItem);
		}
	}
	public void dropSelectedItem(int serverID)
	{
	}
	public void backToPremiumPopup(int serverID)
	{
	}
}
