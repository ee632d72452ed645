/*
 * Lays out one icon per active status effect in a centred grid, eight per row, under the grid's
 * own root object, and shows a single detail popup for a pressed icon. UpdateStatusEffects marks
 * every existing icon unneeded, then reuses or creates an icon for each effect keyed by template
 * ID and places it. It then destroys whatever is still marked. SetUpForPlayerEffects or
 * SetUpForTargetEffects must run first, since they fill the size and start fields the layout
 * reads. Each update refreshes the open popup from the new list, or closes it when its effect is
 * gone.
 */
using UnityEngine;
using System.Collections.Generic;

internal class StatusEffectGrid : IStatusPopupHolder, IIconProcessor
{
	/// <summary>
	/// Sets the row and column split, while m_numInRows sets the centring width; if they differ the
	/// grid is no longer centred.
	/// </summary>
	private int numberOfEffectsPerLine = 8;

	private CController m_controller;
	private List<StatusEffectIcon> m_statusIcons = new List<StatusEffectIcon>();
	private GameObject m_rootObject;
	private GameObject m_statusDetailsTemplate;
	private GameObject m_parent;
	/// <summary>
	/// When true, later rows are placed above the first row instead of below it.
	/// </summary>
	private bool m_ascending = false;

	private StatusEffectBox m_statusPopup;
	private List<CCharacterStatusEffect> m_statusEffects;
	
	private float m_statusEffectWidth;
	private float m_statusEffectPad;
	private float m_numInRows;
	private float m_totalWidth;
	private float m_statusEffectStartX;
	private float m_statusEffectStartY;
	
	/// <summary>
	/// Base sizes, multiplied by CController.m_uiScaling in the setup methods; the scaled width
	/// also becomes each icon's texture and collider size.
	/// </summary>
	private float HW_C_HUD_STATUS_EFFECT_WIDTH = 25f;
	private float HW_C_HUD_STATUS_EFFECT_START_X = 130f;
	private float HW_C_HUD_STATUS_EFFECT_START_Y = 32f;
	private float HW_C_HUD_STATUS_EFFECT_PADDING = 3f;
	private float HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW = 8f;
	
	internal StatusEffectGrid(bool ascending, GameObject parent, CController controller)
	{
		m_rootObject = new GameObject();
		m_ascending = ascending;
		
		m_rootObject.name = "objStatusEffectGrid";
		m_rootObject.transform.parent = parent.transform;
		m_rootObject.layer = parent.layer;
		
		m_rootObject.transform.localScale = new Vector3(1,1,1);
		
		m_rootObject.transform.localPosition = new Vector3(0,0,0);
		
		m_controller = controller;
		
		m_statusDetailsTemplate = (GameObject) Resources.Load("prefabs/pnlStatusWindow");
		m_parent = parent;
	}
	
	/// <summary>
	/// Any open popup is destroyed first, so at most one exists. The effect is looked up in the
	/// list from the last UpdateStatusEffects call. The HUD is notified whenever an icon matched,
	/// even if no effect was found and no popup was built.
	/// </summary>
	void IIconProcessor.IconPressed(GameObject gameObject)
	{
		// close any popup that is already open
		if (m_statusPopup != null)
		{
			m_statusPopup.Destroy();
			m_statusPopup = null;
		}
		
		StatusEffectIcon icon = getIcon(gameObject);
		if (icon != null)
		{
			int serverID = icon.m_server_id;
			
			CCharacterStatusEffect statusEffect = GetStatusEffectForID(serverID);
			if (statusEffect != null)
			{
				GameObject newPopup = (GameObject) GameObject.Instantiate(m_statusDetailsTemplate);
				m_statusPopup = newPopup.GetComponent<StatusEffectBox>();
				// The box is filled before it is parented under the grid's parent, not the grid
				// root, and is set at z -8, nearer than the icons' z of -1.
				SetUpForStatusEffect(m_statusPopup, statusEffect);
				m_statusPopup.transform.parent = m_parent.transform;
	
				m_statusPopup.transform.localScale = new Vector3(1, 1, 1);
				m_statusPopup.transform.localPosition = new Vector3(0, 0, -8);

			    CUtilities.SetLayerRecursively(m_statusPopup.gameObject, 10);
			}
			
			if (m_controller != null && m_controller.m_game != null)
			{
				m_controller.m_game.m_hud.StatusPopupOpened(this);
			}
		}
	}
	
