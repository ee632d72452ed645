using System;
using UnityEngine;

namespace Assets.Main
{
	/// <summary>
	/// Drawn keyboard built from a prefab; Update must be called each frame for key presses to
	/// reach editableString.
	/// </summary>
	public class OnScreenKeyboardInterface : IKeyboard
	{
		private OnScreenKeyboard osk;
		private GameObject keyboardObject;					//reference to the instantiated keyboard
		private GameObject colliderObject;					//reference to an inactive collider that covers the touchable area of the keyboard
		private GameObject offKeyboardCollider; 			//reference to an inactive collider that covers the offKeyboard layer of the keyboard, so it is closable.
		private GameObject labelObject;						//reference to a label object used to keep text input in view
		private bool labelRequired;							//bool used to enable the label when the keyboard is too close to the open textbox
		private string editableString = string.Empty;
		private int maxLines = 1;
		private bool done = false;
		private string lastAdditionsToString = string.Empty;
		public bool bInGameChatCase;
		
		public OnScreenKeyboardInterface()
		{
		}

		public int MaxLines
		{
			set
			{
				maxLines = value;
			}
		}

		public string GetEditableString()
		{
			return editableString;
		}



		public OnScreenKeyboard GetKeyboard()
		{
			return osk;
		}

		public GameObject GetKeyboardObject()
		{
			return keyboardObject;
		}

		#region Private Functions
		/// <summary>
		/// Instantiates the keyboard
		/// </summary>
		private void InstantiateKeyboard()
		{
			//Load in default Square QWERTY
			GameObject mNewKeyboard = Resources.Load("OnScreenKeyboard/Prefabs/SimpleQWERTY_Square") as GameObject;
			
			//Just get the script at first so that we can get the size before we instantiate
			osk = mNewKeyboard.GetComponent<OnScreenKeyboard>();
			
			//Calculate Size for this resolution and ppi
			CalculateSize();
			
			
			//Instantiate the keyboard
			keyboardObject = GameObject.Instantiate(mNewKeyboard) as GameObject;
			// Re-fetched from the instance so later changes go to the live keyboard, not the
			// prefab asset sized by CalculateSize.
			osk = keyboardObject.GetComponent<OnScreenKeyboard>();


		}

		/// <summary>
		/// Creates the collider.
		/// If we didnt do this, the keyboard would be able to type through the 3D text,
		/// and the keyboard would not be able to close by clicking on the "Done" screen
		/// </summary>
		private void CreateColliders()
		{
			
			
			GameObject root = GameObject.Find("ControllerObject");

			// RecursiveFind runs before the null check on root, so a missing ControllerObject
			// fails here rather than skipping the block.
			CUtilities.RecursiveFind(root, "ControllerOverlaysCamera").SetActive(true);

			//edge case were the collider will be destroyed on this layer but not yet destroyed, thereby creating 2 collision empties
			if(root!= null && root.GetComponentInChildren<UIPanel>()!= null)
			{
				//we know the ngui panel camera is always on, so its cameras depth is always
				//on top. We will use the NGUI panels depth
				UIPanel myNguiPanel = root.GetComponentInChildren<UIPanel>();
				// Raised here and reset to 0 in DestroyCollider; both colliders and the label also
				// use depth 10.
				myNguiPanel.depth = 10;
				//Keyboard Collider
				colliderObject = new GameObject();
				colliderObject.name = "chatKeyboardCollider";
				colliderObject.transform.parent = myNguiPanel.transform;
				colliderObject.transform.localScale = new Vector3(1,1,1);
				
				BoxCollider collider = colliderObject.AddComponent<BoxCollider>();
				
				UIWidget widget = colliderObject.AddComponent<UIWidget>();
				widget.depth = 10;
				widget.width = (int)osk.screenRect.width;
				widget.height = (int)(Screen.height - osk.screenRect.height);
				
				collider.size = new Vector3(osk.screenRect.width, osk.screenRect.height, 0);
				// Centred by half the keyboard top, while the off-keyboard collider below uses
				// half of the space above it.
				collider.center = new Vector3(osk.screenRect.left, -osk.screenRect.top/2,-10);
				collider.isTrigger = true;
				
				
				//offKeyboard Collider
				offKeyboardCollider = new GameObject();
				offKeyboardCollider.name = "offKeyboardCollider";
				offKeyboardCollider.transform.parent = myNguiPanel.transform;
				offKeyboardCollider.transform.localScale = new Vector3(1,1,1);
				
				BoxCollider offKeyboardCollider2 = offKeyboardCollider.AddComponent<BoxCollider>();
				
				UIWidget widget2 = offKeyboardCollider.AddComponent<UIWidget>();
				widget2.depth = 10;
				widget2.width = (int)osk.screenRect.width;
				widget2.height = (int)(Screen.height - osk.screenRect.height);
				
				offKeyboardCollider2.size = new Vector3(osk.screenRect.width, osk.screenRect.height, 0);
				offKeyboardCollider2.center = new Vector3(osk.screenRect.left, (Screen.height - osk.screenRect.top) / 2f ,-10);
				offKeyboardCollider2.isTrigger = true;
				
				//Attach the event listener and create a delegate for us to be able to disable the collider
				offKeyboardCollider.AddComponent<UIEventListener>();
				// Pressing outside the keys finishes entry, or closes the keyboard outright in the
				// in-game chat case.
				UIEventListener.Get (offKeyboardCollider).onPress += ColliderPressed;
			}
		}

