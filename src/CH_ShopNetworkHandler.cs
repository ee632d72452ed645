/*
 * Talks to a shop server for an NPC shop: requesting its contents, buying and selling. Each
 * request writes the NPC and shop ids, the operation's own fields and the player inventory's
 * distinct template list. ProcessShopRequestReply refills the player's inventory and money, then
 * the game's CurrentShopData items, then the per-template buy and sell prices. It then drops items
 * with no sell price and re-lays out the shop page. WaitingForReply on the shop data is set when a
 * request is sent and cleared when a reply is fully processed.
 */
using Lidgren.Network;

internal class CH_ShopNetworkHandler
{
    private CController m_controller;
    private NetworkManager m_networkManager;

    internal CH_ShopNetworkHandler( CController controller, NetworkManager networkManager )
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }

    /// <summary>
    /// Sends npc id, shop id and the inventory's distinct template list, then marks the shop data
    /// as waiting for the server's answer.
    /// </summary>
    internal void SendShopRequest( ShopData shopData )
    {
        CUtilities.logDebug( "SendShopRequest" );

        if ( m_controller.m_game == null )
        {
            CUtilities.logDebug("Attempt To Send ShopRequest with no game");
            return;
        }
        NetOutgoingMessage bufferReply = m_networkManager.createMessage( NetworkManager.NetworkCommandType.RequestShop );
        bufferReply.WriteVariableInt32( shopData.NpcID );
        bufferReply.WriteVariableInt32( shopData.ShopID );

        m_controller.m_game.m_playersInvent.writeDistinctTemplateList(bufferReply);

        m_networkManager.m_client.SendMessage( bufferReply, NetDeliveryMethod.ReliableOrdered );

        shopData.WaitingForReply = true;
    }

    internal void ProcessShopRequestReply( NetIncomingMessage buffer )
    {
        CUtilities.logDebug( "ProcessShopRequestReply" );

        ShopData shopData = null;
        ShopPage shopUI = null;
        // A status of 0 means an error string follows. Any other value goes straight to the
        // inventory data.
        NetworkManager.NetworkCommandStatus replyStatus = (NetworkManager.NetworkCommandStatus) buffer.ReadByte();

        if(m_controller.m_game == null)
            return;

        shopData = m_controller.m_game.CurrentShopData;
        shopUI =  m_controller.m_game.m_UI_Shop;

        if ( (int)replyStatus == 0 )
        {
            string errorString = buffer.ReadString();
            CUtilities.logDebug( "ProcessShopRequestReply errorString:" + errorString );

            // Only "shop not found" leaves the shop and returns to the game screen. Any other
            // error is logged, and the rest of the reply is parsed as usual.
            if ( errorString == "shop not found" )
            {
                m_controller.m_game.setNextScreen(CGame.GameScreen.Game);
                return;
            }
        }

        CInventory invent = m_controller.m_game.m_playersInvent;

        m_networkManager.readInventoryWithMoney( buffer, invent );

        // The old items are cleared before the new list is read.
        shopData.EmptyShop();

        int numItems = buffer.ReadVariableInt32();

        CItemManager itemMan = m_controller.m_masterItemsManager;

        for ( int ii = 0; ii < numItems; ii++ )
        {
            int shopInventoryID    = buffer.ReadVariableInt32();
            int templateID    = buffer.ReadVariableInt32();
            int num           = buffer.ReadVariableInt32();

            CItemTemplate template = itemMan.GetItemTemplateForID( templateID );

            // An unknown template is replaced with the default one, and an error report is sent to
            // the server so the item can still be listed.
            if ( template == null )
            {
                template = itemMan.GetDefaultTemplate();
                string _ErrorString = "processShopRequestReply failed to find item template ID " + templateID + ", inventory ID = " + shopInventoryID + ", quantity = " + num;
                m_networkManager.SendErrorReport( _ErrorString );
            }

            CItem item = new CItem( template, shopInventoryID, num );
            shopData.AddItem( item );
        }

        int numSellPrices = buffer.ReadVariableInt32();
        for ( int ii = 0; ii < numSellPrices; ii++ )
        {
            int templateID = buffer.ReadVariableInt32();
            int buy_price = buffer.ReadVariableInt32();
            int sell_price = buffer.ReadVariableInt32();
            CItemTemplate template = itemMan.GetItemTemplateForID( templateID );

            // Prices are stored on the template itself, and entries for unknown template ids are
            // skipped.
            if ( template != null )
                template.setShopPrices( buy_price, sell_price );

        }

        // Items whose template has a current shop sell price of 0 are removed. Walking from the
        // end means each RemoveAt does not shift entries that have not been checked yet.
        for(int i = shopData.ShopItems.Count -1; i >= 0; i--)
        {
            if(shopData.ShopItems[i].m_itemTemplate.m_currentShopSellPrice == 0)
               shopData.ShopItems.RemoveAt(i);
        }

        shopData.WaitingForReply = false;

        if ( shopUI != null )
            shopUI.layout();
    }

    /// <summary>
    /// Wire order is npc id, shop id, template id, quantity, then the inventory's distinct template
    /// list.
    /// </summary>
    internal void requestBuyItem( int templateID, int npc_id, int shop_id, int number )
    {
        CUtilities.logDebug( "requestBuyItem" );

        if(m_controller.m_game == null)
            return;
    
        CInventory invent = m_controller.m_game.m_playersInvent;

        NetOutgoingMessage bufferBuyItem = m_networkManager.createMessage( NetworkManager.NetworkCommandType.PurchaseItem );
        bufferBuyItem.WriteVariableInt32( npc_id );
        bufferBuyItem.WriteVariableInt32( shop_id );
        bufferBuyItem.WriteVariableInt32( templateID );
        bufferBuyItem.WriteVariableInt32( number );
        invent.writeDistinctTemplateList( bufferBuyItem );

        m_networkManager.m_client.SendMessage( bufferBuyItem, NetDeliveryMethod.ReliableOrdered );
    }

    /// <summary>
    /// Wire order is npc id, shop id, the item's template id, its server inventory id, quantity,
    /// then the inventory's distinct template list.
    /// </summary>
    internal void requestSellItem( CItem item, int npc_id, int shop_id, int number )
     {
         CUtilities.logDebug( "requestSellItem" );

        if(m_controller.m_game == null)
            return;
 
        ShopData shopData = m_controller.m_game.CurrentShopData;
        CInventory invent = m_controller.m_game.m_playersInvent;

        NetOutgoingMessage bufferSellItem = m_networkManager.createMessage( NetworkManager.NetworkCommandType.SellItem );
        bufferSellItem.WriteVariableInt32( npc_id );
        bufferSellItem.WriteVariableInt32( shop_id );
        bufferSellItem.WriteVariableInt32( item.GetTemplateID() );
        bufferSellItem.WriteVariableInt32( item.m_ServerInventoryID );
        bufferSellItem.WriteVariableInt32( number );
        invent.writeDistinctTemplateList( bufferSellItem );

        m_networkManager.m_client.SendMessage( bufferSellItem, NetDeliveryMethod.ReliableOrdered );
    }
}
