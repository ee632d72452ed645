/*
 * Queues confirm-or-deny popups, shows them one at a time on the overlay and acts on the player's
 * answer. AddPopup appends data containers to a list. Each Update destroys the current popup once
 * its view reports closed, starts closing it if it has timed out, and, when nothing is showing,
 * takes layer control and builds a view for the oldest queued item. The view's buttons call
 * PopupReturnedYes or PopupReturnedNo, which switch on the popup type to send a network request or
 * set controller and game state. Losing layer control closes the current view and puts its data
 * back at the front of the queue.
 */
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

class ConfirmPopup_HUD : ICH_LayerMember
{
    //*****************************************
    // Variables
    //*****************************************
    private ConfirmPopupDataContainer m_currentPopup = null;

    private CController m_controller = null;
    private GameObject m_overlayAnchor = null;

    private CH_LayerManager m_layerManager = null;
    /// <summary>
    /// Within this class, only TakeLayerControl and LostLayerControl change this flag. Update reads
    /// it so that it does not ask for control it already holds.
    /// </summary>
    private bool m_hasLayerControl = false;

    /// <summary>
    /// Waiting popups in arrival order. Index 0 is shown next, and LostLayerControl puts a popup
    /// back at index 0.
    /// </summary>
    private List<ConfirmPopupDataContainer> m_popups = new List<ConfirmPopupDataContainer>();

    //*****************************************
    // Initialise
    //*****************************************
    internal ConfirmPopup_HUD(CController controller, CH_LayerManager layerManager, GameObject overlayAnchor)
    {
        m_controller = controller;
        m_overlayAnchor = overlayAnchor;
        m_layerManager = layerManager;

        // Joins the layer manager as a member as soon as it is built, before any popup is queued.
        m_layerManager.AddMember(this);
    }

    //*****************************************
    // Alert Functions
    //*****************************************

    internal bool AddPopup(string in_text, PopupDataContainer.POPUP_TYPE in_type, HW_SOUND_EFFECT_ID soundID, int in_ID, double in_timeout, int additionalID)
    {
        bool confirmOnly = false;

        if (in_type == PopupDataContainer.POPUP_TYPE.POPUP_NO_ZONE) // you can only close the "no zone" message not confirm/deny it
        {
            confirmOnly = true;
        }

        // in_ID becomes the sender ID and additionalID becomes the extra ID. The start time comes
        // from Lidgren's NetTime.Now and the title is left empty. The popup is only queued here,
        // and a later Update shows it.
        ConfirmPopupDataContainer alertData = new ConfirmPopupDataContainer(this, NetTime.Now, in_timeout, confirmOnly, string.Empty, in_text, in_type, in_ID, additionalID);

        m_popups.Add(alertData);

        // Always returns true.
        return true;
    }

    /// <summary>
    /// Loops backwards so that removing an entry does not shift the indices still to be visited.
    /// Queued matches have their views destroyed and are dropped at once. The current popup is only
    /// asked to close, and Update disposes of it once its view reports closed.
    /// </summary>
    internal void RemovePopupType(PopupDataContainer.POPUP_TYPE in_type)
    {
        // check the alert list
        for (int i = m_popups.Count - 1; i >= 0; i--)
        {
            ConfirmPopupDataContainer checkMessage = m_popups[i];

            if (checkMessage.PopupType == in_type)
            {
                if (checkMessage.PopupLink != null)
                {
                    checkMessage.PopupLink.Destroy();
                    checkMessage.PopupLink = null;
                }

                m_popups.Remove(checkMessage);
            }
        }

        if (m_currentPopup != null &&
            m_currentPopup.PopupLink != null &&
            m_currentPopup.PopupType == in_type)
        {
            m_currentPopup.PopupLink.PrepareToClose();
        }
    }

    /// <summary>
    /// checks for and removes any popup of the type with the given sender and extra ID, and closes the current one if it matches
    /// </summary>
    /// <param name="in_type">the popup type being checked</param>
    /// <param name="in_ID">the sender ID</param>
    /// <param name="additionalID">the extra ID</param>
    internal void RemovePopupForAction(PopupDataContainer.POPUP_TYPE in_type, int in_ID, int additionalID)
    {
        // check the alert list
        for (int i = 0; i < m_popups.Count; i++)
        {
            ConfirmPopupDataContainer checkMessage = m_popups[i];

            if (checkMessage.PopupType == in_type && checkMessage.SenderID == in_ID && checkMessage.ExtraID == additionalID)
            {
                if (checkMessage.PopupLink != null)
                {
                    checkMessage.PopupLink.Destroy();
                    checkMessage.PopupLink = null;
                }

                m_popups.Remove(checkMessage);
                // Steps the index back after Remove so the entry that shifted into slot i is
                // checked next. With matches at 0 and 1, removing the first moves the second to 0,
                // and this makes the loop check 0 again.
                --i;
            }
        }

        if (m_currentPopup != null &&
            m_currentPopup.PopupLink != null &&
            m_currentPopup.PopupType == in_type && 
            m_currentPopup.SenderID == in_ID &&
            m_currentPopup.ExtraID == additionalID)
        {
            // As in RemovePopupType, the showing popup is asked to close rather than destroyed
            // here.
            m_currentPopup.PopupLink.PrepareToClose();
        }
    }

