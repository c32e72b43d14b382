/// <summary>
/// Controller for the StoneRise Grid
/// </summary>
public class StoneRiseGrid : PuzzleGrid
{
	//Sprite Members
	public UnityEngine.Sprite							_nose;											//Sprite for the Nose symbol
	public UnityEngine.Sprite							_noseActive;									//Active Sprite for the Nose symbol
	public UnityEngine.Sprite							_hair;											//Sprite for the Hair symbol
	public UnityEngine.Sprite							_hairActive;									//Active Sprite for the Hair symbol
	public UnityEngine.Sprite							_eyes;											//Sprite for the Eyes symbol
	public UnityEngine.Sprite							_eyesActive;									//Active Sprite for the Eyes symbol
	public UnityEngine.Sprite							_feet;											//Sprite for the Feet symbol
	public UnityEngine.Sprite							_feetActive;									//Active Sprite for the Feet symbol
	public UnityEngine.Sprite							_connectionDiagonalLeft;						//Sprite for the Left Diagonal connection
	public UnityEngine.Sprite							_connectionDiagonalLeftActive;					//Active Sprite for the Left Diagonal connection
	public UnityEngine.Sprite							_connectionDiagonalRight;						//Sprite for the Right Diagonal connection
	public UnityEngine.Sprite							_connectionDiagonalRightActive;					//Active Sprite for the Right Diagonal connection
	public UnityEngine.Sprite							_connectionHorizontal;							//Sprite for the Horizontal connection
	public UnityEngine.Sprite							_connectionHorizontalActive;					//Active Sprite for the Horizontal connection

	private System.Collections.Generic.Dictionary<UnityEngine.Vector2, StoneRiseNode> _nodeLookup;	//Lookup Dictionary to find a Node for a grid coordinate
	private System.Collections.Generic.List<StoneRiseNode> _roots;									//List of the root nodes

	/// <summary>
	/// Imitates a Singleton pattern
	/// </summary>
	private static StoneRiseGrid _singleton;
	/// <summary>
	/// Returns the singleton object
	/// </summary>
	public static StoneRiseGrid Instance
	{
		get
		{
			// Null before Awake and after OnDestroy; every static helper below dereferences it
			// without a check, so they may only run while a grid is alive.
			return _singleton;
		}
	}

	/// <summary>
	/// Initializes the singleton object and dictionaries
	///</summary>
	protected override void Awake ()
	{
		base.Awake ();
		_singleton = this;
		// StoneRiseNode's constructor uses Instance and AddNode, so nodes can only be built after
		// this Awake has created the lookup.
		_nodeLookup = new System.Collections.Generic.Dictionary<UnityEngine.Vector2, StoneRiseNode>();
		_roots = new System.Collections.Generic.List<StoneRiseNode>();
	}

	/// <summary>
	/// Clears the singleton object if this SRG is destroyed
	/// </summary>
	protected void OnDestroy()
	{
		_singleton = null;
	}

	/// <summary>
	/// Returns the Symbol Sprite for a given symbol
	/// </summary>
	/// <param name="symbols"></param>
	/// <param name="active"></param>
	/// <returns></returns>
	public static UnityEngine.Sprite GetTileBodyPartSprite(StoneRiseSymbols symbols, bool active)
	{
		switch(symbols)
		{
		case StoneRiseSymbols.Eyes:
			return active ? _singleton._eyesActive : _singleton._eyes;
		case StoneRiseSymbols.Feet:
			return active ? _singleton._feetActive : _singleton._feet;
		case StoneRiseSymbols.Hair:
			return active ? _singleton._hairActive : _singleton._hair;
		case StoneRiseSymbols.Nose:
			return active ? _singleton._noseActive : _singleton._nose;
		default:
		{
			// Any other value, including Invalid, falls back to the Eyes sprites.
			return active ? _singleton._eyesActive : _singleton._eyes;
		}
		}
	}
	
	/// <summary>
	/// Returns the Connection Sprite for a given connection
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="active"></param>
	/// <returns></returns>
	public static UnityEngine.Sprite GetTileConnectionSprite(StoneRiseConnection connection, bool active)
	{
		switch(connection)
		{
		case StoneRiseConnection.DiagonalLeft:
			return active ? _singleton._connectionDiagonalLeftActive : _singleton._connectionDiagonalLeft;
		case StoneRiseConnection.DiagonalRight:
			return active ? _singleton._connectionDiagonalRightActive : _singleton._connectionDiagonalRight;
		case StoneRiseConnection.Horizontal:
			return active ? _singleton._connectionHorizontalActive : _singleton._connectionHorizontal;
		default:
			// Any other value falls back to the Left Diagonal sprites.
			return active ? _singleton._connectionDiagonalLeftActive : _singleton._connectionDiagonalLeft;
		}
	}

	/// <summary>
	/// Adds a new node to the Singleton Grid
	/// </summary>
	/// <param name="node"></param>
	public static void AddNode(StoneRiseNode node)
	{
		// Dictionary.Add throws if a node already holds this position, so each grid coordinate can
		// be registered only once.
		_singleton._nodeLookup.Add (node.Position, node);
	}

	/// <summary>
	/// Adds a new root node to the Singleton Grid
	/// </summary>
	/// <param name="node"></param>
	public static void AddRootNode(StoneRiseNode node)
	{
		_singleton._roots.Add (node);
	}

