/// <summary>
/// Three values, CIRCLE, ARROW and BOTH, numbered 0, 1 and 2 by default.
/// </summary>
internal enum HELP_TYPE
{
	CIRCLE,
	ARROW,
	BOTH
	
};
