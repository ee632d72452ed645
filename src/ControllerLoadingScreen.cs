/*
 * Builds and runs a full-screen loading overlay from the LoadingScreenTemplate prefab, placed
 * under the controller's overlay panel. The constructor instantiates the prefab, caches its child
 * widgets by name and sizes the banners, tips and title to the screen. setLoadingScreenMode then
 * chooses which parts show and which background texture loads for each mode. update is called
 * repeatedly: it rotates the tip text every TIPS_UPDATE_TIME seconds and, in Unpacking mode, swaps
 * among numbered backgrounds every BACKGROUND_UPDATE_TIME seconds, timed with Lidgren's NetTime
 * clock. Destroy unloads the textures and tears down every cached object.
 */
using System;
using System.Linq;
using UnityEngine;
using Lidgren.Network;

internal class ControllerLoadingScreen : BasicLoadingScreen
{
    /// <summary>
    /// Seconds between tip changes, compared against NetTime.Now.
    /// </summary>
    private const double TIPS_UPDATE_TIME = 5;
    private UIPanel m_pnlLoading;
    private GameObject m_LoadingScreenBase;
    private UITexture m_imgBackground;
    /// <summary>
    /// Base texture name under Resources/Textures; the numbered variants load as this name plus _1,
    /// _2 or _3.
    /// </summary>
    private string m_imageName = "";
    private UITexture m_imgClearBackground;
    private GameObject m_bottomBase;
    private UISprite m_imgBottomBannerLeft;
    private UISprite m_imgBottomBannerRight;
    private GameObject m_topBase;
    private UISprite m_imgTopBannerLeft;
    private UISprite m_imgTopBannerRight;
    private GameObject m_imgTitle;
    private GameObject m_rootlblTips;
    private UILabel m_lblTips;
    private UISprite m_imgTipsLeft;
    private UISprite m_imgTipsRight;
    private GameObject m_rootLblUpdateDetails;
    private UILabel m_lblUpdateDetails;
    private GameObject m_rootLoadingLogo;
    private UIAnchor m_loadingLogoAnchor;
    private UISprite m_imgLoadingLogo;
    /// <summary>
    /// Stays UnInitiated until setLoadingScreenMode is called.
    /// </summary>
    private LoadingScreenMode m_LoadingScreenMode = LoadingScreenMode.UnInitiated;
    /// <summary>
    /// Each mode sets at most one of these two flags, which chooses whether update draws from the
    /// normal tip list or the patch tip list.
    /// </summary>
    private bool m_tipsEnabled = false;
    private bool m_patchTipsEnabled = false;
    /// <summary>
    /// A single deadline shared by both tip lists.
    /// </summary>
    private double m_tipsNextUpdate = 0;
    private const double BACKGROUND_UPDATE_TIME = 30;
    /// <summary>
    /// Deadline for the next background swap; update reads it only in Unpacking mode.
    /// </summary>
    private double m_backgroundNextUpdate = 0;