		/// <summary>
		/// Destroies the collider.
		/// </summary>
		private void DestroyCollider()
		{
			
			GameObject root = GameObject.Find("ControllerObject");
			//Put the panel back to front
			CUtilities.RecursiveFind(root, "Panel").GetComponent<UIPanel>().depth = 0;
			//Deactivate objects camera - wo save rendering this way. really, we save very little. Except maybe for
			//collision detection as it has to check a smaller depth to make sure all clicks types are catered for
			CUtilities.RecursiveFind(root, "ControllerOverlaysCamera").SetActive(false);
			// Destroy is deferred to frame end, so the references are cleared here to let Open
			// rebuild at once.
			GameObject.Destroy(colliderObject);
			GameObject.Destroy(offKeyboardCollider);
			colliderObject = null;
			offKeyboardCollider = null;
		}

		private void ColliderPressed(GameObject go, bool isPressed)
		{
			if(isPressed && !bInGameChatCase)
			{
				Done ();
			}
			else if (isPressed)
			{
				Close ();
			}
		}

		/// <summary>
		/// Calculates the size for the resolution.
		/// I personally would preferbb calculating it ppi, but we have
		/// limited information here
		/// </summary>
		private void CalculateSize()
		{
			
			// All sizes follow screen width only; e.g. at 1280 wide, standard keys are 91 px
			// square and space is 640 px wide.
			osk.keyStyle.fontSize = Screen.width/40;
			osk.lgeKeySize.x = Screen.width/8;
			osk.lgeKeySize.y = Screen.width/14;
			osk.stdKeySize.x = Screen.width/14;
			osk.stdKeySize.y = Screen.width/14;
			osk.spaceKeySize.x = Screen.width/2;
			osk.spaceKeySize.y = Screen.width/14;
			
		}


		#endregion

		#region Publics

		public void Open (string startString)
		{
			//Instantiate the keyboard if its empty
			if (keyboardObject == null)
			{
				InstantiateKeyboard();
			}
			
			//Instantiate the inactive collider(s)
			if (colliderObject == null)
			{
				// Colliders are only built when missing, so repeated Open calls reuse them.
				CreateColliders ();
			}
			
			editableString = startString;
			

			keyboardObject.SetActive(true);

			// Clears a finished state left from the last entry so IsDone starts false.
			done = false;
			
		}

		/// <summary>
		/// Destroies the keyboard and collider
		/// </summary>
		public void Close()
		{
			if (keyboardObject != null)
			{
				GameObject.Destroy(keyboardObject);
				keyboardObject = null;
				editableString = string.Empty;
				done = true;
				bInGameChatCase = false;
				// Close resets per-session options, so callers must set MaxLines and
				// bInGameChatCase again after each Open.
				MaxLines = 1;
			}
			
			if (colliderObject != null)
			{			
				// Runs even if the keyboard object was already gone, so colliders never outlive a
				// Close.
				DestroyCollider ();
			}

			if (labelObject != null)
			{
				DestroyLabel();
				labelRequired = false;
			}
		}

		public void HideInput(bool hide)
		{
			//ignore it
		}

