/*
 * Shows one mail entry in an inbox list. Awake finds the child labels, sprites, toggle and open
 * button by name, and SetUpData later fills them from a CPlayerMail and stores the mail ID and
 * game. Clicking the background only reports this stub through SelectedCallback. Select and
 * Deselect set the toggle and show or hide the open button. Pressing the open button switches the
 * game to the open-mail screen and records this mail's ID in the player's mailbox.
 */
using UnityEngine;


/// <summary>
/// Mail item
/// </summary>
public class UI_MailStub : MonoBehaviour, IButtonHandler
{
	#region public callbacks
	/// <summary>
	/// Receives the stub whose background was clicked.
	/// </summary>
	public delegate void MailStubSelectedDelegate( UI_MailStub mailStub );
	#endregion

	#region private members
	private GameObject m_objItemBack;					// container for the background and check mark objects
	private UIToggle m_chkItemBack;						// upon select, this gets the 'select' state, not the 'hover'
	private UIImageButton m_btnOpen;
	private UISprite m_imgGold;
	private UISprite m_imgItems;


	private UILabel m_lblSender;
	private UILabel m_lblSubject;
	private UILabel m_lblTimeRemaining;

	private UISprite m_imgBackground;
	private UISprite m_imgCheckmark;

	// data members
	private string m_strSubject = string.Empty;
	private string m_strSender = string.Empty;
	private string m_strTime = string.Empty;
	/// <summary>
	/// Null until SetUpData runs, and until then ButtonPressed does nothing for the open button.
	/// </summary>
	private CGame m_game;

	/// <summary>
	/// Width applied to the background and checkmark sprites, truncated to an int.
	/// </summary>
	private float m_itemLength = 428.0f;	// i.e. the width of the item

	// don't forget to update date on setupData
	private int m_mailID = -1;
	/// <summary>
	/// Set by SetUpData; each flag decides whether its icon switches to the full sprite name.
	/// </summary>
	private bool m_coinsAttached = false;
	private bool m_itemsAttached = false;

	MailStubSelectedDelegate m_selectedCallback;

	private string m_itemAttachedName = "inbox_item_attach_full";
	private string m_itemEmptyName = "inbox_item_attach_empty";
	private string m_goldAttachedName = "inbox_gold_attach_full";
	private string m_goldEmptyName = "inbox_gold_attach_empty";
	#endregion

	#region public properties
	/// <summary>
	/// Applies the new width at once, so 430.6 becomes a width of 430 on both sprites.
	/// </summary>
	internal float ItemLength
	{
		set
		{
			m_itemLength = value;
			UpdateItemLength();
		}
	}

	internal MailStubSelectedDelegate SelectedCallback
	{
		set { m_selectedCallback = value; }
	}
	#endregion

	#region monobehaviour functions
	private void Awake()
	{
		m_objItemBack = CUtilities.RecursiveFind( this.gameObject, "chkItemBack" );
		m_chkItemBack = m_objItemBack.GetComponent< UIToggle >();

		GameObject obj = CUtilities.RecursiveFind( gameObject, "btnOpen" );
		m_btnOpen= obj.GetComponent<UIImageButton>();

		obj = CUtilities.RecursiveFind( this.gameObject, "imgGold" );
		m_imgGold = obj.GetComponent< UISprite >();

		obj = CUtilities.RecursiveFind( this.gameObject, "imgItems" );
		m_imgItems = obj.GetComponent< UISprite >();

		obj = CUtilities.RecursiveFind( this.gameObject, "lblSender" );
		m_lblSender = obj.GetComponent< UILabel >();

		obj = CUtilities.RecursiveFind( this.gameObject, "lblSubject" );
		m_lblSubject = obj.GetComponent< UILabel >();

		obj = CUtilities.RecursiveFind( this.gameObject, "lblTimeRemaining" );
		m_lblTimeRemaining = obj.GetComponent< UILabel >();

		// get the background and checkmark objs
		GameObject objBackground = CUtilities.RecursiveFind( m_chkItemBack.gameObject, "Background" );
		GameObject objCheckmark = CUtilities.RecursiveFind( m_chkItemBack.gameObject, "Checkmark" );

		// Either child may be missing; if so, UpdateItemLength leaves both widths unchanged.
		if( objBackground != null )
		{
			m_imgBackground = objBackground.GetComponent< UISprite >();
		}

		if( objCheckmark != null )
		{
			m_imgCheckmark = objCheckmark.GetComponent< UISprite >();
		}

		// Starts unchecked; the open button's visibility is left alone until Select or Deselect
		// runs.
		m_chkItemBack.value = false;

		UIEventListener.Get( m_chkItemBack.gameObject ).onClick += backgroundPressed;

		UpdateItemLength();

		CUtilities.SetUpButtonManager( this );
	}

