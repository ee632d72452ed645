/*
 * Builds and drives one in-game character or prop model in Unity: a root object carrying a
 * CharacterController, a primary object cloned from a shared rig, skinned body-part components,
 * particle emitters and, for non-player characters, a box collider and a floating name label.
 * Model IDs are turned into a rig plus body-part mesh data in LoadModelWithOwnID; unchanged parts
 * are reused and replaced parts are destroyed only once every new component has finished
 * downloading, which checkDownloadComplete detects, polled from update. Loading then sets
 * m_isFullyLoaded, resizes the collider from the renderers' bounds and lets particles show.
 * Animation calls play on the primary object and switch its culling mode once the model is seen.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

class CMD5_Model : IHelpTarget
{
	/// <summary>
	/// Player capsule radius; with PLAYER_COLLISION_HEIGHT it gives a CharacterController height of
	/// 1.0 * 2 + 0.2 = 2.2.
	/// </summary>
	internal static float PLAYER_COLLISION_RAD = 1.0f;
	internal static float PLAYER_COLLISION_HEIGHT = 0.2f;

	/// <summary>
	/// Vertical offset of the CharacterController centre above the root; UpdateModelOffset
	/// subtracts from it and the player capsule centre is raised from it.
	/// </summary>
	private static float DEFAULT_CHARACTER_CENTER_OFFSET = 0.08f;

	private CModelIDs					m_modelIDs;
	private CResourceManager			m_ResourceManager;

	List<AnimationClip>					m_animations = new List<AnimationClip>();
	
	private CAnimationManager			m_animationManager;
	private CModelIDFilenamesManager	m_modelIDFileManager;
	internal CCharacterRig				m_characterRig;

	private GameObject					m_collisionObject;

	private BoxCollider					m_boxCollider;

	private bool						m_animated = false;
	private CController					m_Controller;
	
	internal string						m_animationFilename = String.Empty;
	internal AnimationClip				cur_animation;

	CCharacter.CHARACTER_TYPE			m_CharacterType;
	bool m_updatingWhenOffcreen = false;

	// New Character-specific entities
	
	public GameObject					m_primaryObject = null;
	/// <summary>
	/// Every Transform under the primary object, in GetComponentsInChildren order; CopySMRenderer
	/// indexes into this array with a mesh's bone lookup table, so it must be rebuilt whenever the
	/// primary object is recreated.
	/// </summary>
	public Component[]					m_primaryBones = null;
	public CharacterController			m_CharacterController = null;
	
	public GameObject					m_rootObject;

	public GameObject 					m_floatyLabelObject;
	public GameObject 					m_floatyLabelIcon;
	public GameObject 					m_floatyLabelStar;
	public UIPanel						m_floatyLabelPanel;

	private const float					HW_NPC_NAME_DRAWING_DISTANCE	= 22.5f;
	private const float					HW_NAME_FADEOUT_PORTION_OF_MAX_DIST = 5.0f;
	private const float					HW_NPC_NAME_MIN_DRAWING_DISTANCE = 2.5f;
	private const float					HW_NAME_FADEOUT_BEFORE_MIN_DIST = 0.5f;

	public static GameObject			m_floatyLabelMaster = null;
	public UILabel						m_floatyLabel;
	
	public List<ModelComponent>			m_modelComponents = new List<ModelComponent>();
	public bool							m_isFullyLoaded = false;
	/// <summary>
	/// Time of the last polled download check in update, used to limit polling to once per 0.1
	/// seconds until the model is fully loaded.
	/// </summary>
	private double						m_lastLoadedCheck = 0.0;

	/// <summary>
	/// Last fade value computed in setFloatyLabelAngle, kept so the panel is only touched when the
	/// distance-based alpha changes.
	/// </summary>
	private float						m_floatyLabelAlpha = 0.0f;

	/// <summary>
	/// Last yaw given to setYAngle; the label billboarding subtracts it because the label is a
	/// child of the rotated root.
	/// </summary>
	private float						m_yangle = 0.0f;

	internal List<CModelIDParticleComponent>	m_particleTemplates = new List<CModelIDParticleComponent>();

	/// <summary>
	/// Load timestamps used only to log how long preload and model setup took.
	/// </summary>
	private double						m_preloadModelStart = 0.0;
	private double						m_preloadModelTime = 0.0;
	private double						m_totalLoadStart = 0.0;

	/// <summary>
	/// Rig of the currently built primary object; -1 means none, so the first load is always
	/// treated as a rig change.
	/// </summary>
	private int							m_currentRigID = -1;
	
	private Color						m_tintColour;

	private bool 						m_visible = false;
	/// <summary>
	/// Once true, checkCullingTypeSet no longer changes the animation culling type;
	/// SetToAlwaysAnimate sets it and AllowToCheckCullType clears it.
	/// </summary>
	private bool						m_renderAnimationSet = false;

	private bool						m_floatyLabelActive = true;

	/// <summary>
	/// Particle visibility applied on the previous update, so emitters are toggled only when the
	/// camera-visibility result flips.
	/// </summary>
	private bool						m_canSeeParticles = true;

	private float						m_cameraAlpha = 1.0f;

	List<CParticleAttachment>			m_ParticleAttachments = new List<CParticleAttachment>();

	private float						m_defaultSelectionRadius = 0.0f;
	private float						m_defaultSelectionHeight = 0.0f;
	/// <summary>
	/// Unscaled bounds of the model in primary-object space; a zero x size means no usable extents,
	/// and calculateCollisionBounds then leaves the box collider alone.
	/// </summary>
	private Bounds						m_modelExtents;
	private bool						m_usingDefaultSize = false; // if true, we could't find a model or it was empty so we are using the default size.

	List<HelpInfo>						m_activeHelpInfo = new List<HelpInfo>();

	internal bool						m_bMeshExists = false;
	private GameObject					m_helpObject = null;

	/// <summary>
	/// Builds a model straight from a ready set of model IDs, with no collision object or label;
	/// m_CharacterType keeps its default value here.
	/// </summary>
	internal CMD5_Model(CResourceManager resourceManager, CController controller, CModelIDs modelIDs, string modelName, CBGLoadingTask.Priority priority)
	{
		m_Controller = controller;
		m_preloadModelStart = NetTime.Now;
		SetUpModel(resourceManager, modelIDs, modelName, priority);
	}

	/// <summary>
	/// Character type is stored before SetUpModel because setup reads it to choose the player
	/// capsule or the mob/other-player collision object and label.
	/// </summary>
	internal CMD5_Model(CResourceManager resourceManager, CController controller, CCharacterData theCharacter,
	                     CCharacter.CHARACTER_TYPE characterType, string modelName, CBGLoadingTask.Priority priority)
	{
		m_Controller = controller;
		m_CharacterType = characterType;
		m_preloadModelStart = NetTime.Now;
		SetUpModel(resourceManager, theCharacter, modelName, priority);
	}
	
	internal GameObject GetCollisionObject()
	{
		return m_collisionObject;
	}

	internal bool isVisible()
	{
		return m_visible;
	}

	/// <summary>
	/// Components always receive the tint multiplied by the camera alpha; e.g. a white tint with
	/// camera alpha 0.5 gives every channel, alpha included, 0.5. Setting an equal value skips the
	/// loop.
	/// </summary>
	internal Color TintColour 
	{
		get { return m_tintColour; }
		set 
		{ 
			if (m_tintColour != value)
			{
				for (int i=0; i<m_modelComponents.Count; i++)
				{
					m_modelComponents[i].TintColour = value * m_cameraAlpha;
				}
				m_tintColour = value;
			}
		}
	}

	/// <summary>
	/// Fades the model by re-applying the stored tint scaled by the new alpha to each component;
	/// update also hides particles once this drops to 0.5 or below.
	/// </summary>
	internal float CameraAlpha
	{
		get { return m_cameraAlpha; }
		set
		{
			if (m_cameraAlpha != value)
			{
				for (int i=0; i<m_modelComponents.Count; i++)
				{
					m_modelComponents[i].TintColour = m_tintColour * value;
				}
				m_cameraAlpha = value;
			}
		}
	}

	internal bool FloatyLabelActive
	{
		set { m_floatyLabelActive = value; }
	}

	/// <summary>
	/// With includingRoot the whole model goes, the rig reference is released to the resource
	/// manager and help entries are told; otherwise only the primary object is destroyed so the
	/// root, collider and label survive for a rebuild.
	/// </summary>
	public void DestroyGameObjects(bool includingRoot)
	{
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			m_modelComponents[i].destroy();
		}
		m_modelComponents.Clear();

		if (includingRoot)
		{
			UnityEngine.Object.Destroy(m_rootObject);
			
			if (m_characterRig != null)
			{
				m_ResourceManager.RemoveReference(m_characterRig);
			}

			TellAllHelpObjectWasDestroyed();
		} else if (m_primaryObject != null) {
			UnityEngine.Object.Destroy(m_primaryObject);
		}
		// Clearing the bones and the primary object makes the next LoadModelWithOwnID instantiate
		// a fresh clone of the rig.
		m_primaryBones = null;
		m_primaryObject = null;
		m_isFullyLoaded = false;
	}
	
	/// <summary>
	/// Rebuilds the model for changed character data while keeping the root and primary object,
	/// then restores the parent, layer, position, yaw, animation and scale that setup would
	/// otherwise reset.
	/// </summary>
	internal void RefreshModel(CCharacterData theCharacter, CBGLoadingTask.Priority priority)
	{
		m_preloadModelStart = NetTime.Now;
		CUtilities.logDebug("Refreshing model");

		m_isFullyLoaded = false;

		// Parent, layer and position are captured first because SetUpModel and a rig change reset
		// the root's transform.
		Transform preParent = m_rootObject.transform.parent;
		int layer = m_rootObject.layer;
		Vector3 prevPos = m_rootObject.transform.position;
		if (m_rootObject != null)
		{
			// Unity defers Destroy to the end of the frame, so the child count does not shrink
			// during this loop; the primary object is kept so its bones and attached geometry can
			// be reused.
			for (int i=0; i<m_rootObject.transform.childCount; i++)
			{
				GameObject child = m_rootObject.transform.GetChild(i).gameObject;
				if (child != m_primaryObject)
				{
					UnityEngine.Object.Destroy(child);
				}
			}
		}

		AnimationClip prevAnimation = cur_animation;
		// The root is reused, so SetUpModel only recreates IDs, the collision object and the label
		// before reloading.
		SetUpModel(m_ResourceManager, theCharacter, m_rootObject.name, priority);
		m_rootObject.transform.parent = preParent;

		CUtilities.SetLayerRecursively(m_rootObject, layer);
		// The collision object is recreated on layer 11 by SetUpModel; it is forced back to that
		// layer after the whole root takes the saved layer.
		CUtilities.SetLayerRecursively(m_collisionObject, 11);
		m_rootObject.transform.position = prevPos;

		// The label's billboard rotation depends on m_yangle, so the root's rotation is re-applied
		// from the stored value.
		setYAngle(m_yangle);

		// A rig change in the reload clears cur_animation, so the previous clip is re-attached and
		// restarted from the saved reference.
		if (prevAnimation != null)
		{
			AnimationClip clip = prevAnimation;
			setAnimation(clip);
		}

		setScale(theCharacter.GetAppearance().GetScale());
	}

	internal void HasShadows(bool hasShadows)
	{
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			m_modelComponents[i].HasShadows = hasShadows;
		}
	}
	
	internal void setRootLayer(int layer) 
	{
		m_rootObject.layer = layer;
	}
	
	/// <summary>
	/// Character setup: creates the root and controller once, then on every call recreates model
	/// IDs and, for non-players, the collision box and name label before loading meshes.
	/// </summary>
	private void SetUpModel(CResourceManager resourceManager, CCharacterData theCharacter, string modelName, CBGLoadingTask.Priority priority)
	{
		CUtilities.logDebug("setting up " + theCharacter.GetName());

		// create Root object
		if (m_rootObject == null)
		{
			m_rootObject = new GameObject(modelName);
			
			// attach a character controller.
			
			m_CharacterController = (CharacterController)m_rootObject.AddComponent( "CharacterController" );
			// Non-players get a zero-size controller so it only positions the model; the player
			// branch below replaces these with a real capsule.
			m_CharacterController.height = 0f; // not using gravity.
			m_CharacterController.radius = 0f; // not using collider cylinder
			m_CharacterController.slopeLimit = 90f; // don't take penalty for slopes.
			m_CharacterController.stepOffset = 0.3f; // don't 'float' when going over small steps.
			m_CharacterController.center = new Vector3(0f, DEFAULT_CHARACTER_CENTER_OFFSET, 0);
			if (m_CharacterType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
			{
				m_CharacterController.radius = PLAYER_COLLISION_RAD;
				m_CharacterController.height = PLAYER_COLLISION_RAD * 2 + PLAYER_COLLISION_HEIGHT;
				// Centre y = 0.08 + 1.0 + 0.2 * 0.5 = 1.18, which puts the bottom of the 2.2-high
				// capsule at the 0.08 offset.
				m_CharacterController.center = new Vector3(0f, DEFAULT_CHARACTER_CENTER_OFFSET + PLAYER_COLLISION_RAD + (PLAYER_COLLISION_HEIGHT * 0.5f), 0);
			}
		}
		
		// create floaty name label.
		if (m_floatyLabelMaster == null)
		{
			// The label prefab is loaded once into a static field and shared by every model.
			m_floatyLabelMaster = (GameObject)Resources.Load("prefabs/floatyLabelTemplate", typeof(GameObject));
		}
		
		// create IDs
		m_modelIDs = new CModelIDs(m_Controller.m_ModelIDTemplateManager);
		m_modelIDFileManager = null;
		
		CUtilities.logDebug("character " + theCharacter.GetName() + " " + m_CharacterType.ToString());

		// other characters needs a collision object
		if (m_CharacterType != CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER)
		{
			// Building Collider. We have to do this after setting up ID information, because currently the step to set up mesh filenames sets
			// up the animation file as well, and thus we need to know which skeleton we are using.
			if (m_CharacterType == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB) {
				// The collision object's name carries the server character id, prefixed by whether
				// it is a mob or another player.
				m_collisionObject = new GameObject("mob " + theCharacter.m_ServerCharacter_id);
			} else {
				m_collisionObject = new GameObject("opc " + theCharacter.m_ServerCharacter_id);
			}
			m_collisionObject.transform.parent = m_rootObject.transform;
			CUtilities.SetLayerRecursively(m_collisionObject, 11);

			// The box starts at a fixed 0.75 x 1.8 x 0.75 size resting on the ground;
			// setSelectionSize replaces it from real renderer bounds after loading.
			m_boxCollider = m_collisionObject.AddComponent<BoxCollider>();
		
			// set this to 0,0,0 until we have a model with which to work.
			m_collisionObject.transform.localPosition = new Vector3 (0, 0, 0);
		
			// hard code in general size for now.
			m_boxCollider.center = new Vector3(0.0f,0.9f,0.0f);
			m_boxCollider.size = new Vector3(0.75f, 1.8f, 0.75f);
			
			// The extents are seeded from the default box so calculateCollisionBounds has non-zero
			// data even before any mesh arrives.
			m_modelExtents = default(Bounds);
			m_modelExtents.center = m_boxCollider.center;
			m_modelExtents.size = m_boxCollider.size;

			// Do this after the collision object is prepared, since we need the bounding size.
			if (m_floatyLabelObject != null)
			{
				// An existing label means this is a refresh; help entries tied to the old label
				// are told their owner object was destroyed before it is replaced.
				TellAllHelpObjectWasDestroyed();
			}
			
			m_floatyLabelObject = (GameObject)UnityEngine.Object.Instantiate(m_floatyLabelMaster);
			m_floatyLabelPanel = m_floatyLabelObject.GetComponent<UIPanel>();
			m_floatyLabel = m_floatyLabelObject.GetComponentInChildren<UILabel>();
			// The label starts blank with icons disabled until setFloatyLabelDetails is called
			// with a character.
			m_floatyLabel.text = string.Empty;
			m_floatyLabelIcon = m_floatyLabelObject.transform.FindChild("imgCharIcon").gameObject;
			m_floatyLabelStar = m_floatyLabelObject.transform.FindChild("imgStarIcon").gameObject;
			setFloatyLabelDetails(null);
			
			m_floatyLabelObject.transform.parent = m_rootObject.transform;
			
			// 0.1 here is for a little clearance.
			float yoffset = theCharacter.m_baseHeight * theCharacter.GetAppearance().GetScale() + (theCharacter.CharacterYOffset) + 0.1f;

			// E.g. base height 1.8, scale 1.0 and y offset 0 put the label at 1.8 + 0 + 0.1 = 1.9
			// above the root.
			setFloatyLabelOffset(yoffset);
			CUtilities.SetLayerRecursively(m_floatyLabelObject, 11);
		}

		// store stuff 
		m_ResourceManager = resourceManager;
		m_animationManager = m_Controller.GetAnimationManager();
		
		// A creature skin replaces the equipment-based look, so the IDs are blanked instead of
		// filled from equipment before the appearance is applied.
		if (theCharacter.GetAppearance().GetCreatureSkinID() > 0)
		{
			m_modelIDs.MakeBlank(); 
		}
		else
		{
			m_modelIDs.SetEquipment(theCharacter, m_Controller);
		}
		m_modelIDs.SetAppearance(theCharacter.GetAppearance(), m_Controller);
		
		LoadModelFromIDs(priority);   // whack!
		
		// Runs after loading because it needs the primary object; if the rig failed to load the
		// offset is simply not applied.
		setPrimaryOffset(theCharacter.CharacterYOffset);
	}

	internal void setFloatyLabelOffset(float y)
	{
		if (m_floatyLabelObject != null)
		{
			m_floatyLabelObject.transform.localPosition = new Vector3(0, y, 0);
		}
	}

	/// <summary>
	/// Moving the primary object moves the rendered model, so the collider box is recomputed to
	/// follow it.
	/// </summary>
	internal void setPrimaryOffset(float y)
	{
		if (m_primaryObject != null)
		{
			m_primaryObject.transform.localPosition = new Vector3 (0, y, 0);
			if (m_boxCollider != null)
			{
				calculateCollisionBounds();
			}
		}
	}

	internal void UpdateModelOffset(float offset)
	{
		m_CharacterController.center = new Vector3(0, DEFAULT_CHARACTER_CENTER_OFFSET - offset, 0);
	}

	/// <summary>
	/// Acts only when the icon's active state actually changes, then redraws the label so icon
	/// layout matches.
	/// </summary>
	internal void enableFloatyLabelDetails(CCharacter theCharacter, bool enable)
	{
		GameObject imgIcon = m_floatyLabelIcon;
		if (imgIcon.activeSelf != enable)
		{
			CUtilities.SetActiveRecursively(imgIcon, enable);
			setFloatyLabelDetails(theCharacter);
		}
	}

	internal void enableFloatyLabelText(CCharacter theCharacter, bool enable)
	{
		GameObject floatyLabelText = m_floatyLabel.gameObject;
		if (floatyLabelText.activeSelf != enable)
		{
			CUtilities.SetActiveRecursively(floatyLabelText, enable);
			setFloatyLabelDetails(theCharacter);
		}
	}

	/// <summary>
	/// Rebuilds the label text, star and type icon from the character; a null character blanks
	/// everything. Mobs must be CNonPlayerCharacter and every other type must be
	/// COtherPlayerCharacter, since each branch casts without checking.
	/// </summary>
	internal void setFloatyLabelDetails(CCharacter theCharacter)
	{
		if (m_floatyLabelObject == null) return;

		GameObject starIcon = m_floatyLabelStar;
		GameObject typeIcon = m_floatyLabelIcon;
		
		UISprite starSprite = starIcon.GetComponent<UISprite>();
		UISprite typeSprite = typeIcon.GetComponent<UISprite>();

		if (theCharacter == null)
		{
			m_floatyLabel.text = string.Empty;
			starSprite.enabled = false;
			typeSprite.enabled = false;
		}
		else
		{
			// With names turned off in settings only the type icon can still show; text and star
			// are suppressed below.
			bool showNames = m_Controller.GetSettings().GetShowNames();

			string labelText = theCharacter.CharacterData.GetName();
			string characterText = theCharacter.CharacterData.m_characterProfession;
			string typeString = string.Empty;
			string starString = string.Empty;
			
			CPlayableCharacter player = null;
			if (m_Controller.m_game != null)
			{
				player = m_Controller.m_game.GetPlayer();
			}
			// Opinion stays 0 when there is no player, which falls into the below-50 colour and
			// icon cases.
			int theOpinion = 0;
			if (player != null)
			{
				theOpinion = theCharacter.GetOpinionOf(player);
			}
			CUtilities.logDebug("name=" + labelText + ", opinion=" + theOpinion);
			
			if (theCharacter.GetCharacterType() == CCharacter.CHARACTER_TYPE.CHARACTER_TYPE_MOB)
			{
				TargetLockType tltLock = (TargetLockType)((CNonPlayerCharacter)theCharacter).GetLockStatus();


				// The level is appended only for levels above 0, e.g. "Wolf (4)".
				if (!showNames)
				{
					labelText = string.Empty;
				}
				else
				{
					// Add level
					if (theCharacter.GetLevel () > 0)
					{
						labelText = labelText + " (" + theCharacter.GetLevel () + ")";
					}
				}

				// Lock status decides the colour tag first; only an unlocked, unowned mob is
				// coloured by aggression and opinion.
				if (tltLock == TargetLockType.TLT_Locked)
				{
					labelText = "[808080]" + labelText + "[-]";
				}
				else if (tltLock == TargetLockType.TLT_Owned)
				{
					labelText = "[FF570D]" + labelText + "[-]";
				}
				else
				{
					bool aggressive = false;
					if (player != null)
					{
						// A mob with an aggro range counts as aggressive whenever the player is
						// not hidden from it; without one, only when it is currently targeting the
						// player.
						if (((CNonPlayerCharacter)theCharacter).m_aggroRange > 0)
						{
							aggressive = !player.IsHiddenFrom((CNonPlayerCharacter)theCharacter);
						}
						else
						{
							aggressive = theCharacter.GetAttackTarget () == player;
						}
					}
					
					if (aggressive)
					{
						labelText = "[FF0000]" + labelText + "[-]";
					}
					else if (theOpinion < 50) // dark yellow
					{
						labelText = "[ffff00]" + labelText + "[-]";
					}
					else
					{
						labelText = "[00FF00]" + labelText + "[-]";
					}
				}

				// Profession text is wrapped in its own colour tag only when names are shown.
				if (characterText != string.Empty && showNames)
				{
					characterText = "[FFA500]" + characterText + "[-]";
				}
				
				// icons
				if (m_Controller.m_game != null)
				{
					// Icons are chosen only while a game exists; SII_NONE and unlisted types leave
					// the type icon empty.
					SII_TYPE theIconType = SII_TYPE.SII_NONE;
					if (((CNonPlayerCharacter)theCharacter).m_basicNPC.m_activeSpawnIconInfo != null)
					{
						theIconType = ((CNonPlayerCharacter)theCharacter).m_basicNPC.m_activeSpawnIconInfo.m_type;
					}
					
					switch (theIconType)
					{
						case SII_TYPE.SII_QUEST_GIVER:
							typeString = "map_quest";
							break;
						case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
							typeString = "map_quest_grey";
							break;
						case SII_TYPE.SII_QUEST_ADVANCER:
							// A quest advancer with an opinion below 50 shows the enemy-quest icon
							// instead.
							if (theOpinion < 50)
							{
								typeString = "map_enemy_quest";
							}
							else
							{
								typeString = "map_quest_advance";
							}
							break;
						case SII_TYPE.SII_TRAINER:
							typeString = "map_trainer";
							break;
						case SII_TYPE.SII_SHOP:
							typeString = "map_vendor";
							break;
						case SII_TYPE.SII_MAIL:
							typeString = "map_mail";
							break;
						default:
							break;
					}

					// The star sprite name is built from the power level, e.g. 3 gives "3_star".
					int powerLevel = theCharacter.CharacterData.m_powerLevel;
					if (powerLevel > 0)
					{
						starString = powerLevel + "_star";
					}
				}
				
			}
			else
			{
				// Clan name shows as the subtext for other players, but only when names are shown.
				if (theCharacter.CharacterData.ClanName != null && theCharacter.CharacterData.ClanName != string.Empty && showNames)
				{
					characterText = "[8072FF](" +  theCharacter.CharacterData.ClanName + ")[-]";
				}

				// maybe find a lag icon?
				if (((COtherPlayerCharacter)theCharacter).m_lagging)
				{
					// Lag takes precedence over party, and party over friend, for the single type
					// icon.
					typeString = "charstat_lag";
				}
				else if (((COtherPlayerCharacter)theCharacter).m_connectionToPlayer == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_PARTY)
				{
					typeString = "map_ingroup";
				}
				else if (((COtherPlayerCharacter)theCharacter).m_connectionToPlayer == HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_FRIEND)
				{
					typeString = "map_friend";
				}
			}

			// beginY lifts the icons above the text: 1.7 for two lines, 0.85 for one, 0 when no
			// text is shown.
			float beginY = 0.0f;
			float xOff2 = 0.0f;
			float xOff3 = 0.0f; // x offset for subtext, so star/icon can get out of the way.
			
			if (showNames)
			{
				// When both icons show, the star moves 0.5 left and the type icon 0.5 right so
				// they sit side by side.
				if (typeString != string.Empty && starString != string.Empty)
				{
					xOff2 = -0.5f;	// have to offset the icons since the star takes up more room.
					xOff3 = 0.5f;
				}
				
				if (labelText != string.Empty && characterText != string.Empty)
				{
					beginY = 1.7f;
					m_floatyLabel.text = characterText + "\n" + labelText;
				}
				else if (labelText != string.Empty)
				{
					beginY = 0.85f;
					m_floatyLabel.text = labelText;
				}
				else if (characterText != string.Empty)
				{	// this shouldn't happen since this is all optional.
					beginY = 0.85f;
					m_floatyLabel.text = characterText;
				}
				else
				{
					m_floatyLabel.text = string.Empty;
				}
			}
			else
			{
				m_floatyLabel.text = string.Empty;
			}
			
			
			if (starString != string.Empty && showNames)
			{
				starSprite.enabled = true;
				starIcon.transform.localPosition = new Vector3(xOff2, beginY, 0.0f);
				starSprite.spriteName = starString;
			}
			else
			{
				starSprite.enabled = false;
			}
			
			if (typeString != string.Empty)
			{
				typeSprite.enabled = true;
				typeIcon.transform.localPosition = new Vector3(xOff3, beginY, 0.0f);
				typeSprite.spriteName = typeString;
			}
			else
			{
				typeSprite.enabled = false;
			}
		}
		
		// Runs after every text change because a new label can come back at too large a scale.
		checkFloatylabelSize (true);
	}
	
	/// <summary>
	/// Sets AlwaysHidden only on components whose slot type, as an int, equals slotType; null
	/// entries are skipped.
	/// </summary>
	internal void SetHiddenOnPartsOfType(bool newVal, int slotType)
	{
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			ModelComponent comp = m_modelComponents[i];
			if (comp != null)
			{
				if ((int) comp.m_slotType == slotType)
				{
					comp.AlwaysHidden = newVal;
				}
			}
		}
	}
	
	/// <summary>
	/// Hiding with newVal true covers every part; showing reveals all except slot 0 when mainHidden
	/// and the offhand slot when offhandHidden. Particle emitters follow the same rule through
	/// TempInvisible.
	/// </summary>
	internal void SetHiddenOnAllParts(bool newVal, bool mainHidden, bool offhandHidden)
	{
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			ModelComponent comp = m_modelComponents[i];
			if (comp != null)
			{
				if (!newVal)
				{
					if ((comp.m_slotType == 0) && mainHidden ||
						(comp.m_slotType == CInventory.EQUIP_SLOT.SLOT_OFFHAND) && offhandHidden)
					{
						comp.AlwaysHidden = true;
					}
					else
					{
						comp.AlwaysHidden = false;
					}
				}
				else
				{
					comp.AlwaysHidden = true;
				}
			}
		}

		for (int i=0; i<m_ParticleAttachments.Count; i++)
		{
			CParticleAttachment particle = m_ParticleAttachments[i];
			if (!newVal)
			{
				if ((particle.m_ParticleTemplate.m_slot == 0) && mainHidden ||
					(particle.m_ParticleTemplate.m_slot == CInventory.EQUIP_SLOT.SLOT_OFFHAND) && offhandHidden)
				{
					particle.m_Emitter.TempInvisible = true;
				}
				else
				{
					particle.m_Emitter.TempInvisible = false;
				}
			}
			else
			{
				particle.m_Emitter.TempInvisible = true;
			}
		}
	}

	/// <summary>
	/// Uniform scale on the primary object only; the root keeps its own scale through setRootScale.
	/// </summary>
	internal void setScale(float scale)
	{
		if (m_primaryObject != null)
		{
			m_primaryObject.transform.localScale = new Vector3(scale, scale, scale);
			if (m_boxCollider != null)
			{
				calculateCollisionBounds();
			}
		}
	}
	
	/// <summary>
	/// Converts model extents into the box collider using the primary object's x scale and local
	/// position, with each side at least 1.5 and the box never sinking below the ground.
	/// </summary>
	private void calculateCollisionBounds()
	{
		// Replace our center and size with the calculated bounds.
		if (m_modelExtents.size.x > 0)
		{
			// E.g. extents centre (0,0.5,0), size (0.5,1,0.5), scale 2 and local position
			// (0,0.1,0) give centre (0,1.1,0) and size (1,2,1) before clamping.
			Vector3 tempCenter = m_modelExtents.center * m_primaryObject.transform.localScale.x + m_primaryObject.transform.localPosition;
			Vector3 tempSize = m_modelExtents.size * m_primaryObject.transform.localScale.x;
			
			// Continuing the example, the size clamps to (1.5,2,1.5).
			m_boxCollider.size = new Vector3(Mathf.Max(tempSize.x, 1.5f), Mathf.Max( tempSize.y, 1.5f), Mathf.Max( tempSize.z, 1.5f));
			// We don't want to go so low to the ground. This should return us to a higher position.
			if (tempCenter.y < m_boxCollider.size.y / 2)
			{
				// If the centre is below half the box height the bottom would go underground; in
				// the example 1.1 is above 1.0, so it stays.
				tempCenter.y = (m_boxCollider.size.y / 2);
			}
			m_boxCollider.center = tempCenter;
		}
	}

	internal void setRootScale(float scale)
	{
		if (m_rootObject != null)
		{
			m_rootObject.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// Prop-style setup from a copied set of IDs: a fresh root with a small controller and no
	/// collider or label.
	/// </summary>
	private void SetUpModel(CResourceManager resourceManager, CModelIDs modelIDs, string modelName, CBGLoadingTask.Priority priority)
	{
		// create Root object
		m_rootObject = new GameObject(modelName);

		// attach a character controller.
		
		m_CharacterController = (CharacterController)m_rootObject.AddComponent( "CharacterController" );
		m_CharacterController.height = 0f; // not using gravity.
		m_CharacterController.radius = 0.2f;
		m_CharacterController.center = new Vector3(0f, 0.3f, 0);
		
		// fetch the IDs passed in.
		m_modelIDs = new CModelIDs(m_Controller.m_ModelIDTemplateManager, modelIDs);
		m_modelIDFileManager = null;
		
		// store stuff 
		m_ResourceManager = resourceManager;
		m_animationManager = m_Controller.GetAnimationManager();

		// Without a collision object, the collider-resizing steps after loading are skipped for
		// this model.
		LoadModelFromIDs(priority);   // whack!
	}

	/// <summary>
	/// Any label whose x scale grows beyond 0.05 is reset to 1/28 (about 0.036) on x and y, with z
	/// at 0.
	/// </summary>
	internal void checkFloatylabelSize(bool onCreate)
	{
		// this fixes when the collider size causes the floaty label scale to become too large.
		if (m_floatyLabel.gameObject.transform.localScale.x > 0.05)
		{
			CUtilities.logDebug("floaty label for " + m_floatyLabel.text + " too big onCreate=" + onCreate);
			m_floatyLabel.gameObject.transform.localScale = new Vector3(1.0f/28.0f, 1.0f/28.0f, 0);
		}
	}

	/// <summary>
	/// Each frame, fades the label by camera distance, hides it outside range or during a
	/// conversation, and turns it to face the camera.
	/// </summary>
	internal void setFloatyLabelAngle(CGame game)
	{
		if (m_floatyLabelObject != null)
		{
			bool wasActive = m_floatyLabelObject.activeInHierarchy;

			if (game.showingConversation() == false)
			{
				bool aboveDistance = false;
				// Past this point, we stop setting transparency, but we still have to handle setting scales.
				if (!aboveDistance)
				{
					// The z of the screen point is the distance in front of the camera, used as
					// the fade distance.
					float distFromCam = game.m_gameCamera.WorldToScreenPoint(m_floatyLabelObject.transform.position).z;
					// Outside 2.5 to 22.5 units the label is deactivated rather than faded.
					if (distFromCam > HW_NPC_NAME_DRAWING_DISTANCE || distFromCam < HW_NPC_NAME_MIN_DRAWING_DISTANCE)
					{
						aboveDistance = true;
					}
					else
					{
						float newAlpha = 1.0f;
						// Fade-out starts at 22.5 - 5 = 17.5; e.g. at 20 units alpha = 1 - (20 -
						// 17.5) / 5 = 0.5.
						if (distFromCam >= (HW_NPC_NAME_DRAWING_DISTANCE - HW_NAME_FADEOUT_PORTION_OF_MAX_DIST))
						{
							newAlpha = 1.0f - ((distFromCam - (HW_NPC_NAME_DRAWING_DISTANCE - HW_NAME_FADEOUT_PORTION_OF_MAX_DIST)) / HW_NAME_FADEOUT_PORTION_OF_MAX_DIST);
						}
						else if (distFromCam <= (HW_NPC_NAME_MIN_DRAWING_DISTANCE + HW_NAME_FADEOUT_BEFORE_MIN_DIST))
						{
							// Near fade begins at 2.5 + 0.5 = 3.0; e.g. at 2.75 units alpha = 1 -
							// (3.0 - 2.75) / 0.5 = 0.5.
							newAlpha = 1.0f - (((HW_NPC_NAME_MIN_DRAWING_DISTANCE + HW_NAME_FADEOUT_BEFORE_MIN_DIST) - distFromCam) / HW_NAME_FADEOUT_BEFORE_MIN_DIST);
						}
						
						if (newAlpha != m_floatyLabelAlpha)
						{
							m_floatyLabelAlpha = newAlpha;
							
							// The panel is only updated for changes over 0.05 or on reaching full
							// alpha, so full opacity is never left just short of 1.
							if (Math.Abs(m_floatyLabelPanel.alpha - newAlpha) > 0.05f || newAlpha == 1.0f)
							{
								m_floatyLabelPanel.alpha = newAlpha;
							}
						}
					}
				}
				
				if (!aboveDistance)
				{
					// see if we activate or deactivate
					if (m_floatyLabelActive != wasActive)
					{
						// The label is switched on or off only when the wanted state differs from
						// its current one.
						m_floatyLabelObject.SetActive( m_floatyLabelActive );
					}
					
					// The root is already rotated by m_yangle, so the label's local yaw subtracts
					// it to match the camera's yaw in world space.
					m_floatyLabelObject.transform.localEulerAngles = new Vector3(game.m_gameCamera.transform.localEulerAngles.x, 
					                                                             game.m_gameCamera.transform.localEulerAngles.y - m_yangle, 0);
					
					checkFloatylabelSize (false);
				}
				else
				{
					if (wasActive)
					{
						m_floatyLabelObject.SetActive (false);
					}
				}
			}
			else
			{
				if (wasActive)
				{
					m_floatyLabelObject.SetActive (false);
				}
			}
		}
	}

	/// <summary>
	/// Adds the clip to the primary object's animation once per model component, so with no
	/// components nothing is added; the clip is registered under its own name, which Play and
	/// CrossFade use.
	/// </summary>
	public void attachAnimation(AnimationClip animationClip)
	{
		for (int index = 0; index < m_modelComponents.Count; index++)
		{
			if (animationClip == null)
			{
				CUtilities.logDebug("no clip");
			}
			if (m_primaryObject != null)
			{
				m_primaryObject.animation.AddClip(animationClip, animationClip.name);
			}
		}
	}

	public void setAnimation(AnimationClip anim)
	{
		setAnimation(anim, null);
	}

	internal void ClearCurrentAnim()
	{
		cur_animation = null;
	}

	/// <summary>
	/// The first animation is played outright; later ones cross-fade from the current one. A queued
	/// clip is used only in the cross-fade branch and is ignored when nothing was playing.
	/// </summary>
	public void setAnimation(AnimationClip anim, AnimationClip queuedAnimation)
	{
		checkAnimationLoaded(anim);
		if (cur_animation == null)
		{
		    setAnimation(anim.name);
		}
		else
		{
			crossFadeAnimation(anim.name);

			// lines up queued animation, and that's it!
			if (queuedAnimation != null)
			{
				checkAnimationLoaded(queuedAnimation);
				queueCrossFadeAnimation(queuedAnimation.name);
			}
		}
		cur_animation = anim;
	}

	/// <summary>
	/// Linear search of clips already attached; a new clip is attached and recorded so it is added
	/// only once per rig, since a rig change clears the list.
	/// </summary>
	private void checkAnimationLoaded(AnimationClip anim) 
	{ 
		bool animationIsLoaded = false;
		for (int index = 0; index < m_animations.Count; index++)
		{
			if (m_animations[index] == anim)
			{
				animationIsLoaded = true;
				break;
			}
		}
		
		if (!animationIsLoaded)
		{
			attachAnimation(anim);
		    m_animations.Add(anim);
		}
	}

	public bool isAnimationComplete()
	{
		return !(isPlaying());
	}

	public Vector3 setPosition(Vector3 position)	
	{
		// The root is lifted to y 100 and the controller moved down 200, so it settles on the
		// first collider below the target x and z.
		m_rootObject.transform.position = new Vector3 (position.x, 100.0f, position.z); // float us up in the air.
		m_CharacterController.Move (new Vector3 (0, -200.0f, 0)); 						// chuck us back down, so we don't fall through.
		return m_rootObject.transform.position; 							// return the actual location.
	}
	
	public Vector3 translate (Vector3 position)
	{
		// if we're off the ground, let gravity take us.		
		if (m_CharacterController.isGrounded == false || C3DMath.Magnitude2DSquared(position) > 0.0f)
		{
			// A grounded model is moved only when the step has a horizontal part, so a purely
			// vertical step while grounded does nothing.
			m_CharacterController.Move (position); 							// whack!
		}
		
		return m_rootObject.transform.position;
	}
	

	/// <summary>
	/// The root takes the layer directly, the primary object and its children recursively, and each
	/// particle emitter object directly.
	/// </summary>
	public void setLayer(int layer)
	{		
		m_rootObject.layer = layer;
		// set the root object, and set the primary object children to this layer too.
		CUtilities.SetLayerRecursively(m_primaryObject, layer);
		for (int a=0; a<m_ParticleAttachments.Count; a++)
		{
			m_ParticleAttachments[a].m_Emitter.EmitterObject.layer = layer;
		}
	}

	internal void setYAngle(float yAngle)
	{
		m_yangle = yAngle;
		m_rootObject.transform.rotation = Quaternion.AngleAxis(yAngle, Vector3.up);
	}
	
	/// <summary>
	/// After loading, the model is marked animated and the offscreen-update flag is reset so
	/// CheckBoundUpdating re-applies it on the next update.
	/// </summary>
	private void LoadModelFromIDs(CBGLoadingTask.Priority priority)
	{
		LoadModelWithOwnID(priority);

		m_animated = true;
		m_updatingWhenOffcreen = false;
	}

	/// <summary>
	/// Turns the model IDs into a rig and skinned components, reusing matching components and
	/// deferring removal of the rest to checkDownloadComplete. Particle attachments are cleared at
	/// the start.
	/// </summary>
	internal void LoadModelWithOwnID(CBGLoadingTask.Priority priority)
	{
		m_totalLoadStart = NetTime.Now;
		
		m_preloadModelTime = m_totalLoadStart - m_preloadModelStart;
	
		clearParticleAttachments();

		// Set up our rig info first.
		int rigID = m_modelIDs.GetRigID();

		// Looks up the rig file for the rig ID; a null result skips loading and keeps any rig
		// already held.
		CFileNameIDStorage fileInfo = m_animationManager.GetRigAnimationInfoForID( rigID );
		
		bool rigChanged = false;

		// If the structure of the rig has been changed, it needs to be destroyed.
		if (m_currentRigID != rigID)
		{
			// A different rig makes existing bones unusable, so the primary object, components,
			// root transform and attached clips are all reset.
			rigChanged = true;
			DestroyGameObjects(false);
			m_rootObject.transform.parent = null;
			m_rootObject.transform.localPosition = new Vector3 (0,0,0);
			m_rootObject.transform.localEulerAngles = new Vector3 (0,0,0);
			m_rootObject.transform.localScale = new Vector3 (1f,1f,1f);

			m_animations.Clear();
			cur_animation = null;
		}
			
		if (fileInfo != null)
		{
			// If we haven't already loaded the rig, load it up.
			if (m_characterRig == null || m_characterRig.GetRigID() != rigID)
			{
				// The old rig's reference is released before a new rig resource is requested.
				if (m_characterRig != null)
				{
					m_ResourceManager.RemoveReference(m_characterRig);
					m_characterRig = null;
				} else {
					m_characterRig = null;
				}
				CUtilities.logDebug("loading rigID " + rigID + " with file " + fileInfo.m_fileName);
				
				m_characterRig = m_ResourceManager.addRigResource( fileInfo.m_fileName, rigID );
			}
		}
		if (m_characterRig != null)
		{
			m_characterRig.SetRigID(rigID);
			
			GameObject rig = m_characterRig.getRigObject();
			if (rig != null)
			{
				// Duplicate only if the primary object we are attached to doesn't currently exist.
				if (m_primaryObject == null)
				{
					// The primary object is a clone of the rig template, and its bones are
					// gathered for CopySMRenderer.
					CUtilities.logDebug("creating primary object");
					m_primaryObject = (GameObject)	UnityEngine.Object.Instantiate(rig);
					m_primaryObject.transform.parent = m_rootObject.transform;
					m_primaryObject.name = "Primary Object";
					m_primaryBones = m_primaryObject.GetComponentsInChildren<Transform>();
				}
			}
			else
			{
				// Without a template the method returns before recording the rig ID, so the next
				// load still treats the rig as changed.
				CUtilities.logDebug("can't find template");
				return;
			}
		}

		m_currentRigID = rigID;

		// Particle templates are rebuilt from the body parts below on every load.
		m_particleTemplates.Clear();

		List<CBodyPartData> bodyPartData = null;
		// Set up mesh data through the ID manager depending on associated IDs.
		bodyPartData = m_modelIDs.SetUpMeshDataForIDs();
		
		// With no body-part data the components keep their previous state and no download check is
		// run.
		if (bodyPartData == null)
		{
			return;
		}
		
		int bodyPartsCount = bodyPartData.Count;
		
		double stage1Time = NetTime.Now;
		
		CUtilities.logDebug("start load model time " + ((stage1Time - m_totalLoadStart) * 1000).ToString("F0") + " ms");

		List<CMeshData> newModelData = new List<CMeshData>();

		// try to incorporate current components.
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			// Every existing component starts as removable; a match below clears the mark so it
			// survives the download check.
			m_modelComponents[i].m_canDestroy = true;
		}
	
		for (int k=0; k<bodyPartsCount; k++)
		{
			CBodyPartData dataDef = bodyPartData[k];
			
			List<CMeshData> meshDataObjects = dataDef.GetMeshData();
			if (meshDataObjects.Count > 0)
			{
				for (int j=0; j<meshDataObjects.Count; j++)
				{
					bool foundMatch = false;
					
					// After a rig change the component list is already empty, so every mesh
					// becomes a new component.
					if (!rigChanged)
					{
						// look for templates so we don't need to destroy game objects.
						for (int compIndex=0; compIndex<m_modelComponents.Count; compIndex++)
						{
							m_bMeshExists = true;
							
							ModelComponent component = m_modelComponents[compIndex];
							if (component.m_canDestroy)
							{
								// A full match keeps the component as is; a colour-only difference
								// re-tints it in place. Each component can be matched once,
								// because a match clears m_canDestroy.
								switch(component.m_MeshData.Equals(meshDataObjects[j]))
								{
								case CMeshData.MatchLevel.full_match:
									{
										foundMatch = true;
										component.m_canDestroy = false;
										break;
									}
								case CMeshData.MatchLevel.colour_different:
									{
										component.PrimaryColour = meshDataObjects[j].GetTint();
										component.m_MeshData.SetTint(meshDataObjects[j].GetTint());
										component.m_canDestroy = false;
										foundMatch = true;
										break;
									}
								default:
									break;
								}	
								
								if (foundMatch)
									break;
							}
						}
					}
					
					// we didn't find a match so add the mesh to the new list.
					if (!foundMatch)
					{
						// Meshes with no reusable component are collected and created after the
						// loop.
						newModelData.Add( meshDataObjects[j] );
					}
				}
			}

			// Each body part's particle templates are added whether or not its meshes changed.
			for (int i=0; i<dataDef.m_modelIDTemplate.m_particleComponents.Count; i++)
			{
				m_particleTemplates.Add(dataDef.m_modelIDTemplate.m_particleComponents[i]);
			}
		}
		
		for (int i=0; i<newModelData.Count; i++)
		{
			ModelComponent component = new ModelComponent(this, m_ResourceManager, 
			                                                  newModelData[i], m_characterRig, priority);
			m_modelComponents.Add(component);
		}
		
		// slightly flawed check, since a different helmet doesn't have a complete list of new model data
		if (newModelData.Count > 0)
			m_bMeshExists = true;

		// The caller's list is cleared once its meshes have been consumed.
		bodyPartData.Clear();
		
		// Reused components may already be complete, so the model can finish loading in this same
		// call.
		checkDownloadComplete();
		
		
		CUtilities.logDebug("total load model setup time " + m_rootObject.name + " " + 
		                    ((NetTime.Now - m_totalLoadStart) * 1000).ToString("F1") + " ms");
		
	}

	internal CCharacterRig GetRig()
	{
		return m_characterRig;
	}
	internal AnimationClip GetAnim( int animationNumber, int animationSet )
	{
		if (m_characterRig != null)
		{
			return m_characterRig.GetAnimation(animationNumber, animationSet);
		}
		
		return null;
	}
	internal void setLabel( string label )
	{
		m_rootObject.name = label;
	}

	internal bool GetAnimAvailable( BASIC_ANIMATIONS animation, int animationSet )
	{
		bool ret = false;
		if (m_characterRig != null)
		{
			ret = m_characterRig.GetAnimationAvailable((int)animation, animationSet);
		}
		
		return ret;
	}

	internal bool GetAnimAvailableForSubtype(BASIC_ANIMATIONS animation, int animationSet)
	{
		bool ret = false;
		if (m_characterRig != null)
		{
			ret = m_characterRig.Animations.AnimationAvailableForSubtype((int)animation, animationSet);
		}
		
		return ret;
	}
	
	public Transform SearchForBone(string name)
	{
		Transform result = null;
		if (m_primaryObject != null)
		{
			result = SearchHierarchyForBone(m_primaryObject.transform, name);
		}
		return result;
	}
	/// <summary>
	/// Depth-first search that checks a transform before its children and returns the first bone
	/// with the exact name, or null.
	/// </summary>
	public Transform SearchHierarchyForBone(Transform current, string name)
	{
		if (current.name == name)
		{
			return current;
		}
		for (int index = 0; index < current.childCount; index++)
		{
			Transform result = SearchHierarchyForBone(current.GetChild(index), name);
			if (result != null)
			{
				return result;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Adds a child of the primary object holding a skinned renderer that shares the component's
	/// mesh and material and is bound to this model's bones.
	/// </summary>
	public GameObject CopySMRenderer(ModelComponent modelComponent)
	{
		if (m_primaryObject == null)
		{
			CUtilities.logDebug("Target null");
		}
		
		// create subobject for the attaching renderer to reside in 
		
		GameObject result = new GameObject("Merged Geometry: " + modelComponent.m_meshTemplate.m_ResourceFilename);
		
		result.transform.parent = m_primaryObject.transform;
		result.layer = m_primaryObject.layer;
		result.transform.localRotation = Quaternion.identity;
		result.transform.localScale = Vector3.one;
		result.transform.localPosition = Vector3.zero;
		
		SkinnedMeshRenderer newRenderer = (SkinnedMeshRenderer) result.AddComponent<SkinnedMeshRenderer>();
		
		newRenderer.sharedMesh = modelComponent.m_meshTemplate.m_renderer.sharedMesh;
		newRenderer.material = modelComponent.m_material;
		
		// Bone lookups are keyed by the rig's resource file; each entry is an index into
		// m_primaryBones, so the array must come from the same rig.
		RigBoneLookups boneLookups = modelComponent.m_meshTemplate.getBoneLookups( m_characterRig.m_ResourceFilename );
		
		Transform[] bones = new Transform[boneLookups.m_boneLookups.Length];
		
		for (int i=0; i<boneLookups.m_boneLookups.Length; i++)
		{
			bones[i] = m_primaryBones[boneLookups.m_boneLookups[i]].transform;
		}
		
		newRenderer.bones = bones;
		
		return result;
	}

	public void setAnimation(string animation)
	{
		m_animationFilename = animation;
		if (m_primaryObject != null)
		{
			m_primaryObject.animation.Play(animation);
			checkCullingTypeSet();
		}
	}

	/// <summary>
	/// Until the model has been seen, animation keeps its current culling type; once a component is
	/// visible it switches to culling based on renderers, which is done only once.
	/// </summary>
	private void checkCullingTypeSet()
	{
		if (!m_renderAnimationSet)
		{
			checkIsVisible();
			if (m_visible)
			{
				m_renderAnimationSet = true;
				m_primaryObject.animation.cullingType = AnimationCullingType.BasedOnRenderers;
			}
		}
	}

	public void SetToAlwaysAnimate()
	{
		m_renderAnimationSet = true;
		m_primaryObject.animation.cullingType = AnimationCullingType.AlwaysAnimate;
	}

	public void AllowToCheckCullType()
	{
		m_renderAnimationSet = false;
	}
	
	public void crossFadeAnimation(string animation)
	{
		if (m_primaryObject != null)
		{
			m_primaryObject.animation.CrossFade(animation);
		}
		m_animationFilename = animation;
		checkCullingTypeSet();
	}
	
	public void queueCrossFadeAnimation(string animation)
	{
		if (m_primaryObject != null)
		{
			m_primaryObject.animation.CrossFadeQueued(animation);
		}
		
		checkCullingTypeSet();
	}

	public void blendAnimation(string animation)
	{
		m_animationFilename = animation;
		if (m_primaryObject != null)
		{
			m_primaryObject.animation.Blend(animation);
		}

		checkCullingTypeSet();
	}

	/// <summary>
	/// Wraps normalized time into 0 to 1, e.g. a looping clip at 2.3 reports 0.3; returns 0 with no
	/// animation name or primary object.
	/// </summary>
	internal float GetCurrentAnimationProgress()
	{
		if (m_animationFilename != string.Empty && m_primaryObject != null)
		{
			return m_primaryObject.animation[m_animationFilename].normalizedTime % 1.0f;
		}
		
		return 0.0f;
	}
	
	internal bool isPlaying()
	{
		if (m_primaryObject != null)
		{
			return m_primaryObject.animation.IsPlaying(m_animationFilename);
		}
		return false;
	}
	
	/// <summary>
	/// Polls every component's download; only when all are finished and a primary object exists are
	/// replaced parts destroyed and kept parts shown.
	/// </summary>
	internal void checkDownloadComplete()
	{
		// if all the meshes are loaded
		bool downloadComplete = true;
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			m_modelComponents[i].checkComplete();
			if (!m_modelComponents[i].m_finishedDownload)
			{
				downloadComplete = false;
			}
		}
		
		// NOW WE PARENT MESHES
		if (downloadComplete && m_primaryObject != null)
		{
			if (m_primaryObject != null)
			{
				// Iterates backwards so Remove does not shift entries still to be visited.
				for (int i=m_modelComponents.Count - 1; i >= 0; i--)
				{
					ModelComponent model = m_modelComponents[i];
					
					if (model.m_canDestroy)
					{
						CUtilities.logDebug("destroying component " + model.Filename);
						
						model.destroy();
						m_modelComponents.Remove(model);
					}
					else
					{
						model.Hidden = false;
					}
				}
				
				// Collider resizing is skipped once a default size is in use, so an explicit
				// default selection size is not overwritten.
				if (m_boxCollider != null && !m_usingDefaultSize)
				{
					// After it's done downloading, put the collider back into place and have it resize itself. 
					setSelectionSize ();
				}

				CUtilities.logDebug("total load model time " + m_rootObject.name + " " + 
				                    ((NetTime.Now - m_totalLoadStart) * 1000).ToString("F1") + " ms, preload time=" + 
				                    (m_preloadModelTime * 1000).ToString("F1") + " ms");
				
				// update stops polling once this is set; DestroyGameObjects and RefreshModel clear
				// it.
				m_isFullyLoaded = true;
			}
		}
	}

	/// <summary>
	/// Unions the local bounds of every component renderer into the model extents; the first
	/// renderer seeds the bounds so the origin of the empty Bounds is not included.
	/// </summary>
	private void setSelectionSize()
	{
		Bounds newBounds;
		// New logical method for getting model extents.
		bool found = false;
		newBounds = new Bounds();
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			ModelComponent component = m_modelComponents[i];
			if (component != null && component.m_renderer != null)
			{
				Bounds locBounds = component.m_renderer.localBounds;

				Vector3 refCenter = locBounds.center;

				locBounds.center = refCenter;
				
				if (found)
				{
					newBounds.Encapsulate(locBounds);
				} 
				else 
				{
					newBounds.center = locBounds.center;
					newBounds.size = locBounds.size;
					found = true;
				}
			}
		}
		
		if (found)
		{
			m_modelExtents.center = newBounds.center;
			m_modelExtents.size = newBounds.size;
		}
		else
		{
			// With no renderers the extents are zeroed and the default size flag set, so
			// calculateCollisionBounds leaves the box alone.
			m_modelExtents.size = Vector3.zero;
			m_usingDefaultSize = true;
		}

		calculateCollisionBounds();
	}

	internal GameObject getSoundObject()
	{
		return (m_rootObject);
	}
	
	internal void update(Vector3 parentpos, float scale)
	{
		// While loading, downloads are polled at most once per 0.1 seconds of update-loop time.
		if (m_isFullyLoaded == false && CController.m_UpdateLoopStart - m_lastLoadedCheck > 0.1)
		{
			m_lastLoadedCheck = CController.m_UpdateLoopStart;
			checkDownloadComplete();
		}

		checkIsVisible();

		CheckBoundUpdating();
		// A loaded model with no components has nothing to be seen by, so it is treated as visible
		// to let its particles show.
		if (m_modelComponents.Count == 0 && m_isFullyLoaded)
		{
			m_visible = true;
		}
		// Particles show only when loaded, visible and with camera alpha above 0.5.
		bool cameraVisible = m_isFullyLoaded && CameraAlpha > 0.5f && m_visible;

		for(int i=0; i<m_ParticleAttachments.Count; i++)
		{
			CParticleAttachment particle = m_ParticleAttachments[i];
			// Particles not oriented to bones are placed each frame; bone-oriented ones are
			// skipped here.
			if (!particle.m_ParticleTemplate.m_orientateToBones)
			{
				BONE_POSITION type1 = particle.m_ParticleTemplate.m_attachBone1;
				Vector3 pos = parentpos;

				// No bone means half the scale above the parent position; ground means the parent
				// position itself.
				if (type1 == BONE_POSITION.BONE_POSITION_NONE)
				{
					pos = parentpos + new Vector3(0, (scale / 2.0f), 0);
				} else if (type1 == BONE_POSITION.BONE_POSITION_GROUND)
				{
					pos = parentpos;
				} else if (particle.dummy1 != null)
				{
					// With a first bone, the emitter sits on it, halfway between it and the ground
					// point, or halfway between both bones.
					Vector3 pos1 = particle.dummy1.transform.position;
					BONE_POSITION type2 = particle.m_ParticleTemplate.m_attachBone2;
					if (type2 == BONE_POSITION.BONE_POSITION_NONE)
					{
						pos = pos1;
					}
					else if (type2 == BONE_POSITION.BONE_POSITION_GROUND)
					{
						pos = (pos1 + parentpos) / 2;
					}
					else
					{
						pos = (pos1 + particle.dummy2.transform.position) / 2;
					}
				}
				
				if (particle != null && particle.m_Emitter.EmitterObject != null)
					particle.m_Emitter.EmitterObject.transform.position = pos;
			}

			// Emitters are toggled only on the frame the visibility result changes.
			if (m_canSeeParticles != cameraVisible)
			{
				CUtilities.SetActiveRecursively(particle.m_Emitter.EmitterObject, cameraVisible);
			}
		}
		
		m_canSeeParticles = cameraVisible;
	}

	private void CheckBoundUpdating()
	{
		// Skinned renderers update their bounds offscreen only while the model is visible; they
		// are changed only when visibility differs from the last applied state.
		if (m_updatingWhenOffcreen != m_visible && m_rootObject != null)
		{
			SkinnedMeshRenderer[] rendList = m_rootObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer renderer in rendList)
			{
				if (renderer != null)
				{
					renderer.updateWhenOffscreen = m_visible;
				}
			}
		

			m_updatingWhenOffcreen = m_visible;
		}
	}

	internal void checkIsVisible()
	{		
		// Visible if any component reports isVisible; with no components this is false, which
		// update overrides once loaded.
		m_visible = false;
		for (int i=0; i<m_modelComponents.Count; i++)
		{
			if (m_modelComponents[i] != null && m_modelComponents[i].isVisible)
			{
				m_visible = true;
				break;
			}
		}
	}

	internal void SetHiddenParticlesAttachedToSlot(int slot, bool hidden)
	{
		for (int i=0; i<m_ParticleAttachments.Count; i++)
		{
			if ((int)m_ParticleAttachments[i].m_ParticleTemplate.m_slot == slot)
			{
				m_ParticleAttachments[i].m_Emitter.TempInvisible = hidden;
			}
		}
	}
	
	internal void clearParticleAttachments()
	{
		for (int i=0; i<m_ParticleAttachments.Count; i++)
		{
			// no reference to the game object.
			UnityEngine.Object.Destroy(m_ParticleAttachments[i].m_Emitter.EmitterObject);
		}
		m_ParticleAttachments.Clear();
	}
	
	internal void addParticle(CParticleAttachment attachment)
	{
		CUtilities.SetLayerRecursively(attachment.m_Emitter.EmitterObject, m_rootObject.layer);

		m_ParticleAttachments.Add(attachment);
	}

	public void AddNewHelpInfo(HelpInfo newHelp)
	{
		m_activeHelpInfo.Add(newHelp);
	}
	
	public void RemoveHelpInfo(HelpInfo oldHelp)
	{
		m_activeHelpInfo.Remove(oldHelp);
	}
	
	public GameObject HelpGameObject
	{
		get {return m_helpObject;}
		set {m_helpObject = value;}
	}
	
	internal void TellAllHelpObjectWasDestroyed()
	{
		// Actual counting loop here in case they attempt to modify the list inadvertently inside the help object destruction.
		for (int i=m_activeHelpInfo.Count - 1; i>= 0; i--)
		{
			// Entries are nulled as they are notified and the list cleared at the end, so changes
			// made during notification do not skip anyone.
			HelpInfo info = m_activeHelpInfo[i];
			if (info != null)
			{
				info.OwnerObjectDestroyed(this);
				m_activeHelpInfo[i] = null;
			}
		}
		// Now clear the list.
		m_activeHelpInfo.Clear();
	}

	internal void setDefaultSelectionSize(float selectionRadius, float selectionHeight)
	{
		m_defaultSelectionRadius = selectionRadius;
		m_defaultSelectionHeight = selectionHeight;

		// A zero radius removes the collision object entirely and marks the default size in use,
		// which stops later collider resizing.
		if (selectionRadius == 0)
		{
			UnityEngine.Object.Destroy(m_collisionObject);
			m_collisionObject = null;
			m_boxCollider = null;
			m_usingDefaultSize = true;
		}
		else if (m_modelExtents.size.x == 0 || m_usingDefaultSize)
		{
			// E.g. radius 0.5 and height 2 give a box centred at y 1 with size (1,2,1), standing
			// on the ground.
			m_boxCollider.center = new Vector3(0.0f,m_defaultSelectionHeight / 2, 0.0f);
			m_boxCollider.size = new Vector3(selectionRadius * 2,m_defaultSelectionHeight,selectionRadius * 2);
		}
	}
}
