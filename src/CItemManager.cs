/*
 * Loads the item catalogue at construction: two string tables, the icon list and the item template
 * list are read from text resources, and the template with id 1 is then kept as the default. After
 * that it answers lookups by linear search over these lists, returning null or an empty string
 * when nothing matches. The bonus type strings sit in a static list so the static
 * GetStringForBonusTypeID can read them without an instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class CItemManager
{
	/// <summary>
	/// The integer value of each member is the id looked up in the item template strings, so
	/// reordering or inserting members changes which string each one fetches.
	/// </summary>
	public enum STRING_IDS
	{
		STRING_ID_NONE,
		STRING_ID_WILL_BIND,
		STRING_ID_ALREADY_BOUND,
		STRING_ID_BIND_CONFIRM,
		STRING_ID_REMAINING_CHARGES,
		STRING_ID_MAX_CHARGES,
		STRING_ID_DESTROYED_WHEN_EMPTY,
		STRING_ID_NOT_DESTROYED_WHEN_EMPTY,
		STRING_ID_BLOCKED_SLOTS,
		STRING_ID_TWO_HANDED,
		STRING_ID_MALE_ONLY,
		STRING_ID_FEMALE_ONLY,
		STRING_ID_INFINITE_TEMPLATE,
		STRING_ID_INFINITE_INV,
		STRING_ID_SKILL_LVL_POS,
		STRING_ID_SKILL_LVL_NEG,
		STRING_ID_STR_MOD,
		STRING_ID_DEX_MOD,
		STRING_ID_FOC_MOD,
		STRING_ID_VIT_MOD,
		STRING_ID_ABILITY_MOD_POS,
		STRING_ID_ABILITY_MOD_NEG,
		STRING_ID_ONE_HANDED_DESC,
		STRING_TWO_HANDED_DESC,
		STRING_NO_SALE,
		STRING_NO_TRADE,
		STRING_ID_SALE_IMPORTANT_ITEM_HEADER,
		STRING_ID_SALE_IMPORTANT_ITEM_BODY,
		STRING_ID_DROP_IMPORTANT_ITEM_HEADER,
		STRING_ID_DROP_IMPORTANT_ITEM_BODY,
		STRING_ID_NO_SALE_POPUP,
		STRING_ID_PROC_SKILL_NAME,
		STRING_ID_PROC_SKILL_CHANCE,
		STRING_ID_GAIN_SKILL_NAME,
		STRING_ID_NOT_INTERESTED_SHOP,
		STRING_ID_TRADE_IMPORTANT_ITEM_HEADER,
		STRING_ID_TRADE_IMPORTANT_ITEM_BODY,
		STRING_ID_AVOID_MOD_POS,
		STRING_ID_AVOID_MOD_NEG,
		STRING_ID_PROC_ENERGY_COST,
		STRING_ID_ATTACH_IMPORTANT_ITEM_HEADER,
		STRING_ID_ATTACH_IMPORTANT_ITEM_BODY,
	}

	/// <summary>
	/// Looked up once the items are loaded; if no template has this id, the default template is
	/// null.
	/// </summary>
	private const int DEFAULT_NULL_TEMPLATE_ID = 1;

	private List<CStringsForID> m_itemTemplateStrings = new List<CStringsForID>();
	private static List<CStringsForID> m_bonusTypeStrings = new List<CStringsForID>();
	private List<CItemTemplate> m_theItems = new List<CItemTemplate>();
	private List<CIconTemplate> m_iconTemplates = new List<CIconTemplate>();
	private CItemTemplate m_defaultTemplate;

	private CController m_controller;	
	
	internal CItemManager(CController controller)
	{
		m_controller = controller;
		SetUpItemManager();
	}
	
	/// <summary>
	/// The default is fetched only after ReadItemsFromFile, because GetItemTemplateForID searches
	/// m_theItems and would find nothing earlier.
	/// </summary>
	private void SetUpItemManager()
	{
		CStringsForID.ReadStringIDsIntoVector(m_itemTemplateStrings, "item_templates_text");
		CStringsForID.ReadStringIDsIntoVector(m_bonusTypeStrings, "item_pop_bonus_types");

		ReadIconsFromFile("icon_list");
		ReadItemsFromFile("item_list");
		m_defaultTemplate = GetItemTemplateForID (DEFAULT_NULL_TEMPLATE_ID);
	}

	private void releaseIconImages()
	{
		for (int i = 0; i < m_theItems.Count; i ++)
		{
			m_theItems[i].clearImage();
		}
	}
	
	/// <summary>
	/// Every line the reader returns, blank ones included, becomes one CItemTemplate that parses
	/// the line in its own constructor.
	/// </summary>
	private void ReadItemsFromFile(string filename)
	{
		TextAsset textAsset = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/"+filename + ".txt");
		
		using (StringReader reader = new StringReader(textAsset.text)) 
		{	
			string line; 
			
			while ((line = reader.ReadLine()) != null) 
			{ 
				CItemTemplate curItemTemplate = new CItemTemplate(this, m_controller, line);

				m_theItems.Add(curItemTemplate);
			}
		}
	}

	private void ReadIconsFromFile(string filename)
	{
		TextAsset textAsset = (TextAsset)CUtilities.loadResourceImmediate(typeof(TextAsset), "TextFiles/"+filename + ".txt");
		
		using (StringReader reader = new StringReader(textAsset.text)) 
		{	
			string line; 
			
			// Each line must be "id,name": int.Parse throws on a non-numeric id, a line without a
			// comma throws on icon[1], and text after a second comma is ignored.
			while ((line = reader.ReadLine()) != null) 
			{ 
				string[] icon = line.Split(',');
				int icon_id = int.Parse(icon[0]);
				string icon_name = icon[1];

				CIconTemplate iconTemplate = new CIconTemplate(icon_id, icon_name);
				m_iconTemplates.Add(iconTemplate);
			}
		}
	}
	
	/// <summary>
	/// Search runs in file order, so with duplicate ids the first loaded template wins.
	/// </summary>
	internal CItemTemplate GetItemTemplateForID (int template_id)
	{
		for (int i = 0; i < m_theItems.Count; i++)
		{
			if (m_theItems[i].GetID() == template_id)
			{
				return m_theItems[i];
			}
		}
		return null;
	}
	
	internal CItemTemplate GetDefaultTemplate()
	{
		return m_defaultTemplate;
	}
	
	internal string GetItemName(int template_id)
	{
		for (int i = 0; i < m_theItems.Count; i++)
		{
			if (m_theItems[i].GetID() == template_id)
			{
				return m_theItems[i].getName();
			}
		}
		return string.Empty;
	}
	
	private List<CItemTemplate> GetItems() 
	{
		return m_theItems;
	}
	
	public CIconTemplate getIconTemplate(int iconTemplateID)
	{
		for (int i = 0; i < m_iconTemplates.Count; i ++)
		{
			if (iconTemplateID == m_iconTemplates[i].m_icon_template_id)
			{
				return m_iconTemplates[i];
			}
		}
		return null;
	}
	
	internal string GetStringForID(STRING_IDS theID)
	{
		return CStringsForID.GetStringForID(m_itemTemplateStrings, (int)theID);
	}

	/// <summary>
	/// Reads the static list, so it works without a manager instance but returns only what a
	/// constructed manager has loaded into it.
	/// </summary>
	internal static string GetStringForBonusTypeID(int theID)
	{
		return CStringsForID.GetStringForID (m_bonusTypeStrings, theID);
	}
}
