/*
 * Graph node with neighbour links, a position, two costs and a previous-node link for tracing a
 * path back.
 */
using UnityEngine;

/// <summary>
/// Path node.
/// </summary>
class PathNode
{
	public PathNode[] neighbours;
	
	public Vector3 position;
	public bool isCombined;
	
	public float estimatedCost, pathCost;
	public PathNode previousNode;
}
