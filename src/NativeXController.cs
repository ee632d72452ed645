/// <summary>
/// Handles the ad service's answers (the NativeXHandler events that the controller subscribes
/// while it is enabled): keeps whether the service is ready and an ad is loaded, asks for the
/// currency earned once the player has done an ad's action, and tells the player what was earned
/// or why an ad could not be shown.
/// </summary>
class NativeXController
{
	private readonly CController m_controller;

	private bool m_sdkInitialized = false;
	private bool m_adLoaded = false;

	internal NativeXController(CController controller)
	{
		m_controller = controller;
	}

	internal void DidSDKInititialize(bool initialized)
	{
		m_sdkInitialized = initialized;
		CUtilities.logDebug("NativeX initialized: " + initialized);
	}

	internal void DidAdLoad(bool loaded, string placement)
	{
		m_adLoaded = loaded;
		CUtilities.logDebug("NativeX ad " + (loaded ? "loaded" : "not loaded") + " for " + placement);
	}

	/// <summary>
	/// An ad or offer was completed: the ad is used up and the currency it earned is asked for.
	/// </summary>
	internal void ActionComplete(string placement)
	{
		m_adLoaded = false;
		CUtilities.logDebug("NativeX action complete for " + placement);
		NativeXCore.redeemCurrency();
	}

	/// <summary>
	/// An ad could not be shown: the player is told why - the service is not running, no ad was
	/// loaded, or the reason that the service gave.
	/// </summary>
	internal void ActionFailed(string reason)
	{
		string message;
		if (!m_sdkInitialized)
		{
			message = "Offers are not available at the moment.";
		}
		else if (!m_adLoaded)
		{
			message = "There are no offers at the moment, please try again later.";
		}
		else
		{
			message = reason;
		}
		m_adLoaded = false;
		m_controller.CreateAlert("Offers", message);
	}

	internal void UserLeavingApplication()
	{
		CUtilities.logDebug("NativeX user leaving the application for an offer");
	}

	/// <summary>
	/// The service transferred the currency earned from offers; the server credits it to the
	/// account, the player is told.
	/// </summary>
	internal void BalanceTransfered(int amount)
	{
		if (amount > 0)
		{
			m_controller.CreateAlert("Offers", "You have earned " + amount + " platinum.");
		}
	}

	internal void DidPerformAction(bool performed)
	{
		if (performed)
		{
			NativeXCore.redeemCurrency();
		}
	}
}
