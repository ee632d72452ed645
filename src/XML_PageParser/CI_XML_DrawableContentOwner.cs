using System.Collections.Generic;
using UnityEngine;
using HTMLEngine.Core;

namespace XML_PageParser
{
	/// <summary>
	/// A page node that holds other nodes (a page, a row, a col) in a game object of its own, with
	/// the attributes of its element.
	/// </summary>
	internal abstract class CI_XML_DrawableContentOwner : CI_XML_DrawableObject
	{
		protected CI_XML_DrawableObject m_owner;
		protected List<CI_XML_DrawableObject> m_contents = new List<CI_XML_DrawableObject>();
		protected CXML_AttributeHolder m_attributes;
		protected GameObject m_containerObject;
		protected int m_currentDepth;
		/// <summary>
		/// The page y of the first line of this node.
		/// </summary>
		protected int m_firstLineY;
		/// <summary>
		/// The height a row takes, from its own or its cols' height; 0 when none is set.
		/// </summary>
		protected int m_rowHeight;

		internal CI_XML_DrawableContentOwner(CI_XML_DrawableObject owner)
		{
			m_owner = owner;
			m_attributes = null;
			m_containerObject = null;
			m_currentDepth = 0;
			m_firstLineY = 0;
			m_rowHeight = 0;
		}

		internal void AddContent(CI_XML_DrawableObject content)
		{
			m_contents.Add(content);
		}

		internal void SetAttributes(CXML_AttributeHolder attributes)
		{
			m_attributes = attributes;
		}

		internal override CXML_AttributeHolder GetAttributes()
		{
			return m_attributes;
		}

		internal override int GetCurrentDepth()
		{
			return m_currentDepth;
		}

		internal override GameObject GetGameObject()
		{
			return m_containerObject;
		}

		/// <summary>
		/// The node's align and valign attributes; a node without them takes its owner's, and the
		/// page root the defaults given.
		/// </summary>
		internal void GetAlignVals(TextAlign defaultAlign, VertAlign defaultVAlign, out TextAlign align, out VertAlign vAlign)
		{
			align = defaultAlign;
			vAlign = defaultVAlign;
			CI_XML_DrawableContentOwner owner = m_owner as CI_XML_DrawableContentOwner;
			if (owner != null)
			{
				owner.GetAlignVals(defaultAlign, defaultVAlign, out align, out vAlign);
			}
			if (m_attributes != null)
			{
				CXML_Attributes alignAttribute = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_ALIGN);
				if (alignAttribute != null)
				{
					align = (TextAlign)(int)alignAttribute.GetValue();
				}
				CXML_Attributes vAlignAttribute = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_VALIGN);
				if (vAlignAttribute != null)
				{
					vAlign = (VertAlign)(int)vAlignAttribute.GetValue();
				}
			}
		}

		/// <summary>
		/// Makes the node's game object under the parent, at the parent's origin, named after its tag.
		/// </summary>
		protected void SetUpGameObject(GameObject parentObject)
		{
			m_containerObject = NGUITools.AddChild(parentObject);
			m_containerObject.name = TagType().ToString();
			m_containerObject.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Moves the container right by the node's padding and gives the width left inside it (the
		/// padding taken off both sides).
		/// </summary>
		protected int SetUpPadding(out int leftPadding, GameObject container, int width)
		{
			leftPadding = 0;
			if (m_attributes != null)
			{
				CXML_Attributes padding = m_attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_PADDING);
				if (padding != null)
				{
					leftPadding = (int)padding.GetValue();
				}
			}
			if (container != null && leftPadding != 0)
			{
				Vector3 position = container.transform.localPosition;
				position.x += leftPadding * CController.m_uiScaling;
				container.transform.localPosition = position;
			}
			return width - 2 * leftPadding;
		}
	}
}
