/*
 * A number-picker popup. An owner opens it with a start value and a min–max range, and the user
 * changes the value with plus and minus buttons, a scroll bar, or typed text. The value lives in
 * m_currentNum. Open and the plus and minus buttons pass it by ref to
 * INumBoxOwner.NumBox_NumberChanged so the owner can adjust it, and OK or Cancel reports to the
 * owner and then hides the box. SetUp must supply the owner before any callbacks can happen.
 */
using UnityEngine;

public class UI_NumBox : MonoBehaviour, IButtonHandler
{

	private CController m_controller = null;
	private INumBoxOwner m_owner = null;

	private int m_currentNum = 0;
	private int m_maxNum = 0;
	private int m_minNum = 0;

	private string m_headerText = string.Empty;
	private int m_infoID = -1;
	
	private UIPanel m_mainPanel = null;
	
	private bool m_isOpen = true;
	
	private GameObject m_pageContainer = null;
	private GameObject m_btnMinus = null;
	private GameObject m_btnPlus = null;
	private GameObject m_btnOK = null;
	private GameObject m_btnCancel = null;
	private UILabel m_lblDescription = null;
	private UIInput m_txtNumItems = null;
	private UIScrollBar m_scrollNumItems = null;
	
	/// <summary>
	/// Write-only: it clamps the value into m_minNum to m_maxNum and refreshes the text. With min 1
	/// and max 10, setting 12 stores 10.
	/// </summary>
	private int CurrentNum
	{
		set
		{
			m_currentNum = value;
			
			if ( m_currentNum > m_maxNum )
			{
				m_currentNum = m_maxNum;
			}
			else if ( m_currentNum < m_minNum )
			{
				m_currentNum = m_minNum;
			}
			UpdateScrollText();
		}
	}
	
	internal int InfoID
	{
		get{ return m_infoID;}
		set{ m_infoID = value;}
	}
	
