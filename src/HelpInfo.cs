/*
 * Shows a tutorial pointer for one target and runs it through an opening fade, an open phase and a
 * closing fade. Update is called with the current time and dispatches on the stage. A
 * FloatyLabelPointer action attaches a bobbing hand sprite under a mob's floaty label. A
 * DirectingArrow action hangs a 3D arrow model on the player and turns it toward a position from
 * GetHelpPosition or from TargetPosition. Both fades derive their progress from
 * m_transitionCompleteTime, which is set when the hand sprite is built and again by Close, and
 * UpdateClosing removes the objects when the closing fade reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class HelpInfo
{
    /// <summary>
    /// Chooses what is drawn; None draws nothing because the Opening and Open dispatch have no case
    /// for it.
    /// </summary>
    internal enum ActionType
    {
        None = 0,
        FloatyLabelPointer = 1,
        DirectingArrow = 2,
    }

    /// <summary>
    /// GetHelpPosition resolves ClosestMobTemplate, MobTemplate, SpawnPoint and
    /// ClosestPickupItemID; Position is taken from TargetPosition in Arrow3DUpdate, and the
    /// remaining types find no position.
    /// </summary>
    internal enum TargetType
    {
        None = 0,
        Position = 1,
        SpawnPoint = 2, //use target ID for spawn point ID
        ClosestMobTemplate = 3, //use target ID for Mob Template ID,
        ClosestPickupItemID = 4, //use target ID for pickup item ID
        SelectedEntity = 5, //not used yet
        MobTemplate = 6, //use target ID for Mob Template ID
        PickupItemID = 7, //use target ID for pickup item ID
    }

    private enum HelpType
    {
        HelpPointer = 0,
        IdentifyPointer = 1,
    }

    /// <summary>
    /// Stages advance Opening, Open, Closing, Closed; Update does nothing once Closed.
    /// </summary>
    internal enum HelpInfoStage
    {
        Opening = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
    }

    /// <summary>
    /// Local offset of the hand sprite from the floaty label object it is parented to; the bob
    /// height from HelpArrowUpdate is added on top of it.
    /// </summary>
    internal Vector3 HELP_OBJECT_OFFSET = new Vector3(0, 1.9f, 0);
    private float m_maxOffset = 0.3f;
    /// <summary>
    /// Bob speed in units per second; HelpArrowUpdate flips its sign at each end of the 0 to
    /// m_maxOffset range.
    /// </summary>
    private float m_speedPerSec = 0.4f;

    private GameObject m_ownerObject;
    private UIWidget m_helpObject;
    private GameObject m_helpModel = null;
    private float m_currentOffset;

    private List<GameObject> m_objectList = new List<GameObject>();
    /// <summary>
    /// Time of the previous Update, used as the time step for the bob.
    /// </summary>
    private double m_timeAtLastUpdate;

    private IHelpTarget m_helpTarget;
    /// <summary>
    /// Set once a hand sprite or arrow model has been built; both fades only run while it is true,
    /// and UpdateOpeningHelpArrow stops searching for a mob once it is set.
    /// </summary>
    private bool m_objectsCreated = false;

    private TargetType m_helpTargetType = TargetType.None;
    private int m_targetID = -1;
    private ActionType m_helpActionType = ActionType.None;

    /// <summary>
    /// Starts in Opening so a new instance builds its objects on its first Update.
    /// </summary>
    private HelpInfoStage m_transitionStage = HelpInfoStage.Opening;
    /// <summary>
    /// Fade level from 0 to 1, applied to the sprite alpha and to the arrow model colour.
    /// </summary>
    private double m_transitionStatus = 0;
    /// <summary>
    /// Length of each fade, in the same units as currentTime; it is static, so changing it affects
    /// every instance.
    /// </summary>
    internal static float TRANSITION_DURATION = 0.3f;

    private Vector3 m_targetPosition;

    /// <summary>
    /// Time at which the current fade ends; both fades compute their progress from it.
    /// </summary>
    private double m_transitionCompleteTime = 0;
    internal HelpInfo(ActionType actionType, TargetType targetType, int targetID)
    {
        m_helpTargetType = targetType;
        m_helpActionType = actionType;

        m_targetID = targetID;
    }
    internal TargetType HelpTargetType
    {
        get { return m_helpTargetType; }
    }

    internal ActionType HelpActionType
    {
        get { return m_helpActionType; }
    }

    internal HelpInfoStage TransitionStage
    {
        get { return m_transitionStage; }
    }

    internal int TargetID
    {
        get { return m_targetID; }
    }

    internal Vector3 TargetPosition
    {
        get { return m_targetPosition; }
        set { m_targetPosition = value; }
    }

    /// <summary>
    /// Destroys the hand sprite objects held in m_objectList and drops the owner reference.
    /// </summary>
    internal void Destroy()
    {
        for (int i = 0; i < m_objectList.Count; i++)
        {
            UnityEngine.Object.Destroy(m_objectList[i]);
            m_objectList[i] = null;
        }

        m_objectList.Clear();

        m_ownerObject = null;
    }

    /// <summary>
    /// Builds the hand sprite once, on the mob found for the target type; if no mob is found it
    /// tries again on the next Update. Only ClosestMobTemplate and SpawnPoint are handled here, so
    /// other target types never get a sprite in this path.
    /// </summary>
    private void UpdateOpeningHelpArrow(double currentTime, CController controller, CPlayableCharacter player)
    {
        if (controller.m_game != null)
        {
            if (!m_objectsCreated)
            {
                switch (m_helpTargetType)
                {
                    case TargetType.ClosestMobTemplate:
                        {
                            CBasicNPC thisMob = controller.m_game.GetClosestBasicNPCForTemplateID(m_targetID, player.GetPos());
                            if (thisMob != null)
                            {
                                Add2DArrowToMob(thisMob, currentTime, controller, player);
                            }
                        }
                        break;
                    case TargetType.SpawnPoint:
                        {
                            CBasicNPC thisMob = controller.m_game.GetBasicNPC(m_targetID);
                            if (thisMob != null)
                            {
                                Add2DArrowToMob(thisMob, currentTime, controller, player);
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// DirectingArrow passes changeCol false, so Arrow3DUpdate leaves the colour to the fade-in
    /// below.
    /// </summary>
    private void UpdateOpening(double currentTime, CController controller, CPlayableCharacter player)
    {
        switch (m_helpActionType)
        {
            case ActionType.FloatyLabelPointer:
                UpdateOpeningHelpArrow(currentTime, controller, player);
                break;
            case ActionType.DirectingArrow:
                Arrow3DUpdate(currentTime, controller, player, false);
                break;
        }

        if (m_objectsCreated)
        {
            // If the sprite was created at time 10, m_transitionCompleteTime is 10.3; at 10.15 the
            // difference is 0.15 and the status 0.5, and from 10.3 on it is clamped to 1 and the
            // stage becomes Open. Add3DArrowToPlayer does not set m_transitionCompleteTime, so
            // while it is still 0 the status is (currentTime + 0.3) / 0.3, which is at least 1.
            double transitionDiff = (currentTime - (m_transitionCompleteTime-TRANSITION_DURATION));
            m_transitionStatus = transitionDiff / TRANSITION_DURATION;
            if (m_transitionStatus >= 1)
            {
                m_transitionStatus = 1;
                m_transitionStage = HelpInfoStage.Open;
            }

            if (m_helpObject != null)
            {
                m_helpObject.alpha = (float)m_transitionStatus;
            }

            if (m_helpModel != null)
            {
                // renderer.material returns this model's own material instance, so fading it
                // leaves other objects that use the prefab material unchanged.
                Material m = m_helpModel.renderer.material;
                if (m != null)
                {
                    float colorScalar = (float)m_transitionStatus;
                    // RGB and alpha share one scalar, so the arrow darkens as well as turning
                    // transparent.
                    m.SetColor("_Color", new Color(colorScalar, colorScalar, colorScalar, colorScalar));
                }
            }
        }
    }

    /// <summary>
    /// DirectingArrow passes changeCol true, so after opening the distance fade and the colour
    /// pulse take over the arrow's colour.
    /// </summary>
    private void UpdateOpen(double currentTime, CController controller, CPlayableCharacter player)
    {
        switch (m_helpActionType)
        {
            case ActionType.FloatyLabelPointer:
                HelpArrowUpdate(currentTime, controller, player);
                break;
            case ActionType.DirectingArrow:
                Arrow3DUpdate(currentTime, controller, player, true);
                break;
        }
    }

    /// <summary>
    /// Resolves a world position for a target type and id; setPos tells the caller whether one was
    /// found, and the returned vector is zero when it was not. MobTemplate is resolved like
    /// ClosestMobTemplate, as the mob of that template nearest the player.
    /// </summary>
    internal static Vector3 GetHelpPosition(CController controller, CPlayableCharacter player, TargetType helpTargetType, int helpID, 
                                          ref bool setPos)
    {
        Vector3 answer = new Vector3(0, 0, 0);
        bool found = false;
        switch (helpTargetType)
        {
            case TargetType.ClosestMobTemplate:
            case TargetType.MobTemplate:
                {
                    CBasicNPC thisMob = controller.m_game.GetClosestBasicNPCForTemplateID(helpID, player.GetPos());
                    if (thisMob != null)
                    {
                        answer = thisMob.m_position;
                        found = true;

                        // The character data position takes precedence over the NPC's stored
                        // m_position.
                        if (thisMob.m_mobData != null)
                        {
                            answer = thisMob.m_mobData.GetPos();
                        }
                    }
                }
                break;
            case TargetType.SpawnPoint:
                {
                    CBasicNPC thisMob = controller.m_game.GetBasicNPC(helpID);
                    if (thisMob != null)
                    {
                        answer = thisMob.m_position;
                        found = true;

                        if (thisMob.m_mobData != null)
                        {
                            answer = thisMob.m_mobData.GetPos();
                        }
                    }
                }
                break;
            case TargetType.ClosestPickupItemID:
                {
                    CClickableObjectLoc thisPickupLoc = controller.m_game.GetClosestPickupForTemplateID(helpID, player.GetPos());
                    if (thisPickupLoc != null)
                    {
                        answer = thisPickupLoc.m_location;
                        found = true;
                    }
                }
                break;
        }

        // Tell the caller that we indeed found the position they were looking for
        setPos = found;

        return answer;
    }

    /// <summary>
    /// Keeps the 3D arrow on the player pointed at the target. The model is created the first time
    /// a position is known, and while none is known it is hidden rather than destroyed.
    /// </summary>
    private void Arrow3DUpdate(double currentTime, CController controller, CPlayableCharacter player, bool changeCol)
    {
        Vector3 pos = new Vector3(0, 0, 0);
        bool setPos = false;

        pos = GetHelpPosition(controller, player, m_helpTargetType, m_targetID, ref setPos);

        // A Position target ignores the lookup result and uses whatever TargetPosition last set.
        if(m_helpTargetType == TargetType.Position)
        {
            pos = m_targetPosition;
            setPos = true;
        }

        if (setPos)
        {
            if (m_helpModel == null)
            {
                Add3DArrowToPlayer(currentTime, controller, player);
            }
            if (m_helpModel != null)
            {
                m_helpModel.SetActive(true);
                Vector3 playerPos = player.GetPos();
                // Horizontal vector from the target to the player; y is dropped so height
                // differences affect neither distance nor heading. When the two positions
                // coincide, the block below is skipped and the arrow keeps its last rotation and
                // colour.
                Vector3 diffVec = playerPos - pos;
                diffVec.y = 0;
                if (C3DMath.Magnitude2DSquared(diffVec) > 0 && controller != null)
                {
                    float dist = C3DMath.Magnitude2D(diffVec);
                    diffVec.Normalize();
                    float angle = C3DMath.GetYAngleForDirection(diffVec);
                    float scale = player.CharacterData.GetAppearance().GetScale();
                    // With scale 1 the arrow is invisible within 3.5 units and fully visible from
                    // 4.5 units; at 4 units alpha is (4 - 3.5) / 1 = 0.5. A larger character
                    // pushes both distances out.
                    float startDist = 3.5f*scale;
                    float endDist = startDist + 1.0f;
                    float alphaMultiplier = 1.0f;
                    if (dist < endDist)
                    {
                        if (dist < startDist)
                        {
                            alphaMultiplier = 0;
                        }
                        else
                        {
                            alphaMultiplier = (dist - startDist) / (endDist - startDist);
                        }
                    }

                    float cycleColOffset = 1.0f;
                    // While alpha is 0 the transform is left untouched.
                    if (alphaMultiplier > 0)
                    {
                        // Pulses between 0.6 and 1 over a cycle of 1.6 time units: at currentTime
                        // 1, Repeat(0.5, 0.8) is 0.5, minus 0.4 gives 0.1, so the offset is 0.9.
                        cycleColOffset = 1 - Mathf.Abs(Mathf.Repeat((float)(currentTime / 2), 0.8f) - 0.4f);
                        // The model is a child of the player's root object, so its local yaw is
                        // the world heading minus the player's own yaw; the 270 degree tilt about
                        // x is applied first, then the turn.
                        angle = angle - player.GetModelController().m_yAngle;
                        Quaternion tiltQuat = Quaternion.AngleAxis(270, Vector3.right);
                        Quaternion turnQuat = Quaternion.AngleAxis(angle, Vector3.up);
                        m_helpModel.transform.localRotation = turnQuat * tiltQuat;
                        m_helpModel.transform.localScale = new Vector3(scale, scale, scale);

                        Vector3 offsetVec = new Vector3(0, 0, 0);
                        offsetVec = turnQuat * offsetVec;

                        m_helpModel.transform.localPosition = offsetVec;
                    }

                    Material m = m_helpModel.renderer.material;
                    // Alpha carries only the distance fade, while RGB is also scaled by the pulse.
                    if (m != null && changeCol)
                    {
                        m.SetColor("_Color", new Color(alphaMultiplier * cycleColOffset,
                                                       alphaMultiplier * cycleColOffset,
                                                       alphaMultiplier * cycleColOffset,
                                                       alphaMultiplier));
                    }
                }
            }
        }
        else
        {
            if (m_helpModel != null)
            {
                // With no target, the arrow is only deactivated until a target is found again.
                m_helpModel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Per-update work for the open hand sprite: it checks whether the pointer must move to another
    /// mob, then moves the sprite up and down.
    /// </summary>
    private void HelpArrowUpdate(double currentTime, CController controller, CPlayableCharacter player)
    {
        // This checks if we have a current closest mob and we have not pointed at it yet
        switch (m_helpTargetType)
        {
            case TargetType.ClosestMobTemplate:
                {
                    CBasicNPC thisMob = controller.m_game.GetClosestBasicNPCForTemplateID(m_targetID, player.GetPos());
                    if (thisMob != null && thisMob.m_mobData != null)
                    {
                        CNonPlayerCharacter thisNPC = thisMob.m_mobData;
                        CMD5_Model model = thisNPC.GetModelBase();
                        // When another mob has become the nearest of the template, this pointer
                        // hands over. A new HelpInfo with the same settings is added to the player
                        // and builds its own sprite on that mob, while this one starts its closing
                        // fade. Because the stage becomes Closing, the check does not run again
                        // for this instance.
                        if (model != m_helpTarget)
                        {
                            player.AddHelp(new HelpInfo(m_helpActionType, m_helpTargetType, m_targetID));
                            m_transitionStage = HelpInfoStage.Closing;
                            m_transitionCompleteTime = currentTime + TRANSITION_DURATION;
                        }
                    }
                }
                break;
            case TargetType.ClosestPickupItemID:
                break;
        }

        if (m_helpObject != null)
        {
            // At offset 0.28 moving up, a step of 0.1 adds 0.04 to reach 0.32; that is clamped to
            // 0.3 and the speed becomes -0.4. A full sweep takes 0.3 / 0.4 = 0.75 time units.
            double timeChange = (currentTime - m_timeAtLastUpdate);
            double offsetChange = m_speedPerSec * timeChange;
            m_currentOffset += (float)offsetChange;

            if (m_currentOffset > m_maxOffset)
            {
                m_currentOffset = m_maxOffset;
                m_speedPerSec = m_speedPerSec * -1;
            }
            else if (m_currentOffset < 0)
            {
                m_currentOffset = 0;
                m_speedPerSec = m_speedPerSec * -1;
            }
            m_helpObject.gameObject.transform.localPosition = HELP_OBJECT_OFFSET + new Vector3(0, m_currentOffset, 0);
        }
    }

    /// <summary>
    /// Fades the objects out and removes them when the fade reaches zero. Nothing changes,
    /// including the move to Closed, until objects have been created.
    /// </summary>
    private void UpdateClosing(double currentTime, CController controller, CPlayableCharacter player)
    {
        if (m_objectsCreated)
        {
            // TRANSITION_DURATION represents how long we'd like our transition to be
            double transitionDiff = (currentTime - (m_transitionCompleteTime-TRANSITION_DURATION));
            // After Close at time 20 the fade ends at 20.3. At 20.1 the difference is 0.1 and the
            // status is (0.3 - 0.1) / 0.3 ≈ 0.67; at 20.3 it reaches 0.
            m_transitionStatus = (TRANSITION_DURATION - transitionDiff) / TRANSITION_DURATION;

            if (m_transitionStatus <= 0)
            {
                if (m_helpTarget != null)
                {
                    // The pointer unregisters from its target before its objects are destroyed.
                    m_helpTarget.RemoveHelpInfo(this);
                }
                for (int i = 0; i < m_objectList.Count; i++)
                {
                    UnityEngine.Object.Destroy(m_objectList[i]);
                }
                m_objectList.Clear();
                if (m_helpModel != null)
                {
                    UnityEngine.Object.Destroy(m_helpModel);
                    m_helpModel = null;
                }

                m_transitionStage = HelpInfoStage.Closed;
                m_helpObject = null;
            }

            // Alpha is only ever lowered, so a pointer closed partway through its fade-in fades
            // down from where it was instead of jumping brighter.
            if (m_helpObject != null && m_helpObject.alpha > m_transitionStatus)
            {
                m_helpObject.alpha = (float)m_transitionStatus;
            }

            if (m_helpModel != null)
            {
                Material m = m_helpModel.renderer.material;
                if (m != null)
                {
                    // Material.color reads the same _Color property that is written below.
                    Color c = m.color;
                    if (c.a > m_transitionStatus)
                    {
                        float colorScalar = (float)m_transitionStatus;
                        m.SetColor("_Color", new Color(colorScalar, colorScalar, colorScalar, colorScalar));
                    }
                }
            }
        }
    }

    /// <summary>
    /// m_timeAtLastUpdate is recorded after the stage update, so the bob uses the time since the
    /// previous call.
    /// </summary>
    internal void Update(double currentTime, CController controller, CPlayableCharacter player)
    {
        switch (m_transitionStage)
        {
            case HelpInfoStage.Opening:
                UpdateOpening(currentTime, controller, player);
                break;
            case HelpInfoStage.Open:
                UpdateOpen(currentTime, controller, player);
                break;
            case HelpInfoStage.Closing:
                UpdateClosing(currentTime, controller, player);
                break;
        }

        m_timeAtLastUpdate = currentTime;
    }

    /// <summary>
    /// Restarts the opening stage and the bob clock; m_transitionCompleteTime and any objects
    /// already built are left as they are.
    /// </summary>
    internal void Open(double currentTime)
    {
        m_transitionStage = HelpInfoStage.Opening;
        m_timeAtLastUpdate = currentTime;
    }

    /// <summary>
    /// Ignored once closing or closed, so repeated calls do not restart the fade.
    /// </summary>
    internal void Close(double currentTime)
    {
        if (m_transitionStage != HelpInfoStage.Closing && m_transitionStage != HelpInfoStage.Closed)
        {
            m_transitionCompleteTime = currentTime + TRANSITION_DURATION;
            m_transitionStage = HelpInfoStage.Closing;
        }
    }

    /// <summary>
    /// Acts only when the destroyed target is the one the sprite is attached to. Going back to
    /// Opening with m_objectsCreated false makes the next Update search for a mob and build a new
    /// sprite.
    /// </summary>
    internal void OwnerObjectDestroyed(IHelpTarget target)
    {
        if (m_helpTarget == target)
        {
            m_objectList.Clear();
            m_helpTarget = null;
            m_objectsCreated = false;
            m_transitionStage = HelpInfoStage.Opening;
            m_ownerObject = null;
            m_helpObject = null;
        }
    }

    internal void OwnerObjectCreated(IHelpTarget target)
    {

    }

    /// <summary>
    /// Parents a new arrow model to the player's root object. If the player has no model base or
    /// root object, nothing is created and Arrow3DUpdate tries again on its next call. The rotation
    /// set here is replaced by a local rotation in Arrow3DUpdate once the arrow is visible.
    /// </summary>
    private void Add3DArrowToPlayer(double currentTime, CController controller, CPlayableCharacter player)
    {
        GameObject go = null;

        if (player.GetModelBase() != null)
        {
            go = player.GetModelBase().m_rootObject;
        }

        if (go != null)
        {
            GameObject helpPrefab = (GameObject)Resources.Load("Props/interactive/int_help_arrow_01");
            m_helpModel = (GameObject)GameObject.Instantiate(helpPrefab, Vector3.zero, Quaternion.identity);
            m_helpModel.transform.parent = go.transform;
            m_helpModel.transform.localPosition = new Vector3(0, 1, 1);
            m_helpModel.transform.localScale = new Vector3(1, 1, 1);
            m_helpModel.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
            m_objectsCreated = true;
        }
    }

    /// <summary>
    /// The fade-in clock starts as soon as the mob has character data, even when its model has no
    /// floaty label and so no sprite is built.
    /// </summary>
    private void Add2DArrowToMob(CBasicNPC theMob, double currentTime, CController controller, CPlayableCharacter player)
    {
        if (theMob != null && theMob.m_mobData != null)
        {
            CNonPlayerCharacter thisNPC = theMob.m_mobData;
            m_transitionCompleteTime = currentTime + TRANSITION_DURATION;

            CMD5_Model model = thisNPC.GetModelBase();
            if (model != null && model.m_floatyLabelObject != null)
            {
                float iconSpriteWidth = 32f;
                float iconSpriteHeight = 32f;
                GameObject baseObject = model.m_floatyLabelObject;
                GameObject newGO = new GameObject("helpobj");
                // Sharing the label's layer lets the cameras that render the label render the
                // sprite too.
                newGO.layer = baseObject.layer;
                newGO.transform.parent = baseObject.transform;

                newGO.transform.localEulerAngles = new Vector3(0, 0, 0);

                UISprite helpWidget = newGO.AddComponent<UISprite>();
                helpWidget.width = (int)iconSpriteWidth;
                helpWidget.height = (int)iconSpriteHeight;
                helpWidget.atlas = controller.m_game.m_hud.HudAtlas;
                helpWidget.spriteName = "tutorial_hand_down";
                // The bottom pivot places the sprite by its bottom edge at HELP_OBJECT_OFFSET.
                helpWidget.pivot = UIWidget.Pivot.Bottom;
                m_helpObject = helpWidget;

                // This scales the icon down to the actual size we'd like it to be on screen
                float actualIconHeight = 1.2f;
                // 1.2 / 32 = 0.0375, so the 32-unit sprite ends up 1.2 units tall in the label's
                // space.
                newGO.transform.localScale = new Vector3(actualIconHeight / iconSpriteHeight, actualIconHeight / iconSpriteHeight, 1);

                newGO.transform.localPosition = HELP_OBJECT_OFFSET;

                // HelpArrowUpdate and OwnerObjectDestroyed compare against this model.
                m_helpTarget = model;
                m_objectList.Add(newGO);
                m_ownerObject = baseObject;
                m_objectsCreated = true;
            }
        }
    }
}
