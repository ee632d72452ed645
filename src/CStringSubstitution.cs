/// <summary>
/// A text of a conversation file and what it is replaced with in the lines shown.
/// </summary>
public class CStringSubstitution
{
	public string m_originalString;
	public string m_replacementString;

	public CStringSubstitution(string originalString, string replacementString)
	{
		m_originalString = originalString;
		m_replacementString = replacementString;
	}
}
