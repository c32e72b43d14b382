/*
 * Turns a fire request into a shoot animation and, when the animation raises "MudballFired",
 * launches a mudball from the spawn point to the target tile. FireMudball stores the target,
 * colors and shape in fields that the event handler reads later, so a second call before the event
 * overwrites the pending shot.
 */
using pumpkin.events;
using UnityEngine;

public class MudBallMachineDiskController : SortedEntityAnimationController
{
	private const string IDLE = "idle";
	private const string SHOOT_LEFT = "shoot_left";
	private const string SHOOT_CENTER = "shoot_center";
	private const string SHOOT_RIGHT = "shoot_right";

	private const int PIVOT_LEFT = 0;
	private const int PIVOT_RIGHT = 4;
	
	public MudballClipController _mudballClipController;
	public GameObject _fireSpawnPosition;

	private MudballWallTile _tile;
	private MudballWallColors _color;
	private MudballWallShapes _shape;
	private MudballWallColors _fillColor;
    
	protected override void Start()
	{
		base.Start();
		Clip.stop();
		Clip.addEventListener("MudballFired", MudballFired);
	}

	private void PlayShootAnimation(int hatchNumber)
	{
		// Hatch 0 or below picks the left clip and 4 or above the right; hatch 2, for example,
		// falls through to the center clip.
		if (hatchNumber <= PIVOT_LEFT)
		{
			GoToAndPlay(SHOOT_LEFT, "shoot_left_end", false, MudballWallController.FormMudball);
		}
		else if (hatchNumber >= PIVOT_RIGHT)
		{
			GoToAndPlay(SHOOT_RIGHT, "shoot_right_end", false, MudballWallController.FormMudball);
		}
		else
		{
			GoToAndPlay(SHOOT_CENTER, "shoot_center_end", false, MudballWallController.FormMudball);
		}
	}

	private void MudballFired(CEvent evt)
	{
      Vector2 fromPosition = new Vector2(_fireSpawnPosition.transform.position.x, _fireSpawnPosition.transform.position.y);
      // Only x and y are kept; the z of both transforms is dropped.
      Vector2 toPosition = new Vector2(_tile.transform.position.x, _tile.transform.position.y);
      MudballController.CreateMudball(fromPosition, toPosition, _color, _shape, _fillColor);
	}

	public void FireMudball(MudballWallTile tile, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor, System.Action callback)
	{
		_tile = tile;
		_color = color;
		_shape = shape;
		_fillColor = fillColor;
		PlayShootAnimation(tile._hatch);
	}
}
