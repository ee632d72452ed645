/// <summary>
/// An entry of the quadtree of spawned items (CQuadTreeNode.pObjList); the game's range search
/// collects the entries without reading anything from them.
/// </summary>
internal class CQuadTreeObject
{
}
