/*
 * Runs a zoombini-sorting puzzle in which zoombinis are dragged onto doors in a grid. The door
 * grid decides whether each one may enter. Start builds the zoombinis and door grid and picks
 * random attribute rules. PostStart plays a two-part squirrel intro; the first part's callback
 * swaps in the puzzle view, and a mouse release can cancel it. Each drop onto a door starts an
 * accept or reject coroutine, which shares _animatingZoombini and _animatingDoor while dragging is
 * off. Each rejection costs one unit on the clock; the puzzle is won when the staging group
 * empties and lost when the clock reaches zero.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HotelDimensiaController : ModuleControllerBase 
{

	/// <summary>
	/// Passed to the door grid and the clock so they can switch their display between the intro
	/// layout and the playable layout.
	/// </summary>
	public enum GAME_MODE
	{
	    Intro = 0,
		Game = 1,
	}

    /// <summary>
    /// PART_1 lasts until the squirrel's first intro animation reports done, and PART_2 until the
    /// second does. DONE stops Update from treating mouse releases as a cancel.
    /// </summary>
    public enum INTRO_STATE
    {
        PART_1,
        PART_2,
        DONE
    }

    private List<Zoombini> _zoombinis;

    /// <summary>
    /// For each of the four attributes, holds how many distinct trait values (0 to 5) appear among
    /// the loaded zoombinis; CountTraitRepresentation fills it.
    /// </summary>
    private Dictionary<ZoombiniAttributes, int> _traitCounts;

    [SerializeField]
    private DestinationGroup _introDestinationGroup;

    private INTRO_STATE _introState;

    [SerializeField]
    private DestinationGroup _mainDestinationGroup;

    [SerializeField]
    private SquirrelController _squirrel;

    private GameObject _currentBackground = null;

    /// <summary>
    /// Ranges over 0 to 3 in the shown code; it picks grid shape, rules, background and day length,
    /// and it indexes _dayLengthPerLevel.
    /// </summary>
    private int _puzzleLevel;

    private bool _useHallways;
    private bool _useBarriers;

    /// <summary>
    /// Defaults of 5 are overwritten by InitDoors for levels 0 to 3 before SetPuzzleRules reads
    /// _num_rows.
    /// </summary>
    private int _num_rows = 5;
    private int _num_cols = 5;

    [SerializeField]
    private DoorGridController _doors;

    /// <summary>
    /// Set when a zoombini is dropped on a door and read by the accept and reject coroutines;
    /// dragging stays disabled meanwhile, so only one drop is in flight.
    /// </summary>
    private ZoombiniController _animatingZoombini;
    private DoorController _animatingDoor;

    // keep track of Zmbs who are trying to open the wrong doors.
    // also need to keep track of the ones who are trying the
    // platform behind them.
    private class UnderDoorSpots
    {
        /// <summary>
        /// under holds the zoombini that most recently fell at this spot; near and far hold earlier
        /// fallers that were moved aside to make room.
        /// </summary>
        public ZoombiniController under = null;
        public ZoombiniController near = null;
        public ZoombiniController far = null;

        /// <summary>
        /// Compares by reference against all three slots.
        /// </summary>
        public bool ContainsZC( ZoombiniController zc )
        {
            return  ( under == zc || near == zc || far == zc );
        }

        public UnderDoorSpots() { }
    }

    /// <summary>
    /// One entry per door column, or per hallway at level 3; BeginRejectSequence indexes it by the
    /// door's columnIndex or hallwayIndex.
    /// </summary>
    private List<UnderDoorSpots> _underDoorsSpots;

    [SerializeField] private ClockController _clock;

    /// <summary>
    /// Indexed by puzzle level, so it needs an entry for every level used (0 to 3).
    /// </summary>
    [SerializeField] private List<int> _dayLengthPerLevel;

    /// <summary>
    /// Remaining wrong tries; only rejected drops decrement it, and the game is lost when it
    /// reaches zero.
    /// </summary>
    private int _timeOfDay;

    /// <summary>
    /// The first arrow press plays an exit sound and exits from its callback. A second press while
    /// that sound plays exits at once.
    /// </summary>
    private bool _exitMusicInProgress = false;


    private void Start()
    {
        // All setup is skipped when CheckForMainScene returns false, leaving every list and the
        // grid uninitialised.
        if (CheckForMainScene()) 
        {
            _puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;

            HUDController.Instance.EnableArrow( false );
            HUDController.Instance.onArrowButton += OnHUDArrow;

            _timeOfDay = _dayLengthPerLevel[ _puzzleLevel ];

            // The number of controllers built below follows the count of this returned list.
            _zoombinis = DataManager.Instance.GetZoombinisForPuzzle( 16 );

            int num = _zoombinis.Count;
            // Loaded once and instantiated once per zoombini; each instance is parented under this
            // controller.
            GameObject prefab = Resources.Load( "Main/ZoombiniController" ) as GameObject;
            for ( int i = 0; i < num; i++ )
            {
                GameObject gameObj = Instantiate( prefab );
                ZoombiniController zc = gameObj.GetComponent <ZoombiniController>();
                zc.gameObject.transform.parent = this.gameObject.transform;
                Zoombini zmb = _zoombinis[i];
                zc.InitWithData( zmb );
                zc.zoombiniPickedUp += OnZoombiniPickedUp;
                zc.zoombiniDropped += OnZoombiniDropped;
                zc.zoombiniWalking += OnZoombiniWalking;
                // Idling stays off through the intro; EnableIdling turns it on once the intro
                // finishes or is cancelled.
                zc.IdleAllowed = false;

                // Zoombinis start in the intro group; SetupPuzzleView later moves them into the
                // main group.
                _introDestinationGroup.AddToNextAvailable( zc );
                _introDestinationGroup.SnapIntoPosition( zc );

                // shrink Zoombini to size the other puzzles
                zc.gameObject.transform.localScale = new Vector3(0.62f, 0.62f, 1);

            }

            // InitDoors must run first: it sets _num_rows and gives the grid its size, and
            // SetPuzzleRules then reads _num_rows and bars doors through _doors.
            InitDoors();
            SetPuzzleRules();

            // Dragging stays off until OnIntro2Done or CancelIntro enables it.
            EnableDragging( false );

            SetupIntroView();
            _doors.SetDoorsForMode( GAME_MODE.Intro );
            _clock.SetDisplayForGameMode( GAME_MODE.Intro, _puzzleLevel );
            // max_time is assigned before SetTime so the clock starts full, at the level's day
            // length.
            _clock.max_time = _timeOfDay;
            _clock.SetTime( _timeOfDay, false );

            // One under-door spot per column; level 3 needs one per hallway, 25 in all.
            int num_spots = 5;
            if ( _puzzleLevel == 3 ) // infinite loop mode
            {
                num_spots = 25;
            }
            _underDoorsSpots = new List<UnderDoorSpots>();
            for ( int i = 0; i < num_spots; i++ )
            {
                _underDoorsSpots.Add( new UnderDoorSpots() );
            }
        }
    }

    /// <summary>
    /// Turns the intro zoombinis to face front, sets up door visuals, and then starts the squirrel
    /// intro chain.
    /// </summary>
    protected override void PostStart()
    {
        base.PostStart();

        foreach ( ZoombiniController zc in _introDestinationGroup.Occupants )
        {
            zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
        }

        _doors.InitAppearance();

        PlayIntroSequence();

    }

    protected override void Update()
    {
        base.Update();

        // Any left-button release during either intro part cancels it; CancelIntro sets DONE, so
        // this fires only once.
        if ( _introState != INTRO_STATE.DONE && Input.GetMouseButtonUp( 0 ) )
        {
            CancelIntro();
        }

    }

    /// <summary>
    /// Removes the arrow handler so the HUD does not call into this destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        if ( (HUDController.Instance != null) )
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }

    /// <summary>
    /// Example: first press sets the flag, stops music and queues ExitPuzzle after the sound. A
    /// press before that sound ends takes the else branch and exits immediately.
    /// </summary>
    private void OnHUDArrow()
    {
        if ( !_exitMusicInProgress )
        {
            _exitMusicInProgress = true;
            EnableDragging( false );
            MusicController.Instance.StopMusic();
            SecondaryAudioController.PlayResource( "audio/sfx/ExitEQ", ExitPuzzle );
        }
        else
        {
            ExitPuzzle();
        }

    }

    /// <summary>
    /// Reports the ids of the zoombinis still in the main group, which are the ones not accepted
    /// into a door.
    /// </summary>
    private void ExitPuzzle()
    {
        List<int> idList = _mainDestinationGroup.GetIdsForAll();
        DataManager.Instance.PuzzleDone( idList );
    }

    /// <summary>
    /// Picks one, two or three distinct attributes depending on level, retrying random picks until
    /// the level's condition holds. At level 2 it also bars some empty grid cells.
    /// </summary>
    private void SetPuzzleRules()
    {
        CountTraitRepresentation();

        ZoombiniAttributes firstAttrib = ZoombiniAttributes.NONE;
        ZoombiniAttributes secondAttrib = ZoombiniAttributes.NONE;
        ZoombiniAttributes thirdAttrib = ZoombiniAttributes.NONE;

        // count the number of attributes all eyes, hair, noses, or feet
        int num_attributes_5 = ( _traitCounts[ZoombiniAttributes.HAIR] < 5 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.EYES] < 5 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.NOSE] < 5 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.FEET] < 5 ).CompareTo(false); 

        // (x < 5).CompareTo(false) gives 1 when true and 0 when false, so this counts attributes
        // with fewer than five distinct values present. Example: hair 5, eyes 3, nose 4, feet 5
        // gives 2, so level3_available is false.
        bool level3_available = num_attributes_5 >= 3;

        int num_attributes_4 = ( _traitCounts[ZoombiniAttributes.HAIR] < 4 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.EYES] < 4 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.NOSE] < 4 ).CompareTo(false) +
            ( _traitCounts[ZoombiniAttributes.FEET] < 4 ).CompareTo(false); 

        // Same count with a threshold of 4; for the example above (5, 3, 4, 5) only eyes
        // qualifies, giving 1.
        bool level2_available = num_attributes_4 >= 3;
        
        bool valid = false;

        do
        {
            // Rebuilt on each retry so the Remove calls below do not shrink the list across
            // iterations.
            List<ZoombiniAttributes> attribs = new List<ZoombiniAttributes> { ZoombiniAttributes.HAIR,
                ZoombiniAttributes.EYES, 
                ZoombiniAttributes.NOSE, 
                ZoombiniAttributes.FEET};
                
            firstAttrib = attribs.GetRandomElement();

            if ( _puzzleLevel > 0 )
            {
                // Removing the first pick guarantees the second, and at level 3 the third, differs
                // from the earlier ones.
                attribs.Remove( firstAttrib );
                secondAttrib = attribs.GetRandomElement();
                if ( _puzzleLevel == 3 )
                {
                    attribs.Remove( secondAttrib );
                    thirdAttrib = attribs.GetRandomElement();
                }
            }

            // choose a trait to display based on what traits are represented
            // in the population. We need to make sure the columns and rows
            // can each have 2 Zmbs that "fail".
            switch ( _puzzleLevel )
            {
                // Level 0 accepts any pick when level3_available holds; otherwise the chosen
                // attribute must show at least 4 distinct values.
                case 0:
                    if ( level3_available ) { valid = true; }
                    else if ( _traitCounts[ firstAttrib ] >= 4 ) { valid = true; }
                    break;
                // Level 1 uses the same test as level 0, applied to both chosen attributes.
                case 1:
                    if ( level3_available ) { valid = true; }
                    else if ( _traitCounts[ firstAttrib ] >= 4 && _traitCounts[ secondAttrib ] >= 4 ) { valid = true; }
                    break;
                // Level 2 uses the looser level2_available shortcut before requiring both
                // attributes to show at least 4 values.
                case 2:
                    if ( level2_available ) { valid = true; }
                    else if ( _traitCounts[ firstAttrib ] >= 4 && _traitCounts[ secondAttrib ] >= 4 ) { valid = true; }
                    break;
                // Level 3 accepts the first random pick without checking counts.
                case 3:
                    valid = true;
                    break;
                default:
                    break;
            }

        }
        while ( !valid );

        // At levels below 1 secondAttrib stays NONE, and below 3 thirdAttrib stays NONE; the grid
        // receives them unchanged.
        _doors.horizontalAttribute = firstAttrib;
        _doors.verticalAttribute = secondAttrib;
        _doors.hallwayAttribute = thirdAttrib;

        DebugText.Instance.SetText( "Each column must have the same " + firstAttrib.ToString() );
        if ( _puzzleLevel > 0 )
        {
            DebugText.Instance.AppendText( "Each row must have the same " + secondAttrib.ToString() );
            if ( _puzzleLevel == 3 )
            {
                DebugText.Instance.AppendText( "Each hallway must have the same " + thirdAttrib.ToString() );
            }
        }

        // set up the time barriers
        // since the time counter doesn't decrement for Zoombini successes
        // we don't need to worry about those.
        // we just need to make sure all bad answers get filtered out.
        if ( _puzzleLevel == 2 )
        {
			// A shuffled list maps positions to trait values: the list index is the column, left
			// to right, and the element is the trait value shown there.
			List<int> firstTraitOrder = new List<int>{0, 1, 2, 3, 4};
            firstTraitOrder.Randomize();

			List<int> secondTraitOrder = new List<int>{0, 1, 2, 3, 4};
            secondTraitOrder.Randomize();

			// A 5x5 table indexed [row][column], with rows following secondTraitOrder positions
			// and columns following firstTraitOrder positions; each cell counts matching
			// zoombinis.
			List<List<int>> tableTraitCount = new List<List<int>>();
            for ( int i = 0; i < _num_rows; i++ )
            {
                tableTraitCount.Add( new List<int> { 0, 0, 0, 0, 0 } );
            }
            foreach ( Zoombini zmb in _zoombinis )
            {
                int traitValFirst = zmb.GetTraitValue( firstAttrib );
                int traitValSecond = zmb.GetTraitValue( secondAttrib );

                // IndexOf turns a trait value back into its position. Example: firstTraitOrder
                // [3,0,4,1,2] and a first trait value of 4 give firstIndex 2.
                int firstIndex = firstTraitOrder.IndexOf( traitValFirst );
                int secIndex = secondTraitOrder.IndexOf( traitValSecond );

                tableTraitCount[ secIndex ][ firstIndex ] += 1;
            }

            // find all dead ends.
            List<List<int>> deadEnds = new List<List<int>>();
            for ( int i = 0; i < _num_rows; i++ )
            {
                for ( int j = 0; j < _num_cols; j++ )
                {
                    // A zero cell means no zoombini has that trait combination, so that door can
                    // never be correctly filled.
                    if ( tableTraitCount[ i ][ j ] == 0 )
                    {
                        deadEnds.Add( new List<int> { i, j } );
                    }
                }
            }

            // randomize them
            int numDeadEnds = UnityEngine.Random.Range( 1, deadEnds.Count );
            // The int overload of Random.Range excludes its upper bound, so the previous line
            // yields 1 to deadEnds.Count - 1. This line caps it at 8. Example: 12 empty cells give
            // a value from 1 to 11, then at most 8 barred doors.
            numDeadEnds = Mathf.Min( numDeadEnds, 8 );

            // The shuffle makes the barred subset a random choice among the empty cells.
            deadEnds.Randomize();

            // barricade door grid at dead-end positions (n - 1)
            for ( int i = 0; i < numDeadEnds; i++ )
            {
                List<int> pos = deadEnds[ i ];
                // pos[0] is the row index and pos[1] the column index, matching the table layout.
                _doors.SetDoorBarred( pos[ 0 ], pos[ 1 ] );
            }

            // list out positions
            string strX = firstAttrib.ToString() + " order (left to right): ";
            // Builds a readable list of trait names in column order, followed by row order, for
            // the debug text.
            for ( int i = 0; i < firstTraitOrder.Count; i++ )
            {
                strX += Zoombini.GetTraitName( firstAttrib, firstTraitOrder[ i ] );
                if ( i < firstTraitOrder.Count - 1 )
                {
                    strX += ", ";
                }
            }
            string strY = secondAttrib.ToString() + " order (bottom to top): ";
            for ( int i = 0; i < secondTraitOrder.Count; i++ )
            {
                strY += Zoombini.GetTraitName( secondAttrib, secondTraitOrder[ i ] );
                if ( i < secondTraitOrder.Count - 1 )
                {
                    strY += ", ";
                }
            }

            DebugText.Instance.AppendText( strX );
            DebugText.Instance.AppendText( strY );

        }
    }

    /// <summary>
    /// First tallies how many zoombinis have each value 0 to 4 for every attribute, then counts the
    /// nonzero tallies. Example: hair values 0, 0, 2, 3 give [2,0,1,1,0], so hair scores 3. Trait
    /// values must lie in 0 to 4, or the indexing throws.
    /// </summary>
    private void CountTraitRepresentation()
    {
        _traitCounts = new Dictionary<ZoombiniAttributes, int> {
            { ZoombiniAttributes.HAIR, 0 },
            { ZoombiniAttributes.EYES, 0 },
            { ZoombiniAttributes.NOSE, 0 },
            { ZoombiniAttributes.FEET, 0 }
        };

        Dictionary<ZoombiniAttributes, List<int>> attributeCounts = new Dictionary<ZoombiniAttributes, List<int>>();
        attributeCounts.Add( ZoombiniAttributes.HAIR, new List<int>{0, 0, 0, 0, 0} );
        attributeCounts.Add( ZoombiniAttributes.EYES, new List<int>{0, 0, 0, 0, 0} );
        attributeCounts.Add( ZoombiniAttributes.NOSE, new List<int>{0, 0, 0, 0, 0} );
        attributeCounts.Add( ZoombiniAttributes.FEET, new List<int>{0, 0, 0, 0, 0} );

        foreach ( Zoombini zmb in _zoombinis )
        {
            attributeCounts[ ZoombiniAttributes.HAIR ][ zmb.hair ]++;
            attributeCounts[ ZoombiniAttributes.EYES ][ zmb.eyes ]++;
            attributeCounts[ ZoombiniAttributes.NOSE ][ zmb.nose ]++;
            attributeCounts[ ZoombiniAttributes.FEET ][ zmb.feet ]++;
        }

        foreach ( KeyValuePair<ZoombiniAttributes, List<int>> kvp in attributeCounts )
        {
            List<int> CountsList = kvp.Value;
            for ( int i = 0; i < CountsList.Count; i++ )
            {
                if ( CountsList[ i ] > 0 )
                {
                    _traitCounts[ kvp.Key ] += 1;
                }
            }
        }
    }

    /// <summary>
    /// One switch covers both zoombini groups and door inspection, so a single call locks or
    /// unlocks all player interaction.
    /// </summary>
    private void EnableDragging( bool enable )
    {
        _introDestinationGroup.SetAllDraggable( enable );
        _mainDestinationGroup.SetAllDraggable( enable );
        _doors.SetInspectionEnabled( enable );
    }

    /// <summary>
    /// Raises the dragged zoombini above the scene on the Foreground layer and closes any door
    /// inspection that is open.
    /// </summary>
    private void OnZoombiniPickedUp( ZoombiniController zc )
    {
        zc.SetSortingLayer( "Foreground", false );
        zc.SetSortingOrder( 100, false );
        zc.PlayAnimation( ZoombiniAnimations.DANGLE, true );
        _doors.PutAwayAllInspectedZoombinis();
    }

    /// <summary>
    /// Handles three cases: a drop on a door, a drop on the staging area, and a drop on nothing,
    /// which sends the zoombini back to its slot.
    /// </summary>
    private void OnZoombiniDropped( ZoombiniController zc, DropTargetController dt )
    {
        if ( dt != null )
        {
            // GetComponentInParent finds a DoorController on the target or any of its ancestors,
            // so drop colliders on a door's children still count.
            DoorController doorDropped = dt.GetComponentInParent<DoorController>();
            if ( doorDropped != null ) 
            {
                Vector2 doormatPos = doorDropped.GetDoormatPosition();
                // Moves the zoombini to the doormat in x and y but keeps its own z depth.
                zc.gameObject.transform.position = new Vector3( doormatPos.x, doormatPos.y, zc.gameObject.transform.position.z );
                zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
                zc.IdleAllowed = false;

                // Dragging stays locked until the barred branch below, OnRejectSequenceComplete or
                // WalkInsideDoor re-enables it.
                EnableDragging( false );
                _animatingZoombini = zc;
                _animatingDoor = doorDropped;

                // A zoombini picked up from under a door is leaving that spot, so its record is
                // cleared before any new placement.
                RemoveFromUnderDoorsData( zc );
                
                // A barred door refuses the zoombini without costing time; it stays at the doormat
                // position with default sorting, and dragging resumes.
                if ( _animatingDoor.DoorIsBarred )
                {
                    zc.ReturnToDefaultSortLayer();
                    zc.ReturnToDefaultSortOrder();
                    EnableDragging( true );
                }
                else
                {
                    bool acceptZoombiniIntoDoor = _doors.CanZoombiniEnterDoor( _animatingZoombini, _animatingDoor );
                    if ( acceptZoombiniIntoDoor )
                    {
                        // The exit arrow becomes available once at least one zoombini has been
                        // accepted.
                        HUDController.Instance.EnableArrow( true );
                        // Removed before the coroutine so CountFilledSlots in WalkInsideDoor
                        // already excludes this zoombini.
                        _mainDestinationGroup.Remove( _animatingZoombini );
                        StartCoroutine( BeginAcceptSequence() );
                    }
                    else
                    {
                        StartCoroutine( BeginRejectSequence() );
                    }
                }
            }
            else if ( dt.gameObject.name == "StagingArea" )
            {
                zc.ReturnToDefaultSortLayer();
                _mainDestinationGroup.DepthSortOccupants();
                zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
                zc.SetOrientation( Orient.RIGHT );              
                RemoveFromUnderDoorsData( zc );
            }
        }
        else // dropped on nothing - return to slot
        {
            zc.SendBackHome();
            zc.ReturnToDefaultSortLayer();
            zc.ReturnToDefaultSortOrder();
            zc.PlayAnimation( ZoombiniAnimations.FRONT34, false );
            zc.SetOrientation( Orient.RIGHT );
        }
    }

    private void OnZoombiniWalking( ZoombiniController zc, bool isWalking )
    {
        if ( !isWalking )
        {
            zc.SetOrientation( Orient.RIGHT );
        }
    }

    private void PlayIntroSequence()
    {
        _introState = INTRO_STATE.PART_1;
        _squirrel.PlayIntroAnimation( _puzzleLevel, 1, OnIntro1Done );

    }

    /// <summary>
    /// Part one's callback builds the puzzle view before part two plays, so the second animation
    /// runs over the game layout.
    /// </summary>
    private void OnIntro1Done()
    {
        SetupPuzzleView();

        _introState = INTRO_STATE.PART_2;
        _squirrel.PlayIntroAnimation( _puzzleLevel, 2, OnIntro2Done );

    }

    /// <summary>
    /// Waits for Unity to unload assets no longer referenced after the intro background is
    /// destroyed.
    /// </summary>
    private IEnumerator DestroyIntro()
    {
        yield return Resources.UnloadUnusedAssets();

    }

    private void OnIntro2Done()
    {
        _introState = INTRO_STATE.DONE;
        EnableDragging( true );
        EnableIdling();
        StartMusic();
    }

    /// <summary>
    /// In PART_1 the puzzle view has not been built yet, so it is built here; in PART_2,
    /// OnIntro1Done has already built it.
    /// </summary>
    private void CancelIntro()
    {
        if ( _introState == INTRO_STATE.PART_1 )
        {
            SetupPuzzleView();
        }

        _squirrel.StopAndExitScreen();
        _introState = INTRO_STATE.DONE;

        // clear all intro sounds
        SoundManager.instance.clearCache();

        EnableDragging( true );
        EnableIdling();
        StartMusic();

    }

    private void EnableIdling()
    {
        List<MultipartBodyController> zombinis = _mainDestinationGroup.GetControllersForAll();

        foreach ( MultipartBodyController c in zombinis )
        {
            // The cast assumes every controller in the main group is a ZoombiniController; any
            // other type would throw.
            ZoombiniController zc = ( ZoombiniController )c;
            zc.IdleAllowed = true;
        }
    }

    private void StartMusic()
    {
        MusicController.Instance.PlayMusic( "audio/music/HotelDL4" );
    }

    /// <summary>
    /// After a one-second pause the clock loses one unit and the zoombini falls. Example:
    /// _timeOfDay 3 becomes 2 and plays Clock2, while 1 becomes 0, retracts all platforms and plays
    /// Clock3.
    /// </summary>
    private IEnumerator BeginRejectSequence()
    {
        _animatingZoombini.ReturnToDefaultSortLayer();
        _mainDestinationGroup.DepthSortOccupants();
        yield return new WaitForSeconds( 1.0f );
        _clock.SetTime( --_timeOfDay, true );
        if ( _timeOfDay == 0 )
        {
            _doors.RetractAllPlatforms( _animatingDoor );
            SecondaryAudioController.PlayResource( "audio/HotelDimensia/HOT-Clock3" );
        }
        else
        {
            SecondaryAudioController.PlayResource("audio/HotelDimensia/HOT-Clock2");
        }
        _animatingDoor.PlayZoombiniFallDown( _animatingZoombini, OnRejectSequenceComplete);
        
        // Fallers gather under their door's column, or under its hallway at level 3, matching the
        // size of _underDoorsSpots.
        int spotIndex = _animatingDoor.columnIndex;
        if ( _puzzleLevel == 3 ) { spotIndex = _animatingDoor.hallwayIndex; } // hallway

        UnderDoorSpots groundZoombinis = _underDoorsSpots[ spotIndex ];
        // The previous faller at this spot tweens aside: to near if near is empty, otherwise to
        // far, overwriting any earlier far reference. The new faller then takes under.
        if ( groundZoombinis.under != null )
        {
            ZoombiniController zcUnder = groundZoombinis.under;
            Vector3 pos = zcUnder.gameObject.transform.position;
            if ( groundZoombinis.near == null )
            {
                if ( _puzzleLevel == 3 ) // hallway, move far
                {
                    pos.x -= 100f;
                    pos.y -= 70f;
                }
                else
                {
                    pos.x -= 100f;
                    pos.y -= 50f;
                }
                groundZoombinis.near = zcUnder;
            }
            else
            {
                if ( _puzzleLevel == 3 ) // hallway, move far
                {
                    pos.x -= 100f;
                    pos.y -= 50;
                }
                else
                {
                    pos.x -= 155f;
                    pos.y += 15;

                }
                groundZoombinis.far = zcUnder;
            }
            Vector3[] path = { zcUnder.gameObject.transform.position, pos };
            zcUnder.TweenAlongPath( path, -1, -1.0f );
            // The handler re-sorts depth once the tween ends; it is subscribed again on every
            // move.
            zcUnder.zoombiniTweenComplete += OnZmbTweenDone;
        }
        groundZoombinis.under = _animatingZoombini;
    }

    private void OnZmbTweenDone()
    {
        _mainDestinationGroup.DepthSortOccupants();
    }

    /// <summary>
    /// The else-if chain clears at most one slot per spot entry, which is enough because a zoombini
    /// sits in only one slot.
    /// </summary>
    private void RemoveFromUnderDoorsData( ZoombiniController zc )
    {
        foreach ( UnderDoorSpots uds in _underDoorsSpots )
        {
            if ( uds.under == zc )
            {
                uds.under = null;
            }
            else if ( uds.near == zc ) 
            {
                uds.near = null;
            }
            else if ( uds.far == zc ) 
            {
                uds.far = null;
            }
        }
    }

    private void OnRejectSequenceComplete()
    {
        // At zero the game is lost: inspection is turned back on but dragging stays off, music
        // stops and the squirrel plays the failure ending.
        if ( _timeOfDay == 0 )
        {
            _doors.SetInspectionEnabled( true );
            MusicController.Instance.StopMusic();
            _squirrel.PlayCompleteAnimation( _puzzleLevel, false );
        }
        else
        {
            _animatingDoor.ReextendPlatform();
            EnableDragging( true );
        }

        // With three tries left, one of two voice-line pairs plays; Range(0, 2) yields 0 or 1, and
        // the second line starts from the first line's completion callback.
        if ( _timeOfDay == 3 )
        {
            int sfxNum = UnityEngine.Random.Range( 0, 2 );
            List<string> lines = new List<string> { "ULEND3", "ULEND4" };
            if ( sfxNum == 1 )
            {
                lines[ 0 ] = "ULEND5";
                lines[ 1 ] = "ULEND6";
            }
           SecondaryAudioController.PlayResource("audio/HotelDimensia/" + lines[0], () => {
                SecondaryAudioController.PlayResource("audio/HotelDimensia/" + lines[1]);
           });
        }
    }

    /// <summary>
    /// After a one-second pause a closed door opens first and walks the zoombini in from its
    /// callback; an already open door walks it in at once.
    /// </summary>
    private IEnumerator BeginAcceptSequence()
    {
        yield return new WaitForSeconds( 1.0f );

        if ( _animatingDoor.doorIsOpen == false )
        {
            _animatingDoor.ShowInterior();
            _animatingDoor.doorAnimation.PlayDoorOpen( OnDoorOpenComplete );
            // Range(1, 3) yields 1 or 2, so one of two door sounds plays.
            int sfxNum = UnityEngine.Random.Range( 1, 3 );
            string sfxName = string.Format( "audio/HotelDimensia/HOTDoor{0}", sfxNum );
            SecondaryAudioController.PlayResource( sfxName );
        }
        else
        {
            StartCoroutine( WalkInsideDoor() );
        }
    }

    private void OnDoorOpenComplete()
    {
        _animatingDoor.doorIsOpen = true;
        StartCoroutine( WalkInsideDoor() );
    }

    private IEnumerator WalkInsideDoor()
    {

        // The accepted zoombini was already removed from the main group, so an empty group means
        // it was the last one and it cheers.
        if ( _mainDestinationGroup.CountFilledSlots() == 0 )
        {
            ZoombiniSoundController.PlaySound( _animatingZoombini, ZoombiniSound.Hurray );
        }

        // The zoombini must be added before its slot index, target position and sort order can be
        // queried from the door.
        _animatingDoor.AddZoombiniToDoor( _animatingZoombini );

        int slotIndex = _animatingDoor.GetIndexOfZoombini( _animatingZoombini );
        Vector3 startPos = _animatingZoombini.gameObject.transform.position;
        float startingZ = startPos.z;
        Vector3 endPos = _animatingDoor.GetTargetPositionOfZoombini( _animatingZoombini );
        endPos.z = startPos.z;
        // The path goes first to a point up and right of the slot, then into it. At level 3 the x
        // offset is 50 instead of 40.
        Vector3 midPos = new Vector3();
        if ( _puzzleLevel == 3 ) // hallway, move far
        {
            midPos.x = endPos.x + 50;

        }
        else
        {
            midPos.x = endPos.x + 40;
        }
        midPos.y = endPos.y + 10;
        midPos.z = startPos.z;

        bool usingSideMask = false;
        bool usingLowerMask = false;

        // Moving the zoombini to a mask's z makes the door's side mask hide it as it passes.
        // startingZ keeps the original depth so it can be restored afterwards.
        if ( _animatingDoor.HasSideMask() )
        {
            _animatingDoor.MakeSideMaskActive( true );
            float maskedZ = _animatingDoor.GetSideMaskZ();
            startPos.z = maskedZ; 
            midPos.z = maskedZ;
            endPos.z = maskedZ;
            usingSideMask = true;
            _animatingZoombini.gameObject.transform.position = startPos;
        }

        DoorController doorAbove = _doors.GetDoorAbove( _animatingDoor );

        // The lower mask of the door above is used only when that door is open, so an overlapping
        // open interior hides the zoombini correctly.
        if ( doorAbove != null && doorAbove.doorIsOpen && doorAbove.HasLowerMask() )
        {
            doorAbove.MakeLowerMaskActive( true );
            float maskedZ = doorAbove.GetLowerMaskZ();
            startPos.z = maskedZ; 
            midPos.z = maskedZ;
            endPos.z = maskedZ;
            usingLowerMask = true;
            _animatingZoombini.gameObject.transform.position = startPos;
        }

        Vector3[] path = new Vector3[] { midPos, endPos };
        _animatingZoombini.TweenAlongPath( path, slotIndex, 1.0f );

        // After 0.3 seconds the zoombini switches to the Default layer with the door's sort order,
        // once it is inside the doorway.
        yield return new WaitForSeconds( 0.3f );

        _animatingZoombini.SetSortingLayer( "Default", true );
        int sortOrder = _animatingDoor.GetSortingOrderOfZoombini( _animatingZoombini );
        sortOrder++; // so it's higher than the doormat sort order
        _animatingZoombini.SetSortingOrder( sortOrder, true );

        // About 1.1 seconds after the walk starts, dragging resumes, and an empty main group
        // triggers the winning ending.
        yield return new WaitForSeconds( 0.8f );
        EnableDragging( true );

        if ( _mainDestinationGroup.CountFilledSlots() == 0 ) 
        {
            _doors.RetractAllPlatforms();
            MusicController.Instance.StopMusic();
            _squirrel.PlayCompleteAnimation( _puzzleLevel, true );
        }

        // Restores the original z and turns the masks off once the walk is finished.
        if ( usingSideMask )
        {
            Vector3 zPos = _animatingZoombini.gameObject.transform.position;
            zPos.z = startingZ;
            _animatingZoombini.gameObject.transform.position = zPos;
            _animatingDoor.MakeSideMaskActive( false );
        }
        if ( usingLowerMask )
        {
            Vector3 zPos = _animatingZoombini.gameObject.transform.position;
            zPos.z = startingZ;
            _animatingZoombini.gameObject.transform.position = zPos;
            doorAbove.MakeLowerMaskActive( false );
        }


    }

    // you set up the door, pass the spots number, 
    // and create the data for the grid off that.
    private void InitDoors()
    {
        // Level 0 is a single row of five doors, 1 is a 5x5 grid, 2 adds barriers and 3 adds
        // hallways. Any other level keeps the 5x5 defaults and the previous flag values.
        switch ( _puzzleLevel )
        {
            case 0:
                _num_cols = 5;
                _num_rows = 1;
                _useHallways = false;
                _useBarriers = false;
                break;
            case 1:
                _num_cols = 5;
                _num_rows = 5;
                _useHallways = false;
                _useBarriers = false;
                break;
            case 2:
                _num_cols = 5;
                _num_rows = 5;
                _useHallways = false;
                _useBarriers = true;
                break;
            case 3:
                _num_cols = 5;
                _num_rows = 5;
                _useHallways = true;
                _useBarriers = false;
                break;
        }

        _doors.Init( _num_rows, _num_cols, _useHallways, _useBarriers );

        return;
    }

    /// <summary>
    /// The intro background is parented under this controller and kept in _currentBackground so
    /// SetupPuzzleView can destroy it.
    /// </summary>
    private void SetupIntroView()
    {
        GameObject prefab = Resources.Load<GameObject>( "HotelDimensia/ZMB_HotelDimensia_bg_intro" );
        _currentBackground = GameObject.Instantiate( prefab );
        _currentBackground.transform.parent = this.gameObject.transform;
    }

    /// <summary>
    /// Replaces the intro background with the level's background: level 0, levels 1 to 2, or level
    /// 3 and above. It then moves every zoombini into the main group at full scale.
    /// </summary>
    private void SetupPuzzleView()
    {
        if ( _currentBackground != null )
        {
            GameObject.Destroy( _currentBackground );
            StartCoroutine( DestroyIntro() );
        }

        if ( _puzzleLevel < 1 )
        {
            GameObject prefab = Resources.Load<GameObject>( "HotelDimensia/ZMB_HotelDimensia_easy_bg_level1" );
            _currentBackground = GameObject.Instantiate( prefab );
        }
        else if ( _puzzleLevel < 3 ) // level 2
        {
            GameObject prefab = Resources.Load<GameObject>( "HotelDimensia/ZMB_HotelDimensia_easy_bg_level2" );
            _currentBackground = GameObject.Instantiate( prefab );
        }
        else // infinite loop
        {
            GameObject prefab = Resources.Load<GameObject>( "HotelDimensia/ZMB_HotelDimensia_bg_hard" );
            _currentBackground = GameObject.Instantiate( prefab );
        }

        _currentBackground.transform.parent = this.gameObject.transform;

        // Iterates over a copy because Remove modifies Occupants during the loop; the scale goes
        // back to 1, undoing the 0.62 intro shrink.
        foreach ( ZoombiniController zc in new List<MultipartBodyController>( _introDestinationGroup.Occupants ) )
        {
            zc.gameObject.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
            _introDestinationGroup.Remove( zc );
            _mainDestinationGroup.AddToNextAvailable( zc );
            _mainDestinationGroup.SnapIntoPosition( zc );
        }

        _doors.SetDoorsForMode( GAME_MODE.Game );
        _clock.SetDisplayForGameMode( GAME_MODE.Game, _puzzleLevel );
    }
}
