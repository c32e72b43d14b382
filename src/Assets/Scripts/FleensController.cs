/*
 * Runs one puzzle scene in which each Zoombini the player drags onto the path is chased by its own
 * Fleen, from setup through the chase animations to the exit. Start loads the Zoombinis into the
 * intro group and builds one Fleen per Zoombini with a level-dependent trait mapping. PostStart
 * walks the last arrivals in and plays the scripted intro, which ends by making the group
 * draggable. Each drop starts a chase or queues one, and the chase advances through tween-complete
 * and custom-animation callbacks that all read the shared _currentZoombini, _currentFleen and
 * _waitingZoombini. Finished pairs stack in the chase-end groups, and a pair pushed into the last
 * slot is lost; a branch chase that moves the hive to state 3 ends the level, and the HUD arrow
 * then sends everyone out and reports the result.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FleensController : ModuleControllerBase {
	/// <summary>
	/// OTHER VARIABLES
	/// </summary>
		private const int INTRO_WALKING_ZOOMBINIS = 3;
		/// <summary>
		/// Tween speeds swapped onto Zoombinis and Fleens: run speed for the intro dash and every
		/// chase stage, walk speed restored once a chase completes.
		/// </summary>
		private const float kRunSpeed = 1100;
		private const float kWalkSpeed = 600;
		/// <summary>
		/// Prefix that BuildAudioPath puts before every clip name in this class except the HUD exit
		/// sound.
		/// </summary>
		private const string kBaseAudioPath = "audio/Fleens/";
		
		private const string kTreeSpin = "FLETreespin";
		private const string kLastChase = "FLElastChase";
		private const string kBranchJump = "FLEbranchjump";
		private const string kPlatformJump = "FLEledgeJump";
		private const string kFleenLandHive = "FLEland_hive1";
		private const string kSwarmExplosion = "FLEswarm_explosion";
		/// <summary>
		/// Format for the notice clip picked in PlayFleenNotice; {0:00} pads the number to two
		/// digits, so 7 becomes FLEnotice07.
		/// </summary>
		private const string kFleenNotice = "FLEnotice{0:00}";
		
	/// <summary>
	/// SCENE OBJECTS
	/// </summary>
		[SerializeField]
		private GameObject _zoombiniSpawnPoint;
		/// <summary>
		/// Zoombini data for this puzzle, in the order LoadZoombinis created controllers and
		/// BuildFleens created Fleens, which is what lets index i pair them.
		/// </summary>
		List<Zoombini> _zoombinis;
		[SerializeField]
		private GameObject _fleensPrefab;
		/// <summary>
		/// Fleen data built in BuildFleens; index i holds the Fleen derived from _zoombinis[i], and
		/// its id is set to i.
		/// </summary>
		List<Fleen> _fleens;
		[SerializeField]
		private DestinationGroup _zmbIntroSequenceGroup,
		_zmbIntroDestinationGroup,
		_zmbChaseEndDestination,
		_zmbMoveToTreeGroup,
		_zmbMoveBehindTreeGroup,
		_zmbMoveForwardTreeGroup,
		_zmbMoveBeforeTreeGroup;
		[SerializeField]
		private DropTargetController _zmbPathDropTarget, _rearrangeDropTargetController;
		[SerializeField]
		private DestinationGroup _fleensPlatformPositions,
		_fleensCliffPositions,
		_fleensBeeBranchPositions,
		_fleensChaseEndPosition,
		_fleensMoveToTreeGroup,
		_fleensMoveBehindTreeGroup,
		_fleensMoveForwardTreeGroup,
		_fleensMoveBeforeTreeGroup,
		_fleensRunFromBeesGroup1,
		_fleensRunFromBeesGroup2,
		_fleensRunOffScreenGroup;
		[SerializeField]
		private DestinationGroup _zmbExitGroupFromTree, _zmbExitGroupFromIntro;
		[SerializeField]
		private FleensBeehiveController _beeHiveBranch;
		[SerializeField]
		private GameObject _fleenDropStart;
		[SerializeField]
		private FleensChaseBlurController _blurController;
		/// <summary>
		/// Maps each Zoombini's data to the FleenController built from it; filled in BuildFleens
		/// before the Fleens are shuffled, and read in InitChaseScene to find who chases a dropped
		/// Zoombini.
		/// </summary>
		[SerializeField]
		private Dictionary<Zoombini, FleenController> _zmbFleenMatch;
		[SerializeField]
		private CustomZoombiniAnimations _fleensCustomAnimations;
		
	/// <summary>
	/// PUZZLE CHASE OBJECTS/VARIABLES
	/// </summary>
		private ZoombiniController _currentZoombini, _waitingZoombini;
		/// <summary>
		/// Together with the two fields above this is the chase state: _currentZoombini and
		/// _currentFleen are the pair running now, and _waitingZoombini is at most one queued drop
		/// that PrepareNextChase starts next.
		/// </summary>
		private FleenController _currentFleen;
		/// <summary>
		/// Number of slots StartLevel1 strips from the top of both chase-end groups, so fewer
		/// finished pairs fit before ShiftEndGroups loses one.
		/// </summary>
		private int _levelTwoSlotsToRemove = 2;
		/// <summary>
		/// Text table of the Zoombini-to-Fleen trait mapping, built at the end of BuildFleens and
		/// shown through DebugText.
		/// </summary>
		private string attributeMap = string.Empty;
		/// <summary>
		/// Shared generator for the variation permutations, the swap choice and the wild trait in
		/// BuildFleens.
		/// </summary>
		private System.Random rand = new System.Random();
		/// <summary>
		/// Walking or tree-spin sound currently playing for the chase; each new one destroys the
		/// previous, so only one plays at a time.
		/// </summary>
		private SecondaryAudioSource _lastWalkingSrc;

	/// <summary>
	/// OTHER VARIABLES
	/// </summary>
		private EventSequencer _mainEventSequencer;
		/// <summary>
		/// Ids of Zoombinis lost in ShiftEndGroups; a non-empty list picks the lose narration and
		/// is passed to PuzzleDone outside practice mode.
		/// </summary>
		private List<int> _lostZoombinis;
		/// <summary>
		/// True after the first HUD arrow press, so a second press skips the exit sequence and
		/// reports the result at once.
		/// </summary>
		private bool hasClickedArrow;
		/// <summary>
		/// Set only by LevelSucceed; until then Update keeps the HUD arrow off.
		/// </summary>
		private bool canProceed;
		/// <summary>
		/// True from a chase's notice clip until DoGroundChase, so OnZoombiniDropped sends back any
		/// drop made in that window.
		/// </summary>
		private bool isPlayingFleenSound;
		
	/// <summary>
	/// AUDIO SET-UP
	/// </summary>
		private readonly List<string> kFleenHeadHits = new List<string>()
		{
			"FLEheadhit01",
			"FLEheadhit02",
			"FLEhit01",
			"FLEhit02",
			"FLEhit03",
			"FLEhit04",
			"FLEhit05",
			"FLEhit06",
			"FLEhit07",
			"FLEhit08",
			"FLEhit09",
			"FLEhit10",
			"FLEhit11",
			"FLEhit12",
			"FLEhit13",
			"FLEhit14",
			"FLEhit15",
		};
		/// <summary>
		/// Walking sound pairs indexed by a Fleen's feet value, so feet must be 0 to 4; element 0
		/// plays while the Fleen runs the chase, element 1 once it heads to its end position.
		/// </summary>
		private readonly List<List<string>> _fleensWalkingSFX = new List<List<string>>()
		{
			new List<string> {"FLEboots1", "FLEboots2"},
			new List<string> {"FLEheels1", "FLEheels2"},
			new List<string> {"FLErocket1", "FLErocket2"},
			new List<string> {"FLEtank1", "FLEtank2"},
			new List<string> {"FLEmotorcycle1", "FLEmotorcycle2"}
		};
			
	/// <summary>
	/// Setup runs only when CheckForMainScene passes. The arrow stays hidden until LevelSucceed and
	/// Update enable it, and PreparePuzzle needs _zoombinis, which LoadZoombinis fills first.
	/// </summary>
	private void Start()
	{
		if (CheckForMainScene())
		{
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
			
			LoadZoombinis();
			PreparePuzzle();
			
			// Only MoveFleensOffScreen and OnHUDArrow queue on this sequencer, and both run after
			// setup.
			_mainEventSequencer = EventSequencer.GetNewSequencer();
			_lostZoombinis = new List<int>();
		}
	}
	
	/// <summary>
	/// Walks the intro group into place single file, which moves the Zoombinis still at the spawn
	/// point, then starts the scripted intro before the base class continues.
	/// </summary>
	protected override void PostStart()
	{
		_zmbIntroDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, delegate() {
			foreach( ZoombiniController zc in _zmbIntroDestinationGroup.Occupants )
			{
				// Sort order comes from height, so lower on screen draws in front. The cast
				// truncates before the multiply, so y = -3.4 gives (int)3.4 = 3 and order 30.
				zc.SetSortingOrder((int)(-zc.gameObject.transform.position.y) * 10, false);
			}
		}, null);
		
		// Pose and order are also set right away, since the callback above only runs once the
		// single-file walk completes.
		foreach( ZoombiniController zc in _zmbIntroDestinationGroup.Occupants )
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			zc.SetSortingOrder((int)(-zc.gameObject.transform.position.y) * 10, false);
		}
		DoIntroSequence();
		base.PostStart();
	}
	
	protected override void Update()
	{
		// The arrow appears only after LevelSucceed has set canProceed and while no chase is
		// running or queued.
		HUDController.Instance.EnableArrow(_currentZoombini == null && _currentFleen == null && _waitingZoombini == null && canProceed);
		base.Update();
	}
	
	/// <summary>
	/// Returns a pooled delay step holding its wait in seconds, for chaining between actions in an
	/// EventSequencer.
	/// </summary>
	private EventSequence_TimeDelay GetDelay( float delay)
	{
		EventSequence_TimeDelay td = EventSequence_TimeDelay.GetNewTimeDelay();
		td.delay = delay;
		return td;
	}
	
	/// <summary>
	/// Scripted intro with the first Zoombini of the intro group: it steps to the sequence spot,
	/// yells, runs back at run speed, yells again and slows to a walk. The steps run in queue order
	/// with waits of 3.2, 1, 1, 1.4, .5 and .5 seconds between them. Only the last step makes the
	/// intro group draggable, so no drop can start a chase during the intro.
	/// </summary>
	private void DoIntroSequence()
	{
		EventSequencer es = EventSequencer.GetNewSequencer();
		
		ZoombiniController zc = _zmbIntroDestinationGroup.GetFirstZoombiniController() as ZoombiniController;
		zc.IdleAllowed = false;
		
		// Yell
		EventSequence_Action ea1 = EventSequence_Action.GetNewAction();
		ea1.actionToExecute = delegate() {
			// Slot 0 of the sequence group is the yelling spot; a later step places the Zoombini
			// in slot 0 of the intro group again.
			_zmbIntroSequenceGroup.AddToSlot(zc, 0);
			_zmbIntroSequenceGroup.OneZoombiniMoveIntoPosition(zc, -1);
		};
		es.AddDataToQueue(ea1);
		es.AddDataToQueue(GetDelay(3.2f));
		
		EventSequence_Action ea2 = EventSequence_Action.GetNewAction();
		ea2.actionToExecute = delegate() {
			zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
			ZoombiniSoundController.PlaySound(zc, ZoombiniSound.Warning);
		};
		es.AddDataToQueue(ea2);
		
		es.AddDataToQueue(GetDelay(1f));
		
		// Run
		
		EventSequence_Action ea4 = EventSequence_Action.GetNewAction();
		ea4.actionToExecute = delegate() {
			zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
			ZoombiniSoundController.PlaySound(zc, ZoombiniSound.Warning);
			zc.Speed = kRunSpeed;
		};
		es.AddDataToQueue(ea4);
	
		es.AddDataToQueue(GetDelay(1f));
		
		EventSequence_Action ea5 = EventSequence_Action.GetNewAction();
		ea5.actionToExecute = delegate() {
			_zmbIntroDestinationGroup.AddToSlot(zc, 0);
			_zmbIntroDestinationGroup.OneZoombiniMoveIntoPosition(zc, -1);
		};
		es.AddDataToQueue(ea5);
		
		es.AddDataToQueue(GetDelay(1.4f));
		
		// Arrive
		
		EventSequence_Action ea7 = EventSequence_Action.GetNewAction();
		ea7.actionToExecute = delegate() {
			ZoombiniSoundController.PlaySound(zc, ZoombiniSound.Warning);
			zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
		};
		
		es.AddDataToQueue(ea7);
		es.AddDataToQueue(GetDelay(.5f));
		
		EventSequence_Action ea8 = EventSequence_Action.GetNewAction();
		ea8.actionToExecute = delegate() {
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			zc.SetOrientation(Orient.RIGHT);
			zc.Speed = kWalkSpeed;
		};
		es.AddDataToQueue(ea8);
		es.AddDataToQueue(GetDelay(.5f));
		
		// Final general yell
		
		EventSequence_Action ea9 = EventSequence_Action.GetNewAction();
		ea9.actionToExecute = delegate() {
			_zmbIntroDestinationGroup.SetAllDraggable(true);
		};
		es.AddDataToQueue(ea9);
		
		es.StartQueue();
	}
	
	/// <summary>
	/// Creates one ZoombiniController per Zoombini from the Main/ZoombiniController resource,
	/// parented to this object and placed at the spawn point. Each stays non-draggable until the
	/// intro ends and reports pick-up and drop to this class.
	/// </summary>
	private void LoadZoombinis()
	{
		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
		int max = _zoombinis.Count;
		for( int i = 0; i < max; i++ )
		{
			GameObject zmbPrefab = Resources.Load( "Main/ZoombiniController") as GameObject;
			ZoombiniController zmb = GameObject.Instantiate( zmbPrefab ).GetComponent("ZoombiniController") as ZoombiniController;
			zmb.gameObject.transform.parent = base.gameObject.transform;
			zmb.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
			Zoombini zData = _zoombinis[i];
			zmb.InitWithData(zData);
			zmb.Draggable = false;
			
			zmb.zoombiniPickedUp += OnZoombiniPickedUp;
			zmb.zoombiniDropped += OnZoombiniDropped;
			
			_zmbIntroDestinationGroup.AddToNextAvailable(zmb);
			// All but the last three snap into their intro slots at once, and the last three stay
			// at the spawn point for PostStart to walk in. With 16 Zoombinis, indices 0 to 12 snap
			// and 13 to 15 walk; with three or fewer, all snap.
			if( i < max - INTRO_WALKING_ZOOMBINIS || max <= INTRO_WALKING_ZOOMBINIS )
			{
				_zmbIntroDestinationGroup.SnapIntoPosition(zmb);
				zmb.SetSortingOrder((int)(-zmb.gameObject.transform.position.y) * 10, false);
			}
		}
		// The hive's starting state depends on how many Zoombinis play.
		_beeHiveBranch.SetStateForLevelStart(_zoombinis.Count);
	}
	
	/// <summary>
	/// Chooses the trait mapping by level: levels 0 and 1 keep each trait on its own Fleen trait
	/// with shuffled variations, level 2 also exchanges every trait, and level 3 does that and
	/// randomizes one Fleen trait. Any other level logs an error and builds no Fleens.
	/// </summary>
	private void PreparePuzzle()
	{
		Debug.Log("Fleens Level: " + DataManager.Instance.CurrentPuzzleLevel);
		switch(DataManager.Instance.CurrentPuzzleLevel)
		{
			case 0:
				StartLevel0();
				break;
			case 1:
				StartLevel1();
				break;
			case 2:
				StartLevel2();
				break;
			case 3:
				StartLevel3();
				break;
			default:
				Debug.LogError("Invalid Difficulty: " + DataManager.Instance.CurrentPuzzleLevel);
				break;
		}
	}
	
	private void StartLevel0()
	{
		BuildFleens(0, _zoombinis);
	}

	/// <summary>
	/// Same Fleens as level 0, but the top two chase-end slots are removed from both the Zoombini
	/// and the Fleen group, so the two groups stay the same length for ShiftEndGroups.
	/// </summary>
	private void StartLevel1()
	{
		StartLevel0();
		
		//Remove top 2 zmbs
		for( int i = 0; i < _levelTwoSlotsToRemove; i++ )
		{
			// CountAllSlots is read again on each pass, so the last remaining slot is the one
			// removed every time.
			_zmbChaseEndDestination.RemoveSlot(_zmbChaseEndDestination.CountAllSlots() - 1);
			_fleensChaseEndPosition.RemoveSlot(_fleensChaseEndPosition.CountAllSlots() - 1);
		}
	}
	
	private void StartLevel2()
	{
		BuildFleens(4, _zoombinis);
	}

	
	private void StartLevel3()
	{
		BuildFleens(5, _zoombinis);
	}
	
	#region Interaction
		
		/// <summary>
		/// Moves the picked-up Zoombini to the drag layer and dangles it while it is held.
		/// </summary>
		private void OnZoombiniPickedUp(ZoombiniController zc)
		{
			zc.ReturnToDefaultSortLayer();
			zc.MoveToDragLayer(true);
			zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

		}
		
		/// <summary>
		/// A drop has three outcomes: no target sends it back to its intro slot; the rearrange
		/// target leaves it where it was dropped and re-sorts it by height; any other target snaps
		/// it there, locks it and then starts or queues a chase.
		/// </summary>
		private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
		{
			if(dt != null)
			{
				if(dt == _rearrangeDropTargetController)
				{
					zc.MoveToDragLayer(false);
					zc.SetSortingOrder((int)(-zc.gameObject.transform.position.y) * 10, false);
					zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);

				}
				else
				{
					zc.MoveToDragLayer(false);
								zc.gameObject.transform.position = dt.gameObject.transform.position;
								zc.Draggable = false;
								zc.SetOrientation(Orient.RIGHT);
								zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
								// A chase starts only if none is running and no notice clip is
								// playing; otherwise one Zoombini may wait. While a notice clip
								// plays both tests fail, so the drop is sent back even when
								// nothing is queued.
								if (_currentZoombini == null && !isPlayingFleenSound)
								{
									InitChaseScene(zc);
								}
								else if (_waitingZoombini == null && !isPlayingFleenSound)
								{
									_waitingZoombini = zc;
								}
								else
								{
									ReturnDroppedZoombini(zc);
								}
				}
			}
			else
			{
				ReturnDroppedZoombini(zc);
			}
		}

		/// <summary>
		/// Only Zoombinis still in the intro group are snapped back and made draggable again; one
		/// that has left that group stays where it is.
		/// </summary>
		private void ReturnDroppedZoombini(ZoombiniController zc)
		{
			if( _zmbIntroDestinationGroup.Contains(zc) )
			{
				zc.Draggable = true;
				_zmbIntroDestinationGroup.SnapIntoPosition(zc);
				zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
				zc.SetOrientation(Orient.RIGHT);
			}
		}
	#endregion
	
	#region Chase and Events
	
		#region Segment 1 - From Droppoint to Splash Block
		
		/// <summary>
		/// Starts a chase after a random notice clip. The chase state is set inside the callback,
		/// so _currentZoombini stays null until the clip ends and isPlayingFleenSound blocks drops
		/// meanwhile. A Fleen from the branch advances the hive; when IncrementState returns 3 this
		/// becomes the final chase, dragging stops and the other Fleens jump away. The jump
		/// animation plays first, then PlayLanding or PlayLandingFinal.
		/// </summary>
		private void InitChaseScene(ZoombiniController zc)
		{
			isPlayingFleenSound = true;
			PlayFleenNotice(
			delegate{
				// The queue is cleared here because PrepareNextChase passes the waiting Zoombini
				// itself back in as zc.
				_waitingZoombini = null;
				_currentZoombini = zc;
				Zoombini z = _currentZoombini.Data;
				_currentFleen = _zmbFleenMatch[z];
				
				int branchPosition = CheckForBranchFleen(_currentFleen);
				if(branchPosition != -1){
					int nextState = _beeHiveBranch.IncrementState();
					_beeHiveBranch.PlayState(nextState);
					if(nextState == 3){
						_zmbIntroDestinationGroup.SetAllDraggable(false);
						MoveFleensOffScreen();
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(branchPosition, _currentFleen), 15, PlayLandingFinal); 
						PlaySound(kLastChase);
					} else {
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(branchPosition, _currentFleen), 15, PlayLanding);
					}
				}else{
					CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(branchPosition, _currentFleen), 15, PlayLanding);
				}
			}
			);
		}

		/// <summary>
		/// Returns the Fleen's slot on the bee branch, or -1 when it sits on the platform or the
		/// cliff.
		/// </summary>
		private int  CheckForBranchFleen(FleenController fc)
		{
			
			return _fleensBeeBranchPositions.GetIndexOfController(fc);

		}
		
		#endregion
		
		#region Custom Animations
			
			/// <summary>
			/// Builds the jump-off animation for a Fleen, choosing the folder by its feet trait
			/// name and the clip by where it jumps from. Building it also plays its sounds at once,
			/// and a branch jump cheers the chase-end Zoombinis without sound. Branch slot 0 gives
			/// jumpOffBranch_slot1.
			/// </summary>
			private CustomFleenAnimationSync GetFleenJumpSync( int positionOnBranch, FleenController currentFleen)
			{
				CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
				sync.SetSyncedFleenController(currentFleen);
				string fleenFolder = "fleens_custom_";
				fleenFolder += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
				if(positionOnBranch == -1)
				{
					PlaySound(kPlatformJump);
					sync.LoadDataForAnimation( _fleensCustomAnimations, fleenFolder, "jumpOffPlatform", true );
				}else{
					PlayZoombiniCheer(false);
					PlaySound(kBranchJump);
					PlaySound(kFleenLandHive);
					string aniName = "jumpOffBranch_slot" + (positionOnBranch + 1);
					sync.LoadDataForAnimation( _fleensCustomAnimations, fleenFolder, aniName, true );
				}
				
				return sync;
			}
			
			/// <summary>
			/// Puts the current Fleen at the drop start, plays its landing animation, then starts
			/// the ground chase.
			/// </summary>
			private void PlayLanding()
			{
				_currentFleen.gameObject.transform.position = _fleenDropStart.transform.position;
				CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
				sync.SetSyncedFleenController(_currentFleen);
				string fleenFolder = "fleens_custom_";
				fleenFolder += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,_currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
				sync.LoadDataForAnimation( _fleensCustomAnimations, fleenFolder,"land",true );
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, DoGroundChase);
			}
			/// <summary>
			/// Same landing as PlayLanding, but it leads into DoGroundChaseFinal.
			/// </summary>
			private void PlayLandingFinal()
			{
				_currentFleen.gameObject.transform.position = _fleenDropStart.transform.position;
				CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
				sync.SetSyncedFleenController(_currentFleen);
				string fleenFolder = "fleens_custom_";
				fleenFolder += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,_currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
				sync.LoadDataForAnimation( _fleensCustomAnimations, fleenFolder, "land",true );
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, DoGroundChaseFinal);
			}
			
			/// <summary>
			/// Runs both chasers to the before-tree spots at run speed, with the Fleen drawn just
			/// above the Zoombini. It clears isPlayingFleenSound, so drops are accepted again. Old
			/// tween handlers are cleared first so that no callback from an earlier stage fires on
			/// arrival.
			/// </summary>
			private void DoGroundChase()
			{
				Debug.Log("Chasing");
				isPlayingFleenSound = false;
				_currentZoombini.LastSlot = -1;
				_currentFleen.LastSlot = -1;
				_currentZoombini.Speed = kRunSpeed;
				_currentFleen.Speed = kRunSpeed;
				
				_currentZoombini.SetSortingLayer("Midground", false);
				_currentZoombini.SetSortingOrder(2, false);
				_currentFleen.SetSortingLayer("Midground", false);
				_currentFleen.SetSortingOrder(3, false);
				
				_currentZoombini.ClearOnTweenCompleteEvent();
				_currentFleen.ClearOnTweenCompleteEvent();
				
				// Only the first chase, while no pair has finished, goes round the tree and
				// through the blur. Later chases go straight on: the Zoombini's arrival first
				// shifts the end groups up one slot and then takes the next free one, and the
				// Fleen's arrival sends it to its end position, where ChaseComplete runs.
				if(_zmbChaseEndDestination.CountFilledSlots() == 0)
				{
					_currentZoombini.zoombiniTweenComplete += ZMBMoveToTree;
					_currentFleen.zoombiniTweenComplete += FleenMoveToTree;
				}else{
					_currentZoombini.zoombiniTweenComplete += ShiftEndGroups;
					_currentZoombini.zoombiniTweenComplete += FinishChaseZoombini;
					_currentFleen.zoombiniTweenComplete += FinishChaseFleen;
				}
				
				
				_zmbMoveBeforeTreeGroup.AddToNextAvailable(_currentZoombini);
				_zmbMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini);
				_fleensMoveBeforeTreeGroup.AddToNextAvailable(_currentFleen);
				_fleensMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen);
				if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
				// Walking clip chosen by the Fleen's feet value.
				_lastWalkingSrc = PlaySound(_fleensWalkingSFX[_currentFleen.Data.feet][0]);
				
			}
			
			/// <summary>
			/// Final chase: the Zoombini finishes as in a later normal chase, but the Fleen runs to
			/// the first run-from-bees spot, then the second, then starts FleensAllRunOffScreen.
			/// Sort order 30 keeps the Fleen well above the Zoombini in Midground.
			/// </summary>
			private void DoGroundChaseFinal()
			{
				Debug.Log("FinalChasing");
				_currentZoombini.LastSlot = -1;
				_currentFleen.LastSlot = -1;
				_currentZoombini.Speed = kRunSpeed;
				_currentFleen.Speed = kRunSpeed;
				
				_currentZoombini.SetSortingLayer("Midground", false);
				_currentZoombini.SetSortingOrder(2, false);
				_currentFleen.SetSortingLayer("Midground", false);
				_currentFleen.SetSortingOrder(30, false);
				
				_currentZoombini.ClearOnTweenCompleteEvent();
				_currentFleen.ClearOnTweenCompleteEvent();
				_currentZoombini.zoombiniTweenComplete += ShiftEndGroups;
				_currentZoombini.zoombiniTweenComplete += FinishChaseZoombini;
				// Handler for the first leg; it replaces itself with FleensAllRunOffScreen before
				// sending the Fleen on to the second group.
				_currentFleen.zoombiniTweenComplete += delegate{
					_currentFleen.ReturnToDefaultSortLayer();
					_currentFleen.ReturnToDefaultSortOrder();
					_currentFleen.LastSlot = -1;
					_currentFleen.ClearOnTweenCompleteEvent();
					_currentFleen.zoombiniTweenComplete += FleensAllRunOffScreen;
					_fleensRunFromBeesGroup2.AddToNextAvailable(_currentFleen);
					_fleensRunFromBeesGroup2.OneZoombiniMoveIntoPosition(_currentFleen);
				};
				
				_zmbMoveBeforeTreeGroup.AddToNextAvailable(_currentZoombini);
				_zmbMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini);
				_fleensRunFromBeesGroup1.AddToNextAvailable(_currentFleen);
				_fleensRunFromBeesGroup1.OneZoombiniMoveIntoPosition(_currentFleen);
				
				
			}
			
			
			
			#region Chase Stage 01
			
			/// <summary>
			/// First tree stage for the Zoombini: it moves to the tree and, on arrival, behind it.
			/// </summary>
			private void ZMBMoveToTree()
			{
				_currentZoombini.LastSlot = -1;
				_currentZoombini.ClearOnTweenCompleteEvent();
				_currentZoombini.zoombiniTweenComplete += ZMBMoveBehindTree;
				_zmbMoveToTreeGroup.AddToNextAvailable(_currentZoombini);
				_zmbMoveToTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini);
				
			}
			
			/// <summary>
			/// The Fleen's side of the tree route; the Fleen's arrival behind the tree, not the
			/// Zoombini's, triggers the blur.
			/// </summary>
			private void FleenMoveToTree()
			{
				_currentFleen.LastSlot = -1;
				_currentFleen.ClearOnTweenCompleteEvent();
				_currentFleen.zoombiniTweenComplete += FleenMoveBehindTree;
				_fleensMoveToTreeGroup.AddToNextAvailable(_currentFleen);
				_fleensMoveToTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen);
			}
			
			/// <summary>
			/// Sort order 0 in Midground puts the Zoombini behind the tree. No next handler is
			/// added, because DoBlur and ContinueChase move it on.
			/// </summary>
			private void ZMBMoveBehindTree()
			{
				_currentZoombini.LastSlot = -1;
				_currentZoombini.ClearOnTweenCompleteEvent();
				_zmbMoveBehindTreeGroup.AddToNextAvailable(_currentZoombini);
				_zmbMoveBehindTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini);
				_currentZoombini.SetSortingLayer("Midground", false);
				_currentZoombini.SetSortingOrder(0, false);
				
			}
			
			private void FleenMoveBehindTree()
			{
				_currentFleen.LastSlot = -1;
				_currentFleen.ClearOnTweenCompleteEvent();
				_currentFleen.zoombiniTweenComplete += DoBlur;
				_fleensMoveBehindTreeGroup.AddToNextAvailable(_currentFleen);
				_fleensMoveBehindTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen);
				_currentFleen.SetSortingLayer("Midground", false);
				_currentFleen.SetSortingOrder(0, false);
				
			}
			
			/// <summary>
			/// Hides both chasers and plays the tree-spin sound while the blur effect runs, then
			/// resumes with ContinueChase.
			/// </summary>
			private void DoBlur()
			{
				_currentFleen.gameObject.SetActive(false);
				_currentZoombini.gameObject.SetActive(false);
				if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
				_lastWalkingSrc = PlaySound(kTreeSpin);
				_blurController.PlayBlur(ContinueChase);
			}
			
			/// <summary>
			/// Shows both again in front of the tree, snapped into place with no tween, and sends
			/// each to its chase-end slot.
			/// </summary>
			private void ContinueChase()
			{
				_currentFleen.gameObject.SetActive(true);
				_currentZoombini.gameObject.SetActive(true);
				_currentFleen.LastSlot = -1;
				_currentZoombini.LastSlot = -1;
				_currentZoombini.ReturnToDefaultSortLayer();
				_currentZoombini.ReturnToDefaultSortOrder();
				_currentFleen.ReturnToDefaultSortLayer();
				_currentFleen.ReturnToDefaultSortOrder();
				
				_zmbMoveForwardTreeGroup.AddToNextAvailable(_currentZoombini);
				_zmbMoveForwardTreeGroup.SnapIntoPosition(_currentZoombini);
				_fleensMoveForwardTreeGroup.AddToNextAvailable(_currentFleen);
				_fleensMoveForwardTreeGroup.SnapIntoPosition(_currentFleen);
				FinishChaseZoombini();
				FinishChaseFleen();
			}

			#endregion
			
			#region Chase Stage 03
			
			/// <summary>
			/// Sends the current Zoombini to the next free chase-end slot; a one-shot handler turns
			/// it right when it gets there and then clears itself.
			/// </summary>
			private void FinishChaseZoombini()
			{
				
				_currentZoombini.ReturnToDefaultSortLayer();
				_currentZoombini.ReturnToDefaultSortOrder();
				_currentZoombini.ClearOnTweenCompleteEvent();
				_currentZoombini.LastSlot = -1;
				
				_currentZoombini.zoombiniTweenComplete += delegate{
				_currentZoombini.SetOrientation(Orient.RIGHT);
					_currentZoombini.ClearOnTweenCompleteEvent();
				};
				
				_zmbChaseEndDestination.AddToNextAvailable(_currentZoombini);
				_zmbChaseEndDestination.OneZoombiniMoveIntoPosition(_currentZoombini);
			}
			/// <summary>
			/// Sends the current Fleen to the next free chase-end position, facing right on
			/// arrival, where ChaseComplete runs. The walking clip started first is destroyed again
			/// at once and the second clip of the pair takes its place.
			/// </summary>
			private void FinishChaseFleen()
			{
				if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
				_lastWalkingSrc = PlaySound(_fleensWalkingSFX[_currentFleen.Data.feet][0]);
				
				
				_currentFleen.ReturnToDefaultSortLayer();
				_currentFleen.ReturnToDefaultSortOrder();
				
				_currentFleen.ClearOnTweenCompleteEvent();
				_currentFleen.LastSlot = -1;
				
				_currentFleen.zoombiniTweenComplete += delegate{	
				_currentFleen.SetOrientation(Orient.RIGHT);
				};
				_currentFleen.zoombiniTweenComplete += ChaseComplete;
				_fleensChaseEndPosition.AddToNextAvailable(_currentFleen);
				_fleensChaseEndPosition.OneZoombiniMoveIntoPosition(_currentFleen);
				if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
				_lastWalkingSrc = PlaySound(_fleensWalkingSFX[_currentFleen.Data.feet][1]);
			}
			
			#endregion
			
			#region Chase Stage 04
			
			/// <summary>
			/// Ends the level: the Fleens from the first run-from-bees group and the chase-end
			/// positions join the run-off group, which may already hold Zoombinis and Fleens lost
			/// in ShiftEndGroups. Every member gets run speed and loses any leftover handlers, then
			/// all move together.
			/// </summary>
			private void FleensAllRunOffScreen()
			{
				_currentFleen.ReturnToDefaultSortLayer();
				_currentFleen.ReturnToDefaultSortOrder();
				
				_fleensRunOffScreenGroup.TransferInEntireGroup(_fleensRunFromBeesGroup1, false);
				_fleensRunOffScreenGroup.TransferInEntireGroup(_fleensChaseEndPosition, false);
				
				for (int i = 0; i < _fleensRunOffScreenGroup.CountAllSlots(); ++i)
				{
					MultipartBodyController fc = _fleensRunOffScreenGroup.GetControllerAtIndex(i);
					if( fc != null )
					{
						fc.ClearOnTweenCompleteEvent();
						fc.Speed = kRunSpeed;
					}
				}

				FleenController firstFleen = null;
				// Searches from the last slot down for the first FleenController; Zoombini
				// occupants cast to null and are skipped. Its arrival clears the chase state and
				// calls LevelSucceed.
				for (int i = _fleensRunOffScreenGroup.CountAllSlots() - 1; i >= 0; --i)
				{
					firstFleen = _fleensRunOffScreenGroup.GetControllerAtIndex(i) as FleenController;
					if(firstFleen != null)
						break;
				}
				
				firstFleen.zoombiniTweenComplete += delegate {
					firstFleen.ClearOnTweenCompleteEvent();
					_currentZoombini = null;
					_currentFleen = null;
					LevelSucceed();
				};
				
				_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
				
			}
			
			
			#endregion

			#region Defeat

			/// <summary>
			/// Moves every finished pair up one slot in both end groups, then checks the last slot.
			/// If a Zoombini now sits there, it and the Fleen in the last Fleen slot are lost: the
			/// id is recorded, both leave their groups, play their fall animations on arrival and
			/// then join the run-off group. The Fleen is read from the last Fleen slot, so a Fleen
			/// is expected there whenever the last Zoombini slot is filled.
			/// </summary>
			private void ShiftEndGroups()
			{
				_zmbChaseEndDestination.IncrementAll(1);
				
				// Each moved Zoombini gets a one-shot handler that turns it right on arrival.
				for (int i = 0; i < _zmbChaseEndDestination.Occupants.Count; ++i) {
					ZoombiniController zc = _zmbChaseEndDestination.Occupants[i] as ZoombiniController;
					if( zc != null )
					{
						zc.ClearOnTweenCompleteEvent();
						zc.zoombiniTweenComplete += delegate {
							zc.SetOrientation(Orient.RIGHT);
							zc.ClearOnTweenCompleteEvent();
						};
					}
				}
				
				_zmbChaseEndDestination.AllZoombinisMoveIntoPosition();

				_fleensChaseEndPosition.IncrementAll(1);
				for (int i = 0; i < _fleensChaseEndPosition.Occupants.Count; ++i) {
					FleenController fc = _fleensChaseEndPosition.Occupants[i] as FleenController;
					if( fc != null )
					{
						fc.ClearOnTweenCompleteEvent();
						fc.zoombiniTweenComplete += delegate {
							fc.SetOrientation(Orient.RIGHT);
							fc.ClearOnTweenCompleteEvent();
						};
					}
				}
				
				_fleensChaseEndPosition.AllZoombinisMoveIntoPosition();
				
				if(_zmbChaseEndDestination.SlotIsOccupied(_zmbChaseEndDestination.CountAllSlots() - 1))
				{
					ZoombiniController zc = _zmbChaseEndDestination.GetControllerAtIndex(_zmbChaseEndDestination.CountAllSlots() - 1) as ZoombiniController;
					FleenController fc = _fleensChaseEndPosition.GetControllerAtIndex(_fleensChaseEndPosition.CountAllSlots() - 1) as FleenController;
					zc.Speed = kRunSpeed;
					fc.Speed = kRunSpeed;
					_lostZoombinis.Add(zc.Data.id);
					
					_zmbChaseEndDestination.Remove(zc);
					_fleensChaseEndPosition.Remove(fc);
					
					// This replaces the face-right handler set in the loop above with the fall
					// animation.
					zc.ClearOnTweenCompleteEvent();
					
					zc.zoombiniTweenComplete += delegate {
						CustomZoombiniAnimationSync sync2 = new CustomZoombiniAnimationSync();
						sync2.SetSyncedZoombiniController(zc);
						string folderName = "zmb_fleens_";
						folderName += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,zc.Data.GetTraitValue(ZoombiniAttributes.FEET)];
						sync2.LoadDataForAnimation(folderName, "fallOnFleen", true,_fleensCustomAnimations);
						
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync2, 15, delegate{
							zc.ClearOnTweenCompleteEvent();
							_fleensRunOffScreenGroup.AddToNextAvailable(zc);
							_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
						});
					};
					
					fc.ClearOnTweenCompleteEvent();
					
					fc.zoombiniTweenComplete += delegate {
						// A random head-hit clip plays as the Fleen reaches the end.
						PlaySound(ListEx.GetRandomElement<string>(kFleenHeadHits));
						CustomFleenAnimationSync sync2 = new CustomFleenAnimationSync();
						sync2.SetSyncedFleenController(fc);
						string folderName = "fleens_custom_";
						folderName += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,fc.Data.GetTraitValue(ZoombiniAttributes.FEET)];
						sync2.LoadDataForAnimation(_fleensCustomAnimations, folderName, "zoombiniFall", true);
						
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync2, 15, delegate{
							fc.ClearOnTweenCompleteEvent();
							_fleensRunOffScreenGroup.AddToNextAvailable(fc);
							_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
						});
					};
				}
				
			}
			
			
			
			#endregion
			
			#region Segment 6
			
			
			
			/// <summary>
			/// Wraps up a normal chase once the Fleen reaches its end spot. rns runs from 0 to 99,
			/// so values 70 to 99 give the Fleen a 30% chance of an extra jump after its Zoombini.
			/// The pair is then removed from every staging group, which leaves it only in the
			/// chase-end groups, slowed to walk speed, and the next chase may begin.
			/// </summary>
			private void ChaseComplete()
			{
				
				if (_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
				
				int rns = UnityEngine.Random.Range(0, 100);
				if (rns >= 70)
				{
					// Kept in a local because PrepareNextChase clears _currentFleen before this
					// animation ends.
					FleenController jumpingFleen = _currentFleen;
					CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
					sync.SetSyncedFleenController(jumpingFleen);
					string  fleenFolder = "fleens_custom_";
					fleenFolder += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,jumpingFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
					sync.LoadDataForAnimation(_fleensCustomAnimations, fleenFolder,"jumpAfterZoombini", true );
					CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, delegate{
						jumpingFleen.PlayAnimation(FleenController.FleenAnimations.IDLE_BOP, false);
					});
				}
				
				
				// RESET
				_currentZoombini.ClearOnTweenCompleteEvent();
				_currentFleen.ClearOnTweenCompleteEvent();
				_fleensCliffPositions.Remove(_currentFleen);
				_fleensPlatformPositions.Remove(_currentFleen);
				_fleensMoveToTreeGroup.Remove(_currentFleen);
				_fleensMoveForwardTreeGroup.Remove(_currentFleen);
				_fleensMoveBehindTreeGroup.Remove(_currentFleen);
				_fleensMoveBeforeTreeGroup.Remove(_currentFleen);
				_zmbIntroDestinationGroup.Remove(_currentZoombini);
				_zmbMoveToTreeGroup.Remove(_currentZoombini);
				_zmbMoveForwardTreeGroup.Remove(_currentZoombini);
				_zmbMoveBehindTreeGroup.Remove(_currentZoombini);
				_zmbMoveBeforeTreeGroup.Remove(_currentZoombini);
				_currentZoombini.Speed = kWalkSpeed;
				_currentFleen.Speed = kWalkSpeed;
				
				PrepareNextChase();
				
			}


			
			// After the Chase is complete, this will prepare another fleen if there is a zoombini in the drop spot
			private void PrepareNextChase()
			{
				_currentFleen = null;
				_currentZoombini = null;
				
				if (_waitingZoombini != null)
				{
					InitChaseScene(_waitingZoombini);
				}
			}
			
			#endregion
		#endregion

	
		#region Timout
			/// <summary>
			/// Queued on the main sequencer for the final chase: after 2 seconds every platform
			/// Fleen jumps off and is hidden, and half a second later every cliff Fleen does the
			/// same. Each jump calls GetFleenJumpSync with -1, so each one plays the platform jump
			/// sound.
			/// </summary>
			private void MoveFleensOffScreen()
			{
				EventSequence_Action seqAct2 = EventSequence_Action.GetNewAction();
				seqAct2.actionToExecute = delegate { 
					for(int i = 0; i < _fleensPlatformPositions.CountAllSlots(); ++i){
					FleenController fc = _fleensPlatformPositions.GetControllerAtIndex(i) as FleenController;
					if (fc != null)
					{
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(-1, fc), 15, delegate {
							fc.gameObject.SetActive(false);
						});
					}
				}
				};
				EventSequence_Action seqAct1 = EventSequence_Action.GetNewAction();
				seqAct1.actionToExecute = delegate {
				for(int i = 0; i < _fleensCliffPositions.CountAllSlots(); ++i){
					FleenController fc = _fleensCliffPositions.GetControllerAtIndex(i) as FleenController;
					if (fc != null)
					{
						CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(-1, fc), 15, delegate {
							fc.gameObject.SetActive(false);
						});
					}
				}
				};
				
				EventSequence_TimeDelay seqDelay = EventSequence_TimeDelay.GetNewTimeDelay();
				EventSequence_TimeDelay seqDelay2 = EventSequence_TimeDelay.GetNewTimeDelay();
				seqDelay.delay = 2f;
				seqDelay2.delay = .5f;
				
				_mainEventSequencer.AddDataToQueue(seqDelay);
				_mainEventSequencer.AddDataToQueue(seqAct2);
				_mainEventSequencer.AddDataToQueue(seqDelay2);
				_mainEventSequencer.AddDataToQueue(seqAct1);
				
				_mainEventSequencer.StartQueue();
			}
			#endregion

	#endregion

	#region Results

		/// <summary>
		/// Picks the lose narration if any Zoombini was lost and the success one otherwise, cheers
		/// with sound, and sets canProceed so that Update can show the arrow.
		/// </summary>
		private void LevelSucceed()
		{
			if( _lostZoombinis.Count > 0 )
				MainController.Instance.PlayNarratorLose(Module.Fleens);
			else
				MainController.Instance.PlayNarratorSucceed();
			
			PlayZoombiniCheer(true);
			canProceed = true;
			_currentFleen = null;
			_currentZoombini = null;
			_waitingZoombini = null;
		}
		
		private void PuzzleComplete()
		{
			StartCoroutine(RemoveZoombinisFromTree());
		}
		
		/// <summary>
		/// Each pass shifts the chase-end Zoombinis down one slot and sends the first body
		/// IncrementAll returns to the exit group, one per second until the group is empty; then
		/// the rest of the intro group leaves.
		/// </summary>
		private IEnumerator RemoveZoombinisFromTree()
		{
			
			while( _zmbChaseEndDestination.CountFilledSlots() > 0 )
			{
				List<MultipartBodyController> zmbs = _zmbChaseEndDestination.IncrementAll(-1);
				_zmbChaseEndDestination.AllZoombinisMoveIntoPosition();
				_zmbChaseEndDestination.SetAllLastSlots(-1);
				
				_zmbExitGroupFromTree.AddToNextAvailable(zmbs[0]);
				_zmbExitGroupFromTree.SetAllLastSlots(-1);
				_zmbExitGroupFromTree.OneZoombiniMoveIntoPosition(zmbs[0]);
				yield return new WaitForSeconds(1f);
			}
			SendRemainingIntroGroupToExit();
		}
		
		/// <summary>
		/// Moves whoever is still in the intro group into the exit group and walks them out single
		/// file.
		/// </summary>
		private void SendRemainingIntroGroupToExit()
		{
			_zmbExitGroupFromIntro.TransferInEntireGroup(_zmbIntroDestinationGroup, false);
			_zmbExitGroupFromIntro.SetAllLastSlots(-1);
			_zmbExitGroupFromIntro.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, null, null);
		}
	#endregion
	
	
	#region Building the Fleens
	
	/// <summary>
	/// 0 = hair, 1 = eyes, 2 = nose, 3 = feet
	/// </summary>
	/// <param name="traitsToSwap">Traits to swap.</param>
	/// <param name="zmbs">Zmbs.</param>
	private void BuildFleens(int traitsToSwap, List<Zoombini> zmbs)
	{
		// Builds one Fleen per Zoombini whose traits are a fixed remapping of the Zoombini's:
		// Zoombini trait x sets Fleen trait traitIndices[x] to variation
		// traitVariations[x][value]. traitsToSwap 0 gives one entry in toSwap, so no trait moves;
		// 4 and 5 both end with all four traits swapped, and only 5 sets wildChild.
		_fleens = new List<Fleen>();
		
		bool wildChild = traitsToSwap > 4;
		traitsToSwap += 1;
		if( traitsToSwap > 4 )
			traitsToSwap = 4;
		
		
		// First get 4 indices in random order of the max index of each trait
		int[] traitMax = new int[5] { 0, 1, 2, 3, 4 };
		//Fill
		int[] traitIndices = new int[4] {0,1,2,3};
		// Each trait gets a permutation of the variations 0 to 4. GetUniqueRandomIntArray shuffles
		// traitMax in place, so each permutation differs in every position from the one before,
		// and it is copied out before the next shuffle.
		int[][] traitVariations = new int[traitIndices.Length][];
		for( int i = 0; i < traitIndices.Length; i++ )
		{
			// Get a unique randomIndex of length 5, 0..4
			traitMax = GetUniqueRandomIntArray(traitMax);
			// Save to the var
			traitVariations[i] = new int[traitMax.Length];
			Array.Copy(traitMax, traitVariations[i], traitMax.Length);//setarray
		}
		
		/*
		 * SWAP
		 */
		// Build List of indices to Swap in random order
		List<int> toSwap = new List<int>();
		// Picks traitsToSwap distinct categories from 0 to 3, in random order.
		while( toSwap.Count < traitsToSwap )
		{
			int randomTrait = rand.Next(0, 4);
			if( !toSwap.Contains(randomTrait) )
				toSwap.Add(randomTrait);
		}
		
		// Create Swap Map - Randomize which to swap with what
		for( int i = 0; i < toSwap.Count-1; i++ )
		{
			// Rotates the chosen categories: each chosen position takes the category listed after
			// it, and the last listed takes the first. With toSwap = [2,0,3,1], traitIndices goes
			// to [2,1,0,3], then [3,1,0,2], then [3,2,0,1], so no chosen category keeps its own.
			// With one entry the loop does not run.
			int traitHolder = traitIndices[toSwap[i]];
			
			// If this is not the last index in toSwap
			if( i <= toSwap.Count )
			{
				// Copy the next index into the swapped position
				traitIndices[toSwap[i]] = traitIndices[toSwap[i + 1]];
				// Copy current index into the next position
				traitIndices[toSwap[i+1]] = traitHolder;
			}
			else
			{
				// SWAP at 0
				traitIndices[toSwap[i]] = traitIndices[toSwap[0]];
				traitIndices[toSwap[0]] = traitHolder;
			}
		}
		
		/*
		 * BUILD FLEENS
		 */
		for( int i = 0; i < zmbs.Count; i++ )
		{
			// Zoombini trait values index traitVariations, so they must lie between 0 and 4.
			Fleen flee = new Fleen();
			
			for( int x = 0; x < traitIndices.Length; x++ )
			{
				switch(x)
				{
					case 0:
						flee.SetTraitByInt(traitIndices[x], traitVariations[x][zmbs[i].GetTraitValue(ZoombiniAttributes.HAIR)]  );
						break;
					case 1:
						flee.SetTraitByInt(traitIndices[x], traitVariations[x][zmbs[i].GetTraitValue(ZoombiniAttributes.EYES)] );
						break;
					case 2:
						flee.SetTraitByInt(traitIndices[x], traitVariations[x][zmbs[i].GetTraitValue(ZoombiniAttributes.NOSE)] );
						break;
					case 3:
						flee.SetTraitByInt(traitIndices[x], traitVariations[x][zmbs[i].GetTraitValue(ZoombiniAttributes.FEET)] );
						break;
				}
			}
			_fleens.Add(flee);
		}
		
		// Drawn on every level but used only when wildChild is set: that Fleen trait then gets an
		// independent random variation per Fleen and no longer follows any Zoombini trait.
		int wildChildTrait = rand.Next(0,4);
		if( wildChild )
		{
			for( int i = 0; i < _fleens.Count; i++ )
			{
				int randomVariation = rand.Next(0,5); 
				_fleens[i].SetTraitByInt(wildChildTrait, randomVariation );
			}
		}
		
		//Now instantiate all fleens
		List<FleenController> fleens = new List<FleenController>();
		for( int i = 0; i < _fleens.Count; i++ )
		{
			GameObject fleenObject = GameObject.Instantiate(_fleensPrefab);
			fleenObject.transform.parent = base.gameObject.transform;
			FleenController fc = fleenObject.GetComponent<FleenController>();
			fleens.Add(fc);
			_fleens[i].id = i;
			fc.InitWithData(_fleens[i]);
			fc.SetOrientation(Orient.LEFT);
			fleenObject.name = _fleens[i].encode();
		}
		
		// Pairs _zoombinis[i] with fleens[i] while both lists still share their order, which is
		// why this runs before the shuffle below.
		_zmbFleenMatch = new Dictionary<Zoombini, FleenController>();
		for( int i = 0; i < _zoombinis.Count; i++)
		{
			_zmbFleenMatch.Add(_zoombinis[i], fleens[i]);
		}
		
		// After the shuffle the first three Fleens take the bee branch, the next five the platform
		// and the rest the cliff; with 10 Fleens that is 3, 5 and 2.
		ListEx.Randomize(fleens);

		//Assign to destocations groups
		//Front
		
		for( int i = 0; i < 3 && i < fleens.Count; i++ )
		{
			_fleensBeeBranchPositions.AddToNextAvailable( fleens[i] );
			_fleensBeeBranchPositions.SnapIntoPosition(fleens[i]);
		}
		// Middle
		for( int i = 3; i < 8 && i < fleens.Count; i++ )
		{
			_fleensPlatformPositions.AddToNextAvailable( fleens[i] );
			_fleensPlatformPositions.SnapIntoPosition(fleens[i]);
		}
		// Back
		for( int i = 8; i < fleens.Count && i < fleens.Count; i++ )
		{
			_fleensCliffPositions.AddToNextAvailable( fleens[i] );
			_fleensCliffPositions.SnapIntoPosition(fleens[i]);
		}
		
		// Lists, for each Zoombini trait, the Fleen trait it maps to and every variation pair, or
		// RANDOM for the wild trait.
		string str = string.Empty;
		for( int i = 0; i < traitIndices.Length; i++)
		{
			str += "Z: " + Enum.GetName(typeof(ZoombiniAttributes), i) + " > F: " + Enum.GetName(typeof(ZoombiniAttributes), traitIndices[i]) + Environment.NewLine;
			if( traitIndices[i] != wildChildTrait || !wildChild )
			{
				for( int x = 0; x < traitVariations[i].Length; x++ )
				{
					str += Zoombini.TRAIT_NAMES[i,x] + " > " + Fleen.TRAIT_NAMES[traitIndices[i], traitVariations[i][x] ];
					str += Environment.NewLine;
				}
			}
			else
			{
				str += "RANDOM";
				str += Environment.NewLine;
			}
			str += Environment.NewLine;
		}
		attributeMap = str;
		DebugText.Instance.SetText(this.attributeMap);
		
	}
	
	/// <summary>
	/// Shuffles the array in place by swapping each position x with a random position from 0 to x,
	/// and repeats until no position keeps its previous value. The same array is returned, so the
	/// caller's reference changes too. For five elements about 44 of 120 orders, roughly 37%, pass
	/// each try.
	/// </summary>
	private int[] GetUniqueRandomIntArray( int[] array )
	{
		
		int[] prev = new int[array.Length];
		Array.Copy(array, prev, array.Length);
		int randomIndex = 0, temp = 0;
		bool isUnique = false;
		while( !isUnique )
		{
			isUnique = true;
			for( int x = 0; x < array.Length; x++ )
			{
				// Grab a ranom unique index <= x
				randomIndex = rand.Next(x+1);
				// store the current index's value
				temp = array[x];
				// Set current index to random index value
				array[x] = array[randomIndex];
				// set the index at random to the prev current stored
				array[randomIndex] = temp;
			}
			
			// Now make sure we didn't generate the same rnd array
			for( int i = 0; i < array.Length; i++ )
			{
				// Any element equal to its old value at the same position forces another shuffle.
				if( array[i] == prev[i] )
					isUnique = false;
			}
		}
		return array;
	}
	
	#endregion

	#region Hud
	
		/// <summary>
		/// The first press stops narration and queues the exit sound, the Zoombini exit and the
		/// result report. With sound on, the report waits until the clip's callback continues the
		/// paused step; with sound off, a fixed 2 second delay is used instead. A second press
		/// halts the celebration and reports at once. Practice mode reports without the lost list.
		/// </summary>
		private void OnHUDArrow()
		{
			if ( !hasClickedArrow )
			{
				MainController.Instance.StopNarration();
				hasClickedArrow = true;
				
				var pauseUntilEvent = EventSequence_PauseUntilEvent.GetNewPauseEvent();
				pauseUntilEvent.name = "PauseUntilSoundIsDone";
				
				EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
				delay.delay = 2f;
				
				EventSequence_Action seqAct1 = EventSequence_Action.GetNewAction();
				seqAct1.actionToExecute = delegate
				{
					SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", pauseUntilEvent.ContinueExecution);
					PuzzleComplete();
				};
				
				EventSequence_Action seqAct2 = EventSequence_Action.GetNewAction();
				seqAct2.name = "CallPuzzleDoneInDataManager";
				seqAct2.actionToExecute = delegate 
				{ 
					if( DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE )
					{
						DataManager.Instance.PuzzleDone();
					}
					else
					{
						DataManager.Instance.PuzzleDone(_lostZoombinis);
					}
					
				};
				if (DataManager.Instance.CurrentUserData.sfx)
				{
					_mainEventSequencer.AddDataToQueue(seqAct1);
					_mainEventSequencer.AddDataToQueue(pauseUntilEvent);
					_mainEventSequencer.AddDataToQueue(seqAct2);
				}
				else
				{
					_mainEventSequencer.AddDataToQueue(seqAct1);
					_mainEventSequencer.AddDataToQueue(delay);
					_mainEventSequencer.AddDataToQueue(seqAct2);
				}
					
				
				_mainEventSequencer.StartQueue();
			}
			else
			{
				CelebrationController.Instance.HaltCelebration();
				if( DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE )
					DataManager.Instance.PuzzleDone();
				else
					DataManager.Instance.PuzzleDone(_lostZoombinis);
			}
				
		}
	
	#endregion
	
	#region Zoombini Animation
		/// <summary>
		/// Celebrates the chase-end Zoombinis; with sound on, a second call covers them again
		/// together with those still in the intro group.
		/// </summary>
		public void PlayZoombiniCheer(bool playSFX)
		{
			CelebrationController.Instance.DoCelebration(_zmbChaseEndDestination.Occupants, playSFX, 0.15f, 0.4f);
			if(playSFX)
			{
				List<MultipartBodyController> zmbs = new List<MultipartBodyController>();
				for( int i = 0; i < _zmbChaseEndDestination.Occupants.Count; i++ )
				{
					zmbs.Add(_zmbChaseEndDestination.Occupants[i]);
				}
				for( int i = 0; i < _zmbIntroDestinationGroup.Occupants.Count; i++ )
				{
					zmbs.Add(_zmbIntroDestinationGroup.Occupants[i]);
				}
				
				CelebrationController.Instance.DoCelebration(zmbs, playSFX, 0.15f, 0.4f);
			}
		}
		
		/// <summary>
		/// Plays a random notice clip numbered 1 to 25, since the upper bound of the int Range is
		/// excluded, and hands the callback to PlayResource; InitChaseScene starts its chase from
		/// that callback.
		/// </summary>
		private void PlayFleenNotice( Action callback )
		{
			SecondaryAudioController.PlayResource(BuildAudioPath(string.Format(kFleenNotice, UnityEngine.Random.Range(1, 26))), callback);
		}
		
		public void StopZoombiniCheer()
		{
			CelebrationController.Instance.HaltCelebration();
		}
		
		#region audio garbage

		/// <summary>
		/// Returns the source so callers can destroy a walking sound later.
		/// </summary>
		private SecondaryAudioSource PlaySound(string clipName)
		{
			return SecondaryAudioController.PlayResource(BuildAudioPath(clipName), null);
		}

		private string BuildAudioPath(string clipName)
		{
			return kBaseAudioPath + clipName;
		}
		
		#endregion
	#endregion
	
	/// <summary>
	/// Unsubscribes from the HUD arrow only if the HUD still exists.
	/// </summary>
	private void OnDestroy()
	{
		if (HUDController.Instance != null) HUDController.Instance.onArrowButton -= OnHUDArrow;
	}
		
}
