using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using XML_PageParser;
using XML_containers;

/// <summary>
/// A popup that shows an XML page, with a button for each option and a close button. The page is
/// the named page under Resources/XMLPages (such as "popup_appversion"), markup sent by the server,
/// or plain text. A page is a "page" element of "tr" rows whose "td" cols hold the text, e.g.
/// &lt;page&gt;&lt;tr&gt;&lt;td align="center"&gt;Hello&lt;/td&gt;&lt;/tr&gt;&lt;/page&gt;.
/// </summary>
class CXML_Popup : CI_XML_DrawableContentOwner
{
	/// <summary>
	/// The kinds of popup the server opens, by the number it sends.
	/// </summary>
	internal enum Type
	{
		Selection = 0,
		Card = 1
	}

	private const int DEFAULT_PAGE_WIDTH = 400;
	private const int OPTION_HEIGHT = 40;

	private CController m_controller;
	private int m_popupID;
	private List<string> m_options;
	private CXML_PopupContainer m_container;
	private GameObject m_rootObject;
	private List<GameObject> m_optionButtons = new List<GameObject>();
	private bool m_closed;

	/// <param name="popupID">the server's ID of the popup, -1 for a popup of the client's own</param>
	/// <param name="text">a page name, page markup or plain text</param>
	/// <param name="options">the option texts, or null for none</param>
	internal CXML_Popup(CController controller, int popupID, string text, List<string> options) : base(null)
	{
		m_controller = controller;
		m_popupID = popupID;
		m_options = options;
		if (m_options == null)
		{
			m_options = new List<string>();
		}
		m_closed = false;
		LoadPage(text);
	}

	internal CXML_Popup(CController controller, int popupID, string text) : this(controller, popupID, text, null)
	{
	}

	internal int PopupID
	{
		get { return m_popupID; }
	}

	internal void SetContainer(CXML_PopupContainer container)
	{
		m_container = container;
	}

	internal override PAGE_PARSER_TAGS TagType()
	{
		return PAGE_PARSER_TAGS.PPT_PAGE;
	}

	/// <summary>
	/// A named page is read from Resources; text starting with "&lt;" is read as markup; any other
	/// text (or markup that does not read) becomes one row with one col.
	/// </summary>
	private void LoadPage(string text)
	{
		string markup = null;
		if (text.StartsWith("<"))
		{
			markup = text;
		}
		else
		{
			TextAsset page = (TextAsset)Resources.Load("XMLPages/" + text, typeof(TextAsset));
			if (page != null)
			{
				markup = page.text;
			}
		}

		if (markup != null)
		{
			try
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(markup);
				ParsePage(document.DocumentElement);
				return;
			}
			catch (XmlException exc)
			{
				CUtilities.logDebug("XML popup page did not parse: " + exc.Message);
				m_contents.Clear();
			}
		}

		CXML_TableRow row = new CXML_TableRow(this);
		row.AddContent(new CXML_TableCol(row, text));
		AddContent(row);
	}

	private void ParsePage(XmlElement pageElement)
	{
		SetAttributes(new CXML_AttributeHolder(pageElement));
		foreach (XmlNode rowNode in pageElement.ChildNodes)
		{
			XmlElement rowElement = rowNode as XmlElement;
			if (rowElement == null || rowElement.Name != "tr")
			{
				continue;
			}
			CXML_TableRow row = new CXML_TableRow(this);
			row.SetAttributes(new CXML_AttributeHolder(rowElement));
			foreach (XmlNode colNode in rowElement.ChildNodes)
			{
				XmlElement colElement = colNode as XmlElement;
				if (colElement == null || colElement.Name != "td")
				{
					continue;
				}
				CXML_TableCol col = new CXML_TableCol(row, colElement.InnerText.Trim());
				col.SetAttributes(new CXML_AttributeHolder(colElement));
				row.AddContent(col);
			}
			AddContent(row);
		}
	}

	/// <summary>
	/// Lays the rows out one below the other from the top of the page.
	/// </summary>
	internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
	{
		m_currentDepth = 0;
		SetUpGameObject(parentObject);
		if (currentLine != null)
		{
			m_firstLineY = currentLine.Y;
		}
		for (int i = 0; i < m_contents.Count; i++)
		{
			CI_XML_DrawableObject child = m_contents[i];
			if (child.RequiresNewLine() == false && currentLine == null)
			{
				currentLine = DeviceChunkCollection.SoftNewLine(null, width, HTMLEngine.Core.TextAlign.Left, HTMLEngine.Core.VertAlign.Top);
				lineList.Add(currentLine);
			}
			child.PrepareForDraw(m_containerObject, width, currentLine, lineList);
			if (lineList.Count > 0)
			{
				currentLine = lineList[lineList.Count - 1];
			}
		}
	}

	/// <summary>
	/// Makes the popup's view (Prefabs/pnlXMLPopup) under the anchor, draws the page into its
	/// "Content" and puts the option buttons below the page.
	/// </summary>
	internal void Show(GameObject anchor)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/pnlXMLPopup");
		m_rootObject = NGUITools.AddChild(anchor, prefab);
		GameObject content = m_rootObject.transform.Find("Content").gameObject;

		float pageWidth = DEFAULT_PAGE_WIDTH;
		if (m_attributes != null)
		{
			m_attributes.GetWidthForBaseValue(DEFAULT_PAGE_WIDTH, out pageWidth);
		}
		List<DeviceChunkLine> lines = new List<DeviceChunkLine>();
		PrepareForDraw(content, (int)pageWidth, null, lines);

		int pageHeight = 0;
		if (lines.Count > 0)
		{
			DeviceChunkLine lastLine = lines[lines.Count - 1];
			pageHeight = lastLine.Y + lastLine.Height;
		}

		GameObject optionTemplate = m_rootObject.transform.Find("OptionButton").gameObject;
		optionTemplate.SetActive(false);
		for (int i = 0; i < m_options.Count; i++)
		{
			GameObject button = NGUITools.AddChild(content, optionTemplate);
			button.name = "Option" + i;
			button.SetActive(true);
			button.transform.localPosition = new Vector3(0.0f, -(pageHeight + i * OPTION_HEIGHT) * CController.m_uiScaling, 0.0f);
			button.transform.Find("Label").GetComponent<UILabel>().text = m_options[i];
			UIEventListener.Get(button).onClick = OptionPressed;
			m_optionButtons.Add(button);
		}

		GameObject closeButton = m_rootObject.transform.Find("CloseButton").gameObject;
		UIEventListener.Get(closeButton).onClick = ClosePressed;
	}

	/// <summary>
	/// The server is told which option was chosen (popups of the client's own have no one to
	/// tell), and the popup closes.
	/// </summary>
	private void OptionPressed(GameObject button)
	{
		int optionID = m_optionButtons.IndexOf(button);
		if (m_popupID >= 0 && optionID >= 0)
		{
			m_controller.m_networkManager.SendOptionSelected(m_popupID, optionID);
		}
		Close();
	}

	private void ClosePressed(GameObject button)
	{
		Close();
	}

	/// <summary>
	/// Hides the popup; its container destroys it on its next update.
	/// </summary>
	internal void Close()
	{
		m_closed = true;
		if (m_rootObject != null)
		{
			m_rootObject.SetActive(false);
		}
	}

	internal bool Closed()
	{
		return m_closed;
	}

	internal void Destroy()
	{
		if (m_rootObject != null)
		{
			Object.Destroy(m_rootObject);
			m_rootObject = null;
		}
		m_optionButtons.Clear();
	}
}
