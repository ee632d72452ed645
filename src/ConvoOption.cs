using System.Collections.Generic;

/// <summary>
/// A reply the player can choose: its text, the line it goes to ("-1" ends the conversation), the
/// conditions for it to be offered and the actions it runs.
/// </summary>
public class ConvoOption
{
	public string choiceText = string.Empty;
	public string gotoTag = "-1";
	public List<string> choiceConditions = new List<string>();
	public List<string> choiceActions = new List<string>();
}
