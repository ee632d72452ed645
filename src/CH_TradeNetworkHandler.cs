/*
 * Runs the client side of player-to-player trading. Incoming trade packets go through
 * ProcessTradeMessage, which reads a sub-type and hands the rest of the buffer to a matching
 * reader; the outgoing methods each write their own sub-type and send reliably ordered. The
 * handler shares state across calls: the last request's character id and time, which throttle new
 * requests and are cleared on cancel, window open or completion, and the game's m_pending[0] flag,
 * which requests, cancels and ready toggles set or clear. Each reader must take fields off the
 * buffer in exactly the order the sender wrote them.
 */
using System;
using UnityEngine;
using Lidgren.Network;

internal class CH_TradeNetworkHandler
{
	/// <summary>
	/// The numeric values travel on the wire. The Self* members and ClientAcceptTrade are written
	/// by this client; the others are read from incoming messages. Inserting or reordering a member
	/// shifts every value after it.
	/// </summary>
	enum TRADE_MESSAGE
	{
		SelfInitiateTrade = 0,
		OtherInitiateTrade,
		SelfCancelTrade,
		OtherCancelTrade,
		SelfUpdateTradeSlot,
		TradeScreenUpdate,
		SelfToggleTradeReadyButton,
		OtherToggleTradeReadyButton,
		TradeComplete,
		ClientAcceptTrade,
		OpenTradeWindow,
	};

	/// <summary>
	/// Seconds a new, non-reply request must wait after the previous one before initiateTrade will
	/// send it.
	/// </summary>
	const float HW_TRADE_TIME_OUT = 15.0f;

	private CController m_controller;
	private NetworkManager m_networkManager;

	/// <summary>
	/// Starting at 0 means the first request is blocked only while timeSinceAppStarted is still
	/// under 15 seconds.
	/// </summary>
	internal double m_lastTradeRequestTime = 0.0;
	internal int m_lastTradeRequestCharacterID = -1;  // Character we sent latest request to
	internal bool m_lastTradeWasReply = false;//Need to know if local trade requested
	
	internal CH_TradeNetworkHandler(CController controller, NetworkManager networkManager)
	{
		m_controller = controller;
		m_networkManager = networkManager;
	}

	internal void ProcessTradeMessage(NetIncomingMessage buffer)
	{
		// The sub-type is the first field after the command type. Unhandled values, including
		// every Self* type, are logged and the rest of the message is left unread.
		TRADE_MESSAGE tradeMessageType = (TRADE_MESSAGE)buffer.ReadVariableInt32();

		// Process the reply

		switch(tradeMessageType)
		{
			case TRADE_MESSAGE.OtherInitiateTrade:
				{
					ProcessOtherInitiateTrade(buffer);
				}
				break;
			case TRADE_MESSAGE.OtherCancelTrade:
				{
					processOtherCancelTrade(buffer);
				}
				break;
			case TRADE_MESSAGE.TradeScreenUpdate:
				{
					processTradeScreenUpdate(buffer);
				}
				break;
			case TRADE_MESSAGE.OtherToggleTradeReadyButton:
				{
					processOtherToggleTradeReadyButton(buffer);
				}
				break;
			case TRADE_MESSAGE.TradeComplete:
				{
					tradeComplete(buffer);
				}
				break;
			case TRADE_MESSAGE.OpenTradeWindow:
				{
					processOpenTradeWindow(buffer);
				}
				break;
			default:
				{
					CUtilities.logDebug("Encountered unhandled trade message " + tradeMessageType);
				}
				break;
		}
	}

