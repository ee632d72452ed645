using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads a conversation file (an XML data file under Resources) into its start points, lines and
/// string substitutions:
/// &lt;conversation&gt;
///   &lt;substitute original="[TOWN]" replacement="Dunmor"/&gt;
///   &lt;start goto="hello"&gt;&lt;condition&gt;QUEST_AVAILABLE 1&lt;/condition&gt;&lt;/start&gt;
///   &lt;line tag="hello"&gt;&lt;text&gt;Greetings [NAME].&lt;/text&gt;
///     &lt;option goto="-1"&gt;&lt;text&gt;Farewell.&lt;/text&gt;&lt;action&gt;QUEST_ADD 1&lt;/action&gt;&lt;/option&gt;
///   &lt;/line&gt;
/// &lt;/conversation&gt;
/// An element with a class attribute is read only for a player of that class, so a class's own
/// text after the general one replaces it.
/// </summary>
public class LoadXML
{
	public bool bParsingFinished = false;
	public List<ConvoStart> XMLStarts = new List<ConvoStart>();
	public List<ConvoLine> XMLLines = new List<ConvoLine>();
	public List<CStringSubstitution> m_StringSubs = new List<CStringSubstitution>();

	private string m_playerClassName = string.Empty;

	/// <summary>
	/// bParsingFinished is set once the whole file has been read; a missing or broken file leaves
	/// it false.
	/// </summary>
	public void parseXMLFile(string filename, string playerClassName)
	{
		m_playerClassName = playerClassName;
		XMLStarts = new List<ConvoStart>();
		XMLLines = new List<ConvoLine>();
		m_StringSubs = new List<CStringSubstitution>();

		TextAsset file = (TextAsset)Resources.Load(filename, typeof(TextAsset));
		if (file == null)
		{
			CUtilities.logDebug("CV: no conversation file " + filename);
			return;
		}

		try
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(file.text);
			foreach (XmlElement element in ChildElements(document.DocumentElement))
			{
				switch (element.Name)
				{
					case "substitute":
						m_StringSubs.Add(new CStringSubstitution(element.GetAttribute("original"), element.GetAttribute("replacement")));
						break;
					case "start":
						XMLStarts.Add(ReadStart(element));
						break;
					case "line":
						XMLLines.Add(ReadLine(element));
						break;
				}
			}
		}
		catch (XmlException exc)
		{
			CUtilities.logDebug("CV: conversation file " + filename + " did not parse: " + exc.Message);
			return;
		}

		bParsingFinished = true;
	}

	/// <summary>
	/// The child elements that are meant for this player's class.
	/// </summary>
	private List<XmlElement> ChildElements(XmlElement parent)
	{
		List<XmlElement> elements = new List<XmlElement>();
		foreach (XmlNode node in parent.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			if (element.HasAttribute("class") && !string.Equals(element.GetAttribute("class"), m_playerClassName, StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			elements.Add(element);
		}
		return elements;
	}

	private ConvoStart ReadStart(XmlElement element)
	{
		ConvoStart start = new ConvoStart();
		start.startGoto = element.GetAttribute("goto");
		foreach (XmlElement child in ChildElements(element))
		{
			if (child.Name == "condition")
			{
				start.startConditions.Add(child.InnerText.Trim());
			}
		}
		return start;
	}

	private ConvoLine ReadLine(XmlElement element)
	{
		ConvoLine line = new ConvoLine();
		line.lineTag = element.GetAttribute("tag");
		foreach (XmlElement child in ChildElements(element))
		{
			if (child.Name == "text")
			{
				line.lineText = child.InnerText.Trim();
			}
			else if (child.Name == "option")
			{
				line.options.Add(ReadOption(child));
			}
		}
		return line;
	}

	private ConvoOption ReadOption(XmlElement element)
	{
		ConvoOption option = new ConvoOption();
		if (element.HasAttribute("goto"))
		{
			option.gotoTag = element.GetAttribute("goto");
		}
		foreach (XmlElement child in ChildElements(element))
		{
			switch (child.Name)
			{
				case "text":
					option.choiceText = child.InnerText.Trim();
					break;
				case "condition":
					option.choiceConditions.Add(child.InnerText.Trim());
					break;
				case "action":
					option.choiceActions.Add(child.InnerText.Trim());
					break;
			}
		}
		return option;
	}
}