	// Use this for initialization
	void Start () 
	{
		// The generic controller doesn't have any reference to this gameobject if the page is not active, so we need 
		// to create a new reference here.
		CUtilities.SetActiveRecursively(gameObject, true);

		m_mainPanel = gameObject.GetComponent<UIPanel>();

		m_pageContainer = CUtilities.RecursiveFind(gameObject, "pageContainer");
		m_btnMinus = CUtilities.RecursiveFind(gameObject, "btnMinus");
		m_btnPlus = CUtilities.RecursiveFind(gameObject, "btnPlus");
		m_btnOK = CUtilities.RecursiveFind(gameObject, "btnOK");
		m_btnCancel = CUtilities.RecursiveFind(gameObject, "btnCancel");
		
		{
			GameObject temp = CUtilities.RecursiveFind(gameObject, "lblDescription");
			if ( temp != null )
			{
				m_lblDescription = temp.GetComponent<UILabel>();
			}
		}
		
		{
			GameObject temp = CUtilities.RecursiveFind(gameObject, "txtNumItems");
			if ( temp != null )
			{
				m_txtNumItems = temp.GetComponent<UIInput>();
				// Submitting the text field parses it through TextFinished.
				m_txtNumItems.onSubmit.Add( new EventDelegate( TextFinished ) );
			}
		}
		
		{
			GameObject temp = CUtilities.RecursiveFind(gameObject, "scrollNumItems");
			if ( temp != null )
			{
				m_scrollNumItems = temp.GetComponent<UIScrollBar>();
				// Each scroll bar change sets the number through ScrollBarChanged.
				m_scrollNumItems.onChange.Add( new EventDelegate( ScrollBarChanged ) );
			}
		}
		
		CController.resizeObject(m_pageContainer);
		
		CUtilities.SetUpButtonManager(this);
		
		// Hide the gameObject.
		CUtilities.SetActiveRecursively(gameObject, false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	internal void SetUp( INumBoxOwner owner )
	{
		m_owner = owner;
	}
	
	/// <summary>
	/// The owner may adjust the start number by ref before the new range and infoID are stored, and
	/// the start number is not clamped here.
	/// </summary>
	internal void Open( int startNumber, int maxNumber, string theText, int minNumber, int infoID )
	{
		SetLabel( theText );
		
		m_currentNum = startNumber;
		
		if ( m_owner != null )
		{
			m_owner.NumBox_NumberChanged( ref m_currentNum, this );
		}
		
		m_isOpen = true;
		m_maxNum = maxNumber;
		m_minNum = minNumber;
		m_infoID = infoID;
		
		UpdateScrollBar();
		UpdateScrollText();
		
		CUtilities.SetActiveRecursively(gameObject, true);
		
		m_mainPanel.enabled = true;
	}
	
	private void UpdateScrollText()
	{
		if ( m_txtNumItems != null )
		{
			m_txtNumItems.value = m_currentNum.ToString();
		}
	}
	
	private void UpdateScrollBar()
	{
		if ( m_scrollNumItems != null )
		{
			float range = m_maxNum - m_minNum;
			// A zero range leaves the bar untouched instead of dividing by zero. For example, min
			// 0, max 20 and current 5 give 5 / 20 = 0.25.
			if ( range > 0 )
			{
				float scrollValue = ( m_currentNum - m_minNum ) / range;
				
				m_scrollNumItems.scrollValue = scrollValue;
			}
		}
	}

	public GameObject ButtonContainingObject
	{
		get{ return gameObject; }
	}

	public void ButtonPressed(GameObject button)
	{
		if ( button == m_btnPlus )
		{
			// The value is clamped first and may then be changed by the owner, so the bar and text
			// are refreshed afterwards.
			CurrentNum = m_currentNum + 1;
			
			if ( m_owner != null )
			{
				m_owner.NumBox_NumberChanged( ref m_currentNum, this );
			}
			UpdateScrollBar();
			UpdateScrollText();
		}
		else if ( button == m_btnMinus )
		{
			CurrentNum = m_currentNum - 1;
			
			if ( m_owner != null )
			{
				m_owner.NumBox_NumberChanged( ref m_currentNum, this );
			}
			UpdateScrollBar();
			UpdateScrollText();
		}
		else if ( button == m_btnOK )
		{
			if ( m_owner != null )
			{
				m_owner.NumBox_ConfirmPressed( m_currentNum, this );
			}
			
			Close();
		}
		else if ( button == m_btnCancel )
		{
			if ( m_owner != null )
			{
				m_owner.NumBox_CancelPressed( this );
			}
			
			Close();
		}
	}
	
	private void ScrollBarChanged()
	{
		float newValue = m_scrollNumItems.value;
		
		CUtilities.logDebug("ScrollBarChanged "+m_scrollNumItems.name+" value:"+newValue );
		 
		// Maps the bar value linearly onto the range and rounds down. For example, min 1, max 10
		// and value 0.5 give floor(1 + 4.5) = 5.
		m_currentNum = (int)Mathf.Floor( m_minNum + ( (float)newValue * (float)( m_maxNum - m_minNum ) ) );

		if ( m_txtNumItems != null )
		{
			m_txtNumItems.value = m_currentNum.ToString();
		}
	}
	
	internal void Close()
	{
		m_isOpen = false;
		
		CUtilities.SetActiveRecursively(gameObject, false);
	}
	
	internal void SetLabel(string newText)
	{
		m_headerText = newText;
		
		if ( m_lblDescription != null )
		{
			m_lblDescription.text = m_headerText;
		}
	}
	
	private void TextFinished()
	{
		int newValue;
		// Text that is not an integer is replaced by the current number.
		if ( !int.TryParse( m_txtNumItems.value, out newValue ) )
		{
			UpdateScrollText();
			return;
		}
		
		CurrentNum = newValue;
		
		UpdateScrollBar();
	}
	
	/// <summary>
	/// Appends nextChar to the current text and parses the result, so "12" plus '5' gives 125. A
	/// result above m_maxNum is capped to the maximum, the owner may adjust it, and '\0' is
	/// returned.
	/// </summary>
	private char TextChanging( string currentText, char nextChar )
	{
		char charToReturn = nextChar;
		
		CUtilities.logDebug("TextChanging "+currentText+" nextChar:"+nextChar);
		
		string currentAndNext = currentText + nextChar;
		
		int newValue = int.Parse( currentAndNext );

		charToReturn = '\0';
		
		if ( newValue > m_maxNum )
		{
			m_currentNum = m_maxNum;
		}
		else
		{
			m_currentNum = ( newValue );
		}
		
		if ( m_owner != null )
		{
			m_owner.NumBox_NumberChanged( ref m_currentNum, this );
		}

		UpdateScrollBar();

		return charToReturn;
	}
	
}
