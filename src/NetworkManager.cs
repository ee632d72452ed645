/*
 * Runs the client side of the game's Lidgren network session. It steps through a staged connect
 * sequence: an HTTP query to the patch server for the world list, a world choice, and then a
 * NetClient connection. It sends login, account and gameplay commands, and decodes each incoming
 * Data message by its leading command number into changes on the controller and game objects.
 * update() drives all of this: it drains queued messages, advances connect() while the stage is at
 * or below CS_ReadyToConnect, sends the pending post-connect action once connected, and reacts to
 * a dropped connection. Most outgoing messages go through createMessage, which writes the command
 * number and then the session ID; the login-time messages write only the command. Every reader
 * must consume fields in exactly the order the server wrote them, so most handlers read the full
 * payload even when there is no game object to apply it to.
 */
using UnityEngine;
using System.IO;
using System.Threading;
using Lidgren.Network;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System;

/// <summary>
/// A plain class rather than a component, so nothing runs by itself. The owner builds it with a
/// controller and must keep calling update() for any connecting, reading or login to happen.
/// </summary>
public class NetworkManager  {
	/// <summary>
	/// Connection to the world server returned by NetClient.Connect. It is null before the first
	/// connect and after disconnect(), and update() uses it as its test for whether there is
	/// anything to read.
	/// </summary>
	private NetConnection m_connection = null;
	private const bool ALLOW_ACCESS_TO_BETA_SERVERS = true;
	public const bool ALLOW_ACCESS_TO_PRIVATE_SERVERS = true;
	/// <summary>
	/// Gates the status-text switch in SetConnectionState; while false, stage changes produce no
	/// updateStatus calls from there.
	/// </summary>
	private const bool DEBUG_SOCKET= false;

	/// <summary>
	/// Static, so it is shared across instances; CheckInternetSettings sets it from the result of
	/// the test ping.
	/// </summary>
	public static bool internetAvailable;
	/// <summary>
	/// Chosen before connecting by PrepareConnection or PrepareToChangeAccountOptions. Once the
	/// stage reaches CS_Connected, update() reads it to decide whether to log in, create an account
	/// or change account options; PCON_ACT_CONTINUE also makes the character-list reply start the
	/// game on its own.
	/// </summary>
	public POST_CONNECT_ACTION m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;
	public SERVER_CONNECTION_ERRROR m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;

	private int logCounter = 0;
	/// <summary>
	/// Seconds, measured on NetTime, that an unfinished test ping may run before
	/// CheckInternetSettings treats the device as offline.
	/// </summary>
	internal double MAX_INTERNET_CHECK_TIME = 2.0;
	private Ping m_internetTestPing = null;
	double m_internetTestStart = 0;
	/// <summary>
	/// True only while a test ping is in flight. connect() checks it so a second ping is not
	/// started while one is running.
	/// </summary>
	internal bool m_testingInternet = false;

	internal CController m_controller;
	/// <summary>
	/// Set by requestLogin when there is no connection yet. When the StatusChanged message reports
	/// Connected, HandleMessage sends login with the username and password stored on the
	/// controller.
	/// </summary>
	public bool m_awaitingLogin = false;
	public NetConnectionStatus m_ConnectionStatus = NetConnectionStatus.None;
	/// <summary>
	/// Set by an accepted LoginReply or CreateAccountReply. A Disconnected status seen in update()
	/// uses it to decide whether to show a "Connection lost" alert.
	/// </summary>
	public bool m_loggedIn = false;
	/// <summary>
	/// update() returns early when there is no connection and this is false, so nothing connects
	/// until PrepareConnection or PrepareToChangeAccountOptions sets it.
	/// </summary>
	public bool m_readyToConnect = false;
	/// <summary>
	/// One-shot flag: update() clears it right after sending the post-connect action, so that
	/// action goes out once per preparation.
	/// </summary>
	public bool m_readyToLogin = false;
	/// <summary>
	/// Session ID issued by the server in an accepted login or account-create reply. createMessage
	/// writes it into every gameplay message; it stays 0 until then.
	/// </summary>
	public uint m_sessionID = 0;

	/// <summary>
	/// The single NetClient, created and started in the constructor and reused for every connect
	/// attempt.
	/// </summary>
	public NetClient m_client = null;

	internal CPatcher m_patcher;

	/// <summary>
	/// Values stored in m_waitingForServer. NO_REQUEST is -1 so it can never equal a
	/// server-supplied code of 0 or above.
	/// </summary>
	public enum SERVER_ACKNOWLEDGEMENT {
		SERVER_ACKNOWLEDGEMENT_NO_REQUEST = -1,
		SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER = 0,
		SERVER_ACKNOWLEDGEMENT_BAD_LOGIN = 1,
		SERVER_ACKNOWLEDGEMENT_USERNAME_NOT_AVAILABLE = 2
	};

	/// <summary>
	/// startWaitingForServerReply sets this to WAITING_FOR_SERVER. sendResetPassword lets a
	/// logged-in client through only while it holds that value.
	/// </summary>
	internal SERVER_ACKNOWLEDGEMENT m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;

	public enum POST_CONNECT_ACTION {
		PCON_ACT_NO_ACTION = 0,
		PCON_ACT_LOGIN = 1,
		PCON_ACT_CREATE_ACCOUNT = 2,
		PCON_ACT_CONTINUE = 3,
		PCON_ACT_CHANGE_ACCOUNT = 4
	};

	public enum SERVER_CONNECTION_ERRROR {
		SCE_NO_ERROR = 0,
		SCE_FAILED_TO_FIND_PATCH_SERVER = 1,
		SCE_CLIENT_VERSION_INVALID = 2,
		SCE_PATCHING_ERROR = 3
	};

	public enum DamageMessageType {
		DMT_PlayerToMob = 0,
		DMT_MobToPlayer = 1,
		DMT_MobToMob = 2,
		DMT_PlayerToPlayer = 3
	};

	public enum EntityType {
		EntityType_Player = 0,
		EntityType_Mob = 1
	};

	public enum HW_FRIEND_REPLY {
		ERROR = 0,
		ACCEPT = 1,
		REJECT = 2,
		TIMEOUT = 3
	};

	/// <summary>
	/// Numeric order matters here. update() calls connect() for any stage up to and including
	/// CS_ReadyToConnect (0 to 9), so CS_Disconnected, CS_Connecting and CS_Connected must stay
	/// above 9, or connect() would run while a connection is live.
	/// </summary>
	public enum NetworkConnectionStatus {
		CS_NotStarted = 0,
		CS_ConnectingToPatch = 1,
		CS_FinishedConnectingToPatch = 2,
		CS_StartPatching = 3,
		CS_Patching = 4,
		CS_FinishedPatching = 5,
		CS_NoSelectedWorld = 6,
		CS_NeedWorldSelect = 7,
		CS_OpeningPorts = 8,
		CS_ReadyToConnect = 9,
		CS_Disconnected = 10,
		CS_Connecting = 11,
		CS_Connected = 12,
	};
	/// <summary>
	/// Written by SetConnectionState from the main thread and also from the patch thread in
	/// connectToPatch; read by update() and connect().
	/// </summary>
	public NetworkConnectionStatus m_connectionstage = NetworkConnectionStatus.CS_NotStarted;
	/// <summary>
	/// First number on the patch server's version line; it is only logged here.
	/// </summary>
	private int m_serverPatchVersion = 0;
	/// <summary>
	/// The count means different things by stage. In the patch phase connect() gives up once it
	/// reaches 7. For the world connect, HandleMessage retries only while it is below 2. Completed
	/// stages and disconnect() reset it to 0.
	/// </summary>
	internal int m_connectionAttempts = 0;
	/// <summary>
	/// Timestamp from the controller's system clock, taken when a connection stage or a server
	/// request starts. connectToPatch sets it to 0 after more than five failed patch attempts.
	/// </summary>
	internal double m_timeWaitingForServerStart = 0;

	/// <summary>
	/// World that the connect step dials, chosen by setSelectedWorld from m_worldList. It is null
	/// when nothing suitable or unblocked exists.
	/// </summary>
	internal CWorldData m_currentWorld = null;
	/// <summary>
	/// Cleared and rebuilt from each successful patch-server response, in the order the server
	/// lists the worlds.
	/// </summary>
	internal List<CWorldData> m_worldList = new List<CWorldData>();



	/// <summary>
	/// Values match the status byte the server puts at the front of reply messages: 0 means
	/// rejected and 1 means accepted. Outstanding (-1) exists only on the client, to mark a request
	/// still waiting for its reply.
	/// </summary>
	public enum NetworkCommandStatus {
		Outstanding = -1,
		Rejected = 0,
		Accepted = 1,
	};
	/// <summary>
	/// Set to Outstanding when a request is sent and replaced by the status byte of the matching
	/// reply, so callers can poll it for completion.
	/// </summary>
	public NetworkCommandStatus m_currentCommandStatus = NetworkCommandStatus.Outstanding;

	/// <summary>
	/// Command numbers on the wire, sent and read as the leading varint of every message. The
	/// explicit values leave gaps, and the entries after each one count on from it. Example:
	/// CreateAccount = 5 makes CreateAccountReply 6 and RequestCharacterList 7, and CancelSkill =
	/// 51 leaves 50 unused after UseSkillOnNPC at 49. Inserting or reordering entries shifts every
	/// later number and breaks agreement with the server.
	/// </summary>
	public enum NetworkCommandType {
		Login = 0,
		LoginReply,
		GeneralChat,
		Logout,
		CreateAccount = 5,
		CreateAccountReply,
		RequestCharacterList,
		RequestCharacterListReply,
		CreateCharacter= 11,
		CreateCharacterReply,
		StartGame,
		StartGameReply,
		PlayerMove,
		FinishedZoning,
		CharacterZoningIn,
		CharacterZoningOut,
		DeleteCharacter,
		DeleteCharacterReply,
		CharacterPlayingEmote,
		TradeMessage,
		InactivityMessage,
		AccountOptionsChange,
		AccountOptionsChangeConnected,
		AppearanceOnlyUpdate,
		UpdateCharacterOptions,
		BaseStats,
		InventoryUpdate,
		BatchZonePositionUpdate,
		EquipItem,
		EquipItemReply,
		PlayerAppearanceUpdate,
		InventoryItemSwap,
		RespawnPlayer,
		BatchZoneMonsterUpdate,
		ZoneMonsterDisappeared,
		ZoneMonsterAppeared,
		DeleteItem,
		DeleteItemReply,
		RequestShop,
		RequestShopReply,
		PurchaseItem,
		SellItem,
		CorrectPlayerPosition,
		EnteringNewZoneUpdate,
		StartAttackingNPC,
		StopAttackingNPC,
		UseSkillOnNPC,
		CancelSkill = 51,
		WonCombat,
		LevelUp,
		mobPatrolUpdate,
		InventoryItemSwapReply,
		CombatDamageMessage = 58,
		QuestStart,
		QuestStartReply,
		QuestStageComplete,
		QuestStageProgressReply,
		QuestCompleteReply,
		TeleportRequest,
		BuySkill = 66,
		BuySkillReply,
		SkillBarUpdate,
		StatsUpdate,
		StatusEffectUpdate,
		ClientErrorMessage,
		SkillListUpdate,
		AttackState,
		AttributesUpdate,
		ItemSpawns,
		ItemRespawn,
		ItemDespawn,
		PickupItem,
		PickupItemReply,
		AbilityUpdate,
		PlayerSpawnPointDiscovered,
		UseItem,
		UseItemReply,
		CharacterZoningRequest,
		SkillInterrupted,
		LearnAbility,
		LearnAbilityReply,
		ClientFriendRequest,
		ServerFriendRequest,
		ClientFriendReply,
		ServerFriendReply,
		RequestSocialLists,
		FriendList,
		RemoveFriend,
		PartyMessage,
		ClanMessage,
		ReplaceItem,
		BlockCharacter,
		UnblockCharacter,
		BlockedList,
		ZoneLagList,
		SkillUpdate,
		ItemShop,
		PlatinumReceipt,
		PlatinumConfirmation,
		AreaBattleUpdate,
		PermBuffUpdate,
		RessurectionRequest,
		LeaderBoardUpdate,
		AchievementUpdate,
		LeaderBoardUpdateSuccess,
		AchievementUpdateSuccess,
		LikedOnSocialNetwork,
		PostedOnSocialNetwork,
		PlayerHateList,
		PVPMessage,
		BankingMessage,
		BankingMessageReply,
		OthersStatusEffect,
		ServerHUDUpdate,
		NewEntitiesOfInterest,
		EntityCombatStateChanged,
		SupportRequest,
		SupportRequestReply,
		EntityChangedDirection,
		QuestRefreshMessage,
		MailMessage,
		ClientChecksumFailure,
		CombatEntityLocked,
		GameDataMessage,
		InGamePopup,
		OpenWebPage,
		SettingsMessage,
		SettingsChangedMessage,
		PlaySound,
		ShowPlayerHelp,
		AttemptPremiumPurchase,
		PlatinumBundleInfo,
		OpenGuiPage,
		OpenOffersPage,
		Tutorial,
		LoginAdvanced,
		ClearGuestAccount,
		AllZoningMessagesSent,
		PlatinumReceiptGooglePlay,
		EndOfMessages,
	};
	/// <summary>
	/// Builds the eight sub-handlers, each given the same controller and this manager, so trade,
	/// party, clan, mail and the other feature messages can be read and sent through the shared
	/// client. It then creates and starts the NetClient with the application identifier "Chat";
	/// Lidgren only completes a handshake between peers whose identifiers match.
	/// </summary>
	internal NetworkManager(CController controller) {
		m_controller = controller;
		m_tradeNetworkHandler = new CH_TradeNetworkHandler(controller, this);
		m_pvpNetworkHandler = new CH_PVPNetworkHandler(controller, this);
		m_partyNetworkHandler = new CH_PartyNetworkHandler(controller, this);
		m_clanNetworkHandler = new CH_ClanNetworkHandler(controller, this);
		m_friendNetworkHandler = new CH_FriendNetworkHandler(controller, this);
		m_shopNetworkHandler = new CH_ShopNetworkHandler(controller, this);
		m_mailNetworkHandler = new MailNetworkHandler(controller, this);
		m_itemShopNetworkHandler = new CH_ItemShopNetworkHandler(controller, this);
		NetPeerConfiguration config = new NetPeerConfiguration("Chat");
		m_client = new NetClient(config);
		m_client.Start();
		
	}

	/// <summary>
	/// Sub-handlers are exposed read-only so other code can send feature messages through them.
	/// processCommand routes the matching incoming command types to them.
	/// </summary>
	private CH_TradeNetworkHandler m_tradeNetworkHandler;
	internal CH_TradeNetworkHandler TradeNetworkHandler {
		get { return m_tradeNetworkHandler; }
	}

	private CH_PVPNetworkHandler m_pvpNetworkHandler;
	internal CH_PVPNetworkHandler PvpNetworkHandler {
		get { return m_pvpNetworkHandler; }
	}

	private CH_PartyNetworkHandler m_partyNetworkHandler;
	internal CH_PartyNetworkHandler PartyNetworkHandler {
		get { return m_partyNetworkHandler; }
	}

	private CH_ClanNetworkHandler m_clanNetworkHandler;
	internal CH_ClanNetworkHandler ClanNetworkHandler {
		get { return m_clanNetworkHandler; }
	}

	private CH_FriendNetworkHandler m_friendNetworkHandler;
	internal CH_FriendNetworkHandler FriendNetworkHandler {
		get { return m_friendNetworkHandler; }
	}

	private CH_ShopNetworkHandler m_shopNetworkHandler;
	internal CH_ShopNetworkHandler ShopNetworkHandler {
		get { return m_shopNetworkHandler; }
	}

	private MailNetworkHandler m_mailNetworkHandler;
	internal MailNetworkHandler MailNetworkHandler {
		get { return m_mailNetworkHandler; }
	}

	private CH_ItemShopNetworkHandler m_itemShopNetworkHandler;
	internal CH_ItemShopNetworkHandler ItemShopNetworkHandler {
		get { return m_itemShopNetworkHandler; }
	}


	/// <summary>
	/// Estimates server time as local NetTime plus the offset stored on the connection. With no
	/// connection it returns 0, so attack and skill messages sent then carry a zero timestamp.
	/// </summary>
	public double getServerTime(){
		if (m_connection != null) {
			return m_connection.m_remoteTimeOffset + NetTime.Now;
		} else {
			return 0;
		}
	}

	void Start () {
	}

	/// <summary>
	/// Advances the connection one stage per call; update() calls it again on later passes to take
	/// the next step. Only the patch stage works asynchronously: it starts a thread whose result
	/// changes m_connectionstage at some later time.
	/// </summary>
	void connect() {
		switch (m_connectionstage) {
			case NetworkConnectionStatus.CS_NotStarted:
				// Attempts 0 to 6 each start a fresh patch request, so up to seven tries are made
				// before the else branch gives up.
				if (m_connectionAttempts < 7) {
					CUtilities.logDebug("connection attempts: " + m_connectionAttempts);
					m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
					SetConnectionState(NetworkConnectionStatus.CS_ConnectingToPatch);	
					// connectToPatch blocks on HTTP for up to its timeouts, so it runs off the
					// main thread. When it finishes it moves the stage to
					// CS_FinishedConnectingToPatch, or back to CS_NotStarted so the next call
					// retries.
					Thread thread1 = new Thread(new ThreadStart(this.connectToPatch));
					thread1.Start();
				} else {
					m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_FAILED_TO_FIND_PATCH_SERVER;
					// The equality test runs this block once per run of failures. If a test ping
					// is already in flight, only the counter moves to 8, and later calls just set
					// the error again. Otherwise a ping starts, and disconnect() clears readiness
					// and the counter, so update() stops calling connect() until PrepareConnection
					// is called again.
					if (m_connectionAttempts == 7) {
						++m_connectionAttempts;
						if (!m_testingInternet) {
							createTestPing ();

							disconnect();
						}
					}
				}
						
				break;
			// The patch step succeeded, so the failure count and error are cleared before patching
			// begins.
			case NetworkConnectionStatus.CS_FinishedConnectingToPatch:
				m_connectionAttempts = 0;
				m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
				SetConnectionState(NetworkConnectionStatus.CS_StartPatching);	
				break;
			// Goes straight to CS_FinishedPatching without passing through CS_Patching. The field
			// is assigned directly rather than through SetConnectionState, so no debug status is
			// produced.
			case NetworkConnectionStatus.CS_StartPatching:
				m_connectionstage = NetworkConnectionStatus.CS_FinishedPatching;
				break;
			case NetworkConnectionStatus.CS_Patching:
				break;		
			// Resolves the world to dial. With none available the sequence stops in
			// CS_NeedWorldSelect and hands control to the world-select screen. update() keeps
			// reading messages in that stage so discovery responses reach that screen.
			case NetworkConnectionStatus.CS_FinishedPatching:
				m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
				setSelectedWorld();
				if (m_currentWorld != null) {
					SetConnectionState(NetworkConnectionStatus.CS_OpeningPorts);
				} else {
					//no world connected
					m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
					SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
					m_controller.startWorldSelect();
				}
				break;	
			// No ports are touched here; the step only restarts the wait timer and resets the
			// attempt count for the world connect.
			case NetworkConnectionStatus.CS_OpeningPorts:
				m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
				m_connectionAttempts = 0;
				SetConnectionState(NetworkConnectionStatus.CS_ReadyToConnect);	
				break;
			// Each pass counts one attempt. Connect returns at once, and the outcome arrives later
			// as a StatusChanged message. Trace: first try sets attempts to 1; if it drops,
			// HandleMessage sees 1 < 2 and returns here for try 2; if that drops too, attempts is
			// 2 and the user is sent to world select.
			case NetworkConnectionStatus.CS_ReadyToConnect:
				CUtilities.logDebug("ready to connect");
				++m_connectionAttempts;
				m_connection = m_client.Connect(m_currentWorld.GetIP(), m_currentWorld.GetPortNo());
				SetConnectionState(NetworkConnectionStatus.CS_Connecting);
				break;
		}
	}

	/// <summary>
	/// Starts a Unity Ping to the address held in CUtilities and records its start time;
	/// CheckInternetSettings polls the result.
	/// </summary>
	internal void createTestPing() {
		m_internetTestPing = new Ping(CUtilities.INTERNET_TEST_ADDR);
		m_testingInternet = true;

		m_internetTestStart = NetTime.Now;

	}



	/// <summary>
	/// Polled from update(). While the ping is unfinished, it is given MAX_INTERNET_CHECK_TIME
	/// seconds (2.0); a timeout shows the alert and returns to the main menu. A finished ping with
	/// a negative time counts as a failure too. In every finished or timed-out case the ping is
	/// dropped, so one result is acted on only once.
	/// </summary>
	internal void CheckInternetSettings() {
		if (m_internetTestPing != null) {
			if (m_testingInternet) {
				CUtilities.logDebug ("CheckInternetSettings1");
				double currentTime = NetTime.Now;
				CUtilities.logDebug ("CheckInternetSettings2");
				if (m_internetTestPing.isDone == false) {
					if (currentTime - m_internetTestStart > MAX_INTERNET_CHECK_TIME) {
						string title =  "No Internet Connection";
						string text = "Please check your settings and try again.";
						m_controller.CreateAlert(title, text);
						m_testingInternet = false;
						m_internetTestPing = null;
						internetAvailable = false;
						bailOutToMainMenu();
					}
				} else {
					if (m_internetTestPing.time < 0) {
						string title = "No Internet Connection";
						string text = "Please check your settings and try again.";
						m_controller.CreateAlert(title, text);
						internetAvailable = false;
						bailOutToMainMenu();
					} else {
						internetAvailable = true;
					}
					m_testingInternet = false;
					m_internetTestPing = null;
				}
			}
		}
	}

	/// <summary>
	/// Cancels any pending connect or login and returns to the main menu. It also raises the flag
	/// that tells the controller to remove the loading screen, which would otherwise stay up over
	/// the menu.
	/// </summary>
	void bailOutToMainMenu() {
		m_readyToConnect = false;
		m_readyToLogin = false;
		m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;
		//disable the loading screen
		m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
		m_controller.DestroyLoadingScreenRequired = true;
	}

	/// <summary>
	/// Picks the world to connect to from the last stored world ID. In the first pass, an exact ID
	/// match is used unless it is blocked; a blocked match sets null and returns with no fallback.
	/// If the stored ID is negative, the first unblocked world with ID above 1 is taken and saved.
	/// Example: worlds [1, 3 blocked, 4] with stored -1 select 4. If the stored ID 7 is not listed
	/// and no world was set before, the second pass also picks 4. If a world was already set, the
	/// result is null instead.
	/// </summary>
	internal void setSelectedWorld() {
		CUtilities.logDebug("selected world " + m_controller.m_settings.GetLastSelectedWorldID());
		int selectedWorld = m_controller.m_settings.GetLastSelectedWorldID();
		for (int i = 0; i < m_worldList.Count; ++i) {
			if (selectedWorld == m_worldList[i].GetWorldID()) {
				if (m_worldList[i].GetBlocked() == false) {
					m_currentWorld = m_worldList[i];
				} else {
					m_currentWorld = null;
				}
				return;
			} else if (selectedWorld < 0 && m_worldList[i].GetWorldID() > 1) {//do not select the debug worlds
				if (m_worldList[i].GetBlocked() == false) {					
					m_currentWorld = m_worldList[i];
					m_controller.m_settings.SetLastSelectedWorldID(m_currentWorld.GetWorldID());
					CUtilities.logDebug("autoSelecting world"+ m_currentWorld.GetWorldID() + " name " + m_currentWorld.GetName());
					return;
				}
			}
		}

		// Fallback only when no world is held yet. It takes the first unblocked world with ID
		// above 1 and saves it. It returns even if nothing qualified, leaving m_currentWorld null.
		if (m_currentWorld == null && m_worldList.Count > 0) {
			for (int i = 0; i < m_worldList.Count && m_currentWorld == null; ++i) {
				CWorldData v = m_worldList[i];
				if (!v.GetBlocked() && v.GetWorldID() > 1) {//do not select the debug worlds
					m_currentWorld = v;
					m_controller.m_settings.SetLastSelectedWorldID(m_currentWorld.GetWorldID());
					CUtilities.logDebug("autoSelecting world" + m_currentWorld.GetWorldID() + " name " + m_currentWorld.GetName());
				}
			}
			return;
		}
		m_currentWorld = null;
	}

	/// <summary>
	/// Every stage change goes through here, apart from the direct assignment in the
	/// CS_StartPatching case. The text mapping only runs when DEBUG_SOCKET is true.
	/// </summary>
	internal void SetConnectionState(NetworkConnectionStatus newVal) {
		m_connectionstage = newVal;

		if (DEBUG_SOCKET) {
			String s = "";
			switch (m_connectionstage) {
				case NetworkConnectionStatus.CS_NotStarted:
					s = "Not Started";
					break;
				case NetworkConnectionStatus.CS_ConnectingToPatch:
					s = "Connecting To Patch Server";
					break;
				case NetworkConnectionStatus.CS_FinishedConnectingToPatch:
					s = "Connected to Patch Server - Getting List of Servers";
					break;
				case NetworkConnectionStatus.CS_StartPatching:
					s = "Started Patching";
					break;
				case NetworkConnectionStatus.CS_FinishedPatching:
					s = "Finished Patching";
					break;
				case NetworkConnectionStatus.CS_OpeningPorts:
					s = "Opening Local Ports";
					break;
				case NetworkConnectionStatus.CS_ReadyToConnect:
					s = "Ready to Connect to Server";
					break;
				case NetworkConnectionStatus.CS_Disconnected:
					s = "Disconnnected from Server";
					break;
				case NetworkConnectionStatus.CS_Connecting:
					s = "Connecting to Server";
					break;
				case NetworkConnectionStatus.CS_Connected:
					s = "Connected to Server";
					break;

			}
			updateStatus(s);
		}
	}

