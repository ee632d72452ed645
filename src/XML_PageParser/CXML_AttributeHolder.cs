using System.Collections.Generic;
using System.Xml;

namespace XML_PageParser
{
	/// <summary>
	/// The attributes of one page node, read from its XML element.
	/// </summary>
	internal class CXML_AttributeHolder
	{
		private List<CXML_Attributes> m_attributes = new List<CXML_Attributes>();

		internal CXML_AttributeHolder(XmlElement element)
		{
			foreach (XmlAttribute xmlAttribute in element.Attributes)
			{
				CXML_Attributes attribute = CXML_Attributes.Parse(xmlAttribute.Name, xmlAttribute.Value);
				if (attribute != null)
				{
					m_attributes.Add(attribute);
				}
			}
		}

		internal CXML_Attributes GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE type)
		{
			for (int i = 0; i < m_attributes.Count; i++)
			{
				if (m_attributes[i].AttributeType == type)
				{
					return m_attributes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The width set on the node, a fixed one before a percentage of baseValue; false when none
		/// is set, leaving width at baseValue.
		/// </summary>
		internal bool GetWidthForBaseValue(float baseValue, out float width)
		{
			return GetSizeForBaseValue(baseValue, CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH, CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH_PERCENT, out width);
		}

		internal bool GetHeightForBaseValue(float baseValue, out float height)
		{
			return GetSizeForBaseValue(baseValue, CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT, CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT_PERCENT, out height);
		}

		private bool GetSizeForBaseValue(float baseValue, CXML_Attributes.ATTRIBUTE_TYPE fixedType, CXML_Attributes.ATTRIBUTE_TYPE percentType, out float size)
		{
			CXML_Attributes fixedSize = GetAttributeForType(fixedType);
			if (fixedSize != null)
			{
				size = fixedSize.GetValue();
				return true;
			}
			CXML_Attributes percentSize = GetAttributeForType(percentType);
			if (percentSize != null)
			{
				size = baseValue * percentSize.GetValue() / 100.0f;
				return true;
			}
			size = baseValue;
			return false;
		}
	}
}
