/*
 * Runs the NPC dialogue panel. startConversation links an NPC to this HUD and builds a half-second
 * camera pan, which update plays frame by frame. LoadConversation reads a conversation file, picks
 * the opening line from its start conditions and filters each option through checkCondition, and
 * SetConvoVariables then builds one button per remaining option. ClickHUD maps a pressed button
 * back to its option, runs that option's actions through ParseChoiceAction, advances the
 * conversation, and either rebuilds the panel or clears it. currentLine, m_conversation and
 * m_OptionButtons are shared by these steps and must stay in step, because a button's position in
 * m_OptionButtons is taken as its option index.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Lidgren.Network;

class ConversationHUD
{
	float m_convoScreenHeight;

	List<Texture2D> m_optionMarkers = new List<Texture2D>();

	/// <summary>
	/// Built by startConversation and stepped by update while m_panningToConversation is set;
	/// getEndPanAngle reads its end yaw, so it is null until the first startConversation.
	/// </summary>
	CPan m_conversationPan;

	/// <summary>
	/// NPC being talked to; StopCurrentConversation resets its talking state and model angle and
	/// unlinks it from this HUD.
	/// </summary>
	internal CNonPlayerCharacter m_convoTarget = null;

	/// <summary>
	/// True while a conversation should be visible; EnablenConversationIfActive only acts while it
	/// is set.
	/// </summary>
	internal bool bShowWindow;
	bool bNewLine;

	/// <summary>
	/// Set by startConversation and cleared by update on the frame the pan reports it has finished.
	/// </summary>
	bool m_panningToConversation;

	/// <summary>
	/// Shop ID chosen by a SHOP action, -1 when none; LoadConversation resets it to -1 each time,
	/// together with bOpenBank and m_openMail.
	/// </summary>
	internal int m_OpenShopID;

	internal bool bOpenBank;
	bool m_showDebug;
	int m_touchedOption;

	internal bool m_openMail;

	/// <summary>
	/// NPC line after substitutions, shown in m_ConversationText.
	/// </summary>
	string m_currentLineText;
	string m_targetName;

	Conversation m_conversation;
	/// <summary>
	/// Line on screen, null when nothing is loaded. Its options list is filtered in place, so
	/// options that fail their conditions are removed from the loaded line itself.
	/// </summary>
	ConvoLine currentLine;

	internal int m_npcID;
	
	CGame m_game;

	internal GameObject m_objConversationTarget;
	/// <summary>
	/// Filled in option order by SetConvoVariables, so ClickHUD can use a button's index here as
	/// the index into currentLine.options.
	/// </summary>
	List<GameObject> m_OptionButtons = new List<GameObject>(); // pnlConversation/Option * [up to 6]
	UIPanel m_pnlConversationTarget;
	
	UIPanel m_pnlConversation;
	GameObject m_pnlConversationObject;
	GameObject m_ConversationTextObject;
	UILabel m_ConversationText;
	
	GameObject m_OptionTemplate; // template for conversation option buttons
	
	/// <summary>
	/// Finds the panels and label by scene object name, so pnlConversation, pnlConversationTarget
	/// and Conversation Text must exist when the HUD is built; otherwise GameObject.Find returns
	/// null and the GetComponent calls throw.
	/// </summary>
	internal ConversationHUD( CGame game)
	{
		m_game = game;
		currentLine = null;
		m_conversation = null;
		bShowWindow = false;
		bNewLine = false;
		m_convoTarget = null;
		
		m_touchedOption = -1;

		m_OpenShopID = -1;
		bOpenBank = false;

		m_currentLineText = String.Empty;
		m_targetName = null;
		
		m_npcID = -1;

		m_convoScreenHeight = 480.0f; // default to landscape.
		
		m_pnlConversationObject = GameObject.Find( "pnlConversation" );
		
		m_objConversationTarget = GameObject.Find( "pnlConversationTarget" );
		
		
		m_pnlConversation = m_pnlConversationObject.GetComponent<UIPanel>();
		m_pnlConversationTarget = m_objConversationTarget.GetComponent<UIPanel>();
		
		// The target panel stays hidden until a conversation is loaded.
		m_pnlConversationTarget.enabled = false;
		
		
		m_ConversationTextObject = GameObject.Find( "Conversation Text" );
		m_ConversationText = m_ConversationTextObject.GetComponent<UILabel>();
		
		m_OptionTemplate = (GameObject)Resources.Load( "Prefabs/btnConversationOption", typeof(GameObject) );
		
		resize();
	}
	
	
	/// <summary>
	/// Releases the NPC, hides both panels and asks the tutorial manager to recheck. It does not
	/// call ClearConversation, so m_conversation, currentLine and the option buttons are left as
	/// they were.
	/// </summary>
	internal void StopCurrentConversation()
	{
		if (m_convoTarget!=null)
		{
			m_convoTarget.StopBehaviorState( CCharacter.CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING );
			m_convoTarget.GetModelController().resetAngle();
			m_convoTarget.SetConvoHud(null);
		}
		
		m_convoTarget = null;
		
		m_pnlConversation.enabled = false;
		m_pnlConversation.gameObject.SetActive(false);
		m_pnlConversationTarget.enabled = false;

		bShowWindow = false;

		if ( m_game.GetPlayer() != null )
		{
			m_game.GetPlayer().TutorialManager.RecheckRequired();
		}
	}
	
	/// <summary>
	/// Shows or hides the panels without touching conversation state. Nothing happens while
	/// bShowWindow is false, so a closed conversation stays hidden even when this is called with
	/// true.
	/// </summary>
	internal void EnablenConversationIfActive( bool enable )
	{
		if ( bShowWindow )
		{
			m_pnlConversation.enabled = enable;
			m_pnlConversation.gameObject.SetActive(enable);
			m_pnlConversationTarget.enabled = enable;
		}
	}
	
	void resize()
	{
		CController.resizeObject( m_pnlConversationObject );
	}
	
	/// <summary>
	/// Replaces any loaded conversation. A negative ID closes it. Otherwise the file for the ID is
	/// read using the player's class name, the opening line is chosen, options that fail their
	/// conditions are dropped, and the panel is built. If the file or the opening line is not
	/// valid, the window flag is cleared and the state is wiped. The SHOP, BANK and MAIL results
	/// are reset on every path.
	/// </summary>
	internal void LoadConversation( int conversation_id)
	{
		m_conversation = new Conversation();
		currentLine = null;
		
		if ( conversation_id >= 0 )
		{
			string conversation_filename = m_game.m_controller.getConversationFilename(conversation_id);
			// The player must exist here, because its character data supplies the class name
			// passed to the file reader.
			CCharacterData charData = m_game.GetPlayer().CharacterData;
			
			if (
				m_conversation.GetConversationFromFile(
							conversation_filename,
							m_game.m_controller.GetClassNameManager().GetClassNameForType(
									charData.GetClassType()
							)
				)
			)
			{
				// The line is also stored in m_conversation.m_line, because SetConvoVariables
				// reads it from there rather than from currentLine.
				currentLine = m_conversation.m_line = GetFirstLine();
			
				if ( currentLine != null )
				{
					// check if choice conditions are met, remove choice if not.
					for (int i = currentLine.options.Count-1; i >=0; i--)
					{
						ConvoOption option = currentLine.options[i];
						bool allConditionsTrue = true;
						for (int j = 0; j < option.choiceConditions.Count; j++)
						{
							allConditionsTrue = checkCondition(option.choiceConditions[j]);
							if (allConditionsTrue)
								CUtilities.logDebug("PASSED Choice Condition "+ option.choiceConditions[j]);
							if (!allConditionsTrue)
							{
								CUtilities.logDebug("FAILED Choice Condition "+ option.choiceConditions[j]);
								break;
							}
						}
						if ( !allConditionsTrue )
						{
							currentLine.options.RemoveAt(i);
						}
					}
	
					bNewLine = true;
					bShowWindow = true;
					// Panels are switched on only while the game screen is active; bShowWindow is
					// still set, so EnablenConversationIfActive can show them later.
					if ( (int)m_game.m_activeScreen == (int)CGame.GameScreen.Game )
					{
						m_pnlConversation.enabled = true;
						m_pnlConversation.gameObject.SetActive(m_pnlConversation.enabled);
						m_pnlConversationTarget.enabled = true;
					}
					SetMarkers( true );
					SetConvoVariables();
					SetTextHeight();
				}
				else
				{
					// no valid convoline found
					bShowWindow = false;
					ClearConversation();
				}
			}
			else
			{
				// not valid convo file.
				bShowWindow = false;
				ClearConversation();
			}
			

			// Runs whether or not loading succeeded, so the tutorial sees the new conversation
			// state either way.
			if ( m_game.GetPlayer() != null )
			{
				m_game.GetPlayer().TutorialManager.RecheckRequired();
			}
		}
		else
		{
			bShowWindow = false;
			ClearConversation();
		}

		// Cleared after loading, so no SHOP, BANK or MAIL result from an earlier conversation is
		// still pending.
		m_OpenShopID = -1;
		bOpenBank = false;
		m_openMail = false;
	}

	/// <summary>
	/// Links the NPC to this HUD and sets up a half-second camera pan toward the NPC's head. It
	/// loads no lines itself.
	/// </summary>
	internal void startConversation( CNonPlayerCharacter convoTarget )
	{
		bShowWindow = true;
		m_panningToConversation = true;
		
		m_convoTarget = convoTarget;
		m_convoTarget.SetConvoHud(this);
		
		// CHANGE ANGLE.
		CMD5_ModelController npcModelController = m_convoTarget.GetModelController();
		
		
		// Head height is 1.6 units times the model scale, or 1.6 when the NPC has no model
		// controller; for example, a scale of 1.5 gives 2.4.
		float npcScale = 1.0f;
		if ( npcModelController != null )
			npcScale = npcModelController.m_scale;
		Vector3 offset = new Vector3( 0.0f, 1.6f * npcScale, 0.0f );
		
		
		Vector3 startLook = new Vector3( m_game.m_xpos, convoTarget.GetPos().y, m_game.m_zpos ) + offset; // start and end point should both be the same height
		Vector3 endLook = convoTarget.GetPos() + offset; // plus the offset to be pointing at the head.
		
		if ( npcModelController != null )
		{
			// When there is a model, its own position replaces the character position for both
			// points.
			startLook = new Vector3( m_game.m_xpos, npcModelController.m_pos.y, m_game.m_zpos ) + offset;
			endLook = npcModelController.m_pos + offset;
		}

		// Both points share the NPC's height, so this is a level direction from the player to the
		// NPC.
		Vector3 from = endLook - startLook;
		Vector3 normalised = from.normalized;
		
		// Crossing the direction with world up gives a horizontal sideways vector, which is scaled
		// to 0.31 units for the camera offset.
		Vector3 left = Vector3.Cross(normalised, new Vector3(0.0f, 1.0f, 0.0f));
		left *= 0.31f;
		
		// Yaw in degrees for a camera facing the NPC, found as 180 minus the heading given by
		// Atan2(x, -z). For example, from = (0,0,1) gives Atan2(0,-1) = 180 degrees, so the angle
		// is 0.
		float angle = 180.0f - (float)((Math.Atan2(from.x, -from.z) * 180) / Math.PI);
		
		// Get closest angle for our chosen method !
		while ( angle - m_game.m_yangle > 180.0f )
		{
			angle -= 360.0f;
		}
		while ( angle - m_game.m_yangle < -180.0f )
		{
			angle += 360.0f;
		}

		
		// Moves the end point one unit back along the view direction and 0.31 units sideways.
		endLook = endLook - normalised - left; // angle back a bit, and put off to the left to give the 'look at eachother' impression - also, 60degrees, to the right (camera) relative to the target appears better in our UI.
		// update reads the pan's current position and X and Y angles on each frame. The start is
		// the camera's present position and pitch and the game's yaw, the end uses pitch 0 and the
		// wrapped yaw, and the time window runs from now to half a second later.
		m_conversationPan = new CPan
		(
			m_game.m_gameCamera.transform.position,
			endLook,
			m_game.m_gameCamera.transform.localEulerAngles.x,
			m_game.m_yangle,
			0.0f,
			angle,
			NetTime.Now,
			NetTime.Now+0.5f
		);
		
	}
	
	void SetMarkers( bool in_set )
	{
		if ( in_set )
		{
		}
		else
		{
			m_optionMarkers.Clear();
		}
	}
	
	void SetTextHeight()
	{
	}
	
	/// <summary>
	/// Rebuilds the panel from m_conversation.m_line. It sets the NPC text, destroys the previous
	/// option buttons, and makes one button from the prefab for each remaining option.
	/// </summary>
	void SetConvoVariables()
	{
		currentLine = m_conversation.m_line;

		ParseLineText(currentLine.lineText);
		
		int convoChoiceCount = currentLine.options.Count;
		if (convoChoiceCount == 1)
			convoChoiceCount = 0;
		
		m_touchedOption = -1;
		
	m_ConversationText.text = m_currentLineText; 
		
		// REMOVE OLD OPTION LINES
		for (int i = 0; i < m_OptionButtons.Count; i++)
		{
			GameObject.Destroy( m_OptionButtons[i] );
		}
		
		m_OptionButtons.Clear();
		
		// DRAW OPTIONS
		for (int i = 0; i < currentLine.options.Count; i++)
		{
						GameObject convoOptionButton = (GameObject)GameObject.Instantiate(m_OptionTemplate);
						convoOptionButton.name = "Option" + (i + 1);
						convoOptionButton.transform.parent = m_pnlConversationObject.transform;
			convoOptionButton.transform.localPosition = new Vector3 (-109.0f ,(((currentLine.options.Count) - i - 1) * (27))-122.0f,(float)0);
			convoOptionButton.transform.localScale = new Vector3 (  (float)1, (float)1, (float)1);
		
			UILabel txtConversationButton = convoOptionButton.GetComponentInChildren<UILabel>();
			txtConversationButton.color = Color.green; // OVERRIDE CONTROLLER
			
			UISprite convImageSymbol = convoOptionButton.transform.Find("symbol").gameObject.GetComponent<UISprite>();
			UISprite convImageHelpSprite = convoOptionButton.transform.Find("helpSprite").gameObject.GetComponent<UISprite>();

			string convoTxt = currentLine.options[i].choiceText;
			// Only one leading three-character tag is read, tested in this order. It picks the
			// icon and is stripped from the text.
			if (convoTxt.StartsWith("[Q]"))
			{
				convImageSymbol.spriteName = "conv_icon_quest";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[Y]"))
			{
				convImageSymbol.spriteName = "conv_icon_tick";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[N]"))
			{
				convImageSymbol.spriteName = "conv_icon_cross";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[S]"))
			{
				convImageSymbol.spriteName = "conv_icon_coins";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[X]"))
			{
				convImageSymbol.spriteName = "conv_icon_exit";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[T]"))
			{
				convImageSymbol.spriteName = "conv_icon_mortar";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[C]"))
			{
				convImageSymbol.spriteName = "conv_icon_tquest";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[I]"))
			{
				convImageSymbol.spriteName = "conv_icon_info";
				convoTxt = convoTxt.Substring(3);
			}
			else if (convoTxt.StartsWith("[M]"))
			{
				convImageSymbol.spriteName = "conv_icon_mail";
				convoTxt = convoTxt.Substring(3);
			}
			else
			{
				// HIDE ICON, move text
				convImageSymbol.enabled = false;
					
				Vector3 originaltxtPos = txtConversationButton.transform.localPosition;
				
				// With no icon, the text starts at the icon's left edge, found as the icon's x
				// minus half its width. For example, an icon at x 20 that is 30 wide gives x 5.
				float newXPos =  convImageSymbol.transform.localPosition.x - (int)(convImageSymbol.width/2);
				txtConversationButton.transform.localPosition = new Vector3 
				(
					newXPos,
					originaltxtPos.y,
					originaltxtPos.z
				); 
			}
			
			// Look for and extract help tags.
			if (convoTxt.Contains("[H]"))
			{
				convImageHelpSprite.enabled = true;
				
				TutorialUIMovement tutorialUIMovement = null;
				
				TutorialPositionInfo position = m_game.MasterTutorialUIInfoManager.GetTutorialPositionInfoForID(14);
			    TutorialImageHolder tutorialImageHolder = m_game.GetTutorialImageHolderForScreen( CGame.GameScreen.Game );
				tutorialUIMovement = tutorialImageHolder.MovementManager.GetMovementForID(11);
				
				tutorialImageHolder.AddImage( "Textures/popups/tutorial_hand_right_down".ToString(), 98.0f, 98.0f, position, m_game.m_controller, convImageHelpSprite.gameObject, tutorialUIMovement );
				
				convoTxt = convoTxt.Replace( "[H]", string.Empty );
			}
			else
			{
				convImageHelpSprite.enabled = false;
			}
			
			// Substitutions run after the tags are stripped, so the tags never reach
			// doSubstitutions.
			txtConversationButton.text = doSubstitutions(convoTxt);
			// Added in the same order as the options, so index i here matches
			// currentLine.options[i] in ClickHUD.
			m_OptionButtons.Add(convoOptionButton);

		}
		// The HUD takes the new option buttons' clicks (CUI_Hud.ButtonPressed hands them to ClickHUD).
		CUtilities.SetUpButtonManager(m_game.m_hud);
	}
	
	/// <summary>
	/// Destroys the option buttons and drops the conversation and current line. The panels are not
	/// hidden here; callers set bShowWindow themselves.
	/// </summary>
	void ClearConversation()
	{
		for (int i = 0; i < m_OptionButtons.Count; i++)
		{
			GameObject.Destroy( m_OptionButtons[i] );
		}
		
		m_OptionButtons.Clear();
		
		m_conversation = null;
		SetMarkers(false);

		currentLine = null;
		CUtilities.logDebug("ConversationHUD cleared");
	}
	
	
	void ParseLineText(string in_line)
	{
		m_currentLineText = in_line;
		m_currentLineText = doSubstitutions(in_line);
	}





	/// <summary>
	/// Replaces [NAME], [RACE] and [CLASS] with the player's values, ignoring case, then applies
	/// each substitution pair from the conversation's parser in list order. It needs a loaded
	/// m_conversation. Without character data the text comes back unchanged.
	/// </summary>
	string doSubstitutions(string sourceString)
	{
		CCharacterData playerCharData = m_game.GetPlayer().CharacterData;
		if (playerCharData != null)
		{
			// tutorial should work with / without [NAME] tag
			sourceString = CheckForReplace(sourceString, "[NAME]", playerCharData.GetName());
			sourceString = CheckForReplace(sourceString, "[RACE]", m_game.m_controller.GetClassNameManager().GetRaceNameForType(playerCharData.GetRaceType()));
			sourceString = CheckForReplace(sourceString, "[CLASS]", m_game.m_controller.GetClassNameManager().GetClassNameForType(playerCharData.GetClassType()));
			
			for (int str = 0; str < m_conversation.convoParser.m_StringSubs.Count; str++)
			{
				sourceString = CheckForReplace(sourceString, m_conversation.convoParser.m_StringSubs[str].m_originalString, m_conversation.convoParser.m_StringSubs[str].m_replacementString);
			}
		}
		else
			CUtilities.logDebug("Conversation Parsing: No player data found!");
		
		
		return sourceString;
	}


	/// <summary>
	/// Replaces every occurrence, ignoring case. Each search resumes after the inserted text, so a
	/// replacement that contains the tag is not expanded again. For example, "Hi [name]!" with
	/// [NAME] → "Bob" finds the tag at 3, becomes "Hi Bob!", and the next search starts at 6 and
	/// finds nothing. A null replacement removes the tag, and the search resumes at the same index.
	/// </summary>
	string CheckForReplace(string sourceString, string findString, string replaceString)
	{
	
	
		for ( int i = sourceString.ToUpper().IndexOf(findString.ToUpper()); i > -1; i = sourceString.ToUpper().IndexOf(findString.ToUpper(),i + (replaceString == null ? 0 : replaceString.Length)))
		{
			sourceString = sourceString.Substring(0,i)+replaceString+sourceString.Substring(i+findString.Length);
		}
		
		return sourceString;


	}
	

	/// <summary>
	/// Returns the goto target of the first start point, in list order, whose conditions all pass;
	/// a start point with no conditions passes. If none pass, the first entry of m_convoLines is
	/// used. A null result makes LoadConversation clear the conversation.
	/// </summary>
	ConvoLine GetFirstLine()
	{
		// check for start points list
		for (int j = 0; j< m_conversation.m_startPoints.Count; j++)
		{
			ConvoStart conversationStartPoint = m_conversation.m_startPoints[j];
			bool allConditionsTrue = true;
			// loop through all conditions
			for (int i = 0; i< conversationStartPoint.startConditions.Count; i++)
		    {
		        allConditionsTrue = checkCondition(conversationStartPoint.startConditions[i]);
		        if (allConditionsTrue)
					CUtilities.logDebug("PASS Check Start Point "+ conversationStartPoint.startConditions[i]);
		        if (!allConditionsTrue)
				{
					CUtilities.logDebug("FAIL Check Start Point "+ conversationStartPoint.startConditions[i]);
					break;
				}
		    }        
			// if conditions met 
		    if (allConditionsTrue)
			{
				return m_conversation.GetLineFromTag( conversationStartPoint.startGoto );
			}
		}
		// if all failed return "def".
		return m_conversation.m_convoLines[0];
	}

	/// <summary>
	/// Evaluates one condition whose first word is its name and whose remaining words are
	/// parameters. Unknown names pass. A known name with too few parameters logs a message and
	/// passes. Numeric parameters go through int.Parse, which throws on text that is not a number.
	/// </summary>
	bool checkCondition( string conditionString)
	{
		QuestHolder questHolder = m_game.GetQuestHolder();
			
		// Splits on single spaces, so two spaces in a row give an empty parameter, which int.Parse
		// rejects.
		string[] conditionStringSplit = conditionString.Split(' ');
		int cond_parameter_count = conditionStringSplit.Length;
		string cond_condition = conditionStringSplit[0];

		switch( cond_condition )
		{
		// KEYCHOICE_MADE and KEYCHOICE_RESULT pass whether or not their parameters are present.
		case "KEYCHOICE_MADE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - KEYCHOICE_MADE needs 1 parameter: " + conditionString );
				return true;
			}
			
			return true;
			break;
		case "KEYCHOICE_RESULT":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - KEYCHOICE_RESULT needs 2 parameters: " + conditionString );
				return true;
			}
			
			return true;
			break;
		case "QUEST_AVAILABLE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_AVAILABLE needs 1 parameter: " + conditionString );
				return true;
			}
			
			// Only the first quest ID is checked; any further IDs are ignored.
			int cond_quest_id_A = System.Int32.Parse(conditionStringSplit[1]);
			
			// Quest in list and not taken.
			if (questHolder.IsAvailable(cond_quest_id_A))
				return true;
			else
				return false;
			break;
		case "QUEST_NOT_AVAILABLE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_AVAILABLE needs 1 parameter: " + conditionString );
				return true;
			}
			
			// Passes if any one of the listed quests is not available.
			for ( int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_B = System.Int32.Parse(conditionStringSplit[quest_param]);
			
				if (!questHolder.IsAvailable(cond_quest_id_B))
					return true;
			}
			
			return false;
			break;
		case "QUEST_NOT_YET_AVAILABLE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_NOT_YET_AVAILABLE needs 1 parameter: " + conditionString );
				return true;
			}
			
			// As with the other quest ID lists, this passes as soon as one ID matches. For
			// example, QUEST_NOT_YET_AVAILABLE 4 7 passes if either 4 or 7 is not yet available.
			for ( int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_C = System.Int32.Parse(conditionStringSplit[quest_param]);
			
				if (questHolder.IsNotYetAvailable(cond_quest_id_C))
					return true;
			}
			
			return false;
			break;
		case "QUEST_COMPLETE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_COMPLETE needs 1 parameter: " + conditionString );
				return true;
			}
			
			for ( int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_D = System.Int32.Parse(conditionStringSplit[quest_param]);
			
				if (questHolder.IsCompleted(cond_quest_id_D))
					return true;
			}
			
			return false;
			break;
		case "QUEST_NOT_COMPLETE":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_COMPLETE needs 1 parameter: " + conditionString);
				return true;
			}
			
			for ( int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_E = System.Int32.Parse(conditionStringSplit[quest_param]);
			
				// Passes if any listed quest is not completed, so it fails only when all of them
				// are completed.
				if (!questHolder.IsCompleted(cond_quest_id_E))
					return true;
			}
			
			return false;
			break;
		case "HAVE_ITEM":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - HAVE_ITEM needs 2 parameter: " + conditionString );
				return true;
			}
			
			// The parameters are the item ID and then the minimum count. For example, HAVE_ITEM 12
			// 3 passes with three or more of item 12, and NOT_HAVE_ITEM 12 3 passes with two or
			// fewer.
			int cond_item_id_A = int.Parse( conditionStringSplit[1] );
			if (m_game.m_playersInvent.getInventoryCount(cond_item_id_A) >= int.Parse( conditionStringSplit[2] ))
				return true;
			else
				return false;

			break;
		case "NOT_HAVE_ITEM":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - HAVE_ITEM needs 2 parameter: " + conditionString );
				return true;
			}
			
			int cond_item_id_B =  int.Parse( conditionStringSplit[1] );
			if (m_game.m_playersInvent.getInventoryCount(cond_item_id_B) < int.Parse( conditionStringSplit[2] ))
				return true;
			else
				return false;
			
			break;
		case "HAS_COINS":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - HAS_COINS needs 1 parameter: " + conditionString );
				return true;
			}
			
			// Passes at or above the given amount; NOT_HAS_COINS below it passes strictly below
			// the amount, so exactly one of the two holds.
			int cond_coins_A = m_game.GetPlayer().CharacterData.GetInventory().getCoins();
			
			if (cond_coins_A >= int.Parse(conditionStringSplit[1]))
				return true;
			else
				return false;
			break;
			
		case "NOT_HAS_COINS":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - HAS_COINS needs 1 parameter: " + conditionString );
				return true;
			}
			
			int cond_coins_B = m_game.GetPlayer().CharacterData.GetInventory().getCoins();
			
			if (cond_coins_B < int.Parse(conditionStringSplit[1]))
				return true;
			else
				return false;
			break;
		case "CLASS":
			if (cond_parameter_count < 1)
			{
				CUtilities.logDebug("CV: Start error - CLASS needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			// A bare CLASS, with no names after it, matches nothing and fails; a bare NOT_CLASS
			// passes.
			CLASS_TYPE cond_class_type_A = m_game.GetPlayer().CharacterData.GetClassType();
			string cond_class_name_A = m_game.m_controller.GetClassNameManager().GetClassNameForType(cond_class_type_A).ToUpper();
			
			// Allow multiple classes.
			bool cond_classMatch_A = false;
			for ( int class_param = 1; class_param < cond_parameter_count; class_param++ )
			{
				// compare ignoring case.
				if (cond_class_name_A.Equals( conditionStringSplit[class_param].ToUpper() ) )
				{
					cond_classMatch_A = true;
					break;
				}
			}
			
			if (cond_classMatch_A)
				return true;
			else
				return false;
			break;
			
		case "NOT_CLASS":
			if (cond_parameter_count < 1)
			{
				CUtilities.logDebug("CV: Start error - CLASS needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			CLASS_TYPE cond_class_type_B = m_game.GetPlayer().CharacterData.GetClassType();
			string cond_class_name_B = m_game.m_controller.GetClassNameManager().GetClassNameForType(cond_class_type_B).ToUpper();
			
			// Allow multiple classes.
			bool cond_classMatch_B = false;
			for ( int class_param = 1; class_param < cond_parameter_count; class_param++ )
			{
				// compare ignoring case.
				if (cond_class_name_B.Equals( conditionStringSplit[class_param].ToUpper() ) )
				{
					cond_classMatch_B = true;
					break;
				}
			}
			
			if (! cond_classMatch_B )
				return true;
			else
				return false;
			break;
		case "HAS_ABILITY":
			if (cond_parameter_count < 1)
			{
				CUtilities.logDebug("CV: Start error - HAS_ABILITY needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			// Every listed ability is required, unlike the quest lists, and with no IDs it passes.
			// NOT_HAS_ABILITY is its negation, passing as soon as one listed ability is missing.
			bool cond_hasAllAbilities_A = true;
			
			for ( int ability_param = 1; ability_param < cond_parameter_count; ability_param++ )
			{
				if (! m_game.GetPlayer().CharacterData.hasAbility( int.Parse( conditionStringSplit[ability_param] ) ) )
				{
					cond_hasAllAbilities_A = false;
				}
			}
			
			if (cond_hasAllAbilities_A)
				return true;
			else
				return false;
			break;
		case "NOT_HAS_ABILITY":
			if (cond_parameter_count < 1)
			{
				CUtilities.logDebug("CV: Start error - HAS_ABILITY needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			bool cond_hasAllAbilities_B = true;
			
			for ( int ability_param = 1; ability_param < cond_parameter_count; ability_param++ )
			{
				if (! m_game.GetPlayer().CharacterData.hasAbility( int.Parse( conditionStringSplit[ability_param] ) ) )
				{
					cond_hasAllAbilities_B = false;
				}
			}
			
			
			if (! cond_hasAllAbilities_B)
				return true;
			else
				return false;
			break;
		case "LEVEL_GREATER_THAN":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - LEVEL_GREATER_THAN needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			int cond_level_A = int.Parse( conditionStringSplit[1] );
				
			bool cond_is_greater_level_A = false;
			// The comparison is strict: LEVEL_GREATER_THAN 10 needs level 11 or higher, and
			// LEVEL_LESS_THAN 10 needs level 9 or lower.
			if ( m_game.GetPlayer().GetLevel() > cond_level_A )
				cond_is_greater_level_A = true;
				
			if (cond_is_greater_level_A)
				return true;
			else
				return false;
			break;
		case "LEVEL_LESS_THAN":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - LEVEL_LESS_THAN needs at least 1 parameter: " + conditionString );
				return true;
			}
			
			int cond_level_B = int.Parse( conditionStringSplit[1] );
				
			bool cond_is_greater_level_B = false;
			if ( m_game.GetPlayer().GetLevel() < cond_level_B )
				cond_is_greater_level_B = true;
				
			if (cond_is_greater_level_B)
				return true;
			else
				return false;
			break;
		case "STAGE_AVAILABLE":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - STAGE_AVAILABLE needs 2 parameters: " + conditionString );
				return true;
			}
			
			// Parameters come in pairs of quest ID and stage number, and the condition passes if
			// any pair's stage is available. (count-1)/2 drops an odd trailing value:
			// "STAGE_AVAILABLE 5 2 6" has a count of 4, so only the pair (5,2) is checked.
			for (int i = 0; i < (cond_parameter_count-1)/2;i++ )
			{
				int cond_stage_quest_id_A =  int.Parse( conditionStringSplit[1+(i*2)] );
				int cond_stage_number_A =  int.Parse( conditionStringSplit[2+(i*2)] );
				
				if ( questHolder.IsStageAvailable( cond_stage_quest_id_A, cond_stage_number_A ) )
					return true;
			}
			return false;
			break;
		case "STAGE_NOT_AVAILABLE":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - STAGE_AVAILABLE needs 2 parameters:" + conditionString );
				return true;
			}
			
			for (int i = 0; i < (cond_parameter_count-1)/2;i++ )
			{
				int cond_stage_quest_id_B =  int.Parse( conditionStringSplit[1+(i*2)] );
				int cond_stage_number_B =  int.Parse( conditionStringSplit[2+(i*2)] );
				
				// Passes if any listed pair's stage is not available.
				if ( ! questHolder.IsStageAvailable( cond_stage_quest_id_B, cond_stage_number_B ) )
					return true;
			}
			return false;
			break;
		case "STAGE_COMPLETE":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters:" + conditionString );
				return true;
			}
			
			for (int i = 0; i < (cond_parameter_count-1)/2;i++ )
			{	
				int cond_stage_quest_id_C =  int.Parse( conditionStringSplit[1+(i*2)] );
				int cond_stage_number_C =  int.Parse( conditionStringSplit[2+(i*2)] );
				
				// Same pairing rule as STAGE_AVAILABLE; passes on the first completed pair, and
				// STAGE_NOT_COMPLETE passes on the first pair that is not completed.
				if ( questHolder.IsStageComplete( cond_stage_quest_id_C, cond_stage_number_C ) )
					return true;
			}
			return false;
			break;
		case "STAGE_NOT_COMPLETE":
			if (cond_parameter_count < 3)
			{
				CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters: " + conditionString );
				return true;
			}
			
			for (int i = 0; i < (cond_parameter_count-1)/2;i++ )
			{	
				int cond_stage_quest_id_D =  int.Parse( conditionStringSplit[1+(i*2)] );
				int cond_stage_number_D =  int.Parse( conditionStringSplit[2+(i*2)] );
				
				if ( ! questHolder.IsStageComplete( cond_stage_quest_id_D, cond_stage_number_D ) )
					return true;
			}
			return false;
			break;
		case "QUEST_CURRENT":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_CURRENT needs 1 parameter, received " + conditionString );
				return true;
			}
			
			// Passes if the quest holder has any listed quest; QUEST_NOT_CURRENT passes if any
			// listed quest is missing.
			for (int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_F = int.Parse(conditionStringSplit[quest_param]);
			
				// Quest is taken
				if (questHolder.GetQuest(cond_quest_id_F) != null)
					return true;
			}
			return false;
			break;
			
		case "QUEST_NOT_CURRENT":
			if (cond_parameter_count < 2)
			{
				CUtilities.logDebug("CV: Start error - QUEST_CURRENT needs 1 parameter, received " + conditionString );
				return true;
			}
			
			for (int quest_param = 1; quest_param < cond_parameter_count; quest_param++ )
			{
				int cond_quest_id_G = int.Parse(conditionStringSplit[quest_param]);
			
				if (questHolder.GetQuest(cond_quest_id_G) == null)
					return true;
			}
			return false;
			break;
		}

		// DEFAULT PLAY CONVO
		return true;
	}
	
	
	

	/// <summary>
	/// Called each frame. While a pan runs, it copies the pan's position to the game camera and
	/// sets the rotation as yaw about world up times pitch about the right axis, which gives no
	/// roll.
	/// </summary>
	internal void update()
	{
		if ( m_panningToConversation )
		{
			bool finishedPan = m_conversationPan.update();

			m_game.m_gameCamera.transform.position = m_conversationPan.m_CurrentPanPos;
			Quaternion yaw = Quaternion.AngleAxis( m_conversationPan.m_CurrentPanYAngle, Vector3.up );
			Quaternion pitch = Quaternion.AngleAxis( m_conversationPan.m_CurrentPanXAngle, Vector3.right );
			
			m_game.m_gameCamera.transform.localRotation = yaw * pitch;
			
			
			
			// The final pan frame has already been applied to the camera when the flag clears.
			m_panningToConversation = !finishedPan;
		}
	
	}
	
	/// <summary>
	/// m_conversationPan is null until startConversation has run.
	/// </summary>
	internal float getEndPanAngle()
	{
		return m_conversationPan.m_EndPanYAngle;
	}
	
	// return is conversation remains active.
	internal bool ClickHUD(GameObject buttonPressed) // returns false if cancel conversation
	{
		// Finds the chosen option by matching the pressed button against m_OptionButtons. A button
		// not in the list leaves the conversation as it is and returns true.
		int convoResponded = -1;
		for (int i = 0; i < m_OptionButtons.Count; i++)
		{
			if (m_OptionButtons[i] == buttonPressed)
			{
				convoResponded = i;
				break;
			}
		}
		if (convoResponded == -1)
			return true;
		
		// The chosen option's actions run before Respond moves on, so quest requests and the SHOP,
		// BANK and MAIL flags take effect even when this choice ends the conversation.
		for ( int i = 0; i < currentLine.options[convoResponded].choiceActions.Count; i++)
		{
			
			ParseChoiceAction( currentLine.options[convoResponded].choiceActions[i] );
		}
		
		// Respond receives the index into the filtered options, which matches the buttons on
		// screen.
		currentLine = m_conversation.Respond(convoResponded);
		
		if (currentLine != null)
		{
			// check if choice conditions are met, remove choice if not.
			for (int i = currentLine.options.Count - 1; i >= 0; i--)
			{
				ConvoOption option = currentLine.options[i];
				bool allConditionsTrue = true;
				for (int j = 0; j < option.choiceConditions.Count; j++)
				{
					allConditionsTrue = checkCondition(option.choiceConditions[j]);
					if (allConditionsTrue)
						CUtilities.logDebug("PASSED Choice Condition " + option.choiceConditions[j]);
					if (!allConditionsTrue)
					{
						CUtilities.logDebug("FAILED Choice Condition " + option.choiceConditions[j]);
						break;
					}
				}
				if (!allConditionsTrue)
				{
					currentLine.options.RemoveAt(i);
				}
			}
		}

		CUtilities.logDebug("Clicked HUD option: " + convoResponded);
		
		// The end of the conversation is detected by m_conversation.m_line being null after
		// Respond. State is then cleared, the HUD action is marked not in use, and false tells the
		// caller the conversation has ended.
		if ( m_conversation.m_line == null )
		{
			bShowWindow = false;
			bNewLine = false;
			ClearConversation();
			m_game.m_hud.ActionInUse(false);
			CUtilities.logDebug("Exit Convo!");
			return false;
		}
		else
		{
			ParseLineText( currentLine.lineText );
			SetConvoVariables();
			SetTextHeight();
		}
		return true;
	}
	
	/// <summary>
	/// Runs one space-separated action. Missing parameters are logged and nothing is done, and
	/// unknown names do nothing. SHOP, BANK and MAIL set a flag on this HUD and hide the panels.
	/// </summary>
	void ParseChoiceAction( string in_action )
	{
		string[] actionStringSplit = in_action.Split(' ');
		int split_count = actionStringSplit.Length;
		
		QuestHolder questHolder = m_game.GetQuestHolder();
		
		bool openShop = false;
		
		switch ( actionStringSplit[0] )
		{
			case "QUEST_ADD":
				if (split_count < 2)
				{
					CUtilities.logDebug("CV: Action error - QUEST_ADD needs 1 parameter, received " + (split_count-1) );
					break;
				}
			
				int act_quest_id_A = int.Parse( actionStringSplit[1] );
				// Only requests the quest through the quest holder; the result is not awaited
				// here.
				questHolder.RequestAddQuest(act_quest_id_A);
				actionStringSplit = null;
				break;
			case "TAKE_ITEM":
				if (split_count < 2)
				{
					CUtilities.logDebug("CV: Action error - TAKE_ITEM needs 1 parameter, received " + (split_count-1) );
					break;
				}
			
				int act_item_id_A = int.Parse( actionStringSplit[1] );
				CItem act_item_A = m_game.m_playersInvent.GetItemOfInventoryIDType(act_item_id_A);
				if (act_item_A != null)
				{
				}
				else
				{
					CUtilities.logDebug("CV: Action error - Player does not have item " + act_item_id_A);
				}
				break;
			case "STAGE_COMPLETE":
				if (split_count < 3)
				{
					CUtilities.logDebug("CV: Start error - STAGE_COMPLETE needs 2 parameters, received " + (split_count-1) );
					break;
				}
			
				int act_stage_quest_id_A = int.Parse( actionStringSplit[1] );
				int act_stage_number_A = int.Parse( actionStringSplit[2] );
				questHolder.RequestCompleteStage( act_stage_quest_id_A, act_stage_number_A );
				break;
			case "SHOP":
				if (split_count < 2)
				{
					CUtilities.logDebug("CV: Action error - SHOP needs 1 parameter, received " + (split_count-1) );
					break;
				}
			
				// The shop ID stays in m_OpenShopID until the next LoadConversation resets it.
				m_OpenShopID = int.Parse( actionStringSplit[1] );
				
				openShop = true;
				break;
			case "BANK":
				bOpenBank = true;
				openShop = true;
				break;
			case "MAIL":
				m_openMail = true;
				openShop = true;
				break;
			case "LEARN_ABILITY":
				if (split_count < 3)
				{
					CUtilities.logDebug("CV: Action error - LEARN_ABILITY needs 2 parameters, received " + (split_count-1) );
					break;
				}
				int act_abil_id = int.Parse( actionStringSplit[1] );
				int act_class_id = int.Parse( actionStringSplit[2] );
				// The parameters are the ability ID and then the class ID, sent on as a request
				// through the network manager.
				m_game.m_controller.m_networkManager.requestLearnAbility( act_abil_id, act_class_id);
				break;
			case "KEYCHOICE":
				if (split_count < 2)
				{
					CUtilities.logDebug("CV: Action error - KEYCHOICE needs 1 parameter, received " + (split_count-1) );
					break;
				}
				break;
			case " ":
				CUtilities.logDebug("No such ChoiceAction found - "+in_action);
				break;
		} 
		// Only the panels' enabled flags are turned off. The game object stays active, and
		// bShowWindow and the conversation stay as they are, so EnablenConversationIfActive can
		// bring the panel back.
		if (openShop )
		{
			// hide convo HUD.
			m_pnlConversation.enabled = false;
			m_pnlConversationTarget.enabled = false;
		}
	}
}
