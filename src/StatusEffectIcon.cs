// This represents an status effect icon
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One status effect icon: a root object placed in the grid and, when a texture is found, a child
/// image object with a texture, collider, button and an IconHandler that forwards input to the
/// owning processor.
/// </summary>
internal class StatusEffectIcon
{
	private GameObject m_rootObject;
	private UISprite m_FilledSprite;
	internal GameObject m_ImageObject;
	internal UITexture m_uiTexture;
	private UIButton m_button;
	private BoxCollider m_collider;
	internal bool m_enabled = true;
	internal bool m_selected;
	internal int m_index;
	internal int m_server_id;
	internal ICON_TYPE m_iconType;
	internal Vector3 m_pos = Vector3.zero;
	internal IconHandler m_iconHandler;
	private float m_iconsize;
	private InventoryContainer m_inventoryLink;
	
	internal bool m_noLongerRequired;
	private bool m_active = true;
	
	private static Vector3 ICON_NUMBER_POS = new Vector3(-0.45f, -0.5f, -12);
	
	/// <summary>
	/// A null effect yields a named root with no child, leaving m_ImageObject, m_uiTexture and
	/// m_button null. Otherwise m_server_id takes the template ID, the key the grid and popup match
	/// on.
	/// </summary>
	public StatusEffectIcon(IIconProcessor iconProcessor, CController controller, CCharacterStatusEffect statusEffect, GameObject parent, float iconsize)
	{
		m_rootObject = new GameObject();
		
		m_rootObject.transform.parent = parent.transform;
		m_rootObject.layer = parent.layer;
		
		m_rootObject.transform.localScale = new Vector3(1,1,1);
		
		if (statusEffect != null)
		{
			m_rootObject.name = "status_icon_" + statusEffect.m_statusEffectTemplate.m_name;
		}
		else
		{
			m_rootObject.name = "Blank icon";
		}
		
		m_noLongerRequired = false;
		// A blank icon has no effect to look up, so only the root object is built.
		if (statusEffect == null)
		{
			return;
		}
		m_server_id = statusEffect.m_statusEffectTemplate.m_ID;
		
		CStatusEffectManager statusManager = null;
		CSkillTemplateManager skillTemplateManager = null;
		if (controller.m_game != null)
		{
			statusManager = controller.m_game.GetStatusManager();
			skillTemplateManager = controller.m_game.GetSkillTemplateManager();
		}
		
		CStatusEffectLevel effectLevel = statusEffect.GetEffectLevel();
		int level_templateID = -1;
		double level_duration = 0;
		if (effectLevel != null)
		{
			level_templateID = effectLevel.m_templateID;
			level_duration = effectLevel.m_duration;
		}
		
		// The texture is the icon filename without .png, loaded from Icons/, with the controller's
		// failed-load texture as fallback; if both are null, no image child is built.
		CStatusEffectInfo sEffectInfo = statusManager.GetStatusEffectInfoForID(m_server_id);
		int iconID = sEffectInfo.m_iconID;
		string icon = skillTemplateManager.getSkillIconFilenameForIconID(iconID);
		Texture2D texture = null;
		if (icon != null)
		{
			// remove extension "png"
			icon = icon.Replace(".png", string.Empty);
			
			texture = CController.LoadTextureForFilename("Icons/" + icon);
		}
		
		if (texture == null)
		{
			texture = controller.FailedToLoadTexture;
		}
		
		if (texture != null)
		{
			m_ImageObject = new GameObject();
			m_ImageObject.layer = parent.layer;
			m_ImageObject.transform.parent = m_rootObject.transform;
			m_ImageObject.name = "ImageObject";
			
			m_uiTexture = m_ImageObject.AddComponent<UITexture>();
			m_uiTexture.shader = Shader.Find("Unlit/Transparent Colored");
			
			m_uiTexture.mainTexture = texture;
			m_uiTexture.width = (int) iconsize;
			m_uiTexture.height = (int) iconsize;
			
			m_ImageObject.transform.localScale = new Vector3(1, 1, 1);
			m_ImageObject.transform.localPosition = new Vector3(0, 0, -1);
			
			m_uiTexture.depth = 1;
			
			m_collider = m_ImageObject.AddComponent<BoxCollider>();
			// The collider covers the icon's square with zero depth, so presses register over the
			// whole image.
			m_collider.size = new Vector3(iconsize, iconsize, 0);
			
			m_button = m_ImageObject.AddComponent<UIButton>();
			m_button.hover = new Color(1, 1, 1, 1);
			m_button.disabledColor = new Color(0.9f, 0.9f, 0.9f, 0.5f);
			
			m_iconHandler = m_ImageObject.AddComponent<IconHandler>();
			m_iconHandler.setProcessor(iconProcessor);
		}
	}

	internal UIButton getButton()
	{
		return m_button;
	}
	
