/*
 * Runs one session of the mirror-machine puzzle as a scene-wide singleton whose static accessors
 * all read through the instance stored in Awake. Start hides every level object and wires the HUD
 * arrow and the switch. PostStart then activates one level, plays the intro and starts music,
 * carts and crystal sparkle. During play, switch clicks go to the active level's Submit or Reset,
 * and Update enables the exit arrow only while nothing is busy and at least one Zoombini has got
 * through. The first arrow click queues the exit sequence and reports to DataManager; later clicks
 * report at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MirrorMachineController : ModuleControllerBase
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; every static member dereferences it, so any call
    /// outside that window throws a NullReferenceException.
    /// </summary>
    private static MirrorMachineController _singleton;

    [SerializeField] private GameObject _smallShardPrefab;
    [SerializeField] private GameObject _largeShardPrefab;

    [SerializeField] private MirrorSwitchController _mirrorSwitchController;
	[SerializeField] private MirrorMachineCartGenerator _mirrorCartGenerator;
    [SerializeField] private GameObject _mirrorLevelTypeA;
    [SerializeField] private GameObject _mirrorLevelTypeB;
    /// <summary>
    /// Levels 0 and 1 sit under the type A root and levels 2 and 3 under type B; PreparePuzzle
    /// turns on the matching root and InitLevel turns on the level.
    /// </summary>
    [SerializeField] private MirrorLevel _mirrorLevel0;
    [SerializeField] private MirrorLevel _mirrorLevel1;
    [SerializeField] private MirrorLevel _mirrorLevel2;
    [SerializeField] private MirrorLevel _mirrorLevel3;
    [SerializeField] private CustomZoombiniAnimations _customMirrorAnimations;
    [SerializeField] private MirrorCrystalController _crystalController;
    [SerializeField] private MirrorBeamsController _beamsController;

    /// <summary>
    /// The level picked by PreparePuzzle; OnSwitchClicked calls into it, and it stays null when the
    /// level number falls outside 0 to 3.
    /// </summary>
    private MirrorLevel _currentLevel;

    private List<Zoombini> _zoombinis;
    private List<MirrorShard> _shards;
    /// <summary>
    /// This class only reads this list and the carts list; other classes fill them through the
    /// static getters, and PuzzleComplete pairs entry i of one with entry i of the other.
    /// </summary>
    private List<ZoombiniController> _successfulZoombiniControllers = new List<ZoombiniController>();
    private List<MirrorMachineCartAnimationController> _cartsSent = new List<MirrorMachineCartAnimationController>();
    /// <summary>
    /// Ids from ReportLostZoombini, plus, on a non-practice exit, every Zoombini still in
    /// PuzzleZoombinis; it is created in Start only when CheckForMainScene passes.
    /// </summary>
    private List<int> _lostZoombinis;

    private EventSequencer _mainEventSequencer;
    /// <summary>
    /// Separates the first HUD arrow click, which runs the queued exit sequence, from later clicks,
    /// which report to DataManager directly.
    /// </summary>
    bool hasClickedArrow = false;

    private bool isPuzzleBusy = false;

    public static List<ZoombiniController> SentZoombiniControllers
    {
        get { return _singleton._successfulZoombiniControllers; }
    }

    public static List<MirrorMachineCartAnimationController> CartsSent
    {
        get { return _singleton._cartsSent; }
    }

    private int _successfulZoombinis = 0;
    public static int SuccessfulZoombinis
    {
        get { return _singleton._successfulZoombinis; }
        set { _singleton._successfulZoombinis = value; }
    }
	
	public static bool IsPuzzleBusy
    {
		get { return _singleton.isPuzzleBusy; }
		set { _singleton.isPuzzleBusy = value; }
    }

    public static List<Zoombini> PuzzleZoombinis
    {
        get {
            // Fetched from DataManager on first read and cached; IsPuzzleFinished is true once it
            // is empty, and on exit whatever remains is reported as lost.
            if (_singleton._zoombinis == null)
                _singleton._zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);

            return _singleton._zoombinis;
        }
    }

    public static List<MirrorShard> MirrorShards
    {
        get { return _singleton._shards; }
        set { _singleton._shards = value; }
    }

    public static MirrorSwitchController Switch
    {
        get { return _singleton._mirrorSwitchController; }
    }

    public static bool IsPuzzleFinished
    {
        get { return (PuzzleZoombinis.Count == 0); }
    }

    public static bool CanExitPuzzle
    {
        // With, say, 2 successful Zoombinis and IsPuzzleBusy false the arrow is enabled; any busy
        // step or 0 successes turns it off on the next frame.
        get { return (!IsPuzzleBusy && (SuccessfulZoombinis > 0)); }
    }

    public static CustomZoombiniAnimations CustomMirrorAnimations
    {
        get { return _singleton._customMirrorAnimations; }
    }

	public static MirrorMachineCartGenerator CartGenerator
    {
		get { return _singleton._mirrorCartGenerator; }
    }

    public static MirrorBeamsController BeamsController
    {
        get { return _singleton._beamsController; }
    }

    public static MirrorCrystalController CrystalController
    {
        get { return _singleton._crystalController; }
    }

    /// <summary>
    /// The new shard is parented to the controller's transform; the caller handles its position and
    /// data.
    /// </summary>
    public static GameObject GetSmallShard()
    {
        GameObject shard = GameObject.Instantiate(_singleton._smallShardPrefab);
        shard.transform.parent = _singleton.transform;
        return shard;
    }

    public static GameObject GetLargeShard()
    {
        GameObject shard = GameObject.Instantiate(_singleton._largeShardPrefab);
        shard.transform.parent = _singleton.transform;
        return shard;
    }

    protected override void Awake()
    {
        // Assigned before base.Awake, so the static accessors already resolve while the base
        // class's Awake runs.
        _singleton = this;
        base.Awake();
    }

	// Initialization
	private void Start()
	{
        // Outside the main scene none of this setup runs, so the sequencer, lost list and switch
        // handler stay unset.
        if(CheckForMainScene()) {
            _mirrorLevelTypeA.SetActive(false);
            _mirrorLevelTypeB.SetActive(false);
            _mirrorLevel0.gameObject.SetActive(false);
            _mirrorLevel1.gameObject.SetActive(false);
            _mirrorLevel2.gameObject.SetActive(false);
            _mirrorLevel3.gameObject.SetActive(false);

            // The arrow starts disabled; Update turns it back on once CanExitPuzzle holds.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

            _mainEventSequencer = EventSequencer.GetNewSequencer();
            _lostZoombinis = new List<int>();

            // Nothing in this class enables the switch; the exit path disables it again.
            Switch.IsEnabled = false;
            Switch.OnSwitchClicked += OnSwitchClicked;
        }
	}

    protected override void PostStart()
    {
        // PreparePuzzle runs first so _currentLevel is set before cart generation starts.
        PreparePuzzle();

        // Music names are 1-based: stored level 0 plays MirrorMachineL1a, level 3 plays L4a. This
        // uses the stored level even when PreparePuzzle switched to level 1, and the music starts
        // only from the intro sound's callback.
        int musicLevel = DataManager.Instance.CurrentPuzzleLevel + 1;

        MirrorSoundController.PlayIntro(delegate () {
            MusicController.Instance.PlayMusic(string.Format("audio/music/MirrorMachineL{0}a", musicLevel));
        });

        CartGenerator.InitCartGenerator();
        CrystalController.PlayCrystalSparkle();

        base.PostStart();
    }

    protected override void Update()
    {
        // Evaluated every frame, so the arrow follows IsPuzzleBusy and SuccessfulZoombinis without
        // any explicit notification.
        HUDController.Instance.EnableArrow(CanExitPuzzle);
        base.Update();
    }

    private void OnDestroy()
    {
        // HUDController.Instance can be null here, so the unsubscribe is guarded.
        if(HUDController.Instance != null) {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }

        // Switch reads through _singleton, so this unsubscribe has to come before _singleton is
        // cleared.
        Switch.OnSwitchClicked -= OnSwitchClicked;
        _singleton = null;
    }

	// Level controls
	private void PreparePuzzle()
	{
		int level = DataManager.Instance.CurrentPuzzleLevel;
		// One remaining Zoombini forces level 1 whatever was stored; stored level 3 with one
		// Zoombini loads _mirrorLevel1 under the type A root.
		if(PuzzleZoombinis.Count == 1 )
		{
			level = 1;
		}
		switch(level) {
			case 0:
			_mirrorLevelTypeA.SetActive(true);
				InitLevel(_mirrorLevel0);
				break;
			case 1:
			_mirrorLevelTypeA.SetActive(true);
				InitLevel(_mirrorLevel1);
				break;
			case 2:
			_mirrorLevelTypeB.SetActive(true);
				InitLevel(_mirrorLevel2);
				break;
			case 3:
			_mirrorLevelTypeB.SetActive(true);
				InitLevel(_mirrorLevel3);
				break;
			// Any other value activates nothing and leaves _currentLevel null.
			default:
				break;
		}
	}

	private void InitLevel(MirrorLevel currentLevel)
	{
		// The level object is activated before Init runs.
		_currentLevel = currentLevel;
		_currentLevel.gameObject.SetActive(true);
		_currentLevel.Init();
	}

	public static void ReportLostZoombini(Zoombini zmb)
	{
		// Only the id is kept; the whole list goes to DataManager.PuzzleDone on exit.
		_singleton._lostZoombinis.Add(zmb.id);
	}

    public static void PlayZoombiniCheer(bool playSFX)
    {
        // Copied into a list of the base type because DoCelebration takes MultipartBodyController
        // and List<T> is not covariant; 0.15 and 0.4 are passed through unchanged.
        List<MultipartBodyController> mpbcList = new List<MultipartBodyController>();
        for (int i = 0; i < SentZoombiniControllers.Count; i++)
        {
            mpbcList.Add(SentZoombiniControllers[i]);
        }
        CelebrationController.Instance.DoCelebration(mpbcList, playSFX, 0.15f, 0.4f);
    }

    public static void StopZoombiniCheer()
    {
        CelebrationController.Instance.HaltCelebration();
    }

	private void OnHUDArrow()
	{
        if (!hasClickedArrow) // first click
        {
            MusicController.Instance.StopMusic();
            hasClickedArrow = true;
            // disable the switch
            Switch.IsEnabled = false;

            EventSequence_PauseUntilEvent pauseBeforeMusic = EventSequence_PauseUntilEvent.GetNewPauseEvent();
            pauseBeforeMusic.name = "PauseUntilSoundIsDone";

            EventSequence_TimeDelay pauseBeforeSuccessSound = EventSequence_TimeDelay.GetNewTimeDelay();
            pauseBeforeSuccessSound.delay = 2.0f;

            EventSequence_Action musicAction = EventSequence_Action.GetNewAction();
            musicAction.actionToExecute = delegate ()
            {
                // The exit sound, the cart exit animations and the cheer start together; the pause
                // step queued next resumes through ContinueExecution when this clip finishes.
                SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", pauseBeforeMusic.ContinueExecution);
                PuzzleComplete();
                PlayZoombiniCheer(true);
            };

            EventSequence_Action puzzleDoneAction = EventSequence_Action.GetNewAction();
            puzzleDoneAction.name = "CallPuzzleDoneInDataManager";
            puzzleDoneAction.actionToExecute = delegate () {
                // Practice mode reports no losses; otherwise every Zoombini still in
                // PuzzleZoombinis is added to the lost ids before reporting.
                if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
                    DataManager.Instance.PuzzleDone();
                else
                {
                    for (int i = 0; i < PuzzleZoombinis.Count; i++)
                    {
                        _lostZoombinis.Add(PuzzleZoombinis[i].id);
                    }
                    DataManager.Instance.PuzzleDone(_lostZoombinis);
                }
            };

            // Both orders run musicAction, then a wait, then the report. With sound effects on,
            // the wait lasts until the ExitEQ clip ends; with them off, it is a fixed 2 seconds.
            if(DataManager.Instance.CurrentUserData.sfx) {
                _mainEventSequencer.AddDataToQueue(musicAction);
                _mainEventSequencer.AddDataToQueue(pauseBeforeMusic);
                _mainEventSequencer.AddDataToQueue(puzzleDoneAction);
            }
            else {
                _mainEventSequencer.AddDataToQueue(musicAction);
                _mainEventSequencer.AddDataToQueue(pauseBeforeSuccessSound);
                _mainEventSequencer.AddDataToQueue(puzzleDoneAction);
            }
            _mainEventSequencer.StartQueue();
        }
        else
        {
            // A later click skips the sequence and reports straight away, using the same practice
            // and lost-Zoombini rules.
            if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
                DataManager.Instance.PuzzleDone();
            else
            {
                for (int i = 0; i < PuzzleZoombinis.Count; i++)
                {
                    _lostZoombinis.Add(PuzzleZoombinis[i].id);
                }
                DataManager.Instance.PuzzleDone(_lostZoombinis);
            }
        }
	}

	private void OnSwitchClicked(bool isSwitchOn)
	{
		// Switch on calls Submit on the current level; switch off calls Reset.
		if(isSwitchOn)
		{
			_currentLevel.Submit ();
		}
		else 
		{
			_currentLevel.Reset ();
		}
	}

	private void PuzzleComplete()
	{
		// At most three carts animate, each paired by index with a sent Zoombini, so
		// SentZoombiniControllers needs at least as many entries as the carts walked. For i = 0
		// the frames run from position3_1_exit to position3_1_exit_end.
		for(int i = 0 ; i < CartsSent.Count && i < 3; i++)
		{
            MirrorMachineCartAnimationController currentCart = CartsSent[i];
            ZoombiniController currentZMB = SentZoombiniControllers[i];

            string beginFrame = String.Format("position3_{0}_exit", i + 1);
            string endFrame = beginFrame + "_end";
            // A slot holding a Zoombini syncs its animation with the cart from the same begin
            // frame; a null slot just plays the cart.
            if (currentZMB != null)
            {
                CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
                sync.SetSyncedZoombiniController(currentZMB);
                sync.SetAnimationController(currentCart);
                sync.SetAnimationBeginFrameName(beginFrame, endFrame);

                // The animation set is picked by the feet trait: the owner is zmb_MirrorMachine_
                // followed by that trait's entry in TRAIT_NAMES.
                string animOwner = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, currentZMB.Data.GetTraitValue(ZoombiniAttributes.FEET)];
                sync.LoadDataForAnimation(animOwner, beginFrame, true, CustomMirrorAnimations);

                sync.SyncAndPlay();
            }
            else if (currentCart != null)
            {
                currentCart.GoToAndPlay(beginFrame, endFrame);
            }
        }	
	}
}
