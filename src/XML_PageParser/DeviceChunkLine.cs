using HTMLEngine.Core;

namespace XML_PageParser
{
	/// <summary>
	/// One line of a laid-out page: where it starts down the page, how tall and how full it is, the
	/// width it may take and how its content is aligned. Y grows down the page.
	/// </summary>
	internal class DeviceChunkLine
	{
		internal int Y;
		internal int Height;
		internal int Width;
		internal int MaxWidth;
		internal TextAlign Align;
		internal VertAlign VAlign;

		internal DeviceChunkLine(int y, int maxWidth, TextAlign align, VertAlign vAlign)
		{
			Y = y;
			Height = 0;
			Width = 0;
			MaxWidth = maxWidth;
			Align = align;
			VAlign = vAlign;
		}
	}
}
