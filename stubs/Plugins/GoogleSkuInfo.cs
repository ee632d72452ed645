// Stands in for the Google Play billing plug-in: a product that the store lists.
public class GoogleSkuInfo
{
	public string productId;
	public string title;
	/// <summary>The price as the store shows it, e.g. "$0.99".</summary>
	public string price;

	public GoogleSkuInfo(string productId, string title, string price)
	{
		this.productId = productId;
		this.title = title;
		this.price = price;
	}

	public override string ToString()
	{
		return "<GoogleSkuInfo> productId: " + productId + ", title: " + title + ", price: " + price;
	}
}
