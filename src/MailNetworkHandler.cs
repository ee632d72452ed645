/*
 * Sends mailbox requests and mail actions under the MailMessage command, each tagged with a
 * MailMessageType value, and hands every incoming mail message to the player's mailbox. A draft
 * CPlayerMail supplies the send data. SendRequestSendInfo sends its sender-name field as the
 * recipient with summary figures, and SendMail writes its subject, text, gold and items in full.
 */
using System;
using System.Linq;

class MailNetworkHandler
{
    
    // coordinator
    private CController m_controller;
    private NetworkManager m_networkManager;
    
    /// <summary>
    /// Tags start at 1; each send method writes one of them first, and incoming tags are read by
    /// the mailbox, not here.
    /// </summary>
    internal enum MailMessageType
    {
        MMT_MailList = 1,
        MMT_UnreadMailNotification = 2,
        MMT_MailUpdate = 3,
        MMT_SendInfo = 4,
        MMT_RequestMailBox = 5,
        MMT_RequestMessageInfo = 6,
        MMT_DeleteMessage = 7,
        MMT_ReturnMessage = 8,
        MMT_TakeAttachments = 9,
        MMT_RequestSendDetails = 10,
        MMT_SendMessage = 11,
        MMT_ClosedMailBox = 12
    };
    
    internal MailNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }
    
    /// <summary>
    /// Passes the buffer on unread, so the mailbox reads the tag. Nothing is read when there is no
    /// game.
    /// </summary>
    internal void ProcessMailMessage(Lidgren.Network.NetIncomingMessage buffer)
    {
        if (m_controller.m_game != null)
        {
            CMailbox mailbox = m_controller.m_game.GetPlayerMail();
            mailbox.ReadMailMessage(buffer);
        }
    }

    /// <summary>
    /// Does nothing when the draft or the recipient is null. Otherwise it writes the tag, cost, the
    /// recipient's server ID, subject, text, gold, the item count, and three ints per item.
    /// </summary>
    internal void SendMail(Int32 cost, CPlayerMail draftMail, CSocialPlayerCharacter recipient)
    {
        if (draftMail == null || recipient == null)
        {
            return;
        }

        String subject = draftMail.GetSubject();
        String messString = draftMail.GetMessage();
        Int32 gold = draftMail.GetAttachedGold();
        CInventory inventory = draftMail.GetAttachedInventory();
        Int32 numItems = 0;
        if (inventory != null)
        {
            numItems = inventory.m_InventoryItems.Count;
        }
        int variableIntCount = 1 + (numItems * 3 * 4);

        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((int)MailMessageType.MMT_SendMessage);
        msg.WriteVariableInt32(cost);
        msg.WriteVariableInt32(recipient.m_serverID);
        msg.Write(subject);
        msg.Write(messString);
        msg.WriteVariableInt32(gold);
        msg.WriteVariableInt32(numItems);
        // The count written above fixes how many triples follow, so each slot writes one triple
        // even if its item is null.
        for (int ctr = 0; ctr < numItems; ctr++)
        {
            CItem item = null;
            if (inventory != null && inventory.m_InventoryItems.Count > ctr)
            {
                item = inventory.m_InventoryItems[ctr];
            }

            if (item != null)
            {

                msg.WriteVariableInt32(item.m_ServerInventoryID);    
                msg.WriteVariableInt32(item.GetTemplateID());
                msg.WriteVariableInt32(item.getNumber());
            }
            else
            {

                // A null entry is sent as -1, -1, -1 so that the number of triples still matches
                // the count.
                msg.WriteVariableInt32(-1);    
                msg.WriteVariableInt32(-1);
                msg.WriteVariableInt32(-1);
            }
        }

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendRequestMailbox()
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_RequestMailBox);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendClosedMailBox()
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_ClosedMailBox);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendRequestMessageInfo(Int32 messageID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_RequestMessageInfo);
        msg.WriteVariableInt32(messageID);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendRequestSendInfo(CPlayerMail draftMail)
    {
        // The draft's sender-name field holds the intended recipient here; MatchesInfo compares
        // the same field.
        String recipient = draftMail.GetSenderName();
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((int)MailMessageType.MMT_RequestSendDetails);

        msg.Write(recipient);

        String message = draftMail.GetMessage();
        // Only the text length is sent, not the text; "Hello" sends 5. GetMessage must not return
        // null at this point.
        msg.WriteVariableInt32(message.Length);
        msg.WriteVariableInt32(draftMail.GetAttachedGold());
    
        int newTotalMailInventory = 0;

        CInventory inventory = draftMail.GetAttachedInventory();
        if (inventory != null) {
			// LINQ Count() on the item list; the total is 0 when the draft has no inventory.
			newTotalMailInventory = inventory.m_InventoryItems.Count();
        }

        msg.WriteVariableInt32(newTotalMailInventory);

        CUtilities.logDebug("Message Sent to server");

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Sends the tag and the mail ID so the server can move that mail's attachments; return and
    /// delete use the same layout with their own tags.
    /// </summary>
    internal void SentTakeAttachmentsFromMail(Int32 mailID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_TakeAttachments);
        msg.WriteVariableInt32(mailID);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendReturnMail(Int32 mailID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_ReturnMessage);
        msg.WriteVariableInt32(mailID);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

    internal void SendDeleteMail(Int32 mailID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.MailMessage);
        msg.WriteVariableInt32((Int32)MailMessageType.MMT_DeleteMessage);
        msg.WriteVariableInt32(mailID);

        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
    }

}
