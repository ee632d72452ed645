namespace XML_PageParser
{
	/// <summary>
	/// The kinds of node of a page: the page itself ("page"), a table row ("tr") and a table col
	/// ("td") that holds text.
	/// </summary>
	internal enum PAGE_PARSER_TAGS
	{
		PPT_NONE,
		PPT_PAGE,
		PPT_TABLE_ROW,
		PPT_TABLE_COL
	}
}