	/// <summary>
	/// Reads the sender's id, then a byte where 1 marks a reply. If no social character matches the
	/// id, it logs and returns without any popup. A reply is only logged; a fresh request adds a
	/// system chat line and a confirm popup that carries the id, so accepting can refer back to
	/// that character.
	/// </summary>
	internal void ProcessOtherInitiateTrade(NetIncomingMessage buffer)
	{
		//id
		int id = buffer.ReadVariableInt32();
		// init reply
		bool initReply = (buffer.ReadByte() == 1 ? true : false);

		if(m_controller.m_game != null)
		{
			CSocialPlayerCharacter otherPC = m_controller.m_game.GetSocialPC(id);
			string otherCharName = String.Empty;
			if(otherPC == null)
			{
				CUtilities.logDebug("ProcessOtherInitiateTrade can't find char" + id);
				return;
			}

			otherCharName = CUtilities.GetNameNoPrefixes(otherPC.m_name);
			CUtilities.logDebug("receive initiate trade " + otherCharName + " id=" + id);

			if(initReply)
			{
				return;
			}

			string tmpLine = otherCharName + " wants to trade";

			m_controller.m_game.AddLine(tmpLine, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);

			m_controller.AddConfirmPopup(otherCharName + " wants to trade. Accept?", 	PopupDataContainer.POPUP_TYPE.POPUP_TRADE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, id, 30);
		}
	}

	/// <summary>
	/// Returns false without sending when there is no game, or when a fresh request comes within 15
	/// seconds of the last one. For example, a last request at 100 blocks a call at 110 (110 &lt;
	/// 115) and allows one at 116. Replies skip this throttle. Only fresh requests set
	/// m_pending[0], since replies already run under the pending flag.
	/// </summary>
	internal bool initiateTrade(int otherPlayerID, bool isReply)
	{
		if(m_controller.m_game == null)
		{
			return false;
		}

		double timeNow = m_controller.timeSinceAppStarted();

		if(timeNow < (m_lastTradeRequestTime + HW_TRADE_TIME_OUT) && !isReply)
		{
			m_controller.m_game.AddLine("Too many trade requests, please wait a moment", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
			return false;
		}
		else
		{
			// Reply already have the pending flag around it

			if(!isReply)
			{
				m_controller.m_game.m_pending[0] = true;
				m_lastTradeRequestCharacterID = otherPlayerID;
				m_lastTradeRequestTime = NetTime.Now;
			}
		}

		// This bookkeeping also runs for replies, so a reply restarts the throttle window as well.
		m_lastTradeWasReply = isReply;
		m_lastTradeRequestCharacterID = otherPlayerID;
		m_lastTradeRequestTime = NetTime.Now;

		// Payload: sub-type, target id, then a reply byte of 1 or 0, which is the same layout
		// ProcessOtherInitiateTrade reads.
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.SelfInitiateTrade);
		message.WriteVariableInt32(otherPlayerID);

		if(isReply)
		{
			message.Write((byte)1);
		}
		else
		{
			message.Write((byte)0);
		}

		m_controller.m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);

