/*
 * Builds and sizes a loading screen and ties it into the layer system. DownloadingScreen's Awake
 * looks up its child widgets by name and scales the background, banners, tip bars, title and
 * labels from the screen size, then activates its object. Later calls toggle the logo, title and
 * banners, set the update text, or tear everything down. BasicLoadingScreen is a layer member that
 * always reports the ControllerLoading priority, always asks to keep control, and records whether
 * it currently holds control.
 */
using System;
using UnityEngine;

/// <summary>
/// Awake finds each widget by child name, so the attached hierarchy must contain every name it
/// looks up.
/// </summary>
internal class DownloadingScreen : MonoBehaviour
{
    UITexture m_imgBackground = null;
    UITexture m_imgClearBackground = null;
    GameObject m_bottomBase = null;
    UISprite m_imgBottomBannerLeft = null;
    UISprite m_imgBottomBannerRight = null;
    GameObject m_topBase = null;
    UISprite m_imgTopBannerLeft = null;
    UISprite m_imgTopBannerRight = null;
    GameObject m_imgTitle = null;
    UITexture m_imgTitleTexture = null;
    GameObject m_rootlblTips = null;
    UISprite m_imgTipsLeft = null;
    UISprite m_imgTipsRight = null;
    UILabel m_lblUpdateDetails = null;
    UILabel m_lblInstall = null;
	GameObject m_rootLoadingLogo = null;
	UISprite m_imgLoadingLogo = null;

    internal void Awake()
    {
		m_imgBackground = CUtilities.RecursiveFind (gameObject, "imgBackground").GetComponent<UITexture>();
		m_imgClearBackground = CUtilities.RecursiveFind (gameObject, "imgClearBackground").GetComponent<UITexture>();
		m_bottomBase = CUtilities.RecursiveFind (gameObject, "bottomBanner").gameObject;
		// The banner halves are searched under their own banner root rather than the whole screen,
		// so the same name used elsewhere in the hierarchy is not matched.
		m_imgBottomBannerLeft = CUtilities.RecursiveFind(m_bottomBase, "imgBottomBannerLeft").GetComponent<UISprite>();
		m_imgBottomBannerRight = CUtilities.RecursiveFind(m_bottomBase, "imgBottomBannerRight").GetComponent<UISprite>();
		m_topBase = CUtilities.RecursiveFind (gameObject, "topBanner").gameObject;
		m_imgTopBannerLeft = CUtilities.RecursiveFind(m_topBase, "imgTopBannerLeft").GetComponent<UISprite>();
		m_imgTopBannerRight = CUtilities.RecursiveFind(m_topBase, "imgTopBannerRight").GetComponent<UISprite>();
		m_imgTitle = CUtilities.RecursiveFind(gameObject, "imgTitle").gameObject;
		m_imgTitleTexture = CUtilities.RecursiveFind(gameObject, "imgTitle").GetComponent<UITexture>();
		m_rootlblTips = CUtilities.RecursiveFind(gameObject, "rootlblTips").gameObject;
		m_imgTipsLeft = CUtilities.RecursiveFind(m_rootlblTips, "imgTipsLeft").gameObject.GetComponent<UISprite>();
		m_imgTipsRight = CUtilities.RecursiveFind(m_rootlblTips, "imgTipsRight").gameObject.GetComponent<UISprite>();
		m_lblUpdateDetails = CUtilities.RecursiveFind(m_rootlblTips, "lblUpdateDetails").gameObject.GetComponent<UILabel>();
		m_lblInstall = CUtilities.RecursiveFind(m_rootlblTips, "lblInstall").gameObject.GetComponent<UILabel>();
		m_rootLoadingLogo = CUtilities.RecursiveFind (gameObject, "rootLoadingLogo");
		m_imgLoadingLogo = CUtilities.RecursiveFind (m_rootLoadingLogo, "imgLogo").GetComponent<UISprite>();
		
        // resize runs before SetActive(true), so the screen is already scaled when it first shows.
        resize();
        // prepare for the display
		gameObject.SetActive(true);

    }

