/*
 * Declares a delegate type taking one PoolableObject and returning nothing.
 */
namespace HTMLEngine
{
    delegate void ObjectPoolHandler(PoolableObject obj);
}
