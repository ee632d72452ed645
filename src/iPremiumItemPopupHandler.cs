/// <summary>
/// Two calls take an item's serverID; closePremiumPopup takes no argument.
/// </summary>
public interface iPremiumItemPopupHandler
{
	void buySelectedPremiumItem(int serverID);
	void viewItem(int serverID);
	void closePremiumPopup();
};
