/*
 * Runs a delivery puzzle. Active trolls each prefer a combination of pizza and sundae toppings,
 * and zoombinis carry each entree built at the entree machine to them. Setup loads the zoombinis
 * into an intro queue, picks the level's trolls and topping buttons, deals the toppings and
 * rebalances them, then plays an intro that a mouse click can skip; both paths start one shared
 * main event sequencer. A delivery enters through TriggerEntreeDelivery and runs the entree
 * animation, the walk, the toss and the troll reactions, each step queued on that sequencer and
 * reading the shared _workingEntree and _currentZoombini. After each delivery the next zoombini is
 * queued unless every troll is satisfied or every zoombini is lost; either ends the puzzle and
 * shows the HUD arrow that leads out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PizzaPassController : ModuleControllerBase
{
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	
	/// <summary>
	/// Set in Start only when CheckForMainScene passes and cleared in OnDestroy, so Instance is
	/// null outside a live main-scene puzzle.
	/// </summary>
	private static PizzaPassController _instance = null;

	/// <summary>
	/// Raised by SetAllowPuzzleInput with the value actually applied, which is false once the
	/// puzzle has ended; OnDestroy drops all subscribers.
	/// </summary>
	public event Action<bool> OnInputToggle;

	private bool _allowPuzzleInput = false;

	/// <summary>
	/// Counts deliveries that no troll accepted, across every zoombini, and is never reset here.
	/// When it equals _triesBeforePenalty the first unsatisfied troll gives a soft punch, and every
	/// failure after that loses the carrying zoombini. With level 0's limit of 6, failures 1 to 5
	/// only get reactions, the 6th gets a soft punch, and the 7th, 8th and so on each cost a
	/// zoombini.
	/// </summary>
	private int _currentTries = 0;
	private int _triesBeforePenalty = 6;

	/// <summary>
	/// The puzzle fails when RemainingZoombinis drops to this value or below; at 0 that means every
	/// loaded zoombini is lost.
	/// </summary>
	private int _puzzleFailureZoombiniCount = 0;

	/// <summary>
	/// Data ids of knocked-out zoombinis. Its count drives RemainingZoombinis, the narration choice
	/// and the exit logs, and outside practice mode the list is handed to DataManager.PuzzleDone.
	/// </summary>
	private List<int> _lostZoombinis = new List<int>();
	
	/// <summary>
	/// Every new zoombini controller is placed here before it joins the intro group.
	/// </summary>
	[SerializeField] private GameObject _zoombiniSpawnPoint = null;
	/// <summary>
	/// Holds the waiting zoombinis; the next carrier is taken from its end, and the ones still in
	/// it are the ones that cheer.
	/// </summary>
	[SerializeField] private DestinationGroup _introDestinationGroup = null;
	/// <summary>
	/// Where the current zoombini stands ready; SendDeliveryZoombini takes its first occupant for
	/// the next walk.
	/// </summary>
	[SerializeField] private DestinationGroup _deliveryStartDestintionGroup = null;
	/// <summary>
	/// The carrier belongs to this group while delivering. QueueNextZoombini moves a surviving
	/// carrier back to the start group, and a knocked-out one is removed from here.
	/// </summary>
	[SerializeField] private DestinationGroup _deliveryEndDestinationGroup = null;
	[SerializeField] private DestinationGroup _deliveryReturnDestintionGroup = null;
	[SerializeField] private DestinationGroup _exitDestinationGroup = null;
	/// <summary>
	/// On success, zoombinis from all three delivery groups move here, while the intro queue moves
	/// to the other exit group.
	/// </summary>
	[SerializeField] private DestinationGroup _exitDestinationGroupForDelivery = null;
	/// <summary>
	/// Pile of rejected entrees; only level 3 fills it here, with the entrees from
	/// GenerateInitialRejectEntrees.
	/// </summary>
	[SerializeField] private SlotController rejectGroup = null;
	
	/// <summary>
	/// Only the first _activeTrolls entries take part. Index order matters, because reactions, the
	/// puzzle-start log fields and the trolls that punch or toss are all chosen by index.
	/// </summary>
	[SerializeField] List<PizzaPassTroll> _trolls = null;
	int _activeTrolls = 0;
	/// <summary>
	/// Extra holder that is active only during setup. Toppings dealt to it belong to no active
	/// troll, and BalanceToppings asks it first when it tops the active trolls up.
	/// </summary>
	[SerializeField] PizzaPassTroll _otherTroll = null;

	[SerializeField] PizzaPassEntreeMachineController _entreeMachineController = null;
	[SerializeField] GameObject _rockPizzaTossStartPosition = null;

	private List<Zoombini> _zoombinis = null;
	/// <summary>
	/// Count at load time; together with _lostZoombinis it gives RemainingZoombinis and the exit
	/// counts.
	/// </summary>
	private int _puzzleStartZoombiniCount = 0;

	public static PizzaPassController Instance { get { return _instance; } }

	public bool AllowPuzzleInput { get { return _allowPuzzleInput; } }

	/// <summary>
	/// For example, 16 loaded and 3 lost gives 13.
	/// </summary>
	private int RemainingZoombinis { get { return _puzzleStartZoombiniCount - _lostZoombinis.Count; } }

	/// <summary>
	/// False until the first HUD arrow press. A second press while the exit sequence is still
	/// running ends the puzzle at once.
	/// </summary>
	bool hasClickedArrow = false;

	[SerializeField] private GameObject deliverEntreeLocation = null;

	/// <summary>
	/// Shared queue for the troll intros and every delivery step. It is created in Start, so
	/// ActivateTrolls can only run after Start.
	/// </summary>
	private EventSequencer _mainEventSequencer = null;

	/// <summary>
	/// The zoombini now carrying entrees. It stays across failed tries and is set to null only when
	/// it is knocked out, which makes QueueNextZoombini take a fresh one from the intro queue.
	/// BuildZoombiniSync and BuildPizzaSync read its feet trait, so it must be set before they run.
	/// </summary>
	[SerializeField] private ZoombiniController _currentZoombini = null;

	/// <summary>
	/// Set by CheckForPuzzleComplete. It becomes true on success, and it also stays true when the
	/// failure branch returns early, so from then on SetAllowPuzzleInput always applies false.
	/// </summary>
	private bool isPuzzleComplete = false;
	/// <summary>
	/// Record whether the puzzle ended in success or failure; LogLocationQuit uses them to choose
	/// which log to send.
	/// </summary>
	private bool _isComplete = false;
	private bool _isFailed = false;


	/// <summary>
	/// Works only in the main scene, because the singleton, the main sequencer and the arrow hookup
	/// all depend on it. The arrow stays hidden until PuzzleComplete or PuzzleFail shows it.
	/// </summary>
	private void Start()
	{
		if (this.CheckForMainScene())
		{
			_instance = this;
			_mainEventSequencer = EventSequencer.GetNewSequencer();

			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
		}
	}

	/// <summary>
	/// LoadZoombinis must come first: ActivateTrolls calls QueueNextZoombini, whose completion
	/// check reads RemainingZoombinis, and with a start count still at 0 it would queue PuzzleFail.
	/// Setup only queues the troll intros and the first zoombini. They start, and base.PostStart
	/// runs, only when the intro ends or a click skips it.
	/// </summary>
	protected override void PostStart ()
	{
		LoadZoombinis();
		PreparePuzzle();
		// Input stays off until the first zoombini queued by QueueNextZoombini has walked into
		// place.
		SetAllowPuzzleInput(false);

		foreach (ZoombiniController zc in _introDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		_isPlayingIntro = true;
		// While _isPlayingIntro is set, a mouse click in Update cuts this sequence short.
		_introSequencer = BuildIntroDialogSequence(DataManager.Instance.CurrentPuzzleLevel);
		_introSequencer.StartQueue();

		// Puzzle-start log. Data1 is always troll 0's pizza. Data2 to Data4 need at least two
		// active trolls, and Data5 and Data6 need three. Unused fields and Data7 to Data9 hold a
		// dot, and Data10 is the loaded zoombini count.
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		logData.eventData["Data1"] = "ARNO_PIZZA_" + _trolls[0].PreferedEntree.PizzaToDataArcadeString();
		if(_activeTrolls > 1)
		{
			logData.eventData["Data2"] = "ARNO_ICE_CREAM_" + _trolls[0].PreferedEntree.SundaeToDataArcadeString();
			logData.eventData["Data3"] = "WILLA_PIZZA_" + _trolls[1].PreferedEntree.PizzaToDataArcadeString();
			logData.eventData["Data4"] = "WILLA_ICE_CREAM_" + _trolls[1].PreferedEntree.SundaeToDataArcadeString();
		}
		else
		{
			logData.eventData["Data2"] = ".";
			logData.eventData["Data3"] = ".";
			logData.eventData["Data4"] = ".";
		}
		logData.eventData["Data5"] = ".";
		logData.eventData["Data6"] = ".";
		if(_activeTrolls > 2)
		{
			logData.eventData["Data5"] = "SHYLER_PIZZA_" + _trolls[2].PreferedEntree.PizzaToDataArcadeString();
			logData.eventData["Data6"] = "SHYLER_ICE_CREAM_" + _trolls[2].PreferedEntree.SundaeToDataArcadeString();
		}
		logData.eventData["Data7"] = ".";
		logData.eventData["Data8"] = ".";
		logData.eventData["Data9"] = ".";
		logData.eventData["Data10"] = _puzzleStartZoombiniCount.ToString();
		MainController.Instance.DataArcadeLog(logData);
	}

	private bool _isPlayingIntro = false;
	private EventSequencer _introSequencer = null;

	/// <summary>
	/// Builds the voice intro but does not start it. Level 0 always gets the same two clips; other
	/// levels get one of four clip sets by a random draw, with a fixed delay after each clip. The
	/// last item does the same hand-off as the skip path in Update, so the two must stay alike.
	/// </summary>
	private EventSequencer BuildIntroDialogSequence(int currentLevel)
	{
		EventSequencer mainSequencer = EventSequencer.GetNewSequencer();

		if (currentLevel == 0)
		{
			EventSequence_Action esa01 = EventSequence_Action.GetNewAction();
			esa01.actionToExecute = () =>
			{
				SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen6", null);
			};
			
			EventSequence_TimeDelay estd01 = EventSequence_TimeDelay.GetNewTimeDelay();
			estd01.delay = 2.0f;

			EventSequence_Action esa02 = EventSequence_Action.GetNewAction();
			esa02.actionToExecute = () =>
			{
				SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen7", null);
			};
			
			EventSequence_TimeDelay estd02 = EventSequence_TimeDelay.GetNewTimeDelay();
			estd02.delay = 2.1f;

			mainSequencer.AddDataToQueue(esa01);
			mainSequencer.AddDataToQueue(estd01);
			mainSequencer.AddDataToQueue(esa02);
			mainSequencer.AddDataToQueue(estd02);
		}
		else
		{
			// The integer overload of Range excludes its upper bound, so chance is 0 to 3 and
			// exactly one of the four branches below runs.
			int chance = UnityEngine.Random.Range(0,4);
			if(chance == 0)
			{
				EventSequence_Action esa04 = EventSequence_Action.GetNewAction();
				esa04.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen1", null);
				};
				
				EventSequence_TimeDelay estd03 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd03.delay = 2.6f;

				EventSequence_Action esa05 = EventSequence_Action.GetNewAction();
				esa05.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen2", null);
				};
				
				EventSequence_TimeDelay estd04 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd04.delay = 2.1f;
				
				mainSequencer.AddDataToQueue(esa04);
				mainSequencer.AddDataToQueue(estd03);
				mainSequencer.AddDataToQueue(esa05);
				mainSequencer.AddDataToQueue(estd04);
			}
			
			if(chance == 1)
			{
				EventSequence_Action esa06 = EventSequence_Action.GetNewAction();
				esa06.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen3", null);
				};
				
				EventSequence_TimeDelay estd05 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd05.delay = 8.7f;
				
				mainSequencer.AddDataToQueue(esa06);
				mainSequencer.AddDataToQueue(estd05);
			}
			
			if(chance == 2)
			{
				EventSequence_Action esa07 = EventSequence_Action.GetNewAction();
				esa07.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen4", null);
				};
				
				EventSequence_TimeDelay estd06 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd06.delay = 2.9f;
				
				EventSequence_Action esa08 = EventSequence_Action.GetNewAction();
				esa08.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen5", null);
				};
				
				EventSequence_TimeDelay estd07 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd07.delay = 2.7f;
				
				mainSequencer.AddDataToQueue(esa07);
				mainSequencer.AddDataToQueue(estd06);
				mainSequencer.AddDataToQueue(esa08);
				mainSequencer.AddDataToQueue(estd07);
			}
			
			// This set plays the two clips of set 2 and then the two clips used on level 0.
			if(chance == 3)
			{
				EventSequence_Action esa09 = EventSequence_Action.GetNewAction();
				esa09.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen4", null);
				};
				
				EventSequence_TimeDelay estd08 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd08.delay = 2.9f;
				
				EventSequence_Action esa10 = EventSequence_Action.GetNewAction();
				esa10.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen5", null);
				};
				
				EventSequence_TimeDelay estd09 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd09.delay = 2.7f;
				
				EventSequence_Action esa11 = EventSequence_Action.GetNewAction();
				esa11.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen6", null);
				};
				
				EventSequence_TimeDelay estd10 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd10.delay = 2.0f;
				
				EventSequence_Action esa12 = EventSequence_Action.GetNewAction();
				esa12.actionToExecute = () =>
				{
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen7", null);
				};
				
				EventSequence_TimeDelay estd11 = EventSequence_TimeDelay.GetNewTimeDelay();
				estd11.delay = 2.1f;
				
				mainSequencer.AddDataToQueue(esa09);
				mainSequencer.AddDataToQueue(estd08);
				mainSequencer.AddDataToQueue(esa10);
				mainSequencer.AddDataToQueue(estd09);
				mainSequencer.AddDataToQueue(esa11);
				mainSequencer.AddDataToQueue(estd10);
				mainSequencer.AddDataToQueue(esa12);
				mainSequencer.AddDataToQueue(estd11);
			}
		}
		
		// Hand-off: the intro group walks into line, which brings in the zoombinis LoadZoombinis
		// left at the spawn point. The main sequencer then starts the troll intros and the first
		// zoombini, and base.PostStart finally runs.
		EventSequence_Action eaIntroMainAction = EventSequence_Action.GetNewAction();
		eaIntroMainAction.actionToExecute = () =>
		{
			_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, -1f);
			
			_mainEventSequencer.StartQueue();
			
			GenerateDebugText();
			
			_isPlayingIntro = false;
			base.PostStart();
		};
		
		mainSequencer.AddDataToQueue(eaIntroMainAction);
		
		
		return mainSequencer;
	}

	/// <summary>
	/// A click during the intro destroys the intro sequencer, so its final action never runs; it
	/// stops any voice clip and does that action's work directly. Clicks after the intro are
	/// ignored here.
	/// </summary>
	protected override void Update ()
	{
		if(Input.GetMouseButtonDown(0))
		{
			if(_isPlayingIntro)
			{
				_introSequencer.DestroySequencer();

				SecondaryAudioController.StopAll(false);
				
				_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, -1f);
				
				_mainEventSequencer.StartQueue();
				
				GenerateDebugText();
				
				_isPlayingIntro = false;
				base.PostStart();
			}
		}
		
		base.Update();
	}


	/// <summary>
	/// Creates one controller per zoombini that DataManager returns and queues each in the intro
	/// group, facing right and not draggable. All but the last three snap straight into their
	/// slots; those three stay at the spawn point and walk in when the intro ends. With 10
	/// zoombinis, indexes 0 to 6 snap and 7 to 9 walk; with fewer than three, every one snaps.
	/// </summary>
	private void LoadZoombinis()
	{
		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
		_puzzleStartZoombiniCount = _zoombinis.Count;
		int length = _zoombinis.Count;
		for(int i = 0; i < length; i++)
		{
			GameObject obj = Resources.Load("Main/ZoombiniController") as GameObject;
			GameObject zc = GameObject.Instantiate(obj);

			zc.GetComponent<ZoombiniController>().gameObject.transform.parent = this.gameObject.transform;
			zc.GetComponent<ZoombiniController>().gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

			Zoombini data = _zoombinis[i];

			zc.GetComponent<ZoombiniController>().InitWithData(data);
			zc.GetComponent<ZoombiniController>().Draggable = false;


			_introDestinationGroup.AddToNextAvailable(zc.GetComponent<ZoombiniController>());
			if(i < length - 3 || length < 3)
			{
				_introDestinationGroup.SnapIntoPosition(zc.GetComponent<ZoombiniController>());
			}

			zc.GetComponent<ZoombiniController>().SetOrientation( Orient.RIGHT );

		}
	}

	/// <summary>
	/// Init runs before the level method because the topping methods add buttons to the entree
	/// machine. A level outside 0 to 3 only logs an error and leaves no trolls active.
	/// </summary>
	private void PreparePuzzle()
	{
		Debug.Log ("Pizza Pass Level: " + DataManager.Instance.CurrentPuzzleLevel);
		_entreeMachineController.Init();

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

	/// <summary>
	/// Shows each active troll's preferred entree in the debug overlay, skipping empty slots and
	/// trolls without a preference.
	/// </summary>
	private void GenerateDebugText()
	{
		string debugText = string.Empty;

		for(int i = 0; i < _activeTrolls; i++)
		{
			if(_trolls[i] == null || _trolls[i].PreferedEntree == null)
			{
				continue;
			}
			
			debugText += _trolls[i].name + " wants: " + _trolls[i].PreferedEntree.ToString() + System.Environment.NewLine;
		}

		DebugText.Instance.SetText(debugText);
	}

	/// <summary>
	/// ActivateTrolls comes before the dealers because they read _activeTrolls, and _minToppings
	/// must be set before BalanceToppings. A count of -1 gives the sundae loop nothing to deal, so
	/// level 0 uses pizza toppings only.
	/// </summary>
	private void StartLevel0()
	{
		_triesBeforePenalty = 6;

		_minToppings = 2;
		ActivateTrolls(1); // Setup Arno
		AddPizzaToppings(5); // 5 pizzaToppings
		AddSundaeToppings(-1);
		BalanceToppings(); // Spread toppings around
	}

	private void StartLevel1()
	{
		_triesBeforePenalty = 7;

		_minToppings = 3;
		ActivateTrolls(2); // Setup Arno and Willa
		AddPizzaToppings(4); // 4 pizzaToppings
		AddSundaeToppings(2); // 2 sundaeToppings
		BalanceToppings(); // Spread toppings around
	}

	private void StartLevel2()
	{
		_triesBeforePenalty = 7;

		_minToppings = 3;
		ActivateTrolls(3);
		AddPizzaToppings(5); // 5 pizzaToppings
		AddSundaeToppings(2); // 2 sundaeToppings
		BalanceToppings(); // Spread toppings around
	}

	private void StartLevel3()
	{
		_triesBeforePenalty = 7;

		_minToppings = 4;
		ActivateTrolls(3);
		AddPizzaToppings(5); // 5 pizzaToppings
		AddSundaeToppings(3); // 3 sundaeToppings
		BalanceToppings(); // Spread toppings around
		// Only level 3 starts with a reject pile. That step reads trolls 0 to 2, so it depends on
		// three trolls being active.
		GenerateInitialRejectEntrees();
	}

	/// <summary>
	/// Tops up the active trolls until every one holds at least one topping and together they hold
	/// at least _minToppings. A count of 0 stands for "some troll is empty", which forces another
	/// pass. Each pass appends _otherTroll as a donor, moves at most one topping, then removes the
	/// donor and recounts.
	/// </summary>
	private void BalanceToppings()
	{
		System.Random random = new System.Random(Environment.TickCount);

		// Create a temp list for Arno and Wallas
		List<PizzaPassTroll> trolls = new List<PizzaPassTroll>();
		for(int i = 0; i < _activeTrolls; i++)
		{
			trolls.Add(_trolls[i]);
		}

		int toppingCount = 0;
		for(int i = 0; i < trolls.Count; i++)
		{
			toppingCount += trolls[i].GetTotalToppingCount;


			// If someone has 0 toppings, we can't have 0, so start over
			if(trolls[i].GetTotalToppingCount == 0)
			{
				toppingCount = 0;
				break;
			}
		}

		while(toppingCount < _minToppings)
		{
			trolls.Add(_otherTroll);

			bool transferred = false;

			// Receivers are active trolls only, because the bound stops before the appended
			// _otherTroll. While any active troll is empty, trolls that already hold toppings are
			// skipped, so the empty ones are filled first.
			for(int i = 0; i < trolls.Count - 1 && !transferred; i++)
			{
				if(trolls[i].GetTotalToppingCount != 0 && trolls.Exists(t => t != _otherTroll && t.GetTotalToppingCount == 0))
				{
					continue;
				}

				// Donors are scanned from the end, so _otherTroll is asked first, and a donor must
				// hold at least as many toppings as the receiver. Example on level 1, with a
				// minimum of 3: troll 0 holds one topping, troll 1 none and _otherTroll the rest.
				// The first pass gives troll 1 one topping from _otherTroll, for a total of 2, and
				// the next pass gives troll 0 another, reaching 3, if the donor holds the drawn
				// kind.
				for(int j = trolls.Count - 1; j >= 0 && !transferred; j--)
				{
					// Cant be itself
					if(j == i)
					{
						continue;
					}

					//find someone with topping to share
					if(trolls[i].GetTotalToppingCount <= trolls[j].GetTotalToppingCount 
					   && trolls[j].GetTotalToppingCount != 0)
					{
						bool removed = false;

						int toppingIndex = 0;

						// Pass out a pizza Topping
						if(DataManager.Instance.CurrentPuzzleLevel == 0)
						{
							// The lowest-numbered flag the donor holds is moved. Flags are powers
							// of two, matching how AddPizzaToppings numbers them.
							for(int k = 0; k < _maxPizzaToppings && !removed; k++)
							{
								toppingIndex = k;
								removed = trolls[j].HasPizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
							}

							if(removed)
							{
								trolls[j].RemovePizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
								trolls[i].AddPizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
								transferred = true;
							}
						}
						else
						{
							// Above level 0 a coin flip picks pizza or sundae. If the donor holds
							// none of that kind, nothing moves and the next donor is tried.
							int random_num = random.Next(0, 2);
							if(random_num == 0)
							{
								for(int k = 0; k < _maxPizzaToppings && !removed; k++)
								{
									toppingIndex = k;
									removed = trolls[j].HasPizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
								}
								
								if(removed)
								{
									trolls[j].RemovePizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
									trolls[i].AddPizzaTopping((PizzaPass_PizzaToppings)Mathf.Pow(2, toppingIndex));
									transferred = true;
								}
							}
							else
							{
								for(int k = 0; k < _maxSundaeToppings && !removed; k++)
								{
									toppingIndex = k;
									removed = trolls[j].HasSundaeTopping((PizzaPass_SundaeToppings)Mathf.Pow(2, toppingIndex));
								}
								
								if(removed)
								{
									trolls[j].RemoveSundaeTopping((PizzaPass_SundaeToppings)Mathf.Pow(2, toppingIndex));
									trolls[i].AddSundaeTopping((PizzaPass_SundaeToppings)Mathf.Pow(2, toppingIndex));
									transferred = true;
								}
							}
						}
					}
				}
			}

			// Removes the donor again so the recount covers active trolls only.
			trolls.Remove(_otherTroll);

			//recalc condition, repeat
			toppingCount = 0;
			for(int i = 0; i < trolls.Count; i++)
			{
				toppingCount += trolls[i].GetTotalToppingCount;
				
				
				// If someone has 0 toppings, we can't have 0, so start over
				if(trolls[i].GetTotalToppingCount == 0)
				{
					toppingCount = 0;
					break;
				}
			}
		}

		// _otherTroll takes part only in setup; whatever toppings it still holds are in no troll's
		// order.
		_otherTroll.Active = false;
	}

	/// <summary>
	/// Deals toppings as bit flags 2 to the power i, so five toppings are 1, 2, 4, 8 and 16, each
	/// to a randomly picked troll. It also sets the number of machine buttons and the flag range
	/// that BalanceToppings scans.
	/// </summary>
	private void AddPizzaToppings(int numberOfToppings)
	{
		_maxPizzaToppings = numberOfToppings;

		System.Random random = new System.Random(Environment.TickCount);

		_entreeMachineController.AddPizzaToppingButtons(numberOfToppings);

		// Create a temp list for Arno and Wallas
		List<PizzaPassTroll> trolls = new List<PizzaPassTroll>();
		for(int i = 0; i < _activeTrolls; i++)
		{
			trolls.Add(_trolls[i]);
		}

		// Do not give away the last topping to anyone
		if(DataManager.Instance.CurrentPuzzleLevel != 3)
		{
			// Below level 3, _otherTroll is in the draw, so some toppings may land in no active
			// troll's order; on level 3 every topping goes to an active troll.
			trolls.Add(_otherTroll);
		}

		for(int i = 0; i < numberOfToppings; i++)
		{
			int toppingIndex = (int)Mathf.Pow(2, i);
			
			int trollIndex = random.Next(0, trolls.Count);
			trolls[trollIndex].AddPizzaTopping((PizzaPass_PizzaToppings)toppingIndex);
		}
	}

	/// <summary>
	/// Same dealing as AddPizzaToppings but with sundae flags; with a count of 0 or less nothing is
	/// dealt.
	/// </summary>
	private void AddSundaeToppings(int numberOfToppings)
	{
		_maxSundaeToppings = numberOfToppings;

		System.Random random = new System.Random(Environment.TickCount);

		_entreeMachineController.AddSundaeToppingButtons(numberOfToppings);

		// Create a temp list for Arno and Wallas
		List<PizzaPassTroll> trolls = new List<PizzaPassTroll>();
		for(int i = 0; i < _activeTrolls; i++)
		{
			trolls.Add(_trolls[i]);
		}

		// Do not give away the last topping to anyone
		if(DataManager.Instance.CurrentPuzzleLevel != 3)
		{
			trolls.Add(_otherTroll);
		}

		for(int i = 0; i < numberOfToppings; i++)
		{
			int toppingIndex = (int)Mathf.Pow(2, i);
			
			int trollIndex = random.Next(0, trolls.Count);
			trolls[trollIndex].AddSundaeTopping((PizzaPass_SundaeToppings)toppingIndex);
		}
	}

	/// <summary>
	/// Minimum total of toppings across the active trolls that BalanceToppings enforces.
	/// </summary>
	private int _minToppings = 0;
	
	/// <summary>
	/// Number of topping flags in play for each kind; BalanceToppings only looks at flags below
	/// these counts.
	/// </summary>
	private int _maxPizzaToppings = 0;
	private int _maxSundaeToppings = 0;

	/// <summary>
	/// Queues a zero-length delay, then each active troll's intro in index order with the last one
	/// flagged, then the first zoombini's walk-up, all on the main sequencer without starting it.
	/// _otherTroll is switched on so the topping dealers can use it.
	/// </summary>
	private void ActivateTrolls(int count)
	{
		DeactivateTrolls();

		_activeTrolls = count;

		EventSequence_TimeDelay crudTimeDelay = EventSequence_TimeDelay.GetNewTimeDelay();
		crudTimeDelay.name = "Start Time Delay";
		crudTimeDelay.delay = 0f;
		_mainEventSequencer.AddDataToQueue(crudTimeDelay);

		for(int i = 0; i < _activeTrolls; i++)
		{
			_trolls[i].Active = true;
			_mainEventSequencer.AddSequenceToSequencer(_trolls[i].GetIntroSequence(i == _activeTrolls - 1));
		}

		_mainEventSequencer.AddSequenceToSequencer(QueueNextZoombini());

		_otherTroll.Active = true;
	}

	private void DeactivateTrolls()
	{
		_activeTrolls = 0;
		for(int i = 0; i < _trolls.Count; i++)
		{
			_trolls[i].Active = false;
		}
	}

	/// <summary>
	/// Builds four starting rejects around the troll that holds the most toppings, with ties going
	/// to the lower index. It takes two different liked toppings A and B from that troll and one
	/// liked topping X or Y from each other troll, then makes A+X, A+Y, B+X and B+Y. The loop
	/// drawing B repeats until it differs from A. Level 3's balance leaves at least 4 toppings and
	/// no empty troll, so across three trolls the top one holds at least 2.
	/// </summary>
	private void GenerateInitialRejectEntrees()
	{
		List<PizzaPassEntree> entrees = new List<PizzaPassEntree>() 
		{
			new PizzaPassEntree(),
			new PizzaPassEntree(),
			new PizzaPassEntree(),
			new PizzaPassEntree()
		};

		// Liked toppings come back signed: a positive value is a pizza flag and a negative value
		// is a negated sundae flag, which the branches below flip back before adding.
		int toppingOne = 0;
		int toppingTwo = 0;
		int overlapOne = 0;
		int overlapTwo = 0;

		int trollIndex = 0;

		if(_trolls[1].GetTotalToppingCount > _trolls[0].GetTotalToppingCount)
		{
			trollIndex = 1;
			if(_trolls[2].GetTotalToppingCount > _trolls[1].GetTotalToppingCount)
			{
				trollIndex = 2;
			}
		}
		else if(_trolls[2].GetTotalToppingCount > _trolls[0].GetTotalToppingCount)
		{
			trollIndex =  2;
		}

		switch(trollIndex)
		{
		case 0:
			toppingOne = _trolls[0].GetRandomLikedTopping();
			toppingTwo = toppingOne;
			while(toppingOne == toppingTwo)
			{
				toppingTwo = _trolls[0].GetRandomLikedTopping();
			}

			overlapOne = _trolls[1].GetRandomLikedTopping();
			overlapTwo = _trolls[2].GetRandomLikedTopping();
			break;
		case 1:
			toppingOne = _trolls[1].GetRandomLikedTopping();
			toppingTwo = toppingOne;
			while(toppingOne == toppingTwo)
			{
				toppingTwo = _trolls[1].GetRandomLikedTopping();
			}

			overlapOne = _trolls[0].GetRandomLikedTopping();
			overlapTwo = _trolls[2].GetRandomLikedTopping();
			break;
		case 2:
			toppingOne = _trolls[2].GetRandomLikedTopping();
			toppingTwo = toppingOne;
			while(toppingOne == toppingTwo)
			{
				toppingTwo = _trolls[2].GetRandomLikedTopping();
			}
			
			overlapOne = _trolls[0].GetRandomLikedTopping();
			overlapTwo = _trolls[1].GetRandomLikedTopping();
			break;
		}

		// First Entree
		if(toppingOne > 0)
			entrees[0].AddPizzaTopping((PizzaPass_PizzaToppings)toppingOne);
		else 
			entrees[0].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingOne));

		if(overlapOne > 0)
			entrees[0].AddPizzaTopping((PizzaPass_PizzaToppings)overlapOne);
		else
			entrees[0].AddSundaeTopping((PizzaPass_SundaeToppings)(-overlapOne));

		// Second Entree
		if(toppingOne > 0)
			entrees[1].AddPizzaTopping((PizzaPass_PizzaToppings)toppingOne);
		else 
			entrees[1].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingOne));
		
		if(overlapTwo > 0)
			entrees[1].AddPizzaTopping((PizzaPass_PizzaToppings)overlapTwo);
		else
			entrees[1].AddSundaeTopping((PizzaPass_SundaeToppings)(-overlapTwo));

		// Third Entree
		if(toppingTwo > 0)
			entrees[2].AddPizzaTopping((PizzaPass_PizzaToppings)toppingTwo);
		else 
			entrees[2].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingTwo));
		
		if(overlapOne > 0)
			entrees[2].AddPizzaTopping((PizzaPass_PizzaToppings)overlapOne);
		else
			entrees[2].AddSundaeTopping((PizzaPass_SundaeToppings)(-overlapOne));

		// Forth Entree
		if(toppingTwo > 0)
			entrees[3].AddPizzaTopping((PizzaPass_PizzaToppings)toppingTwo);
		else 
			entrees[3].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingTwo));
		
		if(overlapTwo > 0)
			entrees[3].AddPizzaTopping((PizzaPass_PizzaToppings)overlapTwo);
		else
			entrees[3].AddSundaeTopping((PizzaPass_SundaeToppings)(-overlapTwo));

		// After shuffling, each view's sorting order follows its place in the list, and it snaps
		// into the pile without a tween.
		ListEx.Randomize(entrees);

		for (int i = 0; i < entrees.Count; i++) 
		{
			PizzaPassEntree data = entrees[i];
			PizzaPassEntreeViewSWF view = PizzaPassEntreeViewFactory.GenerateEntreeView(data, true);
			view._orderInLayer = i;
			view.UpdateLayerSorting();
			AddToRejectPile(view.gameObject, false);
		}
	}

	/// <summary>
	/// With lerp true the entree tweens into the next pile slot; with false it is placed there at
	/// once.
	/// </summary>
	private void AddToRejectPile(GameObject entreeView, bool lerp = true)
	{
		if(lerp)
		{
			rejectGroup.OneGameObjectIntoPosition(entreeView);
		}
		else
		{
			rejectGroup.SnapIntoPosition(entreeView);
		}
	}

	/// <summary>
	/// Unsubscribes from the arrow only if the HUD still exists, then clears the singleton and all
	/// input listeners.
	/// </summary>
	private void OnDestroy()
	{
		if(HUDController.Instance != null)
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
		_instance = null;
		OnInputToggle = null;
	}

	/// <summary>
	/// On the first press it stops narration and walks both exit groups off. It then waits for the
	/// exit sound's completion callback when sound effects are on, or for a fixed 2 seconds when
	/// they are off, and only then logs the exit and reports to DataManager. A later press halts
	/// the cheer and reports right away. Practice mode reports without the lost list.
	/// </summary>
	private void OnHUDArrow()
	{
		if(!(this.hasClickedArrow))
		{
			MainController.Instance.StopNarration();
			this.hasClickedArrow = true;
			EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			esp.name = "PauseUntilSoundIsDone";
			EventSequence_TimeDelay estd = EventSequence_TimeDelay.GetNewTimeDelay();
			estd.delay = 2.0f;
			EventSequence_Action eaDefaultOnHudArrow = EventSequence_Action.GetNewAction();
			eaDefaultOnHudArrow.actionToExecute = () => 
			{
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", esp.ContinueExecution);
				_exitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.5f, 5.0f);
				_exitDestinationGroupForDelivery.AllZoombiniMoveIntoPositionSingleFile(1.0f, 3.0f);
			};

			EventSequence_Action eaArrowClicked = EventSequence_Action.GetNewAction();
			eaArrowClicked.name = "CallPuzzleDoneInDataManager";
			eaArrowClicked.actionToExecute = () =>
			{
				LogPuzzleExit();
				if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
				{
					DataManager.Instance.PuzzleDone();
				}
				else
				{
					DataManager.Instance.PuzzleDone(_lostZoombinis);
				}
			};
			
			

			if(DataManager.Instance.CurrentUserData.sfx)
			{
				this._mainEventSequencer.AddDataToQueue(eaDefaultOnHudArrow);
				this._mainEventSequencer.AddDataToQueue(esp);
				this._mainEventSequencer.AddDataToQueue(eaArrowClicked);
			}
			else
			{
				this._mainEventSequencer.AddDataToQueue(eaDefaultOnHudArrow);
				this._mainEventSequencer.AddDataToQueue(estd);
				this._mainEventSequencer.AddDataToQueue(eaArrowClicked);
			}
			this._mainEventSequencer.StartQueue();
		}
		else
		{
			CelebrationController.Instance.HaltCelebration();
			LogPuzzleExit();
			if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
			{
				DataManager.Instance.PuzzleDone();
			}
			else
			{
				DataManager.Instance.PuzzleDone(_lostZoombinis);
			}
		}
	}

	/// <summary>
	/// Every troll in the list, active or not, is told which entree is being delivered.
	/// </summary>
	private void UpdateAllPizzas(PizzaPassEntree entreeView)
	{
		for(int i = 0; i < _trolls.Count; i++)
		{
			_trolls[i].SetCustomEntree(entreeView);
		}
	}

	PizzaPassEntreeViewSWF _workingEntree = null;

	/// <summary>
	/// Entry point for a finished entree. It becomes _workingEntree, which every later step of this
	/// delivery reads, and its newpizza animation is queued; when that animation ends, PizzaLanded
	/// starts the walk and the toss.
	/// </summary>
	public void TriggerEntreeDelivery(PizzaPassEntreeViewSWF workingEntree)
	{
		this._workingEntree = workingEntree;
		UpdateAllPizzas(_workingEntree.Entree);

		EventSequence_Action eaTriggerEntreeToss = EventSequence_Action.GetNewAction();
		eaTriggerEntreeToss.name = "Launch Pizza After Zoombini Ready";
		eaTriggerEntreeToss.actionToExecute = () => 
		{
			this._workingEntree.PlayAnimation("newpizza", PizzaLanded);
		};

		_mainEventSequencer.AddDataAndStart(eaTriggerEntreeToss);
	}

	/// <summary>
	/// SendDeliveryZoombini queues a pause first, so the toss queued by ThrowToStone waits until
	/// the walk has finished.
	/// </summary>
	private void PizzaLanded()
	{
		SendDeliveryZoombini(_workingEntree.gameObject);
		ThrowToStone(_workingEntree.gameObject);
	}

	/// <summary>
	/// Checks for the end first; if the puzzle is won or lost, the end sequence takes the place of
	/// a next zoombini. The check runs when this is built, not when it plays, so callers must
	/// update troll and loss state before calling it.
	/// </summary>
	public EventSequencer QueueNextZoombini()
	{

		EventSequencer eCheck = CheckForPuzzleComplete();
		if(eCheck != null)
			return eCheck;

		EventSequencer eMain = EventSequencer.GetNewSequencer();

		EventSequence_Action eaNextZoombini = EventSequence_Action.GetNewAction();
		eaNextZoombini.name = "QueueNextZoombini";
		// A zoombini that survived its last try walks back from the delivery end to the start
		// group; otherwise the last zoombini in the intro queue is taken.
		eaNextZoombini.actionToExecute = () => 
		{

			if(_currentZoombini != null)
			{
				_deliveryEndDestinationGroup.Remove(_currentZoombini);
				_deliveryStartDestintionGroup.AddToNextAvailable(_currentZoombini);
				_deliveryStartDestintionGroup.OneZoombiniMoveIntoPosition(_currentZoombini, 0.8f);
			}
			else
			{
				_currentZoombini = _introDestinationGroup.GetLastZoombiniController() as ZoombiniController;
				_introDestinationGroup.Remove(_currentZoombini);

				_deliveryStartDestintionGroup.AddToNextAvailable(_currentZoombini);
				_deliveryStartDestintionGroup.OneZoombiniMoveIntoPosition(_currentZoombini, 0.8f);
			}

			// The action does not continue by itself. This handler resumes the sequence once the
			// walk ends, turns the zoombini right, clears its tween handlers so later tweens do
			// not run it again, and enables input.
			_currentZoombini.zoombiniTweenComplete += ()=> 
			{
				eaNextZoombini.ContinueExecution();
				_currentZoombini.SetOrientation(Orient.RIGHT);
				_currentZoombini.ClearOnTweenCompleteEvent();
				SetAllowPuzzleInput(true);
			};
		};
		eaNextZoombini.autoContinue = false;

		eMain.AddDataToQueue(eaNextZoombini);


		return eMain;
	}

	/// <summary>
	/// Queues the toss: the entree is placed at the toss start, and the pizza and zoombini toss
	/// animations play side by side. Only when the pizza animation ends are the next steps queued:
	/// a 0.1 second delay, a walk along pathToStand2 back to the zoombini's last slot when troll 0
	/// is marked as about to be satisfied, and then the troll reactions.
	/// </summary>
	public void ThrowToStone(GameObject entreeToAttach)
	{
		EventSequence_Action eaThrowToStone = EventSequence_Action.GetNewAction();
		eaThrowToStone.name = "Throw Entree To Rock";

		eaThrowToStone.actionToExecute = () =>
		{
			_workingEntree.transform.position = _rockPizzaTossStartPosition.transform.position;

			CustomZoombiniAnimationSync pizzaSync = BuildPizzaSync("pizzaToss");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(pizzaSync, 20, () =>
			                                                       {
				EventSequence_TimeDelay estd = EventSequence_TimeDelay.GetNewTimeDelay();
				estd.delay = .1f;
				
				EventSequence_Action eaWalkToNextTroll = EventSequence_Action.GetNewAction();
				eaWalkToNextTroll.name = "Walk to next troll";
				eaWalkToNextTroll.actionToExecute = ()=>
				{
					if(_trolls[0].willHaveCorrectPizza)
					{
						_currentZoombini.TweenAlongPath(iTweenPath.GetPath("pathToStand2"), _currentZoombini.LastSlot);
					}
				};
				
				
				_mainEventSequencer.AddDataToQueue(estd);
				_mainEventSequencer.AddDataToQueue(eaWalkToNextTroll);
				_mainEventSequencer.AddSequenceToSequencer(GenerateTrollReactions());
				_mainEventSequencer.StartQueue();

			});

			CustomZoombiniAnimationSync zoombiniSync = BuildZoombiniSync("pizzaToss");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(zoombiniSync, 20, null);

		};

		_mainEventSequencer.AddDataAndStart(eaThrowToStone);
	}

	private void LerpToPosition(Transform transformToMove, Vector3 finalPosition, float lerpSpeed)
	{
		StartCoroutine(DoLerpToPosition(transformToMove, finalPosition, lerpSpeed));
	}

	/// <summary>
	/// Moves the transform in a straight line from its starting point, advancing lerpSpeed of the
	/// way per second, one step per frame, then snaps to the end. A speed of 2 takes about half a
	/// second.
	/// </summary>
	private IEnumerator DoLerpToPosition(Transform transformToMove, Vector3 finalPosition, float lerpSpeed)
	{
		float lerpPerc = 0;
		Vector3 startPosition = transformToMove.transform.position;
		while(lerpPerc < 1.0f)
		{
			transformToMove.transform.position = Vector3.Lerp(startPosition, finalPosition, lerpPerc);
			lerpPerc += Time.deltaTime * lerpSpeed;
			yield return 0;
		}
		transformToMove.transform.position = finalPosition;
	}

	/// <summary>
	/// Moves the first zoombini in the start group into the end group and plays its walk together
	/// with the entree's matching animation. The queued pause is released only by the entree
	/// animation's callback, so the next queued step waits for it. With no zoombini waiting,
	/// nothing is queued.
	/// </summary>
	public void SendDeliveryZoombini(GameObject entreeToAttach)
	{


		ZoombiniController readyZoombini = _deliveryStartDestintionGroup.GetFirstZoombiniController() as ZoombiniController;
		if(readyZoombini != null)
		{
			_deliveryStartDestintionGroup.Remove(readyZoombini);

			_deliveryEndDestinationGroup.AddToNextAvailable(readyZoombini);

			//wait for zoombini to go through delivery start
			EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			esp.name = "Pause Until Zoombini Moved to Delivery";

			_mainEventSequencer.AddDataToQueue(esp);


			//sync pizza and zoombini

			CustomZoombiniAnimationSync sync = BuildZoombiniSync("walkWithPizza");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, null);

			CustomZoombiniAnimationSync pizzaSync = BuildPizzaSync("walkWithPizza");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(pizzaSync, 15, esp.ContinueExecution);
		}
	}

	/// <summary>
	/// Only the zoombinis still in the intro queue cheer.
	/// </summary>
	public void PlayZoombiniCheer(bool playSFX)
	{
		CelebrationController.Instance.DoCelebration(_introDestinationGroup.Occupants, playSFX, 0.15f, 0.4f);
	}

	public void StopZoombiniCheer()
	{
		CelebrationController.Instance.HaltCelebration();
	}

	/// <summary>
	/// Goes through the unsatisfied active trolls in index order and tests the working entree
	/// against each preference. An exact match plays an accept clip, marks the troll at once, sends
	/// the entree back and ends the loop, so later trolls neither react nor receive the entree.
	/// Otherwise, an almost-right entree gets a repeat clip or a more-topping clip, a wrong one
	/// gets a reject clip, and GiveEntree records the entree.
	/// </summary>
	private EventSequencer GenerateTrollReactions()
	{
		EventSequencer mainSequencer = EventSequencer.GetNewSequencer();

		PizzaPassTroll repeatTroll = null;
		PizzaPassTroll acceptingTroll = null;
		for(int i = 0; i < _activeTrolls; i++)
		{
			if(_trolls[i].hasCorrectPizza)
			{
				continue;
			}

			if(PizzaPassEntree.IsExactlyCorrect(_trolls[i].PreferedEntree, _workingEntree.Entree))
			{
				acceptingTroll = _trolls[i];

				EventSequence_PlayMovieClipRange espmcr = BuildMovieClipItem(acceptingTroll.GetRandomAccept());
				espmcr.name = "Exact Entree for " + acceptingTroll.name;
				espmcr.animationController = acceptingTroll;
				mainSequencer.AddDataToQueue(espmcr);

				// Set now rather than in the sequence so that the completion check in
				// QueueNextZoombini, built at the end of this method, already counts this troll.
				acceptingTroll.hasCorrectPizza = true;

				mainSequencer.AddSequenceToSequencer(acceptingTroll.GetReturnToRockSequence(_workingEntree));

				EventSequence_Action eaCelebrate = EventSequence_Action.GetNewAction();
				eaCelebrate.name = "PlayZoombiniCheer";
				eaCelebrate.actionToExecute = () =>
				{
					PlayZoombiniCheer(false);
				};

				// willHaveCorrectPizza changes only when the sequence reaches this step;
				// ThrowToStone reads it for troll 0 on later tosses.
				EventSequence_Action eaAcceptingTroll = EventSequence_Action.GetNewAction();
				eaAcceptingTroll.name = "Set Troll Satisfied";
				eaAcceptingTroll.actionToExecute = () => 
				{
					acceptingTroll.willHaveCorrectPizza = true;
				};
				mainSequencer.AddDataToQueue(eaAcceptingTroll);
				mainSequencer.AddDataToQueue(eaCelebrate);
				
				break;
			}

			if(PizzaPassEntree.IsAlmostCorrect(_trolls[i].PreferedEntree, _workingEntree.Entree))
			{
				// The first almost-right troll is the one that tosses the entree back to the rock.
				if(repeatTroll == null)
				{
					repeatTroll = _trolls[i];
				}

				if(_trolls[i].IsThisEntreeRepeat(_workingEntree.Entree))
				{
					EventSequence_PlayMovieClipRange espmcr = BuildMovieClipItem(_trolls[i].GetRandomRepeat());
					espmcr.name = "Repeat Entree for " + _trolls[i].name;
					espmcr.animationController = _trolls[i];
					
					mainSequencer.AddDataToQueue(espmcr);
				}
				else
				{
					EventSequence_PlayMovieClipRange espmcr = BuildMovieClipItem(_trolls[i].GetRandomMoreTopping());
					espmcr.name = "Almost Correct Entree for " + _trolls[i].name;
					espmcr.animationController = _trolls[i];
					
					mainSequencer.AddDataToQueue(espmcr);
				}
			}

			if(PizzaPassEntree.IsWrong(_trolls[i].PreferedEntree, _workingEntree.Entree))
			{
				EventSequence_PlayMovieClipRange espmcr = BuildMovieClipItem(_trolls[i].GetRandomReject());
				espmcr.name = "Wrong Entree for " + _trolls[i].name;
				espmcr.animationController = _trolls[i];
				
				mainSequencer.AddDataToQueue(espmcr);
			}

			_trolls[i].GiveEntree(_workingEntree.Entree);
		}


		// With no acceptance, the first almost-right troll tosses the entree to the rock. If no
		// troll came close, the last unsatisfied troll tosses it to the pit. In both cases a pause
		// waits for the toss callback.
		if(repeatTroll == null)
		{
			if(acceptingTroll == null)
			{
				PizzaPassTroll lastAvailable = GetLastAvailableTroll();
				EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
				mainSequencer.AddSequenceToSequencer(lastAvailable.GetTossEntreeToPitSequence(_workingEntree, esp.ContinueExecution));
				mainSequencer.AddDataToQueue(esp);
			}
		}
		else
		{
			if(acceptingTroll == null)
			{
				EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
				mainSequencer.AddSequenceToSequencer(repeatTroll.GetTossEntreeToRockSequence(_workingEntree, esp.ContinueExecution));
				mainSequencer.AddDataToQueue(esp);
			}
		}

		if(acceptingTroll == null)
		{
			_currentTries++;
		}

		// From the try after the limit on, the first unsatisfied troll punches. The zoombini's
		// punch animation ends by hiding it, removing it from the delivery group and clearing
		// _currentZoombini, so the next zoombini comes from the intro queue. Its id is added now
		// so that the completion check built below counts the loss.
		if(_currentTries >= _triesBeforePenalty + 1 && acceptingTroll == null)
		{
			PizzaPassTroll firstAvailableTroll = GetFirstAvailableTroll();

			_lostZoombinis.Add(_currentZoombini.Data.id);
			
			CustomZoombiniAnimationSync sync = BuildZoombiniSync("punch2");

			EventSequence_PauseUntilEvent espue = EventSequence_PauseUntilEvent.GetNewPauseEvent();

			EventSequencer possibleEmergencyGooby = firstAvailableTroll.GetPunchSequence(() => 
			{
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, () =>
				{			                    
				                                                       ( _currentZoombini).gameObject.SetActive(false);
				                                                       _deliveryEndDestinationGroup.Remove(_currentZoombini);
				                                                       Debug.Log("SetZoombiniNull");
				                                                       this._currentZoombini = null;
				                                                       espue.ContinueExecution();
				                                                     });
			});

			mainSequencer.AddSequenceToSequencer(possibleEmergencyGooby);
			mainSequencer.AddDataToQueue(espue);
			
		}
		
		// Exactly at the limit a softer punch plays, the zoombini stays, and a 2 second delay
		// follows.
		if(_currentTries == _triesBeforePenalty && acceptingTroll == null)
		{
			PizzaPassTroll firstAvailableTroll = GetFirstAvailableTroll();

			CustomZoombiniAnimationSync sync = BuildZoombiniSync("punchSoft");

			EventSequencer possibleEmergencyGooby = firstAvailableTroll.GetPunchSequence(() => 
			{
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, null);			
			});
			
			mainSequencer.AddSequenceToSequencer(possibleEmergencyGooby);
			
			
			EventSequence_TimeDelay goobyDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			goobyDelay.delay = 2.0f;
			
			mainSequencer.AddDataToQueue(goobyDelay);
		}

		// Built last, after hasCorrectPizza and _lostZoombinis have been updated above.
		mainSequencer.AddSequenceToSequencer(QueueNextZoombini());
		return mainSequencer;
	}

	/// <summary>
	/// Plays from the named frame to that name plus _end, so x runs to x_end, with the action frame
	/// at the end; a null name is logged and returns null.
	/// </summary>
	private EventSequence_PlayMovieClipRange BuildMovieClipItem(string clipStart)
	{
		if(clipStart == null)
		{
			Debug.LogError("Got a null clipstart string~!");
			return null;
		}

		EventSequence_PlayMovieClipRange espmcr = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		string startFrame = clipStart;
		string endFrame = string.Format("{0}{1}", clipStart, "_end");

		espmcr.startFrameName = startFrame;
		espmcr.endFrameName = endFrame;
		espmcr.actionFrameName = endFrame;

		return espmcr;
	}

	/// <summary>
	/// Failure is checked first, so losing every loaded zoombini ends the puzzle even if trolls are
	/// satisfied. Otherwise it is complete when every troll whose object is active in the hierarchy
	/// has the right entree; null means play on.
	/// </summary>
	private EventSequencer CheckForPuzzleComplete()
	{
		isPuzzleComplete = true;
		
		if(RemainingZoombinis <= _puzzleFailureZoombiniCount)
		{
			_isFailed = true;
			return PuzzleFail();
		}

		for(int i = 0; i < _trolls.Count; i++)
		{
			if(!_trolls[i].gameObject.activeInHierarchy)
			{
				continue;
			}

			isPuzzleComplete &= _trolls[i].hasCorrectPizza;
		}

		if(isPuzzleComplete)
		{
			_isComplete = true;
			return PuzzleComplete();
		}
		return null;
	}

	/// <summary>
	/// On success: cheer with sound, move the delivery groups into one exit group and the intro
	/// queue into the other, show the exit arrow, then start each active troll's eating sequence at
	/// once. Only the last troll's eating sequence ends by restarting the main sequencer and
	/// calling PuzzleEnd.
	/// </summary>
	private EventSequencer PuzzleComplete()
	{
		EventSequencer eMain = EventSequencer.GetNewSequencer();

		EventSequence_Action eaPizzaPassPuzzleComplete = EventSequence_Action.GetNewAction();
		eaPizzaPassPuzzleComplete.name = "PuzzleCompleteActions";
		eaPizzaPassPuzzleComplete.actionToExecute = delegate
		{
			//zoombinis celebrate

			PlayZoombiniCheer(true);

			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryStartDestintionGroup, true);
			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryReturnDestintionGroup, true);
			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryEndDestinationGroup, true);
			
			_exitDestinationGroup.TransferInEntireGroup(_introDestinationGroup, true);

			// Sorting is turned off and each occupant's LastSlot is reset to -1, skipping empty
			// entries.
			_exitDestinationGroup.SetSortingType(DestinationGroup.SortingType.NONE);
			foreach(ZoombiniController zc in _exitDestinationGroup.Occupants)
			{
				if(zc == null)
				{
					continue;
				}
				zc.LastSlot = -1;
			}

			HUDController.Instance.EnableArrow(true);

			(_currentZoombini).zoombiniTweenComplete += ()=>
			{
			};

			Debug.Log("PP Success");
			for(int i = 0; i < _activeTrolls; i++)
			{
				EventSequencer eat = _trolls[i].GetEatSequence();
				eat.StartQueue();

				if(i == _activeTrolls - 1)
				{
					EventSequence_Action eaPuzzleEnd = EventSequence_Action.GetNewAction();
					eaPuzzleEnd.name = "EndPuzzle";
					eaPuzzleEnd.actionToExecute = delegate
					{
						EventSequence_Action eaPrepToSendZoombinisOffScreen = EventSequence_Action.GetNewAction();
						eaPrepToSendZoombinisOffScreen.name = "PrepareToSendZoombinisOffScreen";
						eaPrepToSendZoombinisOffScreen.actionToExecute = delegate {
						};
						_mainEventSequencer.AddDataToQueue(eaPrepToSendZoombinisOffScreen);
						_mainEventSequencer.StartQueue();

						PuzzleEnd();
					};
					eat.AddDataAndStart(eaPuzzleEnd);
				}


			}
		};


		eMain.AddDataToQueue(eaPizzaPassPuzzleComplete);

		return eMain;
	}

	/// <summary>
	/// Failure plays no animation here: the arrow is shown and PuzzleEnd picks the narration.
	/// </summary>
	private EventSequencer PuzzleFail()
	{
		EventSequencer eMain = EventSequencer.GetNewSequencer();

		EventSequence_Action eaPuzzleFail = EventSequence_Action.GetNewAction();
		eaPuzzleFail.name = "PuzzleFailActions";
		eaPuzzleFail.actionToExecute = delegate
		{
			HUDController.Instance.EnableArrow(true);
			PuzzleEnd();
		};
		eMain.AddDataToQueue(eaPuzzleFail);

		return eMain;
	}

	/// <summary>
	/// Any lost zoombini selects the losing narration, even after success. Input stays off because
	/// isPuzzleComplete is already true by the time this runs.
	/// </summary>
	private void PuzzleEnd()
	{
		Debug.Log("PP End");

		if(_lostZoombinis.Count > 0)
		{
			MainController.Instance.PlayNarratorLose(Module.PizzaPass);
		}
		else
		{
			MainController.Instance.PlayNarratorSucceed();
		}
		SetAllowPuzzleInput(false);
	}
	
	/// <summary>
	/// Wraps SetAllowPuzzleInput so the change happens when a sequence reaches this item.
	/// </summary>
	private EventSequence_Action GetESASetAllowPuzzleInput(bool b)
	{
		EventSequence_Action eaSetAllowPuzzleInput = EventSequence_Action.GetNewAction();
		eaSetAllowPuzzleInput.name = "Set Allow Puzzle Input: " + b;
		eaSetAllowPuzzleInput.actionToExecute = () =>
		{
			SetAllowPuzzleInput(b);
		};

		return eaSetAllowPuzzleInput;
	}

	/// <summary>
	/// isPuzzleComplete overrides the request, so nothing can reopen input after the end.
	/// </summary>
	private void SetAllowPuzzleInput(bool b)
	{
		_allowPuzzleInput = b;
		if(isPuzzleComplete)
		{
			_allowPuzzleInput = false;
		}
		if(OnInputToggle != null)
			OnInputToggle(_allowPuzzleInput);
	}

	/// <summary>
	/// First unsatisfied active troll, or null when all are satisfied; it delivers the penalty
	/// punches.
	/// </summary>
	private PizzaPassTroll GetFirstAvailableTroll()
	{
		for(int i = 0; i < _activeTrolls; i++)
		{
			if(!_trolls[i].hasCorrectPizza)
			{
				return _trolls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Last unsatisfied active troll, or null; it throws entrees that no troll came close to into
	/// the pit.
	/// </summary>
	private PizzaPassTroll GetLastAvailableTroll()
	{
		for(int i = _activeTrolls - 1; i >= 0; i--)
		{
			if(!_trolls[i].hasCorrectPizza)
			{
				return _trolls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The animation set is named by the prefix followed by the current zoombini's feet trait name.
	/// BuildPizzaSync uses the same trait, so the entree's animation matches the zoombini's.
	/// </summary>
	private CustomZoombiniAnimationSync BuildZoombiniSync(string animationName)
	{
		string zoombiniFowardFacingBase = "zmb_PizzaPass_";
		zoombiniFowardFacingBase += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, _currentZoombini.Data.GetTraitValue(ZoombiniAttributes.FEET)];
		
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		
		sync.SetSyncedZoombiniController(_currentZoombini);
		sync.LoadDataForAnimation(zoombiniFowardFacingBase, animationName);
		
		return sync;
	}

	private CustomZoombiniAnimationSync BuildPizzaSync(string animationName)
	{
		string zoombiniFowardFacingBase = "pizza_";
		zoombiniFowardFacingBase += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, _currentZoombini.Data.GetTraitValue(ZoombiniAttributes.FEET)];
		
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		
		sync.SetSyncedGameObject(_workingEntree.gameObject);
		sync.LoadDataForAnimation(zoombiniFowardFacingBase, animationName);
		
		return sync;
	}

	/// <summary>
	/// The reason depends on the losses: none, some, or all of the loaded zoombinis. exitCount is
	/// the number that remain, and leftBehindCount is always 0.
	/// </summary>
	private void LogPuzzleExit()
	{
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		if(_lostZoombinis.Count == 0)
		{
			logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		}
		else if(_lostZoombinis.Count < _puzzleStartZoombiniCount)
		{
			logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		else if(_lostZoombinis.Count == _puzzleStartZoombiniCount)
		{
			logData.eventData["reason"] = ZMBLogExitReason.ALL_EJECTED.ToString();
		}
		logData.eventData["exitCount"] = (_puzzleStartZoombiniCount - _lostZoombinis.Count).ToString();
		logData.eventData["leftBehindCount"] = "0";
		logData.eventData["ejectedCount"] = _lostZoombinis.Count.ToString();
		MainController.Instance.DataArcadeLog(logData);
	}

	/// <summary>
	/// In practice mode, or while the puzzle is neither won nor lost, the quit log counts the
	/// remaining zoombinis as left behind; after the end it sends the normal exit log instead.
	/// </summary>
	public override void LogLocationQuit()
	{
		base.LogLocationQuit();
		if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || 
		   (_isComplete == false && _isFailed == false))
		{
			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.LOCATION_QUIT);
			logData.eventData["numLeftBehind"] = (_puzzleStartZoombiniCount - _lostZoombinis.Count).ToString();
			logData.eventData["numEjected"] = (_lostZoombinis.Count).ToString();
			MainController.Instance.DataArcadeLog(logData);
		}
		else
		{
			LogPuzzleExit();
		}
	}
}
