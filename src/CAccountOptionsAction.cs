using UnityEngine;

/// <summary>
/// Carries one account request (link email, change or reset password) together with the values it
/// needs.
/// </summary>
class CAccountOptionsAction
{
	///////////////////////////////////////////////////////////////
	///
	///	PUBLIC MEMBER FUNCTONS
	///
	///////////////////////////////////////////////////////////////

	#region PUBLIC_MEMBER_FUNCTONS

	// This is the Constructor for this Class. 
	internal CAccountOptionsAction(CController controller, ACCOUNT_ACTION actionType , string username, string password, string newPassword, string emailAddress)
	{		
		// Fields are cleared first so that null arguments to SetUp leave them null.
		NilAllPointers();

		SetUp(controller, actionType , username, password, newPassword, emailAddress);
	}


	//Getter Methods
	internal ACCOUNT_ACTION GetActionType()
	{
		return(m_actionType);
	}


	internal string GetUsername()
	{
		return(m_username);
	}


	internal string GetPassword()
	{
		return(m_password);
	}


	internal string GetNewPassword()
	{
		return(m_newPassword);
	}


	internal string GetEmailAddress()
	{
		return(m_emailAddress);
	}


	#endregion






	///////////////////////////////////////////////////////////////
	///
	///	PRIVATE MEMBER FUNCTONS
	///
	///////////////////////////////////////////////////////////////

	#region PRIVATE_MEMBER_FUNCTONS

	// This function Sets all pointers in this object to NULL. 
	void NilAllPointers()
	{
		m_actionType = ACCOUNT_ACTION.AA_NONE;

		m_username=null;
		m_password=null;
		m_newPassword=null;
		m_emailAddress=null;
		
		m_controller=null;
	}


	// This function Sets all Variables in this class & not already set in NilAllPointers()
	void SetUp(CController controller, ACCOUNT_ACTION actionType , string username, string password, string newPassword, string emailAddress)
	{
		m_actionType = actionType;

		// A null argument keeps the field at the null set by NilAllPointers.
		if(username!=null)
		{
			m_username=username;
		}
		if(password!=null)
		{
			m_password=password;
		}
		if(newPassword!=null)
		{
			m_newPassword=newPassword;
		}
		if(emailAddress!=null)
		{
			m_emailAddress=emailAddress;
		}

		m_controller=controller;
	}


	#endregion



    
	
	// This is the Destructor for this Class.
	~CAccountOptionsAction()
	{
		// Set all these values back to NULL.
		m_actionType = ACCOUNT_ACTION.AA_NONE;

		m_username=null;
		m_password=null;
		m_newPassword=null;
		m_emailAddress=null;

		m_controller=null;
	}
	

	
	///////////////////////////////////////////////////////////////
	///
	///	MEMBER VARIABLES
	///
	///////////////////////////////////////////////////////////////

	#region MEMBER_VARIABLES

    internal enum ACCOUNT_ACTION
	{
        AA_NONE, 
        AA_LINK_EMAIL, 
        AA_CHANGE_PASSWORD, 
        AA_RESET_PASSWORD
    };

    private ACCOUNT_ACTION m_actionType;

	// The following variables hold values these values may or may not be required (ie: NULL).
	private string m_username;
	private string m_password;
	private string m_newPassword;
	private string m_emailAddress;

	//We need access to the Controller class which contains the main game loop code:
	private CController         m_controller;

	#endregion
};	
