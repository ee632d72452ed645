/*
 * Holds one mail message. SetUp reads the header fields from a server buffer, and ReadExtendedData
 * later adds the body text and the attached items. NilAllPointers gives the fields known empty
 * values before SetUp or SetUpWithDetails overwrite them; it does not touch m_read, which keeps
 * its default of false. MatchesInfo checks the held mail against a recipient name, message length,
 * gold amount and item count, and every check must pass.
 */
using System;

/// <summary>
///  Class for maintaining all info about player mail messages, including attached items or money
/// </summary>
class CPlayerMail
{
    /// <summary>
    /// -1 until SetUp, SetUpWithDetails or SetMailID assigns an ID.
    /// </summary>
    private Int32 m_mailID;

    private String m_senderName;
    private Int32 m_senderID;
    private String m_subject;

    private String m_message;

    private Boolean m_itemsAttached;
    /// <summary>
    /// Null until ReadExtendedData creates it or SetUpWithDetails or SetAttachedInventory supplies
    /// one.
    /// </summary>
    private CInventory m_attachedInventory;

    private Int32 m_attachedGold;


    /// <summary>
    /// Whole days only; SetUpWithDetails truncates a fractional value into this field.
    /// </summary>
    Int32 m_daysToExpiry;

    Boolean m_read;
    /**
     * init
     */
    internal CPlayerMail()
    {
        //set all pointer variables to null and value variables to known values
        NilAllPointers();
    }

    /**
    * constructor that takes a buffer and calls SetUp()
    */
    internal CPlayerMail(Lidgren.Network.NetIncomingMessage buffer)
    {
        //initialise to null
        NilAllPointers();

        //call the Set Up Method that takes a buffer
        SetUp(buffer);
    }
    
    private void NilAllPointers()
    {
        //set all pointer variables to null and value variables to known values
        m_mailID = -1;
        m_daysToExpiry = 0;
        m_attachedGold = 0;
        m_senderID = -1;
        m_itemsAttached = false;

        m_senderName = null;
        m_subject = null;
        m_message = null;
        m_attachedInventory = null;
    }

    /// <summary>
    /// Header order: mail ID, sender ID, sender name, subject, gold, items flag byte, read flag
    /// byte, days to expiry. The body is not part of the header.
    /// </summary>
    private void SetUp(Lidgren.Network.NetIncomingMessage buffer)
    {
        m_mailID = buffer.ReadVariableInt32();
        m_senderID = buffer.ReadVariableInt32();
        m_senderName = buffer.ReadString();

        m_subject = buffer.ReadString();
        m_attachedGold = buffer.ReadVariableInt32();
		
		byte itemsAttached = (byte)buffer.ReadByte();
        // Only a byte of exactly 1 counts as true; 2 gives false here.
        m_itemsAttached = (itemsAttached == 1);

        byte read = (byte)buffer.ReadByte();
        m_read = (read == 1);

        m_daysToExpiry = buffer.ReadVariableInt32();
    }

    /**
    * Dtor
    */
    ~CPlayerMail(){
    }

    /// <summary>
    /// The double expiry is cast to Int32, which truncates toward zero: 2.9 becomes 2 and -0.5
    /// becomes 0.
    /// </summary>
    internal void SetUpWithDetails(Int32 mailID, Int32 senderID, String senderName, String subject, String message, Boolean hasItems, CInventory attachedInventory, int attachedGold, Double expiryTime, Boolean read)
    {
        m_mailID = mailID;
        m_senderID = senderID;

        m_senderName = senderName;
        m_subject = subject;
        m_message = message;

        m_itemsAttached = hasItems;

        m_attachedInventory = attachedInventory;

        m_attachedGold = attachedGold;

        m_daysToExpiry = (Int32)expiryTime;
        m_read = read;
    }

    // ACCESSORS -------------------------

    internal Int32 GetMailID()
    {
        return m_mailID;
    }

    internal String GetSenderName()
    {
        return m_senderName;
    }

    internal Int32 GetSenderID()
    {
        return m_senderID;
    }

    internal String GetSubject()
    {
        return m_subject;
    }

    internal String GetMessage()
    {
        return m_message;
    }

    internal bool GetItemsAttached()
    {
        return m_itemsAttached;
    }

    internal CInventory GetAttachedInventory()
    {
        return m_attachedInventory;
    }

