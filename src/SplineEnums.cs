/// <summary>
/// Three enums; each one's default value is its first member: AUTO, NODE, ONCE.
/// </summary>
public enum eEndPointsMode
{
	AUTO,
	AUTOCLOSED,
	EXPLICIT
};

public enum eOrientationMode
{
	NODE,
	TANGENT
};

public enum eWrapMode
{
	ONCE,
	LOOP
};
