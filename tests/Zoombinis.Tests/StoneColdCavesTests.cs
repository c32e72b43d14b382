/*
 * Runs the Stone Cold Caves puzzle in a four-lane test scene and checks passing, refusing, the
 * cave-in and leaving. The constructor hands BuildScene to GameBoot for the caves module, and the
 * tests then enter the scene through Arrive. BuildScene fills the lane list and the troll, path
 * and cave-in fields, and the tests read those fields afterwards. Each test drops zoombinis on a
 * lane's drop target and watches the trolls' gatekeepers, animation labels, narration and the
 * Arrow button. The last steps check which party list on the current user each zoombini id ends up
 * in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoneColdCavesTests : IDisposable
{
	// a reject point scatters the zoombini up to 41 units each way
	const float Scatter = 60f;

	/// <summary>
	/// One path's pieces. The first troll is always a height troll (_upper or _lower) and the
	/// second a side troll (_left or _right), as AddLane is called, and a zoombini enters the cave
	/// only if both gatekeepers accept it.
	/// </summary>
	class Lane
	{
		public CavesDropTargetController drop;
		public DestinationGroup cave;
		public DestinationGroup exit;
		public Transform rejectPoint;
		public CaveTrollController first;
		public CaveTrollController second;
	}

	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// Holds the lanes in AddLane order (UpperLeft, LowerLeft, LowerRight, UpperRight); List.Find
	/// in LaneFor and the tests returns the earliest match in this order.
	/// </summary>
	readonly List<Lane> _lanes = new List<Lane>();
	DestinationGroup _intro;
	CaveTrollController _upper;
	CaveTrollController _lower;
	CaveTrollController _left;
	CaveTrollController _right;
	CaveInAnimationController _caveIn;
	/// <summary>
	/// One path clip shared by all four trolls; the refusal test reads its current label to follow
	/// the reject roll.
	/// </summary>
	PathAnimationController _paths;

	public StoneColdCavesTests()
	{
		// Every test gets a fresh instance and GameBoot, so the builder is registered again for
		// each test and torn down in Dispose.
		GameBoot.RegisterModule(Module.StoneColdCaves, BuildScene);
	}

	public void Dispose()
	{
		_boot.Dispose();
	}

	// Four lanes side by side: from the drop target up, right past the first and the second troll's trigger, then up into the cave.
	void BuildScene()
	{
		// Cleared so that building the scene again does not add a second set of four lanes.
		_lanes.Clear();
		GameObject root = GameBoot.At("StoneColdCaves", Vector3.zero);
		// The intro row has 16 places, matching the largest party the tests bring (Party(16)), and
		// it has no walking path.
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-1300f, -800f, 0f), 40f, 16));
		// This has to come before the Troll calls, because each troll takes _paths when it is
		// built.
		_paths = ClipParts.Add<PathAnimationController>("Paths", Vector3.zero);
		_caveIn = ClipParts.Add<CaveInAnimationController>("CaveIn", Vector3.zero);
		_upper = Troll<CavesOnyxAnimationController>("Onyx");
		_lower = Troll<CavesFerrousAnimationController>("Ferrous");
		_left = Troll<CavesCrystalAnimationController>("Crystal");
		_right = Troll<CavesIgnorameousAnimationController>("Ignorameous");
		// Every height troll is paired once with every side troll, so each of the four accept and
		// refuse combinations has exactly one lane. The reject path names follow path1 to path4 in
		// this order.
		Lane upperLeft = AddLane("UpperLeft", -1000f, _upper, _left, "path2");
		Lane lowerLeft = AddLane("LowerLeft", -500f, _lower, _left, "path3");
		Lane lowerRight = AddLane("LowerRight", 0f, _lower, _right, "path4");
		Lane upperRight = AddLane("UpperRight", 500f, _upper, _right, "path1");
		// only its bounds are read (the drag area): it takes no part in the physics
		GameObject bounds = GameBoot.At("DragBounds", Vector3.zero);
		BoxCollider2D area = bounds.AddComponent<BoxCollider2D>();
		area.size = new Vector2(4000f, 3000f);
		area.enabled = false;

		// Private controller fields are set by name through SceneFields, while the four reject
		// points are public fields and are set directly.
		StoneColdCavesController c = root.AddComponent<StoneColdCavesController>();
		SceneFields.Set(c, "_upperLeftCaveDestinationGroup", upperLeft.cave);
		SceneFields.Set(c, "_lowerLeftCaveDestinationGroup", lowerLeft.cave);
		SceneFields.Set(c, "_lowerRightCaveDestinationGroup", lowerRight.cave);
		SceneFields.Set(c, "_upperRightCaveDestinationGroup", upperRight.cave);
		SceneFields.Set(c, "_upperLeftExitDestinationGroup", upperLeft.exit);
		SceneFields.Set(c, "_lowerLeftExitDestinationGroup", lowerLeft.exit);
		SceneFields.Set(c, "_lowerRightExitDestinationGroup", lowerRight.exit);
		SceneFields.Set(c, "_upperRightExitDestinationGroup", upperRight.exit);
		SceneFields.Set(c, "_leftUpperPathDropTarget", upperLeft.drop);
		SceneFields.Set(c, "_leftLowerPathDropTarget", lowerLeft.drop);
		SceneFields.Set(c, "_rightLowerPathDropTarget", lowerRight.drop);
		SceneFields.Set(c, "_rightUpperPathDropTarget", upperRight.drop);
		c._upperLeftRejectPoint = upperLeft.rejectPoint;
		c._lowerLeftRejectPoint = lowerLeft.rejectPoint;
		c._lowerRightRejectPoint = lowerRight.rejectPoint;
		c._upperRightRejectPoint = upperRight.rejectPoint;
		SceneFields.Set(c, "_upperTrollController", _upper);
		SceneFields.Set(c, "_lowerTrollController", _lower);
		SceneFields.Set(c, "_leftTrollController", _left);
		SceneFields.Set(c, "_rightTrollController", _right);
		SceneFields.Set(c, "_caveInAnimationController", _caveIn);
		SceneFields.Set(c, "_introGroup", _intro);
		// The spawn point sits 200 units left of the first intro slot on the same row.
		SceneFields.Set(c, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1500f, -800f, 0f)));
		SceneFields.Set(c, "_zoombiniRestrictBounds", bounds);
	}

	/// <summary>
	/// Adds a troll animation controller of type T, links a CustomZoombiniAnimationSync back to it,
	/// and gives it the shared path clip. It returns a CaveTrollController on the same GameObject,
	/// so GetComponent&lt;CaveTrollAnimationController&gt; on any troll finds the T here.
	/// </summary>
	CaveTrollController Troll<T>(string name) where T : CaveTrollAnimationController
	{
		T troll = ClipParts.Add<T>(name, Vector3.zero);
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		SceneFields.Set(sync, "_animationController", troll);
		troll._customZoombiniAnimationSync = sync;
		troll._pathAnimationController = _paths;
		return troll.gameObject.AddComponent<CaveTrollController>();
	}

	/// <summary>
	/// Adds one 20×20 trigger at world point 'at'. The offset is relative to the troll, and every
	/// troll is at the origin. Each troll serves two lanes and so gets two triggers; for example,
	/// _upper gets one at (-940, 205) for UpperLeft and one at (560, 205) for UpperRight.
	/// </summary>
	static void Trigger(CaveTrollController troll, Vector3 at)
	{
		BoxCollider2D trigger = troll.gameObject.AddComponent<BoxCollider2D>();
		trigger.isTrigger = true;
		trigger.size = new Vector2(20f, 20f);
		trigger.offset = at - troll.transform.position;
	}

	Lane AddLane(string name, float x, CaveTrollController first, CaveTrollController second, string rejectPath)
	{
		Lane lane = new Lane();
		lane.first = first;
		lane.second = second;
		// The walk runs up 150 from (x, 0), then right 300, then up to (x+300, 900). The trolls'
		// triggers lie near the right-hand stretch, at x+60 and x+200.
		DropTargets.Path(name + "Walk", new Vector3(x, 0f, 0f), new Vector3(x, 150f, 0f), new Vector3(x + 300f, 150f, 0f), new Vector3(x + 300f, 900f, 0f));
		DropTargets.Path(name + "Out", new Vector3(x + 300f, 1000f, 0f), new Vector3(x + 300f, 1300f, 0f));
		// The cave row starts at (x+200, 950), just past the walk's end at y 900. The exit row at
		// y 1400 lies beyond the Out path, which ends at y 1300.
		lane.cave = DropTargets.Group(name + "Cave", name + "Walk", DropTargets.Row(new Vector3(x + 200f, 950f, 0f), 20f, 6));
		lane.exit = DropTargets.Group(name + "Exit", name + "Out", DropTargets.Row(new Vector3(x + 200f, 1400f, 0f), 20f, 6));
		// The reject point is 150 right of the lane and 425 below its drop target, far enough that
		// the refusal test can see the zoombini drop more than 100 units.
		lane.rejectPoint = GameBoot.At(name + "Reject", new Vector3(x + 150f, -500f, 0f)).transform;
		lane.drop = DropTargets.Add<CavesDropTargetController>(name + "Drop", new Vector3(x, -75f, 0f), new Vector2(60f, 100f));
		lane.drop._destinationGroup = lane.cave;
		lane.drop._firstTroll = first.GetComponent<CaveTrollAnimationController>();
		lane.drop._secondTroll = second.GetComponent<CaveTrollAnimationController>();
		// The path clip plays these labels; the refusal test waits for "<name>_1" and then
		// "<name>_1_end".
		lane.drop._firstRejectPath = rejectPath + "_1";
		lane.drop._secondRejectPath = rejectPath + "_2";
		Trigger(first, new Vector3(x + 60f, 205f, 0f));
		Trigger(second, new Vector3(x + 200f, 205f, 0f));
		_lanes.Add(lane);
		return lane;
	}

	static List<Zoombini> Party(int count)
	{
		// The fixed seed 11 gives the same party in every run, so the lanes each zoombini passes
		// stay the same.
		return ZoombiniParts.RandomSet(count, 11);
	}

	// A new user's party on path 0 at the caves (its second puzzle) at the given level.
	static List<int> Arrive(List<Zoombini> party, int level, float seconds = 3f)
	{
		// This is path 0, and index 1 is the second puzzle. The returned ids are compared with the
		// sorted party lists after leaving.
		return JourneyParty.Arrive(party, Module.StoneColdCaves, 0, 1, level, seconds);
	}

	static void DropOn(ZoombiniController zc, Lane lane)
	{
		ZoombiniParts.DropAt(zc, lane.drop.transform.position);
	}

	static bool Left()
	{
		// True once any scene other than the caves' scene is loaded.
		return Application.loadedLevelName != GameBoot.Scene(Module.StoneColdCaves);
	}

	static string Label(CaveTrollController troll)
	{
		// A missing label becomes "", so the == and StartsWith checks in the tests do not meet
		// null.
		return troll.GetComponent<CaveTrollAnimationController>().Clip.currentLabel ?? "";
	}

	// The lane whose two trolls both let the zoombini through (or, with passes false, one that turns it back).
	Lane LaneFor(ZoombiniController zc, bool passes)
	{
		// Returns the first lane in _lanes order whose pass result equals 'passes', or null if
		// there is none. The level test shows that exactly one lane passes a given zoombini.
		return _lanes.Find(l => (l.first.GateKeeper.CheckZoombini(zc.Data) && l.second.GateKeeper.CheckZoombini(zc.Data)) == passes);
	}

	void AssertAtRejectPoint(ZoombiniController zc, Lane lane)
	{
		// Depth is dropped so that only the x-y spread counts against Scatter. A refused zoombini
		// must also be back in the intro group and outside the cave.
		Assert.True(Vector3.Distance(lane.rejectPoint.position, new Vector3(zc.transform.position.x, zc.transform.position.y, 0f)) < Scatter);
		Assert.True(_intro.Contains(zc));
		Assert.False(lane.cave.Contains(zc));
	}

	static void AssertInSlot(ZoombiniController zc, DestinationGroup group)
	{
		Vector3 slot = group.GetSlotPosition(group.GetIndexOfController(zc));
		// The zoombini must sit within one unit of the slot the cave group gave it.
		Assert.True(Vector2.Distance(slot, zc.transform.position) < 1f);
	}

	[Fact]
	public void AfterTheIntrosAZoombiniOnAPathWhoseTrollsBothAcceptItEntersThatCaveAndAllPassedBringsTheSuccessNarration()
	{
		Arrive(Party(3), 0, 0.2f);
		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		Assert.Equal(3, party.Count);
		Assert.All(party, zc => Assert.False(zc.Draggable));
		CaveTrollController[] trolls = { _upper, _lower, _left, _right };
		// Right after arrival only one troll has played its intro, and the party is not yet
		// draggable.
		Assert.Single(Array.FindAll(trolls, t => t.GetComponent<CaveTrollAnimationController>().HasPlayedIntro));
		GameHost.RunSeconds(3f);
		Assert.Equal(2, Array.FindAll(trolls, t => t.GetComponent<CaveTrollAnimationController>().HasPlayedIntro).Length);
		Assert.All(party, zc => Assert.True(zc.Draggable));
		// The Arrow stays disabled until the first zoombini is in a cave.
		Assert.False(Hud.Button("Arrow").interactable);

		List<string> heard = new List<string>();
		for (int i = 0; i < party.Count; i++)
		{
			ZoombiniController zc = party[i];
			Lane lane = LaneFor(zc, true);
			DropOn(zc, lane);
			heard.AddRange(Narration.Heard(4f));
			Assert.True(lane.cave.Contains(zc));
			Assert.False(_intro.Contains(zc));
			AssertInSlot(zc, lane.cave);
			Assert.True(lane.drop.DropEnabled);
			Assert.True(Hud.Button("Arrow").interactable);
			// With three zoombinis the running total heard is 0, 0 and then 1, so narration comes
			// only when the last one is in.
			Assert.Equal(i == party.Count - 1 ? 1 : 0, heard.Count);
		}
		Assert.StartsWith("Succeed", heard[0]);
	}

	[Fact]
	public void ARefusingTrollStompsAndRollsTheZoombiniBackAndTooManyRefusalsBringTheWarningThenTheCaveIn()
	{
		List<int> ids = Arrive(Party(4), 0);
		// At level 0 the non-controller height troll rejects everything (see the level test), so
		// the refuser is either _upper or _lower. Its lane is UpperLeft or LowerLeft, the first in
		// list order with that troll first.
		CaveTrollController refuser = _upper.GateKeeper.RejectAll ? _upper : _lower;
		Lane lane = _lanes.Find(l => l.first == refuser);
		ZoombiniController zc = ZoombiniParts.In(_intro)[0];

		DropOn(zc, lane);
		Assert.True(GameBoot.RunUntil(() => Label(refuser) == "stomp", 2f));
		Assert.True(GameBoot.RunUntil(() => _paths.Clip.currentLabel == lane.drop._firstRejectPath, 2f));
		// The height is taken as the reject path starts, so the fall of more than 100 is measured
		// from that point.
		float top = zc.transform.position.y;
		Assert.True(GameBoot.RunUntil(() => _paths.Clip.currentLabel == lane.drop._firstRejectPath + "_end", 2f));
		Assert.True(zc.transform.position.y < top - 100f);
		Assert.True(GameBoot.RunUntil(() => zc.Draggable, 4f));
		AssertAtRejectPoint(zc, lane);
		Assert.StartsWith("reject", Label(refuser));

		// Counting the first drop, this loop makes refusals 2 to 15. Small rocks show from the
		// 12th refusal on, and the 16th drop below brings the loss narration and the boulders.
		for (int refusal = 2; refusal < 16; refusal++)
		{
			DropOn(zc, lane);
			Assert.True(GameBoot.RunUntil(() => zc.Draggable, 5f));
			AssertAtRejectPoint(zc, lane);
			Assert.Equal(refusal >= 12, (_caveIn.Clip.currentLabel ?? "").StartsWith("small_rocks"));
			Assert.False(Hud.Button("Arrow").interactable);
		}
		DropOn(zc, lane);
		Assert.Equal(new List<string> { "LoseStoneColdCaves" }, Narration.Heard(5f));
		Assert.StartsWith("boulders", _caveIn.Clip.currentLabel);
		Assert.True(Hud.Button("Arrow").interactable);

		// After the cave-in every drop target is off and no waiting zoombini is draggable.
		// Dropping one on its passing lane leaves it exactly where it was, and every cave stays
		// empty.
		Assert.All(_lanes, l => Assert.False(l.drop.DropEnabled));
		Assert.All(ZoombiniParts.In(_intro), z => Assert.False(z.Draggable));
		ZoombiniController other = ZoombiniParts.In(_intro)[1];
		Vector3 home = other.transform.position;
		DropOn(other, LaneFor(other, true));
		GameHost.RunSeconds(3f);
		Assert.Equal(home, other.transform.position);
		Assert.All(_lanes, l => Assert.Empty(ZoombiniParts.In(l.cave)));

		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(Left, 3f));
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		// After a cave-in no zoombini travels on; every arrival id is back in creatorParty.
		Assert.Equal(0, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		List<int> camp = new List<int>(DataManager.Instance.CurrentUserData.creatorParty.IDs);
		camp.Sort();
		Assert.Equal(ids, camp);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelsTrollPairsSendEveryZoombiniDownTheOnePathItsTraitsChoose(int level)
	{
		Arrive(Party(16), level);
		// Within each pair exactly one gatekeeper is the controller.
		Assert.NotEqual(_left.GateKeeper.Controller, _right.GateKeeper.Controller);
		Assert.NotEqual(_upper.GateKeeper.Controller, _lower.GateKeeper.Controller);
		List<ZoombiniAttribute> sideTraits = SceneFields.Get<List<ZoombiniAttribute>>(_left.GateKeeper, "_attributes");
		List<ZoombiniAttribute> heightTraits = SceneFields.Get<List<ZoombiniAttribute>>(_upper.GateKeeper, "_attributes");
		Assert.Equal(sideTraits, SceneFields.Get<List<ZoombiniAttribute>>(_right.GateKeeper, "_attributes"));
		Assert.Equal(heightTraits, SceneFields.Get<List<ZoombiniAttribute>>(_lower.GateKeeper, "_attributes"));
		// The number of side traits per level is 1, 1, 2 and 2, and of height traits 0, 1, 2 and
		// 2. At level 0 the height pair has no traits, and its non-controller rejects all.
		Assert.Equal(new[] { 1, 1, 2, 2 }[level], sideTraits.Count);
		Assert.Equal(new[] { 0, 1, 2, 2 }[level], heightTraits.Count);
		CaveTrollController heightController = _upper.GateKeeper.Controller ? _upper : _lower;
		CaveTrollController heightOther = heightController == _upper ? _lower : _upper;
		Assert.Equal(level == 0, heightOther.GateKeeper.RejectAll);
		Assert.False(heightController.GateKeeper.RejectAll || _left.GateKeeper.RejectAll || _right.GateKeeper.RejectAll);

		List<ZoombiniAttribute> all = new List<ZoombiniAttribute>(sideTraits);
		all.AddRange(heightTraits);
		HashSet<int> attributes = new HashSet<int>();
		HashSet<string> traits = new HashSet<string>();
		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		foreach (ZoombiniAttribute a in all)
		{
			attributes.Add(a.AttributeID);
			traits.Add(a.ToDataArcadeString());
			Assert.Contains(party, zc => zc.Data.GetTraitValue((ZoombiniAttributes)a.AttributeID) == a.TraitID);
		}
		// Every trait is distinct and is held by at least one party member. They span 1, 2, 2 and
		// 4 attributes by level, and at level 2 the two traits of each pair share an attribute.
		Assert.Equal(all.Count, traits.Count);
		Assert.Equal(new[] { 1, 2, 2, 4 }[level], attributes.Count);
		if (level == 2)
		{
			Assert.Equal(sideTraits[0].AttributeID, sideTraits[1].AttributeID);
			Assert.Equal(heightTraits[0].AttributeID, heightTraits[1].AttributeID);
		}

		// the controller of a pair lets through the zoombinis with none of the pair's traits, its partner those with one
		CaveTrollController sideController = _left.GateKeeper.Controller ? _left : _right;
		CaveTrollController sideOther = sideController == _left ? _right : _left;
		Dictionary<ZoombiniController, Lane> chosen = new Dictionary<ZoombiniController, Lane>();
		foreach (ZoombiniController zc in party)
		{
			bool hasSide = sideTraits.Exists(a => zc.Data.GetTraitValue((ZoombiniAttributes)a.AttributeID) == a.TraitID);
			bool hasHeight = heightTraits.Exists(a => zc.Data.GetTraitValue((ZoombiniAttributes)a.AttributeID) == a.TraitID);
			// For example, a zoombini with a side trait but no height trait goes to sideOther and
			// heightController, which is the lane with heightController first and sideOther
			// second.
			CaveTrollController side = hasSide ? sideOther : sideController;
			CaveTrollController height = hasHeight ? heightOther : heightController;
			chosen[zc] = _lanes.Find(l => l.first == height && l.second == side);
			foreach (Lane lane in _lanes)
			{
				bool passes = lane.first.GateKeeper.CheckZoombini(zc.Data) && lane.second.GateKeeper.CheckZoombini(zc.Data);
				// Only the chosen lane passes; each of the other three fails on at least one
				// troll.
				Assert.Equal(lane == chosen[zc], passes);
			}
		}

		ZoombiniController walker = party[0];
		DropOn(walker, chosen[walker]);
		GameHost.RunSeconds(4f);
		Assert.True(chosen[walker].cave.Contains(walker));
		AssertInSlot(walker, chosen[walker].cave);

		ZoombiniController refused = party[1];
		// The wrong lane shares the height troll with the right one, so the refusal has to come
		// from its side troll, and the stomp is awaited on wrong.second.
		Lane wrong = _lanes.Find(l => l.first == chosen[refused].first && l != chosen[refused]);
		DropOn(refused, wrong);
		Assert.True(GameBoot.RunUntil(() => Label(wrong.second) == "stomp", 3f));
		Assert.True(GameBoot.RunUntil(() => refused.Draggable, 5f));
		AssertAtRejectPoint(refused, wrong);
	}

	[Fact]
	public void LeavingPlaysATrollsOutroAndHandsOnEachZoombiniLeftBehindOnce()
	{
		List<int> ids = Arrive(Party(4), 0);
		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		ZoombiniController passed = party[0];
		ZoombiniController walking = party[1];
		ZoombiniController queued = party[2];
		// 'passed' gets four seconds to reach its cave before the next drops.
		DropOn(passed, LaneFor(passed, true));
		GameHost.RunSeconds(4f);
		Lane walkingLane = LaneFor(walking, true);
		DropOn(walking, walkingLane);
		// After 0.3 s 'walking' is still on its path and still in the intro group when the Arrow
		// is pressed.
		GameHost.RunSeconds(0.3f);
		// 'queued' is sent to a lane that refuses it and is not the one 'walking' is using.
		Lane queuedLane = _lanes.Find(l => l != walkingLane && !(l.first.GateKeeper.CheckZoombini(queued.Data) && l.second.GateKeeper.CheckZoombini(queued.Data)));
		DropOn(queued, queuedLane);
		Assert.True(walking.Walking);
		Assert.True(_intro.Contains(walking));

		Assert.True(Hud.PressArrow());
		GameHost.RunFrames(3);
		Assert.Equal(GameBoot.Scene(Module.StoneColdCaves), Application.loadedLevelName);
		// Three frames after the press the scene has not changed yet: one troll is playing its
		// "end" outro, and 'passed' has moved to an exit group.
		Assert.Single(Array.FindAll(new[] { _upper, _lower, _left, _right }, t => Label(t).StartsWith("end")));
		Assert.Contains(_lanes, l => l.exit.Contains(passed));
		Assert.True(GameBoot.RunUntil(Left, 2f));
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);

		UserData user = DataManager.Instance.CurrentUserData;
		List<int> travelling = new List<int>(user.currentParty.IDs);
		travelling.Sort();
		List<int> expected = new List<int> { passed.Data.id, walking.Data.id };
		expected.Sort();
		// The zoombini in the cave and the one still walking travel on; the refused one and the
		// untouched fourth stay in creatorParty.
		Assert.Equal(expected, travelling);
		List<int> camp = new List<int>(user.creatorParty.IDs);
		camp.Sort();
		List<int> left = new List<int>(ids);
		left.RemoveAll(id => expected.Contains(id));
		Assert.Equal(left, camp);
	}
}