	void IIconProcessor.IconUp(GameObject gameObject)
	{
	}
	
	void IIconProcessor.IconDragged(GameObject gameObject)
	{
	}
	
	void IIconProcessor.IconDragged(GameObject gameObject, Vector2 dragAmount)
	{
	}
	
	void IIconProcessor.IconClicked(GameObject gameObject)
	{
	}
	
	Material IIconProcessor.BackgroundMaterial
	{
		get { return null; }
	}
	
	Texture2DAtlasManager IIconProcessor.GetAtlasForSprite(string texName)
	{
		return null;
	}
	
	internal List<StatusEffectIcon> getListOfStatusIcons()
	{
		return m_statusIcons;
	}
	
	internal void ClearStatusEffectIcons()
	{
		for (int id = 0; id < m_statusIcons.Count; id++)
		{
			m_statusIcons[id].Destroy();
		}
		m_statusIcons.Clear();
	}
	
	internal void MarkAsNoLongerRequired()
	{
		for (int id = 0; id < m_statusIcons.Count; id++)
		{
			m_statusIcons[id].m_noLongerRequired = true;
		}
	}
	
	/// <summary>
	/// Walks backwards so that RemoveAt cannot shift an unchecked entry into the slot just checked.
	/// </summary>
	internal void ClearObsoleteStatusEffectIcons()
	{
		for (int id = m_statusIcons.Count - 1; id >= 0; id--)
		{
			if (m_statusIcons[id].m_noLongerRequired)
			{
				// remove from list
				m_statusIcons[id].Destroy();
				
				m_statusIcons.RemoveAt(id);
			}
		}
	}
	
	/// <summary>
	/// Centres a full row horizontally: with scaling 1, width 25 and pad 3, a row is 8 * 28 = 224
	/// wide, so on a 1024-wide screen the first centre is 512 - 112 + 12.5 = 412.5. Y is measured
	/// from the top: 8% down plus half an icon.
	/// </summary>
	internal void SetUpForPlayerEffects()
	{
		m_statusEffectWidth = HW_C_HUD_STATUS_EFFECT_WIDTH * CController.m_uiScaling;
		m_statusEffectPad = HW_C_HUD_STATUS_EFFECT_PADDING * CController.m_uiScaling;
		m_numInRows = HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW;
		
		m_totalWidth = m_numInRows * (m_statusEffectWidth + m_statusEffectPad);
		
		m_statusEffectStartX = Screen.width * (0.5f) - m_totalWidth * 0.5f + m_statusEffectWidth * 0.5f;	
		m_statusEffectStartY = Screen.height * 0.08f + m_statusEffectWidth * 0.5f;
		
		m_rootObject.name = "objPlayerStatusEffectGrid";
	}
	
	/// <summary>
	/// Same horizontal layout, but the first row sits 90% of the height down less half an icon,
	/// e.g. 768 * 0.9 - 12.5 = 678.7.
	/// </summary>
	internal void SetUpForTargetEffects()
	{
		m_statusEffectWidth = HW_C_HUD_STATUS_EFFECT_WIDTH * CController.m_uiScaling;
		m_statusEffectPad = HW_C_HUD_STATUS_EFFECT_PADDING * CController.m_uiScaling;
		m_numInRows = HW_C_HUD_STATUS_EFFECT_NUM_IN_ROW;
		
		m_totalWidth = m_numInRows * (m_statusEffectWidth + m_statusEffectPad);
		
		m_statusEffectStartX = Screen.width * (0.5f) - m_totalWidth * 0.5f + m_statusEffectWidth * 0.5f;	
		m_statusEffectStartY = Screen.height * 0.9f - m_statusEffectWidth * 0.5f;
		
		m_rootObject.name = "objTargetStatusEffectGrid";
	}
	