    //*****************************************
    // Update
    //*****************************************
    internal void Update()
    {
        // if it's time has been destroyed remove it from memory and being counted
        if (m_currentPopup != null && m_currentPopup.PopupLink != null && m_currentPopup.PopupLink.Closed() == true)
        {
            // Clearing the current popup here frees the slot, so the queue check below can show
            // the next popup in the same Update.
            m_currentPopup.PopupLink.Destroy();
            m_currentPopup.PopupLink = null;
            m_currentPopup = null;
                    
            CUtilities.logDebug("AlertManager::Update - TimeToBeDestroyed ");
        }

        // check if the current popup will time out soon
        if (m_currentPopup != null)
        {
            // Compares the controller's system clock with the StartTime stored at AddPopup. A
            // timed-out popup is only asked to close, and the first block destroys it on a later
            // Update once Closed returns true.
            double currentTime = m_controller.SystemcurrentTimeSeconds();

            if (m_currentPopup.hasTimedOut(currentTime) == true && m_currentPopup.PopupLink != null)
            {
                m_currentPopup.PopupLink.PrepareToClose();
            }
        }

        if (m_currentPopup == null && m_popups.Count > 0)
        {
            // Control is requested only when nothing is showing and something is queued. If the
            // manager refuses, the queue waits and the request is retried on every Update.
            if (m_hasLayerControl == true || m_layerManager.CanTakeControl(this) == true)
            {
                if (m_hasLayerControl == false)
                {
                    m_layerManager.TakeControl(this);
                }

                // this one becomes the current popup
                m_currentPopup = m_popups[0];
                m_popups.Remove(m_currentPopup);

                CUtilities.logDebug("new BasePopupContainer");

                // A new view is built every time a popup is shown, including a popup that
                // LostLayerControl put back in the queue. The view and all its children are then
                // moved onto a fixed layer.
                m_currentPopup.PopupLink = new BasePopupContainer(m_overlayAnchor, 0, m_currentPopup.ConfirmOnly, false, m_currentPopup.Title, m_currentPopup.MainText);
                CUtilities.SetLayerRecursively(m_currentPopup.PopupLink.PopupObject.gameObject, 13);
            }
        }

        if (m_currentPopup == null && m_hasLayerControl == true)
        {
            // If this is reached with no current popup, the queue is also empty, because while
            // control is held the block above always takes an item. Control is therefore returned
            // only when nothing is left.
            m_layerManager.ResignControl(this);
        }
    }