	internal void Deselect()
	{
		m_chkItemBack.value = false;
		m_btnOpen.gameObject.SetActive(false);
	}

	internal void Select()
	{
		m_chkItemBack.value = true;
		m_btnOpen.gameObject.SetActive(true);
	}

	void UpdateItemLength()
	{
		if( m_imgBackground != null && m_imgCheckmark != null )
		{
			m_imgBackground.width = (int)m_itemLength;
			m_imgCheckmark.width = (int)m_itemLength;
		}
	}

	internal void SetUpData( CPlayerMail mailItem, CGame game )
	{
		// Must run after Awake, because it writes to the labels and sprites that Awake looks up.
		m_mailID = mailItem.GetMailID();

		// get all the relevant info from the server's mail
		m_strSender = mailItem.GetSenderName();

		// filter out bad words based on settings
		bool filter = game.m_controller.GetSettings().GetProfanityFilter();
	
		// add mail data
		m_strSubject = mailItem.GetSubject();
		// Only the subject is filtered, using the player's profanity setting; the sender name is
		// shown as received.
		m_strSubject = CUtilities.GetFilteredString(m_strSubject, filter);

		// add time
		int testTime = mailItem.GetDaysToExpiryTime();
		// An expiry of -1 leaves the time label blank; otherwise 3 gives "3 days".
		if( testTime == -1 )
		{
			m_strTime = string.Empty;
		}
		else
		{
			m_strTime = testTime.ToString() + " days";
		}

		// add count for coins attached
		m_coinsAttached = mailItem.GetAttachedGold() > 0;

		// add count for item attached
		m_itemsAttached = mailItem.GetItemsAttached();

		m_game = game;

		// refresh these values
		m_lblSender.text = m_strSender;
		m_lblSubject.text = m_strSubject;
		m_lblTimeRemaining.text = m_strTime;

		// Sprites only switch to the full names here; when nothing is attached, the current sprite
		// is kept.
		if( m_coinsAttached == true )
		{
			m_imgGold.spriteName = m_goldAttachedName;
		}

		if( m_itemsAttached == true )
		{
			m_imgItems.spriteName = m_itemAttachedName;
		}
	}

	void Update()
	{
	}

	void backgroundPressed( GameObject go )
	{
		// Without a callback, background clicks have no effect.
		if( m_selectedCallback != null )
		{
			m_selectedCallback( this );
		}
	}

	internal void Destroy()
	{
		// Removes the whole stub GameObject with its child widgets, not just this component.
		Destroy( this.gameObject );
	}
	#endregion

	#region IButtonHandler implementation
	public GameObject ButtonContainingObject
	{
		get { return this.gameObject; }
	}

	public void ButtonPressed( GameObject button )
	{
		// Only the open button is handled; presses on other buttons are ignored.
		if( button == m_btnOpen.gameObject )
		{
			if( m_game != null )
			{
				m_game.setNextScreen( CGame.GameScreen.OpenMail );
				// The screen change happens even if there is no mailbox, in which case no mail ID
				// is recorded.
				CMailbox mailbox = m_game.GetPlayerMail( );
				if( mailbox != null )
				{
					mailbox.SetOpenMailID( m_mailID );
				}
			}
		}
	}
	#endregion
}