    internal ControllerLoadingScreen(CController controller, string image)
        : base(controller, CH_LayerManager.PriorityLevel.ControllerLoading)
    {
        GameObject prefab = (GameObject)Resources.Load("prefabs/LoadingScreenTemplate");
        m_LoadingScreenBase = (GameObject)GameObject.Instantiate(prefab);
        // Parenting under the overlay panel and then resetting scale and position places the
        // prefab in the panel's own coordinates.
        m_LoadingScreenBase.transform.parent = m_controller.m_overlayPanel.transform;
        m_LoadingScreenBase.transform.localScale = new Vector3(1, 1, 1);
        m_LoadingScreenBase.transform.localPosition = new Vector3(0, 0, 0);
        m_pnlLoading = m_LoadingScreenBase.GetComponent<UIPanel>();
        this.m_imgBackground = this.m_LoadingScreenBase.transform.Find("imgBackground").GetComponent<UITexture>();
        Resources.UnloadAsset(m_imgBackground.mainTexture);
        m_imgBackground.mainTexture = Resources.Load("Textures/" + m_imageName) as Texture;
        // The background starts stretched over the whole screen; setLoadingScreenMode later
        // resizes it to keep its aspect ratio.
        m_imgBackground.width = Screen.width;
        m_imgBackground.height = Screen.height;
        this.m_imgClearBackground = this.m_LoadingScreenBase.transform.Find("clearBackground").GetComponent<UITexture>();
        this.m_bottomBase = this.m_LoadingScreenBase.transform.Find("bottomBanner").gameObject;
        this.m_imgBottomBannerLeft = this.m_bottomBase.transform.Find("imgBottomBannerLeft").GetComponent<UISprite>();
        this.m_imgBottomBannerRight = this.m_bottomBase.transform.Find("imgBottomBannerRight").GetComponent<UISprite>();
        this.m_topBase = this.m_LoadingScreenBase.transform.Find("topBanner").gameObject;
        this.m_imgTopBannerLeft = this.m_topBase.transform.Find("imgTopBannerLeft").GetComponent<UISprite>();
        this.m_imgTopBannerRight = this.m_topBase.transform.Find("imgTopBannerRight").GetComponent<UISprite>();
        this.m_imgTitle = this.m_LoadingScreenBase.transform.Find("imgTitle").gameObject;
        this.m_rootlblTips = this.m_LoadingScreenBase.transform.Find("rootlblTips").gameObject;
        this.m_lblTips = this.m_rootlblTips.transform.Find("lblTips").gameObject.GetComponent<UILabel>();
        this.m_imgTipsLeft = this.m_rootlblTips.transform.Find("imgTipsLeft").gameObject.GetComponent<UISprite>();
        this.m_imgTipsRight = this.m_rootlblTips.transform.Find("imgTipsRight").gameObject.GetComponent<UISprite>();
        this.m_rootLblUpdateDetails = this.m_LoadingScreenBase.transform.Find("rootUpdateDetails").gameObject;
        this.m_lblUpdateDetails = this.m_rootLblUpdateDetails.transform.Find("lblUpdateDetails").gameObject.GetComponent<UILabel>();
        // The logo root is found with a recursive search, unlike the direct-child lookups above.
        this.m_rootLoadingLogo = CUtilities.RecursiveFind(m_LoadingScreenBase, "rootLoadingLogo");
        this.m_loadingLogoAnchor = this.m_rootLoadingLogo.GetComponent<UIAnchor>();
        this.m_imgLoadingLogo = this.m_rootLoadingLogo.transform.Find("imgLogo").GetComponent<UISprite>();
        this.m_imageName = image;
        // resize comes last because it uses every widget cached above.
        this.resize();
    }

    internal LoadingScreenMode getLoadingScreenMode()
    {
        return this.m_LoadingScreenMode;
    }

    internal string ImageName
    {
        get { return m_imageName; }
    }

