// Stands in for the Google Play billing plug-in. There is no store here: it answers unpaid. The store lists the
// products in TestSkus (none unless a test adds them) and every purchase fails, unless a test's own code sets
// TestPurchasesSucceed. Answers come on the next frame, as the store's callbacks do.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayPurchaseManager : InAppPurchaseManager
{
	/// <summary>Test hook: the products the store lists. Empty by default.</summary>
	public static readonly List<GoogleSkuInfo> TestSkus = new List<GoogleSkuInfo>();

	/// <summary>Test hook: when true, a purchase of a listed product succeeds. False by default: nothing is paid.</summary>
	public static bool TestPurchasesSucceed;

	// purchases made and not yet consumed; the store reports them again in QueryInventory
	private readonly List<GooglePurchase> m_unconsumed = new List<GooglePurchase>();
	private GooglePlayBillingCallbacks m_callbacks;

	public override void Initialise()
	{
		GameObject callbackObject = new GameObject("GooglePlayBillingCallbacks");
		UnityEngine.Object.DontDestroyOnLoad(callbackObject);
		m_callbacks = callbackObject.AddComponent<GooglePlayBillingCallbacks>();
		bool supported = TestPurchasesSucceed;
		Debug.Log("Billing: initialise, billing supported: " + supported);
		m_callbacks.Post(delegate { OnBillingSupported(supported); });
	}

	public override void QueryInventory(List<string> skus)
	{
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		foreach (GooglePurchase purchase in m_unconsumed) {
			if (skus.Contains(purchase.productId)) {
				purchases.Add(purchase);
			}
		}
		List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
		foreach (GoogleSkuInfo sku in TestSkus) {
			if (skus.Contains(sku.productId)) {
				found.Add(sku);
			}
		}
		Debug.Log("Billing: query inventory of " + skus.Count + " products: " + found.Count + " listed, " + purchases.Count + " unconsumed purchases");
		Post(delegate { OnQueryInventory(purchases, found); });
	}

	public override void BeginPurchase(string productId)
	{
		bool listed = TestSkus.Exists(s => s.productId == productId);
		if (!TestPurchasesSucceed || !listed) {
			Debug.Log("Billing: purchase of " + productId + " not made: no store on this machine");
			Post(delegate { OnPurchaseFailed("Purchase of " + productId + " failed: billing is not available"); });
			return;
		}
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		GooglePurchase purchase = new GooglePurchase("test." + Guid.NewGuid().ToString("N"), productId, now, Guid.NewGuid().ToString("N"));
		m_unconsumed.Add(purchase);
		Debug.Log("Billing: test purchase " + purchase);
		Post(delegate { OnPurchaseSuccessful(purchase); });
	}

	public override void ConsumePurchase(string purchaseToken)
	{
		int removed = m_unconsumed.RemoveAll(p => p.purchaseToken == purchaseToken);
		Debug.Log("Billing: consume " + purchaseToken + (removed > 0 ? ": consumed" : ": no such purchase"));
	}

	private void Post(Action answer)
	{
		if (m_callbacks == null) {
			throw new InvalidOperationException("Initialise must be called first");
		}
		m_callbacks.Post(answer);
	}
}

/// <summary>The object that receives the store's answers; it hands them on in its next Update.</summary>
public class GooglePlayBillingCallbacks : MonoBehaviour
{
	private readonly Queue<Action> m_pending = new Queue<Action>();

	internal void Post(Action answer)
	{
		m_pending.Enqueue(answer);
	}

	void Update()
	{
		int count = m_pending.Count;
		for (int i = 0; i < count; i++) {
			m_pending.Dequeue()();
		}
	}
}