		return true;
	}

	/// <summary>
	/// Sends only the sub-type and partner id; no local state is changed here.
	/// </summary>
	internal void cancelTrade(int otherPlayerID)
	{
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.SelfCancelTrade);
		message.WriteVariableInt32(otherPlayerID);

		m_controller.m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Ends the local player's pending request of kind 1 for this id, drops the outstanding-request
	/// id if it matches, closes any open trade window, returns to the game screen and clears
	/// m_pending[0].
	/// </summary>
	internal void processOtherCancelTrade(NetIncomingMessage buffer)
	{
		int id = buffer.ReadVariableInt32();

		if(m_controller.m_game != null)
		{
			uint localCharID = 0;
			if(m_controller.m_game.GetPlayer() != null)
			{
				m_controller.m_game.GetPlayer().EndPendingRequest(1, id);
				localCharID = m_controller.m_game.GetPlayer().CharacterData.m_ServerCharacter_id;
			}

			CSocialPlayerCharacter otherPC = m_controller.m_game.getBasicPC(id);
			if(otherPC != null)
			{
				string name = otherPC.m_name;

				if(m_lastTradeRequestCharacterID == id)
				{
					// We had an outstanding request against him
					m_lastTradeRequestCharacterID = -1;
				}
				else
				{
					// Do nothing
				}
				name = null;
			}

			// This repeats the clear done inside the block above, so it still happens when the
			// other character isn't found.
			if(m_lastTradeRequestCharacterID == id)
			{
				m_lastTradeRequestCharacterID = -1;
			}

			// The next screen is set before the window is destroyed.
			if(m_controller.m_game.m_UI_Trade != null)
			{
				m_controller.m_game.setNextScreen(CGame.GameScreen.Game);
				m_controller.m_game.m_UI_Trade.destroy();
			}

			m_controller.m_game.m_pending[0] = false;
		}
	}

	/// <summary>
	/// Reads one flag byte, where 0 means the partner is not ready. Remote ready sets m_pending[0]
	/// and not-ready clears it. Without a game or trade window the byte is still read, but nothing
	/// changes.
	/// </summary>
	internal void processOtherToggleTradeReadyButton(NetIncomingMessage buffer)
	{
		char flag = (char)buffer.ReadByte();

		if(m_controller.m_game != null && m_controller.m_game.m_UI_Trade != null)
		{
			if(flag == 0)
			{
				m_controller.m_game.m_UI_Trade.m_remoteReady = false;
				m_controller.m_game.m_UI_Trade.refreshCheckbox();
				m_controller.m_game.m_pending[0] = false;
			}
			else
			{
				m_controller.m_game.m_UI_Trade.m_remoteReady = true;
				m_controller.m_game.m_UI_Trade.refreshCheckbox();

				m_controller.m_game.m_pending[0] = true;
			}

		}
	}
	
	/// <summary>
	/// Layout: a status byte, a reason string present only when the status is Rejected, then three
	/// inventories with money in this order: the player's inventory, the local offer and the remote
	/// offer.
	/// </summary>
	internal void processTradeScreenUpdate(NetIncomingMessage buffer)
	{
		NetworkManager.NetworkCommandStatus resultStatus = (NetworkManager.NetworkCommandStatus)(buffer.ReadByte());

		if(resultStatus == NetworkManager.NetworkCommandStatus.Rejected)
		{
			m_networkManager.m_currentNetworkCommandReplyString = buffer.ReadString();

			// Display an error message

			m_networkManager.updateStatus(m_networkManager.m_currentNetworkCommandReplyString);
		}
		else
		{
			// Success.  There's nothing to do here.
		}

		if(m_controller.m_game != null && m_controller.m_game.m_UI_Trade != null)
		{
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_UI_Trade.m_localTrade);
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_UI_Trade.m_remoteTrade);

			m_controller.m_game.m_UI_Trade.layout();

			// Any change to the offers resets both ready flags, so each side must confirm again.
			m_controller.m_game.m_UI_Trade.m_localReady = false;
			m_controller.m_game.m_UI_Trade.m_remoteReady = false;
			m_controller.m_game.m_UI_Trade.refreshCheckbox();
		}
		else
		{
			// With no trade window open, the same three read calls still run with null targets, so
			// both branches take the same sequence of blocks from the message.
			m_networkManager.readInventoryWithMoney(buffer, null);
			m_networkManager.readInventoryWithMoney(buffer, null);
			m_networkManager.readInventoryWithMoney(buffer, null);
		}

		// The status is stored only after the inventories are read.
		m_networkManager.m_currentCommandStatus = resultStatus;
	}

	/// <summary>
	/// If the partner id doesn't match a known social character, a cancel is sent back and nothing
	/// opens. Otherwise it switches to the trade screen, clears the outstanding-request id, ends
	/// the pending request and records the partner's server id.
	/// </summary>
	internal void processOpenTradeWindow(NetIncomingMessage buffer)
	{
		int id = buffer.ReadVariableInt32();

		if(m_controller.m_game != null)
		{
			CSocialPlayerCharacter otherPC = m_controller.m_game.GetSocialPC(id);
			string otherCharName = null;
			if (otherPC == null)
			{
				cancelTrade(id);
				return;
			}

			otherCharName = otherPC.m_name;

			m_controller.m_game.setNextScreen(CGame.GameScreen.Trade);
			m_lastTradeRequestCharacterID = -1;
			if(m_controller.m_game.GetPlayer() != null)
			{
				m_controller.m_game.GetPlayer().EndPendingRequest(1, id);
			}

			if(m_controller.m_game.m_UI_Trade != null)
			{
				// The window gets the partner id only if it already exists; the game field below
				// is set either way.
				m_controller.m_game.m_UI_Trade.SetTradingCharacterID(otherPC.m_serverID);
			}

			m_controller.m_game.m_tradeCharacterID = otherPC.m_serverID;
		}
	}
	
	/// <summary>
	/// Slot update for an item. The first byte 0 marks an item, where sendTradeMoney writes 1. Next
	/// comes a direction byte, 1 to move into the trade and 0 to take the item out, then template
	/// id, server id and quantity.
	/// </summary>
	internal void sendTradeItem(bool transferToTrade, int template_id, int server_id, int quantity)
	{
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.SelfUpdateTradeSlot);
		message.Write((byte)0);
		if(transferToTrade)
		{
			message.Write((byte)1);
		}
		else
		{
			message.Write((byte)0);
		}
		message.WriteVariableInt32(template_id);
		message.WriteVariableInt32(server_id);
		message.WriteVariableInt32(quantity);

		m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
	}
	
	/// <summary>
	/// The money form uses marker byte 1 followed only by the coin amount, with no direction byte.
	/// </summary>
	internal void sendTradeMoney(int coins)
	{
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.SelfUpdateTradeSlot);
		message.Write((byte)1);
		message.WriteVariableInt32(coins);

		m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Reads the same three inventories as processTradeScreenUpdate, but with no leading status
	/// byte. When a trade window exists, it returns to the game screen, posts a chat line and
	/// clears both partner ids. m_pending[0] is not touched here.
	/// </summary>
	internal void tradeComplete(NetIncomingMessage buffer)
	{
		if(m_controller.m_game != null && m_controller.m_game.m_UI_Trade != null)
		{
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_UI_Trade.m_localTrade);
			m_networkManager.readInventoryWithMoney(buffer, m_controller.m_game.m_UI_Trade.m_remoteTrade);

			m_controller.m_game.setNextScreen(CGame.GameScreen.Game);
			m_controller.m_game.AddLine("Trade Complete", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
			m_lastTradeRequestCharacterID = -1;
			m_controller.m_game.m_tradeCharacterID = -1;
		}
		else
		{
			m_networkManager.readInventoryWithMoney(buffer, null);
			m_networkManager.readInventoryWithMoney(buffer, null);
			m_networkManager.readInventoryWithMoney(buffer, null);
		}
	}

	/// <summary>
	/// Sends 1 for ready and 0 for not ready, even when no game exists.
	/// </summary>
	internal void toggleTradeReady(bool tradeReady)
	{
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.SelfToggleTradeReadyButton);

		if(tradeReady)
		{
			message.Write((byte)1);
		}
		else
		{
			message.Write((byte)0);
		}
			// Tell the server that we now toggle readyness

		m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);

		if(m_controller.m_game != null)
		{
			// The pending flag is the inverse of readiness: marking ready clears it, and unmarking
			// sets it.
			m_controller.m_game.m_pending[0] = !tradeReady;
		}
	}

	/// <summary>
	/// Sends the accept with the requesting character's id; no local state changes.
	/// </summary>
	internal void SendTradeAcceptMessage(int characterID)
	{
		NetOutgoingMessage message = m_networkManager.createMessage(NetworkManager.NetworkCommandType.TradeMessage);
		message.WriteVariableInt32((int)TRADE_MESSAGE.ClientAcceptTrade);
		message.WriteVariableInt32(characterID);

		m_networkManager.m_client.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
	}
}