    /// <summary>
    /// Sizes the overlay parts from the current screen. Banner heights come from integer division:
    /// at 1136x640 the top banner is 640 / 10 = 64 pixels and the bottom banner 1136 / 7 = 162.
    /// Each banner half keeps its sprite's aspect ratio plus a small overlap.
    /// </summary>
    private void resize()
    {
        float minScreenDimension = Screen.height;
        if (minScreenDimension > Screen.width)
        {
            minScreenDimension = Screen.width;
        }
        CController.resizeObject(this.m_rootLblUpdateDetails);
        CController.resizeObject(this.m_rootLoadingLogo);
        m_imgClearBackground.width = Screen.width;
        m_imgClearBackground.height = Screen.height;

        float topBanner = (Screen.height / 10);
        float bottomBanner = (Screen.width / 7);
        // Width and ratio are read before the height is overwritten, and the right half reuses
        // them so both halves match. With a 100x50 sprite and a 64-pixel banner, the ratio is 1.28
        // and the width 130. On a screen 1136 wide that is under 568, so it becomes 570.
        int width = this.m_imgTopBannerLeft.width;
        float heightRatio = (topBanner / this.m_imgTopBannerLeft.height);
        this.m_imgTopBannerLeft.height = (int)topBanner;
        this.m_imgTopBannerLeft.width = (int)(heightRatio * width) + 2;
        if (m_imgTopBannerLeft.width < Screen.width / 2)
        {
            this.m_imgTopBannerLeft.width = Screen.width / 2 + 2;
        }
        CUtilities.logDebug("Width of HALF the top banner = " + m_imgTopBannerLeft.width);

        this.m_imgTopBannerRight.height = (int)topBanner;
        this.m_imgTopBannerRight.width = (int)(heightRatio * width) + 2;
        if (m_imgTopBannerRight.width < Screen.width / 2)
        {
            this.m_imgTopBannerRight.width = Screen.width / 2 + 2;
        }
        // The bottom halves get the same treatment, with a 4-pixel overlap and no minimum width.
        width = this.m_imgBottomBannerLeft.width;
        heightRatio = (bottomBanner / this.m_imgBottomBannerLeft.height);
        this.m_imgBottomBannerLeft.height = (int)bottomBanner;
        this.m_imgBottomBannerLeft.width = (int)(heightRatio * width) + 4;
        this.m_imgBottomBannerRight.height = (int)bottomBanner;
        this.m_imgBottomBannerRight.width = (int)(heightRatio * width) + 4;


        // Tips span three quarters of the screen, split across the left and right images: at 1136
        // wide that is 852, or 426 per half, with a label 847 wide. Their height is four fifths of
        // the bottom banner but never under 64.
        int tipLengthOnScreen = (Screen.width / 4) * 3;
        float tipsHeight = this.m_imgBottomBannerLeft.height / 5f * 4;
        if (tipsHeight < 64)
        {
            tipsHeight = 64;
        }
        m_imgTipsLeft.width = tipLengthOnScreen / 2;
        m_imgTipsLeft.height = (int)tipsHeight;
        m_imgTipsRight.width = tipLengthOnScreen / 2;
        m_imgTipsRight.height = (int)tipsHeight;
        Vector3 lengths = this.m_lblTips.transform.localScale;
        // Applies the shared UI scaling factor on top of the label's current scale.
        m_lblTips.transform.localScale = new Vector3(lengths.x * CController.m_uiScaling, lengths.y * CController.m_uiScaling, lengths.z * CController.m_uiScaling);
        m_lblTips.width = m_imgTipsLeft.width * 2 - 5;
        Vector2 imageSizeTL = new Vector2(m_imgTitle.GetComponent<UITexture>().width, m_imgTitle.GetComponent<UITexture>().height);
        // Sets the title to half the screen width and scales its height by the same factor,
        // keeping its aspect ratio.
        int newX = (Screen.width / 2) * 1;
        float scale = newX / imageSizeTL.x;
        m_imgTitle.GetComponent<UITexture>().width = newX;
        m_imgTitle.GetComponent<UITexture>().height = (int)(scale * imageSizeTL.y);
    }

    internal LoadingScreenMode getMode()
    {
        return this.m_LoadingScreenMode;
    }

