using System.Collections.Generic;

/// <summary>
/// One line an NPC says, found by its tag, with the replies offered after it.
/// </summary>
public class ConvoLine
{
	public string lineTag = string.Empty;
	public string lineText = string.Empty;
	public List<ConvoOption> options = new List<ConvoOption>();
}
