// Stands in for the in-app billing plug-in: the store-independent purchase manager that CController holds.
using System;
using System.Collections.Generic;

/// <summary>
/// A store's purchase manager: its answers come as events (billing supported; inventory as a
/// List&lt;GooglePurchase&gt; and a List&lt;GoogleSkuInfo&gt;; purchase succeeded with a GooglePurchase;
/// purchase failed with a message).
/// </summary>
public abstract class InAppPurchaseManager
{
	public event Action<object> BillingSupportedEvent;
	public event Action<object, object> QueryInventoryEvent;
	public event Action<object> PurchaseSuccessfulEvent;
	public event Action<object> PurchaseFailedEvent;

	public abstract void Initialise();
	public abstract void QueryInventory(List<string> skus);
	public abstract void BeginPurchase(string productId);
	public abstract void ConsumePurchase(string purchaseToken);

	protected void OnBillingSupported(object billingSupported)
	{
		if (BillingSupportedEvent != null) {
			BillingSupportedEvent(billingSupported);
		}
	}

	protected void OnQueryInventory(object purchases, object skus)
	{
		if (QueryInventoryEvent != null) {
			QueryInventoryEvent(purchases, skus);
		}
	}

	protected void OnPurchaseSuccessful(object purchase)
	{
		if (PurchaseSuccessfulEvent != null) {
			PurchaseSuccessfulEvent(purchase);
		}
	}

	protected void OnPurchaseFailed(object message)
	{
		if (PurchaseFailedEvent != null) {
			PurchaseFailedEvent(message);
		}
	}
}
