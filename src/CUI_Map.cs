/*
 * Drives a pannable, zoomable map screen. Awake loads the current zone's map texture, builds
 * zone-link and waypoint buttons from the map's points, and adds icons for NPCs that have an
 * active connection type, plus a player marker and an animated help marker; it then zooms out
 * fully and centres on the player. Every frame, Update turns mouse drags, one-finger drags,
 * two-finger pinches and PageUp/PageDown into movePanel and setScale calls, then repositions the
 * NPC icons and the help marker. All markers sit under m_scrollingArea, so one transform moves and
 * scales them together, while setScale counter-scales each marker. Button clicks arrive in
 * buttonPressed, which switches the displayed zone or raises fast-travel popups.
 */
using UnityEngine;
using MapLinkOrientation = CSRetroMapLayout.MapLinkOrientation;
using System;
using System.Collections.Generic;

class CUI_Map : MonoBehaviour
{
    /// <summary>
    /// Horizontal offset applied to the clip rectangle's centre, to both horizontal pan limits in
    /// movePanel, and to the scrolling area's starting x in Awake; yclipOffset only shifts the clip
    /// rectangle vertically.
    /// </summary>
    private const float xclipOffset = -10;
    private const float yclipOffset = -5;

    private CGame m_game;
    private Camera m_mapCamera;

    private CPlayableCharacter m_thePlayer;

    private GameObject m_playerIcon;

    private GameObject m_ImgMap;
    private GameObject m_scrollingArea;
    private UIPanel m_pnlClipped;
    private UITexture m_ImgMapTexture;

    private GameObject m_btnMapZoneLinkTopTemplate;
    private GameObject m_btnMapZoneLinkBottomTemplate;
    private GameObject m_btnWaypointTopLeftTemplate;
    private GameObject m_btnWaypointTopTemplate;
    private GameObject m_btnWaypointTopRightTemplate;
    private GameObject m_btnWaypointBottomLeftTemplate;
    private GameObject m_btnWaypointBottomTemplate;
    private GameObject m_btnWaypointBottomRightTemplate;

    private CMapManager m_mapManager;

    private GameObject m_btnBack;

    /// <summary>
    /// Buttons built by loadMap for the displayed map; DestroyObjects empties both lists before
    /// each rebuild.
    /// </summary>
    private List<CBtnMapZoneLink> m_mapLinks = new List<CBtnMapZoneLink>();
    private List<CBtnWaypoint> m_mapWaypoints = new List<CBtnWaypoint>();

    private UIAtlas m_mapAtlas;
    /// <summary>
    /// Finger IDs persist across frames while touch indices do not, so these are stored as IDs; -1
    /// means no finger is assigned.
    /// </summary>
    private int m_primaryTouchFingerID = -1;
    private int m_secondaryTouchFingerID = -1;

    private bool m_primaryTouchDown = false;
    private bool m_secondaryTouchDown = false;

    /// <summary>
    /// Set while the left mouse button is held on non-mobile platforms; m_lastdragx and m_lastdragy
    /// hold the previous frame's pointer position for computing drag deltas.
    /// </summary>
    public bool m_mouseDown = false;
	public float m_lastdragx;
	public float m_lastdragy;

    /// <summary>
    /// Uniform scale of m_scrollingArea. It starts from CController.m_uiScaling, is replaced by
    /// ZoomOutFully, and is then kept by setScale within [m_widthClipped / m_mapWidth, 2].
    /// </summary>
    private float m_mapScale = 1;
    /// <summary>
    /// Finger distance from the previous pinch frame; each frame's zoom factor is the new distance
    /// divided by this value.
    /// </summary>
    private float m_oldPinchDistance = 0;
    private float m_widthClipped = 0;
    private float m_heightClipped = 0;
    /// <summary>
    /// Width of the map widget, read once in Awake; it sets the zoom floor and both pan ranges.
    /// </summary>
    private float m_mapWidth = 0;

    /// <summary>
    /// Current local position of m_scrollingArea, written back through movePanel so it stays
    /// clamped.
    /// </summary>
    public float m_panelx = 0;
    public float m_panely = 0;

    private bool m_bFirstUpdate = true;

    /// <summary>
    /// Icons for NPCs, matched to NPCs by server ID; the help icon is held separately in
    /// m_helpIcon.
    /// </summary>
    private List<CHUDIcon> m_mapIcons = new List<CHUDIcon>();
    private int m_iconDepth = 1;
    // mob icons are 40 px at origin
    private static float MOB_ICON_SIZE = 40;
    private CHUDIcon m_helpIcon = null;

    /// <summary>
    /// Copy of the game's mob list taken in Awake; later changes to the game's list do not reach
    /// it.
    /// </summary>
    private List<CBasicNPC> m_allNPCs;

    private int m_totalItems = 0;
    /// <summary>
    /// Computed once in Awake. It is true when the inventory holds more items than the fast-travel
    /// limit, e.g. 12 items against a limit of 10, and false at exactly 10.
    /// </summary>
    private bool m_bOverEncumbered = false;
    private int m_itemLimit = 0;
    /// <summary>
    /// Whether the inventory held an item of inventory ID type 5 when Awake ran.
    /// </summary>
    private bool m_hasTeleportToken = false;

    /// <summary>
    /// Screen position of the scrolling finger in the previous frame; only meaningful while
    /// scrolling is true.
    /// </summary>
    private float m_oldTouchX;
    private float m_oldTouchY;

    private Boolean scrolling;