    // scale the views to the device
    private void resize()
    {
		// try to find the hight... if not found w/e we can live with it, should error check in the future
		float height = Screen.height;
		// Takes the shorter screen side as the height, so a portrait 720x1280 screen scales from
		// 720.
		if(height > Screen.width)
		{
			height = Screen.width;
		}
		Vector2 originalBackgroundSize = new Vector2(1024, 576);
		// The background is laid out at 1024x576. On a 1920x1080 screen Scale is 1080/576 = 1.875,
		// giving a 1920x1080 background that keeps the 16:9 ratio.
		float Scale = height/originalBackgroundSize.y;

		m_imgBackground.height = (int)height;
		m_imgBackground.width = (int)(originalBackgroundSize.x*Scale);

		CController.resizeObject(m_rootLoadingLogo);

		// make the top/bottom banner backgrounds larger so that at larger resolutions the gem doesnt seethrough, at smalled
		// resolutions it doesnt matter because the display is so small you wont see the gem through it
		m_imgClearBackground.width = Screen.width;
		m_imgClearBackground.height = Screen.height;

		// Both divisions are integer before the result becomes float, so a height of 1085 gives
		// 108, the same as 1080.
		float bannerH = Screen.height/10;
		float tipsH = Screen.width/7;

 		//set Top Sizes
		float originalTopHeight = m_imgTopBannerLeft.width;
		// originalTopHeight holds the width read before the height changes, so the width is scaled
		// by the same factor as the height to keep the sprite's ratio.
		Scale = bannerH/m_imgTopBannerLeft.height;

		m_imgTopBannerLeft.height = (int)bannerH;
		m_imgTopBannerLeft.width = (int)(Scale*originalTopHeight)+2;  //+2 for piv offset

		// Each top half is widened to at least half the screen plus 2, so the left and right
		// halves together always span the full width.
		if(m_imgTopBannerLeft.width < Screen.width/2)
		{
			m_imgTopBannerLeft.width = Screen.width/2 + 2;
		}

		m_imgTopBannerRight.height = (int)bannerH;
		m_imgTopBannerRight.width = (int)(Scale*originalTopHeight)+2; //+2 for pivot offset

		if(m_imgTopBannerRight.width < Screen.width/2)
		{
			m_imgTopBannerRight.width = Screen.width/2 + 2;
		}
	
		//set Bot Sizes
		float originalBotHeight = m_imgBottomBannerLeft.width;
		Scale = tipsH/m_imgBottomBannerLeft.height;

		m_imgBottomBannerLeft.height = (int)tipsH;
		m_imgBottomBannerLeft.width = (int)(Scale*originalBotHeight)+4;

		m_imgBottomBannerRight.height = (int)tipsH;
		m_imgBottomBannerRight.width = (int)(Scale*originalTopHeight)+4;

		// Divides before multiplying, so a width of 1080 gives 270*3 = 810, and each tip half gets
		// 405.
		int tipBarWidth = Screen.width/4*3;
		// Tip bars are four fifths of the bottom banner height, with a floor of 64. A 154-high
		// banner gives 123.2, which is truncated to 123.
		float tipsY = m_imgBottomBannerLeft.height/5f*4f;
		if(tipsY < 64f)
		{
			tipsY = 64f;
		}

		m_imgTipsLeft.width = tipBarWidth/2;
		m_imgTipsLeft.height = (int)tipsY;

		m_imgTipsRight.width = tipBarWidth/2;
		m_imgTipsRight.height = (int)tipsY;

		Vector2 originalTitleSize = new Vector2(m_imgTitleTexture.width, m_imgTitleTexture.height);
		// The title is set to half the screen width, and its height is scaled to keep the
		// texture's ratio. A 512x128 texture on a 1920-wide screen becomes 960x240.
		int titleWidth = Screen.width/2*1;
		float titleScale = titleWidth/originalTitleSize.x;
		m_imgTitleTexture.width = titleWidth;
		m_imgTitleTexture.height = (int)(titleScale*originalTitleSize.y);

		m_lblUpdateDetails.gameObject.transform.localScale = new Vector3(CController.m_uiScaling,CController.m_uiScaling,CController.m_uiScaling);
		// The install label is drawn at two thirds of the shared UI scale. Its width is the screen
		// width minus 50, so its text wraps inside the screen.
		m_lblInstall.gameObject.transform.localScale = new Vector3(CController.m_uiScaling* 0.66f,CController.m_uiScaling* 0.66f,CController.m_uiScaling* 0.66f);
		m_lblInstall.width = Screen.width-50; // for the text wrap
    }
	
