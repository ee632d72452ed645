/*
 * Holds one premium shop listing: stock ID, price, quantity, display name and description, and
 * category, plus an item template and a CItem built from it. The constructor looks up the template
 * once through the game's master items manager. The getters then return the stored values
 * unchanged.
 */
using UnityEngine;

class CPremiumShopItem
{
    int m_stockID;
    int m_itemTemplateID;
    CItemTemplate m_itemTemplate;
    CItem m_item;

    int m_quantity;
    int m_price;

    string m_shopName;
    string m_shopDescription;
    int m_category;

    internal CPremiumShopItem(CGame theGame, int stockID, int itemTemplateID, int quantity, int price, string name, string description, int category)
    {
        m_stockID = stockID;
        m_itemTemplateID = itemTemplateID;
        m_itemTemplate = null;
        m_item = null;

        // With a null game, or an ID the manager doesn't resolve, the template and item stay null,
        // so GetItemTemplate and GetItem can return null.
        if (theGame != null)
        {
            m_itemTemplate = theGame.m_controller.m_masterItemsManager.GetItemTemplateForID(itemTemplateID);
            if (m_itemTemplate != null)
            {
                m_item = new CItem(m_itemTemplate, stockID, quantity);
            }
        }

        // Quantity, price and category are stored even when no item could be built.
        m_quantity = quantity;
        m_price = price;
        m_category = category;
        m_shopDescription = null;
        m_shopName = null;

        if (description != null)
        {
            m_shopDescription = description;
        }
        if (name != null)
        {
            m_shopName = name;
        }

    }

    internal CItemTemplate GetItemTemplate()
    {
        return m_itemTemplate;
    }

    internal CItem GetItem()
    {
        return m_item;
    }

    internal int GetStockID()
    {
        return m_stockID;
    }

    internal string GetName()
    {
        return m_shopName;
    }

    internal string GetDescription()
    {
        return m_shopDescription;
    }

    internal int GetPrice()
    {
        return m_price;
    }
    internal int GetCategory()
    {
        return m_category;
    }
}
