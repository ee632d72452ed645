using System.Collections.Generic;

/// <summary>
/// A way into a conversation: the line it goes to when all its conditions pass.
/// </summary>
public class ConvoStart
{
	public string startGoto = string.Empty;
	public List<string> startConditions = new List<string>();
}
