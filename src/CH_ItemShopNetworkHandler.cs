/*
 * Asks the server for the item shop stock and for item purchases under the ItemShop command,
 * tagging each with an ITEM_SHOP_MESSAGE value. It applies the server's replies to the game's shop
 * UI, inventory and platinum. processItemShopMessage reads that tag and sends shop listings to
 * processItemShopReply and purchase results to processItemShopPurchase. readItemShopFromMessage
 * parses a listing that has no status byte. The reply status is stored in the network manager's
 * m_currentCommandStatus. Purchase receipts are sent for verification under a separate command
 * type with no tag.
 */
using System;

class CH_ItemShopNetworkHandler
{
    
    // coordinator
    private CController m_controller;
    private NetworkManager m_networkManager;
    
    /// <summary>
    /// Even values are the tags sent to the server, and odd values are the reply tags
    /// processItemShopMessage handles.
    /// </summary>
    private enum ITEM_SHOP_MESSAGE
    {
        ITM_REQUEST_SHOP = 0,
        ITM_SHOP_REPLY = 1,
        ITM_BUY_ITEM_REQUEST = 2,
        ITM_BUY_ITEM_REPLY = 3
    };
    
    internal CH_ItemShopNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }
    
    internal void sendItemShopRequest()
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ItemShop);
        // add the message
        msg.WriteVariableInt32((Int32)ITEM_SHOP_MESSAGE.ITM_REQUEST_SHOP);
        // send it
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
        // the message is copied, so we can destruct this
        msg = null;		
    }
    
    /// <summary>
    /// Payload is the tag, then the stock entry ID, then how many to buy.
    /// </summary>
    internal void requestBuyItemShopItem(Int32 stockID, Int32 number)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ItemShop);
        msg.WriteVariableInt32((Int32)ITEM_SHOP_MESSAGE.ITM_BUY_ITEM_REQUEST);
        msg.WriteVariableInt32(stockID);
        msg.WriteVariableInt32(number);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
        // the message is copied, so we can destruct this
        msg = null;
    }
    
    internal void processItemShopMessage(Lidgren.Network.NetIncomingMessage buffer)
    {
        Int32 messageID = buffer.ReadVariableInt32();
        
        // Tags other than the two reply values, including the request values 0 and 2, are ignored
        // and the rest of the buffer is left unread.
        switch (messageID)
        {
            case ((Int32)ITEM_SHOP_MESSAGE.ITM_SHOP_REPLY):
            {
                processItemShopReply(buffer);
                break;
            }
            case ((Int32)ITEM_SHOP_MESSAGE.ITM_BUY_ITEM_REPLY):
            {
                processItemShopPurchase(buffer);
                break;
            }
        }              
    }
    
    /// <summary>
    /// Reply layout: a status byte, then a stock count, then seven fields per item (id, itemID,
    /// cost, amount, name, description and charges).
    /// </summary>
    internal void processItemShopReply(Lidgren.Network.NetIncomingMessage buffer)
    {
        
        CUI_ItemShop shop = null;
        if (m_controller.m_game != null)
        {
            shop = m_controller.m_game.m_UI_ItemShop;
        }
        
        NetworkManager.NetworkCommandStatus result = (NetworkManager.NetworkCommandStatus)buffer.ReadByte();
        
        // A rejected reply stores the status, returns the game to its main screen, and reads no
        // stock count.
        if (result == NetworkManager.NetworkCommandStatus.Rejected)
        {
            // this means we failed to add something to the inventory - too many items already
            m_networkManager.m_currentCommandStatus = result;
            
            if (m_controller.m_game != null)
            {
                m_controller.m_game.setNextScreen(CGame.GameScreen.Game);
            }
            
            return;
        }
        
        // The count is read before the shop is emptied, and the shop is emptied only when the
        // reply is not rejected.
        Int32 numStockItems = buffer.ReadVariableInt32();        
        
        // if we receive a server response, clear the shop
        if (shop != null)
        {
            shop.emptyShop();
        }
                
        
        CItemManager itemManager = null;
        if (m_controller != null)
        {
            itemManager = m_controller.m_masterItemsManager;
        }
        // Each item's seven fields are read even when no shop or item manager exists, which keeps
        // the position right for the next item. itemManager is only tested for null here.
        for (int stockCounter = 0; stockCounter < numStockItems; stockCounter++)
        {
            int id = buffer.ReadVariableInt32();
            int itemID = buffer.ReadVariableInt32();
            int cost = buffer.ReadVariableInt32();
            int amount = buffer.ReadVariableInt32();
            string name = buffer.ReadString();
            string description = buffer.ReadString();
            int numCharges = buffer.ReadVariableInt32();
            
            if (itemManager != null && shop != null)
            {
                shop.AddItem(id, itemID, cost, amount, name, description, numCharges);
            }                
        }
        
        if (itemManager != null && shop != null)
        {
            // Called once, after the whole listing has been added.
            shop.ShopDataReceived();
        }
        
        // The status is stored only after the listing has been applied.
        m_networkManager.m_currentCommandStatus = result;
    }
    
    /// <summary>
    /// Reads the same per-item layout without the leading status byte. The shop is emptied before
    /// the count is read, and unlike processItemShopReply this method does not call
    /// ShopDataReceived or set the command status.
    /// </summary>
    internal void readItemShopFromMessage(Lidgren.Network.NetIncomingMessage buffer)
    {
        CUI_ItemShop shop = null;
        if (m_controller.m_game != null)
        {
            shop = m_controller.m_game.m_UI_ItemShop;
        }
        
        // if we receive a server response, clear the shop
        if (shop != null)
        {
            shop.emptyShop();
        }
        
        // build shop from message
        int numStockItems = buffer.ReadVariableInt32();
        
        CItemManager itemManager = null;
        if (m_controller != null)
        {
            itemManager = m_controller.m_masterItemsManager;
        }
        
        for (int stockCounter = 0; stockCounter < numStockItems; stockCounter++)
        {
            int id = buffer.ReadVariableInt32();
            int itemID = buffer.ReadVariableInt32();
            int cost = buffer.ReadVariableInt32();
            int amount = buffer.ReadVariableInt32();
            string name = buffer.ReadString();
            string description = buffer.ReadString();
            int numCharges = buffer.ReadVariableInt32();
            
            if (itemManager != null && shop != null)
            {
                shop.AddItem(id, itemID, cost, amount, name, description, numCharges);
            }                
        }
    }
    
    /// <summary>
    /// Reply layout: a status byte, a text message and the platinum count, then inventory data only
    /// when the status is Accepted.
    /// </summary>
    internal void processItemShopPurchase(Lidgren.Network.NetIncomingMessage buffer)
    {
        NetworkManager.NetworkCommandStatus status = (NetworkManager.NetworkCommandStatus)buffer.ReadByte();
        String message = buffer.ReadString();
        int platinumCount = buffer.ReadVariableInt32();
        
        
        if (status == NetworkManager.NetworkCommandStatus.Accepted)
        {   
             if (m_controller.m_game != null)
             {
                // update the inventory
                m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
                
                if (m_controller.m_game.m_UI_ItemShop != null)
                {
                    m_controller.m_game.m_UI_ItemShop.layout();
                }
                
                m_controller.m_game.ItemDataChanged(); // It seems silly but we need this to update the interface (altars works the same way)
             }
             else
             {
                // With no game, the inventory is still passed to readInventoryWithMoney, with a
                // null target, so the buffer is handed on as in the game case.
                m_networkManager.readInventoryWithMoney(buffer, null);                
             }
        }
        
        // Runs for every status, so a rejected purchase still shows its message and sets platinum
        // when a game and a player exist.
        if (message != null && m_controller.m_game != null)
        {
            m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            
            // need to update platinum
            if (m_controller.m_game.GetPlayer() != null)
            {
                m_controller.m_game.GetPlayer().SetPlatinum(platinumCount);
                if (m_controller.m_game.m_UI_ItemShop != null)
                {
                    m_controller.m_game.m_UI_ItemShop.layout();
                }
            }
        }
    }
    
    /// <summary>
    /// Sends the product identifier, transaction ID and purchase time as three strings in that
    /// order, with no ITEM_SHOP_MESSAGE tag.
    /// </summary>
    internal void requestVerifyPlatinumPurchase(String productIdentifier, String transactionId, String purchaseDateTime)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.PlatinumReceiptGooglePlay);
        msg.Write(productIdentifier);
        msg.Write(transactionId);
        msg.Write(purchaseDateTime);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
        // the message is copied, so we can destruct this
        msg = null;
        
    }
}