    /// <summary>
    /// Switches the visible parts for the given mode and loads that mode's background. A mode with
    /// no case here only updates the stored mode.
    /// </summary>
    internal void setLoadingScreenMode(LoadingScreenMode screenMode)
    {
        CUtilities.logDebug("Setting up loading screen: " + screenMode);
        CUtilities.logDebug("The screen width = " + Screen.width + " | The screen height = " + Screen.height);

        // Uses the shorter side as the height. When the screen reports portrait, the two values
        // are swapped so the sizing below always works in landscape.
        int newheight = Screen.height;
        int neww = Screen.width;
        if (Screen.width < Screen.height)
        {
            CUtilities.logDebug("DIMENSIONS WRONG - Switching height for width and vice versa");
            newheight = neww;
            neww = Screen.height;
        }
        this.m_LoadingScreenMode = screenMode;
        switch (screenMode)
        {
            case LoadingScreenMode.Preload:
            case LoadingScreenMode.InterScreen:
                //Load background
                Resources.UnloadAsset(this.m_imgBackground.mainTexture);
                this.m_imgBackground.mainTexture = Resources.Load("Textures/" + this.m_imageName) as Texture;
                // Sizes the background to the screen height while keeping a 960x640 aspect. At 750
                // pixels high the ratio is 1.171875 and the width 1125.
                Vector2 backgroundSize = new Vector2(960, 640);
                float ratio = newheight / backgroundSize.y;
                this.m_imgBackground.height = newheight;
                this.m_imgBackground.width = (int)(backgroundSize.x * ratio);
                //turn off other stuff
                enableBanners(false);
                enableTitleImage(false);
                enableLoadingLogo(false);
                enableTips(false);
                enableLblUpdateDetails(false);
                this.m_tipsEnabled = false;
                this.m_patchTipsEnabled = false;
                break;
            case LoadingScreenMode.LevelLoad:
                Vector2 backgroundSizeT = new Vector2(1024, 576);
                float ratioT = newheight / backgroundSizeT.y;
                this.m_imgBackground.height = newheight;
                this.m_imgBackground.width = (int)(backgroundSizeT.x * ratioT);
                // Random.Range with int arguments excludes the upper bound, so this picks 1, 2 or
                // 3 and loads the matching numbered texture.
                int r = UnityEngine.Random.Range(1, 4);
                Resources.UnloadAsset(this.m_imgBackground.mainTexture);
                this.m_imgBackground.mainTexture = Resources.Load("Textures/" + this.m_imageName + "_" + r) as Texture;
                //turn on required
                enableBanners(true);
                enableTitleImage(true);
                enableTips(true);
                enableLoadingLogo(true);
                setLogoPivot(UIWidget.Pivot.Left);
                // Places the logo to the right of the tips image, pivoting from its left edge.
                setLogoAnchorSide(UIAnchor.Side.Right, this.m_imgTipsRight.gameObject);
                setLogoAnchorPosition(0, 0);
                //turn off others
                enableLblUpdateDetails(false);
                this.m_tipsEnabled = true;
                this.m_patchTipsEnabled = false;
                this.m_lblTips.text = "";
                break;
            case LoadingScreenMode.Other:
                // Hides the background entirely and centres the logo slightly below the middle of
                // the panel.
                this.m_imgBackground.gameObject.SetActive(false);
                enableBanners(false);
                enableTitleImage(false);
                enableLblUpdateDetails(false);
                enableTips(false);
                enableLoadingLogo(true);
                setLogoPivot(UIWidget.Pivot.Center);
                setLogoAnchorPosition(0, -.15f);
                setLogoAnchorSide(UIAnchor.Side.Center, this.m_pnlLoading.gameObject);
                this.m_tipsEnabled = false;
                this.m_patchTipsEnabled = false;
                break;
            case LoadingScreenMode.Unpacking:
                Vector2 backgroundSizeA = new Vector2(1024, 576);
                float ratioA = newheight / backgroundSizeA.y;
                this.m_imgBackground.height = newheight;
                this.m_imgBackground.width = (int)(backgroundSizeA.x * ratioA);
                int a = UnityEngine.Random.Range(1, 4);
                Resources.UnloadAsset(this.m_imgBackground.mainTexture);
                this.m_imgBackground.mainTexture = Resources.Load("Textures/" + this.m_imageName + "_" + a) as Texture;
                // Both timers start now, so the first tip change comes after 5 seconds and the
                // first background swap after 30.
                m_backgroundNextUpdate = NetTime.Now + BACKGROUND_UPDATE_TIME;

                this.m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;

                //turn on required
                enableTitleImage(true);
                // The logo starts hidden here; the first update call in Unpacking mode turns it
                // on.
                enableLoadingLogo(false);
                setLogoPivot(UIWidget.Pivot.Left);
                setLogoAnchorSide(UIAnchor.Side.Right, this.m_imgTipsRight.gameObject);
                setLogoAnchorPosition(0, 0);
                enableLblUpdateDetails(true);
                enableTips(true);
                //turn off others
                this.m_tipsEnabled = false;
                this.m_patchTipsEnabled = true;
                // Shows the first patch tip at once, so PatchTipsText must hold at least one entry
                // in this mode.
                this.m_lblTips.text = m_controller.TipsLoader.PatchTipsText[0];
                enableBanners(true);
                break;
        }
    }

