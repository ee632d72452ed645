using UnityEngine;
using System.Collections.Generic;
using XML_PageParser;
using HTMLEngine.Core;

namespace XML_containers
{
	/// <summary>
	/// A col of a table row: its text, drawn as a label inside the col's width.
	/// </summary>
	class CXML_TableCol : CI_XML_DrawableContentOwner
	{
		private string m_text;
		private float m_width;
		private int m_height;

		internal CXML_TableCol(CI_XML_DrawableObject owner, string text) : base(owner)
		{
			m_text = text;
			m_width = -1.0f;
			m_height = -1;
		}

		internal override PAGE_PARSER_TAGS TagType()
		{
			return PAGE_PARSER_TAGS.PPT_TABLE_COL;
		}

		internal void SetWidth(float width)
		{
			m_width = width;
		}

		internal float GetWidth()
		{
			return m_width;
		}

		internal void SetHeight(int height)
		{
			m_height = height;
		}

		/// <summary>
		/// Makes the col's object and its label on the current line. The col takes its set width
		/// (the whole width when none is set) and the line becomes as tall as the col's text or its
		/// set height, whichever is more.
		/// </summary>
		internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
		{
			if (m_owner != null)
			{
				m_currentDepth = m_owner.GetCurrentDepth() + 1;
			}
			SetUpGameObject(parentObject);
			m_firstLineY = currentLine.Y;

			TextAlign align = TextAlign.Left;
			VertAlign vAlign = VertAlign.Top;
			GetAlignVals(align, vAlign, out align, out vAlign);

			int colWidth = width;
			if (m_width > 0)
			{
				colWidth = (int)m_width;
			}
			int leftPadding = 0;
			int textWidth = SetUpPadding(out leftPadding, m_containerObject, colWidth);

			GameObject labelObject = NGUITools.AddChild(m_containerObject);
			labelObject.name = "Label";
			UILabel label = labelObject.AddComponent<UILabel>();
			label.width = textWidth;
			label.depth = m_currentDepth;
			label.text = m_text;

			float x = 0.0f;
			switch (align)
			{
				case TextAlign.Center:
					label.pivot = UIWidget.Pivot.Top;
					x = textWidth / 2.0f;
					break;
				case TextAlign.Right:
					label.pivot = UIWidget.Pivot.TopRight;
					x = textWidth;
					break;
				default:
					label.pivot = UIWidget.Pivot.TopLeft;
					break;
			}

			int textHeight = (int)label.printedSize.y;
			int height = Mathf.Max(textHeight, m_height);
			float y = 0.0f;
			if (vAlign == VertAlign.Middle)
			{
				y = (height - textHeight) / 2.0f;
			}
			else if (vAlign == VertAlign.Bottom)
			{
				y = height - textHeight;
			}

			labelObject.transform.localPosition = new Vector3((x + m_currentOffset.x) * CController.m_uiScaling, -(currentLine.Y + y + m_currentOffset.y) * CController.m_uiScaling, 0.0f);

			if (height > currentLine.Height)
			{
				currentLine.Height = height;
			}
			currentLine.Width += colWidth;
		}
	}
}
