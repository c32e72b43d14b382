/// <summary>
/// StoneRise Node that represents a Trait that must be puzzled
/// </summary>
public class StoneRiseTraitNode : StoneRiseNode
{
	/// <summary>
	/// The Trait this node is working on
	/// </summary>
	protected StoneRiseSymbols							_symbol;

	/// <summary>
	/// Creates a new Puzzle Node with these parameters
	/// </summary>
	/// <param name="symbol"></param>
	/// <param name="gridPosition"></param>
	public StoneRiseTraitNode(StoneRiseSymbols symbol, UnityEngine.Vector2 gridPosition)  : base(gridPosition)
	{
		// The tile's Start clears glyphs, so this glyph persists only if that Start has already
		// run.
		_symbol = symbol;
		//Set the symbol on this node's tile
		_tile.SetGlyph (symbol, false);
	}

	/// <summary>
	/// Check connections and power.  If power & connected, start Similarity puzzle
	/// </summary>
	public override void TraverseNode()
	{
		//Check if powered by an upstream node
		bool powered = ParentActive ();

		//If not powered, we are done - pass the good word
		if (!powered) {
			// With no parents, ParentActive is false, so a trait node never powers itself the way
			// a root does. Children are still traversed so they lose power too.
			Deactivate();

			TraverseChildren ();
			return;
		}

		//We do have power.  Check Connections to see if a Similarity puzzle should be played
		int parentValue = -1;
		// Indexing is safe because ParentActive returned true, which needs at least one parent.
		// Only the first parent is compared.
		StoneRiseConnectionNode c = _parentTiles[0] as StoneRiseConnectionNode;
		if (c != null) {
			// -1 is treated as no value: the checks below never match it, so the node deactivates.
			parentValue = c.GetZoombiniTraitValue(_symbol);
		}

		//Check Connections
		if (_left != null) {
			// Children are checked left, then down, then right. The first child whose trait value
			// equals the parent's powers the node.
			StoneRiseConnectionNode lConnection = _left as StoneRiseConnectionNode;
			if(lConnection != null)
			{
				int leftValue = lConnection.GetZoombiniTraitValue(_symbol);
				if(parentValue != -1 && parentValue == leftValue)
				{
					Activate();
					TraverseChildren ();
					return;
				}
			}
			//No connection
		}

		if (_down != null) {
			StoneRiseConnectionNode downConnection = _down as StoneRiseConnectionNode;
			if(downConnection != null)
			{
				int downValue = downConnection.GetZoombiniTraitValue(_symbol);
				if(parentValue != -1 && parentValue == downValue)
				{
					Activate();
					TraverseChildren ();
					return;
				}
			}
			//No connection
		}
		
		if (_right != null) {
			StoneRiseConnectionNode rightConnection = _right as StoneRiseConnectionNode;
			if(rightConnection != null)
			{
				int rightValue = rightConnection.GetZoombiniTraitValue(_symbol);
				if(parentValue != -1 && parentValue == rightValue)
				{
					Activate();
					TraverseChildren ();
					return;
				}
			}
			//No connection
		}
		// No child matched the parent's value.
		Deactivate ();
		TraverseChildren ();
	}

	/// <summary>
	/// Perform activation effects
	/// </summary>
	private void Activate()
	{
		_tile.ActivateTile ();
		_tile.ActivateConnections ();
		// The sound plays only on a state change, because TraverseNode can run repeatedly.
		if(!_powered)
		{
			StoneRiseController.PlayPowerOnSound ();
		}
		_powered = true;
	}

	/// <summary>
	/// Perform deactivation effects
	/// </summary>
	private void Deactivate()
	{
		_tile.DeactivateTile ();
		_tile.DeactivateConnections ();
		// The sound plays only when the node was powered before.
		if(_powered)
		{
			StoneRiseController.PlayPoweredOffSound ();
		}
		_powered = false;
	}

}
