using System.Collections.Generic;
using UnityEngine;

namespace XML_PageParser
{
	/// <summary>
	/// A node of a page that can be laid out on the page's lines and made into game objects.
	/// </summary>
	internal abstract class CI_XML_DrawableObject
	{
		/// <summary>
		/// Whether a node leaves room after it on its line or takes the rest of the line.
		/// </summary>
		internal enum SPACE_REMAINING_IN_LINE
		{
			SRIL_SPACE_LEFT,
			SRIL_FILLS_LINE
		}

		/// <summary>
		/// Added to the page position of the node's content to place it inside the node's game
		/// object; an owner that moves the object moves this the other way.
		/// </summary>
		internal Vector2 m_currentOffset = Vector2.zero;

		internal abstract PAGE_PARSER_TAGS TagType();

		/// <summary>
		/// Makes the node's game objects under parentObject and lays its content out, adding the
		/// lines it needs to lineList.
		/// </summary>
		internal abstract void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList);

		/// <summary>
		/// True for nodes that must start on a line of their own.
		/// </summary>
		internal virtual bool RequiresNewLine()
		{
			return false;
		}

		internal abstract CXML_AttributeHolder GetAttributes();

		/// <summary>
		/// How deep the node is in the page, which sets the depth its widgets draw at.
		/// </summary>
		internal abstract int GetCurrentDepth();

		internal abstract GameObject GetGameObject();
	}
}
