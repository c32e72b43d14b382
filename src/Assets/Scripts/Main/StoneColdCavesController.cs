/*
 * Runs a drag-and-drop sorting puzzle. The Zoombinis loaded for puzzle 16 are spawned into an
 * intro group, and the player drags them onto one of four path drop targets, where two trolls per
 * path judge them against attribute criteria picked at setup. Start builds the controllers.
 * PostStart sets the criteria and plays troll intros, and dragging is only turned on after the
 * second intro finishes. Dropped Zoombinis wait in a queue, and Update sends them out one at a
 * time: a Zoombini that passes both trolls joins its cave group, and one that fails is handed to
 * the rejecting troll. The static reject methods count attempts, show a warning and, once the
 * failure threshold is reached, let Update collapse the cave. The HUD arrow first sends the passed
 * Zoombinis out and then exits, reporting which Zoombinis were left behind.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoneColdCavesController : ModuleControllerBase
{
	private const int INTRO_GROUPS_MAX_SIZE = 2;
	/// <summary>
	/// In Start, the last this-many spawned controllers are not snapped into the intro group, so
	/// they stay at the spawn point. With 16 Zoombinis, indices 14 and 15 are not snapped; the
	/// others are.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 2;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The public static move methods below reach every
	/// field through it, so they must only be called while this controller exists.
	/// </summary>
	private static StoneColdCavesController _instance;

	public static StoneColdCavesController Instance
	{
		get { return _instance; }
	}
	
	[SerializeField]
	private DestinationGroup _upperRightCaveDestinationGroup;
	[SerializeField]
	private DestinationGroup _upperLeftCaveDestinationGroup;
	[SerializeField]
	private DestinationGroup _lowerRightCaveDestinationGroup;
	[SerializeField]
	private DestinationGroup _lowerLeftCaveDestinationGroup;
	[SerializeField]
	private DestinationGroup _upperRightExitDestinationGroup;
	[SerializeField]
	private DestinationGroup _upperLeftExitDestinationGroup;
	[SerializeField]
	private DestinationGroup _lowerRightExitDestinationGroup;
	[SerializeField]
	private DestinationGroup _lowerLeftExitDestinationGroup;
	[SerializeField]
	private DropTargetController _leftUpperPathDropTarget;
	[SerializeField]
	private DropTargetController _leftLowerPathDropTarget;
	[SerializeField]
	private DropTargetController _rightUpperPathDropTarget;
	[SerializeField]
	private DropTargetController _rightLowerPathDropTarget;
	[SerializeField]
	private GameObject _zoombiniSpawnPoint;
	[SerializeField]
	private GameObject _zoombiniRestrictBounds;
	[SerializeField]
	private CaveTrollController _leftTrollController;
	[SerializeField]
	private CaveTrollController _rightTrollController;
	[SerializeField]
	private CaveTrollController _upperTrollController;
	[SerializeField]
	private CaveTrollController _lowerTrollController;
	[SerializeField]
	private CaveInAnimationController _caveInAnimationController;

	[SerializeField]
	private DestinationGroup _introGroup;

	/// <summary>
	/// Targets for the reject tweens. MoveZoombiniToRejectPoint adds a random offset, so Zoombinis
	/// do not pile up on the exact point.
	/// </summary>
	public Transform _lowerLeftRejectPoint;
	public Transform _upperLeftRejectPoint;
	public Transform _upperRightRejectPoint;
	public Transform _lowerRightRejectPoint;

	/// <summary>
	/// The Zoombini data and the controllers list are filled in the same loop in Start, so index i
	/// refers to the same Zoombini in both; LateUpdate relies on this.
	/// </summary>
	private List<Zoombini> _zoombinis;
	private List<ZoombiniController> _zoombiniControllers;
	private List<MultipartBodyController> _successfulZoombinis;
	/// <summary>
	/// The Zoombini currently being judged. Update starts a new one only while this is null. It is
	/// cleared by the pass tween callback or by either static reject method.
	/// </summary>
	private ZoombiniController _zoombiniMoving;
	/// <summary>
	/// Whether the current Zoombini passed both trolls. ExitPuzzle reads it so that a passing
	/// Zoombini still tweening out is not counted as left behind.
	/// </summary>
	private bool _zoombiniMovingPasses;
	/// <summary>
	/// Each drop target here holds its dropped Zoombini in _zoombini. Targets are dequeued in drop
	/// order.
	/// </summary>
	private Queue<CavesDropTargetController> _zoombinisWaiting;
	/// <summary>
	/// Filled in the order upper, lower, right, left. It is only used for random picks of intro and
	/// outro trolls.
	/// </summary>
	private List<CaveTrollController> _caveTrolls;

	
	/// <summary>
	/// The first criterion always goes to the left and right pair. The second goes to upper and
	/// lower on MEDIUM, and to left and right on HARD and TRICKY. The third and fourth always go to
	/// upper and lower. These fields are kept only for the debug text; the gatekeepers hold their
	/// own references.
	/// </summary>
	private ZoombiniAttribute _firstCriterion;
	private ZoombiniAttribute _secondCriterion;
	private ZoombiniAttribute _thirdCriterion;
	private ZoombiniAttribute _fourthCriterion;

	/// <summary>
	/// Incremented once per rejection by the static move methods and never reset in this class.
	/// </summary>
	private int _attempts;
	private int _zoombiniCount;
	private int _zoombinisPassed;
	private bool _zoombiniSuccessPlayed;
	private bool _caveCollapsed;
	private bool _zoombinisLeaving;

	/// <summary>
	/// Both arrays are indexed directly by CurrentPuzzleLevel, so each needs one entry per level.
	/// At the level using the first entries, warnings start at attempt 12 and the cave collapses at
	/// 16.
	/// </summary>
	private int[] warningThreshold = { 12, 14, 16, 18 };
	private int[] failureThreshold = { 16, 18, 20, 22 };

	protected override void Awake()
	{
		// Assigned before base.Awake so the singleton is set before the base class runs.
		_instance = this;

		base.Awake();
	}
	
	// Use this for initialization
	private void Start ()
	{	
		// Every list that Update, LateUpdate and the setup methods read is created only inside
		// this branch.
		if (CheckForMainScene())
		{
			// The arrow stays hidden until the first Zoombini passes; the pass callback in Update
			// enables it.
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;

			_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
			_zoombinisWaiting = new Queue<CavesDropTargetController>();
			_zoombiniControllers = new List<ZoombiniController>();
			_successfulZoombinis = new List<MultipartBodyController>();
			_caveTrolls = new List<CaveTrollController>();
			
			_caveTrolls.Add(_upperTrollController);
			_caveTrolls.Add(_lowerTrollController);
			_caveTrolls.Add(_rightTrollController);
			_caveTrolls.Add(_leftTrollController);

			// Turns the collider's bounds into a Rect by its minimum corner and size. For example,
			// center (0,0) with extents (300,200) gives Rect(-300,-200,600,400), which limits
			// where each Zoombini can be dragged.
			Bounds b = _zoombiniRestrictBounds.GetComponent<Collider2D>().bounds;
			Rect area = new Rect(b.center.x - b.extents.x, b.center.y - b.extents.y, b.size.x, b.size.y);
			_zoombiniCount = _zoombinis.Count;
			for (int i = 0; i < _zoombiniCount; i++)
			{
				GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
				ZoombiniController zoombiniController = Object.Instantiate(prefab).GetComponent<ZoombiniController>();
				zoombiniController.gameObject.transform.parent = gameObject.transform;
				zoombiniController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

				Zoombini z = _zoombinis[i];
				zoombiniController.InitWithData(z);

				zoombiniController.zoombiniPickedUp += OnZoombiniPickedUp;
				zoombiniController.zoombiniDropped += OnZoombiniDropped;

				zoombiniController.DragRect = area;
				// Dragging stays off until OnIntroComplete enables it for the whole intro group.
				zoombiniController.Draggable = false;

				_introGroup.AddToNextAvailable(zoombiniController);
				_zoombiniControllers.Add(zoombiniController);

				// Zoombinis below the cutoff are placed in their slots at once. The rest keep
				// their spawn position until PostStart moves the group into place single file.
				if (i < _zoombiniCount - INTRO_WALKING_ZOOMBINIS)
				{
					_introGroup.SnapIntoPosition(zoombiniController);
				}
			}
		}
	}

	protected override void PostStart()
	{
		// This must run first, because the debug text below reads the Controller flags and
		// criteria that it sets.
		SetUpPuzzle();

		int level = DataManager.Instance.CurrentPuzzleLevel;
		// For the current level, writes which troll of each pair has its GateKeeper.Controller
		// flag set, followed by the criteria that pair holds. On EASY it instead notes which upper
		// or lower troll was set to RejectAll.
		switch (level)
		{
			case (int)Levels.EASY:
				if (_leftTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.SetText("Left troll rejects: ");
				}
				else
				{
					DebugText.Instance.SetText("Right troll rejects: ");
				}
				// Null checks cover SetupLevel1 returning early when no Zoombini could be
				// selected, which leaves the criteria unset.
				if (_firstCriterion != null)
				{
					DebugText.Instance.AppendText(_firstCriterion.ToString());
				}

				if (_upperTrollController.GateKeeper.Controller)
				{
					if (_lowerTrollController.GateKeeper.RejectAll)
					{
						DebugText.Instance.AppendText("Lower troll rejects all Zoombinis");
					}
				}
				else
				{
					if (_upperTrollController.GateKeeper.RejectAll)
					{
						DebugText.Instance.AppendText("Upper troll rejects all Zoombinis");
					}
				}
				break;

			case (int)Levels.MEDIUM:

				if (_leftTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.SetText("Left troll rejects: ");
				}
				else
				{
					DebugText.Instance.SetText("Right troll rejects: ");
				}
				if (_firstCriterion != null)
				{
					DebugText.Instance.AppendText(_firstCriterion.ToString());
				}

				if (_upperTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.AppendText("Upper troll rejects: ");
					if (_secondCriterion != null)
					{
						DebugText.Instance.AppendText(_secondCriterion.ToString());
					}
				}
				else
				{
					DebugText.Instance.AppendText("Lower troll rejects: ");
					if (_secondCriterion != null)
					{
						DebugText.Instance.AppendText(_secondCriterion.ToString());
					}
				}
				break;

			case (int)Levels.HARD:

				if (_leftTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.SetText("Left troll rejects: ");
				}
				else
				{
					DebugText.Instance.SetText("Right troll rejects: ");
				}
				if (_firstCriterion != null)
				{
					DebugText.Instance.AppendText(_firstCriterion.ToString());
				}
				if (_secondCriterion != null)
				{
					DebugText.Instance.AppendText(_secondCriterion.ToString());
				}

				if (_upperTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.AppendText("Upper troll rejects: ");
					if (_thirdCriterion != null)
					{
						DebugText.Instance.AppendText(_thirdCriterion.ToString());
					}
					if (_fourthCriterion != null)
					{
						DebugText.Instance.AppendText(_fourthCriterion.ToString());
					}
				}
				else
				{
					DebugText.Instance.AppendText("Lower troll rejects: ");
					if (_thirdCriterion != null)
					{
						DebugText.Instance.AppendText(_thirdCriterion.ToString());
					}
					if (_fourthCriterion != null)
					{
						DebugText.Instance.AppendText(_fourthCriterion.ToString());
					}
				}
				break;
			
			case (int)Levels.TRICKY:

				if (_leftTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.SetText("Left troll rejects: ");
				}
				else
				{
					DebugText.Instance.SetText("Right troll rejects: ");
				}
				if (_firstCriterion != null)
				{
					DebugText.Instance.AppendText(_firstCriterion.ToString());
				}
				if (_secondCriterion != null)
				{
					DebugText.Instance.AppendText(_secondCriterion.ToString());
				}

				if (_upperTrollController.GateKeeper.Controller)
				{
					DebugText.Instance.AppendText("Upper troll rejects: ");
					if (_thirdCriterion != null)
					{
						DebugText.Instance.AppendText(_thirdCriterion.ToString());
					}
					if (_fourthCriterion != null)
					{
						DebugText.Instance.AppendText(_fourthCriterion.ToString());
					}
				}
				else
				{
					DebugText.Instance.AppendText("Lower troll rejects: ");
					if (_thirdCriterion != null)
					{
						DebugText.Instance.AppendText(_thirdCriterion.ToString());
					}
					if (_fourthCriterion != null)
					{
						DebugText.Instance.AppendText(_fourthCriterion.ToString());
					}
				}
				break;
		}
		PlayAnimationOnIntroGroup(ZoombiniAnimations.FRONT34);
		_introGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

		// Picks the first intro troll at random. Its completion callback picks a second troll that
		// has not yet played its intro.
		int trollCount = _caveTrolls.Count;
		int introTroll = Random.Range(0, trollCount);
		CaveTrollController troll = _caveTrolls[introTroll];
		CaveTrollAnimationController ctac = troll.GetComponent<CaveTrollAnimationController>();
		ctac.PlayRandomIntroAnimation(OnFirstIntroComplete);

		base.PostStart();
	}

	// Update is called once per frame
	protected override void Update ()
	{
		// After the collapse, every frame returns here, so nothing is dequeued and base.Update no
		// longer runs.
		if (_caveCollapsed)
		{
			return;
		}

		int level = DataManager.Instance.CurrentPuzzleLevel;
		// On reaching the failure threshold, the cave collapses: queued Zoombinis are walked back
		// to the intro group and dragging is disabled. The intro group is drawn at order 101,
		// above the order 100 used for a Zoombini being dragged, and all four path targets stop
		// taking drops.
		if (_attempts >= failureThreshold[level])
		{
			_caveCollapsed = true;
			_caveInAnimationController.PlayCaveIn();
			while (_zoombinisWaiting.Count != 0)
			{
				CavesDropTargetController cdt = _zoombinisWaiting.Dequeue();
				if (cdt != null)
				{
					ZoombiniController zCont = cdt._zoombini;
					_introGroup.OneZoombiniMoveIntoPosition(zCont);
				}
			}
			DisableDragForIntroGroup();
			foreach (ZoombiniController zc in _introGroup.Occupants)
			{
				if (zc != null)
				{
					zc.SetSortingLayer("Foreground");
					zc.SetSortingOrder(101);
				}
			}
			_leftLowerPathDropTarget.DropEnabled = false;
			_rightLowerPathDropTarget.DropEnabled = false;
			_leftUpperPathDropTarget.DropEnabled = false;
			_rightUpperPathDropTarget.DropEnabled = false;
			return;
		}

		// Only one Zoombini is judged at a time. The next queued one waits until _zoombiniMoving
		// is cleared.
		if (_zoombiniMoving == null)
		{
			if (_zoombinisWaiting.Count != 0)
			{
				CavesDropTargetController cdt = _zoombinisWaiting.Dequeue();
				if (cdt != null)
				{
					ZoombiniController zc = cdt._zoombini;
					_zoombiniMoving = zc;
					// Re-enables the target that OnZoombiniDropped disabled, so another Zoombini
					// can be queued on this path while this one moves.
					cdt.DropEnabled = true;

					cdt._zoombini = null;

					CaveTrollAnimationController firstTroll = cdt._firstTroll;
					CaveTrollController firstController = firstTroll.GetComponent<CaveTrollController>();
					CaveTrollAnimationController secondTroll = cdt._secondTroll;
					CaveTrollController secondController = secondTroll.GetComponent<CaveTrollController>();

					// Both decisions are computed before the Zoombini moves. It passes only when
					// both trolls accept it.
					bool firstTrollDecision = firstController.GateKeeper.CheckZoombini(zc.Data);
					bool secondTrollDecision = secondController.GateKeeper.CheckZoombini(zc.Data);
					_zoombiniMovingPasses = firstTrollDecision && secondTrollDecision;

					if (firstTrollDecision)
					{
						// Made it to the end
						if (secondTrollDecision)
						{
							zc.LastSlot = -1;
							// Runs when the Zoombini reaches its cave slot. It counts the pass and
							// frees the moving slot, then takes the Zoombini out of the intro
							// group so ExitPuzzle does not report it. For example, with an
							// Occupants.Count of 3 the sort order is -12.
							zc.zoombiniTweenComplete += () =>
							{
								_zoombinisPassed++;
								_zoombiniMoving = null;
								zc.SetSortingLayer("Midground", true);
								int sortOrder = cdt._destinationGroup.Occupants.Count - 15;
								zc.SetSortingOrder(sortOrder, true);
								zc.SetOrientation(Orient.RIGHT);
								zc.ClearOnTweenCompleteEvent();
								zc.DraggingPositionLocked = true;
								zc.Draggable = true;
								_introGroup.Remove(zc);
								_successfulZoombinis.Add(zc);

								ZoombiniSucceeded();

								HUDController.Instance.EnableArrow(true);
							};
							// The Zoombini is added to the group before the move is started, so it
							// has a slot to move into.
							cdt._destinationGroup.AddToNextAvailable(zc);
							cdt._destinationGroup.OneZoombiniMoveIntoPosition(zc);

							firstTroll.EnableTriggerRegions(false);
							secondTroll.EnableTriggerRegions(false);
							// This return skips the generic path tween below, and also skips the
							// success check and base.Update for this frame.
							return;
						}
						// Failed second check
						else
						{
							// The Zoombini passed the first troll but not the second. Only the
							// second troll is armed, with the reject path name and the Zoombini.
							// _zoombiniMoving stays set until a static reject method clears it.
							firstTroll.EnableTriggerRegions(false);
							secondTroll.EnableTriggerRegions(true);
							secondTroll.PathAnimationName = cdt._secondRejectPath;
							secondTroll.Zoombini = zc;

						}
					}
					// Failed first check
					else
					{
						// The Zoombini failed the first troll, so that troll is armed with its own
						// reject path.
						firstTroll.EnableTriggerRegions(true);
						firstTroll.PathAnimationName = cdt._firstRejectPath;
						firstTroll.Zoombini = zc;
					}

					// In both failure cases the Zoombini still tweens toward the next free spot of
					// the path's group. It is only given the path and is not added to the group
					// here.
					DestinationGroup destinationGroup = cdt._destinationGroup;
					Vector3[] path = destinationGroup.GetPathToNextAvailableSpot();
					zc.TweenAlongPath(path);
				}
			}
		}

		// The final celebration and narration play once, on the first frame where every spawned
		// Zoombini has passed.
		if (!_zoombiniSuccessPlayed)
		{
			if (_zoombiniCount == _zoombinisPassed)
			{
				CelebrationController.Instance.DoCelebration(_successfulZoombinis, false, 0.15f, 0.4f);
				MainController.Instance.PlayNarratorSucceed();
				_zoombiniSuccessPlayed = true;
			}
		}

		base.Update();
	}

	private void LateUpdate()
	{
		// Sets z from screen position so that lower and further-left Zoombinis get a larger z. For
		// example, a Zoombini at (100,-50) gets -50/5 - 100/10 = -20. The loop count comes from
		// the data list, which has the same length as the controllers list.
		for (int i = 0; i < _zoombinis.Count; ++i)
		{
			ZoombiniController zc = _zoombiniControllers[i];
			float adjustment = -Mathf.Abs(zc.transform.position.y) / 5f
				- zc.transform.position.x / 10f;
			zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, adjustment);
		}
	}

	private void OnDestroy()
	{
		// The HUD may already be destroyed during teardown, so the handler is only removed if it
		// still exists.
		if (HUDController.Instance != null)
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
		_instance = null;
	}

	#region Events

	/// <summary>
	/// The first press sends the passed Zoombinis out and starts an outro dialog, whose completion
	/// calls ExitPuzzle. A second press exits at once, without waiting for the dialog.
	/// </summary>
	private void OnHUDArrow()
	{
		CelebrationController.Instance.HaltCelebration();
		if (!_zoombinisLeaving)
		{
			ZoombiniLeaveScene();
			PlayOutroDialog();
			_zoombinisLeaving = true;
		}
		else
		{
			ExitPuzzle();
		}

	}

	/// <summary>
	/// Draws trolls at random until it finds one that has not played its intro. This needs at least
	/// one such troll left, or the loop never ends.
	/// </summary>
	private void OnFirstIntroComplete()
	{
		int trollCount = _caveTrolls.Count;
		int introTroll = Random.Range(0, trollCount);
		CaveTrollController troll = _caveTrolls[introTroll];
		CaveTrollAnimationController ctac = troll.GetComponent<CaveTrollAnimationController>();
		while (ctac.HasPlayedIntro)
		{
			introTroll = Random.Range(0, trollCount);
			troll = _caveTrolls[introTroll];
			ctac = troll.GetComponent<CaveTrollAnimationController>();
		}

		// The second intro's callback is the one that turns on dragging.
		troll.GetComponent<CaveTrollAnimationController>().PlayRandomIntroAnimation(OnIntroComplete);
	}

	private void OnIntroComplete()
	{
		EnableDragForIntroGroup();
	}

	/// <summary>
	/// Order 100 keeps the dragged Zoombini above the rest, except for the collapse ordering of
	/// 101.
	/// </summary>
	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
		zc.ReturnToDefaultSortLayer();
		zc.SetSortingLayer("Foreground");
		zc.SetSortingOrder(100);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
	}

	/// <summary>
	/// A drop on a caves target pins the Zoombini there and locks its drag. The target takes no
	/// further drops until Update dequeues it. A drop on no target snaps a Zoombini from the intro
	/// group back to its slot. A drop on any other kind of target leaves its position alone. In
	/// every case the sorting and the FRONT34 animation are reset.
	/// </summary>
	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		if (dt != null)
		{
			CavesDropTargetController cdt = dt as CavesDropTargetController;
			if (cdt != null)
			{
				zc.gameObject.transform.position = dt.gameObject.transform.position;
				zc.Draggable = false;
				cdt._zoombini = zc;
				cdt.DropEnabled = false;
				_zoombinisWaiting.Enqueue(cdt);
			}
		}
		else if (_introGroup.Contains(zc))
		{
			_introGroup.SnapIntoPosition(zc);
		}
		zc.ReturnToDefaultSortLayer();
		zc.ReturnToDefaultSortOrder();
		zc.PlayAnimation(ZoombiniAnimations.FRONT34);
	}

	#endregion

	#region Internal

	/// <summary>
	/// Random.Range with integer bounds excludes the upper bound, so each pair flags its left or
	/// upper troll, or its right or lower troll, with equal chance before the level's criteria are
	/// added.
	/// </summary>
	private void SetUpPuzzle()
	{
		int level = DataManager.Instance.CurrentPuzzleLevel;
		int side = Random.Range(0, 2);
		if (side == 0)
		{
			_leftTrollController.GateKeeper.Controller = true;
		}
		else
		{
			_rightTrollController.GateKeeper.Controller = true;
		}
		side = Random.Range(0, 2);
		if (side == 0)
		{
			_upperTrollController.GateKeeper.Controller = true;
		}
		else
		{
			_lowerTrollController.GateKeeper.Controller = true;
		}

		switch (level)
		{
			case (int)Levels.EASY:
				SetupLevel1();
				break;
			case (int)Levels.MEDIUM:
				SetupLevel2();
				break;
			case (int)Levels.HARD:
				SetupLevel3();
				break;
			case (int)Levels.TRICKY:
				SetupLevel4();
				break;
		}
	}

	/// <summary>
	/// The criterion copies a trait value from an actual Zoombini, so at least one Zoombini matches
	/// it. Both left and right trolls receive the same criterion. On the upper and lower pair,
	/// whichever troll is not the Controller gets RejectAll.
	/// </summary>
	private void SetupLevel1()
	{
		Zoombini z = SelectRandomZoombini();
		if (z == null)
		{
			Debug.LogError("Unable to select Zoombini, level will not load.");
			return;
		}
		ZoombiniAttributes za = Zoombini.ChooseRandomZoombiniAttribute();
		int traitValue = z.GetTraitValue(za);
		ZoombiniAttribute firstCriterion = new ZoombiniAttribute((int)za, traitValue);
		_leftTrollController.GateKeeper.AddAttribute(firstCriterion);
		_rightTrollController.GateKeeper.AddAttribute(firstCriterion);
		_firstCriterion = firstCriterion;

		if (_upperTrollController.GateKeeper.Controller)
		{
			_lowerTrollController.GateKeeper.RejectAll = true;
		}
		else
		{
			_upperTrollController.GateKeeper.RejectAll = true;
		}
	}

	/// <summary>
	/// The exclusion list makes the second attribute differ from the first. Each value is copied
	/// from a randomly chosen Zoombini, possibly the same one.
	/// </summary>
	private void SetupLevel2()
	{
		Zoombini z = SelectRandomZoombini();
		ZoombiniAttributes za = Zoombini.ChooseRandomZoombiniAttribute();
		int traitValue = z.GetTraitValue(za);
		ZoombiniAttribute firstCriterion = new ZoombiniAttribute((int)za, traitValue);
		_leftTrollController.GateKeeper.AddAttribute(firstCriterion);
		_rightTrollController.GateKeeper.AddAttribute(firstCriterion);
		_firstCriterion = firstCriterion;

		List<ZoombiniAttributes> list = new List<ZoombiniAttributes>();
		list.Add(za);
		ZoombiniAttributes za2 = Zoombini.GetRandomZoombiniAttribute(list);
		Zoombini z2 = SelectRandomZoombini();
		int traitValue2 = z2.GetTraitValue(za2);
		ZoombiniAttribute secondCriterion = new ZoombiniAttribute((int)za2, traitValue2);
		_upperTrollController.GateKeeper.AddAttribute(secondCriterion);
		_lowerTrollController.GateKeeper.AddAttribute(secondCriterion);
		_secondCriterion = secondCriterion;
	}

	/// <summary>
	/// The second criterion uses the same attribute as the first, with a value taken from another
	/// Zoombini. If every Zoombini has the same value, GetRandomZoombiniTrait returns that value,
	/// so the two criteria are equal. The fourth criterion repeats this pattern for the third.
	/// </summary>
	private void SetupLevel3()
	{
		Zoombini z = SelectRandomZoombini();
		ZoombiniAttributes za = Zoombini.ChooseRandomZoombiniAttribute();
		int traitValue = z.GetTraitValue(za);
		ZoombiniAttribute firstCriterion = new ZoombiniAttribute((int)za, traitValue);
		_leftTrollController.GateKeeper.AddAttribute(firstCriterion);
		_rightTrollController.GateKeeper.AddAttribute(firstCriterion);
		_firstCriterion = firstCriterion;

		int trait = GetRandomZoombiniTrait(za, traitValue);
		ZoombiniAttribute secondCriterion = new ZoombiniAttribute((int)za, trait);
		_leftTrollController.GateKeeper.AddAttribute(secondCriterion);
		_rightTrollController.GateKeeper.AddAttribute(secondCriterion);
		_secondCriterion = secondCriterion;

		List<ZoombiniAttributes> list = new List<ZoombiniAttributes>();
		list.Add(za);
		ZoombiniAttributes za2 = Zoombini.GetRandomZoombiniAttribute(list);
		Zoombini z2 = SelectRandomZoombini();
		int traitValue2 = z2.GetTraitValue(za2);
		ZoombiniAttribute thirdCriterion = new ZoombiniAttribute((int)za2, traitValue2);
		_upperTrollController.GateKeeper.AddAttribute(thirdCriterion);
		_lowerTrollController.GateKeeper.AddAttribute(thirdCriterion);
		_thirdCriterion = thirdCriterion;

		int trait2 = GetRandomZoombiniTrait(za2, traitValue2);
		ZoombiniAttribute fourthCriterion = new ZoombiniAttribute((int)za2, trait2);
		_upperTrollController.GateKeeper.AddAttribute(fourthCriterion);
		_lowerTrollController.GateKeeper.AddAttribute(fourthCriterion);
		_fourthCriterion = fourthCriterion;
	}

	/// <summary>
	/// The list grows after each pick, so all four criteria use different attributes. Each value is
	/// taken from an independently chosen Zoombini.
	/// </summary>
	private void SetupLevel4()
	{
		List<ZoombiniAttributes> list = new List<ZoombiniAttributes>();
		Zoombini z = SelectRandomZoombini();
		ZoombiniAttributes za = Zoombini.ChooseRandomZoombiniAttribute();
		list.Add(za);
		int traitValue = z.GetTraitValue(za);
		ZoombiniAttribute firstCriterion = new ZoombiniAttribute((int)za, traitValue);
		_leftTrollController.GateKeeper.AddAttribute(firstCriterion);
		_rightTrollController.GateKeeper.AddAttribute(firstCriterion);
		_firstCriterion = firstCriterion;

		ZoombiniAttributes za2 = Zoombini.GetRandomZoombiniAttribute(list);
		z = SelectRandomZoombini();
		int traitValue2 = z.GetTraitValue(za2);
		ZoombiniAttribute secondCriterion = new ZoombiniAttribute((int)za2, traitValue2);
		_leftTrollController.GateKeeper.AddAttribute(secondCriterion);
		_rightTrollController.GateKeeper.AddAttribute(secondCriterion);
		list.Add(za2);
		_secondCriterion = secondCriterion;

		ZoombiniAttributes za3 = Zoombini.GetRandomZoombiniAttribute(list);
		z = SelectRandomZoombini();
		int traitValue3 = z.GetTraitValue(za3);
		ZoombiniAttribute thirdCriterion = new ZoombiniAttribute((int)za3, traitValue3);
		_upperTrollController.GateKeeper.AddAttribute(thirdCriterion);
		_lowerTrollController.GateKeeper.AddAttribute(thirdCriterion);
		list.Add(za3);
		_thirdCriterion = thirdCriterion;

		ZoombiniAttributes za4 = Zoombini.GetRandomZoombiniAttribute(list);
		z = SelectRandomZoombini();
		int traitValue4 = z.GetTraitValue(za4);
		ZoombiniAttribute fourthCriterion = new ZoombiniAttribute((int)za4, traitValue4);
		_upperTrollController.GateKeeper.AddAttribute(fourthCriterion);
		_lowerTrollController.GateKeeper.AddAttribute(fourthCriterion);
		list.Add(za4);
		_fourthCriterion = fourthCriterion;
	}

	private void PlayAnimationOnIntroGroup(ZoombiniAnimations animation)
	{
		foreach (ZoombiniController zCont in _introGroup.Occupants)
		{
			zCont.PlayAnimation(animation);
		}
	}

	/// <summary>
	/// Returns null when the data list is missing or empty. Only SetupLevel1 checks for this.
	/// </summary>
	private Zoombini SelectRandomZoombini()
	{
		if (_zoombinis != null && _zoombinis.Count > 0)
		{
			int selection = Random.Range(0, _zoombinis.Count);
			return _zoombinis[selection];
		}
		return null;
	}

	/// <summary>
	/// Collects every Zoombini's value for the attribute except the ignored one, keeping duplicates
	/// so that common values are more likely. For example, values 1,1,2,3 with 1 ignored pick from
	/// [2,3]. If no value is left, the ignored value is returned.
	/// </summary>
	private int GetRandomZoombiniTrait(ZoombiniAttributes attribute, int ignoreTraitIndex = -1)
	{
		List<int> list = new List<int>();
		foreach (Zoombini z in _zoombinis)
		{
			int trait = z.GetTraitValue(attribute);
			if (ignoreTraitIndex != -1)
			{
				if (trait != ignoreTraitIndex)
				{
					list.Add(trait);
				}
			}
		}
		if (list.Count != 0)
		{
			int selection = Random.Range(0, list.Count);
			return list[selection];
		}
		return ignoreTraitIndex;
	}

	/// <summary>
	/// After a pass, there is a 30% chance of a short celebration. It is skipped once every
	/// Zoombini has passed, because Update plays the final one then.
	/// </summary>
	private void ZoombiniSucceeded()
	{
		float chance = Random.value;
		if (_successfulZoombinis.Count != _zoombinis.Count)
		{
			if (chance < 0.3f)
			{
				CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
			}
		}
	}

	/// <summary>
	/// For each of the four caves, moves every Zoombini in the cave group into the matching exit
	/// group, puts it on the Background layer and walks the group out single file.
	/// </summary>
	private void ZoombiniLeaveScene()
	{
		_upperLeftExitDestinationGroup.TransferInEntireGroup(_upperLeftCaveDestinationGroup, false);
		foreach (ZoombiniController zc in _upperLeftExitDestinationGroup.Occupants)
		{
			if (zc == null)
			{
				continue;
			}
			zc.SetSortingLayer("Background");
		}
		_upperLeftExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

		_upperRightExitDestinationGroup.TransferInEntireGroup(_upperRightCaveDestinationGroup, false);
		foreach (ZoombiniController zc in _upperRightExitDestinationGroup.Occupants)
		{
			if (zc == null)
			{
				continue;
			}
			zc.SetSortingLayer("Background");
		}
		_upperRightExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

		_lowerLeftExitDestinationGroup.TransferInEntireGroup(_lowerLeftCaveDestinationGroup, false);
		foreach (ZoombiniController zc in _lowerLeftExitDestinationGroup.Occupants)
		{
			if (zc == null)
			{
				continue;
			}
			zc.SetSortingLayer("Background");
		}
		_lowerLeftExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

		_lowerRightExitDestinationGroup.TransferInEntireGroup(_lowerRightCaveDestinationGroup, false);
		foreach (ZoombiniController zc in _lowerRightExitDestinationGroup.Occupants)
		{
			if (zc == null)
			{
				continue;
			}
			zc.SetSortingLayer("Background");
		}
		_lowerRightExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);
	}

	/// <summary>
	/// Picks one troll at random from those that have an outro animation, and exits the puzzle when
	/// its outro ends. At least one troll must have an outro, or indexing an empty list throws.
	/// </summary>
	private void PlayOutroDialog()
	{
		MainController.Instance.StopNarration();
		List<CaveTrollController> talkers = new List<CaveTrollController>();
		foreach (CaveTrollController ctc in _caveTrolls)
		{
			bool hasOutroAnimation = ctc.GetComponent<CaveTrollAnimationController>().HasOutroAnimation();
			if (hasOutroAnimation)
			{
				talkers.Add(ctc);
			}
		}
		int selection = Random.Range(0, talkers.Count);
		CaveTrollController chatty = talkers[selection];
		CaveTrollAnimationController ctac = chatty.GetComponent<CaveTrollAnimationController>();
		ctac.PlayRandomOutroAnimation(ExitPuzzle);
	}

	/// <summary>
	/// Reports every Zoombini still in the intro group. The exception is a passing Zoombini still
	/// mid-tween, because the pass callback removes a Zoombini from the group only when its tween
	/// ends.
	/// </summary>
	private void ExitPuzzle()
	{
		List<int> leftBehind = new List<int>();
		foreach (ZoombiniController zc in _introGroup.Occupants)
		{
			if (zc != null && (zc != _zoombiniMoving || !_zoombiniMovingPasses))
			{
				leftBehind.Add(zc.Data.id);
			}
		}

		DataManager.Instance.PuzzleDone(leftBehind);
	}

	#endregion

	public void EnableDragForIntroGroup()
	{
		_introGroup.SetAllDraggable(true);
	}

	public void DisableDragForIntroGroup()
	{
		_introGroup.SetAllDraggable(false);
	}

	/// <summary>
	/// Counts a rejection and frees the moving slot so the queue can continue. The Zoombini is
	/// walked back to its intro slot, and dragging is restored unless the cave has collapsed by
	/// then. Because the check is &gt;=, the warning replays on every rejection from the threshold
	/// on.
	/// </summary>
	public static void MoveZoombiniBackToStart(ZoombiniController zc)
	{
		++_instance._attempts;
		_instance._zoombiniMoving = null;
		zc.zoombiniTweenComplete += () =>
		{
			zc.ClearOnTweenCompleteEvent();
			if (!Instance._caveCollapsed)
			{
				zc.Draggable = true;
			}
			zc.SetOrientation(Orient.RIGHT);
		};
		_instance._introGroup.OneZoombiniMoveIntoPosition(zc);

		int level = DataManager.Instance.CurrentPuzzleLevel;
		if (_instance._attempts >= _instance.warningThreshold[level])
		{
			_instance._caveInAnimationController.PlayWarning();
		}
	}

	public static void MoveZoombiniToLowerLeftRejectPoint(ZoombiniController zc)
	{
		MoveZoombiniToRejectPoint(zc, _instance._lowerLeftRejectPoint.transform.position);
	}

	public static void MoveZoombiniToUpperLeftRejectPoint(ZoombiniController zc)
	{
		MoveZoombiniToRejectPoint(zc, _instance._upperLeftRejectPoint.transform.position);
	}

	public static void MoveZoombiniToLowerRightRejectPoint(ZoombiniController zc)
	{
		MoveZoombiniToRejectPoint(zc, _instance._lowerRightRejectPoint.transform.position);
	}

	public static void MoveZoombiniToUpperRightRejectPoint(ZoombiniController zc)
	{
		MoveZoombiniToRejectPoint(zc, _instance._upperRightRejectPoint.transform.position);
	}

	// Used for troll reject paths
	public static void MoveZoombiniToRejectPoint(ZoombiniController zc, Vector3 position)
	{
		++_instance._attempts;
		_instance._zoombiniMoving = null;

		zc.zoombiniTweenComplete += () =>
		{
			zc.ClearOnTweenCompleteEvent();
			if (!Instance._caveCollapsed)
			{
				zc.Draggable = true;
			}
			zc.SetOrientation(Orient.RIGHT);
		};

		// Integer Random.Range excludes its upper bound, so each offset falls between -41 and 40.
		int xOffset = Random.Range(-41, 41);
		int yOffset = Random.Range(-41, 41);

		position = new Vector3(position.x + xOffset, position.y + yOffset, position.z);
		Vector3[] points = { zc.transform.position, position };
		zc.TweenAlongPath(points);

		int level = DataManager.Instance.CurrentPuzzleLevel;
		if (_instance._attempts >= _instance.warningThreshold[level])
		{
			_instance._caveInAnimationController.PlayWarning();
		}
	}
}
