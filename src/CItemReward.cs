/// <summary>
/// Pairs an item template ID with a quantity; the constructor first sets both to -1 in
/// NilAllPointers, then SetUp overwrites them with the given values.
/// </summary>
public class CItemReward
{
	private int m_itemTemplateID;
	private int m_quantity;
	
	public CItemReward( int itemTemplateID, int quantity )
	{
		NilAllPointers();
		SetUp( itemTemplateID, quantity );
	}
	
	private void NilAllPointers()
	{
		m_itemTemplateID = -1;
		m_quantity = -1;
	}
	
	private void SetUp( int itemTemplateID, int quantity )
	{
		m_itemTemplateID = itemTemplateID;
		m_quantity = quantity;
	}
	
	public int GetItemTemplateID()
	{
		return m_itemTemplateID;
	}
	
	public int GetQuantity()
	{
		return m_quantity;
	}
}
