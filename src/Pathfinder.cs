using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Pathfinder.cs is our node based pathfinding class.
/// It reads the level's terrain and sets up pathfinding nodes.
/// It provides methods to find a valid (close to optimal) path from one world space position to another.
/// </summary>
public class Pathfinder : MonoBehaviour
{
	private static Pathfinder _instance;
	/// <summary>Reference to our current instance.</summary>
	public static Pathfinder Instance { get { return _instance; }	}

	[Tooltip("Piece size must be divisible by node size")]
	public float 	nodeSize; // How large the grid our pathfinder uses is.
	[Tooltip("This must be the same value as the one we provide to LevelGenerator")]
	public float 	pieceSize; // Our piece size.
	[Tooltip("Limit the iterations, we'll return an incomplete path when we run out of iterations")]
	public int		maxIterations; // We cannot permint infinite iterations, so we limit it to this number. Raise it if you find the need to.
	/// <summary>Enable/disable node drawing.</summary>
	public bool		DEBUG_DrawNodes = false;
	[Tooltip("How many pixels are we drawing per tile for the minimap.")]
	public int 		mapPixelSize;
	Texture2D 		_mapTexture;
	public Image 	mapImage;

	PathNode[,] 	_nodes = null; // Our main grid of nodes.

	Color _inColor   =  new Color(0.7f, 0.7f, 0.7f, 0.7f);
	Color _edgeColor =  new Color(0.6f, 0.6f, 0.6f, 0.7f);
	int _terrainLayer;
	List<PathNode> _openNodes;
	List<PathNode> _closedNodes;

