/*
 * Sends the player's friend actions to the server: friend request, reply, remove, block, unblock
 * and the social list request. It also turns the server's incoming friend requests and replies
 * into chat lines and a confirm popup. Outgoing friend requests are rate-limited through
 * m_lastFriendRequestTime and HW_FRIEND_TIME_OUT. sendFriendRequest stamps the time and refuses
 * further requests inside that window, and canInviteFriend tests the same window without sending.
 * sendFriendRequest sets m_pending[1] on the game screen and ProcessFriendReply clears it.
 */
using System;

class CH_FriendNetworkHandler
{
    // coordinator
    private CController m_controller;
    /// <summary>
    /// Creates the outgoing messages and owns the client they are sent on.
    /// </summary>
    private NetworkManager m_networkManager;
    
    // time since app started for last time we sent friend request
    private double m_lastFriendRequestTime = 0f;
    /// <summary>
    /// Minimum gap between two friend requests. m_lastFriendRequestTime starts at 0, so requests
    /// within the first 15 seconds of app time are also refused.
    /// </summary>
    private float HW_FRIEND_TIME_OUT = 15.0f; //seconds
    
    internal CH_FriendNetworkHandler(CController controller, NetworkManager networkManager)
    {
        m_controller = controller;
        m_networkManager = networkManager;
    }
    
    /// <summary>
    /// The wire order is characterID, then the reply code.
    /// </summary>
    internal void SendFriendReply(NetworkManager.HW_FRIEND_REPLY reply, int characterID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClientFriendReply);
        msg.WriteVariableInt32(characterID);
        msg.WriteVariableInt32((int)reply);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// Both fields are read before the game check, so the buffer is consumed even when no popup can
    /// be shown.
    /// </summary>
    internal void ProcessServerFriendRequest(Lidgren.Network.NetIncomingMessage buffer)
    {
        Int32 characterID = buffer.ReadVariableInt32();
        String friendName = buffer.ReadString();
        
        // without a game screen there is nothing to show the request on
        if (m_controller.m_game == null)
        {
            return;
        }
                
        // AddConfirmPopup reports whether the popup was queued. The last argument is -1 here,
        // where the clan invite passes its requesting ID.
        Boolean added = m_controller.AddConfirmPopup(friendName + " wants to be friends. Accept?", 
                                                                                    PopupDataContainer.POPUP_TYPE.POPUP_FRIEND,
                                                                                    HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
                                                                                    characterID, 
                                                                                    30,
                                                                                    -1);
        
        // only put a line in if it's successfully added to popup list
        if (added)
        {
            
            // we use a different colour for System messages - 
            String text = friendName + " sent you a friend request";
            m_controller.m_game.AddLine(text, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
        }        
    }
    
    /// <summary>
    /// Reads the friend's name, then the reply code.
    /// </summary>
    internal void ProcessFriendReply(Lidgren.Network.NetIncomingMessage buffer)
    {
        String friendName = buffer.ReadString();
        NetworkManager.HW_FRIEND_REPLY reply = (NetworkManager.HW_FRIEND_REPLY)buffer.ReadVariableInt32();
    
        String 	text = null;     
        
        // Any code other than ERROR, ACCEPT or REJECT, including unknown numbers, produces the
        // timed-out text.
        if (reply == NetworkManager.HW_FRIEND_REPLY.ERROR)
        {
            text = "An error occured With the friend request to " + friendName;
        }
        else if (reply == NetworkManager.HW_FRIEND_REPLY.ACCEPT)
        {
            text = friendName + " accepted your friend request";
        }
        else if (reply == NetworkManager.HW_FRIEND_REPLY.REJECT)
        {
            text = friendName + " rejected your friend request";
        }
        else 
        {
            text = "Your request to " + friendName + " timed out";
        }
        
        if (m_controller.m_game != null)
        {
            m_controller.m_game.AddLine(text, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);       
            // Clears the pending flag that sendFriendRequest set when the request went out.
            m_controller.m_game.m_pending[1] = false;
        }
    }
    
    /// <summary>
    /// Returns false without sending while the window is open. For example, with the last request
    /// at 100.0 and the time now 106.2, 106.2 &lt; 115 is true, so timeLeft is 8.8 and the chat
    /// shows "please wait 8.8 seconds".
    /// </summary>
    internal Boolean sendFriendRequest(int characterID)
    {
        double timeNow = m_controller.timeSinceAppStarted();
        if (timeNow < m_lastFriendRequestTime + HW_FRIEND_TIME_OUT)
        {
            // we need to tell the user that we couldn't, and for how long we have to wait
            if (m_controller.m_game == null)
            {
                // With no game screen the request is refused silently and the timestamp is left
                // unchanged.
                return false;
            }
            
            double timeLeft = m_lastFriendRequestTime + HW_FRIEND_TIME_OUT - timeNow;
            float timeLeftF = (float)timeLeft;
            // The custom format "###.#" gives one decimal place and drops a leading zero, so 0.4
            // seconds prints as ".4".
            String actanswer = "Too many friend requests; please wait " + timeLeftF.ToString("###.#") + " seconds";
            
            m_controller.m_game.AddLine(actanswer, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);           
            
            return (false);
        }
        
        // else, set the time to be time since the app started
        m_lastFriendRequestTime = m_controller.timeSinceAppStarted();
        // The pending flag lives on the game screen, so it is only set when one exists.
        if (m_controller.m_game != null)
        {
            m_controller.m_game.m_pending[1] = true;
        }
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.ClientFriendRequest);
        msg.WriteVariableInt32(characterID);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
        // True only on the path that sends the request and restarts the window.
        return true;
    }
    
    internal void sendRemoveFriend(int characterID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.RemoveFriend);
        msg.WriteVariableInt32(characterID);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// Uses the same window as sendFriendRequest with the comparison turned around. Exactly at last
    /// + 15 seconds both methods allow a request; one tick earlier both refuse.
    /// </summary>
    internal Boolean canInviteFriend()
    {
        double timeNow = m_controller.timeSinceAppStarted();
        if (m_lastFriendRequestTime + HW_FRIEND_TIME_OUT > timeNow)
        {
            //we can't friend
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sends only the target's ID under the BlockCharacter command; sendUnblockCharacter uses the
    /// same layout under its own command.
    /// </summary>
    internal void sendBlockCharacter(int characterID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.BlockCharacter);
        msg.WriteVariableInt32(characterID);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    internal void sendUnblockCharacter(int characterID)
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.UnblockCharacter);
        msg.WriteVariableInt32(characterID);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
    
    /// <summary>
    /// Has no payload; the command type alone identifies the request.
    /// </summary>
    internal void sendSocialListRequest()
    {
        Lidgren.Network.NetOutgoingMessage msg = m_networkManager.createMessage(NetworkManager.NetworkCommandType.RequestSocialLists);
        
        m_networkManager.m_client.SendMessage(msg, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);        
    }
}
