using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Controller for the Toads Puzzle Scene
/// </summary>
public class ToadsController : ModuleControllerBase {
	#region Inspector Variables
	[SerializeField]
	private ToadsData _gridDataFile;									// Collection of Grid Configurations

	[SerializeField]
	private ToadsTileGridView _gridView;								// GridView instance

	[SerializeField]
	private List<ToadController> _toadControllers;                      // Instances of Toad Controllers

	[SerializeField]
	private List<CrabController> _crabControllers;                      // Instances of Crab Controllers

	// Destination Groups
	[SerializeField] private DestinationGroup _zmbIntroDestinationGroup;		// Starting Dest
	[SerializeField] private DestinationGroup _zmbExitDestinationGroup;			// Exit Destination
	[SerializeField] private DestinationGroup _zmbOffScreenDestinationGroup;	// Off screen destination
	
	// Prefabs/GameObjects
	[SerializeField] private GameObject _zoombiniSpawnPoint;                // Spawnpoint for Zoombiniss
	[SerializeField] private GameObject _toadJumpToPoint;					// Transform for toad to move to when they mount a zoombini
	[SerializeField] private GameObject _toadReturnToShore;                 // Transform for toad to move to when return to shore
	[SerializeField] private GameObject _toadJumpToWater;                   // Transform for toad to move to when they jump off the zoombini

	// Animation Curves
	[SerializeField] public AnimationCurve _zmbLerpBounce;					// Slight bounce that followes zoombini when it is zooming down the path 
	[SerializeField] public AnimationCurve _zmbJumpBounce;					// Bounce curve for zoombini jumping off toad
	#endregion

	public const int GRID_SIZE = 11;
	public const int NUM_TILES_PER_GRID = 144;
	/// <summary>
	/// 12 * 12 = 144 tiles per grid.
	/// </summary>
	public const int NUM_TILES_PER_GRID_LENGTH = 12;

	#region Private Consts
	private const int MAX_LILY = 4;
	private const int MAX_FLOWER = 3;
	private const int MAX_COLOR = 5;
	private const int LVL_23_WAND_USES = 34;
	private const int LVL_4_WAND_USES = 24;
	private const int LVL_3_CRAB_START_PTS = 2;
	private const int LVL_4_CRAB_START_PTS = 3;
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	private const float CRAB_ADD_DELAY_LVL_3 = 10f;
	private const float CRAB_ADD_DELAY_LVL_2 = 20f;
	private const int CRAB_START_PTS_LVL_3 = 3;
	private const int CRAB_START_PTS_LVL_2 = 2;
	private const int TILE_SWAP_COUNT_LVL_3 = 10;
	private const int TILE_SWAP_COUNT_LVL_2 = 7;
	private const int TILE_SWAP_COUNT_LVL_1 = 5;
	#endregion