    // new UI
    private void Awake()
    {
        
        m_mapCamera = CUtilities.RecursiveFind(gameObject, "MapCamera").GetComponent<Camera>();


        m_ImgMap = GameObject.Find("imgMap");
        m_scrollingArea = GameObject.Find("ScrollingArea");
 
        m_pnlClipped = GameObject.Find("pnlClipped").GetComponent<UIPanel>();
        if (m_pnlClipped != null)
        {
            // Screen.width / 16 is integer division, so a 1280x720 screen gives a 1200 by 576 clip
            // area (1280 - 80, 720 - 144). movePanel and setScale read these sizes, so they must
            // be set before any zoom or pan.
            m_widthClipped = Screen.width - (Screen.width / 16);
            m_heightClipped = Screen.height - (Screen.height / 5);
            m_pnlClipped.clipRange = new Vector4(xclipOffset, yclipOffset, m_widthClipped, m_heightClipped);
        }

        m_ImgMapTexture = m_ImgMap.GetComponent<UITexture>();

        // Prefabs are loaded once here; loadMap picks one per map point by its orientation and
        // hands it to CBtnMapZoneLink or CBtnWaypoint.
        m_btnMapZoneLinkTopTemplate = (GameObject)Resources.Load("Maps/btnZoneLinkT");
        m_btnMapZoneLinkBottomTemplate = (GameObject)Resources.Load("Maps/btnZoneLinkB");
        m_btnWaypointTopLeftTemplate = (GameObject)Resources.Load("Maps/btnWaypointTL");
        m_btnWaypointTopTemplate = (GameObject)Resources.Load("Maps/btnWaypointT");
        m_btnWaypointTopRightTemplate = (GameObject)Resources.Load("Maps/btnWaypointTR");
        m_btnWaypointBottomLeftTemplate = (GameObject)Resources.Load("Maps/btnWaypointBL");
        m_btnWaypointBottomTemplate = (GameObject)Resources.Load("Maps/btnWaypointB");
        m_btnWaypointBottomRightTemplate = (GameObject)Resources.Load("Maps/btnWaypointBR");

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        // The back button's sprite atlas is reused for every NPC icon and for the help icon.
        UISprite icon = m_btnBack.GetComponentInChildren<UISprite>();
        m_mapAtlas = icon.atlas;

        try
        {
            // If GameController or its CGame component is missing, the exception is swallowed,
            // m_game stays null and the game-dependent block below is skipped.
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Map = this;
            m_mapScale = CController.m_uiScaling;
        }
        catch (Exception)
        {

        }


        

        if (m_game != null)
        {
            m_mapManager = m_game.m_mapManager;

            // loadMap must run before any icon is created, because it sets the current map and the
            // texture that the world-to-map conversion reads.
            loadMap(m_game.m_zone);
            m_allNPCs = new List<CBasicNPC>(m_game.GetBasicMobs());
            // Icons created here already exist when ZoomOutFully runs below, so its setScale call
            // sizes them.
            UpdateMapIcon();

            m_thePlayer = m_game.GetPlayer();

            // Adds one per inventory entry, so m_totalItems ends equal to the item list's count.
            for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
            {
                m_totalItems++;
            }

            int limit = m_game.GetPlayer().CharacterData.CharacterDetails.GetFastTravelLimit();

            if (m_totalItems > limit)
            {
                m_bOverEncumbered = true;
            }
            else
            {
                m_bOverEncumbered = false;
            }

            m_itemLimit = limit;

            // Only the presence of the type 5 item is recorded here; buttonPressed fetches the
            // item again for its name.
            if (m_game.m_playersInvent.GetItemOfInventoryIDType(5) == null)
            {
                m_hasTeleportToken = false;
            }
            else
            {
                m_hasTeleportToken = true;
            }
        }

        // Must be set before ZoomOutFully, which does nothing while this is 0.
        m_mapWidth = m_ImgMapTexture.width;

        // No earlier step of Awake assigns m_playerIcon, so the else branch runs and the scrolling
        // area starts at the horizontal clip offset.
        if (m_playerIcon != null)
        {
        }
        else
        {
            m_scrollingArea.transform.localPosition = new Vector3(xclipOffset,0,0);
        }



        // The help marker starts hidden, and UpdatePlayerHelp positions and shows it. The added
        // animation cycles through the atlas sprites whose names start with the prefix, at two
        // frames per second.
        m_helpIcon = new CHUDIcon("charstat_help0", m_scrollingArea, null, null, SII_TYPE.SII_NONE, MOB_ICON_SIZE, m_mapAtlas, m_iconDepth);
        m_helpIcon.SetActive(false);
        UISpriteAnimation anim = m_helpIcon.BackgroundObject.AddComponent<UISpriteAnimation>();
        anim.namePrefix = "charstat_help";
        anim.framesPerSecond = 2;

        // The order matters: ZoomOutFully sets m_mapScale, CenterOnPlayer multiplies by it to get
        // the pan, and AddPlayerToMap sizes the new marker from it.
        resize();
        
        ZoomOutFully();
        
        CenterOnPlayer();
        
        AddPlayerToMap();
    }

    private void resize()
    {
        // Only the back button is adapted to the screen here; the map itself is sized through the
        // clip range and setScale.
        CController.resizeObject(m_btnBack);
    }

    private void EnableCameras()
    {
        // Called only from the first Update, after Awake has built the map.
        m_mapCamera.enabled = true;
    }

