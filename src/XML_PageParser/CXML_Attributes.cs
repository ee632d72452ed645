using System.Globalization;
using HTMLEngine.Core;

namespace XML_PageParser
{
	/// <summary>
	/// One attribute of a page node with its value as a number: sizes in pixels or percent,
	/// padding in pixels, and the alignments as the number of their TextAlign/VertAlign value.
	/// </summary>
	internal class CXML_Attributes
	{
		internal enum ATTRIBUTE_TYPE
		{
			AT_NONE,
			AT_WIDTH,
			AT_WIDTH_PERCENT,
			AT_HEIGHT,
			AT_HEIGHT_PERCENT,
			AT_PADDING,
			AT_ALIGN,
			AT_VALIGN
		}

		private ATTRIBUTE_TYPE m_type;
		private float m_value;

		internal CXML_Attributes(ATTRIBUTE_TYPE type, float value)
		{
			m_type = type;
			m_value = value;
		}

		internal ATTRIBUTE_TYPE AttributeType
		{
			get { return m_type; }
		}

		internal float GetValue()
		{
			return m_value;
		}

		/// <summary>
		/// Makes the attribute from its XML name and text: width="120", width="25%", height,
		/// padding, align="left|right|center|justify", valign="top|middle|bottom". Unknown names
		/// and values that do not read give null.
		/// </summary>
		internal static CXML_Attributes Parse(string name, string text)
		{
			text = text.Trim();
			switch (name.ToLowerInvariant())
			{
				case "width":
					return ParseSize(text, ATTRIBUTE_TYPE.AT_WIDTH, ATTRIBUTE_TYPE.AT_WIDTH_PERCENT);
				case "height":
					return ParseSize(text, ATTRIBUTE_TYPE.AT_HEIGHT, ATTRIBUTE_TYPE.AT_HEIGHT_PERCENT);
				case "padding":
					return ParseSize(text, ATTRIBUTE_TYPE.AT_PADDING, ATTRIBUTE_TYPE.AT_NONE);
				case "align":
					switch (text.ToLowerInvariant())
					{
						case "left": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_ALIGN, (float)TextAlign.Left);
						case "right": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_ALIGN, (float)TextAlign.Right);
						case "center": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_ALIGN, (float)TextAlign.Center);
						case "justify": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_ALIGN, (float)TextAlign.Justify);
					}
					return null;
				case "valign":
					switch (text.ToLowerInvariant())
					{
						case "top": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_VALIGN, (float)VertAlign.Top);
						case "middle": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_VALIGN, (float)VertAlign.Middle);
						case "bottom": return new CXML_Attributes(ATTRIBUTE_TYPE.AT_VALIGN, (float)VertAlign.Bottom);
					}
					return null;
			}
			return null;
		}

		private static CXML_Attributes ParseSize(string text, ATTRIBUTE_TYPE pixelType, ATTRIBUTE_TYPE percentType)
		{
			ATTRIBUTE_TYPE type = pixelType;
			if (text.EndsWith("%"))
			{
				if (percentType == ATTRIBUTE_TYPE.AT_NONE)
				{
					return null;
				}
				type = percentType;
				text = text.Substring(0, text.Length - 1);
			}
			float value;
			if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return null;
			}
			return new CXML_Attributes(type, value);
		}
	}
}
