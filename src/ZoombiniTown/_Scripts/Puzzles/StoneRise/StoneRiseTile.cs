/// <summary>
/// Controller for a Stone Rise tile
/// </summary>
public class StoneRiseTile : PuzzleTile
{
	/// <summary>
	/// Trigger name used on the column Animator; it must match a trigger defined in that
	/// controller.
	/// </summary>
	private const string RISE_ANIMATION_NAME = "rise";

	public  UnityEngine.Animator 						_columnAnimator;	//Animator for the Column that rises when a tile is activated
	public UnityEngine.Animator							_highlight;			//Animator for the glow highlight
	public UnityEngine.SpriteRenderer					_glyph;				//Spriterenderer that holds a trait symbol if this tile is of type puzzle
	public UnityEngine.SpriteRenderer					_diagonalLeft;		//Spriterenderer for the left diagonal connection animator
	public UnityEngine.SpriteRenderer					_horizontal;		//Spriterenderer for the horizontal connection spriterenderer
	public UnityEngine.SpriteRenderer					_diagonalRight;		//Spriterenderer for the right diagonal connection spriterenderer

	protected StoneRiseColumnTypes						_type;				//Tile ground type
	protected UnityEngine.Sprite						_tileSprite;		//Ground type tile sprite
	protected UnityEngine.Sprite						_columnSprite;		//Column version of the ground type tile sprite

	protected UnityEngine.SpriteRenderer				_renderer;

	protected StoneRiseSymbols							_glyphSymbol = StoneRiseSymbols.Invalid;

	/// <summary>
	/// Performs 'Start' level functions about selecting the ground type
	/// </summary>
	protected void Start ()
	{
		//Randomize Column Type
		int rand = UnityEngine.Random.Range (0, 3);
		// Random.Range with int arguments excludes the maximum, so rand is 0, 1 or 2. The cast
		// relies on StoneRiseColumnTypes having those values.
		_type = (StoneRiseColumnTypes)(rand);

		//Get Sprite Type for the selected column
		_tileSprite = StoneRiseController.GetTileSprite (_type);
		_columnSprite = StoneRiseController.GetColumnSprite (_type);
		_renderer = GetComponent <UnityEngine.SpriteRenderer> ();
		// _renderer is set only here, so SwitchToColumnSprite and RaiseColumn need Start to have
		// run.
		_renderer.sprite = _tileSprite;

		// Replaces any inspector-assigned animator with the Animator on this GameObject.
		_columnAnimator = GetComponent<UnityEngine.Animator> ();

		// Any glyph set before Start is cleared here.
		RemoveGlyph ();
	}
	
	/// <summary>
	/// Swaps to the rising column's sprite
	/// </summary>
	public void SwitchToColumnSprite()
	{
		_renderer.sprite = _columnSprite;
	}

	/// <summary>
	/// Sets the glyph symbol sprite
	/// </summary>
	/// <param name="glyph"></param>
	public void SetGlyph(StoneRiseSymbols glyph, bool active)
	{
		_glyphSymbol = glyph;
		// RemoveGlyph disables this renderer, so it must be turned back on.
		_glyph.GetComponent<UnityEngine.Renderer> ().enabled = true;
		_glyph.sprite = StoneRiseGrid.GetTileBodyPartSprite (glyph, active);
	}

	/// <summary>
	/// Activates this tile without a Zoombini
	/// </summary>
	public void ActivateContainerTile()
	{
		ActivateTile (true);
	}

	/// <summary>
	/// Activates this tile, adjusting its sprite, and playing its glow animation
	/// If its a container tile (with a Zoombini on it), adjust the animation slightly so the glow doesn't overlap the Zoombini
	/// </summary>
	/// <param name="container"></param>
	public void ActivateTile(bool container = false)
	{
		// Tiles without a glyph (Invalid) skip the sprite swap, but the glow still plays.
		if(_glyphSymbol != StoneRiseSymbols.Invalid)
		{
			_glyph.sprite = StoneRiseGrid.GetTileBodyPartSprite(_glyphSymbol, true);
		}
		PlayTileGlowAnimation ();
		// For a container, activating only cancels the empty animation.
		if (container) {
			StopEmptyAnimation ();
		}
	}

	/// <summary>
	/// Deactivates the tiles that has no zoombini
	/// </summary>
	/// <param name="zc"></param>
	public void DeactivateContainerTile(ZoombiniController zc)
	{
		DeactivateTile (true,zc);
	}

