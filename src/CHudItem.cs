/// <summary>
/// Identifies a HUD entry by type, slot number and server ID; Equals treats two items as equal only
/// when all three match.
/// </summary>
public class CHudItem
{
	internal ICON_TYPE m_itemType;
	internal int m_slotNum;
	internal int m_serverID;

	public CHudItem (ICON_TYPE itemType, int slotNum, int serverID)
	{
		m_itemType = itemType;
		m_slotNum = slotNum;
		m_serverID = serverID;
	}
	
	public bool Equals(CHudItem item)
	{
		return (m_itemType == item.m_itemType && m_slotNum == item.m_slotNum && m_serverID == item.m_serverID);
	}
}