    /// <summary>
    /// Handles input each frame in a fixed order: keyboard zoom, one-time first-frame setup, mouse
    /// drag, then finger tracking. Finger tracking keeps a primary and a secondary finger ID across
    /// frames, scrolls with one finger and pinch-zooms with two. Icons are repositioned last.
    /// </summary>
    private void Update()
    {
        
        // if we arent on motile, check for mouse scroll input.
        if (!CUtilities.isMobile())
        {
            updateInput();
        }

        //Fix Camera Bug
        if (m_bFirstUpdate)
        {
            // Runs once: enabling the map camera, reporting the Map screen as loaded, and
            // activating the HUD switch menu all wait until the first frame.
            EnableCameras();

            m_game.screenFinishedLoading(CGame.GameScreen.Map);

            m_game.m_hud.m_SwitchHud.setSwitchMenuToActive(true);

            m_bFirstUpdate = false;
        }

        // Index in Input.touches of the primary finger for this frame, or -1 when there is none.
        int touch1 = -1;

        // If we are on the editor, check for mouse input to control panning.
        if (Application.platform != RuntimePlatform.Android
            && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // While the button stays held, each frame passes the pointer's movement since the last
            // frame to movePanel, e.g. a move from x 400 to x 430 pans 30 units right. Releasing
            // the button ends the drag.
            if (m_mouseDown == true)
            {
                if (!Input.GetMouseButton(0))
                {
                    m_mouseDown = false;
                }
                else
                {
                    movePanel(Input.mousePosition.x - m_lastdragx,
                        Input.mousePosition.y - m_lastdragy);

                    m_lastdragx = Input.mousePosition.x;
                    m_lastdragy = Input.mousePosition.y;
                }
            }

            // A new press only records the starting pointer position, so the first frame of a drag
            // moves nothing.
            if (m_mouseDown == false && Input.GetMouseButton(0) == true)
            {
                m_primaryTouchDown = true;

                m_mouseDown = true;

                m_lastdragx = Input.mousePosition.x;
                m_lastdragy = Input.mousePosition.y;
            }
        }

        // check primary touch
        if (m_primaryTouchDown)
        {
            // get what touch index the finger is at.
            touch1 = getTouchWithFingerID(m_primaryTouchFingerID);

            // if the finger isnt present, it is no longer down.
            if (touch1 == -1)
            {
                // so update our state accordingly
                m_primaryTouchDown = false;
                m_primaryTouchFingerID = -1;
                // Clearing scrolling makes the next one-finger frame take a fresh starting
                // position instead of a delta from the lost finger.
                scrolling = false;
            }
            else if (m_secondaryTouchDown == false
                    // if we only have only touch on the screen, we want to scroll the map.
                    && Input.touchCount == 1)
            {
                // check if we were not scrolling at last call
                if (!scrolling)
                {
                    // if so, update our scrolling flag and the screen position of the first touch.
                    m_oldTouchX = Input.touches[touch1].position.x;
                    m_oldTouchY = Input.touches[touch1].position.y;
                    scrolling = true;
                }
                else
                {
                    // if we were already scrolling, we can calculate a delta to pass to movePanel.
                    float deltaX = Input.touches[touch1].position.x - m_oldTouchX;
                    float deltaY = Input.touches[touch1].position.y - m_oldTouchY;

                    // record the new screen position of this touch
                    m_oldTouchX = Input.touches[touch1].position.x;
                    m_oldTouchY = Input.touches[touch1].position.y;

                    // pass along the delta, which cancels the allow scrolling.
                    movePanel(deltaX, deltaY);
                }
            }
        }

        // get what touch index the second finger is at, if it is down and not the first touch
        int touch2 = -1;
        if (m_secondaryTouchDown)
        {
            touch2 = getTouchWithFingerID(m_secondaryTouchFingerID);
            // if second finger is gone, secondary touch is no longer down.
            if (touch2 == -1)
            {
                m_secondaryTouchDown = false;
                m_secondaryTouchFingerID = -1;            
            }
        }

        // if primary touch is not there, but secondary is, set the touch back to primary.
        // this would happen when the player is rotating their fingers past each other.
        if (!m_primaryTouchDown && m_secondaryTouchDown)
        {
            // Promoting the secondary finger keeps the surviving finger in control. Because
            // scrolling was cleared when the primary finger vanished, the next drag starts from
            // that finger's current position without a jump.
            m_primaryTouchDown = true;
            touch1 = touch2;
            m_primaryTouchFingerID = m_secondaryTouchFingerID;

            m_secondaryTouchDown = false;
            m_secondaryTouchFingerID = -1;
            touch2 = -1;
        }
        
        // If those calculations didnt work out, or there were no primary yet, look.
        if (!m_primaryTouchDown)
        {
            // Takes the lowest touch index that is not the secondary finger's; with no touches the
            // loop finds nothing and the primary stays unset.
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.touches[i];

                // loop through every touch we identified, and snag the first one that isnt the same as the second one.
                if (i != touch2)
                {
                    m_primaryTouchDown = true;
                    m_primaryTouchFingerID = touch.fingerId;
                    touch1 = i;
                    break;
                }
            }
        }
        
        // If we still dont have a second touch, search these valid touch objects.
        if (!m_secondaryTouchDown)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.touches[i];

