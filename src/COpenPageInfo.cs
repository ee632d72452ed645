using System.Collections.Generic;

/// <summary>
/// Stores data for use when opening pages.
/// Optionally allows the specification of pre-opening functionality to run
/// </summary>
class COpenPageInfo
{
    private int m_openPageID;
    private List<int> m_actionIDs = new List<int>(); 

    /// <summary>
    /// Default Constructor
    /// </summary>
    internal COpenPageInfo()
    {
        // -1 means no page is to be opened.
        m_openPageID = -1; 
    }       

    /// <summary>
    /// Sets the open page ID
    /// </summary>
    /// <param name="newVal"></param>
    internal void SetOpenPageID(int newVal)
    {
        m_openPageID = newVal;
    }

    /// <summary>
    /// Gets the open page id
    /// </summary>
    /// <returns></returns>
    internal int GetOpenPageID()
    {
        return (m_openPageID);
    }

    /// <summary>
    /// Gets the preopening action ids
    /// </summary>
    /// <returns></returns>
    internal List<int> GetActionIDs()
    {
        return (m_actionIDs);
    }

    /// <summary>
    /// Opens the item shop with the selected item selected
    /// </summary>
    /// <param name="itemTempID"></param>
    internal void OpenItemShopSelectingItem(CGame game, int itemTempID, int shopID, int tabID)
    {
        // The order of action IDs is item, shop, tab; readers depend on this order.
        m_actionIDs.Clear();
        m_openPageID = (int)(CGame.GameScreen.ItemShop);
        m_actionIDs.Add(itemTempID);
        m_actionIDs.Add(shopID);
        m_actionIDs.Add(tabID);
        if (game != null)
        {
            game.setNextScreen((CGame.GameScreen)m_openPageID);
        }
    }
}
