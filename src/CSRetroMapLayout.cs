/// <summary>
/// Layout values of the zone map: the side of a map point on which its link or waypoint button
/// is drawn. The numbers are those of the map files (map_list.txt).
/// </summary>
public class CSRetroMapLayout
{
	public enum MapLinkOrientation
	{
		TOP = 0,
		TOP_RIGHT = 1,
		RIGHT = 2,
		BOTTOM_RIGHT = 3,
		BOTTOM = 4,
		BOTTOM_LEFT = 5,
		LEFT = 6,
		TOP_LEFT = 7
	}
}
