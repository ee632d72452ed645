namespace HTMLEngine
{
    /// <summary>
    /// The base of the objects that an object pool hands out and takes back; a pool's handler
    /// receives them as this type.
    /// </summary>
    abstract class PoolableObject
    {
    }
}
