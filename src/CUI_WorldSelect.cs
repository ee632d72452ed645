using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// World select page of the main menu: one button per world of the patch server's list, with its
/// name, and its population or that it is unavailable. Opening the page asks each world server
/// for its population (a discovery request; the answers arrive through the network manager while
/// it waits in CS_NeedWorldSelect). Choosing a world stores it as the last selected world and signs
/// in to it; Back returns to the main menu.
/// </summary>
class CUI_WorldSelect : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	//! vertical distance between two world buttons
	private const float WORLD_BUTTON_SPACING = 60.0f;

	private CController m_controller = null;
	private UIMainMenu m_mainMenu = null;

	private GameObject m_pnlMain = null;
	private UIPanel m_fadingPanel = null;
	private GameObject m_btnBack = null;
	//! the button that each world's button is copied from; it stays hidden
	private GameObject m_btnWorldTemplate = null;

	private readonly List<GameObject> m_worldButtons = new List<GameObject>();
	private readonly List<CWorldData> m_buttonWorlds = new List<CWorldData>();

	GameObject IButtonHandler.ButtonContainingObject
	{
		get { return gameObject; }
	}

	void IButtonHandler.ButtonPressed(GameObject button)
	{
		if (button == m_btnBack)
		{
			GoBack();
			return;
		}

		int index = m_worldButtons.IndexOf(button);
		if (index >= 0)
		{
			SelectWorld(m_buttonWorlds[index]);
		}
	}

	void Start()
	{
		m_pnlMain = CUtilities.RecursiveFind(gameObject, "UIWorldSelectPanel");
		m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_btnWorldTemplate = CUtilities.RecursiveFind(gameObject, "btnWorld");
		m_btnWorldTemplate.SetActive(false);

		try
		{
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
			m_controller.m_worldSelect = this;
			m_mainMenu.SubpageOpened(this);
		}
		catch (Exception)
		{
		}

		if (m_fadingPanel != null)
		{
			m_fadingPanel.alpha = 0;
		}

		if (m_controller != null)
		{
			buildWorldButtons();
			requestPopulations();
		}

		// the world buttons exist now, so their presses are routed too
		CUtilities.SetUpButtonManager(this);

		CController.resizeObject(m_pnlMain);
	}

	void OnDestroy()
	{
		if (m_controller != null && m_controller.m_worldSelect == this)
		{
			m_controller.m_worldSelect = null;
		}
	}

	/// <summary>
	/// A button per world, below the template; the test worlds (IDs 0 and 1) only when private
	/// servers are allowed.
	/// </summary>
	private void buildWorldButtons()
	{
		List<CWorldData> worlds = m_controller.m_networkManager.m_worldList;
		Vector3 position = m_btnWorldTemplate.transform.localPosition;

		for (int i = 0; i < worlds.Count; i++)
		{
			CWorldData world = worlds[i];
			if (world.GetWorldID() <= 1 && !NetworkManager.ALLOW_ACCESS_TO_PRIVATE_SERVERS)
			{
				continue;
			}

			GameObject button = (GameObject)GameObject.Instantiate(m_btnWorldTemplate);
			button.name = "btnWorld" + world.GetWorldID();
			button.transform.parent = m_btnWorldTemplate.transform.parent;
			button.transform.localScale = m_btnWorldTemplate.transform.localScale;
			button.transform.localPosition = new Vector3(position.x, position.y - WORLD_BUTTON_SPACING * m_worldButtons.Count, position.z);
			button.SetActive(true);

			m_worldButtons.Add(button);
			m_buttonWorlds.Add(world);
			updateWorldButton(m_worldButtons.Count - 1);
		}
	}

	private void updateWorldButton(int index)
	{
		GameObject button = m_worldButtons[index];
		CWorldData world = m_buttonWorlds[index];

		GameObject lblName = CUtilities.RecursiveFind(button, "lblName");
		if (lblName != null)
		{
			lblName.GetComponent<UILabel>().text = world.GetName();
		}

		GameObject lblInfo = CUtilities.RecursiveFind(button, "lblInfo");
		if (lblInfo != null)
		{
			string info;
			if (world.GetBlocked())
			{
				info = "Unavailable";
			}
			else
			{
				info = "Population: " + world.m_population;
			}
			if (world.GetWorldID() == m_controller.m_settings.GetLastSelectedWorldID())
			{
				info += " (last played)";
			}
			lblInfo.GetComponent<UILabel>().text = info;
		}
	}

	/// <summary>
	/// Asks each world server that is not blocked for its current population.
	/// </summary>
	private void requestPopulations()
	{
		NetClient client = m_controller.m_networkManager.m_client;
		if (client == null)
		{
			return;
		}
		for (int i = 0; i < m_buttonWorlds.Count; i++)
		{
			CWorldData world = m_buttonWorlds[i];
			if (!world.GetBlocked())
			{
				client.DiscoverKnownPeer(world.GetIP(), world.GetPortNo());
			}
		}
	}

	/// <summary>
	/// A world server answered the discovery request with its population; the answer is matched to
	/// the world by the server's address and port.
	/// </summary>
	internal void DiscoveryReturned(NetIncomingMessage msg)
	{
		if (msg.SenderEndPoint == null)
		{
			return;
		}
		int population = msg.ReadVariableInt32();

		for (int i = 0; i < m_buttonWorlds.Count; i++)
		{
			CWorldData world = m_buttonWorlds[i];
			if (world.GetPortNo() == msg.SenderEndPoint.Port && isAddressOf(world.GetIP(), msg.SenderEndPoint.Address))
			{
				world.m_population = population;
				updateWorldButton(i);
			}
		}
	}

	private static bool isAddressOf(string host, System.Net.IPAddress address)
	{
		System.Net.IPAddress hostAddress;
		if (System.Net.IPAddress.TryParse(host, out hostAddress))
		{
			return hostAddress.Equals(address);
		}
		try
		{
			System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(host);
			return Array.IndexOf(addresses, address) >= 0;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Signs in to the chosen world: with the world list known the connection goes straight to the
	/// world server, otherwise it starts at the patch server again.
	/// </summary>
	private void SelectWorld(CWorldData world)
	{
		if (world.GetBlocked())
		{
			m_controller.CreateAlert("World Unavailable", world.GetName() + " is not available at the moment. Please choose another world.");
			return;
		}

		m_controller.m_settings.SetLastSelectedWorldID(world.GetWorldID());

		NetworkManager networkManager = m_controller.m_networkManager;
		networkManager.m_currentWorld = null;
		if (networkManager.m_worldList.Count > 0)
		{
			networkManager.SetConnectionState(NetworkManager.NetworkConnectionStatus.CS_FinishedPatching);
		}
		else
		{
			networkManager.SetConnectionState(NetworkManager.NetworkConnectionStatus.CS_NotStarted);
		}
		networkManager.PrepareConnection(NetworkManager.POST_CONNECT_ACTION.PCON_ACT_LOGIN);
	}

	private void GoBack()
	{
		if (m_controller != null)
		{
			m_controller.m_networkManager.disconnect();
		}
		m_mainMenu.SetNextPage(UIMainMenu.SIGNIN_PAGES.MainMenu);
	}

	#region UIMainMenuSubPage
	public void SetFadeVal(float currentFade)
	{
		if (m_fadingPanel != null)
		{
			m_fadingPanel.alpha = currentFade;
		}
	}

	public float GetFadeVal()
	{
		if (m_fadingPanel != null)
		{
			return m_fadingPanel.alpha;
		}
		return 1.0f;
	}

	public void DestroySelf()
	{
		Destroy(gameObject);
	}

	public UIMainMenu.SIGNIN_PAGES GetPageType()
	{
		return UIMainMenu.SIGNIN_PAGES.WorldSelect;
	}

	public void finishedTransition()
	{
	}

	public void enableCameras(bool enable)
	{
	}

	public void androidBackButton()
	{
		GoBack();
	}
	#endregion
}