	void Awake()
	{
		// The grid only lines up with level pieces when nodeSize divides pieceSize exactly; setup
		// still continues after logging.
		if (pieceSize % nodeSize != 0)
		{
			// This is an error, and something will likely go very wrong.
			// Our assumption is that a tile will overlap perfectly with our grid:
			// One tile will then be 8 nodes, for example (if node size is 2.0f units large)
			Debug.LogError("Invalid Pathfinder node size!");
		}

		// Only the first instance builds the grid and lists, so later copies never own pathfinding
		// state.
		if(!_instance)
		{
			// Finalize setup
			_instance = this;
			_terrainLayer = LayerMask.NameToLayer("TerrainPlane");

			var size = GameData.Instance.getSessionMapSize();
			// Each map cell becomes pieceSize/nodeSize nodes per side, e.g. a 4x3 map with
			// pieceSize 16 and nodeSize 2 gives an 32x24 grid.
			_nodes = new PathNode[(int)(size.x * (pieceSize / nodeSize)), (int)(size.y * (int)(pieceSize / nodeSize))];
			_openNodes = new List<PathNode>();
			_closedNodes = new List<PathNode>();
		}
		else
		{
			// There can only be one instance of Pathfinder, so we delete any newly created copies.
			Destroy(gameObject);
		}
	}
	void paintMap()
	{
		for (int j = 0; j < _nodes.GetLength(1); ++j)
			for (int i = 0; i < _nodes.GetLength(0); ++i) 
			{
				if (_nodes[i,j] == null)
					continue;
				// A zero count means every cell in the 3x3 block, including itself, has a node, so
				// it is interior.
				if (getAdjacentFreeCount(i, j) == 0)
				{
					setMapPixel(i, j, _inColor);
				}
				else setMapPixel(i, j, _edgeColor);
			}			
	}
	public int getAdjacentFreeCount(int x, int y, int dist = 1)
	{
		int result = 0;
		for (int i = x - dist; i <= x + dist; ++i)
			for (int j = y - dist; j <= y + dist; ++j)
			{
				// Cells outside the grid count as free, so border cells are painted as edges.
				if (i < 0 || j < 0 || i >= _nodes.GetLength(0) || j >= _nodes.GetLength(1))
				{
					result += 1;
				}
				else if (_nodes[i, j] == null)
				{
					result += 1;
				}
			}
		return result;
	}
	public int getAdjacentPixelCount(int x, int y)
	{
		int result = 0;
		for (int i = x - 1; i <= x + 1; ++i)
			for (int j = y - 1 ; j <= y + 1 ; ++j) 
			{

				if (i == x && j == y)
					continue;
				// Pixels outside the texture count as empty.
				if (i < 0 || j < 0 || i >= _mapTexture.width || j >= _mapTexture.height)
					continue;
				if (_mapTexture.GetPixel(i, j).a > 0.9f)
					result+=1;
			}
		return result;
	}
	void setMapPixel(int x, int y, Color color)
	{
		for (int i = x * mapPixelSize ; i < x * mapPixelSize + mapPixelSize; ++i)
			for (int j = y * mapPixelSize; j < y * mapPixelSize + mapPixelSize; ++j) 
			{
				_mapTexture.SetPixel(i, j, color);
			}
	}
	void roundMap()
	{
		for (int i = 0; i < _mapTexture.width; ++i)
			for (int j = 0; j < _mapTexture.height; ++j) 
			{
				var color = _mapTexture.GetPixel(i, j);
				// Smoothing pass: nearly opaque pixels with few opaque neighbours are softened,
				// and transparent pixels mostly surrounded by opaque ones are filled, rounding
				// corners.
				if(color.a > 0.8f)
					if (getAdjacentPixelCount(i, j) <= 3)
					{
						_mapTexture.SetPixel(i, j, _inColor);
					}
				if(_mapTexture.GetPixel(i, j).a < 0.1f)
					if(getAdjacentPixelCount(i, j) >= 5)
					{
						_mapTexture.SetPixel(i, j, _edgeColor);
					}
			}
	}
	/// <summary>Grab the terrain and set up pathfinding nodes.</summary>
	public void init()
	{
		// Figure out our layer mask for raycast, we want to ignore all units and anything in ignore raycast:

		int objectMask = 1 << LayerMask.NameToLayer("PathfinderIgnore");
		objectMask = objectMask | 1 << LayerMask.NameToLayer("Enemy");
		objectMask = ~objectMask; //invert the mask

		for (int i = 0; i < _nodes.GetLength(0); ++i)
			for (int j = 0; j < _nodes.GetLength(1); ++j) 
			{
				// Check to see if we actually can create a node
				Ray ray = new Ray(new Vector3(i * nodeSize, 10.0f, j * nodeSize),Vector3.down);
				RaycastHit hit; // No need for this, but it's required.
				// The sphere cast starts 10 units up and reaches 100 units down, skipping
				// PathfinderIgnore and Enemy layers; a node exists only where the first thing hit
				// is terrain.
				if(Physics.SphereCast(ray, nodeSize/2, out hit, 100.0f,objectMask)) // Fire a raycast exactly where we want our node to be, and send it straight downwards.
				{
					if(hit.collider.gameObject.layer == _terrainLayer) // We check to see if we actually found the terrain and not something else
					{
						// So long as we hit the terrain, we can create our node.
						_nodes[i,j] = new PathNode();
						// Node positions sit at y = 0, on grid corners at i*nodeSize, j*nodeSize,
						// not at the hit point.
						_nodes[i,j].position = new Vector3(i * nodeSize, 0.0f, j * nodeSize);
					}
				}
			}
		// Neighbours are linked only after every node exists, otherwise later cells would be
		// missed.
		for (int i = 0; i < _nodes.GetLength(0); ++i)
			for (int j = 0; j < _nodes.GetLength(1); ++j) 
			{
				if(_nodes[i,j] != null)
					setNeighbours(i,j);
			}
		// Merging runs after neighbour linking because combineNodes builds the merged node's
		// neighbours from the original ones.
		optimizeNodes();
	}
	void optimizeNodes()
	{
		int count = 0;
		for (int i = 0; i < _nodes.GetLength(0); ++i)
			for (int j = 0; j < _nodes.GetLength(1); ++j) 
			{
				// A 2x2 block merges only if all four cells and their full 3x3 surroundings are
				// present and none is already merged, so blocks touching a gap or the grid edge
				// stay fine-grained.
				if(isCombinable(i,j) && isCombinable(i + 1,j) && isCombinable(i ,j + 1) && isCombinable(i + 1 ,j + 1))
				{
					List<PathNode> icNodes = new List<PathNode>();
					icNodes.Add(_nodes[i,j]);
					icNodes.Add(_nodes[i + 1,j]);
					icNodes.Add(_nodes[i,j + 1]);
					icNodes.Add(_nodes[i + 1,j + 1]);

					PathNode icNode = combineNodes(icNodes);
					// The surrounding nodes must lead to the merged node too, or a path to a merged cell is never found.
					foreach (PathNode neighbour in icNode.neighbours)
						neighbour.neighbours = new List<PathNode>(neighbour.neighbours) { icNode }.ToArray();
					// All four cells point to the same merged node, so later isCombinable checks
					// see isCombined and skip them.
					_nodes[i,j] = icNode;
					_nodes[i + 1,j] = icNode;
					_nodes[i,j + 1] = icNode;
					_nodes[i + 1,j + 1] = icNode;
					count ++;
				}
			}
	}
	PathNode combineNodes(List<PathNode> nodes)
	{
		List<PathNode> neighbours = new List<PathNode>();
		Vector3 averagePosition = Vector3.zero;

		for (int i = 0; i < nodes.Count; ++i)
		{
			averagePosition += nodes[i].position;
			for (int j = 0; j < nodes[i].neighbours.Length; ++j)
				if(nodes.IndexOf (nodes[i].neighbours[j]) < 0 && neighbours.IndexOf(nodes[i].neighbours[j]) < 0)
				{
					neighbours.Add (nodes[i].neighbours[j]);
				}
		}
		// A 2x2 block of nodes at (0,0), (2,0), (0,2), (2,2) averages to (1,0,1).
		averagePosition /= (float) nodes.Count;
		PathNode n = new PathNode ();
		n.neighbours = neighbours.ToArray ();
		n.position = averagePosition;
		n.isCombined = true;
		return n;
	}
	bool isCombinable(int x, int y)
	{
		if (_nodes [x, y] == null || _nodes[x, y].isCombined)
			return false;
		for (int i = x - 1; i <= x+1; ++i)
			for (int j = y- 1; j <= y + 1; ++j)
		{
				// Any neighbour outside the grid or missing makes the cell unmergeable.
				if (i < 0 || j < 0 || i >= _nodes.GetLength(0) || j >= _nodes.GetLength(1))
					return false;
				if (_nodes[i,j] == null)
					return false;
		}
		return true;
	}
	/// <summary>Compile a list of neighbours for a node at a certain index in our array.</summary>
	/// <param name="x">The node's x index.</param>
	/// <param name="y">The node's y index.</param>
	void setNeighbours(int x, int y)
	{
		List<PathNode> neighbours = new List<PathNode>();
		for (int i = x - 1; i <= x+1; i++)
			for (int j = y - 1; j <= y+1; j++)
			{
				// This checks the range so we don't access an index outside the array and cause an exception.
				if(i < 0 || j < 0 || i >= _nodes.GetLength(0) || j >= _nodes.GetLength(1) || (i == x && j == y))
					continue;
				// We check for null because not every node in the grid is a valid node.
				if(_nodes[i,j] != null)
				{
					neighbours.Add (_nodes[i,j]);
				}
			}
		// We convert our neighbours to an array since it's more efficient, but we only do it once since our pool is static.
		_nodes [x, y].neighbours = neighbours.ToArray();
	}
	/// <summary>Find the closest valid node to a world space position.</summary>
	/// <param name="position">The world space position.</param>
	PathNode getNodeAt(Vector3 position)
	{
		// We'll use this to convert world position to node grid position.
		int x = (int) (position.x / nodeSize);
		int y = (int) (position.z / nodeSize);
		// Positions outside the grid return null rather than a clamped node.
		if (x < 0 || y < 0 || x >= _nodes.GetLength(0) || y >= _nodes.GetLength(1))
			return null;
		PathNode closest = _nodes [x, y];
		// However, there's a slight chance where the node isn't going to be a valid one.
		// So we'll search for a close by instead:
		int radius = 0;
		// When the cell has no node, rings up to radius 5 are searched for the nearest one by
		// squared distance; null is returned if none is found.
		while (closest == null && radius < 5) 
		{
			radius += 1;
			float shortestDistance = float.MaxValue;
			// Find the closest node relative to this position:
			for (int i = x - radius; i < x + radius; ++i)
				for (int j = y - radius; j < y + radius; ++j)
				{
					if (i < 0 || j < 0 || i >= _nodes.GetLength (0) || j >= _nodes.GetLength (1))
						continue;
					if (_nodes [i, j] != null)
					{

							if ((position - _nodes [i, j].position).sqrMagnitude < shortestDistance) 
							{
								shortestDistance = (position - _nodes [i, j].position).sqrMagnitude;
								closest = _nodes [i, j];	
							}
					}
				}
		}
		return closest;
	}
	/// <summary>Draw a debug visualization of the path.</summary>
	/// <param name="path">A list of our path's points in Vector3 space.</param>
	public void drawPath(List<Vector3> path)
	{
		if(path != null && path.Count > 1)
		{
			// So long as we have 2 points or more in our path we can visualize it.
			for (int i = 1; i < path.Count; ++i)
			{
				Debug.DrawLine(path[i - 1], path[i], Color.white, 1.0f);
			}
		}
	}
		
