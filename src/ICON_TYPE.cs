/*
	Icons are used everywhere client side, and display behavioural meaning to the player visually.
	These enums aim to make sure that each icon has a sense of meaning, and is used appropriately.
	Other systems make use of the icon framework, however the source of each entries content is not
	located here.
 */

public enum ICON_TYPE
{
	/// <summary>
	/// NONE is first, so it is the default value 0.
	/// </summary>
	NONE,
	SKILL,
	CONSUMABLE,
	INVENTORY,
	EQUIPMENT,
	PURCHASE,
	STATUS_EFFECT
};
