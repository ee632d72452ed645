/*
 * Keeps the client's view of the player's mailbox: the mail list, the limits the server sends for
 * names, subjects, messages and attachments, an unread flag, and the draft being composed with its
 * recipient and postage. ReadMailMessage is the entry point for incoming network messages. It
 * reads a type code, hands the rest of the buffer to the reader for the mail list, a single mail
 * update, send info or the unread notice, and then tells the game that mail data changed. A draft
 * set through SetDraftMail is checked against the send info that comes back. If the reply matches
 * and names a known recipient, the recipient and postage are stored and the confirmation page
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren;
using Lidgren.Network;

class CMailbox
{
    CController m_controller;
    private List<CPlayerMail> m_playerMail = new List<CPlayerMail>();
    private bool m_unreadMail;
    private int m_maxSubjectLength;
    private int m_maxNameLength;
    private int m_maxMessageLength;
    private int m_maxItemsToAttach;
    private int m_minCharacterLevel;
    private CPlayerMail m_draftMail;
    private int m_draftPostage;
    private CSocialPlayerCharacter m_draftRecipient;
    private bool m_waitingForRecipientData;
    /// <summary>
    /// Set to -1 by the constructor until SetOpenMailID is called.
    /// </summary>
    private int m_openMailID;

    /// <summary>
    /// Type codes read from the network. The values run from 1 to 12 in declaration order, and
    /// ReadMailMessage handles only 1 to 4.
    /// </summary>
    private enum MailMessageType : int { MMT_MailList=1,MMT_UnreadMailNotification,
        MMT_MailUpdate,MMT_SendInfo,MMT_RequestMailBox=5,MMT_RequestMessageInfo,
    MMT_DeleteMessage,MMT_ReturnMessage,MMT_TakeAttachments,MMT_RequestSendDetails=10,
    MMT_SendMessage,MMT_ClosedMailBox};

    internal CMailbox(CController controller)
    {
        m_unreadMail = false;
        m_controller = null;
        m_controller = controller;
        m_draftMail = null;
        m_draftRecipient = null;
        m_waitingForRecipientData = false;
        m_maxSubjectLength = 0;
        m_maxNameLength = 0;
        m_maxMessageLength = 0;
        m_maxItemsToAttach = 0;
        m_minCharacterLevel = 0;
        m_openMailID = -1;
        m_draftPostage = 0;
    }
    /// <summary>
    /// Replaces the entry with the same mail ID in place, keeping its position in the list, or
    /// appends newMail when no entry matches.
    /// </summary>
    private void MailUpdated(CPlayerMail newMail)
    {
        bool found = false;
        for (int i = 0; i < m_playerMail.Count && !found; i++)
        {
            CPlayerMail currentMail = m_playerMail[i];
            if (currentMail.GetMailID() == newMail.GetMailID())
            {
                m_playerMail[i] = newMail;
                currentMail = null;
                found = true;
            }
        }
        if (!found)
        {
            m_playerMail.Add(newMail);
        }
    }
    ~CMailbox()
    {
    }

    /// <summary>
    /// The reads must follow the sender's field order: five limits, then a count, then that many
    /// mails. The list is rebuilt from scratch and the unread flag is cleared.
    /// </summary>
    internal void ReadMailFromBuffer(NetIncomingMessage buffer)
    {
        m_maxNameLength = buffer.ReadVariableInt32();
        m_maxSubjectLength = buffer.ReadVariableInt32();
        m_maxMessageLength = buffer.ReadVariableInt32();
        m_maxItemsToAttach = buffer.ReadVariableInt32();
        m_minCharacterLevel = buffer.ReadVariableInt32();

        m_playerMail.Clear();
        int mailCount = buffer.ReadVariableInt32();
        for (int i = 0; i < mailCount; i++)
        {
            CPlayerMail newMail = new CPlayerMail(buffer);
            m_playerMail.Add(newMail);
        }
        m_unreadMail = false;
    }

    /// <summary>
    /// A leading byte of 0 means no mail follows. The single integer after it is read only to
    /// consume it, and the list stays unchanged. Otherwise the mail is read together with its
    /// extended data, which needs the master items manager, and merged by ID.
    /// </summary>
    internal void ReadMailUpdate(NetIncomingMessage buffer)
    {
        byte hasContent = buffer.ReadByte();
        if (hasContent == 0)
        {
            buffer.ReadVariableInt32();
        }
        else
        {
            CPlayerMail newMail = new CPlayerMail(buffer);
            newMail.ReadExtendedData(buffer, m_controller.m_masterItemsManager);
            MailUpdated(newMail);
        }
    }

    /// <summary>
    /// Every field, including the optional player and postage, is read before any check, so the
    /// buffer is consumed the same way whether or not the reply is used. The reply is applied only
    /// when a draft exists and its recipient name, attachment count, gold and subject size all
    /// match. Any other reply is dropped and the waiting flag is left as it is.
    /// </summary>
    internal void ReadSendInfo(NetIncomingMessage buffer)
    {
        string recipientName = buffer.ReadString();
        int attachmentCount = buffer.ReadVariableInt32();
        int goldCount = buffer.ReadVariableInt32();
        int subjectSize = buffer.ReadVariableInt32();

        byte hasPlayer = buffer.ReadByte();
        bool has_player = (hasPlayer == 1);
        CSocialPlayerCharacter player = null;
        int postage = 0;
        
        if (has_player)
        {
            player = m_controller.m_networkManager.ReadSocialPlayerCharacterFromMessage(buffer);
            postage = buffer.ReadVariableInt32();
        }
        if (m_draftMail != null)
        {
            // check that what we got back was info we asked for
            if (m_draftMail.MatchesInfo(recipientName, attachmentCount, goldCount, subjectSize))
            {
                // A known recipient stores the player and the postage and opens the confirmation
                // page; an unknown one clears the recipient. In both cases the waiting flag is
                // then cleared.
                if (has_player)
                {
                    SetDraftRecipient(player);
                    setDraftPostage(postage);
                    openConfirmPage();
                }
                else
                {
                    SetDraftRecipient(null);
                    player = null;
                }
                SetWaitingForRecipientData(false);
            }
            else
            {
                player = null;
            }
        }
        else
        {
            player = null;
        }
    }

    /// <summary>
    /// Instantiates the confirmation prefab only if no object with that name is in the scene.
    /// Renaming the instance removes Unity's "(Clone)" suffix, so the Find above detects it on the
    /// next call and no second page is made. If the prefab cannot be loaded, nothing happens.
    /// </summary>
    private void openConfirmPage()
    {
        var pageObject = GameObject.Find("UI_MailConfirm");

        if (pageObject == null)
        {
            GameObject confirmPage = (GameObject)Resources.Load("prefabs/pages/UI_MailConfirm");
            if (confirmPage != null)
            {
                GameObject newPage = (GameObject)GameObject.Instantiate(confirmPage);
                newPage.name = "UI_MailConfirm";
            }
        }
    }

    /// <summary>
    /// Fills in the limits and five sample mails with IDs 1 to 5 without any network data. Mails 3
    /// and 5 share one empty inventory, and mails 4 and 5 carry 100 gold.
    /// </summary>
    internal void LoadUpTestData()
    {
        m_maxSubjectLength = 20;
        m_maxNameLength = 30;
        m_maxMessageLength = 200;
        m_maxItemsToAttach = 5;
        m_minCharacterLevel = 5;
        {
            CPlayerMail mail = new CPlayerMail();
            string senderName = "File Lady";
            string subject = "Something of import unread";
            string message = "Lets pretent to say something long sdafa adfsgfga aergarhtaet gafdgae \\n more stuff aaeghaea aerg dafsd ag raeg aerg ae  aerg aerg  aerg grae \\n1\\n2\\n3\\n4\\n5\\n6\\n7\\n8\\n9\\n10\\nEnd";
            mail.SetUpWithDetails(1, 134, senderName, subject, message, false, null, 0, 0, false);
            m_playerMail.Add(mail);

            senderName = "File Lady";
            subject = "Something of import read";
            mail = new CPlayerMail();
            mail.SetUpWithDetails(2, 134, senderName, subject, message, false, null, 0, 0, true);
            m_playerMail.Add(mail);

            senderName = "Someone";
            subject = "Items";
            CInventory newInventory = new CInventory();
            mail = new CPlayerMail();
            mail.SetUpWithDetails(3, 155, senderName, subject, message, true, newInventory, 0, 0, true);
            m_playerMail.Add(mail);

            senderName = "Someone";
            subject = "gold";
            mail = new CPlayerMail();
            mail.SetUpWithDetails(4, 155, senderName, subject, message, false, null, 100, 0, true);
            m_playerMail.Add(mail);

            senderName = "Some other person";
            subject = "Gold and Items";
            mail = new CPlayerMail();
            mail.SetUpWithDetails(5, 158, senderName, subject, message, true, newInventory, 100, 0, true);
            m_playerMail.Add(mail);
        }
    }

    /// <summary>
    /// The type code is read first and the rest of the buffer is left to the matching reader; an
    /// unhandled code consumes nothing more. MailDataChanged is raised after every message,
    /// including unhandled ones, whenever a game object exists.
    /// </summary>
    internal void ReadMailMessage(NetIncomingMessage buffer)
    {
        MailMessageType mailMessageType = (MailMessageType)buffer.ReadVariableInt32();
        switch (mailMessageType)
        {
            case MailMessageType.MMT_MailList:
                ReadMailFromBuffer(buffer);
                // send a notification that mail has changed
                break;
            case MailMessageType.MMT_MailUpdate:
                ReadMailUpdate(buffer);
                // send a notification that mail has changed
                break;
            case MailMessageType.MMT_SendInfo:
                ReadSendInfo(buffer);
                break;
            case MailMessageType.MMT_UnreadMailNotification:
                m_unreadMail = true;
                break;
            default:
                break;
        }
   
        if (m_controller.m_game != null)
        {
            m_controller.m_game.MailDataChanged();
        }
    }

    internal bool GetUnreadMail()
    {
        return m_unreadMail;
    }
    internal void SetUnreadMail(bool newVal)
    {
        m_unreadMail = newVal;
    }
    internal int GetMaxSubjectLength()
    {
        return m_maxSubjectLength;
    }
    internal void SetMaxSubjectLength(int newVal)
    {
        m_maxSubjectLength = newVal;
    }
    internal int GetMaxNameLength()
    {
        return m_maxNameLength;
    }
    internal void SetMaxNameLength(int newVal)
    {
        m_maxNameLength = newVal;
    }
    internal int GetMaxMessageLength()
    {
        return m_maxMessageLength;
    }
    internal void SetMaxMessageLength(int newVal)
    {
        m_maxMessageLength = newVal;
    }
    internal int GetMaxItemsToAttach()
    {
        return m_maxItemsToAttach;
    }
    internal void SetMaxItemsToAttach(int newVal)
    {
        m_maxItemsToAttach = newVal;
    }
    internal int GetMinCharacterLevel()
    {
        return m_minCharacterLevel;
    }
    internal void SetMinCharacterLevel(int newVal)
    {
        m_minCharacterLevel = newVal;
    }
    /// <summary>
    /// Returns the live list rather than a copy, so changes made by the caller affect the mailbox.
    /// </summary>
    internal List<CPlayerMail> GetPlayerMail()
    {
        return m_playerMail;
    }
    internal CPlayerMail GetDraftMail()
    {
        return m_draftMail;
    }
    internal void SetDraftMail(CPlayerMail newVal)
    {
        m_draftMail = newVal;
    }
    internal CSocialPlayerCharacter GetDraftRecipient()
    {
        return m_draftRecipient;
    }
    internal void SetDraftRecipient(CSocialPlayerCharacter newVal)
    {
        m_draftRecipient = newVal;
    }
    internal bool GetWaitingForRecipientData()
    {
        return m_waitingForRecipientData;
    }
    internal void SetWaitingForRecipientData(bool newVal)
    {
        m_waitingForRecipientData = newVal;
    }
    internal int GetDraftPostage()
    {
        return m_draftPostage;
    }
    internal void setDraftPostage(int newVal)
    {
        m_draftPostage = newVal;
    }
    /// <summary>
    /// Linear search that returns the first non-null mail with this ID, or null when there is none.
    /// </summary>
    internal CPlayerMail GetMailForID(int mailID)
    {
        for(int i = 0; i < m_playerMail.Count; i++)
        {
            CPlayerMail mail = m_playerMail[i];
            if (mail != null && mail.GetMailID() == mailID)
            {
                return mail;
            }
        }
        return null;
    }
    internal void SetOpenMailID(int newVal)
    {
        m_openMailID = newVal;
    }
    internal int GetOpenMailID()
    {
        return m_openMailID;
    }
  }