	/// <summary>
	/// Marks a request as pending and restarts the wait timer.
	/// </summary>
	internal void startWaitingForServerReply() {
		m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER;
		m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
	}

	/// <summary>
	/// Holds the last reason text sent by the server with a rejection. Some handlers clear it again
	/// after logging it.
	/// </summary>
	internal string m_currentNetworkCommandReplyString = "";
	/// <summary>
	/// Seconds added to every batch position timestamp before it is passed to setDestination.
	/// </summary>
	public float HW_NETWORK_TIME_TIME_ROLLBACK = 1.0f;
	/// <summary>
	/// Runs one pass of networking. It reads at most ten messages per call to bound the work done,
	/// and the rest wait for the next call. It then advances connect(), sends the pending
	/// post-connect action, watches for a dropped connection, and polls the internet test.
	/// </summary>
	internal void update() {
		++logCounter;
		NetIncomingMessage msg = null;
		// Messages are read while a connection exists, and also in CS_NeedWorldSelect, where there
		// is no connection but discovery responses for the world list still need to arrive.
		if (m_connection != null || m_connectionstage == NetworkConnectionStatus.CS_NeedWorldSelect) {
			for (int i = 0; i < 10; i++) {
				msg = m_client.ReadMessage();
				if (msg != null) {
					HandleMessage(msg);
				} else {
					break;
				}
			}
		} else if (!m_readyToConnect) {
			return;
		} //otherwise go and try to connect


		//try to connect to server
		if (m_connectionstage <= NetworkConnectionStatus.CS_ReadyToConnect) {
			connect();
			//don't process a login during connection
		} else if (m_connectionstage == NetworkConnectionStatus.CS_Connected) {
			// The action prepared before connecting is sent once; m_readyToLogin is cleared below
			// whichever branch ran.
			if (m_readyToLogin == true) {
				CUtilities.logDebug("ready to login");
				if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT) {
					sendAccountCreate("", "", AccountCreate.Username, AccountCreate.Password);
				} else if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CONTINUE || 
					m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_LOGIN) {
					// The stored login type picks the credential source: username and password,
					// the guest pass, or the Facebook user ID.
					CController.Registration_Type activeRegType = (CController.Registration_Type)m_controller.m_settings.GetLastLoginType();
					switch (activeRegType) {
						case CController.Registration_Type.Normal:
							login(m_controller.m_settings.GetLastLoginUserName(), m_controller.m_settings.GetLastLoginPassword());
							break;
						case CController.Registration_Type.Guest:
							loginGuest (m_controller.m_settings.GetGuestPass());
							break;
						case CController.Registration_Type.Facebook:
							loginFacebook(m_controller.m_settings.GetLastLastOtherLogin());
							break;
					}
				} else if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CHANGE_ACCOUNT) {
					// m_accountAction was stored earlier by SetAccountAction;
					// SendAccountOptionChange alerts and does nothing if it is null.
					SendAccountOptionChange(m_accountAction);

				}	
				m_readyToLogin = false;
			} else if (m_connection.Status == NetConnectionStatus.Disconnected) {

				CUtilities.logDebug("NetConnectStatus update: Disconnected");
				string theString = "";
				if (m_connection.m_lastDisconnectString != null) {

					// The server's disconnect text is split on '^' and only the second field is
					// shown. Example: "code^Server restarting" shows "Server restarting"; text
					// with no '^' leaves the default message.
					string[] split = m_connection.m_lastDisconnectString.Split(new Char[] { '^' });

					if (split.Length > 1) {
						theString = split[1];
					}
				}
				m_readyToConnect = false;
				if (m_loggedIn) {
					m_loggedIn = false;
					if (theString != null && theString.Length > 0) {
						m_controller.CreateAlert("Connection lost", theString);
					} else {
						m_controller.CreateAlert("Connection lost", "Disconnected from server, please try again.");

					}
				}

				m_loggedIn = false;
				m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
				// Resets the stage to CS_NotStarted and clears all readiness flags, so no
				// reconnect starts until a new PrepareConnection.
				disconnect();
			}
		}


		// Runs on every pass that gets past the early return above.
		CheckInternetSettings ();
	}

	/// <summary>
	/// Routes Lidgren messages by their transport type. Debug text is logged, status changes drive
	/// the connect state, discovery responses go to world select, and Data carries game commands.
	/// Other types are ignored.
	/// </summary>
	void HandleMessage(NetIncomingMessage msg) {
		switch (msg.MessageType) {
			case NetIncomingMessageType.DebugMessage:
				CUtilities.logDebug(msg.ReadString());
				break;
			case NetIncomingMessageType.StatusChanged:
                // A drop during CS_Connecting clears the connection and either retries or falls
                // back to world select. Reaching Connected marks the stage and, when requestLogin
                // queued a login, sends it straight away.
                if (m_connection != null)
                {
                    CUtilities.logDebug("connection status changed " + m_connection.Status.ToString());
                    if (m_connection.Status == NetConnectionStatus.Disconnected)
                    {
                        if (m_connectionstage == NetworkConnectionStatus.CS_Connecting)
                        {
                            m_connection = null;
                            if (m_connectionAttempts < 2)
                            {
                                SetConnectionState(NetworkConnectionStatus.CS_ReadyToConnect);
                            }
                            else
                            {
                                SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
                                m_readyToConnect = false;
                                m_controller.startWorldSelect();
                            }
                        }
                    }
                    else if (m_connection.Status == NetConnectionStatus.Connected)
                    {
                        SetConnectionState(NetworkConnectionStatus.CS_Connected);
                        //connected
                        if (m_awaitingLogin)
                        {
                            login(m_controller.m_username, m_controller.m_password);
                        }

                    }
                }
				break;
			// Only forwarded while a world-select screen exists; otherwise the response is
			// dropped.
			case NetIncomingMessageType.DiscoveryResponse:
				if (m_controller.m_worldSelect != null) {
					m_controller.m_worldSelect.DiscoveryReturned(msg);
				}
				break;
			case NetIncomingMessageType.Data:
				processCommand(msg);
				break;
		}
	}

	/// <summary>
	/// The first field of every Data message is the command number as a varint, and each handler
	/// then reads the rest of its payload in server order. Unknown commands are only logged. Each
	/// Lidgren message is read separately, so a skipped or misread payload cannot spill into the
	/// next message.
	/// </summary>
	void processCommand(NetIncomingMessage msg)  {
		
		NetworkCommandType commandType = (NetworkCommandType)msg.ReadVariableUInt32();
		switch (commandType) {
		case NetworkCommandType.LoginReply:
			// Layout: status byte. If accepted: uint32 session ID, then a registered-flag byte. If
			// rejected: a reason string, then a force-world-select byte.
			NetworkCommandStatus loginStatus = (NetworkCommandStatus)msg.ReadByte();
			if (loginStatus == NetworkCommandStatus.Accepted) {
				m_loggedIn = true;
				m_sessionID = msg.ReadUInt32();
				char isRegistered = (char)msg.ReadByte();
				if (m_controller != null) {
					bool actuallyRegistered = (isRegistered != '\0');
					m_controller.setEmailRegistered(actuallyRegistered);
				}
				// With PCON_ACT_CONTINUE the character screens are skipped here, because the
				// character-list reply then selects the character and starts the game.
				if (m_PostConnectAction != POST_CONNECT_ACTION.PCON_ACT_CONTINUE) {
					if (m_currentWorld != null && m_currentWorld.m_numCharacters > 0) {
						m_controller.ScreenController.StartCharacterSelect();
					} else {
						m_controller.ScreenController.StartCharacterCreate();
					}
				}

				// After a successful non-guest login, a guest pass still stored on the device is
				// sent to the server for clearing and then erased locally, so the guest account is
				// not used again.
				if (m_controller.m_settings.GetLastLoginType() != (int)CController.Registration_Type.Guest && m_controller.m_settings.GetGuestPass() != string.Empty) {
					//we've logged in as a real user by we still have a guest pass
					SendClearGuestAccount(m_controller.m_settings.GetGuestPass());
					m_controller.m_settings.SetGuestPass(string.Empty);
				}
			} else if (loginStatus == NetworkCommandStatus.Rejected) {
				string loginReplyStr = msg.ReadString();
				m_currentNetworkCommandReplyString = loginReplyStr;
				updateStatus(m_currentNetworkCommandReplyString);
				disconnect();
				m_readyToConnect = false;
				m_readyToLogin = false;
				// Byte value 1 sends the user to world select. Otherwise the page shown depends on
				// the current menu page and on whether the last login was a guest.
				bool forceWorldSelect = (msg.ReadByte() == 1);
				if (forceWorldSelect) {
					SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
					m_controller.startWorldSelect();
				} else if (m_controller.m_uiMainMenu != null && m_controller.m_uiMainMenu.GetPageType() == UIMainMenu.SIGNIN_PAGES.WorldSelect) {
					SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
				} else {
					if (m_controller.m_settings.GetLastLoginType() != (int)CController.Registration_Type.Guest) {
						m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.SignIn);
					} else {
						m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
					}
				}
			}
			// Recorded after both branches. A status other than 0 or 1 changes nothing except this
			// field.
			m_currentCommandStatus = loginStatus;
			break;
		case NetworkCommandType.CreateAccountReply:
			processCreateAccountReply(msg);
			break;
		case NetworkCommandType.RequestCharacterListReply:
			processCharacterListReply(msg);
			break;
		case NetworkCommandType.CreateCharacterReply:
			ProcessCreateCharacterReply(msg);
			break;	
		case NetworkCommandType.AccountOptionsChange:
			processAccountOptionsReply(msg);
			break;
		case NetworkCommandType.AccountOptionsChangeConnected:
			processAccountOptionsReplyConnected(msg);
			break;
		case NetworkCommandType.StartGameReply:
			processStartGameReply(msg);
			break;
		case NetworkCommandType.DeleteCharacterReply:	
			processDeleteCharacterReply(msg);
			break;
		case NetworkCommandType.CharacterPlayingEmote:
			processCharacterPlayingEmote(msg);
			break;
		case NetworkCommandType.BatchZoneMonsterUpdate:		
			processBatchMonsterUpdate(msg);
			break;		
		case NetworkCommandType.mobPatrolUpdate:
			processMobPatrolUpdate(msg);
			break;
		case NetworkCommandType.ZoneLagList:
			processLagList(msg);
			break;
		case NetworkCommandType.StatsUpdate:			
			processStatsUpdate(msg);
			break;		
		case NetworkCommandType.AttackState:			
			processAttackState(msg);
			break;
		case NetworkCommandType.LearnAbilityReply:		
			processLearnAbilityReply(msg);
			break;		
		case NetworkCommandType.CombatDamageMessage:			
			processCombatDamageMessage(msg);
			break;		
		case NetworkCommandType.WonCombat:			
			processWonCombat(msg);
			break;
		case NetworkCommandType.NewEntitiesOfInterest:
			processNewEntitiesOfInterest(msg);
			break;
		case NetworkCommandType.EntityCombatStateChanged:
			processEntityCombatStateChanged(msg);
			break;
		case NetworkCommandType.ZoneMonsterDisappeared:		
			processZoneMonsterDisappeared(msg);
			break;
		case NetworkCommandType.ZoneMonsterAppeared:				
			processZoneMonsterAppeared(msg);
			break;
		case NetworkCommandType.LevelUp:			
			processLevelUp(msg);
			break;	
		// Layout: channel varint, sender name, text, sender server ID varint. An incoming whisper
		// also records the sender so the conversation panel can address a reply.
		case NetworkCommandType.GeneralChat: {
			HW_CHAT_BOX_CHANNEL channel = (HW_CHAT_BOX_CHANNEL)msg.ReadVariableInt32();
			string userName = msg.ReadString();
			string message = msg.ReadString();
			string regularMessage = message;
			int serverID = msg.ReadVariableInt32();
			m_controller.AddLine(userName, regularMessage, channel, serverID);
			updateStatus(regularMessage);
			if (channel == HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING) {
				if (m_controller.m_game != null) {
					m_controller.m_game.m_hud.m_SwitchHud.m_playerToPlayerConversation.SetLastWhisper(userName);
				}
			}
			break;	
		}
		case NetworkCommandType.ItemSpawns:
			processItemSpawns(msg);
			break;
		case NetworkCommandType.ItemDespawn:
			processItemDespawn(msg);
			break;
		case NetworkCommandType.ItemRespawn:
			processItemRespawn(msg);
			break;
		case NetworkCommandType.PickupItemReply:
			processPickupItemReply(msg);
			break;
		case NetworkCommandType.AbilityUpdate:
			processAbilityUpdate(msg);
			break;	
		case NetworkCommandType.InventoryItemSwapReply:
			processItemSwapReply(msg);
			break;
		case NetworkCommandType.EquipItemReply:
			processEquipItemReply(msg);
			break;
		case NetworkCommandType.DeleteItemReply:
			processDeleteItemReply(msg);
			break;
		case NetworkCommandType.UseItemReply:
			processUseItemReply(msg);
			break;
		case NetworkCommandType.SkillInterrupted:
			processSkillInterruptedMessage(msg);
			break;
		case NetworkCommandType.FriendList:
			readFriendListFromMessage(msg);
			break;
		case NetworkCommandType.EnteringNewZoneUpdate:
			processEnteringNewZone(msg);
			break;
		case NetworkCommandType.CharacterZoningIn:
			processCharacterAddedToZone(msg);
			break;
		case NetworkCommandType.CharacterZoningOut:
			processCharacterRemovedFromZone(msg);
			break;
		case NetworkCommandType.BatchZonePositionUpdate:
			processBatchZonePositionUpdate(msg);
			break;
		case NetworkCommandType.CorrectPlayerPosition:
			processCorrectPlayerPosition(msg);
			break;
		case NetworkCommandType.BuySkillReply:
			ProcessBuySkillReplyMessage(msg);
			break;
		case NetworkCommandType.SkillListUpdate:
			processSkillListUpdateMessage(msg);
			break;
		case NetworkCommandType.SkillUpdate:
			processSkillUpdate(msg);
			break;
		case NetworkCommandType.AreaBattleUpdate:
			ProcessAreaBattleUpdate(msg);
			break;
		case NetworkCommandType.PermBuffUpdate:
			processPermanentBuffs(msg);
			break;
		case NetworkCommandType.AppearanceOnlyUpdate:
			processBasicAppearanceUpdate(msg);
			break;
		case NetworkCommandType.PlayerHateList:
			processHateList(msg);
			break;
		case NetworkCommandType.PVPMessage:
			m_pvpNetworkHandler.processPVPMessage(msg);		
			break;
		case NetworkCommandType.CombatEntityLocked:
			ProcessTargetLockInfo(msg);
			break;
		case NetworkCommandType.TradeMessage:
			m_tradeNetworkHandler.ProcessTradeMessage(msg);
			break;
		case NetworkCommandType.ServerFriendRequest:
			m_friendNetworkHandler.ProcessServerFriendRequest(msg);
			break;
		case NetworkCommandType.ServerFriendReply:
			m_friendNetworkHandler.ProcessFriendReply(msg);
			break;
		case NetworkCommandType.BaseStats:
			readBaseStats(msg);
			break;
		case NetworkCommandType.InventoryUpdate:
			processInventoryUpdate(msg);
			break;
		case NetworkCommandType.PartyMessage:
			m_partyNetworkHandler.processPartyMessage(msg);
			break;
		case NetworkCommandType.ClanMessage:
			m_clanNetworkHandler.ProcessClanMessage(msg);
			break;
		case NetworkCommandType.ReplaceItem: 
			processReplaceItem (msg);
			break;
		case NetworkCommandType.PlayerSpawnPointDiscovered:
			processPlayerSpawnPointDiscovered(msg);
			break;
		case NetworkCommandType.BankingMessageReply:
			processBankMessageReply(msg);
			break;
		case NetworkCommandType.QuestStartReply:
			processQuestStartReply(msg);
			break;
		case NetworkCommandType.QuestStageProgressReply:
			processQuestStageProgressReply(msg);
			break;
		case NetworkCommandType.QuestCompleteReply:
			processQuestCompleteReply(msg);
			break;
		case NetworkCommandType.RequestShopReply:
			m_shopNetworkHandler.ProcessShopRequestReply(msg);
			break;
		case NetworkCommandType.ItemShop:
			m_itemShopNetworkHandler.processItemShopMessage(msg);
			break;
		case NetworkCommandType.PlayerAppearanceUpdate:
			processAppearanceUpdate(msg);
			break;
		case NetworkCommandType.BlockedList:
			ReadBlockedList(msg);
			break;
		case NetworkCommandType.RespawnPlayer:
			processPlayerRespawn(msg);
			break;
		case NetworkCommandType.SupportRequestReply:
			processSupportRequestReply(msg);
			break;
		case NetworkCommandType.StatusEffectUpdate:
			ProcessCharacterStatusChanged(msg);
			break;	
		case NetworkCommandType.OthersStatusEffect:
			ProcessOthersStatusEffectUpdate(msg);
			break;
		case NetworkCommandType.ServerHUDUpdate:
			ProcessHudUpdate(msg);
			break;
		case NetworkCommandType.MailMessage:
			m_mailNetworkHandler.ProcessMailMessage(msg);
			break;
		case NetworkCommandType.EntityChangedDirection:
			ProcessEntityChangedDirection(msg);
			break;
		case NetworkCommandType.QuestRefreshMessage:
			processQuestRefreshMessage(msg);
			break;
		case NetworkCommandType.GameDataMessage:
			ProcessGameDataMessage(msg);
			break;
		case NetworkCommandType.InGamePopup:
			ProcessInGamePopup(msg);
			break;
		case NetworkCommandType.OpenWebPage:
			ProcessOpenWebPage(msg);
			break;
		case NetworkCommandType.SettingsMessage:
			ProcessSettingInfo(msg);
			break;
		case NetworkCommandType.PlaySound:
			ProcessPlaySound(msg);
			break;
		case NetworkCommandType.ShowPlayerHelp:
			ProcessShowPlayerHelp(msg);
			break;
		case NetworkCommandType.PlatinumBundleInfo:
			ProcessPlatinumBundleInfo(msg);
			break;
		case NetworkCommandType.PlatinumConfirmation:
			ProcessPlatinumConfirmation(msg);
			break;
		case NetworkCommandType.OpenGuiPage:
			ProcessOpenGuiPage(msg);
			break;
		case NetworkCommandType.OpenOffersPage:
			ProcessOfferMessage(msg);
			break;
		case NetworkCommandType.AttemptPremiumPurchase:
			ProcessAttemptPremiumPurchase(msg);
			break;
		case NetworkCommandType.Tutorial:
			ProcessTutorialMessage(msg);
			break;
		// The zone is marked loaded only if no mobs are still queued to load when this arrives. In
		// that case cameras are enabled and the loading screen is flagged for removal.
		case NetworkCommandType.AllZoningMessagesSent:
			CUtilities.logDebug("*** Got zoning messages sent ***");

			if (m_controller.m_game.m_mobsToLoad.Count == 0) {
				m_controller.m_game.enableCameras(true, true);
				m_controller.DestroyLoadingScreenRequired = true;
				m_controller.m_game.m_ZoneLoadingComplete = true;
			}
			break;
		default:
			CUtilities.logDebug("received message " + commandType);
			break;
		}		
	}

	/// <summary>
	/// The level and both quest lists are read before the game check, so the payload is fully
	/// consumed whether or not a player exists. Then the level is stored, the HUD and chat are
	/// notified, and a post is made to Facebook or Twitter when the user's settings ask for it.
	/// </summary>
	private void processLevelUp(NetIncomingMessage buffer) {
		int level = buffer.ReadVariableInt32();		
		getAvailableQuests(buffer);

		if (m_controller.m_game != null && m_controller.m_game.m_thePlayer != null) {
			CCharacterData pdata	= m_controller.m_game.GetPlayer().CharacterData;
			pdata.m_level = (uint)level;
			string msg_notif = "Congratulations, you are level " + level;
			m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.LEVELUP, msg_notif);
			m_controller.m_game.m_hud.levelUpNotification();

			string msg = "Congratulations, you are level " + level + ". \nSkillpoints and attribute points have increased.";
			m_controller.m_game.AddLine(msg, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			m_controller.m_game.m_hud.bLevelUpClicked = false;
			m_controller.m_game.m_thePlayer.LevelUp();
			if (m_controller.m_facebookSettings != null && m_controller.m_facebookSettings.GetPostLevel()) {
				string postString = pdata.GetName() + " just gained level " + level + " in Celtic Heroes! Free 3D MMO for iPhone, iPod and iPad. http://download.example";
				m_controller.m_facebookSettings.Post(postString);
			}
			if (m_controller.m_settings != null && m_controller.m_settings.GetTweetLevel()) {
				string tweetString = pdata.GetName() + " just gained level " + level + " in #CelticHeroes Free 3D MMO for iPhone, iPod and iPad. download.example";
				TwitterController twitter = m_controller.m_twitterController;
				if (twitter != null) {
					twitter.postTweet(tweetString, SOCIAL_NETWORKING_POST_TYPE.SNPT_LEVEL, level);
				}
			}
		}		
	}

	/// <summary>
	/// Rebuilds the blocked list from the message. Each old entry is first removed from the global
	/// social list for the Blocked flag only, then entries are added back. Layout: count, then
	/// server ID varint and name per entry. Entries are read but not stored when no game exists.
	/// </summary>
	void ReadBlockedList(NetIncomingMessage msg) {
		List<CSocialPlayerCharacter> updatedlistPlayers = null;
		if (m_controller.m_game != null) {
			m_controller.m_game.SocialListsUpdated();
			updatedlistPlayers = m_controller.m_game.GetBlockedList();
			for (int i = 0; i < updatedlistPlayers.Count; ++i) {				
				removeFromGlobalSocialList(updatedlistPlayers[i], CSocialPlayerCharacter.Flags.Blocked);
			}
			updatedlistPlayers.Clear();
		}
		int listCount = msg.ReadVariableInt32();
		for (int i = 0; i < listCount; ++i) {
			int serverID = msg.ReadVariableInt32();
			string playerName = msg.ReadString();
			if (updatedlistPlayers != null) {
				CSocialPlayerCharacter chara = new CSocialPlayerCharacter();
				chara.m_serverID = serverID;
				chara.m_name = playerName;
				chara.Blocked = true;
				CSocialPlayerCharacter mergedPlayer = addToGlobalSocialList(chara, CSocialPlayerCharacter.Flags.Blocked);
				updatedlistPlayers.Add(chara);
				CUtilities.logDebug("added " + playerName + " to Blocked List");
			}	
		}
	}

	/// <summary>
	/// Layout: status byte. If rejected: a reason string. Otherwise: quest ID, experience gained,
	/// current experience as a float, coins, item template ID and item count, followed by the
	/// inventory with money and both quest lists. All fields are read in order even without a game.
	/// </summary>
	private void processQuestCompleteReply(NetIncomingMessage buffer) {
		NetworkCommandStatus qcStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (qcStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else {
			int qid = buffer.ReadVariableInt32();
			int experience = buffer.ReadVariableInt32();
			float currentExperience = buffer.ReadFloat();
			int coinsgained = buffer.ReadVariableInt32();
			int itemid = buffer.ReadVariableInt32();
			int itemgained = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.m_lastSelectedQuest = qid;
				m_controller.m_game.m_quests.ActuallyCompleteQuest(qid);
				m_controller.m_game.m_thePlayer.CharacterData.CharacterDetails.SetExperience(currentExperience);
				CPlayableCharacter p = m_controller.m_game.m_thePlayer;
				if (p != null) {
					p.TutorialManager.RecheckRequired();
				}
				if (experience > 0) {
					if (coinsgained == 1) {
						m_controller.m_game.AddLine("You have gained " + experience + " experience and 1 gold coin.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					}
					if (coinsgained > 1) {
						m_controller.m_game.AddLine("You have gained " + experience + " experience and " + coinsgained + " gold coins.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					} else {
						m_controller.m_game.AddLine("You have gained " + experience + " experience.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					}
				} else {
					// With no experience gained, a coin line is printed only for one coin or more;
					// zero of both prints nothing.
					if (coinsgained == 1) {
						m_controller.m_game.AddLine("You have gained 1 gold coin.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					} else if (coinsgained > 1) {
						m_controller.m_game.AddLine("You have gained " + coinsgained + " gold coins.", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					}
				}
			}
			// The notification kind comes from the item template: positive damage means weapon,
			// otherwise positive armour means armour. Counts of 2 or more pluralise by appending
			// "s". Example: 3 of "Arrow" gives "Gained items: 3 Arrows".
			if (itemgained > 0) {
				int gainedItemID = itemid;
				int gainedNum = itemgained;
				if (m_controller.m_game != null) {
					CItemTemplate iTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(gainedItemID);
					if (iTemplate != null) {
						string gainedName = iTemplate.getName();
						CGame.NOTIFY_TYPE t = CGame.NOTIFY_TYPE.NOTIFY_INVENTORY_OTHER;
						if (iTemplate.getDamage() > 0) {
							t = CGame.NOTIFY_TYPE.NOTIFY_INVENTORY_WEAPON;
						} else if (iTemplate.getArmour() > 0) {
							t = CGame.NOTIFY_TYPE.NOTIFY_INVENTORY_ARMOUR;
						}
						if (gainedNum < 2) {
							string notification = "Gained item: " + gainedName;
							m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.INVENTORY, notification);
							m_controller.m_game.AddLine(notification, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
						} else {
							string notification = "Gained items: " + gainedNum + " " + gainedName + "s";
							m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.INVENTORY, notification);
							m_controller.m_game.AddLine(notification, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
						}
					}
				}
			}
			// The inventory block and quest lists follow the item fields. They are read with a
			// null inventory when no game exists, to keep the reads aligned.
			if (m_controller.m_game != null) {
				readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
			} else {
				readInventoryWithMoney(buffer, null);
			}
			getAvailableQuests(buffer);
		}
		m_currentCommandStatus = qcStatus;
		if (m_controller.m_game != null) {
			m_controller.m_game.updateConnectionsForMobs();
		}
	}

	/// <summary>
	/// Layout: status byte; if rejected, a reason string. Otherwise quest ID, current quest ID and
	/// stage number. A quest ID of 0 or less carries a progress counter with a subtask type. Types
	/// 0, 1 and 8 each add an ID and a remaining count; other types add nothing before the
	/// next-available value. A positive quest ID marks the stage complete and may unlock another
	/// stage. A trailing byte of 1 means an inventory block follows.
	/// </summary>
	private void processQuestStageProgressReply(NetIncomingMessage buffer) {
		NetworkCommandStatus qsStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (qsStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
			m_currentNetworkCommandReplyString = "";
		} else {
			int qid = buffer.ReadVariableInt32();
			int currentquestid = buffer.ReadVariableInt32();
			int stageno = buffer.ReadVariableInt32();
			if (qid <= 0) {
				int subTaskNo = buffer.ReadVariableInt32();
				Quest quest = null;
				if (m_controller.m_game != null) {
					quest = m_controller.m_game.m_quests.GetQuest(currentquestid);
				}
				if (subTaskNo == 0) {// ESTQubKillByName 
					int mobNameIndex = buffer.ReadVariableInt32();
					int num = buffer.ReadVariableInt32();
					if (m_controller.m_game != null && quest != null) {
						m_controller.m_game.AddLine(quest.m_QuestTemplate.questName + ": " + num + " remaining", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
						quest.stages[stageno].m_remaining = num;
					}
				} else if (subTaskNo == 1) { // ESTQubKillByID 
					int mobID = buffer.ReadVariableInt32();
					int num = buffer.ReadVariableInt32();
					if (m_controller.m_game != null && quest != null) {
						m_controller.m_game.AddLine(quest.m_QuestTemplate.questName + ": " + num + " remaining", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
						quest.stages[stageno].m_remaining = num;
					}
				} else if (subTaskNo == 8) { //ESTQubPickupByID 
					int itemID = buffer.ReadVariableInt32();
					int num = buffer.ReadVariableInt32();
					if (m_controller.m_game != null && quest != null) {
						m_controller.m_game.AddLine(quest.m_QuestTemplate.questName + ": " + num + " remaining", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
						quest.stages[stageno].m_remaining = num;
					}
				}
				int newAvaileble = buffer.ReadVariableInt32();
				// A negative quest ID also reverses the stage: the given next stage is made
				// unavailable and this stage is un-completed.
				if (qid < 0) {
					m_controller.m_game.m_quests.MakeQuestStageUnavailable(currentquestid, newAvaileble);
					m_controller.m_game.m_quests.ActuallyUncompleteStage(currentquestid, stageno);
				}
			} else {
				int newAvaileble = buffer.ReadVariableInt32();
				if (m_controller.m_game != null) {
					m_controller.m_game.m_lastSelectedQuest = currentquestid;
					// -1 in the next-available field means no further stage unlocks.
					if (newAvaileble > -1) {
						m_controller.m_game.m_quests.MakeQuestStageAvailable(currentquestid, newAvaileble);
					}
					m_controller.m_game.m_quests.ActuallyCompleteStage(currentquestid, stageno);
					CPlayableCharacter p = m_controller.m_game.m_thePlayer;
					if (p != null) {
						p.TutorialManager.RecheckRequired();
					}
				}
			}
			byte modifications = buffer.ReadByte();
			if (modifications == 1) {
				if (m_controller.m_game != null) {
					readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
				} else {
					readInventoryWithMoney(buffer, null);
				}
			}
		}
		m_currentCommandStatus = qsStatus;
		if (m_controller.m_game != null) {
			m_controller.m_game.updateConnectionsForMobs();
		}
	}

	/// <summary>
	/// The parse is written out twice so the reads stay identical whether or not a game exists.
	/// Layout: status byte; if rejected, a reason string; if accepted, quest ID, stage count, a
	/// done byte and an active byte per stage, then the quest lists.
	/// </summary>
	private void processQuestStartReply(NetIncomingMessage buffer) {
		if (m_controller.m_game != null) {
			NetworkCommandStatus qcStatus = (NetworkCommandStatus)buffer.ReadByte();
			if (qcStatus == NetworkCommandStatus.Rejected) {
				m_currentNetworkCommandReplyString = buffer.ReadString();
				updateStatus(m_currentNetworkCommandReplyString);
			} else {
				int lastQuestSelected = buffer.ReadVariableInt32();
				Quest quest = null;
				if (m_controller.m_game != null) {
					CPlayableCharacter p = m_controller.m_game.m_thePlayer;
					if (p != null) {
						p.TutorialManager.RecheckRequired();
					}
					m_controller.m_game.m_lastSelectedQuest = lastQuestSelected;
					quest = m_controller.m_game.m_quests.ActuallyAddQuest(lastQuestSelected);
				}
				int numStages = buffer.ReadVariableInt32();
				for (int i = 0; i < numStages; ++i) {
					bool done = (buffer.ReadByte() == 1);
					bool active = (buffer.ReadByte() == 1);
					if (quest != null) {
						quest.stages[i].bActive = active;
						quest.stages[i].bTaskDone = done;
					}
				}
				getAvailableQuests(buffer);
			}
			m_currentCommandStatus = qcStatus;
			m_controller.m_game.updateConnectionsForMobs();
		} else {
			NetworkCommandStatus qcStatus = (NetworkCommandStatus)buffer.ReadByte();
			if (qcStatus == NetworkCommandStatus.Rejected) {
				m_currentNetworkCommandReplyString = buffer.ReadString();
				updateStatus(m_currentNetworkCommandReplyString);
			} else {
				buffer.ReadVariableInt32();
				int numStages = buffer.ReadVariableInt32();
				for (int i = 0; i < numStages; ++i) {
					buffer.ReadByte();
					buffer.ReadByte();
				}
				getAvailableQuests(buffer);
			}
			m_currentCommandStatus = qcStatus;
		}
	}

	/// <summary>
	/// Layout: entity type (0 player, 1 mob), entity ID, lock status. Only a mob found by ID gets
	/// the status, on both its basic and full objects; the player branch just performs the lookup.
	/// </summary>
	private void ProcessTargetLockInfo(NetIncomingMessage buffer) {
		int entityType = buffer.ReadVariableInt32();
		int entityID = buffer.ReadVariableInt32();
		int lockedStatus = buffer.ReadVariableInt32();
		if (m_controller.m_game != null) {

			CBasicNPC mob = null;
			CBasicPC player = null;

			if (entityType == (int)EntityType.EntityType_Mob) {
				mob = m_controller.m_game.GetBasicNPC(entityID);
				if (mob != null) {
					mob.m_lockedStatus = lockedStatus;
					if (mob.m_mobData != null) {
						CNonPlayerCharacter chara = mob.m_mobData;
						chara.SetLockStatus(lockedStatus);
					}
				}
			} else if (entityType == (int)EntityType.EntityType_Player) {
				player = m_controller.m_game.getBasicPC(entityID);
			}

		}
	}

	/// <summary>
	/// Replaces the player's hate list: it is cleared, then a count and that many unsigned entity
	/// IDs are read.
	/// </summary>
	private void processHateList(NetIncomingMessage msg) {
		if (m_controller.m_game != null && m_controller.m_game.GetPlayer() != null) {
			m_controller.m_game.GetPlayer().ClearHateList();
		}
		int count = msg.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int entityID = (int)msg.ReadVariableUInt32();
			if (m_controller.m_game != null && m_controller.m_game.GetPlayer() != null) {
				m_controller.m_game.GetPlayer().AddToHateList(entityID);
			}
		}
	}

	/// <summary>
	/// Reads the skill ID and a float timing value, then cancels the queued next skill if it was
	/// this one. The cooldown start is rebuilt from the unmodified recharge time. Example: recharge
	/// 10 and value 4 give timeLeft 6, so the timeout becomes now - 6. A value of 0 or below makes
	/// the skill ready at once.
	/// </summary>
	private void processSkillInterruptedMessage(NetIncomingMessage buffer) {
		int id = buffer.ReadVariableInt32();
		float newTimeout = buffer.ReadFloat();
		if (m_controller.m_game != null) {			
			CPlayableCharacter p = null;
			p = m_controller.m_game.GetPlayer();
			if (p != null) {
				if (p.GetNextSkill() == id) {
					p.SetNextSkill(-1);
					p.SetNextSkillTarget(null);
				}
				p.SkillInterrupted(id);
				CSkill skill = p.getSkillForID(id);
				if (skill != null) {
					string t = skill.GetTemplate().m_name + " Interrupted";
					m_controller.m_game.AddLine(t, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 6);
				
					float totalCharge = (float)skill.GetTemplateLevel(false).m_rechargeTime; //for the levelled skill, we'll use the non effected by attack speed
					float timeLeft = totalCharge - newTimeout;
					skill.SetTimeout(m_controller.SystemcurrentTimeSeconds() - timeLeft);
					skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_CHARGE;
					skill.SetIsProcessing(false);
					if (newTimeout <= 0) {
						skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
						skill.SetTimeout(0);
						CUI_Hud hud = m_controller.m_game.m_hud;
						if (hud != null) {
							hud.StartSkillProcess(skill, CSkill.SKILL_STATE.SKILL_STATE_READY);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// All three fields are read before the game check, so the message is consumed either way.
	/// Reconstructs the cooldown the same way: recharge 12 and time since cast 5 give timeLeft 7,
	/// so the timeout becomes now - 7. The queued next skill is dropped only when it is this skill
	/// and nothing has elapsed.
	/// </summary>
	private void processSkillUpdate(NetIncomingMessage buffer) {

		int id = buffer.ReadVariableInt32();
		int level = buffer.ReadVariableInt32();
		float timeSinceCast = buffer.ReadFloat();
		if (m_controller.m_game == null) {
			return;
		}
		CPlayableCharacter p = null;
		p = m_controller.m_game.GetPlayer();
		if (p != null) {
			if (p.GetNextSkill() == id && timeSinceCast <= 0.0f) {
				CUtilities.logDebug("processSkillUpdate - next skill discarded nextSkill was " + p.GetNextSkill());
				p.SetNextSkill(-1);
				p.SetNextSkillTarget(null);
			}
			CSkill skill = p.getSkillForID(id);
			if (skill != null) {
				skill.SetLevel(level);
				float totalCharge = (float)skill.GetTemplateLevel(false).m_rechargeTime; //for the levelled skill, we'll use the non effected by attack speed
				float timeLeft = totalCharge - timeSinceCast;
				CUtilities.logDebug("processSkillUpdate - " +
					"update for skill " + id + "," +
					"rechargeTime=" + totalCharge.ToString("F3") + "," +
					"timeSinceCast=" + timeLeft.ToString("F3"));
				skill.SetTimeout(m_controller.SystemcurrentTimeSeconds() - timeLeft);
				skill.SetIsProcessing(false);
				skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_CHARGE;
				// Zero or negative time since cast means the skill is ready now; the HUD is told
				// so it shows it as usable.
				if (timeSinceCast <= 0.0f) {
					skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_READY;
					skill.SetTimeout(0);
					CUI_Hud hud = m_controller.m_game.m_hud;
					if (hud != null) {
						hud.StartSkillProcess(skill, CSkill.SKILL_STATE.SKILL_STATE_READY);
					}
				}
			} else {
				CUtilities.logDebug("processSkillUpdate - unable to find player skill " + id);
			}
		}
		m_controller.m_game.RefreshSkillPage();
		m_controller.m_game.RefreshSkillHud();
	}

	/// <summary>
	/// Layout: skill points, then a full skill list in the readSkillList format, which replaces the
	/// player's skills.
	/// </summary>
	private void processSkillListUpdateMessage(NetIncomingMessage msg) {
		CUtilities.logDebug("processSkillsListupdate");
		int skillsPoints = msg.ReadVariableInt32();
		if (m_controller.m_game != null && m_controller.m_game.GetPlayer() != null) {
			m_controller.m_game.GetPlayer().CharacterData.CharacterDetails.m_skillPoints = skillsPoints;
		}
		readSkillList(msg);
		if (m_controller.m_game != null) {
			m_controller.m_game.m_hud.buildCurrentHudPage();
		}
	}

	/// <summary>
	/// Layout: zone ID, spawn point ID, x, y, z, direction. Marking the zone as found lets the game
	/// apply the corrected position.
	/// </summary>
	private void processCorrectPlayerPosition(NetIncomingMessage buffer) {
		UnityEngine.Vector3 newPos;
		int zoneid = (int)buffer.ReadVariableUInt32();
		int pointid = buffer.ReadVariableInt32();
		newPos.x = buffer.ReadFloat();
		newPos.y = buffer.ReadFloat();
		newPos.z = buffer.ReadFloat();
		CUtilities.logDebug("pcpp new pos=" + newPos);
		float newDirection = buffer.ReadFloat();
		if (m_controller.m_game != null) {
			m_controller.m_game.bFoundZoneLastTick = true;
			m_controller.m_game.CorrectPlayerData(zoneid, newPos, newDirection, pointid);
		}
	}

	/// <summary>
	/// Layout: timestamp double, count, then per player: ID, x, y, z, direction and a running byte.
	/// Every basic PC is hidden first and shown again only if it appears in this batch, so players
	/// left out stay invisible. The local player's own entry is skipped.
	/// </summary>
	private void processBatchZonePositionUpdate(NetIncomingMessage buffer) {
		int id = 0;//this is the id off the player that has moved
		UnityEngine.Vector3 pos;
		UnityEngine.Vector2 oldPosition = new UnityEngine.Vector2(0, 1);
		float dir = 0.0f;
		COtherPlayerCharacter otherchara = null;
		double timeStamp = buffer.ReadDouble();
		timeStamp += HW_NETWORK_TIME_TIME_ROLLBACK;
		if (m_controller.m_game != null) {
			for (int j = 0; j < m_controller.m_game.m_basicPCs.Count; j++) {
				m_controller.m_game.m_basicPCs[j].m_visible = false; //we'd better reenable these as we go 
			}
		}
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			id = (int)buffer.ReadVariableUInt32();
			pos.x = buffer.ReadFloat();
			pos.y = buffer.ReadFloat();
			pos.z = buffer.ReadFloat();
			dir = buffer.ReadFloat();
			// The heading angle is turned into a unit vector, and its x and z components become
			// the 2D direction passed on as oldPosition.
			UnityEngine.Vector3 dVector = CUtilities.GetDirectionFromYAngle(dir);
			oldPosition.x = dVector.x;
			oldPosition.y = dVector.z;
			bool running = (buffer.ReadByte() == 1);
			if (m_controller.m_game != null) {
				if (m_controller.m_game.GetPlayer().CharacterData.m_ServerCharacter_id != id) {

					CBasicPC bpc = m_controller.m_game.getBasicPC(id);
					if (bpc != null) {		
						bpc.m_position = pos;
						bpc.m_direction = dir;
						bpc.m_visible = true; //we'd better reenable these as we go 

					} else {
						CUtilities.logDebug("couldn't find player %d" + id);
					}
					otherchara = ((COtherPlayerCharacter)m_controller.m_game.GetCharacterForID(id));
					if (otherchara == null && bpc != null) {
						// A full character model is created only within 50 units (2500 is 50
						// squared) and after zone loading has finished; players further away stay
						// as basic PCs.
						if ((m_controller.m_game.GetPlayer().GetPos()-pos).sqrMagnitude < 2500.0f && m_controller.m_game.m_ZoneLoadingComplete == true) {
							otherchara = m_controller.m_game.CreateOtherPlayerCharacter(bpc);
							bpc.m_FullCharacter = otherchara;
						}
					}
					if (otherchara != null) {
						otherchara.setDestination(pos, oldPosition, running, timeStamp);
					}
				}
			}
		}
	}
	private void processCharacterRemovedFromZone(NetIncomingMessage msg) {
		uint id = msg.ReadVariableUInt32();
		if (m_controller.m_game != null) {
			m_controller.m_game.RemoveOtherPlayerCharacter(id);
		}
	}

	/// <summary>
	/// Sent only while in game. It uses createMessage, so the session ID is included.
	/// </summary>
	internal void SendEmoteMessage(int emoteID) {
		if (m_controller.m_game != null) {
			NetOutgoingMessage msg = createMessage(NetworkManager.NetworkCommandType.CharacterPlayingEmote);
			msg.WriteVariableInt32(emoteID);
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}
	}
	/// <summary>
	/// Layout: unsigned character ID, emote ID; characters not present are ignored.
	/// </summary>
	private void processCharacterPlayingEmote(NetIncomingMessage buffer) {
		int id = (int)buffer.ReadVariableUInt32();
		int emoteID = buffer.ReadVariableInt32();
		if (m_controller.m_game != null) {
			CCharacter chara = m_controller.m_game.GetCharacterForID(id);
			if (chara != null) {
				chara.PlayEmote(emoteID);
			}
		}
	}

	/// <summary>
	/// The CBasicPC constructor reads its own fields from the message, so the message is consumed
	/// even when no game exists to add the player to.
	/// </summary>
	private void processCharacterAddedToZone(NetIncomingMessage msg) { 
		CBasicPC newPC = new CBasicPC(msg); 
		if (m_controller.m_game != null) {
			m_controller.m_game.AddOtherPlayerCharacter(newPC);
		}
	}

	/// <summary>
	/// Layout: x, y, z, then a fourth float truncated to int, then both quest lists, a count of
	/// players already in the zone with one CBasicPC record each, and finally the friend list.
	/// </summary>
	private void processEnteringNewZone(NetIncomingMessage buffer)  {
		UnityEngine.Vector3 v;
		int i = 0;
		v.x = buffer.ReadFloat();
		v.y = buffer.ReadFloat();
		v.z = buffer.ReadFloat();
		i = (int)buffer.ReadFloat();
		if (m_controller.m_game != null) {
			CPlayableCharacter c = m_controller.m_game.m_thePlayer;
			c.SetPos(v);
			if (c != null) {
				c.TutorialManager.RecheckRequired();
			}
		}
		getAvailableQuests(buffer);
		int other_players = (int)buffer.ReadVariableUInt32();
		CCharacterData chara = null;
		for (int i2 = 0; i2 < other_players; ++i2) {
			CBasicPC newPC = new CBasicPC(buffer);
			if (m_controller.m_game != null) {
				m_controller.m_game.AddOtherPlayerCharacter(newPC);
			}
		}
		readFriendListFromMessage(buffer);
		m_controller.m_game.m_hud.buildCurrentHudPage();
		CUtilities.logDebug("*** Process Entering New Zone Complete ***");
	}
/**
 * Used when requesting a quest list
 */
	private void getAvailableQuests(NetIncomingMessage buffer) {
		int noComQuests = (int)buffer.ReadVariableInt32();
		int j;
		QuestHolder questHolder = null;
		if (m_controller.m_game != null) {
			 questHolder = m_controller.m_game.GetQuestHolder();
			questHolder.m_availableQuests.Clear();
			questHolder.m_notYetAvailableQuests.Clear();
		}
		for (j = 0; j < noComQuests; ++j) {
			int completed = (int)buffer.ReadVariableInt32();
			if (questHolder != null) {
				questHolder.m_availableQuests.Add(completed);
			}
		}
		noComQuests = (int)buffer.ReadVariableInt32();
		for (j = 0; j < noComQuests; ++j) {
			int completed = (int)buffer.ReadVariableInt32();
			if (questHolder != null) {
				questHolder.m_notYetAvailableQuests.Add(completed);
			}
		}
		if (m_controller.m_game != null) {
			m_controller.m_game.updateConnectionsForMobs();
		}
	}

	/// <summary>
	/// The quest holder is rebuilt from scratch before reading, so the full list does not add to
	/// stale entries.
	/// </summary>
	void processQuestRefreshMessage(NetIncomingMessage buffer) {
		if (m_controller.m_game != null) {
			m_controller.m_game.DestroyAndCreateQuestHolder();
		}
		readFullQuestList(buffer);
		getAvailableQuests(buffer);
	}

	private void processItemDespawn(NetIncomingMessage buffer)  {
		int spawnID = buffer.ReadVariableInt32();
		if (m_controller.m_game != null)  {
			m_controller.m_game.despawnItem(spawnID);
		}
	}

	/// <summary>
	/// Same fields as one entry of processItemSpawns: spawn ID, template ID and position.
	/// </summary>
	private void processItemRespawn(NetIncomingMessage buffer)  {
		int spawnID = buffer.ReadVariableInt32();
		int templateID = buffer.ReadVariableInt32();
		float x = buffer.ReadFloat();
		float y = buffer.ReadFloat();
		float z = buffer.ReadFloat();
		addItemSpawn(spawnID, templateID, x, y, z);
	}
	/// <summary>
	/// Layout: status byte; if rejected, a reason string; otherwise template ID, count received,
	/// then the inventory with money.
	/// </summary>
	private void processPickupItemReply(NetIncomingMessage buffer) {		
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else {
			int templateID = buffer.ReadVariableInt32();
			int numReceived = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
				if (template != null) {
					string message ="Picked up " + numReceived + " " + template.getName();
					m_controller.m_game.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
				}
				readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
			} else {
				readInventoryWithMoney(buffer, null);
			}
		}
		m_currentCommandStatus = commandStatus;
	}

	/// <summary>
	/// Each value is written as an unsigned varint; the server receives the four attribute
	/// increments followed by the points left.
	/// </summary>
	internal void requestAttributeUpdate(int addStr, int addDex, int addSta, int addVit, int pointsRemaining) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.AttributesUpdate);		
		msg.WriteVariableUInt32((uint)addStr);
		msg.WriteVariableUInt32((uint)addDex);
		msg.WriteVariableUInt32((uint)addSta);
		msg.WriteVariableUInt32((uint)addVit);
		msg.WriteVariableUInt32((uint)pointsRemaining);		
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Layout: count, then spawn ID, template ID, x, y and z per item.
	/// </summary>
	private void processItemSpawns(NetIncomingMessage buffer)  {
		int numSpawns = buffer.ReadVariableInt32();
		for (int i = 0; i < numSpawns; ++i) {
			int spawnID = buffer.ReadVariableInt32();
			int templateID = buffer.ReadVariableInt32();
			float x = buffer.ReadFloat();
			float y = buffer.ReadFloat();
			float z = buffer.ReadFloat();
			addItemSpawn(spawnID, templateID, x, y, z);
		}
	}

	/// <summary>
	/// When the template ID is unknown, the default template is looked up and an error report is
	/// sent to the server. No item is spawned in that case, since spawning is in the else branch.
	/// </summary>
	private void addItemSpawn(int spawnID, int templateID, float x, float y, float z) {
		CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
		if (template == null)
		{
			template = m_controller.m_masterItemsManager.GetDefaultTemplate();
			string errorMessage = "processItemSpawns failed to find item template ID " + templateID + ", spawnID = " + spawnID;
			SendErrorReport(errorMessage);
		}
		else if (m_controller.m_game != null)
		{
			CClickableObjectLoc loc = new CClickableObjectLoc(spawnID, template, new UnityEngine.Vector3(x, y, z));
			m_controller.m_game.spawnItem(loc);
		}
	}

	private void processZoneMonsterDisappeared(NetIncomingMessage buffer)  {
		int uniqueid = (int)buffer.ReadVariableUInt32();
		if (m_controller.m_game != null) {
			m_controller.m_game.RemoveMob(uniqueid);
		}
	}

	/// <summary>
	/// Layout: unsigned ID and template index, x, y, z, a 2D vector, state, hp, energy, level,
	/// combat state, speed and acceleration. A single mob is queued at Low loading priority, while
	/// batch updates use Immediate.
	/// </summary>
	private void processZoneMonsterAppeared(NetIncomingMessage buffer)  {
		UnityEngine.Vector3 pos;
		UnityEngine.Vector2 oldPos;
		int uniqueid = (int)buffer.ReadVariableUInt32();
		int templateidx = (int)buffer.ReadVariableUInt32();
		pos.x = buffer.ReadFloat();
		pos.y = buffer.ReadFloat();
		pos.z = buffer.ReadFloat();
		oldPos.x = buffer.ReadFloat();
		oldPos.y = buffer.ReadFloat();
		int state = buffer.ReadVariableInt32();
		int hp = buffer.ReadVariableInt32();
		int energy = buffer.ReadVariableInt32();
		int level = buffer.ReadVariableInt32();
		int combat_state = buffer.ReadVariableInt32();
		float speed = buffer.ReadFloat();
		float acceleration = buffer.ReadFloat();
		if (m_controller.m_game != null) {
			m_controller.m_game.AddMob(uniqueid, templateidx, pos, oldPos, state, hp, energy, level, combat_state, speed, acceleration, CBGLoadingTask.Priority.Low);
		}
	}

	/// <summary>
	/// Layout: count, then type, ID, health, in-combat byte and x, y, z per entity, applied to the
	/// game's interest list.
	/// </summary>
	private void processNewEntitiesOfInterest(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int entityType = buffer.ReadVariableInt32();
			int entityID = buffer.ReadVariableInt32();
			int health = buffer.ReadVariableInt32();
			bool isInCombat = buffer.ReadByte() == 1;
			float posX = buffer.ReadFloat();
			float posY = buffer.ReadFloat();
			float posZ = buffer.ReadFloat();
			if (m_controller.m_game != null) {
				m_controller.m_game.SetUpdatedDataForInterestList(entityType, entityID, health, isInCombat, posX, posY, posZ);
			}
		}
	}

	/// <summary>
	/// Layout: count, then type, ID and in-combat byte per entity.
	/// </summary>
	private void processEntityCombatStateChanged(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int entityType = buffer.ReadVariableInt32();
			int entityID = buffer.ReadVariableInt32();
			bool isInCombat = buffer.ReadByte() == 1;
			if (m_controller.m_game != null) {
				m_controller.m_game.SetInCombatForEntity(entityType, entityID, isInCombat);
			}
		}
	}
	internal void SendBuySkillMessage(int skillID, int newSkillLevel) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.BuySkill);
		msg.WriteVariableInt32(skillID);
		msg.WriteVariableInt32(newSkillLevel);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Layout: skill points, skill unique ID, then a full skill list. The chat line and the jump to
	/// the skill tree only happen when a skill popup is pending (m_lastSkillPopup not -1) and the
	/// ID is 0 or more.
	/// </summary>
	private void ProcessBuySkillReplyMessage(NetIncomingMessage buffer) {
		int skillsPoints = buffer.ReadVariableInt32();
		int uniqueID = buffer.ReadVariableInt32();
		if (m_controller.m_game != null && m_controller.m_game.GetPlayer() != null) {
			m_controller.m_game.GetPlayer().CharacterData.CharacterDetails.m_skillPoints = skillsPoints;
		}
		readSkillList(buffer);
		if (m_controller.m_game != null && m_controller.m_game.m_lastSkillPopup != -1 && uniqueID >= 0) {
			CSkillTemplateManager temp = m_controller.m_game.GetSkillTemplateManager();
			CSkillTemplate skilltemp = temp.GetSkillTemplateForID(uniqueID);
			if (skilltemp != null) {
				string skillName = skilltemp.m_name;
				m_controller.m_game.AddLine("Skill " + skillName + " learned", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 1);
				m_controller.m_game.m_lastSkillPopup = uniqueID;
				if (m_controller.m_game.m_activeScreen != CGame.GameScreen.SkillTree) {
					m_controller.m_game.m_lastSkillPage = true;
					m_controller.m_game.setNextScreen(CGame.GameScreen.SkillTree);
				}
			}
		}
	}

	/// <summary>
	/// Layout: mob template ID, unique ID, experience gained, coins, current experience as a float,
	/// leaderboard ID, then reward item pairs and the inventory with money. The death report is
	/// attached to the mob only if it is still present with the same template, which guards against
	/// a reused ID; otherwise it is played directly.
	/// </summary>
	private void processWonCombat(NetIncomingMessage buffer) {
		int templateid = buffer.ReadVariableInt32();
		int uniqueid = buffer.ReadVariableInt32();
		int ex_gained = buffer.ReadVariableInt32();
		int coins_gained = buffer.ReadVariableInt32();		
		float currentEx = buffer.ReadFloat();
		int leaderBoardID = buffer.ReadVariableInt32();
		CDeathReport deathReport = new CDeathReport(ex_gained, templateid, uniqueid, coins_gained, leaderBoardID);
		int numItems = buffer.ReadVariableInt32();
		for (int i = 0; i < numItems; ++i) {
			int itemTemplateID = buffer.ReadVariableInt32();
			int itemNumGained = buffer.ReadVariableInt32();
			deathReport.AddRewardItem(itemTemplateID, itemNumGained);
		}

		if (m_controller.m_game != null) {
			CPlayableCharacter p = m_controller.m_game.GetPlayer();
			if (p != null) {
				p.CharacterData.CharacterDetails.SetExperience(currentEx);
			}
			readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
			CNonPlayerCharacter mob = (CNonPlayerCharacter)m_controller.m_game.GetMobForID(uniqueid);
			if (mob != null && mob.m_basicNPC != null && mob.m_basicNPC.m_templateNumber == templateid) {
				mob.SetDeathReport(deathReport);
			} else {
				m_controller.m_game.PlayMobDeathReport(deathReport);
			}
		} else {
			readInventoryWithMoney(buffer, null);
		}

	}

	/// <summary>
	/// Layout: coins, then an inventory block. The target's items are cleared first because the
	/// block lists the whole inventory, not just the changes.
	/// </summary>
	internal void readInventoryWithMoney(NetIncomingMessage buffer, CInventory inv) {
		int coins = buffer.ReadVariableInt32();
		if (inv != null) {
			inv.m_coins = coins;
			inv.clearInventoryItems();
		}
		readInventory(buffer, inv);
	}

	/// <summary>
	/// All six fields are read before the game check, so the message is consumed either way. The
	/// model is refreshed only when ReplaceItem reports that an equipped item changed.
	/// </summary>
	private void processReplaceItem (NetIncomingMessage buffer) {

		int indexOfTemplateForDescription;
		int serverInventoryID;
		int templateID;
		int invQuantity;
		byte boundFlag;
		int chargesRemaining;
		indexOfTemplateForDescription = buffer.ReadVariableInt32 ();
		serverInventoryID = buffer.ReadVariableInt32 ();
		templateID = buffer.ReadVariableInt32 ();
		invQuantity = buffer.ReadVariableInt32 ();
		boundFlag = buffer.ReadByte ();
		chargesRemaining = buffer.ReadVariableInt32 ();

		if (m_controller.m_game == null) {
			return;
		}		
		CInventory playerInv = m_controller.m_game.m_playersInvent;

		bool changeEquippedItem = playerInv.ReplaceItem(m_controller.m_masterItemsManager, indexOfTemplateForDescription, 
			serverInventoryID, templateID, invQuantity, boundFlag == 1, chargesRemaining);

		CPlayableCharacter p = m_controller.m_game.GetPlayer();
		if (p != null && changeEquippedItem) {
			p.RefreshModel (CBGLoadingTask.Priority.Low);
		}
	}

	private void processInventoryUpdate(NetIncomingMessage buffer) {
		CInventory inv = null;
		if (m_controller.m_game != null) {
			inv = m_controller.m_game.m_playersInvent;
		}
		readInventoryWithMoney(buffer, inv);
	}

	/// <summary>
	/// Three sections. The first count (removeAttacks) gives the number of damage entries. The
	/// second count gives the number of cancelled hits. The health section has no count and runs
	/// until the read position reaches the message length; both are measured in bits in Lidgren.
	/// </summary>
	private void processCombatDamageMessage(NetIncomingMessage buffer) {
		int attackerID, targetID, damage, skill, num_items, num_changes, attackType, missChance,damageID;
		int removeAttacks = buffer.ReadVariableInt32();
		for (int x = 0; x < removeAttacks; x++) {
			damageID = buffer.ReadVariableInt32();
			attackerID = buffer.ReadVariableInt32();
			targetID = buffer.ReadVariableInt32();
			attackType = buffer.ReadVariableInt32();
			skill = buffer.ReadVariableInt32();
			damage = buffer.ReadVariableInt32();
			num_items = buffer.ReadVariableInt32();
			num_changes = buffer.ReadVariableInt32();
			missChance = buffer.ReadVariableInt32();

			if (attackType == (int)ATTACK_TYPE.ATTACK_TYPE_SKILL) {
				CUtilities.logDebug("Read damage for skill " + skill + " damage " + damage);
			}
			if (m_controller.m_game != null) {
				m_controller.m_game.DealDamage(attackerID, targetID, damage, num_items, damageID, skill, (ATTACK_TYPE)attackType, num_changes, missChance);
			}
		}

		int removeCount = buffer.ReadVariableInt32 ();
		for (int x = 0; x < removeCount; x++) {
			damageID = buffer.ReadVariableInt32();
			attackerID = buffer.ReadVariableInt32();
			targetID = buffer.ReadVariableInt32();
			missChance = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.CancelDamage(attackerID, targetID, damageID, missChance);
			}
		}
		int id = 0;
		int newHealth = 0;
		int maximumHealth = 0;
		while (buffer.Position < buffer.LengthBits) {
			id = buffer.ReadVariableInt32();
			newHealth = buffer.ReadVariableInt32();
			maximumHealth = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.SetUpdatedHealthValue(id, newHealth, maximumHealth);
			}
		}
	}

	/// <summary>
	/// The first byte selects the layout. With 1, the message carries target-is-mob, target ID,
	/// attacker-is-mob and attacker ID, to start an attack. With 0, it carries entity-is-mob,
	/// entity ID, target-is-mob and target ID, to stop one.
	/// </summary>
	private void processAttackState(NetIncomingMessage buffer) {
		bool is_mob_attacking = (buffer.ReadByte() == 1);
		if (is_mob_attacking) {
			bool target_is_mob = (buffer.ReadByte() == 1);
			int targetid = buffer.ReadVariableInt32();
			bool attacker_is_mob = (buffer.ReadByte()==1);
			int attackerid = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.SetEntityAttackingEntity(target_is_mob, targetid, attacker_is_mob, attackerid);
			}
		} else {
			bool is_mob = (buffer.ReadByte() == 1);
			int mobid = buffer.ReadVariableInt32();
			bool isTargetOfAttackMob = (buffer.ReadByte() == 1);
			int targetid = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				CCharacter mob = m_controller.m_game.GetCharacterForID(mobid, is_mob);
				if (mob != null) {			
					// For the local player, a stop only applies when it names the player's current
					// target, so a stale stop cannot cancel a newer attack. Other characters stop
					// unconditionally.
					if (mob == m_controller.m_game.GetPlayer() && targetid >= 0) {
						CCharacter target = m_controller.m_game.GetCharacterForID(targetid, isTargetOfAttackMob);
						if (target != null) {
							if (target == mob.GetAttackTarget()) {
								mob.StopAttacking();
								if (is_mob) {
									((CNonPlayerCharacter)mob).m_timeSinceLastPoint = 0;
								}
							}
						}
					} else {
						mob.StopAttacking();
						if (is_mob) {
							((CNonPlayerCharacter)mob).m_timeSinceLastPoint = 0;
						}
						CUtilities.logDebug("mob stops attacking");
					}
				} else {
					// No full character exists, so the attack is cleared on the lightweight entity
					// and removed from the matching attacker list.
					IBasicEntity entity = m_controller.m_game.GetBasicEntity(mobid, is_mob);
					if (entity != null) {
						entity.AttackTargetID = -1;
						if (entity.CharacterType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
							m_controller.m_game.EntitiesAttackingMobs.Remove(entity);
						} else if (entity.CharacterType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER) {
							m_controller.m_game.EntitiesAttackingPlayers.Remove(entity);
						}
						entity.AttackTargetType = CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_NONE;
					}
				}
			}
		}
	}

	/// <summary>
	/// Without a player, readStats still consumes the stats block, using null targets.
	/// </summary>
	private void processStatsUpdate(NetIncomingMessage buffer) {
		if (m_controller != null && m_controller.m_game != null && m_controller.m_game.m_thePlayer != null) {
			CPlayableCharacter chara = m_controller.m_game.m_thePlayer;
			CCharacterData characterData = chara.CharacterData;
			readStats(characterData, chara, buffer);
			m_controller.m_game.m_thePlayer.UpdateScale();
		} else {
			readStats(null, null, buffer);
		}
	}

	/// <summary>
	/// Lagging flags are reset first, so characters missing from this list count as not lagging.
	/// </summary>
	private void processLagList(NetIncomingMessage buffer) {
		int length = buffer.ReadVariableInt32();
		if (m_controller.m_game != null) {
			m_controller.m_game.ResetLaggingStatus();
		}
		for (int i = 0; i < length; ++i) {
			int idOfLaggingCharacter = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				CBasicPC bpc = m_controller.m_game.getBasicPC(idOfLaggingCharacter);
				if (bpc != null) {
					bpc.SetLagging(true);
				}
			}
		}
	}

	/// <summary>
	/// Layout: count of bonus type and value pairs. Only type 19 is applied, as the extra slot
	/// count; every other pair is read and skipped.
	/// </summary>
	private void processPermanentBuffs(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int bonus_type = buffer.ReadVariableInt32();
			int value = buffer.ReadVariableInt32();

			{
			  int num;
			  num = bonus_type;
			  if ( num == 19 )
			  {
				int extra_limit = value;
				if (m_controller.m_game != null) {
					m_controller.m_game.setNumExtraSlots(extra_limit);
				}
			  }
			  continue;
			}
		}
	}	

	/// <summary>
	/// Layout per mob: unsigned ID, timestamp double, new x and z, previous x and z, running byte;
	/// the y components stay 0.
	/// </summary>
	private void processMobPatrolUpdate(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int uid = (int)buffer.ReadVariableUInt32();
			UnityEngine.Vector3 newPosition = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 oldPosition = UnityEngine.Vector3.zero;
			double timestamp = buffer.ReadDouble();
			newPosition.x = buffer.ReadFloat();
			newPosition.z = buffer.ReadFloat();
			UnityEngine.Vector2 dirVector = UnityEngine.Vector2.zero;
			oldPosition.x = buffer.ReadFloat();
			oldPosition.z = buffer.ReadFloat();
			bool running = (buffer.ReadByte() == 1);
			if (m_controller.m_game != null) {
				m_controller.m_game.UpdateMobPatrol(uid, timestamp, newPosition, oldPosition, running);
			}
		}
	}

	/// <summary>
	/// Layout: entity type, ID, direction. Mobs and other players also get the direction as their
	/// desired orientation so their turning settles there.
	/// </summary>
	private void ProcessEntityChangedDirection(NetIncomingMessage buffer) {
		int entityType = buffer.ReadVariableInt32();
		int entityID = buffer.ReadVariableInt32();
		float newDir = buffer.ReadFloat();
		if (m_controller.m_game != null) {
			CCharacter chara = null;
			chara = m_controller.m_game.GetCharacterForID(entityID, entityType == (int)EntityType.EntityType_Mob);
			if (chara != null) {
				chara.SetDirection(newDir);
				if (chara.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
					CNonPlayerCharacter mob = (CNonPlayerCharacter)chara;
					mob.SetDesiredOrientation(mob.GetDirection());
				} else if (chara.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER) {
					COtherPlayerCharacter other = (COtherPlayerCharacter)chara;
					other.m_DesiredOrientation = other.GetDirection();
				}
			}
		}
	}

	/// <summary>
	/// Server time goes first so the server can place the action in time, followed by target type,
	/// target ID and skill ID.
	/// </summary>
	internal void sendUseSkill(int mobServerID, int skillID, int targetType) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.UseSkillOnNPC);
		double serverTime = getServerTime();
		msg.Write(serverTime);
		msg.WriteVariableInt32(targetType);
		msg.WriteVariableUInt32((uint)mobServerID);
		msg.WriteVariableUInt32((uint)skillID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void sendCancelSkill(int skillID) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CancelSkill);		
		msg.WriteVariableUInt32((uint)skillID);		
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Mobs are queued at Immediate loading priority, and the time taken is logged in milliseconds.
	/// </summary>
	private void processBatchMonsterUpdate(NetIncomingMessage buffer) {		
		UnityEngine.Vector3 current_position;
		UnityEngine.Vector2 currentPositionInProgress;
		int count = (int)buffer.ReadVariableUInt32();
		CUtilities.logDebug("number of mobs " + count);
		double time1 =  NetTime.Now;
		for (int i = 0; i < count; ++i) {
			int uniqueid = (int)buffer.ReadVariableUInt32();
			int templateidx = (int)buffer.ReadVariableUInt32();
			current_position.x = buffer.ReadFloat();
			current_position.y = buffer.ReadFloat();
			current_position.z = buffer.ReadFloat();
			currentPositionInProgress.x = buffer.ReadFloat();
			currentPositionInProgress.y = buffer.ReadFloat();
			int state = buffer.ReadVariableInt32();
			int hp = buffer.ReadVariableInt32();
			int energy = buffer.ReadVariableInt32();
			int level = buffer.ReadVariableInt32();
			int combatstate = buffer.ReadVariableInt32();
			float speed = buffer.ReadFloat();
			float acceleration = buffer.ReadFloat();
			if (m_controller.m_game != null) {
				m_controller.m_game.AddMob(uniqueid, templateidx, current_position, currentPositionInProgress, state, hp, energy, level, combatstate, speed, acceleration, CBGLoadingTask.Priority.Immediate);
			}
		}
		CUtilities.logDebug("total mob load time = " + ((NetTime.Now - time1) * 1000.0).ToString("F0") + " ms");
	}

	/// <summary>
	/// Layout: status byte. If accepted: uint32 session ID; the credentials used are then saved as
	/// the last login. If rejected: a reason string, then a byte that is read only to consume it.
	/// </summary>
	private void processCreateAccountReply(NetIncomingMessage msg) {
		NetworkCommandStatus status = (NetworkCommandStatus)msg.ReadByte();
		if (status == NetworkCommandStatus.Accepted) {
			m_loggedIn = true;
			m_sessionID = msg.ReadUInt32();
			updateStatus("Account Created");
			m_controller.m_settings.SetAccountActuallyRegistered(true);
			m_controller.m_settings.SetLastLoginUserName(AccountCreate.Username);
			m_controller.m_settings.SetLastLoginPassword(AccountCreate.Password);
			m_controller.ScreenController.StartCharacterSelect();
		} else if (status == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
			disconnect();
			m_readyToConnect = false;
			if (m_controller.m_openRegisterEmailAfter) {
				m_controller.m_openRegisterEmailAfter = false;
			}
			byte forceWorldSelect = msg.ReadByte();
			m_controller.setState(CController.ControllerState.Menu);
		}
	}

	/// <summary>
	/// Rejected layout: two strings, the first logged and the second stored as the reply text.
	/// Accepted layout: platinum, full character data, x, y, z, direction, full quest list,
	/// teleport point IDs, clan data, blocked IDs (read and dropped) and a trailing float. The ad
	/// library is then asked to fetch an ad and redeem currency.
	/// </summary>
	private void processStartGameReply(NetIncomingMessage msg) {
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)msg.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			string failReason = msg.ReadString();
			CUtilities.logDebug("Login Rejected " + failReason);
			m_currentNetworkCommandReplyString = msg.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else if (commandStatus == NetworkCommandStatus.Accepted) {
			UnityEngine.Vector3 v;
			float f = 0;
			int platinum = msg.ReadVariableInt32();
			CCharacterData characterData = ReadFullCharacterData(msg);
			v.x = msg.ReadFloat();
			v.y = msg.ReadFloat();
			v.z = msg.ReadFloat();
			f = msg.ReadFloat();
			CUtilities.logDebug("pos=" + v.ToString());
			CPlayableCharacter p = null;
			QuestHolder qh = null;
			if (m_controller.m_game != null) {
				m_controller.m_game.SetPlayerInfo(characterData);
				p = m_controller.m_game.GetPlayer();
				p.SetPos(v);
				m_controller.m_game.m_xpos = v.x;
				m_controller.m_game.m_ypos = v.y;
				m_controller.m_game.m_zpos = v.z;
				p.SetPlatinum(platinum);

				CUtilities.logDebug("start game reply");
				setDirection(f);
				p.UpdateDirection();
				CFacebookSettings fbsettings = m_controller.getFacebookSettings();
				if (fbsettings != null) {
					fbsettings.SendLikedOnFacebookIfTrue();
				}
				TwitterController tsettings = m_controller.GetTwitterBaseController();
				if (tsettings != null) {
					tsettings.SendFollowsOnTwitterIfTrue();
				}
			}
			readFullQuestList(msg);
			if (m_controller.m_game != null) {
				m_controller.m_game.updateConnectionsForMobs();
			}

			// Teleport IDs are read even without a player, keeping the clan data that follows
			// aligned.
			int teleCount = msg.ReadVariableInt32();
			for (int i = 0; i < teleCount; ++i) {
				int telemID = msg.ReadVariableInt32();
				if (p != null) {
					p.AddTeleportationPointID(telemID);
				}
			}
			m_clanNetworkHandler.ReadClanFromMessage(msg);

			int blockedCount = msg.ReadVariableInt32();
			for (int i = 0; i < blockedCount; ++i) {
				int blockedID = msg.ReadVariableInt32();
			}

			float langCat = msg.ReadFloat();

			NativeXCore.fetchAd(NativeXAdPlacement.PLAYERGENERATED);
			NativeXCore.redeemCurrency();
		}
		m_currentCommandStatus = commandStatus;
	}
	/// <summary>
	/// The status is recorded before the select page refreshes, so the page sees the result.
	/// </summary>
	private void processDeleteCharacterReply(NetIncomingMessage buffer) {
		NetworkCommandStatus status = (NetworkCommandStatus)buffer.ReadByte();
		if (status == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		m_currentCommandStatus = status;
		if (m_controller.m_characterSelectPage != null) {
			m_controller.m_characterSelectPage.UpdateCharacterSelectPage();
		}
	}

	/// <summary>
	/// The status is set to Outstanding before sending so a caller polling it waits for
	/// DeleteCharacterReply.
	/// </summary>
	internal void sendDeleteCharacter(uint player_id, string playername) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.DeleteCharacter);
		msg.WriteVariableUInt32(player_id);
		msg.Write(playername);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);

	}

	/// <summary>
	/// The attack delay goes into a static on the combat manager, so it takes effect everywhere.
	/// The outgoing text limit applies only when a chat text box exists.
	/// </summary>
	private void ProcessGameDataMessage(NetIncomingMessage buffer) {
		int outgoingTextMax = buffer.ReadVariableInt32();
		float attackDelay = buffer.ReadFloat();
		CCombatManager.ATTACK_DELAY = attackDelay;

		if (m_controller.m_game != null && m_controller.m_game.m_hud != null && m_controller.m_game.m_hud.GetTextBox() != null) {
			m_controller.m_game.m_hud.GetTextBox().SetMaxTextLength(outgoingTextMax);
		}
	}

	private void setDirection(float direction) {

		m_controller.m_game.GetPlayer().SetDirection(direction);
		m_controller.m_game.m_yangle = direction;
		CUtilities.logDebug("set direction " + direction);
	}

	/// <summary>
	/// Merges an entry into the global social list by server ID and returns the object that ends up
	/// in the list. A new ID is added as is. A Regional entry replaces the existing object, taking
	/// over its flags. Other flags are merged into the existing object.
	/// </summary>
	internal CSocialPlayerCharacter addToGlobalSocialList(CSocialPlayerCharacter newSocialPlayer, CSocialPlayerCharacter.Flags flag) {
		List<CSocialPlayerCharacter> list = m_controller.m_game.GetGlobalSocialList();
		CSocialPlayerCharacter existingPlayer = list.Find(candidate => candidate.m_serverID == newSocialPlayer.m_serverID);
		if (existingPlayer == null) {
			list.Add(newSocialPlayer);
			return newSocialPlayer;
		} else {
			if (flag == CSocialPlayerCharacter.Flags.Regional) {
				newSocialPlayer.Merge(existingPlayer, (CSocialPlayerCharacter.Flags)existingPlayer.m_flags, true);
				list.Remove(existingPlayer);
				list.Add(newSocialPlayer);
				return newSocialPlayer;
			} else {
				existingPlayer.Merge(newSocialPlayer, flag, false);
				return existingPlayer;
			}
		}
	}

	/// <summary>
	/// DeMerge clears the given flag and returns true once nothing keeps the entry, and only then
	/// is it removed.
	/// </summary>
	internal void removeFromGlobalSocialList(CSocialPlayerCharacter removePlayer, CSocialPlayerCharacter.Flags flag) {
		List<CSocialPlayerCharacter> list = m_controller.m_game.GetGlobalSocialList();
		CSocialPlayerCharacter existingPlayer = list.Find(candidate => candidate.m_serverID == removePlayer.m_serverID);
		if (existingPlayer != null) {
			bool timeToRemove = existingPlayer.DeMerge(removePlayer, flag);
			if (timeToRemove) {
				list.Remove(existingPlayer);
			}
		}
	}

	/// <summary>
	/// Rebuilds the friends list. Old friends lose their Friend flag in the global list, then
	/// entries are read: name, server ID, online byte, zone, level, class. The merged object is
	/// stored, so the friends list and global list share it.
	/// </summary>
	private void readFriendListFromMessage(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		CUtilities.logDebug("Reading friends");

		List<CSocialPlayerCharacter> updatedlistPlayers = null;
		if (m_controller.m_game != null) {
			m_controller.m_game.SocialListsUpdated();
			updatedlistPlayers = m_controller.m_game.GetFriendsList();
			for (int i = 0; i < updatedlistPlayers.Count; ++i) {
				removeFromGlobalSocialList(updatedlistPlayers[i], CSocialPlayerCharacter.Flags.Friend);
			}
			updatedlistPlayers.Clear();
		}
		for (int i = 0; i < count; ++i) {
			string player_name = buffer.ReadString();
			int server_id = buffer.ReadVariableInt32();
			char online = (char)buffer.ReadByte();
			int zoneid = buffer.ReadVariableInt32();
			int level = buffer.ReadVariableInt32();
			int class_id = buffer.ReadVariableInt32();
			if (updatedlistPlayers != null) {
				CSocialPlayerCharacter chara = new CSocialPlayerCharacter();
				chara.m_serverID = server_id;
				chara.m_name = player_name;
				if (online == 0) {
					chara.Online = false;
				} else {
					chara.Online = true;
				}
				chara.m_zoneID = zoneid;
				chara.m_level = level;
				chara.m_classType = (CLASS_TYPE)class_id;
				chara.Friend = true;
				CSocialPlayerCharacter mergedPlayer = addToGlobalSocialList(chara, CSocialPlayerCharacter.Flags.Friend);
				updatedlistPlayers.Add(mergedPlayer);
			}
		}
	}

	/// <summary>
	/// Skips one social-player record without keeping it. The seven reads match the seven fields of
	/// ReadSocialPlayerCharacterFromMessage below.
	/// </summary>
	internal void ReadSocialPlayerCharacterFromMessageNOC(NetIncomingMessage buffer) {
		buffer.ReadString();
		buffer.ReadVariableInt32();
		buffer.ReadByte();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
		buffer.ReadVariableInt32();
	}
	/// <summary>
	/// Layout: name, server ID, online byte, zone, level, class, race.
	/// </summary>
	internal CSocialPlayerCharacter ReadSocialPlayerCharacterFromMessage(NetIncomingMessage buffer) {
		
		string player_name = buffer.ReadString();
		int server_id = buffer.ReadVariableInt32();
		byte online = buffer.ReadByte();
		int zoneid = buffer.ReadVariableInt32();
		int level = buffer.ReadVariableInt32();
		int class_id = buffer.ReadVariableInt32();
		int race_id = buffer.ReadVariableInt32();
		CSocialPlayerCharacter chara = new CSocialPlayerCharacter();
		chara.m_serverID = server_id;
		chara.m_name = player_name;
		if (online == 0) {
			chara.m_online = false;
		} else {
			chara.m_online = true;
		}
		chara.m_zoneID = zoneid;
		chara.m_level = level;
		chara.m_classType = (CLASS_TYPE)class_id;
		chara.m_raceID = race_id;
		return chara;
	}

	/// <summary>
	/// Layout: count of completed quest IDs, then count of current quests, each with its ID, a
	/// stage count and done and active bytes per stage. Lists are added to, not cleared. Stages
	/// beyond what the created quest holds are still read, so the buffer stays aligned, and a load
	/// failure is logged.
	/// </summary>
	private void readFullQuestList(NetIncomingMessage buffer) {
		int comQuestCount = (int)buffer.ReadVariableInt32();
		int completed;
		int j;
		QuestHolder questHolder = null;
		if (m_controller.m_game != null) {
			questHolder = m_controller.m_game.GetQuestHolder();
		}
		for (j = 0; j < comQuestCount; ++j) {
			completed = (int)buffer.ReadVariableInt32();
			if (questHolder != null) {
				questHolder.m_completedQuests.Add(completed);
			}
		}		
		int curQuestCount = (int)buffer.ReadVariableInt32();
		for (j = 0; j < curQuestCount; ++j) {
			int questID = (int)buffer.ReadVariableInt32();
			int numstages = (int)buffer.ReadVariableInt32();
			Quest quest = null;
			if (questHolder != null) {
				quest = questHolder.CreateQuest(questID);
				
				questHolder.m_currentQuests.Add(quest);
			}
			for (int i = 0; i < numstages; ++i) {
				bool done = (buffer.ReadByte() == 1);
				bool active = (buffer.ReadByte() == 1);
				if (quest != null && quest.stages.Count > i) {
					quest.stages[i].bActive = active;
					quest.stages[i].bTaskDone = done;
				} else {
					CUtilities.logDebug("Quest "+questID+" Failed To Load");
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the full character in a fixed order: short data, experience, PvP experience,
	/// abilities, skills, stats, level, coins, equipment, inventory, HUD slots, base stats. Attack
	/// speed and range come from the main-hand weapon. A dual-wield weapon adds the off-hand range
	/// after each is truncated to int; for example 2.5 and 1.0 give 3. Without a weapon they
	/// default to 1000 and 1.0.
	/// </summary>
	private CCharacterData ReadFullCharacterData(NetIncomingMessage msg) {
		CPlayableCharacter player = null;
		if (m_controller.m_game != null) {
			player = (CPlayableCharacter)m_controller.m_game.GetPlayer();
		}
		CCharacterData characterData = ReadShortCharacterData(msg);
		float experience = msg.ReadFloat();
		int pvpXP = msg.ReadVariableInt32();
		CCharacterDetails details = characterData.CharacterDetails;
		details.SetExperience(experience);
		details.SetPVPExperience(pvpXP);
		readAbilitiesList(characterData, msg);
		readSkillList(msg);
		readStats(characterData, player, msg);
		int level = msg.ReadVariableInt32();
		int coins = msg.ReadVariableInt32();
		characterData.m_level = (uint)level;
		characterData.m_mobRace = 20;
		CInventory inv = characterData.GetInventory();
		// Temporary equipment items from the short data are dropped before the real equipment is
		// read into the same inventory.
		if (inv != null) {
			inv.deleteTempEquipmentItems();
		}

		if (m_controller.m_game != null) {
			m_controller.m_game.m_playersInvent.m_coins = coins;
		}
		readEquipment(msg, inv);
		CItem itemInMainSlot = null;
		CItem offhandItem = null;
		if (inv != null) {
			itemInMainSlot = inv.m_EquipedItems[0];
			offhandItem = inv.m_EquipedItems[(int)EQUIP_POINT.EQUIP_SHIELD];
		}
		CItemTemplate offhandTemplate = null;
		if (offhandItem != null) {
			offhandTemplate = offhandItem.m_itemTemplate;
		}
		if (inv != null) {
			if (itemInMainSlot != null) {
				CItemTemplate itemTemplate = itemInMainSlot.m_itemTemplate;
				if (itemTemplate != null) {
					int speed = itemTemplate.getAttackSpeed();
					int range = (int)itemTemplate.getRange();
					if ((int)itemTemplate.m_subtype == (int)EQUIP_SUBTYPE.EST_DUALWIELD) {
						if (offhandTemplate != null) {
							range += (int)offhandTemplate.getRange();
						}
					}
					details.SetAttackSpeed(speed);
					details.SetAttackRange(range);
					if (player != null) {
						player.SetSubType(itemTemplate.m_subtype);
					}
				} else {
					details.SetAttackSpeed(1000);
					details.SetAttackRange(1.0f);
					if (player != null) {
						player.SetSubType((int)EQUIP_SUBTYPE.EST_NOTHING);
					}
				}
			} else {
				details.SetAttackSpeed(1000);
				details.SetAttackRange(1.0f);
				if (player != null) {
					player.SetSubType((int)EQUIP_SUBTYPE.EST_NOTHING);
				}
			}
		} else {
			details.SetAttackSpeed(1000);
			details.SetAttackRange(1.0f);
			if (player != null) {
				player.SetSubType((int)EQUIP_SUBTYPE.EST_NOTHING);
			}
		}
		if (offhandTemplate != null) {
			if (player != null) {
				player.SetOffHandType((int)offhandTemplate.m_subtype);
			}
		} else {
			if (player != null) {
				player.SetOffHandType(-1);
			}
		}
		
		readInventory(msg, inv);
		m_controller.setGameZone((int)characterData.m_zone_id);
		ReadHudSlotsFromMessage(msg, inv);
		readBaseStats(msg);
		return characterData;
	}

	/// <summary>
	/// Every equipment slot is present in the message, filled or not, and each carries five fields.
	/// A template ID above 0 marks a filled slot; filled slots are added only when an inventory is
	/// given.
	/// </summary>
	private void readEquipment(NetIncomingMessage buffer, CInventory inv) {
		for (int k = 0; k < (int)EQUIP_POINT.EQUIP_NUM_EQUIPMENT_SLOTS /* equipment slots */; ++k) {
			int inventory_id = buffer.ReadVariableInt32();
			int template_id = buffer.ReadVariableInt32();
			int quantity = buffer.ReadVariableInt32();
			byte isBound = buffer.ReadByte();
			int remainingCharges = buffer.ReadVariableInt32();
			if (template_id > 0 && inv != null) {
				CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(template_id);
				if (template == null)
				{
					template = m_controller.m_masterItemsManager.GetDefaultTemplate();
					string errorMessage = " readEquipment equipment failed to find item template ID " + template_id + ", inventory ID = " + inventory_id + ", quantity = " + quantity;
					SendErrorReport(errorMessage);
				}
				bool bound = isBound == 1;
				CItem item = new CItem(template, inventory_id, quantity);
				item.m_bound = bound;
				item.m_remainingCharges = remainingCharges;
				inv.m_EquipedItems[k] = item;
			}
		}
	}

	/// <summary>
	/// Layout: count, then inventory ID, template ID, quantity, bound byte and charges per item.
	/// Unknown templates are replaced by the default template and reported. The inventory UI and
	/// item listeners are refreshed afterwards.
	/// </summary>
	private void readInventory(NetIncomingMessage buffer, CInventory inv) {
		int numitems = buffer.ReadVariableInt32();
		CItemManager temp = m_controller.m_masterItemsManager;
		if (inv != null) {
			inv.m_InventoryItems.Capacity = numitems;
		}
		for (int k = 0; k < numitems; ++k) {
			int inventory_id = buffer.ReadVariableInt32();
			int template_id = buffer.ReadVariableInt32();
			int quantity = buffer.ReadVariableInt32();
			byte isBound = buffer.ReadByte();
			int remainingCharges = buffer.ReadVariableInt32();
			if (inv != null) {
				inv.m_InventoryItems.Capacity = numitems;

				CItemTemplate template = temp.GetItemTemplateForID(template_id);
				if (template == null) {
					template = m_controller.m_masterItemsManager.GetDefaultTemplate();
					string errorMessage = "readInventoryWithMoney failed to find item template ID " + template_id + ", inventory ID = " + inventory_id + ", quantity = " + quantity;
					SendErrorReport(errorMessage);
				}
				bool bound = isBound == 1;
				CItem item = new CItem(template, inventory_id, quantity);
				item.m_bound = bound;
				item.m_remainingCharges = remainingCharges;
				inv.addToInventory(item);
			}
		}
		if (m_controller.m_game != null) {
			if (m_controller.m_game.m_UI_Inventory != null) {
				m_controller.m_game.m_UI_Inventory.layout();
			}
			if (m_controller != null && m_controller.m_game != null) {
				m_controller.m_game.ItemDataChanged();
			}
		}
	}
	
	/// <summary>
	/// Replaces the player's skills with the list in the message. A positive time left rebuilds
	/// when the skill becomes usable: recharge 30 and 10 left give 20 passed, so it was usable
	/// after now - 20. Ready skills get -1. Without a game the four fields per skill are read and
	/// dropped.
	/// </summary>
	private void readSkillList(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		CSkillTemplateManager temp = null;
		List<int> oldSkilltypeIDs = new
		List<int>(); //we need this in case the skill is removed/not available - to reset
		if (m_controller.m_game != null) {
			CPlayableCharacter c = m_controller.m_game.GetPlayer();
			if (c != null) {
				for (int i = 0; i < c.m_Skills.Count; ++i) {
					oldSkilltypeIDs.Add(c.m_Skills[i].GetTemplate().GetSkillID());
				}
				c.clearSkills();
			}
			temp = m_controller.m_game.GetSkillTemplateManager();
			for (int k = 0; k < count; ++k) {
				int uniqueID = buffer.ReadVariableInt32();
				int level = buffer.ReadVariableInt32();
				int compiledLevel = buffer.ReadVariableInt32();
				float timeLeft = buffer.ReadFloat();
				if (temp != null && c != null) {
					CSkillTemplate skilltemp = temp.GetSkillTemplateForID(uniqueID);
					double isUsableAfter = -1;
					if (timeLeft > 0) {
						double originalTimeout = skilltemp.getSkillTemplateLevelComponent(level, false).m_rechargeTime;
						float timePassed = ((float)originalTimeout - timeLeft);
						isUsableAfter = m_controller.SystemcurrentTimeSeconds() - timePassed;
					}
					CSkill skill = new CSkill(skilltemp, level, compiledLevel, isUsableAfter, c.GetAttackSpeed());
					if (timeLeft > 0) {
						skill.m_state = CSkill.SKILL_STATE.SKILL_STATE_CHARGE;
					}
					if (c != null) {
						c.addSkill(skill);
					}
				}
			}
			m_controller.m_game.RefreshSkillPage();
			m_controller.m_game.RefreshSkillHud();
		} else {
			for (int k = 0; k < count; ++k) {
				int uniqueID = buffer.ReadVariableInt32();
				int level = buffer.ReadVariableInt32();
				int compiledLevel = buffer.ReadVariableInt32();
				float timeLeft = buffer.ReadFloat();

			}
		}
		oldSkilltypeIDs.Clear();
	}

	/// <summary>
	/// The first byte picks the format. Value 1 is a full snapshot: sixteen fixed ints, bonus
	/// pairs, range, travel limit, speed, scale, compiled abilities, avoidances, compiled skills
	/// and bank limit. Any other value is a list of changes: a count, then a bonus type whose value
	/// takes a width fixed by that type. Each bonus type the server sends must have a case here, or
	/// the rest of the message is read out of step.
	/// </summary>
	private void readStats(CCharacterData characterData, CCharacter owningCharacter, NetIncomingMessage buffer) {
		bool absValues = (buffer.ReadByte() == 1);
		bool affectedByAttackSpeed = false;
		CCharacterDetails charaDetails = null;
		if (characterData != null) {
			charaDetails = characterData.CharacterDetails;
		}
		if (absValues) {
			int health = buffer.ReadVariableInt32();
			int maxHealth = buffer.ReadVariableInt32();
			int energy = buffer.ReadVariableInt32();
			int maxEnergy = buffer.ReadVariableInt32();
			int attack = buffer.ReadVariableInt32();
			int defense = buffer.ReadVariableInt32();
			int attackSpeed = buffer.ReadVariableInt32();
			int weaponDamage = buffer.ReadVariableInt32();
			int armour = buffer.ReadVariableInt32();
			int vitality = buffer.ReadVariableInt32();
			int strength = buffer.ReadVariableInt32();
			int focus = buffer.ReadVariableInt32();
			int dex = buffer.ReadVariableInt32();
			int encumb = buffer.ReadVariableInt32();
			int skillPoints = buffer.ReadVariableInt32();
			int attributePoints = buffer.ReadVariableInt32();
			if (charaDetails != null) {
				charaDetails.SetHealth(health);
				charaDetails.SetMaxHealth(maxHealth);
				charaDetails.SetEnergy(energy);
				charaDetails.SetMaxEnergy(maxEnergy);
				charaDetails.SetAttack(attack);
				charaDetails.SetDefence(defense);
				charaDetails.SetAttackSpeed(attackSpeed);
				charaDetails.SetWeaponDamage(weaponDamage);
				charaDetails.SetArmourValue(armour);
				charaDetails.SetVitality(vitality);
				charaDetails.SetStrength(strength);
				charaDetails.SetFocus(focus);
				charaDetails.SetDexterity(dex);
				charaDetails.SetEncumbrance(encumb);
				charaDetails.m_skillPoints = skillPoints;
				charaDetails.m_attributePoints = attributePoints;
				// A full snapshot includes attack speed, so skills are always re-timed afterwards
				// when details exist.
				affectedByAttackSpeed = true;
				charaDetails.BonusTypes.Clear();
			}
			int bonusCount = buffer.ReadVariableInt32();
			for (int j = 0; j < bonusCount; ++j) {
				int type = buffer.ReadVariableInt32();
				int value = buffer.ReadVariableInt32();
				if (charaDetails != null) {
					charaDetails.SetBonusType(type, value);
				}
			}
			float attackRange = buffer.ReadFloat();
			int fastTravelCharLimit = buffer.ReadVariableInt32();
			float maxSpeed = buffer.ReadFloat();
			float scale = buffer.ReadFloat();
			ReadCompiledAbilitiesFromMessage(characterData, buffer);
			List<CAvoidanceType> avoidanceList = null;
			if (characterData != null) {
				characterData.ClearAvoidanceList();
				avoidanceList = characterData.m_avoidanceList;
			}
			int avoidanceCount = buffer.ReadVariableInt32();
			for (int i = 0; i < avoidanceCount; ++i) {
				int avoidanceTechType = buffer.ReadVariableInt32();
				int avoidanceValue = buffer.ReadVariableInt32();
				// Zero-value avoidances are not kept, matching the change path, which removes an
				// avoidance when its value is 0.
				if (avoidanceList != null && avoidanceValue != 0) {
					CAvoidanceType aT = new CAvoidanceType(avoidanceTechType, avoidanceValue);
					avoidanceList.Add(aT);
				}
			}
			ReadCompiledSkillsFromMessage(owningCharacter, buffer);
			int soloBankLimit = buffer.ReadVariableInt32();
			if (charaDetails != null) {
				charaDetails.SetAttackRange(attackRange);
				charaDetails.m_fastTravelItemLimit = fastTravelCharLimit;
				charaDetails.SetMaxSpeed(maxSpeed);
				charaDetails.SetSoloBankItemLimit(soloBankLimit);
				if (characterData != null) {
					characterData.GetAppearance().SetScale(scale);
				}
			}
		} else {
			int bonusValue = 0;
			string message = string.Empty;
			int count = buffer.ReadVariableInt32();
			for (int i = 0; i < count; ++i) {
				int bonusType = buffer.ReadVariableInt32();
				switch (bonusType) {
					case (int)BONUS_TYPE.BONUS_TYPE_STRENGTH:
						int newStrength = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetStrength(newStrength);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_DEXTERITY:
						int newDex = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetDexterity(newDex);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_FOCUS:
						int newFocus = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetFocus(newFocus);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_VITALITY:
						int newVitality = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetVitality(newVitality);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_HEALTH_TOTAL:
						int newMaxHealth = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetMaxHealth(newMaxHealth);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ENERGY_TOTAL:
						int newMaxEnergy = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetMaxEnergy(newMaxEnergy);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_OFFENSE:
						int newAttack = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetAttack(newAttack);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_DEFENSE:
						int newDef = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetDefence(newDef);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ARMOR:
						int newArmor = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetArmourValue(newArmor);
						}

						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ENCUMBERANCE:
						int newEncumb = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetEncumbrance(newEncumb);
						}

						break;
					// These bonus types are read only to stay aligned; their values are not
					// applied.
					case (int)BONUS_TYPE.BONUS_TYPE_ATTACKDAMAGE:
						bonusValue = buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_DEFENSEDAMAGE:
						bonusValue = buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_REGEN:
						bonusValue = buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ENERGY_REGEN:
						bonusValue = buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_WEAPON_DAMAGE:
						bonusValue = buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_MOVEMENTSPEED:
						float movementSpeed = buffer.ReadFloat();
						if (charaDetails != null) {
							charaDetails.SetMaxSpeed(movementSpeed);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ATTACKSPEED:
						int attackSpeed = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetAttackSpeed(attackSpeed);
						}
						affectedByAttackSpeed = true;
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_SCALE:
						float newScale = buffer.ReadFloat();
						if (characterData != null) {
							characterData.GetAppearance().SetScale(newScale);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_SPECIALSTAT:
						int specialStatIndex = buffer.ReadVariableInt32();
						int specialStatValue = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetBonusType(specialStatIndex, specialStatValue);
						}
						break;
					// Material bonuses carry two ints, and both are skipped.
					case (int)BONUS_TYPE.BONUS_TYPE_MATERIAL:
						buffer.ReadVariableInt32();
						buffer.ReadVariableInt32();
						break;
					case (int)BONUS_TYPE.BONUS_TYPE__AVOIDANCE:
						int avoidanceType = buffer.ReadVariableInt32();
						int avoidanceValue = buffer.ReadVariableInt32();
						if (characterData != null) {
							if (avoidanceValue != 0) {
								CAvoidanceType aT = characterData.GetAvoidanceType(avoidanceType);
								if (aT != null) {
									aT.SetValue(avoidanceValue);
								} else {
									aT = new CAvoidanceType(avoidanceType, avoidanceValue);
									characterData.AddAvoidanceType(aT);
								}
							} else {
								characterData.RemoveAvoidanceType(avoidanceType);
							}
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE__COMPILED_ABILITIES:
						ReadCompiledAbilitiesFromMessage(characterData, buffer);
						break;
					case (int)BONUS_TYPE.BONUS_TYPE__COMPILED_SKILLS: //compiled skills
						ReadCompiledSkillsFromMessage(owningCharacter, buffer);
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_FAST_TRAVEL_ITEM_LIMIT:
						int newLimit = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetFastTravelLimit(newLimit);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_SKILL_POINTS:
						int newSkillPoints = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.m_skillPoints = newSkillPoints;
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_ATTRIBUTE_POINTS:
						int newAttributePoints = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.m_attributePoints = newAttributePoints;
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_RANGE:
						float newAttackRange = buffer.ReadFloat();
						if (charaDetails != null) {
							charaDetails.SetAttackRange(newAttackRange);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_CURRENT_HEALTH:
						int health = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetHealth(health);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_CURRENT_ENERGY:
						int energy = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetEnergy(energy);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_WEAPON_DAMAGE_BASE:
						int newdamage = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetWeaponDamage(newdamage);
						}
						break;
					case (int)BONUS_TYPE.BONUS_TYPE_SOLO_BANK_LIMIT:
						int soloBankItemLimit = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.SetSoloBankItemLimit(soloBankItemLimit);
						}

						break;
					case (int)BONUS_TYPE.BONUS_TYPE_PVP_XP:
						int pvpXP = buffer.ReadVariableInt32();
						if (charaDetails != null) {
							charaDetails.m_pvpExperience = pvpXP;
						}

						break;
				}
			}
		}
		// Skill recharge depends on attack speed, so any change to it re-times the owner's skills.
		if (affectedByAttackSpeed && owningCharacter != null) {
			owningCharacter.updateSkillsWithNewAttackSpeed();
		}
	}



	/// <summary>
	/// Sets the combined level for each ability. The entry at the same index is tried first, then
	/// the list is searched; an ability not yet in the list is added with base level 0. Without
	/// character data the pairs are read and dropped.
	/// </summary>
	private void ReadCompiledAbilitiesFromMessage(CCharacterData characterData, NetIncomingMessage buffer) {
		List<CAbilityListItem> abilityList = null;
		if (characterData != null) {
			abilityList = characterData.m_abilityList;
		}
		int num = buffer.ReadVariableInt32();
		for (int i = 0; i < num; ++i) {
			int abilityID = buffer.ReadVariableInt32();
			int compiledLevel = buffer.ReadVariableInt32();
			if (abilityList != null) {
				CAbilityListItem ability = null;
				if (abilityList.Count > i) {
					CAbilityListItem possibleAbility = abilityList[i];
					if (possibleAbility.m_ability_id == abilityID) {
				    	ability = possibleAbility;
					}
				}
				for (int j = 0; j < abilityList.Count && ability == null; ++j) {
					CAbilityListItem possibleAbility = abilityList[j];
					if (possibleAbility.m_ability_id == abilityID) {
						ability = possibleAbility;
					}
				}
				if (ability != null) {
					ability.m_combinedLevel = compiledLevel;
				} else {
					CAbilityListItem item = new CAbilityListItem(abilityID, 0);
					characterData.m_abilityList.Add(item);
					item.m_combinedLevel = compiledLevel;
				}
			}
		}
	}
	/// <summary>
	/// All skills are reset first, so skills missing from the message lose their compiled bonus.
	/// Skill IDs the character lacks are skipped.
	/// </summary>
	private void ReadCompiledSkillsFromMessage(CCharacter character, NetIncomingMessage buffer) {
		if (character != null) {
			character.ResetAllSkills();
		}
		int skillCount = buffer.ReadVariableInt32();
		for (int k = 0; k < skillCount; ++k) {
			int skillID = buffer.ReadVariableInt32();
			int compiledLevel = buffer.ReadVariableInt32();
			if (character != null) {
				CSkill skill = character.getSkillForID(skillID);
				if (skill != null) {
					skill.SetCompiledLevel(compiledLevel);
				}
			}
		}
	}

	/// <summary>
	/// Carries only the command and the session ID.
	/// </summary>
	internal void sendZoningFinished() {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.FinishedZoning);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}
	/// <summary>
	/// Replaces the ability list from pairs of ability ID and level.
	/// </summary>
	private void readAbilitiesList(CCharacterData characterData, NetIncomingMessage buffer) {
		if (characterData != null) {
			characterData.ClearAbilityList();
		}
		int num = buffer.ReadVariableInt32();
		for (int i=0; i<num ; ++i) {
			int abilityID = buffer.ReadVariableInt32();
			int level = buffer.ReadVariableInt32();
			if (characterData != null) {
				CAbilityListItem item = new CAbilityListItem(abilityID, level);
				characterData.m_abilityList.Add (item);
			}
		}
	}

	private void ProcessHudUpdate(NetIncomingMessage buffer) {
		CInventory inv = null;
		if (m_controller.m_game != null) {
			inv = m_controller.m_game.m_playersInvent;
		}
		ReadHudSlotsFromMessage(buffer, inv);
	}

	/// <summary>
	/// The leading varint is discarded. Each set has an ID, a slot count, and a type and item ID
	/// per slot. Sets with a negative ID are read but not stored, and known sets are resized to the
	/// sent count. Marking a set unchanged records that it matches the server, so it is not sent
	/// back.
	/// </summary>
	private void ReadHudSlotsFromMessage(NetIncomingMessage buffer, CInventory inv) {
		buffer.ReadVariableInt32();		
		int numSlotSets = buffer.ReadVariableInt32();
		CHUDSlotManager manager = null;
		if (m_controller.m_game != null) {
			manager = m_controller.m_game.GetSlotManager();
		}
		for (int slotSetIndex = 0; slotSetIndex < numSlotSets; ++slotSetIndex) {
			int slotSetID = buffer.ReadVariableInt32();			
			int numSlots = buffer.ReadVariableInt32();
			CSlotSet set = null;
			if (manager != null && slotSetID >= 0) {
				set = manager.GetSetFromID(slotSetID);
				if (set == null) {
					set = manager.AddSetWithIDAndCapacity(slotSetID, numSlots);
				} else {
					set.SetCapacity(numSlots);
				}
			}
			for (int slotIndex = 0; slotIndex < numSlots; ++slotIndex) {
				ICON_TYPE type = (ICON_TYPE)buffer.ReadVariableInt32();
				int itemID = buffer.ReadVariableInt32();
				if (set != null) {
					CHudItem slotItem = new CHudItem(type, slotIndex, itemID);
					set.SetSlot(slotIndex, slotItem);
				}
			}	
			if (set != null) {
				set.SetChanged(false);
			}
		}
		if (manager != null) {
			m_controller.m_game.RefreshSkillPage();
			m_controller.m_game.RefreshSkillHud();
		}
	}

	/// <summary>
	/// Fixed order on the wire: vitality, strength, focus, dexterity.
	/// </summary>
	private void readBaseStats(NetIncomingMessage buffer) {
		int baseVitality = buffer.ReadVariableInt32();
		int baseStrength = buffer.ReadVariableInt32();		
		int baseFocus = buffer.ReadVariableInt32();
		int baseDexterity = buffer.ReadVariableInt32();
		if (m_controller.m_game != null) {
			CPlayableCharacter p = m_controller.m_game.GetPlayer();
			if (p != null) {
				p.SetBaseVitality(baseVitality);
				p.SetBaseStrength(baseStrength);
				p.SetBaseFocus(baseFocus);
				p.SetBaseDexterity(baseDexterity);
			}
		}
	}

	private CCharacterData ReadShortCharacterData(NetIncomingMessage msg) {
		CCharacterData characterData = new CCharacterData();
		characterData = ReadShortCharacterData(msg, characterData);
		return characterData;
	}

	/// <summary>
	/// Layout: unsigned server ID, name, clan name, appearance, one template ID per equipment slot,
	/// zone, level, class, attack range, attack speed, PvP level and PvP rating. The equipment IDs
	/// only set appearance items in the character's inventory.
	/// </summary>
	private CCharacterData ReadShortCharacterData(NetIncomingMessage msg, CCharacterData characterData) {
		characterData.m_ServerCharacter_id = msg.ReadVariableUInt32();
		characterData.SetName(msg.ReadString());
		string clanName = msg.ReadString();
		characterData.SetClanName(clanName);
		CCharacterAppearanceData characterApp = characterData.GetAppearance();
		ReadAppearanceData(msg, characterApp);
		CInventory inv = characterData.GetInventory();
		CItemManager tempSym = m_controller.m_masterItemsManager;
		for (int index = 0; index < (int)EQUIP_POINT.EQUIP_NUM_EQUIPMENT_SLOTS /* equipment slots */; ++index) {
			int itemTemplateID = msg.ReadVariableInt32();
			inv.CreateEquipmentAppItem(tempSym, itemTemplateID, index);
		}
		characterData.m_zone_id = (uint)msg.ReadVariableInt32();
		characterData.m_level = (uint)msg.ReadVariableInt32();
		characterData.m_classType = (CLASS_TYPE)msg.ReadVariableInt32();
		float attackRange = msg.ReadFloat();
		int attackSpeed = msg.ReadVariableInt32();
		characterData.CharacterDetails.SetAttackRange(attackRange);
		characterData.CharacterDetails.SetAttackSpeed(attackSpeed);
		characterData.m_pvpLevel = msg.ReadVariableInt32();
		characterData.m_pvpRating = msg.ReadVariableInt32();
		return characterData;
	}

	/// <summary>
	/// Layout: eight appearance ints, scale, gender byte, headgear byte, fashion byte. The rig ID
	/// follows gender: 2 for female, 0 otherwise.
	/// </summary>
	private void ReadAppearanceData(NetIncomingMessage buffer, CCharacterAppearanceData app) {
		int raceID = buffer.ReadVariableInt32();
		int faceID = buffer.ReadVariableInt32();
		int skinID = buffer.ReadVariableInt32();
		int skinColourID = buffer.ReadVariableInt32();
		int hairStyleTypeID = buffer.ReadVariableInt32();
		int hairColourID = buffer.ReadVariableInt32();
		int faceAccTypeID = buffer.ReadVariableInt32();
		int faceAccColourID = buffer.ReadVariableInt32();
		float scale = buffer.ReadFloat();
		GENDER gender = (GENDER)buffer.ReadByte();
		bool showHeadgear = (buffer.ReadByte() == 1);
		bool showFashion = (buffer.ReadByte() == 1);
		if (app != null) {
			app.SetRaceID((RACE_TYPE)raceID);
			app.SetFaceID(faceID);
			app.SetSkinID(skinID);
			app.SetSkinColourID(skinColourID);
			app.SetHairID(hairStyleTypeID);
			app.SetHairColour(hairColourID);
			app.SetFaceAccessoryID(faceAccTypeID);
			app.SetFaceAccessoryColourID(faceAccColourID);
			app.SetGender(gender);
			if (gender == GENDER.GENDER_FEMALE) {
				app.SetRigID(2);
			} else {
				app.SetRigID(0);
			}
			app.SetScale(scale);
			app.SetShowHeadGear(showHeadgear);
			app.SetShowFashion(showFashion);
		}
	}	

	/// <summary>
	/// Only logs; status text goes to the debug log, not the UI.
	/// </summary>
	internal void updateStatus(string str) {
		CUtilities.logDebug("status update " + str);
	}

	/// <summary>
	/// The array is sized to the account's maximum slots, and only the first actualCharacters
	/// entries are filled. Example: max 4 with 2 characters leaves slots 2 and 3 null. The
	/// own-character list is refilled from the same data, and the loading screen is flagged for
	/// removal at the end in every case.
	/// </summary>
	private void processCharacterListReply(NetIncomingMessage buffer) {
		double st = NetTime.Now;
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			updateStatus(" **************CharacterListReply rejected****************");
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else if (commandStatus == NetworkCommandStatus.Accepted) {
			updateStatus("*********************got CharacterListReply*****************");
			uint maximumPossibleCharacters = buffer.ReadVariableUInt32();
			uint actualCharacters = buffer.ReadVariableUInt32();
			int currentlyLoggedIntoCharacter = buffer.ReadVariableInt32();
			List<CSocialPlayerCharacter> ownCharacterList = null;
			if (m_controller != null) {
				ownCharacterList = m_controller.getOwnCharacterList();
				if (ownCharacterList != null) {
					ownCharacterList.Clear();
				} else {
					ownCharacterList = new List<CSocialPlayerCharacter>();
				}
			} 
			CCharacterData[] chars = new CCharacterData[maximumPossibleCharacters];
			for (int x = 0; x < (int)maximumPossibleCharacters; ++x) {
				chars[x] = null;
			}
			for (int x = 0; x < actualCharacters; ++x) {
				CCharacterData characterData = ReadShortCharacterData(buffer);
				chars[x] = characterData;
				if (ownCharacterList != null && characterData != null) {
					CSocialPlayerCharacter socialChara = new CSocialPlayerCharacter(characterData);
					ownCharacterList.Add(socialChara); //store these incase we try and block another character and kick all other players
				}
			}

			// PCON_ACT_CONTINUE starts the character last logged into without showing the select
			// page. The action becomes LOGIN first so this happens once. If that character is
			// gone, the select page is shown instead.
			if (m_controller.m_characterSelectPage != null && m_PostConnectAction != POST_CONNECT_ACTION.PCON_ACT_CONTINUE) {				
				m_controller.m_characterSelectPage.setCharacterData ((int)maximumPossibleCharacters, chars, currentlyLoggedIntoCharacter);
			} else if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CONTINUE) {
				m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_LOGIN;
				m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
				
				bool foundLastSelectedChara = false;
				CUtilities.logDebug("trying to continue " + currentlyLoggedIntoCharacter);
				CCharacterData charaData = null;
				for (int x = 0; x < (int)maximumPossibleCharacters; ++x) {
					CCharacterData possChara = chars[x];
					if (possChara != null && (int)possChara.m_ServerCharacter_id == currentlyLoggedIntoCharacter) {
						foundLastSelectedChara = true;
						charaData = possChara;
					}
				}
				if (charaData != null) {
					m_controller.setPlayer(charaData.GetName(), charaData.m_ServerCharacter_id);
					m_controller.m_gameStartPending = true;
					CUtilities.logDebug("found selected player and trying to start");
				} else {
					m_controller.ScreenController.StartCharacterSelect();
					if (m_controller.m_characterSelectPage != null) {
						m_controller.m_characterSelectPage.setCharacterData ((int)maximumPossibleCharacters, chars, currentlyLoggedIntoCharacter);
						chars = null;
					}
				}
			}
		}
		m_currentCommandStatus = commandStatus;
		CUtilities.logDebug("Time to show character select " + ((NetTime.Now - st) * 1000.0).ToString("F2") + " ms");
		m_controller.DestroyLoadingScreenRequired = true;
	}

	/// <summary>
	/// The credentials are stored on the controller first, because the Connected status handler
	/// reads them from there. With no connection, the login waits for one; an existing session that
	/// is already logged in is left alone.
	/// </summary>
	public void requestLogin(string username, string password) {
		m_controller.m_username = username;
		m_controller.m_password = password;
		if (m_connection == null) {
			m_awaitingLogin = true;
			connect();
		} else {
			if (m_loggedIn == false) {
				login(username, password);
			}
		}
	}

	/// <summary>
	/// The guest password is the unsalted hash of the guest name plus the device model. It is the
	/// same on every run on one device, but differs on a device of another model.
	/// </summary>
	internal string GuestPassForUsername(string guestname) {
		UIDeviceHardware h = new UIDeviceHardware();
		string unhashedpass = guestname + h.model;
		string hashedpass = straightHashString(unhashedpass);
		return hashedpass;
	}

	public void loginGuest(string guestname) {
		string hashedPass = GuestPassForUsername(guestname);
		loginAdvanced(guestname, hashedPass, CController.Registration_Type.Guest);
	}

	/// <summary>
	/// Built with CreateMessage rather than createMessage, so no session ID is written. It proves
	/// ownership with a hash of the guest name plus the derived guest password.
	/// </summary>
	public void SendClearGuestAccount(string guestname) {
		string hashedPass = GuestPassForUsername(guestname);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		NetOutgoingMessage msg = m_client.CreateMessage();
		msg.WriteVariableUInt32((uint)NetworkCommandType.ClearGuestAccount);
		msg.Write(guestname);
		string doubleHashed = hashString(guestname + hashedPass);
		msg.Write(doubleHashed);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Proceeds only when the given ID matches the stored Facebook user. The password is the salted
	/// hash of the user ID plus the stored username. On a mismatch the connection is dropped and
	/// readiness cleared.
	/// </summary>
	public void loginFacebook(string userID) {
		CFacebookSettings fbsettings = m_controller.getFacebookSettings();
		if (fbsettings.GetUserID() == userID) {
			string preHashValue = userID + fbsettings.GetUsername();
			preHashValue = hashString(preHashValue);
			loginAdvanced(userID, preHashValue, CController.Registration_Type.Facebook);
		} else {
			m_controller.CreateAlert("Failed to login", "Facebook account is not logged in");
			disconnect();
			m_readyToConnect = false;
		}
	}
	/// <summary>
	/// The username is lowercased so the server sees one form of it. The password goes out only as
	/// hash(username + hash(password)). No session ID is written because none exists before login.
	/// The other fixed fields are: a byte 1, a device string, the local patch version, a signature
	/// string and the device ID.
	/// </summary>
	public void login(string username, string password) {
		username = username.ToLowerInvariant();
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		NetOutgoingMessage msg = m_client.CreateMessage();
		msg.WriteVariableUInt32((uint)NetworkCommandType.Login);
		msg.Write(username);
		string hashedPass = NetworkManager.hashString(password);
		string issueHash = NetworkManager.hashString(username + hashedPass);
		msg.Write(issueHash);
		msg.Write((byte)1);
		msg.Write("test,1,test,test");
		msg.WriteVariableInt32(m_controller.m_settings.GetLocalPatchVersion());
		msg.Write("CLIENT_SIGNATURE_PLACEHOLDER");
		msg.Write(m_controller.m_deviceID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	

	/// <summary>
	/// Like login, but the password arrives already derived by the caller, and it is not hashed
	/// again before combining. The device string is the analytics string, and the registration type
	/// is appended at the end.
	/// </summary>
	internal void loginAdvanced(string username, string processedPassword, CController.Registration_Type regType) {
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		NetOutgoingMessage msg = m_client.CreateMessage();
		msg.WriteVariableUInt32((uint)NetworkCommandType.LoginAdvanced);
		msg.Write(username);
		string issueHash = NetworkManager.hashString(username + processedPassword);
		msg.Write(issueHash);
		msg.Write((byte)1);
		msg.Write(getAnalyticsString());
		msg.WriteVariableInt32(m_controller.m_settings.GetLocalPatchVersion());
		msg.Write("CLIENT_SIGNATURE_PLACEHOLDER");
		msg.Write(m_controller.m_deviceID);
		msg.WriteVariableInt32((int)regType);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Joins the device model, platform generation, OS version and platform string with commas,
	/// using the controller's format helper.
	/// </summary>
	string getAnalyticsString() {
		UIDeviceHardware h = new UIDeviceHardware();
		string model = h.platformString;
		int model2 = h.platformGen;
		string sendStr = CUtilities.CreateFormattedString("%@,%d,%@,%@", h.model, model2, h.systemVersion, model);
		return sendStr;
	}

	/// <summary>
	/// Sent only while connected and not logged in. The username is lowercased and the password
	/// hashed once, without the username combination used by login. startWaitingForServerReply
	/// marks the request as pending.
	/// </summary>
	private void sendAccountCreate(string firstname, string lastname, string userName, string password) {
		if (m_connectionstage != NetworkConnectionStatus.CS_Connected) {
			updateStatus("Not Connected");
		} else if (m_loggedIn) {
			updateStatus("Already Logged in");
		} else {
			userName = userName.ToLowerInvariant();
			CUtilities.logDebug("Sending Account Create");
			startWaitingForServerReply();
			string uuid = "test,1,test,test";
			NetOutgoingMessage msg = m_client.CreateMessage();
			msg.WriteVariableUInt32((uint)NetworkCommandType.CreateAccount);
			msg.Write(firstname);
			msg.Write(lastname);
			msg.Write(userName);
			msg.Write(hashString(password));
			msg.Write((byte)1);
			msg.Write(uuid);
			msg.WriteVariableInt32(m_controller.m_settings.GetLocalPatchVersion());
			string detailSig = string.Empty;
			msg.Write(detailSig);
			m_currentCommandStatus = NetworkCommandStatus.Outstanding;
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}
	}

	
	/// <summary>
	/// Appearance fields go out in the same order ReadAppearanceData reads them, followed by gender
	/// and class.
	/// </summary>
	internal void SendCreateCharacter(string name, RACE_TYPE race_id, int face_id, int skin_id, int skin_colour_id, int hair_id, int hair_colour_id, int face_acc_id, int face_acc_col, float scale, GENDER gender, CLASS_TYPE class_type) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CreateCharacter);
		msg.Write(name);
		msg.WriteVariableInt32((int)race_id);
		msg.WriteVariableInt32(face_id);
		msg.WriteVariableInt32(skin_id);
		msg.WriteVariableInt32(skin_colour_id);
		msg.WriteVariableInt32(hair_id);
		msg.WriteVariableInt32(hair_colour_id);
		msg.WriteVariableInt32(face_acc_id);
		msg.WriteVariableInt32(face_acc_col);
		msg.Write(scale);
		msg.Write((byte)gender);
		msg.WriteVariableInt32((int)class_type);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Accepted layout: unsigned server ID and name of the new character, handed to the controller
	/// as the current player. Rejected layout: a reason string.
	/// </summary>
	private void ProcessCreateCharacterReply(NetIncomingMessage buffer) {
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Accepted) {
			updateStatus("Character Created");
			uint server_id = buffer.ReadVariableUInt32();
			string name = buffer.ReadString();
			m_controller.setPlayer(name, server_id);
		} else if (commandStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}
		m_currentCommandStatus = commandStatus;
	}

	/// <summary>
	/// The numbers are the action codes on the wire; AOA_Reply (4) marks a server reply in both
	/// account-options handlers.
	/// </summary>
	private enum AccountOptionsAction {
		AOA_None = 0,
		AOA_LinkEmail = 1,
		AOA_ChangePassword = 2,
		AOA_ResetPassword = 3,
		AOA_Reply = 4
	};

	/// <summary>
	/// Prepares a connection whose post-connect step sends the stored account action instead of
	/// logging in.
	/// </summary>
	internal void PrepareToChangeAccountOptions() {
		m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_CHANGE_ACCOUNT;
		m_connectionAttempts = 0;
		m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
		m_readyToConnect = true;
		m_readyToLogin = true;
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_currentNetworkCommandReplyString = "";
		startWaitingForServerReply();
	}

	/// <summary>
	/// Clears any earlier failure and readiness state, so the next update() starts the connect
	/// sequence from its current stage and then runs the given action.
	/// </summary>
	internal void PrepareConnection(POST_CONNECT_ACTION postConnectAction) {
		m_connectionAttempts = 0;
		m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
		m_readyToConnect = true;
		m_readyToLogin = true;
		m_PostConnectAction = postConnectAction;
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_currentNetworkCommandReplyString = "";
		startWaitingForServerReply();
	}

	CAccountOptionsAction m_accountAction = null;
	/// <summary>
	/// Replaces any action not yet sent; it is cleared again when its reply is handled.
	/// </summary>
	internal void SetAccountAction(CAccountOptionsAction newAccountAction) {
		m_accountAction = null; //just in case it wasn't sent - don't leak
		m_accountAction = newAccountAction;
	}

	/// <summary>
	/// Dispatches by action type. A null action only raises an alert, leaving the connection up
	/// with no request sent.
	/// </summary>
	private void SendAccountOptionChange(CAccountOptionsAction accountAction) {
		if (accountAction == null) {
			m_controller.CreateAlert("Request Failed", "Please try again");
			return;
		}
		
		switch (accountAction.GetActionType()) {
			case CAccountOptionsAction.ACCOUNT_ACTION.AA_LINK_EMAIL:
				CUtilities.logDebug("sendLinkEmail");
				sendLinkEmail(accountAction);
				break;
			case CAccountOptionsAction.ACCOUNT_ACTION.AA_CHANGE_PASSWORD:
				CUtilities.logDebug("sendChangePassword");
				sendChangePassword(accountAction);
				break;
			case CAccountOptionsAction.ACCOUNT_ACTION.AA_RESET_PASSWORD:
				CUtilities.logDebug("sendResetPassword");
				sendResetPassword(accountAction);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Reply to the connected-before-login flow. The UI is reopened with the result, and then the
	/// connection is closed, because that connection existed only for this request.
	/// </summary>
	private void processAccountOptionsReply(NetIncomingMessage buffer) {
		int action = buffer.ReadVariableInt32();
		if (action == (int)AccountOptionsAction.AOA_Reply) {
			bool success = (buffer.ReadByte() == 1);
			string serverReply = buffer.ReadString();
			if (m_accountAction != null) {
				m_controller.OpenAccountOptionsFromAccountAction(m_accountAction, success, serverReply);
			}
			m_accountAction = null;
			disconnect();
			m_readyToConnect = false;
			m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
			m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;

			if (success) {
				m_currentCommandStatus = NetworkCommandStatus.Accepted;
			} else {
				m_currentCommandStatus = NetworkCommandStatus.Rejected;
			}
		}
	}

	/// <summary>
	/// Reply for a logged-in session. The connection is kept, and any non-empty server text is
	/// shown as an alert.
	/// </summary>
	private void processAccountOptionsReplyConnected(NetIncomingMessage buffer) {
		int action = buffer.ReadVariableInt32();
		if (action == (int)AccountOptionsAction.AOA_Reply) {
			bool success = (buffer.ReadByte() == 1);
			string serverReply = buffer.ReadString();
			if (serverReply != null && serverReply.Length > 0) {
				m_controller.CreateAlert(null, serverReply);
			}
			m_accountAction = null;
			m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
			m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;
			m_currentCommandStatus = success ? NetworkCommandStatus.Accepted : NetworkCommandStatus.Rejected;
		}
	}
	/// <summary>
	/// Allowed while connected and either not logged in or still waiting on a reply. The message is
	/// built without a session ID, and the email is encoded with CUtilities.EncodeTo64 before it is
	/// written.
	/// </summary>
	private void sendResetPassword(CAccountOptionsAction accountAction) {
		if (m_connectionstage != NetworkConnectionStatus.CS_Connected) {
			updateStatus("Not Connected");
		} else if (m_loggedIn && m_waitingForServer != SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER) {
			updateStatus("Already Logged in");
		} else {
			string username = accountAction.GetUsername();
			string email = accountAction.GetEmailAddress();
			m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
			updateStatus("sending reset Password");
			int count = username.Length + email.Length;
			NetOutgoingMessage msg = null;
			msg = m_client.CreateMessage();
			msg.WriteVariableUInt32((uint)NetworkCommandType.AccountOptionsChange);
			msg.WriteVariableInt32((int)AccountOptionsAction.AOA_ResetPassword);
			msg.Write(username);
			string hackedemail = CUtilities.EncodeTo64(email);
			msg.Write(hackedemail);
			m_currentCommandStatus = NetworkCommandStatus.Outstanding;
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
			msg = null;
		}
	}
	/// <summary>
	/// Proves the password with the same issue hash login uses, built from the last login username.
	/// The email and display name are both encoded with EncodeTo64.
	/// </summary>
	private void sendLinkEmail(CAccountOptionsAction accountAction) {
		if (m_connectionstage != NetworkConnectionStatus.CS_Connected) {
			updateStatus("Not Connected");
		} else {
			string username = m_controller.GetSettings().GetLastLoginUserName();
			string password = accountAction.GetPassword();
			string newEMail = accountAction.GetEmailAddress();
			string name = accountAction.GetUsername();
			string hashedPassword = hashString(password);
			string issuehash = hashString(username + hashedPassword);
			m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
			updateStatus("sending link email");
			int count = username.Length + newEMail.Length + issuehash.Length;
			NetOutgoingMessage msg = null;
			msg = createMessage(NetworkCommandType.AccountOptionsChangeConnected);
			msg.WriteVariableInt32((int)AccountOptionsAction.AOA_LinkEmail);
			msg.Write(username);
			msg.Write(issuehash);
			string hackedemail = CUtilities.EncodeTo64(newEMail);
			msg.Write(hackedemail);
			string hackedname = CUtilities.EncodeTo64(name);
			msg.Write(hackedname);
			m_currentCommandStatus = NetworkCommandStatus.Outstanding;
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
			msg = null;
		}
	}

	/// <summary>
	/// Sends the old-password proof, the hash of the new password, a byte 1 and the local patch
	/// version.
	/// </summary>
	private void sendChangePassword(CAccountOptionsAction accountAction) {
		if (m_connectionstage != NetworkConnectionStatus.CS_Connected) {
			updateStatus("Not Connected");
		} else {
			string username = m_controller.GetSettings().GetLastLoginUserName();
			string oldPassword = accountAction.GetPassword();
			string newPassword = accountAction.GetNewPassword();
			string hashedPassword = hashString(oldPassword);
			string issuehash = hashString(username + hashedPassword);
			string newPasswordHash = hashString(newPassword);
			m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
			updateStatus("sending change password");
			int count = username.Length + issuehash.Length + newPasswordHash.Length;
			NetOutgoingMessage msg = null;
			msg = createMessage(NetworkCommandType.AccountOptionsChangeConnected);
			msg.WriteVariableInt32 ((int)AccountOptionsAction.AOA_ChangePassword);
			msg.Write (username);
			msg.Write(issuehash);
			msg.Write(newPasswordHash);
			msg.Write ((byte)1);
			msg.WriteVariableInt32(m_controller.GetSettings().GetLocalPatchVersion());
			m_currentCommandStatus = NetworkCommandStatus.Outstanding;
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
			msg = null;
		}
	}

	/// <summary>
	/// Logout is queued before disconnect() closes the connection.
	/// </summary>
	public void logout() {
		CUtilities.logDebug("Logging Out");
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Logout);
		m_loggedIn = false;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		disconnect();
	}
	public void requestCharacterList() {
		CUtilities.logDebug("requesting character list");
		NetOutgoingMessage msg = createMessage(NetworkCommandType.RequestCharacterList);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}


	void OnDestroy() {
		if (m_client != null) {
			CUtilities.logDebug("Disconnecting");
			disconnect();
		}
	}


	/// <summary>
	/// Two lowercase hex digits per byte, in order. Example: bytes 0x0A, 0xFF give "0aff". The
	/// callers here uppercase the result.
	/// </summary>
	public static string baToHex(byte[] ba) {
		StringBuilder hex = new StringBuilder(ba.Length * 2);
		foreach (byte b in ba)
			hex.AppendFormat("{0:x2}", b);
		return hex.ToString();
		
	}
	
	/// <summary>
	/// Adds a fixed prefix string to the input, hashes its UTF-8 bytes with MD5 and returns 32
	/// uppercase hex characters. The server must apply the same prefix for the login proofs to
	/// match.
	/// </summary>
	public static string hashString(string s) {
		MD5 md5 = new MD5CryptoServiceProvider();
		
		s = "HASH_SALT_PLACEHOLDER" + s;
		string hashString = baToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).ToUpper();

		return hashString;
	}

	/// <summary>
	/// Same MD5 and hex steps without the prefix.
	/// </summary>
	public static string straightHashString(string s) {
		MD5 md5 = new MD5CryptoServiceProvider();		
		string hashString = baToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).ToUpper();
		
		return hashString;
	}

	/// <summary>
	/// Besides the character ID and name, it sends two zero ints and a fixed string.
	/// </summary>
	internal void sendStartGame(uint player_id, string playername) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StartGame);
		msg.WriteVariableUInt32(player_id);
		msg.Write(playername);
		msg.WriteVariableInt32(0);
		msg.WriteVariableInt32(0);
		msg.Write("uuid");
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Writes the command varint followed by the 32-bit session ID. Every message built here
	/// therefore includes the session, while the login and account-creation messages, built with
	/// CreateMessage, do not.
	/// </summary>
	internal NetOutgoingMessage createMessage(NetworkCommandType cmdType) {
		NetOutgoingMessage msg = m_client.CreateMessage();
		msg.WriteVariableUInt32((uint)cmdType);
		msg.Write(m_sessionID);
		return msg;
	}

	private void processMobPatrolUpdate(NetIncomingMessage buffer, int cmdlen) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int uid = (int)buffer.ReadVariableUInt32();
			UnityEngine.Vector3 newPosition = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 lastPositionYZ = UnityEngine.Vector3.zero;
			double gametime = buffer.ReadDouble();
			newPosition.x = buffer.ReadFloat();
			newPosition.z = buffer.ReadFloat();
			UnityEngine.Vector2 lastPosition;
			lastPositionYZ.x = buffer.ReadFloat();
			lastPositionYZ.z = buffer.ReadFloat();
			bool running = (buffer.ReadByte() == 1);
			if (m_controller.m_game != null) {
				m_controller.m_game.UpdateMobPatrol(uid, gametime, newPosition, lastPositionYZ, running);
			}
		}
	}

	internal void requestQuestStart(int quest_id) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.QuestStart);		
		msg.WriteVariableInt32(quest_id);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}
	/// <summary>
	/// Mob links are refreshed right after sending, before any reply arrives.
	/// </summary>
	internal void requestQuestStageComplete(int quest_id, int stageno) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.QuestStageComplete);		
		msg.WriteVariableInt32(quest_id);
		msg.WriteVariableInt32(stageno);
		m_currentCommandStatus = NetworkCommandStatus.Outstanding;
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		if (m_controller.m_game != null) {
			m_controller.m_game.updateConnectionsForMobs();
		}
	}

	internal void requestLearnAbility(int ability_id, int coins) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.LearnAbility);		
		msg.WriteVariableInt32(ability_id);
		msg.WriteVariableInt32(coins);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Accepted layout: ability ID, the new coin total, then both quest lists. The coins replace
	/// the inventory total, and a chat line and notification name the ability.
	/// </summary>
	private void processLearnAbilityReply(NetIncomingMessage buffer) {
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else {
			int ability_id = buffer.ReadVariableInt32();
			int coins = buffer.ReadVariableInt32();			
			getAvailableQuests(buffer);
			if (m_controller.m_game != null) {
				m_controller.m_game.m_thePlayer.CharacterData.GetInventory().setCoins(coins);
				string abilityName = m_controller.m_AbilityDescManager.getDescription(ability_id);
				String s = "Learnt ability " + abilityName;
				m_controller.m_game.AddLine(s, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
				string notificationText = "You have learned the " + abilityName + " Ability";
				m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.ABILITY, notificationText);
				m_controller.m_game.updateConnectionsForMobs();
			}		
		}
		m_currentCommandStatus = commandStatus;
	}

	/// <summary>
	/// All other entities' attack targets are cleared first, so the list fully describes who is
	/// fighting whom.
	/// </summary>
	private void ProcessAreaBattleUpdate(NetIncomingMessage buffer) {
		int numEntries = buffer.ReadVariableInt32();
		if (m_controller.m_game != null) {
			m_controller.m_game.nullOthersAttackTargets();
		}
		for (int i = 0; i < numEntries; ++i) {
			bool nextIsMob = (buffer.ReadByte() == 1);
			int idSource = buffer.ReadVariableInt32();
			bool targetIsMob = (buffer.ReadByte() == 1);
			int idTarget = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.SetEntityAttackingEntity(nextIsMob, idSource, targetIsMob, idTarget);
			}
		}
	}

	/// <summary>
	/// Server time first, then the target type and the unsigned target ID.
	/// </summary>
	internal void sendStartAttackingMessage(uint npc_id, CCharacter.CHARACTER_TYPE targetType) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StartAttackingNPC);
		msg.Write(getServerTime());
		msg.WriteVariableInt32((int)targetType);
		msg.WriteVariableUInt32(npc_id);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}
	internal void sendStopAttackingMessage() {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.StopAttackingNPC);
		double serverTime = getServerTime();
		msg.Write(serverTime);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// The inventory type character is sent as one byte. The reply handler treats 0 as the player's
	/// inventory and 2 as the bank.
	/// </summary>
	internal void sendItemSwap(char inventoryType, int inventory_id1, int template_id1, int inventory_id2, int template_id2) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.InventoryItemSwap);
		msg.Write((byte)inventoryType);
		msg.WriteVariableInt32(inventory_id1);
		msg.WriteVariableInt32(template_id1);
		msg.WriteVariableInt32(inventory_id2);
		msg.WriteVariableInt32(template_id2);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);		
	}
	/// <summary>
	/// Layout: inventory type byte, then an inventory block. Types other than 0 and 2, or no game,
	/// read the block into null.
	/// </summary>
	private void processItemSwapReply(NetIncomingMessage buffer) {
		char inventoryType = (char)buffer.ReadByte();
		CInventory inv = null;
		if (m_controller.m_game != null && m_controller.m_game.m_thePlayer != null) {
			if (inventoryType == (char)0) {
				inv = m_controller.m_game.m_playersInvent;
			} else if (inventoryType == (char)2) {
				if (m_controller.m_game.m_UI_Bank != null) {
					inv = m_controller.m_game.m_UI_Bank.BankInventory;
				}
			}
		}
		if (inv != null) {			
			inv.clearInventoryItems();
		}
		readInventory(buffer, inv);
	}

	/// <summary>
	/// Leading byte 1 means wear; unEquipItem sends 0 for remove with the same fields.
	/// </summary>
	internal void equipItem(CItem item, int slot) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.EquipItem);
		msg.Write((byte)1);//wear
		msg.WriteVariableInt32((int)item.m_itemTemplate.GetID());
		msg.WriteVariableInt32((int)item.m_ServerInventoryID);
		msg.WriteVariableInt32((int)item.m_number);
		msg.WriteVariableInt32((int)slot);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}
	internal void unEquipItem(CItem item,int slot) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.EquipItem);
		msg.Write((byte)0);//remove		
		msg.WriteVariableInt32((int)item.m_itemTemplate.GetID());
		msg.WriteVariableInt32((int)item.m_ServerInventoryID);
		msg.WriteVariableInt32((int)item.m_number);
		msg.WriteVariableInt32((int)slot);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}
	internal void sendDeleteItem(CItem item) {
		if (item != null) {
			NetOutgoingMessage msg = createMessage(NetworkCommandType.DeleteItem);
			msg.WriteVariableInt32((int)item.GetTemplateID());
			msg.WriteVariableInt32(item.m_ServerInventoryID);
			msg.WriteVariableInt32((int)item.m_number);
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}

	}
	/// <summary>
	/// The reply carries the full equipment and inventory, so both are cleared before reading.
	/// Layout: status byte, a reason string if rejected, equipment, inventory. Weapon details and
	/// the model are refreshed afterwards.
	/// </summary>
	internal void processDeleteItemReply(NetIncomingMessage buffer) {
		CInventory inv = null;
		if (m_controller.m_game != null) {
			inv = m_controller.m_game.m_playersInvent;
		}		
		if (inv != null) {

			inv.clearInventoryItems();
			inv.clearEquipedItems();
		}
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		}

		readEquipment(buffer, inv);
		readInventory(buffer, inv);

		if (m_controller.m_game != null) {
			m_controller.m_game.GetPlayer().SetDetailsForCurrentWeapon();
			m_controller.m_game.GetPlayer().RefreshModel(CBGLoadingTask.Priority.Low);
			if (m_controller.m_game.m_UI_Inventory != null) {
				m_controller.m_game.m_UI_Inventory.layout();
			}
			m_controller.m_game.ItemDataChanged();
		}
		m_currentCommandStatus = commandStatus;
	}

	internal void requestUseItem(int itemno, int mobServerID, int targetType) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.UseItem);
		msg.WriteVariableInt32(itemno);
		msg.WriteVariableInt32(targetType);
		msg.WriteVariableUInt32((uint)mobServerID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Accepted layout: an inventory with money. The HUD is told an item was used, and skills are
	/// refreshed in both cases.
	/// </summary>
	private void processUseItemReply(NetIncomingMessage buffer) {//called in error case and when a player tries to repair an item.
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			m_currentNetworkCommandReplyString = buffer.ReadString();
			updateStatus(m_currentNetworkCommandReplyString);
		} else {
			if (m_controller.m_game != null) {
				readInventoryWithMoney(buffer, m_controller.m_game.m_playersInvent);
				m_controller.m_game.m_hud.itemUsed();
			} else {
				readInventoryWithMoney(buffer, null);
			}
		}
		m_currentCommandStatus = commandStatus;
		if (m_controller.m_game != null) {
			m_controller.m_game.RefreshSkillPage();
			m_controller.m_game.RefreshSkillHud();
		}
	}

	/// <summary>
	/// Same clear-and-reread as processDeleteItemReply, but the reason string is only logged. Slot
	/// 0 is read as the main hand and slot 5 as the off-hand to set the player's weapon subtypes,
	/// before the inventory block is read.
	/// </summary>
	private void processEquipItemReply(NetIncomingMessage buffer) {
		CInventory inv = null;
		if (m_controller.m_game != null) {
			inv = m_controller.m_game.m_playersInvent;
		}
		if (inv != null) {
			inv.clearInventoryItems();
			inv.clearEquipedItems();
		}
		NetworkCommandStatus commandStatus = (NetworkCommandStatus)buffer.ReadByte();
		if (commandStatus == NetworkCommandStatus.Rejected) {
			string failedReason = buffer.ReadString();
			CUtilities.logDebug(failedReason);
		}
		readEquipment(buffer, inv);
		CCharacterDetails charaDetails = null;
		CPlayableCharacter p = null;
		if (m_controller.m_game != null) {
			p = m_controller.m_game.GetPlayer();
			if (p != null) {
				charaDetails = p.CharacterData.CharacterDetails;
			}
		}
		CUtilities.logDebug("equip item network");	
		if (inv != null && p != null && charaDetails != null) {
			CItem itemInMainSlot = inv.m_EquipedItems[0];
			CItemTemplate mainSlotTemplate = null;
			CItem item2 = inv.m_EquipedItems[5];
			CItemTemplate offhandTemplate = null;
			if (item2 != null) {
				offhandTemplate = item2.m_itemTemplate;
			}
			if (itemInMainSlot != null) {
				mainSlotTemplate = itemInMainSlot.m_itemTemplate;
				if (mainSlotTemplate != null) {
					int speed = mainSlotTemplate.getAttackSpeed();
					int range = (int)mainSlotTemplate.getRange();
					if ((int)mainSlotTemplate.m_subtype == (int)EQUIP_SUBTYPE.EST_DUALWIELD) {
						if (offhandTemplate != null) {
							range += ~(int)offhandTemplate.getRange();
						}
					}					
					if (p != null) {
						p.SetSubType(mainSlotTemplate.m_subtype);
					}
				} else {					
					if (p != null) {
						p.SetSubType((int)EQUIP_SUBTYPE.EST_NOTHING);
					}
				}
			} else {		
				if (p != null) {
					p.SetSubType((int)EQUIP_SUBTYPE.EST_NOTHING);
				}
			}
			if (offhandTemplate != null) {
				if (p != null) {
					p.SetOffHandType((int)offhandTemplate.m_subtype);
				}
			} else {
				if (p != null) {
					p.SetOffHandType(-1);
				}
			}
		}
		readInventory(buffer, inv);
		m_currentCommandStatus = commandStatus;
		if (m_controller.m_game != null) {
			if (p != null) {
				p.RefreshModel(CBGLoadingTask.Priority.Low);
			}
			if (m_controller.m_game.m_UI_Inventory != null) {
				m_controller.m_game.m_UI_Inventory.layout();
				m_controller.m_game.m_UI_Inventory.refreshModel();
				m_controller.m_game.m_UI_Inventory.m_pcModel.loadParticleAttachments();
			}
			m_controller.m_game.ItemDataChanged();
		}		
	}

	/// <summary>
	/// The first byte says whether this is a transfer. Only transfers carry a direction byte (1
	/// means into the bank) and the item fields; a non-transfer message is the single 0 byte.
	/// </summary>
	internal void sendBankMessage(bool bankTransfer, bool transferToBank, int inventory_id, int template_id, int quantity) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.BankingMessage);
		if (bankTransfer) {
			msg.Write ((byte)1);
		} else {
			msg.Write((byte)0);
		}
		if (bankTransfer) {
			if (transferToBank) {
				msg.Write ((byte)1);
			} else {
				msg.Write ((byte)0);
			}
			msg.WriteVariableInt32 (inventory_id);
			msg.WriteVariableInt32 (template_id);
			msg.WriteVariableInt32 (quantity);
		}
		m_client.SendMessage (msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Layout: a byte saying whether the player's inventory follows, that optional block, then the
	/// bank inventory block, which is always present. Both targets are cleared before their block
	/// is read.
	/// </summary>
	private void processBankMessageReply(NetIncomingMessage buffer) {
		bool changedPlayerInventory = (buffer.ReadByte() == 1);
		
		if (changedPlayerInventory) {
			CInventory inv = null;
			if (m_controller != null && m_controller.m_game != null) {
				inv = m_controller.m_game.m_playersInvent;
			}
			if (inv != null) {
				inv.clearInventoryItems();
			}
			readInventory(buffer, inv);
		}	
		CInventory bankInventory = null;
		BankPage bankPage = null;
		if (m_controller != null && m_controller.m_game != null && m_controller.m_game.m_UI_Bank != null) {
			bankPage = m_controller.m_game.m_UI_Bank;
			bankInventory = bankPage.BankInventory;
			if (bankInventory != null) {
				bankInventory.clearInventoryItems();
			}
		}
		readInventory(buffer, bankInventory);
		if (bankPage != null) {
			bankPage.layout();
		}
		if (m_controller != null && m_controller.m_game != null) {
			m_controller.m_game.ItemDataChanged();
		}
	}

	internal void sendSupportRequest(string subject, string body) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SupportRequest);
		msg.Write(subject);
		msg.Write(body);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Layout: title, body, and a return-to-game byte. The game screen is restored only when the
	/// support page exists and the byte is non-zero.
	/// </summary>
	private void processSupportRequestReply(NetIncomingMessage buffer) {
		string title = buffer.ReadString();
		string body = buffer.ReadString();
		char returnToGame = (char)buffer.ReadByte();
		bool should_return_to_game = (returnToGame != '\0');
		if (m_controller != null) {
			m_controller.CreateAlert(title, body);
			if (m_controller.m_game != null && m_controller.m_game.m_UI_IG_SupportRequest != null && should_return_to_game) {
				m_controller.m_game.setNextScreen(CGame.GameScreen.Game);
			}
		}
	}

	/// <summary>
	/// Reads the player's appearance, then PvP rating and level. A change in either is announced
	/// with the title for the new value before it is stored. The inventory preview and player model
	/// are refreshed afterwards.
	/// </summary>
	private void processBasicAppearanceUpdate(NetIncomingMessage buffer) {
		if (m_controller.m_game != null && m_controller.m_game.m_thePlayer != null) {
			CPlayableCharacter p = m_controller.m_game.m_thePlayer;
			CCharacterData chara = m_controller.m_game.m_thePlayer.CharacterData;
			CCharacterAppearanceData app = chara.GetAppearance();
			ReadAppearanceData(buffer, app);
			int newPvpRating = buffer.ReadVariableInt32();
			int newPvpLevel = buffer.ReadVariableInt32();
			CLASS_TYPE class_type = p.GetClass();
			if (chara.m_pvpRating != newPvpRating) {
				if (chara.m_pvpRating < newPvpRating) {
					string msg = "PVP rating increases to " + m_controller.m_PVPTitlesManager.getRatingTitle(newPvpRating);
					m_controller.m_game.AddLine(msg, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.PVPRATING, msg);
				} else {
					string msg = "PVP rating decreases to " + m_controller.m_PVPTitlesManager.getRatingTitle(newPvpRating);
					m_controller.m_game.AddLine(msg, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
					m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.PVPRATING, msg);
				}	
				chara.m_pvpRating = newPvpRating;
			}
			if (chara.m_pvpLevel != newPvpLevel) {
				CLASS_TYPE c_type = p.GetClass();
				string msg = "PVP ranking increased to " + m_controller.m_PVPTitlesManager.getRankingTitle(newPvpLevel, c_type, p.GetGender());
				m_controller.m_game.AddLine(msg, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
				m_controller.m_game.m_hud.addNotification(CUI_Hud.NOTIFICATION_TYPE.PVPRANK, msg);
				chara.m_pvpLevel = newPvpLevel;
			}
			if (m_controller.m_game.m_UI_Inventory != null) {
				m_controller.m_game.m_UI_Inventory.layout();
				m_controller.m_game.m_UI_Inventory.refreshModel();
				m_controller.m_game.m_UI_Inventory.m_pcModel.loadParticleAttachments();
			}
			p.RefreshModel(CBGLoadingTask.Priority.Low);
		}
	}

	
	/// <summary>
	/// Sends the zone point ID with the player's current position.
	/// </summary>
	internal void SendZoningRequest(int zonePointID) { 
		NetOutgoingMessage msg = createMessage(NetworkCommandType.CharacterZoningRequest);
		msg.WriteVariableInt32(zonePointID);
		UnityEngine.Vector3 playerPosition = m_controller.m_game.m_thePlayer.GetPos();
		msg.Write(playerPosition.x);
		msg.Write(playerPosition.y);
		msg.Write(playerPosition.z);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendTeleportRequest(int teleportPointID, int teleportZoneID) {
		CUtilities.logDebug("sending teleport request");
		NetOutgoingMessage msg = createMessage(NetworkCommandType.TeleportRequest);
		msg.WriteVariableUInt32((uint)teleportPointID);
		msg.WriteVariableUInt32((uint)teleportZoneID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);

	}
	/// <summary>
	/// The new point is recorded on both the game and the player.
	/// </summary>
	private void processPlayerSpawnPointDiscovered(NetIncomingMessage buffer) {
		int newTeleportPointID = buffer.ReadVariableInt32();
		if (m_controller != null && m_controller.m_game != null && m_controller.m_game.GetPlayer() != null) {
			m_controller.m_game.TeleportLocationDiscovered(newTeleportPointID);
			m_controller.m_game.GetPlayer().AddTeleportationPointID(newTeleportPointID);
			CUtilities.logDebug("Teleport location " + newTeleportPointID);			
		}
	}

	/// <summary>
	/// Layout: ability ID, level, then a full abilities list. A level above 0 is announced in chat.
	/// </summary>
	private void processAbilityUpdate(NetIncomingMessage buffer) {
		int abilityID = buffer.ReadVariableInt32();
		int level = buffer.ReadVariableInt32();
		string name = m_controller.m_AbilityDescManager.getDescription(abilityID);
		if (level > 0) {
			string notificationText = name + " Ability increased to " + level;
			if (m_controller.m_game != null) {
				m_controller.m_game.AddLine(notificationText, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0);
			}
		}
		if (m_controller.m_game != null && m_controller.m_game.m_thePlayer != null) {
			readAbilitiesList(m_controller.m_game.m_thePlayer.CharacterData, buffer);
		} else {
			readAbilitiesList(null, buffer);
		}
	}

	/// <summary>
	/// Writes set ID and slot count, then type and server ID per slot; an empty slot is written as
	/// type 0 and ID -1. The set is marked unchanged once sent.
	/// </summary>
	internal void sendHudSlots(CSlotSet currentSet) {		
		int numSlots = currentSet.GetNumSlotsInSet();
		int length = numSlots * 4 + 8;
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SkillBarUpdate);
		msg.WriteVariableInt32(currentSet.GetSetID());
		msg.WriteVariableInt32(numSlots);
		for (int i = 0; i < numSlots; ++i) {
			CHudItem slot = currentSet.GetSlot(i);
			if (slot != null) {
				msg.WriteVariableInt32((int)slot.m_itemType);
				msg.WriteVariableInt32(slot.m_serverID);
			} else {
				msg.WriteVariableInt32(0);
				msg.WriteVariableInt32(-1);
			}
		}
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		currentSet.SetChanged(false);
	}

	/// <summary>
	/// Runs on a worker thread started by connect(). The query carries the identity for the stored
	/// login type, falling back to the guest pass, plus the app version. An "ok" response is read
	/// as lines: status, "patchVersion,latestClientVersion", stats address, patch count, server
	/// count, then "id,name,address,port,c,l,b[,population]" per server. A newer client version
	/// stops the sequence with an update message.
	/// </summary>
	private void connectToPatch() {
		string urlStr = string.Empty;
		string polishedUname = string.Empty;
		int at = m_controller.m_settings.GetLastLoginType();
		switch (at) {
			case (int)CController.Registration_Type.Normal:
				polishedUname = m_controller.m_settings.GetLastLoginUserName();
				break;
			case (int)CController.Registration_Type.Guest:
				polishedUname = m_controller.m_settings.GetGuestPass();
				break;
			case (int)CController.Registration_Type.Facebook:
				polishedUname = m_controller.m_settings.GetLastLastOtherLogin();
				break;
		}
		if (polishedUname.Length == 0) {
			polishedUname = m_controller.m_settings.GetGuestPass();
		}
		if (polishedUname.Length > 0) {
			urlStr = CUtilities.PATCH_SERVER_ADDR + "?uname=" + polishedUname + "&regt=" + at + "&cver=" + CUtilities.INTERNAL_APP_VERSION;
		} else {
			urlStr = CUtilities.PATCH_SERVER_ADDR + "?cver=" + CUtilities.INTERNAL_APP_VERSION;
		}
		HttpWebRequest request  = (HttpWebRequest)WebRequest.Create(urlStr);		
		// Both the response wait and the stream reads give up after 5000 ms, bounding how long
		// this thread blocks.
		request.Timeout = 5000;//5 seconds
		request.ReadWriteTimeout = 5000;//5 seconds
		CUtilities.logDebug("connecting to patch server at " + CUtilities.PATCH_SERVER_ADDR);
		HttpWebResponse response = null;
		try {
			response = (HttpWebResponse)request.GetResponse();
			CUtilities.logDebug("response Code " + response.StatusCode);
			if (response.StatusCode == HttpStatusCode.OK) {
				Stream stream = response.GetResponseStream();
				StreamReader reader = new StreamReader(stream);
				string webString = reader.ReadToEnd();
				string[] lines = webString.Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				string status = lines[0];
				CUtilities.logDebug("status str '" + status + "'");
				if (status.Equals("ok")) {
					string[] words = lines[1].Split(new Char[] { ',' });
					m_serverPatchVersion = int.Parse(words[0]);
					CUtilities.logDebug("patch version " + m_serverPatchVersion);
					int latestClientVersion = int.Parse(words[1]);
					// The world list is loaded only when the server's latest client version is not
					// newer than this build's version.
					if (latestClientVersion <= CUtilities.INTERNAL_APP_VERSION) {
						string statsUrl = lines[2];
						m_controller.m_statsWebsite = statsUrl;
						m_worldList.Clear();
						int patches = int.Parse(lines[3]);
						int serverCount = int.Parse(lines[4]);

						for (int i = 0; i < serverCount; ++i) {
							String[] lineData = lines[5 + i].Split(new Char[] { ',' });
							int s = int.Parse(lineData[0]);
							string n = lineData[1];
							string a = lineData[2];
							int p = int.Parse(lineData[3]);
							bool c = (lineData[4] == "1");
							bool l = (lineData[5] == "1");
							bool b = (lineData[6] == "1");
							int popul = 0;
							// Population is an optional eighth field and defaults to 0.
							if (lineData.Length > 7) {
								popul = int.Parse(lineData[7]);
							}
							CWorldData world = new CWorldData(s, n, a, p, c, l, popul, patches);
							m_worldList.Add(world);
						}
						SetConnectionState(NetworkConnectionStatus.CS_FinishedConnectingToPatch);
					} else {
						m_currentNetworkCommandReplyString = "An update to the game is available.\n Press Update to get the new version.";
						m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_CLIENT_VERSION_INVALID;
						m_timeWaitingForServerStart = 0;
						m_readyToConnect = false;
						m_readyToLogin = false;
						SetConnectionState(NetworkConnectionStatus.CS_NotStarted);

					}
				} else {
					// A reply that is not "ok" counts as a failed attempt. After more than five
					// failures the wait timer is zeroed. The stage goes back to CS_NotStarted so
					// connect() retries while attempts stay below 7.
					m_currentNetworkCommandReplyString = "Patch Server Not Found";
					++m_connectionAttempts;
					if (m_connectionAttempts > 5) {
						m_timeWaitingForServerStart = 0;
					}
					SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
					m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_FAILED_TO_FIND_PATCH_SERVER;
				}
			} else {
				m_currentNetworkCommandReplyString = "Patch Server Not Found";
				CUtilities.logDebug("network error ");
				++m_connectionAttempts;
				if (m_connectionAttempts > 5) {
					m_timeWaitingForServerStart = 0;
				}
				SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
				m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_FAILED_TO_FIND_PATCH_SERVER;
			}
		} catch (System.Net.WebException e) {
			CUtilities.logDebug("webException " + e.Message);
			m_currentNetworkCommandReplyString = "Patch Server Not Found";
			CUtilities.logDebug("network error ");
			++m_connectionAttempts;
			if (m_connectionAttempts > 5) {
				m_timeWaitingForServerStart = 0;
			}
			SetConnectionState(NetworkConnectionStatus.CS_NotStarted);
			m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_FAILED_TO_FIND_PATCH_SERVER;
		}
	}

	/// <summary>
	/// Closes the connection if any, sets the stage to CS_NotStarted, and clears readiness, so
	/// update() makes no new connect until PrepareConnection is called.
	/// </summary>
	internal void disconnect() {
		CUtilities.logDebug ("Disconnecting");
		if (m_connection != null) {
			m_connection.Disconnect("");
			m_connection = null;
		}
		SetConnectionState(NetworkConnectionStatus.CS_NotStarted);		
		m_connectionAttempts = 0;
		ResetConnectingVals();
	}

	/// <summary>
	/// Stops any pending connect or login and forgets the post-connect action.
	/// </summary>
	internal void ResetConnectingVals() {
		m_connectionAttempts = 0;
		m_readyToConnect = false;
		m_readyToLogin = false;
		m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;
	}

	/// <summary>
	/// Sends only while in game: a headgear byte then a fashion byte, 1 for shown.
	/// </summary>
	internal void SendUpdateCharacterOptions(bool showHeadgear, bool showFashion) {
		if (m_controller.m_game != null) {
			NetOutgoingMessage msg = createMessage(NetworkCommandType.UpdateCharacterOptions);
			if (showHeadgear) {
				msg.Write((byte)1);
			} else {
				msg.Write((byte)0);
			}
			if (showFashion) {
				msg.Write((byte)1);
			} else {
				msg.Write((byte)0);
			}		
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}
	}

	/// <summary>
	/// Layout: unsigned player ID, then appearance data read by CBasicPC. A known player updates
	/// its basic record, and its full model is refreshed when the model changed. Otherwise the
	/// static reader consumes the same fields.
	/// </summary>
	private void processAppearanceUpdate(NetIncomingMessage buffer) {
		CBasicPC bpc = null;
		CCharacter fullChara = null;
		uint objId = buffer.ReadVariableUInt32();
		bool needToReadApp = false;
		if (m_controller.m_game != null) {
			bpc = m_controller.m_game.getBasicPC((int)objId);
			if (bpc != null) {
				fullChara = m_controller.m_game.GetCharacterForID((int)objId);
				bool modelChanged = bpc.updateAppearance(m_controller.m_masterItemsManager, buffer, fullChara);
				needToReadApp = true;
				if (modelChanged && fullChara != null) {
					fullChara.RefreshModel(CBGLoadingTask.Priority.Low);
					fullChara.UpdateScale();
				}
			}
		}
		if (!needToReadApp) {
			CBasicPC.updateAppearance(buffer); //just to flush the buffer
		}
	}
	/// <summary>
	/// Byte 1 means use the item; the item ID is sent in both cases.
	/// </summary>
	internal void SendResurrectionMessage(bool useItem, int itemId) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.RessurectionRequest);
		if (useItem) {
			msg.Write((byte)1);
		} else {
			msg.Write((byte)0);
		}
		msg.WriteVariableInt32(itemId);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);		
	}

	/// <summary>
	/// Layout: count, then unsigned entity ID, x, y, z and a living value per entity.
	/// </summary>
	private void processPlayerRespawn(NetIncomingMessage buffer) {
		int count = (int)buffer.ReadVariableUInt32();
		UnityEngine.Vector3 pos;
		int entityID = -1;
		int living = -1;
		for (int i = 0; i < count; ++i) {
			entityID = (int)buffer.ReadVariableUInt32();
			pos.x = buffer.ReadFloat();
			pos.y= buffer.ReadFloat();
			pos.z = buffer.ReadFloat();
			living = buffer.ReadVariableInt32();
			if (m_controller.m_game != null) {
				m_controller.m_game.RespawnPlayer(entityID, pos, living);
			}
		}
	}

	/// <summary>
	/// Layout: the player's status effect list, then a stats block in the readStats format. Both
	/// are read with null targets when no player exists.
	/// </summary>
	private void ProcessCharacterStatusChanged(NetIncomingMessage buffer) {
		
		CCharacter chara = null;
		if (m_controller.m_game ) {
			chara = (CCharacter)m_controller.m_game.GetPlayer();
		}
		if (chara != null) {
			readStatusEffectsFromMessage(buffer, chara, null, null);
			readStats(chara.CharacterData, chara, buffer);
			chara.UpdateScale();
		} else {			
			readStatusEffectsFromMessage(buffer, null, null, null);
			readStats(null, null, buffer);
		}
	}

	/// <summary>
	/// Replaces the target's effects. Every given target is cleared, then each entry's ID, level,
	/// timeout delta and two amounts are read. The delta is added to the current time: now 100.0
	/// and delta 15 give a timeout of 115.0. Entries with no info, icon or level data are read and
	/// skipped.
	/// </summary>
	private void readStatusEffectsFromMessage(NetIncomingMessage buffer, CCharacter affectedCharacter, CBasicPC basicPC, CBasicNPC basicNPC) {
		double timeStamp = m_controller.SystemcurrentTimeSeconds();
		int count = buffer.ReadVariableInt32();
		CStatusEffectManager statusManager = null;
		CSkillTemplateManager skillTempManager = null;
		if (m_controller.m_game != null) {
			statusManager = m_controller.m_game.GetStatusManager();
			skillTempManager = m_controller.m_game.GetSkillTemplateManager();
		}
		if (affectedCharacter != null) {
			affectedCharacter.ClearStatusEffects();
		}
		if (basicPC != null) {
			basicPC.ClearStatusEffects();
		}
		if (basicNPC != null) {
			basicNPC.ClearStatusEffects();
		}
		for (int i = 0; i < count; ++i) {
			int statusEffectID = buffer.ReadVariableInt32();
			int level = buffer.ReadVariableInt32();
			int timeoutDelta = buffer.ReadVariableInt32();
			float amountLeft1, amountLeft2;
			amountLeft1 = buffer.ReadFloat();
			amountLeft2 = buffer.ReadFloat();
			if (statusManager != null && skillTempManager != null) {
				CStatusEffectInfo infoHolder = statusManager.GetStatusEffectInfoForID(statusEffectID);
				if (infoHolder != null) {
					int iconID = infoHolder.m_iconID;
					string filename = skillTempManager.getSkillIconFilenameForIconID(iconID);
					if (filename != null) {
						statusManager.AddStatusEffectIcon(statusEffectID, filename);
						CStatusEffectLevel lev = statusManager.GetStatusEffectLevel(statusEffectID, level);
						if (lev != null) {
							double resultingTimeout = timeStamp + timeoutDelta;
							if (affectedCharacter != null) {
								affectedCharacter.AddStatusEffect(infoHolder, lev, resultingTimeout, amountLeft1, amountLeft2);
							}
							if (basicPC != null) {
								basicPC.AddStatusEffect(infoHolder, lev, resultingTimeout, amountLeft1, amountLeft2);
								CUtilities.logDebug("status effect for " + basicPC.m_name + " added, new status effect id = " + statusEffectID);
							}
							if (basicNPC != null) {
								basicNPC.AddStatusEffect(infoHolder, lev, resultingTimeout, amountLeft1, amountLeft2);
								CUtilities.logDebug("status effect for mob " + basicNPC.m_serverID + " added, new status effect id = " + statusEffectID);
							}
						}						
					}
				}
			}
		}
		if (affectedCharacter != null) {
			affectedCharacter.updateStatusEffects();
		}
	}

	/// <summary>
	/// Two lists of entities, each an is-mob byte plus an unsigned ID followed by a status effect
	/// list. The second list also hides basic players it names.
	/// </summary>
	private void ProcessOthersStatusEffectUpdate(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			bool isMob = (buffer.ReadByte() == 1);
			int id = (int)buffer.ReadVariableUInt32();
			CBasicPC basicPC = null;
			CBasicNPC basicNPC = null;
			CCharacter chara = null;
			if (m_controller.m_game != null) {
				if (isMob) {
					basicNPC = m_controller.m_game.GetBasicNPC(id);
				} else {
					basicPC = m_controller.m_game.getBasicPC(id);
				}
				chara = m_controller.m_game.GetCharacterForID(id, isMob);
			}
			readStatusEffectsFromMessage(buffer, chara, basicPC, basicNPC);
		}
		int otherCount = buffer.ReadVariableInt32();
		for (int i = 0; i < otherCount; ++i) {
			bool isMob = (buffer.ReadByte() == 1);
			int id = (int)buffer.ReadVariableUInt32();
			CBasicPC basicPC = null;
			CBasicNPC basicNPC = null;
			CCharacter chara = null;
			if (m_controller.m_game != null) {
				if (isMob) {
					basicNPC = m_controller.m_game.GetBasicNPC(id);
				} else {
					basicPC = m_controller.m_game.getBasicPC(id);
					if (basicPC != null) {
						basicPC.m_visible = false;
					}
				}
				chara = m_controller.m_game.GetCharacterForID(id, isMob);
			}
			readStatusEffectsFromMessage(buffer, chara, basicPC, basicNPC);
		}
	}
	
	/// <summary>
	/// Sent only while connected and logged in. Only the channel and text are written; the name
	/// argument is not sent.
	/// </summary>
	public void sendChatMessage(string message, HW_CHAT_BOX_CHANNEL channel, string name) {
		if (m_connectionstage != NetworkConnectionStatus.CS_Connected) {
			updateStatus("Not Connected");
		} else if (m_loggedIn == false) {
			updateStatus("Not Logged in");
		} else {
			int count = message.Length;
			NetOutgoingMessage msg = createMessage(NetworkCommandType.GeneralChat);
			msg.WriteVariableInt32((int)channel);
			msg.Write(message);
			m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}
	}

	/// <summary>
	/// A null username is sent as an empty string so the field is always present.
	/// </summary>
	internal void SendSentPostViaSocialNetwork(string username, SOCIAL_NETWORKING_TYPE sOCIAL_NETWORKING_TYPE, SOCIAL_NETWORKING_POST_TYPE sOCIAL_NETWORKING_POST_TYPE, int postValue, int numFriends) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.PostedOnSocialNetwork);
		msg.WriteVariableInt32((int)sOCIAL_NETWORKING_TYPE);
		if (username == null) {
			msg.Write(string.Empty);
		} else {
			msg.Write(username);
		}
		msg.WriteVariableInt32((int)sOCIAL_NETWORKING_POST_TYPE);
		msg.WriteVariableInt32(postValue);
		msg.WriteVariableInt32(numFriends);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendLikedOnSocialNetwork(string userID, SOCIAL_NETWORKING_TYPE sOCIAL_NETWORKING_TYPE) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.LikedOnSocialNetwork);
		msg.WriteVariableInt32((int)sOCIAL_NETWORKING_TYPE);
		msg.Write (userID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private enum PopupMessageType {
		PMT_OpenPopup = 1,
		PMT_OptionSelected = 2,
		PMT_ClosePopup = 3
	};

	/// <summary>
	/// Only open and close are handled; other popup message types are ignored and their payloads
	/// left unread.
	/// </summary>
	private void ProcessInGamePopup(NetIncomingMessage buffer) {
		PopupMessageType messageType = (PopupMessageType)buffer.ReadVariableInt32();
		switch (messageType) {
			case PopupMessageType.PMT_OpenPopup:
				ReadOpenPopup(buffer);
				break;
			case PopupMessageType.PMT_ClosePopup:
				ReadClosePopup(buffer);
				break;
		}
	}

	/// <summary>
	/// Layout: popup ID, placement byte, popup type. A selection popup adds text, a count and
	/// option strings; a card popup adds text. Both placements add the popup to the container the
	/// same way. Clicks on the HUD are disabled while any popup is open.
	/// </summary>
	private void ReadOpenPopup(NetIncomingMessage buffer) {
		int popupID = buffer.ReadVariableInt32();
		byte placement = buffer.ReadByte();
		int popupType = buffer.ReadVariableInt32();
		CXML_Popup popup = null;
		switch (popupType) {
			case (int)CXML_Popup.Type.Selection:
				string selectionText = buffer.ReadString();
				int options = buffer.ReadVariableInt32();
				List<string> optionsList = new List<string>(options);
				for (int i = 0; i < options; ++i) {
					string option = buffer.ReadString();
					optionsList.Add(option);
				}
				popup = new CXML_Popup(m_controller, popupID, selectionText, optionsList);
				break;
			case (int)CXML_Popup.Type.Card:
				string cardText = buffer.ReadString();
				popup = new CXML_Popup(m_controller, popupID, cardText);
				break;
		}
		if (popup != null) {
			CXML_PopupContainer container = m_controller.GetXMLPopupContainer();
			popup.SetContainer(container);
			if (placement == 0) {
				container.AddPopup(popup);
			} else {
				container.AddPopup(popup);
			}
			if (container.popupCount() > 0 && m_controller.m_game != null && m_controller.m_game.m_hud != null) {
				m_controller.m_game.m_hud.enableClickableLayer(false);
			}
		}
	}

	/// <summary>
	/// HUD clicks are enabled again once the last popup closes.
	/// </summary>
	private void ReadClosePopup(NetIncomingMessage buffer) {
		int popupID = buffer.ReadVariableInt32();
		CXML_PopupContainer container = m_controller.GetXMLPopupContainer();
		if (container != null) {
			container.ClosePopup(popupID);
			if (container.popupCount() == 0 && m_controller.m_game != null && m_controller.m_game.m_hud != null) {
				m_controller.m_game.m_hud.enableClickableLayer(true);
			}
		}
	}

	/// <summary>
	/// Reports the chosen option for a popup, using the same message type as the popup command.
	/// </summary>
	internal void SendOptionSelected(int popupID, int optionID) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.InGamePopup);
		msg.WriteVariableInt32((int)PopupMessageType.PMT_OptionSelected);
		msg.WriteVariableInt32(popupID);
		msg.WriteVariableInt32(optionID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Reads the page address, a return string and an append flag, then opens the address with the
	/// platform browser.
	/// </summary>
	private void ProcessOpenWebPage(NetIncomingMessage buffer) {
		string webPage = buffer.ReadString();
		string gameReturn = buffer.ReadString();
		byte appendParameters = buffer.ReadByte();
		bool shouldAppendParameters = true;
		if (appendParameters == 0) {
			shouldAppendParameters = false;
		}
		Application.OpenURL(webPage);
	}

	/// <summary>
	/// Used by the readers above when an item template ID is unknown, so the server learns about
	/// mismatched data.
	/// </summary>
	internal void SendErrorReport(string error) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ClientErrorMessage);
		msg.Write(error);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal enum ChecksumFailureTypes {
		CFT_MissingFile = 1,
		CFT_EditedFile = 2
	};
	internal void SendChecksumFailure(ChecksumFailureTypes failureType) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.ClientChecksumFailure);
		msg.WriteVariableInt32((int)failureType);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	public enum SettingTypes {
		ST_DeviceNotifications = 1,
		ST_EmailNotifications = 2,
		ST_RegisterRequired = 3
	};

	/// <summary>
	/// The leading 2 must equal the number of WriteSettingData calls that follow, or the server
	/// reads the wrong number of entries.
	/// </summary>
	internal void SendSettingInfo() {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.SettingsChangedMessage);
		msg.WriteVariableInt32(2); //2 settings changed with this message 	
		WriteSettingData(msg, (int)SettingTypes.ST_DeviceNotifications);		
		WriteSettingData(msg, (int)SettingTypes.ST_EmailNotifications);		
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Floors to whole seconds; 12.9 is sent as 12.
	/// </summary>
	internal void SendInactivityMessage(double inactivityInSeconds) {
		int inactivityInteger = Mathf.FloorToInt((float)(inactivityInSeconds));
		NetOutgoingMessage msg = createMessage(NetworkCommandType.InactivityMessage);
		CUtilities.logDebug("sendng inactivity report report " + inactivityInteger + "s");
		msg.WriteVariableInt32(inactivityInteger);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	/// <summary>
	/// Writes the setting type, then its value. Device notifications add a flag byte, a token
	/// (varint 0 when absent), a platform value of 0 and an empty device identifier. Email
	/// notifications add only the flag byte.
	/// </summary>
	internal void WriteSettingData(NetOutgoingMessage msg, int settingType) {
		msg.WriteVariableInt32(settingType); // type of setting
		SettingTypes t = (SettingTypes)settingType;
		switch (t) {
			case SettingTypes.ST_DeviceNotifications: 
			{
				byte[] theCharacterToken = null;
				int theAppPlatformVal = 0;
				string theDeviceIdentifier = string.Empty;
				bool cost = m_controller.GetSettings().GetDeviceNotifications();
				if (cost) {
					msg.Write((byte)1);
				} else {
					msg.Write((byte)0);
				}
				if (theCharacterToken != null) {
					msg.Write(theCharacterToken);
				} else {
					msg.WriteVariableInt32(0);
				}
				msg.WriteVariableInt32(theAppPlatformVal);
				msg.Write(theDeviceIdentifier);
				break;
			}
			case SettingTypes.ST_EmailNotifications: {
				bool cost = m_controller.GetSettings().GetEmailNotifications();
				if (cost) {
					msg.Write((byte)1);
				} else {
					msg.Write((byte)0);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Layout: count, then one setting per entry, each a type and a byte. The false argument to the
	/// setters keeps them from reporting the change back.
	/// </summary>
	private void ProcessSettingInfo(NetIncomingMessage buffer) {
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			ReadSettingInfo(buffer);
		}
	}

	private void ReadSettingInfo(NetIncomingMessage buffer) {
		int settingType = buffer.ReadVariableInt32();
		SettingTypes t = (SettingTypes)settingType;
		switch (t) {
			case SettingTypes.ST_DeviceNotifications: {
				byte reqVal = buffer.ReadByte();
				bool cost = reqVal == 1;
				m_controller.GetSettings().SetDeviceNotifications(cost, false);
				break;
			}
			case SettingTypes.ST_EmailNotifications: {
				byte reqVal = buffer.ReadByte();
				bool cost = reqVal == 1;
				m_controller.GetSettings().SetEmailNotifications(cost, false);
				break;
			}
			// The register-required flag is applied only when a guest pass is stored on the
			// device.
			case SettingTypes.ST_RegisterRequired: {
				byte reqVal = buffer.ReadByte();
				bool cost = reqVal == 1;
				if (m_controller.GetSettings().GetGuestPass() != string.Empty) {
					m_controller.GetSettings().SetGuestRegisterRequired(cost);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Layout: an on byte. When on, a target type follows; a position target adds zone and x, y, z,
	/// while spawn point, mob and pickup targets add zone and ID. Off only hides the arrow. The
	/// arrow is redrawn when a player exists.
	/// </summary>
	private void ProcessShowPlayerHelp(NetIncomingMessage buffer) {
		bool isOn = (buffer.ReadByte() == 1);
		CPlayableCharacter p = null;
		if (m_controller.m_game != null) {
			p = m_controller.m_game.GetPlayer();
		}
		if (isOn) {			
			HelpInfo.TargetType type = (HelpInfo.TargetType)buffer.ReadVariableInt32();	
			switch (type) {
				case HelpInfo.TargetType.Position:
					int zoneID = buffer.ReadVariableInt32();
					float helpX = buffer.ReadFloat();
					float helpY = buffer.ReadFloat();
					float helpZ = buffer.ReadFloat();
					if (p != null) {
						p.SetHelpArrowOn(isOn);
						p.SetHelpZoneID(zoneID);
						p.SetHelpDestination(new UnityEngine.Vector3(helpX, helpY, helpZ));
						p.SetHelpType(type);
					}
					break;
				case HelpInfo.TargetType.SpawnPoint:
				case HelpInfo.TargetType.ClosestMobTemplate:
				case HelpInfo.TargetType.ClosestPickupItemID:
					int helpZoneID = buffer.ReadVariableInt32();
					int helpMobID = buffer.ReadVariableInt32();
					if (p != null) {
						p.SetHelpArrowOn(isOn);
						p.SetHelpZoneID(helpZoneID);
						p.SetHelpMobID(helpMobID);
						p.SetHelpType(type);
					}
					break;	
			}
		} else if (p != null) {
			p.SetHelpArrowOn(isOn);
		}
		if (p != null) {
			p.RefreshHelpArrow();
		}
	}

	/// <summary>
	/// Tutorials start only when tutorials are enabled in settings; end messages remove a tutorial
	/// whatever that setting is.
	/// </summary>
	private void ProcessTutorialMessage(NetIncomingMessage buffer) {
		CPlayableCharacter.Tutorial_Message_type type = (CPlayableCharacter.Tutorial_Message_type)buffer.ReadVariableInt32();
		switch (type) {
			case CPlayableCharacter.Tutorial_Message_type.StartTutorial:
				int startTutorialID = buffer.ReadVariableInt32();
				if (m_controller.m_game != null) {
					CPlayableCharacter p = m_controller.m_game.GetPlayer();
					if (p != null && m_controller.m_settings.GetTutorialEnabled()) {
						p.TutorialManager.AddTutorial(m_controller.m_game.MasterTutorialManager, startTutorialID, m_controller);
					}
				}
				break;
			case CPlayableCharacter.Tutorial_Message_type.EndTutorial:
				int endTutorialID = buffer.ReadVariableInt32();
				if (m_controller.m_game != null) {
					CPlayableCharacter p = m_controller.m_game.GetPlayer();
					if (p != null) {
						p.TutorialManager.RemoveTutorial(endTutorialID, m_controller);
					}
				}
				break;
		}
	}

	internal void SendTutorialCompleted(int tutorialID) {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.Tutorial);
		msg.WriteVariableInt32((int)CPlayableCharacter.Tutorial_Message_type.TutorialComplete);
		msg.WriteVariableInt32(tutorialID);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);

	}

	
	/// <summary>
	/// Positional sounds still carry x, y and z, which must be read. Both branches play the sound
	/// on the game camera's object.
	/// </summary>
	private void ProcessPlaySound(NetIncomingMessage buffer) {
		string soundName = buffer.ReadString();
		bool isPositional = (buffer.ReadByte() == 1);
		if (isPositional) {
			float soundX = buffer.ReadFloat();
			float soundY = buffer.ReadFloat();
			float soundZ = buffer.ReadFloat();
			if (m_controller != null) {
				m_controller.SoundManager.PlaySound(m_controller.m_game.m_gameCamera.gameObject, -1, soundName);
			}//play sound at spot, not enabled
		} else {
			if (m_controller != null) {
				m_controller.SoundManager.PlaySound(m_controller.m_game.m_gameCamera.gameObject, -1, soundName);
			}
		}
	}

	/// <summary>
	/// Reads the price to consume the field; nothing else is done with it.
	/// </summary>
	private void ProcessAttemptPremiumPurchase(NetIncomingMessage buffer) {		
		int priceInPlatinum = buffer.ReadVariableInt32();
	}

	/// <summary>
	/// Replaces the controller's bundle list with the bundles in the message, each an ID plus store
	/// product IDs for Google Play and Apple.
	/// </summary>
	private void ProcessPlatinumBundleInfo(NetIncomingMessage buffer) {
		m_controller.ClearPlatinumBundles();
		List<CPlatinumBundleInfo> platinumBundles = m_controller.GetPlatinumBundles();
		int count = buffer.ReadVariableInt32();
		for (int i = 0; i < count; ++i) {
			int identifier = buffer.ReadVariableInt32();
			string googlePlayID = buffer.ReadString();
			string appleID = buffer.ReadString();
			CPlatinumBundleInfo packageInfo = new CPlatinumBundleInfo(identifier, googlePlayID, appleID);
			platinumBundles.Add(packageInfo);
		}
	}

	/// <summary>
	/// Layout: new platinum total, amount byte, transaction ID, purchase string. The total replaces
	/// the player's platinum, the item shop is redrawn if it is showing, and the purchase is
	/// consumed.
	/// </summary>
	private void ProcessPlatinumConfirmation(NetIncomingMessage buffer) {
		int newPlatCount = buffer.ReadVariableInt32();
		byte amountSpent = buffer.ReadByte();
		string transaction = buffer.ReadString();
		string purchaseString = buffer.ReadString();
		CUtilities.logDebug("Plat confirmation received. Attempting to consume purchase: " + purchaseString + " transaction: " + transaction);
		m_controller.m_game.m_thePlayer.SetPlatinum(newPlatCount);
		if (m_controller.m_game.m_UI_ItemShop != null && m_controller.m_game.m_UI_ItemShop.enabled) {
			m_controller.m_game.m_UI_ItemShop.layout();
		}

		m_controller.m_purchaseManager.ConsumePurchase(purchaseString);

	}

	/// <summary>
	/// Stores the page's action IDs and opens the page. The page ID is cast straight to a
	/// GameScreen value, so the server's page numbers must match that enum.
	/// </summary>
	private void ProcessOpenGuiPage(NetIncomingMessage buffer) {
		int pageID = buffer.ReadVariableInt32();
		COpenPageInfo pageInfo = null;
		List<int> buttonIDs = null;
		if (m_controller.m_game != null) {
			pageInfo = m_controller.m_game.GetOpeningPageData();
			buttonIDs = pageInfo.GetActionIDs();
		}
		if (buttonIDs != null) {
			buttonIDs.Clear();
		}
		int actionCount = buffer.ReadVariableInt32();
		for (int i = 0; i < actionCount; ++i) {
			int actionID = buffer.ReadVariableInt32();
			if (buttonIDs != null) {
				buttonIDs.Add(actionID);
			}
		}
		if (pageInfo != null) {
			pageInfo.SetOpenPageID(pageID);
			m_controller.m_game.setNextScreen((CGame.GameScreen)pageID);
		}
	}

	/// <summary>
	/// Both offer requests send only the offer type after the session header.
	/// </summary>
	internal void SendOpenFreePlatPage() {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.OpenOffersPage);
		msg.WriteVariableInt32((int)OfferMessagetype.OMT_OpenFreePlatOffers);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	internal void SendOpenSpecialOffersPage() {
		NetOutgoingMessage msg = createMessage(NetworkCommandType.OpenOffersPage);
		msg.WriteVariableInt32((int)OfferMessagetype.OMT_OpenSpecialOffers);
		m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
	}

	private enum OfferMessagetype {
		OMT_OpenFreePlatOffers = 1,
		OMT_OpenSpecialOffers = 2,
		OMT_OpenW3iOffers = 3,
		OMT_RedeemW3iOffers = 4
	};

	/// <summary>
	/// Only the offer type that shows an ad is handled, by showing an ad and fetching the next one;
	/// other types are ignored.
	/// </summary>
	private void ProcessOfferMessage(NetIncomingMessage buffer) {
		OfferMessagetype messagetype = (OfferMessagetype)buffer.ReadVariableInt32();
		switch (messagetype) {
			case OfferMessagetype.OMT_OpenW3iOffers:
				NativeXCore.showAd(NativeXAdPlacement.PLAYERGENERATED);
				NativeXCore.fetchAd(NativeXAdPlacement.PLAYERGENERATED);
				break;
		}
	}
}
