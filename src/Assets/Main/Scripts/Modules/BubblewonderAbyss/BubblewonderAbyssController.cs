/*
 * Runs the Bubblewonder Abyss puzzle: it spawns the puzzle's zoombinis into an intro group, picks
 * a random grid for the current level, chooses the traits each grid role needs from the zoombinis'
 * attributes, and then carries zoombinis that the player drops on launch buttons across the grid
 * in bubbles. PostStart loads the grid data, the template-specific setup method fills the role
 * fields and loads the layout, and SetTemplateGridValues then copies those fields to the grid's
 * static setters, so that order matters. FixedUpdate steps each moving bubble toward its next
 * tile, reserves the tile each bubble heads for in a shared dictionary to detect collisions, and
 * layers sprites by depth. Other components reach it through public static methods on the
 * singleton, which move zoombinis into the upper-left, lower-right or exit groups or drop them
 * from the count. The puzzle finishes when the exit group holds every zoombini still counted, and
 * the HUD arrow sends the remaining ids to DataManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubblewonderAbyssController : ModuleControllerBase 
{
    /// <summary>
    /// Which area a zoombini last landed in; SetDragArea maps Start, UpperLeft and LowerRight to
    /// their drag boxes and leaves the drag rectangle alone for Exit.
    /// </summary>
    private enum ZoombiniLocation 
    {
        Start = 0,
        UpperLeft = 1,
        LowerRight = 2,
        Exit = 3
    }

    /// <summary>
    /// Number of zoombinis, counted from the end of the roster, that walk into the intro group
    /// instead of being snapped into their slots in Start.
    /// </summary>
    private const int INTRO_WALKING_ZOOMBINIS = 3;
    /// <summary>
    /// Largest distance a bubble moves along its path per FixedUpdate step, passed to MoveTowards
    /// as maxDistanceDelta; the vertical part of a step covers only 0.53 of it.
    /// </summary>
    private const float ZOOMBINI_BUBBLE_SPEED = 3f;

    /// <summary>
    /// Resources folders holding grid data assets; LoadLevelData maps puzzle levels 0 to 3 onto the
    /// first four, and the two Level4 variants are loaded only by the template-three fallbacks.
    /// </summary>
    private const string LEVEL_ONE_GRIDS = "BubbleWonderAbyss/Levels/Level1";
    private const string LEVEL_TWO_GRIDS = "BubbleWonderAbyss/Levels/Level2";
    private const string LEVEL_THREE_GRIDS = "BubbleWonderAbyss/Levels/Level3";
    private const string LEVEL_FOUR_GRIDS = "BubbleWonderAbyss/Levels/Level4";
    private const string LEVEL_FOUR_BASIC_GRIDS = "BubbleWonderAbyss/Levels/Level4Basic";
    private const string LEVEL_FOUR_SIMPLIFIED_CONCLUSION_GRIDS = "BubbleWonderAbyss/Levels/Level4Simplified";

    // public singleton 
    static BubblewonderAbyssController _instance;

    #region public members
    public BubblewonderAbyssMachineAnimationController _bubbleMachine;

    // destination groups
    public DestinationGroup _introGroup;
    public DestinationGroup _upperLeftGroup;
    public DestinationGroup _lowerRightGroup;
    public DestinationGroup _exitGroup;
    public DestinationGroup _offscreenExitGroup;

    // drag boxes
    public GameObject _introDragBox;
    public GameObject _upperLeftDragBox;
    public GameObject _lowerRightDragBox;

    public BubblewonderAbyssGrid _grid;
    public GameObject _zoombiniSpawnPoint;
    public CustomZoombiniAnimations _customBubblewonderZoombiniAnimations;
    public GameObject _bubblePrefab;
    #endregion

    #region private members
    // collections for tracking zoombinis
    List<ZoombiniController> _zoombinis;
    /// <summary>
    /// Controllers that have finished walking into the exit group, in arrival order; passed to the
    /// celebration calls and compared against _zoombinis in ZoombiniSucceeded.
    /// </summary>
    List<MultipartBodyController> _successfulZoombinis;
    /// <summary>
    /// Attribute statistics built in Start from the full roster; every template setup method
    /// derives its working pools from it.
    /// </summary>
    ZoombiniAttributePool _zoombiniAttributePool;

    // lists for floating zoombinis 
    List<ZoombiniBubble> _floatingZoombinis;
    /// <summary>
    /// Bubbles that have collided and are waiting for their collide animation; FixedUpdate does not
    /// move a bubble while it is listed here.
    /// </summary>
    List<ZoombiniBubble> _zoombinisCollided;
    /// <summary>
    /// Tile each bubble is heading for or resting on, used as a reservation: a bubble whose next
    /// tile already appears as a value here goes through CheckZoombiniCollision instead of
    /// reserving it.
    /// </summary>
    Dictionary<ZoombiniBubble, Vector2> _floatingZoombiniDestinations;

    // tracking for Zoomabinis' drag area
    Dictionary<ZoombiniController, ZoombiniLocation> _zoombiniLocation;

    /// <summary>
    /// Zoombinis still in play: starts at the roster size and drops by one whenever a zoombini
    /// falls through the grid or into the void, so the finish check in FixedUpdate waits only for
    /// the survivors.
    /// </summary>
    int _zoombiniCount;

    // state 
    bool _zoombinisLeaving = false;
    /// <summary>
    /// Set once the finish check has fired so the narration and celebration play only once.
    /// </summary>
    bool _finished = false;
    /// <summary>
    /// Kept so a second arrow press can stop the exit delay and leave at once.
    /// </summary>
    Coroutine _exitRoutine;

    #region key addition for custom solutions
    /// <summary>
    /// Trait chosen for each grid role by the template setup methods and handed to the grid by the
    /// SetTemplate grid-value methods; template one uses key and the two alts, templates 2a and 2b
    /// add switcher, helper and vulnerable, and template three uses hero through the two
    /// distractors.
    /// </summary>
    AttributeInfo _key;
    AttributeInfo _alt1;
    AttributeInfo _alt2;
    AttributeInfo _switcher;
    AttributeInfo _helper;
    AttributeInfo _vulnerable;
    AttributeInfo _hero;
    AttributeInfo _trigger;
    AttributeInfo _releaser;
    AttributeInfo _pivot;
    AttributeInfo _nl;
    AttributeInfo _na1;
    AttributeInfo _na2;
    AttributeInfo _distractor1;
    AttributeInfo _distractor2;
    /// <summary>
    /// The single zoombini template 2a picks from those holding both the key and switcher traits;
    /// the helper and vulnerable searches compare traits against it.
    /// </summary>
    Zoombini _switcherZoombini;
    #endregion

    #endregion

    // singleton public accessor
    public static BubblewonderAbyssController Instance
    {
        // Assigned in Awake and cleared in OnDestroy, so it is null before Awake and after this
        // component is destroyed; every static method below goes through it.
        get { return _instance; }
    }
    
    #region Monobehaviour."API"
    // MONOVEHAVIOUR INIT
    protected override void Awake()
    {
        // Assigned first so the static methods can reach this instance even before Start spawns
        // anything.
        _instance = this;

        _zoombinis = new List<ZoombiniController>();
        _floatingZoombinis = new List<ZoombiniBubble>();
        _zoombinisCollided = new List<ZoombiniBubble>();
        _floatingZoombiniDestinations = new Dictionary<ZoombiniBubble, Vector2>();
        _zoombiniLocation = new Dictionary<ZoombiniController, ZoombiniLocation>(); 

        // -1 marks alt1 and alt2 as unset, the same sentinel the template setup methods test for
        // on attribute and trait values.
        _alt1.attributeValue = -1;
        _alt1.traitValue = -1;
        _alt2.attributeValue = -1;
        _alt2.traitValue = -1;

        base.Awake();
    }

    /// <summary>
    /// Builds the roster: one ZoombiniController per zoombini in the puzzle's data list, parented
    /// here, given pick-up and drop handlers, queued into the intro group and recorded as being at
    /// Start. All of it is skipped when CheckForMainScene returns false, which leaves
    /// _zoombiniAttributePool and _successfulZoombinis null.
    /// </summary>
    void Start() 
    {
        if (CheckForMainScene())
        {
            // The arrow stays hidden until the first zoombini reaches the exit; MoveZoombiniToExit
            // is where it gets enabled.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

            List<Zoombini> data = DataManager.Instance.GetZoombinisForPuzzle(16);
            // Set once here; afterwards it is only decremented as zoombinis are lost.
            _zoombiniCount = data.Count;

            _successfulZoombinis = new List<MultipartBodyController>();
            for(int i=0; i<_zoombiniCount; i++) 
            {
                GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;

                // spawn 
                ZoombiniController zc = GameObject.Instantiate(prefab).GetComponent<ZoombiniController>();
                zc.gameObject.transform.parent = this.gameObject.transform;
                zc.gameObject.transform.position = this._zoombiniSpawnPoint.transform.position;

                // init
                Zoombini zoombiniData = data[i];
                zc.InitWithData(zoombiniData);

                // pickup / dropping
                zc.Draggable = true;
                zc.zoombiniPickedUp += new ZoombiniController.ZoombiniControllerEvent(OnZoombiniPickedUp);
                zc.zoombiniDropped += new ZoombiniController.ZoombiniDroppedEvent(OnZoombiniDropped);

                // move onto the first group
                _introGroup.AddToNextAvailable(zc);

                // add to private dictionaries 
                _zoombinis.Add(zc);
                _zoombiniLocation.Add(zc, ZoombiniLocation.Start);

                // All but the last three are snapped straight into their slots and the rest walk
                // in during PostStart. With 16 zoombinis, indices 0 to 12 snap and 13 to 15 walk;
                // with fewer than three, the bound is negative and none snap.
                if(i < _zoombiniCount - INTRO_WALKING_ZOOMBINIS) 
                {
                    // set up the ones that don't need to be walking by snapping them 
                    _introGroup.SnapIntoPosition(zc);
                }
            }

            // Built after the loop from the full data list, so it describes every zoombini in the
            // puzzle.
            _zoombiniAttributePool = new ZoombiniAttributePool(data);
        }
    }   

    /// <summary>
    /// Sends the intro group walking, picks one grid at random for the current level, chooses the
    /// role traits and loads the layout through SetupLevel, then passes those traits to the grid's
    /// static setters. SetupLevel has to come first because SetTemplateGridValues only copies the
    /// fields it fills.
    /// </summary>
    protected override void PostStart() 
    {
        // play animations intro animations for dragging
        _introGroup.AllZoombiniMoveIntoPositionSingleFile(1, -1);

        foreach(ZoombiniController zc in _introGroup.Occupants)
        {
            zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        }

        // load a random template 
        BubblewonderAbyssGridData[] levelData = LoadLevelData();
        if(levelData != null)
        {
            int length = levelData.Length;
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // length - 1 can be picked.
            int randomLevel = Random.Range(0, length);
            BubblewonderAbyssGridData data = levelData[randomLevel];
            SetupLevel(data);
              
            // Uses the algorithm stored on the chosen asset, the same value SetupLevel switched
            // on, so the values passed match the setup that ran.
            SetTemplateGridValues(data._solutionAlgorithm);
        }

        _grid.PlayPowerupAnimation();
        _bubbleMachine.PlayPowerUp();

        // play level music in callback
        SecondaryAudioController.PlayResource("audio/sfx/EnterEQ", PlayLevelMusic);

        base.PostStart();
    }

    /// <summary>
    /// Runs every physics step in four stages: the finish check, stepping each moving bubble toward
    /// its next tile, resolving one collided bubble, and depth-sorting the zoombinis standing in
    /// the three drag groups. Some branches return early, which skips the later stages for that
    /// step.
    /// </summary>
    void FixedUpdate() 
    {
        // zoombini puzzle success check
        if(!_finished && _instance._exitGroup.Occupants.Count == _zoombiniCount)
        {
            // Fires once the exit group holds every zoombini still counted. _zoombinis keeps its
            // full length until the arrow is pressed, so equal counts mean none were lost; with 16
            // zoombinis and 2 lost, _zoombiniCount is 14 and the lose narration plays when the
            // 14th arrives.
            _finished = true;
            if(_zoombiniCount == _zoombinis.Count)
            {
                // play success sfx
                MainController.Instance.PlayNarratorSucceed();

                CelebrationController.Instance.DoCelebration(_successfulZoombinis, false, 0.15f, 0.4f);
            }
            else
            {
                // play lose sfx
                MainController.Instance.PlayNarratorLose(Module.BubblewonderAbyss);
            }
        }

        // update Floating Zoombini bubbles and check for destinations
        for(int i = _floatingZoombinis.Count - 1; i >= 0; --i)
        {
            // Walked from the end so that a bubble removed from this list during its own step does
            // not shift the entries still to be visited.
            ZoombiniBubble zb = _floatingZoombinis[i];
            if(!zb.moving)
            {
                continue;
            }

            // Bubbles already queued in _zoombinisCollided are frozen in place until the collision
            // stage hands them to their collide animation.
            bool cached = false;
            for(int j = 0; j < _zoombinisCollided.Count; ++j)
            {
                ZoombiniBubble col = _zoombinisCollided[j];
                if(col == zb)
                {
                    cached = true;
                    break;
                }
            }

            if(cached) // don't update
                continue;

            // compute direction
            Vector2 direction = zb.GetBubbleDirectionAsVector2();
            // Grid coordinate of the neighbouring tile in the bubble's direction; zb.coord only
            // advances to it once the path position lands exactly on that tile.
            Vector2 newCoord = zb.coord + direction;

            // compute tile position 
            PuzzleTile nextTile = _grid.GetTile(newCoord);

            // compute drift from ideal tile position
            Vector3 absoluteZBPosition = zb.zc.transform.position - zb.offset;
            // Recovers the bubble's position on the tile path by removing the launch offset
            // recorded in ZoombiniLaunched and the oscillation added on the previous step; z is
            // then zeroed so layering depth does not enter the distance.
            absoluteZBPosition -= new Vector3(0, zb.yOscillation);

            // remove world.z
            absoluteZBPosition = new Vector3(absoluteZBPosition.x, absoluteZBPosition.y, 0);

            // get the vector to take the zb from the previous tile to the new tile
            Vector3 positionInTileBounds = MoveTowards(absoluteZBPosition, nextTile.transform.position, ZOOMBINI_BUBBLE_SPEED);
            // One step toward the next tile, applied as the same delta to both the zoombini and
            // its bubble so the two move together.
            Vector3 normalizedDirectionVectorForZBAndBubble = positionInTileBounds - absoluteZBPosition;

            // remove world.z
            normalizedDirectionVectorForZBAndBubble = new Vector3(normalizedDirectionVectorForZBAndBubble.x, normalizedDirectionVectorForZBAndBubble.y, 0);

            // commit move to zoombini and bubble 
            zb.bubble.transform.position += normalizedDirectionVectorForZBAndBubble;
            zb.zc.transform.position += normalizedDirectionVectorForZBAndBubble;

            // oscillate y 
            // current position = sin ( position_in_cycle * 2pi )
            zb.t += Time.fixedDeltaTime;

            // Advances a 0.6 second sine cycle: at t = 0.15 the cycle position is 0.25 and the
            // zoombini is lifted by sin(pi/2) = 1 unit, while the bubble is not lifted at all.
            float period = 0.6f; // to switch between wave frequencies           
            float position = zb.t / period;
            position %= 1;

            // oscillate zoombini, not the bubble ... the bubble only transitions 
            zb.yOscillation = Mathf.Sin(position * 2 * Mathf.PI);
            zb.zc.transform.position += new Vector3(0, zb.yOscillation);

            // always handle sorting, in case the zoombini changes 
            // simulate being between two trigger tiles for layering 
            float layerOffset = 2 - zb.coord.y;
            // Depth starts at 2 - coord.y, so rows with smaller y get larger z.
            // distanceFromNewTile is set equal to distanceBetweenTiles, so pointInTransition is 1
            // in both branches; at coord.y = 0 the local z comes out as 3.
            PuzzleTile currentTile = _grid.GetTile(zb.coord); 

            float distanceBetweenTiles = nextTile.transform.position.y - currentTile.transform.position.y;
            float distanceFromNewTile = distanceBetweenTiles;

            float pointInTransition = distanceBetweenTiles == 0 ? 1 : distanceFromNewTile / distanceBetweenTiles;
            layerOffset += pointInTransition;

            zb.zc.transform.localPosition = new Vector3(zb.zc.transform.localPosition.x, zb.zc.transform.localPosition.y, layerOffset);
            // The bubble copies the zoombini's world z so the pair shares one depth layer.
            zb.bubble.transform.position = new Vector3(zb.bubble.transform.position.x, zb.bubble.transform.position.y, zb.zc.transform.position.z);

            // check for arrived 
            PuzzleTile arrivalTile = _grid.GetTile(zb.destination);
            // Exact equality works because MoveTowards returns the target itself once it is within
            // one step; reaching the destination tile hands the bubble to that tile's Triggered
            // method.
            if(Vector3.Distance(arrivalTile.transform.position, positionInTileBounds) == 0)
            {
                // landed on second trigger tile, trigger tile 
                BubblewonderAbyssTile trigger = arrivalTile.GetComponent<BubblewonderAbyssTile>();
                trigger.Triggered(zb);
            }

            if(Vector3.Distance(nextTile.transform.position, positionInTileBounds) == 0)
            {
                // coord advances only on an exact landing, so a bubble between tiles still reports
                // the tile it left.
                zb.coord = newCoord;

                // A completed bubble is flattened to z 0 and the method returns, which leaves the
                // remaining bubbles, the collision stage and the sorting stage for the next step.
                if(zb.complete)
                {
                    // set sorting and local position 
                    zb.zc.transform.position = new Vector3(zb.zc.transform.position.x, zb.zc.transform.position.y, 0);
                    zb.bubble.transform.position = new Vector3(zb.bubble.transform.position.x, zb.bubble.transform.position.y, 0);
                    return;
                }
                else
                {
                    // update this bubbles destination to ensure that it will stop if colliding 
                    if(!zb.moving) // if it not moving, just update
                    {
                        // A bubble that is no longer moving keeps its resting tile reserved so
                        // other bubbles see that tile as occupied.
                        _floatingZoombiniDestinations[zb] = newCoord;
                        return;
                    }
                    else // per update if it already moving the destination should be computed 
                    {
                        // Reserves the tile after the one just reached; with a direction vector of
                        // (1,0), a bubble arriving at (3,4) reserves (4,4). If another entry
                        // already holds that tile as its destination, nothing is reserved and
                        // CheckZoombiniCollision decides between pushing the other bubble and a
                        // crash.
                        Vector2 nextDestination = newCoord + zb.GetBubbleDirectionAsVector2();
                        if(_floatingZoombiniDestinations.ContainsKey(zb))
                        {
                            bool containsNextDestination = _floatingZoombiniDestinations.ContainsValue(nextDestination);
                            if(!containsNextDestination)
                            {
                                _floatingZoombiniDestinations[zb] = nextDestination;
                            }
                            else 
                            {
                                CheckZoombiniCollision(zb, nextDestination);
                            }
                        }
                        else
                        {
                            bool containsNextDestination = _floatingZoombiniDestinations.ContainsValue(nextDestination);
                            if(!containsNextDestination)
                            {
                                _floatingZoombiniDestinations.Add(zb, nextDestination);
                            }
                            else 
                            {
                                CheckZoombiniCollision(zb, nextDestination);
                            }
                        }
                    }
                }                   
            }           
        }

        // handle zoombini collisions
        foreach(ZoombiniBubble col in _zoombinisCollided)
        {
            // replace bubble with physics body
            col.moving = false;
            // Only the first collided bubble is handled per step, and the return also skips group
            // sorting; its partner stays frozen until a later step. The removal comes right before
            // the return, so the enumerator is never advanced after the list changes.
            col.complete = false;
            _zoombinisCollided.Remove(col);
            // ZoombiniCollided starts the collide animation, whose callback destroys the zoombini
            // and lowers the count.
            ZoombiniCollided(col);
            return;
        }

        // handle sorting for zoombinis in destination groups
        foreach(ZoombiniController zc in _introGroup.Occupants)
        {
            // Destroyed occupants compare equal to null under Unity's overloaded equality, so they
            // are skipped.
            if(zc != null)
            {
                // z = -(|x| + |y|) / 8.5, so zoombinis farther from the origin get a more negative
                // z; a zoombini at (17, -8.5) gets -(2 + 1) = -3.
                float layerOffset = (Mathf.Abs(zc.transform.position.y) / 8.5f) + (Mathf.Abs(zc.transform.position.x) / 8.5f);
                layerOffset = -layerOffset;
                zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, layerOffset);
            }
        }
        foreach(ZoombiniController zc in _lowerRightGroup.Occupants)
        {
            if(zc != null)
            {
                float layerOffset = (Mathf.Abs(zc.transform.position.y) / 8.5f) + (Mathf.Abs(zc.transform.position.x) / 8.5f);
                layerOffset = -layerOffset;
                zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, layerOffset);
            }
        }
        foreach(ZoombiniController zc in _upperLeftGroup.Occupants)
        {
            if(zc != null)
            {
                float layerOffset = (Mathf.Abs(zc.transform.position.y) / 8.5f) + (Mathf.Abs(zc.transform.position.x) / 8.5f);
                layerOffset = -layerOffset;
                zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, layerOffset);
            }            
        }   
    }
    
    /// <summary>
    /// Clears the singleton and unsubscribes from the HUD arrow; the HUD may already be gone during
    /// scene teardown, which is why its instance is checked first.
    /// </summary>
    void OnDestroy()
    {
        _instance = null; 

        if(HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }
    #endregion

    #region HUDController.HUDEvent
    /// <summary>
    /// The first press sends the exit group offscreen and starts the Exit coroutine; any later
    /// press stops that coroutine and calls ExitPuzzle at once.
    /// </summary>
    void OnHUDArrow()
    {
        // cancel release of success powerup
        CelebrationController.Instance.HaltCelebration();

        if(!_zoombinisLeaving)
        {
            // start leaving 
            _zoombinisLeaving = true;

            // remove from zoombini collection
            foreach(ZoombiniController zc in _instance._exitGroup.Occupants)
            {
                // After this loop _zoombinis holds only the zoombinis that did not reach the exit,
                // including any destroyed after falling, and ExitPuzzle reports exactly those ids.
                _zoombinis.Remove(zc);
            }

            // move to offscreen group
            _offscreenExitGroup.TransferInEntireGroup(_exitGroup);

            // march offscreen 
            _offscreenExitGroup.AllZoombiniMoveIntoPositionSingleFile(1, -1);

            // start exit module program
            _exitRoutine = StartCoroutine(Exit());
        }
        else
        {
            // _exitRoutine is always assigned by the time this runs, because the first press sets
            // it together with _zoombinisLeaving.
            StopCoroutine(_exitRoutine);
            ExitPuzzle();
        }
    }
    #endregion

    #region ZoombiniControllerEvents
    /// <summary>
    /// Raises the zoombini above the scene while it is carried and limits dragging to the box for
    /// the area it last landed in.
    /// </summary>
    void OnZoombiniPickedUp(ZoombiniController zc)  
    {
        zc.SetSortingLayer("Foreground");
        zc.SetSortingOrder(1);
        zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

        SetDragArea(zc);
    }

    /// <summary>
    /// Three outcomes: dropped on a launch button, the zoombini is sealed into a new bubble and
    /// sent across the grid; dropped on any other target, it is only reoriented; dropped on
    /// nothing, it snaps back to its group. In every case the sort order and layer raised on
    /// pick-up are restored.
    /// </summary>
    void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt) 
    {
        if(dt != null)
        {
            BubblewonderAbyssTilePlatformButton btn = dt.GetComponent<BubblewonderAbyssTilePlatformButton>();
            if(btn != null)
            {
                // Disabling the button's drop target stops a second zoombini from being dropped on
                // the same button.
                dt.DropEnabled = false;

                zc.gameObject.transform.position = dt.gameObject.transform.position - new Vector3(0, 20f, 0);
                // Stays undraggable until a landing callback for the upper-left or lower-right
                // group turns dragging back on after its walk.
                zc.Draggable = false;

                // launch bubble 
                ZoombiniBubble zb = new ZoombiniBubble();
                // The bubble sits inert in _floatingZoombinis, because FixedUpdate skips it, until
                // ZoombiniLaunched attaches its animation controller and sets moving.
                zb.zc = zc;

                // direction of launch
                BubblewonderAbyssDirection dir = btn.GetDirection();

                // get the tile the bubble needs to hit, or pass through, if it collides with another bubble
                Vector2 pos = btn.Coordinates;
                // The first tile checked lies two cells from the button: Up subtracts 2 from y and
                // any other direction adds 2 to x. A button at (3,5) checks (3,3) for Up and (5,5)
                // otherwise.
                if(dir == BubblewonderAbyssDirection.Up)
                {
                    pos -= new Vector2(0, 2);
                }
                else
                {
                    pos += new Vector2(2, 0);
                }
                zb.coord = pos;
                zb.direction = dir;

                PuzzleTile tile =_grid.GetTile(zb.coord);
                BubblewonderAbyssTile trigger = tile.GetComponent<BubblewonderAbyssTile>();
                // With no trigger component on that tile, the destination becomes the next tile
                // from the button's own coordinates in the launch direction.
                if(trigger != null)
                {
                    trigger.Triggered(zb);
                }
                else
                {
                    // update direction to pass through 
                    BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(btn.Coordinates, dir);
                    zb.direction = dir;
                    zb.destination = nextTile.Coordinates;
                }

                // Removed from all three drag groups, since the zoombini may have been launched
                // from any of them.
                _introGroup.Remove(zc);
                _lowerRightGroup.Remove(zc);
                _upperLeftGroup.Remove(zc);
                _floatingZoombinis.Add(zb);

                // button trigger method is blank at the platform, call from bubble 
                btn.LaunchZoombini(zc);

                // update animation
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);

                // play bubble animation 
                _bubbleMachine.PlayBubbleAnimation();
            }
            else 
            {
                // A drop on a target without a platform button leaves the zoombini where it was
                // let go; it is not snapped back.
                zc.SetOrientation(Orient.RIGHT);
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
            }
        }
        else
        {
            // check occupant lists and if it is already in a group snap it back 
            // since it hasn't been placed on a tile yet
            if(_introGroup.Contains(zc))
            {
                // Each group that contains the zoombini snaps it back into its slot.
                _introGroup.SnapIntoPosition(zc);
            }

            if(_upperLeftGroup.Contains(zc))
            {
                _upperLeftGroup.SnapIntoPosition(zc);
            }

            if(_lowerRightGroup.Contains(zc))
            {
                _lowerRightGroup.SnapIntoPosition(zc);
            }

            zc.SetOrientation(Orient.RIGHT);
            zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        }

        // return sort on dropped
        zc.ReturnToDefaultSortOrder();
        // Pairs with the Foreground layer and order 1 set in OnZoombiniPickedUp.
        zc.ReturnToDefaultSortLayer();
    }
    #endregion

    #region Exit puzzle flow methods
    /// <summary>
    /// With sound effects on, the music stops and ExitPuzzle runs as the exit sound's completion
    /// callback, so the coroutine ends immediately; with them off it waits two seconds instead.
    /// </summary>
    IEnumerator Exit() 
    {
        // play sound and wait to exit
        if(DataManager.Instance.CurrentUserData.sfx)
        {
            MusicController.Instance.StopMusic();
            SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
        }
        else 
        {
            yield return new WaitForSeconds(2f);
            ExitPuzzle();
        }
    }

    /// <summary>
    /// Steps from current toward target by at most maxDistanceDelta, with the vertical part of each
    /// step scaled by 0.53. When the target is within one step, or already reached, the target
    /// itself is returned, which lets FixedUpdate test arrival with an exact zero distance. With a
    /// step of 3, a target 10 units to the right is approached by 3 units, and a target 10 units
    /// straight down by 1.59 units.
    /// </summary>
    Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 diff = target - current;
        float magnitude = diff.magnitude;

        if(magnitude <= maxDistanceDelta || magnitude == 0)
        {
            return target;
        }
            
        // Gives a unit vector; the early return above guarantees magnitude is not zero here.
        diff /= magnitude;

        diff = new Vector3(diff.x * maxDistanceDelta, diff.y * maxDistanceDelta * 0.5300f, diff.z * maxDistanceDelta);
        return current + diff; 
    }
    #endregion

    #region private
    void PlayLevelMusic()
    {
        int level = DataManager.Instance.CurrentPuzzleLevel;
        // Levels are 0-based, so level 2 plays "audio/music/BubbleWonderL3a".
        MusicController.Instance.PlayMusic(string.Format("audio/music/BubbleWonderL{0}a", level + 1));        
    }

    /// <summary>
    /// Called when a moving bubble's next tile is already some bubble's destination. If that holder
    /// is at rest and not falling, it is pushed: it starts moving in the arriving bubble's
    /// direction toward the next tile that way. If the holder is moving or falling in a different
    /// direction, both are marked falling and queued for the collision stage; one moving the same
    /// way causes nothing. Nothing happens unless the current bubble is moving and not falling, and
    /// the loop stops after the first push or crash.
    /// </summary>
    void CheckZoombiniCollision(ZoombiniBubble currentZoombiniBubble, Vector2 nextDestination)
    {
        Dictionary<ZoombiniBubble, Vector2>.KeyCollection keys = _floatingZoombiniDestinations.Keys;
        foreach(ZoombiniBubble other in keys)
        {
            if(other != currentZoombiniBubble 
                && currentZoombiniBubble.moving 
                && !currentZoombiniBubble.falling)
            {
                Vector2 otherDestination = _floatingZoombiniDestinations[other];
                if(otherDestination == nextDestination)
                {
                    if(!other.moving && !other.falling)
                    {
                        other.moving = true;
                        other.direction = currentZoombiniBubble.direction;
                        other.destination = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(other.coord, other.direction).Coordinates;
                        break;
                    }
                    else
                    {
                        // collide if the zoombinis are moving in perpendicular directions 
                        if(other.direction != currentZoombiniBubble.direction)
                        {
                            // Both bubbles join _zoombinisCollided, which freezes them in
                            // FixedUpdate until the collision stage hands each one to its collide
                            // animation.
                            other.falling = true;
                            currentZoombiniBubble.falling = true;
                            _zoombinisCollided.Add(other);
                            _zoombinisCollided.Add(currentZoombiniBubble);
                            break;                        
                        }
                    }
                }
            }
        }
    }
    #endregion

    // helper function to set drag area 
    void SetDragArea(ZoombiniController zc) 
    {
        // A zoombini missing from the location map, or at the exit, keeps whatever DragRect it
        // already had.
        if(_zoombiniLocation.ContainsKey(zc))
        {
            ZoombiniLocation currentLocation = _zoombiniLocation[zc];
            switch (currentLocation)
            {
                case ZoombiniLocation.Start:
                    Bounds introBounds = this._introDragBox.GetComponent<Collider2D>().bounds;
                    // Converts collider bounds to a Rect from the minimum corner: bounds centred
                    // at (0,0) with extents (5,3) give Rect(-5, -3, 10, 6).
                    zc.DragRect = new Rect(
                        introBounds.center.x - introBounds.extents.x,
                        introBounds.center.y - introBounds.extents.y,
                        introBounds.size.x,
                        introBounds.size.y);
                    break;
                case ZoombiniLocation.UpperLeft:
                    Bounds upperBounds = this._upperLeftDragBox.GetComponent<Collider2D>().bounds;
                    zc.DragRect = new Rect(
                        upperBounds.center.x - upperBounds.extents.x,
                        upperBounds.center.y - upperBounds.extents.y,
                        upperBounds.size.x,
                        upperBounds.size.y);
                    break;
                case ZoombiniLocation.LowerRight:
                    Bounds lowerBounds = this._lowerRightDragBox.GetComponent<Collider2D>().bounds;
                    zc.DragRect = new Rect(
                        lowerBounds.center.x - lowerBounds.extents.x,
                        lowerBounds.center.y - lowerBounds.extents.y,
                        lowerBounds.size.x,
                        lowerBounds.size.y);
                    break;
                case ZoombiniLocation.Exit:
                default:
                    // don't need this once exiting 
                    break;
            }
        }
    }

    /// <summary>
    /// Loads every grid asset for the current puzzle level; level 0 and any value outside 1 to 3
    /// fall back to the first level's folder.
    /// </summary>
    BubblewonderAbyssGridData[] LoadLevelData()
    {
        int level = DataManager.Instance.CurrentPuzzleLevel;

        string path = string.Empty;

        switch(level)
        {
            case 0:
            default:
                path = LEVEL_ONE_GRIDS;
                break;
            case 1:
                path = LEVEL_TWO_GRIDS;
                break;
            case 2:
                path = LEVEL_THREE_GRIDS;
                break;
            case 3:
                path = LEVEL_FOUR_GRIDS;
                break;
        }

        return UnityEngine.Resources.LoadAll<BubblewonderAbyssGridData>(path);
    }

    /// <summary>
    /// Loads every grid asset in the given folder; used by the two template-three fallbacks in
    /// place of the grid PostStart picked.
    /// </summary>
    BubblewonderAbyssGridData[] LoadTemplate3AlternateGrid(string path)
    {
        return UnityEngine.Resources.LoadAll<BubblewonderAbyssGridData>(path);
    }

    /// <summary>
    /// Templates 2a, 2b and 3 have their own setups, while template 1 and any other algorithm value
    /// use SetupTemplateOne. Each setup ends by loading a grid into _grid.
    /// </summary>
    void SetupLevel(BubblewonderAbyssGridData grid) 
    {
        switch (grid._solutionAlgorithm)
        {
            case BubblewonderAbyssAlgorithm.Template1:
            default:
                SetupTemplateOne(grid);
                break;
            case BubblewonderAbyssAlgorithm.Template2a:
                SetupTemplateTwoA(grid);
                break;
            case BubblewonderAbyssAlgorithm.Template2b:
                SetupTemplateTwoB(grid);
                break;
            case BubblewonderAbyssAlgorithm.Template3:
                SetupTemplateThree(grid);
                break;
        }
    }

    /// <summary>
    /// Uses the same mapping as SetupLevel, so an unknown algorithm receives template one's key and
    /// alt values.
    /// </summary>
    void SetTemplateGridValues(BubblewonderAbyssAlgorithm setupAlgorithm)
    {
        switch (setupAlgorithm)
        {
            case BubblewonderAbyssAlgorithm.Template1:
            default:
                // set grid values 
                SetTemplate1GridValues();
                break;
            case BubblewonderAbyssAlgorithm.Template2a:
                // set grid values 
                SetTemplate2AGridValues();
                break;
            case BubblewonderAbyssAlgorithm.Template2b:
                // set grid values 
                SetTemplate2BGridValues();
                break;
            case BubblewonderAbyssAlgorithm.Template3:
                // set grid values 
                SetTemplate3GridValues();
                break;
        }
    }

    /// <summary>
    /// Chooses the key trait and two alternative traits for a template-one grid, then loads the
    /// layout. The key comes from GetPivotInfo at the middle of the set count, or else from a
    /// random absent trait; the alts come from one attribute type whose traits each appear on fewer
    /// than SetTotal / 2 + 1 zoombinis of the pool returned by Filter(_key).
    /// </summary>
    void SetupTemplateOne(BubblewonderAbyssGridData level) 
    {
        // for template one, we add all zoombinis - permuatations based on attirbutes 
        // and then select a random one 

        // clone attribute pool 
        ZoombiniAttributePool cache = new ZoombiniAttributePool(_zoombiniAttributePool);

        // GET KEY - p
        bool foundKey = false;
        // The loop body ends in every case, by finding a key or by break, so it runs at most once
        // and not at all when the pool has no traits. With SetTotal 16, GetPivotInfo receives 9.
        while(!foundKey && cache.TraitTotal != 0)
        {
            float position = (cache.SetTotal / 2f) + 1;
            AttributeInfo key = cache.GetPivotInfo(position);
            if(key.attributeValue != -1)
            {
                this._key = key;
                foundKey = true;
            }
            else
            {
                break;
            }
        }
        
        if(!foundKey)
        {
            // Drawn from the full pool, not from the copy.
            _key = _zoombiniAttributePool.GetRandomAbsentTrait();
        }

        // GET ALT1, ALT2 - 2p
        ZoombiniAttributePool cache2 = _zoombiniAttributePool.Filter(_key);
        List<ZoombiniAttributes> attributeTypes = new List<ZoombiniAttributes> { ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES };

        bool foundTwoSpots = false;

        // Traits counted perHalf or more times are excluded: with SetTotal 10, perHalf is 6, so a
        // trait held by 6 or more zoombinis is skipped. A count of -1 marks a trait no zoombini
        // has.
        float perHalf = (cache2.SetTotal / 2f) + 1; 
        while(!foundTwoSpots && attributeTypes.Count > 0)
        {
            // Attribute types are tried in random order, and each one yielding fewer than two
            // usable traits is discarded, so at most four types are tried.
            int type = Random.Range(0, attributeTypes.Count);
            ZoombiniAttributes zat = attributeTypes[type];

            // try to find two candiates, assume a maximum of 5 traits for a given attribute type
            List<AttributeInfo> candiates = new List<AttributeInfo>();
            // Only trait values 0 to 4 are examined for each attribute type.
            for(int i = 0; i < 5; ++i)
            {
                AttributeInfo ai = new AttributeInfo((int)zat, i);
                int count = cache2.GetSetCount(ai);

                // ignore empty cels or those that are a complete set 
                if(count == -1 || count >= perHalf)
                    continue;

                // check if the contains anything, else add
                if(candiates.Count != 0)
                {
                    // check if this trait group should be placed closer to the front 
                    // of the collection
                    for(int j = 0; j < candiates.Count; ++j)
                    {
                        // Keeps candidates ordered by count, highest first: a new trait goes
                        // before the first one with a smaller count, and ties go after. Counts
                        // arriving as 2, 4, 3 end up ordered 4, 3, 2, which makes alt1 the most
                        // common usable trait and alt2 the next.
                        int existingCount = cache2.GetSetCount(candiates[j]);
                        if(count > existingCount)
                        {
                            candiates.Insert(j, ai);
                            break;
                        }
                        else if(j == candiates.Count - 1)
                        {
                            candiates.Add(ai);
                            break;
                        }
                    }                
                }
                else
                {
                    candiates.Add(ai);
                }
            }

            if(candiates.Count >= 2)
            {
                _alt1 = candiates[0];
                _alt2 = candiates[1];
                foundTwoSpots = true;
                break;
            }
            else 
            {
                // if there are no spots for the given attibute type, remove it
                attributeTypes.Remove(zat);
            }
        }

        // if the loop is exhausted for some reason 
        if(!foundTwoSpots)
        {
            // build pool of zoombinis without key, and then just get two random traits
            cache2 = _zoombiniAttributePool.Filter(_key);
            // Fallback when no attribute type offers two usable traits: alt1 is an absent trait
            // and alt2 a random trait, replaced by another absent trait if it comes back with a -1
            // value.
            this._alt1 = cache2.GetRandomAbsentTrait();
            this._alt2 = cache2.GetRandomTrait();

            // ensure it is a real attribute, and not an empty one 
            if((_alt2.attributeValue == -1 || _alt2.traitValue == -1))
            {
                _alt2 = cache2.GetRandomAbsentTrait();
            }
        }

        // now we load the layout
        _grid.LoadGrid(level);
    }

    /// <summary>
    /// Chooses key, switcher, helper, vulnerable and two alts for a template-2a grid, then loads
    /// the layout. Each role is found by drawing random traits from a working pool and discarding
    /// those that fail its test, with a fallback once the pool runs dry; the switcher zoombini
    /// picked on the way is the reference for the helper and vulnerable tests.
    /// </summary>
    void SetupTemplateTwoA(BubblewonderAbyssGridData level) 
    {
        // find a key 
        ZoombiniAttributePool cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        
        bool foundKey = false;
        // The key search runs in up to three passes with looser tests, each on a fresh copy of the
        // pool. Pass one wants a trait on more than 2 zoombinis with more than 1 left over: with
        // SetTotal 8, a count of 3 leaves 5 and passes, while a count of 7 leaves 1 and waits for
        // pass two, which drops the leftover test. Pass three accepts any trait that occurs at
        // all.
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);
            float remainingTiles = cache.SetTotal - traitCount;

            if(traitCount != -1 && traitCount > 2 && remainingTiles > 1)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                cache.RemoveAttributeInfo(key);
            }
        }

        cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);

            if(traitCount != -1 && traitCount > 2)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                cache.RemoveAttributeInfo(key);
            }
        }

        cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);
            
            if(traitCount != -1 && traitCount > 0)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                // If all three passes fail, _key keeps the value it already held.
                cache.RemoveAttributeInfo(key);
            }
        }
        
        // for template two we start with a set 
        cache = _zoombiniAttributePool.Isolate(_key);

        // keeping track of original set 
        ZoombiniAttributePool original = _zoombiniAttributePool.Isolate(_key);
        
        // for template 2, we need a switcher s
        bool foundSwitcher = false;
        while(!foundSwitcher && original.TraitTotal != 0)
        {
            AttributeInfo switcher = original.GetRandomTrait();
            // A switcher must occur exactly once within the key set and belong to a different
            // attribute type than the key; each rejected trait is removed from the working pool
            // before the next draw.
            int count = original.GetSetCount(switcher);
            
            // skip blank spaces 
            if(count != -1 && count == 1 && _key.attributeValue != switcher.attributeValue)
            {
                _switcher = switcher;
                foundSwitcher = true;
            }
            else
            {
                original.RemoveAttributeInfo(switcher);
            }
        }
        if(!foundSwitcher)
        {
            original = _zoombiniAttributePool.Isolate(_key);
            // Fallback: any trait from the key set, with no uniqueness test.
            _switcher = original.GetRandomTrait();
        }
        
        // snag the only zoombini in this set 
        original = _zoombiniAttributePool.Isolate(_key);
        // Narrows to zoombinis holding both the key and switcher traits and picks one at random as
        // _switcherZoombini.
        original = original.Isolate(_switcher);
        List<Zoombini> values = original.GetZoombinis();
        int randomIndex = Random.Range(0, values.Count);
        _switcherZoombini = values[randomIndex];
        
        // GET HELPER - attribute 

        // start by picking a pool to check with s subtracted 
        bool foundHelper = false;

        ZoombiniAttributePool minus = _zoombiniAttributePool.Isolate(_key);

        // easy set edge case, if the key's is set 
        if(minus.SetTotal == 1)
        {
            // When the key set is a single zoombini, the helper is simply an absent trait.
            _helper = minus.GetRandomAbsentTrait();
            foundHelper = true;
        }
        else 
        {
            // Otherwise the helper is a key-set trait whose value differs from the switcher
            // zoombini's value for that attribute, so the switcher does not carry it.
            while(!foundHelper && minus.TraitTotal > 0)
            {
                AttributeInfo possibleHelperInfo = minus.GetRandomTrait();
                int switcherTraitValue = _switcherZoombini.GetTraitValue((ZoombiniAttributes)possibleHelperInfo.attributeValue);
                if(possibleHelperInfo.traitValue != switcherTraitValue)
                {
                    _helper = possibleHelperInfo;
                    foundHelper = true;
                }
                else
                {
                    minus.RemoveAttributeInfo(possibleHelperInfo);
                }
            }
        }
            
        if(!foundHelper)
        {
            // Without a helper the grid is loaded and the method returns early, so vulnerable and
            // the alts keep their earlier values.
            Debug.LogError("Uh Oh! Helper unable to be found.");
            _grid.LoadGrid(level);
            return;
        }
        
        // GET VULNERABLE - no attribute

        // start by snag another zoombini and icsolating the set function 
        ZoombiniAttributePool minusHelper;

        ZoombiniAttributePool originalPool = _zoombiniAttributePool.Isolate(_key);
        if(originalPool.SetTotal <= 2)
        {
            // A key set of two or fewer zoombinis gets an absent trait as vulnerable.
            _vulnerable = originalPool.GetRandomAbsentTrait();
        }
        else 
        {
            // helpers are the key-set zoombinis that also carry the helper trait.
            minusHelper = cache.Isolate(_helper);
            List<Zoombini> helpers = minusHelper.GetZoombinis();

            bool foundVulnerable = false;
            while(!foundVulnerable && originalPool.TraitTotal != 0)
            {
                // A candidate is accepted as soon as at least one helper differs from it; a -1
                // attribute ends the search and leads to the absent-trait fallback below.
                _vulnerable = originalPool.GetRandomTrait(_switcherZoombini);
                if(_vulnerable.attributeValue == -1)
                {
                    break;
                }
                foreach(Zoombini helper in helpers)
                {
                    int helperTraitValue = helper.GetTraitValue((ZoombiniAttributes)_vulnerable.attributeValue);
                    if(_vulnerable.traitValue != helperTraitValue)
                    {
                        foundVulnerable = true;
                        break;
                    }
                }

                if(!foundVulnerable)
                {
                    originalPool.RemoveAttributeInfo(_vulnerable);
                }
            }

            if(!foundVulnerable)
            {
                _vulnerable = cache.GetRandomAbsentTrait();
                foundVulnerable = true;
            }
        }
        
        
        // GET ALT1, ALT2 
        ZoombiniAttributePool cache2 = _zoombiniAttributePool.Filter(_key);
        // Same two-alt search as in SetupTemplateOne, over the pool returned by Filter(_key).
        List<ZoombiniAttributes> attributeTypes = new List<ZoombiniAttributes> { ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES };

        bool foundTwoSpots = false;

        float perHalf = (cache2.SetTotal / 2f) + 1; 
        while(!foundTwoSpots && attributeTypes.Count > 0)
        {
            int type = Random.Range(0, attributeTypes.Count);
            ZoombiniAttributes zat = attributeTypes[type];

            // try to find two candiates, assume a maximum of 5 traits for a given attribute type
            List<AttributeInfo> candiates = new List<AttributeInfo>();
            for(int i = 0; i < 5; ++i)
            {
                AttributeInfo ai = new AttributeInfo((int)zat, i);
                int count = cache2.GetSetCount(ai);

                // ignore empty cels or those that are a complete set 
                if(count == -1 || count >= perHalf)
                    continue;

                // check if the contains anything, else add
                if(candiates.Count != 0)
                {
                    // check if this trait group should be placed closer to the front 
                    // of the collection
                    for(int j = 0; j < candiates.Count; ++j)
                    {
                        int existingCount = cache2.GetSetCount(candiates[j]);
                        if(count > existingCount)
                        {
                            candiates.Insert(j, ai);
                            break;
                        }
                        else if(j == candiates.Count - 1)
                        {
                            candiates.Add(ai);
                            break;
                        }
                    }    
                }
                else
                {
                    candiates.Add(ai);
                }
            }

            if(candiates.Count >= 2)
            {
                _alt1 = candiates[0];
                _alt2 = candiates[1];
                foundTwoSpots = true;
                break;
            }
            else 
            {
                // if there are no spots for the given attibute type, remove it
                attributeTypes.Remove(zat);
            }
        }

        // if the loop is exhausted for some reason 
        if(!foundTwoSpots)
        {
            // build pool of zoombinis without key, and then just get two random traits
            cache2 = _zoombiniAttributePool.Filter(_key);
            _alt1 = cache2.GetRandomAbsentTrait();
            _alt2 = cache2.GetRandomTrait();

            // ensure it is a real attribute, and not an empty one 
            if((_alt2.attributeValue == -1 || _alt2.traitValue == -1))
            {
                _alt2 = cache2.GetRandomAbsentTrait();
            }
        }
        
        _grid.LoadGrid(level);
    }

    /// <summary>
    /// Fills the same roles as template 2a but with different tests: the key search is identical,
    /// the switcher is a trait occurring once in the pool from Filter(_key) rather than in the key
    /// set, no switcher zoombini is picked, and the helper is any trait from the key set.
    /// </summary>
    void SetupTemplateTwoB(BubblewonderAbyssGridData level)
    {
         // find a key 
        ZoombiniAttributePool cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        
        bool foundKey = false;
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);
            float remainingTiles = cache.SetTotal - traitCount;

            if(traitCount != -1 && traitCount > 2 && remainingTiles > 1)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                cache.RemoveAttributeInfo(key);
            }
        }

        cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);

            if(traitCount != -1 && traitCount > 2)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                cache.RemoveAttributeInfo(key);
            }
        }

        cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        while(!foundKey && cache.TraitTotal != 0)
        {
            AttributeInfo key = cache.GetRandomTrait();
            int traitCount = cache.GetSetCount(key);
            
            if(traitCount != -1 && traitCount > 0)
            {
                _key = key;
                foundKey = true;
            }
            else
            {
                cache.RemoveAttributeInfo(key);
            }
        }

        // for template two we start with a set 
        cache = _zoombiniAttributePool.Isolate(_key);
        // Only logged; the method carries on with whatever _key holds.
        if(!foundKey)
        {
            Debug.LogError("Should have found something.");
        }
        
        // for template 2B, we need a switcher s
        ZoombiniAttributePool original = _zoombiniAttributePool.Filter(_key);
        bool foundSwitcher = false;
        while(!foundSwitcher && original.TraitTotal != 0)
        {
            AttributeInfo switcher = original.GetRandomTrait();
            int count = original.GetSetCount(switcher);
            
            // skip blank spaces 
            if(count != -1 && count == 1 && _key.attributeValue != switcher.attributeValue)
            {
                this._switcher = switcher;
                foundSwitcher = true;
            }
            else
            {
                original.RemoveAttributeInfo(switcher);
            }
        }
        if(!foundSwitcher)
        {
            original = _zoombiniAttributePool.Isolate(_key);
            this._switcher = original.GetRandomTrait();
        }
        
        // GET HELPER - attribute 

        // just get the entire set, no need to take out s
        ZoombiniAttributePool secondOriginalPool = _zoombiniAttributePool.Isolate(_key);

        // but we must make sure it isn't empty, just too common of a case to rely on 
        if(secondOriginalPool.SetTotal == 1)
        {
            // A single-zoombini key set gets an absent trait as helper.
            _helper = secondOriginalPool.GetRandomAbsentTrait();
        }
        else 
        {
            _helper = secondOriginalPool.GetRandomTrait();
        }

        // GET vulnerable - no attribute 
        ZoombiniAttributePool thirdOriginalPool = _zoombiniAttributePool.Isolate(_key);
        if(thirdOriginalPool.SetTotal == 1) // again, another edge case if not checked to ensure the "key" is the only zoombini
        {
            _vulnerable = thirdOriginalPool.GetRandomAbsentTrait();
        }
        else 
        {
            // The helper trait is removed first so the vulnerable trait cannot be the helper.
            thirdOriginalPool.RemoveAttributeInfo(_helper);

            // helpers are the key-set zoombinis that carry the helper trait; a vulnerable
            // candidate is accepted once at least one of them differs from it.
            secondOriginalPool = cache.Isolate(_helper);
            List<Zoombini> helpers = secondOriginalPool.GetZoombinis();

            bool foundVulnerable = false;
            while(!foundVulnerable && thirdOriginalPool.TraitTotal != 0)
            {
                _vulnerable = thirdOriginalPool.GetRandomTrait();
                foreach(Zoombini helper in helpers)
                {
                    int helperTraitValue = helper.GetTraitValue((ZoombiniAttributes)_vulnerable.attributeValue);
                    if(_vulnerable.traitValue != helperTraitValue)
                    {
                        foundVulnerable = true;
                        break;
                    }
                }

                if(!foundVulnerable)
                {
                    thirdOriginalPool.RemoveAttributeInfo(_vulnerable);
                }
            }

            if(!foundVulnerable)
            {
                _vulnerable = cache.GetRandomAbsentTrait();
                foundVulnerable = true;
            }
        }

        // GET ALT1, ALT2 
        ZoombiniAttributePool cache2 = _zoombiniAttributePool.Filter(_key);
        List<ZoombiniAttributes> attributeTypes = new List<ZoombiniAttributes> { ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES };

        bool foundTwoSpots = false;

        float perHalf = (cache2.SetTotal / 2f) + 1; 
        while(!foundTwoSpots && attributeTypes.Count > 0)
        {
            int type = Random.Range(0, attributeTypes.Count);
            ZoombiniAttributes zat = attributeTypes[type];

            // try to find two candiates, assume a maximum of 5 traits for a given attribute type
            List<AttributeInfo> candiates = new List<AttributeInfo>();
            for(int i = 0; i < 5; ++i)
            {
                AttributeInfo ai = new AttributeInfo((int)zat, i);
                int count = cache2.GetSetCount(ai);

                // ignore empty cels or those that are a complete set 
                if(count == -1 || count >= perHalf)
                    continue;

                // check if the contains anything, else add
                if(candiates.Count != 0)
                {
                    // check if this trait group should be placed closer to the front 
                    // of the collection
                    for(int j = 0; j < candiates.Count; ++j)
                    {
                        int existingCount = cache2.GetSetCount(candiates[j]);
                        if(count > existingCount)
                        {
                            candiates.Insert(j, ai);
                            break;
                        }
                        else if(j == candiates.Count - 1)
                        {
                            candiates.Add(ai);
                            break;
                        }
                    }    
                }
                else
                {
                    candiates.Add(ai);
                }
            }

            if(candiates.Count >= 2)
            {
                _alt1 = candiates[0];
                _alt2 = candiates[1];
                foundTwoSpots = true;
                break;
            }
            else 
            {
                // if there are no spots for the given attibute type, remove it
                attributeTypes.Remove(zat);
            }
        }

        // if the loop is exhausted for some reason 
        if(!foundTwoSpots)
        {
            // build pool of zoombinis without key, and then just get two random traits
            cache2 = _zoombiniAttributePool.Filter(_key);
            _alt1 = cache2.GetRandomAbsentTrait();
            _alt2 = cache2.GetRandomTrait();
        }

        _grid.LoadGrid(level);
    }

    /// <summary>
    /// Builds a template-three puzzle by peeling zoombinis off a working pool one role at a time:
    /// releaser, trigger, hero and pivot each remove one chosen zoombini, then the NL group grows
    /// until its size is one more than a multiple of three, and NA1 and NA2 are traits missing from
    /// that group. Each step that cannot be met falls back to Template3SuperSimpleSetup or
    /// Template3SimplifiedSetupConclusion, which load a grid from another folder instead of level.
    /// </summary>
    void SetupTemplateThree(BubblewonderAbyssGridData level)
    {
        // if there the population size is too small, fallback 
        if(_zoombinis.Count < 4)
        {
            // Fewer than four controllers in _zoombinis goes straight to the simplest fallback.
            Template3SuperSimpleSetup();
            return;
        }
        
        // GET RELEASER - p
        _releaser = _zoombiniAttributePool.GetLeastCommonTrait();
        // The releaser is the least common trait in the full pool; one zoombini holding it is
        // picked as rel and removed from the working pool.
        List<Zoombini> zwr = _zoombiniAttributePool.GetZoombinisWithTrait(_releaser);
        int relIndex = Random.Range(0, zwr.Count);
        Zoombini rel = zwr[relIndex];
        ZoombiniAttributePool _minusRel = _zoombiniAttributePool.RemoveZoombini(rel);
        ZoombiniAttributePool _tempPool = new ZoombiniAttributePool(_minusRel);
        
        bool foundTrigger = false;
        while(_tempPool.TraitTotal != 0 && !foundTrigger)
        {
            // The trigger is the least common remaining trait that rel does not have; traits rel
            // shares are discarded and the next least common is tried.
            AttributeInfo testTrigger = _tempPool.GetLeastCommonTrait();
            int releaserTraitValue = rel.GetTraitValue((ZoombiniAttributes)testTrigger.attributeValue);

            if(releaserTraitValue != testTrigger.traitValue)
            {
                _trigger = testTrigger;
                foundTrigger = true;
            }
            else
            {
                _tempPool.RemoveAttributeInfo(testTrigger);
            }
        }

        if(!foundTrigger)
        {
            Template3SuperSimpleSetup();
            return;
        }

        // BUILD TRIGGER GROUP
        zwr = _minusRel.GetZoombinisWithTrait(_trigger);
        // One zoombini with the trigger is picked at random and removed.
        relIndex = Random.Range(0, zwr.Count);
        Zoombini trg = zwr[relIndex];
        _minusRel = _minusRel.RemoveZoombini(trg);

        // GET HERO - r
        ZoombiniAttributePool _minusTrigRel = new ZoombiniAttributePool(_minusRel);
        
        // The hero is found the same way as the trigger, from the pool without rel and trg, again
        // skipping traits rel has.
        bool foundHero = false;
        while(_minusTrigRel.TraitTotal != 0 && !foundHero)
        {
            AttributeInfo leastCommonTrait = _minusTrigRel.GetLeastCommonTrait();
            int releaserTraitValue = rel.GetTraitValue((ZoombiniAttributes)leastCommonTrait.attributeValue);

            if(releaserTraitValue != leastCommonTrait.traitValue)
            {
                _hero = leastCommonTrait;
                foundHero = true;
            }
            else
            {
                _minusTrigRel.RemoveAttributeInfo(leastCommonTrait);
            }
        }


        if(!foundHero)
        {
            Template3SuperSimpleSetup();
            return;
        }

        // MAKE HERO GROUP
        zwr = _minusRel.GetZoombinisWithTrait(_hero);
        relIndex = Random.Range(0, zwr.Count);
        Zoombini hero = zwr[relIndex];
        _minusRel = _minusRel.RemoveZoombini(hero);
        // With no traits left after the hero, the pivot and NL steps have nothing to draw from, so
        // the simplified conclusion is used.
        if(_minusRel.TraitTotal == 0)
        {
            Template3SimplifiedSetupConclusion();
            return;
        }

        // GET PIVOT (r x trg)
        _pivot = _minusRel.GetRandomTrait();
        // The pivot is any remaining trait; one zoombini holding it is removed.
        zwr = _minusRel.GetZoombinisWithTrait(_pivot);
        relIndex = Random.Range(0, zwr.Count);
        Zoombini pvt = zwr[relIndex];
        _minusRel = _minusRel.RemoveZoombini(pvt);

        // GET NL (X = 1 + 3Y)
        // here we need the closest number that fits: 
        int fittingNum = 1 + 3 * ((_minusRel.SetTotal - 1) / 3);
        // fittingNum is the largest number of the form 1 + 3Y not above SetTotal, and correctNLNum
        // is the leftover, 0 to 2. With SetTotal 9, (9 - 1) / 3 = 2, fittingNum = 7 and
        // correctNLNum = 2; with SetTotal 7 it is 0. With SetTotal 0, integer division truncates
        // toward zero, giving fittingNum 1 and correctNLNum -1.
        int correctNLNum = _minusRel.SetTotal - fittingNum;

        ZoombiniAttributePool _tempNLPool = new ZoombiniAttributePool(_minusRel);
        bool foundNL = false;
        while(_tempNLPool.TraitTotal != 0 && !foundNL)
        {
            AttributeInfo possibleNL = _tempNLPool.GetRandomTrait();
            int possibleTraitCount = _tempNLPool.GetTraitOccurances(possibleNL.attributeValue, possibleNL.traitValue);
            int possibleNLNum = _tempNLPool.SetTotal - possibleTraitCount;

            // Accepted when at least correctNLNum zoombinis of the pool lack the trait.
            if(possibleNLNum >= correctNLNum)
            {
                _nl = possibleNL;
                foundNL = true;
            }
            else
            {
                _tempNLPool.RemoveAttributeInfo(possibleNL);
            }
        }

        if(!foundNL)
        {
            Template3SimplifiedSetupConclusion();
            return;
        }


        // BUILD NL GOUP
        List<Zoombini> nlGroup = _minusRel.GetZoombinisWithTrait(_nl);
        // Every zoombini holding the NL trait moves into the NL group.
        ZoombiniAttributePool _nlGroup = new ZoombiniAttributePool(nlGroup);
        _minusRel = _minusRel.RemoveZoombini(nlGroup);
        // Random zoombinis then move over until the group size is one more than a multiple of
        // three or the pool is empty: a group of 5 gains two to reach 7.
        while(_nlGroup.SetTotal % 3 != 1 && _minusRel.SetTotal != 0)
        {
            Zoombini pick = _minusRel.GetRandomZoombini();
            _minusRel = _minusRel.RemoveZoombini(pick);
            _nlGroup.Add(pick);
        }
    
        // GET NA1
        bool foundNA1 = false;
        ZoombiniAttributePool _tmpPool = new ZoombiniAttributePool(_minusRel);
        // Writes each remaining zoombini's description to the log.
        foreach(Zoombini zb in _tmpPool.GetZoombinis())
        {
            Debug.Log(Zoombini.GetZoombiniDescription(zb));
        }
        // NA1 is a trait found among the zoombinis outside the NL group that no NL group member
        // has.
        while(_tmpPool.TraitTotal != 0 && !foundNA1)
        {
            AttributeInfo possibleNA1 = _tmpPool.GetRandomTrait(); 
            int occurances = _nlGroup.GetTraitOccurances(possibleNA1.attributeValue, possibleNA1.traitValue);
            if(occurances == 0)
            {
                _na1 = possibleNA1;
                foundNA1 = true;
            }
            else
            {
                _tmpPool.RemoveAttributeInfo(possibleNA1);
            }
        }

        if(!foundNA1)
        {
            // try and grab one that fits - we need to produce a fake conclusion 
            if(_nlGroup.AbsentTotal != 0)
            {
                // Fallback: a trait absent from the NL group altogether.
                _na1 = _nlGroup.GetRandomAbsentTrait();
            }
            // this is impossible at this point, we'll try and fallback even then 
            else 
            {
                Template3SimplifiedSetupConclusion();
                return;
            }
        }
        

        // GET NA2
        bool foundNA2 = false;
        ZoombiniAttributePool _tmpPool2 = new ZoombiniAttributePool(_minusRel);
        // NA1's trait is removed first so NA2 differs from it; if no other trait qualifies, NA2
        // repeats NA1.
        _tmpPool2.RemoveAttributeInfo(_na1);
        while(_tmpPool2.TraitTotal != 0 && !foundNA2)
        {
            AttributeInfo possibleNA2 = _tmpPool2.GetRandomTrait(); 
            int occurances = _nlGroup.GetTraitOccurances(possibleNA2.attributeValue, possibleNA2.traitValue);
            if(occurances == 0)
            {
                _na2 = possibleNA2;
                foundNA2 = true;
            }
            else
            {
                _tmpPool2.RemoveAttributeInfo(possibleNA2);
            }
        }

        if(!foundNA2)
        {
            _na2 = _na1;
        }
        
        // distractors are just random - we can't compute them off something unreliable like the fourth grid to alter 
        _distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();

        // load grid
        _grid.LoadGrid(level);
    }

    /// <summary>
    /// Fallback for template three: picks hero, releaser and trigger from the roster, fills every
    /// other role with a random possible trait, and loads a random grid from the Level4Basic folder
    /// instead of the one PostStart chose.
    /// </summary>
    void Template3SuperSimpleSetup()
    {
        // find a hero trait that not every zoombini shares 
        ZoombiniAttributePool cache = new ZoombiniAttributePool(_zoombiniAttributePool);
        
        bool setTraitFound = false;
        // The hero must be a trait that not every zoombini shares, so some zoombinis lack it;
        // failing that, an absent trait is used.
        while(cache.TraitTotal != 0 && !setTraitFound)
        {
            AttributeInfo ai = cache.GetRandomTrait();
            List<Zoombini> zbs = cache.GetZoombinisWithTrait(ai);
         
            // we need to low of a trait to ensure that 'r' can have a diff trait as well 
            if(zbs.Count != cache.SetTotal)
            {
                _hero = ai;
                setTraitFound = true;
            }
            else
            {
                cache.RemoveAttributeInfo(ai);
            }
        }

        if(!setTraitFound)
        {
            _hero = cache.GetRandomAbsentTrait();
        }

        // GET R 
        ZoombiniAttributePool minusQ = new ZoombiniAttributePool(_zoombiniAttributePool);
        List<Zoombini> qGroup = minusQ.GetZoombinisWithTrait(_hero);
        // minusQ keeps only the zoombinis without the hero trait; r is a random one of them
        // holding a randomly drawn trait.
        minusQ = minusQ.RemoveZoombini(qGroup);

        AttributeInfo releaserRAI = minusQ.GetRandomTrait();
        List<Zoombini> rCandiates = minusQ.GetZoombinisWithTrait(releaserRAI);
        
        int pick = Random.Range(0, rCandiates.Count);
        Zoombini r = rCandiates[pick];

        minusQ = minusQ.RemoveZoombini(r);

        // get releaser
        _releaser = minusQ.GetLeastCommonTrait(r);
        // The releaser is computed with r out of the pool, and r is put back before the trigger is
        // chosen as a trait absent from the non-hero zoombinis plus r.
        minusQ.Add(r);

        // get trigger
        _trigger = minusQ.GetRandomAbsentTrait();

        // fake NL 
        _nl = ZoombiniAttributePool.GetRandomPossibleTrait();
        _na1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _na2 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();

        // fake PIVOT 
        _pivot = ZoombiniAttributePool.GetRandomPossibleTrait();

        BubblewonderAbyssGridData[] alternates = LoadTemplate3AlternateGrid(LEVEL_FOUR_BASIC_GRIDS);
          
        // Picks uniformly among the loaded assets.
        int index = UnityEngine.Random.Range(0, alternates.Length);
        _grid.LoadGrid(alternates[index]);
    }

    /// <summary>
    /// Keeps the roles already chosen, gives the NL, NA and distractor roles random possible
    /// traits, and loads a random grid from the Level4Simplified folder.
    /// </summary>
    void Template3SimplifiedSetupConclusion()
    {
        // for simplified conclusions, a random alternate template is selected instead of 
        // one closer to completion 
         // fake NL 
        _nl = ZoombiniAttributePool.GetRandomPossibleTrait();
        _na1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _na2 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        _distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();

        // choose an alternate grid and play it 
        BubblewonderAbyssGridData[] alternates = LoadTemplate3AlternateGrid(LEVEL_FOUR_SIMPLIFIED_CONCLUSION_GRIDS);
          
        int index = UnityEngine.Random.Range(0, alternates.Length);
        _grid.LoadGrid(alternates[index]);
    }

    /// <summary>
    /// Each role's attribute is cast to ZoombiniAttributes and passed with its trait value to a
    /// static setter on BubblewonderAbyssGrid rather than on the _grid instance.
    /// </summary>
    void SetTemplate1GridValues()
    {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)_key.attributeValue, _key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)_alt1.attributeValue, _alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)_alt2.attributeValue, _alt2.traitValue);
    }

    /// <summary>
    /// Templates 2a and 2b hand over the same six roles.
    /// </summary>
    void SetTemplate2AGridValues()
    {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)_key.attributeValue, _key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)_alt1.attributeValue, _alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)_alt2.attributeValue, _alt2.traitValue);
        BubblewonderAbyssGrid.SetSwitcher((ZoombiniAttributes)_switcher.attributeValue, _switcher.traitValue);
        BubblewonderAbyssGrid.SetHelper((ZoombiniAttributes)_helper.attributeValue, _helper.traitValue);
        BubblewonderAbyssGrid.SetVulnerable((ZoombiniAttributes)_vulnerable.attributeValue, _vulnerable.traitValue);
    }

    void SetTemplate2BGridValues()
    {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)_key.attributeValue, _key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)_alt1.attributeValue, _alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)_alt2.attributeValue, _alt2.traitValue);
        BubblewonderAbyssGrid.SetSwitcher((ZoombiniAttributes)_switcher.attributeValue, _switcher.traitValue);
        BubblewonderAbyssGrid.SetHelper((ZoombiniAttributes)_helper.attributeValue, _helper.traitValue);
        BubblewonderAbyssGrid.SetVulnerable((ZoombiniAttributes)_vulnerable.attributeValue, _vulnerable.traitValue);
    }

    /// <summary>
    /// Template three sets all nine of its roles, whether computed or filled at random by a
    /// fallback.
    /// </summary>
    void SetTemplate3GridValues()
    {
        BubblewonderAbyssGrid.SetHero((ZoombiniAttributes)_hero.attributeValue, _hero.traitValue);
        BubblewonderAbyssGrid.SetTrigger((ZoombiniAttributes)_trigger.attributeValue, _trigger.traitValue);
        BubblewonderAbyssGrid.SetReleaser((ZoombiniAttributes)_releaser.attributeValue, _releaser.traitValue);
        BubblewonderAbyssGrid.SetPivot((ZoombiniAttributes)_pivot.attributeValue, _pivot.traitValue);
        BubblewonderAbyssGrid.SetNL((ZoombiniAttributes)_nl.attributeValue, _nl.traitValue);
        BubblewonderAbyssGrid.SetNA1((ZoombiniAttributes)_na1.attributeValue, _na1.traitValue);
        BubblewonderAbyssGrid.SetNA2((ZoombiniAttributes)_na2.attributeValue, _na2.traitValue);
        BubblewonderAbyssGrid.SetDistractor1((ZoombiniAttributes)_distractor1.attributeValue, _distractor1.traitValue);  
        BubblewonderAbyssGrid.SetDistractor2((ZoombiniAttributes)_distractor2.attributeValue, _distractor2.traitValue);           
    }

    /// <summary>
    /// Reports the ids of every controller still in _zoombinis to DataManager.PuzzleDone; after the
    /// arrow press that list no longer holds the zoombinis that reached the exit.
    /// </summary>
    void ExitPuzzle() 
    {
        List<int> storedForTransfer = new List<int>();

        foreach(ZoombiniController zc in _zoombinis)
        {
            storedForTransfer.Add(zc.Data.id);
        }

        DataManager.Instance.PuzzleDone(storedForTransfer);
    }

    #region callbacks for "state machine"
    /// <summary>
    /// Pop-animation callback for a bubble that landed at the exit: the zoombini joins the exit
    /// group and walks to its slot, and only when its tween-complete event fires is it counted as
    /// successful. Enabling the arrow here makes it appear with the first arrival.
    /// </summary>
    void MoveZoombiniToExit(ZoombiniController zc)
    {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        _instance._exitGroup.AddToNextAvailable(zc);
        _instance._exitGroup.OneZoombiniMoveIntoPosition(zc);
        zc.zoombiniTweenComplete += () =>
            {
                zc.SetOrientation(Orient.RIGHT);
                zc.ClearOnTweenCompleteEvent();

                // Added before ZoombiniSucceeded runs so the count it compares includes this
                // zoombini.
                _successfulZoombinis.Add(zc);
                ZoombiniSucceeded();
            };
        
        HUDController.Instance.EnableArrow(true);
    }

    /// <summary>
    /// Pop-animation callback for an upper-left landing; the zoombini becomes draggable again only
    /// when its walk into the group completes.
    /// </summary>
    void MoveZoombiniToUpperLeftGroup(ZoombiniController zc)
    {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        zc.zoombiniTweenComplete += () => 
            { 
                zc.Draggable = true;
                zc.ClearOnTweenCompleteEvent();
            };
        
        _instance._upperLeftGroup.AddToNextAvailable(zc);
        _instance._upperLeftGroup.OneZoombiniMoveIntoPosition(zc);
    }

    /// <summary>
    /// Same as the upper-left callback, for the lower-right group.
    /// </summary>
    void MoveZoombiniToLowerRightGroup(ZoombiniController zc)
    {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        zc.zoombiniTweenComplete += () => 
            { 
                zc.Draggable = true;
                zc.ClearOnTweenCompleteEvent();
            };
        _instance._lowerRightGroup.AddToNextAvailable(zc);
        _instance._lowerRightGroup.OneZoombiniMoveIntoPosition(zc);
    }

    /// <summary>
    /// Collide-animation callback: drops the zoombini's bubble from tracking, destroys its
    /// GameObject and lowers _zoombiniCount; the controller stays in _zoombinis.
    /// </summary>
    void ZoombiniFellThroughGrid(ZoombiniController zc)
    {
        // remove from list of traced bubbles 
        foreach(ZoombiniBubble zb in _instance._floatingZoombinis)
        {
            if(zb.zc == zc)
            {
                // The removal inside the foreach is followed directly by break, so the enumerator
                // is never advanced after the list changes.
                _instance._floatingZoombinis.Remove(zb);
                _instance._floatingZoombiniDestinations.Remove(zb);
                break;
            }
        }
        Destroy(zc.gameObject);
        _zoombiniCount--;
    }

    /// <summary>
    /// While some zoombinis have not yet succeeded, each arrival has a 30% chance of a partial
    /// celebration: Random.value 0.2 triggers it and 0.5 does not.
    /// </summary>
    void ZoombiniSucceeded()
    {
        float randomProbability = UnityEngine.Random.value;
        if(_successfulZoombinis.Count != _zoombinis.Count && randomProbability < 0.3f)
        {
            CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
        }
    }
    #endregion

    #region static methods for Zoombini
    /// <summary>
    /// Plays the vortex animation and forgets the bubble; the count drops so the finish check stops
    /// waiting for this zoombini, though its controller stays in _zoombinis.
    /// </summary>
    public static void ZoombiniFellIntoVoid(ZoombiniBubble zb)
    {
        zb.bubble.PlayVortexAnimation();
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);
        _instance._zoombiniCount--;
    }

    /// <summary>
    /// Activates the bubble OnZoombiniDropped created for this controller: sets it moving, attaches
    /// its animation, reserves its current coord and records the offset between the zoombini and
    /// that tile so FixedUpdate can recover the path position. Dictionary.Add throws if the bubble
    /// is already a key, so each bubble is expected to launch once.
    /// </summary>
    public static void ZoombiniLaunched(ZoombiniController zc, BubblewonderAbyssBubbleAnimationController bubbleAnimationController)
    {
        foreach(ZoombiniBubble zb in _instance._floatingZoombinis)
        {
            if(zb.zc == zc)
            {
                zb.moving = true;
                zb.bubble = bubbleAnimationController;

                _instance._floatingZoombiniDestinations.Add(zb, zb.coord);

                PuzzleTile tile = _instance._grid.GetTile(zb.coord);
                zb.offset = zc.transform.position - tile.transform.position;

                // Starting depth is 2 - coord.y, the same base FixedUpdate uses; the bubble is
                // raised 10 units and given the zoombini's z.
                zc.transform.localPosition = new Vector3(zc.transform.localPosition.x, zc.transform.localPosition.y, 2 - zb.coord.y);
                zb.bubble.transform.position = new Vector3(zb.bubble.transform.position.x, zb.bubble.transform.position.y + 10, zc.transform.position.z);

                bubbleAnimationController._orderInLayer = 0;
                bubbleAnimationController.UpdateLayerSorting();

                break;
            }
        }
    }

    /// <summary>
    /// Landing handlers stop tracking the bubble, restore the sort order (and, for the two drag
    /// groups, the sort layer), pop the bubble with the callback that walks the zoombini into the
    /// matching group, and record the location SetDragArea reads.
    /// </summary>
    public static void ZoombiniLandedExit(ZoombiniBubble zb)
    {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToExit);

        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.Exit;
    }

    public static void ZoombiniLandedUpperLeft(ZoombiniBubble zb)
    {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortLayer();
        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToUpperLeftGroup);
        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.UpperLeft;
    }

    public static void ZoombiniLandedBottomRight(ZoombiniBubble zb)
    {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortLayer();
        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToLowerRightGroup);
        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.LowerRight;
    }

    /// <summary>
    /// The collide animation's callback, ZoombiniFellThroughGrid, removes and destroys the
    /// zoombini.
    /// </summary>
    public static void ZoombiniCollided(ZoombiniBubble zb)
    {
        zb.bubble.PlayCollideAnimation(_instance.ZoombiniFellThroughGrid);
    }

    /// <summary>
    /// Instantiates the bubble prefab at the prefab's own position and rotation with no parent.
    /// </summary>
    public static GameObject SpawnBubblePrefab()
    {
        return GameObject.Instantiate(_instance._bubblePrefab);
    }

    public static CustomZoombiniAnimations GetCustomZoombiniAnimationSet()
    {
        return _instance._customBubblewonderZoombiniAnimations;
    }
    #endregion

}
