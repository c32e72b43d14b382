/*
 * Builds and serves a 13 by 13 puzzle board from level data. Awake stores the single instance in a
 * static field and fills a table of arrow sprites for each color. LoadGrid then walks the tile
 * records, attaches a tile behaviour to each cell, wires switches to their targets and remembers
 * which tiles carry each named role. Other code reaches the board through static methods that read
 * the stored instance, so Awake must run before any of them. LoadGrid must run before the role
 * setters, which pass a trait filter to the tiles marked for that role.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubblewonderAbyssGrid : PuzzleGrid
{
	/// <summary>
	/// Board size in cells; GetNextTileFromCoordInDirection stops searching once a step leaves the
	/// 0 to 12 range on either axis.
	/// </summary>
	private const int WIDTH = 13;
	private const int HEIGHT = 13;
	private const string POWER_UP_LABEL = "power_up";
	public Sprite _up;
	public Sprite _down;
	public Sprite _left;
	public Sprite _right;
	public Sprite _upInactive;
	public Sprite _downInactive;
	public Sprite _leftInactive;
	public Sprite _rightInactive;
	public Sprite _upRed;
	public Sprite _downRed;
	public Sprite _leftRed;
	public Sprite _rightRed;
	public Sprite _upPurple;
	public Sprite _downPurple;
	public Sprite _leftPurple;
	public Sprite _rightPurple;
	public Sprite _upYellow;
	public Sprite _downYellow;
	public Sprite _leftYellow;
	public Sprite _rightYellow;
	public Sprite _upGreen;
	public Sprite _downGreen;
	public Sprite _leftGreen;
	public Sprite _rightGreen;
	public Sprite _void;
	public Sprite _greenStars;
	public Sprite _yellowStars;
	public Sprite _purpleStars;
	public Sprite _redStars;
	public Sprite _launchUp;
	public Sprite _launchRight;
	public Sprite _launchLeft;
	public Sprite _launchDown;
	public Sprite[] _zoombiniEyes;
	public Sprite[] _zoombiniHair;
	public Sprite[] _zoombiniNose;
	public Sprite[] _zoombiniFeet;
	public GameObject _glowPrefab;
	public GameObject _vortexPrefab;
	public GameObject _stasisPrefab;
	public GameObject _switchPrefab;
	public GameObject _platformButtonPrefabUp;
	public GameObject _platformButtonPrefabRight;
	public GameObject _rightBubbleHoopPrefab;
	public GameObject _upBubbleHoopPrefab;
	/// <summary>
	/// Each color group holds four sprites, one per direction, built in Awake from the matching
	/// inspector sprites.
	/// </summary>
	private BubblewonderAbyssArrowColorGroup _baseArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _redArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _greenArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _purpleArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _yellowArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _inactiveArrowColorGroup;
	private SortedEntityAnimationController _animationController;
	/// <summary>
	/// Colors not yet given to a switch; each switch that does not copy another draws one at random
	/// and removes it, so those switches all differ in color.
	/// </summary>
	private List<BubblewonderAbyssColors> _availableSwitchColors;
	/// <summary>
	/// Role tiles recorded by LoadGrid: keys and switcher collect every flagged tile, while each
	/// other role keeps only the last tile flagged for it in list order.
	/// </summary>
	private List<BubblewonderAbyssTile> _keys;
	private BubblewonderAbyssTile _alt1;
	private BubblewonderAbyssTile _alt2;
	private List<BubblewonderAbyssTile> _switcher;
	private BubblewonderAbyssTile _vulnerable;
	private BubblewonderAbyssTile _helpful;
	private BubblewonderAbyssTile _hero;
	private BubblewonderAbyssTile _trigger;
	private BubblewonderAbyssTile _releaser;
	private BubblewonderAbyssTile _pivot;
	private BubblewonderAbyssTile _nl;
	private BubblewonderAbyssTile _na1;
	private BubblewonderAbyssTile _na2;
	private BubblewonderAbyssTile _distractor1;
	private BubblewonderAbyssTile _distractor2;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static method below reads it.
	/// </summary>
	private static BubblewonderAbyssGrid _singleton;
	/// <summary>
	/// Static so GetArrowSprite can look sprites up without an instance; maps each of six colors to
	/// its sprite group.
	/// </summary>
	private static Dictionary<BubblewonderAbyssColors, BubblewonderAbyssArrowColorGroup> _arrowColorGroups;

	protected override void Awake()
	{
		base.Awake();
		_singleton = this;
		// Plays the power-up animation for PlayPowerupAnimation.
		_animationController = GetComponent<SortedEntityAnimationController>();
		_baseArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_up, _down, _left, _right);
		_redArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upRed, _downRed, _leftRed, _rightRed);
		_greenArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upGreen, _downGreen, _leftGreen, _rightGreen);
		_purpleArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upPurple, _downPurple, _leftPurple, _rightPurple);
		_yellowArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upYellow, _downYellow, _leftYellow, _rightYellow);
		_inactiveArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upInactive, _downInactive, _leftInactive, _rightInactive);
		_arrowColorGroups = new Dictionary<BubblewonderAbyssColors, BubblewonderAbyssArrowColorGroup>();
		_arrowColorGroups.Add(BubblewonderAbyssColors.None, _baseArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Red, _redArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Purple, _purpleArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Yellow, _yellowArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Green, _greenArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Inactive, _inactiveArrowColorGroup);
		_keys = new List<BubblewonderAbyssTile>();
		_switcher = new List<BubblewonderAbyssTile>();
		// Starts with all four switch colors each time Awake runs, before any LoadGrid call draws
		// from it.
		_availableSwitchColors = new List<BubblewonderAbyssColors>();
		_availableSwitchColors.Add(BubblewonderAbyssColors.Green);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Yellow);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Red);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Purple);
	}

	protected void OnDestroy()
	{
		_singleton = null;
		_arrowColorGroups = null;
	}

	/// <summary>
	/// Colors a switch target and registers it with the switch. Only directional and stasis tiles
	/// qualify; a cell holding neither is left untouched and is not added.
	/// </summary>
	private void SetupSwitchTarget(BubblewonderAbyssTileSwitch switchTile, PuzzleTile tile, BubblewonderAbyssColors color)
	{
		BubblewonderAbyssTileDirectional directionalTile = tile.GetComponent<BubblewonderAbyssTileDirectional>();
		if (directionalTile != null)
		{
			directionalTile.SetColor(color);
			switchTile.AddTargetTile(directionalTile);
		}
		else
		{
			BubblewonderAbyssTileStasis stasisTile = tile.GetComponent<BubblewonderAbyssTileStasis>();
			if (stasisTile != null)
			{
				stasisTile.SetColor(color);
				switchTile.AddTargetTile(stasisTile);
			}
		}
	}

	/// <summary>
	/// Converts a direction to a one-cell step. Y grows downward, so Up is (0, -1); a value outside
	/// the four cases gives (0, 0).
	/// </summary>
	private static Vector2 GetDirection(BubblewonderAbyssDirection direction)
	{
		Vector2 directionVector = Vector2.zero;
		switch (direction)
		{
		case BubblewonderAbyssDirection.Left:
			directionVector = new Vector2(-1, 0);
			break;
		case BubblewonderAbyssDirection.Right:
			directionVector = new Vector2(1, 0);
			break;
		case BubblewonderAbyssDirection.Up:
			directionVector = new Vector2(0, -1);
			break;
		case BubblewonderAbyssDirection.Down:
			directionVector = new Vector2(0, 1);
			break;
		}
		return directionVector;
	}

	/// <summary>
	/// Processes records in list order, finding each cell by its _x, _y fields through GetTile.
	/// Tile components are added during this loop, so a switch that copies another relies on that
	/// switch's record coming earlier in the list.
	/// </summary>
	public void LoadGrid(BubblewonderAbyssGridData data)
	{
		for (int tile = 0; tile < data._tiles.Count; tile++)
		{
			BubblewonderAbyssTileData tileData = data._tiles[tile];
			PuzzleTile gridTile = GetTile(tileData._x, tileData._y);
			BubblewonderAbyssTile bubblewonderTile = null;
			switch (tileData._tileType)
			{
			case BubblewonderAbyssTileData.TileTypes.Start:
				// Start tiles get a separate prefab, parented to the cell and centred on it; a
				// record with _right uses the right-facing prefab, otherwise the up-facing one.
				GameObject platformButtonObject = null;
				if (tileData._right)
				{
					platformButtonObject = Instantiate(_platformButtonPrefabRight);
				}
				else
				{
					platformButtonObject = Instantiate(_platformButtonPrefabUp);
				}
				platformButtonObject.transform.parent = gridTile.transform;
				platformButtonObject.transform.localPosition = Vector3.zero;
				bubblewonderTile = platformButtonObject.GetComponent<BubblewonderAbyssTile>();
				BubblewonderAbyssTilePlatformButton platformButtonController = platformButtonObject.GetComponent<BubblewonderAbyssTilePlatformButton>();
				// Every flagged direction is passed to SetDirection, in the order up, down, left,
				// right.
				if (tileData._up)
				{
					platformButtonController.SetDirection(BubblewonderAbyssDirection.Up);
				}
				if (tileData._down)
				{
					platformButtonController.SetDirection(BubblewonderAbyssDirection.Down);
				}
				if (tileData._left)
				{
					platformButtonController.SetDirection(BubblewonderAbyssDirection.Left);
				}
				if (tileData._right)
				{
					platformButtonController.SetDirection(BubblewonderAbyssDirection.Right);
				}
				platformButtonController.SetSortingLayerIndex(tileData._sortingIndex);
				break;
			case BubblewonderAbyssTileData.TileTypes.Directional:
				BubblewonderAbyssTileDirectional directionTile = gridTile.gameObject.AddComponent<BubblewonderAbyssTileDirectional>();
				bubblewonderTile = gridTile.GetComponent<BubblewonderAbyssTile>();
				// Example: _up and _left set gives a count of 2, so both directions are added
				// unlocked and _activeDirection picks the starting one. A single direction is
				// added locked, and no active direction is set.
				int directionCount = (tileData._up ? 1 : 0) + (tileData._down ? 1 : 0) + (tileData._left ? 1 : 0) + (tileData._right ? 1 : 0);
				bool locked = directionCount == 1;
				// Directions are added clockwise from up: up, right, down, left.
				if (tileData._up)
				{
					directionTile.AddDirection(BubblewonderAbyssDirection.Up, locked);
				}
				if (tileData._right)
				{
					directionTile.AddDirection(BubblewonderAbyssDirection.Right, locked);
				}
				if (tileData._down)
				{
					directionTile.AddDirection(BubblewonderAbyssDirection.Down, locked);
				}
				if (tileData._left)
				{
					directionTile.AddDirection(BubblewonderAbyssDirection.Left, locked);
				}
				if (directionCount >= 2)
				{
					directionTile.SetActiveDirection(tileData._activeDirection);
				}
				break;
			case BubblewonderAbyssTileData.TileTypes.Stasis:
				gridTile.gameObject.AddComponent<BubblewonderAbyssTileStasis>();
				bubblewonderTile = gridTile.GetComponent<BubblewonderAbyssTile>();
				break;
			case BubblewonderAbyssTileData.TileTypes.Switch:
				BubblewonderAbyssTileSwitch switchTile = gridTile.gameObject.AddComponent<BubblewonderAbyssTileSwitch>();
				// A switch either copies the color of the switch at _mimicX, _mimicY or draws a
				// fresh one; -1 on either mimic coordinate means it draws.
				BubblewonderAbyssColors switchColor = BubblewonderAbyssColors.Inactive;
				if (tileData._mimicX != -1 && tileData._mimicY != -1)
				{
					PuzzleTile mimicTile = GetTile(tileData._mimicX, tileData._mimicY);
					BubblewonderAbyssTileSwitch mimicSwitch = mimicTile.GetComponent<BubblewonderAbyssTileSwitch>();
					switchColor = mimicSwitch.GetColor();
				}
				else
				{
					// Random.Range with int bounds excludes the upper bound. Example: with Green
					// and Red left, Count is 2 and index is 0 or 1.
					int index = Random.Range(0, _availableSwitchColors.Count);
					switchColor = _availableSwitchColors[index];
					_availableSwitchColors.Remove(switchColor);
				}
				switchTile.SetColor(switchColor);
				// The first target is always read; the second and third are used only when neither
				// of their coordinates is -1.
				int target1X = tileData._switchX1;
				int target1Y = tileData._switchY1;
				PuzzleTile target1 = GetTile(target1X, target1Y);
				SetupSwitchTarget(switchTile, target1, switchColor);
				int target2X = tileData._switchX2;
				int target2Y = tileData._switchY2;
				if (target2X != -1 && target2Y != -1)
				{
					target1 = GetTile(target2X, target2Y);
					SetupSwitchTarget(switchTile, target1, switchColor);
				}
				int target3X = tileData._switchX3;
				int target3Y = tileData._switchY3;
				if (target3X != -1 && target3Y != -1)
				{
					target1 = GetTile(target3X, target3Y);
					SetupSwitchTarget(switchTile, target1, switchColor);
				}
				// Linked switches share targets: this switch takes the earlier switch's targets
				// and the earlier switch takes this one's, so both act on the same tiles, in the
				// same color.
				if (tileData._mimicX != -1 && tileData._mimicY != -1)
				{
					PuzzleTile connectTile = GetTile(tileData._mimicX, tileData._mimicY);
					BubblewonderAbyssTileSwitch mirrorSwitch = connectTile.GetComponent<BubblewonderAbyssTileSwitch>();
					List<BubblewonderAbyssTile> newTargets = switchTile.GetTargetTiles();
					List<BubblewonderAbyssTile> oldTargets = mirrorSwitch.GetTargetTiles();
					foreach(BubblewonderAbyssTile oldTarget in oldTargets)
					{
						switchTile.AddTargetTile(oldTarget);
					}
					foreach(BubblewonderAbyssTile newTarget in newTargets)
					{
						mirrorSwitch.AddTargetTile(newTarget);
					}
				}
				bubblewonderTile = gridTile.GetComponent<BubblewonderAbyssTile>();
				break;
			case BubblewonderAbyssTileData.TileTypes.Abyss:
				gridTile.gameObject.AddComponent<BubblewonderAbyssTileVoid>();
				bubblewonderTile = gridTile.GetComponent<BubblewonderAbyssTile>();
				break;
			case BubblewonderAbyssTileData.TileTypes.Exit:
				BubblewonderAbyssTileExit exitTile = gridTile.gameObject.AddComponent<BubblewonderAbyssTileExit>();
				bubblewonderTile = gridTile.GetComponent<BubblewonderAbyssTile>();
				exitTile.PuzzleExitType = tileData._puzzleExitType;
				break;
			}
			// Runs for every tile type; bubblewonderTile is the BubblewonderAbyssTile found on the
			// cell, or on the prefab for Start tiles.
			bubblewonderTile.Coordinates = new Vector2(tileData._x, tileData._y);
			// One record can hold several roles, so each flag is checked on its own rather than as
			// alternatives.
			if (tileData._key)
			{
				_keys.Add(bubblewonderTile);
			}
			if (tileData._alt1)
			{
				_alt1 = bubblewonderTile;
			}
			if (tileData._alt2)
			{
				_alt2 = bubblewonderTile;
			}
			if (tileData._switcher)
			{
				_switcher.Add(bubblewonderTile);
			}
			if (tileData._helpful)
			{
				_helpful = bubblewonderTile;
			}
			if (tileData._vulnerable)
			{
				_vulnerable = bubblewonderTile;
			}
			if (tileData._hero)
			{
				_hero = bubblewonderTile;
			}
			if (tileData._trigger)
			{
				_trigger = bubblewonderTile;
			}
			if (tileData._releaser)
			{
				_releaser = bubblewonderTile;
			}
			if (tileData._pivot)
			{
				_pivot = bubblewonderTile;
			}
			if (tileData._nl)
			{
				_nl = bubblewonderTile;
			}
			if (tileData._na1)
			{
				_na1 = bubblewonderTile;
			}
			if (tileData._na2)
			{
				_na2 = bubblewonderTile;
			}
			if (tileData._distractor1)
			{
				_distractor1 = bubblewonderTile;
			}
			if (tileData._distractor2)
			{
				_distractor2 = bubblewonderTile;
			}
		}
	}

	public void PlayPowerupAnimation()
	{
		// Plays from the "power_up" label to "power_up_end" with no callback.
		_animationController.GoToAndPlay(POWER_UP_LABEL, "power_up_end", false, null);
	}

	/// <summary>
	/// Steps from the given cell in the given direction, skipping cells with no tile component, and
	/// returns the first tile found; the start cell itself is never checked. Example: from (4, 6)
	/// going Up it checks (4, 5), then (4, 4), and so on. If a step leaves the board it logs an
	/// error and returns null.
	/// </summary>
	public static BubblewonderAbyssTile GetNextTileFromCoordInDirection(Vector2 coordinate, BubblewonderAbyssDirection direction)
	{
		int currentX = (int)coordinate.x;
		int currentY = (int)coordinate.y;
		Vector2 directionVector = GetDirection(direction);
		BubblewonderAbyssTile returnedTile = null;
		while (returnedTile == null)
		{
			currentX += (int)directionVector.x;
			currentY += (int)directionVector.y;
			if (currentX < 0 || currentY < 0 || currentX >= WIDTH || currentY >= HEIGHT)
			{
				Debug.LogError("Went out of range of the grid, this is not good.");
				break;
			}
			PuzzleTile checkTile = _singleton.GetTile(currentX, currentY);
			returnedTile = checkTile.GetComponent<BubblewonderAbyssTile>();
			if (returnedTile != null)
			{
				return returnedTile;
			}
		}
		return null;
	}

	public static Sprite GetZoombiniBodyImage(ZoombiniAttributes attribute, int traitIndex)
	{
		// Valid trait indices are 0 to 4, so each body sprite array needs at least five entries.
		if (traitIndex < 0 || traitIndex > 4)
		{
			Debug.LogError("Trait value must be between 0 and 4.");
			return null;
		}
		Sprite[] traits = null;
		switch (attribute)
		{
		case ZoombiniAttributes.EYES:
			traits = _singleton._zoombiniEyes;
			break;
		case ZoombiniAttributes.FEET:
			traits = _singleton._zoombiniFeet;
			break;
		case ZoombiniAttributes.HAIR:
			traits = _singleton._zoombiniHair;
			break;
		case ZoombiniAttributes.NOSE:
			traits = _singleton._zoombiniNose;
			break;
		default:
			Debug.LogError("Invalid Attribute " + attribute + " passed to funciton.");
			return null;
		}
		return traits[traitIndex];
	}

	public static Sprite GetArrowSprite(BubblewonderAbyssColors color, BubblewonderAbyssDirection direction)
	{
		// The color must be one of the six keys added in Awake.
		BubblewonderAbyssArrowColorGroup group = _arrowColorGroups[color];
		return group.GetSprite(direction);
	}

	/// <summary>
	/// Each spawn method creates a fresh instance of the matching inspector prefab with no parent,
	/// leaving placement to the caller.
	/// </summary>
	public static GameObject SpawnDropTargetObject()
	{
		GameObject target = Instantiate(_singleton._glowPrefab);
		return target;
	}

	public static GameObject SpawnDropVortexObject()
	{
		GameObject vortex = Instantiate(_singleton._vortexPrefab);
		return vortex;
	}

	public static GameObject SpawnDropStasisObject()
	{
		GameObject stasis = Instantiate(_singleton._stasisPrefab);
		return stasis;
	}

	public static GameObject SpawnDropSwitchObject()
	{
		GameObject tileSwitch = Instantiate(_singleton._switchPrefab);
		return tileSwitch;
	}

	/// <summary>
	/// Only Right and Up have hoop prefabs; any other direction returns null.
	/// </summary>
	public static GameObject SpawnBubbleHoopObject(BubblewonderAbyssDirection direction)
	{
		switch (direction)
		{
		case BubblewonderAbyssDirection.Right:
			GameObject right = Instantiate(_singleton._rightBubbleHoopPrefab);
			return right;
		case BubblewonderAbyssDirection.Up:
			GameObject up = Instantiate(_singleton._upBubbleHoopPrefab);
			return up;
		}
		return null;
	}

	/// <summary>
	/// Each trait setter forwards the attribute and trait to the tile or tiles that LoadGrid marked
	/// for its role, so call it after LoadGrid. SetKey and SetSwitcher apply to every tile in their
	/// list.
	/// </summary>
	public static void SetKey(ZoombiniAttributes attribute, int traitIndex)
	{
		foreach(BubblewonderAbyssTile key in _singleton._keys)
		{
			key.AddZoombiniFilter(attribute, traitIndex);
		}
	}

	/// <summary>
	/// This and the setters below each reach one stored tile; if no record flagged that role, the
	/// field is still null.
	/// </summary>
	public static void SetAlt1(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._alt1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetAlt2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._alt2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetSwitcher(ZoombiniAttributes attribute, int traitIndex)
	{
		foreach(BubblewonderAbyssTile switcher in _singleton._switcher)
		{
			switcher.AddZoombiniFilter(attribute, traitIndex);
		}
	}

	public static void SetHero(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._hero.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetTrigger(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._trigger.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetReleaser(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._releaser.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetPivot(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._pivot.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNL(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._nl.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNA1(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._na1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNA2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._na2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetDistractor1(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._distractor1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetDistractor2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._distractor2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetHelper(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._helpful.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetVulnerable(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._vulnerable.AddZoombiniFilter(attribute, traitIndex);
	}
}
