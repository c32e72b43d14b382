/*
 * Runs a rest stop where the player arranges the travelling party between ground slots and cubby
 * storage, then sends it down one of two paths. Start loads the ground first, because zoombinis
 * that do not fit there go into the cubbies in InitCubbyZoombinis; it then wires easter eggs,
 * picks the stop's state and plays narration. Pick-up and drop callbacks move zoombinis between
 * the ground group and the cubby controller, save the ground party and log each move. Path buttons
 * unlock once the ground holds the required party size, and an exit walks the ground zoombinis off
 * before breaking camp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static MapPaths;
using UnityEngine.UI;
using System;

public class RestStopController : ModuleControllerBase
{
	/// <summary>
	/// How many of the last zoombinis walk in from the spawn point instead of snapping into place;
	/// further capped by fullCount.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 3;

	[SerializeField]
	private Module _thisRestStop;
	
	/// <summary>
	/// Ground count needed to unlock the path buttons; 16 unless the intro case in
	/// CalculateRequiredPartySize lowers it.
	/// </summary>
	private int _requiredPartySize = 16;
	
	private DataManager _dm;
	
	/// <summary>
	/// Cleared during the exit sequence and while the cloud egg plays, and set again when the cloud
	/// egg ends.
	/// </summary>
	public bool scrollingAllowed = true;
	
	[SerializeField]
	private ZoombiniPool _zoombiniPool;
	
	[SerializeField]
	private GameObject _zoombiniSpawnPoint;
  
  [SerializeField]
  private DestinationGroup _groundDestinationGroup;
  /// <summary>
  /// Zoombinis that did not fit on the ground; filled by InitGroundZoombinis, moved into cubbies
  /// and then nulled by InitCubbyZoombinis.
  /// </summary>
  private List<Zoombini> _groundOverflow;
  
  /// <summary>
  /// The zoombini being dragged, or null; lets UpdateDropTargetStates keep the slot it came from
  /// open as a target.
  /// </summary>
  private ZoombiniController _dragZoombini;  

  /// <summary>
  /// Where the current drag started, recorded on pick-up and logged as previousLocation on drop.
  /// </summary>
  private ZMBLogLocation _dataArcadePickupLocation;
  
  [SerializeField]
  private CubbyController _cubbyController;
  
  [SerializeField]
  private Button _upperPath;
  
  [SerializeField]
  private int _upperPathId;
  
  [SerializeField]
  private Button _lowerPath;
  
  [SerializeField]
  private int _lowerPathId;
	
  [SerializeField]
  private DestinationGroup _upperExitGroup;
  
  [SerializeField]
  private DestinationGroup _lowerExitGroup;
  
  /// <summary>
  /// While an exit runs, a second path click finishes it at once; _currentExitPath holds the chosen
  /// path id passed to BreakCamp.
  /// </summary>
  private bool _exitInProcess;
  private int _currentExitPath;

  private RestStopState _state;

	[SerializeField]
	private EasterEggBase[] _easterEggs;
	
	[SerializeField]
	private EasterEggAnimation _cloudEasterEgg;
	
	[SerializeField]
	private GameObject _cloudBackground;
	/// <summary>
	/// Sorting layer and order of the cloud background, saved while the cloud egg plays and
	/// restored when it ends.
	/// </summary>
	private string _cloudBackgroundSortingLayer;
	private int _cloudBackgroundSortingOrder;

  [SerializeField]
	private SortedEntityAnimationController _backgroundAnimation;
	
	void Start()
	{
		// Setup runs only when CheckForMainScene succeeds and DataManager exists.
		if ( CheckForMainScene() ) 
		{
			_dm = DataManager.Instance;
			if ( _dm != null )
			{
        // Ground must come first: it fills _groundOverflow, which InitCubbyZoombinis then places
        // in the cubbies.
        InitGroundZoombinis();
				InitCubbyZoombinis();
				InitEasterEggs();
				
				// Defaults to the Shelter Rock state and switches only for Shade Tree.
				_state = _dm.CurrentUserData.shelterRockState;
				if ( _thisRestStop == Module.ShadeTree )
				{
					_state = _dm.CurrentUserData.shadeTreeState;
				}
				
				// GetNarration reads _requiredPartySize, which InitGroundZoombinis has already
				// computed. The result is empty only when there is no current path.
				string n = GetNarration();
				if ( n != string.Empty )
				{
					SecondaryAudioController.PlayResource( n );
				}

        // Locks the arrows that InitGroundZoombinis may have unlocked; PostStart re-evaluates
        // them.
        DisablePathArrows();
			}
		}
	}
	
	void OnDestroy()
	{	
	}

  /// <summary>
  /// Normally 16. When the counts across parties, cubbies and the town equal MAX_ZOOMBINIS and the
  /// creator party is empty, the requirement becomes what this stop holds, capped at 16. At Shelter
  /// Rock this always applies; at Shade Tree only if Shelter Rock's party and cubbies are both
  /// empty. Example: 10 on the ground plus 3 in cubbies gives 13.
  /// </summary>
  private void CalculateRequiredPartySize()
  {
    _requiredPartySize = 16;
    
    int count = _dm.CurrentUserData.creatorParty.CountParty() +
      _dm.CurrentUserData.shelterRockParty.CountParty() +
      _dm.CurrentUserData.shadeTreeParty.CountParty() +
      _dm.CurrentUserData.shelterRockCubbies.CountZoombinis() +
      _dm.CurrentUserData.shadeTreeCubbies.CountZoombinis() +
      _dm.CurrentUserData.zoombinivilleState.CountOccupants();
      
    bool intro = _dm.MAX_ZOOMBINIS == count;
    bool creatorPartyEmpty = _dm.CurrentUserData.creatorParty.CountParty() == 0;
    
    if ( intro && creatorPartyEmpty )
    {
      // count of zoombinis on first rest spot and cubbies
      if ( _thisRestStop == Module.ShelterRock )
      {
        _requiredPartySize = Mathf.Min( 16, _groundDestinationGroup.CountFilledSlots() + _dm.CurrentUserData.shelterRockCubbies.CountZoombinis() ); 
      }
      else
      {
        bool firstRestPartyEmpty = _dm.CurrentUserData.shelterRockParty.CountParty() == 0;
        bool firstRestCubbiesEmpty = _dm.CurrentUserData.shelterRockCubbies.CountZoombinis() == 0;
        
        if ( firstRestPartyEmpty && firstRestCubbiesEmpty )
        {
          _requiredPartySize = Mathf.Min( 16, _groundDestinationGroup.CountFilledSlots() + _dm.CurrentUserData.shadeTreeCubbies.CountZoombinis() );
        }  
      }
    }
    
    // A zero result, such as an empty stop, falls back to 16; otherwise 0 filled slots would
    // already meet the requirement and unlock the arrows.
    if ( _requiredPartySize <= 0 )
    {
      _requiredPartySize = 16;
    }
  }

  private void InitGroundZoombinis()
  {
    // spot by spot walk in or teleport in
    int fullCount = 0;
    List<Zoombini> zoombinis = _dm.GetZoombinisForNonPuzzle( _thisRestStop, true, out fullCount );
    
    // make sure there are enough spots
    int availableSpotCount = _groundDestinationGroup.CountAllSlots();
    // Overflow is taken from the front of the list, so the last availableSpotCount entries stay on
    // the ground. Example: 18 zoombinis and 16 slots put entries 0 and 1 in overflow.
    if ( zoombinis.Count > availableSpotCount )
    {
      // collect the overflow for cubby placement
      int	 overflowCount = zoombinis.Count - availableSpotCount;
      _groundOverflow = new List<Zoombini>();
      for ( int i = 0; i < overflowCount; i++ )
      {
        _groundOverflow.Add( zoombinis[i] );
      }
      zoombinis.RemoveRange( 0, overflowCount );
    }

    int walkerCount = Mathf.Min( INTRO_WALKING_ZOOMBINIS, fullCount );
    GameObject spawnPoint = _zoombiniSpawnPoint;
    int walkedThusFar = 0;
    foreach ( Zoombini z in zoombinis )
    {
      ZoombiniController zc = _zoombiniPool.GetZoombini();
      zc.gameObject.transform.position = spawnPoint.transform.position;
      zc.InitWithData( z );
			zc.ReturnToDefaultSortLayer();
			zc.zoombiniPickedUp += OnZoombiniPickedUp;
			zc.zoombiniDropped += OnZoombiniDropped;
      _groundDestinationGroup.AddToNextAvailable( zc );
      
      // All but the last walkerCount snap into their slot. Example: 16 zoombinis with walkerCount
      // 3 snap entries 0–12, while 13–15 stay at the spawn point, undraggable until their walk
      // ends.
      if ( walkedThusFar < zoombinis.Count - walkerCount )
      {
        _groundDestinationGroup.SnapIntoPosition( zc );
      }
      else
      {
        zc.Draggable = false;
        zc.zoombiniWalking += GroundStragglerArrived;
      }
      
      walkedThusFar++;
    }

    CalculateRequiredPartySize();
    UpdateDropTargetStates();      
    
    UpdatePathArrows();
  }   
  
  /// <summary>
  /// Walking-state callback for stragglers: once walking stops it unsubscribes itself and makes the
  /// zoombini draggable again.
  /// </summary>
  public void GroundStragglerArrived( ZoombiniController zc, bool isWalking )
  {
    if ( !isWalking )
    {
      zc.zoombiniWalking -= GroundStragglerArrived;        
      zc.Draggable = true;        
    }
  }
  
  /// <summary>
  /// Builds this stop's cubby data, adds the ground overflow into the first free cells, hands the
  /// data to the cubby controller, then saves the ground ids as the travel party.
  /// </summary>
  private void InitCubbyZoombinis()
  {
    CubbyData data = _dm.GetCubbyZoombinisForRestArea( _thisRestStop );
    
    // add the overflow from the ground to the cubbies
    if ( _groundOverflow != null && _groundOverflow.Count > 0 )
    {
      foreach( Zoombini z in _groundOverflow )
      {
        CubbyDataLocation loc = data.FindFirstAvailableLocation();
        data.PutZoombiniInCubby( loc.column, loc.row, z.id );
      }
    }

    _cubbyController.InitWithCubbyData( data, this, _thisRestStop );
    
    _groundOverflow = null;
    
    // Saving the ground ids here keeps the stored party in step with the overflow just removed
    // from the ground.
    _dm.UpdateTravelPartyFromCamp( _thisRestStop, _groundDestinationGroup.GetIdsForAll() );
  }
  
  /// <summary>
  /// Creates a pooled controller for a cubby zoombini with the same drag handlers as ground ones,
  /// on the Background layer. ReleaseCubbyZoombini removes those handlers before returning it to
  /// the pool.
  /// </summary>
  public ZoombiniController CreateZoombiniForCubby( int id )
  {
    ZoombiniController zc = _zoombiniPool.GetZoombini();
    Zoombini z = _dm.GetZoombiniByID( id );
    zc.InitWithData( z );
    zc.zoombiniPickedUp += OnZoombiniPickedUp;
		zc.zoombiniDropped += OnZoombiniDropped;
    zc.SetSortingLayer( "Background", true );
    return zc;
  }
  
  public void ReleaseCubbyZoombini( ZoombiniController zc )
  {
    zc.zoombiniPickedUp -= OnZoombiniPickedUp;
		zc.zoombiniDropped -= OnZoombiniDropped;
    _zoombiniPool.ReleaseZoombini( zc, true );
  }

  /// <summary>
  /// Turns the ground zoombinis to face front and moves them into their slots single file, so
  /// unsnapped stragglers travel from the spawn point. It then starts the looping background clip
  /// and logs entry with cohort counts.
  /// </summary>
  protected override void PostStart()
  {
		// all zoombinis need to be turned to the front
		foreach ( ZoombiniController zc in _groundDestinationGroup.Occupants )
		{
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
		}
    _groundDestinationGroup.AllZoombiniMoveIntoPositionSingleFile( 1f, -1f );
        
    // Re-evaluates the arrows locked at the end of Start.
    UpdatePathArrows();
    
    _cubbyController.TurnZoombinisToSide();
    
    if ( _backgroundAnimation != null )
    {
      _backgroundAnimation.GoToAndPlay( 0, _backgroundAnimation.Clip.totalFrames, true );
    }
    
    base.PostStart();

    // Event type defaults to Shelter Rock and switches only for Shade Tree.
    ZMBLogData zld = new ZMBLogData( ZMBLogEventType.ENTER_SHELTER_ROCK );
    if ( _thisRestStop == Module.ShadeTree )
    {
      zld.eventType = ZMBLogEventType.ENTER_SHADE_TREE;
    }
    zld.eventData[ "numCohortsDeparted" ] = _dm.CurrentUserData.cohortCounts.GetCohortCount(_thisRestStop, false).ToString();
    zld.eventData[ "numZoombinisEntered" ] = _dm.CurrentUserData.cohortCounts.GetZoombiniCount(_thisRestStop, true).ToString();    
    MainController.Instance.DataArcadeLog( zld );    
  }

	/// <summary>
	/// Lifts the zoombini onto the drag layer and records it as dragged, so its own slot stays a
	/// valid target. It logs the lift with its source: a grid cell number for cubbies or this
	/// stop's name for the ground.
	/// </summary>
	private void OnZoombiniPickedUp( ZoombiniController zc )
	{
    zc.MoveToDragLayer( true );
		zc.PlayAnimation( ZoombiniAnimations.DANGLE, true );
    _dragZoombini = zc;
    UpdateDropTargetStates();
      
    ZMBLogData zld = new ZMBLogData( ZMBLogEventType.LIFT_OBJECT );
    zld.eventData[ "objectID" ] = _dragZoombini.Data.ToDataArcadeString();
    if ( _cubbyController.Contains( zc ) )
    {
      _dataArcadePickupLocation = (ZMBLogLocation)_cubbyController.GetDataArcadeCellNumberForZoombini( zc );
      zld.eventData[ "location" ] = ZMBLogLocation.GRID.ToString() + _dataArcadePickupLocation.ToString(); 
    }
    else if ( _groundDestinationGroup.Contains( zc ) )
    {
      _dataArcadePickupLocation = _thisRestStop == Module.ShelterRock ? ZMBLogLocation.SHELTER_ROCK : ZMBLogLocation.SHADE_TREE;
      zld.eventData[ "location" ] = _dataArcadePickupLocation.ToString();
    }
    MainController.Instance.DataArcadeLog( zld ); 
	}
	
	/// <summary>
	/// A drop succeeds only onto an empty cubby cell or an empty ground slot; the zoombini is first
	/// removed from whichever holder had it. Success saves the ground party and re-checks the
	/// arrows, and failure calls SendBackHome. The logged location stays the pickup location unless
	/// the drop succeeds.
	/// </summary>
	private void OnZoombiniDropped( ZoombiniController zc, DropTargetController dt )
	{
    bool dropSuccessful = false;
    
    ZMBLogData zld = new ZMBLogData( ZMBLogEventType.DROP_OBJECT );    
    zld.eventData[ "objectID" ] = zc.Data.ToDataArcadeString();
    zld.eventData[ "previousLocation" ] = _dataArcadePickupLocation.ToString();
    zld.eventData[ "location" ] = _dataArcadePickupLocation.ToString(); // default, changed on drop
    
    // dt is null when dropped outside any target; both markers then stay null and the drop fails.
    CubbySpotMarker csm = null;
    GroundSpotMarker gsm = null;
    if ( dt != null )
    {
      csm = dt.GetComponent<CubbySpotMarker>();
      gsm = dt.GetComponent<GroundSpotMarker>();
    }    
    
    // A cubby marker is checked first, so it wins over a ground marker on the same object.
    if ( csm != null )
    {
      if ( !_cubbyController.SpotIsOccupied( csm.col, csm.row  ) )
      {
        if ( _groundDestinationGroup.Contains( zc ) )
        {
          _groundDestinationGroup.Remove( zc );
        }
        
        if ( _cubbyController.Contains( zc ) )
        {
          _cubbyController.Remove( zc );
        }

        _cubbyController.AddZoombiniToSpot( csm.col, csm.row, zc, true );
        zc.SetSortingLayer( "Background", true );
        dropSuccessful = true;
        
        int cellNum = _cubbyController.ConvertColumnAndRowToIndex( csm.col, csm.row );
        zld.eventData[ "location" ] = ZMBLogLocation.GRID.ToString() + cellNum.ToString(); 
      }
    }
    else if ( gsm != null )
    {
      // Dropping back onto its own slot counts as occupied, so it takes the failure path.
      if ( !_groundDestinationGroup.SlotIsOccupied( gsm.index ) )
      {
        if ( _groundDestinationGroup.Contains( zc ) )
        {
          _groundDestinationGroup.Remove( zc );
        }
        
        if ( _cubbyController.Contains( zc ) )
        {
          _cubbyController.Remove( zc );
        }        

				_groundDestinationGroup.AddToSlot( zc, gsm.index );        

        zc.SetSortingLayer( "Zoombini", true );
        _groundDestinationGroup.SnapIntoPosition( zc );
        zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
        
        dropSuccessful = true;
        
        ZMBLogLocation loc = _thisRestStop == Module.ShelterRock ? ZMBLogLocation.SHELTER_ROCK : ZMBLogLocation.SHADE_TREE;
        zld.eventData[ "location" ] = loc.ToString();
      }
    }
    
    if ( dropSuccessful )
    {
      _dm.UpdateTravelPartyFromCamp( _thisRestStop, _groundDestinationGroup.GetIdsForAll() );
      UpdatePathArrows();
    }
    else
    {
      zc.SendBackHome();
      zc.ReturnToDefaultSortLayer();
			zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
    }
    
		// Cleared before refreshing targets so the dragged zoombini's old slot no longer stays
		// enabled for it.
		_dragZoombini = null;
    UpdateDropTargetStates();
    
    MainController.Instance.DataArcadeLog( zld ); 
	}

	/// <summary>
	/// Pairs drop target i with ground slot i by child order and enables each target whose slot is
	/// free.
	/// </summary>
	private void UpdateDropTargetStates()
	{
		RestStopDropTargetController[] dts = _groundDestinationGroup.gameObject.GetComponentsInChildren<RestStopDropTargetController>();
		
		for ( int i = 0; i < dts.Length; i++ )
		{
			RestStopDropTargetController dt = dts[ i ];
      dt.DropEnabled = !_groundDestinationGroup.SlotIsOccupied( i );
		}
    
    // While dragging, the zoombini's own slot stays enabled; e.g. dragging from slot 4 keeps
    // target 4 on.
    if ( _dragZoombini != null )
    {
      int selfIndex = _groundDestinationGroup.GetIndexOfController( _dragZoombini );
      if ( selfIndex > -1 )
      {
        RestStopDropTargetController dt = dts[ selfIndex ];
        dt.DropEnabled = true;
      }
    }
	}
  
  private void UpdatePathArrows()
  {
    // With a required size of 16, arrows unlock once 16 ground slots are filled; cubby zoombinis
    // do not count.
    bool unlockArrows = _groundDestinationGroup.CountFilledSlots() >= _requiredPartySize;
    
    if ( _upperPath != null )
    {
      _upperPath.interactable = unlockArrows;
    }
    
    if ( _lowerPath != null )
    {
      _lowerPath.interactable = unlockArrows;
    }
  }

  private void DisablePathArrows()
  {
    if ( _upperPath != null )
    {
      _upperPath.interactable = false;
    }
    
    if ( _lowerPath != null )
    {
      _lowerPath.interactable = false;
    }
  }
  
  /// <summary>
  /// Clicking a path while the exit is already running skips the wait and breaks camp immediately.
  /// </summary>
  public void OnUpperPath()
 {   
    if ( _exitInProcess )
    {
      ExitSequenceComplete();
    }
    else
    {
      _currentExitPath = _upperPathId;
      StartCoroutine( DoExitSequence()  );
    }
 }
 
 public void OnLowerPath()
 {
    if ( _exitInProcess )
    {
      ExitSequenceComplete();
    }
    else
    {    
      _currentExitPath = _lowerPathId;
      StartCoroutine(  DoExitSequence() );
    }
 }
 
 /// <summary>
 /// Moves every ground zoombini into the chosen exit group at the same slot index and freezes
 /// dragging and scrolling. It starts the single-file walk, then breaks camp when the exit sound
 /// ends or, with sound effects off, after two seconds.
 /// </summary>
 private IEnumerator DoExitSequence()
 {
    _exitInProcess = true;
  
    // Any id other than the lower path's takes the upper exit group.
    DestinationGroup exitGroup = _currentExitPath == _lowerPathId ? _lowerExitGroup : _upperExitGroup;
    
    // Iterates all slots rather than filled ones; empty slots return null and are skipped.
    int numZoombinis = _groundDestinationGroup.CountAllSlots();
    
    // initial state for exit. An early exit may have leftover state so spot
    // indexes have to be preserved.
    for ( int i = 0; i < numZoombinis; i++ )
    {
      ZoombiniController zc = (ZoombiniController)_groundDestinationGroup.GetControllerAtIndex( i );
      if ( zc != null )
      {
        _groundDestinationGroup.Remove( zc );
        zc.LastSlot = -1; // clear this after the remove
        exitGroup.AddToSlot( zc, i );
        zc.Draggable = false;
      }
    }
    
    _cubbyController.DisableAllZoombiniDragging();
    
    scrollingAllowed = false;

    exitGroup.AllZoombiniMoveIntoPositionSingleFile( 1f, 4f );
    exitGroup.DepthSortOccupants();
    
    if ( DataManager.Instance.CurrentUserData.sfx )
    {
      // The sound's completion callback ends the sequence, so the wait lasts as long as the sound.
      SecondaryAudioController.PlayResource( "audio/sfx/ExitEQ", ExitSequenceComplete );
    }
    else
    {
      yield return new WaitForSeconds( 2f );
      ExitSequenceComplete();
    }
 }
 
 private void ExitSequenceComplete()
 {
 	_dm.BreakCamp( _thisRestStop, _currentExitPath );
 }
 
 /// <summary>
 /// Chooses a narrator clip from the current path's narration type and that path's level. Any
 /// module other than the two rest stops leaves n empty, though the folder prefix is still added.
 /// </summary>
 private string GetNarration()
 {
 	string n = string.Empty;
 	int currentPath = _dm.CurrentUserData.currentPath;
 	if ( currentPath == -1 )
 	{
 		return n;
 	}
 	
 	NarrationType typeSecondSet = NarrationTypes.GetNarrationTypeForModule( _thisRestStop, currentPath );
 	int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath( currentPath );

 	switch( _thisRestStop )
 	{
 		case Module.ShelterRock:
	 		// LEVEL2_FIRST falls back to LEVEL1 when neither path 1's nor path 2's first puzzle
	 		// has been visited in journey mode.
	 		if ( typeSecondSet == NarrationType.LEVEL2_FIRST )
	 		{	
	 			MapPath path1 = _dm.mapPaths.GetPathByID( 1 );
	 			MapPath path2 = _dm.mapPaths.GetPathByID( 2 );
	 			Module module1 = path1.puzzles[ 0 ];
	 			Module module2 = path2.puzzles[ 0 ];
	 			if ( _dm.CurrentUserData.visitedModules.CountVisitsJourneyMode( module1 ) == 0 &&
	 				_dm.CurrentUserData.visitedModules.CountVisitsJourneyMode( module2 ) == 0	)
	 			{
	 				typeSecondSet = NarrationType.LEVEL1;
	 			}
	 		}
			// A reduced party size, as in the intro case, ignores the type and picks one of three
			// clips at random.
			if ( _requiredPartySize == 16 )
			{
	 			switch( typeSecondSet )
	 			{
	 				case NarrationType.GENERIC:
		 				// Random.Range with int bounds excludes the maximum: level 0 picks cases
		 				// 0–3, and level 1 or higher adds cases 4 and 5.
		 				int optionsCount = pathLevel >= 1 ? 6 : 4;
			 			switch( UnityEngine.Random.Range( 0, optionsCount ) )
			 			{
			 				case 0:
			 					n = "NARrockOP1L1";
			 					break;
			 				case 1:
			 					n = "NARrockOP2L1a";
			 					break;
			 				case 2:
			 					n = "NARrockOP3L1";
			 					break;
			 				case 3:
			 					n = "NARrockOP4L1b";
			 					break;
			 				case 4:
			 					n = "NARrockOP1L2";
			 					break;
			 				case 5:
			 					n = "NARrockOP2L2";
			 					break;
			 			}
			 			break;
			 		case NarrationType.LEVEL1:
			 			n = "NARrockOP1L1";
			 			break;
			 		case NarrationType.LEVEL2_FIRST:
			 			n = "NARrockOP1L2";
			 			break;
			 		case NarrationType.LEVEL2_SECOND:
			 			n = "NARrockOP2L2";
			 			break;
	 			}
	 		}
	 		else
	 		{
			 	switch( UnityEngine.Random.Range( 0, 3 ) )
			 	{
			 		case 0:
			 			n = "NARrockOP2L1a";
			 			break;
			 		case 1:
			 			n = "NARrockOP3L1";
			 			break;
			 		case 2:
			 			n = "NARrockOP4L1b";
			 			break;
			 	}	 		
	 		}
	 		
		break;
		case Module.ShadeTree:
	 		// Shade Tree checks only path 3's first puzzle for the same fallback.
	 		if ( typeSecondSet == NarrationType.LEVEL2_FIRST )
	 		{	
	 			MapPath path3 = _dm.mapPaths.GetPathByID( 3 );
	 			Module module3 = path3.puzzles[ 0 ];
	 			if ( _dm.CurrentUserData.visitedModules.CountVisitsJourneyMode( module3 ) == 0 )
	 			{
	 				typeSecondSet = NarrationType.LEVEL1;
	 			}
	 		}
	 		
 			switch( typeSecondSet )
 			{
 				case NarrationType.GENERIC:
	 				// Level 0 chooses among cases 0–2; level 1 or higher adds case 3.
	 				int optionsCount = pathLevel >= 1 ? 4 : 3;
		 			switch( UnityEngine.Random.Range( 0, optionsCount ) )
		 			{
		 				case 0:
		 					n = "NARtreeOP2L1";
		 					break;
		 				case 1:
		 					n = "NARtreeOP3L1";
		 					break;
		 				case 2:
		 					n = "NARtreeOP1L1";
		 					break;
		 				case 3:
		 					n = "NARtreeOP1L2";
		 					break;
		 			}
		 			break;
		 		case NarrationType.LEVEL1:
		 			n = "NARtreeOP1L1";
		 			break;
		 		case NarrationType.LEVEL2_FIRST:
		 		case NarrationType.LEVEL2_SECOND:
		 			n = "NARtreeOP1L2";
		 			break;
 			}
 			break;
		}
		
 	return "audio/narrator/" + n;
 }
 
 /// <summary>
 /// Numbers the eggs by array position, so ids run 0 to Length-1, and subscribes to their found
 /// events. The cloud egg also reports its playing state.
 /// </summary>
 private void InitEasterEggs()
 {
 	int id = 0;
 	foreach( EasterEggBase egg in _easterEggs )
 	{
 		egg.id = id;
 		egg.easterEggFound += OnEasterEgg;
 		id++;
 	}
 	
 	if ( _cloudEasterEgg != null )
 	{
 		_cloudEasterEgg.easterEggAnimationPlaying += OnCloudEasterEggPlaying;
 	}
 }
 
 /// <summary>
 /// A true result from UserFoundEasterEgg is treated as a new find. When the found count reaches
 /// the number of eggs (e.g. the 5th of 5), the stop's achievement is set. The popup and save
 /// happen only if it was not already earned.
 /// </summary>
 private void OnEasterEgg( int id )
 {
 	if ( _state.UserFoundEasterEgg( id ) )
 	{
 		int found = _state.GetFoundEasterEggCount();
 		if ( found >= _easterEggs.Length )
 		{
 			string a = "SHELTER_ROCK_EASTER_EGGS";
 			if ( _thisRestStop == Module.ShadeTree )
 			{
 				a = "SHADE_TREE_EASTER_EGGS";
 			}

 			bool added = _dm.CurrentUserData.earnedAchievements.SetAchievementAsEarned( a );
 			if ( added )
 			{
 				HUDController.Instance.ShowAchievementPopup( _dm.AchievementData.GetAchievement( a ) );
 				_dm.SaveCurrentUserData();
 			}
 		}
 	}
 }
 
 /// <summary>
 /// While the cloud egg plays, the background's sorting is saved and moved to the Below layer,
 /// scrolling stops and offscreen cubby zoombinis are hidden. A false call reverses this, so it
 /// must follow a true call that saved the values.
 /// </summary>
 private void OnCloudEasterEggPlaying( bool playing )
 {
 	SpriteRenderer sr = _cloudBackground.GetComponent<SpriteRenderer>();
 	
 	if ( playing )
 	{
 		_cloudBackgroundSortingLayer = sr.sortingLayerName;
 		_cloudBackgroundSortingOrder = sr.sortingOrder;
 	
 		sr.sortingLayerName = "Below";
 		sr.sortingOrder = 0;
 		
 		scrollingAllowed = false;
 		_cubbyController.ShowOffscreenZoombinis( false );
 	}
 	else
 	{
 		sr.sortingLayerName = _cloudBackgroundSortingLayer;
 		sr.sortingOrder = _cloudBackgroundSortingOrder;
 	
 		scrollingAllowed = true;
 		_cubbyController.ShowOffscreenZoombinis( true );
 	}
 }
}
