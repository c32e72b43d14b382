/*
 * Runs the Pizza Pass puzzle end to end inside a booted game and checks what the player would see
 * and what gets saved and logged. The constructor registers BuildScene for the module, and
 * BuildScene builds the drop targets, trolls, hint pile and entree machine, then wires them into a
 * PizzaPassController through SceneFields. Each test enters through Arrive (a saved party, with
 * Data Arcade logging) or Practice (16 zoombinis, no logging). It then skips or waits out the
 * intro, orders entrees with the machine's toggles and Submit button, and runs frames until the
 * machine is ready again or the HUD arrow is enabled. The fields filled by BuildScene and Machine
 * are shared by every helper, so they stay null until the module has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PizzaPassTests : IDisposable
{
	/// <summary>
	/// Array order is bit order: index i is bit i of pizzaToppingsFlags or sundaeToppingsFlags in
	/// Order, and the level test expects the first N toggles to be active. Pepper, for example, is
	/// bit 1 (value 2).
	/// </summary>
	static readonly string[] PizzaNames = { "Pineapple", "Pepper", "Pepperoni", "Mushroom", "Cheese" };
	static readonly string[] SundaeNames = { "Whip", "Sprinkles", "Fudge" };

	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// Only Arrive creates this, so it stays null in practice tests and Dispose has to check it.
	/// </summary>
	DataArcadeLogs _logs;
	DestinationGroup _intro;
	DestinationGroup _deliveryStart;
	DestinationGroup _exit;
	DestinationGroup _exitForDelivery;
	PizzaPassTrollArno _arno;
	PizzaPassTrollWilla _willa;
	PizzaPassTrollShyler _shyler;
	PizzaPassTroll _other;
	SlotController _hintPile;
	ToggleExtended[] _pizza;
	ToggleExtended[] _sundae;
	Button _submit;

	public PizzaPassTests()
	{
		// Loading Module.PizzaPass through GameBoot.LoadModule is what fills the scene fields
		// below; the constructor itself builds nothing.
		GameBoot.RegisterModule(Module.PizzaPass, BuildScene);
	}

	public void Dispose()
	{
		if (_logs != null)
		{
			_logs.Dispose();
		}
		_boot.Dispose();
	}

	void BuildScene()
	{
		GameObject root = GameBoot.At("PizzaPass", Vector3.zero);
		// Intro and exit are rows of 16 slots 25 units apart, enough for the 16 zoombinis practice
		// brings; the delivery groups are single points.
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-480f, -300f, 0f), 25f, 16));
		_deliveryStart = DropTargets.Group("DeliveryStart", null, new Vector3(-150f, -200f, 0f));
		// Kept local because no test inspects the delivery end or return groups.
		DestinationGroup deliveryEnd = DropTargets.Group("DeliveryEnd", null, new Vector3(50f, -200f, 0f));
		DestinationGroup deliveryReturn = DropTargets.Group("DeliveryReturn", null, new Vector3(-50f, -250f, 0f));
		_exit = DropTargets.Group("Exit", null, DropTargets.Row(new Vector3(450f, -300f, 0f), 25f, 16));
		_exitForDelivery = DropTargets.Group("ExitForDelivery", null, new Vector3(450f, -200f, 0f));
		DropTargets.Path("pathToStand2", new Vector3(250f, -200f, 0f), new Vector3(300f, -200f, 0f));
		// The sorting orders 100, 200 and 300 separate the trolls' layers. The _trolls list keeps
		// this Arno, Willa, Shyler order, and the level test expects the first trollCount of them
		// to be active.
		_arno = Troll<PizzaPassTrollArno>("Arno", new Vector3(-200f, 150f, 0f), 100);
		_willa = Troll<PizzaPassTrollWilla>("Willa", new Vector3(0f, 150f, 0f), 200);
		_shyler = Troll<PizzaPassTrollShyler>("Shyler", new Vector3(200f, 150f, 0f), 300);
		// Kept out of the _trolls list and passed separately; the intro test expects it to stay
		// inactive.
		_other = Troll<PizzaPassTroll>("OtherTroll", new Vector3(0f, 600f, 0f), 0);
		// Four slots, also set as the controller's rejectGroup; at level 3 the test expects hint
		// view i to stand at slot i.
		_hintPile = Slots.Add("HintPile", DropTargets.Row(new Vector3(-400f, 50f, 0f), 40f, 4));
		PizzaPassEntreeViewFactory factory = GameBoot.At("EntreeViewFactory", Vector3.zero).AddComponent<PizzaPassEntreeViewFactory>();
		SceneFields.Set(factory, "entreeViewPrefab", Resources.Load<GameObject>("PizzaPass/PizzaPassEntreeView"));

		PizzaPassController c = root.AddComponent<PizzaPassController>();
		SceneFields.Set(c, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-700f, -300f, 0f)));
		// The strings are field names looked up by SceneFields, so each must stay spelled exactly
		// as given here.
		SceneFields.Set(c, "_introDestinationGroup", _intro);
		SceneFields.Set(c, "_deliveryStartDestintionGroup", _deliveryStart);
		SceneFields.Set(c, "_deliveryEndDestinationGroup", deliveryEnd);
		SceneFields.Set(c, "_deliveryReturnDestintionGroup", deliveryReturn);
		SceneFields.Set(c, "_exitDestinationGroup", _exit);
		SceneFields.Set(c, "_exitDestinationGroupForDelivery", _exitForDelivery);
		SceneFields.Set(c, "rejectGroup", _hintPile);
		SceneFields.Set(c, "_trolls", new List<PizzaPassTroll> { _arno, _willa, _shyler });
		SceneFields.Set(c, "_otherTroll", _other);
		SceneFields.Set(c, "_entreeMachineController", Machine(new Vector3(-350f, -100f, 0f)));
		SceneFields.Set(c, "_rockPizzaTossStartPosition", GameBoot.At("RockTossStart", new Vector3(100f, -100f, 0f)));
	}

	// A troll with its rock and pit piles and the pizza it carries (the scene's Inspector gives each a serialized, empty preferred entree).
	static T Troll<T>(string name, Vector3 position, int order) where T : PizzaPassTroll
	{
		T troll = ClipParts.Add<T>(name, position);
		troll._sortingLayerName = "NPC";
		SceneFields.Set(troll, "_baseSortingOrderInLayer", order);
		SceneFields.Set(troll, "preferedEntree", new PizzaPassEntree());
		// Rock slots sit 120 units below the troll and pit slots 400 below, 8 of each 20 apart;
		// StandsAt checks thrown pizzas against slots 0 and 1.
		SceneFields.Set(troll, "discardSlots", Slots.Add(name + "Rock", DropTargets.Row(position + new Vector3(-60f, -120f, 0f), 20f, 8)));
		SceneFields.Set(troll, "rejectSlots", Slots.Add(name + "Pit", DropTargets.Row(position + new Vector3(-60f, -400f, 0f), 20f, 8)));
		// Starts at the troll's position; tests read this field again before each delivery to
		// learn which pizza object is about to be thrown.
		SceneFields.Set(troll, "customEntree", ClipParts.Add<PizzaPassTrollPizza>(name + "Pizza", position));
		return troll;
	}

	PizzaPassEntreeMachineController Machine(Vector3 position)
	{
		GameObject go = GameBoot.At("EntreeMachine", position);
		// Toggles are created in name order, so _pizza[i] answers to bit i in Order.
		_pizza = new ToggleExtended[PizzaNames.Length];
		for (int i = 0; i < _pizza.Length; i++)
		{
			_pizza[i] = UiParts.AddInHolder<ToggleExtended>(PizzaNames[i], go.transform);
		}
		_sundae = new ToggleExtended[SundaeNames.Length];
		for (int i = 0; i < _sundae.Length; i++)
		{
			_sundae[i] = UiParts.AddInHolder<ToggleExtended>(SundaeNames[i], go.transform);
		}
		// Ready reads this button's interactable flag, so it doubles as the machine-ready signal
		// for Deliver.
		_submit = UiParts.Add<Button>("Submit", go.transform);
		PizzaPassEntreeView display = UiParts.Add<PizzaPassEntreeView>("EntreeDisplay", go.transform);
		// One display layer per topping plus a base layer each for pizza and ice cream, all
		// parented under the display.
		display.basePizzaLayer = UiParts.Add<Image>("PizzaBase", display.transform).gameObject;
		display.cheesePizzaLayer = UiParts.Add<Image>("Cheese", display.transform).gameObject;
		display.pepperoniPizzaLayer = UiParts.Add<Image>("Pepperoni", display.transform).gameObject;
		display.pepperPizzaLayer = UiParts.Add<Image>("Pepper", display.transform).gameObject;
		display.mushroomPizzaLayer = UiParts.Add<Image>("Mushroom", display.transform).gameObject;
		display.pineapplePizzaLayer = UiParts.Add<Image>("Pineapple", display.transform).gameObject;
		display.baseIceCreamLayer = UiParts.Add<Image>("IceCream", display.transform).gameObject;
		display.whipIceCreamLayer = UiParts.Add<Image>("Whip", display.transform).gameObject;
		display.fudgeIceCreamLayer = UiParts.Add<Image>("Fudge", display.transform).gameObject;
		display.sprinklesIceCreamLayer = UiParts.Add<Image>("Sprinkles", display.transform).gameObject;

		PizzaPassEntreeMachineController machine = go.AddComponent<PizzaPassEntreeMachineController>();
		SceneFields.Set(machine, "pizzaButtons", _pizza);
		SceneFields.Set(machine, "sundaeButtons", _sundae);
		SceneFields.Set(machine, "submitButton", _submit);
		SceneFields.Set(machine, "submitButtonHighlight", UiParts.Add<Image>("SubmitHighlight", go.transform));
		SceneFields.Set(machine, "entreeDisplay", display);
		SceneFields.Set(machine, "entreeMachineAnimation", ClipParts.Add<PizzaPassEntreeMachineAnimationController>("MachineAnimation", position, go.transform));
		SceneFields.Set(machine, "entreeLaunchPosition", GameBoot.At("LaunchPosition", position + new Vector3(100f, 0f, 0f), go.transform));
		SceneFields.Set(machine, "_buttonSoundPaths", new string[] { "swf/PizzaPass/audio/PIZbutton1", "swf/PizzaPass/audio/PIZbutton2" });
		return machine;
	}

	static PizzaPassController Pass
	{
		get { return PizzaPassController.Instance; }
	}

	// A new user's party on path 0 (its third puzzle is Pizza Pass) at the given level, arriving at the pass.
	List<int> Arrive(int partySize, int level = 0)
	{
		// The log capture starts before boot and sign-in, so the PUZZLE_EXIT sent when the party
		// leaves is recorded for LoggedExit.
		_logs = new DataArcadeLogs();
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		List<Zoombini> party = new List<Zoombini>();
		for (int i = 0; i < partySize; i++)
		{
			// Varies each zoombini's first, second and fourth arguments so party members differ: i
			// = 0 gives (0, 0, 0, 1, -1) and i = 6 gives (1, 1, 0, 2, -1).
			party.Add(ZoombiniParts.Make(i % 5, (i / 5) % 5, 0, (i + 1) % 5, -1));
		}
		// The returned ids let the tests check later whether each zoombini ended up in the current
		// party or back in the creator party.
		List<int> ids = JourneyParty.Set(party, 0, 2, level);
		GameBoot.LoadModule(Module.PizzaPass);
		return ids;
	}

	// Practice at the given level (16 zoombinis), arriving at the pass.
	static void Practice(int level)
	{
		GameBoot.BootWithNewUser("Ann");
		// Mode and level are set before LoadModule so that the level is in effect when the module
		// loads.
		DataManager.Instance.CurrentPuzzleMode = PuzzleMode.PRACTICE;
		DataManager.Instance.CurrentPuzzleLevel = level;
		GameBoot.LoadModule(Module.PizzaPass);
	}

	bool Ready
	{
		get { return _submit.interactable; }
	}

	static bool ArrowEnabled
	{
		// An enabled arrow means the puzzle has ended, whether it was won or lost.
		get { return Hud.Button("Arrow").interactable; }
	}

	// The player lights the toppings of the entree and presses Submit.
	void Order(PizzaPassEntree entree)
	{
		for (int i = 0; i < _pizza.Length; i++)
		{
			// Clicks each toggle whose bit is set: flags 5 (binary 101) click Pineapple and
			// Pepperoni. Entree(0) clicks only Submit, and every click must report true.
			if ((entree.pizzaToppingsFlags & (1 << i)) != 0)
			{
				Assert.True(UiClicks.Click(_pizza[i]));
			}
		}
		for (int i = 0; i < _sundae.Length; i++)
		{
			if ((entree.sundaeToppingsFlags & (1 << i)) != 0)
			{
				Assert.True(UiClicks.Click(_sundae[i]));
			}
		}
		Assert.True(UiClicks.Click(_submit));
	}

	static PizzaPassEntree Entree(int pizza, int sundae = 0)
	{
		PizzaPassEntree e = new PizzaPassEntree();
		e.pizzaToppingsFlags = pizza;
		e.sundaeToppingsFlags = sundae;
		return e;
	}

	// Orders the entree and runs frames until the machine is ready again or the puzzle has ended.
	bool Deliver(PizzaPassEntree entree, ClipLabels watch = null)
	{
		Order(entree);
		// Settles once the machine accepts input again or the puzzle has ended. RunUntil returning
		// false after 60 seconds makes the caller's Assert.True fail instead of the test hanging.
		Func<bool> settled = () => Ready || ArrowEnabled;
		// Running through a watch also records the trolls' animation labels during the delivery.
		return watch == null ? GameBoot.RunUntil(settled, 60f) : watch.RunUntil(settled, 60f);
	}

	static int Tries
	{
		// Reads the controller's private try counter by name; a correct delivery leaves it
		// unchanged.
		get { return SceneFields.Get<int>(Pass, "_currentTries"); }
	}

	static ZoombiniController Current
	{
		get { return SceneFields.Get<ZoombiniController>(Pass, "_currentZoombini"); }
	}

	static bool StandsAt(Component part, SlotController pile, int slot)
	{
		Vector3 marker = SceneFields.Get<List<Transform>>(pile, "_slots")[slot].position;
		// Compares only x and y, since the Vector3 arguments convert to Vector2 and drop z; within
		// 1 unit counts as standing on the marker.
		return Vector2.Distance(part.transform.position, marker) < 1f;
	}

	static SlotController Rock(PizzaPassTroll troll)
	{
		return SceneFields.Get<SlotController>(troll, "discardSlots");
	}

	static SlotController Pit(PizzaPassTroll troll)
	{
		return SceneFields.Get<SlotController>(troll, "rejectSlots");
	}

	// The PUZZLE_EXIT event that reached the Data Arcade (exactly one).
	Dictionary<string, string> LoggedExit()
	{
		_logs.CodesThrough(ZMBLogEventType.PUZZLE_EXIT);
		// Assert.Single fails if no exit event was logged or if more than one was.
		return Assert.Single(_logs.Events, e => e.Code == DataArcadeLogs.Code(ZMBLogEventType.PUZZLE_EXIT)).Data;
	}

	// The intro plays through; Arno jumps down and asks for a pizza; the machine offers the five pizza toppings and no sundae.
	[Fact]
	public void TheIntroPlaysThenArnoAsksForAPizzaFromTheMachine()
	{
		Arrive(3);
		ClipLabels watch = new ClipLabels(_arno);
		// The intro keeps the machine unready for the first 4 seconds without a click, then must
		// finish within 20 more.
		Assert.False(watch.RunUntil(() => Ready, 4f));
		Assert.True(watch.RunUntil(() => Ready, 20f));
		Assert.Equal(new List<string> { "intro", "grunt", "make_me_a_pizza" }, watch.Of(_arno));
		Assert.True(_arno.Active);
		Assert.False(_willa.Active || _shyler.Active || _other.Active);
		Assert.All(_pizza, t => Assert.True(t.gameObject.activeInHierarchy));
		Assert.All(_sundae, t => Assert.False(t.gameObject.activeInHierarchy));
		// At level 0 Arno wants between 2 and 5 pizza toppings and no sundae.
		Assert.InRange(_arno.PreferedEntree.TotalToppingCount, 2, 5);
		Assert.Equal(0, _arno.PreferedEntree.sundaeToppingsFlags);
		Assert.Same(Current, _deliveryStart.GetFirstZoombiniController());
		Assert.True(HUDController.Instance.gameObject.activeSelf);
	}

	// At every level a click skips the intro; the machine shows that level's toppings for that level's trolls (practice brings 16 zoombinis).
	[Theory]
	[InlineData(0, 5, 0, 1)]
	[InlineData(1, 4, 2, 2)]
	[InlineData(2, 5, 2, 3)]
	[InlineData(3, 5, 3, 3)]
	public void AClickSkipsTheIntroAndEachLevelOffersItsToppingsForItsTrolls(int level, int pizzaCount, int sundaeCount, int trollCount)
	{
		Practice(level);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		// The 16 zoombinis are split between the intro row and the delivery start, with one
		// already brought up to deliver.
		Assert.Equal(16, _intro.CountFilledSlots() + _deliveryStart.CountFilledSlots());
		for (int i = 0; i < _pizza.Length; i++)
		{
			Assert.Equal(i < pizzaCount, _pizza[i].gameObject.activeInHierarchy);
		}
		for (int i = 0; i < _sundae.Length; i++)
		{
			Assert.Equal(i < sundaeCount, _sundae[i].gameObject.activeInHierarchy);
		}
		PizzaPassTroll[] trolls = { _arno, _willa, _shyler };
		int dealtPizza = 0;
		int dealtSundae = 0;
		for (int i = 0; i < trolls.Length; i++)
		{
			Assert.Equal(i < trollCount, trolls[i].Active);
			if (i < trollCount)
			{
				PizzaPassEntree wants = trolls[i].PreferedEntree;
				Assert.True(wants.TotalToppingCount > 0);
				// Wanted sets must not overlap: Arno 0b00011 then Willa 0b01100 passes, while
				// Willa 0b00110 would fail on shared bit 1.
				Assert.Equal(0, wants.pizzaToppingsFlags & dealtPizza);
				Assert.Equal(0, wants.sundaeToppingsFlags & dealtSundae);
				dealtPizza |= wants.pizzaToppingsFlags;
				dealtSundae |= wants.sundaeToppingsFlags;
			}
		}
		// With pizzaCount 4 the mask (1 << 4) - 1 is 15, so ~15 leaves only bits 4 and up; any
		// Cheese bit dealt would fail.
		Assert.Equal(0, dealtPizza & ~((1 << pizzaCount) - 1));
		Assert.Equal(0, dealtSundae & ~((1 << sundaeCount) - 1));

		List<PizzaPassEntreeViewSWF> hints = new List<PizzaPassEntreeViewSWF>(ModuleControllerBase.SceneRootObject.GetComponentsInChildren<PizzaPassEntreeViewSWF>());
		// Only level 3 lays out hint views, four of them, and each shows an entree that every
		// troll rejects.
		Assert.Equal(level == 3 ? 4 : 0, hints.Count);
		for (int i = 0; i < hints.Count; i++)
		{
			Assert.True(StandsAt(hints[i], _hintPile, i));
			Assert.All(trolls, t => Assert.True(PizzaPassEntree.IsWrong(t.PreferedEntree, hints[i].Entree)));
		}
	}

	// The toppings are dealt at random, then balanced on load so that every active troll wants one: a troll dealt none is the one to receive, and the load ends.
	[Fact]
	public void EveryActiveTrollIsDealtAToppingAndTheLoadEnds()
	{
		Practice(2);
		// Runs 40 loads off the test thread and waits at most 120 seconds, so a load that never
		// ends fails the test instead of blocking it.
		System.Threading.Tasks.Task loads = System.Threading.Tasks.Task.Run(() =>
		{
			for (int i = 0; i < 40; i++)
			{
				GameBoot.LoadModule(Module.PizzaPass, 0.1f);
				// Practice level 2 activates all three trolls, so each of them must be dealt at
				// least one topping on every load.
				Assert.True(_arno.GetTotalToppingCount > 0 && _willa.GetTotalToppingCount > 0 && _shyler.GetTotalToppingCount > 0);
			}
		});
		Assert.True(loads.Wait(TimeSpan.FromSeconds(120)));
	}

	// The troll whose wanted entree matches exactly accepts it and carries it to its rock; the other one rejects it; no try is counted.
	[Fact]
	public void TheTrollWhoseEntreeMatchesExactlyTakesItToItsRock()
	{
		// Level 1 activates two trolls, Arno and Willa, and shows both the pizza and the sundae
		// toggles.
		Arrive(3, 1);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ZoombiniController carrier = Current;
		ClipLabels watch = new ClipLabels(_arno, _willa);
		Assert.True(Deliver(_willa.PreferedEntree, watch));
		Assert.True(_willa.hasCorrectPizza);
		Assert.False(_arno.hasCorrectPizza);
		Assert.StartsWith("reject", watch.Of(_arno)[0]);
		Assert.StartsWith("accept", watch.Of(_willa)[0]);
		Assert.Contains("carryToRock", watch.Of(_willa));
		// A correct delivery counts no try and keeps the same carrier. The arrow stays off because
		// Arno is still unsatisfied.
		Assert.Equal(0, Tries);
		Assert.Same(carrier, Current);
		Assert.False(ArrowEnabled);
	}

	// An entree with fewer toppings than wanted: "more toppings", then "repeat" when the same one comes again; each goes to the troll's rock and counts a try.
	[Fact]
	public void ASubsetAsksForMoreAndARepeatIsNoticedBothGoToTheRock()
	{
		Arrive(3);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ClipLabels watch = new ClipLabels(_arno);
		// Read before each delivery because the second check looks the field up again and expects
		// a different pizza at rock slot 1.
		PizzaPassTrollPizza first = SceneFields.Get<PizzaPassTrollPizza>(_arno, "customEntree");
		// An empty entree is a subset of whatever Arno wants, so it asks for more toppings instead
		// of being rejected.
		Assert.True(Deliver(Entree(0), watch));
		Assert.StartsWith("more_toppings", watch.Of(_arno)[0]);
		Assert.Contains("throw_pizza", watch.Of(_arno));
		Assert.True(StandsAt(first, Rock(_arno), 0));
		Assert.Equal(1, Tries);

		PizzaPassTrollPizza second = SceneFields.Get<PizzaPassTrollPizza>(_arno, "customEntree");
		Assert.True(Deliver(Entree(0), watch));
		Assert.Contains(watch.Of(_arno), l => l.StartsWith("repeat_bad_topping"));
		Assert.True(StandsAt(second, Rock(_arno), 1));
		Assert.Equal(2, Tries);
		Assert.False(_arno.hasCorrectPizza);
	}

	// An entree with a topping each troll does not want: both reject it and the last unsatisfied troll throws it in the pit; a try is counted.
	[Fact]
	public void AnUnwantedToppingIsRejectedAndThrownInThePit()
	{
		Arrive(3, 1);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ClipLabels watch = new ClipLabels(_arno, _willa);
		PizzaPassTrollPizza thrown = SceneFields.Get<PizzaPassTrollPizza>(_willa, "customEntree");
		// Combining both wanted sets gives each troll toppings it does not want, since the sets
		// are disjoint. Willa, the last unsatisfied troll, throws it into her pit.
		PizzaPassEntree both = Entree(_arno.PreferedEntree.pizzaToppingsFlags | _willa.PreferedEntree.pizzaToppingsFlags, _arno.PreferedEntree.sundaeToppingsFlags | _willa.PreferedEntree.sundaeToppingsFlags);
		Assert.True(Deliver(both, watch));
		Assert.StartsWith("reject", watch.Of(_arno)[0]);
		Assert.StartsWith("reject", watch.Of(_willa)[0]);
		Assert.Contains("throws_pizza", watch.Of(_willa));
		Assert.True(StandsAt(thrown, Pit(_willa), 0));
		Assert.Equal(1, Tries);
		Assert.False(_arno.hasCorrectPizza || _willa.hasCorrectPizza);
	}

	// Past the tries allowed a punch sends the zoombini away and the next comes up; with all gone the puzzle fails: lose narration, the arrow lets the party leave.
	[Fact]
	public void PunchesSendTheZoombinisAwayUntilThePuzzleFails()
	{
		List<int> ids = Arrive(2);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ZoombiniController first = Current;
		ClipLabels watch = new ClipLabels(_arno);
		// Six empty deliveries provoke a punch, yet the first zoombini stays as carrier; the
		// seventh sends it away.
		for (int i = 0; i < 6; i++)
		{
			Assert.True(Deliver(Entree(0), watch));
		}
		Assert.Contains("punch1", watch.Of(_arno));
		Assert.Same(first, Current);
		Assert.True(first.gameObject.activeSelf);

		Assert.True(Deliver(Entree(0)));
		Assert.False(first.gameObject.activeSelf);
		Assert.NotNull(Current);
		Assert.NotSame(first, Current);
		Assert.False(ArrowEnabled);

		ZoombiniController second = Current;
		// Here the second zoombini is sent away after one further empty delivery, leaving none, so
		// the puzzle fails.
		Assert.True(Deliver(Entree(0)));
		Assert.False(second.gameObject.activeSelf);
		Assert.True(ArrowEnabled);
		Assert.False(Ready);
		Assert.Equal("LosePizzaPass", Narration.Playing());

		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 10f));
		UserData user = DataManager.Instance.CurrentUserData;
		// A failed party is emptied, and every id from Arrive is back in the creator party; the
		// exit log reports 2 ejected.
		Assert.Equal(0, user.currentParty.CountParty());
		Assert.All(ids, id => Assert.Contains(id, user.creatorParty.IDs));
		Dictionary<string, string> exit = LoggedExit();
		Assert.Equal(ZMBLogExitReason.ALL_EJECTED.ToString(), exit["reason"]);
		Assert.Equal("2", exit["ejectedCount"]);
	}

	// The one active troll satisfied: it eats, the party moves to the exit, the arrow is enabled and the narrator praises; leaving hands no lost ids on.
	[Fact]
	public void SatisfyingEveryTrollLetsThePartyLeave()
	{
		List<int> ids = Arrive(3);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ClipLabels watch = new ClipLabels(_arno);
		Assert.True(Deliver(_arno.PreferedEntree, watch));
		Assert.True(_arno.hasCorrectPizza);
		// After Arno is satisfied, two zoombinis stand in the exit row and the carrier stands
		// alone at the delivery exit; all three are logged as exiting.
		Assert.Equal(2, _exit.CountFilledSlots());
		Assert.Equal(1, _exitForDelivery.CountFilledSlots());
		string narration = null;
		Assert.True(watch.RunUntil(() => (narration = Narration.Playing()) != null, 5f));
		Assert.Contains(watch.Of(_arno), l => l.StartsWith("eat"));
		Assert.StartsWith("Succeed", narration);

		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 10f));
		Assert.Equal(ids, new List<int>(DataManager.Instance.CurrentUserData.currentParty.IDs));
		Dictionary<string, string> exit = LoggedExit();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), exit["reason"]);
		Assert.Equal("3", exit["exitCount"]);
	}

	// Every active troll must be satisfied before the party may leave; the puzzle then ends with all of them eating.
	[Fact]
	public void ThePuzzleEndsOnlyWhenEveryActiveTrollIsSatisfied()
	{
		Practice(2);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		ClipLabels watch = new ClipLabels(_arno, _willa, _shyler);
		// Satisfying Arno and Shyler is not enough; the arrow enables only after Willa, the third
		// active troll, is also satisfied.
		Assert.True(Deliver(_arno.PreferedEntree, watch));
		Assert.True(Deliver(_shyler.PreferedEntree, watch));
		Assert.False(ArrowEnabled);
		Assert.True(Deliver(_willa.PreferedEntree, watch));
		Assert.True(ArrowEnabled);
		// The condition is never true, so this just runs 3 seconds of frames to collect the eating
		// labels.
		watch.RunUntil(() => false, 3f);
		Assert.Contains(watch.Of(_arno), l => l.StartsWith("eat"));
		Assert.Contains("eat1", watch.Of(_willa));
		Assert.Contains("eat", watch.Of(_shyler));
		Assert.Equal(0, Tries);

		Assert.True(Hud.PressArrow());
		// Practice leaves to the map rather than the interstitial that journeys use.
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.Map), 10f));
	}

	// A zoombini lost on the way: the puzzle still completes, with the lose narration, and the lost one goes back to camp.
	[Fact]
	public void ALostZoombiniMeansTheLoseNarrationAndGoesBackToCamp()
	{
		List<int> ids = Arrive(2);
		UiClicks.ClickAnywhere();
		Assert.True(GameBoot.RunUntil(() => Ready, 4f));
		int lost = Current.Data.id;
		// Seven empty deliveries send the first zoombini away, as in the punch test; the second
		// then satisfies Arno.
		for (int i = 0; i < 7; i++)
		{
			Assert.True(Deliver(Entree(0)));
		}
		Assert.True(Deliver(_arno.PreferedEntree));
		Assert.True(ArrowEnabled);
		string narration = null;
		Assert.True(GameBoot.RunUntil(() => (narration = Narration.Playing()) != null, 5f));
		Assert.Equal("LosePizzaPass", narration);

		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 10f));
		UserData user = DataManager.Instance.CurrentUserData;
		// Only the survivor stays in the current party; the lost id returns to the creator party
		// and is logged as 1 ejected.
		Assert.Equal(new List<int> { ids.Find(id => id != lost) }, new List<int>(user.currentParty.IDs));
		Assert.Contains(lost, user.creatorParty.IDs);
		Dictionary<string, string> exit = LoggedExit();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit["reason"]);
		Assert.Equal("1", exit["ejectedCount"]);
	}

	// The logic-test screen builds the given entree from its toggles and shows whether it matches the wanted one.
	[Fact]
	public void TheLogicTestScreenShowsWhetherTheEntreeMatches()
	{
		PizzaPassLogicTest screen = new GameObject("LogicTest").AddComponent<PizzaPassLogicTest>();
		// The screen's IMGUI controls are driven by queued clicks and toggles; with both entrees
		// empty, the first test reports an exact match.
		GUILayout.QueueClick("Test");
		GameHost.RunFrames(1);
		Assert.Contains("Is Exactly Correct: True", SceneFields.Get<string>(screen, "resultText"));

		// Turning cheese on for the given entree makes it wrong and no longer an exact match.
		GUILayout.QueueToggle("hasCheese", true);
		GUILayout.QueueClick("Test");
		GameHost.RunFrames(1);
		string result = SceneFields.Get<string>(screen, "resultText");
		Assert.Contains("Given: Pizza: CHEESE", result);
		Assert.Contains("Is Exactly Correct: False", result);
		Assert.Contains("Is Wrong: True", result);

		// Turning on the same-labelled toggle with the extra argument 1 makes the two entrees
		// match exactly again.
		GUILayout.QueueToggle("hasCheese", true, 1);
		GUILayout.QueueClick("Test");
		GameHost.RunFrames(1);
		Assert.Contains("Is Exactly Correct: True", SceneFields.Get<string>(screen, "resultText"));
	}
}
