using System;
using System.Collections.Generic;
using pumpkin.events;
using UnityEngine;
using Xunit;

/// <summary>
/// Seats are numbered row by row in a 4x4 grid, so seat i sits in row i / 4 and column i % 4. A
/// seat's log location is GRID(i + 1), so seat 1 is logged as "GRID2".
/// </summary>
public class FerryboatTests : IDisposable
{
	// the dragged zoombini hangs this far below the pointer
	const float Lift = 225f;
	const int Columns = 4;
	const int Rows = 4;
	/// <summary>
	/// Lies inside the "Dock" target, which spans x -1000 to -200 and y -600 to -100 (centre
	/// -600,-350, size 800x500). Dropping here puts a zoombini in the loose dock group and not in
	/// the row.
	/// </summary>
	static readonly Vector3 DockPoint = new Vector3(-500f, -200f, 0f);

	readonly GameBoot _boot = new GameBoot();
	readonly List<BoatConfiguration> _configs = new List<BoatConfiguration>();
	readonly Dictionary<int, ZoombiniController> _byId = new Dictionary<int, ZoombiniController>();
	DataArcadeLogs _logs;
	DestinationGroup _intro;
	DestinationGroup _dock;
	GameObject _boat;
	CaptainAnimationController _captain;
	SortedEntityAnimationController _splash;
	ClipLabels _watch;
	string _captainLabel;
	readonly List<string> _exceptions = new List<string>();

	public FerryboatTests()
	{
		// Subscribed before anything boots, so errors raised while the module loads are caught
		// too.
		Application.logMessageReceived += OnLog;
		GameBoot.RegisterModule(Module.Ferryboat, BuildScene);
	}

