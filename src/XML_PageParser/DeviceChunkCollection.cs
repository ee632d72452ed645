using HTMLEngine.Core;

namespace XML_PageParser
{
	/// <summary>
	/// Makes the lines of a page as its content is laid out.
	/// </summary>
	internal static class DeviceChunkCollection
	{
		/// <summary>
		/// A new line right below the current one (or at the top of the page when there is none).
		/// </summary>
		internal static DeviceChunkLine SoftNewLine(DeviceChunkLine currentLine, int width, TextAlign align, VertAlign vAlign)
		{
			int y = 0;
			if (currentLine != null)
			{
				y = currentLine.Y + currentLine.Height;
			}
			return new DeviceChunkLine(y, width, align, vAlign);
		}
	}
}
