/// <summary>
/// A drop target designed specifically for Stone Rise
/// </summary>
public class StoneRiseTileDropTarget : DropTargetController
{
	private StoneRiseTile _tile;	//Cache the StoneRiseTile

	protected void Awake()
	{
		// A StoneRiseTile must be on the same GameObject; Hide and Show dereference it without a
		// check.
		_tile = GetComponent<StoneRiseTile> ();
	}

	/// <summary>
	/// Override not required
	/// </summary>
	public override void SolidOn()
	{
	}

	/// <summary>
	/// Override not required
	/// </summary>
	public override void SolidOff()
	{
	}

	/// <summary>
	/// Calls StopTileHoverAnimation on this drop target
	/// </summary>
	public override void Hide ()
	{

		_tile.StopTileHoverAnimation ();
	}

	/// <summary>
	/// Calls PlayTileHoverAnimation on this drop target
	/// </summary>
	public override void Show ()
	{
		_tile.PlayTileHoverAnimation ();
	}
}
