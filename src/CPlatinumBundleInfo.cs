using UnityEngine;

/// <summary>
/// One platinum bundle that can be bought with real money, as the server lists it: its id, and
/// its product identifier in each store. The store's price string is added when the store
/// answers.
/// </summary>
internal class CPlatinumBundleInfo
{
	private int m_bundleID;
	private string m_googlePlayID;
	private string m_appleID;
	private string m_price;

	internal CPlatinumBundleInfo(int bundleID, string googlePlayID, string appleID)
	{
		m_bundleID = bundleID;
		m_googlePlayID = googlePlayID;
		m_appleID = appleID;
		m_price = string.Empty;
	}

	internal int GetBundleID()
	{
		return m_bundleID;
	}

	/// <summary>
	/// The product identifier in the store of the device: the Apple one on iOS, the Google Play
	/// one elsewhere.
	/// </summary>
	internal string GetBundleIdentifier()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return m_appleID;
		}
		return m_googlePlayID;
	}

	/// <summary>
	/// The amount of platinum in the bundle, read from the digits at the end of its product
	/// identifier ("platinum_500" gives "500"); the identifier itself when it ends in no digits.
	/// </summary>
	internal string GetBundleText()
	{
		string identifier = GetBundleIdentifier();
		if (identifier == null)
		{
			return string.Empty;
		}
		int start = identifier.Length;
		while (start > 0 && char.IsDigit(identifier[start - 1]))
		{
			start--;
		}
		if (start == identifier.Length)
		{
			return identifier;
		}
		return identifier.Substring(start);
	}

	/// <summary>
	/// The price as the store formats it; empty until the store has answered.
	/// </summary>
	internal string GetPrice()
	{
		return m_price;
	}

	internal void SetPrice(string price)
	{
		m_price = price;
	}
}
