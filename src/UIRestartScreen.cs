/*
 * Builds a full-screen loading-style screen when the object starts. It keeps the object alive
 * across scene loads, instantiates the loading screen template under a camera in this object's
 * hierarchy, and caches the template's widgets by child name. It then sizes them to the screen and
 * hides everything except the two backgrounds. Last, it calls Application.Quit if a
 * ControllerObject exists. The remaining methods toggle, retext or move the cached widgets, so
 * they work only after Start has run.
 */
using System;
using UnityEngine;
using Random=UnityEngine.Random;

public class UIRestartScreen : MonoBehaviour
{
    //Main Control Panel
    private UIPanel  m_pnlLoading           = null;
    private GameObject m_LoadingScreenBase  = null;


    // Main background image
    private UITexture m_imgBackground       = null;

    // For letter boxing
    private UITexture m_imgClearBackground  = null;

    // Banners
    private UISprite m_imgBottomBannerLeft  = null;
    private UISprite m_imgBottomBannerRight = null;
    private UISprite m_imgTopBannerLeft     = null;
    private UISprite m_imgTopBannerRight    = null;

    // Title image
    private GameObject m_imgTitle           = null;

    // Tips display
    private GameObject m_rootlblTips        = null;
    private UILabel m_lblTips               = null;
    private UISprite m_imgTipsLeft          = null;
    private UISprite m_imgTipsRight         = null;

    // Update Details
    private GameObject m_rootLblUpdateDetails   = null;
    private UILabel m_lblUpdateDetails          = null;

    // Wait Screen
    private GameObject m_rootLoadingLogo    = null;
    private UIAnchor m_loadingLogoAnchor    = null;
    private UISprite m_imgLoadingLogo       = null;

    // Camera
    private Camera m_camera                 = null;

    // Strings
    private string m_imageName              = String.Empty;

    // Use this for initialization
    private void Start ()
    {
        // Set up the name and don't destroy on load.
        gameObject.name = "UIRestartingScreen";
        // Keeps this object when new scenes load, so the screen stays up while other scenes
        // change.
        DontDestroyOnLoad(gameObject);
        
        // Load the template that is defined in the prefab.
        GameObject resource = (GameObject) Resources.Load("prefabs/LoadingScreenTemplate");
        // The template is instantiated rather than used directly; the internal Destroy method
        // removes this instance.
        this.m_LoadingScreenBase = (GameObject)Instantiate(resource);
        
        // Set up the camera !
        GameObject camera = CUtilities.RecursiveFind(gameObject, "UIRestartingScreenCamera");
        // The camera must be found under this object with that exact name, because the template is
        // parented to it below.
        m_camera = camera.GetComponent<Camera>();
        
        // Used only to build the background texture path Textures/CH_loading_screen.
        this.m_imageName = "CH_loading_screen";
        
        // Parenting to the camera with unit scale and zero offset places the template at the
        // camera's origin.
        m_LoadingScreenBase.transform .parent        = camera.transform;
        m_LoadingScreenBase.transform .localScale    = new Vector3(1.0f, 1.0f, 1.0f);
        m_LoadingScreenBase.transform .localPosition = new Vector3(0.0f, 0.0f, 0.0f);
    
        // Top control panel
        this.m_pnlLoading           = m_LoadingScreenBase.GetComponent<UIPanel>();
        
        // background image.
        m_imgBackground             = m_LoadingScreenBase.transform.Find("imgBackground")       .GetComponent<UITexture>();
        // Resources.Load returns null for a missing texture, which leaves the background without
        // one.
        m_imgBackground.mainTexture = Resources.Load("Textures/" + m_imageName) as Texture;
        
        // clear background image.
        m_imgClearBackground = m_LoadingScreenBase.transform.Find("clearBackground").GetComponent<UITexture>();
        
        //bottom Banner
        GameObject bottomBanner         = m_LoadingScreenBase.transform.Find("bottomBanner").gameObject;
        // These lookups use direct child names. Transform.Find returns null for a missing child,
        // and the GetComponent call on that null then throws, so the template must contain every
        // name used here.
        m_imgBottomBannerLeft           = bottomBanner.transform        .Find("imgBottomBannerLeft")    .GetComponent<UISprite>();
        m_imgBottomBannerRight          = bottomBanner.transform        .Find("imgBottomBannerRight")   .GetComponent<UISprite>();

        // Top Banner.
        GameObject topBanner            = m_LoadingScreenBase.transform.Find("topBanner").gameObject;
        m_imgTopBannerLeft              = topBanner.transform           .Find("imgTopBannerLeft")       .GetComponent<UISprite>();
        m_imgTopBannerRight             = topBanner.transform           .Find("imgTopBannerRight")      .GetComponent<UISprite>();
        
        // Title image.
        m_imgTitle                 = m_LoadingScreenBase.transform.Find("imgTitle")         .gameObject;
        
        // Tips,
        m_rootlblTips              = m_LoadingScreenBase.transform.Find("rootlblTips")      .gameObject;
        m_lblTips                  = m_rootlblTips.transform       .Find("lblTips")         .gameObject.GetComponent<UILabel>();
        m_imgTipsLeft              = m_rootlblTips.transform       .Find("imgTipsLeft")     .gameObject.GetComponent<UISprite>();
        m_imgTipsRight             = m_rootlblTips.transform       .Find("imgTipsRight")    .gameObject.GetComponent<UISprite>();
        m_rootLblUpdateDetails     = m_LoadingScreenBase.transform.Find("rootUpdateDetails").gameObject;
        m_lblUpdateDetails         = m_rootLblUpdateDetails.transform.Find("lblUpdateDetails").gameObject.GetComponent<UILabel>();
        
        
        // Loading logo.
        m_rootLoadingLogo          = CUtilities.RecursiveFind(m_LoadingScreenBase, "rootLoadingLogo");
        // The logo root was found at any depth, unlike the direct-child lookups above; its anchor
        // and image are then taken from it.
        m_loadingLogoAnchor        = m_rootLoadingLogo.GetComponent<UIAnchor>();
        m_imgLoadingLogo           = m_rootLoadingLogo.transform.Find("imgLogo") .GetComponent<UISprite>();
        
        // Scale everything based on screen size.
        resize();
        
        // Turn off the tips, banners and any other GUI that should not be displayed.
        m_imgBackground.gameObject      .SetActive(true);
        // Sizing is done before hiding, so widgets that are enabled later already have their
        // screen-based sizes.
        enableBanners                   (false);
        enableTitleImage            (false);
        enableLblUpdateDetails      (false);
        enableTips                  (false);
        enableLoadingLogo           (false);

        // Turn on the background last.
        m_imgClearBackground.gameObject.SetActive(true);

        m_camera. enabled = true;
        
        try
        {
            // GameObject.Find returns null when no ControllerObject exists, so GetComponent throws
            // and the catch skips the quit. When the object exists, the application quits.
            CController controller = GameObject.Find("ControllerObject").GetComponent<CController>();
                    
            Application.Quit();
        }
        catch(Exception err)
        {
            // Not handling because there was no controller present so it is probably downloading the assets at the moment.
        }
    }
        
