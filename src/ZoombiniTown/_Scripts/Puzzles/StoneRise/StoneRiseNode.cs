/// <summary>
/// StoneRise node containing data about the tile it represents
/// </summary>
public class StoneRiseNode
{
	//The Grid position of this node
	protected UnityEngine.Vector2						_position;
	//The StoneRiseTile object for this node
	protected StoneRiseTile								_tile;

	//Every Node that connects to this node must set itself as a Parent
	protected System.Collections.Generic.List<StoneRiseNode> _parentTiles;

	//Is this node currently providing power?
	protected bool										_powered;

	//Each node has 3 potential node connections
	protected StoneRiseNode								_left;
	/// <summary>
	/// The Horizontal connection is stored in _down.
	/// </summary>
	protected StoneRiseNode								_down;
	protected StoneRiseNode								_right;

	/// <summary>
	/// Construct a new node at a specific grid location
	/// </summary>
	/// <param name="gridPosition"></param>
	public StoneRiseNode(UnityEngine.Vector2 gridPosition)
	{
		_position = gridPosition;
		_parentTiles = new System.Collections.Generic.List<StoneRiseNode>();
		// Needs the grid singleton and a tile at this position. The explicit cast throws if the
		// tile found is not a StoneRiseTile.
		_tile = (StoneRiseTile)StoneRiseGrid.Instance.GetTile(gridPosition);
		// Registers itself in the grid lookup, so creating a second node at the same position
		// throws.
		StoneRiseGrid.AddNode (this);
	}

	/// <summary>
	/// Returns this nodes position
	/// </summary>
	public UnityEngine.Vector2 Position
	{
		get{return _position;}
	}

	/// <summary>
	/// Returns the tile this node represents
	/// </summary>
	public StoneRiseTile Tile
	{
		get{return _tile;}
	}

	/// <summary>
	/// Is this node currently providing power?
	/// </summary>
	public bool Powered
	{
		get{return _powered;}
	}

	/// <summary>
	/// Returns the parent tiles of this node
	/// </summary>
	public System.Collections.Generic.List<StoneRiseNode> Parents
	{
		get{return _parentTiles;}
	}
	
	/// <summary>
	/// Traverse this node to determine its state based on its parent(s) if its a root node
	/// Or perform its functions, then travel to its children node(s)
	/// </summary>
	public virtual void TraverseNode()
	{
		//Check if a parent node is currently powered
		bool powered = false;
		// A node with no parents is treated as a root and is always powered.
		if(_parentTiles.Count == 0)
		{
			//Root tile always gets power
			powered = true;
		}
		else
		{
			//Loop through all known parent nodes and check if they are powered or not
			powered = ParentActive ();
		}

		//Adjust the state of this node and its tile
		if(powered)
		{
			_tile.ActivateConnections ();
			_powered = true;
		}
		else
		{
			_tile.DeactivateConnections ();
			_powered = false;
		}

		//Traverse our children never giving up
		TraverseChildren ();
	}

	/// <summary>
	/// Traverse all children nodes of this node
	/// </summary>
	protected void TraverseChildren()
	{
		// Fixed order: left, down, right. A child reads its parents' stored power at the moment it
		// is visited, so this order matters for nodes with several parents.
		if (_left != null)
		{
			_left.TraverseNode();
		}
		if (_down != null)
		{
			_down.TraverseNode();
		}
		
		if (_right != null)
		{
			_right.TraverseNode();
		}
	}

	/// <summary>
	/// Adds a node as a parent
	/// </summary>
	/// <param name="node"></param>
	public void AddParent(StoneRiseNode node)
	{
		_parentTiles.Add (node);
	}
	
	/// <summary>
	/// Determine if the ARGUABLY all-powerful parent is powered or not?
	/// </summary>
	/// <returns></returns>
	public bool ParentActive()
	{
		//Iterate through all our parent nodes to see if they are powered
		foreach (StoneRiseNode node in _parentTiles) {
			// Reads each parent's last stored state, which may not yet be updated in this pass if
			// that parent has not been visited.
			if(node.Powered)
			{
				return true;
			}
		}

		//If we didn't return yet, there are no powered nodes
		return false;
	}

	/// <summary>
	/// Linkthis node to another node with a Connection Type
	/// </summary>
	/// <param name="connection"></param>
	/// <param name="node"></param>
	public virtual void AddConnection(StoneRiseConnection connection, StoneRiseNode node)
	{
		// Each direction holds a single child. The child records this node as a parent so
		// ParentActive can find it. The flap is shown so that ActivateConnections and
		// DeactivateConnections will update its sprite.
		switch(connection)
		{
		case StoneRiseConnection.DiagonalLeft:
			_left = node;
			//Set as parent node
			_left.AddParent(this);
			//Turn on the connection 'flap' on this tile
			_tile._diagonalLeft.gameObject.SetActive(true);
			break;
		case StoneRiseConnection.Horizontal:
			_down = node;
			//Set as parent node
			_down.AddParent(this);
			//Turn on the connection 'flap' on this tile
			_tile._horizontal.gameObject.SetActive(true);
			break;
		case StoneRiseConnection.DiagonalRight:
			_right = node;
			//Set as parent node
			_right.AddParent(this);
			//Turn on the connection 'flap' on this tile
			_tile._diagonalRight.gameObject.SetActive(true);
			break;
		}
	}
	
	/// <summary>
	/// Sets this this node to have power in any puzzle
	/// </summary>
	public void SetAlwaysActive()
	{
		_tile.PlayAlwaysOnAnimation ();
		_tile.ActivateConnections ();
		// A later TraverseNode recomputes _powered from the parents, so this lasts only until the
		// next traversal.
		_powered = true;
	}

	/// <summary>
	/// Sets this node as providing no power in any puzzle
	/// </summary>
	public void SetAlwaysEmpty()
	{
		// Only the animation changes; _powered and the connection sprites are left as they are.
		_tile.PlayAlwaysOnAnimation ();
	}
}
