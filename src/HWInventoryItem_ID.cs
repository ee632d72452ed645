/// <summary>
/// Template ids of items that the client itself asks the inventory about.
/// </summary>
internal static class HWInventoryItem_ID
{
	/// <summary>
	/// The stamp that writing or answering a letter needs.
	/// </summary>
	internal const int ID_MAIL_STAMP = 21948;
}
