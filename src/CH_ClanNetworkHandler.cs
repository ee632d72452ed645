/*
 * Builds clan requests for the server and turns the server's clan replies into the game's clan
 * state. Each outgoing message is created under the ClanMessage command. It starts with an
 * HW_CLAN_MESSAGE_TYPE tag written as a variable-length int, then the fields for that type, and it
 * is sent reliable and ordered. ProcessClanMessage reads the same tag and sends invites to
 * ProcessClanInvite and clan lists to ReadClanFromMessage. ReadClanFromMessage rebuilds the CClan
 * member list through ReadToClanSocialList and ReadClanMemberFromMessage. The controller's game
 * object and the network manager's global social list are shared state here, and the game object
 * may be null.
 */
using HW_CLAN_LIST_TYPE = System.Collections.Generic.List<CSocialPlayerCharacter>;
using System;

class CH_ClanNetworkHandler
{
    
    /// <summary>
    /// Supplies the game object whose clan, chat box and popups are updated here; m_game is checked
    /// for null at each use.
    /// </summary>
    private CController m_controller;
    /// <summary>
    /// Creates outgoing messages, owns the client connection and keeps the global social list that
    /// clan members are added to and removed from.
    /// </summary>
    private NetworkManager m_networkManager;

    /// <summary>
    /// The numbers are the tags written to and read from the wire, so each name must keep its
    /// value. The numbering skips 6 and 7.
    /// </summary>
    internal enum HW_CLAN_MESSAGE_TYPE
    {
        HW_CLAN_MESSAGE_TYPE_CREATE_CLAN = 0,
        HW_CLAN_MESSAGE_TYPE_CLAN_LIST = 1,
        HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST = 2,
        HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REPLY = 3,
        
        
        HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER = 4,
        HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER = 5,
        /// <summary>
        /// The server sends 8 to deliver an invite, and ProcessClanMessage dispatches on it; the
        /// player's answer goes out as 3 through SendClanInviteReply.
        /// </summary>
        HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REQUEST = 8,
        HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REPLY = 9,
        
        HW_CLAN_MESSAGE_TYPE_DISBAND_CLAN = 10,
        HW_CLAN_MESSAGE_TYPE_CHANGE_MESSAGE = 11,
        
        
    };
    
