// Stands in for the NativeX ads plug-in: its static entry points. No ad service here: each call is logged, no ad is shown, no reward is paid.
using UnityEngine;

public static class NativeXCore
{
	private static bool s_initialized;

	/// <summary>Starts the SDK with the platform's settings. There is no ad service here, so it reports "not initialised".</summary>
	public static void initialization(NativeXAndroid android, NativeXiOS ios)
	{
		Debug.Log("NativeX: initialization (" + (android != null ? android.ToString() : "no android settings") + ", " + (ios != null ? "ios settings" : "no ios settings") + "): no ad service on this machine");
		s_initialized = false;
		NativeXHandler.RaiseDidSDKInitialize(s_initialized);
	}

	/// <summary>Tells the service that the app was started.</summary>
	public static void appWasRun()
	{
		Debug.Log("NativeX: appWasRun");
	}

	/// <summary>Fetches an ad for the placement: none loads here.</summary>
	public static void fetchAd(NativeXAdPlacement placement)
	{
		Debug.Log("NativeX: fetchAd " + placement + ": no ad loaded");
		NativeXHandler.RaiseDidAdLoad(false, placement.ToString());
	}

	/// <summary>Shows the fetched ad of the placement: none was fetched, so nothing is shown.</summary>
	public static void showAd(NativeXAdPlacement placement)
	{
		Debug.Log("NativeX: showAd " + placement + ": no ad to show");
		NativeXHandler.RaiseActionFailed("No ad loaded for " + placement);
	}

	/// <summary>Asks for the currency earned from ads: none was earned, so nothing is transferred.</summary>
	public static void redeemCurrency()
	{
		Debug.Log("NativeX: redeemCurrency: no balance to transfer");
	}
}
