/*
 * Runs the mudball wall puzzle. It spawns the puzzle's Zoombinis into an intro line and walks
 * them, up to three at a time, onto a catapult. When a fired mudball hits a tile with a positive
 * value, it launches Zoombinis onto the wall. A shot goes from ArrowButtonPressed (find the tile
 * and fire) to MudballHitWall (set how many to launch); then Update starts one boulder per
 * Zoombini, and the BoulderLanded and ZoombiniLanded callbacks move each Zoombini into the wall
 * group before the next launch. Shared counters and flags keep launches one at a time and
 * re-enable the fire button only after every walker has arrived. The puzzle succeeds when the wall
 * holds every Zoombini and fails once mud is out with nothing pending; the HUD arrow then walks
 * them out and reports those left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MudballWallController : ModuleControllerBase
{
    #region Constants
    public const int HARD_MODE = 2; // Player reaches level 2 for entering hard mode.
    private const int INTRO_WALKING_ZOOMBINIS = 3; // Number of Zoombinis to walk onto intro: designer request.
    private const int MAX_CATAPULT_ZOOMBINIS = 3; // Number of Zoombinis can be catapulted at one time. Must match number of parabolos.
    private const string ZOOMBINI_LAUNCH_SOUND = "swf/MudballWall/audio/Seesaws/NEThit_roll_ascend";
    #endregion

    #region Static Fields
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; every static entry point below dereferences it, so
    /// they may only be called while the puzzle object exists.
    /// </summary>
    private static MudballWallController _instance;
    #endregion

    #region Fields
    //Inspector
    public MudballWallConfigData _mudballWallConfigData; 
    public CustomZoombiniAnimations _customAnimations;
    public MudballMachineController _mudballMachineController;
    public MudballClipController _mudballClipController;
    public MudballWallGridController _gridController;
    public MudballCatapultController _catapultController;
    public MudballHatchController _hatchController;
    public MudballWallBoulderController _boulderController;

    public DestinationGroup _introGroup;
    public DestinationGroup _preJumpGroup;
    public DestinationGroup _catapultGroup;
    public DestinationGroup _wallGroup;
    public DestinationGroup _exitGroup;

    public GameObject _zoombiniSpawnPoint;

    /// <summary>
    /// Every Zoombini spawned for this puzzle; the success and loss checks compare against its
    /// count, and ExitPuzzle trims it down to those that never reached the wall.
    /// </summary>
    private List<ZoombiniController> _zoombinis;
    /// <summary>
    /// Zoombinis added here once their walk into a wall slot ends; handed to the celebration calls.
    /// </summary>
    private List<MultipartBodyController> _successfulZoombinis;

    private int _zoombiniCount;
    private bool _finished;
    private bool _zoombinisLeaving;
    private Coroutine _exitCoroutine;
    private bool _exited;
    /// <summary>
    /// Config row chosen in Start by Zoombini count.
    /// </summary>
    private MudballWallConfig _currentMudballConfig;
    /// <summary>
    /// Tile the current mudball is aimed at, set when firing and cleared when the ball hits the
    /// wall; CheckOutOfMud treats null as no shot pending.
    /// </summary>
    private MudballWallTile _mudballTile;
    /// <summary>
    /// Random boulder variant for the current launch, passed to both the boulder and the catapult
    /// animation so they match.
    /// </summary>
    private int _boulderType;
    /// <summary>
    /// Hatch of the last scoring tile; boulders for that hit come from it.
    /// </summary>
    private int _hatch;
    /// <summary>
    /// Zoombinis still to launch from the current hit; decremented as each one lands.
    /// </summary>
    private int _zoombinisToLaunch;
    /// <summary>
    /// Position of the current launch within one hit (0, 1 or 2), passed to the boulder and
    /// catapult animations and reset to zero when the hit's last Zoombini lands.
    /// </summary>
    private int _zoombinisLaunched;
    /// <summary>
    /// True from a boulder launch until its Zoombini lands, so Update starts only one launch at a
    /// time.
    /// </summary>
    private bool _zoombinisLaunching;
    /// <summary>
    /// Number of Zoombinis sent toward the catapult in the current refill; compared with
    /// _zoombinisMoved to know when all have arrived.
    /// </summary>
    private int _zoombinisMoving;
    private int _zoombinisMoved;
    /// <summary>
    /// Set by PuzzleFailed when the mud has run out.
    /// </summary>
    private bool _mudOut;
    #endregion

    #region Properties
    public static MudballWallController Instance { get { return _instance; } }

    /// <summary>
    /// This is a way to check which mode the player is in.
    /// </summary>
    public bool IsHardMode
    {
        get
        {
            int currentLevel = DataManager.Instance.CurrentPuzzleLevel;
            // Levels 2 and up count as hard; e.g. level 1 gives false and level 3 gives true.
            return currentLevel >= HARD_MODE;
        }
    }
    #endregion
    #region MonoBehaviors

    protected override void Awake()
    {
        _instance = this;
        _zoombinis = new List<ZoombiniController>();

        base.Awake();
    }

    void Start()
    {
        if (CheckForMainScene())
        {
            // The HUD exit arrow stays off until a launch cycle ends or the puzzle is lost.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

            // Instantiate some number of Zoombinis ni MudBall Wall for this particular puzzle level.
            List<Zoombini> zoombinisToLoad = DataManager.Instance.GetZoombinisForPuzzle(16);
            _successfulZoombinis = new List<MultipartBodyController>();
            _zoombiniCount = zoombinisToLoad.Count;
            for (int index = 0; index < _zoombiniCount; index++)
            {
                GameObject zoombiniPrefab = Resources.Load("Main/ZoombiniController") as GameObject;
                ZoombiniController zoombiniController = Instantiate(zoombiniPrefab).GetComponent<ZoombiniController>();
                zoombiniController.gameObject.transform.parent = gameObject.transform;
                zoombiniController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

                Zoombini zoombini = zoombinisToLoad[index];
                zoombiniController.InitWithData(zoombini);

                // Ensure Zoombini is in front of puzzle
                zoombiniController.ReturnToDefaultSortLayer();

                // Prevent dragging behavior
                zoombiniController.Draggable = false;

                // Add Zoombinis in front of destination group.
                _introGroup.AddToNextAvailable(zoombiniController);
                // Keep track of the controllers for the zoobinis here.
                _zoombinis.Add(zoombiniController);

                // Immediately snap some zoombinis behind Zoombinis 1-_INTRO_WALKING_ZOOMBINIS
                if (index < (_zoombiniCount - INTRO_WALKING_ZOOMBINIS) || _zoombiniCount <= INTRO_WALKING_ZOOMBINIS)
                {
                    // All but the last three snap into place at once, and only those three walk
                    // in; e.g. with 10 Zoombinis, indices 0 to 6 snap and 7 to 9 walk, while with
                    // three or fewer every one snaps.
                    _introGroup.SnapIntoPosition(zoombiniController);
                }
            }

            // The config table is indexed by Zoombini count, so a puzzle with 12 Zoombinis reads
            // entry 11, and the table needs an entry for each count that can occur.
            int configIndex = _zoombiniCount - 1;
            _currentMudballConfig = _mudballWallConfigData._data[configIndex];

            // SetupWall chooses the grid and dot counts that RandomizeWall in PostStart relies on,
            // so it must run first.
            _gridController.SetupWall(_currentMudballConfig);
        }
    }

    protected override void PostStart()
    {
        _gridController.RandomizeWall();
        _mudballMachineController.Initalize(_currentMudballConfig);
        _introGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1, null, null);

        foreach (ZoombiniController zoombiniController in _introGroup.Occupants)
        {
            zoombiniController.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        }

        base.PostStart();
    }

    protected override void Update()
    {
        base.Update();

        // Success is detected by polling: once the wall group holds as many Zoombinis as were
        // spawned, the flag stops this from firing again and also blocks the loss check.
        if (!_finished && _wallGroup.Occupants.Count == _zoombinis.Count)
        {
            _finished = true;
            MainController.Instance.PlayNarratorSucceed();
            _mudballMachineController.DisableAllButtons();
            CelebrationController.Instance.DoCelebration(_successfulZoombinis, false, 0.15f, 0.4f);
        }

        // A scoring hit sets _zoombinisToLaunch; a boulder starts only when no launch is running,
        // and ZoombiniLanded clears _zoombinisLaunching to allow the next one.
        if (_zoombinisToLaunch > 0 && !_zoombinisLaunching)
        {
            // Integer Range excludes the upper bound, so the type is 0, 1 or 2.
            _boulderType = UnityEngine.Random.Range(0, 3);
            _boulderController.LaunchBoulder(_hatch, _zoombinisLaunched, _boulderType, BoulderLanded);
            _hatchController.PlayHatchAnimation(_hatch);
            _zoombinisLaunching = true;
        }
    }

    protected void OnDestroy()
    {
        _instance = null;

        if (HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }
    #endregion

    #region Event Handlers
    private void OnHUDArrow()
    {
        CelebrationController.Instance.HaltCelebration();

        // The first arrow press moves the wall Zoombinis into the exit group, walks them off and
        // starts the exit wait.
        if (!_zoombinisLeaving)
        {
            _exitGroup.TransferInEntireGroup(_wallGroup, true);
            _exitGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1, null, null);
            _mudballMachineController.DisableAllButtons();

            _zoombinisLeaving = true;
            _exitCoroutine = StartCoroutine(Exit());
        }
        else
        {
            // A second press while they are leaving skips the wait and exits at once.
            StopCoroutine(_exitCoroutine);
            ExitPuzzle();
        }
    }

    private IEnumerator Exit()
    {
        // With sound on, the exit happens when the exit sound finishes; otherwise it happens after
        // a fixed two seconds.
        if (DataManager.Instance.CurrentUserData.sfx)
        {
            SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
        }
        else
        {
            yield return new WaitForSeconds(2f);
            ExitPuzzle();
        }
    }

    private void ExitPuzzle()
    {
        // ExitPuzzle can be reached both from the sound callback and from a second arrow press, so
        // this flag makes it run once.
        if (_exited)
        {
            return;
        }
        _exited = true;

        // After removing the Zoombinis on the wall or in the exit line, the ids left are those
        // that never made it across, and only these go to PuzzleDone.
        List<int> zoombinidIds = new List<int>();
        foreach (ZoombiniController zoombiniController in _wallGroup.Occupants)
        {
            if (zoombiniController != null)
            {
                _zoombinis.Remove(zoombiniController);
            }
        }

        foreach (ZoombiniController zoombiniController in _exitGroup.Occupants)
        {
            if (zoombiniController != null)
            {
                _zoombinis.Remove(zoombiniController);
            }
        }

        foreach (ZoombiniController zoombiniController in _zoombinis)
        {
            zoombinidIds.Add(zoombiniController.Data.id);
        }

        DataManager.Instance.PuzzleDone(zoombinidIds);
    }

    /// <summary>
    /// This is fired when the boulder has landed.
    /// </summary>
    private void BoulderLanded()
    {
        // Launches the front Zoombini of the catapult group; ZoombiniLanded has already removed
        // the one launched before it.
        ZoombiniController zoombiniController = _catapultGroup.GetFirstZoombiniController() as ZoombiniController;
        _catapultController.PlayLaunchAnimation(zoombiniController, _boulderType, _zoombinisLaunched, ZoombiniLanded);
        SecondaryAudioController.PlayResource("swf/MudballWall/audio/NEThit_roll_ascend", null);
    }

    /// <summary>
    /// This is fired when a zombini has launched off of the catapult.
    /// </summary>
    private void ZoombiniLanded()
    {
        ZoombiniController zoombiniController = _catapultGroup.GetFirstZoombiniController() as ZoombiniController;
        zoombiniController.SetSortingLayer("Background", false);
        // This runs when the walk into the wall slot ends, and only then does the Zoombini count
        // as successful.
        zoombiniController.zoombiniTweenComplete += () =>
        {
            zoombiniController.SetOrientation(Orient.RIGHT);
            zoombiniController.ClearOnTweenCompleteEvent();
            _successfulZoombinis.Add(zoombiniController);
            ZoombiniSucceeded();
        };

        // Closing the gap makes the next catapult Zoombini the first one for the following
        // BoulderLanded.
        _catapultGroup.RemoveAndCloseGap(zoombiniController);
        _wallGroup.AddToNextAvailable(zoombiniController);
        _wallGroup.OneZoombiniMoveIntoPosition(zoombiniController, -1f);

        // Trace: a value-2 tile with three on the catapult sets the count to 2; the first landing
        // leaves 1 and raises the launch index to 1, and the second leaves 0 and ends the cycle.
        _zoombinisToLaunch--;
        if (_zoombinisToLaunch > 0)
        {
            _zoombinisLaunched++;
        }
        else
        {
            // With an empty intro line, no one walks to the catapult, so ZoombiniMovedOntoCatapult
            // would never re-enable the fire button; it is enabled here instead.
            if (_introGroup.CountFilledSlots() == 0)
            {
                _mudballMachineController.EnableArrowButton();
            }

            _zoombinisLaunched = 0;
            _zoombinisToLaunch = 0;
            HUDController.Instance.EnableArrow(true);

            // Re-seats the Zoombinis still on the catapult, then refills the empty slots from the
            // intro line.
            _catapultGroup.AllZoombinisMoveIntoPosition();
            MoveZoombinisOntoCatapult();
        }

        // Cleared after the bookkeeping so Update can start the next boulder; the loss check runs
        // now because a finished launch may be the last thing it was waiting for.
        _zoombinisLaunching = false;
        CheckOutOfMud();
    }


    /// <summary>
    /// This will move zoombinis from the intro line to be ready to get on the catapult.
    /// </summary>
    private void MoveZoombinisOntoCatapult()
    {
        // Fills the catapult up to three; e.g. with one already seated, two are taken from the
        // intro line, and any slot is skipped when the line has no front Zoombini.
        int zoombinisOnCatapult = _catapultGroup.Occupants.Count;

        if (zoombinisOnCatapult < MAX_CATAPULT_ZOOMBINIS)
        {
            int numberToMove = MAX_CATAPULT_ZOOMBINIS - zoombinisOnCatapult;
            for (int index = 0; index < numberToMove; index++)
            {
                ZoombiniController zoombiniController = _introGroup.GetFirstZoombiniController() as ZoombiniController;
                if (zoombiniController != null)
                {
                    _zoombinisMoving++;
                    _introGroup.Remove(zoombiniController);
                    _preJumpGroup.AddToNextAvailable(zoombiniController);

                    // Each Zoombini goes through a chain: the pre-jump walk ends, it joins the
                    // catapult group, plays the cross animation, then walks into its catapult slot
                    // and reports arrival. Each handler clears the event before the next one is
                    // added, so a finished stage does not fire again.
                    zoombiniController.zoombiniTweenComplete += () =>
                    {
                        // Move the Zoombini to the catapult group.
                        _preJumpGroup.Remove(zoombiniController);
                        _catapultGroup.AddToNextAvailable(zoombiniController);
                        zoombiniController.ClearOnTweenCompleteEvent();

                        System.Action preJumpCallback = () =>
                        {
                            zoombiniController.zoombiniTweenComplete += () =>
                            {
                                zoombiniController.ClearOnTweenCompleteEvent();
                                zoombiniController.SetOrientation(Orient.RIGHT);
                                ZoombiniMovedOntoCatapult();
                            };
                            
                            _catapultGroup.OneZoombiniMoveIntoPosition(zoombiniController, -1f);
                        };

                        _catapultController.PlayCrossAnimation(zoombiniController, preJumpCallback);
                    };
                }
            }

            // Starts the pre-jump walk whose completion drives the handlers above.
            _preJumpGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1, null, null);
        }
    }

    /// <summary>
    /// This is to help make sure all zoombinis are in place before firing.
    /// </summary>
    private void ZoombiniMovedOntoCatapult()
    {
        // E.g. when two are sent, the button is enabled and highlighted only when the second
        // arrives, and the counters reset for the next refill; nothing is enabled once the puzzle
        // has ended.
        _zoombinisMoved++;
        if (_zoombinisMoved == _zoombinisMoving && !_finished)
        {
            _mudballMachineController.EnableArrowButton();
            _mudballMachineController.HighlightArrowButton();
            _zoombinisMoving = 0;
            _zoombinisMoved = 0;
        }
    }

    /// <summary>
    /// This plays the small succeeded animation when a zoombini has succeeded.
    /// Based on a random value, this plays the larger celebration animation occisionaly.
    /// </summary>
    private void ZoombiniSucceeded()
    {
        // About 30% of successes play the smaller celebration; it is skipped once every Zoombini
        // has succeeded, leaving the final one to Update.
        float randomValue = UnityEngine.Random.value;
        if (_successfulZoombinis.Count != _zoombinis.Count && randomValue < 0.3f)
        {
            CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
        }
    }

    private void LaunchZoombinis(int launchAmount, int hatch)
    {
        // Capped by how many are seated: a value-3 tile with two on the catapult launches two.
        _zoombinisToLaunch = Mathf.Min(launchAmount, _catapultGroup.CountFilledSlots());
        _hatch = hatch;
    }

    private void CheckOutOfMud()
    {
        // Loss needs all of these: mud out, no mudball in flight, no launch pending, and someone
        // not yet on the wall. It is re-run after each hit and landing, so a loss waits for those
        // to finish.
        if (_mudOut && !_finished && _mudballTile == null && _zoombinisToLaunch == 0 && _wallGroup.Occupants.Count < _zoombinis.Count)
        {
            _finished = true;
            MainController.Instance.PlayNarratorLose(Module.MudballWall);
            _mudballMachineController.DisableAllButtons();
            // Enables the HUD arrow so the player can leave after losing.
            HUDController.Instance.EnableArrow(true);
        }
    }
    #endregion

    #region Public Methods
    public void OnMudContainerFilled()
    {
        MoveZoombinisOntoCatapult();
    }

    public static void ArrowButtonPressed(MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
    {
        // The lookup is null when no tile has this combination; the result stays as the shot's
        // target until MudballHitWall.
        _instance._mudballTile = _instance._gridController.GetTileToShootAt(color, shape, fillColor);

        // Buttons stay off until MudballFormed or the catapult refill turns the arrow button back
        // on.
        _instance._mudballMachineController.DisableAllButtons();
        _instance._mudballClipController.Hide();
        _instance._mudballMachineController.FireMudball(_instance._mudballTile, color, shape, fillColor, null);
    }

    public static void BallColorChanged(MudballWallColors color)
    {
        _instance._mudballMachineController.ChangeBallColor(color, null);
    }

    public static void ShapeChanged(MudballWallShapes shape)
    {
        _instance._mudballMachineController.ChangeShape(shape, null);
    }

    public static void ShapeColorChanged(MudballWallColors color)
    {
        _instance._mudballMachineController.ChangeShapeColor(color, null);
    }

    public static void MudballFormed()
    {
        // Skips enabling while Zoombinis are pending or in the air, because the launch cycle
        // enables the button itself when it ends.
        if (_instance._zoombinisToLaunch == 0 && !_instance._zoombinisLaunching)
        {
            _instance._mudballMachineController.EnableArrowButton();
        }
    }

    public static void FormMudball()
    {
        _instance._mudballMachineController.CreateMudball();
    }

    public static void MudballHitWall()
    {
        // Only a tile with a value above zero that has not been hit before launches Zoombinis, so
        // hitting the same tile again launches no one.
        if (_instance._mudballTile._value > 0 && !_instance._mudballTile._hit)
        {
            _instance.LaunchZoombinis(_instance._mudballTile._value, _instance._mudballTile._hatch);
            _instance._mudballTile._hit = true;
        }
        // Clearing the target marks the shot as over for CheckOutOfMud.
        _instance._mudballTile=null;
        _instance.CheckOutOfMud();
    }

    /// <summary>
    /// Plays the puzzle failed narration and disables all buttons.
    /// </summary>
    public static void PuzzleFailed()
    {
        // This only sets the flag; the lose narration and button shutdown come from CheckOutOfMud,
        // and only once its other conditions hold.
        _instance._mudOut = true;
        _instance.CheckOutOfMud();
    }
    #endregion
}
