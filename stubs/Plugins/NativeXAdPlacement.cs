// Stands in for the NativeX ads plug-in: the ad placements the game names.
public enum NativeXAdPlacement
{
	/// <summary>An ad that the player asked for (e.g. to earn currency).</summary>
	PLAYERGENERATED,
}