	internal bool isLoadingLogoEnabled()
	{
		// activeSelf reports the logo root's own flag even when a parent is inactive.
		return m_rootLoadingLogo.activeSelf;
	}
	internal void enableLoadingLogo(bool enable)
	{
		m_rootLoadingLogo.SetActive (enable);
	}

    internal void enableTitleImage(bool enable)
    {
        m_imgTitle.SetActive(enable);
    }
    
	internal void update()
	{
	}

	internal void setUpdateDetails(string text)
	{
		m_lblUpdateDetails.text = text;
    }

	internal void enableBanners(bool enable)
	{
        m_imgBottomBannerLeft.gameObject.SetActive(enable);
        m_imgTopBannerLeft.gameObject.SetActive(enable);
        m_imgBottomBannerRight.gameObject.SetActive(enable);
        m_imgTopBannerRight.gameObject.SetActive(enable);
    }
    
	/// <summary>
	/// For the UITexture, UISprite and UILabel fields, Destroy removes only the component; the
	/// GameObject fields remove whole objects. Unity defers these until the end of the frame, so
	/// the objects still exist when GC.Collect runs.
	/// </summary>
	internal void Destroy()
	{
		Destroy(m_imgBackground);
		Destroy(m_imgClearBackground);
		Destroy(m_imgBottomBannerLeft);
		Destroy(m_imgBottomBannerRight);
		Destroy(m_bottomBase);
		Destroy(m_imgTopBannerLeft);
		Destroy(m_imgTopBannerRight);
		Destroy(m_topBase);
		Destroy(m_imgTitle);
		Destroy(m_imgTipsLeft);
		Destroy(m_imgTipsRight);
		Destroy(m_rootlblTips);
		Destroy(m_lblUpdateDetails);
		Destroy(m_imgLoadingLogo);
		Destroy(m_rootLoadingLogo);
		Destroy(this);
        GC.Collect();
	}
}



/// <summary>
/// Manages the Loading screen.
/// </summary>
internal class BasicLoadingScreen : ICH_LayerMember
{

    protected CController m_controller;

    private CH_LayerManager.PriorityLevel m_priority;
    private bool m_hasLayerControl; // the display doesnt always need control (background update)

    public BasicLoadingScreen(CController controller, CH_LayerManager.PriorityLevel priority)
    {
        m_controller = controller;
        LayerPriority = priority;
    }

    #region ICH_LayerMember Members

    /// <summary>
    /// The getter always returns ControllerLoading, whatever was set; the setter only stores the
    /// value in m_priority.
    /// </summary>
    public CH_LayerManager.PriorityLevel LayerPriority
    {
        get { return CH_LayerManager.PriorityLevel.ControllerLoading; }
        set
        {
            m_priority = value;
        }
    }

    public bool HasLayerControl
    {
        get { return m_hasLayerControl; }
    }

    /// <summary>
    /// These two calls set the flag that HasLayerControl returns. It starts false until
    /// TakeLayerControl is called.
    /// </summary>
    public void LostLayerControl()
    {
        m_hasLayerControl = false;
    }

    public void TakeLayerControl()
    {
        m_hasLayerControl = true;
    }

    /// <summary>
    /// We dont wait for anything.. bring it on
    /// </summary>
    /// <returns>True</returns>
    public bool StillRequiresControl()
    {
        // Returns true unconditionally, whether or not the screen currently holds layer control.
        return true;
    }
    #endregion
}
