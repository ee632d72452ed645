/// <summary>
/// An item's bonus to an avoidance: the avoidance type, kept in m_ability_id, and the amount. It is
/// an ability bonus whose id names an avoidance, so the item popups read it as one.
/// </summary>
public class CAvoidanceBonusType : CAbilityBonusType
{
	public CAvoidanceBonusType(int avoidance_id, int amount)
		: base(avoidance_id, amount)
	{
	}
}