	#region Properties
	public static ToadsTileGrid LilyGrid {					// Property for Lily Grid on Active Loading Grid
		get { return _instance._workingLilyGrid; }
	}
	public static ToadsTileGrid FlowerGrid {				// Property for Flower Grid on Active Loading Grid
		get { return _instance._workingFlowerGrid; }
	}
	public static ToadsTileGrid ColorGrid {					// Property for Color Grid on Active Loading Grid
		get { return _instance._workingColorGrid; }
	}
	public static bool IsWandActive {						// Property to determine if the wand is active in controller state
		get { return _instance._isWandModeActive; }
	}
	public static List<Zoombini> PuzzleZoombinis {			// Static access to Puzzle Zoombinis
		get {
			// Loaded on first access, so LoadZoombinis and PrepareLevel see the same list.
			if (_instance._zoombinis == null) {
				_instance._zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);	// Get Zoombinis for the puzzle
			}
			return _instance._zoombinis;
		}
	}
	public static GameObject ToadJumpToPoint {			// Static access and instance variable to same variable name
		get { return _instance._toadJumpToPoint; }
	}
	public static GameObject ToadReturnToShore {		// Static access and instance variable to same variable name
		get { return _instance._toadReturnToShore; } 
	}
	public static GameObject ToadJumpToWater {			// Static access and instance variable to same variable name
		get { return _instance._toadJumpToWater; }
	}
	public static bool IsLevelStarted {					// True if tutorial has ended or no tutorial was played
		get { return _instance._isLevelStarted; }
	}
	#endregion

	#region Private Variables

	private int _remainingWandTurns = 30;             // Count of actions a player can take in the level

	[SerializeField]
	private int _totalWandTurns = 32;                             // Count of actions a player can take in the level

    float _nextCrabTime = 0f;               // Next Crab Time

	// Common private objects
	private static ToadsController _instance;							// Static instance variable
	private List<MathfEx.IntVector2> _crabStartLocations;				// Points for crabs to start from
	private bool _puzzleDone;											// True if puzzle is done 
	private List<CrabController> _availableCrabs;						// Available Crabs
	private List<Zoombini> _zoombinis;									// Zoombinis for level
	private List<ZoombiniController> _zoombiniControllers;				// Zoombini Controllers 
	private bool _isLevelStarted;										// True when level is actully started
	private EventSequencer _mainEventSequencer;							// Sequencer to play animations

	// Toad Fairy Mode variables
	private bool _isWandModeActive = false;								// Flag to determine if wand mode is active
	private ToadsTileGrid _workingLilyGrid;								// Grid for lilies
	private ToadsTileGrid _workingFlowerGrid;							// Grid for flowers
	private ToadsTileGrid _workingColorGrid;							// Grid for colors
	private ToadsTileGrid _crabGrid;                                    // Grid for crabs
	private int _crabPathCount = 0;                                     // Number of crabs on a grid

	//ZoombiniPrefs
	List<int> _toadPaths;
	List<int> _nonToadPaths;
	#endregion

	/// <summary>
	/// Initialize static instance and intialize object
	/// </summary>
	void Start() {
		// _instance is set only in the main scene; every static member here dereferences it and
		// throws a NullReferenceException if it is not set.
		if (CheckForMainScene()) {                              // Load initialize controlller if this is the main game scene
			_instance = this;                                   // shared instance
			LoadZoombinis();                                    // Load Zoombinis for level

			_mainEventSequencer = EventSequencer.GetNewSequencer();
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow; // Listen for arrow click	
		}
	}

	/// <summary>
	/// Called when the scene changes, clean up references
	/// </summary>
	void OnDestroy() {
		if (HUDController.Instance != null) {
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
		// Cleared so the static accessors do not reach a destroyed controller.
		_instance = null;
	}

	/// <summary>
	/// Make trip to next scene when zoombini is dropped
	/// </summary>
	protected override void Update() {
		// The arrow stays enabled once any zoombini reaches the exit group or the puzzle is done.
		if (_zmbExitDestinationGroup.CountFilledSlots() > 0 || _puzzleDone) {
			HUDController.Instance.EnableArrow(true);
		} else {
			HUDController.Instance.EnableArrow(false);
		}
		if (_isLevelStarted) {              // Only move crabs after movement has begun
			AddCrabToGrid();
		}
		base.Update();
	}

	/// <summary>
	/// Add a crab back to the available crab list
	/// </summary>
	/// <param name="cc"></param>
	public static void AddCrabToAvailable(CrabController cc) {
		// The list exists only after PrepareCrabs, which runs only on levels 2 and 3.
		_instance._availableCrabs.Add(cc);
	}

	/// <summary>
	/// Helper function to introduce crabs into grid
	/// </summary>
	private void AddCrabToGrid() {
        if (DataManager.Instance.CurrentPuzzleLevel == 2 || DataManager.Instance.CurrentPuzzleLevel == 3) {
            if (Time.time > _nextCrabTime && ToadsFairyModeController.CanMove) {
                MathfEx.IntVector2 loc;
                if (_availableCrabs.Count == 0)  // No Crabs to activate, return
                    return;
				// Get the first crab in the list
				CrabController c = _availableCrabs[0];
				// Remove it from the list
				_availableCrabs.Remove(c);

                if (DataManager.Instance.CurrentPuzzleLevel == 3) {
                    // Cycles through the cached start cells, so level 3 needs at least 3 of them
                    // and level 2 at least 2, which matches the counts kept above.
                    loc = _crabStartLocations[_crabPathCount % 3];
                } else {
                    loc = _crabStartLocations[_crabPathCount % 2];
                }

                _crabPathCount++;

				// Move the crab to the start position off screen and play the emerge 
				// animation. On start of movement, set the tile movement controller
				// to navigate the grid
                c.transform.position = GetTileWorldPosition(loc.x, 0);
                c.PlayEmerge(() => {
                    ToadsTileMovementController.StartGridNavigation(c, loc.x, 0);
                });

                // Level 3 brings crabs about every 10 seconds, level 2 brings crabs about every 20 seconds
                if (DataManager.Instance.CurrentPuzzleLevel == 3) {
                    // A random offset in [-2, 2] gives 8 to 12 seconds here and 18 to 22 seconds
                    // on level 2.
                    _nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_3 + UnityEngine.Random.Range(-2f, 2f);   
                } else {
                    _nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_2 + UnityEngine.Random.Range(-2f, 2f); 
                }
			}
		}
	}

	/// <summary>
	/// Load Zoombinis into scene with starting destination
	/// </summary>
	protected void LoadZoombinis() {
		_zoombiniControllers = new List<ZoombiniController>();
		for (int i = 0; i < PuzzleZoombinis.Count; i++) {
			GameObject obj = Resources.Load("Main/ZoombiniController") as GameObject;
			var zmb = GameObject.Instantiate(obj).GetComponent<ZoombiniController>();
			zmb.gameObject.transform.parent = this.gameObject.transform;
			zmb.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
			Zoombini zd = PuzzleZoombinis[i];
			zmb.InitWithData(zd);
			zmb.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			_zmbIntroDestinationGroup.AddToNextAvailable(zmb);
			// The last 3 zoombinis walk in and the rest snap into place, e.g. with 10 zoombinis
			// the first 7 snap. With 3 or fewer, all walk.
			if (i < PuzzleZoombinis.Count - INTRO_WALKING_ZOOMBINIS) {
				_zmbIntroDestinationGroup.SnapIntoPosition(zmb);
			} else {
				_zmbIntroDestinationGroup.OneZoombiniMoveIntoPosition(zmb);
			}

			_zoombiniControllers.Add(zmb);
			zmb.SetOrientation(Orient.RIGHT);
			zmb.Draggable = false;
		}
	}

    /// <summary>
    /// Initialize the game after load screen
    /// </summary>
    protected override void PostStart() {
		SetToadsDraggable(false);
		LinkTileClick();
		PrepareLevel();
		ToadsTileMovementController.PrepareMovementController();

		base.PostStart();
	}

	/// <summary>
	/// Setup data and link grid click events
	/// </summary>
	private void LinkTileClick () {
		for (int i = 0; i < NUM_TILES_PER_GRID_LENGTH; i++) {
			for (int j = 0; j < NUM_TILES_PER_GRID_LENGTH; j++) {
				int xRank = i;
				int yRank = j;
				// Copies of the loop values are captured so each tile's callback keeps its own
				// coordinates. Rows are indexed by y and Tiles by x.
				_gridView.Rows[j].Tiles[i].OnMouseUpAsClickCallback += () => {
					ToadsFairyModeController.OnTileClick(xRank, yRank);
				};
			}
		}
	}

	/// <summary>
	/// Prepare Grid for scene to use
	/// </summary>
	private void PrepareLevel() {
        // Indexed by the puzzle's zoombini count, so that count must be 0 to 16. Each entry is how
        // many of the 12 ranks get scrambled out of toad use; the more zoombinis, the fewer ranks,
        // e.g. 16 zoombinis gives 4 and 0 gives 12.
        int[] zoombiniPaths = new int[] {12, 11, 11, TILE_SWAP_COUNT_LVL_3, TILE_SWAP_COUNT_LVL_3, 9, 9, 8, 8, 7, 7, 6, 6, 5, 5, 4, 4};  
		
		// Setup Lily Grid
		_workingLilyGrid = ListEx.GetRandomElement(_gridDataFile.gridCollection._lilyGridCollection).Clone();
        _workingFlowerGrid = ListEx.GetRandomElement(_gridDataFile.gridCollection._flowerGridCollection).Clone();
        _workingColorGrid = ListEx.GetRandomElement(_gridDataFile.gridCollection._colorGridCollection).Clone();

		// Must run before the flips, swaps and rank scrambling, which all work on the 0-based
		// values this produces.
		PrepareGridForDisplay(_workingLilyGrid, 0);
		PrepareGridForDisplay(_workingFlowerGrid, 1);
        PrepareGridForDisplay(_workingColorGrid, 2);

        System.Random r = new System.Random();
        int randomNum = 0;

		// Flip Lily Grid
		randomNum = r.Next(0, 100);
		// The outcomes are 25% each, so a horizontal-only flip happens half the time and no flip
		// happens 25% of the time.
		if (randomNum < 25) {									// Flip Horizontal
			_workingLilyGrid.FlipHorizontal();
		} else if (randomNum < 50) {							// Flip Horizontal and Flip Vertical
			_workingLilyGrid.FlipVertical();
			_workingLilyGrid.FlipHorizontal();
        } else if (randomNum < 75) {                            // Flip Horizontal
			_workingLilyGrid.FlipHorizontal();
		}												// else dont flip it

		// Flip Phlox Grid
		randomNum = r.Next(0, 100);
		if (randomNum < 25) {										// Flip Horizontal
			_workingFlowerGrid.FlipHorizontal();
		} else if (randomNum < 50) {								// Flip Horizontal and Flip Vertical
			_workingFlowerGrid.FlipVertical();
			_workingFlowerGrid.FlipHorizontal();
		} else if (randomNum < 75) {								// Flip Horizontal
            _workingFlowerGrid.FlipHorizontal();
        }															// else dont flip it

		// Flip Color Grid
		randomNum = r.Next(0, 100);
		if (randomNum < 25) {										// Flip Horizontal
			_workingColorGrid.FlipHorizontal();
		} else if (randomNum < 50) {								// Flip Horizontal and Flip Vertical
			_workingColorGrid.FlipVertical();
			_workingColorGrid.FlipHorizontal();
		} else if (randomNum < 75) {								// Flip Horizontal
			_workingColorGrid.FlipHorizontal();
		}															// else dont flip it

		// Setup the path for the toads to follow
		_toadPaths = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		string toadPathsOutput = string.Empty;
		int level = DataManager.Instance.CurrentPuzzleLevel;
		string crabGridType = string.Empty;
		

		if (level == 2 || level == 3) {		// Crab paths are only used in level 2 and 3
			// Determine which grid the crabs are supposed to come in on
			if (zoombiniPaths[PuzzleZoombinis.Count] > MAX_COLOR) {     // Many paths remain, crabs may come on lily, flower or color grids
				switch (r.Next(0, 3)) {
				default:
				case 0:
					// Crabs on Lily grid
					_crabGrid = _workingLilyGrid;
					toadPathsOutput += "Crabs on Lily Grid" + System.Environment.NewLine;
                    crabGridType = "l";
					// Remove Lily Ranks
					_toadPaths.Remove(0);
					_toadPaths.Remove(1);
					_toadPaths.Remove(2);
					_toadPaths.Remove(3);
					
					// Cache ranks not being used for the toad path
					_nonToadPaths = new List<int> { 0, 1, 2, 3 };
					break;
				case 1:
					// Crabs on Flower grid
					_crabGrid = _workingFlowerGrid;
					toadPathsOutput += "Crabs on Flower Grid" + System.Environment.NewLine;
                    crabGridType = "f";
                    // Remove Flower Ranks
					_toadPaths.Remove(4);
					_toadPaths.Remove(5);
					_toadPaths.Remove(6);

					// Cache ranks not being used for the toad path
					_nonToadPaths = new List<int> { 4, 5, 6 };
					break;
				case 2:
					// Crabs on Color grid
					_crabGrid = _workingColorGrid;
					toadPathsOutput += "Crabs on Color Grid" + System.Environment.NewLine;
					crabGridType = "c";
					// Remove Color Ranks
					_toadPaths.Remove(7);
					_toadPaths.Remove(8);
					_toadPaths.Remove(9);
					_toadPaths.Remove(10);
					_toadPaths.Remove(11);
					
					// Cache ranks not being used for the toad path
					_nonToadPaths = new List<int> { 7, 8, 9, 10, 11 };
					break;
				}
			} else if (zoombiniPaths[PuzzleZoombinis.Count] > MAX_LILY) {     // Fewer paths remain, no color tiles in crab path
				switch (r.Next(0, 2)) {
				default:
				case 0:
					// Crabs on Lily grid
					_crabGrid = _workingLilyGrid;
					toadPathsOutput += "Crabs on Lily Grid" + System.Environment.NewLine;
					crabGridType = "l";
					// Remove Lily Ranks
					_toadPaths.Remove(0);
					_toadPaths.Remove(1);
					_toadPaths.Remove(2);
					_toadPaths.Remove(3);

					// Cache ranks not being used for the toad path
					_nonToadPaths = new List<int> { 0, 1, 2, 3 };
					break;
				case 1:
					// Crabs on Flower grid
					_crabGrid = _workingFlowerGrid;
					toadPathsOutput += "Crabs on Flower Grid" + System.Environment.NewLine;
					crabGridType = "f";
					// Remove Flower Ranks
					_toadPaths.Remove(4);
					_toadPaths.Remove(5);
					_toadPaths.Remove(6);

					// Cache ranks not being used for the toad path
					_nonToadPaths = new List<int> { 4, 5, 6 };
					break;
				}
			} else {                // Few paths remain, crabs always come on the lily grid
				// Crabs on Lily Grid
				_crabGrid = _workingLilyGrid;
				toadPathsOutput += "Crabs on Lily Grid" + System.Environment.NewLine;
				crabGridType = "l";
				// Remove Lily Ranks
				_toadPaths.Remove(0);
				_toadPaths.Remove(1);
				_toadPaths.Remove(2);
				_toadPaths.Remove(3);

				// Cache ranks not being used for the toad path
				_nonToadPaths = new List<int> { 0, 1, 2, 3 };
			}

            // Rotate the grid for the crabs
            int randomRotation = r.Next(0, 100);
            if (randomRotation < 50) {
                // The rotation happens before the start cells are read, so the cells cached below
                // come from row 0 of the rotated layout.
                _crabGrid.Rotate90();
            } else {
                _crabGrid.Rotate90();
                _crabGrid.Rotate90();
                _crabGrid.Rotate90();
            }

			// Shuffle remaining toad ranks and non toad ranks
			_toadPaths.Randomize();
			_nonToadPaths.Randomize();

			// Make Crab paths based on toad paths
			// Shuffle crab start points in the crab grid
			int removeCount = _nonToadPaths.Count - (DataManager.Instance.CurrentPuzzleLevel == 2 ? LVL_3_CRAB_START_PTS : LVL_4_CRAB_START_PTS);
			int crabStartRank = 0;
			int workingArrayMapping = 0;
			int rank = 0;
			while (removeCount > 0) {
				// Select random rank from 0-11
				crabStartRank = r.Next(0,NUM_TILES_PER_GRID_LENGTH);
				workingArrayMapping = ConvertTwoToOneDimension(crabStartRank, rank);
				// rank is still 0 here, so only row 0 of the crab grid holds start cells.
				if (_crabGrid._crabStartLocations[workingArrayMapping] == 1) {
					_crabGrid._crabStartLocations[workingArrayMapping] = 0;
					removeCount--;
				}
			}

			// Cache all crab start ranks 
			_crabStartLocations = new List<MathfEx.IntVector2>();
			crabStartRank = 0;
			// Scans row 0 left to right; the order is shuffled afterwards.
			for (; crabStartRank < NUM_TILES_PER_GRID_LENGTH; crabStartRank++) {
				workingArrayMapping = ConvertTwoToOneDimension(crabStartRank, rank);
				if (_crabGrid._crabStartLocations[workingArrayMapping] == 1) {
					MathfEx.IntVector2 crabStart = new MathfEx.IntVector2(crabStartRank, rank);
					_crabStartLocations.Add(crabStart);

					toadPathsOutput += "Crab Start: " + crabStart.ToString() + System.Environment.NewLine;
				}
			}
			// Make a list of random toad paths
			toadPathsOutput += System.Environment.NewLine + "Randomized Paths" + System.Environment.NewLine;
			// Ranks still to scramble after the crab grid's own ranks. E.g. 10 zoombinis gives 6;
			// with lily crabs, 6 - 4 = 2 extra ranks. A zero or negative result scrambles nothing
			// more.
			int pathDifference = zoombiniPaths[PuzzleZoombinis.Count] - _nonToadPaths.Count;
			// From here the list holds only the extra ranks, so the crab grid's ranks are left out
			// of the scramble below.
			_nonToadPaths.Clear();
			for (int i = 0; i < pathDifference; i++) {
				_nonToadPaths.Add(_toadPaths[i]);
				toadPathsOutput += (ToadsTileType)_toadPaths[i] + System.Environment.NewLine;
			}

			// Randomize cached ranks
			for (int i = 0; i < _nonToadPaths.Count; i++) {
				switch(_nonToadPaths[i]) {
				case 0:
				case 1:
				case 2:
				case 3:
					// Maps a 0-11 rank to its layer's local value: lily 0-3 as is, flower 4-6
					// minus 4 gives 0-2, and color 7-11 minus 7 gives 0-4. E.g. rank 9 gives color
					// value 2.
					_workingLilyGrid.RandomizeTilesOfType(_nonToadPaths[i], 0, MAX_LILY);
					break;
				case 4:
				case 5:
				case 6:
					_workingFlowerGrid.RandomizeTilesOfType(_nonToadPaths[i] - MAX_LILY, 0, MAX_FLOWER);
					break;
				case 7:
				case 8:
				case 9:
				case 10:
				case 11:
					_workingColorGrid.RandomizeTilesOfType(_nonToadPaths[i] - MAX_LILY - MAX_FLOWER, 0, MAX_COLOR);
					break;
				default:
					break;
				}
			}

			// Randomize crab start points
			_crabStartLocations.Randomize();
			PrepareCrabs(crabGridType);

		} else {
			// Levels without crabs choose the non toad paths randomly
			// from the grid based on zoombini count

			// Determine Which ranks are considered for the randomization
			_nonToadPaths = new List<int>();

			// Shuffle toad paths so they are random
			_toadPaths.Randomize();
			toadPathsOutput += "Randomized Path: " + System.Environment.NewLine;

			// Cache ranks for randomization
			toadPathsOutput += string.Format("Randomizing {0} paths for {1} zoombini count", zoombiniPaths[PuzzleZoombinis.Count], PuzzleZoombinis.Count) + System.Environment.NewLine;
			UnityEngine.Debug.Log("Paths To Remove For Zoombini Count = " + zoombiniPaths[PuzzleZoombinis.Count]);
			int pathsToRemove = zoombiniPaths[PuzzleZoombinis.Count];
			for (int i = 0; i < pathsToRemove; i++) {
				_nonToadPaths.Add(_toadPaths[i]);
				toadPathsOutput += (ToadsTileType)_toadPaths[i] + System.Environment.NewLine;
			}

			// Randomize the tiles of the non toad paths on their layer
			for (int i = 0; i < _nonToadPaths.Count; i++) {
				switch(_nonToadPaths[i]) {
				case 0:
				case 1:
				case 2:
				case 3:
					_workingLilyGrid.RandomizeTilesOfType(_nonToadPaths[i], 0, MAX_LILY);
					break;
				case 4:
				case 5:
				case 6:
					_workingFlowerGrid.RandomizeTilesOfType(_nonToadPaths[i] - MAX_LILY, 0, MAX_FLOWER);
					break;
				case 7:
				case 8:
				case 9:
				case 10:
				case 11:
					_workingColorGrid.RandomizeTilesOfType(_nonToadPaths[i] - MAX_LILY - MAX_FLOWER, 0, MAX_COLOR);
					break;
				default:
					break;
				}
			}
		}
        
        int tilePosX1 = 0, tilePosY1 = 0, tilePosX2 = 0, tilePosY2 = 0;

        switch (DataManager.Instance.CurrentPuzzleLevel) {
            case 1:
                // Swap random tiles on all grids
                for (int i=0; i< TILE_SWAP_COUNT_LVL_1; i++) {
                    tilePosX1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    tilePosX2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    // The same coordinates are swapped on all three layers so each cell's lily,
                    // flower and color values stay together.
                    _workingLilyGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    _workingColorGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    _workingFlowerGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                }
                break;
            case 2:
                for (int i = 0; i < TILE_SWAP_COUNT_LVL_2; i++) {
                    tilePosX1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    tilePosX2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    // On levels 2 and 3 the crab grid is left out of the swaps; the other two
                    // layers are swapped together.
                    if (crabGridType == "l") {
                        _workingColorGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingFlowerGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }

                    if (crabGridType == "c") {
                        _workingLilyGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingFlowerGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }

                    if (crabGridType == "f") {
                        _workingLilyGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingColorGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }
                }
                break;
            case 3:
                for (int i = 0; i < TILE_SWAP_COUNT_LVL_3; i++) {
                    tilePosX1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY1 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    tilePosX2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);
                    tilePosY2 = r.Next(0, NUM_TILES_PER_GRID_LENGTH);

                    if (crabGridType == "l") {
                        _workingColorGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingFlowerGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }

                    if (crabGridType == "c") {
                        _workingLilyGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingFlowerGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }

                    if (crabGridType == "f") {
                        _workingLilyGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                        _workingColorGrid.SwapTiles(tilePosX1, tilePosX2, tilePosY1, tilePosY2);
                    }
                }
                break;
        }

		// Both turn values set here replace the field defaults; level 3 gets fewer turns.
		_remainingWandTurns = LVL_23_WAND_USES;
        _totalWandTurns = 30;
		if (level == 3) {
			_remainingWandTurns = LVL_4_WAND_USES;
            _totalWandTurns = 20;
		}

		// Show tutorial
		if (level != 0) {
			ToadsFairyModeController.PlaybackBrunoAnimation(() => {
				SetToadsDraggable(true);
				_isLevelStarted = true;
			});
		} else {
			SecondaryAudioController.PlayResource("audio/sfx/EnterEQ", null);
			_isLevelStarted = true;
			SetToadsDraggable(true);
		}

		// Output to console
		DebugText.Instance.AppendText(toadPathsOutput);

		Debug.Log(toadPathsOutput);

		// Shuffle the toad paths again before preparing the toads
		_toadPaths.Randomize();
		PrepareToads();
		ReloadGridView();
	}

	/// <summary>
	/// Convert a grid from ranks of 0 to 11 to 1-4, 1-3, and 1-5
	/// </summary>
	/// <param name="grid"></param>
	/// <param name="gridType"></param>
	void PrepareGridForDisplay(ToadsTileGrid grid, int gridType) {
		for (int j = 0; j < NUM_TILES_PER_GRID_LENGTH; j++) {
			for (int i = 0; i < NUM_TILES_PER_GRID_LENGTH; i++) {
				int gridRank = grid._tiles[ConvertTwoToOneDimension(i, j)];
				// Integer Random.Range excludes its maximum, so an empty lily cell becomes 1 to 4,
				// and 0 to 3 after the subtraction below.
				if (gridRank == 0  && gridType == 0) {
					gridRank = UnityEngine.Random.Range(1, 5);
				}
				if (gridRank == 0 && gridType == 1) {
					gridRank = UnityEngine.Random.Range(1, 4);
				}
				if (gridRank == 0 && gridType == 2) {
					gridRank = UnityEngine.Random.Range(1, 6);
				}
			
			
				// Stored values are 1-based, e.g. a stored 3 becomes 2.
				grid._tiles[ConvertTwoToOneDimension(i, j)] = gridRank - 1;
			}
		}
	}

	/// <summary>
	/// Refresh grid views 
	/// </summary>
	void ReloadGridView() {
		_gridView.SetLilies(_workingLilyGrid);
        _gridView.SetFlowers(_workingFlowerGrid, _workingColorGrid);
	}

	/// <summary>
	/// Make paths for toads
	/// </summary>
	private void PrepareToads() {
		// Randomize the paths for the toads
		_toadPaths = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		_toadPaths.Randomize();
        
		// Setup the toad tiletypes
		for (int i = 0; i < _toadControllers.Count; i++) {
			ToadController tc = _toadControllers[i];
			// Each toad gets a distinct type from 0-11, so there can be at most 12 toad
			// controllers.
			tc.TileType = (ToadsTileType)_toadPaths[i];
			// Handlers are added on every call, so this should run once per scene.
			tc.ToadPickedUp += OnToadPickedUp;
			tc.ToadDropped += OnToadDropped;
		}
	}

	/// <summary>
	/// Set whether the toads are draggable 
	/// </summary>
	/// <param name="isDraggable"></param>
	private void SetToadsDraggable(bool isDraggable) {
		for (int i = 0; i < _toadControllers.Count; i++) {
			_toadControllers[i].Draggable = isDraggable;
		}
	}

	/// <summary>
	/// Assign Tile Types and Link with event
	/// </summary>
	private void PrepareCrabs(string gridString) {
		_availableCrabs = new List<CrabController>();
		for (int i = 0; i < _crabControllers.Count; i++) {
			CrabController cc = _crabControllers[i];
			cc.TileType = ToadsTileType.NONE;

            switch (gridString) {
            case "l":
                cc._crabGridType = ToadsTileMovementEntity.CrabGridType.LILY;
                break;
            case "c":
                cc._crabGridType = ToadsTileMovementEntity.CrabGridType.COLOR;
                break;
            case "f":
                cc._crabGridType = ToadsTileMovementEntity.CrabGridType.FLOWER;
                break;
            }
			_availableCrabs.Add(cc);
		}

        // Sets the first crab's arrival time; AddCrabToGrid also waits for
        // ToadsFairyModeController.CanMove.
        if (DataManager.Instance.CurrentPuzzleLevel == 3) {
            _nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_3 + UnityEngine.Random.Range(-2f, 2f);
        } else {
            _nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_2 + UnityEngine.Random.Range(-2f, 2f); 
        }
	}

	/// <summary>
	/// Callback from Toad Controller notifying when a Toad was picked up
	/// </summary>
	/// <param name="tc">The toad picked up</param>
	void OnToadPickedUp(ToadController tc) {
	}

	/// <summary>
	/// Callback from Toad Controller notifying when a toad was dropped
	/// </summary>
	/// <param name="tc">Toad dropped</param>
	/// <param name="dt">Drop Target the toad was dropped onto</param>
	void OnToadDropped(ToadController tc, ToadsDropTarget dt) {
		// If a valid drop target was found, move Toad to dest
		if (dt != null && ToadsTileMovementController.CanOccupyTile(tc.TileType, 0, ToadsDropTargetController.GetDropTargetIndex(dt)) && _isLevelStarted && _zoombiniControllers.Count > 0) {
			tc.gameObject.transform.position = dt.gameObject.transform.position;
			ZoombiniController zc = _zoombiniControllers[0];
			// Removed here so the same zoombini cannot go to a second toad. It stays in the intro
			// group until it dismounts.
			_zoombiniControllers.Remove(zc);

			// Hijack Zoombini from current destination and transition it to the toad
			StartCoroutine(DoZoombiniTweenDown(zc, tc.transform.position - Vector3.right * 200, () => {
                tc.SetRidingZoombini(zc);
				StartCoroutine(DoZoombiniTweenJump(zc, tc._zmbLandingPointRight.transform.position, () => {
				    ToadsTileMovementController.StartGridNavigation(tc, 0, ToadsDropTargetController.GetDropTargetIndex(dt));
				}));
			}));
		} else {
			
			// Invalid drop target or not enough Zoombini riders available, snap back to home position
			tc.SendBackHome();
		}
	}

	/// <summary>
	/// Static method to dismount zoombini, passes call up to instance
	/// </summary>
	/// <param name="tc">Toad controller toad to jump to water</param>
	/// <param name="callbackAfterDismount">Callback after dismounting zoombini</param>
	public static void DismountZoombini(ToadController tc, Action callbackAfterDismount) {
		_instance.DoDismountZoombini(tc, callbackAfterDismount);
	}

	/// <summary>
	/// Tween zoombini off toad and back into dest group
	/// </summary>
	/// <param name="tc">Toad controller toad to jump to water</param>
	/// <param name="callbackAfterDismount">Callback after dismounting zoombini</param>
	private void DoDismountZoombini(ToadController tc, Action callbackAfterDismount) {
		// Read the rider before removing it from the toad, or the tween below has no zoombini.
		ZoombiniController zc = tc._ridingZoombini;
		tc.RemoveRidingZoombini();
		StartCoroutine(DoZoombiniTweenJump(zc, tc._zmbJumpOffPoint.transform.position, () => {
			if (callbackAfterDismount != null) {
				callbackAfterDismount();
			}
			// An integer range of 0-99 above 80 gives 19 of 100 values, so the cheer sound plays
			// about 19% of the time.
			PlayZoombiniCheer(UnityEngine.Random.Range(0, 100) > 80);
            // Moving from the intro group to the exit group is what stops the zoombini from being
            // counted as lost.
            _zmbIntroDestinationGroup.Remove(zc);
            _zmbExitDestinationGroup.AddToNextAvailable(zc);
            _zmbExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
		}));
	}

	/// <summary>
	/// Callback from updater to swap a pair of tiles
	/// </summary>
	/// <returns></returns>
	public static int SwapTiles(int x1, int y1, int x2, int y2) {

		// Picking the same cell twice changes nothing and does not use up a wand turn.
		if (x1 == x2 && y1 == y2) {
			// return the remaining wand uses, do not spend a wand activation.
			return _instance._remainingWandTurns;
		}

		// All three layers swap together so a cell keeps its lily, flower and color as a unit.
		LilyGrid.SwapTiles(x1, y1, x2, y2);
		FlowerGrid.SwapTiles(x1, y1, x2, y2);
		ColorGrid.SwapTiles(x1, y1, x2, y2);
		_instance.ReloadGridView();
		_instance._remainingWandTurns--;
        // The fill is remaining divided by total turns, e.g. 10 of 20 left gives 0.5.
        ToadsFairyWandController.SetFillAmount((float)_instance._remainingWandTurns / (float)_instance._totalWandTurns);
		// Allow the toads that are slotted in the scene to be able to move the correct distance after swapping
		// Allow the crabs to be able to swap distance being cleared on next update
		for (int i = 0; i < _instance._toadControllers.Count; i++) {
			_instance._toadControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x1, y1));
			_instance._toadControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x2, y2));
		}
		for (int i = 0; i < _instance._crabControllers.Count; i++) {
			_instance._crabControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x1, y1));
			_instance._crabControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x2, y2));
		}
		return _instance._remainingWandTurns;
	}

	/// <summary>
	/// Callback from wand to switch the game mode
	/// </summary>
	public static void SwitchGameMode() {	
		// Leaving wand mode is always allowed; entering it needs at least one turn left.
		if (_instance._remainingWandTurns <= 0 && !_instance._isWandModeActive) {
			return;
		}
		_instance._isWandModeActive = !_instance._isWandModeActive;
		if (_instance._isWandModeActive) {
			ToadsFairyModeController.StartFairyMode();
		} else {
			ToadsFairyModeController.EndFairyMode();
		}
	}

	/// <summary>
	/// Service function to convert two dimension of grid to one dimension based on 12 width
	/// </summary>
	/// <param name="x">x position of current feature in the grid</param>
	/// <param name="y">y position of current feature in the grid</param>
	/// <returns></returns>
	public static int ConvertTwoToOneDimension(int x, int y) {
		// Row-major layout 12 cells wide, e.g. (3, 2) gives 2 * 12 + 3 = 27.
		return y * NUM_TILES_PER_GRID_LENGTH + x;
	}

	/// <summary>
	/// Service function to convert one dimension to two dimensions
	/// </summary>
	/// <param name="x"></param>
	/// <returns></returns>
	public static Vector2 ConvertOneToTwoDimension(int x) {
		// Inverse of ConvertTwoToOneDimension, e.g. 27 gives x 3, y 2.
		return new Vector2 {
			y = x / NUM_TILES_PER_GRID_LENGTH,
			x = x % NUM_TILES_PER_GRID_LENGTH,
		};
	}

	/// <summary>
	/// Static access to tile view at x y on the view
	/// </summary>
	/// <param name="x">x coordinate to access</param>
	/// <param name="y">y coordinate to access</param>
	/// <returns>Return the tileview at the x and y location</returns>
	public static ToadsTileView GetTileView(int x, int y) {
		return _instance._gridView.Rows[y].Tiles[x];
	}

	/// <summary>
	/// Static access to tile world position
	/// </summary>
	/// <param name="rank">int vector on grid view</param>
	/// <returns></returns>
	public static Vector2 GetTileWorldPosition(MathfEx.IntVector2 rank) {
		return GetTileWorldPosition(rank.x, rank.y);
	}

	/// <summary>
	/// Static access to tile world position
	/// </summary>
	/// <param name="x">x rank</param>
	/// <param name="y">y rank</param>
	/// <returns></returns>
	public static Vector2 GetTileWorldPosition(int x, int y) {
		return _instance._gridView.GetTileWorldPosition(x, y);
	}

	/// <summary>
	/// Slide Zoombiniss to a toad position
	/// </summary>
	/// <param name="zc"></param>
	/// <param name="toPosition"></param>
	IEnumerator DoZoombiniTweenDown(ZoombiniController zc, Vector3 toPosition, Action callback = null) {
		Vector3 fromPosiiton = zc.transform.position;
		float lerpTime = 0;
		// lerpTime grows by frame time, so the slide takes about one second; the bounce curve is
		// sampled three times faster than the slide.
		while (lerpTime < 1) {
			// Prevent the zoombini from lagging on slow speed devices
			zc.transform.position = Vector3.Lerp(fromPosiiton, toPosition, lerpTime) + Vector3.right*_zmbLerpBounce.Evaluate(lerpTime*3);

			lerpTime += Time.deltaTime;
			yield return 0;
		}
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Tween ZmbJumping Off Toad
	/// </summary>
	/// <param name="zc"></param>
	/// <param name="toPosition"></param>
	IEnumerator DoZoombiniTweenJump(ZoombiniController zc, Vector3 toPosition, Action callback = null) {
		Vector3 fromPosiiton = zc.transform.position;
		float lerpTime = 0;
		while (lerpTime < 1) {
			// Prevent the zoombini from lagging on slow speed devices
			zc.transform.position = Vector3.Lerp(fromPosiiton, toPosition, lerpTime) + Vector3.up * _zmbJumpBounce.Evaluate(lerpTime);

			// Five times frame time makes the jump take about 0.2 seconds.
			lerpTime += Time.deltaTime * 5;
			yield return 0;
		}
		if (callback != null) {
			callback();
		}
	}

    bool hasClickedArrow = false;           // Flag if the arrow has already been clicked
	/// <summary>
	/// Complete level when Arrow is pressed
	/// </summary>
	private void OnHUDArrow() {
        // The first click queues the exit sequence; any later click reports the puzzle done at
        // once without waiting.
        if (!hasClickedArrow) {
            _puzzleDone = true;
            hasClickedArrow = true;

            EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
            esp.name = "PauseUntilSoundIsDone";
            
            EventSequence_TimeDelay esd = EventSequence_TimeDelay.GetNewTimeDelay();
            esd.delay = 2.0f;

            EventSequence_Action esa = EventSequence_Action.GetNewAction();
            esa.actionToExecute = () => {
                SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", esp.ContinueExecution);
                PuzzleComplete();
                PlayZoombiniCheer(true);
            };

            EventSequence_Action espdmd = EventSequence_Action.GetNewAction();
            espdmd.name = "CallPuzzleDoneInDataManager";
            espdmd.actionToExecute = () => {
                // Practice mode reports no lost zoombinis.
                if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
                    DataManager.Instance.PuzzleDone();
                else
                    DataManager.Instance.PuzzleDone(CalculateLostZoombinis());
            };
            
            // With sound on, the queue waits for the exit sound's completion callback; with sound
            // off, a fixed 2 second delay stands in for it.
            if (DataManager.Instance.CurrentUserData.sfx) {
                _mainEventSequencer.AddDataToQueue(esa);
                _mainEventSequencer.AddDataToQueue(esp);
                _mainEventSequencer.AddDataToQueue(espdmd);
            } else {
                _mainEventSequencer.AddDataToQueue(esa);
                _mainEventSequencer.AddDataToQueue(esd);
                _mainEventSequencer.AddDataToQueue(espdmd);
            }
            _mainEventSequencer.StartQueue();
        } else {
            if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
                DataManager.Instance.PuzzleDone();
            else
                DataManager.Instance.PuzzleDone(CalculateLostZoombinis());
        }
	}

	/// <summary>
	/// Complete level by sliding zoombinis off screen and signaling done to datamanager
	/// </summary>
	void PuzzleComplete() {
		// Clearing this stops new crabs and refuses further toad drops.
		_isLevelStarted = false;
		_zmbOffScreenDestinationGroup.TransferInEntireGroup(_zmbExitDestinationGroup, false);
		_zmbOffScreenDestinationGroup.AllZoombiniMoveIntoPositionSingleFile();
	}

	/// <summary>
	/// Determine zoombinis which are left over and are not being used
	/// </summary>
	/// <returns>Ints of ids for lost zoombinis</returns>
	List<int> CalculateLostZoombinis() {
		List<int> lostZoombinis = new List<int>();
		// Zoombinis still in the intro group are reported lost, including any still riding a toad.
		// The cast skips occupants that are not zoombinis.
		for (int i = 0; i < _zmbIntroDestinationGroup.Occupants.Count; i++) {
			ZoombiniController zc = _zmbIntroDestinationGroup.Occupants[i] as ZoombiniController;
			if (zc != null) {
				lostZoombinis.Add(zc.Data.id);
			}
		}
		return lostZoombinis;
	}

    /// <summary>
    /// Make all zoombini cheer
    /// </summary>
    /// <param name="playSFX"></param>
    public void PlayZoombiniCheer(bool playSFX) {
        List<MultipartBodyController> collection = new List<MultipartBodyController>();
        for (int i = 0; i < _zmbExitDestinationGroup.Occupants.Count; i++) {
            collection.Add(_zmbExitDestinationGroup.Occupants[i]);
        }
        CelebrationController.Instance.DoCelebration(collection, playSFX);
    }

    /// <summary>
    /// Stop zoombini cheering
    /// </summary>
    public void StopZoombiniCheer() {
        CelebrationController.Instance.HaltCelebration();
    }
}