	internal InventoryContainer InventoryLink
	{
		get { return m_inventoryLink; }
	}
	
	internal GameObject RootObject
	{
		get { return m_rootObject; }
	}
	
	/// <summary>
	/// Converts top-left-origin screen coordinates, y downward, to local space centred on the
	/// screen with y upward. On 1024x768, (412.5, 73.94) becomes (-99.5, 310.06). Screen.width / 2
	/// is integer division, so a width of 1025 uses 512. m_pos keeps the value as passed.
	/// </summary>
	public void setPosition(Vector3 newPos)
	{
		m_pos = newPos;
		m_rootObject.transform.localPosition = new Vector3(newPos.x - Screen.width / 2, (Screen.height / 2) - newPos.y, newPos.z);
	}

	/// <summary>
	/// Reverses setPosition from the current local position, so it also reflects moves made through
	/// setLocalPosition.
	/// </summary>
	public Vector3 GetPosition()
	{
		Vector3 localPos = m_rootObject.transform.localPosition;

		Vector3 originalPos = new Vector3(localPos.x + Screen.width / 2, (Screen.height / 2) - localPos.y, localPos.z);
		return originalPos;
	}

	public void setLocalPosition(Vector3 newPos)
	{
		m_rootObject.transform.localPosition = newPos;
	}
	
	public Vector3 getLocalPosition()
	{
		return m_rootObject.transform.localPosition;
	}
	
	/// <summary>
	/// The root and texture move to the panel; the material is read before ParentHasChanged and
	/// restored if that call left it null. Needs m_uiTexture, which a blank or textureless icon
	/// lacks.
	/// </summary>
	public void select(GameObject panel)
	{
		m_selected = true;
		
		UIPanel newPanel = panel.GetComponent<UIPanel>();
		
		m_rootObject.transform.parent = panel.transform;
		
		m_uiTexture.panel = newPanel;
		Material mat = m_uiTexture.material;
		m_uiTexture.ParentHasChanged();
		if (m_uiTexture.material == null && mat != null)
		{
			m_uiTexture.material = mat;
		}
	}
	
	/// <summary>
	/// The texture draws through panel while the transform stays under owner when the two differ.
	/// </summary>
	public void select(GameObject owner, GameObject panel)
	{
		select(panel);
		
		if (owner != panel)
		{
			m_rootObject.transform.parent = owner.transform;
		}
	}
	
	public void setEnabled(bool enable)
	{
		// The button is updated only when the state actually changes.
		if (enable != m_enabled)
		{
			m_enabled = enable;
			m_button.isEnabled = enable;
		}
	}
	
	/// <summary>
	/// The texture switches panel only if the new parent has a UIPanel; its material is restored if
	/// ParentHasChanged cleared it.
	/// </summary>
	public void deSelect(GameObject panel)
	{
		m_selected = false;
		
		UIPanel newPanel = m_uiTexture.panel;
		
		m_rootObject.transform.parent = panel.transform;
		
		UIPanel subPanel = panel.GetComponent<UIPanel>();
		
		if (subPanel != null)
		{
			m_uiTexture.panel = subPanel;
		}
		
		Material mat = m_uiTexture.material;
		m_uiTexture.ParentHasChanged();
		if (m_uiTexture.material == null)
		{
			m_uiTexture.material = mat;
		}
	}
	
	public void deSelect(GameObject owner, GameObject panel)
	{
		deSelect(panel);
		
		m_rootObject.transform.parent = owner.transform;	
	}
	
	public void Destroy()
	{
		GameObject.Destroy(m_rootObject);
	}
	
	public void SetActive(bool newActive)
	{
		if (m_rootObject != null)
		{
			CUtilities.SetActiveRecursively(m_rootObject, newActive);
		}
		// The flag is stored even when there is no root object.
		m_active = newActive;
	}
	
	public bool IsActive()
	{
		return m_active;
	}

	/// <summary>
	/// Returns the first non-null entry with the server ID, or null; the loop stops at the first
	/// match.
	/// </summary>
	internal static CIcon GetIconForServerID(int serverID, List<CIcon> theList)
	{
		CIcon foundIcon = null;
		for (int i = 0; i < theList.Count && foundIcon == null; i++)
		{
			CIcon icon = theList[i];
			if (icon != null)
			{
				if (icon.m_server_id == serverID)
				{
					foundIcon = theList[i];
				}
			}
		}
		
		return foundIcon;
	}
	
	/// <summary>
	/// Reparents only on a mismatch, then resets layer and scale; the grid sets the position right
	/// after this call.
	/// </summary>
	internal void CheckParent(GameObject parent)
	{
		if (m_rootObject.transform.parent.gameObject != parent)
		{
			m_rootObject.transform.parent = parent.transform;
			m_rootObject.layer = parent.layer;
		
			m_rootObject.transform.localScale = new Vector3(1,1,1);
		}
	}
}
