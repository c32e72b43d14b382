/*
 * Runs a boat-seating puzzle: Zoombinis are spawned onto a dock, the player drags them onto boat
 * seats, and each seated Zoombini is compared with the occupants of its adjacent seats. A seat is
 * refused when some neighbour differs from the new Zoombini in all four of hair, eyes, nose and
 * feet. A refused Zoombini is thrown off the boat by one of three animated chains (back onto the
 * dock, into the water, or fished out), and each chain ends in IncorrectSequenceComplete. Control
 * passes through drag events from each ZoombiniController, completion delegates handed to the
 * captain, iTween "oncomplete" messages sent to this object by method name, and one coroutine. The
 * HUD arrow handler and the rejection chain share _rejectionInProgress and
 * _exitAnimationInProgress, so an exit requested during a rejection waits until that rejection
 * finishes. Pickups, drops, acceptances, rejections, start and exit are reported through
 * MainController.DataArcadeLog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class FerryboatController : ModuleControllerBase
{
	/// <summary>
	/// The last this-many spawned Zoombinis walk in from the spawn point and the rest are snapped
	/// straight into their dock slots; with 16 Zoombinis, indices 0 to 11 snap and 12 to 15 walk.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 4;

	private List<Zoombini> _zoombinis;

	[SerializeField]
	private GameObject _zoombiniSpawnPoint;

	[SerializeField]
	private DestinationGroup _introDestinationGroup;

	[SerializeField]
	private DestinationGroup _otherZoombinisOnDock;
	/// <summary>
	/// Together with _introSFXPlaying, this holds dragging off until both the walk-in and the intro
	/// sound have ended; whichever ends second turns dragging on.
	/// </summary>
	private bool _walkingIn;
	
	private bool _introSFXPlaying;
	
	[SerializeField]
	private List<BoatConfiguration> _boatConfigurations;
	
	/// <summary>
	/// Seat slots of the boat configuration chosen by puzzle level in Start.
	/// </summary>
	private DestinationGroup _seatsDestinationGroup;
	
	private BoatConfiguration _boatConfiguration;
	
	[SerializeField]
	private SortedEntityAnimationController _ripplesAnimation;
	
	[SerializeField]
	private SortedEntityAnimationController _backgroundRipplesAnimations;
	
	[SerializeField]
	private CaptainAnimationController _captain;
	
	[SerializeField]
	private SortedEntityAnimationController _splashAnimation;

	private int _puzzleLevel;
	
	/// <summary>
	/// Correct placements still to pass silently before the captain reacts again; reset to 0 after
	/// a rejection so that the next correct placement always gets a reaction.
	/// </summary>
	private int _numCorrectBeforeNextResponse;
	
	/// <summary>
	/// Set on a refused drop and read by every step of the rejection chain until it ends.
	/// </summary>
	private ZoombiniController _incorrectZoombini;
	
	private int _incorrectSeatIndex;	
	
	private enum IncorrectSequenceType
	{
		WATER,
		DOCK,
		FISHING
	}	
	
	private IncorrectSequenceType _currentIncorrectSequenceType;
	
	[SerializeField]
	private GameObject _shorePoint;
	
	[SerializeField]
	private GameObject _exitPoint;
	
	[SerializeField]
	private GameObject _fishingStartPoint;
	
	[SerializeField]
	private GameObject _fishingMidPoint;	
	
	[SerializeField]
	private GameObject _boatContainer;	

	/// <summary>
	/// Largest distance at which MoveUnsortedZoombinisToDestinationGroup will move a Zoombini from
	/// _otherZoombinisOnDock into the nearest empty intro slot.
	/// </summary>
	private float _acceptableDistanceFromSlot = 50;
	
	/// <summary>
	/// True from PlayIncorrectSequence until IncorrectSequenceComplete; while set, an arrow press
	/// only records the exit request.
	/// </summary>
	private bool _rejectionInProgress;
	
	private bool _exitAnimationInProgress;	
	
	/// <summary>
	/// Added to the boat container's x once per frame, so the distance covered depends on frame
	/// rate.
	/// </summary>
	private float _boatTravelSpeed = 1.5f;
	
	private bool _boatIsMoving;

    /// <summary>
    /// Where the Zoombini being dragged was picked up; OnZoombiniDropped reads it for its log and
    /// then resets it to the start area.
    /// </summary>
    private ZMBLogLocation _dataArcadePickupLocation;

	private void Start()
	{
		
		// Nothing is set up outside the main scene.
		if (CheckForMainScene())
		{
			_puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
			
			HUDController.Instance.EnableArrow(false);
			
			HUDController.Instance.onArrowButton += OnHUDArrow;
			
			// Only the configuration at index _puzzleLevel stays active, so the level must be a
			// valid index into _boatConfigurations.
			for (int i=0; i<_boatConfigurations.Count; i++)
			{
				BoatConfiguration bConfig = _boatConfigurations[i];
				bConfig.gameObject.SetActive(i == _puzzleLevel);
			}
			
			_seatsDestinationGroup = _boatConfigurations[_puzzleLevel].destinationGroup; //this controller's filled slot list
			
			_boatConfiguration = _boatConfigurations[_puzzleLevel];
			
			_captain.onSpokenTextStart += OnShowCaption;
			_captain.onSpokenTextStop += OnHideCaption;
			
			_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
			
			int numZoombinis = _zoombinis.Count;

			GameObject resource = Resources.Load("Main/ZoombiniController") as GameObject;
			for (int i=0; i<numZoombinis; i++)
			{
				GameObject go = Object.Instantiate(resource);
				ZoombiniController zc = go.GetComponent<ZoombiniController>();

				go.transform.parent = gameObject.transform;
				go.transform.position = _zoombiniSpawnPoint.transform.position;

				Zoombini zbn = _zoombinis[i];

				zc.InitWithData(zbn);
				zc.SetSortingLayer("Midground", true);

				zc.zoombiniPickedUp += OnZoombiniPickedUp;
				zc.zoombiniDropped += OnZoombiniDropped;

				// Each Zoombini takes the next free intro slot in spawn order.
				_introDestinationGroup.AddToNextAvailable(zc);
				
				if (i<numZoombinis-INTRO_WALKING_ZOOMBINIS)
					_introDestinationGroup.SnapIntoPosition(zc);

			}
			
			// The splash clip is parked on its last frame and stopped until DoSplashAnimation
			// plays it.
			_splashAnimation.SetFrameAndStop(_splashAnimation.Clip.totalFrames - 1);
			
			_walkingIn = true;
			
			// Dragging stays off until OnIntroDone and OnWalkInComplete have both run.
			EnableDragging(false);
			
			PlayIntroSequence();
		}
	}
	
	protected override void PostStart()
	{		
		// Walks the Zoombinis into their intro slots single file and calls OnWalkInComplete when
		// they arrive.
		_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, -1.0f, OnWalkInComplete, null);
		
		foreach (ZoombiniController zc in _introDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		_ripplesAnimation.SetFrameAndPlay(1);
		_backgroundRipplesAnimations.SetFrameAndPlay(1);
		
		base.PostStart();

        // The start event carries "." in Data1 to Data9 and the Zoombini count in Data10.
        ZMBLogData log = new ZMBLogData(ZMBLogEventType.PUZZLE_START, null);
        log.eventData["Data1"] = ".";
        log.eventData["Data2"] = ".";
        log.eventData["Data3"] = ".";
        log.eventData["Data4"] = ".";
        log.eventData["Data5"] = ".";
        log.eventData["Data6"] = ".";
        log.eventData["Data7"] = ".";
        log.eventData["Data8"] = ".";
        log.eventData["Data9"] = ".";
        log.eventData["Data10"] = _zoombinis.Count.ToString();
        MainController.Instance.DataArcadeLog(log);
	}

	protected override void Update()
	{		
		base.Update();
		// The boat starts moving only after the captain's exit animation calls BeginBoatMotion.
		if (_boatIsMoving)
		{
			Vector3 boatPos = _boatContainer.transform.position;
			boatPos.x += _boatTravelSpeed;
			_boatContainer.transform.position = boatPos;
		}
	}
	
	
	private void OnDestroy()
	{
		// The HUD may already be gone at teardown, so it is checked before unsubscribing.
		if (HUDController.Instance != null)
		{		
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
		
		_captain.onSpokenTextStart -= OnShowCaption;
		_captain.onSpokenTextStop -= OnHideCaption;
		
		StopAllCoroutines();
	}
	
	private void OnHUDArrow()
	{
        // A first press starts the exit, or only marks it when a rejection is running so
        // IncorrectSequenceComplete starts it later; a press while the exit is already underway
        // goes straight to ExitPuzzle.
        if (!_exitAnimationInProgress)
        {
            _exitAnimationInProgress = true;

            if (!_rejectionInProgress)
            {
                EnableDragging(false);
                BeginExitSequence();
            }
        }
        else
        {
            ExitPuzzle();
        }
	}
	
	private void ExitPuzzle()
	{
		// Zoombinis still in either dock group are the ones left behind; none left means every
		// Zoombini was seated.
		List<int> remainingZoombinis = _introDestinationGroup.GetIdsForAll();
		List<int> otherZoombinis = _otherZoombinisOnDock.GetIdsForAll();
		remainingZoombinis.AddRange(otherZoombinis);

        ZMBLogData log = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT, null);
        if (remainingZoombinis.Count == 0)
        {
            log.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
        }
        else
        {
            log.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
        }
        log.eventData["exitCount"] = _seatsDestinationGroup.CountFilledSlots().ToString();
        log.eventData["leftBehindCount"] = remainingZoombinis.Count.ToString();
        log.eventData["ejectedCount"] = "0";
        MainController.Instance.DataArcadeLog(log);
		
		// Hands back the ids of the Zoombinis that stay behind.
		DataManager.Instance.PuzzleDone(remainingZoombinis);
	}
	
	// for when user quits mid puzzle
	public override void LogLocationQuit()
	{
		base.LogLocationQuit();

        // Ends with LOCATION_QUIT in practice mode or while any Zoombini is unseated; otherwise it
        // logs a full successful exit.
        int numTotal = _zoombinis.Count;
		int numOnDestinationGroup = _seatsDestinationGroup.CountFilledSlots();
		
		ZMBLogData log;

        if (DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || numOnDestinationGroup < numTotal)
        {
            log = new ZMBLogData(ZMBLogEventType.LOCATION_QUIT, null);
			log.eventData["numLeftBehind"] = numTotal.ToString();
			log.eventData["numEjected"] = "0";
			MainController.Instance.DataArcadeLog(log);
        }
		else // finished everything, all Zoombinis are sorted.
        {
            log = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT, null);
			log.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			log.eventData["exitCount"] = numTotal.ToString();
			log.eventData["leftBehindCount"] = "0";
			log.eventData["ejectedCount"] = "0";
			MainController.Instance.DataArcadeLog(log);
        }		
	}	
	
	private void EnableDragging(bool enable)
	{
		_introDestinationGroup.SetAllDraggable(enable);
		_otherZoombinisOnDock.SetAllDraggable(enable);
		_seatsDestinationGroup.SetAllDraggable(enable);
	}
	
	private void UpdateDropTargetStates()
	{
		// Pairs the i-th DropTargetController found under the seat group with seat slot i, so a
		// seat accepts drops only while its slot is empty.
		DropTargetController[] dropTargetControllers = _seatsDestinationGroup.gameObject.GetComponentsInChildren<DropTargetController>();
		for (int i=0; i<dropTargetControllers.Length; i++)
		{
			DropTargetController dt = dropTargetControllers[i];

			dt.DropEnabled = !_seatsDestinationGroup.SlotIsOccupied(i);
		}
	}	
	
	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
        ZMBLogData log = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT, null);
        log.eventData["objectID"] = zc.Data.ToDataArcadeString();

        // Defaults to the start area and is overwritten below only when the Zoombini is lifted
        // from a seat.
        _dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
		
		if (_seatsDestinationGroup.Contains(zc))
		{
            int slotIndex = _seatsDestinationGroup.GetIndexOfController(zc);
            DestinationGroup.Slot slot = _seatsDestinationGroup.SlotAtIndex(slotIndex);
            BoatSpotMarker spotMarker = slot.marker.GetComponent<BoatSpotMarker>();

            _dataArcadePickupLocation = (ZMBLogLocation)spotMarker.dataArcadeLocationID;
            
			// Taking it off the seat frees that slot, and UpdateDropTargetStates then re-opens the
			// seat for drops.
			_seatsDestinationGroup.Remove(zc);
			
			UpdateDropTargetStates();
		}
		
		// Foreground layer with order 100 keeps the dragged Zoombini drawn above the others.
		zc.SetSortingLayer("Foreground", false);
		
		zc.SetSortingOrder(100, false);
		
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
        if (_dataArcadePickupLocation == ZMBLogLocation.PUZZLE_START_AREA)
        {
            log.eventData["location"] = _dataArcadePickupLocation.ToString();
        }
        else
        {
            // Seat locations are logged as the GRID name followed by the seat's location name.
            log.eventData["location"] = ZMBLogLocation.GRID.ToString() + _dataArcadePickupLocation.ToString();
        }
        MainController.Instance.DataArcadeLog(log);
	}
	
	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{	
		// Set when the Zoombini leaves a dock group, which triggers re-homing of the other dock
		// Zoombinis at the end.
		bool updateSlots = false;

        // Built the same way as the pickup location so pickup and drop logs match.
        string previousLocation = string.Empty;
        ZMBLogData log = new ZMBLogData(ZMBLogEventType.DROP_OBJECT, null);
        log.eventData["objectID"] = zc.Data.ToDataArcadeString();
        if (_dataArcadePickupLocation == ZMBLogLocation.PUZZLE_START_AREA)
        {
            previousLocation = _dataArcadePickupLocation.ToString();
        }
        else
        {
            previousLocation = ZMBLogLocation.GRID.ToString() + _dataArcadePickupLocation.ToString();
        }
        log.eventData["previousLocation"] = previousLocation;

		// A non-null dt means the drop landed on a target that accepted it.
		if (dt != null)
		{
			if (_introDestinationGroup.Contains(zc))
			{
				_introDestinationGroup.Remove(zc);
				
				updateSlots = true;
			}
			if (_otherZoombinisOnDock.Contains(zc))
			{
				_otherZoombinisOnDock.Remove(zc);
				
				updateSlots = true;
			}

			// Seat targets carry a BoatSpotMarker; the dock target has none.
			BoatSpotMarker spotMarker = dt.gameObject.GetComponent<BoatSpotMarker>();
			
			if (spotMarker != null)
			{				
				_seatsDestinationGroup.AddToSlot(zc, spotMarker.index);
                _seatsDestinationGroup.SnapIntoPosition(zc);

				zc.SetSortingLayer("Zoombini", false);
				
				// Dragging stays off until the correct or incorrect sequence turns it back on.
				EnableDragging(false);	
				
				zc.SetOrientation(Orient.RIGHT);
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);

                log.eventData["location"] = ZMBLogLocation.GRID.ToString() + spotMarker.dataArcadeLocationID;
                MainController.Instance.DataArcadeLog(log);
                // Cleared so that the fallback log at the end of the method does not send this
                // drop a second time.
                log = null;
                
				bool correctPlacement = true;
				
				List<int> incorrectSlots = new List<int>();
				
				// Each adjacent seat that has an occupant is checked; one shared attribute is
				// enough for a match. For example, a neighbour with the same hair but different
				// eyes, nose and feet does not refuse the seat.
				foreach(int otherSlotInt in spotMarker.adjacentIndices)
				{
                    Zoombini newZbn = zc.Data;
                    ZoombiniController otherController = (ZoombiniController)_seatsDestinationGroup.GetControllerAtIndex(otherSlotInt);
					
					if (otherController != null)
					{
						Zoombini otherZbn = otherController.Data;

						if (otherZbn.hair != newZbn.hair && otherZbn.eyes != newZbn.eyes && otherZbn.nose != newZbn.nose && otherZbn.feet != newZbn.feet)
						{
							correctPlacement = false;

                            DestinationGroup.Slot otherSlot = _seatsDestinationGroup.SlotAtIndex(otherSlotInt);
                            BoatSpotMarker otherSpotMarker = otherSlot.marker.GetComponent<BoatSpotMarker>();
                            incorrectSlots.Add(otherSpotMarker.dataArcadeLocationID);
						}
					}

				}				
				
				// The accepted seat is closed to further drops.
				if (correctPlacement)
				{
					dt.DropEnabled = false;
					PlayCorrectSequence();

                    ZMBLogData movedLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED, null);
                    movedLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
                    movedLog.eventData["previousLocation"] = previousLocation;
                    movedLog.eventData["location"] = ZMBLogLocation.GRID.ToString() + spotMarker.dataArcadeLocationID;
                    MainController.Instance.DataArcadeLog(movedLog);
				}
				else
				{
					_incorrectZoombini = zc;
					_incorrectSeatIndex = spotMarker.index;
					
					PlayIncorrectSequence();
					
					// Zeroed so that the next correct placement triggers a captain reaction at
					// once.
					_numCorrectBeforeNextResponse = 0;
					
					// Idle animations stay off for the whole rejection chain and are re-allowed
					// when it ends.
					_incorrectZoombini.IdleAllowed = false;

                    ZMBLogData rejectLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED, null);
                    rejectLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
                    rejectLog.eventData["previousLocation"] = previousLocation;
                    rejectLog.eventData["location"] = ZMBLogLocation.GRID.ToString() + spotMarker.dataArcadeLocationID;

                    string rejectReason = "Mismatch";
                    // Sorting keeps the reason stable: refusing neighbours at location ids 5 and 2
                    // give "Mismatch_Grid2_Grid5".
                    incorrectSlots.Sort();
                    foreach (int incorrectSlot in incorrectSlots)
                    {
                        rejectReason += "_Grid" + incorrectSlot.ToString();
                    }

                    rejectLog.eventData["reason"] = rejectReason;
                    MainController.Instance.DataArcadeLog(rejectLog);
				}
			}
            else if (dt.gameObject.name == "Dock")
            {
                // this happens when a Zoombini is dropped back onto Dock
                _otherZoombinisOnDock.AddToNextAvailable(zc);
                // No updateSlots is set here, so re-homing runs only if the Zoombini was also
                // taken out of a dock group above.
                zc.ReturnToDefaultSortLayer();
                zc.SetOrientation(Orient.RIGHT);
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
            }
		}
		else
		{
            // With no accepting target, a zero-direction raycast at the Zoombini's position finds
            // any drop target under it; when that target is a RestStopDropTargetController with
            // drops disabled, the captain plays TWO_IN_ONE.
            RaycastHit2D hit = Physics2D.Raycast((Vector2)zc.gameObject.transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
            if (hit)
            {
                GameObject obj = hit.collider.gameObject;
                RestStopDropTargetController rdt = obj.GetComponent<RestStopDropTargetController>();
                if (rdt != null && !rdt.DropEnabled)
                {
                    _captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.TWO_IN_ONE);
                }
            }
			// The Zoombini goes back where it came from: its own intro slot, its dock home, or,
			// when it came off a seat, a random free intro slot.
			if (_introDestinationGroup.Contains(zc))
			{
				_introDestinationGroup.SnapIntoPosition(zc);
				zc.ReturnToDefaultSortOrder();
			}
			else if (_otherZoombinisOnDock.Contains(zc))
			{
				zc.SendBackHome();
				zc.ReturnToDefaultSortOrder();
			}
			else
			{
				// A free intro slot is needed here because GetRandomElement picks from this list.
				List<int> openSlots = _introDestinationGroup.GetOpenSlotIndices();
                int freeSlot = openSlots.GetRandomElement();
				
				_introDestinationGroup.AddToSlot(zc, freeSlot);				
				_introDestinationGroup.SnapIntoPosition(zc);
			}
			
			zc.ReturnToDefaultSortLayer();
			zc.SetOrientation(Orient.RIGHT);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		int numFilledSlots = _seatsDestinationGroup.CountFilledSlots();
		
		// The exit arrow is shown only while at least one seat is filled.
		HUDController.Instance.EnableArrow(numFilledSlots > 0);
		
		if (updateSlots)
		{
			MoveUnsortedZoombinisToDestinationGroup();
		}
		
		// Draw order on the dock is recomputed after every drop so nearer Zoombinis overlap
		// farther ones.
		DepthSortAllZoombinisOnDock();

        if (log != null)
        {
            log.eventData["location"] = ZMBLogLocation.PUZZLE_START_AREA.ToString();
            MainController.Instance.DataArcadeLog(log);
        }

        // Reset so the next pickup starts from the default location.
        _dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
	}
	
	protected override void DoTimeout()
	{
		// Called on inactivity; the captain plays his waiting animation.
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.WAITING);
	}

	
	private void PlayIntroSequence()
	{
		// With sound effects off, OnIntroDone runs at once instead of after the sound.
		if (DataManager.Instance.CurrentUserData.sfx)
		{
			SecondaryAudioController.PlayResource("audio/sfx/EnterEQ", OnIntroDone);
			_introSFXPlaying = true;
		}
		else
		{
			OnIntroDone();
		}
		
	}
	
	private void OnIntroDone()
	{
		_introSFXPlaying = false;
		
		// Dragging is turned on here only if the walk-in already finished; otherwise
		// OnWalkInComplete does it.
		if (!_walkingIn)
		{
			EnableDragging(true);
		}
		
		PlayWelcome();
	}
	
	public void OnWalkInComplete()
	{
		_walkingIn = false;
		
		if (!_introSFXPlaying)
		{
			EnableDragging(true);
		}		
	}
	
	private void PlayWelcome()
	{
		// The first visit in this launch uses the call with extra arguments null and 0 and clears
		// the flag, so later visits use the default call.
		if (DataManager.Instance.CurrentUserData.ferryboatFirstTimeThisLaunch)
		{
			DataManager.Instance.CurrentUserData.ferryboatFirstTimeThisLaunch = false;
			
			_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.INTRO, null, 0);
		}
		else
		{
			_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.INTRO);
		}
	}
	
	private void PlayCorrectSequence()
	{
		// The captain reacts only when the countdown has reached zero. Random.Range(3,5) with ints
		// gives 3 or 4, so after a reaction with 3 set, three correct placements count down 3 to
		// 2, 2 to 1 and 1 to 0 silently, and the fourth triggers a reaction.
		if (_numCorrectBeforeNextResponse <= 0)
		{
			// Exactly one filled seat means this was the first Zoombini seated.
			if (_seatsDestinationGroup.CountFilledSlots() == 1)
			{
				_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.ACCEPT_FIRST);
			}
			else
			{
				_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.ACCEPT);
			}

			_numCorrectBeforeNextResponse = Random.Range(3,5);
		}
		else
		{
			_numCorrectBeforeNextResponse--;
		}
		
		EnableDragging(true);
	}	
	
	/// <summary>
	/// Marks the rejection as running so an arrow press during it is deferred.
	/// </summary>
	private void PlayIncorrectSequence()
	{
		_rejectionInProgress = true;
		
		bool tryAgain = true;
		_currentIncorrectSequenceType = IncorrectSequenceType.DOCK;
		// Rolls 0 to 9: 0 gives fishing (one in ten), 7 to 9 give water (three in ten), and 1 to 6
		// keep the dock default. Fishing needs intro slot 17 or 19 free and water needs 18 or 19
		// free; if those slots are taken the roll is repeated, and a roll of 1 to 6 always ends
		// the loop.
		while (tryAgain)
		{
			int randVal = Random.Range(0,10);
			
			tryAgain = false;
			
			switch (randVal)
			{
				case 0: //fishing
					if (_introDestinationGroup.SlotIsOccupied(17) && _introDestinationGroup.SlotIsOccupied(19))
					{
						tryAgain = true;
					}
					else
					{
						_currentIncorrectSequenceType = IncorrectSequenceType.FISHING;
					}
					break;			
				case 7: //water
				case 8:
				case 9:
					if (_introDestinationGroup.SlotIsOccupied(18) && _introDestinationGroup.SlotIsOccupied(19))
					{
						tryAgain = true;
					}
					else
					{
						_currentIncorrectSequenceType = IncorrectSequenceType.WATER;
					}
					break;				
			}
		}
		
		
		// The chain continues REJECT, then OnRejectDone, then the captain's eject, then
		// DoZoombiniEject.
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.REJECT, OnRejectDone);		
	}
	
	private void OnRejectDone()
	{
		_captain.PlayEjectAnimation(DoZoombiniEject);
	}
	
	private void DoZoombiniEject()
	{
		// The seat's eject animation uses its right-hand variant only for the water sequence.
		_boatConfiguration.PlayEjectAnimation(_incorrectSeatIndex, _currentIncorrectSequenceType == IncorrectSequenceType.WATER);

		// The seat is freed before the Zoombini flies off.
		_seatsDestinationGroup.Remove(_incorrectZoombini);
		
		FlyUp(false);
	}
	
	private void FlyUp(bool tiltRight = false)
	{
		_incorrectZoombini.ShowSingleFrame(ZoombiniAnimations.FLY);

		_incorrectZoombini.SetSortingLayer("Foreground", false);
		
		Vector3 newPos = new Vector3();
		
		// For fishing the Zoombini flies up and 1000 units right, tilted -30 degrees, over 1.25
		// seconds; otherwise it rises 1536 units straight up in 1 second. Both tweens send
		// FlyUpDone to this object by name.
		if (_currentIncorrectSequenceType == IncorrectSequenceType.FISHING)
		{
			newPos.x = _incorrectZoombini.gameObject.transform.position.x + 1000;
			newPos.y = _incorrectZoombini.gameObject.transform.position.y + 1536;
			newPos.z = _incorrectZoombini.gameObject.transform.position.z;
			_incorrectZoombini.gameObject.transform.eulerAngles = new Vector3(0,0,-30);
			iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", newPos, "time", 1.25f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "FlyUpDone", "oncompletetarget", gameObject));
		}
		else
		{
			newPos.x = _incorrectZoombini.gameObject.transform.position.x;
			newPos.y = _incorrectZoombini.gameObject.transform.position.y + 1536;
			newPos.z = _incorrectZoombini.gameObject.transform.position.z;
			iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", newPos, "time", 1.0f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "FlyUpDone", "oncompletetarget", gameObject));	
		}		
	}
	
	private void FlyUpDone()
	{			
		// Picks the landing chosen in PlayIncorrectSequence.
		switch (_currentIncorrectSequenceType)
		{
			case IncorrectSequenceType.DOCK:
				FallOntoDock();
				break;			
			case IncorrectSequenceType.WATER:
				FallIntoWater();
				break;
			case IncorrectSequenceType.FISHING:
				DoFishingSequence();
				break;				
		}
	}
	
	private void FallIntoWater()
	{
		Vector3 splashPoint = _splashAnimation.gameObject.transform.position;
		Vector3 stagePoint = new Vector3();

		// The Zoombini is placed 1536 units above the splash point and flipped upside down by the
		// negative y scale before it drops onto the splash.
		stagePoint.x = splashPoint.x;
		stagePoint.y = splashPoint.y + 1536;
		stagePoint.z = _incorrectZoombini.gameObject.transform.position.z;
		
		_incorrectZoombini.gameObject.transform.position = stagePoint;
		_incorrectZoombini.gameObject.transform.localScale = new Vector3(1,-1,1);
		
		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", splashPoint, "time", 1.0f, "easeType", iTween.EaseType.easeInExpo, "oncomplete", "FallIntoWaterDone", "oncompletetarget", gameObject));
	}

	private void FallIntoWaterDone()
	{
		_incorrectZoombini.transform.position = _zoombiniSpawnPoint.transform.position;
		
		// Takes slot 18, or 19 when 18 is taken; PlayIncorrectSequence chose water only when one
		// of them was free.
		if (!_introDestinationGroup.SlotIsOccupied(18))
		{
			_introDestinationGroup.AddToSlot(_incorrectZoombini, 18);
		}
		else
		{
			_introDestinationGroup.AddToSlot(_incorrectZoombini, 19);
		}
		
		DoSplashAnimation();
		
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.SPLASH);
		
		// Undoes the upside-down flip set in FallIntoWater.
		_incorrectZoombini.gameObject.transform.localScale = new Vector3(1,1,1);
	}
	
	private void DoSplashAnimation()
	{
		_splashAnimation.GoToAndPlay("splash", "splash_end", false, OnSplashDone);
	}
	
	private void OnSplashDone()
	{
		// After the splash the Zoombini reappears at the shore and walks off screen.
		_incorrectZoombini.gameObject.transform.position = _shorePoint.transform.position;
		
		WalkOffscreen();
	}
	
	private void WalkOffscreen()
	{
		Vector3[] points = {_shorePoint.transform.position, _exitPoint.transform.position};
		
		_incorrectZoombini.TweenAlongPath(points);
		
		// The handler unsubscribes itself in WalkOffscreenDone so it does not fire on later
		// tweens.
		_incorrectZoombini.zoombiniTweenComplete += WalkOffscreenDone;
	}
	
	private void WalkOffscreenDone()
	{		
		_incorrectZoombini.zoombiniTweenComplete -= WalkOffscreenDone;
		
		_incorrectZoombini.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
		
		_incorrectZoombini.ReturnToDefaultSortLayer();
		
		// Returned to the spawn point, the Zoombini walks into the intro slot it was given in
		// FallIntoWaterDone.
		_introDestinationGroup.OneZoombiniMoveIntoPosition(_incorrectZoombini);
		
		EnableDragging(true);
		
		IncorrectSequenceComplete();
		
		_incorrectZoombini.IdleAllowed = true;
	}
	
	
	private void FallOntoDock()
	{
		// The thrown Zoombini takes a random free intro slot and falls onto it from 1536 units
		// above, calling FallOntoDockComplete by name when it lands.
		List<int> openSlots = _introDestinationGroup.GetOpenSlotIndices();
        int freeSlot = openSlots.GetRandomElement();
		
		_introDestinationGroup.AddToSlot(_incorrectZoombini, freeSlot);
		
		DestinationGroup.Slot slot = _introDestinationGroup.SlotAtIndex(freeSlot);
		
		_incorrectZoombini.ReturnToDefaultSortLayer();
		// The slot's custom sort order is applied before the fall so the Zoombini is layered
		// correctly as it lands.
		_incorrectZoombini.SetSortingOrder(slot.customSortOrder, true);
		
		Vector3 lastPoint = slot.marker.transform.position;
		
		Vector3 beforeZoombiniPoint = new Vector3();
		
		beforeZoombiniPoint.x = lastPoint.x;
		beforeZoombiniPoint.y = lastPoint.y + 1536;
		beforeZoombiniPoint.z = _incorrectZoombini.gameObject.transform.position.z;
		
		_incorrectZoombini.gameObject.transform.position = beforeZoombiniPoint;
		
		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", lastPoint, "time", 1.0f, "easeType", iTween.EaseType.easeInExpo, "oncomplete", "FallOntoDockComplete", "oncompletetarget", gameObject));
	}
	
	private void FallOntoDockComplete()
	{
		StartCoroutine(SitOnButt());
	}	
	
	IEnumerator SitOnButt()
	{
		DepthSortAllZoombinisOnDock();

		// Clears any tilt left by the fishing path (-30 or -90 degrees) before the fall animation
		// plays.
		_incorrectZoombini.gameObject.transform.localEulerAngles = Vector3.zero;
		
		_incorrectZoombini.PlayAnimation(ZoombiniAnimations.FALL_ON_BUTT, false);
		
		ZoombiniSoundController.PlaySound(_incorrectZoombini, ZoombiniSound.Ouch);
		
		// The fall-on-butt pose is held for 1.5 seconds before the Zoombini faces front again.
		yield return new WaitForSeconds(1.5f);
		
		_incorrectZoombini.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		
		EnableDragging(true);
		
		IncorrectSequenceComplete();
		
		_incorrectZoombini.IdleAllowed = true;
	}

	private void DoFishingSequence()
	{
		// The Zoombini is turned -90 degrees and placed at the fishing start while the captain
		// plays the fish-out, which then calls BeginZoombiniFishOut.
		_incorrectZoombini.gameObject.transform.localEulerAngles = new Vector3(0,0,-90);
		
		_incorrectZoombini.gameObject.transform.position = _fishingStartPoint.transform.position;
		
		_captain.PlayFishOutAnimation(BeginZoombiniFishOut);
	}
	
	private void BeginZoombiniFishOut()
	{
		int freeSlot;
		
		// Takes slot 17, or 19 when 17 is taken; PlayIncorrectSequence chose fishing only when one
		// of them was free.
		if (!_introDestinationGroup.SlotIsOccupied(17))
		{
			freeSlot = 17;
		}
		else
		{
			freeSlot = 19;
		}
		
		_introDestinationGroup.AddToSlot(_incorrectZoombini, freeSlot);
		
		DestinationGroup.Slot slot = _introDestinationGroup.SlotAtIndex(freeSlot);
		
		_incorrectZoombini.ReturnToDefaultSortLayer();
		_incorrectZoombini.SetSortingOrder(slot.customSortOrder, true);
		
		Vector3 lastPoint = slot.marker.transform.position;
		
		Vector3[] path1 = {_fishingStartPoint.transform.position, _fishingMidPoint.transform.position, lastPoint};
		
		// A 0.4 second path from the fishing start through the mid point to the slot, ending in
		// the same FallOntoDockComplete used by the dock landing.
		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("path", path1, "movetopath", true, "time", 0.4f, "easeType", iTween.EaseType.easeInCirc, "oncomplete", "FallOntoDockComplete", "oncompletetarget", gameObject));
	}

	private void IncorrectSequenceComplete()
	{
		_rejectionInProgress = false;
		
		// Starts the exit requested by an arrow press during the rejection.
		if (_exitAnimationInProgress)
		{
			EnableDragging(false);
			BeginExitSequence();
		}
	}
	
	private void BeginExitSequence()
	{
		List<MultipartBodyController> zms = _seatsDestinationGroup.Occupants;
		foreach (MultipartBodyController body in zms)
		{
			// Occupants can be null for empty seats; each seated Zoombini is reparented to the
			// boat container so it moves with the boat.
			if (body != null)
			{
				body.gameObject.transform.parent = _boatContainer.transform;
			}
		}
		
		// The captain's exit animation calls BeginBoatMotion first and ExitPuzzle when it ends.
		_captain.PlayExitAnimation(BeginBoatMotion, ExitPuzzle);
	}
	
	private void BeginBoatMotion()
	{
		_boatIsMoving = true;
	}
	
	
	private void MoveUnsortedZoombinisToDestinationGroup()
	{
		float dist = -1;

        int count = _otherZoombinisOnDock.CountAllSlots();
		for (int i=0; i<count; i++)
		{
			if (_otherZoombinisOnDock.SlotIsOccupied(i))
			{
                // Each Zoombini in the loose dock group moves into the nearest empty intro slot
                // only when that slot is closer than _acceptableDistanceFromSlot; otherwise it
                // stays in _otherZoombinisOnDock.
                ZoombiniController movingZc = (ZoombiniController)_otherZoombinisOnDock.GetControllerAtIndex(i);

				int newIndex = _introDestinationGroup.FindNearestEmptySlot(movingZc.gameObject.transform, out dist);
				
				if (dist < _acceptableDistanceFromSlot)
				{
					_otherZoombinisOnDock.Remove(movingZc);
					
					_introDestinationGroup.AddToSlot(movingZc, newIndex);
					
					DestinationGroup.Slot newSlot = _introDestinationGroup.SlotAtIndex(newIndex);
					movingZc.SetSortingOrder(newSlot.customSortOrder, true);
				}
			}
		}
		
		DepthSortAllZoombinisOnDock();
	}
	
	private void DepthSortAllZoombinisOnDock()
	{
		List<MultipartBodyController> zbns1 = _introDestinationGroup.GetControllersForAll();
		List<MultipartBodyController> zbns2 = _otherZoombinisOnDock.GetControllersForAll();
		
		// Both dock groups are merged and sorted by position, and each Zoombini gets its index as
		// sort order, so n Zoombinis receive orders 0 to n-1.
		List<MultipartBodyController> controllers = zbns1;
		controllers.AddRange(zbns2);
		
		controllers.Sort(DestinationGroup.SortByPosition);
		
		for (int i=0; i<controllers.Count; i++)
		{
			MultipartBodyController controller = controllers[i];
			controller.SetSortingOrder(i, true);
		}
	}
	
	private void OnShowCaption(string filename)
	{
		// Captain speech start and stop events are forwarded to closed captioning with the audio
		// file name.
		MainController.Instance.CheckForClosedCaptioning(filename);
	}
	
	private void OnHideCaption(string filename)
	{
		MainController.Instance.HideClosedCaptioning(filename);
	}	
}