		public bool Visible()
		{
			if (keyboardObject!= null)
			{
				// Uses the obsolete active flag, which reports only this object's own state, not
				// whether a parent is active.
				return keyboardObject.active;
			}

			return false;
		}

		public string GetText()
		{
			return editableString;
		}

		public string GetInProgressText ()
		{
			return lastAdditionsToString;
		}

		public void SetText(string value)
		{
			editableString = value;
		}

		public bool IsActive()
		{
			if (keyboardObject != null)
			{
				return keyboardObject.active;
			}

			return false;
		}

		public void SetActive(bool active)
		{
			if (keyboardObject != null)
			{
				//this accounts for chat and username used 
				done = false;

				keyboardObject.SetActive(active);
			}
		}

		public bool IsDone()
		{
			return done;
		}

		public bool WasCancelled()
		{
			//we don't really intergrate a cancelled variable, this is all handled in the Close() func
			return false;
		}
	
		private void Done()
		{
			done = true;
		}
	
		public void Update ()
		{
			string keyPressed = osk.GetKeyPressed();
			// Cleared every frame so GetInProgressText only reports a character typed during this
			// frame.
			lastAdditionsToString = string.Empty;
			
			if(keyPressed!= String.Empty)
			{
				switch(keyPressed)
				{
				case "Backspace":
				// The symbol labels carry a trailing space to match the key text exactly; removing
				// it breaks the match.
				case "⌫ ":
				{
					if(editableString.Length >0)
					{
						//delete front most character
						editableString = editableString.Substring(0, editableString.Length -1);
					}
					break;
				}
				case "⌨ ":
				{
					Close ();
					break;
				}
				case "Enter":
				{
					// Single-line fields treat Enter as finishing; multi-line fields get a newline
					// instead.
					if (maxLines == 1)
					{
						Done();
					}
					else
					{
						editableString += "\n";
					}
					break;
				}
				case "123":
				{
					//set the state to switch all buttons to numbers 
					osk.SetShiftState(ShiftState.Numbers);
						break;
				}
				case "ABC":
				{
					//set the state to switch all buttons to alpha
					osk.SetShiftState(ShiftState.Off);
					break;
				}
					
				case "Space":
				{
					//add whitespace
					editableString += " ";
					break;
				}
				case "Done":
				{
					//do the editing stuff Still
					Done ();
					break;
				}
				case "Caps":
				{
					if(osk.GetShiftState() == ShiftState.CapsLock)
					{
						osk.SetShiftState(ShiftState.Off);
					}
					else
					{
						osk.SetShiftState(ShiftState.CapsLock);
					}
					break;
				}
				case "⇧ ":
				{
					if(osk.GetShiftState() == ShiftState.Shift)
					{
						osk.SetShiftState(ShiftState.Off);
					}
					else
					{
						osk.SetShiftState(ShiftState.Shift);
					}
					break;
				}
					
				default:
				{
					// Any key not handled above is taken as literal text, so new command key
					// labels must be added as cases.
					lastAdditionsToString = keyPressed;
					editableString += keyPressed;
					break;
				}
				}
				
				//bool used to lock the label to updates
				//without this, the label would ONLY update when a textbox is using it
				//causing old text to be left behind
				if(labelRequired)
				{
					UpdateLabel();
				}
			}
		}