	// The builder does not outlive the tests of this file (the engine keeps builders); no game code may have thrown.
	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		GameBoot.RegisterModule(Module.Ferryboat, delegate() { });
		if (_logs != null)
		{
			_logs.Dispose();
		}
		_boot.Dispose();
		// Asserted last, so the cleanup above still runs when game code has logged an error.
		Assert.Empty(_exceptions);
	}

	void OnLog(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Exception || type == LogType.Error)
		{
			_exceptions.Add(message + "\n" + stackTrace);
		}
	}

	// The dock with its row (20 slots: 17-19 are the landing spots), the loose dock group and the "Dock" drop target;
	// the boat holding one configuration per level: a 4x4 grid of seats whose neighbours are the seats beside, above and below.
	void BuildScene()
	{
		// Each configuration's index must equal its level (Seats and SeatGroup look it up by
		// CurrentPuzzleLevel). Clearing keeps that true if the scene is built again.
		_configs.Clear();
		GameObject root = GameBoot.At("Ferryboat", Vector3.zero);
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-950f, -450f, 0f), 40f, 20));
		_dock = DropTargets.Group("OtherOnDock", null, DropTargets.Row(new Vector3(-950f, -350f, 0f), 40f, 16));
		DropTargets.Add<DropTargetController>("Dock", new Vector3(-600f, -350f, 0f), new Vector2(800f, 500f));
		_boat = GameBoot.At("Boat", new Vector3(350f, 50f, 0f), root.transform);
		for (int level = 0; level < 4; level++)
		{
			_configs.Add(Configuration(level));
		}
		_captain = ClipParts.Add<CaptainAnimationController>("Captain", new Vector3(800f, 300f, 0f), _boat.transform);
		_splash = ClipParts.Add<SortedEntityAnimationController>("Splash", new Vector3(300f, -450f, 0f));

		FerryboatController c = root.AddComponent<FerryboatController>();
		SceneFields.Set(c, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1100f, -450f, 0f)));
		SceneFields.Set(c, "_introDestinationGroup", _intro);
		SceneFields.Set(c, "_otherZoombinisOnDock", _dock);
		SceneFields.Set(c, "_boatConfigurations", _configs);
		SceneFields.Set(c, "_ripplesAnimation", ClipParts.Add<SortedEntityAnimationController>("Ripples", Vector3.zero, _boat.transform));
		SceneFields.Set(c, "_backgroundRipplesAnimations", ClipParts.Add<SortedEntityAnimationController>("BackgroundRipples", Vector3.zero));
		SceneFields.Set(c, "_captain", _captain);
		SceneFields.Set(c, "_splashAnimation", _splash);
		SceneFields.Set(c, "_shorePoint", GameBoot.At("Shore", new Vector3(700f, -600f, 0f)));
		SceneFields.Set(c, "_exitPoint", GameBoot.At("Exit", new Vector3(1000f, -600f, 0f)));
		SceneFields.Set(c, "_fishingStartPoint", GameBoot.At("FishingStart", new Vector3(-100f, -700f, 0f)));
		SceneFields.Set(c, "_fishingMidPoint", GameBoot.At("FishingMid", new Vector3(-300f, -200f, 0f)));
		SceneFields.Set(c, "_boatContainer", _boat);
	}

	BoatConfiguration Configuration(int level)
	{
		// The configuration is parented to the boat, so its seats and the zoombinis seated on them
		// travel with the boat.
		BoatConfiguration config = GameBoot.At("Configuration" + level, _boat.transform.position, _boat.transform).AddComponent<BoatConfiguration>();
		Vector3[] spots = new Vector3[Columns * Rows];
		for (int i = 0; i < spots.Length; i++)
		{
			spots[i] = SeatPosition(i);
		}
		config.destinationGroup = DropTargets.Group("Seats" + level, null, spots);
		config.destinationGroup.transform.SetParent(config.transform);
		config.seats = new List<SeatAnimationController>();
		for (int i = 0; i < spots.Length; i++)
		{
			GameObject marker = config.destinationGroup.SlotAtIndex(i).marker;
			marker.layer = LayerMask.NameToLayer("DropTarget");
			// An 80x80 box on seats 100 apart leaves a gap between neighbouring targets, so a drop
			// can hit only one seat.
			marker.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
			marker.AddComponent<DropTargetController>();
			BoatSpotMarker spot = marker.AddComponent<BoatSpotMarker>();
			spot.index = i;
			// Offset by one: seat 0 is logged as GRID1 and seat 2 as GRID3, hence reasons like
			// "Mismatch_Grid1_Grid3".
			spot.dataArcadeLocationID = i + 1;
			spot.adjacentIndices = new List<int>();
			// Only orthogonal neighbours count, with no wrapping. For example, seat 5 (row 1,
			// column 1) gets 4, 6, 1 and 9, and seat 0 gets only 1 and 4.
			int row = i / Columns;
			int column = i % Columns;
			if (column > 0) spot.adjacentIndices.Add(i - 1);
			if (column < Columns - 1) spot.adjacentIndices.Add(i + 1);
			if (row > 0) spot.adjacentIndices.Add(i - Columns);
			if (row < Rows - 1) spot.adjacentIndices.Add(i + Columns);
			config.seats.Add(ClipParts.Add<SeatAnimationController>("Seat" + i, spots[i], config.transform));
		}
		return config;
	}

	static Vector3 SeatPosition(int seat)
	{
		// Gives world positions with the boat at its start. Seat 5 is at (300, 100) and seat 0 at
		// (200, 200); once the boat has moved, add its travel.
		return new Vector3(200f + 100f * (seat % Columns), 200f - 100f * (seat / Columns), 0f);
	}

	// A journey party on path 1 (Ferryboat first) at the given level, arrived and walked in until the player may drag.
	List<int> Arrive(List<Zoombini> party, int level = 0)
	{
		_logs = new DataArcadeLogs();
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		List<int> ids = JourneyParty.Set(party, 1, 0, level);
		GameBoot.LoadModule(Module.Ferryboat);
		return Ready(ids);
	}

	void Practice()
	{
		_logs = new DataArcadeLogs();
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		// Practice gives no party. The module makes its own, so the ids come from the row after
		// loading.
		DataManager.Instance.CurrentPuzzleMode = PuzzleMode.PRACTICE;
		GameBoot.LoadModule(Module.Ferryboat);
		Ready(_intro.GetIdsForAll());
	}

	List<int> Ready(List<int> ids)
	{
		// Every zoombini in the row is registered before the wait, so AllDraggable covers the
		// whole party.
		foreach (MultipartBodyController body in _intro.GetControllersForAll())
		{
			_byId[body.Data.id] = (ZoombiniController)body;
		}
		// Must come after LoadModule, because Seats reads the current level to pick which boat's
		// seats to watch.
		List<EntityAnimationController> parts = new List<EntityAnimationController>(Seats);
		parts.Add(_captain);
		parts.Add(_splash);
		_watch = new ClipLabels(parts.ToArray());
		Assert.True(Run(() => AllDraggable(), 15f));
		return ids;
	}

	bool AllDraggable()
	{
		foreach (ZoombiniController zc in _byId.Values)
		{
			if (!zc.Draggable)
			{
				return false;
			}
		}
		return true;
	}

	List<SeatAnimationController> Seats
	{
		// Valid only once a level is set, and only for levels 0 to 3, the configurations built.
		get { return _configs[DataManager.Instance.CurrentPuzzleLevel].seats; }
	}

	DestinationGroup SeatGroup
	{
		get { return _configs[DataManager.Instance.CurrentPuzzleLevel].destinationGroup; }
	}

	DropTargetController SeatTarget(int seat)
	{
		return SeatGroup.SlotAtIndex(seat).marker.GetComponent<DropTargetController>();
	}

	// Runs frames until done() holds; meanwhile the captain's art sends the event its timeline holds, once each time
	// the label plays: EjectEvent in the eject, FlingEvent in the fish-out, PushOffEvent in the exit.
	bool Run(Func<bool> done, float seconds)
	{
		return _watch.RunUntil(delegate()
		{
			string label = _captain.Clip.currentLabel;
			// Only a change of label sends an event, so a label held over many frames sends its
			// event once. A null label sends nothing but still resets the tracking.
			if (label != _captainLabel)
			{
				_captainLabel = label;
				string art = label == null ? null : label.StartsWith("eject") ? "EjectEvent" : label == "fish_ZMB_out" ? "FlingEvent" : label == "exit" ? "PushOffEvent" : null;
				if (art != null)
				{
					_captain.Clip.dispatchEvent(new CEvent(art));
				}
			}
			return done();
		}, seconds);
	}

	// Runs frames until the next module (the map interstitial, on a journey) has loaded; the scene's art is gone by then.
	static bool Leaves(float seconds)
	{
		// Bounded to ceil(seconds / FRAME_TIME) frames, and stops early as soon as the map
		// interstitial is loaded.
		for (int i = 0; i < Mathf.CeilToInt(seconds / GameHost.FRAME_TIME) && Application.loadedLevelName != GameBoot.Scene(Module.MapInterstitial); i++)
		{
			GameHost.RunFrames(1);
		}
		return Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial);
	}

	void Seat(int id, int seat)
	{
		// The pointer goes Lift above the seat, so the zoombini hanging below it is dropped onto
		// the seat.
		ZoombiniParts.DragTo(_byId[id], SeatPosition(seat) + new Vector3(0f, Lift, 0f));
	}

	// Seats the zoombini and waits until the captain has answered and the player may drag again.
	void SeatAccepted(int id, int seat)
	{
		Seat(id, seat);
		// Also waits for the captain to finish, so his answer to this seat is recorded before the
		// next drag.
		Assert.True(Run(() => AllDraggable() && !_captain.IsPlaying, 5f));
	}

	// The data of the events of this type that reached the Data Arcade, waiting until at least `count` have arrived.
	List<Dictionary<string, string>> Logged(ZMBLogEventType type, int count = 1)
	{
		List<Dictionary<string, string>> found = new List<Dictionary<string, string>>();
		DataArcadeLogs.RunUntil(delegate()
		{
			// The whole event list is re-read each time. If the wait runs out, fewer than `count`
			// come back and the caller's index or Single fails.
			found = _logs.Events.FindAll(e => e.Code == DataArcadeLogs.Code(type)).ConvertAll(e => e.Data);
			return found.Count >= count;
		});
		return found;
	}

	// Seven that all share hair, and one that shares no trait with any of them.
	static List<Zoombini> Party()
	{
		List<Zoombini> party = new List<Zoombini>();
		// Trait value 1 is left out here, so the eighth member (all 1s, hair 1 rather than 0) can
		// share nothing with the seven.
		int[] traits = { 0, 2, 3, 4 };
		for (int i = 0; i < 7; i++)
		{
			party.Add(ZoombiniParts.Make(0, traits[i % 4], traits[(i + 1) % 4], traits[(i / 2) % 4], -1));
		}
		party.Add(ZoombiniParts.Make(1, 1, 1, 1, -1));
		return party;
	}

	static bool At(Component part, Vector3 point)
	{
		// Compares x and y only, within one unit; z is ignored.
		return Vector2.Distance(part.transform.position, point) < 1f;
	}

	// Seated beside a neighbour that shares a trait, the zoombini stays; its seat takes no more drops and the arrow is enabled.
	[Fact]
	public void AZoombiniSharingATraitWithItsNeighbourStaysSeated()
	{
		List<int> ids = Arrive(Party());
		Assert.False(Hud.Button("Arrow").interactable);
		SeatAccepted(ids[0], 0);
		SeatAccepted(ids[1], 1);
		Assert.Same(_byId[ids[0]], SeatGroup.GetControllerAtIndex(0));
		Assert.Same(_byId[ids[1]], SeatGroup.GetControllerAtIndex(1));
		Assert.True(At(_byId[ids[1]], SeatPosition(1)));
		Assert.False(_intro.Contains(_byId[ids[1]]));
		Assert.False(SeatTarget(1).DropEnabled);
		Assert.True(SeatTarget(2).DropEnabled);
		Assert.True(Hud.Button("Arrow").interactable);
		Assert.Equal("accept1", _watch.Of(_captain)[_watch.Of(_captain).Count - 1]);
		// Index 1 is the second acceptance, the one into seat 1, logged as GRID2.
		Dictionary<string, string> accepted = Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED, 2)[1];
		Assert.Equal("GRID2", accepted["location"]);
		Assert.Equal(ZMBLogLocation.PUZZLE_START_AREA.ToString(), accepted["previousLocation"]);
	}

	// Any one trait shared will do, whichever it is, but with every seated neighbour; the level's own boat is the one shown.
	[Fact]
	public void EveryNeighbourMustShareOneTraitWhicheverItIs()
	{
		List<Zoombini> party = new List<Zoombini>
		{
			ZoombiniParts.Make(0, 0, 0, 0, -1),
			ZoombiniParts.Make(1, 0, 1, 1, -1),
			ZoombiniParts.Make(2, 2, 1, 2, -1),
			ZoombiniParts.Make(3, 3, 3, 2, -1),
			ZoombiniParts.Make(0, 4, 4, 4, -1),
			ZoombiniParts.Make(4, 4, 4, 3, -1)
		};
		List<int> ids = Arrive(party, 2);
		for (int level = 0; level < 4; level++)
		{
			// Only the boat of the party's level is shown; the other three configurations are
			// inactive.
			Assert.Equal(level == 2, _configs[level].gameObject.activeSelf);
		}
		// eyes with seat 0, nose with seat 1, feet with seat 2, hair with seat 0
		SeatAccepted(ids[0], 0);
		SeatAccepted(ids[1], 1);
		SeatAccepted(ids[2], 2);
		SeatAccepted(ids[3], 3);
		SeatAccepted(ids[4], 4);
		Assert.Equal(5, SeatGroup.CountFilledSlots());
		// shares eyes and nose with seat 4 but nothing with seat 1
		Seat(ids[5], 5);
		Assert.True(Run(() => _intro.Contains(_byId[ids[5]]) && AllDraggable(), 30f));
		Assert.Equal(5, SeatGroup.CountFilledSlots());
		// Seat 5's seated neighbours are 4 and 1. Only seat 1 (GRID2) shares nothing, so it alone
		// is named.
		Assert.Equal("Mismatch_Grid2", Assert.Single(Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED))["reason"]);
		Assert.Equal(5, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED, 5).Count);
	}

	// The captain cheers the first seated zoombini, then again only after three or four more are seated.
	[Fact]
	public void TheCaptainCheersTheFirstThenEveryFewSeated()
	{
		List<int> ids = Arrive(Party());
		List<int> cheeredAt = new List<int>();
		for (int i = 0; i < 7; i++)
		{
			int before = _watch.Of(_captain).Count;
			SeatAccepted(ids[i], i);
			List<string> said = _watch.Of(_captain).GetRange(before, _watch.Of(_captain).Count - before);
			if (said.Count > 0)
			{
				Assert.Contains(Assert.Single(said), i == 0 ? new[] { "accept1" } : new[] { "accept2", "complete1" });
				cheeredAt.Add(i);
			}
		}
		Assert.Equal(2, cheeredAt.Count);
		Assert.Equal(0, cheeredAt[0]);
		Assert.InRange(cheeredAt[1], 4, 5);
		Assert.Equal(7, SeatGroup.CountFilledSlots());
	}

	// One sharing no trait with a seated neighbour is ejected by the captain and comes back to the dock; the reject names the mismatched seats.
	[Fact]
	public void AMismatchIsEjectedByTheCaptainAndComesBack()
	{
		List<int> ids = Arrive(Party());
		SeatAccepted(ids[0], 0);
		// Seat 1 then has two seated neighbours (0 and 2), and the odd one shares nothing with
		// either. That is why both appear in the reason.
		SeatAccepted(ids[1], 2);
		ZoombiniController odd = _byId[ids[7]];
		Seat(ids[7], 1);
		// The drop is taken from the player as soon as it lands; dragging returns only once it is
		// back in the row.
		Assert.False(odd.Draggable);
		Assert.True(Run(() => odd.Draggable && _intro.Contains(odd) && !odd.Walking, 30f));
		Assert.Contains(_watch.Of(_captain), l => l.StartsWith("reject"));
		Assert.Contains(_watch.Of(_captain), l => l.StartsWith("eject"));
		Assert.Contains(_watch.Of(Seats[1])[0], new[] { "eject1", "eject2" });
		Assert.Null(SeatGroup.GetControllerAtIndex(1));
		Assert.True(SeatTarget(1).DropEnabled);
		Assert.True(At(odd, _intro.GetSlotPosition(_intro.GetIndexOfController(odd))));
		Assert.Equal(2, SeatGroup.CountFilledSlots());
		Dictionary<string, string> rejected = Assert.Single(Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED));
		Assert.Equal("Mismatch_Grid1_Grid3", rejected["reason"]);
		Assert.Equal("GRID2", rejected["location"]);
		Assert.Equal(odd.Data.ToDataArcadeString(), rejected["objectID"]);
	}

	// The three ways back: the seat throws it onto the dock (it lands in an open slot), into the water (splash, it walks round
	// from the shore to slot 18 or 19) or the captain fishes it out with the rod (slot 17 or 19).
	[Fact]
	public void AnEjectedZoombiniComesBackByTheDockTheWaterOrTheFishingRod()
	{
		List<int> ids = Arrive(Party());
		// Seeded after arrival, so the random choice of way back repeats from run to run. Sixty
		// tries are the limit for meeting all three.
		UnityEngine.Random.InitState(15);
		SeatAccepted(ids[0], 0);
		ZoombiniController odd = _byId[ids[7]];
		HashSet<string> ways = new HashSet<string>();
		for (int tries = 0; tries < 60 && ways.Count < 3; tries++)
		{
			int captainBefore = _watch.Of(_captain).Count;
			int seatBefore = _watch.Of(Seats[1]).Count;
			int splashBefore = _watch.Of(_splash).Count;
			Seat(ids[7], 1);
			Assert.True(Run(() => odd.Draggable && _intro.Contains(odd) && !odd.Walking && !_captain.IsPlaying, 30f));
			List<string> captain = _watch.Of(_captain).GetRange(captainBefore, _watch.Of(_captain).Count - captainBefore);
			// The seat's first label since this drop: eject1 throws to the dock or the rod, eject2
			// into the water.
			string seatLabel = _watch.Of(Seats[1])[seatBefore];
			bool splashed = _watch.Of(_splash).Count > splashBefore;
			int slot = _intro.GetIndexOfController(odd);
			Assert.True(At(odd, _intro.GetSlotPosition(slot)));
			if (captain.Contains("fish_ZMB_out"))
			{
				ways.Add("rod");
				Assert.Contains(slot, new[] { 17, 19 });
				Assert.Equal("eject1", seatLabel);
				Assert.False(splashed);
			}
			else if (splashed)
			{
				ways.Add("water");
				Assert.Contains(slot, new[] { 18, 19 });
				Assert.Equal("eject2", seatLabel);
				Assert.Contains(captain, l => l.StartsWith("zmb_splash_followUp"));
			}
			else
			{
				ways.Add("dock");
				Assert.Equal("eject1", seatLabel);
			}
			Assert.Null(SeatGroup.GetControllerAtIndex(1));
		}
		Assert.Equal(3, ways.Count);
	}

	// A seated zoombini taken back to the dock frees its seat; with no one seated the arrow is disabled again.
	[Fact]
	public void ASeatedZoombiniTakenBackToTheDockFreesItsSeat()
	{
		List<int> ids = Arrive(Party());
		SeatAccepted(ids[0], 5);
		Assert.False(SeatTarget(5).DropEnabled);
		ZoombiniController zc = _byId[ids[0]];
		// Lands in the loose dock group, not the row, because DockPoint lies inside the "Dock"
		// target.
		ZoombiniParts.DragTo(zc, DockPoint + new Vector3(0f, Lift, 0f));
		Assert.True(_dock.Contains(zc));
		Assert.Null(SeatGroup.GetControllerAtIndex(5));
		Assert.True(SeatTarget(5).DropEnabled);
		Assert.True(At(zc, DockPoint));
		Assert.False(Hud.Button("Arrow").interactable);
		// The first lift was from the starting row; the second is the one off the seat.
		Dictionary<string, string> lift = Logged(ZMBLogEventType.LIFT_OBJECT, 2)[1];
		Assert.StartsWith("GRID", lift["location"]);
		Dictionary<string, string> drop = Logged(ZMBLogEventType.DROP_OBJECT, 2)[1];
		Assert.Equal(ZMBLogLocation.PUZZLE_START_AREA.ToString(), drop["location"]);

		// then seated again: the freed seat takes it
		SeatAccepted(ids[0], 5);
		Assert.False(_dock.Contains(zc));
		Assert.Same(zc, SeatGroup.GetControllerAtIndex(5));
	}

	// A seated zoombini dropped on no target goes back to an open slot of the dock's row.
	[Fact]
	public void ASeatedZoombiniDroppedOnNothingReturnsToTheRow()
	{
		List<int> ids = Arrive(Party());
		SeatAccepted(ids[0], 0);
		ZoombiniController zc = _byId[ids[0]];
		// With the zoombini Lift below the pointer, it lands at (0, 375), outside every seat box
		// and the "Dock" target.
		ZoombiniParts.DragTo(zc, new Vector3(0f, 600f, 0f));
		Assert.Equal(0, SeatGroup.CountFilledSlots());
		Assert.True(_intro.Contains(zc));
		Assert.True(At(zc, _intro.GetSlotPosition(_intro.GetIndexOfController(zc))));
		Assert.True(SeatTarget(0).DropEnabled);
	}

	// The arrow: the captain pushes off, the seated ones sail with the boat and those left on the dock go back to camp.
	[Fact]
	public void TheArrowSailsTheSeatedAndLeavesTheRestOnTheDock()
	{
		List<int> ids = Arrive(Party());
		SeatAccepted(ids[0], 0);
		SeatAccepted(ids[1], 1);
		SeatAccepted(ids[2], 4);
		ZoombiniParts.DragTo(_byId[ids[3]], DockPoint + new Vector3(0f, Lift, 0f));
		Vector3 boatStart = _boat.transform.position;
		Assert.True(Hud.PressArrow());
		// Pressing the arrow takes dragging away from those left on the dock as well.
		Assert.False(_byId[ids[4]].Draggable);
		Assert.True(Run(() => _boat.transform.position.x > boatStart.x, 5f));
		Assert.Equal("exit", _watch.Of(_captain)[_watch.Of(_captain).Count - 1]);
		Assert.Same(_boat.transform, _byId[ids[0]].transform.parent);
		// The seated are children of the boat, so they keep their seat offsets while it sails.
		Assert.True(At(_byId[ids[1]], SeatPosition(1) + (_boat.transform.position - boatStart)));
		Assert.True(At(_byId[ids[5]], _intro.GetSlotPosition(5)));

		Assert.True(Leaves(10f));
		UserData user = DataManager.Instance.CurrentUserData;
		// Exactly the seated ones, in the order they were seated.
		Assert.Equal(new List<int> { ids[0], ids[1], ids[2] }, new List<int>(user.currentParty.IDs));
		for (int i = 3; i < ids.Count; i++)
		{
			Assert.Contains(ids[i], user.shelterRockParty.IDs);
		}
		Dictionary<string, string> exit = Assert.Single(Logged(ZMBLogEventType.PUZZLE_EXIT));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit["reason"]);
		// Eight in the party: three sailed and five were left (one put on the dock and four never
		// moved).
		Assert.Equal("3", exit["exitCount"]);
		Assert.Equal("5", exit["leftBehindCount"]);
	}

	// Pressed while a zoombini is being ejected, the arrow waits until it is back on the dock; pressed again it leaves at once.
	[Fact]
	public void TheArrowWaitsForAnEjectionAndASecondPressLeavesAtOnce()
	{
		List<int> ids = Arrive(Party());
		SeatAccepted(ids[0], 0);
		ZoombiniController odd = _byId[ids[7]];
		Seat(ids[7], 1);
		Assert.True(Hud.PressArrow());
		Assert.True(Run(() => _watch.Of(_captain).Contains("exit"), 30f));
		Assert.True(_intro.Contains(odd) || _dock.Contains(odd));
		// Even after the exit animation, the first press has not left the scene yet.
		Assert.Equal(GameBoot.Scene(Module.Ferryboat), Application.loadedLevelName);
		Assert.True(Hud.PressArrow());
		Assert.True(Leaves(2f));
		Assert.Equal(new List<int> { ids[0] }, new List<int>(DataManager.Instance.CurrentUserData.currentParty.IDs));
	}

	// Left idle too long, the captain calls out; the player's press starts the wait again.
	[Fact]
	public void WaitingTooLongMakesTheCaptainCallOut()
	{
		Arrive(Party());
		Assert.True(Run(() => !_captain.IsPlaying, 10f));
		int before = _watch.Of(_captain).Count;
		Assert.False(Run(() => _watch.Of(_captain).Count > before, 10f));
		// A single frame of press and release counts as player input.
		Input.SetMouseButton(0, true);
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		// No call comes within 19 s of the press but one does within 2 s after. So the wait
		// restarts and runs about 19 to 21 s; without the restart, the 10 s already idle would
		// bring the call sooner.
		Assert.False(Run(() => _watch.Of(_captain).Count > before, 19f));
		Assert.True(Run(() => _watch.Of(_captain).Count > before, 2f));
		Assert.StartsWith("waitingTooLong", _watch.Of(_captain)[before]);
	}

	// Quitting to the map in practice logs LOCATION_QUIT with everyone left behind.
	[Fact]
	public void QuittingPracticeLogsALocationQuit()
	{
		Practice();
		Assert.True(UiClicks.Click(Hud.Button("Map")));
		Dictionary<string, string> quit = Assert.Single(Logged(ZMBLogEventType.LOCATION_QUIT));
		// Practice makes a party of 16, and none were seated.
		Assert.Equal("16", quit["numLeftBehind"]);
	}

	// Quitting a journey with everyone seated logs an exit with all moved instead.
	[Fact]
	public void QuittingAJourneyWithAllSeatedLogsAnExit()
	{
		// The first two of Party() share hair, so they can sit side by side.
		List<int> ids = Arrive(Party().GetRange(0, 2));
		SeatAccepted(ids[0], 0);
		SeatAccepted(ids[1], 1);
		Assert.True(UiClicks.Click(Hud.Button("Map")));
		// Button 0 of the abandon dialog is the one that leaves the puzzle.
		Assert.True(UiClicks.ClickDialogButton(SceneFields.Get<DialogBoxController>(MainController.Instance, "_abandonDialog"), 0));
		Dictionary<string, string> exit = Assert.Single(Logged(ZMBLogEventType.PUZZLE_EXIT));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), exit["reason"]);
		Assert.Equal("2", exit["exitCount"]);
		// With everyone seated, quitting counts as a finished puzzle rather than a quit.
		Assert.Empty(_logs.Events.FindAll(e => e.Code == DataArcadeLogs.Code(ZMBLogEventType.LOCATION_QUIT)));
	}
}