	/// <summary>
	/// Returns the node located at the given coordinates
	/// </summary>
	/// <param name="coordinates"></param>
	/// <returns></returns>
	public static StoneRiseNode GetNodeAt(UnityEngine.Vector2 coordinates)
	{
		// Returns null instead of throwing when no node exists at the coordinate, for example past
		// the grid edge.
		if (_singleton._nodeLookup.ContainsKey (coordinates)) {
			return _singleton._nodeLookup [coordinates];
		}
		return null;
	}

	/// <summary>
	/// Traverse all nodes to determine Tile state & Zoombini placement
	/// </summary>
	public static void TraverseNodes()
	{
		// Only roots are started here; every other node is reached through its parents' left, down
		// and right links. A node reachable by several paths is visited once per path, and its
		// last visit decides its state.
		foreach (StoneRiseNode node in _singleton._roots) {
			node.TraverseNode();
		}
	}

	/// <summary>
	/// Returns all Zoombinis in the grid that are currently powered
	/// </summary>
	/// <returns></returns>
	public static System.Collections.Generic.List<ZoombiniController> GetPoweredZoombinis()
	{
		System.Collections.Generic.List<ZoombiniController> zoombinis = new System.Collections.Generic.List<ZoombiniController> ();
		// Only connection nodes can hold a Zoombini. Dictionary enumeration order is unspecified,
		// so the list has no set order.
		foreach (StoneRiseNode node in _singleton._nodeLookup.Values) {
			StoneRiseConnectionNode connectionNode = node as StoneRiseConnectionNode;
			if (connectionNode != null) {
				if(connectionNode.Powered && connectionNode.HasZoombini)
				{
					zoombinis.Add(connectionNode.Zoombini);
				}
			}
		}
		return zoombinis;
	}

	/// <summary>
	/// Raises all powered tiles, and all Zombinis above the ground
	/// </summary>
	public static void RaisePoweredNodes()
	{
		foreach (StoneRiseNode node in _singleton._nodeLookup.Values) {
			//First check if its a Zoombini connection node with a Zoombini
			StoneRiseConnectionNode connectionNode = node as StoneRiseConnectionNode;
			// Every Zoombini is parented to its tile, powered or not, so a rising column carries
			// its Zoombini with it.
			if(connectionNode != null && connectionNode.HasZoombini)
			{
				//Make the Zoombini a child of the tile it is on
				connectionNode.Zoombini.transform.parent = connectionNode.Tile.transform;
				//Adjust its z value
				connectionNode.Zoombini.transform.localPosition = new UnityEngine.Vector3(connectionNode.Zoombini.transform.localPosition.x, connectionNode.Zoombini.transform.localPosition.y, -4f);
			}
			//If its powered move it up
			if(node.Powered)
			{
				node.Tile.RaiseColumn();
			}
		}
	}
	
	/// <summary>
	/// Calculates the path via tiles to leave the Zoombinis on
	/// </summary>
	/// <param name="node"></param>
	/// <returns></returns>
	public static System.Collections.Generic.List<UnityEngine.Vector3> CalculateExit(StoneRiseNode node)
	{
		System.Collections.Generic.List<UnityEngine.Vector3> path = new System.Collections.Generic.List<UnityEngine.Vector3> ();
		bool exit = false;
		StoneRiseNode current = node;

		//Loop until we can't go any further
		while (!exit) {
			// Stops at a node with no parents. The root's tile is the last point in the path; the
			// starting node's own tile is never added.
			if(current.Parents == null || current.Parents.Count == 0)
			{
				exit = true;
				break;
			}
			else
			{
				//Determine which parent node is the closest to the end 
				//(as they may have branching connections)
				StoneRiseNode closestParent = null;
				// -1 means no candidate yet. Only powered parents are considered, and the strict <
				// keeps the earliest parent in list order on ties.
				int distance = -1;
				foreach(StoneRiseNode n in current.Parents)
				{
					if(n.Powered)
					{
						int parentDistance = CalculateDistanceToRoot(n);
						if(distance == -1 || parentDistance < distance)
						{
							closestParent = n;
							distance = parentDistance;
							continue;
						}
					}
				}

				// Points are added walking toward the root, so the path runs from the first parent
				// back to the root.
				path.Add(closestParent.Tile.transform.position);
				current = closestParent;
			}
		}

		return path;
	}

	/// <summary>
	/// Recursively determine how far our node is from the starting nodes
	//// returns 0 if we are the starting node
	/// </summary>
	/// <param name="node"></param>
	/// <returns></returns>
	private static int CalculateDistanceToRoot(StoneRiseNode node)
	{
		// Recursion follows every parent branch, so the parent links must not form a cycle.
		if (node.Parents == null || node.Parents.Count == 0) {
			return 0;
		}
		else
		{
			//Calc our parent nodes distance from home
			int d = -1;
			// Takes the shortest branch plus one. Example: a node whose two parents are a root (0)
			// and a node at depth 2 returns 1.
			foreach(StoneRiseNode n in node.Parents)
			{
				int t = CalculateDistanceToRoot(n);
				if(d == -1 || t < d)
				{
					d = t;
				}
			}
			//Ad 1 because we have to get to our parent node too
			return d + 1;
		}
	}
}
