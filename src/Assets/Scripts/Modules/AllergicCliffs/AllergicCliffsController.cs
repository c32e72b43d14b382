/*
 * Runs a two-bridge sorting puzzle. Zoombinis are dragged from an intro group onto an upper or
 * lower bridge drop target, and each is checked against criteria drawn at random from the party
 * and shared by both gatekeeper faces. A matching zoombini crosses to that bridge's exit group. A
 * rejected one is sent to that bridge's failure group and adds to a shared attempt count; when the
 * count reaches the cap, both bridges collapse. Update moves each bridge through waiting, crossing
 * and returning slots, and animation or tween callbacks clear those slots. The HUD arrow walks the
 * crossed zoombinis offscreen and then reports the zoombinis left behind.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using pumpkin.events;

public class AllergicCliffsController : ModuleControllerBase
{
	#region Const Variables

	/// <summary>
	/// The last three zoombinis in the party walk into their intro slots; all the others are
	/// snapped into place.
	/// </summary>
	const int 							INTRO_WALKING_ZOOMBINIS = 3;
	/// <summary>
	/// Number of rejections, counted across both bridges, that makes Update collapse the bridges.
	/// </summary>
	const int							MAX_ATTEMPTS = 6;
	const float							TIME_FOR_DEPARTURES = 1.5f;

	#endregion
	
	#region Public Variables
	
	[SerializeField]
	DestinationGroup 					_introDestinationGroup;
	[SerializeField]
	DestinationGroup 					_upperBridgeFailureDestinationGroup;
	[SerializeField]
	DestinationGroup 					_lowerBridgeFailureDestinationGroup;
	[SerializeField]
	DestinationGroup 					_upperExitDestinationGroup;
	[SerializeField]
	DestinationGroup 					_lowerExitDestinationGroup;
	[SerializeField]
	DestinationGroup 					_offscreenExitDestinationGroup;
	
	[SerializeField]
	DropTargetController				_upperBridgeDropTarget;
	[SerializeField]
	DropTargetController				_lowerBridgeDropTarget;
	
	[SerializeField]
	GameObject							_zoombiniSpawnPoint;
	[SerializeField]
	GameObject							_zoombiniRestrictBounds;
	
	[SerializeField]
	BridgeAnimationController			_upperBridgeAnimationController;
	[SerializeField]
	BridgeAnimationController			_lowerBridgeAnimationController;
	
	#endregion
	
	#region Private Variables
	
	/// <summary>
	/// Party data for this puzzle. Start builds one controller per entry, and the
	/// SelectRandomZoombini calls in setup draw criteria from the same list.
	/// </summary>
	List<Zoombini>						_zoombinis;

	/// <summary>
	/// Both faces get the same criteria. Only the Controller flag, set on one of them in
	/// SetUpPuzzle, tells them apart here.
	/// </summary>
	Gatekeeper							_upperFace;
	Gatekeeper							_lowerFace;
	
	ZoombiniAttribute					_firstCriterion;
	ZoombiniAttribute					_secondCriterion;
	ZoombiniAttribute					_thirdCriterion;
	
	/// <summary>
	/// Per-bridge hand-off slots. OnZoombiniDropped fills Waiting, Update moves it to Crossing, and
	/// the animation-complete handlers clear Crossing.
	/// </summary>
	ZoombiniController					_upperBridgeZoombiniWaiting;
	ZoombiniController					_upperBridgeZoombiniCrossing;
	/// <summary>
	/// Keeps the rejected zoombini reachable from its tween-complete handler after the Crossing
	/// slot has been cleared.
	/// </summary>
	ZoombiniController					_upperBridgeZoombiniReturning;
	
	ZoombiniController					_lowerBridgeZoombiniWaiting;
	ZoombiniController					_lowerBridgeZoombiniCrossing;
	ZoombiniController					_lowerBridgeZoombiniReturning;
	
	/// <summary>
	/// Rejections so far. It is also passed to the peg animations, so each failure advances the peg
	/// display by one.
	/// </summary>
	int									_attempts;
	int 								_zoombiniCount;
	/// <summary>
	/// Raised by each success-complete handler. When it equals _zoombiniCount, Update plays the
	/// final success once.
	/// </summary>
	int									_zoombinisCrossed;
	
	bool								_bridgeCollapsed;
	bool								_zoombinisLeaving;
	bool								_successPlayed;
	bool								_puzzleExited;
	
	IEnumerator							_exitRoutine;
	
	/// <summary>
	/// Set on pickup so that the matching drop log can report where the zoombini came from.
	/// </summary>
	ZMBLogLocation 						_dataArcadePickupLocation;
	
	#endregion
	
	#region Unity Lifecycle
	
	void Start()
	{
		// All setup runs only when CheckForMainScene passes; otherwise nothing is built.
		if( CheckForMainScene() )
		{
			_lowerFace = new Gatekeeper();
			_upperFace = new Gatekeeper();
			
			HUDController.Instance.EnableArrow(false);
			
			// Removed again in OnDestroy so the HUD singleton holds no handler for a destroyed
			// puzzle.
			HUDController.Instance.onArrowButton += OnHUDArrow;
			
			_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
			
			// Must run after _zoombinis is loaded, because criteria are drawn from the party's own
			// traits.
			SetUpPuzzle();
			
			// The debug header names the bridge whose face has Controller set.
			if( _upperFace.Controller )
			{
				DebugText.Instance.SetText("Upper bridge is allergic to:");
			}
			else
			{
				DebugText.Instance.SetText("Lower bridge is allergic to:");
			}
			
			if( _firstCriterion != null )
			{
				DebugText.Instance.AppendText( _firstCriterion.ToString() );
			}
			
			if( _secondCriterion != null )
			{
				DebugText.Instance.AppendText( _secondCriterion.ToString() );
			}
			
			if( _thirdCriterion != null )
			{
				DebugText.Instance.AppendText( _thirdCriterion.ToString() );
			}
			
			Bounds restrictBounds = _zoombiniRestrictBounds.GetComponent<Collider2D>().bounds;
			// Turns the collider's bounds into a Rect from its lower-left corner. For example,
			// centre (0,0) and extents (5,3) give Rect(-5,-3,10,6), which limits where a zoombini
			// can be dragged.
			Rect adjustedBounds = new Rect (restrictBounds.center.x - restrictBounds.extents.x, restrictBounds.center.y - restrictBounds.extents.y, restrictBounds.size.x, restrictBounds.size.y);
			
			_zoombiniCount = _zoombinis.Count;
			for( int i = 0; i < _zoombiniCount; i++ )
			{
				// The prefab is loaded again on each pass, and one instance is created per party
				// member under this object.
				GameObject zoombiniObj = Resources.Load("Main/ZoombiniController") as GameObject;
				ZoombiniController zc = Instantiate(zoombiniObj).GetComponent<ZoombiniController>();
				zc.gameObject.transform.parent = gameObject.transform;
				zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
				
				Zoombini zoombiniData = _zoombinis[i];
				
				zc.InitWithData(zoombiniData);
				
				zc.ReturnToDefaultSortLayer();
				zc.zoombiniPickedUp += OnZoombiniPickedUp;
				zc.zoombiniDropped += OnZoombiniDropped;
				
				// Slots are filled in party order, so slot index follows list index.
				_introDestinationGroup.AddToNextAvailable(zc);
				zc.DragRect = adjustedBounds;
				
				// With 10 zoombinis, indexes 0–6 snap straight into their slots and indexes 7–9
				// walk in from the spawn point during PostStart.
				if( i < _zoombiniCount - INTRO_WALKING_ZOOMBINIS )
				{
					_introDestinationGroup.SnapIntoPosition(zc);
					
					// Depth follows height, with z = -|y/10|; a zoombini at y = -40 gets z = -4.
					zc.transform.position = new Vector3(
						zc.transform.position.x,
						zc.transform.position.y,
						-Mathf.Abs(zc.transform.position.y / 10f)
					);
				}
				else
				{
					// Walkers are still at the spawn point here, so their depth is set only when
					// their intro tween ends, and then the handler is cleared.
					zc.zoombiniTweenComplete += () => {
						zc.transform.position = new Vector3(
							zc.transform.position.x,
							zc.transform.position.y,
							-Mathf.Abs(zc.transform.position.y / 10f)
							);
						zc.ClearOnTweenCompleteEvent();
					};
				}
			}
		}
		else
		{
			
		}
	}
	
	protected override void PostStart()
	{
		// Starts the walk for the zoombinis still at the spawn point; the snapped ones are already
		// in place.
		_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, null, null);
		
		foreach( ZoombiniController zc in _introDestinationGroup.Occupants )
		{
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
		}
		
		// Only the upper bridge clip raises this event; the handler brings forward whichever
		// bridge's crossing zoombini exists.
		_upperBridgeAnimationController.Clip.addEventListener( "MoveZoombiniToForeground", MoveZoombiniToForeground );
		
		SecondaryAudioController.PlayResource( "audio/sfx/EnterEQ", null );
		
		// The prefix records which face was chosen, so each logged criterion carries its bridge.
		string faceString = _upperFace.Controller ? "CLIFF1_" : "CLIFF2_";
		
		ZMBLogData puzzleStartData = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		
		// Unused data fields are logged as "."; Data1–Data3 are overwritten only for the criteria
		// the level set.
		puzzleStartData.eventData["Data1"] = ".";
		if( _firstCriterion != null )
		{
			puzzleStartData.eventData["Data1"] = faceString + _firstCriterion.ToDataArcadeString();
		}
		
		puzzleStartData.eventData["Data2"] = ".";
		if( _secondCriterion != null )
		{
			puzzleStartData.eventData["Data2"] = faceString + _secondCriterion.ToDataArcadeString();
		}
		
		puzzleStartData.eventData["Data3"] = ".";
		if( _thirdCriterion != null )
		{
			puzzleStartData.eventData["Data3"] = faceString + _thirdCriterion.ToDataArcadeString();
		}
		
		puzzleStartData.eventData["Data4"] = ".";
		puzzleStartData.eventData["Data5"] = ".";
		puzzleStartData.eventData["Data6"] = ".";
		puzzleStartData.eventData["Data7"] = ".";
		puzzleStartData.eventData["Data8"] = ".";
		puzzleStartData.eventData["Data9"] = ".";
		
		// Data10 carries the party size.
		puzzleStartData.eventData["Data10"] = _zoombiniCount.ToString();
		
		MainController.Instance.DataArcadeLog(puzzleStartData);
		
		base.PostStart();
	}
	
	protected override void Update()
	{
		// Collapse waits until neither bridge animation is playing, so the peg animation of the
		// last failure finishes first. The flag makes it fire only once.
		if( _attempts >= MAX_ATTEMPTS && !_bridgeCollapsed && !_upperBridgeAnimationController.IsPlaying && !_lowerBridgeAnimationController.IsPlaying )
		{
			_upperBridgeAnimationController.PlayBridgesCollapseAnimation( null );
			_lowerBridgeAnimationController.PlayBridgesCollapseAnimation( BridgeCollapsePlayed );
			_upperBridgeDropTarget.DropEnabled = false;
			_lowerBridgeDropTarget.DropEnabled = false;
			DisableDragForAllDestinationGroups();
			
			_bridgeCollapsed = true;
		}
		
		// Once the bridges collapse, no more zoombinis are processed, and base.Update is skipped
		// for the rest of the puzzle.
		if( _bridgeCollapsed )
		{
			return;
		}
		
		if( !_upperBridgeAnimationController.IsPlaying )
		{
			// Only one zoombini is on a bridge at a time. A waiting one starts only when neither
			// bridge has a crossing zoombini, and the upper bridge is checked first.
			if( _upperBridgeZoombiniWaiting != null && _upperBridgeZoombiniCrossing == null && _lowerBridgeZoombiniCrossing == null )
			{
				// Removing it from its source group frees that slot. It is no longer in the intro
				// or failure groups, so it is not counted as left behind.
				RemoveZoombiniFromAllGroups( _upperBridgeZoombiniWaiting );
				_upperBridgeZoombiniWaiting.Draggable = false;
				
				bool zoombiniMatches = _upperFace.CheckZoombini(_upperBridgeZoombiniWaiting.Data);
				
				if( zoombiniMatches )
				{
					// Clears the remembered slot before the zoombini joins its exit group.
					_upperBridgeZoombiniWaiting.LastSlot = -1;
					
					_upperExitDestinationGroup.AddToNextAvailable(_upperBridgeZoombiniWaiting);
					_upperBridgeAnimationController.PlayUpperBridgeZoombiniCrossAnimation(_upperBridgeZoombiniWaiting, UpperBridgeSuccessAnimationComplete);
					
					ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
					
					zmbLogData.eventData["objectID"] = _upperBridgeZoombiniWaiting.Data.ToDataArcadeString();
					zmbLogData.eventData["previousLocation"] = ZMBLogLocation.PATH1.ToString();
					zmbLogData.eventData["location"] = ZMBLogLocation.PUZZLE_EXIT_AREA.ToString();
					
					MainController.Instance.DataArcadeLog(zmbLogData);
				}
				else
				{
					// A failure counts before the peg animations start, so the first rejection
					// plays peg 1.
					_attempts++;

					_upperBridgeAnimationController.ClearSyncedZoombini();
					// The zoombini is synced to the bridge so it moves with the failure animation.
					// Its release comes in UpperBridgeFailureAnimationComplete.
					_upperBridgeAnimationController.SyncZoombiniToBridge(_upperBridgeZoombiniWaiting);
					_upperBridgeAnimationController.PlayFace2PegAnimation(_attempts, UpperBridgeFailureAnimationComplete);
					_lowerBridgeAnimationController.PlayFace2PegAnimation(_attempts, null);
					_upperBridgeFailureDestinationGroup.AddToNextAvailable(_upperBridgeZoombiniWaiting);
					
					ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
					
					zmbLogData.eventData["objectID"] = _upperBridgeZoombiniWaiting.Data.ToDataArcadeString();
					zmbLogData.eventData["previousLocation"] = ZMBLogLocation.PATH1.ToString();
					zmbLogData.eventData["location"] = ZMBLogLocation.PATH1_HOLDING_AREA.ToString();
					zmbLogData.eventData["reason"] = _upperFace.GetMismatchString(_upperBridgeZoombiniWaiting.Data);
					
					MainController.Instance.DataArcadeLog(zmbLogData);
				}
				
				// Crossing stays set until the animation callback runs, which keeps both bridges
				// blocked until then. The drop target is opened again for the next zoombini.
				_upperBridgeZoombiniCrossing = _upperBridgeZoombiniWaiting;
				_upperBridgeZoombiniWaiting = null;
				_upperBridgeDropTarget.DropEnabled = true;
				// Returning here skips base.Update for the frame in which a crossing starts.
				return;
			}
			else if( !_upperBridgeAnimationController.IsPlaying && _lowerBridgeZoombiniWaiting != null && _lowerBridgeZoombiniCrossing == null && _upperBridgeZoombiniCrossing == null )
			{
				RemoveZoombiniFromAllGroups( _lowerBridgeZoombiniWaiting );
				_lowerBridgeZoombiniWaiting.Draggable = false;
				
				bool zoombiniMatches = _lowerFace.CheckZoombini(_lowerBridgeZoombiniWaiting.Data);
				
				if( zoombiniMatches )
				{
					_lowerBridgeZoombiniWaiting.LastSlot = -1;
					
					_lowerExitDestinationGroup.AddToNextAvailable(_lowerBridgeZoombiniWaiting);
					_lowerBridgeAnimationController.PlayLowerBridgeZoombiniCrossAnimation(_lowerBridgeZoombiniWaiting, LowerBridgeSuccessAnimationComplete);
					
					ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
					
					zmbLogData.eventData["objectID"] = _lowerBridgeZoombiniWaiting.Data.ToDataArcadeString();
					zmbLogData.eventData["previousLocation"] = ZMBLogLocation.PATH2.ToString();
					zmbLogData.eventData["location"] = ZMBLogLocation.PUZZLE_EXIT_AREA.ToString();
					
					MainController.Instance.DataArcadeLog(zmbLogData);
				}
				else
				{
					_attempts++;

					_lowerBridgeAnimationController.ClearSyncedZoombini();
					_lowerBridgeAnimationController.SyncZoombiniToBridge(_lowerBridgeZoombiniWaiting);
					_upperBridgeAnimationController.PlayFace1PegAnimation(_attempts, null);
					_lowerBridgeAnimationController.PlayFace1PegAnimation(_attempts, LowerBridgeFailureAnimationComplete);
					_lowerBridgeFailureDestinationGroup.AddToNextAvailable(_lowerBridgeZoombiniWaiting);
					
					ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
					
					zmbLogData.eventData["objectID"] = _lowerBridgeZoombiniWaiting.Data.ToDataArcadeString();
					zmbLogData.eventData["previousLocation"] = ZMBLogLocation.PATH2.ToString();
					zmbLogData.eventData["location"] = ZMBLogLocation.PATH2_HOLDING_AREA.ToString();
					zmbLogData.eventData["reason"] = _lowerFace.GetMismatchString(_lowerBridgeZoombiniWaiting.Data);
					
					MainController.Instance.DataArcadeLog(zmbLogData);
				}
				
				_lowerBridgeZoombiniCrossing = _lowerBridgeZoombiniWaiting;
				_lowerBridgeZoombiniWaiting = null;
				_lowerBridgeDropTarget.DropEnabled = true;
				return;
			}

			// Runs only while the upper bridge animation is idle and no crossing started this
			// frame. The flag keeps the final celebration from repeating and also turns off random
			// celebrations.
			if( !_successPlayed && _zoombinisCrossed == _zoombiniCount )
			{
				MainController.Instance.PlayNarratorSucceed();
				
				List<MultipartBodyController> celebrants = new List<MultipartBodyController>();
				celebrants.AddRange( _lowerExitDestinationGroup.Occupants );
				celebrants.AddRange( _upperExitDestinationGroup.Occupants );
				
				// The final celebration uses different timing values from the random ones in
				// ZoombiniCrossedSuccessfully.
				CelebrationController.Instance.DoCelebration( celebrants, false, 0.15f, 0.4f );
				
				_successPlayed = true;
			}
		}
		
		base.Update();
	}
	
	void OnDestroy()
	{
		if( HUDController.Instance != null )
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
	}
	
	#endregion
	
	#region Event Handlers
	
	/// <summary>
	/// The first press starts the departure. A second press while they are leaving stops the exit
	/// coroutine and exits at once.
	/// </summary>
	void OnHUDArrow()
	{
		if( !_zoombinisLeaving )
		{
			CelebrationController.Instance.HaltCelebration();
			
			// Both exit groups are merged into the offscreen group. Zoombinis still crossing are
			// handled by the success handlers, which also check the offscreen group.
			_offscreenExitDestinationGroup.TransferInEntireGroup( _upperExitDestinationGroup, false );
			_offscreenExitDestinationGroup.TransferInEntireGroup( _lowerExitDestinationGroup, true );
			
			_offscreenExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile( 1f, -1f, null, null );
			
			// Shuts off all input so nobody can be dragged onto a bridge while the party leaves.
			_upperBridgeDropTarget.DropEnabled = false;
			_lowerBridgeDropTarget.DropEnabled = false;
			DisableDragForAllDestinationGroups();
			
			_zoombinisLeaving = true;
			
			// The enumerator is kept so that a second arrow press can stop it.
			_exitRoutine = Exit();
			StartCoroutine( _exitRoutine );
		}
		else
		{
			if( _exitRoutine != null )
			{
				StopCoroutine( _exitRoutine );
			}
			
			ExitPuzzle();
		}
	}

	void OnZoombiniPickedUp(ZoombiniController zc)
	{
		// Raises the dragged zoombini above the scene while it is held.
		zc.SetSortingLayer( "Foreground", false );
		zc.SetSortingOrder( 1, false );
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		zmbLogData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		
		// Defaults to the start area; it is changed only if the zoombini sits in a failure group.
		_dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
		
		if( _upperBridgeFailureDestinationGroup.Contains(zc) )
		{
			_dataArcadePickupLocation = ZMBLogLocation.PATH1_HOLDING_AREA;
		}
		else if( _lowerBridgeFailureDestinationGroup.Contains(zc) )
		{
			_dataArcadePickupLocation = ZMBLogLocation.PATH2_HOLDING_AREA;
		}
		
		zmbLogData.eventData["location"] = _dataArcadePickupLocation.ToString();
		
		MainController.Instance.DataArcadeLog(zmbLogData);
	}

	void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		zmbLogData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		zmbLogData.eventData["previousLocation"] = _dataArcadePickupLocation.ToString();
		zmbLogData.eventData["location"] = ZMBLogLocation.PUZZLE_START_AREA.ToString();
		
		// A null target means the drop missed; the zoombini snaps back to the group slot it still
		// holds.
		if( dt != null )
		{
			AllergicCliffsDropTargetController acdt = dt as AllergicCliffsDropTargetController;
			
			if( acdt != null )
			{
				zc.SetSortingLayer( acdt._sortingLayer, false );
				zc.ReturnToDefaultSortOrder();
				// Parks the zoombini on the bridge target. Draggable and DropEnabled are turned
				// off until Update takes it over on a later frame.
				zc.gameObject.transform.position = dt.gameObject.transform.position;
				
				zc.Draggable = false;
				
				if( dt == _upperBridgeDropTarget )
				{
					dt.DropEnabled = false;
					
					// This is the only place a waiting slot is set, and it hands the zoombini to
					// Update.
					_upperBridgeZoombiniWaiting = zc;
					
					zmbLogData.eventData["location"] = ZMBLogLocation.PATH1.ToString();
				}
				
				if( dt == _lowerBridgeDropTarget )
				{
					dt.DropEnabled = false;
					
					_lowerBridgeZoombiniWaiting = zc;
					
					zmbLogData.eventData["location"] = ZMBLogLocation.PATH2.ToString();
				}
			}
			else
			{
				// Any other kind of drop target only resets sorting order and depth, using the
				// same y-based depth rule as Start.
				zc.ReturnToDefaultSortOrder();
				
				zc.transform.position = new Vector3(
					zc.transform.position.x,
					zc.transform.position.y,
					-Mathf.Abs(zc.transform.position.y / 10f)
					);
			}
		}
		else
		{
			ReturnZoombiniToGroup( zc );
		}

		// Runs for every drop, including bridge drops: layer reset, face right, idle pose.
		zc.ReturnToDefaultSortLayer();
		zc.SetOrientation(Orient.RIGHT);
		zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		
		// The location stays PUZZLE_START_AREA unless a bridge target replaced it above.
		MainController.Instance.DataArcadeLog(zmbLogData);
	}
	
	void UpperBridgeFailureAnimationComplete()
	{
		// Crossing is cleared at the end of this method, so the tween handler works through the
		// Returning field instead.
		_upperBridgeZoombiniReturning = _upperBridgeZoombiniCrossing;
		
		_upperBridgeZoombiniCrossing.LastSlot = -1;
		// When the walk back ends, the zoombini becomes draggable again so the player can retry
		// it. The handler then clears itself and the Returning slot.
		_upperBridgeZoombiniCrossing.zoombiniTweenComplete += () => {
			_upperBridgeZoombiniReturning.SetOrientation( Orient.RIGHT );
			_upperBridgeZoombiniReturning.Draggable = true;
			_upperBridgeZoombiniReturning.ReturnToDefaultSortLayer();
			_upperBridgeZoombiniReturning.ClearOnTweenCompleteEvent();
			_upperBridgeZoombiniReturning = null;
		};
		// Its slot in the failure group was reserved in Update by AddToNextAvailable; this walks
		// it there.
		_upperBridgeFailureDestinationGroup.OneZoombiniMoveIntoPosition( _upperBridgeZoombiniCrossing, -1f );
		
		// Clearing Crossing lets Update start the next waiting zoombini on either bridge.
		_upperBridgeZoombiniCrossing = null;
		
		_upperBridgeAnimationController.ClearSyncedZoombini();
	}
	
	void LowerBridgeFailureAnimationComplete()
	{
		_lowerBridgeZoombiniReturning = _lowerBridgeZoombiniCrossing;
		
		_lowerBridgeZoombiniCrossing.LastSlot = -1;
		_lowerBridgeZoombiniCrossing.zoombiniTweenComplete += () => {
			_lowerBridgeZoombiniReturning.SetOrientation( Orient.RIGHT );
			_lowerBridgeZoombiniReturning.Draggable = true;
			_lowerBridgeZoombiniReturning.ReturnToDefaultSortLayer();
			_lowerBridgeZoombiniReturning.ClearOnTweenCompleteEvent();
			_lowerBridgeZoombiniReturning = null;
		};
		_lowerBridgeFailureDestinationGroup.OneZoombiniMoveIntoPosition( _lowerBridgeZoombiniCrossing, -1f );
		
		_lowerBridgeZoombiniCrossing = null;
		
		_lowerBridgeAnimationController.ClearSyncedZoombini();
	}
	
	void UpperBridgeSuccessAnimationComplete()
	{
		// Captured in a local because the field is cleared before the tween ends.
		ZoombiniController crossingZoombini = _upperBridgeZoombiniCrossing;
		_upperBridgeZoombiniCrossing.zoombiniTweenComplete += () => {
			crossingZoombini.SetOrientation( Orient.RIGHT );
			crossingZoombini.ClearOnTweenCompleteEvent();
			ZoombiniCrossedSuccessfully();
		};

		crossingZoombini.ReturnToDefaultSortLayer();
		// The zoombini may have been moved to the offscreen group by the arrow while it was
		// crossing, so it walks to whichever group now holds it.
		if( _upperExitDestinationGroup.Contains( crossingZoombini ) )
		{
			_upperExitDestinationGroup.OneZoombiniMoveIntoPosition( crossingZoombini, -1f );
		}
		else if( _offscreenExitDestinationGroup.Contains( crossingZoombini ) )
		{
			_offscreenExitDestinationGroup.OneZoombiniMoveIntoPosition( crossingZoombini, -1f );
		}
		
		_upperBridgeZoombiniCrossing = null;
		
		_upperBridgeAnimationController.ClearSyncedZoombini();
		
		// Counted when the animation completes, not when the zoombini reaches its slot. This also
		// enables the arrow, so the party can leave after the first success.
		_zoombinisCrossed++;
		
		HUDController.Instance.EnableArrow(true);
	}
	
	void LowerBridgeSuccessAnimationComplete()
	{
		ZoombiniController zc = _lowerBridgeZoombiniCrossing;
		// The lower crossing takes two tweens: first the extra leg below, then the walk into its
		// exit slot. The second handler is added only when the first tween finishes.
		_lowerBridgeZoombiniCrossing.zoombiniTweenComplete += () => {
			zc.SetSortingLayer( "Foreground", false );
			zc.ReturnToDefaultSortLayer();

			if( _lowerExitDestinationGroup.Contains( zc ) )
			{
				_lowerExitDestinationGroup.OneZoombiniMoveIntoPosition( zc, -1f );
			}
			else if( _offscreenExitDestinationGroup.Contains( zc ) )
			{
				_offscreenExitDestinationGroup.OneZoombiniMoveIntoPosition( zc, -1f );
			}
			
			zc.zoombiniTweenComplete += () => {
				zc.SetOrientation( Orient.RIGHT );
				zc.ClearOnTweenCompleteEvent();
				ZoombiniCrossedSuccessfully();
			};
		};
		
		Vector3[] extraPath = new Vector3[2];
		extraPath[0] = zc.transform.position;
		// The end point of the extra leg is a fixed scene position; depth is kept from the current
		// position.
		extraPath[1] = new Vector3( 515f, 70f, zc.transform.position.z );
		
		zc.TweenAlongPath( extraPath, -1, -1f );
		
		_lowerBridgeZoombiniCrossing = null;
		
		_lowerBridgeAnimationController.ClearSyncedZoombini();
		
		_zoombinisCrossed++;
		
		HUDController.Instance.EnableArrow(true);
	}
	
	/// <summary>
	/// Passed only to the lower bridge's collapse animation, so narration plays once and not once
	/// per bridge.
	/// </summary>
	void BridgeCollapsePlayed()
	{
		// The arrow is turned on so the player can leave after losing; ExitPuzzle then reports
		// RAN_OUT_OF_TURNS.
		MainController.Instance.PlayNarratorLose( Module.AllergicCliffs );
		HUDController.Instance.EnableArrow(true);
	}
	
	void MoveZoombiniToForeground( CEvent evt )
	{
		if( _upperBridgeZoombiniCrossing != null )
			_upperBridgeZoombiniCrossing.SetSortingLayer("Foreground", false);
		if( _lowerBridgeZoombiniCrossing != null )
			_lowerBridgeZoombiniCrossing.SetSortingLayer("Foreground", false);
	}
	
	#endregion
	
	#region Private Methods
	
	void SetUpPuzzle()
	{
		int currentLevel = DataManager.Instance.CurrentPuzzleLevel;
		
		// Range with integer bounds excludes the upper bound, so faceType is 0 or 1 and marks one
		// face.
		int faceType = UnityEngine.Random.Range(0, 2);
		
		if( faceType == 0 )
		{
			_lowerFace.Controller = true;
		}
		else
		{
			_upperFace.Controller = true;
		}
		
		Zoombini zoombini = SelectRandomZoombini();
		
		// With an empty party nothing is chosen; no criterion is set and only the error is logged.
		if( zoombini == null )
		{
			Debug.LogError("Unable to select Zoombini, level will not load.");
			
			return;
		}
		
		// The first criterion copies a trait of a random party member, so at least one zoombini
		// shares it.
		ZoombiniAttributes zoombiniAttribute = Zoombini.ChooseRandomZoombiniAttribute();
		int zoombiniTrait = zoombini.GetTraitValue( zoombiniAttribute );
		
		_firstCriterion = new ZoombiniAttribute( (int)zoombiniAttribute, zoombiniTrait );
		_lowerFace.AddAttribute( _firstCriterion );
		_upperFace.AddAttribute( _firstCriterion );
		
		// Level 0 keeps one criterion. 1 adds a second value of the same attribute, 2 adds a
		// second attribute, and 3 adds a second and third attribute. Other values keep one
		// criterion.
		switch( currentLevel )
		{
		case 1:
			SetupLevel2( zoombiniTrait, zoombiniAttribute );
			break;
		case 2:
			SetupLevel3( zoombiniTrait, zoombiniAttribute );
			break;
		case 3:
			SetupLevel4( zoombiniTrait, zoombiniAttribute );
			break;
		}
	}
	
	void SetupLevel2( int firstTraitIndex, ZoombiniAttributes firstAttribute )
	{
		Zoombini zoombini = SelectRandomZoombini();
		
		int zoombiniTrait = zoombini.GetTraitValue( firstAttribute );
		
		// If the second zoombini has the same trait value as the first criterion,
		// Zoombini.GetRandomZoombiniTrait is asked for a replacement, given that value.
		if( firstTraitIndex == zoombiniTrait )
		{
			zoombiniTrait = Zoombini.GetRandomZoombiniTrait( firstTraitIndex );
		}
		
		_secondCriterion = new ZoombiniAttribute( (int)firstAttribute, zoombiniTrait );
		_lowerFace.AddAttribute( _secondCriterion );
		_upperFace.AddAttribute( _secondCriterion );
	}
	
	void SetupLevel3( int firstTraitIndex, ZoombiniAttributes firstAttribute )
	{
		Zoombini zoombini = SelectRandomZoombini();
		
		List<ZoombiniAttributes> disallowedAttributes = new List<ZoombiniAttributes>();
		// Excluding the first attribute keeps the second criterion on a different attribute.
		disallowedAttributes.Add( firstAttribute );
		
		ZoombiniAttributes zoombiniAttribute = Zoombini.GetRandomZoombiniAttribute( disallowedAttributes );
		int zoombiniTrait = zoombini.GetTraitValue( zoombiniAttribute );
		
		_secondCriterion = new ZoombiniAttribute( (int)zoombiniAttribute, zoombiniTrait );
		_lowerFace.AddAttribute( _secondCriterion );
		_upperFace.AddAttribute( _secondCriterion );
	}
	
	void SetupLevel4( int firstTraitIndex, ZoombiniAttributes firstAttribute )
	{
		Zoombini zoombini = SelectRandomZoombini();

		List<ZoombiniAttributes> disallowedAttributes = new List<ZoombiniAttributes>();
		disallowedAttributes.Add( firstAttribute );
		
		ZoombiniAttributes zoombiniAttribute = Zoombini.GetRandomZoombiniAttribute( disallowedAttributes );
		int zoombiniTrait = zoombini.GetTraitValue( zoombiniAttribute );
		
		_secondCriterion = new ZoombiniAttribute( (int)zoombiniAttribute, zoombiniTrait );
		_lowerFace.AddAttribute( _secondCriterion );
		_upperFace.AddAttribute( _secondCriterion );
		
		Zoombini zoombini3 = SelectRandomZoombini();
		
		// The third attribute excludes both earlier ones, so all three criteria use different
		// attributes.
		disallowedAttributes.Add( zoombiniAttribute );
		ZoombiniAttributes zoombiniAttribute3 = Zoombini.GetRandomZoombiniAttribute( disallowedAttributes );
		int zoombiniTrait3 = zoombini3.GetTraitValue( zoombiniAttribute3 );
		
		_thirdCriterion = new ZoombiniAttribute( (int)zoombiniAttribute3, zoombiniTrait3 );
		_lowerFace.AddAttribute( _thirdCriterion );
		_upperFace.AddAttribute( _thirdCriterion );
	}
	
	Zoombini SelectRandomZoombini()
	{
		if( _zoombinis != null && _zoombinis.Count > 0 )
		{
			// The integer Range excludes Count, so any index from 0 to Count-1 can be picked.
			// Repeat picks are allowed across calls.
			int zoombiniIndex = UnityEngine.Random.Range(0, _zoombinis.Count);
			
			return _zoombinis[zoombiniIndex];
		}
		return null;
	}
	
	/// <summary>
	/// A zoombini can only be in one of these three groups. Each removal is guarded so a zoombini
	/// missing from a group is skipped.
	/// </summary>
	void RemoveZoombiniFromAllGroups(ZoombiniController zc)
	{
		if( _introDestinationGroup.Contains( zc ) )
		{
			_introDestinationGroup.Remove( zc );
		}
		
		if( _upperBridgeFailureDestinationGroup.Contains( zc ) )
		{
			_upperBridgeFailureDestinationGroup.Remove( zc );
		}
		
		if( _lowerBridgeFailureDestinationGroup.Contains( zc ) )
		{
			_lowerBridgeFailureDestinationGroup.Remove( zc );
		}
	}
	
	/// <summary>
	/// Used after a missed drop. The zoombini goes back to the slot it still holds, because its
	/// group is left unchanged until Update takes it.
	/// </summary>
	void ReturnZoombiniToGroup(ZoombiniController zc)
	{
		if( _introDestinationGroup.Contains( zc ) )
		{
			_introDestinationGroup.SnapIntoPosition( zc );
		}
		
		if( _upperBridgeFailureDestinationGroup.Contains( zc ) )
		{
			_upperBridgeFailureDestinationGroup.SnapIntoPosition( zc );
		}
		
		if( _lowerBridgeFailureDestinationGroup.Contains( zc ) )
		{
			_lowerBridgeFailureDestinationGroup.SnapIntoPosition( zc );
		}
	}

	void ExitPuzzle()
	{
		// The guard makes this run once, even when both the exit audio callback and a second arrow
		// press reach it.
		if( _puzzleExited )
		{
			return;
		}
		_puzzleExited = true;
		
		// Left behind means still in the intro group or a failure group. Zoombinis in the exit
		// groups are not counted.
		List<int> zoombinisLeftBehind = new List<int>();

		foreach( ZoombiniController zc in _introDestinationGroup.Occupants )
		{
			if( zc != null )
			{
				zoombinisLeftBehind.Add( zc.Data.id );
			}
		}
		
		foreach( ZoombiniController zc in _upperBridgeFailureDestinationGroup.Occupants )
		{
			if( zc != null )
			{
				zoombinisLeftBehind.Add( zc.Data.id );
			}
		}
		
		foreach( ZoombiniController zc in _lowerBridgeFailureDestinationGroup.Occupants )
		{
			if( zc != null )
			{
				zoombinisLeftBehind.Add( zc.Data.id );
			}
		}
		
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		
		// Collapse comes first, so a lost puzzle reports RAN_OUT_OF_TURNS even if every zoombini
		// has been placed.
		if( _bridgeCollapsed )
		{
			zmbLogData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS.ToString();
		}
		else if( zoombinisLeftBehind.Count == 0 )
		{
			zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		}
		else
		{
			zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		
		// For example, 12 zoombinis with 3 left behind log exitCount "9" and leftBehindCount "3".
		zmbLogData.eventData["exitCount"] 		= (_zoombiniCount - zoombinisLeftBehind.Count).ToString();
		zmbLogData.eventData["leftBehindCount"] = zoombinisLeftBehind.Count.ToString();
		zmbLogData.eventData["ejectedCount"]	= "0";

		MainController.Instance.DataArcadeLog(zmbLogData);
		
		// Hands the left-behind ids to DataManager, which ends the puzzle.
		DataManager.Instance.PuzzleDone( zoombinisLeftBehind );
	}
	
	public override void LogLocationQuit()
	{
		base.LogLocationQuit();
		
		// Counts the same groups as ExitPuzzle, using filled slots in place of occupant ids.
		int leftBehindCount = _introDestinationGroup.CountFilledSlots() + _upperBridgeFailureDestinationGroup.CountFilledSlots() + _lowerBridgeFailureDestinationGroup.CountFilledSlots();
		
		// Practice mode, or an unfinished puzzle with zoombinis left, logs LOCATION_QUIT.
		// Otherwise quitting is logged as a puzzle exit.
		if( DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE ||
		    (!_bridgeCollapsed && leftBehindCount > 0) )
		{
			ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.LOCATION_QUIT);
			
			zmbLogData.eventData["numLeftBehind"] = leftBehindCount.ToString();
			zmbLogData.eventData["numEjected"] = "0";
			
			MainController.Instance.DataArcadeLog(zmbLogData);
		}
		else
		{
			ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			
			if( _bridgeCollapsed )
			{
				zmbLogData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS.ToString();
			}
			else
			{
				zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			}
			
			// Uses the same exit-count arithmetic as ExitPuzzle.
			zmbLogData.eventData["exitCount"] 		= (_zoombiniCount - leftBehindCount).ToString();
			zmbLogData.eventData["leftBehindCount"] = leftBehindCount.ToString();
			zmbLogData.eventData["ejectedCount"]	= "0";
			
			MainController.Instance.DataArcadeLog(zmbLogData);
		}
	}
	
	void ZoombiniCrossedSuccessfully()
	{
		// Random.value falls between 0 and 1, so a value of 0.25 celebrates and 0.5 does not;
		// roughly three crossings in ten celebrate.
		float celebrationChance = UnityEngine.Random.value;
		
		if( !_successPlayed && celebrationChance < 0.3f )
		{
			List<MultipartBodyController> celebrants = new List<MultipartBodyController>();
			celebrants.AddRange( _lowerExitDestinationGroup.Occupants );
			celebrants.AddRange( _upperExitDestinationGroup.Occupants );
			
			CelebrationController.Instance.DoCelebration( celebrants, true, 0.15f, 0.15f );
		}
	}
	
	IEnumerator Exit()
	{
		// With sound effects on, the exit happens in the audio callback. With them off, a
		// two-second wait takes its place.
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
	
	/// <summary>
	/// Covers only the intro and failure groups; exit-group zoombinis are never made draggable
	/// here.
	/// </summary>
	public void EnableDragForAllDestinationGroups()
	{
		_introDestinationGroup.SetAllDraggable( true );
		_upperBridgeFailureDestinationGroup.SetAllDraggable( true );
		_lowerBridgeFailureDestinationGroup.SetAllDraggable( true );
	}
	
	/// <summary>
	/// Called on collapse and on departure, together with disabling both bridge drop targets.
	/// </summary>
	public void DisableDragForAllDestinationGroups()
	{
		_introDestinationGroup.SetAllDraggable( false );
		_upperBridgeFailureDestinationGroup.SetAllDraggable( false );
		_lowerBridgeFailureDestinationGroup.SetAllDraggable( false );
	}
	
	#endregion
}
