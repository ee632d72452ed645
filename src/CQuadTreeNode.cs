using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One square of the quadtree of spawned items: the objects held at this level, the four child
/// squares (null until used) and the circle around the square, which the range search tests.
/// </summary>
internal class CQuadTreeNode
{
	internal CQuadTreeNode[] pChild = new CQuadTreeNode[4];
	internal List<CQuadTreeObject> pObjList = new List<CQuadTreeObject>();
	internal CCircle m_boundingCircle;

	/// <summary>
	/// The bounding circle's radius is half the diagonal, so it covers the whole square.
	/// </summary>
	internal CQuadTreeNode(Vector2 centre, float halfWidth)
	{
		m_boundingCircle = new CCircle(centre, (float)(Math.Sqrt(2) * halfWidth));
	}
}