    void resize()
    {
        // Resize based around dimensions and aspect ratio.
        float theImageScale = Screen.height;
        // Holds the smaller screen dimension, for example 640 on a 960x640 screen.
        if(theImageScale > Screen.width)
        {
            theImageScale = Screen.width;
        }
        
        // Both roots go through CController's static resizeObject helper instead of the manual
        // sizing below.
        CController.resizeObject(m_rootLblUpdateDetails);
        CController.resizeObject(m_rootLoadingLogo);

        // Letter boxing.
        m_imgClearBackground.width  = Screen.width;
        m_imgClearBackground.height = Screen.height;

        // Find the aspect ratio of the top banner and scale accordingly.
        float newHeight     = (Screen.height / 10);
        float newWidth      = (Screen.width  / 7);
        float oldWidth      = m_imgTopBannerLeft.width; 
        // Ratio of the new height to the sprite's current height; the width is scaled by the same
        // ratio to keep its shape, then 2 pixels are added. Example: a 100x32 sprite on a 640-high
        // screen gets ratio 2 and becomes 202x64.
        float aspectRatio   = newHeight / m_imgTopBannerLeft.height;
        
        //TopBanner.
        m_imgTopBannerLeft.height   = (int) newHeight;
        m_imgTopBannerLeft.width    = (int) (aspectRatio * oldWidth) + 2;
        // Each top piece is widened to at least half the screen plus 2, so the two pieces together
        // are at least the screen width; on a 960-wide screen that is 482.
        if(m_imgTopBannerLeft.width < Screen.width / 2)
        {
            m_imgTopBannerLeft.width = (int)Screen.width / 2 + 2;
        }
        
        m_imgTopBannerRight.height  = (int) newHeight;
        // Reuses the left sprite's old width and ratio, so both top pieces end up the same size.
        m_imgTopBannerRight.width   = (int) (aspectRatio * oldWidth) + 2;
        if(m_imgTopBannerRight.width < Screen.width / 2)
        {
            m_imgTopBannerRight.width = (int)Screen.width / 2 + 2;
        }

        // Bottom Banner.
        oldWidth                    = m_imgBottomBannerLeft.width; 
        // The bottom height comes from newWidth, a seventh of the screen width, not from
        // newHeight. On a 960-wide screen that is 137, so a 64x40 sprite becomes 137 high and 223
        // wide (64 times 3.425, truncated, plus 4).
        aspectRatio                 = newWidth / m_imgBottomBannerLeft.height;
        m_imgBottomBannerLeft.height= (int)newWidth;
        m_imgBottomBannerLeft.width = (int)(aspectRatio * oldWidth) + 4;

        m_imgBottomBannerRight.height= (int) newWidth;
        // The right piece reuses the left piece's ratio and old width; unlike the top banner, the
        // bottom pieces have no minimum width.
        m_imgBottomBannerRight.width = (int) (aspectRatio * oldWidth) + 4;


        // Main image.
        Vector2 standardCorrectedResolution = new Vector2(960, 640);
        // Scales a 960x640 reference to the screen height, keeping its 3:2 shape. On a 1024x768
        // screen the ratio is 1.2, giving a 1152-wide background that is wider than the screen.
        aspectRatio = Screen.height / standardCorrectedResolution.y;
        
        m_imgBackground.height      = Screen.height;
        m_imgBackground.width       = (int) (standardCorrectedResolution.x * aspectRatio);
        
        //Tips.
        int tipsWidth               = Screen.width / 4 * 3;     
        // Reads the bottom banner height set above, so this must stay after that block. The tip
        // images are four fifths of it, but at least 64 high, and each takes half of tipsWidth,
        // which is three quarters of the screen width in integers (960 gives 720, so 360 each).
        float imgTipHeight          = m_imgBottomBannerLeft.height / 5.0f * 4.0f;
        if(imgTipHeight < 64)
        {
            imgTipHeight = 64;
        }
        m_imgTipsLeft.width         = tipsWidth / 2;
        m_imgTipsLeft.height        = (int)imgTipHeight;
        
        m_imgTipsRight.width        = tipsWidth / 2;
        m_imgTipsRight.height       = (int)imgTipHeight;
        
        Vector3 whatNow = m_lblTips.transform.localScale;
        
        // Multiplies the label's current scale by the UI scaling factor, so each call to resize
        // would compound it; Start calls resize once.
        m_lblTips.transform.localScale = new Vector3(whatNow.x * CController.m_uiScaling, whatNow.y * CController.m_uiScaling, whatNow.z * CController.m_uiScaling);
        // The label spans both tip images less 5 pixels, for example 2 times 360 minus 5, which is
        // 715.
        m_lblTips.width             = m_imgTipsLeft.width * 2 - 5;
        
        // Title Image.
        // Scale to last image size.
        Vector2 theImageSize = new Vector2((float)m_imgTitle.GetComponent<UITexture>().width, (float)m_imgTitle.GetComponent<UITexture>().height);
        // The title takes half the screen width in integers, with its height scaled by the same
        // factor; on a 960-wide screen a 240x100 title becomes 480x200.
        int newTitleWidth = Screen.width / 2 * 1;
        float newTitleScaleFactor = newTitleWidth / theImageSize.x;
        m_imgTitle.GetComponent<UITexture>().width = newTitleWidth;
        m_imgTitle.GetComponent<UITexture>().height = (int)(newTitleScaleFactor * theImageSize.y);
        
        // Set the clipping area for all screens.
        m_pnlLoading.clipRange = new Vector4(0.0f, 0.0f, (float)Screen.width, (float)Screen.height);
    }
    