		/// <summary>
		/// Creates a label if required.
		/// This is used to keep player input in view when the keyboard is close
		/// </summary>
		public void CreateLabelIfNeeded(UIInput thisInput)
		{
			//get our keyboard bounds
			Rect keyboardBounds = osk.screenRect;
			
			//get the textboxes current position
			float textboxYPos = thisInput.transform.localPosition.y;
			Debug.Log("Input position local position. Y = " + textboxYPos);
			
			UILabel textLabel = thisInput.GetComponentInChildren<UILabel>();
			float textHeight = textLabel.height;
			
			//y scale is either up or down depending on if the pivot is at the bottom or center
			if(textLabel.pivot == UIWidget.Pivot.Center ||
			   textLabel.pivot == UIWidget.Pivot.Left ||
			   textLabel.pivot == UIWidget.Pivot.Right)
			{
				// Centre pivots only extend half the height above the origin; bottom pivots extend
				// the full height upward, hence the sign flip.
				textHeight /= 2;
			}
			else if(textLabel.pivot == UIWidget.Pivot.Bottom ||
					textLabel.pivot == UIWidget.Pivot.BottomLeft||
					textLabel.pivot == UIWidget.Pivot.BottomRight)
			{
				textHeight *= -1;
			}
			
			//the top of the keyboard bounds, also taking the position of the textbox into account
			int keyboardTopPosition = (int)((Screen.height/2) - keyboardBounds.top); 
			
			Debug.Log("Top of keyboard = " + keyboardTopPosition);
			// The label is only made when the keyboard top reaches above the text box edge.
			if(keyboardTopPosition > textboxYPos - textHeight)
			{
				Debug.Log("Top of keyboard = " + keyboardTopPosition);
				labelRequired = true;
				
				GameObject root = GameObject.Find("ControllerObject");

				CUtilities.RecursiveFind(root, "ControllerOverlaysCamera").SetActive(true);

				
				//edge case were the collider will be destroyed on this layer but not yet destroyed, thereby creating 2 collision empties
				if(root!= null && root.GetComponentInChildren<UIPanel>()!= null)
				{
					UIPanel myNguiPanel = root.GetComponentInChildren<UIPanel>();
				
					//create our label object
					labelObject = new GameObject();
					labelObject.name = "KeyboardLabel";
					labelObject.transform.parent = myNguiPanel.transform;
					labelObject.transform.localScale = new Vector3(1,1,1);
					labelObject.transform.localPosition = new Vector3(0f,(float)keyboardTopPosition,0);
					
					//add a widget for width and depth
					UIWidget widget = labelObject.AddComponent<UIWidget>();
					widget.depth = 10;
					widget.width = (int)osk.screenRect.width;
					widget.height = (int)textHeight;
					widget.pivot = UIWidget.Pivot.Bottom;
					//add the NGUI label
					UILabel label = labelObject.AddComponent<UILabel>();
					label.maxLineCount = maxLines;
					label.color = Color.black;
					label.pivot = UIWidget.Pivot.Bottom; // this or topleft wont wont
					
					//use the chatbox texxt font for consitancy
					//apparently the label for the chatbox isnt enabled, yet we can still access the font. ODD!
					if(GameObject.Find("Label")!= null && GameObject.Find("Label").GetComponent<UILabel>().font)
					{
						label.font = GameObject.Find("Label").GetComponent<UILabel>().font;
					}
					else
					{
						// Without a font the label cannot render, so it is removed; labelRequired
						// stays true, but UpdateLabel then skips because labelObject is gone.
						DestroyLabel();
						return;
					}
					
					label.text = thisInput.value;
					label.depth = 1;
					// Free resizing lets UpdateLabel copy the label height onto the white backing
					// texture as lines grow.
					label.overflowMethod = UILabel.Overflow.ResizeFreely; // to help with the texture resize
					label.width = widget.width;
					//Add a texture so the text doesnt overlap the editBox
					UITexture texture = labelObject.AddComponent<UITexture>();
					texture.mainTexture = Resources.Load("Textures/whitescreen") as Texture;
					texture.pivot = UIWidget.Pivot.Bottom;
					texture.width = widget.width;
					texture.height = widget.height;
					// Set again after the components are added, matching the position assigned
					// earlier.
					labelObject.transform.localPosition = new Vector3(0f,(float)keyboardTopPosition,0);
				}
			}
		}

		/// <summary>
		/// Destroies the label.
		/// We need to mnually destroy the texture as its not part of a resources.load
		/// so its not released unless we tell it to
		/// </summary>
		private void DestroyLabel()
		{
			// labelObject must be non-null here; callers check it first.
			UITexture texture = labelObject.GetComponent<UITexture>();
			if (texture != null && texture.mainTexture != null)
			{
				Resources.UnloadAsset(texture.mainTexture);
			}
			GameObject.Destroy(labelObject);
		}

		/// <summary>
		/// Updates the label.
		/// </summary>
		private void UpdateLabel()
		{
			if (labelObject != null)
			{
				labelObject.GetComponent<UILabel>().text = editableString;
				
				UITexture tex = labelObject.GetComponent<UITexture>();
				// Keeps the backing texture as tall as the text so it covers the edit box behind
				// it.
				tex.height = labelObject.GetComponent<UILabel>().height;
			}
		}
		#endregion
	}
}
