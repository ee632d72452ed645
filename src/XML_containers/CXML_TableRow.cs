using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using XML_PageParser;
using HTMLEngine.Core;

namespace XML_containers
{
	/// <summary>
	/// Class to hold row data; this just holds the data
	/// </summary>
	class CXML_TableRow : CI_XML_DrawableContentOwner 
	{
		internal CXML_TableRow(CI_XML_DrawableObject owner) : base(owner)
		{
		}

		~CXML_TableRow()
		{
		}

		/// <summary>
		/// type of this node; used to determine what type of class we are dealing with
		/// </summary>
		/// <returns>type of this node</returns>
		internal override XML_PageParser.PAGE_PARSER_TAGS TagType()
		{
			return PAGE_PARSER_TAGS.PPT_TABLE_ROW;
		}

		/// <summary>
		/// Get the number of cols in this row
		/// </summary>
		/// <returns></returns>
		private int GetCols()
		{
			// Counts only table-col children; other content in the row is skipped, so an empty row
			// or one with no cols gives 0.
			int numCols = 0;
			for (int i = 0; i < m_contents.Count; i++)
			{
				if (m_contents[i].TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
				{
					numCols++;
				}
			}
			return numCols;
		}

		/// <summary>
		/// Get the specified widths of the cols of the table.  Starts at col 0 and then works along the cols from left to right
		/// </summary>
		/// <param name="widthVec">list to hold the widths, as pairs of col index and width.  Only cols with a
		/// specified width are added</param>
		/// <param name="areaDimensions">the size of the area available for the table</param>
		private void GetColWidths(List<Vector2> widthVec, ref Vector2 areaDimensions)
		{
			// Fixed width wins over a percentage; a percentage is taken of the area width, e.g.
			// 25% of 800 gives 200. Entries store the child index in x, not the col number, so
			// non-col children leave gaps.
			for (int i = 0; i < m_contents.Count(); i++)
			{
				if (m_contents[i].TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
				{
					CXML_TableCol currentCol = (CXML_TableCol) m_contents[i];
					CXML_AttributeHolder colAttributes = currentCol.GetAttributes();
					if (colAttributes != null)
					{
						CXML_Attributes widthAttribute = colAttributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH);
						CXML_Attributes widthPercentAttribute = colAttributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH_PERCENT);
						float width = -1.0f;
						if (widthAttribute != null)
						{
							width = widthAttribute.GetValue();
						} 
						else if (widthPercentAttribute != null)
						{
							width = areaDimensions.x * (widthPercentAttribute.GetValue() / 100.0f);
						}

						// add to the array
						if (width > 0)
						{
							// Zero or negative results are left out, so those cols fall back to
							// the shared width later.
							widthVec.Add(new Vector2(i, width));
						}
					}
				}
			}
		}

		/// <summary>
		/// Set the widths of this row's columns
		/// </summary>
		/// <param name="newWidth">the width of the columns that haven't already had widths set</param>
		/// <param name="widthVec">the specified widths</param>
		/// <returns>the width passed in for the unset columns</returns>
		private int SetColWidths(float newWidth, List<Vector2> widthVec)
		{
			for (int i = 0; i < m_contents.Count; i++)
			{
				if (m_contents[i].TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
				{
					CXML_TableCol currentCol = (CXML_TableCol) m_contents[i];

					bool foundInArray = false;
					// Matches on the child index stored in x; a col with no entry takes newWidth.
					for (int j = 0; j < widthVec.Count && !foundInArray; j++)
					{
						if (widthVec[j].x == i)
						{
							currentCol.SetWidth(widthVec[j].y);
							foundInArray = true;
						}
					}

					// else set the width to the passed in value
					if ( ! foundInArray)
					{
						currentCol.SetWidth(newWidth);
					}
				}
			}
			// The fractional part of newWidth is dropped in the returned value.
			return (int) newWidth;
		}

		private CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE GetEndsLine()
		{
			return CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE.SRIL_FILLS_LINE;
		}

		/// <summary>
		/// Get the data ready for drawing, setting up any new devicechunklines that may be required for
		/// this row and populating them
		/// </summary>
		/// <param name="width">the max width allowed for the data displayed for this row</param>
		/// <param name="currentLine">the current line we're working on</param>
		/// <param name="lineList">collection of line chunks</param>
		internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
		{
			if (m_owner != null)
			{
				m_currentDepth = m_owner.GetCurrentDepth() + 1;
			}

			// create the game object
			SetUpGameObject(parentObject);

			// align of this justified
			TextAlign currentAlign = TextAlign.Left;
			VertAlign currentVAlign = VertAlign.Middle;
			GetAlignVals(currentAlign, currentVAlign, out currentAlign, out currentVAlign);

			float fWidth = width;
			
			// get our width based on the percentages from the parents 
			if (m_attributes != null && !m_attributes.GetWidthForBaseValue(width, out fWidth))
			{
				fWidth = width;
			}
			
			int newWidth = (int) fWidth;

			int leftPadding = 0;
			newWidth = SetUpPadding(out leftPadding, m_containerObject, newWidth);
			// A fresh line is only started when there is no line yet or the current one already
			// holds content, so a row never shares a line with earlier inline content.
			if (currentLine == null || currentLine.Width > 0)
			{
				currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, currentAlign, currentVAlign);
				lineList.Add(currentLine);
			}

			if (currentLine != null)
			{
				m_firstLineY = currentLine.Y;
			}

			// set up the col widths for all cols in this row
			SetColWidths((float) newWidth);
			float accumulatedWidth = 0;
			float maxColHeight = 0;
			float newLineY = currentLine.Y;
			// now pass through each col in this row and get it's data ready for draw
			for (int i = 0; i < m_contents.Count; i++)
			{
				CI_XML_DrawableObject currentChild = m_contents[i];
				if (currentChild.TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
				{
					CXML_TableCol currentCol = (CXML_TableCol) currentChild;
					// Each col is handed the same line as its start, so cols sit side by side
					// rather than stacking.
					currentCol.PrepareForDraw(m_containerObject, width, currentLine, lineList);

					// work out expected height of this line to make sure we don't double up lines
					if (lineList.Count > 0)
					{
						DeviceChunkLine lastLine = lineList.Last();
						// The row height is the tallest col, measured from where the row started
						// to the bottom of the last line, e.g. start 100, last line at 160 with
						// height 20 gives 80.
						float expectedHeight = lastLine.Y + lastLine.Height - newLineY;
						if (expectedHeight > maxColHeight)
						{
							maxColHeight = expectedHeight;
						}
					}

					// update the col's position based on how far along the row we are
					GameObject colObject = currentCol.GetGameObject();
					Vector3 currentPos = colObject.transform.localPosition;
					// Cols are prepared at the row origin and shifted right afterwards; the offset
					// is moved back by the same amount so the col's content stays consistent with
					// its new position.
					currentPos.x += accumulatedWidth;
					currentCol.m_currentOffset.x -= accumulatedWidth;
					colObject.transform.localPosition = currentPos;

					// accumulate its width
					accumulatedWidth += (currentCol.GetWidth() * CController.m_uiScaling);
				}
			}

			currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, currentAlign, currentVAlign);
			// The line after the row starts below the tallest col, so the next content does not
			// overlap a taller col.
			currentLine.Y = (int) (newLineY + maxColHeight);
			lineList.Add(currentLine);
		}

