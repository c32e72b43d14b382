/*
 * Drives the Fleens module end to end. Each test registers a scene builder, boots a new user with
 * either a journey party or practice mode, and loads the module. It then drags zoombinis onto the
 * path drop target and runs frames until the controller's private state, the destination groups
 * and the hive's clip labels show the expected outcome. Build hands every scene reference to the
 * FleensController by field name, so the asserts read back the same groups the controller fills.
 * Start must run before any helper, because _fc, _hive and _hiveLabels are only set during it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FleensTests : IDisposable
{
	/// <summary>
	/// Lies inside the path drop target built in Build (centre -200,-300, size 200x600, so x spans
	/// -300..-100), which is the drop that starts a chase.
	/// </summary>
	static readonly Vector3 PathDrop = new Vector3(-200f, -300f, 0f);
	/// <summary>
	/// Lies inside the rearrange target (centre -750,-300, size 600x600, x -1050..-450, y -600..0)
	/// and outside the path target's x span, so it reaches only the rearrange target.
	/// </summary>
	static readonly Vector3 RearrangeDrop = new Vector3(-700f, -250f, 0f);

	/// <summary>
	/// xUnit builds a new instance per test, so each test gets a reset world and its own prefs
	/// file, and Dispose clears both.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	FleensController _fc;
	DestinationGroup _intro, _tree, _fleenTree, _branch, _platform, _cliff, _runOff;
	FleensBeehiveController _hive;
	ClipLabels _hiveLabels;

	public void Dispose()
	{
		_boot.Dispose();
	}

	/// <summary>
	/// Runs only when the module's scene loads, through the builder Start registers; treeSlots
	/// sizes both tree groups.
	/// </summary>
	void Build(int treeSlots)
	{
		Transform root = GameBoot.At("FleensScene", Vector3.zero).transform;
		// Sixteen line slots from x=-1000 in steps of 30, so the last one is at x=-550.
		_intro = DropTargets.Group("ZmbIntro", null, DropTargets.Row(new Vector3(-1000f, -300f, 0f), 30f, 16));
		_tree = DropTargets.Group("ZmbTree", null, DropTargets.Row(new Vector3(500f, 100f, 0f), 40f, treeSlots));
		_fleenTree = DropTargets.Group("FleenTree", null, DropTargets.Row(new Vector3(500f, 200f, 0f), 40f, treeSlots));
		// The branch, platform and cliff seat 3+5+8 = 16 fleens, matching the largest party the
		// tests use.
		_branch = DropTargets.Group("Branch", null, DropTargets.Row(new Vector3(600f, 600f, 0f), 60f, 3));
		_platform = DropTargets.Group("Platform", null, DropTargets.Row(new Vector3(200f, 400f, 0f), 60f, 5));
		_cliff = DropTargets.Group("Cliff", null, DropTargets.Row(new Vector3(-400f, 600f, 0f), 60f, 8));
		_runOff = DropTargets.Group("RunOff", null, DropTargets.Row(new Vector3(1100f, -300f, 0f), 30f, 4));
		_hive = ClipParts.Add<FleensBeehiveController>("Beehive", new Vector3(700f, 650f, 0f), root);
		FleensChaseBlurController blur = ClipParts.Add<FleensChaseBlurController>("Blur", new Vector3(400f, 0f, 0f), root);

		// The component is added first so that every private reference below can be set on it
		// before any frame runs.
		_fc = root.gameObject.AddComponent<FleensController>();
		SceneFields.Set(_fc, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1100f, -300f, 0f), root));
		SceneFields.Set(_fc, "_fleensPrefab", Resources.Load("Fleens/Fleen") as GameObject);
		SceneFields.Set(_fc, "_fleensCustomAnimations", Resources.Load<CustomZoombiniAnimations>("Fleens/FleensCustomAnimations"));
		SceneFields.Set(_fc, "_fleenDropStart", GameBoot.At("FleenDropStart", new Vector3(-450f, 0f, 0f), root));
		SceneFields.Set(_fc, "_beeHiveBranch", _hive);
		SceneFields.Set(_fc, "_blurController", blur);
		SceneFields.Set(_fc, "_zmbPathDropTarget", DropTargets.Add<DropTargetController>("PathDrop", PathDrop, new Vector2(200f, 600f), root));
		SceneFields.Set(_fc, "_rearrangeDropTargetController", DropTargets.Add<DropTargetController>("RearrangeDrop", new Vector3(-750f, -300f, 0f), new Vector2(600f, 600f), root));
		SceneFields.Set(_fc, "_zmbIntroDestinationGroup", _intro);
		SceneFields.Set(_fc, "_zmbIntroSequenceGroup", DropTargets.Group("ZmbIntroSequence", null, new Vector3(-400f, -300f, 0f)));
		SceneFields.Set(_fc, "_zmbChaseEndDestination", _tree);
		SceneFields.Set(_fc, "_zmbMoveBeforeTreeGroup", DropTargets.Group("ZmbBeforeTree", null, new Vector3(100f, -300f, 0f)));
		SceneFields.Set(_fc, "_zmbMoveToTreeGroup", DropTargets.Group("ZmbToTree", null, new Vector3(300f, -200f, 0f)));
		SceneFields.Set(_fc, "_zmbMoveBehindTreeGroup", DropTargets.Group("ZmbBehindTree", null, new Vector3(400f, -100f, 0f)));
		SceneFields.Set(_fc, "_zmbMoveForwardTreeGroup", DropTargets.Group("ZmbForwardTree", null, new Vector3(350f, 0f, 0f)));
		SceneFields.Set(_fc, "_fleensBeeBranchPositions", _branch);
		SceneFields.Set(_fc, "_fleensPlatformPositions", _platform);
		SceneFields.Set(_fc, "_fleensCliffPositions", _cliff);
		SceneFields.Set(_fc, "_fleensChaseEndPosition", _fleenTree);
		SceneFields.Set(_fc, "_fleensMoveBeforeTreeGroup", DropTargets.Group("FleenBeforeTree", null, new Vector3(150f, -250f, 0f)));
		SceneFields.Set(_fc, "_fleensMoveToTreeGroup", DropTargets.Group("FleenToTree", null, new Vector3(320f, -150f, 0f)));
		SceneFields.Set(_fc, "_fleensMoveBehindTreeGroup", DropTargets.Group("FleenBehindTree", null, new Vector3(420f, -50f, 0f)));
		SceneFields.Set(_fc, "_fleensMoveForwardTreeGroup", DropTargets.Group("FleenForwardTree", null, new Vector3(370f, 50f, 0f)));
		SceneFields.Set(_fc, "_fleensRunFromBeesGroup1", DropTargets.Group("FleenRunFromBees1", null, new Vector3(800f, -200f, 0f)));
		SceneFields.Set(_fc, "_fleensRunFromBeesGroup2", DropTargets.Group("FleenRunFromBees2", null, new Vector3(900f, -100f, 0f)));
		SceneFields.Set(_fc, "_fleensRunOffScreenGroup", _runOff);
		SceneFields.Set(_fc, "_zmbExitGroupFromTree", DropTargets.Group("ZmbExitTree", null, DropTargets.Row(new Vector3(1100f, 0f, 0f), 30f, 4)));
		SceneFields.Set(_fc, "_zmbExitGroupFromIntro", DropTargets.Group("ZmbExitIntro", null, DropTargets.Row(new Vector3(-1100f, -400f, 0f), 30f, 4)));
	}

	// A party whose four traits vary independently of one another (no trait is a function of another).
	static List<Zoombini> Party(int count)
	{
		List<Zoombini> party = new List<Zoombini>();
		for (int i = 0; i < count; i++)
		{
			// Worked example: i=7 gives h=2 and e=1, so the traits are (2, 1, 3, 4). A party of 16
			// uses e values 0 through 3.
			int h = i % 5, e = i / 5;
			party.Add(ZoombiniParts.Make(h, e, (h + e) % 5, (h + 2 * e) % 5, -1));
		}
		return party;
	}

	// Boots a user on the Fleens path at a level with the party, reaches the module and waits until the line is draggable.
	void Start(int partySize, int level = 0, int treeSlots = 18, bool practice = false)
	{
		// The builder is deferred: treeSlots is captured now, and the scene objects are made only
		// when LoadModule loads the scene.
		GameBoot.RegisterModule(Module.Fleens, delegate() { Build(treeSlots); });
		GameBoot.BootWithNewUser("Ann");
		if (practice)
		{
			DataManager.Instance.CurrentPuzzleMode = PuzzleMode.PRACTICE;
			DataManager.Instance.CurrentPuzzleLevel = level;
		}
		else
		{
			JourneyParty.Set(Party(partySize), 2, 0, level);
		}
		GameBoot.LoadModule(Module.Fleens);
		// Created after loading, because _hive only exists once Build has run. It records hive
		// labels only during frames run through RunUntil.
		_hiveLabels = new ClipLabels(_hive);
		// Fails the test unless, within 15 seconds, the intro line holds exactly partySize
		// zoombinis and every one of them can be dragged.
		Assert.True(RunUntil(delegate() { return Zoombinis().Count == partySize && Zoombinis().TrueForAll(z => z.Draggable); }, 15f));
	}

	bool RunUntil(Func<bool> done, float seconds)
	{
		return _hiveLabels.RunUntil(done, seconds);
	}

	Dictionary<Zoombini, FleenController> Match()
	{
		// Read fresh on each call from the controller's private field, so it reflects the live
		// match.
		return SceneFields.Get<Dictionary<Zoombini, FleenController>>(_fc, "_zmbFleenMatch");
	}

	List<ZoombiniController> Zoombinis()
	{
		List<ZoombiniController> all = new List<ZoombiniController>();
		// Counts only zoombinis still in the line. Once a zoombini has been chased to the tree,
		// Zoombinis, ZoombiniOf and ZoombiniSeatedOn no longer see it.
		foreach (MultipartBodyController m in _intro.GetControllersForAll())
		{
			all.Add((ZoombiniController)m);
		}
		return all;
	}

	ZoombiniController ZoombiniOf(FleenController fleen)
	{
		// Every line zoombini must have an entry in the match, or the indexer throws. Find returns
		// null when no line zoombini owns the fleen.
		return Zoombinis().Find(z => Match()[z.Data] == fleen);
	}

	ZoombiniController ZoombiniSeatedOn(DestinationGroup seats, int index = 0)
	{
		// Seat groups hold fleens, so tests pick a zoombini by where its fleen sits.
		return ZoombiniOf((FleenController)seats.GetControllersForAll()[index]);
	}

	// Drops the zoombini on the path and waits until its fleen has chased it to the tree.
	void Chase(ZoombiniController zc)
	{
		// Looked up before the drag, while the zoombini is still in the line.
		FleenController fleen = Match()[zc.Data];
		ZoombiniParts.DragTo(zc, PathDrop);
		// Waits until the fleen is in the tree, both walkers have stopped and _currentFleen is
		// cleared. The next drop therefore never falls inside a chase.
		Assert.True(RunUntil(delegate() { return _fleenTree.Contains(fleen) && !fleen.Walking && !zc.Walking && SceneFields.Get<FleenController>(_fc, "_currentFleen") == null; }, 20f));
	}

	static bool BeesReleased()
	{
		// The arrow only becoming interactable is what the tests take as the bees' release.
		return Hud.Button("Arrow").interactable;
	}

	// For each zoombini trait, the fleen trait slot whose value it decides one to one across the party (-1: none).
	static int[] MappedSlots(Dictionary<Zoombini, FleenController> match)
	{
		// For each zoombini trait z and fleen trait f, slots[z] ends as the highest f whose values
		// pair one to one across the whole match. With an empty match no check fails, so every
		// entry becomes 3.
		int[] slots = new int[4];
		for (int z = 0; z < 4; z++)
		{
			slots[z] = -1;
			for (int f = 0; f < 4; f++)
			{
				Dictionary<int, int> forward = new Dictionary<int, int>(), back = new Dictionary<int, int>();
				bool oneToOne = true;
				foreach (KeyValuePair<Zoombini, FleenController> pair in match)
				{
					int zv = pair.Key.GetTraitValue((ZoombiniAttributes)z), fv = pair.Value.Data.GetTraitValue((ZoombiniAttributes)f);
					// Checked before the maps are written. Example: zoombini values 0 and 2 both
					// mapping to fleen value 3 fail the back check at the second pair.
					oneToOne &= (!forward.ContainsKey(zv) || forward[zv] == fv) && (!back.ContainsKey(fv) || back[fv] == zv);
					forward[zv] = fv;
					back[fv] = zv;
				}
				if (oneToOne)
				{
					slots[z] = f;
				}
			}
		}
		return slots;
	}

	[Fact]
	public void FleensAreBuiltFromThePartyOneEachAndSeatedOnBranchPlatformAndCliff()
	{
		Start(16);
		Dictionary<Zoombini, FleenController> match = Match();
		Assert.Equal(16, match.Count);
		// Sixteen distinct fleens means no fleen is shared between zoombinis.
		Assert.Equal(16, new HashSet<FleenController>(match.Values).Count);
		foreach (ZoombiniController zc in Zoombinis())
		{
			Assert.True(match.ContainsKey(zc.Data));
		}
		// At level 0, each zoombini trait decides the fleen trait in the same slot.
		Assert.Equal(new int[] { 0, 1, 2, 3 }, MappedSlots(match));

		Assert.Equal(3, _branch.CountFilledSlots());
		Assert.Equal(5, _platform.CountFilledSlots());
		Assert.Equal(8, _cliff.CountFilledSlots());
		foreach (DestinationGroup seats in new DestinationGroup[] { _branch, _platform, _cliff })
		{
			for (int i = 0; i < seats.CountFilledSlots(); i++)
			{
				Vector3 at = seats.GetControllerAtIndex(i).transform.position;
				// Compared to three decimal places, so each fleen must stand on its slot marker.
				Assert.Equal(seats.GetSlotPosition(i).x, at.x, 3);
				Assert.Equal(seats.GetSlotPosition(i).y, at.y, 3);
			}
		}
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void TheLevelDecidesHowTraitsMap(int level)
	{
		Start(16, level);
		int[] slots = MappedSlots(Match());
		if (level == 1)
		{
			Assert.Equal(new int[] { 0, 1, 2, 3 }, slots);
			// Build made 18 slots by default, yet the test expects 16 at level 1, so the slot
			// count is expected to follow the level.
			Assert.Equal(16, _tree.CountAllSlots());
			Assert.Equal(16, _fleenTree.CountAllSlots());
			return;
		}
		List<int> mapped = new List<int>(Array.FindAll(slots, s => s != -1));
		Assert.Equal(level == 2 ? 4 : 3, mapped.Count);
		Assert.Equal(mapped.Count, new HashSet<int>(mapped).Count);
		for (int z = 0; z < 4; z++)
		{
			Assert.NotEqual(z, slots[z]);
		}
		foreach (FleenController fleen in Match().Values)
		{
			for (int f = 0; f < 4; f++)
			{
				// Every fleen trait value must lie in 0..4, the same range Party produces.
				Assert.InRange(fleen.Data.GetTraitValue((ZoombiniAttributes)f), 0, 4);
			}
		}
	}

	[Fact]
	public void ADroppedZoombiniIsChasedByItsOwnFleenToTheTree()
	{
		Start(4);
		ZoombiniController zc = ZoombiniSeatedOn(_platform);
		FleenController fleen = Match()[zc.Data];

		Chase(zc);
		// The first arrival takes tree slot 0, and its fleen takes fleen-tree slot 0.
		Assert.Same(zc, _tree.GetControllerAtIndex(0));
		Assert.Same(fleen, _fleenTree.GetControllerAtIndex(0));
		Assert.Equal(_tree.GetSlotPosition(0).x, zc.transform.position.x, 3);
		Assert.Equal(_fleenTree.GetSlotPosition(0).x, fleen.transform.position.x, 3);
		Assert.False(_intro.Contains(zc));
		Assert.False(_platform.Contains(fleen));
		// The party of 4 minus the chased zoombini leaves 3 in the line.
		Assert.Equal(3, _intro.CountFilledSlots());
		Assert.False(BeesReleased());
	}

	[Fact]
	public void ZoombinisAtTheTreeArePushedAlongAndOnePushedPastTheLastSlotFallsAndIsLost()
	{
		Start(6, 0, 3);
		ZoombiniController first = ZoombiniSeatedOn(_platform, 0), second = ZoombiniSeatedOn(_platform, 1), third = ZoombiniSeatedOn(_platform, 2);
		Chase(first);
		Chase(second);
		// Each new arrival takes slot 0 and pushes the earlier ones up by one.
		Assert.Same(second, _tree.GetControllerAtIndex(0));
		Assert.Same(first, _tree.GetControllerAtIndex(1));

		Chase(third);
		Assert.Same(third, _tree.GetControllerAtIndex(0));
		Assert.Same(second, _tree.GetControllerAtIndex(1));
		// With three tree slots built, the test expects the third chase to drop the first zoombini
		// from the tree.
		Assert.False(_tree.Contains(first));
		Assert.Equal(new List<int>() { first.Data.id }, SceneFields.Get<List<int>>(_fc, "_lostZoombinis"));
		// Both the lost zoombini and its own fleen must end in the run-off group.
		Assert.True(RunUntil(delegate() { return _runOff.Contains(first) && _runOff.Contains(Match()[first.Data]); }, 10f));
	}

	[Fact]
	public void DropsDuringAChaseWaitTheirTurnOrGoBackToTheLine()
	{
		Start(6);
		ZoombiniController first = ZoombiniSeatedOn(_platform, 0), second = ZoombiniSeatedOn(_platform, 1), third = ZoombiniSeatedOn(_platform, 2);
		// Recorded so the test can show that a rejected drop leaves the zoombini where it was.
		Vector3 thirdHome = third.transform.position;
		ZoombiniParts.DragTo(first, PathDrop);
		// Waiting until the first fleen walks ensures the next two drops land during its chase.
		Assert.True(RunUntil(delegate() { return Match()[first.Data].Walking; }, 5f));
		ZoombiniParts.DragTo(second, PathDrop);
		ZoombiniParts.DragTo(third, PathDrop);
		// The third drop, made while the second waits its turn, leaves the third zoombini at its
		// place in the line.
		Assert.Equal(thirdHome.x, third.transform.position.x, 3);
		Assert.True(third.Draggable);

		Assert.True(RunUntil(delegate() { return _tree.Contains(second) && _fleenTree.Contains(Match()[second.Data]) && SceneFields.Get<FleenController>(_fc, "_currentFleen") == null; }, 30f));
		// The queued second chase ran after the first, pushing the first zoombini to slot 1.
		Assert.Same(first, _tree.GetControllerAtIndex(1));
		Assert.True(_intro.Contains(third));
	}

	[Fact]
	public void TheThirdBranchPickReleasesTheBeesAllFleensFleeAndTheArrowIsEnabled()
	{
		Start(4);
		// Captured before the bees so the test can check later that this fleen gets hidden.
		FleenController platformFleen = (FleenController)_platform.GetControllerAtIndex(0);
		List<ZoombiniController> branchZoombinis = new List<ZoombiniController>() { ZoombiniSeatedOn(_branch, 0), ZoombiniSeatedOn(_branch, 1), ZoombiniSeatedOn(_branch, 2) };

		Chase(branchZoombinis[0]);
		// Each finished branch chase adds exactly one hive label.
		Assert.Equal(new List<string>() { "hive_shake1" }, _hiveLabels.Of(_hive));
		Chase(branchZoombinis[1]);
		Assert.Equal(new List<string>() { "hive_shake1", "hive_shake2" }, _hiveLabels.Of(_hive));
		Assert.False(BeesReleased());

		// A plain drag rather than Chase, since this chase ends in the bees' release instead of a
		// settled tree.
		ZoombiniParts.DragTo(branchZoombinis[2], PathDrop);
		Assert.True(RunUntil(BeesReleased, 30f));
		Assert.Equal(3, _hiveLabels.Of(_hive).Count);
		Assert.Contains(_hiveLabels.Of(_hive)[2], new string[] { "hive_shake3_arrow", "hive_shake3_shark", "hive_shake3_scissors" });
		Assert.StartsWith("Succeed", Narration.Playing());
		// Runs outside RunUntil, so no further hive labels are recorded; the hive labels were
		// already checked above.
		GameHost.RunSeconds(2f);
		Assert.False(platformFleen.gameObject.activeSelf);
		Assert.Equal(3, _runOff.GetControllersForAll().Count);
		foreach (MultipartBodyController fleen in _runOff.GetControllersForAll())
		{
			Assert.Equal(_runOff.GetSlotPosition(_runOff.GetIndexOfController(fleen)).x, fleen.transform.position.x, 3);
		}
		// After the release, no zoombini left in the line can be dragged.
		Assert.False(_intro.GetControllersForAll().Exists(z => z.Draggable));
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void ASmallPartyFindsTheHiveAlreadyStirred(int partySize)
	{
		Start(partySize);
		// A party of 1 starts the hive at state 2 and a party of 2 at state 1.
		Assert.Equal(3 - partySize, SceneFields.Get<int>(_hive, "state"));
		for (int i = 0; i < partySize - 1; i++)
		{
			Chase(ZoombiniSeatedOn(_branch, i));
			Assert.False(BeesReleased());
		}
		ZoombiniParts.DragTo(ZoombiniSeatedOn(_branch, partySize - 1), PathDrop);
		Assert.True(RunUntil(BeesReleased, 30f));
		// Worked example: a party of 1 makes a single branch pick, and its first recorded label
		// begins hive_shake3.
		Assert.StartsWith("hive_shake" + (4 - partySize), _hiveLabels.Of(_hive)[0]);
	}

	[Fact]
	public void TheRearrangeDropMovesAZoombiniInTheLineWithoutAChase()
	{
		Start(4);
		ZoombiniController zc = ZoombiniSeatedOn(_platform);
		FleenController fleen = Match()[zc.Data];
		Vector3 fleenSeat = fleen.transform.position;

		ZoombiniParts.DragTo(zc, RearrangeDrop);
		GameHost.RunSeconds(3f);
		// The zoombini ends at the drop's x of -700, still in the line and draggable, while its
		// fleen stays on its seat.
		Assert.Equal(RearrangeDrop.x, zc.transform.position.x, 3);
		Assert.True(_intro.Contains(zc));
		Assert.True(zc.Draggable);
		Assert.Equal(fleenSeat, fleen.transform.position);
		Assert.Equal(0, _tree.CountFilledSlots());
	}

	[Fact]
	public void AfterALossTheLoseNarrationPlaysAndLeavingHandsTheLostIdsToPuzzleDone()
	{
		// Five tree slots with two platform chases and three branch picks; the test expects the
		// first zoombini to be lost and the lose narration to play.
		Start(5, 0, 5);
		ZoombiniController first = ZoombiniSeatedOn(_platform, 0), second = ZoombiniSeatedOn(_platform, 1);
		List<ZoombiniController> branchZoombinis = new List<ZoombiniController>() { ZoombiniSeatedOn(_branch, 0), ZoombiniSeatedOn(_branch, 1), ZoombiniSeatedOn(_branch, 2) };
		int lostId = first.Data.id;
		Chase(first);
		Chase(second);
		Chase(branchZoombinis[0]);
		Chase(branchZoombinis[1]);
		ZoombiniParts.DragTo(branchZoombinis[2], PathDrop);
		Assert.True(RunUntil(BeesReleased, 30f));
		Assert.Equal("LoseFleens", Narration.Playing());

		// Returns false, failing the test, if the arrow is not interactable.
		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 20f));
		UserData user = DataManager.Instance.CurrentUserData;
		Assert.DoesNotContain(lostId, user.currentParty.IDs);
		// The lost id moves from the current party to the shelter rock party, so a party of 5
		// leaves 4.
		Assert.Equal(4, user.currentParty.CountParty());
		Assert.Contains(lostId, user.shelterRockParty.IDs);
	}

	[Fact]
	public void LeavingPracticeGoesBackToTheMap()
	{
		Start(16, 0, 18, true);
		List<ZoombiniController> branchZoombinis = new List<ZoombiniController>() { ZoombiniSeatedOn(_branch, 0), ZoombiniSeatedOn(_branch, 1), ZoombiniSeatedOn(_branch, 2) };
		Chase(branchZoombinis[0]);
		Chase(branchZoombinis[1]);
		ZoombiniParts.DragTo(branchZoombinis[2], PathDrop);
		Assert.True(RunUntil(BeesReleased, 30f));

		Assert.True(Hud.PressArrow());
		// A practice run returns to the Map scene, not the MapInterstitial that a journey reaches.
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.Map), 20f));
	}
}
