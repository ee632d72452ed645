/*
 * Handles the client side of player-versus-player duels over a Lidgren connection. Outgoing duel
 * requests and replies are written as a PVP command whose first field is a PVP_MESSAGE_TYPE value.
 * Incoming PVP messages enter through processPVPMessage, which reads that type and hands the rest
 * of the buffer to one handler. The handlers update the local player's pending duel request, start
 * or end the duel, and post chat lines or a confirm popup. Each handler reads every field it
 * expects before checking whether a game exists.
 */
using Lidgren.Network;
using UnityEngine;

internal class CH_PVPNetworkHandler
{
   
    /// <summary>
    /// Gives access to the current game (m_game), popups and the PVP title lookups; m_game may be
    /// null and every handler checks it.
    /// </summary>
    private CController m_controller;
    /// <summary>
    /// Creates outgoing messages tagged with a command type and owns the client connection
    /// (m_client) they are sent on.
    /// </summary>
    private NetworkManager m_networkManager;

    internal CH_PVPNetworkHandler(CController controller, NetworkManager networkManager){
        m_controller = controller;
        m_networkManager = networkManager;
    }

    /// <summary>
    /// Sent as a variable-length int right after the command type. This client sends values 0 and 2
    /// and handles values 1, 3, 4 and 5.
    /// </summary>
    internal enum PVP_MESSAGE_TYPE
    {
        CLIENT_DUEL_REQUEST = 0,
        SERVER_DUEL_REQUEST = 1,
        CLIENT_DUEL_REPLY = 2,
        SERVER_DUEL_REPLY = 3,
		DUEL_BEGIN = 4,
		DUEL_END = 5,
    }

    internal void processPVPMessage(NetIncomingMessage buffer)
    {
        // The remaining fields depend on this value, so it must be read first.
        int messageType = buffer.ReadVariableInt32();
        switch (messageType)
        {
            case (int)PVP_MESSAGE_TYPE.SERVER_DUEL_REQUEST:
                processServerDuelRequest(buffer);
                break;
            case (int)PVP_MESSAGE_TYPE.SERVER_DUEL_REPLY:
                processServerDuelReply(buffer);
                break;
			case (int)PVP_MESSAGE_TYPE.DUEL_BEGIN:
                processDuelBegin(buffer);
                break;
			case (int)PVP_MESSAGE_TYPE.DUEL_END:
                processDuelEnd(buffer);
                break;
            // Client-side types (0, 2) and unknown values are ignored, and the rest of the buffer
            // is left unread.
            default:
                break;
        }
    }