    internal int GetAttachedGold()
    {
        return m_attachedGold;
    }

    internal int GetDaysToExpiryTime()
    {
        return m_daysToExpiry;
    }

    internal bool GetRead()
    {
        return m_read;
    }

    // MUTATORS ---------------------------

    internal void SetMailID(Int32 newVal)
    {
        m_mailID = newVal;
    }

    internal void SetSenderID(Int32 newVal)
    {
        m_senderID = newVal;
    }

    internal void SetSenderName(String newVal)
    {
        m_senderName = newVal;
    }

    internal void SetSubject(String newVal)
    {
        m_subject = newVal;
    }

    internal void SetMessage(String newVal)
    {
        m_message = newVal;
    }

    internal void SetItemsAttached(Boolean newVal)
    {
        m_itemsAttached = newVal;
    }

    internal void SetAttachedInventory(CInventory newVal)
    {
        m_attachedInventory = newVal;
    }

    internal void SetAttachedGold(Int32 newVal)
    {
        m_attachedGold = newVal;
    }

    internal void SetDaysToExpiryTime(Int32 newVal)
    {
        m_daysToExpiry = newVal;
    }

    /// <summary>
    /// Reads the body string, then the items. The inventory is created on the first call and
    /// reused, and ReadAttachedItems clears it before refilling.
    /// </summary>
    internal void ReadExtendedData(Lidgren.Network.NetIncomingMessage buffer, CItemManager itemManager)
    {
		String mess = buffer.ReadString();
        m_message = mess;
        
        // inventory
        if (m_attachedInventory == null)
        {
            m_attachedInventory = new CInventory();
        }

        ReadAttachedItems(buffer, m_attachedInventory, itemManager);
    }

    /// <summary>
    /// Reads a count, then five fields per item: server ID, template ID, amount, bound byte and
    /// remaining charges. The fields are read even when attachedInvent is null.
    /// </summary>
    protected void ReadAttachedItems(Lidgren.Network.NetIncomingMessage buffer, CInventory attachedInvent, CItemManager itemManager)
    {
        // clear inventory
        if (attachedInvent != null)
        {
            attachedInvent.clearInventoryItems();
        }

        Int32 numberOfItems = buffer.ReadVariableInt32();
        for (int itemCounter = 0; itemCounter < numberOfItems; itemCounter++)
        {
            Int32 serverID = buffer.ReadVariableInt32();
            Int32 templateID = buffer.ReadVariableInt32();
            Int32 amount = buffer.ReadVariableInt32();
            byte bound = buffer.ReadByte();
            Int32 remCharge = buffer.ReadVariableInt32();
       
            //go add it to the inventory
            if (attachedInvent != null)
            {
                // make the item
                CItemTemplate newTemplate = itemManager.GetItemTemplateForID(templateID);
                // An unknown template ID falls back to the item manager's default template, so the
                // item is still added.
                if (newTemplate == null)
                {
                    newTemplate = itemManager.GetDefaultTemplate();
                }
                // As with the header flags, only a byte of 1 marks the item bound.
                Boolean boundb = (bound == 1);
            
                CItem newItem = new CItem(newTemplate, serverID, amount);
                newItem.m_bound = boundb;
                newItem.m_remainingCharges = remCharge;
                attachedInvent.addToInventory(newItem);
            }
        }
    }

    /// <summary>
    /// Every check runs and any mismatch returns false. A null message, sender name or recipient
    /// always fails, and names are compared case-sensitively. For example, text "Hi", gold 10 and
    /// no inventory match ("Bob", 2, 10, 0) when the sender name is "Bob".
    /// </summary>
    internal bool MatchesInfo(String recipient, int messageLen, int attachedGold, int attachedItems)
    {
        bool result = true;
        if (m_message == null || m_message.Length != messageLen)
        {
            result = false;
        }

        if (m_attachedGold != attachedGold)
        {
            result = false;
        }

        int numMailItems = 0;

        CInventory inventory = m_attachedInventory;
        if (inventory != null)
        {
            // With no inventory the item count stays 0, which matches a request for 0 items.
            numMailItems = inventory.m_InventoryItems.Count;
        }

        if (numMailItems != attachedItems)
        {
            result = false;
        }

        if (m_senderName == null || recipient == null)
        {
            result = false;
        }
        else if (m_senderName != recipient)
        {
            result = false;
        }

        return result;

    }
}
