/// <summary>
/// A page that opens item popups. The popup's buttons call it with the item's server id, and
/// then closePopup.
/// </summary>
public interface iItemPopupHandler
{
	void equipSelectedItem(int serverID);
	void unEquipSelectedItem(int serverID);
	void sellSelectedItem(int serverID);
	void buySelectedItem(int serverID);
	void useSelectedItem(int serverID);
	void dropSelectedItem(int serverID);
	void backToPremiumPopup(int serverID);
	void closePopup();
}
