/*
 * xUnit tests that play the Allergic Cliffs puzzle through its scene. The constructor registers
 * BuildScene for the module, so when a test loads Allergic Cliffs, the controller is wired to the
 * drop-target groups, the two bridge drop targets, the bridge animation controllers and the drag
 * bounds built here. Each test brings a party, drops zoombinis on a bridge chosen by asking the
 * upper gatekeeper whether it accepts them, and advances simulated time. It then checks group
 * membership, bridge clip labels, narration, the arrow button, the saved parties and Data Arcade
 * events. The fields keep the scene parts from BuildScene for the assertions, and _logs is set
 * only by Arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Disposable so that each test's boot and log capture end with it. xUnit makes a new instance for
/// every test, so no field carries over between tests.
/// </summary>
public class AllergicCliffsTests : IDisposable
{
	/// <summary>
	/// The failure and exit rows of each bridge use the same heights (150 and -100), which keeps
	/// each bridge's groups level with it.
	/// </summary>
	static readonly Vector3 UpperBridge = new Vector3(0f, 150f, 0f);
	static readonly Vector3 LowerBridge = new Vector3(0f, -100f, 0f);

	/// <summary>
	/// A field initializer, so the boot exists before the constructor body registers the module.
	/// Dispose releases it last.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	DataArcadeLogs _logs;
	AllergicCliffsDropTargetController _upperTarget;
	AllergicCliffsDropTargetController _lowerTarget;
	BridgeAnimationController _upperBridge;
	BridgeAnimationController _lowerBridge;
	DestinationGroup _intro;
	DestinationGroup _upperFailure;
	DestinationGroup _lowerFailure;
	DestinationGroup _upperExit;
	DestinationGroup _lowerExit;

	public AllergicCliffsTests()
	{
		// BuildScene is not called here. The fields it fills are read only after a test has loaded
		// the module.
		GameBoot.RegisterModule(Module.AllergicCliffs, BuildScene);
	}

	public void Dispose()
	{
		// _logs stays null in tests that never call Arrive, such as the first one, which boots by
		// its own route.
		if (_logs != null)
		{
			_logs.Dispose();
		}
		_boot.Dispose();
	}

	/// <summary>
	/// The controller's private fields are set by name, so every string here must match a field in
	/// AllergicCliffsController.
	/// </summary>
	void BuildScene()
	{
		GameObject root = GameBoot.At("AllergicCliffs", Vector3.zero);
		// Sixteen intro slots, as many as the largest party used here (the level test brings 16).
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-480f, -300f, 0f), 30f, 16));
		// Failure rows have only four slots each. The mistakes test keeps sending one zoombini
		// back into them.
		_upperFailure = DropTargets.Group("UpperFailure", null, DropTargets.Row(new Vector3(-250f, 150f, 0f), -30f, 4));
		_lowerFailure = DropTargets.Group("LowerFailure", null, DropTargets.Row(new Vector3(-250f, -100f, 0f), -30f, 4));
		_upperExit = DropTargets.Group("UpperExit", null, DropTargets.Row(new Vector3(300f, 150f, 0f), 30f, 8));
		_lowerExit = DropTargets.Group("LowerExit", null, DropTargets.Row(new Vector3(300f, -100f, 0f), 30f, 8));
		DestinationGroup offscreen = DropTargets.Group("OffscreenExit", null, DropTargets.Row(new Vector3(700f, 0f, 0f), 30f, 16));
		// Both targets are 160 by 160 and centred on the bridge positions, which is exactly where
		// DropOn releases a zoombini.
		_upperTarget = DropTargets.Add<AllergicCliffsDropTargetController>("UpperBridgeDrop", UpperBridge, new Vector2(160f, 160f));
		_upperTarget._sortingLayer = "UpperBridge";
		_lowerTarget = DropTargets.Add<AllergicCliffsDropTargetController>("LowerBridgeDrop", LowerBridge, new Vector2(160f, 160f));
		_lowerTarget._sortingLayer = "LowerBridge";
		_upperBridge = Bridge("UpperBridge", UpperBridge);
		_lowerBridge = Bridge("LowerBridge", LowerBridge);
		// A 1024 by 768 box at the origin, handed to the controller as _zoombiniRestrictBounds.
		GameObject bounds = GameBoot.At("DragBounds", Vector3.zero);
		bounds.AddComponent<BoxCollider2D>().size = new Vector2(1024f, 768f);

		AllergicCliffsController c = root.AddComponent<AllergicCliffsController>();
		SceneFields.Set(c, "_introDestinationGroup", _intro);
		SceneFields.Set(c, "_upperBridgeFailureDestinationGroup", _upperFailure);
		SceneFields.Set(c, "_lowerBridgeFailureDestinationGroup", _lowerFailure);
		SceneFields.Set(c, "_upperExitDestinationGroup", _upperExit);
		SceneFields.Set(c, "_lowerExitDestinationGroup", _lowerExit);
		SceneFields.Set(c, "_offscreenExitDestinationGroup", offscreen);
		SceneFields.Set(c, "_upperBridgeDropTarget", _upperTarget);
		SceneFields.Set(c, "_lowerBridgeDropTarget", _lowerTarget);
		SceneFields.Set(c, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-700f, -300f, 0f)));
		SceneFields.Set(c, "_zoombiniRestrictBounds", bounds);
		SceneFields.Set(c, "_upperBridgeAnimationController", _upperBridge);
		SceneFields.Set(c, "_lowerBridgeAnimationController", _lowerBridge);
	}

	/// <summary>
	/// The sync points back at its bridge through its private _animationController, and the bridge
	/// holds the sync, so each refers to the other.
	/// </summary>
	static BridgeAnimationController Bridge(string name, Vector3 position)
	{
		BridgeAnimationController bridge = ClipParts.Add<BridgeAnimationController>(name, position);
		CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
		SceneFields.Set(sync, "_animationController", bridge);
		bridge._customZoombiniAnimationSync = sync;
		return bridge;
	}

	static AllergicCliffsController Cliffs
	{
		// Valid only once the module is loaded. If another module is active, the cast throws; if
		// none is active, it gives null.
		get { return (AllergicCliffsController)MainController.Instance.ActiveModule; }
	}

	// A new user's party on path 0 at the given level, arriving at the cliffs; the walkers have reached their places.
	List<int> Arrive(List<Zoombini> party, int level = 0)
	{
		// Log capture starts before the user is created and signed in, so Logged can see events
		// from the whole visit.
		_logs = new DataArcadeLogs();
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		// The returned ids are the party's ids, which the leaving test compares with the saved
		// camp party.
		List<int> ids = JourneyParty.Set(party, 0, 0, level);
		GameBoot.LoadModule(Module.AllergicCliffs, 5f);
		return ids;
	}

	// The bridge drop target whose face lets the zoombini pass (or, with passes false, throws it back).
	DropTargetController BridgeFor(ZoombiniController zc, bool passes)
	{
		// Only the upper face is asked. The level test checks that the two faces always disagree.
		// Example: with passes true and the upper face accepting, the result is _upperTarget; with
		// passes false, the same zoombini gets _lowerTarget.
		bool upper = SceneFields.Get<Gatekeeper>(Cliffs, "_upperFace").CheckZoombini(zc.Data);
		return upper == passes ? _upperTarget : _lowerTarget;
	}

	static void DropOn(ZoombiniController zc, DropTargetController target)
	{
		ZoombiniParts.DropAt(zc, target.transform.position);
	}

	// What reached the Data Arcade with the given code, oldest first.
	List<Dictionary<string, string>> Logged(ZMBLogEventType type)
	{
		List<Dictionary<string, string>> found = new List<Dictionary<string, string>>();
		foreach (DataArcadeServerEvent e in _logs.Events)
		{
			// Each type is mapped to its server code through DataArcadeLogs.Code. An empty result
			// may only mean nothing has arrived yet, which is why tests first wait with RunUntil.
			if (e.Code == DataArcadeLogs.Code(type))
			{
				found.Add(e.Data);
			}
		}
		return found;
	}

	static List<Zoombini> Party(int count)
	{
		return ZoombiniParts.RandomSet(count, 10);
	}

	[Fact]
	public void AZoombiniOnTheBridgeThatAcceptsItCrossesAndWhenAllHaveCrossedTheSuccessNarrationPlays()
	{
		// Boots without Arrive and takes the real route instead: creator party saved, camp broken
		// at Zoombini Isle, next puzzle chosen, map interstitial finished. That route must end in
		// the Allergic Cliffs scene.
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		dm.SaveZoombinisFromCreator(Party(3));
		dm.BreakCamp(Module.ZoombiniIsle, 0);
		GameHost.RunFrames(2);
		dm.GetNextPuzzleOnPath(true);
		dm.MapInterstitialDone();
		GameHost.RunSeconds(5f);
		Assert.Equal(GameBoot.Scene(Module.AllergicCliffs), Application.loadedLevelName);
		// The arrow stays disabled until someone has crossed, and inside the loop it must be
		// enabled after the first crossing.
		Assert.False(Hud.Button("Arrow").interactable);

		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		Assert.Equal(3, party.Count);
		List<string> heard = new List<string>();
		// heard accumulates over the passes, so with three zoombinis it must stay empty after the
		// first two and hold exactly one line after the last. That line must be the success
		// narration.
		for (int i = 0; i < party.Count; i++)
		{
			ZoombiniController zc = party[i];
			DropTargetController target = BridgeFor(zc, true);
			DropOn(zc, target);
			heard.AddRange(Narration.Heard(3f));
			DestinationGroup exit = target == _upperTarget ? _upperExit : _lowerExit;
			Assert.True(exit.Contains(zc));
			Assert.False(_intro.Contains(zc));
			// The crosser must have settled into its own exit slot, within one unit of it.
			Assert.True(Vector3.Distance(exit.GetSlotPosition(exit.GetIndexOfController(zc)), zc.transform.position) < 1f);
			Assert.True(Hud.Button("Arrow").interactable);
			Assert.Equal(i == party.Count - 1 ? 1 : 0, heard.Count);
		}
		Assert.StartsWith("Succeed", heard[0]);
	}

	[Fact]
	public void AZoombiniOnTheWrongBridgeIsThrownBackAndSixMistakesCollapseTheBridges()
	{
		// One zoombini is dropped six times on the bridge that rejects it, and the sixth mistake
		// ends the puzzle.
		Arrive(Party(4));
		Assert.False(Hud.Button("Arrow").interactable);
		ZoombiniController zc = ZoombiniParts.In(_intro)[0];
		for (int peg = 1; peg <= 6; peg++)
		{
			DropTargetController target = BridgeFor(zc, false);
			bool upper = target == _upperTarget;
			DropOn(zc, target);
			List<string> heard = Narration.Heard(3f);
			DestinationGroup failure = upper ? _upperFailure : _lowerFailure;
			Assert.True(failure.Contains(zc));
			// A rejected zoombini stays draggable, which is what lets the loop drop the same one
			// again.
			Assert.True(zc.Draggable);
			Assert.True(Vector3.Distance(failure.GetSlotPosition(failure.GetIndexOfController(zc)), zc.transform.position) < 1f);
			// Both bridge clips show the peg label of the face that refused, face1 for the lower
			// target and face2 for the upper, numbered by mistake count. Example: a third mistake
			// on the upper bridge expects labels starting with face2_peg3.
			string label = (upper ? "face2_peg" : "face1_peg") + peg;
			if (peg < 6)
			{
				Assert.StartsWith(label, _upperBridge.Clip.currentLabel);
				Assert.StartsWith(label, _lowerBridge.Clip.currentLabel);
				Assert.Empty(heard);
				Assert.False(Hud.Button("Arrow").interactable);
			}
			else
			{
				// On the sixth mistake both bridges collapse, the lose narration is the only line
				// heard, and the arrow becomes usable.
				Assert.StartsWith("bridges_collapse", _upperBridge.Clip.currentLabel);
				Assert.StartsWith("bridges_collapse", _lowerBridge.Clip.currentLabel);
				Assert.Equal(new List<string> { "LoseAllergicCliffs" }, heard);
				Assert.True(Hud.Button("Arrow").interactable);
			}
		}

		// After the collapse no drop is accepted, and the first zoombini still in the intro can no
		// longer be dragged.
		Assert.False(_upperTarget.DropEnabled);
		Assert.False(_lowerTarget.DropEnabled);
		Assert.False(ZoombiniParts.In(_intro)[0].Draggable);
		// zc sits in a failure slot. Dropping it on its accepting bridge must not move it or put
		// anyone in an exit group.
		Vector3 home = zc.transform.position;
		DropOn(zc, BridgeFor(zc, true));
		GameHost.RunSeconds(2f);
		Assert.Equal(home, zc.transform.position);
		Assert.Empty(ZoombiniParts.In(_upperExit));
		Assert.Empty(ZoombiniParts.In(_lowerExit));

		Assert.True(Hud.PressArrow());
		GameHost.RunSeconds(3f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		// Leaving with nobody across empties the current party and returns all four to the creator
		// party.
		Assert.Equal(0, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		Assert.Equal(4, DataManager.Instance.CurrentUserData.creatorParty.CountParty());
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelsRuleGivesEveryZoombiniExactlyOneBridge(int level)
	{
		Arrive(Party(16), level);
		AllergicCliffsController c = Cliffs;
		Gatekeeper upper = SceneFields.Get<Gatekeeper>(c, "_upperFace");
		Gatekeeper lower = SceneFields.Get<Gatekeeper>(c, "_lowerFace");
		Assert.NotEqual(upper.Controller, lower.Controller);
		// The face whose Controller flag is set is the allergic one. The NotEqual above guarantees
		// exactly one such face.
		Gatekeeper allergic = upper.Controller ? upper : lower;

		List<ZoombiniAttribute> criteria = new List<ZoombiniAttribute>();
		HashSet<int> attributes = new HashSet<int>();
		HashSet<string> traits = new HashSet<string>();
		// Criterion fields left null count for nothing, so only the ones that are set make up the
		// rule.
		foreach (string field in new[] { "_firstCriterion", "_secondCriterion", "_thirdCriterion" })
		{
			ZoombiniAttribute a = SceneFields.Get<ZoombiniAttribute>(c, field);
			if (a != null)
			{
				criteria.Add(a);
				attributes.Add(a.AttributeID);
				traits.Add(a.ToDataArcadeString());
			}
		}
		// Levels 0 to 3 expect 1, 2, 2 and 3 criteria, each with a different trait. Only level 1's
		// two criteria share one attribute; every other level uses a different attribute per
		// criterion.
		Assert.Equal(new[] { 1, 2, 2, 3 }[level], criteria.Count);
		Assert.Equal(criteria.Count, traits.Count);
		Assert.Equal(level == 1 ? 1 : criteria.Count, attributes.Count);

		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		Assert.Equal(16, party.Count);
		foreach (ZoombiniController zc in party)
		{
			bool hasTrait = false;
			foreach (ZoombiniAttribute a in criteria)
			{
				// hasTrait is true if the zoombini matches any criterion. The allergic face must
				// reject exactly those zoombinis, and the other face must accept them, so every
				// zoombini has one bridge.
				hasTrait |= zc.Data.GetTraitValue((ZoombiniAttributes)a.AttributeID) == a.TraitID;
			}
			Assert.NotEqual(upper.CheckZoombini(zc.Data), lower.CheckZoombini(zc.Data));
			Assert.Equal(!hasTrait, allergic.CheckZoombini(zc.Data));
		}
	}

	[Fact]
	public void LeavingHandsOnWhoDidNotCrossAndTheDropsReachTheDataArcade()
	{
		List<int> ids = Arrive(Party(4));
		List<ZoombiniController> party = ZoombiniParts.In(_intro);
		ZoombiniController crosser = party[0];
		ZoombiniController rejected = party[1];
		// One zoombini crosses, one is rejected and two are never touched, with 3 seconds after
		// each drop for the move to finish.
		DropOn(crosser, BridgeFor(crosser, true));
		GameHost.RunSeconds(3f);
		DropOn(rejected, BridgeFor(rejected, false));
		GameHost.RunSeconds(3f);

		Assert.True(Hud.PressArrow());
		GameHost.RunSeconds(3f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		UserData user = DataManager.Instance.CurrentUserData;
		// Only the crosser goes on. The other three, including the rejected one, return to camp;
		// both lists are sorted because order is not checked.
		Assert.Equal(new List<int> { crosser.Data.id }, user.currentParty.IDs);
		List<int> left = new List<int>(ids);
		left.Remove(crosser.Data.id);
		left.Sort();
		List<int> camp = new List<int>(user.creatorParty.IDs);
		camp.Sort();
		Assert.Equal(left, camp);

		// Wait for the last event, PUZZLE_EXIT, before reading any of them.
		DataArcadeLogs.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0);
		Dictionary<string, string> start = Assert.Single(Logged(ZMBLogEventType.PUZZLE_START));
		// Data1 names the rule as a cliff number plus a feature and trait value, e.g.
		// CLIFF1_HAIR3. Data10 must be 4, the size of the party.
		Assert.Matches("^CLIFF[12]_(HAIR|EYES|NOSE|FEET)[1-5]$", start["Data1"]);
		Assert.Equal(".", start["Data2"]);
		Assert.Equal("4", start["Data10"]);
		// Two lifts and two drops, one of each per dragged zoombini. The first drop is the
		// crosser's, going from the start area onto a path.
		Assert.Equal(2, Logged(ZMBLogEventType.LIFT_OBJECT).Count);
		List<Dictionary<string, string>> drops = Logged(ZMBLogEventType.DROP_OBJECT);
		Assert.Equal(2, drops.Count);
		Assert.Equal(crosser.Data.ToDataArcadeString(), drops[0]["objectID"]);
		Assert.Equal("PUZZLE_START_AREA", drops[0]["previousLocation"]);
		Assert.Contains(drops[0]["location"], new[] { "PATH1", "PATH2" });
		Dictionary<string, string> accepted = Assert.Single(Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED));
		Assert.Equal(crosser.Data.ToDataArcadeString(), accepted["objectID"]);
		Assert.Equal("PUZZLE_EXIT_AREA", accepted["location"]);
		Dictionary<string, string> rejectedLog = Assert.Single(Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED));
		Assert.Equal(rejected.Data.ToDataArcadeString(), rejectedLog["objectID"]);
		// The reason lists each mismatched feature, e.g. Mismatch_HAIR_NOSE.
		Assert.Matches("^Mismatch(_(HAIR|EYES|NOSE|FEET))+$", rejectedLog["reason"]);
		Dictionary<string, string> exit = Assert.Single(Logged(ZMBLogEventType.PUZZLE_EXIT));
		// One across and three left behind give SUCCESSFULLY_MOVED_SOME.
		Assert.Equal("SUCCESSFULLY_MOVED_SOME", exit["reason"]);
		Assert.Equal("1", exit["exitCount"]);
		Assert.Equal("3", exit["leftBehindCount"]);
	}

	// Quitting the journey to the map with one of four across logs the three left behind.
	[Fact]
	public void QuittingToTheMapLogsWhoWasLeftBehind()
	{
		Arrive(Party(4));
		ZoombiniController crosser = ZoombiniParts.In(_intro)[0];
		DropOn(crosser, BridgeFor(crosser, true));
		GameHost.RunSeconds(3f);
		Assert.True(UiClicks.Click(Hud.Button("Map")));
		// Button 0 of the abandon dialog is the one that leads to LOCATION_QUIT, which the next
		// line waits for.
		Assert.True(UiClicks.ClickDialogButton(SceneFields.Get<DialogBoxController>(MainController.Instance, "_abandonDialog"), 0));
		DataArcadeLogs.RunUntil(() => Logged(ZMBLogEventType.LOCATION_QUIT).Count > 0);
		Assert.Equal("3", Assert.Single(Logged(ZMBLogEventType.LOCATION_QUIT))["numLeftBehind"]);
	}
}