    /// <summary>
    /// Wire layout after the type is one byte (1 = accept, 0 = decline) followed by the
    /// challenger's id as a variable-length uint.
    /// </summary>
    internal void SendClientDuelReply(uint characterToChallengeID, bool isAccept)
    {
        NetOutgoingMessage replyMessage = m_networkManager.createMessage(NetworkManager.NetworkCommandType.PVPMessage);
        replyMessage.WriteVariableInt32((int)PVP_MESSAGE_TYPE.CLIENT_DUEL_REPLY);
        if (isAccept)
        {
            replyMessage.Write((byte)1);
        }
        else
        {
            replyMessage.Write((byte)0);
        }
        replyMessage.WriteVariableUInt32(characterToChallengeID);
        m_networkManager.m_client.SendMessage(replyMessage, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// The int id is cast to uint for the wire, so a negative value wraps, for example -1 becomes
    /// 4294967295.
    /// </summary>
    internal void sendClientDuelRequest(int characterToChallengeID)
    {
        NetOutgoingMessage bufferToServer = m_networkManager.createMessage(NetworkManager.NetworkCommandType.PVPMessage);
        bufferToServer.WriteVariableInt32((int)PVP_MESSAGE_TYPE.CLIENT_DUEL_REQUEST);
        bufferToServer.WriteVariableUInt32((uint)characterToChallengeID);

        // Records a pending DUEL request for this id. The reply, begin and end handlers later
        // close it with EndPendingRequest using the same type and id.
        if (m_controller.m_game != null && m_controller.m_game.GetPlayer() != null)
            m_controller.m_game.GetPlayer().CreateRequest((int)CPendingRequest.REQUEST_TYPE.DUEL, characterToChallengeID);
       
        m_networkManager.m_client.SendMessage(bufferToServer, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// An incoming challenge. Nothing is shown and no reply is sent when there is no game.
    /// </summary>
    internal void processServerDuelRequest(NetIncomingMessage buffer)
    {
        uint requestingCharacterID = buffer.ReadVariableUInt32();

        if (m_controller.m_game != null)
        {
            CSocialPlayerCharacter playerFound = m_controller.m_game.GetSocialPC((int)requestingCharacterID);

            // A challenger missing from the social list is declined automatically, and no popup is
            // shown.
            if (playerFound == null)
            {
                SendClientDuelReply(requestingCharacterID, false); //default to decline duel.
                return;
            }

            string name = playerFound.m_name;
            string message = name + " challenges you to a duel";
            m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
            // When a basic PC record exists, the popup text is built as rating title, ranking
            // title, name and level, for example "<rating> <rank> Name (12) challenges you to a
            // duel. Accept?". Otherwise it shows only the name.
            CBasicPC playerFound2 = m_controller.m_game.getBasicPC((int)requestingCharacterID);
            if (playerFound2 == null)
                m_controller.AddConfirmPopup(name + " challenges you to a duel. Accept?",
                    PopupDataContainer.POPUP_TYPE.POPUP_DUEL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
                    (int)requestingCharacterID);
            else
                m_controller.AddConfirmPopup(m_controller.m_PVPTitlesManager.getRatingTitle(playerFound2.m_pvpRating) + " " + m_controller.m_PVPTitlesManager.getRankingTitle(playerFound2.m_pvpLevel, playerFound2.m_classType, playerFound2.m_gender) + " " + name + " (" + playerFound2.m_level + ") challenges you to a duel. Accept?",
                    PopupDataContainer.POPUP_TYPE.POPUP_DUEL, HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
                    (int)requestingCharacterID);

        }
    }

    /// <summary>
    /// Every field is read before the game check, so the whole payload is consumed even when it is
    /// not used.
    /// </summary>
    internal void processServerDuelReply(NetIncomingMessage buffer)
    {
        char isAccept = (char)buffer.ReadByte();
        // Only a byte value of exactly 1 counts as accepted. Any other value is treated as
        // failure.
        bool isAcceptVal = isAccept == 1;
        uint targetCharacterID = buffer.ReadVariableUInt32();
        string reason = buffer.ReadString();

        if (m_controller.m_game != null)
        {
            // The pending request is closed even if the other character is missing from the social
            // list below.
            if (m_controller.m_game.GetPlayer() != null)
                m_controller.m_game.GetPlayer().EndPendingRequest((int)CPendingRequest.REQUEST_TYPE.DUEL, (int)targetCharacterID);


            CSocialPlayerCharacter playerFound = m_controller.m_game.GetSocialPC((int)targetCharacterID);
            if (playerFound != null)
            {
                string name = playerFound.m_name;
                // Four texts are possible: succeeded or failed, each with ": reason" appended only
                // when the server sent a non-empty reason.
                if (isAcceptVal)
                {
                    if (reason.Length > 0)
                    {
                        string message = name + " duel succeded: " + reason;
                        m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                    else
                    {
                        string message = name + " duel succeded";
                        m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                }
                else
                {
                    if (reason.Length > 0)
                    {
                        string message = name + " duel failed: " + reason;
                        m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }
                    else
                    {
                        string message = name + " duel failed";
                        m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                    }

                }
            }
        }

     }

    internal void processDuelBegin(NetIncomingMessage buffer)
	{
		// The field order is two doubles and then the target id. The two time values are passed to
		// SetUpDuel unchanged.
		double duelTimeOverValue = buffer.ReadDouble();
		double duelEndTimeValue = buffer.ReadDouble();
		uint targetCharacterID = buffer.ReadVariableUInt32();
		
		if(m_controller.m_game != null && m_controller.m_game.GetPlayer() != null)
        {
            if (m_controller.m_game.GetPlayer() != null)
                m_controller.m_game.GetPlayer().EndPendingRequest((int)CPendingRequest.REQUEST_TYPE.DUEL, (int)targetCharacterID);
            
			m_controller.m_game.GetPlayer().SetUpDuel(targetCharacterID, duelTimeOverValue, duelEndTimeValue);
		}
	}
	
	/// <summary>
	/// Ends the duel against the target. The winning team flag is passed to EndDuel unchanged.
	/// </summary>
	internal void processDuelEnd(NetIncomingMessage buffer)
	{
		uint targetCharacterID = buffer.ReadVariableUInt32();
		int winningTeamFlag = buffer.ReadVariableInt32();
        // The trailing string is read to move past it, and its value is not kept.
        buffer.ReadString();
		
		if(m_controller.m_game != null && m_controller.m_game.GetPlayer() != null)
        {
            CPlayableCharacter localPlayer = m_controller.m_game.GetPlayer();
            // The pending request is closed before EndDuel runs.
            localPlayer.EndPendingRequest((int)CPendingRequest.REQUEST_TYPE.DUEL, (int)targetCharacterID);
			localPlayer.EndDuel(winningTeamFlag, targetCharacterID);
		}
	}

}
