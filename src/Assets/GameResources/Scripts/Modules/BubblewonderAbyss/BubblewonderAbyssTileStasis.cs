/*
 * A tile holding a colored stasis effect. A bubble that triggers it is stopped, with the next tile
 * in its direction set as its destination, and stays stopped until Release sets it moving again.
 * The idle animation starts on the first Update after SetColor has accepted a color.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;


public class BubblewonderAbyssTileStasis : BubblewonderAbyssTile
{
    private const string STASIS_SOUND = "swf/BubblewonderAbyss/audio/MAZglitter";

    private bool _initialized;
    private GameObject _stasisObject;
    private SortedEntityAnimationController _animationController;
    
    private BubblewonderAbyssColors _stasisColor;
    private ZoombiniBubble _trappedZoombiniBubble;

    /// <summary>
    /// Looked up by casting the stasis color to int, so the color's numeric value selects the
    /// label.
    /// </summary>
    private string[] _clipLabels = {
        //  Green   Yellow   Red     Purple
            "green_idle",
            "yellow_idle",
            "red_idle",
            "purple_idle"
    };

    protected void Awake()
    {
        _stasisObject = BubblewonderAbyssGrid.SpawnDropStasisObject();
        Vector3 position = _stasisObject.transform.position;
        _stasisObject.transform.parent = this.transform;
        // Reuses the spawned object's world position values as its local offset under this tile.
        _stasisObject.transform.localPosition = new Vector3(position.x, position.y, position.z);
        _animationController = _stasisObject.GetComponent<SortedEntityAnimationController>();
	}
	
	// Called every frame
	protected void Update ()
    {
        // Checked every frame until a color is set; while the color is None, nothing plays.
        if (!_initialized && _stasisColor != BubblewonderAbyssColors.None)
        {
            _initialized = true;
            string clipLabel = _clipLabels[(int)_stasisColor];
            _animationController.GoToAndPlay(clipLabel, clipLabel + "_end", true);
        }
	}

	// Zombini Bubble comes into contact with this tile
	public override void Triggered (ZoombiniBubble zb)
	{
		// Trap Zoombini
		_trappedZoombiniBubble = zb;
		// The destination is set but moving is false, so the bubble holds here until Release.
		zb.moving = false;
		
		// Move Zombini to adjacent tile
		BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, zb.direction);
		zb.destination = nextTile.Coordinates;

		SecondaryAudioController.PlayResource(STASIS_SOUND, null);

	}

	public void Release()
	{
		// Only the latest trapped bubble is held, and it is cleared afterwards, so a second
		// Release does nothing.
		if (_trappedZoombiniBubble != null)
		{
			_trappedZoombiniBubble.moving = true;
		}
		_trappedZoombiniBubble = null;
	}
	
    public void SetColor(BubblewonderAbyssColors color)
    {
        if (color == BubblewonderAbyssColors.None || color == BubblewonderAbyssColors.Inactive)
        {
            Debug.LogError("Invalid color selection, not setting any color animation");
            return;
        }
        _stasisColor = color;
    }
}
