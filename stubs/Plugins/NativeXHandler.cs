// Stands in for the NativeX ads plug-in: the scene component that relays the ad service's callbacks as static events.
using System;
using UnityEngine;

/// <summary>
/// The ad service's answers, as events. This stand-in has no ad service, so only the answers
/// "not initialised" and "no ad loaded" are ever raised (by NativeXCore); no reward is transferred.
/// </summary>
public class NativeXHandler : MonoBehaviour
{
	/// <summary>The SDK finished starting: true if it is ready.</summary>
	public static event Action<bool> e_didSDKinitialize;
	/// <summary>An ad was fetched: whether one loaded, and the placement's name.</summary>
	public static event Action<bool, string> e_didAdLoad;
	/// <summary>An action (ad shown, offer done) completed: the placement's name.</summary>
	public static event Action<string> e_actionCompleted;
	/// <summary>An action failed: the reason.</summary>
	public static event Action<string> e_actionFailed;
	/// <summary>The player is leaving the application for the ad.</summary>
	public static event Action e_userLeavingApplication;
	/// <summary>Currency earned from ads was transferred: the amount.</summary>
	public static event Action<int> e_balanceTransfered;
	/// <summary>The player performed the ad's action: whether it succeeded.</summary>
	public static event Action<bool> e_didPerformAction;

	internal static void RaiseDidSDKInitialize(bool initialized)
	{
		if (e_didSDKinitialize != null) {
			e_didSDKinitialize(initialized);
		}
	}

	internal static void RaiseDidAdLoad(bool loaded, string placement)
	{
		if (e_didAdLoad != null) {
			e_didAdLoad(loaded, placement);
		}
	}

	internal static void RaiseActionFailed(string reason)
	{
		if (e_actionFailed != null) {
			e_actionFailed(reason);
		}
	}
}