    internal bool isLoadingLogoEnabled()
    {
        return this.m_rootLoadingLogo.activeSelf;
    }

    internal void enableLoadingLogo(bool enable)
    {
        this.m_rootLoadingLogo.SetActive(enable);
    }

    internal void enableTitleImage(bool enable)
    {
        this.m_imgTitle.SetActive(enable);
    }

    internal void loadTips()
    {

    }

    /// <summary>
    /// Each tip branch runs only when its list has entries, its flag is on and the shared deadline
    /// has passed. Because a mode sets at most one flag, at most one list drives the label. Entries
    /// are picked at random, so a tip can repeat.
    /// </summary>
    internal void update()
    {
        //update tips if active
        if (this.m_controller.TipsLoader.TipsText != null && this.m_controller.TipsLoader.TipsText.Count > 0 && m_tipsEnabled &&
            NetTime.Now > m_tipsNextUpdate)
        {
            int r = CommonValues.m_rand.Next(this.m_controller.TipsLoader.TipsText.Count);
            this.m_lblTips.text = this.m_controller.TipsLoader.TipsText[r];
            m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;
        }
        if (this.m_controller.TipsLoader.PatchTipsText != null && this.m_controller.TipsLoader.PatchTipsText.Count > 0 && m_patchTipsEnabled &&
            NetTime.Now > m_tipsNextUpdate)
        {
            int r = CommonValues.m_rand.Next(this.m_controller.TipsLoader.PatchTipsText.Count);
            this.m_lblTips.text = this.m_controller.TipsLoader.PatchTipsText[r];
            m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;
        }
        if (this.m_LoadingScreenMode == LoadingScreenMode.Unpacking)
        {
            if (NetTime.Now > m_backgroundNextUpdate)
            {
                // Reads the current index from the part of the texture name after its last
                // underscore, so the loaded texture must end in _1, _2 or _3. A roll equal to the
                // current index is moved: 3 becomes 2 and anything else goes up by one. With
                // current 2 and a roll of 2 the next is 3, so the picture always changes.
                string[] imageSplit = this.m_imgBackground.mainTexture.name.Split('_');
                int currentIndex = int.Parse(imageSplit[imageSplit.Length - 1]);
                int newBackgroundIndex = UnityEngine.Random.Range(1, 4);
                if (newBackgroundIndex == currentIndex)
                {
                    if (newBackgroundIndex == 3)
                    {
                        newBackgroundIndex--;
                    }
                    else
                    {
                        newBackgroundIndex++;
                    }
                }
                Resources.UnloadAsset(this.m_imgBackground.mainTexture);
                this.m_imgBackground.mainTexture = Resources.Load("Textures/" + this.m_imageName + "_" + newBackgroundIndex) as Texture;
                m_backgroundNextUpdate = NetTime.Now + BACKGROUND_UPDATE_TIME;
            }
            if (!this.isLoadingLogoEnabled())
            {
                this.enableLoadingLogo(true);
            }
        }
    }

    internal void setLogoAnchorPosition(float X, float Y)
    {
        // NGUI treats this offset as a fraction of the anchor container's size.
        m_loadingLogoAnchor.relativeOffset = new Vector2(X, Y);
    }

    internal void setLogoAnchorSide(UIAnchor.Side newSide, GameObject newContainer)
    {
        m_loadingLogoAnchor.side = newSide;
        m_loadingLogoAnchor.container = newContainer;
    }

    internal void setLogoPivot(UIWidget.Pivot newPivot)
    {
        m_imgLoadingLogo.pivot = newPivot;
        // Puts the sprite back on its parent's origin after the pivot change, so the new pivot
        // lines up with the anchor.
        m_imgLoadingLogo.transform.localPosition = new Vector3(0, 0, 0);
    }

