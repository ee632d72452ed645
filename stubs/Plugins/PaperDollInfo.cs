// Stands in for the tooltip UI kit's PaperDollInfo: what a tooltip shows of one slot, as named attributes.
using System.Collections.Generic;

public class PaperDollInfo
{
	private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();

	/// <summary>A slot with a name and a description (kept as the attributes "Name" and "Description").</summary>
	public PaperDollInfo(string name, string description)
	{
		m_attributes["Name"] = name;
		m_attributes["Description"] = description;
	}

	/// <summary>The attribute's value, or null if the slot has no such attribute.</summary>
	public string tryGetAttribute(string attribute)
	{
		string value;
		return m_attributes.TryGetValue(attribute, out value) ? value : null;
	}
}
