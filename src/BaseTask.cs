/*
 * Runs the client's blocking HTTP requests to the patch server: the account-name check, account
 * and guest-account creation, guest-account registration, server status and character-name lists.
 * Each task subclass stores its inputs in its constructor and does all its work in TakeAction,
 * which receives the CController. TakeAction builds a URL, calls GetResponse synchronously and
 * reads the first non-empty line of the body as a status code. It reports the outcome through
 * CController alerts and static fields on AccountCreate, UIMainMenu, CharacterCreate or
 * controller.ServerStatus. The four account tasks clear AccountCreate.RequestingAccountAvailable
 * before any of their returns, so a caller polling that flag sees each request end.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

internal abstract class BaseTask {

	/// <summary>
	/// Kind of a task, stored in m_TaskType by each subclass constructor; the int values follow
	/// declaration order, so None is 0 and TestInternet is 7.
	/// </summary>
	public enum TaskType:int {
		None,
        CheckAccountAvailable,
        CreateAccount,	
        CreateGuestAccount,
        RegisterGuestAccount,
        ServerStatus,
		RequestNames,
        TestInternet,
	}
		
	public BaseTask.TaskType m_TaskType;
	/// <summary>
	/// Runs the request on the calling thread and blocks until the server answers or fails. Every
	/// subclass returns false only after catching a WebException, and true once a response, good or
	/// bad, has been handled.
	/// </summary>
	internal abstract bool TakeAction(CController controller);

	/// <summary>
	/// An account request that got no answer: the alert is shown and the account creation flags are
	/// cleared; gives false, as TakeAction does for a caught WebException.
	/// </summary>
	protected static bool AccountRequestFailed(CController controller, string task, WebException e, string message) {
		CUtilities.logDebug(task + " :: webException " + e.Message);
		controller.CreateAlert("Account Creation", message);
		AccountCreate.AccountPassed = false;
		AccountCreate.RequestingAccountAvailable = false;
		return false;
	}
}


internal class CheckAccountAvailableTask : BaseTask {

    string m_username;
    /// <summary>
    /// The name is lowercased with the invariant culture here, so "Alice" and "ALICE" are checked
    /// as the same name.
    /// </summary>
    internal CheckAccountAvailableTask(String username) {
        m_TaskType = BaseTask.TaskType.CheckAccountAvailable; 
        m_username = username.ToLowerInvariant();
    }

    internal override bool TakeAction(CController controller) {
        bool accountPassed = false;
        string title = string.Empty;
        string message = string.Empty;
        string user = m_username;
        // The name goes unchanged into the uname query parameter; the second ToLower leaves an
        // already-lowercased name as it is.
        string account_availability_addr = AccountCreate.USER_AVAILABILITY_ADDR + "?uname=" + user.ToLower();
        CUtilities.logDebug("testAccountAvailability address=" + account_availability_addr);
        var request = (HttpWebRequest)WebRequest.Create(account_availability_addr);
        
        // A non-OK status or a network failure throws from GetResponse; it is caught here, an
        // alert is shown and the flags are cleared.
        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            return AccountRequestFailed(controller, "CheckAccountAvailableTask", e, "Unable to check Account Availability.\nPlease try again.");
        }
        CUtilities.logDebug("response Code " + response.StatusCode);
        if(response.StatusCode == HttpStatusCode.OK) {
            Stream stream = response.GetResponseStream();
            StreamReader stmReader = new StreamReader(stream);
            string content = stmReader.ReadToEnd();

            // Splitting on both CR and LF with RemoveEmptyEntries makes s[0] the first non-empty
            // line, so a body of "\r\nY\r\n" gives "Y", and an empty body leaves status_str empty.
            string[] s = content.Split (new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            string status_str = string.Empty;

            if (s.Length > 0)
            {
                status_str = s[0];
            }
            CUtilities.logDebug("status str '" + status_str + "'");
            // Exact, case-sensitive match: "Y" means the name is free and "N" that it is taken.
            // Anything else, including "y" or an empty body, gets the generic retry message.
            if (status_str.Equals("Y"))
            {
                accountPassed = true;
            }
            else if (status_str.Equals("N"))
            {
                title = "Account Creation";
                message = "Account Name is already in use.\nPlease try another";
            }
            else {                                    
                title = "Account Creation";
                message = "Unable to check Account Availability.\nPlease try again";
            }
        }
        else {
            title = "Account Creation";
            message = "Unable to check Account Availability.\nPlease try again.";
        }

        // Only a failure raises an alert; on success title and message are still empty.
        if(!accountPassed) {
            controller.CreateAlert(title, message);
        }
        // Both flags are written on every path that returns true, so AccountPassed always reflects
        // this request's outcome once RequestingAccountAvailable reads false.
        AccountCreate.AccountPassed = accountPassed;
        AccountCreate.RequestingAccountAvailable = false;
        // Returns true even when the name was rejected, because a response was processed; only the
        // WebException path gives false.
        return true;
    }
}


internal class ServerStatusTask:BaseTask
{

    internal ServerStatusTask() 
	{
        UnityEngine.Debug.Log("create new server status task");
        m_TaskType = BaseTask.TaskType.ServerStatus; 
    }

    /// <summary>
    /// Unlike the account tasks, this reports to controller.ServerStatus instead of raising alerts
    /// or setting AccountCreate flags.
    /// </summary>
    internal override bool TakeAction(CController controller) {

        string account_availability_addr = CUtilities.SERVER_STATUS_ADDR;
        var request = (HttpWebRequest)WebRequest.Create(account_availability_addr);
        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
            CUtilities.logDebug("response Code " + response.StatusCode);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Stream stream = response.GetResponseStream();
                StreamReader stmReader = new StreamReader(stream);
                string content = stmReader.ReadToEnd();

                string[] s = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                string status_str = string.Empty;

                if (s.Length > 0)
                {
                    status_str = s[0];
					// status_str is only used to check that the body has a non-empty first line;
					// the fields below are parsed from the whole body.
					if ( status_str.Length > 0 )
					{
	                    // The split is over the entire content on '^' with empty entries removed,
	                    // so "OK^a^b" gives ["OK","a","b"] and leads to SetServerStatus("b", "a").
	                    string[] server_stat = content.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
	                    // The status is applied only when the first field reads OK in any letter
	                    // case and the ServerStatus object has ServerStatusStringRequested set;
	                    // otherwise nothing is written.
	                    if ((server_stat[0].ToUpper() == "OK") && 
							(controller.ServerStatus.ServerStatusStringRequested))
	                    {
							// This is being set in a callback, so, we need to lock this struct.
							if(server_stat.Length > 2)
							{
								lock(controller.ServerStatus.ServerStatusColor)
								{
									controller.ServerStatus.SetServerStatus(server_stat[2], server_stat[1]);
								}
							}
							else if(server_stat.Length > 1)
							{
								lock(controller.ServerStatus)
								{
									controller.ServerStatus.SetServerStatus(server_stat[1], string.Empty);
								}
							}
							else
							{
								// Reached only by a body of "OK" with no further fields, and sets
								// both values to empty strings.
								controller.ServerStatus.SetServerStatus(string.Empty, string.Empty);
							}
	                    }
					}
                }
            }
            
            // On the normal path, completion is stamped with the current time in seconds only if a
            // status string was requested.
            if ( controller.ServerStatus.ServerStatusStringRequested )
            {
                controller.ServerStatus.ServerStatusRequestComplete(controller.SystemcurrentTimeSeconds());
            }

        }
        catch (WebException e)
        {
            CUtilities.logDebug("ServerStatusTask :: webException " + e.Message);
            // After a WebException the completion time is recorded regardless of the requested
            // flag, then false is returned.
            controller.ServerStatus.ServerStatusRequestComplete(controller.SystemcurrentTimeSeconds());
            return false;
        }

        return true;
    }
}


internal class CreateGuestAccountTask : BaseTask {
	
	internal CreateGuestAccountTask() {
		m_TaskType = BaseTask.TaskType.CreateGuestAccount;
	}
    
	internal override bool TakeAction(CController controller)
	{
        bool accountPassed = false;
		string title = string.Empty;
		string message = string.Empty;
		
		// Filled from the server reply only when the status line starts with "1".
		string new_guest_acct = string.Empty;
		
		// Gather packet params
        UIDeviceHardware deviceHdwr = new UIDeviceHardware();
		// The package name is always sent empty.
		string package_name = string.Empty;
		
		// Fields are joined by '^' in the order model, platformGen, systemVersion, platformString,
		// package name, app version. Because the package name is empty, two '^' meet before the
		// version number.
		string account_creation_settings = CUtilities.CreateFormattedString("%@^%d^%@^%@^%@^%d", 
			deviceHdwr.model, 
			deviceHdwr.platformGen, 
			deviceHdwr.systemVersion, 
			deviceHdwr.platformString, 
			package_name,
			CUtilities.INTERNAL_APP_VERSION);
		
		
        // The joined settings are passed through CUtilities.EncodeTo64 and sent as the single
        // params query value.
        string encoded64_settings = CUtilities.EncodeTo64(account_creation_settings);
        string account_creation_addr = CUtilities.CreateFormattedString("%@createAccountGuest.aspx?params=%@",
            CUtilities.PATCH_SERVER_ROOT,
			encoded64_settings);

        // This logs the full URL, encoded params included.
        CUtilities.logDebug("CreateAccountTask address=" + account_creation_addr);
        var request = (HttpWebRequest)WebRequest.Create(account_creation_addr);

        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            return AccountRequestFailed(controller, "CreateGuestAccountTask", e, "Unable to create account.\nPlease try again.");
        }
        CUtilities.logDebug("response Code " + response.StatusCode);
        if (response.StatusCode == HttpStatusCode.OK)
        {
            Stream stream = response.GetResponseStream();
            StreamReader stmReader = new StreamReader(stream);
            string content = stmReader.ReadToEnd();

            string[] s = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string status_str = string.Empty;

            if (s.Length > 0)
            {
                status_str = s[0];
            }
            CUtilities.logDebug("status str '" + status_str + "'");
            // A status starting with "1" means success. The guest account name is everything after
            // the first two characters, so "1 guest42" would give "guest42".
            if (status_str.StartsWith("1"))
            {
				new_guest_acct = status_str.Substring(2);
                // Store the new guest account for next time the player loads the client
                UIMainMenu.NewGuestAccount = new_guest_acct;
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_SUCCESS;
                accountPassed = true;
            }
            else if (status_str.StartsWith("2"))
            {
                // A status starting with "2" carries, from its third character on, the text shown
                // to the player as the alert message.
                title = "Account Creation";
                message = status_str.Substring(2);
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
            else
            {               
                title = "Account Creation";
                message = "Unable to create account.\nPlease try again.";
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
        }
        else
        {
            // A non-200 status leaves UIMainMenu.AccountCreated unchanged; only the 200 branches
            // above set it.
            title = "Account Creation";
            message = "Unable to create account.\nPlease try again.";
        }

        if (!accountPassed)
        {
            controller.CreateAlert(title, message);
        }
        AccountCreate.AccountPassed = accountPassed;
        AccountCreate.RequestingAccountAvailable = false;
        // Returns true even for a rejected creation; the outcome is read from
        // AccountCreate.AccountPassed and UIMainMenu.AccountCreated.
        return true;
	}
}


internal class CreateAccountTask : BaseTask {

    string m_username;
    string m_password;
    CController.Registration_Type m_registrationType;
    /// <summary>
    /// Stores the raw password; it is hashed only when TakeAction builds the request.
    /// </summary>
    internal CreateAccountTask(string username, string password, CController.Registration_Type registrationType) {
        m_TaskType = BaseTask.TaskType.CreateAccount;
        m_username = username;
        m_password = password;
        m_registrationType = registrationType;
    }

    internal override bool TakeAction(CController controller) {

        UnityEngine.Debug.Log("Creating account");
        bool accountPassed = false;
        string title = string.Empty;
        string message = string.Empty;
        string user = m_username;

		UIDeviceHardware deviceHdwr = new UIDeviceHardware();
        // Only the NetworkManager.hashString result of the password is placed in the request;
        // m_password itself does not appear in the URL.
        string pword = NetworkManager.hashString(m_password);
		
		string email = string.Empty;

        // Field order is user, password hash, model, platformGen, systemVersion, platformString,
        // email, app version and registration type. The registration type is sent as its int
        // value, and email is always empty.
        string account_creation_settings = CUtilities.CreateFormattedString("%@^%@^%@^%d^%@^%@^%@^%d^%d", user, pword, deviceHdwr.model,
            deviceHdwr.platformGen, deviceHdwr.systemVersion, deviceHdwr.platformString, 
			email, CUtilities.INTERNAL_APP_VERSION, (int)m_registrationType);

        string encoded64_settings = CUtilities.EncodeTo64(account_creation_settings);
        string account_creation_addr = CUtilities.CreateFormattedString("%@createAccount.aspx?params=%@",
            CUtilities.PATCH_SERVER_ROOT, encoded64_settings);

        // Logs only the page address without the encoded params, so the credentials do not reach
        // the debug log.
        CUtilities.logDebug("CreateAccountTask address=" + CUtilities.PATCH_SERVER_ROOT + "createAccount.aspx");
        var request = (HttpWebRequest)WebRequest.Create(account_creation_addr);

        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            return AccountRequestFailed(controller, "CreateAccountTask", e, "Unable to create account.\nPlease try again.");
        }
        CUtilities.logDebug("response Code " + response.StatusCode);
        if (response.StatusCode == HttpStatusCode.OK)
        {
            Stream stream = response.GetResponseStream();
            StreamReader stmReader = new StreamReader(stream);
            string content = stmReader.ReadToEnd();

            string[] s = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string status_str = string.Empty;

            if (s.Length > 0)
            {
                status_str = s[0];
            }
            CUtilities.logDebug("status str '" + status_str + "'");
            // Exactly "0" is success. The registration type is then copied to
            // UIMainMenu.NewRegType for later screens.
            if (status_str.Equals("0"))
            {
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_SUCCESS;
                UIMainMenu.NewRegType = m_registrationType;
                accountPassed = true;
            }
            else if (status_str.StartsWith("1"))
            {
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED; 
                title = "Account Creation";
                message = CUtilities.CreateFormattedString("Username %@ already in use.\nWould you like to use %@ instead?", AccountCreate.Username, status_str.Substring(2));
            }
            else if (status_str.StartsWith("2"))
            {
                // A status starting with "2" carries the server's own message from the third
                // character on.
                title = "Account Creation";
                message = status_str.Substring(2);
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
            else
            {
                title = "Account Creation";
                message = "Unable to create account.\nPlease try again.";
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
        }
        else
        {
            // As with guest creation, a non-200 status leaves UIMainMenu.AccountCreated as it was.
            title = "Account Creation";
            message = "Unable to create account.\nPlease try again.";
        }

        if (!accountPassed)
        {
            controller.CreateAlert(title, message);
        }
        AccountCreate.AccountPassed = accountPassed;
        AccountCreate.RequestingAccountAvailable = false;
        return true;
    }
}

internal class RegisterGuestAccountTask : BaseTask {

    string m_username;
    string m_password;
	string m_guestAccount = string.Empty;
	string m_guestPassword = string.Empty;
    CController.Registration_Type m_registrationType;
    /// <summary>
    /// Takes the player's new credentials plus the existing guest account's name and password.
    /// </summary>
    internal RegisterGuestAccountTask(string username, string password, string guestUsername, string guestPassword) {
        m_TaskType = BaseTask.TaskType.RegisterGuestAccount;
        m_username = username;
        m_password = password;
		m_guestAccount = guestUsername;
		m_guestPassword = guestPassword;
    }

    internal override bool TakeAction(CController controller) {

        CUtilities.logDebug("registering guest account");
        bool accountPassed = false;
        string title = string.Empty;
        string message = string.Empty;
        string user = m_username;

		UIDeviceHardware deviceHdwr = new UIDeviceHardware();
        // The new password is hashed the same way as in CreateAccountTask before it is sent.
        string pword = NetworkManager.hashString(m_password);
		string email = string.Empty;

        // Field order is new user name, password hash, guest name, guest password and registration
        // type as an int, all joined by '^'.
        string guest_registration_settings = CUtilities.CreateFormattedString("%@^%@^%@^%@^%d",user, pword, m_guestAccount, m_guestPassword, (int)m_registrationType);

        string encoded64_settings = CUtilities.EncodeTo64(guest_registration_settings);
        string account_creation_addr = CUtilities.CreateFormattedString("%@registerGuestAccount.aspx?params=%@",
            CUtilities.PATCH_SERVER_ROOT, encoded64_settings);

        CUtilities.logDebug("CreateAccountTask address=" + CUtilities.PATCH_SERVER_ROOT + "registerGuestAccount.aspx");
        var request = (HttpWebRequest)WebRequest.Create(account_creation_addr);

        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            return AccountRequestFailed(controller, "RegisterGuestAccountTask", e, "Unable to register account.\nPlease try again.");
        }
        CUtilities.logDebug("response Code " + response.StatusCode);
        if (response.StatusCode == HttpStatusCode.OK)
        {
            Stream stream = response.GetResponseStream();
            StreamReader stmReader = new StreamReader(stream);
            string content = stmReader.ReadToEnd();

            string[] s = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string status_str = string.Empty;

            if (s.Length > 0)
            {
                status_str = s[0];
            }
            CUtilities.logDebug("status str '" + status_str + "'");
            // Uses the same status scheme as CreateAccountTask: "0" success, "1..." name taken
            // with a suggestion, "2..." server message. On success UIMainMenu.NewRegType is not
            // set here.
            if (status_str.Equals("0"))
            {
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_SUCCESS;
                accountPassed = true;
            }
            else if (status_str.StartsWith("1"))
            {
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
                title = "Account Creation";
                message = CUtilities.CreateFormattedString("Username %@ already in use.\nWould you like to use %@ instead?", AccountCreate.Username, status_str.Substring(2));
            }
            else if (status_str.StartsWith("2"))
            {
                title = "Account Creation";
                message = status_str.Substring(2);
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
            else
            {
                title = "Account Creation";
                message = "Unable to register account.\nPlease try again.";
                UIMainMenu.AccountCreated = UIMainMenu.VERIFY_STATE.VERIFY_STATE_FAILED;
            }
        }
        else
        {
            title = "Account Creation";
            message = "Unable to register account.\nPlease try again.";
        }

        if (!accountPassed)
        {
            controller.CreateAlert(title, message);
        }
        AccountCreate.AccountPassed = accountPassed;
        AccountCreate.RequestingAccountAvailable = false;
        return true;
    }
}

internal class RandomCharNames : BaseTask {

    string m_username = string.Empty;
	GENDER m_gender;
	/// <summary>
	/// -1 until the constructor stores the caller's world ID.
	/// </summary>
	int m_worldID = -1;
	/// <summary>
	/// The caller's own list. The task fills it in place and never replaces it, so the caller sees
	/// the names through its own reference.
	/// </summary>
	List<string> m_names;
    CController.Registration_Type m_registrationType;

    internal RandomCharNames(string username, CController.Registration_Type registrationType, GENDER gender, int worldID, List<string> names) {
        m_TaskType = BaseTask.TaskType.RequestNames;
        m_username = username;
		m_gender = gender;
		m_worldID = worldID;
		m_names = names;
        m_registrationType = registrationType;
    }

    internal override bool TakeAction(CController controller) {

        UnityEngine.Debug.Log("requesting name list");
		
        // Query parameters are uname, rtype, world and gen; the registration type and gender enums
        // are sent as their int values.
        string account_creation_addr = CUtilities.PATCH_SERVER_ROOT + "NameGenerator.aspx?uname=" + m_username + "&rtype=" + (int)m_registrationType + "&world=" + m_worldID + "&gen=" + (int)m_gender;
        var request = (HttpWebRequest)WebRequest.Create(account_creation_addr);
        CUtilities.logDebug("nameRequest:" + account_creation_addr);

        HttpWebResponse response = null;
        try {
            response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Stream stream = response.GetResponseStream();
                StreamReader stmReader = new StreamReader(stream);
                string content = stmReader.ReadToEnd();

                string[] s = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                string status_str = string.Empty;
                List<string> tempList = new List<string>();
                if (s.Length > 0)
                {
                    status_str = s[0];
                    // Only a first line beginning with "0" counts as success. Each later line is
                    // one name, so "0\nAnn\nBo" adds "Ann" and "Bo".
                    if (s[0].StartsWith("0"))
                    {
                        for (int i = 1; i < s.Length; i++)
                        {
                            string con = s[i];
                            if (con.Length > 0)
                            {
                                tempList.Add(con);
                            }
                        }
                    }
                }
                // Names are gathered in tempList first so m_names is locked just once, for a
                // single AddRange. On a non-"0" status the empty tempList is still added, which
                // changes nothing.
                lock (m_names)
                {
                    m_names.AddRange(tempList);
                }
            }
        }
        catch (WebException e)
        {
            CUtilities.logDebug("ServerStatusTask :: webException " + e.Message);
            // This return comes before the flag below is cleared, so
            // CharacterCreate.RequestingNames stays set after a WebException.
            return false;
        }
        // Cleared after any handled response, whether or not names were added.
        CharacterCreate.RequestingNames = false;
        return true;
    }
}