    internal CH_ClanNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }
    
    /// <summary>
    /// Payload is the create tag followed by the clan name string.
    /// </summary>
    internal void sendCreateClanRequest(String clanName)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CREATE_CLAN);
        msg.Write(clanName);        
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// The wire order is tag, requestingID, reply code, then sendersID, so the reply code sits
    /// between the two IDs; reordering these writes changes what the reader takes each field to be.
    /// </summary>
    internal void SendClanInviteReply(int requestingID, int sendersID, NetworkManager.HW_FRIEND_REPLY reply)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REPLY);
        msg.WriteVariableInt32(requestingID);
        msg.WriteVariableInt32((int)reply);
        msg.WriteVariableInt32(sendersID);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);                
    }
    
    /// <summary>
    /// Shared by operations that need only a character ID; the caller chooses the tag, so any
    /// HW_CLAN_MESSAGE_TYPE value can be sent with this layout.
    /// </summary>
    internal void SendClanOrganisationMessage(int characterID, HW_CLAN_MESSAGE_TYPE messageType)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)messageType);
        msg.WriteVariableInt32(characterID);    
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// Same as SendClanOrganisationMessage with the character's current rank appended after the ID.
    /// </summary>
    internal void SendClanChangeRankMessage(int characterID, int currentRank, HW_CLAN_MESSAGE_TYPE messageType)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)messageType);
        msg.WriteVariableInt32(characterID);    
        msg.WriteVariableInt32(currentRank);    
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// Carries only the tag; no clan or character ID is sent.
    /// </summary>
    internal void SendDisbandClanMessage()
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DISBAND_CLAN);        
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    internal void SendChangeClanMessage(String newMessage)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClanMessage);
        msg.WriteVariableInt32((int)HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CHANGE_MESSAGE);
        msg.Write(newMessage);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
        
    }
       
    /// <summary>
    /// Routes one incoming clan message by its leading tag; the rest of the buffer is left for the
    /// chosen reader.
    /// </summary>
    internal void ProcessClanMessage(Lidgren.Network.NetIncomingMessage buffer)
    {
        // The cast does not check the value, so a number with no matching name falls through to
        // default.
        HW_CLAN_MESSAGE_TYPE messageType = (HW_CLAN_MESSAGE_TYPE)buffer.ReadVariableInt32();
        
        switch (messageType)
        {
            case CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_SERVER_REQUEST:
            {
                ProcessClanInvite(buffer);
            }
            break;
           
            case CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_CLAN_LIST:
            {
                ReadClanFromMessage(buffer);
            }
            break;
            // Any other tag is ignored and the rest of its payload stays unread.
            default:
            
            break;
        }   
        
    }
    
    /// <summary>
    /// Reads four fields in a fixed order: an ID, the clan name, the inviting character's ID and
    /// that character's name. All are read before the game check, so the buffer is consumed even
    /// when nothing is shown.
    /// </summary>
    internal void ProcessClanInvite(Lidgren.Network.NetIncomingMessage buffer)
    {
        Int32 requestingID = buffer.ReadVariableInt32();
        String requestingName = buffer.ReadString();
        Int32 sendersID = buffer.ReadVariableInt32();
        String sendersName = buffer.ReadString();
        
        CUtilities.logDebug(sendersName + " invited you to join " + requestingName);
        
        // make the dialog for accepting ...
        String text = sendersName + " wants to invite you to clan " + requestingName;
        
        if (m_controller.m_game != null)
        {
            // send it to the chat box as well
            m_controller.m_game.AddLine(text, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
            // The popup carries both IDs, sendersID and requestingID, so that accepting it can
            // answer the invite.
            m_controller.AddConfirmPopup("You've been invited to join Clan " + requestingName + ". Accept?", PopupDataContainer.POPUP_TYPE.POPUP_CLAN, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, sendersID, 30, requestingID);
        }      
    }
    
    /// <summary>
    /// Replaces the current clan with the one in the message. Old members lose their ClanMember
    /// flag in the global list and the list is cleared. Then the clan ID, name, member list and
    /// message are read in that order, and a negative ID stops the read after the ID.
    /// </summary>
    internal void ReadClanFromMessage(Lidgren.Network.NetIncomingMessage buffer)
    {   
        HW_CLAN_LIST_TYPE oldClanMembers = null;    
        
        if (m_controller.m_game != null)
        {
            // Notifies listeners before the teardown; a second notification follows the rebuild at
            // the end.
            m_controller.m_game.SocialListsUpdated();
            CClan currentClan = m_controller.m_game.GetClan();
            if (currentClan != null)
            {
                oldClanMembers = currentClan.GetClanMembers(); 
            }
            
            //trawl through and set to false
            for (int m = 0; oldClanMembers != null && m < oldClanMembers.Count; m++)
            {
                // Clears only the ClanMember flag for each old member in the global social list,
                // before the list itself is emptied.
                m_networkManager.removeFromGlobalSocialList(oldClanMembers[m],  CSocialPlayerCharacter.Flags.ClanMember);
            }
            if (oldClanMembers != null)
            {
                // Empties the list obtained from the clan after the flags are cleared, so the
                // later reads start from no members.
                oldClanMembers.Clear();
            }
        }
        
        
        // Clan ID
        Int32 clanID = buffer.ReadVariableInt32();
        
        // A negative ID means the player has no clan. For example, with -1 the lists are
        // destroyed, the clan's ID becomes -1, and no name, members or message are read.
        if (clanID < 0)
        {
            CClan clan = null;
            if (m_controller.m_game != null)
            {
                clan = m_controller.m_game.GetClan();
            }
            
            if (clan != null)
            {             
                clan.DestroyClanLists();
                clan.SetClanID(clanID);            
            }
            return;
        }
        
        // Clan Name        
        
        String clanName = buffer.ReadString();
                
        // Clan Members
        CClan newClan = null;
        if (m_controller.m_game != null)
        {
            newClan = m_controller.m_game.GetClan();
        }
        // If the game has no clan yet, one is created and attached. With no game, the new clan is
        // filled and then dropped, which still consumes the buffer.
        if (newClan == null)
        {
            newClan = new CClan();
            if (m_controller.m_game != null)
            {
                m_controller.m_game.SetClan(newClan);
            }
        }
        else
        {
            // An existing clan has its lists destroyed before the refill so that members from the
            // previous list do not remain.
            newClan.DestroyClanLists();
        }
                
        newClan.SetClanID(clanID);
        
        newClan.setClanName(clanName);
        
        // read clan members        
        HW_CLAN_LIST_TYPE socialList = newClan.GetClanMembers();
        // Handles a null list by reading and discarding each member, which keeps the position
        // right for the clan message read next.
        ReadToClanSocialList(buffer, socialList);
        
        // Clan Message
        
        String clanMessage = buffer.ReadString();        
        // The clan message is the last field of the reply.
        newClan.SetClanMessage(clanMessage);
        
        if (m_controller.m_game != null)
        {
            // Sorting happens before the update notification, so listeners see the ordered list.
            m_controller.m_game.SortClan();
            m_controller.m_game.SocialListsUpdated();
        }
    }
    
    /// <summary>
    /// Reads a member count and then that many members. Each one goes through addToGlobalSocialList
    /// with the ClanMember flag, and the instance that call returns, not the freshly read one, is
    /// stored in the clan list.
    /// </summary>
    private void ReadToClanSocialList(Lidgren.Network.NetIncomingMessage buffer, HW_CLAN_LIST_TYPE socialList)
    {
        // Clan Members
        int numberClanMembers = buffer.ReadVariableInt32();
        
        // A count of zero or below runs no iterations and reads nothing more.
        for (int cmCounter = 0; cmCounter < numberClanMembers; cmCounter++)
        {
        	if (socialList != null)
        	{
	            CSocialPlayerCharacter character = ReadClanMemberFromMessage(buffer);
				if (character != null)
				{
	                // The returned entry is what the clan list holds, so the clan list and the
	                // global list refer to the same member objects.
	                CSocialPlayerCharacter insertedClanMember = m_networkManager.addToGlobalSocialList(character, CSocialPlayerCharacter.Flags.ClanMember);
    	            socialList.Add(insertedClanMember);            
				}
            	
    	    } 
    	    else
    	    {
    	    	// Skips one member's fields when there is no list to fill, so that later members
    	    	// and the clan message still line up.
    	    	ReadClanMemberFromMessageNOC(buffer);
    	    }    	
        }
    }
    
    /// <summary>
    /// Reads and drops the same eight fields as ReadClanMemberFromMessage, in the same order. The
    /// two methods must change together or the following reads fall out of step.
    /// </summary>
    private void ReadClanMemberFromMessageNOC(Lidgren.Network.NetIncomingMessage buffer)
    {
    	String name = buffer.ReadString();
		Int32 serverID = buffer.ReadVariableInt32();
		byte online = (byte)buffer.ReadByte();
		Int32 zoneID = buffer.ReadVariableInt32();
		Int32 level = buffer.ReadVariableInt32();
		Int32 classType = buffer.ReadVariableInt32();
		Int32 raceID = buffer.ReadVariableInt32();
		Int32 clanRank = buffer.ReadVariableInt32();    	
    }
    
    /// <summary>
    /// Builds a social character from eight fields: name, server ID, online byte, zone, level,
    /// class, race and clan rank.
    /// </summary>
    internal CSocialPlayerCharacter ReadClanMemberFromMessage(Lidgren.Network.NetIncomingMessage buffer)
    {
        String name = buffer.ReadString();
		Int32 serverID = buffer.ReadVariableInt32();
		byte online = (byte)buffer.ReadByte();
		Int32 zoneID = buffer.ReadVariableInt32();
		Int32 level = buffer.ReadVariableInt32();
		Int32 classType = buffer.ReadVariableInt32();
		Int32 raceID = buffer.ReadVariableInt32();
		Int32 clanRank = buffer.ReadVariableInt32();
		
		// create the character
		CSocialPlayerCharacter newCharacter = new CSocialPlayerCharacter();
		newCharacter.m_serverID = serverID;
		newCharacter.m_name = name;
		
        // Only 0 counts as offline; any other byte value, such as 2, sets Online to true.
        if (online == 0)
        {
            newCharacter.Online = false;
        }
        else
        {
            newCharacter.Online = true;
        }    
        
        newCharacter.m_zoneID = zoneID;
        newCharacter.m_level = level;
        // The raw int is cast to CLASS_TYPE without a range check.
        newCharacter.m_classType = (CLASS_TYPE)classType;
        newCharacter.m_raceID = raceID;
        
        newCharacter.m_clanRank = clanRank;
        // Sets the clan flag on the new object; ReadToClanSocialList also passes the ClanMember
        // flag to the global list.
        newCharacter.ClanMember = true;
        
        return newCharacter;        
    }
}