                // the primary touch will be found at touch1. we are just looking for one that isnt that one
                if (touch1 != -1 && i != touch1)
                {
                    m_secondaryTouchDown = true;
                    m_secondaryTouchFingerID = touch.fingerId;
                    touch2 = i;
                    // The starting distance becomes the baseline, so the first pinch frame
                    // compares equal and applies no zoom. Fingers 200 px apart that later move to
                    // 220 px apart zoom by 220 / 200 = 1.1.
                    m_oldPinchDistance = (Input.touches[touch2].position - Input.touches[touch1].position).magnitude;
                    break;
                }
            }
        }

        // if we have both a primary and a secondary touch, perform pinch zoom.
        if (m_primaryTouchDown && m_secondaryTouchDown)
        {
            // Only a changed distance triggers setScale, and the baseline then follows the
            // fingers, so each frame applies only its own ratio.
            float distance = (Input.touches[touch2].position - Input.touches[touch1].position).magnitude;
            if (m_oldPinchDistance != distance)
            {
                setScale(distance / m_oldPinchDistance);

                m_oldPinchDistance = distance;
            }
        }

       // Runs even without input, so icons follow NPCs that move.
       UpdateMapIcons();
    }

    /// <summary>
    /// Adds a drag delta to the pan and clamps it to half the excess of the scaled map over the
    /// clip size on each side. For example, map width 1024 at scale 1.5 with a 1200-wide clip gives
    /// (1536 - 1200) / 2 = 168, so x stays within -178..158 after the -10 offset. Calling with (0,
    /// 0) only re-clamps the current pan.
    /// </summary>
    private void movePanel(float dragx, float dragy)
    {
        m_panelx += dragx;
        //Keep Within Bounds

        float xmin = -(m_mapWidth * m_mapScale - m_widthClipped) / 2 + xclipOffset;
        float xmax = (m_mapWidth * m_mapScale - m_widthClipped) / 2 + xclipOffset;

        if (m_panelx < xmin)
        {
            m_panelx = xmin;
        }
        if (m_panelx > xmax)
        {
            m_panelx = xmax;
        }


        m_panely += dragy;

        // The vertical range is also computed from m_mapWidth, here against the clip height and
        // with no offset: with the numbers above and a 576 clip height, y stays within -480..480.
        // If the scaled width is smaller than the clip height, ymin exceeds ymax and the later
        // check leaves the pan at ymax.
        float ymin = -(m_mapWidth * m_mapScale - m_heightClipped) / 2;
        float ymax = (m_mapWidth * m_mapScale - m_heightClipped) / 2;

        if (m_panely < ymin)
        {
            m_panely = ymin;
        }
        if (m_panely > ymax)
        {
            m_panely = ymax;
        }

        m_scrollingArea.transform.localPosition = new Vector3(m_panelx, m_panely, 0);
    }

    /// <summary>
    /// Called only off mobile. A held key zooms by 1% per frame, so the zoom rate follows the frame
    /// rate, and PageUp wins when both keys are held.
    /// </summary>
    private void updateInput()
    {
        // if the page up key is down, zoom in.
        if (Input.GetKey(KeyCode.PageUp))
        {
            setScale(1.01f);

        }
        // if the page down key is down, zoom out.
        else if (Input.GetKey(KeyCode.PageDown))
        {
            setScale(0.99f);
        }

    }

    /// <summary>
    /// Multiplies the zoom by a factor and clamps it between 2 and the zoom at which the map's
    /// width equals the clip width, e.g. about 0.586 for a 1200 clip over a 2048-wide map. The
    /// result is applied to the scrolling area. Every marker gets ScalingCorrection / m_mapScale so
    /// it does not grow with the map, and the pan is re-clamped because its bounds depend on the
    /// scale.
    /// </summary>
    private void setScale(float scaleAdjust)
    {
        m_mapScale *= scaleAdjust;

        if (m_mapScale < m_widthClipped / m_mapWidth)
        {
            m_mapScale = m_widthClipped / m_mapWidth;
        }

        if (m_mapScale > 2)
        {
            m_mapScale = 2;
        }

        Vector3 vecNewScale = new Vector3(m_mapScale, m_mapScale, m_mapScale);
        m_scrollingArea.transform.localScale = vecNewScale;

        for (int i = 0; i < m_mapLinks.Count; i++)
        {
            m_mapLinks[i].setScale(CController.ScalingCorrection / m_mapScale);
        }

        for (int i = 0; i < m_mapWaypoints.Count; i++)
        {
            m_mapWaypoints[i].setScale(CController.ScalingCorrection / m_mapScale);
        }

        if (m_playerIcon != null)
        {
            m_playerIcon.transform.localScale = new Vector3(CController.ScalingCorrection / m_mapScale, CController.ScalingCorrection / m_mapScale, CController.ScalingCorrection / m_mapScale);
        }

        for (int i = 0; i < m_mapIcons.Count; i++)
        {
            // NPC icons get the same factor multiplied by MOB_ICON_SIZE, e.g. 40 at scale 1 and 20
            // at scale 2 when ScalingCorrection is 1.
            m_mapIcons[i].setScale(MOB_ICON_SIZE * CController.ScalingCorrection / m_mapScale);
        }
        if (m_helpIcon != null)
        {
            // The help marker's factor is also divided by its sprite height, e.g. a 64-high sprite
            // at scale 1.25 with correction 1 gets 40 / 64 / 1.25 = 0.5.
            float normalScale = MOB_ICON_SIZE * CController.ScalingCorrection / m_helpIcon.IconSprite.height;
            normalScale /= m_mapScale;
            m_helpIcon.RootObject.transform.localScale = new Vector3(normalScale, normalScale, 1);
        }

        movePanel(0, 0);
    }

    /// <summary>
    /// Returns false when there is no game or player, in which case loadMap creates no waypoint
    /// buttons.
    /// </summary>
    private bool KnownPoint(int pointID)
    {
        if (m_game != null && m_game.GetPlayer() != null)
        {
            return m_game.GetPlayer().KnownTeleportationPoint(pointID);
        }

        return false;
    }

    /// <summary>
    /// Destroys every link and waypoint button and empties both lists; loadMap calls it before
    /// rebuilding, and Destroy calls it during teardown.
    /// </summary>
    private void DestroyObjects()
    {
        for (int i = 0; i < m_mapLinks.Count; i++)
        {
            m_mapLinks[i].Destroy();
        }

        m_mapLinks.Clear();


        for (int i = 0; i < m_mapWaypoints.Count; i++)
        {
            m_mapWaypoints[i].Destroy();
        }

        m_mapWaypoints.Clear();
    }

    /// <summary>
    /// Does nothing when Awake found no player.
    /// </summary>
    internal void AddPlayerToMap()
    {
        if (m_thePlayer != null)
        {
            Vector3 playerPosition = m_thePlayer.GetPos();

            CreatePlayerIcon(playerPosition);
        }
    }

    /// <summary>
    /// Pans so the player's map position lands at the clip panel's origin. World x and z become a
    /// fraction of the map's extent, minus 0.5 to centre on the texture, times the texture size.
    /// With left 100, width 400 and x 400, the fraction is 0.75, which is 256 on a 1024-wide
    /// texture. The area is scaled, so the pan is the negated position times m_mapScale (-384 at
    /// scale 1.5). movePanel then clamps it, so a player near an edge is not exactly centred.
    /// </summary>
    internal void CenterOnPlayer()
    {
        if (m_thePlayer != null)
        {
            Vector3 playerPosition = m_thePlayer.GetPos();
            CMap currentMap = m_mapManager.GetCurrentMap();

            if (currentMap != null)
            {
                //Calculate Player Position
                float playerPercentX = (playerPosition.x - currentMap.m_left) / currentMap.m_Width;
                float playerPositionX = (playerPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
                float playerPercentZ = (playerPosition.z - currentMap.m_bottom) / currentMap.m_Height;
                float playerPositionZ = (playerPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;

                m_panelx = -playerPositionX * m_mapScale;
                m_panely = -playerPositionZ * m_mapScale;

                movePanel(0, 0);
            }
        }
    }

    internal void CreatePlayerIcon(Vector3 playerPosition)
    {
        // The Maps/objYouAreHere prefab is instantiated under the scrolling area and placed with
        // the same world-to-map conversion as CenterOnPlayer, so a current map is required.
        GameObject player = (GameObject)Resources.Load("Maps/objYouAreHere");

        CMap currentMap = m_mapManager.GetCurrentMap();

        float playerPercentX = (playerPosition.x - currentMap.m_left) / currentMap.m_Width;
        float playerPositionX = (playerPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float playerPercentZ = (playerPosition.z - currentMap.m_bottom) / currentMap.m_Height;
        float playerPositionZ = (playerPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;

        if (player != null)
        {
            m_playerIcon = (GameObject)Instantiate( player );
            m_playerIcon.transform.parent = m_scrollingArea.transform;

            UIPanel panel = m_playerIcon.GetComponent<UIPanel>();
            // One panel depth above the clipped panel, and z -20 compared with -1 for NPC icons;
            // the counter-scale matches setScale's.
            panel.depth = m_pnlClipped.depth + 1;

            m_playerIcon.transform.localScale = new Vector3(CController.ScalingCorrection / m_mapScale, CController.ScalingCorrection / m_mapScale, CController.ScalingCorrection / m_mapScale);
            m_playerIcon.transform.localPosition = new Vector3(playerPositionX, playerPositionZ, -20);
        }

    }

    internal void RemovePlayerIcon()
    {
        GameObject.Destroy(m_playerIcon);
        // Clearing the field stops setScale from touching the destroyed object and lets
        // AddPlayerToMap create a new marker later.
        m_playerIcon = null;
    }

    /// <summary>
    /// Creates an icon for a living NPC from its active connection type. Quest givers, quest
    /// advancers, trainers, shops and mail each get a sprite; advancers get the enemy sprite when
    /// opinion is below 50 (49 gives enemy, 50 does not). Not-yet quest givers get the grey sprite
    /// but keep type SII_NONE, and any other type creates nothing. NPCs with health 0 or less get
    /// no icon, so UpdateMapIcon tries again on its next call.
    /// </summary>
    internal void AddMobToIcons(CBasicNPC currentMob)
    {
        SII_TYPE iconType = SII_TYPE.SII_NONE;

        if (currentMob == null)
        {
            return;
        }
        
        if (currentMob == null || currentMob.m_currentHealth <= 0)
        {
            return;
        }
        else
        {
            string iconImage = null;
            int opinion = currentMob.m_opinion;

            switch (currentMob.getActiveConnectionType())
            {
                case SII_TYPE.SII_QUEST_GIVER:
                    iconImage = "map_quest";
                    iconType = SII_TYPE.SII_QUEST_GIVER;
                    break;
                case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                    iconImage = "map_quest_grey";
                    break;
                case SII_TYPE.SII_QUEST_ADVANCER:
                    if (opinion < 50)
                    {
                        iconImage = "map_enemy_quest";
                        iconType = SII_TYPE.SII_QUEST_ADVANCER;
                    }
                    else
                    {
                        iconImage ="map_quest_advance";
                        iconType = SII_TYPE.SII_QUEST_ADVANCER;
                    }
                    break;
                case SII_TYPE.SII_TRAINER:
                    iconImage = "map_trainer";
                    iconType = SII_TYPE.SII_TRAINER;
                    break;
                case SII_TYPE.SII_SHOP:
                    iconImage = "map_vendor";
                    iconType = SII_TYPE.SII_SHOP;
                    break;
                case SII_TYPE.SII_MAIL:
                    iconImage = "map_mail";
                    iconType = SII_TYPE.SII_MAIL;
                    break;
                default:
                    iconType = SII_TYPE.SII_NONE;
                    break;
            }

            if (iconImage != null)
            {
                // The position comes from m_mobData when present and otherwise from m_position;
                // UpdateMapIcons applies the same rule each frame.
                Vector3 position = currentMob.m_position;
                if (currentMob.m_mobData != null)
                {
                    position = currentMob.m_mobData.GetPos();
                }

                CreateNewImageIcon(iconImage, currentMob, position, MOB_ICON_SIZE, iconType);
            }
        }
    }

    /// <summary>
    /// Destroys and removes only the first icon whose NPC has this server ID.
    /// </summary>
    internal void RemoveMobFromIcons(int serverID)
    {
        for (int i = 0; i < m_mapIcons.Count; i++)
        {
            if (m_mapIcons[i].m_basicNPC.m_serverID == serverID)
            {
                m_mapIcons[i].Destroy();
                m_mapIcons.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// buttonPressed calls this when switching to a zone other than m_game.m_zone.
    /// </summary>
    internal void RemoveAllMobsFromIcons()
    {

        for (int i = 0; i < m_mapIcons.Count; i++)
        {
            m_mapIcons[i].Destroy();
        }

        m_mapIcons.Clear();
    }

    /// <summary>
    /// Re-picks the sprite and type for an NPC that already has an icon, using the same table as
    /// AddMobToIcons, so a change to one table needs a matching change in the other. The icon is
    /// used without a null check, so callers must ensure it exists, as UpdateMapIcon does. Unlike
    /// AddMobToIcons, an unmatched type passes a null image name to SetIconImageTo.
    /// </summary>
    internal void UpdateIcon(CBasicNPC basicNPC)
    {
        CHUDIcon icon = GetIconForServerID(basicNPC.m_serverID);
        string iconImage = null;
        SII_TYPE iconType = SII_TYPE.SII_NONE;
        int opinion = basicNPC.m_opinion;

        switch (basicNPC.getActiveConnectionType())
        {
            case SII_TYPE.SII_QUEST_GIVER:
                iconImage = "map_quest";
                iconType = SII_TYPE.SII_QUEST_GIVER;
                break;
            case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                iconImage = "map_quest_grey";
                break;
            case SII_TYPE.SII_QUEST_ADVANCER:
                if (opinion < 50)
                {
                    iconImage = "map_enemy_quest";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                else
                {
                    iconImage = "map_quest_advance";
                    iconType = SII_TYPE.SII_QUEST_ADVANCER;
                }
                break;
            case SII_TYPE.SII_TRAINER:
                iconImage = "map_trainer";
                iconType = SII_TYPE.SII_TRAINER;
                break;
            case SII_TYPE.SII_SHOP:
                iconImage = "map_vendor";
                iconType = SII_TYPE.SII_SHOP;
                break;
            case SII_TYPE.SII_MAIL:
                iconImage = "map_mail";
                iconType = SII_TYPE.SII_MAIL;
                break;
            default:
                iconType = SII_TYPE.SII_NONE;
                break;
        }

        icon.m_iconType = iconType;
        icon.SetIconImageTo(iconImage);
    }

    /// <summary>
    /// Reconciles icons with the NPC snapshot by server ID. An NPC with a connection type but no
    /// icon gets one, an icon whose NPC's type became SII_NONE is removed, and an existing pair is
    /// refreshed; an NPC with SII_NONE and no icon is left alone.
    /// </summary>
    internal void UpdateMapIcon()
    {
        for (int i = 0; i < m_allNPCs.Count; i++)
        {
            int serverID = m_allNPCs[i].m_serverID;
            CHUDIcon icon = GetIconForServerID(serverID);

            if (m_allNPCs[i].getActiveConnectionType() != SII_TYPE.SII_NONE && icon == null)
            {
                // add icon
                AddMobToIcons(m_allNPCs[i]);
            }
            else if (m_allNPCs[i].getActiveConnectionType() == SII_TYPE.SII_NONE && icon != null)
            {
                // remove icon
                RemoveMobFromIcons(serverID);
            }
            else if (m_allNPCs[i].getActiveConnectionType() != SII_TYPE.SII_NONE && icon != null)
            {
                // update icon
                UpdateIcon(m_allNPCs[i]);
            }
        }
    }

    /// <summary>
    /// Linear search over m_mapIcons; returns null when no icon matches.
    /// </summary>
    internal CHUDIcon GetIconForServerID(int serverID)
    {
        for (int i = 0; i < m_mapIcons.Count; i++)
        {
            CHUDIcon icon = m_mapIcons[i];
            if (icon.m_basicNPC.m_serverID == serverID)
            {
                return icon;
            }
        }

        return null;
    }

    /// <summary>
    /// The icon is recorded before positioning, then placed at z -1 using the same world-to-map
    /// conversion as CenterOnPlayer.
    /// </summary>
    private void CreateNewImageIcon(string iconImage, CBasicNPC basicNPC, Vector3 vectorOfMob, float iconSize, SII_TYPE iconType)
    {
        CHUDIcon icon = new CHUDIcon(iconImage, m_scrollingArea, null, basicNPC, iconType, iconSize, m_mapAtlas, m_iconDepth);
        m_mapIcons.Add(icon);

        CMap currentMap = m_mapManager.GetCurrentMap();

        float mobPercentX = (vectorOfMob.x - currentMap.m_left) / currentMap.m_Width;
        float mobPositionX = (mobPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float mobPercentZ = (vectorOfMob.z - currentMap.m_bottom) / currentMap.m_Height;
        float mobPositionZ = (mobPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;


        icon.setIconSize(iconSize *  1.0f);
        icon.setLiteralPosition(new Vector3(mobPositionX, mobPositionZ, -1));
    }

    /// <summary>
    /// Same conversion as CreateNewImageIcon; used every frame for NPC icons and for the help
    /// marker.
    /// </summary>
    private void SetIconPositionForWorldPos(CHUDIcon icon, Vector3 worldPos)
    {
        CMap currentMap = m_mapManager.GetCurrentMap();

        float mobPercentX = (worldPos.x - currentMap.m_left) / currentMap.m_Width;
        float mobPositionX = (mobPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float mobPercentZ = (worldPos.z - currentMap.m_bottom) / currentMap.m_Height;
        float mobPositionZ = (mobPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;
        
        icon.setLiteralPosition(new Vector3(mobPositionX, mobPositionZ, -1));
    }

    /// <summary>
    /// Moves each NPC icon to its NPC's current position, then refreshes the help marker; an icon
    /// without an NPC keeps its position.
    /// </summary>
    private void UpdateMapIcons()
    {
        int count = m_mapIcons.Count;
        for (int i = 0; i < count; i++)
        {
            CHUDIcon icon = m_mapIcons[i];


            CBasicNPC basicNPC = icon.m_basicNPC;
            if (basicNPC != null)
            {
                Vector3 position = basicNPC.m_position;
                if (basicNPC.m_mobData != null)
                {
                    position = basicNPC.m_mobData.GetPos();
                }

                SetIconPositionForWorldPos(icon, position);
            }


        }

        UpdatePlayerHelp();
    }

    /// <summary>
    /// Shows the help marker only while the player's help arrow is on, the displayed map is the
    /// player's zone, and HelpInfo sets its ref flag; otherwise the marker is hidden. When shown,
    /// its scale is lowered to the zoom-corrected size if it is larger, but never raised here;
    /// setScale sets it directly.
    /// </summary>
    private void UpdatePlayerHelp()
    {
        CPlayableCharacter player = m_game.GetPlayer();

        if (m_helpIcon != null && player != null)
        {
            if (player.GetHelpArrowOn()
                && m_mapManager.GetCurrentMap().m_zoneID == m_game.m_zone)
            {
                bool shouldShowHelp = false;
                Vector3 helpPosition = HelpInfo.GetHelpPosition(m_game.m_controller, player, player.GetHelpType(), player.GetHelpMobID(), ref shouldShowHelp);

                if (shouldShowHelp)
                {
                    SetIconPositionForWorldPos(m_helpIcon, helpPosition);

                    float normalScale = MOB_ICON_SIZE * CController.ScalingCorrection / m_helpIcon.IconSprite.height;
                    normalScale /= m_mapScale;

                    if (m_helpIcon.RootObject.transform.localScale.x >= normalScale)
                    {
                        m_helpIcon.RootObject.transform.localScale = new Vector3(normalScale, normalScale, 1);
                    }

                    if (!m_helpIcon.IsActive())
                    {
                        m_helpIcon.SetActive(true);
                    }
                }
                else if (m_helpIcon.IsActive())
                {
                    m_helpIcon.SetActive(false);
                }
            }
            else if (m_helpIcon.IsActive())
            {
                m_helpIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the map for a zone. It dismisses teleport popups and destroys the old buttons, then
    /// sets the manager's current map before reading it. The previous texture is unloaded before
    /// the new one is loaded.
    /// </summary>
    private void loadMap(int zone_id)
    {
        m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
        m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);

        DestroyObjects();

        m_mapManager.m_currentMap = m_mapManager.GetMapNumfromZoneID(zone_id);
        CMap map = m_mapManager.GetCurrentMap();

        string textureFilename = m_mapManager.LoadMap(zone_id);

        Resources.UnloadAsset(m_ImgMapTexture.mainTexture);
        // Resources.Load takes a path without extension, so the last four characters are dropped,
        // e.g. "name.png" becomes "Maps/name".
        m_ImgMapTexture.mainTexture = (Texture2D)Resources.Load("Maps/" + textureFilename.Substring(0, textureFilename.Length - 4));

        // Turning the widget off and on runs its disable and enable handling with the new texture.
        m_ImgMapTexture.enabled = false;
        m_ImgMapTexture.enabled = true;

        


        // Each link point becomes a zone-link button, and each stone point the player knows
        // becomes a waypoint button; other points are skipped. Both are placed by converting the
        // point's world position against the new texture's size, and both send clicks to
        // buttonPressed.
        for (int i = 0; i < map.m_mapPoints.Count; i++)
        {
            CMapPoint point = map.m_mapPoints[i];

            if (point.m_type == POINT_TYPE.POINT_LINK)
            {
                string linkName = m_game.m_controller.getZoneName(point.m_destinationZoneID);

                float mapPercentX = (point.m_x - map.m_left) / map.m_Width;
                float pointPositionX = (mapPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
                float mapPercentZ = (point.m_z - map.m_bottom) / map.m_Height;
                float pointPositionZ = (mapPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;

                GameObject newButton = null;
                // Left, right and all top orientations share the top template; the three bottom
                // orientations use the bottom one.
                switch (point.m_mappointOrientation)
                {
                    case MapLinkOrientation.TOP:
                    case MapLinkOrientation.TOP_RIGHT:
                    case MapLinkOrientation.RIGHT:
                    case MapLinkOrientation.LEFT:
                    case MapLinkOrientation.TOP_LEFT:
                        newButton = m_btnMapZoneLinkTopTemplate;
                        break;
                    case MapLinkOrientation.BOTTOM_RIGHT:
                    case MapLinkOrientation.BOTTOM:
                    case MapLinkOrientation.BOTTOM_LEFT:
                        newButton = m_btnMapZoneLinkBottomTemplate;
                        break;
                }

                CBtnMapZoneLink zoneLink = new CBtnMapZoneLink(newButton, m_scrollingArea, point.m_destinationZoneID, pointPositionX, pointPositionZ, linkName, point.m_mappointOrientation);
                m_mapLinks.Add(zoneLink);
                UIEventListener.Get(zoneLink.m_rootObject).onClick += buttonPressed;

            }
            else if (point.m_type == POINT_TYPE.POINT_STONE && KnownPoint(point.m_spawnPointID))
            {
                GameObject newButton = null;
                // Left shares the top-left template and right shares the top-right one, leaving
                // six waypoint templates.
                switch (point.m_mappointOrientation)
                {
                    case MapLinkOrientation.LEFT:
                    case MapLinkOrientation.TOP_LEFT:
                        newButton = m_btnWaypointTopLeftTemplate;
                        break;
                    case MapLinkOrientation.TOP:
                        newButton = m_btnWaypointTopTemplate;
                        break;
                    case MapLinkOrientation.TOP_RIGHT:
                    case MapLinkOrientation.RIGHT:
                        newButton = m_btnWaypointTopRightTemplate;
                        break;
                    case MapLinkOrientation.BOTTOM_LEFT:
                        newButton = m_btnWaypointBottomLeftTemplate;
                        break;
                    case MapLinkOrientation.BOTTOM:
                        newButton = m_btnWaypointBottomTemplate;
                        break;
                    case MapLinkOrientation.BOTTOM_RIGHT:
                        newButton = m_btnWaypointBottomRightTemplate;
                        break;
                }

                float mapPercentX = (point.m_x - map.m_left) / map.m_Width;
                float pointPositionX = (mapPercentX - 0.5f) * m_ImgMapTexture.mainTexture.width;
                float mapPercentZ = (point.m_z - map.m_bottom) / map.m_Height;
                float pointPositionZ = (mapPercentZ - 0.5f) * m_ImgMapTexture.mainTexture.height;

                CBtnWaypoint waypoint = new CBtnWaypoint(newButton, m_scrollingArea, point.m_spawnPointID, pointPositionX, pointPositionZ, point.m_pointName, point.m_freeTravel, point.m_mappointOrientation);
                m_mapWaypoints.Add(waypoint);
                UIEventListener.Get(waypoint.m_rootObject).onClick += buttonPressed;
            }

        }

    }

    /// <summary>
    /// Sets the smallest allowed zoom, where the map's width matches the clip width, and applies it
    /// through setScale(1), which rescales markers and re-clamps the pan. Nothing happens while
    /// m_mapWidth is 0.
    /// </summary>
    private void ZoomOutFully()
    {
        if (m_mapWidth > 0)
        {
            m_mapScale = m_widthClipped / m_mapWidth;
            setScale(1);
        }
    }

    /// <summary>
    /// Unloads the map texture, destroys the texture component and its GameObject, then the
    /// buttons. Destroy calls with an argument resolve to Unity's Object.Destroy, not to this
    /// method.
    /// </summary>
    internal void Destroy()
    {
        Resources.UnloadAsset(m_ImgMapTexture.mainTexture);
        Destroy(m_ImgMapTexture);
        Destroy(m_ImgMapTexture.gameObject);
        DestroyObjects();
    }

    /// <summary>
    /// The back button returns to the game screen and dismisses teleport popups. A zone-link button
    /// shows the linked zone's map, and a waypoint button raises a fast-travel popup.
    /// </summary>
    internal void buttonPressed(GameObject gameObject)
    {
        if (gameObject == m_btnBack)
        {
            m_game.setNextScreen(CGame.GameScreen.Game);
           
            
            m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
            m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);
        }
        for (int i = 0; i < m_mapLinks.Count; i++)
        {

            if (m_mapLinks[i].m_rootObject == gameObject)
            {
                // Holds the link's destination zone, which is compared with the player's zone once
                // the new map is loaded.
                int oldZoneID = m_mapLinks[i].m_linkID;

                loadMap(m_mapLinks[i].m_linkID);
                ZoomOutFully();
                // When the shown zone is not the player's, the NPC and player markers are removed
                // and the pan resets to the clamped centre. Otherwise the icons and the player
                // marker are restored and the view centres on the player.
                if (m_game.m_zone != oldZoneID)
                {
                    RemoveAllMobsFromIcons();
                    RemovePlayerIcon();
                    m_panelx = 0;
                    m_panely = 0;
                    movePanel(0, 0);
                }
                else
                {
                    UpdateMapIcon();
                    AddPlayerToMap();
                    CenterOnPlayer();
                }
                // Returning here is needed because loadMap rebuilt m_mapLinks while this loop was
                // iterating it.
                return;
            }
        }

        for (int i = 0; i < m_mapWaypoints.Count; i++)
        {
            if (m_mapWaypoints[i].m_rootObject == gameObject)
            {
                // Existing teleport popups are removed first, so only the new popup remains.
                m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
                m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);
                // A player who is not over the limit, or a free-travel waypoint, gets a plain
                // confirm. Otherwise, holding the type 5 item offers to use it, and without it a
                // no-teleport popup offers to raise the item limit. All three pass the waypoint ID
                // and the displayed map's zone.
                if (!m_bOverEncumbered || m_mapWaypoints[i].m_freeTravel)
                {
                    m_game.m_controller.AddConfirmPopup("Do you want to fast-travel to " + m_mapWaypoints[i].m_label + "?", PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mapWaypoints[i].m_linkID, 0, m_mapManager.GetCurrentMap().m_zoneID);
                }
                else
                if (m_hasTeleportToken)
                {
                    string name = m_game.m_playersInvent.GetItemOfInventoryIDType(5).getItemName();
                    m_game.m_controller.AddConfirmPopup("Do you want to use a " + name + " to fast-travel to " + m_mapWaypoints[i].m_label + "?", PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mapWaypoints[i].m_linkID, 0, m_mapManager.GetCurrentMap().m_zoneID);
                }
                else
                {
                    m_game.m_controller.AddConfirmPopup("You are carrying too many items to fast travel. Do you want to increase your item limit?", PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_mapWaypoints[i].m_linkID, 0, m_mapManager.GetCurrentMap().m_zoneID);
                }                
            }
        }      


    }

    /// <summary>
    /// Maps a finger ID to its index in Input.touches for this frame, because indices can shift as
    /// fingers are added or lifted. Returns -1 for the unset ID -1 or when that finger is no longer
    /// touching.
    /// </summary>
    private int getTouchWithFingerID(int fingerID)
    {
        if (fingerID == -1)
        {
            return -1;
        }

        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.touches[i].fingerId == fingerID)
            {
                return i;
            }
        }

        
        return -1;
    }
}
