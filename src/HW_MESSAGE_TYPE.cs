/// <summary>
/// The text id that a line added to the chat box carries (the textID of CGame.AddLine), beside
/// the numbers of SYSTEM_MESSAGE_TYPE that the server's lines use.
/// </summary>
internal static class HW_MESSAGE_TYPE
{
	/// <summary>
	/// A message of the game itself, such as "No target selected".
	/// </summary>
	internal const int MESSAGE_SYSTEM = 0;
}
