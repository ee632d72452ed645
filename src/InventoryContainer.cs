/*
 * Lays out a scrolling grid of item icons inside a clipped UIPanel and maps screen positions back
 * to grid slots. SetUp supplies the panel, container and owner; Resize then derives the column
 * count, slot pitch, start position and clip range from the screen size and UI scaling;
 * RefreshInventory rebuilds the icon lists from an item list. Icons are reused by server id while
 * their texture still matches, items failing the current filter keep hidden icons in a second
 * list, and the grid is padded with background slots to whole rows. Leftover unmatched icons are
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

class InventoryContainer
{
	UIPanel m_panel;
	GameObject m_container;
	UIFont m_font;
	IIconProcessor m_owner;

	float BOX_SIZE = 48.0f;
	float BOX_SEPARATION = 12.0f;						// must be the same as the gap in SetImagePositionY
	/// <summary>
	/// Scaled distance between neighbouring slot centres (slot plus gap), set by Resize; the 1.0
	/// only holds until the first Resize.
	/// </summary>
	float SCALED_BOX_SEPARATION = 1.0f;
	bool m_allowGapResize = false;
	bool m_completeRow = false;

	List<CIcon> m_iconList = new List<CIcon>();		
	List<CIcon> m_inactiveIcons = new List<CIcon>();
	GENDER m_inventoryGender = GENDER.GENDER_MALE;
	int m_depth = 1;
	
	FILTER_TYPE	m_inventFilter = FILTER_TYPE.NONE;

	public InventoryContainer()
	{				
	}

	internal void setBoxSeperation(float changeTo)
	{
		BOX_SEPARATION = changeTo;
	}

	internal FILTER_TYPE InventFilter
	{
		get { return m_inventFilter; }
		set { m_inventFilter = value; }
	}

	internal float BoxSize
	{
		set { BOX_SIZE = value; }
	}

	internal float BoxSeparation
	{
		set { BOX_SEPARATION = value; }
	}

	internal bool AllowGapResize
	{
		set { m_allowGapResize = value; }
	}

	internal int Depth
	{
		set { m_depth = value; }
	}

	Vector2 m_inventoryStartPosition = new Vector2(0.0f, 0.0f);

	/// <summary>
	/// Resize recomputes m_numColumns and m_minRows; m_maxColumns caps the column count, and zero
	/// or below means no cap.
	/// </summary>
	int m_maxColumns = 6;
	int m_numColumns = 3;
	int m_minRows = 4;

	internal void setMaxColumns(int changeTo)
	{
		m_maxColumns = changeTo;
	}

	internal void setMinRows(int changeTo)
	{
		m_minRows = changeTo;
	}

	internal List<CIcon> IconList
	{
		get { return m_iconList; }
	}

	internal void SetUp(GameObject container, UIPanel panel, IIconProcessor owner, GENDER gender, UIFont font)
	{
		m_panel = panel;
		m_container = container;
		m_inventoryGender = gender;
		m_owner = owner;
		m_font = font;
	}

	internal void Resize(float defaultStartX, float defaultStartY, float defaultWidth, float defaultHeight)
	{
		// Example at scaling 1 with slot 48, gap 12, Screen.width 800, defaultStartX 0.1 and
		// defaultWidth 0.45: pitch 60, start x 80 + 30 = 110, panel width 360, so 6 columns,
		// within the default cap.
		SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
		float BOX_WIDTH = BOX_SIZE * CController.m_uiScaling;
		float columnSeparation = BOX_SEPARATION * CController.m_uiScaling;

		m_inventoryStartPosition.x = defaultStartX * Screen.width + SCALED_BOX_SEPARATION / 2.0f;
		m_inventoryStartPosition.y = defaultStartY * Screen.height + SCALED_BOX_SEPARATION / 2.0f;

		float extraSpace = m_inventoryStartPosition.x - SCALED_BOX_SEPARATION / 2.0f;
		float screenWidth = extraSpace + Screen.width * defaultWidth;
		float PanelWidth = screenWidth - extraSpace;

		m_numColumns = (int)(Mathf.Floor(PanelWidth / SCALED_BOX_SEPARATION));

		if (m_maxColumns > 0 && m_numColumns > m_maxColumns)
		{
			m_numColumns = m_maxColumns;
		}

		// Spreads leftover width evenly over numColumns + 1 gaps, floored to whole pixels; e.g.
		// width 370 with 6 slots of 48 leaves 82, a gap of 11 and a pitch of 59. The start
		// position is not recomputed.
		if (m_allowGapResize)
		{
			float columnWidth = m_numColumns * (BOX_SIZE * CController.m_uiScaling);
			float gap = PanelWidth - columnWidth;
			SCALED_BOX_SEPARATION = (int)(System.Math.Floor((gap / (m_numColumns + 1))));
			SCALED_BOX_SEPARATION += BOX_WIDTH;
		}

		// Span from the first slot's left edge to the last slot's right edge: 6 columns at pitch
		// 60 and slot 48 give 348.
		float PanelWidthWithGaps = (m_numColumns - 1) * SCALED_BOX_SEPARATION + BOX_SIZE * CController.m_uiScaling; 
		float PanelHeightUsed = (Screen.height * defaultHeight);

		// Clip centre in coordinates with the origin at screen centre and y up: the first slot's
		// left or top edge is the start minus half a slot, moved inward by half the used width or
		// height.
		float inventoryX  = m_inventoryStartPosition.x - Screen.width / 2 + PanelWidthWithGaps / 2.0f - ((BOX_SIZE * CController.m_uiScaling)/2.0f);
		float inventoryY = (Screen.height / 2) - m_inventoryStartPosition.y - PanelHeightUsed / 2.0f + ((BOX_SIZE * CController.m_uiScaling) / 2.0f);

		m_panel.clipRange = new Vector4(inventoryX, inventoryY, PanelWidthWithGaps, PanelHeightUsed);

		// One extra gap is added because the last row needs no trailing gap; height 300, gap 12,
		// pitch 60 gives floor(312 / 60) = 5 rows.
		m_minRows = (int)(Mathf.Floor((PanelHeightUsed + columnSeparation) / SCALED_BOX_SEPARATION));
	}

	/// <summary>
	/// Puts an empty background icon in the detached icon's slot (icon.m_index) so the grid keeps
	/// its shape, then moves the detached icon to z -15, keeping its x and y.
	/// </summary>
	internal void DetatchIcon(CIcon icon, UIPanel newPanel, GameObject newContainer)
	{
		if (newPanel != null)
		{
			icon.select(newPanel.gameObject);
		}
		CIcon bgIcon = new CIcon (m_owner, string.Empty, m_container, "inv_rightboxiconbg", -1, 0, 
									-1, ICON_TYPE.NONE, BOX_SIZE * CController.m_uiScaling, m_font, true);
		bgIcon.setPosition (icon.m_pos);
		m_iconList [icon.m_index] = bgIcon;
		Vector3 pos = icon.GetPosition ();
		icon.setPosition (new Vector3(pos.x, pos.y, -15));
	}

	internal CIcon GetIconAtIndex(int index)
	{
		if (m_iconList.Count > index)
		{
			return m_iconList[index];
		}
		return null;
	}

	/// <summary>
	/// The slot is taken from icon.m_index, not the index argument, which is only checked against
	/// the list length; the incoming icon takes the old icon's position and the old icon is
	/// returned for the caller.
	/// </summary>
	internal CIcon ReplaceIconAtIndex(CIcon icon, int index)
	{
		CIcon replacedIcon = null;
		if (m_iconList.Count > index)
		{
			int serverID = icon.m_server_id;

			int iconArrayIndex = icon.m_index;

			icon.deSelect(m_container, m_panel.gameObject);
			Vector3 position = m_iconList[iconArrayIndex].GetPosition();

			icon.setPosition(position);
			replacedIcon = m_iconList[iconArrayIndex];

			m_iconList[iconArrayIndex] = icon;
		}
		return replacedIcon;
	}

	internal bool IconWithinInventory(CIcon icon)
	{
		Vector3 iconPosition = icon.getLocalPosition();
		// Adding the parent's local position brings the icon into the same space as the
		// panel-offset clip region tested next.
		Transform bgTransform = icon.RootObject.transform.parent;

		iconPosition += bgTransform.localPosition;

		return ScreenPositionWithinInventory(iconPosition);
	}

	internal CIcon getIconWithServerID(int serverID)
	{
		for (int i = 0; i < m_iconList.Count; i++)
		{
			if (m_iconList[i].m_server_id == serverID)
			{
				return m_iconList[i];
			}
		}

		return null;
	}

	internal bool ScreenPositionWithinInventory(Vector3 position)
	{
		float maxX = 0.0f, minX = 0.0f, maxY = 0.0f, minY = 0.0f;

		float iconSize = BOX_SIZE * CController.m_uiScaling;
		bool withinInventory = false;

		// The clip region is shifted by the panel's local position and tested as a centred
		// rectangle; the left edge allows half an icon of overlap, while y and the right edge test
		// the point itself.
		Vector4 clipper = m_panel.finalClipRegion;

		Vector3 c = m_panel.gameObject.transform.localPosition;

		clipper.x += c.x;
		clipper.y += c.y;

		minX = clipper.x - clipper.z/2.0f;
		maxX = clipper.x + clipper.z/2.0f;
		minY = clipper.y - clipper.w/2.0f;
		maxY = clipper.y + clipper.w/2.0f;

		if (position.x + (iconSize / 2.0f) > minX && position.y > minY && 
			    position.x < maxX && position.y < (maxY))
		{
			withinInventory = true;
		}

		return withinInventory;
	}

	internal int GetIndexAtScreenPosition(Vector2 screenPos, float scrollOffset)
	{
		int index = -1;

		Vector3 point = screenPos;

		// Inverts the RefreshInventory layout: adding half a pitch and dividing gives column and
		// row, with scrollOffset added to y. Start (110, 110), pitch 60, point (175, 150), no
		// scroll: column 95 / 60 = 1, row 70 / 60 = 1, so index 7 with 6 columns.
		if (point.x > m_inventoryStartPosition.x - SCALED_BOX_SEPARATION / 2.0f && point.y > m_inventoryStartPosition.y - SCALED_BOX_SEPARATION / 2.0f)
		{
			int xRow = (int)((point.x - m_inventoryStartPosition.x + SCALED_BOX_SEPARATION / 2.0f) / SCALED_BOX_SEPARATION);
			int yRow = (int)((point.y - m_inventoryStartPosition.y + SCALED_BOX_SEPARATION / 2.0f + scrollOffset) / SCALED_BOX_SEPARATION);

			index = xRow + yRow * m_numColumns;

			if (index >= m_iconList.Count)
			{
				index = -1;
			}
		}

		return index;
	}

	internal void RefreshInventory(List<CItem> invList)
	{
		// Works on copies: reused icons are removed from them, so whatever remains at the end
		// matched no current item, or had a changed image, and is destroyed.
		List<CIcon> tmpInventoryIcons = new List<CIcon>(m_iconList);
		List<CIcon> tmpInactiveIcons = new List<CIcon>(m_inactiveIcons);

		List<CIcon> moveToInactiveInventoryList = new List<CIcon>();
		List<CIcon> moveToActiveInventoryList = new List<CIcon>();

		m_iconList.Clear();
		m_inactiveIcons.Clear();			

		FILTER_TYPE myFilter = m_inventFilter;

		int iconCount = 0;
		for (int i = 0; i < invList.Count; i ++)
		{
			CItem item = invList[i];
			
			CItemTemplate itemTemplate = item.m_itemTemplate;

			// Items without a template get no icon, visible or hidden, and take no slot.
			if (itemTemplate == null)
			{
				CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
				continue;
			}						  
			
			CUtilities.logDebug("item = " + item.getItemName());
			bool passesFilter = false;
			switch(myFilter)
			{
				case FILTER_TYPE.NONE:
				case FILTER_TYPE.WEAPONS:
				break;
			}

			if (myFilter == FILTER_TYPE.NONE)
			{
				passesFilter = true;
			}
			else if (myFilter == FILTER_TYPE.WEAPONS)
			{
				if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_WEAPON)
				{
					passesFilter = true;
				}
			}
			else if (myFilter == FILTER_TYPE.ARMOUR)
			{
				if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || 
					itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || 
					itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || 
					itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || 
					itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS
					)
				{
					passesFilter = true;
				}
			}		
			else if (myFilter == FILTER_TYPE.OTHER)
			{
				// Relies on enum order: every slot from SLOT_RING_1 upward counts, plus
				// unequipable items.
				if (itemTemplate.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_RING_1 || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
				{
					passesFilter = true;
				}
			}
		
			if (passesFilter)
			{			
				// Visible copies are searched before hidden ones; a match is reused only if its
				// texture is still the item's icon image, otherwise a new icon is made and the old
				// one stays in the copy to be destroyed.
				List<CIcon> activeList = tmpInventoryIcons;
				CIcon icon = CIcon.GetIconForServerID(item.m_ServerInventoryID, tmpInventoryIcons);
				if (icon == null)
				{
					icon = CIcon.GetIconForServerID(item.m_ServerInventoryID, tmpInactiveIcons);
					activeList = tmpInactiveIcons;
				}
				if (icon != null)
				{
					string imageName = item.m_itemTemplate.getIconImage(m_inventoryGender);
					if (icon.m_textureName == imageName)
					{
						activeList.Remove(icon);

						CUtilities.logDebug("Item = " + item.getItemName() + "| Number now is " + item.m_number);
						icon.SetNumber(item.m_number);
						icon.m_index = iconCount;
						if (activeList == tmpInactiveIcons)
						{
							// Icons returning from the hidden list are shown at once only for the
							// first 15 slots; later ones are shown after padding.
							if (iconCount < 15)
							{
								icon.SetActive(true);
							}
							else
							{
								moveToInactiveInventoryList.Add(icon);
							}
						}
					}
					else
					{
						icon = null;
					}
				}

				if (icon == null)
				{
					icon = new CIcon(m_owner, 
										item.m_itemTemplate.getIconImage(m_inventoryGender), 
										m_container,
										"inv_rightboxiconbg",
										iconCount, 
										item.m_number, 
										item.m_ServerInventoryID, 
										ICON_TYPE.INVENTORY,
										BOX_SIZE * CController.m_uiScaling,
										m_font,
										true);
					icon.setDepth(m_depth);

					CUtilities.logDebug("creatin new for m_inventoryIcons");
				}
				// Slots fill row by row: with 6 columns, slot 7 sits one pitch right and one pitch
				// down from the start.
				icon.setPosition(new Vector3(m_inventoryStartPosition.x + (iconCount % m_numColumns) * SCALED_BOX_SEPARATION, m_inventoryStartPosition.y + (iconCount / m_numColumns) * SCALED_BOX_SEPARATION, -2.0f));
				
				iconCount ++;
				m_iconList.Add(icon);
			}
			else
			{
				// Filtered-out items still get an icon, kept hidden; a visible icon that now fails
				// the filter is reused and hidden at the end.
				List<CIcon> activeList = tmpInactiveIcons;
				CIcon icon = CIcon.GetIconForServerID(item.m_ServerInventoryID, tmpInactiveIcons);
				if (icon == null)
				{
					icon = CIcon.GetIconForServerID(item.m_ServerInventoryID, tmpInventoryIcons);
					activeList = tmpInventoryIcons;
				}
				if (icon != null)
				{
					string imageName = item.m_itemTemplate.getIconImage(m_inventoryGender);
					if (icon.m_textureName == imageName)
					{
						activeList.Remove(icon);
						icon.SetNumber(item.m_number);
						icon.m_index = iconCount;

						if (activeList == tmpInventoryIcons)
						{
							moveToActiveInventoryList.Add(icon);
						}
					}
					else
					{
						icon = null;
					}
				}

				if (icon == null)
				{
					CUtilities.logDebug("creatin new for m_inventoryInactiveIcons");
					icon = new CIcon(m_owner, 
										item.m_itemTemplate.getIconImage(m_inventoryGender), 
										m_container,
										"inv_rightboxiconbg",
										iconCount, 
										item.m_number, 
										item.m_ServerInventoryID, 
										ICON_TYPE.INVENTORY,
										BOX_SIZE * CController.m_uiScaling,
										m_font,
										true);
					icon.setDepth(m_depth);
					icon.SetActive(false);
				}
				m_inactiveIcons.Add(icon);
			}
		}

		// Pads until there are at least m_minRows rows and the last row is full: 6 columns, 4
		// minimum rows and 26 items need 4 more, ending at 30.
		while (iconCount < (m_minRows * m_numColumns) ||
			   iconCount % m_numColumns != 0)
		{
			string imgName = "inv_rightboxiconbg";
			// A leftover server id -1 icon is reused only if it has no item texture and the same
			// background; otherwise it stays in the copy and is destroyed.
			CIcon icon = CIcon.GetIconForServerID(-1, tmpInventoryIcons);
			if (icon != null)
			{
				if (icon.m_textureName == null && icon.m_backgroundFileName == imgName)
				{
					tmpInventoryIcons.Remove(icon);
					icon.m_index = iconCount;
				}
				else
				{
					icon = null;
				}
			}

			if (icon == null)
			{
				icon = new CIcon(m_owner, 
									string.Empty, 
									m_container,
									imgName ,
									iconCount, 
									1, 
									-1, 
									ICON_TYPE.NONE,
									BOX_SIZE * CController.m_uiScaling,
									m_font,
									true);
			}

			icon.setPosition(new Vector3(m_inventoryStartPosition.x + (iconCount % m_numColumns) * SCALED_BOX_SEPARATION, m_inventoryStartPosition.y + (iconCount / m_numColumns) * SCALED_BOX_SEPARATION, -2.0f));
			iconCount++;
			m_iconList.Add(icon);
		}

		for (int i = 0; i < moveToInactiveInventoryList.Count; i++)
		{
			moveToInactiveInventoryList[i].SetActive(true);
		}

		for (int i = 0; i < tmpInventoryIcons.Count; i ++)
		{
			tmpInventoryIcons[i].Destroy();
		}
		for (int i = 0; i < tmpInactiveIcons.Count; i ++)
		{
			tmpInactiveIcons[i].Destroy();
		}
		for (int i = 0; i < moveToActiveInventoryList.Count; i++)
		{
			moveToActiveInventoryList[i].SetActive(false);
		}
	}

	internal CIcon GetIconForGameObject(GameObject gameObject)
	{
		for (int i = 0; i < m_iconList.Count; i ++)
		{
			if (m_iconList[i].m_ImageObject == gameObject)
			{
				return m_iconList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Both lists end empty, so a later RefreshInventory creates every icon anew.
	/// </summary>
	internal void DestroyIcons()
	{
		for (int i = 0; i < m_iconList.Count; i ++)
		{
			m_iconList[i].Destroy();
		}
		m_iconList.Clear();
		for (int i = 0; i < m_inactiveIcons.Count; i ++)
		{
			m_inactiveIcons[i].Destroy();
		}
		m_inactiveIcons.Clear();
	}
}