    /// <summary>
    /// Called from the view's OK button through the data container. The popup type chooses the
    /// action, and SenderID and ExtraID carry its arguments.
    /// </summary>
    internal void PopupReturnedYes(ConfirmPopupDataContainer popupData)
    {
        CController c = this.m_controller;
        CGame g = c.m_game;
        NetworkManager n = c.m_networkManager;

        switch (popupData.PopupType)
        {
            case PopupDataContainer.POPUP_TYPE.POPUP_ZONE:
                if (g != null)
                {
                    // The zoning request is sent only when a game exists, and it uses the game's
                    // stored next zone point.
                    n.SendZoningRequest(g.m_nextZonePoint);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_TRADE:
                n.TradeNetworkHandler.initiateTrade(popupData.SenderID, true);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_FRIEND:
                n.FriendNetworkHandler.SendFriendReply(NetworkManager.HW_FRIEND_REPLY.ACCEPT, popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_GROUP:
                n.PartyNetworkHandler.SendPartyReply(popupData.SenderID, NetworkManager.HW_FRIEND_REPLY.ACCEPT);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN:
                // An ExtraID of -1 is logged instead of sent.
                if (popupData.ExtraID != -1)
                {
                    n.ClanNetworkHandler.SendClanInviteReply(popupData.ExtraID, popupData.SenderID, NetworkManager.HW_FRIEND_REPLY.ACCEPT);
                }
                else
                {
                    CUtilities.logDebug("attempted to send positive clan invite reply to clan -1");
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_DUEL:
                n.PvpNetworkHandler.SendClientDuelReply((uint)popupData.SenderID, true);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT:
                c.m_networkManager.SendTeleportRequest(popupData.SenderID, popupData.ExtraID);
                g.setNextScreen(CGame.GameScreen.Game);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT:
                g.GetOpeningPageData().OpenItemShopSelectingItem(g, 13, -1, -1);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT:
                // Only SenderID 2 sets these flags; any other sender ID does nothing on yes.
                if (popupData.SenderID == 2)
                {
                    c.m_openRegisterEmailAfter = true;
                    c.m_openOnRegisterAccount = true;
                    c.m_gameShutdownPending = true;
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM:
                if (m_controller.m_game != null && m_controller.m_game.m_UI_Shop != null)
                {
                    m_controller.m_game.m_UI_Shop.BuyItem(popupData.SenderID);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM:
                if (m_controller.m_game != null && m_controller.m_game.m_UI_Shop != null)
                {
                    m_controller.m_game.m_UI_Shop.SellItem(popupData.SenderID);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_BLOCK:
                n.FriendNetworkHandler.sendBlockCharacter(popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_OPEN_EMAIL:
                c.m_openRegisterEmail = true;
                c.m_openRegisterEmailAfter = false;
                c.m_openOnRegisterAccount = false;
                c.m_gameShutdownPending = true;
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL:
                n.MailNetworkHandler.SendDeleteMail(popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_RETURN_MAIL:
                n.MailNetworkHandler.SendReturnMail(popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP:
                g.GetOpeningPageData().OpenItemShopSelectingItem(g, popupData.ExtraID, -1, -1);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_CREATE:
                m_controller.m_game.m_UI_Social.bConfirmCreateClan = true;
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_PROMOTE:
                n.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.ExtraID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE:
                n.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.ExtraID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE:
                n.ClanNetworkHandler.SendClanChangeRankMessage(popupData.SenderID, popupData.ExtraID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DISBAND:
                n.ClanNetworkHandler.SendDisbandClanMessage();
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP:
                // Opens the shop, shows the respawn popup again, and then clears every popup of
                // this type, including this one if it is the current popup.
                g.GetOpeningPageData().OpenItemShopSelectingItem(g, 36759, -1, -1);

                // activate respawn button
                RespawnPopup currentPopup = m_controller.m_game.m_hud.CurrentRespawnPopup;

                if (currentPopup != null)
                {
                    currentPopup.gameObject.SetActive(true);
                }

                // remove learn message
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_BIND:
                if (m_controller.m_game != null)
                {
                    CItem itemToBind = m_controller.m_game.m_playersInvent.getItemFromServerID(popupData.SenderID);

                    // An item that is not in the local inventory ends the case with no action.
                    if (itemToBind == null)
                    {
                        break;
                    }

                    // Any ExtraID other than -1 is passed to equipItem, and the item is then
                    // dropped from the local inventory by its server inventory ID. ExtraID -1
                    // instead sets the equip flag and opens the skill tree.
                    if (popupData.ExtraID != -1)
                    {
                        // store it in this page
                        m_controller.m_game.m_controller.m_networkManager.equipItem(itemToBind, popupData.ExtraID);
                        m_controller.m_game.m_playersInvent.dropItemWithServerID(m_controller.m_game, itemToBind.m_ServerInventoryID, false);
                    }

                    if (popupData.ExtraID == -1)
                    {
                        m_controller.m_game.bEquipItemPressed = true;
                        m_controller.m_game.setNextScreen(CGame.GameScreen.SkillTree);
                    }
                }

                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME:
                {
                    if (popupData.SenderID == 1) // LEAVE TO CHARACTER SELECT
                    {
                        if (m_controller.m_networkManager != null)
                        {
                            m_controller.m_networkManager.logout();
                            m_controller.m_networkManager.m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
                        }

                        m_controller.m_networkManager.PrepareConnection(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
                    }
                    else // LEAVE GAME
                    {
                        m_controller.m_gameShutdownPending = true;
                    }

                    // Clears any other queued leave-game popups and starts closing the current
                    // popup if it is of this type.
                    RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART:
                {
                    if (m_controller.m_game != null)
                    {
                        // ExtraID -1 applies the new graphics quality and 1 restores the defaults.
                        // The in-game options page is used when a game exists, and the main menu's
                        // options page otherwise. The game restarts afterwards for any ExtraID.
                        if (popupData.ExtraID == -1)
                        {
                            m_controller.m_game.m_UI_GameOptionsPage.GraphicsQualityChanged();
                        }

                        if (popupData.ExtraID == 1)
                        {
                            m_controller.m_game.m_UI_GameOptionsPage.restoreSettingsToDefault();
                        }
                    }
                    else if (m_controller.m_uiMainMenu.m_optionsPage != null)
                    {
                        if (popupData.ExtraID == -1)
                        {
                            m_controller.m_uiMainMenu.m_optionsPage.GraphicsQualityChanged();
                        }

                        if (popupData.ExtraID == 1)
                        {
                            m_controller.m_uiMainMenu.m_optionsPage.restoreSettingsToDefault();
                        }
                    }

                    CUtilities.RestartGame();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called from the view's cancel button. Requests get a reject or cancel reply, and types that
    /// hold local state have that state cleared or restored.
    /// </summary>
    internal void PopupReturnedNo(ConfirmPopupDataContainer popupData)
    {
        CController c = this.m_controller;
        CGame g = c.m_game;
        NetworkManager n = c.m_networkManager;

        switch (popupData.PopupType)
        {
            case PopupDataContainer.POPUP_TYPE.POPUP_ZONE:
                // The chained assignment sets both the pending zone and the zone point to -1.
                g.m_nextZone = g.m_nextZonePoint = -1;
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_TRADE:
                n.TradeNetworkHandler.cancelTrade(popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_FRIEND:
                n.FriendNetworkHandler.SendFriendReply(NetworkManager.HW_FRIEND_REPLY.REJECT, popupData.SenderID);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_GROUP:
                n.PartyNetworkHandler.SendPartyReply(popupData.SenderID, NetworkManager.HW_FRIEND_REPLY.REJECT);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_CLAN:
                if (popupData.ExtraID != -1)
                {
                    n.ClanNetworkHandler.SendClanInviteReply(popupData.ExtraID, popupData.SenderID, NetworkManager.HW_FRIEND_REPLY.REJECT);
                }
                else
                {
                    CUtilities.logDebug("attempted to send negative clan invite reply to clan -1");
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_DUEL:
                n.PvpNetworkHandler.SendClientDuelReply((uint)popupData.SenderID, false);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM:
            // Both shop types fall through to the same cancel call.
            case PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM:
                if (m_controller.m_game != null && m_controller.m_game.m_UI_Shop != null)
                {
                    m_controller.m_game.m_UI_Shop.CancelActionOnItem(popupData.SenderID);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_OPEN_EMAIL:
                m_controller.m_openRegisterEmailAfter = false;
                m_controller.m_openOnRegisterAccount = false;
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT:
                m_controller.m_openRegisterEmailAfter = false;
                m_controller.m_openOnRegisterAccount = false;
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_RES_TO_ITEMSHOP:
                // Declining still shows the respawn popup again, but unlike yes it does not remove
                // popups of this type.
                RespawnPopup currentPopup = m_controller.m_game.m_hud.CurrentRespawnPopup;

                if (currentPopup != null)
                {
                    currentPopup.gameObject.SetActive(true);
                }
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME:
                RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_LEAVE_GAME);
                break;
            case PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART:
                // The in-game options page is used when a game exists, and the main menu's options
                // page otherwise. No restart follows.
                if (m_controller.m_game != null)
                {
                    m_controller.m_game.m_UI_GameOptionsPage.GraphicsQualityUnChanged();
                }
                else if (m_controller.m_uiMainMenu.m_optionsPage != null)
                {
                    m_controller.m_uiMainMenu.m_optionsPage.backOutOfGraphicsPanel();
                }
                break;
            default:
                break;
        }
    }

    //*****************************************
    // ICH_LayerMember functions
    //*****************************************
    public CH_LayerManager.PriorityLevel LayerPriority
    {
        get
        {
            // Reported to the layer manager as this member's fixed priority.
            return CH_LayerManager.PriorityLevel.CommonPopup;
        }
    }

    public bool HasLayerControl
    {
        get
        {
            return m_hasLayerControl;
        }
    }


    /// <summary>
    /// A popup that is still open is asked to close and is put back at the front of the queue.
    /// Update destroys the old view once it reports closed. When control returns, the same data
    /// gets a new view.
    /// </summary>
    public void LostLayerControl()
    {
        m_hasLayerControl = false;

        if (m_currentPopup != null && m_currentPopup.PopupLink.Closed() == false)
        {
            m_currentPopup.PopupLink.PrepareToClose();
            m_popups.Insert(0, m_currentPopup);
        }
    }

    public void TakeLayerControl()
    {
        m_hasLayerControl = true;
    }

    /// <summary>
    /// True while a popup is showing or queued; false only when both are empty.
    /// </summary>
    public bool StillRequiresControl()
    {
        if (m_currentPopup != null || m_popups.Count > 0)
        {
            return true;
        }

        return false;
    }
}
