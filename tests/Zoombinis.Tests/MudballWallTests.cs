/*
 * Plays the Mudball Wall puzzle under xUnit against a scene built in code. BuildScene wires the
 * wall controller, machine, toggles, catapult, boulder and both grids. StartJourney or
 * StartPractice boots a user, seeds Unity's random generator and loads the module with that
 * builder. Tests pick a tile, Choose clicks the machine's colour, shape and fill toggles for it,
 * Fire presses the arrow and dispatches the disk clip's event, and LandBoulders answers each
 * boulder Launch trigger with LaunchFinished so zoombinis reach the wall. WaitForMachine is called
 * between shots, and assertions read mud level, wall occupants, narration, clip labels and the
 * tile each combination maps to.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using pumpkin.events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MudballWallTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// This field is static because BuildScene is static. It is set each time the module loads, and
	/// LastSplat reads its container.
	/// </summary>
	static MudballController _flyingMud;

	public void Dispose()
	{
		_boot.Dispose();
	}

	// The scene as MudballWallScene holds it: groups, machine with its clips and toggles, catapult, hatch, boulder, both walls.
	static void BuildScene()
	{
		GameObject spawn = GameBoot.At("ZoombiniSpawn", new Vector3(-1500f, 0f, 0f));
		// The intro line runs leftwards with 16 slots, and the pre-jump and catapult groups hold
		// three each, matching the three-zoombini cap WaitForMachine expects on the catapult.
		DestinationGroup intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-800f, 0f, 0f), -60f, 16));
		DestinationGroup preJump = DropTargets.Group("PreJump", null, DropTargets.Row(new Vector3(-500f, 0f, 0f), -60f, 3));
		DestinationGroup catapult = DropTargets.Group("Catapult", null, DropTargets.Row(new Vector3(-100f, 50f, 0f), 100f, 3));
		DestinationGroup wall = DropTargets.Group("Wall", null, DropTargets.Row(new Vector3(600f, 100f, 0f), 60f, 16));
		DestinationGroup exit = DropTargets.Group("Exit", null, DropTargets.Row(new Vector3(1600f, 100f, 0f), 60f, 16));

		MudballMachineController machine = ClipParts.Add<MudballMachineController>("Machine", new Vector3(-300f, -300f, 0f));
		Transform m = machine.transform;
		machine._splatArmController = ClipParts.Add<MudballSplatArmController>("SplatArm", Vector3.zero, m);
		machine._crystalController = ClipParts.Add<MudballMachineCrystalController>("Crystal", Vector3.zero, m);
		MudballClipController ball = GameBoot.At("MudballClip", Vector3.zero, m).AddComponent<MudballClipController>();
		ball._baseController = ClipParts.Add<MudballBaseController>("Base", Vector3.zero, ball.transform);
		ball._shapeController = ClipParts.Add<MudballShapeController>("Shape", Vector3.zero, ball.transform);
		ball._paintController = ClipParts.Add<MudballPaintController>("Paint", Vector3.zero, ball.transform);
		machine._mudballController = ball;
		MudBallMachineDiskController disk = ClipParts.Add<MudBallMachineDiskController>("Disk", Vector3.zero, m);
		disk._mudballClipController = ball;
		disk._fireSpawnPosition = GameBoot.At("FireSpawn", new Vector3(-300f, -200f, 0f), m);
		machine._diskController = disk;
		// Each hook casts the toggle's index to the enum, so toggle i of a group stands for value
		// i; the tests rely on this when they index Toggles by (int) of a tile's attribute.
		machine.colorGroup = ToggleGroup<MudballMachineBallColorButton>("Colors", m, delegate(MudballMachineBallColorButton b, int i) { b._color = (MudballWallColors)i; return b.OnValueChanged; });
		machine.shapeGroup = ToggleGroup<MudballMachineShapeButton>("Shapes", m, delegate(MudballMachineShapeButton b, int i) { b._shape = (MudballWallShapes)i; return b.OnValueChanged; });
		machine.shapeColorGroup = ToggleGroup<MudballMachineShapeColorButton>("FillColors", m, delegate(MudballMachineShapeColorButton b, int i) { b._color = (MudballWallColors)i; return b.OnValueChanged; });
		GameObject arrow = GameBoot.At("ArrowButton", Vector3.zero, m);
		arrow.AddComponent<RectTransform>();
		arrow.AddComponent<Animator>();
		machine._arrowButton = arrow.AddComponent<MudballWallArrowButton>();
		machine.arrowButton = arrow.AddComponent<Button>();
		// Clicking the Button runs ArrowButtonPressed, which Fire triggers through UiClicks.
		machine.arrowButton.onClick.AddListener(machine.ArrowButtonPressed);
		machine.hardButtonCoverUp = GameBoot.At("HardButtonCoverUp", Vector3.zero, m).AddComponent<SpriteRenderer>();
		// The cover starts hidden; the tests expect it shown at levels 0 and 1 and hidden from
		// level 2.
		machine.hardButtonCoverUp.enabled = false;

		GameObject boulder = GameBoot.At("Boulder", Vector3.zero);
		boulder.AddComponent<SpriteRenderer>();
		boulder.AddComponent<Animator>();

		_flyingMud = GameBoot.At("FlyingMud", Vector3.zero).AddComponent<MudballController>();
		_flyingMud._mudballPrefab = Resources.Load<GameObject>("MudballWall/Mudball");
		_flyingMud._mudballContainer = GameBoot.At("MudballContainer", Vector3.zero);
		Art(_flyingMud);

		MudballWallGridController grids = GameBoot.At("Wall Grids", Vector3.zero).AddComponent<MudballWallGridController>();
		// The one-panel grid is the 25-tile easy wall and the five-panel grid is the 125-tile hard
		// wall.
		grids._largeGrid = Grid("LargeGrid", 1, new Vector3(400f, 600f, 0f));
		grids._smallGrid = Grid("SmallGrid", 5, new Vector3(400f, 1200f, 0f));
		grids._hardWallImage = GameBoot.At("HardWall", Vector3.zero).AddComponent<SpriteRenderer>();
		Art(grids);

		MudballWallController mwc = new GameObject("MudballWall").AddComponent<MudballWallController>();
		mwc._mudballWallConfigData = Resources.Load<MudballWallConfigData>("MudballWall/MudballWallConfigData");
		mwc._customAnimations = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
		mwc._mudballMachineController = machine;
		mwc._mudballClipController = ball;
		mwc._gridController = grids;
		mwc._catapultController = ClipParts.Add<MudballCatapultController>("Catapult", Vector3.zero);
		mwc._hatchController = ClipParts.Add<MudballHatchController>("Hatch", Vector3.zero);
		mwc._boulderController = boulder.AddComponent<MudballWallBoulderController>();
		mwc._introGroup = intro;
		mwc._preJumpGroup = preJump;
		mwc._catapultGroup = catapult;
		mwc._wallGroup = wall;
		mwc._exitGroup = exit;
		mwc._zoombiniSpawnPoint = spawn;
	}

	static GameObject ToggleGroup<T>(string name, Transform parent, Func<T, int, UnityEngine.Events.UnityAction<bool>> hook) where T : Component
	{
		GameObject go = GameBoot.At(name, Vector3.zero, parent);
		ToggleGroup group = go.AddComponent<ToggleGroup>();
		// Each group gets five toggles sharing one ToggleGroup. Every toggle's onValueChanged goes
		// to the listener the hook returns for the T component added beside it.
		for (int i = 0; i < 5; i++)
		{
			GameObject t = GameBoot.At(name + i, Vector3.zero, go.transform);
			t.AddComponent<RectTransform>();
			ToggleImage toggle = t.AddComponent<ToggleImage>();
			toggle.group = group;
			toggle.onValueChanged.AddListener(hook(t.AddComponent<T>(), i));
		}
		return go;
	}

	// Rows of panels of five tiles: the easy wall has one panel per row (25 tiles), the hard wall five (125).
	static MudballWallGrid Grid(string name, int panels, Vector3 origin)
	{
		// The MudballWallGrid component is added last, after all rows, panels and tiles exist
		// under the grid object.
		GameObject grid = GameBoot.At(name, origin);
		for (int r = 0; r < 5; r++)
		{
			GameObject row = GameBoot.At(name + " Row" + r, origin, grid.transform);
			row.AddComponent<MudballWallGridRow>();
			for (int p = 0; p < panels; p++)
			{
				GameObject column = GameBoot.At(name + " Row" + r + " Panel" + p, origin, row.transform);
				column.AddComponent<MudballWallGridColumn>();
				for (int i = 0; i < 5; i++)
				{
					GameObject tile = new GameObject(name + " Tile" + r + p + i);
					tile.AddComponent<RectTransform>();
					tile.transform.SetParent(column.transform, false);
					// Each panel is offset by 20 on both axes. For example, row 1, panel 2, tile 3
					// lands at origin + (100·3 + 20·2, -100·1 + 20·2) = origin + (340, -60).
					tile.transform.position = origin + new Vector3(100f * i + 20f * p, -100f * r + 20f * p, 0f);
					tile.AddComponent<Image>();
					tile.AddComponent<MudballWallTile>();
				}
			}
		}
		return grid.AddComponent<MudballWallGrid>();
	}

	// The art the scene's sprite fields reference (blank placeholders here).
	static void Art(Component c)
	{
		// Each public Sprite field is loaded by its own field name from the MudballWall resources
		// folder.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.FieldType == typeof(Sprite))
			{
				f.SetValue(c, Resources.Load<Sprite>("MudballWall/" + f.Name));
			}
		}
	}

	static MudballWallController Mwc
	{
		get { return MudballWallController.Instance; }
	}

	static MudballMachineController Machine
	{
		get { return Mwc._mudballMachineController; }
	}

	static List<int> StartJourney(int partySize, int level, int seed)
	{
		GameBoot.BootWithNewUser("Ann");
		// Here the party comes from Zoombini.GenerateRandomSet; the seed is applied only later, in
		// StartModule.
		List<int> ids = JourneyParty.Set(Zoombini.GenerateRandomSet(partySize), 2, 2, level);
		StartModule(seed);
		return ids;
	}

	static void StartPractice(int level, int seed)
	{
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		// Practice mode sets no party; the fill-colour test sees 16 zoombinis there.
		dm.CurrentPuzzleMode = PuzzleMode.PRACTICE;
		dm.CurrentPuzzleLevel = level;
		StartModule(seed);
	}

	static void StartModule(int seed)
	{
		GameBoot.RegisterModule(Module.MudballWall, BuildScene);
		// The seed is set just before loading, so the wall the module builds repeats for a given
		// seed.
		UnityEngine.Random.InitState(seed);
		GameBoot.LoadModule(Module.MudballWall, 1f);
	}

	static void WaitForMachine()
	{
		// The machine is ready when its arrow is usable, no zoombini is moving and the catapult
		// holds min(3, party minus those on the wall). For example, a party of 5 with 2 over needs
		// 3 on the catapult, and a party of 4 with 3 over needs 1.
		Assert.True(GameBoot.RunUntil(delegate() { return Machine.arrowButton.interactable && SceneFields.Get<int>(Mwc, "_zoombinisMoving") == 0 && Mwc._catapultGroup.CountFilledSlots() == Math.Min(3, PartySize() - Mwc._wallGroup.Occupants.Count); }, 15f));
	}

	static int PartySize()
	{
		return SceneFields.Get<List<ZoombiniController>>(Mwc, "_zoombinis").Count;
	}

	static Toggle[] Toggles(GameObject group)
	{
		// Inactive toggles are included, so the fill toggles can still be found at levels where
		// they are hidden. Child order keeps index i on the toggle hooked with value i.
		return group.GetComponentsInChildren<Toggle>(true);
	}

	static List<MudballWallTile> Tiles()
	{
		// Only the grid the controller chose (its private _grid) is searched.
		return new List<MudballWallTile>(SceneFields.Get<MudballWallGrid>(Mwc._gridController, "_grid").GetComponentsInChildren<MudballWallTile>());
	}

	static MudballWallTile Find(Predicate<MudballWallTile> match)
	{
		return Tiles().Find(match);
	}

	// The player's choice on the machine: colour, shape (the splat arm's SWF reports its landing), fill colour at the hard levels.
	static void Choose(MudballWallTile target)
	{
		Toggle colour = Toggles(Machine.colorGroup)[(int)target._color];
		// Each toggle is clicked only when it is off, so a value already chosen is left as it is
		// and its wait is skipped.
		if (!colour.isOn)
		{
			Assert.True(UiClicks.Click(colour));
			GameHost.RunSeconds(0.6f);
		}
		Toggle shape = Toggles(Machine.shapeGroup)[(int)target._shape];
		if (!shape.isOn)
		{
			Assert.True(UiClicks.Click(shape));
			GameHost.RunFrames(3);
			// After the shape click, the test dispatches SplatArmLanded on the splat arm's clip
			// itself, three frames later.
			Machine._splatArmController.Clip.dispatchEvent(new CEvent("SplatArmLanded"));
			GameHost.RunSeconds(0.6f);
		}
		// Levels 0 and 1 only ask for fill value 5 (see the theory test), and here fill is chosen
		// only when the tile's fill is not None.
		if (target._fillColor != MudballWallColors.None)
		{
			Toggle fill = Toggles(Machine.shapeColorGroup)[(int)target._fillColor];
			if (!fill.isOn)
			{
				Assert.True(UiClicks.Click(fill));
				GameHost.RunSeconds(0.6f);
			}
		}
	}

	// Presses the machine's arrow; the disk's SWF sends MudballFired during the shot (or after it, late).
	static List<string> Fire(bool late = false)
	{
		Assert.True(UiClicks.Click(Machine.arrowButton));
		Assert.False(Machine.arrowButton.interactable);
		// A late shot waits 15 frames before MudballFired instead of 3. The narration heard in the
		// next half second is returned.
		GameHost.RunFrames(late ? 15 : 3);
		Machine._diskController.Clip.dispatchEvent(new CEvent("MudballFired"));
		return Narration.Heard(0.5f);
	}

	// The boulder's Animator sends LaunchFinished at the end of each launch it was triggered for.
	static int LandBoulders()
	{
		Animator animator = Mwc._boulderController.GetComponent<Animator>();
		int launched = 0;
		// Each LaunchFinished can lead the boulder to set Launch again for the next zoombini, so
		// the loop runs until no trigger is left and returns the number of zoombinis launched.
		while (animator.IsTriggerSet("Launch"))
		{
			animator.ResetTrigger("Launch");
			Mwc._boulderController.SendMessage("LaunchFinished");
			launched++;
			GameHost.RunSeconds(1f);
		}
		return launched;
	}

	static int Shoot(MudballWallTile target, bool late = false)
	{
		Choose(target);
		Fire(late);
		return LandBoulders();
	}

	static Vector3 LastSplat()
	{
		Transform container = _flyingMud._mudballContainer.transform;
		// The newest splat is taken to be the container's last child.
		return container.GetChild(container.childCount - 1).position;
	}

	/// <summary>
	/// Level 0 hides the fill toggles and shows the hard-button cover. A tile whose colour and
	/// shape toggles are both off makes Choose click both, and the splat then lands on that tile.
	/// </summary>
	[Fact]
	public void TheMachineFormsABallAndFiresItAtTheTileTheCombinationNames()
	{
		StartJourney(5, 0, 11);
		WaitForMachine();
		Assert.True(GameBoot.RunUntil(delegate() { return Tiles().Exists(delegate(MudballWallTile t) { return t._value == 2; }); }, 5f));
		Assert.Equal(7, Mwc._mudballWallConfigData._data[4]._attempts);
		Assert.Equal(6, Machine.GetMudLevel());
		Assert.Equal("formed_ball", Mwc._mudballClipController._baseController.Clip.currentLabel);
		Assert.True(Machine.hardButtonCoverUp.enabled);
		Assert.All(Toggles(Machine.shapeColorGroup), delegate(Toggle t) { Assert.False(t.gameObject.activeSelf); });

		MudballWallTile target = Find(delegate(MudballWallTile t) { return t._value == 0 && Toggles(Machine.colorGroup)[(int)t._color].isOn == false && Toggles(Machine.shapeGroup)[(int)t._shape].isOn == false; });
		Choose(target);
		Assert.Equal(target._shape.ToString().ToLower() + "_none", Mwc._mudballClipController._shapeController.Clip.currentLabel);
		Assert.True(Mwc._mudballClipController._baseController.Clip.getChildByName("color_ball_" + target._color.ToString().ToLower() + "_clip").visible);
		Fire();
		Assert.Equal(target.transform.position, LastSplat());
	}

	/// <summary>
	/// A tile's dots launch that many zoombinis only the first time it is hit. Every shot, hit or
	/// not, lowers the mud level by one: 6, then 5, 4 and 3.
	/// </summary>
	[Fact]
	public void ADottedTileLaunchesThatManyOnceAndEveryShotUsesMud()
	{
		StartJourney(5, 0, 12);
		WaitForMachine();
		Assert.True(GameBoot.RunUntil(delegate() { return Tiles().Exists(delegate(MudballWallTile t) { return t._value == 2; }); }, 5f));
		MudballWallTile two = Find(delegate(MudballWallTile t) { return t._value == 2; });

		Assert.Equal(2, Shoot(two));
		Assert.Equal(2, Mwc._wallGroup.Occupants.Count);
		Assert.Equal(5, Machine.GetMudLevel());
		Assert.True(Hud.Button("Arrow").interactable);

		WaitForMachine();
		Assert.Equal(0, Shoot(two));
		Assert.Equal(4, Machine.GetMudLevel());
		WaitForMachine();
		Assert.Equal(0, Shoot(Find(delegate(MudballWallTile t) { return t._value == 0; })));
		Assert.Equal(3, Machine.GetMudLevel());
		Assert.Equal(2, Mwc._wallGroup.Occupants.Count);
	}

	[Fact]
	public void EveryoneOverOnTheLastMudSucceedsAndTheArrowLeavesWithNoneLost()
	{
		// Five misses on empty tiles bring this three-zoombini party's mud to 0; a final shot on
		// the three-dot tile then sends everyone over.
		List<int> ids = StartJourney(3, 0, 13);
		WaitForMachine();
		Assert.True(GameBoot.RunUntil(delegate() { return Tiles().Exists(delegate(MudballWallTile t) { return t._value == 3; }); }, 5f));
		List<MudballWallTile> empty = Tiles().FindAll(delegate(MudballWallTile t) { return t._value == 0; });
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal(0, Shoot(empty[i]));
			WaitForMachine();
		}
		Assert.Equal(0, Machine.GetMudLevel());

		Choose(Find(delegate(MudballWallTile t) { return t._value == 3; }));
		List<string> heard = Fire();
		Animator animator = Mwc._boulderController.GetComponent<Animator>();
		bool celebrated = false;
		string last = Narration.Playing();
		// For each of the three launches, the boulder is finished by hand and 30 frames are run,
		// recording each new narration and whether celebration zoombinis are set with SFX off at
		// that moment.
		for (int launch = 0; launch < 3; launch++)
		{
			Assert.True(animator.IsTriggerSet("Launch"));
			animator.ResetTrigger("Launch");
			Mwc._boulderController.SendMessage("LaunchFinished");
			for (int i = 0; i < 30; i++)
			{
				GameHost.RunFrames(1);
				string now = Narration.Playing();
				if (now != null && now != last)
				{
					heard.Add(now);
					celebrated = SceneFields.Get<List<MultipartBodyController>>(CelebrationController.Instance, "_zoombinis") != null && !SceneFields.Get<bool>(CelebrationController.Instance, "_playSFX");
				}
				last = now;
			}
		}
		Assert.False(animator.IsTriggerSet("Launch"));
		Assert.Equal(3, Mwc._wallGroup.Occupants.Count);
		// Only one narration is heard over the shot and all launches, and it is the success line.
		Assert.Single(heard);
		Assert.StartsWith("Succeed", heard[0]);
		Assert.True(celebrated);
		Assert.False(Machine.arrowButton.interactable);

		Assert.True(Hud.PressArrow());
		GameHost.RunSeconds(3f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		Assert.Equal(ids, DataManager.Instance.CurrentUserData.currentParty.IDs);
	}

	/// <summary>
	/// After five misses, a late sixth shot at an empty tile plays only the lose narration. Leaving
	/// then empties the current party and moves all three ids to the shelter-rock party.
	/// </summary>
	[Fact]
	public void MudOutWithZoombinisWaitingLosesAndTheArrowLeavesWithThoseNotOver()
	{
		List<int> ids = StartJourney(3, 0, 14);
		WaitForMachine();
		Assert.False(Hud.Button("Arrow").interactable);
		Assert.True(GameBoot.RunUntil(delegate() { return Tiles().Exists(delegate(MudballWallTile t) { return t._value == 3; }); }, 5f));
		List<MudballWallTile> empty = Tiles().FindAll(delegate(MudballWallTile t) { return t._value == 0; });
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal(0, Shoot(empty[i]));
			WaitForMachine();
		}
		Choose(empty[5]);
		Assert.Equal(new List<string> { "LoseMudballWall" }, Fire(true));
		Assert.True(Hud.Button("Arrow").interactable);
		Assert.False(Machine.arrowButton.interactable);

		Assert.True(Hud.PressArrow());
		GameHost.RunSeconds(3f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		Assert.Empty(DataManager.Instance.CurrentUserData.currentParty.IDs);
		Assert.Equal(ids, DataManager.Instance.CurrentUserData.shelterRockParty.IDs);
	}

	/// <summary>
	/// With four zoombinis, a three-dot tile launches 3, and a two-dot tile can then launch only
	/// the 1 still waiting.
	/// </summary>
	[Fact]
	public void ATileWithMoreDotsThanZoombinisLeftLaunchesTheOnesThereAre()
	{
		StartJourney(4, 0, 15);
		WaitForMachine();
		Assert.True(GameBoot.RunUntil(delegate() { return Tiles().Exists(delegate(MudballWallTile t) { return t._value == 3; }); }, 5f));
		Assert.Equal(3, Shoot(Find(delegate(MudballWallTile t) { return t._value == 3; })));
		WaitForMachine();
		Assert.Equal(1, Shoot(Find(delegate(MudballWallTile t) { return t._value == 2; })));
		Assert.Equal(4, Mwc._wallGroup.Occupants.Count);
	}

	[Fact]
	public void FromLevelTwoTheFillColourIsChosenTooAndNamesThePanel()
	{
		// From level 2 the cover is hidden and the shape clip's label combines shape and fill
		// colour, as checked after Choose.
		StartPractice(2, 16);
		Assert.Equal(16, PartySize());
		WaitForMachine();
		Assert.False(Machine.hardButtonCoverUp.enabled);
		MudballWallTile target = Find(delegate(MudballWallTile t) { return !Toggles(Machine.colorGroup)[(int)t._color].isOn && !Toggles(Machine.shapeGroup)[(int)t._shape].isOn && !Toggles(Machine.shapeColorGroup)[(int)t._fillColor].isOn; });
		Choose(target);
		Assert.Equal(target._shape.ToString().ToLower() + "_" + target._fillColor.ToString().ToLower(), Mwc._mudballClipController._shapeController.Clip.currentLabel);
		Fire();
		Assert.Equal(target.transform.position, LastSplat());
	}

	[Theory]
	[InlineData(0, 2, 21)]
	[InlineData(1, 1, 22)]
	[InlineData(2, 3, 23)]
	[InlineData(3, 2, 24)]
	public void EachLevelMapsEveryCombinationToOneTileWithShiftedOrders(int level, int alignedAttributes, int seed)
	{
		StartPractice(level, seed);
		GameHost.RunFrames(2);
		// Hard levels ask every fill value 0 to 4 (5 × 5 × 5 = 125 combinations). Easy levels ask
		// only fill value 5 (5 × 5 × 1 = 25).
		bool hard = level >= 2;
		MudballWallGridController grids = Mwc._gridController;
		HashSet<MudballWallTile> named = new HashSet<MudballWallTile>();
		for (int c = 0; c < 5; c++)
		{
			for (int s = 0; s < 5; s++)
			{
				for (int f = hard ? 0 : 5; f < (hard ? 5 : 6); f++)
				{
					MudballWallTile tile = grids.GetTileToShootAt((MudballWallColors)c, (MudballWallShapes)s, (MudballWallColors)f);
					Assert.Equal((MudballWallColors)c, tile._color);
					Assert.Equal((MudballWallShapes)s, tile._shape);
					Assert.Equal((MudballWallColors)f, tile._fillColor);
					named.Add(tile);
				}
			}
		}
		// Because every combination is checked to return a tile with exactly its attributes, and
		// the set's size equals the combination count, no two combinations share a tile.
		Assert.Equal(hard ? 125 : 25, named.Count);

		// An attribute follows one wall dimension when its value depends on that index alone (row, panel or place in the panel).
		MudballWallGrid grid = SceneFields.Get<MudballWallGrid>(grids, "_grid");
		MudballWallGridRow[] rows = grid.GetComponentsInChildren<MudballWallGridRow>();
		int aligned = 0;
		// Each attribute is tested against each dimension, so at most nine pairs can count toward
		// the expected total.
		foreach (Func<MudballWallTile, int> attribute in new Func<MudballWallTile, int>[] { t => (int)t._color, t => (int)t._shape, t => (int)t._fillColor })
		{
			for (int dimension = 0; dimension < 3; dimension++)
			{
				Dictionary<int, int> byIndex = new Dictionary<int, int>();
				bool follows = true;
				for (int r = 0; r < 5; r++)
				{
					MudballWallGridColumn[] panels = rows[r].GetComponentsInChildren<MudballWallGridColumn>();
					for (int p = 0; p < panels.Length; p++)
					{
						MudballWallTile[] tiles = panels[p].GetComponentsInChildren<MudballWallTile>();
						for (int i = 0; i < 5; i++)
						{
							int index = dimension == 0 ? r : dimension == 1 ? p : i;
							int value = attribute(tiles[i]);
							// TryAdd records the first value seen for an index; a later tile at
							// that index must have the same value, or follows becomes false.
							follows &= byIndex.TryAdd(index, value) || byIndex[index] == value;
						}
					}
				}
				// Five distinct values are also required. On the easy wall the panel index is
				// always 0, so it cannot align, and the constant fill colour never aligns there.
				if (follows && new HashSet<int>(byIndex.Values).Count == 5)
				{
					aligned++;
				}
			}
		}
		Assert.Equal(alignedAttributes, aligned);
	}
}