	/// <summary>
	/// Deactivate the tile, adjusring its sprite, and stopping the glow animation
	/// Sets up for the empty animation if this tile doesn't have a Zoombini on it
	/// </summary>
	/// <param name="container"></param>
	/// <param name="zc"></param>
	public void DeactivateTile(bool container = false, ZoombiniController zc = null)
	{
		if(_glyphSymbol != StoneRiseSymbols.Invalid)
		{
			_glyph.sprite = StoneRiseGrid.GetTileBodyPartSprite(_glyphSymbol, false);
		}
		StopTileGlowAnimation ();
		if (container) {
			// A container that still holds a Zoombini stops the empty animation; one without a
			// Zoombini plays it.
			if (zc != null) {
				StopEmptyAnimation ();
			} else {
				PlayEmptyAnimation ();
			}
		}
	}

	/// <summary>
	/// Removes the glyph as the tile will no longer represent a puzzle being solved
	/// </summary>
	public void RemoveGlyph()
	{
		// Invalid is the "no glyph" marker that ActivateTile and DeactivateTile check.
		_glyphSymbol = StoneRiseSymbols.Invalid;
		_glyph.sprite = null;
		_glyph.GetComponent<UnityEngine.Renderer> ().enabled = false;
	}

	/// <summary>
	/// Sets the active sprite for existing connections
	/// </summary>
	public void ActivateConnections()
	{
		// Only flaps enabled by StoneRiseNode.AddConnection are updated; hidden ones keep their
		// sprite.
		if(_diagonalLeft.gameObject.activeSelf)
		{
			_diagonalLeft.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.DiagonalLeft, true);
		}
		if(_horizontal.gameObject.activeSelf)
		{
			_horizontal.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.Horizontal, true);
		}
		if(_diagonalRight.gameObject.activeSelf)
		{
			_diagonalRight.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.DiagonalRight, true);
		}
	}

	/// <summary>
	/// Sets the inactive sprite for existing connections
	/// </summary>
	public void DeactivateConnections()
	{
		if(_diagonalLeft.gameObject.activeSelf)
		{
			_diagonalLeft.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.DiagonalLeft, false);
		}
		if(_horizontal.gameObject.activeSelf)
		{
			_horizontal.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.Horizontal, false);
		}
		if(_diagonalRight.gameObject.activeSelf)
		{
			_diagonalRight.sprite = StoneRiseGrid.GetTileConnectionSprite(StoneRiseConnection.DiagonalRight, false);
		}
	}

	/// <summary>
	/// Play the tile hover animation
	/// </summary>
	public void PlayTileHoverAnimation ()
	{
		// These parameter names must match the parameters on the highlight Animator controller.
		_highlight.SetBool ("hover", true);
	}

	/// <summary>
	/// Stop the tile hover animation
	/// </summary>
	public void StopTileHoverAnimation ()
	{
		_highlight.SetBool ("hover", false);
	}

	/// <summary>
	/// Play the tile glow animation
	/// </summary>
	public void PlayTileGlowAnimation ()
	{
		_highlight.SetBool ("glow", true);
	}

	/// <summary>
	/// Stop the tile glow animation
	/// </summary>
	public void StopTileGlowAnimation ()
	{
		_highlight.SetBool ("glow", false);
	}

	/// <summary>
	/// Play the empty tile animation
	/// </summary>
	public void PlayEmptyAnimation()
	{
		_highlight.SetBool ("empty", true);
	}

	/// <summary>
	/// Stop the empty tile animation
	/// </summary>
	public void StopEmptyAnimation ()
	{
		_highlight.SetBool ("empty", false);
	}

	/// <summary>
	/// Resets the highlight animation to idle
	/// </summary>
	public void PlayTileIdleAnimation ()
	{
		// All bools are cleared before the idle trigger fires, so no bool-driven transition pulls
		// the highlight back out of idle.
		_highlight.SetBool ("hover", false);
		_highlight.SetBool ("selected", false);
		_highlight.SetBool ("glow", false);
		_highlight.SetBool ("empty", false);
		_highlight.SetTrigger ("idle");
	}

	/// <summary>
	/// Play the tile rejection animation
	/// </summary>
	public void PlayTileRejectAnimation ()
	{
		_highlight.SetTrigger ("reject");
	}
	
	/// <summary>
	/// Trigger tile to stay in the Selected animation state
	/// </summary>
	public void PlayAlwaysOnAnimation ()
	{
		// "selected" is cleared only by PlayTileIdleAnimation.
		_highlight.SetBool ("selected", true);
	}

	/// <summary>
	/// Raises the tile with its Column Sprite
	/// </summary>
	public void RaiseColumn()
	{
		// The sprite is swapped before the trigger fires, so the rise animates the column sprite.
		SwitchToColumnSprite ();
		_columnAnimator.SetTrigger (RISE_ANIMATION_NAME);
	}
}