	internal void UpdateStatusEffects(List<CCharacterStatusEffect> statusEffects)
	{
		m_statusEffects = statusEffects;

		float sTotalWidth = m_totalWidth;
		float sStatusEffectWidth = m_statusEffectWidth;
		float sStatusEffectStartX = m_statusEffectStartX;
		float sStatusEffectStartY = m_statusEffectStartY;
		float sStatusEffectPad = m_statusEffectPad;
		
		// Icons matched below are unmarked again; the sweep after the loop destroys the rest.
		MarkAsNoLongerRequired();
		
		// A null list removes every icon and closes the popup.
		if (statusEffects == null)
		{
			ClearObsoleteStatusEffectIcons();
	
			if (m_statusPopup != null)
			{
				m_statusPopup.Destroy();
				m_statusPopup = null;
			}
			
			return;
		}

		for (int i = 0; i < statusEffects.Count; i++)
		{
			CCharacterStatusEffect statusEffect = statusEffects[i];

			CStatusEffectLevel effectLevel = statusEffect.GetEffectLevel();
			int level_templateID = -1;
			double level_duration = 0;
			if (effectLevel != null)
			{
				level_templateID = effectLevel.m_templateID;
				level_duration = effectLevel.m_duration;
			}
		
			int row = 0;
			
			// Both operands are int, so the division already truncates: effect 10 lands in row 1,
			// column 2.
			row = (int) Mathf.Floor(i / numberOfEffectsPerLine);
			
			int column = i % numberOfEffectsPerLine;
			
			// Slots step by width plus pad; at 28 per step, effect 10 sits 56 right of the start
			// and 28 below it, or 28 above when m_ascending is set.
			float statusEffectX = sStatusEffectStartX + (sStatusEffectWidth + sStatusEffectPad) * column;
			float statusEffectY = sStatusEffectStartY + (sStatusEffectWidth + sStatusEffectPad) * row;
			
			if (m_ascending)
			{
				statusEffectY = sStatusEffectStartY - (sStatusEffectWidth + sStatusEffectPad) * row;
			}
			
			float alpha = 1;
			
			StatusEffectIcon icon = null;
			// Icons are keyed by template ID, so two effects sharing a template share one icon,
			// left at the later effect's slot.
			for (int statusEffectIcon = 0; statusEffectIcon < m_statusIcons.Count; statusEffectIcon++)
			{
				if (m_statusIcons[statusEffectIcon].m_server_id == statusEffect.m_statusEffectTemplate.m_ID)
				{
					icon = m_statusIcons[statusEffectIcon];
					
					// check parent
					icon.CheckParent(m_rootObject);
					
					// Clearing the flag keeps this icon out of the sweep at the end of the update.
					icon.m_noLongerRequired = false;
					break;
				}
			}
			
			if (icon == null)
			{
				icon = new StatusEffectIcon(this, m_controller, statusEffect, m_rootObject, sStatusEffectWidth);
				
				m_statusIcons.Add( icon );
			}
			
			// The position is in top-down screen coordinates; setPosition converts it to local
			// space.
			icon.setPosition(new Vector3(statusEffectX, statusEffectY, -1));
		}
		
		ClearObsoleteStatusEffectIcons();
		
		// The popup is matched to the new list by the template ID it was opened with.
		if (m_statusPopup != null)
		{
			// find the status effect again
			int id = m_statusPopup.StatusEffectID;
			CCharacterStatusEffect foundStatusEffect = null;
			for (int i = 0; i < statusEffects.Count && foundStatusEffect == null; i++)
			{
				CCharacterStatusEffect statusEffect = statusEffects[i];
				
				if (statusEffect.m_statusEffectTemplate.m_ID == id)
				{
					foundStatusEffect = statusEffect;
				}
			}
			
			if (foundStatusEffect != null)
			{
				UpdateBoxForStatusEffect(m_statusPopup, foundStatusEffect);
			}
			else
			{
				m_statusPopup.Destroy();
				m_statusPopup = null;
			}
		}
	}
	