    internal void setlblTips(string text)
    {
        m_lblTips.text = text;
    }

    /// <summary>
    /// Switches all four banner halves together.
    /// </summary>
    internal void enableBanners(bool enable)
    {
        this.m_imgBottomBannerLeft.gameObject.SetActive(enable);
        this.m_imgTopBannerLeft.gameObject.SetActive(enable);
        this.m_imgBottomBannerRight.gameObject.SetActive(enable);
        this.m_imgTopBannerRight.gameObject.SetActive(enable);
    }

    internal void enableLblUpdateDetails(bool enable)
    {
        this.m_rootLblUpdateDetails.SetActive(enable);
    }

    public void updateUpdateDetailsText(string currentString)
    {
        m_lblUpdateDetails.text = currentString;
    }

    internal void enableTips(bool enableTipText)
    {
        this.m_rootlblTips.SetActive(enableTipText);
    }

    /// <summary>
    /// Unloads both background textures and destroys each cached component and its object. It also
    /// removes the logo's sprite animation if one is attached, then destroys the prefab root and
    /// forces a garbage collection.
    /// </summary>
    internal void Destroy()
    {
        Resources.UnloadAsset(this.m_imgBackground.mainTexture);
        UnityEngine.Object.Destroy(this.m_imgBackground);
        UnityEngine.Object.Destroy(this.m_imgBackground.gameObject);
        Resources.UnloadAsset(this.m_imgClearBackground.mainTexture);
        UnityEngine.Object.Destroy(this.m_imgClearBackground);
        UnityEngine.Object.Destroy(this.m_imgClearBackground.gameObject);
        UnityEngine.Object.Destroy(this.m_imgBottomBannerLeft);
        UnityEngine.Object.Destroy(this.m_imgBottomBannerRight);
        UnityEngine.Object.Destroy(this.m_imgBottomBannerLeft.gameObject);
        UnityEngine.Object.Destroy(this.m_imgBottomBannerRight.gameObject);
        UnityEngine.Object.Destroy(this.m_bottomBase);
        UnityEngine.Object.Destroy(this.m_imgTopBannerLeft);
        UnityEngine.Object.Destroy(this.m_imgTopBannerRight);
        UnityEngine.Object.Destroy(this.m_imgTopBannerLeft.gameObject);
        UnityEngine.Object.Destroy(this.m_imgTopBannerRight.gameObject);
        UnityEngine.Object.Destroy(this.m_topBase);
        UnityEngine.Object.Destroy(this.m_imgTitle);
        UnityEngine.Object.Destroy(this.m_imgTipsLeft);
        UnityEngine.Object.Destroy(this.m_imgTipsRight);
        UnityEngine.Object.Destroy(this.m_imgTipsLeft.gameObject);
        UnityEngine.Object.Destroy(this.m_imgTipsRight.gameObject);
        UnityEngine.Object.Destroy(this.m_lblTips);
        UnityEngine.Object.Destroy(this.m_rootlblTips);
        UnityEngine.Object.Destroy(this.m_lblUpdateDetails);
        UnityEngine.Object.Destroy(this.m_rootLblUpdateDetails);
        if (this.m_imgLoadingLogo.gameObject.GetComponent<UISpriteAnimation>() != null)
        {
            UnityEngine.Object.Destroy(m_imgLoadingLogo.gameObject.GetComponent<UISpriteAnimation>());
        }
        UnityEngine.Object.Destroy(this.m_imgLoadingLogo);
        UnityEngine.Object.Destroy(this.m_imgLoadingLogo.gameObject);
        UnityEngine.Object.Destroy(this.m_rootLoadingLogo);
        UnityEngine.Object.Destroy(this.m_LoadingScreenBase);
        System.GC.Collect();

    }

    /// <summary>
    /// Modes accepted by setLoadingScreenMode; UnInitiated has no case there and only serves as the
    /// starting value.
    /// </summary>
    public enum LoadingScreenMode
    {
        UnInitiated,
        Preload,
        Other,
        LevelLoad,
        InterScreen,
        Unpacking,
    }
}
