/*
 * Handles the client side of forming, answering and leaving parties. Outgoing requests, replies
 * and leave notices are written as a Party command whose first field is a PartyMessageType.
 * Incoming party messages enter through processPartyMessage, which dispatches server requests,
 * server replies and full party rosters. Party membership lives in the game's party-member list
 * and in the network manager's global social list under the Grouped flag, and both are cleared and
 * refilled together. SendPartyRequest limits how often requests go out using the time of the last
 * request sent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lidgren.Network;
using System.Xml.Serialization;

internal class CH_PartyNetworkHandler
{
    /// <summary>
    /// Minimum number of seconds between two party requests sent by SendPartyRequest.
    /// </summary>
    private const float HW_PARTY_TIME_OUT = 5f;

    private CController m_controller;
    private NetworkManager m_networkManager;

    /// <summary>
    /// Sent as a variable-length int after the command type. This client sends values 0, 2 and 5
    /// and handles values 1, 3 and 4.
    /// </summary>
    private enum PartyMessageType
    {
        PMT_PartyRequestFromPlayer = 0,
        PMT_PartyRequestFromServer = 1,
        PMT_PartyReplyFromPlayer = 2,
        PMT_PartyReplyFromServer = 3,
        PMT_NewPartyConfiguration = 4,
        PMT_LeaveParty = 5
    }

    /// <summary>
    /// NetTime.Now value of the last party request that passed the rate limit. It starts at 0.
    /// </summary>
    double m_lastGroupRequestTime = 0;


    internal CH_PartyNetworkHandler( CController controller, NetworkManager networkManager )
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }
    internal void processPartyMessage( NetIncomingMessage buffer )
    {
        PartyMessageType messageType = (PartyMessageType)buffer.ReadVariableInt32();

        switch ( messageType )
        {
            case CH_PartyNetworkHandler.PartyMessageType.PMT_PartyRequestFromServer:
                processPartyRequest( buffer );
                break;

            case CH_PartyNetworkHandler.PartyMessageType.PMT_PartyReplyFromServer:
                processPartyReply( buffer );
                break;

            case CH_PartyNetworkHandler.PartyMessageType.PMT_NewPartyConfiguration:
                processNewPartyConfiguration( buffer );
                break;

            // Types sent by the client (0, 2, 5) and unknown values are ignored.
            default:
                break;
        }

    }
    /// <summary>
    /// Shows a confirm popup for an incoming party invite. No reply is sent from here when the game
    /// is missing or the requester is not in the social list.
    /// </summary>
    private void processPartyRequest( NetIncomingMessage buffer )
    {
        int requestingID = buffer.ReadVariableInt32();

        if(m_controller.m_game == null)
            return;

        string name = string.Empty;

        if ( m_controller.m_game != null)
        {
            CSocialPlayerCharacter playerFound = m_controller.m_game.GetSocialPC( requestingID );

            if ( playerFound != null)
            {
                // Name prefixes are stripped so that only the bare name appears in the prompt.
                name = CUtilities.GetNameNoPrefixes(playerFound.m_name);

                if ( name != null )
                {
                    string message = name + " wants to form a group. Accept?";
                    bool rc = m_controller.AddConfirmPopup( message, PopupDataContainer.POPUP_TYPE.POPUP_GROUP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, requestingID );
                    // The system chat line is added only when AddConfirmPopup reports success.
                    if (rc)
                    {
                        string sCharacterMessage = name + " wants to form a party";
                        m_controller.m_game.AddLine(sCharacterMessage, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                }
            }
            else
                return;
        }
    }

    private void processPartyReply( NetIncomingMessage buffer )
    {
        int requestingID = buffer.ReadVariableInt32();
        // Both fields are read before the game check, so the message is fully consumed.
        NetworkManager.HW_FRIEND_REPLY reply = (NetworkManager.HW_FRIEND_REPLY) buffer.ReadVariableInt32();

        if(m_controller.m_game == null)
            return;

        string name = null;

        if ( m_controller.m_game != null)
        {
            CSocialPlayerCharacter playerFound = m_controller.m_game.GetSocialPC( requestingID );

            // An unknown character returns here, and in that case the pending GROUP flag is not
            // cleared.
            if ( playerFound != null )
            {
                name = playerFound.m_name;
            }
            else
                return;
        }
        else
            return;

        string message = String.Empty;

        // 0 produces the error text, ACCEPT and REJECT produce their own texts, and every other
        // value is reported as a timeout.
        if ( (int)reply == 0 )
        {
            message = "An error occured With the party request to " + name;
        }
        else if ( (int)reply == (int)NetworkManager.HW_FRIEND_REPLY.ACCEPT )
        {
            message = name + " accepted your party request";
        }
        else if ( (int)reply == (int)NetworkManager.HW_FRIEND_REPLY.REJECT )
        {
            message = name + " rejected your party request";
        }
        else
        {
            message = "Your request to " + name + " timed out";
        }

        m_controller.m_game.AddLine( message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM );
		// Clears the flag that SendPartyRequest set, once the answer has been shown.
		m_controller.m_game.m_pending[(byte)CGame.PENDING.GROUP] = false;
    }

    /// <summary>
    /// Replaces the whole local party with the roster the server sent. Old members lose the Grouped
    /// flag and the list is emptied before the new entries are added.
    /// </summary>
    private void processNewPartyConfiguration( NetIncomingMessage buffer )
    {
        int nameArraySize = buffer.ReadVariableInt32();

        List<CSocialPlayerCharacter> members = null;

        if(m_controller.m_game != null)
        {
            m_controller.m_game.SocialListsUpdated();
            members = m_controller.m_game.GetPartyMembers();
            for(int i = 0; i < members.Count; i++)
                m_networkManager.removeFromGlobalSocialList(members[i], CSocialPlayerCharacter.Flags.Grouped);

            members.Clear();
        }

        // All five fields of each entry are read even when there is no game, so the buffer
        // position stays correct for every entry.
        for ( int ii = 0; ii < nameArraySize; ii++ )
        {
            string name = buffer.ReadString();
            int serverID = buffer.ReadVariableInt32();
            int zoneID = buffer.ReadVariableInt32();
            int level = buffer.ReadVariableInt32();
            int classType = buffer.ReadVariableInt32();
            if ( members != null )
            {
                // The entry for the local player is skipped, so the list holds only the other
                // members. A roster of one entry therefore leaves the list empty.
                if ( serverID != (int)m_controller.m_game.GetPlayer().CharacterData.m_ServerCharacter_id )
                {
                    CSocialPlayerCharacter newPC = new CSocialPlayerCharacter();
                    newPC.m_name        = name;
                    newPC.m_serverID    = serverID;
                    newPC.m_zoneID      = zoneID;
                    newPC.m_level       = level;
                    newPC.Online        = true;
                    newPC.m_classType   = (CLASS_TYPE) classType;
                    // Links the new member to a basic PC record if one exists for that server id.
                    newPC.m_basicPCLink = m_controller.m_game.getBasicPC( serverID );
                    
                    m_networkManager.addToGlobalSocialList(newPC, CSocialPlayerCharacter.Flags.Grouped);

                        members.Add( newPC );
                    CUtilities.logDebug("added " + name + " to Members List");
                }
                else
                {
                    if(nameArraySize <= 1)
                        CUtilities.logDebug("party empty");
                }
            }

        }
    }
    /// <summary>
    /// Returns false without sending when the previous request was less than HW_PARTY_TIME_OUT
    /// seconds ago.
    /// </summary>
    internal bool SendPartyRequest( int inviteeID )
    {
        double currTime = Lidgren.Network.NetTime.Now;
        if ( currTime < m_lastGroupRequestTime + HW_PARTY_TIME_OUT )
        //quick outbox: if client is sending group requests too often, use m_lastGroupRequestTime as a substitute for two-way packet time out
        {
            CUtilities.logDebug( "Group request not yet timed out" );

            // For example, with the last request at 100.0 and the current time 102.5, timeDif is
            // 2.5 and the chat line says "please wait 2.5 seconds".
            double timeDif = ( m_lastGroupRequestTime + HW_PARTY_TIME_OUT ) - currTime;
            float timeToSend = (float)timeDif;

            if ( m_controller.m_game != null )
                m_controller.m_game.AddLine( CUtilities.CreateFormattedString( "Too many group requests; please wait " + timeToSend.ToString( "###.#" ) + " seconds", timeDif ), HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM );

            return false;
        }

        // The clock is stamped only when a request actually goes out, so rejected attempts do not
        // extend the wait.
        m_lastGroupRequestTime = Lidgren.Network.NetTime.Now;

		if(m_controller.m_game != null)
		{
			// Marks a group request as pending. processPartyReply clears this flag when the server
			// answers.
			m_controller.m_game.m_pending[(byte)CGame.PENDING.GROUP] = true;
		}

        NetOutgoingMessage bufferLogin = m_networkManager.createMessage( NetworkManager.NetworkCommandType.PartyMessage );
        bufferLogin.WriteVariableInt32( (int)PartyMessageType.PMT_PartyRequestFromPlayer );
        bufferLogin.WriteVariableInt32( inviteeID );

        m_networkManager.m_client.SendMessage( bufferLogin, NetDeliveryMethod.ReliableOrdered );
        return true;

    }

    /// <summary>
    /// Wire layout after the type is the requester's id followed by the reply value, both as
    /// variable-length ints.
    /// </summary>
    internal void SendPartyReply( int requestingID, NetworkManager.HW_FRIEND_REPLY reply )
    {
        NetOutgoingMessage bufferLogin = m_networkManager.createMessage( NetworkManager.NetworkCommandType.PartyMessage );
        bufferLogin.WriteVariableInt32( (int)PartyMessageType.PMT_PartyReplyFromPlayer );
        bufferLogin.WriteVariableInt32( requestingID );
        bufferLogin.WriteVariableInt32( (int)reply );

        m_networkManager.m_client.SendMessage( bufferLogin, NetDeliveryMethod.ReliableOrdered );
    }

    /// <summary>
    /// The leave notice is sent first. Afterwards the local party list and the Grouped flags are
    /// cleared and the social lists are refreshed, without waiting for the server to confirm.
    /// </summary>
    internal void sendLeaveParty()
    {
        NetOutgoingMessage bufferLogin = m_networkManager.createMessage( NetworkManager.NetworkCommandType.PartyMessage );
        bufferLogin.WriteVariableInt32( (int)PartyMessageType.PMT_LeaveParty );

        m_networkManager.m_client.SendMessage( bufferLogin, NetDeliveryMethod.ReliableOrdered );
        List<CSocialPlayerCharacter> members = null;
        if(m_controller.m_game != null)
        {
            members = m_controller.m_game.GetPartyMembers();
            for(int i = 0; i < members.Count; i++)
                m_networkManager.removeFromGlobalSocialList(members[i], CSocialPlayerCharacter.Flags.Grouped);
            
            members.Clear();
        }

        if(m_controller.m_game != null)
            m_controller.m_game.SocialListsUpdated();
    }


}
