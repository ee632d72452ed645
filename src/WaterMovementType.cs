/// <summary>
/// Four lower-case members, directional to still, numbered 0 through 3.
/// </summary>
public enum WaterMovementType
{
  directional,
  island,
  flowmap,
  still,
};
