/// <summary>
/// The primary stats by the number that a skill template's primary stat modifier holds; the order
/// is that of PRIMARY_STAT_TYPE.
/// </summary>
internal enum PlayerBaseStats
{
	BASE_STAT_TYPE_STRENGTH = 0,
	BASE_STAT_TYPE_DEXTERITY = 1,
	BASE_STAT_TYPE_FOCUS = 2,
	BASE_STAT_TYPE_VITALITY = 3,
}
