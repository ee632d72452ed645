/*
 * Holds one scripted tutorial step (a type code, a list of float parameters read by position and a
 * message string) and applies it to the running game with TakeAction or reverses it with
 * UndoAction. Both methods get the player from controller.m_game and switch on the action type. A
 * case whose parameter list is too short does nothing. Parameters that stand for IDs, enum codes
 * or seconds are truncated to int. Lock actions turn off HUD buttons, joypad directions or camera
 * axes, and the matching UndoAction case turns them back on, so an action that was taken should be
 * undone through the same instance. Some types have a TakeAction case but no undo case, and
 * UndoAction ignores them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

class TutorialAction
{
    /// <summary>
    /// Values are explicit and have gaps. Joypad locks use 40–44, camera locks 45–49 and HUD locks
    /// 50–52, and in each group the first value locks everything in that group.
    /// </summary>
    internal enum ActionType
    {
        None = 0,

        Message = 1,
        TutorialPoint = 2,          // OBSOLETE
        TutorialSpawnPoint = 3 ,    // OBSOLETE
        TutorialMobTemplate = 4 ,   // OBSOLETE
        TutorialItemTemplate = 5 ,  // OBSOLETE

        PopupFile = 8,

        CompleteTutorial = 30,

        UIHelpElement = 31,
        SelectSkill = 32,
        PointToSkillBackground = 33,    // OBSOLETE
        RegisterCharacterEvent = 34,
        ClearEventsOfType = 35,
        RecordSkills = 36,
        RecordCamera = 37,

        LockJoypad = 40,
        LockJoypadPosX = 41,
        LockJoypadPosY = 42,
        LockJoypadNegX = 43,
        LockJoypadNegY	= 44,

        LockCamera = 45,
        LockCameraPosX = 46,
        LockCameraPosY = 47,
        LockCameraNegX = 48,
        LockCameraNegY = 49,

        LockHudButtons = 50,
        LockHudAction = 51,
        LockSkillsButtons = 52,

        CameraMobTemplate = 60,

        FreeStage = 70

    };

    /// <summary>
    /// Read from SelectSkill's parameter 1. SkillID uses parameter 2 as the skill ID directly.
    /// CastTarget treats parameter 2 as a cast-target code and looks for the first slotted skill
    /// with that target. None finds no icon, so nothing is shown.
    /// </summary>
    private enum SkillSelectionType
    {
        None = 0,
        CastTarget = 1,
        SkillID = 2
    };


    private ActionType m_actionType;

    /// <summary>
    /// The meaning of each index depends on m_actionType, and each case in TakeAction and
    /// UndoAction checks the count before indexing.
    /// </summary>
    private List<float> m_actionParams;
    private int m_tutorialID = -1;
    private int m_stageID = -1;
    private int m_actionID = -1;
    /// <summary>
    /// For UIHelpElement and SelectSkill this is the image name given to the holder, and
    /// RemoveImage matches on it. For RegisterCharacterEvent it is the event name, and for
    /// ClearEventsOfType it is passed along with the type.
    /// </summary>
    private string m_message = "";

    /// <summary>
    /// Keeps the caller's list reference rather than a copy, so later changes to that list change
    /// what the action reads.
    /// </summary>
    internal TutorialAction( int tutorialID, int stageID, int actionID, ActionType actionType, List<float> actionParams, string message )
    {
        m_stageID = stageID;
        m_actionID = actionID;
        m_actionType = actionType;
        m_actionParams = actionParams;
        m_message = message;
        m_tutorialID = tutorialID;
    }

    internal ActionType Type { get { return m_actionType; } }

    /// <summary>
    /// Scans in order and stops at the first action whose type matches. It returns null for an
    /// empty list or when no action matches.
    /// </summary>
    internal static TutorialAction GetActionOfType(List<TutorialAction> actionsList, ActionType actionType)
    {
        TutorialAction action = null;
        for (int i = 0; i < actionsList.Count && action == null; ++i)
        {
            TutorialAction checkAction = actionsList[i];
            if (checkAction.m_actionType == actionType)
            {
                action = checkAction;
            }
        }

        return action;
    }

    internal void ActionConfirmed(int takeAction)
    {

    }


    /// <summary>
    /// player stays null when controller.m_game is null. Every case reads m_game or player, so the
    /// game must be loaded before an action is taken.
    /// </summary>
    internal void TakeAction(CController controller)
    {
        CPlayableCharacter player = null;
        if (controller.m_game != null)
        {
            player = controller.m_game.GetPlayer();
        }

        switch (m_actionType)
        {
            // Parameters are [0] mob template ID and [1] interval. Adds a floaty-label pointer
            // aimed at the closest mob of that template. Each call adds another HelpInfo, and
            // UndoAction closes every matching one.
            case ActionType.TutorialMobTemplate:
                if (m_actionParams.Count >= 2)
                {
                    int templateID = (int)m_actionParams[0];
                    int overrideInterval = (int)m_actionParams[1];

                    List<HelpInfo> currentHelp = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.ClosestMobTemplate, templateID);
                    player.AddHelp(new HelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.ClosestMobTemplate, templateID));
                }
            break;

            // Parameter [0] is a spawn ID, and the pointer that is added targets that spawn point.
            case ActionType.TutorialSpawnPoint:
                if (m_actionParams.Count >= 2)
                {
                    int spawnID = (int)m_actionParams[0];
                    int overrideInterval = (int)m_actionParams[1];

                    List<HelpInfo> currentHelp = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.ClosestMobTemplate, spawnID);

                    player.AddHelp(new HelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.SpawnPoint, spawnID));
                }
            break;

            case ActionType.UIHelpElement:
                CUtilities.logDebug("TakeAction ActionType.UIHelpElement tutorial " + m_tutorialID + " Action " + m_actionID + " filename = " + m_message);
                // Needs at least four parameters: [0] position ID, [1] width and [2] height in
                // pixels, and [3] fade-in seconds truncated to int (1.9 becomes 1).
                if (m_actionParams.Count > 3)
                {
                    int positionTutorialID = (int)m_actionParams[0];
                    float widthPixels = m_actionParams[1];
                    float heightPixels = m_actionParams[2];
                    int fadeInSeconds = (int)m_actionParams[3];

                    TutorialPositionInfo posInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(positionTutorialID);
                    if (posInfo != null)
                    {
                        // The position info's PageID picks which screen's image holder receives
                        // the image. If either the position or the holder is missing, the step
                        // does nothing.
                        TutorialImageHolder holder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)posInfo.PageID);

                        if (holder != null)
                        {
                            holder.AddImage(m_message, widthPixels, heightPixels, posInfo, controller, fadeInSeconds);
                        }
                    }
                }
            break;

            case ActionType.SelectSkill:
                // Needs at least six parameters: [0] position ID, [1] selection type, [2] skill ID
                // or cast-target code, [3] width, [4] height and [5] movement ID.
                if (m_actionParams.Count > 5)
                {
                    int positionTutorialID = (int)m_actionParams[0];
                    SkillSelectionType skillSelectionType = (SkillSelectionType)(int)m_actionParams[1];
                    int skillSelectID = (int)m_actionParams[2];
                    float widthPixels = m_actionParams[3];
                    float heightPixels = m_actionParams[4];
                    int movementTutorialID = (int)m_actionParams[5];

                    TutorialPositionInfo posInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(positionTutorialID);
                    if (posInfo != null)
                    {
                        TutorialImageHolder holder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)posInfo.PageID);

                        if (holder != null)
                        {
                            CIcon icon = null;

                            switch (skillSelectionType)
                            {
                                case SkillSelectionType.SkillID:
                                    icon = controller.m_game.m_hud.GetSkillIcon(ICON_TYPE.SKILL, skillSelectID);
                                break;

                                case SkillSelectionType.CastTarget:
                                    // Walks the current slot set in order and stops at the first
                                    // SKILL slot whose template's cast target equals the code. If
                                    // no slot matches, targetSkillID stays -1 and the icon is
                                    // requested for -1.
                                    List<CHudItem> slotItems = controller.m_game.GetSlotManager().GetCurrentSet().Slots;
                                    CSkillTemplate.SKILL_TARGET castTargetCheck = (CSkillTemplate.SKILL_TARGET)skillSelectID;
                                    int targetSkillID = -1;
                                    for (int i = 0; i < slotItems.Count && targetSkillID == -1; ++i)
                                    {
                                        CHudItem item = slotItems[i];
                                        if (item != null && item.m_itemType == ICON_TYPE.SKILL)
                                        {
                                            CSkillTemplate skillTemp = controller.m_game.GetSkillTemplateManager().GetSkillTemplateForID(item.m_serverID);
                                            if (skillTemp.GetCastTarget() == castTargetCheck)
                                            {
                                                targetSkillID = item.m_serverID;
                                            }
                                        }
                                    }

                                    icon = controller.m_game.m_hud.GetSkillIcon(ICON_TYPE.SKILL, targetSkillID);
                                break;
                            }

                            // The image is attached to the icon's texture object. When no icon is
                            // found, nothing is added.
                            if (icon != null)
                            {
                                TutorialUIMovement movementDescription = null;
                                // The movement description from parameter 5 is looked up in the
                                // holder's own MovementManager.
                                movementDescription = holder.MovementManager.GetMovementForID(movementTutorialID);
                                holder.AddImage(m_message, widthPixels, heightPixels, posInfo, controller, icon.m_uiTexture.gameObject, movementDescription);
                            }
                        }
                    }
                }
            break;

            // Disables only the options, chat, emotes and social buttons. The action button and
            // the skill buttons have their own lock types.
            case ActionType.LockHudButtons:
                CUI_Hud hud = controller.m_game.m_hud;
                if (hud != null)
                {
                    hud.enableButton(hud.BtnOptions, false);
                    hud.enableButton(hud.BtnChat, false);
                    hud.enableButton(hud.BtnEmotes, false);
                    hud.enableButton(hud.BtnSocial, false);
                }
            break;

            case ActionType.LockJoypadPosX:
                CUI_Hud hudJoypadPosX = controller.m_game.m_hud;
                if (hudJoypadPosX != null)
                {
                    // The direction is disabled and then ResetJoypad is called. The matching undo
                    // re-enables the direction without a reset.
                    hudJoypadPosX.JoypadEnablePosX(false);
                    hudJoypadPosX.ResetJoypad();
                }
            break;

            case ActionType.LockJoypadPosY:
                CUI_Hud hudJoypadPosY = controller.m_game.m_hud;
                if (hudJoypadPosY != null)
                {
                    hudJoypadPosY.JoypadEnablePosY(false);
                    hudJoypadPosY.ResetJoypad();
                }
            break;

              case ActionType.LockJoypadNegX:
                CUI_Hud hudJoypadNegX = controller.m_game.m_hud;
                if (hudJoypadNegX != null)
                {
                    hudJoypadNegX.JoypadEnableNegX(false);
                    hudJoypadNegX.ResetJoypad();
                }
            break;

              case ActionType.LockJoypadNegY:
                CUI_Hud hudJoypadNegY = controller.m_game.m_hud;
                if (hudJoypadNegY != null)
                {
                    hudJoypadNegY.JoypadEnableNegY(false);
                    hudJoypadNegY.ResetJoypad();
                }
            break;

            case ActionType.LockJoypad:
                CUI_Hud hudJoypad = controller.m_game.m_hud;
                if (hudJoypad != null)
                {
                    // Disables the whole joypad. Undoing this type only calls JoypadEnabled(true),
                    // so per-direction locks set by other actions keep their own state.
                    hudJoypad.JoypadEnabled(false);
                    hudJoypad.ResetJoypad();
                }
            break;

            case ActionType.LockHudAction:
                CUI_Hud hudAction = controller.m_game.m_hud;
                if (hudAction != null)
                {
                    hudAction.ActionButtonEnabled(false);
                }
            break;

            case ActionType.LockSkillsButtons:
                CUI_Hud hudSkills = controller.m_game.m_hud;
                if (hudSkills != null)
                {
                    hudSkills.skillsEnabled(false);
                }
            break;

            // Camera locks only clear flags on the game object. Code that reads these flags
            // decides how movement is blocked.
            case ActionType.LockCameraNegX:
                controller.m_game.CameraNegXEnabled = false;
            break;

            case ActionType.LockCameraPosX:
                controller.m_game.CameraPosXEnabled = false;
            break;

            case ActionType.LockCameraPosY:
                controller.m_game.CameraPosYEnabled = false;
            break;

            case ActionType.LockCameraNegY:
                controller.m_game.CameraNegYEnabled = false;
            break;

            case ActionType.LockCamera:
                // Clears all four camera direction flags at once.
                controller.m_game.CameraNegYEnabled = false;
                controller.m_game.CameraPosXEnabled = false;
                controller.m_game.CameraPosYEnabled = false;
                controller.m_game.CameraNegXEnabled = false;
            break;

            case ActionType.RecordSkills:
                // Turns on a recording flag on the player. UndoAction turns it off.
                player.RecordSkillEvents = true;
            break;

            case ActionType.RecordCamera:
                player.RecordCameraEvents = true;
            break;
            
            case ActionType.RegisterCharacterEvent:
                // Adds a Generic event with no parameters, named by m_message, to
                // player.RecentEvents. TimeSinceEvent conditions find such an event by name
                // through GetGenericEvent.
                List<float> empty = new List<float>();
                CharacterEvent newEvent = new CharacterEvent(CharacterEvent.EventType.Generic, empty);
                newEvent.Name = m_message;
                player.RecentEvents.Add(newEvent);
            break;

            case ActionType.ClearEventsOfType:
                if (m_actionParams.Count > 0)
                {
                    // Parameter [0] is an event-type code cast to CharacterEvent.EventType, and
                    // m_message is passed as the name to clear.
                    CharacterEvent.ClearEventsOfType(player.RecentEvents, (CharacterEvent.EventType)(int)m_actionParams[0], m_message);
                }
            break;

            case ActionType.CameraMobTemplate:
                // Parameter [0] is a mob template ID. The camera pans toward the closest NPC of
                // that template to the player, and only if that NPC has mob data.
                if (m_actionParams.Count >= 1)
                {
                    int  templateID = (int)m_actionParams[0];
                    CBasicNPC basicNPC = controller.m_game.GetClosestBasicNPCForTemplateID(templateID, player.GetPos());
                    if (basicNPC != null && basicNPC.m_mobData != null)
                    {
                        CNonPlayerCharacter mob = basicNPC.m_mobData;
                        Vector3 resultAimpos = mob.GetPos();
                        CGame aGame = controller.m_game;
                        // The aim point is raised 1.6 times the model scale above the mob's
                        // position. With no model controller the scale is 1, so a scale of 2 gives
                        // 3.2 units.
                        float mobsHeight = 1f;
                        CMD5_ModelController mdc = mob.GetModelController();
                        if (mdc != null)
                        {
                            mobsHeight = mdc.m_scale;
                        }
                        Vector3 mobsHeightVector = new Vector3(0, 1.6f * mobsHeight, 0);
            		    Vector3 pdelta = player.GetPos();
                        Vector3 evtargetpos = mob.GetPos() + mobsHeightVector;
                        Vector3 tmppos = evtargetpos;
            		    Vector3 dirAxis = evtargetpos - pdelta; 
            		    Vector3 delta_n = dirAxis.normalized;
            		    Vector3 crossAxis = Vector3.Cross(delta_n, new Vector3(0f, 1f, 0f));
            	  	    crossAxis *= 0.31f;
            		    // Yaw in degrees from the player toward the aim point. A direction of
            		    // (0,0,1) gives Atan2(0,-1) = 180, so t_pan = 0. A direction of (1,0,0)
            		    // gives Atan2(1,-0) = 90, so t_pan = 90.
            		    float t_pan = 180.0f - (float)(Math.Atan2(dirAxis.x, dirAxis.z * -1.0) * 180.0 / Math.PI);
            		    // Pitch is not recomputed. The pan keeps the current m_xangle.
            		    float b_pan = aGame.m_xangle;

            		    Vector3 dirTarToCam = (player.GetPos()) - aGame.m_activeCameraPos;
            		    float range = dirTarToCam.magnitude;
            		    Quaternion yRot = Quaternion.AngleAxis(t_pan, Vector3.up);
            		    Quaternion xRot = Quaternion.AngleAxis(b_pan, Vector3.right);
            		    Quaternion composite = yRot * xRot;
            		    // m_maxZoom is clamped into [0.15, MAX_CAMERA_RANGE] and written back, and
            		    // the clamped value is the camera distance. Below 0.15 the distance
            		    // becomes 0, so a stored 0.1 becomes 0.15 and the camera is placed at the
            		    // anchor point. A value inside the range is used as it is.
            		    float clipByMaxRange = aGame.m_maxZoom;
            		    if (aGame.m_maxZoom < 0.15f) 
            		    {
            		        aGame.m_maxZoom = 0.15f;
            		        clipByMaxRange = 0.0f;
            		    }
            		    else if(aGame.m_maxZoom > CGame.MAX_CAMERA_RANGE)
            		    {
            		        aGame.m_maxZoom = CGame.MAX_CAMERA_RANGE;
            		        clipByMaxRange = CGame.MAX_CAMERA_RANGE;
            		    }
            		    // The backward unit vector is rotated by the new yaw and then by the
            		    // pitch, and scaled by the distance, which gives the camera offset behind
            		    // the player.
            		    Vector3 r_tmp = new Vector3(0, 0, -1);
            		    r_tmp = composite * r_tmp;
            		    r_tmp *= clipByMaxRange;
            		    GameObject xxx = player.GetModelController().m_currentModel.m_rootObject;
            		    // The pan's end position is the player's model root, 2 units up, plus that
            		    // offset.
            		    Vector3 my_tmp = xxx.transform.position + (Vector3.up * 2) + r_tmp;
            		
            		    //Make sure new angle is within 180 of last fullx/y angle
              		    while( (t_pan - aGame.m_yangle)  > 180.0f){t_pan -= 360.0f;}
            		    // Example: with m_yangle 350 and t_pan 10, the difference is -340, so
            		    // t_pan becomes 370. The pan then turns 20 degrees instead of 340.
            		    while( (t_pan - aGame.m_yangle)  < -180.0f){t_pan += 360.0f;}
            		    while( (b_pan - aGame.m_xangle)  > 180.0f){b_pan -= 360.0f;}
            		    while( (b_pan - aGame.m_xangle)  < -180.0f){b_pan += 360.0f;}

            		    evtargetpos = tmppos - (delta_n) - (crossAxis);
    
            		    // The pan runs from the camera's current position, pitch and m_yangle to
            		    // the new position and angles over 0.5 seconds of network time, with
            		    // EaseIn 0.2.
            		    CPan s_pan = new CPan(aGame.m_gameCamera.transform.position, my_tmp, aGame.m_gameCamera.transform.localEulerAngles.x, aGame.m_yangle, b_pan, t_pan, Lidgren.Network.NetTime.Now, Lidgren.Network.NetTime.Now + 0.5);
                        s_pan.EaseIn = 0.2;
              		    aGame.ActiveCameraPan = s_pan;
              		    // The stored angles are set to the pan's end angles right away, so the
              		    // next wrap check compares against the destination and not against the
              		    // frame in progress.
              		    aGame.m_yangle = s_pan.m_EndPanYAngle;
              		    aGame.m_xangle = s_pan.m_EndPanXAngle;
        		    }
                }
            break;

            case ActionType.CompleteTutorial:
                // The completion is sent to the server first, and then the local Tutorial is
                // marked complete. If the tutorial isn't found locally, only the network message
                // goes out.
                controller.m_networkManager.SendTutorialCompleted(m_tutorialID);
                Tutorial completedTutorial = player.TutorialManager.GetTutorialForID( m_tutorialID );
                if ( completedTutorial != null )
                {
                    completedTutorial.TutorialComplete = true;
                }
            break;

            case ActionType.FreeStage:
                Tutorial activeTutorilal = player.TutorialManager.GetTutorialForID( m_tutorialID );
                if ( activeTutorilal != null )
                {
                    // Switches on the tutorial's free stage. UndoAction passes false for the same
                    // tutorial ID.
                    activeTutorilal.SetFreeStageActive( true, controller );
                }
            break;

            default:
                // Types without a case, such as Message and PopupFile, are only logged here.
                CUtilities.logDebug("Tutorial TakeAction : " + m_actionType);
            break;
        }
    }

    /// <summary>
    /// Reverses the effects of TakeAction for the same type. Types with no case here (including
    /// CompleteTutorial, RegisterCharacterEvent, ClearEventsOfType and CameraMobTemplate) fall out
    /// of the switch and change nothing.
    /// </summary>
    internal void UndoAction(CController controller)
    {
        CPlayableCharacter player = null;
        if (controller.m_game != null)
        {
            player = controller.m_game.GetPlayer();
        }

        switch (m_actionType)
        {
            case ActionType.TutorialMobTemplate:
                if (m_actionParams.Count >= 2)
                {
                    int templateID = (int)m_actionParams[0];
                    int overrideInterval = (int)m_actionParams[1];

                    List<HelpInfo> currentHelp = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.ClosestMobTemplate, templateID);
                    // Each help entry that matches is closed with the controller's current time,
                    // not removed.
                    for (int i = 0; i < currentHelp.Count; ++i)
                    {
                        HelpInfo infoClose = currentHelp[i];
                        infoClose.Close(controller.SystemcurrentTimeSeconds());
                    }
                }
            break;

            case ActionType.TutorialSpawnPoint:
                if (m_actionParams.Count >= 2)
                {
                    int spawnID = (int)m_actionParams[0];
                    int overrideInterval = (int)m_actionParams[1];

                    List<HelpInfo> currentHelp = player.GetHelpInfo(HelpInfo.ActionType.FloatyLabelPointer, HelpInfo.TargetType.SpawnPoint, spawnID);
                    for (int i = 0; i < currentHelp.Count; ++i)
                    {
                        HelpInfo infoClose = currentHelp[i];
                        infoClose.Close(controller.SystemcurrentTimeSeconds());
                    }
                }
            break;

            case ActionType.UIHelpElement:
            // Both types keep the position ID in parameter 0, so they share this removal. The
            // image is found by m_message and the position, and only two parameters are needed
            // here.
            case ActionType.SelectSkill:
                CUtilities.logDebug("UndoAction " + m_actionType + " tutorial " + m_tutorialID + " Action " + m_actionID + " filename = " + m_message);
                if (m_actionParams.Count >= 2)
                {
                    int positionTutorialID = (int)m_actionParams[0];

                    TutorialPositionInfo posInfo = controller.m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(positionTutorialID);
                    if (posInfo != null)
                    {
                        TutorialImageHolder holder = controller.m_game.GetTutorialImageHolderForScreen((CGame.GameScreen)posInfo.PageID);

                        if (holder != null)
                        {
                            holder.RemoveImage(m_message, posInfo, controller);
                        }
                    }
                }
            break;

            case ActionType.LockHudButtons:
                CUI_Hud hud = controller.m_game.m_hud;
                if (hud != null)
                {
                    hud.enableButton(hud.BtnOptions, true);
                    hud.enableButton(hud.BtnChat, true);
                    hud.enableButton(hud.BtnEmotes, true);
                    hud.enableButton(hud.BtnSocial, true);
                }
            break;

            case ActionType.LockJoypadPosX:
                CUI_Hud hudJoypadPosX = controller.m_game.m_hud;
                if (hudJoypadPosX != null)
                {
                    // Re-enables the direction without calling ResetJoypad.
                    hudJoypadPosX.JoypadEnablePosX(true);
                }
            break;
            
            case ActionType.LockJoypadPosY:
                CUI_Hud hudJoypadPosY = controller.m_game.m_hud;
                if (hudJoypadPosY != null)
                {
                    hudJoypadPosY.JoypadEnablePosY(true);
                }
            break;
            
            case ActionType.LockJoypadNegX:
                CUI_Hud hudJoypadNegX = controller.m_game.m_hud;
                if (hudJoypadNegX != null)
                {
                    hudJoypadNegX.JoypadEnableNegX(true);
                }
            break;
            
              case ActionType.LockJoypadNegY:
                    CUI_Hud hudJoypadNegY = controller.m_game.m_hud;
                    if (hudJoypadNegY != null)
                    {
                        hudJoypadNegY.JoypadEnableNegY(true);
                    }
            break;
            
            case ActionType.LockJoypad:
                CUI_Hud hudJoypad = controller.m_game.m_hud;
                if (hudJoypad != null)
                {
                    hudJoypad.JoypadEnabled(true);
                }
            break;

            case ActionType.LockHudAction:
                CUI_Hud hudAction = controller.m_game.m_hud;
                if (hudAction != null)
                {
                    hudAction.ActionButtonEnabled(true);
                }
            break;

            case ActionType.LockSkillsButtons:
                CUI_Hud hudSkills = controller.m_game.m_hud;
                if (hudSkills != null)
                {
                    hudSkills.skillsEnabled(true);
                }
            break;

            case ActionType.LockCameraNegX:
                controller.m_game.CameraNegXEnabled = true;
            break;

            case ActionType.LockCameraPosX:
                controller.m_game.CameraPosXEnabled = true;
            break;

            case ActionType.LockCameraPosY:
                controller.m_game.CameraPosYEnabled = true;
            break;

            case ActionType.LockCameraNegY:
                controller.m_game.CameraNegYEnabled = true;
            break;

            case ActionType.LockCamera:
                // Re-enables all four axes, including any that a separate single-axis lock action
                // still expects to be locked.
                controller.m_game.CameraNegYEnabled = true;
                controller.m_game.CameraPosXEnabled = true;
                controller.m_game.CameraPosYEnabled = true;
                controller.m_game.CameraNegXEnabled = true;
            break;

            case ActionType.RecordSkills:
                player.RecordSkillEvents = false;
            break;

            case ActionType.RecordCamera:
                player.RecordCameraEvents = false;
            break;

            case ActionType.FreeStage:
                // Turns the free stage off if the tutorial is still known to the player's
                // TutorialManager.
                Tutorial activeTutorilal = player.TutorialManager.GetTutorialForID( m_tutorialID );

                if ( activeTutorilal != null )
                {
                    activeTutorilal.SetFreeStageActive( false, controller );
                }
            break;
        }
    }
}