	/// <summary>Find a path from one location to another world space position.</summary>
	public List<Vector3> findPath(Vector3 start, Vector3 end)
	{
		// Lists are shared across calls, so each search starts by clearing them.
		_openNodes.Clear();
		_closedNodes.Clear();
		// For clarity's sake, find our start and end nodes
		PathNode startNode = getNodeAt(start);
		if(startNode == null)
			return null;
		startNode.previousNode = null;
		startNode.pathCost = 0.0f;
		_openNodes.Add (startNode);
		// endNode may be null; the search then runs until maxIterations or the open list empties.
		PathNode endNode = getNodeAt(end);
		int loops = 0; // We specify a max limit on how many iterations we can have to prevent a freeze.
		while(_openNodes.Count > 0)
		{
			loops += 1;
			PathNode cheapest = getCheapest(); // Find the open node with the smallest estimated cost.
			// On hitting the iteration limit the path leads to the current cheapest node, so
			// callers can get a partial route.
			if(cheapest == endNode || loops >= maxIterations)
			{
				return getPathFrom (cheapest);
			}
			// Continue on with pathfinding:
			_openNodes.Remove (cheapest); // Remove our cheapest node from our open list
			_closedNodes.Add(cheapest); // We've looked at it.
			// Look at its neighbours to find a path.
			for (int i = 0; i < cheapest.neighbours.Length; ++i) 
			{
				PathNode neighbour = cheapest.neighbours[i];
				// Find a cost to travel to this neighbour, relative to our current node
				// For performance sake, we use .magnitude instead of Vector3.Distance, the latter override is slower than magnitude.
				float neighbourCost = cheapest.pathCost + (cheapest.position - neighbour.position).magnitude;
				// If this node is already in the open list but we found a cheaper way to reach it, remove it from the open list
				// We do this because this is a shorter path to the neighbour node
				if((_openNodes.IndexOf(neighbour) >= 0 && neighbourCost < neighbour.pathCost))
				{
					_openNodes.Remove(neighbour);
				}
				// Add the neighbour if it's in neither the open nor the closed list.
				if(_openNodes.IndexOf (neighbour) < 0 && _closedNodes.IndexOf(neighbour) < 0) 
				{
					neighbour.pathCost = neighbourCost;
					// estimatedCost is path cost plus straight-line distance to the goal, the
					// usual A* heuristic.
					neighbour.estimatedCost = neighbourCost + (neighbour.position - end).magnitude;
					neighbour.previousNode = cheapest;
					_openNodes.Add (neighbour);
				}

			}
		}
		return null; // Path not found.
	}
	/// <summary>Returns the cheapest node in our open list.</summary>
	PathNode getCheapest()
	{
		// Pretty self explanatory, since we have max limit on iterations we shouldn't worry about performance.
		float cost = float.MaxValue;
		PathNode cheapest = null;
		for (int i = 0; i < _openNodes.Count; ++i)
		{
			if(_openNodes[i].estimatedCost < cost)
			{
				cost = _openNodes[i].estimatedCost;
				cheapest = _openNodes[i];
			}
		}
		return cheapest;
	}
	/// <summary>Gets a valid path starting from the final PathNode.</summary>
	List<Vector3> getPathFrom(PathNode node)
	{
		List<Vector3> path = new List<Vector3>();
		PathNode next = node;
		// The start node has no previousNode, so it is never included; a path from start to itself
		// is empty.
		while(next.previousNode != null)
		{
			path.Add(next.position); // Grab Vector3 for world space
			next = next.previousNode; // Continue
			// Walk is capped at 101 points.
			if(path.Count > 100)
				break;
		}
		path.Reverse (); // Finally, we reverse our path to get the proper output.

		return path;
	}
	/// <summary>Returns a more optimized path.</summary>
	public List<Vector3> optimizePath(List<Vector3> path)
	{
		List<Vector3> npath = new List<Vector3>();
		int point1 = 0;
		// Works backward from the last point, trying to reach the earliest earlier point with a
		// clear line of sight; point1 restarts at 0 after each accepted jump.
		for (int point0 = path.Count - 1, iterations = 0; point0 > 0 && point1 < point0  && iterations < 1000; ++iterations, ++point1)
		{
			// Both ends are raised half a unit so the ray clears the ground.
			Ray ray = new Ray(path[point0] + Vector3.up * 0.5f, path[point1] - path[point0] + Vector3.up * 0.5f);
			Debug.DrawRay (ray.origin, ray.direction * (path [point1] - path [point0]).magnitude, Color.cyan, 1.0f);
			if (!Physics.Raycast (ray, (path [point1] - path [point0]).magnitude)) 
			{				
				npath.Add (path [point0]);
				point0 = point1;
				point1 = 0;
			}
		}
		// The first point is always added, so an input list must not be empty.
		npath.Add (path [0]);
		npath.Reverse ();
		return npath;
	}

	void Update()
	{
		// For debugging purposes
		if(DEBUG_DrawNodes)
		{
			foreach(PathNode node in _nodes)
			{
				if(node != null)
				{
					foreach(PathNode neigh in node.neighbours)
					{
						Debug.DrawLine(node.position, (node.position + (neigh.position - node.position) * 0.5f), Color.magenta, 0.05f);
					}
				}
			}
		}
	}
		
	void printNodes()
	{
		string map = string.Empty;
		for (int j = 0; j < _nodes.GetLength(1); ++j) 
		{
			for (int i = 0; i < _nodes.GetLength(0); ++i) 
			{
				if(_nodes[i,j] == null)
				{
					map += "o";
				}
				else map += "x";
			}
			map += "\n";
		}
	}
}
