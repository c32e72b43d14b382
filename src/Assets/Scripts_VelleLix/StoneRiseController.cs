/*
 * Runs a puzzle in which zoombinis are dragged from an intro group onto tiles of a node grid held
 * by the static StoneRiseGrid. Start spawns one controller per zoombini. PostStart builds a
 * level-specific graph by grouping zoombinis that share an attribute through
 * ZoombiniSimilarityMap, so each trait node stands between the connection nodes of a matching
 * group. Every pick-up or drop updates _zoombiniTileMap and node occupancy, then re-traverses the
 * grid; the powered tile count changes only through the static AdjustPoweredTileCount on the
 * single _instance. The first HUD arrow press raises the powered nodes, walks their zoombinis out
 * and reports the zoombinis left behind to DataManager.PuzzleDone; a second press exits at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Acts as a scene singleton: Awake stores the newest instance in _instance, and every public
/// static member reads it without a null check, so those members need a live controller.
/// </summary>
public class StoneRiseController : ModuleControllerBase {

	/// <summary>
	/// Returns the controller set in Awake; it is null again after OnDestroy.
	/// </summary>
	public static StoneRiseController Instance { get { return _instance; } }

	/// <summary>
	/// In Start every zoombini except the last three is snapped into its intro slot; those three
	/// stay at the spawn point and walk in when PostStart moves the group single file.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	/// <summary>
	/// Number of grid rows the level one and level two layouts centre their rows within, as
	/// VALID_ROWS minus the number of rows they need, halved.
	/// </summary>
	private const int VALID_ROWS = 12;
	/// <summary>
	/// Column of the right-most tile on even rows, where GetRightMostGridPoint places root nodes.
	/// </summary>
	private const int EVEN_ROW_TILES = 8;
	/// <summary>
	/// Column of the right-most tile on odd rows, one more than on even rows.
	/// </summary>
	private const int ODD_ROW_TILES = 9;

	/// <summary>
	/// Backing field for Instance and for the static helpers; cleared in OnDestroy.
	/// </summary>
	private static StoneRiseController _instance;

	/// <summary>
	/// Group that holds the zoombinis before and after they are dragged; dropped zoombinis that
	/// miss every target snap back into it.
	/// </summary>
	public DestinationGroup _introGroup;
	/// <summary>
	/// The bounds of this object's Collider2D become the DragRect of every spawned zoombini.
	/// </summary>
	public GameObject _introDragBox;
	/// <summary>
	/// Every zoombini is first placed here before it is added to or snapped into an intro slot.
	/// </summary>
	public GameObject _zoombiniSpawnPoint;

	/// <summary>
	/// Tile top sprites handed out by the static GetTileSprite, one per StoneRiseColumnTypes value.
	/// </summary>
	public Sprite _tileTop1;
	public Sprite _tileTop2;
	public Sprite _tileTop3;

	/// <summary>
	/// Column sprites handed out by the static GetColumnSprite, matched to the tile tops above.
	/// </summary>
	public Sprite _column1;
	public Sprite _column2;
	public Sprite _column3;

	public RuntimeAnimatorController _controller;

	/// <summary>
	/// All spawned zoombinis until the first arrow press removes the powered ones; after that it
	/// names only the zoombinis left behind, which ExitPuzzle reports.
	/// </summary>
	private List<ZoombiniController> _zoombinis;
	/// <summary>
	/// Set once in Start from the number of zoombini records; the loop and the slot indexes use it.
	/// </summary>
	private int _zoombiniCount; 
	/// <summary>
	/// Running count changed only through AdjustPoweredTileCount; Update compares it to
	/// _zoombinis.Count for success, and UpdateArrowState turns the arrow on whenever it is
	/// non-zero.
	/// </summary>
	private int _poweredGridTiles;

	/// <summary>
	/// False until the first arrow press; the second press takes the immediate exit branch of
	/// OnHUDArrow.
	/// </summary>
	private bool _zoombinisLeaving;
	/// <summary>
	/// Mirrors the HUD arrow state so EnableArrow is called only when the state actually changes.
	/// </summary>
	private bool _arrowOn;

	/// <summary>
	/// Both flags are cleared at the start of every Update, so at most one power sound, on or off,
	/// plays per frame.
	/// </summary>
	private bool _poweredOnSoundPlayedThisFrame;
	private bool _poweredOffSoundPlayedThisFrame;

	/// <summary>
	/// Maps each zoombini standing on a tile to that tile's connection node. Presence in the map
	/// means the zoombini is seated: FixedUpdate leaves its depth alone, and CalculateExitPaths
	/// builds exit paths only from its keys.
	/// </summary>
	private Dictionary<ZoombiniController, StoneRiseConnectionNode> _zoombiniTileMap;

	/// <summary>
	/// Set on success or on the first arrow press; it stops Update from playing the success
	/// narration twice.
	/// </summary>
	private bool _finished;

	/// <summary>
	/// Handle to the running Exit coroutine, kept so a second arrow press can stop it.
	/// </summary>
	private Coroutine _exitCoroutine;
	/// <summary>
	/// Guard that lets ExitPuzzle report the result only once, even if the audio callback and a
	/// second arrow press both call it.
	/// </summary>
	private bool _puzzleExited;

	//============= levels three and four =====================
	private readonly int[] LEVEL_THREE_ROOTS = new int[] { 2, 6, 10 };		// rows three root nodes can appear on
	/// <summary>
	/// Row of the level four centre structure, also the row split that decides whether a level four
	/// leaf grows down (below it) or up (at or above it).
	/// </summary>
	private const int LEVEL_FOUR_ROW = 6;
	/// <summary>
	/// Column of the level four centre connection node Node3; Node9 and the root sit two and three
	/// columns to its right.
	/// </summary>
	private const int LEVEL_FOUR_CENTER_A_COLUMN = 5;
	/// <summary>
	/// Column of the second centre connection node Node4, two columns left of Node3 with one trait
	/// or empty node between them.
	/// </summary>
	private const int LEVEL_FOUR_CENTER_B_COLUMN = 3;

	//============ sounds ==================================
	private const string ELEVATOR_SOUND_PATH = "audio/StoneRise/StoneRiseElevatorSound";
	/// <summary>
	/// Played by PlayPowerOnSound at most once per frame.
	/// </summary>
	private const string TILE_POWERED_ON_SOUND_PATH = "audio/StoneRise/StoneRiseTilePoweredOnSound";
	/// <summary>
	/// Played by PlayPoweredOffSound at most once per frame.
	/// </summary>
	private const string TILE_POWERED_DOWN_SOUND_PATH = "audio/StoneRise/StoneRiseTilePoweredDownSound";
	/// <summary>
	/// Played when a drop lands on a tile whose node cannot take a zoombini.
	/// </summary>
	private const string TILE_REJECT_SOUND_PATH = "audio/StoneRise/StoneRiseTileRejectSound";

	// animations for reject
	private string[] _animationSetNames = new string[] {
		"zmb_stoneRise_wheels",
		"zmb_stoneRise_propeller",
		"zmb_stoneRise_spring",
		"zmb_stoneRise_shoes",
		"zmb_stoneRise_skates"
	};

	/// <summary>
	/// The collections are created here, not in Start, so Update and FixedUpdate can iterate them
	/// even when Start skips spawning because CheckForMainScene fails.
	/// </summary>
	protected override void Awake() {
		_instance = this;
		_zoombinis = new List<ZoombiniController>();
		_zoombiniTileMap = new Dictionary<ZoombiniController,StoneRiseConnectionNode>();

		base.Awake();
	}

	// Use this for initialization
	void Start () {
		// Spawning and HUD wiring happen only when CheckForMainScene returns true; otherwise
		// _zoombinis stays empty.
		if (CheckForMainScene()) {
			// The arrow stays hidden until a tile is powered; the handler added here is removed in
			// OnDestroy.
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;

			// Read once and reused for every zoombini's DragRect.
			Bounds collectionBounds = _introDragBox.GetComponent<Collider2D>().bounds;

			// The zoombini records decide how many controllers are spawned and which data each one
			// gets.
			List<Zoombini> data = DataManager.Instance.GetZoombinisForPuzzle(16);
			_zoombiniCount = data.Count;
			for (int i = 0; i < _zoombiniCount; ++i) {
				// The prefab is loaded from Resources and instantiated once per record, then
				// parented to this controller.
				GameObject zoombiniObject = Resources.Load("Main/ZoombiniController") as GameObject;
				ZoombiniController zoombiniController = GameObject.Instantiate(zoombiniObject).GetComponent<ZoombiniController>();
				zoombiniController.gameObject.transform.parent = gameObject.transform;
				zoombiniController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

				Zoombini newZoombini = data[i];

				zoombiniController.InitWithData(newZoombini);
				// Dragging stays off until Begin enables it for the intro group occupants.
				zoombiniController.Draggable = false;
				// The pick-up and drop events route every drag through OnZoombiniPickedUp and
				// OnZoombiniDropped.
				zoombiniController.zoombiniPickedUp += OnZoombiniPickedUp;
				zoombiniController.zoombiniDropped += OnZoombiniDropped;
				// Converts the centred bounds into a Rect that starts at the minimum corner; for
				// example centre (0, 0) with extents (100, 50) gives x -100, y -50, width 200,
				// height 100.
				zoombiniController.DragRect = new Rect(
					collectionBounds.center.x - collectionBounds.extents.x,
					collectionBounds.center.y - collectionBounds.extents.y,
					collectionBounds.size.x,
					collectionBounds.size.y);

				// Slots fill in reverse order: with 8 zoombinis, record 0 goes to slot 7 and
				// record 7 to slot 0.
				_introGroup.AddToSlot(zoombiniController, _zoombiniCount - i - 1);
				_zoombinis.Add(zoombiniController);

				// With 8 zoombinis, records 0 to 4 snap into slots 7 to 3 at once, while records 5
				// to 7, bound for slots 2 to 0, stay at the spawn point to walk in.
				if (i < _zoombiniCount - INTRO_WALKING_ZOOMBINIS) {
					_introGroup.SnapIntoPosition(zoombiniController);
				}
			}
		}
	}

	/// <summary>
	/// Turns every occupant to the front pose, starts the single-file walk with Begin as its
	/// callback, plays the entry sound and builds the level's grid before the base class runs its
	/// own PostStart.
	/// </summary>
	protected override void PostStart() {
		foreach (ZoombiniController zc in _introGroup.Occupants) {
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		// Begin is the step that makes the zoombinis draggable, so no drag can start before it
		// runs.
		_introGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, -1.0f, Begin);

		SecondaryAudioController.PlayResource("audio/sfx/EnterEQ");

		// The grid is built here rather than in Start, after every zoombini has been spawned,
		// because the level setups group the zoombinis in _zoombinis.
		SetupLevel();
		base.PostStart();
	}

	/// <summary>
	/// Clears the per-frame sound flags, then checks for success: with 6 zoombinis the puzzle
	/// finishes on the frame _poweredGridTiles reaches 6, and all dragging is turned off.
	/// </summary>
	protected override void Update() {
		base.Update();

		_poweredOnSoundPlayedThisFrame = false;
		_poweredOffSoundPlayedThisFrame = false;

		if (!_finished && _poweredGridTiles == _zoombinis.Count) {
			_finished = true;
			MainController.Instance.PlayNarratorSucceed();
			foreach (ZoombiniController zc in _zoombinis) {
				zc.Draggable = false;
			}
		}
	}


	/// <summary>
	/// Gives each zoombini not seated on a tile a depth of -|y|/5 - x/10; at position (200, -300)
	/// that is -60 - 20 = -80. Seated zoombinis keep the z of 0 set when they were dropped.
	/// </summary>
	protected void FixedUpdate() {
		for(int i = 0; i < _zoombinis.Count; i++) {
			ZoombiniController zoombini = _zoombinis[i];
			if (!_zoombiniTileMap.ContainsKey(zoombini)) {
				float depth = -Mathf.Abs(zoombini.transform.position.y) / 5 - zoombini.transform.position.x / 10;
				zoombini.transform.position = new Vector3(zoombini.transform.position.x, zoombini.transform.position.y, depth);
			}
		}
	}

	/// <summary>
	/// Clears the singleton and unhooks the arrow handler only while the HUD still exists.
	/// </summary>
	protected void OnDestroy() {
		_instance = null;
		if (HUDController.Instance != null) {
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
	}

	/// <summary>
	/// First press: lock dragging, drop the powered zoombinis from _zoombinis, raise the powered
	/// nodes and start Exit. Any later press stops the Exit coroutine and calls ExitPuzzle
	/// directly; the _puzzleExited guard keeps the report from being sent twice.
	/// </summary>
	private void OnHUDArrow() {
		if (!_zoombinisLeaving) {
			_zoombinisLeaving = true;
			_finished = true;

			foreach (ZoombiniController zc in _zoombinis) {
				zc.Draggable = false;
			}

			// After this loop _zoombinis holds only the unpowered zoombinis, so only they are
			// re-layered below and only their IDs reach PuzzleDone.
			List<ZoombiniController> poweredZoombinis = StoneRiseGrid.GetPoweredZoombinis();
			foreach (ZoombiniController zc in poweredZoombinis) {
				_zoombinis.Remove(zc);
			}

			// Unpowered zoombinis move to the Midground layer: seated ones get order 4 and those
			// still off the grid get order 0.
			foreach (ZoombiniController zc in _zoombinis) {
				zc.SetSortingLayer("Midground");
				if (!_zoombiniTileMap.ContainsKey(zc)) {
					zc.SetSortingOrder(0);
				}
				else {
					zc.SetSortingOrder(4);
				}
			}

			SecondaryAudioController.PlayResource(ELEVATOR_SOUND_PATH);

			// Raises the powered nodes while the elevator sound starts; Exit waits one second
			// before it computes the walking paths.
			StoneRiseGrid.RaisePoweredNodes();


			// The handle is kept so that the second branch below can stop the coroutine.
			_exitCoroutine = StartCoroutine(Exit());
		}
		else {
			if (_exitCoroutine != null) {
				StopCoroutine(_exitCoroutine);
			}
			ExitPuzzle();
		}
	}

	/// <summary>
	/// Lifts the zoombini above the others, turns every zoombini collider off (the held one's
	/// included) until the drop turns them back on, and frees any tile it was standing on.
	/// </summary>
	private void OnZoombiniPickedUp(ZoombiniController zc) {
		zc.SetSortingOrder(100);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

		foreach (ZoombiniController otherZC in _zoombinis) {
			otherZC.GetComponent<Collider2D>().enabled = false;
		}

		// Stops any running tween so it does not keep moving the zoombini while it is being
		// dragged.
		zc.StopTweening();

		// A zoombini lifted off a tile frees the node, leaves the tile map and makes the tile a
		// drop target again; without this the tile would stay blocked after it was emptied.
		if (_zoombiniTileMap.ContainsKey(zc)) {
			StoneRiseConnectionNode node = _zoombiniTileMap[zc];
			node.RemoveZoombini();
			_zoombiniTileMap.Remove(zc);

			// re-enable dropping on the actual tile prefab
			node.Tile.GetComponent<DropTargetController>().DropEnabled = true;
		}

		// The grid is traversed before UpdateArrowState runs, so any powered-count change made
		// during the traversal is in place when the arrow reads it.
		RefreshGrid();
		UpdateArrowState();
	}

	/// <summary>
	/// Settles a drop in one of three ways: on a free connection node the zoombini is seated; on
	/// any other tile it is rejected and flies back to the intro group; with no drop target it
	/// snaps back into its intro slot. Colliders are then restored and the grid and arrow
	/// refreshed.
	/// </summary>
	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt) {
		if (dt != null) {
			StoneRiseTile tile = dt.GetComponent<StoneRiseTile>();

			if (tile != null) {
				// Starts as rejected; only a tile whose node is an unoccupied
				// StoneRiseConnectionNode clears it, so tiles of trait or empty nodes always
				// reject.
				bool rejected = true;

				Vector2 tilePosition = tile.GetTilePosition();
				StoneRiseNode connectionNode = StoneRiseGrid.GetNodeAt(tilePosition);
				if (connectionNode != null && connectionNode is StoneRiseConnectionNode) {
					StoneRiseConnectionNode node = connectionNode as StoneRiseConnectionNode;
					if (!node.HasZoombini) {
						rejected = false;

						// The tile's row becomes the sort order, so a zoombini seated on row 7
						// gets order 7.
						zc.SetSortingOrder((int)tilePosition.y);

						// Turns the tile off as a drop target until the zoombini is picked up
						// again.
						dt.DropEnabled = false;
						Vector3 droppedPosition = dt.gameObject.transform.position;
						// The zoombini is placed 20 units below the tile centre with z set to 0,
						// the depth that FixedUpdate then leaves alone.
						zc.gameObject.transform.position = new Vector3(droppedPosition.x, droppedPosition.y, 0f) - new Vector3(0f, 20f, 0f);

						node.AssignZoombini(zc);
						// Add throws if the key is already present; the pick-up handler removes a
						// seated zoombini from the map before any new drop, so each zoombini has
						// at most one entry.
						_zoombiniTileMap.Add(zc, node);

						zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
						zc.SetOrientation(Orient.RIGHT);
					}
				}

				if (rejected) {
					// play tile reject animation
					tile.PlayTileRejectAnimation();

					SecondaryAudioController.PlayResource(TILE_REJECT_SOUND_PATH);

					// The rejected zoombini keeps its current depth and stands at the same 20 unit
					// offset below the tile before it flies away.
					Vector3 rejectDropPosition = dt.gameObject.transform.position;
					zc.gameObject.transform.position = new Vector3(
						rejectDropPosition.x,
						rejectDropPosition.y,
						zc.gameObject.transform.position.z) - new Vector3(0f, 20f, 0f);

					// Dragging stays off until the landing callback in PlayZoombiniRejectAnimation
					// turns it back on.
					zc.Draggable = false;

					// play zoombini reject animation
					PlayZoombiniRejectAnimation(zc);
				}
			}

			// Runs for every drop on a drop target, seated or rejected, and also for drop targets
			// that are not tiles.
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			zc.SetOrientation(Orient.RIGHT);
		}
		else {
			_introGroup.SnapIntoPosition(zc);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			zc.SetOrientation(Orient.RIGHT);
		}

		zc.ReturnToDefaultSortOrder();

		// Restores the colliders that OnZoombiniPickedUp turned off.
		foreach (ZoombiniController otherZC in _zoombinis) {
			otherZC.GetComponent<Collider2D>().enabled = true;
		}

		RefreshGrid();
		UpdateArrowState();
	}

	/// <summary>
	/// Enables dragging only for zoombinis currently in the intro group.
	/// </summary>
	private void Begin() {
		foreach (ZoombiniController zc in _introGroup.Occupants) {
			zc.Draggable = true;
		}
	}

	/// <summary>
	/// Waits one second, starts the walk-out, then calls ExitPuzzle either when the exit sound
	/// finishes (sound effects on) or after a fixed two-second wait (sound effects off).
	/// </summary>
	private IEnumerator Exit() {
		yield return new WaitForSeconds(1.0f);

		// The paths are computed only after the one-second wait, once the powered nodes have been
		// raised.
		Dictionary<ZoombiniController, List<Vector3>> exitPaths = CalculateExitPaths();
		StartCoroutine(WalkZoombinisOut(exitPaths));

		if (DataManager.Instance.CurrentUserData.sfx) {
			// ExitPuzzle is passed as the sound's completion callback, so here the exit follows
			// the length of the sound.
			SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
		}
		else {
			// wait same amount of a time as an average dlog sfx so the delay before the next screen doesn't skip
			yield return new WaitForSeconds(2.0f);
			ExitPuzzle();
		}
	}

	/// <summary>
	/// Repeatedly picks the zoombini with the fewest path points, starts its tween and waits one
	/// second. For lengths 7, 5 and 5 one of the 5s goes first; ties keep whichever key the
	/// enumeration reached first because only a strictly shorter path replaces it.
	/// </summary>
	private IEnumerator WalkZoombinisOut(Dictionary<ZoombiniController, List<Vector3>> exitPaths) {
		// walk them out shortest path first
		while (exitPaths.Count != 0) {
			int shortestPath = -1;
			ZoombiniController closestZoombini = null;

			foreach (ZoombiniController zc in exitPaths.Keys) {
				int zoombiniPathLength = exitPaths[zc].Count;
				// A value of -1 marks that no path has been seen yet in this pass, so the first
				// key always becomes the candidate.
				if (shortestPath == -1 || zoombiniPathLength < shortestPath) {
					shortestPath = zoombiniPathLength;
					closestZoombini = zc;
				}
			}

			// While the dictionary is non-empty some key is always chosen, so each pass removes
			// exactly one entry and the loop ends.
			if (closestZoombini != null) {
				closestZoombini.TweenAlongPath(exitPaths[closestZoombini].ToArray());

				// remove the zoombini from the list of paths so that it can't be used anymore
				exitPaths.Remove(closestZoombini);
				yield return new WaitForSeconds(1.0f);
			}
		}
	}

	/// <summary>
	/// Reports the IDs in _zoombinis to PuzzleDone once; later calls return at the guard.
	/// </summary>
	private void ExitPuzzle() {
		if (_puzzleExited) {
			return;
		}
		_puzzleExited = true;
		List<int> zoombiniIDs = new List<int>();
		foreach (ZoombiniController zc in _zoombinis) {
			zoombiniIDs.Add(zc.Data.id);
		}

		DataManager.Instance.PuzzleDone(zoombiniIDs);
	}

	#region setup functions, intended to be private

	/// <summary>
	/// Builds a walking path only for seated zoombinis whose node is powered. Each path from
	/// CalculateExit is extended by five points 144 units apart in x; an end at (1000, 200, 0) adds
	/// points at x 1144, 1288, 1432, 1576 and 1720.
	/// </summary>
	private Dictionary<ZoombiniController, List<Vector3>> CalculateExitPaths() {
		Dictionary<ZoombiniController, List<Vector3>> paths = new Dictionary<ZoombiniController, List<Vector3>>();

		foreach (ZoombiniController zc in _zoombiniTileMap.Keys) {
			StoneRiseConnectionNode node = _zoombiniTileMap[zc];

			// inactive nodes do not get an exit path, since they must walk off the edge of the tile
			if (node.Powered) {
				List<Vector3> path = StoneRiseGrid.CalculateExit(node);
				// Reads the last point, so CalculateExit must return at least one point; an empty
				// list would throw here.
				Vector3 endPoint = path[path.Count - 1];
				for (int i = 0; i < 5; ++i) {
					endPoint += new Vector3(144.0f, 0.0f, 0.0f);
					path.Add(endPoint);
				}
				paths.Add(zc, path);
			}
		}
		return paths;
	}

	private void SetupLevel() {
		int level = DataManager.Instance.CurrentPuzzleLevel;
		// Level 0 and any level number not listed below build the level one layout.
		switch (level) {
		case 0:
		default:
			SetupLevelOne();
			break;

		case 1:
			SetupLevelTwo();
			break;

		case 2:
			SetupLevelThree();
			break;

		case 3:
			SetupLevelFour();
			break;
		}
	}

	/// <summary>
	/// Groups the zoombinis into pairs that share an attribute, plus singles, then lays out one row
	/// for each group. It makes up to five attempts; each retry rebuilds the map with the previous
	/// singles ranked as least connected, so they are paired first.
	/// </summary>
	private void SetupLevelOne() {
		ZoombiniSimilarityMap map = new ZoombiniSimilarityMap(_zoombinis);

		List<ZoombiniController> empty = new List<ZoombiniController>();
		List<ZoombiniSimilarityPair> solvable = new List<ZoombiniSimilarityPair>();

		for (int attempts = 0; attempts < 5; ++attempts) {
			// if we're prioritizing excess zoombinis, then recalculate the map
			if (empty.Count != 0) {
				map = new ZoombiniSimilarityMap(_zoombinis);
				map.PrioritizeZoombinisAsLeastConnected(empty);
				empty.Clear();
				solvable.Clear();
			}

			while (map.MoreSimilaritiesExist()) {
				ZoombiniSimilarityPair pair = map.GetLeastConnectedPair();

				// A pair with no common attribute means _zoombiniA has no partner left; it is
				// recorded alone.
				if (pair._commonAttribute == ZoombiniAttributes.NONE) {
					// no common attribute, so that zoombini can be powered on its own
					empty.Add(pair._zoombiniA);
				}
				else {
					// record the pair and remove it from consideration
					solvable.Add(pair);
				}
			}

			// Zoombinis still in the map after the similarity loop become singles. The loop stops
			// when none are left, or when exactly one is left and the total is odd, because pairs
			// use two zoombinis each and an odd total always leaves one.
			if (map.HasZoombinisRemaining()) {
				List<ZoombiniController> singles = map.GetZoombiniControllers();
				empty.AddRange(singles.ToArray());
				if (singles.Count == 1 && _zoombinis.Count % 2 == 1) {
					break;
				}
			}
			else {
				break;
			}
		}

		// Example: 4 pairs and 2 singles need 6 rows, leaving 12 - 6 = 6 free, so the rows start
		// at 3 and run through 8.
		int solvablePairs = solvable.Count;
		int emptyTiles = empty.Count;
		int tilesOnBoard = solvablePairs + emptyTiles;

		int availableRows = VALID_ROWS - tilesOnBoard;

		int currentRow = availableRows / 2;

		foreach (ZoombiniSimilarityPair pair in solvable) {
			// create a new node on the right-most column
			Vector2 curPos = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(curPos);
			StoneRiseGrid.AddRootNode(rootNode);

			// if we are starting on an odd row, add four empty nodes so that the connection node will end up on
			// the correct column
			StoneRiseNode previousNode = rootNode;
			// On odd rows four always-active empty nodes come first: a root at x 9 is followed by
			// empties at 8, 7, 6 and 5, a connection node at 4, the trait at 3 and the second
			// connection node at 2. On an even row the root at 8 is followed directly by the
			// connection node at 7, the trait at 6 and the connection node at 5.
			if (currentRow % 2 == 1) {
				for (int i = 0; i < 4; ++i) {
					curPos -= new Vector2(1.0f, 0.0f);
					StoneRiseNode emptyNode = new StoneRiseNode(curPos);
					emptyNode.SetAlwaysActive();
					previousNode.AddConnection(StoneRiseConnection.Horizontal, emptyNode);
					previousNode.SetAlwaysActive();
					previousNode = emptyNode;
				}
			}

			curPos -= new Vector2(1.0f, 0.0f);
			// First of the two connection nodes for the pair; the trait node sits between them.
			StoneRiseConnectionNode connect = new StoneRiseConnectionNode(curPos);
			previousNode.AddConnection(StoneRiseConnection.Horizontal, connect);
			previousNode.SetAlwaysActive();

			curPos -= new Vector2(1.0f, 0.0f);
			// The trait node shows the attribute both zoombinis of the pair share.
			StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(pair._commonAttribute);
			StoneRiseTraitNode trait = new StoneRiseTraitNode(attributeSymbol, curPos);
			connect.AddConnection(StoneRiseConnection.Horizontal, trait);

			curPos -= new Vector2(1.0f, 0.0f);
			StoneRiseConnectionNode root = new StoneRiseConnectionNode(curPos);
			trait.AddConnection(StoneRiseConnection.Horizontal, root);

			rootNode.SetAlwaysActive();

			currentRow++;
		}

		// add root nodes for zombinis with no match to the base of the tree so they can count towards the grid count
		for (int emptyZoombiniIndex = 0; emptyZoombiniIndex < empty.Count; ++emptyZoombiniIndex) {
			// A single gets its own row with just a root and one connection node directly to its
			// left.
			Vector2 curPos = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(curPos);
			StoneRiseGrid.AddRootNode(rootNode);

			curPos -= new Vector2(1.0f, 0.0f);
			StoneRiseConnectionNode emptyNode = new StoneRiseConnectionNode(curPos);
			rootNode.AddConnection(StoneRiseConnection.Horizontal, emptyNode);

			currentRow++;
		}
	}
	
	/// <summary>
	/// With more than five zoombinis, groups them into trios (one zoombini sharing attributes with
	/// two others), pairs and excess singles, then gives each group a row, two rows apart. Five or
	/// fewer fall back to the level one layout.
	/// </summary>
	private void SetupLevelTwo() {
		if (_zoombinis.Count <= 5) {
			SetupLevelOne();
			return;
		}

		List<ZoombiniController> excess = new List<ZoombiniController>();

		List<ZoombiniSimilarityPair> solvablePairs = new List<ZoombiniSimilarityPair>();
		List<ZoombiniSimilarityTrio> solvableTrios = new List<ZoombiniSimilarityTrio>();

		ZoombiniSimilarityMap map = new ZoombiniSimilarityMap(_zoombinis);

		// Up to five attempts; each retry rebuilds the map with the previous excess zoombinis
		// ranked as most connected, so they are chosen first.
		for (int attempts = 0; attempts < 5; ++attempts) {
			if (excess.Count != 0) {
				map = new ZoombiniSimilarityMap(_zoombinis);
				map.PrioritizeZoombinisAsMostConnected(excess);
				excess.Clear();
				solvablePairs.Clear();
				solvableTrios.Clear();
			}

			while (map.MoreSimilaritiesExist()) {

				// Starts each group from the most connected zoombini still in the map and takes
				// its match with the fewest connections first.
				ZoombiniController selectedZC = map.GetMostConnectedZoombini();

				ZoombiniSimilarityPair firstPair = map.GetMatchWithLeastConnections(selectedZC);
				
				// no match means the zoombini needs to be added to the excess list
				if (firstPair._commonAttribute == ZoombiniAttributes.NONE) {
					// A zoombini with no match left becomes excess and leaves the map, which keeps
					// the loop moving.
					excess.Add(selectedZC);


					// Removing this Zoombini for clarity. That way we can assume at least one match exists in every Details
					map.RemoveZoombini(selectedZC);
				}
				else {
					// remove these so that the next pairing is independant
					map.RemoveZoombini(firstPair._zoombiniB);

					// try to find a second pair
					ZoombiniSimilarityPair secondPair = map.GetMatchWithLeastConnections(selectedZC);

					// no second pair means they should be recorded as a normal similarity pair
					if (secondPair._commonAttribute == ZoombiniAttributes.NONE) {
						// Only one match was found, so the group is recorded as a pair and the
						// chosen zoombini is removed as well.
						map.RemoveZoombini(selectedZC);			// clean up for clarity
						solvablePairs.Add(firstPair);
					}
					else {
						// remove these so that the next pairing is independant of this one
						map.RemoveZoombini(secondPair._zoombiniB);

						// both pairs are good, so update the map and record a trio
						map.RemoveZoombini(selectedZC);
						
						// Both matches of the chosen zoombini form a trio; all three have already
						// been removed from the map.
						ZoombiniSimilarityTrio trio = new ZoombiniSimilarityTrio(firstPair, secondPair);
						solvableTrios.Add(trio);
					}
				}
			}

			// This shouldn't ever happen, the map is fully connected
			if (map.HasZoombinisRemaining()) {
				List<ZoombiniController> singles = map.GetZoombiniControllers();

				excess.AddRange(singles.ToArray());

				// Unlike level one, a single leftover stops the retries whatever the total count.
				if (singles.Count == 1) {
					break;
				}
			}
			else {
				break;
			}
		}

		// Every group uses one row. Example: 2 trios, 1 pair and 1 excess make 4 groups, so
		// rowsRemainging is 8, halved twice to a start row of 2, and the groups take rows 2, 4, 6
		// and 8.
		int solvableTrioCount = solvableTrios.Count;
		int solvablePairCount = solvablePairs.Count;
		int excessCount = excess.Count;

		int zoombiniCount = solvableTrioCount + solvablePairCount + excessCount;
		int rowsRemainging = VALID_ROWS - zoombiniCount;
		int currentRow = rowsRemainging / 2;

		currentRow /= 2;

		for (int trioIndex = 0; trioIndex < solvableTrioCount; ++trioIndex) {
			ZoombiniSimilarityTrio trio = solvableTrios[trioIndex];

			ZoombiniSimilarityPair pairA = trio._pairA;
			ZoombiniSimilarityPair pairB = trio._pairB;

			// A trio row, from right to left: root, connection, trait for pairB, connection, trait
			// for pairA, connection. On an even row that is x 8, 7, 6, 5, 4, 3, giving three
			// connection nodes for three zoombinis.
			Vector2 currentPoint = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(currentPoint);
			StoneRiseGrid.AddRootNode(rootNode);
			currentPoint -= new Vector2(1, 0);
			StoneRiseConnectionNode connect1 = new StoneRiseConnectionNode(currentPoint);
			rootNode.AddConnection(StoneRiseConnection.Horizontal, connect1);
			rootNode.SetAlwaysActive( );

			currentPoint -= new Vector2(1, 0);
			StoneRiseSymbols traitSymbol = GetZoombiniSymbolFromAttribute(pairB._commonAttribute);
			StoneRiseTraitNode trait = new StoneRiseTraitNode(traitSymbol, currentPoint);
			connect1.AddConnection(StoneRiseConnection.Horizontal, trait);

			currentPoint -= new Vector2(1, 0);
			StoneRiseConnectionNode connect2 = new StoneRiseConnectionNode(currentPoint);
			trait.AddConnection(StoneRiseConnection.Horizontal, connect2);

			currentPoint -= new Vector2(1, 0);			
			traitSymbol = GetZoombiniSymbolFromAttribute(pairA._commonAttribute);
			StoneRiseTraitNode trait2 = new StoneRiseTraitNode(traitSymbol, currentPoint);
			connect2.AddConnection(StoneRiseConnection.Horizontal, trait2);

			currentPoint -= new Vector2(1,0);
			StoneRiseConnectionNode stop = new StoneRiseConnectionNode(currentPoint);
			trait2.AddConnection(StoneRiseConnection.Horizontal, stop);

			rootNode.SetAlwaysActive();


			currentRow += 2;
		}

		for (int pairIndex = 0; pairIndex < solvablePairs.Count; ++pairIndex) {
			ZoombiniSimilarityPair pair = solvablePairs[pairIndex];

			// A pair row, from right to left: root, connection, trait, connection.
			Vector2 currentPoint = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(currentPoint);
			StoneRiseGrid.AddRootNode(rootNode);

			currentPoint -= new Vector2(1, 0);
			StoneRiseConnectionNode connect = new StoneRiseConnectionNode(currentPoint);
			rootNode.AddConnection(StoneRiseConnection.Horizontal, connect);
			rootNode.SetAlwaysActive();

			currentPoint -= new Vector2(1, 0);
			StoneRiseSymbols traitSymbol = GetZoombiniSymbolFromAttribute(pair._commonAttribute);
			StoneRiseTraitNode trait = new StoneRiseTraitNode(traitSymbol, currentPoint);
			connect.AddConnection(StoneRiseConnection.Horizontal, trait);

			currentPoint -= new Vector2(1, 0);
			StoneRiseConnectionNode connect2 = new StoneRiseConnectionNode(currentPoint);
			trait.AddConnection(StoneRiseConnection.Horizontal, connect2);


			rootNode.SetAlwaysActive(); 

			currentRow += 2;
		}

		for (int emptyindex = 0; emptyindex < excess.Count; ++emptyindex) {
			// An excess zoombini gets a root and a single connection node.
			Vector2 currentPoint = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(currentPoint);
			StoneRiseGrid.AddRootNode(rootNode);
			currentPoint -= new Vector2(1, 0);
			StoneRiseConnectionNode connect1 = new StoneRiseConnectionNode(currentPoint);
			rootNode.AddConnection(StoneRiseConnection.Horizontal, connect1);
			rootNode.SetAlwaysActive();

			currentRow += 2;
		}
	}

	/// <summary>
	/// With more than five zoombinis, groups them as level two does, then builds at most three
	/// forked roots on the rows listed in LEVEL_THREE_ROOTS. Each root splits into branches one row
	/// below and one row above, fills them with a trio, a pair, or an excess or empty start,
	/// extends both branches with the next group and joins them at one end node. Five or fewer
	/// zoombinis use the level one layout.
	/// </summary>
	private void SetupLevelThree() {
		if (_zoombinis.Count <= 5) {
			SetupLevelOne();
			return;
		}

		ZoombiniSimilarityMap map = new ZoombiniSimilarityMap(_zoombinis);

		List<ZoombiniController> excess = new List<ZoombiniController>();

		List<ZoombiniSimilarityPair> solvablePairs = new List<ZoombiniSimilarityPair>();
		List<ZoombiniSimilarityTrio> solvableTrios = new List<ZoombiniSimilarityTrio>();

		for (int attempts = 0; attempts < 5; ++attempts) {
			if (excess.Count != 0) {
				map = new ZoombiniSimilarityMap(_zoombinis);
				map.PrioritizeZoombinisAsMostConnected(excess);
				excess.Clear();
				solvablePairs.Clear();
				solvableTrios.Clear();
			}

			while (map.MoreSimilaritiesExist()) {
				ZoombiniController selectedZC = map.GetMostConnectedZoombini();
				ZoombiniSimilarityPair firstPair = map.GetMatchWithLeastConnections(selectedZC);

				// no match means the zoombini needs to be added to the excess list
				if (firstPair._commonAttribute == ZoombiniAttributes.NONE) {
					excess.Add(selectedZC);
					map.RemoveZoombini(selectedZC);
				}
				else {
					map.RemoveZoombini(firstPair._zoombiniB);

					// try to find a second pair
					ZoombiniSimilarityPair secondPair = map.GetMatchWithLeastConnections(selectedZC);

					// no second pair means they should be recorded as a normal similarity pair
					if (secondPair._commonAttribute == ZoombiniAttributes.NONE) {
						map.RemoveZoombini(selectedZC);
						solvablePairs.Add(firstPair);
					}
					else {
						// one or both of the zoombinis will need to be marked for removal (including their trait, if any)
						map.RemoveZoombini(secondPair._zoombiniB);

						// both pairs are good, so update the map and record a trio
						map.RemoveZoombini(selectedZC);
						ZoombiniSimilarityTrio trio = new ZoombiniSimilarityTrio(firstPair, secondPair);
						solvableTrios.Add(trio);
					}
				}
			}

			// This shouldn't ever happen, the map is fully connected
			if (map.HasZoombinisRemaining()) {
				List<ZoombiniController> singles = map.GetZoombiniControllers();

				excess.AddRange(singles.ToArray());

				if (singles.Count == 1) {
					break;
				}
			}
			else {
				break;
			}
		}

		// Random starting root: index 1 builds rows 6, 10 and then 2.
		int remainderIndex = UnityEngine.Random.Range(0, LEVEL_THREE_ROOTS.Length);

		for (int levelCycleIndex = 0; levelCycleIndex < LEVEL_THREE_ROOTS.Length; ++levelCycleIndex) {

			int rootIndex = (remainderIndex + levelCycleIndex) % LEVEL_THREE_ROOTS.Length;
			int currentRow = LEVEL_THREE_ROOTS[rootIndex];
			// Stops early once every group has been placed, so fewer than three roots can be
			// built.
			if (solvableTrios.Count == 0 && solvablePairs.Count == 0 && excess.Count == 0) {
				break;
			}


			Vector2 curPos = GetRightMostGridPoint(currentRow);
			StoneRiseNode rootNode = new StoneRiseNode(curPos);
			StoneRiseGrid.AddRootNode(rootNode);

			StoneRiseNode centerNode = null;
			StoneRiseNode lastNode = null;
			ZoombiniController preConfiguredA = null;
			ZoombiniController preConfiguredB = null;
			Vector2 centerPosition = Vector2.zero;
			Vector2 lastPosition = Vector2.zero;

			// First stage with a trio. On row 6, whose root is at (8, 6): connection (7, 6), pairA
			// trait (7, 5) and centre connection (6, 5) on the row-below branch, pairB trait (7,
			// 7) and last connection (6, 7) on the row-above branch. Subtracting (0, -1) moves one
			// row up.
			if (solvableTrios.Count > 0) {
				ZoombiniSimilarityTrio trio = solvableTrios[0];
				solvableTrios.Remove(trio);

				// define the center as this trios common attribute 
				curPos -= new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode connect = new StoneRiseConnectionNode(curPos);
				rootNode.AddConnection(StoneRiseConnection.Horizontal, connect);
				rootNode.SetAlwaysActive();

				Vector2 acurPos = curPos - new Vector2(0.0f, 1.0f);
				StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(trio._pairA._commonAttribute);
				StoneRiseTraitNode trait = new StoneRiseTraitNode(attributeSymbol, acurPos);
				connect.AddConnection(StoneRiseConnection.DiagonalLeft, trait);

				centerPosition = acurPos - new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode aConnect = new StoneRiseConnectionNode(centerPosition);
				trait.AddConnection(StoneRiseConnection.Horizontal, aConnect);
				centerNode = aConnect;

				// The zoombinis on the B side of each pair are remembered so that the next stage
				// can link to them with a shared attribute.
				preConfiguredA = trio._pairA._zoombiniB;

				Vector2 bcurPos = curPos - new Vector2(0.0f, -1.0f);
				attributeSymbol = GetZoombiniSymbolFromAttribute(trio._pairB._commonAttribute);
				StoneRiseTraitNode traitB = new StoneRiseTraitNode(attributeSymbol, bcurPos);
				connect.AddConnection(StoneRiseConnection.DiagonalRight, traitB);

				lastPosition = bcurPos - new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode bConnect = new StoneRiseConnectionNode(lastPosition);
				traitB.AddConnection(StoneRiseConnection.Horizontal, bConnect);
				lastNode = bConnect;
				
				preConfiguredB = trio._pairB._zoombiniB;
			}
			else if (solvablePairs.Count > 0) {
				ZoombiniSimilarityPair pair = solvablePairs[0];
				solvablePairs.Remove(pair);

				curPos -= new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode connect = new StoneRiseConnectionNode(curPos);
				rootNode.AddConnection(StoneRiseConnection.Horizontal, connect);
				rootNode.SetAlwaysActive();

				Vector2 acurPos = curPos - new Vector2(0.0f, 1.0f);
				StoneRiseNode emptyNode = new StoneRiseNode(acurPos);
				emptyNode.SetAlwaysEmpty();
				connect.AddConnection(StoneRiseConnection.DiagonalLeft, emptyNode);

				centerPosition = acurPos - new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeB = new StoneRiseNode(centerPosition);
				emptyNodeB.SetAlwaysEmpty();
				emptyNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);

				centerNode = emptyNodeB;

				Vector2 bcurPos = curPos - new Vector2(0.0f, -1.0f);
				StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(pair._commonAttribute);
				StoneRiseTraitNode trait = new StoneRiseTraitNode(attributeSymbol, bcurPos);
				connect.AddConnection(StoneRiseConnection.DiagonalRight, trait);

				lastPosition = bcurPos - new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode bConnect = new StoneRiseConnectionNode(lastPosition);
				trait.AddConnection(StoneRiseConnection.Horizontal, bConnect);
				
				lastNode = bConnect;
				preConfiguredB = pair._zoombiniB;
			}
			else {
				// First stage with no trio or pair: the fork node is a connection node when an
				// excess zoombini is used up here, and an always-empty node otherwise; both
				// branches are always empty.
				StoneRiseNode emptyNodeD = null;

				// need to leave some space for empty node
				// so that the one slot zoombini appears to the right of the tips of the forking paths
				if (excess.Count != 0) {
					excess.RemoveAt(0);

					curPos -= new Vector2(1.0f, 0.0f);
					emptyNodeD = new StoneRiseConnectionNode(curPos);
					rootNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeD);
					rootNode.SetAlwaysActive();
				}
				else {
					curPos -= new Vector2(1.0f, 0.0f);
					emptyNodeD = new StoneRiseNode(curPos);
					emptyNodeD.SetAlwaysEmpty();
					rootNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeD);
					rootNode.SetAlwaysActive();
				}


				Vector2 acurPos = curPos - new Vector2(0.0f, 1.0f);
				StoneRiseNode emptyNodeA = new StoneRiseNode(acurPos);
				emptyNodeA.SetAlwaysEmpty();
				emptyNodeD.AddConnection(StoneRiseConnection.DiagonalLeft, emptyNodeA);

				centerPosition = acurPos - new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeB = new StoneRiseNode(centerPosition);
				emptyNodeB.SetAlwaysEmpty();
				emptyNodeA.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);

				centerNode = emptyNodeB;

				Vector2 bcurPos = curPos - new Vector2(0.0f, -1.0f);
				StoneRiseNode emptyNodeC = new StoneRiseNode(bcurPos);
				emptyNodeC.SetAlwaysEmpty();
				emptyNodeD.AddConnection(StoneRiseConnection.DiagonalRight, emptyNodeC);

				lastPosition = bcurPos - new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeE = new StoneRiseNode(lastPosition);
				emptyNodeE.SetAlwaysEmpty();
				emptyNodeC.AddConnection(StoneRiseConnection.Horizontal, emptyNodeE);
				
				lastNode = emptyNodeE;
			}


			// Second stage with another trio. Both branches move one column left and get a linking
			// trait when the remembered zoombini shares an attribute with the inner trio's
			// zoombini, or an empty node otherwise. Each branch then gets a connection node and a
			// trait, and the branches join below the traits. Continuing row 6: links at (5, 5) and
			// (5, 7), connections at (4, 5) and (4, 7), traits at (3, 5) and (3, 7), end node at
			// (2, 6).
			if (solvableTrios.Count > 0) {
				// add the next trio to the left of the center
				// as far away from the rightmost node as needed

				ZoombiniSimilarityTrio innerTrio = solvableTrios[0];
				solvableTrios.Remove(innerTrio);

				StoneRiseNode emptyNode = null;
				StoneRiseNode emptyNodeB = null;

				// if the trios match the pre-configured zoombinis, add a trait connection
				centerPosition -= new Vector2(1.0f, 0.0f);
				lastPosition -= new Vector2(1.0f, 0.0f);
				// FindAttributeInCommon picks at random among the shared attributes and returns
				// NONE when there are none, which leaves the empty node in place.
				if (preConfiguredA != null) {
					//make sure creation was successful
					ZoombiniAttributes centerAttribute = FindAttributeInCommon(preConfiguredA, innerTrio._pairA._zoombiniB);
					if (centerAttribute != ZoombiniAttributes.NONE) {
						StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(centerAttribute);
						emptyNodeB = new StoneRiseTraitNode(attributeSymbol, centerPosition);
						centerNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);
					}
				}
				if (preConfiguredB != null) {
					//make sure creation was successful
					ZoombiniAttributes lastAttribute = FindAttributeInCommon(preConfiguredB, innerTrio._pairB._zoombiniB);
					if (lastAttribute != ZoombiniAttributes.NONE) {
						StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(lastAttribute);
						emptyNode = new StoneRiseTraitNode(attributeSymbol, lastPosition);
						lastNode.AddConnection(StoneRiseConnection.Horizontal, emptyNode);
					}
				}
				if (emptyNodeB == null) {
					emptyNodeB = new StoneRiseNode(centerPosition);
					centerNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);
					emptyNodeB.SetAlwaysEmpty();
				}
				if(emptyNode == null) {
					emptyNode = new StoneRiseNode(lastPosition);
					lastNode.AddConnection(StoneRiseConnection.Horizontal, emptyNode);
					emptyNode.SetAlwaysEmpty();
				}


				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode aConnectionNode = new StoneRiseConnectionNode(centerPosition);
				emptyNodeB.AddConnection(StoneRiseConnection.Horizontal, aConnectionNode);

				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseSymbols attributeSymbolB = GetZoombiniSymbolFromAttribute(innerTrio._pairA._commonAttribute);
				StoneRiseTraitNode aTrait = new StoneRiseTraitNode(attributeSymbolB, centerPosition);
				aConnectionNode.AddConnection(StoneRiseConnection.Horizontal, aTrait);

				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode bConnectionNode = new StoneRiseConnectionNode(lastPosition);
				emptyNode.AddConnection(StoneRiseConnection.Horizontal, bConnectionNode);

				lastPosition -= new Vector2(1.0f, 0.0f);
				attributeSymbolB = GetZoombiniSymbolFromAttribute(innerTrio._pairB._commonAttribute);
				StoneRiseTraitNode bTrait = new StoneRiseTraitNode(attributeSymbolB, lastPosition);
				bConnectionNode.AddConnection(StoneRiseConnection.Horizontal, bTrait);

				// Stepping back (1, 1) from the row-above branch lands on the root row one column
				// further left, where both diagonals meet.
				Vector2 end = lastPosition - new Vector2(1, 1);
				StoneRiseConnectionNode endNode = new StoneRiseConnectionNode(end);
				bTrait.AddConnection(StoneRiseConnection.DiagonalLeft, endNode);
				aTrait.AddConnection(StoneRiseConnection.DiagonalRight, endNode);
			}
			else if (solvablePairs.Count > 0){
				ZoombiniSimilarityPair secondPair = solvablePairs[0];
				solvablePairs.Remove(secondPair);

				// add the next trio to the left of the center
				// as far away from the rightmost node as needed

				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeA = new StoneRiseNode(centerPosition);
				centerNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeA);
				emptyNodeA.SetAlwaysEmpty();

				StoneRiseNode emptyNodeB = null;
				lastPosition -= new Vector2(1.0f, 0.0f);
				if (preConfiguredB != null ) {
					ZoombiniAttributes lastAttribute = FindAttributeInCommon(preConfiguredB, secondPair._zoombiniB);
					if(lastAttribute != ZoombiniAttributes.NONE) {
						StoneRiseSymbols attributeSymbolA = GetZoombiniSymbolFromAttribute(lastAttribute);
						emptyNodeB = new StoneRiseTraitNode(attributeSymbolA, lastPosition);
						lastNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);
					}	
				}
				if( emptyNodeB == null ) {
					emptyNodeB = new StoneRiseNode(lastPosition);
					lastNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);
				}


				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode aBNode = new StoneRiseNode(centerPosition);
				emptyNodeA.AddConnection(StoneRiseConnection.Horizontal, aBNode);
				emptyNodeA.SetAlwaysEmpty();

				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeC = new StoneRiseNode(centerPosition);
				aBNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeC);
				aBNode.SetAlwaysEmpty();

				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseConnectionNode bConnectionNode = new StoneRiseConnectionNode(lastPosition);
				emptyNodeB.AddConnection(StoneRiseConnection.Horizontal, bConnectionNode);
				emptyNodeB.SetAlwaysEmpty();

				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseSymbols attributeSymbolB = GetZoombiniSymbolFromAttribute(secondPair._commonAttribute);
				StoneRiseTraitNode bTrait = new StoneRiseTraitNode(attributeSymbolB, lastPosition);
				bConnectionNode.AddConnection(StoneRiseConnection.Horizontal, bTrait);

				Vector2 end = lastPosition - new Vector2(1, 1);
				StoneRiseConnectionNode endNode = new StoneRiseConnectionNode(end);
				bTrait.AddConnection(StoneRiseConnection.DiagonalLeft, endNode);
				emptyNodeC.AddConnection(StoneRiseConnection.DiagonalRight, endNode);
				emptyNodeC.SetAlwaysEmpty();
				bTrait.SetAlwaysEmpty();
			}
			else {
				// Second stage with nothing left to place: both branches are extended with empty
				// nodes, and the end node becomes a connection node only when an excess zoombini
				// is still waiting.
				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeA = new StoneRiseNode(centerPosition);
				centerNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeA);
				
				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeB = new StoneRiseNode(lastPosition);
				lastNode.AddConnection(StoneRiseConnection.Horizontal, emptyNodeB);

				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeC = new StoneRiseNode(centerPosition);
				emptyNodeA.AddConnection(StoneRiseConnection.Horizontal, emptyNodeC);
				emptyNodeA.SetAlwaysEmpty();

				centerPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeD = new StoneRiseNode(centerPosition);
				emptyNodeC.AddConnection(StoneRiseConnection.Horizontal, emptyNodeD);
				emptyNodeC.SetAlwaysEmpty();

				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeE = new StoneRiseNode(lastPosition);
				emptyNodeB.AddConnection(StoneRiseConnection.Horizontal, emptyNodeE);
				emptyNodeB.SetAlwaysEmpty();

				lastPosition -= new Vector2(1.0f, 0.0f);
				StoneRiseNode emptyNodeF = new StoneRiseNode(lastPosition);
				emptyNodeE.AddConnection(StoneRiseConnection.Horizontal, emptyNodeF);
				emptyNodeE.SetAlwaysEmpty();

				// this node is a leftover if the most connected zoombini had to settle
				if (excess.Count != 0) {
					excess.RemoveAt(0);

					Vector2 end = lastPosition - new Vector2(1, 1);
					StoneRiseConnectionNode endNode = new StoneRiseConnectionNode(end);
					emptyNodeF.AddConnection(StoneRiseConnection.DiagonalLeft, endNode);
					emptyNodeD.AddConnection(StoneRiseConnection.DiagonalRight, endNode);
				}
				else {
					Vector2 end = lastPosition - new Vector2(1, 1);
					StoneRiseNode endNode = new StoneRiseNode(end);

					emptyNodeF.AddConnection(StoneRiseConnection.DiagonalLeft, endNode);
					emptyNodeD.AddConnection(StoneRiseConnection.DiagonalRight, endNode);
					endNode.SetAlwaysEmpty();
				}
				emptyNodeD.SetAlwaysEmpty();
				emptyNodeF.SetAlwaysEmpty();
			}
		}
	}

	/// <summary>
	/// With more than five zoombinis, builds one centre structure on row 6: root (8, 6), Node9 (7,
	/// 6), Node10 (6, 6), Node3 (5, 6), Node2 (4, 6), Node4 (3, 6). Branches grown diagonally
	/// around Node3, Node9 and Node4 seat the best-matching zoombinis and record their seats in
	/// leafEntrances; the rest are then seated by growing two-node chains outward from randomly
	/// chosen seats. Five or fewer zoombinis use the level one layout.
	/// </summary>
	private void SetupLevelFour() {
		if (_zoombinis.Count <= 5) {
			SetupLevelOne();
			return;
		}

		ZoombiniSimilarityMap map = new ZoombiniSimilarityMap(_zoombinis);

		//Details for leaves--The key now has the offset from the one connection node to the zoombini
		Dictionary<ZoombiniController, Vector2> leafEntrances = new Dictionary<ZoombiniController, Vector2>();

		// Center Structure Layout
		// Actual Structure:
		//    Form 1                       Form 2
		// Leaf Details    Details Leaf  Leaf  Details 
		//  E <-  C 3  <- Cx 5  <-  D 3 -> Dx 5 ->  F 
		//     /                                \             
		//    /                                  \ 
		//   = Details Details Details      Details Details Details = 
		// The 5 and the 3 represent the core Details for the various structures

		// determine the most connected zoombini
		ZoombiniController MatchingZC1 = map.GetMostConnectedZoombini();

		// need to know their best match right away, so that zoombini can be removed and not affect future pairings
		ZoombiniController MatchingZC2 = null;
		// The most connected zoombini and its strongest match become the two centre zoombinis on
		// Node3 and Node4.
		ZoombiniSimilarityPair bestMatch = map.GetMatchWithMostConnections(MatchingZC1);
		
		// we need the connector to leave the two TZs adjacent so either the most or second most connected zoombini
		if (bestMatch._commonAttribute == ZoombiniAttributes.NONE) {
			// Without a match the second centre zoombini is simply the second most connected; the
			// attribute stays NONE, so Node2 becomes an empty node.
			bestMatch._zoombiniB = map.GetSecondMostConnectedZoombini();
		}
		
		MatchingZC2 = bestMatch._zoombiniB;

		// Center Structure Node Layout
		// Actual Node Structure:
		//       Node 1                         Node 2
		// TZNode1   Node2  Details Details Details TZNode2 
		//        A -> Ax -> C ->    B <-    D <-  H  <-  I
		//     /                                   \             
		//    /                                     \ 
		//   F Node3  Node4   Node5   Node6      Node4  Node5   Node6 
		//           Fx     Fxx   ->    G <-    Jxx   Jx    J 
		
		StoneRiseConnectionNode Node3 = new StoneRiseConnectionNode(new Vector2(LEVEL_FOUR_CENTER_A_COLUMN, LEVEL_FOUR_ROW));
		StoneRiseConnectionNode Node4 = new StoneRiseConnectionNode(new Vector2(LEVEL_FOUR_CENTER_B_COLUMN, LEVEL_FOUR_ROW));
		
		// Node2 sits between the centre nodes at (4, 6).
		Vector2 tmpPos = Node3.Position - new Vector2(1, 0);

		StoneRiseNode Node2 = null;

		if (bestMatch._commonAttribute != ZoombiniAttributes.NONE) {
			StoneRiseSymbols attribute = GetZoombiniSymbolFromAttribute(bestMatch._commonAttribute);
			Node2 = new StoneRiseTraitNode(attribute, tmpPos);
		}
		else {
			Node2 = new StoneRiseNode(tmpPos);
			Node2.SetAlwaysEmpty();
		}

		// Node3, Node2 and Node4 are chained horizontally from right to left.
		Node3.AddConnection(StoneRiseConnection.Horizontal, Node2);
		Node2.AddConnection(StoneRiseConnection.Horizontal, Node4);

		//these will contain 0,1 or 2 at end depending on remaining
		List<ZoombiniController> matchesInCommon = map.FindMatchesInCommon(MatchingZC1, MatchingZC2);
		// Zoombinis that match both centre zoombinis can form a loop that links Node3 and Node4 a
		// second time.
		if (matchesInCommon.Count != 0) {
			ZoombiniSimilarityTrio bestTrioMatch = map.DetermineBestMatchInCommon(MatchingZC1, MatchingZC2, matchesInCommon);
			//I feel this one is growing organically from the center, so we want the more attribute one, bestZoombini1,
			//to grow first, and that'll be listed first. Its match with bestZoombini1 will be listed 2nd.

			ZoombiniController bestZoombini1 = bestTrioMatch._pairA._zoombiniB;
			map.RemoveZoombini(bestZoombini1);
			matchesInCommon.Remove(bestZoombini1);

			// Row-below loop: trait at (5, 5), connection at (4, 4) recorded as a seat, second
			// trait at (4, 5) joining Node4.
			tmpPos = Node3.Position - new Vector2(0, 1);
			Vector2 growPosition = tmpPos - new Vector2(1, 1);

			//Create the first attribute (most shared) from the bestZoombini1 in the pair, on the Fx element
			StoneRiseNode Node6 = CreateTraitConnectorChain(Node3,
												tmpPos,
												growPosition,
												bestTrioMatch._pairA._commonAttribute,
												StoneRiseConnection.DiagonalLeft);

			leafEntrances.Add(bestZoombini1, growPosition);

			//create the second common attribute with bestZoombini1 to the right of that structure (Fxx element)

			StoneRiseSymbols secondAttribute = GetZoombiniSymbolFromAttribute(bestTrioMatch._pairB._commonAttribute);
			tmpPos -= new Vector2(1, 0);
			StoneRiseTraitNode Node7 = new StoneRiseTraitNode(secondAttribute, tmpPos);
			Node6.AddConnection(StoneRiseConnection.DiagonalRight, Node7);
			Node7.AddConnection(StoneRiseConnection.DiagonalRight, Node4);

			// repeat the critical steps
			if (matchesInCommon.Count != 0) {
				bestTrioMatch = map.DetermineBestMatchInCommon(MatchingZC1, MatchingZC2, matchesInCommon);
				ZoombiniController bestZoombini2 = bestTrioMatch._pairA._zoombiniB;
				map.RemoveZoombini(bestZoombini2);
				matchesInCommon.Remove(bestZoombini2);
				
				//Upper leaf connection node. Offset by 2 spaces, and 1 blank space
				tmpPos = Node3.Position - new Vector2(0,-1);
				growPosition = tmpPos- new Vector2(1, -1);  //+1 in opposite direction
				StoneRiseNode Node5 = CreateTraitConnectorChain(Node3,
					                                          tmpPos,
					                                          growPosition,
					                                          bestTrioMatch._pairA._commonAttribute,
					                                          StoneRiseConnection.DiagonalRight);
				
				leafEntrances.Add(bestZoombini2, growPosition);
				
				//add the empty connection, and then attach it to the second
				secondAttribute = GetZoombiniSymbolFromAttribute(bestTrioMatch._pairB._commonAttribute);
				// Here an Invalid symbol skips the closing trait, leaving the upper loop unjoined
				// to Node4.
				if (secondAttribute != StoneRiseSymbols.Invalid) {
					tmpPos += new Vector2(-1, 0);
					StoneRiseTraitNode Node8 = new StoneRiseTraitNode(secondAttribute, tmpPos);
					Node5.AddConnection(StoneRiseConnection.DiagonalLeft, Node8);
					
					//Return to centralized position, and last link to Node4
					Node8.AddConnection(StoneRiseConnection.DiagonalLeft, Node4);
				}
			}
		}

		//create the root node, and the two elements leading up to it
		StoneRiseNode Node9 = null;
		ZoombiniController bestZoombini3 = null;
			
		//Edit the position to the right most position, incrementing the left elements
		tmpPos = Node3.Position + new Vector2(2, 0);
		
		ZoombiniSimilarityPair bestMatch2= map.GetMatchWithMostConnections(MatchingZC1, MatchingZC2);
		
		//We know a match must exist since BestMatch is pre-set to contain a second most connected zombini.
		//The other zombini must have at least one remaining connection as it is the second connected in our total graph.
		if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
			// With a match, Node9 is a connection node for a third centre zoombini and Node10
			// carries the shared trait; without one, both are always-empty nodes.
			Node9 = new StoneRiseConnectionNode(tmpPos);
			
			Vector2 grabPos = tmpPos + new Vector2(-1,0);
			
			StoneRiseSymbols trait = GetZoombiniSymbolFromAttribute(bestMatch2._commonAttribute);
			StoneRiseTraitNode Node10 = new StoneRiseTraitNode(trait, grabPos);
			Node9.AddConnection(StoneRiseConnection.Horizontal, Node10);
			
			Node10.AddConnection(StoneRiseConnection.Horizontal, Node3);
			
			bestZoombini3 = bestMatch2._zoombiniB;
		}
		else {
			Node9 = new StoneRiseNode(tmpPos);
			Node9.SetAlwaysEmpty();

			Vector2 grabPos = tmpPos + new Vector2(-1,0);
			StoneRiseNode Node10 = new StoneRiseNode(grabPos);
			Node10.SetAlwaysEmpty();
			Node9.AddConnection(StoneRiseConnection.Horizontal, Node10);

			Node10.AddConnection(StoneRiseConnection.Horizontal, Node3);
		}

		// The root sits at (8, 6), the right-most tile of an even row, and is the only root added
		// in level four.
		Vector2 rootPosition = tmpPos + new Vector2(1,0);

		StoneRiseNode rootNode = new StoneRiseNode(rootPosition);
		rootNode.AddConnection(StoneRiseConnection.Horizontal, Node9);
		rootNode.SetAlwaysActive();
		StoneRiseGrid.AddRootNode(rootNode);

		// Around Node9 a copy of the map without the second centre zoombini looks for zoombinis
		// matching both the first and the third. On the row-below side that gives a trait at (7,
		// 5), a seat at (6, 4) and a trait at (6, 5) that joins Node3.
		if (bestZoombini3 != null) {
			//Grow the first attribute out of Node 9
			ZoombiniSimilarityMap smallMap = new ZoombiniSimilarityMap(map);
			smallMap.RemoveZoombini(MatchingZC2);

			matchesInCommon = smallMap.FindMatchesInCommon(MatchingZC1, bestZoombini3);
			//these will contain 0,1 or 2 at end depending on remaining
			if (matchesInCommon.Count != 0) {
				// Could have 0, 1, or 2 matches in common here.
				// Need to have this defined by MatchingZC1,MatchingZC2 order, and then ordered by best

				ZoombiniSimilarityTrio bestTrioMatch = smallMap.DetermineBestMatchInCommon(MatchingZC1, bestZoombini3, matchesInCommon);
				//I feel this one is growing organically from the center, so we want the more attribute one, bestZoombini1,
				//to grow first, and that'll be listed first. Its match with bestZoombini1 will be listed 2nd.

				//Create the first attribute, using tmpPos as a temp vector
				Vector2 tmpPos2 = Node9.Position;
				tmpPos = tmpPos2 + new Vector2(0, -1);

				ZoombiniController bestZoombini1 = bestTrioMatch._pairA._zoombiniB;
				map.RemoveZoombini(bestZoombini1);  //remove from master list too
				
				StoneRiseSymbols attribute = GetZoombiniSymbolFromAttribute(bestTrioMatch._pairB._commonAttribute);
				StoneRiseTraitNode Node12 = new StoneRiseTraitNode(attribute, tmpPos);
				Node9.AddConnection(StoneRiseConnection.DiagonalLeft, Node12);
				
				tmpPos += new Vector2(-1, -1);
				StoneRiseConnectionNode Node13 = new StoneRiseConnectionNode(tmpPos);
				Node12.AddConnection(StoneRiseConnection.DiagonalLeft, Node13);
				
				leafEntrances.Add(bestZoombini1, tmpPos);

				tmpPos += new Vector2(0, 1);
				attribute = GetZoombiniSymbolFromAttribute(bestTrioMatch._pairA._commonAttribute);
				StoneRiseTraitNode Node14 = new StoneRiseTraitNode(attribute, tmpPos);
				Node13.AddConnection(StoneRiseConnection.DiagonalRight, Node14); 

				Node14.AddConnection(StoneRiseConnection.DiagonalRight, Node3);
				
			}
			else {
				smallMap.RemoveZoombini(MatchingZC1);
				bestMatch2 = smallMap.GetMatchWithLeastConnections(bestZoombini3);
				if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
					//Create the first attribute, using tmpPos as a temp vector
					Vector2 tmpPos2 = Node9.Position;
					tmpPos = tmpPos2 + new Vector2(0, -1);
					
					//Removing second zoombini from the match, we have less of a spacial position
					//to judge their relations around, so we will depend on the previous removal of bestZC1
					StoneRiseSymbols attribute = GetZoombiniSymbolFromAttribute(bestMatch2._commonAttribute);
					StoneRiseTraitNode Node12 = new StoneRiseTraitNode(attribute, tmpPos);
					Node9.AddConnection(StoneRiseConnection.DiagonalLeft, Node12);
					
					tmpPos += new Vector2(-1, -1);
					StoneRiseConnectionNode Node13 = new StoneRiseConnectionNode(tmpPos);
					Node12.AddConnection(StoneRiseConnection.DiagonalLeft, Node13);

					leafEntrances.Add(bestMatch2._zoombiniB, tmpPos);

					map.RemoveZoombini(bestMatch2._zoombiniB);
				}
			}

			// Repeat with right side
			smallMap = new ZoombiniSimilarityMap(map);
			smallMap.RemoveZoombini(MatchingZC2);
			
			matchesInCommon = smallMap.FindMatchesInCommon(MatchingZC1, bestZoombini3);
			//these will contain 0,1 or 2 at end depending on remaining
			if (matchesInCommon.Count != 0) {
				// Could have 0, 1, or 2 matches in common here.
				// Need to have this defined by MatchingZC1,MatchingZC2 order, and then ordered by best
				
				ZoombiniSimilarityTrio bestTrioMatch = map.DetermineBestMatchInCommon(MatchingZC1, bestZoombini3, matchesInCommon);
				//I feel this one is growing organically from the center, so we want the more attribute one, bestZoombini1,
				//to grow first, and that'll be listed first. Its match with bestZoombini1 will be listed 2nd.
				
				//Create the first attribute, using tmpPos as a temp vector
				Vector2 tmpPos2 = Node9.Position;
				tmpPos = tmpPos2 + new Vector2(0, 1);
				Vector2 lowerPos = tmpPos + new Vector2(-1, 1);
				
				StoneRiseNode Node15 = CreateTraitConnectorChain(Node9,
				                                                           tmpPos,
				                                                           lowerPos,
				                                                           bestTrioMatch._pairB._commonAttribute,
				                                                           StoneRiseConnection.DiagonalRight);
				
				ZoombiniController bestZoombini1 = bestTrioMatch._pairA._zoombiniB;
				map.RemoveZoombini(bestZoombini1);  //remove from master list too

				leafEntrances.Add(bestZoombini1, lowerPos);
				
				lowerPos += new Vector2(0, -1);
				StoneRiseSymbols attribute = GetZoombiniSymbolFromAttribute(bestTrioMatch._pairA._commonAttribute);
				StoneRiseTraitNode Node16 = new StoneRiseTraitNode(attribute, lowerPos);
				Node15.AddConnection(StoneRiseConnection.DiagonalLeft, Node16);

				Node16.AddConnection(StoneRiseConnection.DiagonalLeft, Node3);
				
			}
			else {
				// With no common match the row-above side again gets only a single trait and seat,
				// at (7, 7) and (6, 8).
				StoneRiseSymbols attribute;
				smallMap.RemoveZoombini(MatchingZC1);
				bestMatch2 = smallMap.GetMatchWithLeastConnections(bestZoombini3);
				if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
					//Create the first attribute, using tmpPos as a temp vector
					Vector2 tmpPos2 = Node9.Position;
					tmpPos = tmpPos2 + new Vector2(0, 1);
					
					attribute = GetZoombiniSymbolFromAttribute(bestMatch2._commonAttribute);
					StoneRiseTraitNode Node15 = new StoneRiseTraitNode(attribute, tmpPos);
					Node9.AddConnection(StoneRiseConnection.DiagonalRight, Node15);

					tmpPos += new Vector2(-1, 1);
					StoneRiseConnectionNode Node16 = new StoneRiseConnectionNode(tmpPos);
					Node15.AddConnection(StoneRiseConnection.DiagonalRight, Node16);

					leafEntrances.Add(bestMatch2._zoombiniB, tmpPos);

					map.RemoveZoombini(bestMatch2._zoombiniB);
				}
			}

			// The third centre zoombini leaves the map, so the Node4 branches below cannot match
			// it.
			map.RemoveZoombini(bestZoombini3);
		}

		// grow leaves from the second center node
		bestMatch2 = map.GetMatchWithMostConnections(MatchingZC2, MatchingZC1);
		// Up to three branches off Node4 at (3, 6): row below (trait (3, 5), seat (2, 4)),
		// horizontal (trait (2, 6), seat (1, 6)) and row above (trait (3, 7), seat (2, 8)). Each
		// matched zoombini is removed first, so the next call finds a different one.
		if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
			map.RemoveZoombini(bestMatch2._zoombiniB);
			Vector2 traitPos = Node4.Position + new Vector2(0, -1);
			Vector2 leafPos = traitPos + new Vector2(-1, -1);
			leafEntrances.Add(bestMatch2._zoombiniB, leafPos);
			CreateTraitConnectorChain(Node4, traitPos, leafPos, bestMatch2._commonAttribute, StoneRiseConnection.DiagonalLeft);
		}

		bestMatch2 = map.GetMatchWithMostConnections(MatchingZC2, MatchingZC1);
		if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
			map.RemoveZoombini(bestMatch2._zoombiniB);
			Vector2 traitPos = Node4.Position + new Vector2(-1, 0);
			Vector2 leafPos = traitPos + new Vector2(-1, 0);
			leafEntrances.Add(bestMatch2._zoombiniB, leafPos);
			CreateTraitConnectorChain(Node4, traitPos, leafPos, bestMatch2._commonAttribute, StoneRiseConnection.Horizontal);
		}

		bestMatch2 = map.GetMatchWithMostConnections(MatchingZC2, MatchingZC1);
		if (bestMatch2._commonAttribute != ZoombiniAttributes.NONE) {
			map.RemoveZoombini(bestMatch2._zoombiniB);
			Vector2 traitPos = Node4.Position + new Vector2(0, 1);
			Vector2 leafPos = traitPos + new Vector2(-1, 1);
			leafEntrances.Add(bestMatch2._zoombiniB, leafPos);
			CreateTraitConnectorChain(Node4, traitPos, leafPos, bestMatch2._commonAttribute, StoneRiseConnection.DiagonalRight);
		}

		//Remove our MatchinNodes, and addittional Trait Nodes from the list
		map = new ZoombiniSimilarityMap(_zoombinis);

		// none of these can go in any of the second form connections
		map.RemoveZoombini(MatchingZC1);
		
		// The fill-in map holds every zoombini except the centre ones; seated zoombinis stay in it
		// so each can still be matched when its own seat is grown from.
		map.RemoveZoombini(MatchingZC2);
		
		if (bestZoombini3 != null) {
			map.RemoveZoombini(bestZoombini3);
		}

		// We're going to fill in the rest sequentially, leaving no similarity paths connected
		List<ZoombiniController> available = map.GetZoombiniControllers();

		// Only zoombinis without a seat remain to be placed.
		foreach (ZoombiniController key in leafEntrances.Keys) {
			available.Remove(key);
		}

		// Each pass takes one random seat and grows two nodes away from row 6: a seat at (2, 4)
		// grows to (2, 3) and then (1, 2). A matching zoombini there gets a trait and a new seat;
		// otherwise a random unplaced zoombini gets an empty node and a seat. Either way the used
		// seat is retired.
		while (available.Count > 0) {
			// supply a new map with the remaining Zombinis for matching
			ZoombiniSimilarityMap minimapA = new ZoombiniSimilarityMap(map);

			List<ZoombiniController> keys = new List<ZoombiniController>(leafEntrances.Keys);
			// With no seats left nothing more can be grown, so any remaining zoombinis get no
			// node.
			if (keys.Count == 0) {
				break;
			}
			int entranceIndex = UnityEngine.Random.Range(0, keys.Count);
			ZoombiniController zc = keys[entranceIndex];		// can be the same zoombini twice

			Vector2 nodePosition = leafEntrances[zc];
			int yDirection = GetLevelFourLeafYDirection((int)nodePosition.y);
			
			Vector2 nextNodePosition = nodePosition + new Vector2(0, yDirection);
			Vector2 finalNodePosition = nextNodePosition + new Vector2(-1, yDirection);

			// handle the YData for out of bounds leaves on top and bottom
			if (StoneRiseGrid.Instance.GetTile(nextNodePosition) == null
				|| StoneRiseGrid.Instance.GetTile(finalNodePosition) == null) {

				// A seat whose next two tiles fall outside the grid is retired without growing
				// anything.
				leafEntrances.Remove(zc);
				map.RemoveZoombini(zc);

				continue;
			}

			// The copied map keeps only this seat's zoombini and unseated zoombinis, so a match
			// can only name someone still without a seat.
			foreach (ZoombiniController zomForRemove in keys) {
				if (zomForRemove != zc) {
					minimapA.RemoveZoombini(zomForRemove);
				}
			}


			bool MoreSimilaritiesExist = minimapA.MoreSimilaritiesExist();
			bool trioGenerated = false;
			if ( MoreSimilaritiesExist ) {
				ZoombiniSimilarityPair bestMatch4 = minimapA.GetMatchWithLeastConnections(zc);

				if (bestMatch4._commonAttribute != ZoombiniAttributes.NONE) {
					StoneRiseNode attachPoint = StoneRiseGrid.GetNodeAt(nodePosition);

					// always create an attribute node and move to the next one
					StoneRiseConnection direction = GetConnectionDirection(yDirection);
					StoneRiseNode lastTrait = CreateTraitConnectorChain(attachPoint, nextNodePosition, finalNodePosition, bestMatch4._commonAttribute, direction);

					ZoombiniController matchingZombini = bestMatch4._zoombiniB;
					// The matched zoombini's new connection node becomes a seat that a later pass
					// can grow from.
					leafEntrances.Add(matchingZombini, lastTrait.Position);
					available.Remove(matchingZombini);
					trioGenerated = true;
				}
			}

			// after getting the best pair attributes, decide if we should add another pairing or empty node
			// if less zombinis remain than leaves or if no match could be found, make an empty node
			if (MoreSimilaritiesExist == false || trioGenerated == false) {
				// The loop condition guarantees available is non-empty here, because a zoombini is
				// removed earlier in a pass only when a trio was generated.
				int rand = UnityEngine.Random.Range(0, available.Count);
				ZoombiniController otherZoombini = available[rand];

				StoneRiseNode attachPoint = StoneRiseGrid.GetNodeAt(nodePosition);

				StoneRiseConnection direction = GetConnectionDirection(yDirection);

				StoneRiseNode emptyNode = new StoneRiseNode(nextNodePosition);
				emptyNode.SetAlwaysEmpty();
				attachPoint.AddConnection(direction, emptyNode);

				StoneRiseConnectionNode lastNode = new StoneRiseConnectionNode(finalNodePosition);
				emptyNode.AddConnection(direction, lastNode);

				leafEntrances.Add(otherZoombini, lastNode.Position);
				available.Remove(otherZoombini);
			}

			// Each seat is used once: it leaves leafEntrances and its zoombini leaves the fill-in
			// map.
			leafEntrances.Remove(zc);
			map.RemoveZoombini(zc);
		}
	}

	/// <summary>
	/// Adds a trait node at traitCoord and a connection node at connectorCoord, both linked in the
	/// same direction, and returns the connection node so that callers can chain more nodes or
	/// record it as a seat.
	/// </summary>
	private StoneRiseNode CreateTraitConnectorChain(StoneRiseNode baseNode,
                                                   Vector2 traitCoord,
                                                   Vector2 connectorCoord,
	                                               ZoombiniAttributes attribute,
	                                               StoneRiseConnection direction) {

		StoneRiseSymbols attributeSymbol = GetZoombiniSymbolFromAttribute(attribute);
		StoneRiseTraitNode trait = new StoneRiseTraitNode(attributeSymbol, traitCoord);
		baseNode.AddConnection(direction, trait);
		
		StoneRiseConnectionNode lastNode = new StoneRiseConnectionNode(connectorCoord);
		trait.AddConnection(direction, lastNode);

		return lastNode;
	}

	/// <summary>
	/// Rows below 6 grow down (-1), while row 6 and above grow up (+1); a seat at y 4 gives -1 and
	/// one at y 6 gives 1.
	/// </summary>
	private int GetLevelFourLeafYDirection(int yPosition) {
		if (yPosition < LEVEL_FOUR_ROW) {
			return -1;
		}
		else {
			return 1;
		}
	}

	/// <summary>
	/// Negative goes DiagonalLeft and positive goes DiagonalRight; only a direction of 0 gets
	/// Horizontal.
	/// </summary>
	private StoneRiseConnection GetConnectionDirection(int yDirection) {
		if (yDirection < 0) {
			return StoneRiseConnection.DiagonalLeft;
		}
		else if (yDirection > 0) {
			return StoneRiseConnection.DiagonalRight;
		}

		return StoneRiseConnection.Horizontal;
	}

	/// <summary>
	/// Compares the trait values of the first four ZoombiniAttributes values and returns one of the
	/// equal ones at random, or NONE when none match; two calls on the same pair can return
	/// different attributes.
	/// </summary>
	private ZoombiniAttributes FindAttributeInCommon(ZoombiniController zc1, ZoombiniController zc2) {
		List<ZoombiniAttributes> matches = new List<ZoombiniAttributes>();

		for (int att = 0; att < 4; att++) {
			ZoombiniAttributes attribute = (ZoombiniAttributes)att;
			
			int trait = zc1.Data.GetTraitValue(attribute);
			int nextTrait = zc2.Data.GetTraitValue(attribute);
			
			if (trait == nextTrait) {
				matches.Add(attribute);
			}
		}

		ZoombiniAttributes output;

		if (matches.Count != 0) {
			int attributeIndex = UnityEngine.Random.Range(0, matches.Count);

			output = matches[attributeIndex];
		}
		else {
			output = ZoombiniAttributes.NONE;
		}

		return output;
	}
	#endregion

	/// <summary>
	/// Re-traverses the whole grid after every pick-up and drop so that powered state follows the
	/// current seating.
	/// </summary>
	private void RefreshGrid() {
		StoneRiseGrid.TraverseNodes();
	}

	/// <summary>
	/// Shows the arrow as soon as any tile is powered and hides it when none are.
	/// </summary>
	private void UpdateArrowState() {
		bool shouldBeOn = _poweredGridTiles != 0;
		if (shouldBeOn) {
			if (!_arrowOn) {
				HUDController.Instance.EnableArrow(true);
				_arrowOn = true;
			}
		}
		else {
			if (_arrowOn) {
				HUDController.Instance.EnableArrow(false);
				_arrowOn = false;
			}
		}
	}

	/// <summary>
	/// Row 3 gives (9, 3) and row 4 gives (8, 4), because odd rows have one more tile.
	/// </summary>
	private Vector2 GetRightMostGridPoint(int row) {
		if (row % 2 == 1) {
			return new Vector2(ODD_ROW_TILES, row);
		}
		else {
			return new Vector2(EVEN_ROW_TILES, row);
		}
	}

	/// <summary>
	/// The foot value indexes the five-entry animation set list directly, so a value outside 0 to 4
	/// throws.
	/// </summary>
	private string GetAnimationSetFromFoot(int footValue) {
		return _animationSetNames[footValue];
	}

	/// <summary>
	/// Plays a fly-up animation chosen by the zoombini's feet; its callback moves the zoombini to a
	/// point offset 1352 in y from its intro slot and plays the matching landing animation, and
	/// dragging comes back only when the landing finishes.
	/// </summary>
	private void PlayZoombiniRejectAnimation(ZoombiniController zc) {
		CustomZoombiniAnimationSync flyUpInstance = new CustomZoombiniAnimationSync();
		flyUpInstance.SetSyncedZoombiniController(zc);
		int footValue = flyUpInstance.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);
		flyUpInstance.SetAnimationBeginFrameName("fly_up");
		flyUpInstance.LoadDataForAnimation(animationSetName, "fly_up");

		// Runs after the fly-up; it restores the default sort layer before the zoombini reappears
		// over its slot.
		Action flyUpCallback = delegate {
			int index = _introGroup.GetIndexOfController(zc);
			Vector3 slot = _introGroup.GetSlotPosition(index);
			
			zc.ReturnToDefaultSortLayer();
			zc.transform.position = new Vector3(slot.x, slot.y + 1352.0f,
			                                    zc.transform.position.z);

			CustomZoombiniAnimationSync landInstance = new CustomZoombiniAnimationSync();
			landInstance.SetSyncedZoombiniController(zc);
			landInstance.SetAnimationBeginFrameName("land");
			// The foot value is read again from the fly-up sync object and reused for the landing
			// set.
			footValue = flyUpInstance.GetSyncedZoombiniFootValue();
			animationSetName = GetAnimationSetFromFoot(footValue);
			landInstance.LoadDataForAnimation(animationSetName, "land");

			Action landCallback = delegate {
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
				zc.SetOrientation(Orient.RIGHT);
				// Undoes the Draggable = false set when the drop was rejected.
				zc.Draggable = true;
			};

			CustomAnimationUpdate.StartCustomAnimationUpdateObject(landInstance, 15, landCallback);
		};

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(flyUpInstance, 15, flyUpCallback);
	}

	#region static functions
	/// <summary>
	/// Any column type other than Two or Three falls back to the first tile top sprite.
	/// </summary>
	public static Sprite GetTileSprite(StoneRiseColumnTypes type) {
		switch (type) {
		case StoneRiseColumnTypes.One:
		default:
			return _instance._tileTop1;
		case StoneRiseColumnTypes.Two:
			return _instance._tileTop2;
		case StoneRiseColumnTypes.Three:
			return _instance._tileTop3;
		}
	}

	/// <summary>
	/// Mirrors GetTileSprite for column sprites, with the same fallback to the first.
	/// </summary>
	public static Sprite GetColumnSprite(StoneRiseColumnTypes type) {
		switch (type) {
		case StoneRiseColumnTypes.One:
		default:
			return _instance._column1;
		case StoneRiseColumnTypes.Two:
			return _instance._column2;
		case StoneRiseColumnTypes.Three:
			return _instance._column3;
		}
	}

	/// <summary>
	/// Inverse of GetZoombiniSymbolFromAttribute; any symbol outside the four attribute symbols
	/// gives NONE.
	/// </summary>
	public static ZoombiniAttributes GetZoombiniAttributeFromSymbol(StoneRiseSymbols symbol) {
		switch (symbol) {
		case StoneRiseSymbols.Eyes:
			return ZoombiniAttributes.EYES;

		case StoneRiseSymbols.Nose:
			return ZoombiniAttributes.NOSE;

		case StoneRiseSymbols.Feet:
			return ZoombiniAttributes.FEET;

		case StoneRiseSymbols.Hair:
			return ZoombiniAttributes.HAIR;

		default:
			return ZoombiniAttributes.NONE;
		}
	}

	/// <summary>
	/// Turns a shared attribute into the symbol shown on a trait node; NONE and any other value
	/// give Invalid.
	/// </summary>
	public static StoneRiseSymbols GetZoombiniSymbolFromAttribute(ZoombiniAttributes attribute) {
		switch (attribute) {
		case ZoombiniAttributes.EYES:
			return StoneRiseSymbols.Eyes;

		case ZoombiniAttributes.NOSE:
			return StoneRiseSymbols.Nose;

		case ZoombiniAttributes.FEET:
			return StoneRiseSymbols.Feet;

		case ZoombiniAttributes.HAIR:
			return StoneRiseSymbols.Hair;

		default:
			return StoneRiseSymbols.Invalid;
		}
	}

	/// <summary>
	/// Adds a signed amount to the powered count that Update and UpdateArrowState read.
	/// </summary>
	public static void AdjustPoweredTileCount(int amount) {
		_instance._poweredGridTiles += amount;
	}

	/// <summary>
	/// Plays only if neither power sound has played yet this frame, so the first power change in a
	/// frame decides which sound is heard.
	/// </summary>
	public static void PlayPowerOnSound() {
		if (!_instance._poweredOnSoundPlayedThisFrame && !_instance._poweredOffSoundPlayedThisFrame) {
			SecondaryAudioController.PlayResource(TILE_POWERED_ON_SOUND_PATH);
			_instance._poweredOnSoundPlayedThisFrame = true;
		}
	}

	/// <summary>
	/// Same rule as PlayPowerOnSound: blocked by either flag and sets its own flag.
	/// </summary>
	public static void PlayPoweredOffSound() {
		if (!_instance._poweredOffSoundPlayedThisFrame && !_instance._poweredOnSoundPlayedThisFrame) {
			SecondaryAudioController.PlayResource(TILE_POWERED_DOWN_SOUND_PATH);
			_instance._poweredOffSoundPlayedThisFrame = true;
		}
	}
	#endregion
}