    // Update is called once per frame
    private void Update ()
    {
    }
    
    internal bool isLoadingLogoEnabled()
    {
        // Reports the root's own active flag, which can be true while a hidden parent still keeps
        // it from showing.
        return m_rootLoadingLogo.activeSelf;
    }
    
    internal void enableLoadingLogo(bool enable)
    {
        m_rootLoadingLogo.SetActive(enable);
    }
    
    internal void enableTitleImage(bool enable)
    {
        m_imgTitle.SetActive(enable);
    }
    
    internal void loadTips()
    {
        
    }
    
    internal void setLogoAnchorPosition(float X, float Y)
    {
        // X and Y are stored unchanged as the anchor's relative offset.
        m_loadingLogoAnchor.relativeOffset = new Vector2(X, Y);
    }
    
    internal void setLogoAnchorSide(UIAnchor.Side newSide, GameObject newContainer)
    {
        // Side and container are set together, so the anchor is retargeted in one call.
        m_loadingLogoAnchor.side        = newSide;
        m_loadingLogoAnchor.container   = newContainer;
    }
    
    internal void setLogoPivot(UIWidget.Pivot newPivot)
    {
        m_imgLoadingLogo.pivot = newPivot;
        // After the pivot changes, the image is moved back to its parent's origin, so the new
        // pivot point sits at the anchored position.
        m_imgLoadingLogo.transform.localPosition = Vector3.zero;
    }
    
    internal void setlblTips(string text)
    {
        m_lblTips.text = text;
    }
    
    internal void enableBanners(bool enable)
    {
        // All four banner pieces toggle together; resize sized them whether or not they are shown.
        m_imgBottomBannerLeft   .gameObject.SetActive(enable);
        m_imgTopBannerLeft      .gameObject.SetActive(enable);
        m_imgBottomBannerRight  .gameObject.SetActive(enable);
        m_imgTopBannerRight     .gameObject.SetActive(enable);
        
    }
    
    internal void enableLblUpdateDetails(bool enable)
    {
        m_rootLblUpdateDetails.SetActive(enable);
    }
    
    public void updateUpdateDetailsText(string currentString)
    {
        // The text is set even while the update details root is hidden, so it is current when that
        // root is enabled.
        m_lblUpdateDetails.text = currentString;
    }
    
    
    
    internal void enableTips(bool enableTipText)
    {
        m_rootlblTips.SetActive(enableTipText);
    }
    
    internal void Destroy()
    {
        // Destroys only the instantiated template; this object, kept through DontDestroyOnLoad,
        // remains.
        Destroy(m_LoadingScreenBase);
    }
}
