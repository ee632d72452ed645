using UnityEngine;

/// <summary>
/// Opens the controller's screens: the main menu and the pages inside it (sign in, account,
/// e-mail, world and character pages are sub pages that the main menu loads and switches
/// between), the overlay screens that cover a change (loading, unpacking, black), and the game
/// itself.
/// </summary>
class ScreenController
{
	private readonly CController m_controller;

	internal ScreenController(CController controller)
	{
		m_controller = controller;
	}

	/// <summary>
	/// Makes the main menu once the menu level is loaded, unless it stands already. The menu finds
	/// the controller itself, registers as its UiMainMenu and opens the page that the controller
	/// asked for (MainMenuPage).
	/// </summary>
	internal void LoadMainMenu()
	{
		m_controller.LoadMainMenuRequired = false;

		if (m_controller.UiMainMenu != null)
		{
			return;
		}

		GameObject mainMenu = GameObject.Find("UIMainMenu");
		if (mainMenu == null)
		{
			GameObject prefab = (GameObject)Resources.Load("prefabs/pages/UIMainMenu");
			if (prefab == null)
			{
				CUtilities.logDebug("LoadMainMenu - no main menu view");
				return;
			}
			mainMenu = (GameObject)GameObject.Instantiate(prefab);
			mainMenu.name = "UIMainMenu";
		}

		if (mainMenu.GetComponent<UIMainMenu>() == null)
		{
			mainMenu.AddComponent<UIMainMenu>();
		}
	}

	/// <summary>
	/// Takes the controller's overlay screen (loading, unpacking or black) away and gives the
	/// overlay layer back.
	/// </summary>
	internal void RemoveLoadingScreen()
	{
		m_controller.DestroyLoadingScreenRequired = false;

		ControllerLoadingScreen loadingScreen = m_controller.ControllerLoadingScreen;
		if (loadingScreen == null)
		{
			return;
		}
		m_controller.ControllerLoadingScreen = null;

		if (loadingScreen.HasLayerControl)
		{
			m_controller.OverlayManager.ResignControl(loadingScreen);
		}
		loadingScreen.Destroy();
	}

	/// <summary>
	/// Covers the screen with nothing but the overlay's clear background while the game is taken
	/// down in the background; a loading screen replaces it when the menu comes back.
	/// </summary>
	internal void SetupBlackScreen()
	{
		ControllerLoadingScreen blackScreen = ShowOverlayScreen("Loading_screen", ControllerLoadingScreen.LoadingScreenMode.Other);
		blackScreen.enableLoadingLogo(false);
	}

	/// <summary>
	/// The screen shown while the expansion file is unpacked: rotating backgrounds, the patching
	/// tips and the progress line that the decompressor updates.
	/// </summary>
	internal void SetupUnpackingScreen()
	{
		m_controller.TipsLoader.loadPatchTipsText();
		ShowOverlayScreen("Loading_screen", ControllerLoadingScreen.LoadingScreenMode.Unpacking);
	}

	internal void StartCharacterCreate()
	{
		m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.CharacterCreate);
	}

	internal void StartCharacterSelect()
	{
		m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.CharacterSelect);
	}

	internal void StartRegisterAccount()
	{
		m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.RegisterAccount);
	}

	internal void StartRegisterEmail()
	{
		m_controller.startMenuPage(UIMainMenu.SIGNIN_PAGES.RegisterEmail);
	}

	/// <summary>
	/// Starts a game: the load restarts from its first stage, and the game level is loaded in place
	/// of the menu's scene - the HUD, the switch menu and the "GameController" object with its CGame,
	/// which registers itself as the controller's game when it wakes.
	/// </summary>
	internal void StartNormalGame()
	{
		m_controller.Loaded = false;
		m_controller.LoadingStage = CController.LOADING_STATE.LOADING_STATE_STARTED;
		m_controller.LoadingProgress = 0.0f;

		Application.LoadLevel("Game");
	}

	/// <summary>
	/// Replaces the overlay screen with a new one in the given mode and gives it the overlay layer.
	/// </summary>
	private ControllerLoadingScreen ShowOverlayScreen(string image, ControllerLoadingScreen.LoadingScreenMode mode)
	{
		RemoveLoadingScreen();

		ControllerLoadingScreen screen = new ControllerLoadingScreen(m_controller, image);
		m_controller.ControllerLoadingScreen = screen;
		m_controller.OverlayManager.TakeControl(screen);
		screen.setLoadingScreenMode(mode);
		return screen;
	}
}