		/// <summary>
		/// Set the widths of the cols
		/// </summary>
		/// <param name="totalWidth"></param>
		private void SetColWidths(float totalWidth)
		{
			// work out how wide each col should be
			List<CXML_TableCol> currentCols = new List<CXML_TableCol>();
			int numUnsetCols = 0;
			float accumulatedWidth = totalWidth;
			for (int i = 0; i < m_contents.Count; i++)
			{
				if (m_contents[i].TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
				{
					CXML_TableCol currentCol = (CXML_TableCol) m_contents[i];

					// if this row has a height, pass it on to the col
					if (m_rowHeight > 0)
					{
						currentCol.SetHeight(m_rowHeight);
					}

					CXML_AttributeHolder attributes = currentCol.GetAttributes();
					CXML_Attributes colAttribute = null;
					float fwidth = totalWidth;
					if (attributes != null && attributes.GetWidthForBaseValue(totalWidth, out fwidth))
					{
						// Cols with their own width are taken out of the total; the rest share
						// what is left.
						accumulatedWidth -= fwidth;
						currentCol.SetWidth(fwidth);
					}
					else
					{
						numUnsetCols++;
						currentCols.Add(currentCol);
					}
				}
			}

			// now create a new col width
			float newColWidth = accumulatedWidth / (float) numUnsetCols;
			for (int i = 0; i < currentCols.Count; i++)
			{
				CXML_TableCol currentCol = currentCols[i];
				currentCol.SetWidth(newColWidth);
			}
		}

		/// <summary>
		/// Get the height for this row (the largest height specified by its cols)
		/// if the row has a height specified, then that is used instead
		/// </summary>
		/// <param name="tableHeight"></param>
		/// <returns></returns>
		internal float GetHeightForRowIfSet(float tableHeight)
		{
			// check attributes for this row
			CXML_AttributeHolder attributes = GetAttributes();
			float height = tableHeight;
			// A row height wins; otherwise the tallest height set on a col is used. Cols with no
			// height do not count, and m_rowHeight only grows here, so an earlier larger value
			// stays.
			if (attributes != null && attributes.GetHeightForBaseValue(tableHeight, out height))
			{
				m_rowHeight = (int) height;
			}
			else
			{
				// work out max col height
				height = 0;
				for (int i = 0; i < m_contents.Count; i++)
				{
					if (m_contents[i].TagType() == PAGE_PARSER_TAGS.PPT_TABLE_COL)
					{
						CXML_TableCol currentCol = (CXML_TableCol) m_contents[i];
						CXML_AttributeHolder colAttributes = currentCol.GetAttributes();
						CXML_Attributes colAttribute = null;
						float colheight = tableHeight;
						if (colAttributes != null && colAttributes.GetHeightForBaseValue(tableHeight, out colheight))
						{
							if (colheight > m_rowHeight)
							{
								m_rowHeight = (int) colheight;
							}
						}
					}
				}
			}
			return m_rowHeight;
		}

		internal override bool RequiresNewLine()
		{
			return true;
		}
	}
}
