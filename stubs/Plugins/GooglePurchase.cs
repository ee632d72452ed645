// Stands in for the Google Play billing plug-in: a purchase that the store reports.
public class GooglePurchase
{
	public string orderId;
	public string productId;
	/// <summary>Milliseconds since 1970-01-01 UTC.</summary>
	public long purchaseTime;
	/// <summary>The token with which the purchase is verified and consumed.</summary>
	public string purchaseToken;

	public GooglePurchase(string orderId, string productId, long purchaseTime, string purchaseToken)
	{
		this.orderId = orderId;
		this.productId = productId;
		this.purchaseTime = purchaseTime;
		this.purchaseToken = purchaseToken;
	}

	public override string ToString()
	{
		return "<GooglePurchase> orderId: " + orderId + ", productId: " + productId + ", purchaseTime: " + purchaseTime + ", purchaseToken: " + purchaseToken;
	}
}