	// When a status effect icon has been pressed we need to generate the following description:
	void SetUpForStatusEffect(StatusEffectBox effectDetails, CCharacterStatusEffect statusEffect)
	{		
		// The info is looked up by the level's template ID, while the icon and popup are keyed by
		// m_statusEffectTemplate.m_ID.
		CStatusEffectLevel effectLevel = statusEffect.GetEffectLevel();
		int level_templateID = -1;
		if (effectLevel != null)
		{
			level_templateID = effectLevel.m_templateID;
		}
		
		// With no level the ID stays -1 and the lookup returns null; the box is then left without
		// data.
		CStatusEffectInfo sEffectInfo = m_controller.m_game.GetStatusManager().GetStatusEffectInfoForID(level_templateID);
		if (sEffectInfo == null)
		{
			return;
		}
			
		int iconID = sEffectInfo.m_iconID;
		string icon = m_controller.m_game.GetSkillTemplateManager().getSkillIconFilenameForIconID(iconID);
		// Without an icon filename the box also gets no data.
		if (icon != null)
		{
			// remove extension "png"
			icon = icon.Replace(".png", string.Empty);
				
			// get name for status effect
			string name = statusEffect.m_statusEffectTemplate.m_name;
				
			// get description
			string description = sEffectInfo.GetDescription(m_controller.m_game, statusEffect);
			
			// set data
			effectDetails.SetData(this, m_controller.m_game.m_hud.Strings, m_controller, icon, name, description, statusEffect.GetExpiryTime(), statusEffect.m_statusEffectTemplate.m_ID);
		}
	}
	
	/// <summary>
	/// Same lookup as SetUpForStatusEffect, but refreshes an existing box through UpdateData
	/// instead of wiring it up with SetData.
	/// </summary>
	void UpdateBoxForStatusEffect(StatusEffectBox effectDetails, CCharacterStatusEffect statusEffect)
	{		
		CStatusEffectLevel effectLevel = statusEffect.GetEffectLevel();
		int level_templateID = -1;
		if (effectLevel != null)
		{
			level_templateID = effectLevel.m_templateID;
		}
		
		CStatusEffectInfo sEffectInfo = m_controller.m_game.GetStatusManager().GetStatusEffectInfoForID(level_templateID);
			
		if (sEffectInfo == null)
		{
			return;
		}
		int iconID = sEffectInfo.m_iconID;
		string icon = m_controller.m_game.GetSkillTemplateManager().getSkillIconFilenameForIconID(iconID);
		if (icon != null)
		{
			// remove extension "png"
			icon = icon.Replace(".png", string.Empty);
				
			// get name for status effect
			string name = statusEffect.m_statusEffectTemplate.m_name;
				
			// get description
			string description = sEffectInfo.GetDescription(m_controller.m_game, statusEffect);
			
			// set data
			effectDetails.UpdateData(icon, name, description, statusEffect.m_statusEffectTemplate.m_ID, statusEffect.GetExpiryTime());
		}
	}
	
	/// <summary>
	/// Matches on the image child, which carries the collider and IconHandler and so is the object
	/// a press reports.
	/// </summary>
	internal StatusEffectIcon getIcon(GameObject gameObject)
	{
		for (int id = 0; id < m_statusIcons.Count; ++id)
		{
			StatusEffectIcon icon = m_statusIcons[id];
			if (icon.m_ImageObject == gameObject)
			{
				return icon;
			}
		}
		
		return null;
	}
	
	internal StatusEffectIcon getIconForStatusEffect(CCharacterStatusEffect statusEffect)
	{
		for (int id = 0; id < m_statusIcons.Count; ++id)
		{
			StatusEffectIcon icon = m_statusIcons[id];
			if (icon.m_server_id == statusEffect.m_statusEffectTemplate.m_ID)
			{
				return icon;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Uses the list stored by the last UpdateStatusEffects call; before any call, or after a null
	/// list, it returns null.
	/// </summary>
	CCharacterStatusEffect GetStatusEffectForID(int serverID)
	{
		if (m_statusEffects != null)
		{
			for (int i = 0; i < m_statusEffects.Count; i++)
			{
				CCharacterStatusEffect statusEffect = m_statusEffects[i];
				if (statusEffect.m_statusEffectTemplate.m_ID == serverID)
				{
					return statusEffect;
				}
			}
		}
		
		return null;
	}
	
	internal void CloseActivePopup()
	{
		if (m_statusPopup != null)
		{
			m_statusPopup.Destroy();
			m_statusPopup = null;
		}
	}
	
	/// <summary>
	/// Clears the reference only for the current popup, so an older box closing cannot drop a newer
	/// one.
	/// </summary>
	public void PopupClosed(StatusEffectBox effectBox)
	{
		if (m_statusPopup == effectBox)
		{
			m_statusPopup = null;
		}
	}
}
