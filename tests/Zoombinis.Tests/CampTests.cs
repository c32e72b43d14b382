/*
 * Exercises the Shelter Rock and Shade Tree camps and the road scene end to end. Each camp test
 * calls Arrive, which boots a fresh user, sets a travelling party, lets the caller adjust the user
 * data and then loads a camp scene that BuildCamp assembles by hand. The test then advances time
 * with GameHost, drags zoombinis with DropOn and clicks buttons and eggs, and checks the scene,
 * the live UserData and the copy read back from PlayerPrefs. Road tests go through TakeTheRoad and
 * BuildRoad in the same way. The builders store what they make in _camp and _road for the helpers
 * to read, and every exception the engine logs is collected so NoExceptions can fail on it.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shelter Rock and Shade Tree (the camps) and the Road to Zoombiniville.
public class CampTests : IDisposable
{
	/// <summary>
	/// Disposed last in Dispose, after the log handler is removed and the empty builders are
	/// registered again.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// Holds the message and stack trace of each exception the engine logs, one entry per
	/// exception. NoExceptions fails with all of them joined.
	/// </summary>
	readonly List<string> _exceptions = new List<string>();
	/// <summary>
	/// Set only by BuildCamp when a camp module loads, so the camp helpers need a prior Arrive
	/// call.
	/// </summary>
	Camp _camp;
	/// <summary>
	/// Set only by BuildRoad, which runs when TakeTheRoad's PuzzleDone call loads the road module.
	/// </summary>
	Road _road;

	/// <summary>
	/// Handles to the parts of the hand-built camp that tests drive or inspect.
	/// </summary>
	class Camp
	{
		public RestStopController controller;
		/// <summary>
		/// Each group is built with 16 slots, one per zoombini of a full party.
		/// </summary>
		public DestinationGroup ground, upperExit, lowerExit;
		public List<Transform> groundSpots = new List<Transform>();
		/// <summary>
		/// Indexed [row, column]: 5 rows of 7 visible cells. This is the reverse of the Cubby
		/// helper, which takes column first.
		/// </summary>
		public Transform[,] cells = new Transform[5, 7];
		public CubbyController cubby;
		/// <summary>
		/// Every button is bound to a controller handler through Wired, and tests press them with
		/// UiParts.Click.
		/// </summary>
		public Button pageLeft, pageRight, columnLeft, columnRight, upperPath, lowerPath;
		public GearAnimationController leftGear, rightGear;
		public EasterEggAnimation cloud;
		public MultipartEasterEggAnimation critter;
		public EasterEggGroup flowers;
		public SpriteRenderer sky;
	}

	class Road
	{
		public RoadController controller;
		public DestinationGroup formation;
		public Text title, prefix, population;
		public Button clickCatcher;
	}

	/// <summary>
	/// Subscribes before anything loads, so exceptions raised during setup are also caught.
	/// </summary>
	public CampTests()
	{
		Application.logMessageReceived += OnLog;
		EmptyScenes();
	}

	// The scenes passed through load empty, and the builders of this file do not outlive its tests (the engine keeps builders).
	static void EmptyScenes()
	{
		// The camps and the road are registered again with real builders by Arrive and
		// TakeTheRoad. Scenes reached by leaving, such as the map or Zoombiniville, keep the empty
		// builder.
		foreach (Module m in new[] { Module.ZoombiniIsle, Module.MapInterstitial, Module.Zoombiniville, Module.ShelterRock, Module.ShadeTree, Module.RoadToZoombiniville })
		{
			GameBoot.RegisterModule(m, delegate() { });
		}
	}

	/// <summary>
	/// Undoes the constructor in reverse: stops listening to the log, restores the empty builders,
	/// then disposes the boot.
	/// </summary>
	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		EmptyScenes();
		_boot.Dispose();
	}

	/// <summary>
	/// Keeps only LogType.Exception; errors and warnings do not fail a test.
	/// </summary>
	void OnLog(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			_exceptions.Add(message + "\n" + stackTrace);
		}
	}

	/// <summary>
	/// Builds a whole camp under one root in this order: ground spots, cubby, exit groups, eggs,
	/// sky. It then writes each part into the controller's private fields by name with
	/// SceneFields.Set. _camp is assigned last, so it is only seen once every field is filled.
	/// </summary>
	void BuildCamp(Module which)
	{
		Camp c = new Camp();
		GameObject root = GameBoot.At(which.ToString(), Vector3.zero);
		c.controller = root.AddComponent<RestStopController>();
		Transform canvas = UiParts.Add<Canvas>("Canvas", root.transform).transform;

		// The walk-in path begins at (-900, -300), the same point as the spawn point set on the
		// controller below.
		DropTargets.Path("CampWalkIn", new Vector3(-900f, -300f, 0f), new Vector3(-850f, -250f, 0f));
		c.ground = DropTargets.Group("Ground", "CampWalkIn", DropTargets.Row(new Vector3(-750f, -300f, 0f), 100f, 16));
		for (int i = 0; i < 16; i++)
		{
			// Each ground spot is a drop target placed at the group's slot position and tagged
			// with its index. It carries a Glow child with a SpriteRenderer and a SpriteFader.
			RestStopDropTargetController spot = DropTargets.Add<RestStopDropTargetController>("Ground Spot " + i, c.ground.GetSlotPosition(i), new Vector2(90f, 90f), c.ground.transform);
			spot.gameObject.AddComponent<GroundSpotMarker>().index = i;
			GameObject glow = GameBoot.At("Glow", spot.transform.position, spot.transform);
			glow.AddComponent<SpriteRenderer>();
			glow.AddComponent<SpriteFader>();
			c.groundSpots.Add(spot.transform);
		}

		GameObject cubbyObject = GameBoot.At("Cubby", Vector3.zero, root.transform);
		// The cubby stays inactive while it is built. Unity only calls Awake and OnEnable on
		// components of an inactive object when it is activated, so CubbyController starts with
		// its injected fields already set.
		cubbyObject.SetActive(false);
		List<CubbyRowContainer> rows = new List<CubbyRowContainer>();
		for (int r = 0; r < 5; r++)
		{
			// Rows stack upward from y = 100: row 0 at 100, row 4 at 500.
			GameObject row = GameBoot.At("Row " + r, new Vector3(0f, 100f + 100f * r, 0f), cubbyObject.transform);
			CubbyRowContainer container = row.AddComponent<CubbyRowContainer>();
			SceneFields.Set(container, "scrollingBackground", GameBoot.At("Scrolling", row.transform.position, row.transform));
			for (int col = 0; col < 7; col++)
			{
				// Cell x runs -300 + 100·col, so column 0 is at -300 and column 6 at 300. Each
				// cell takes its row's y.
				DropTargetController cell = DropTargets.Add<DropTargetController>("Cell " + r + "," + col, new Vector3(-300f + 100f * col, row.transform.position.y, 0f), new Vector2(90f, 90f), row.transform);
				CubbySpotMarker marker = cell.gameObject.AddComponent<CubbySpotMarker>();
				marker.row = r;
				marker.col = col;
				c.cells[r, col] = cell.transform;
			}
			// The containers go into _rowContainers in row order, 0 to 4.
			rows.Add(container);
		}
		c.cubby = cubbyObject.AddComponent<CubbyController>();
		SceneFields.Set(c.cubby, "_rowContainers", rows);
		SceneFields.Set(c.cubby, "_normalShadows", GameBoot.At("Shadows", Vector3.zero, cubbyObject.transform));
		SceneFields.Set(c.cubby, "_scrollingShadows", GameBoot.At("Scrolling Shadows", Vector3.zero, cubbyObject.transform));
		c.leftGear = ClipParts.Add<GearAnimationController>("Gear Left", new Vector3(-450f, 300f, 0f), cubbyObject.transform);
		c.rightGear = ClipParts.Add<GearAnimationController>("Gear Right", new Vector3(450f, 300f, 0f), cubbyObject.transform);
		SceneFields.Set(c.cubby, "_leftGears", new[] { c.leftGear });
		SceneFields.Set(c.cubby, "_rightGears", new[] { c.rightGear });
		// The assignment inside the call stores each button in the Camp and hands the same button
		// to the cubby. Its click is bound to the matching cubby handler.
		SceneFields.Set(c.cubby, "_pageLeft", c.pageLeft = Wired("Page Left", canvas, c.cubby.OnPageLeft));
		SceneFields.Set(c.cubby, "_pageRight", c.pageRight = Wired("Page Right", canvas, c.cubby.OnPageRight));
		SceneFields.Set(c.cubby, "_columnLeft", c.columnLeft = Wired("Column Left", canvas, c.cubby.OnColumnLeft));
		SceneFields.Set(c.cubby, "_columnRight", c.columnRight = Wired("Column Right", canvas, c.cubby.OnColumnRight));
		// Activated only now that every cubby field is set.
		cubbyObject.SetActive(true);

		// Both exit paths leave from (800, -300). One climbs to the upper exit row at y 650, the
		// other drops to the lower row at -650.
		DropTargets.Path("UpperExit", new Vector3(800f, -300f, 0f), new Vector3(800f, 650f, 0f));
		DropTargets.Path("LowerExit", new Vector3(800f, -300f, 0f), new Vector3(800f, -650f, 0f));
		c.upperExit = DropTargets.Group("Upper Exit", "UpperExit", DropTargets.Row(new Vector3(-750f, 650f, 0f), 100f, 16));
		c.lowerExit = DropTargets.Group("Lower Exit", "LowerExit", DropTargets.Row(new Vector3(-750f, -650f, 0f), 100f, 16));

		// The eggs go into _easterEggs as cloud, critter, flowers. That is index 0, 1, 2, matching
		// the numbers the tests find in EasterEggsFound: flowers 2, critter 1, cloud 0.
		c.cloud = GameBoot.At("Cloud Egg", new Vector3(600f, 600f, 0f), root.transform).AddComponent<EasterEggAnimation>();
		SceneFields.Set(c.cloud, "_animation", ClipParts.Add<SortedEntityAnimationController>("Cloud Art", c.cloud.transform.position, c.cloud.transform));
		c.critter = GameBoot.At("Critter Egg", new Vector3(-600f, 600f, 0f), root.transform).AddComponent<MultipartEasterEggAnimation>();
		SceneFields.Set(c.critter, "_animation", ClipParts.Add<SortedEntityAnimationController>("Critter Art", c.critter.transform.position, c.critter.transform));
		SceneFields.Set(c.critter, "_startFrames", new[] { "peek", "wave" });
		c.flowers = GameBoot.At("Flower Egg", new Vector3(0f, 650f, 0f), root.transform).AddComponent<EasterEggGroup>();
		SceneFields.Set(c.flowers, "_elements", new List<GameObject> { GameBoot.At("Red", Vector3.zero, c.flowers.transform), GameBoot.At("Blue", Vector3.zero, c.flowers.transform) });
		SceneFields.Set(c.flowers, "_sfx", "");
		// The sky starts on layer Background at order 3. The cloud egg test checks that it moves
		// to Below at 0 while the cloud plays and returns afterwards.
		c.sky = GameBoot.At("Sky", Vector3.zero, root.transform).AddComponent<SpriteRenderer>();
		c.sky.sortingLayerName = "Background";
		c.sky.sortingOrder = 3;

		SceneFields.Set(c.controller, "_thisRestStop", which);
		SceneFields.Set(c.controller, "_zoombiniPool", GameBoot.At("Zoombini Pool", new Vector3(0f, -2000f, 0f), root.transform).AddComponent<ZoombiniPool>());
		SceneFields.Set(c.controller, "_zoombiniSpawnPoint", GameBoot.At("Spawn Point", new Vector3(-900f, -300f, 0f), root.transform));
		SceneFields.Set(c.controller, "_groundDestinationGroup", c.ground);
		SceneFields.Set(c.controller, "_cubbyController", c.cubby);
		SceneFields.Set(c.controller, "_upperPath", c.upperPath = Wired("Upper Path", canvas, c.controller.OnUpperPath));
		SceneFields.Set(c.controller, "_lowerPath", c.lowerPath = Wired("Lower Path", canvas, c.controller.OnLowerPath));
		// Shelter Rock sends its upper path to 1 and its lower path to 2; any other camp uses 3
		// for both. The path tests read these back as User.currentPath.
		SceneFields.Set(c.controller, "_upperPathId", which == Module.ShelterRock ? 1 : 3);
		SceneFields.Set(c.controller, "_lowerPathId", which == Module.ShelterRock ? 2 : 3);
		SceneFields.Set(c.controller, "_upperExitGroup", c.upperExit);
		SceneFields.Set(c.controller, "_lowerExitGroup", c.lowerExit);
		SceneFields.Set(c.controller, "_easterEggs", new EasterEggBase[] { c.cloud, c.critter, c.flowers });
		SceneFields.Set(c.controller, "_cloudEasterEgg", c.cloud);
		SceneFields.Set(c.controller, "_cloudBackground", c.sky.gameObject);
		SceneFields.Set(c.controller, "_backgroundAnimation", ClipParts.Add<SortedEntityAnimationController>("Background", Vector3.zero, root.transform));
		_camp = c;
	}

	/// <summary>
	/// Builds the road scene: a 16-slot formation fed by a walk-in path from (0, -900), three
	/// signpost texts, bird and bee animations and a full-screen button. Each part is written into
	/// the RoadController's fields, and the result is kept in _road.
	/// </summary>
	void BuildRoad()
	{
		Road r = new Road();
		GameObject root = GameBoot.At("Road", Vector3.zero);
		r.controller = root.AddComponent<RoadController>();
		Transform canvas = UiParts.Add<Canvas>("Canvas", root.transform).transform;
		DropTargets.Path("RoadWalkIn", new Vector3(0f, -900f, 0f), new Vector3(0f, -500f, 0f));
		r.formation = DropTargets.Group("Formation", "RoadWalkIn", DropTargets.Row(new Vector3(-750f, -200f, 0f), 100f, 16));
		// The pool sits at (0, -900), where the walk-in path starts. The road test measures
		// progress from that point.
		SceneFields.Set(r.controller, "_zoombiniPool", GameBoot.At("Zoombini Pool", new Vector3(0f, -900f, 0f), root.transform).AddComponent<ZoombiniPool>());
		SceneFields.Set(r.controller, "_destinationGroup", r.formation);
		SceneFields.Set(r.controller, "_signpostTitle", r.title = UiParts.Add<Text>("Signpost Title", canvas));
		SceneFields.Set(r.controller, "_signpostPopulationPrefix", r.prefix = UiParts.Add<Text>("Signpost Prefix", canvas));
		SceneFields.Set(r.controller, "_zoombinivillePopulationValue", r.population = UiParts.Add<Text>("Signpost Population", canvas));
		SceneFields.Set(r.controller, "_birdsAnimation", ClipParts.Add<SortedEntityAnimationController>("Birds", new Vector3(300f, 400f, 0f), root.transform));
		SceneFields.Set(r.controller, "_beeAnimation", ClipParts.Add<SortedEntityAnimationController>("Bee", new Vector3(-300f, 400f, 0f), root.transform));
		// The click catcher gets only a listener bound to OnClick; it is not written into any
		// controller field.
		r.clickCatcher = Wired("Click Catcher", canvas, r.controller.OnClick);
		_road = r;
	}

	/// <summary>
	/// Adds a Button under the canvas and binds onClick to the given handler; returns the button so
	/// callers can keep it.
	/// </summary>
	static Button Wired(string name, Transform canvas, UnityEngine.Events.UnityAction onClick)
	{
		Button b = UiParts.Add<Button>(name, canvas);
		b.onClick.AddListener(onClick);
		return b;
	}

	// A new player whose party (of `arriving`) has just passed the last puzzle of `path`; `before` sets up what waits at the camps.
	List<int> Arrive(Module camp, int path, int arriving, Action<UserData> before = null)
	{
		GameBoot.BootWithNewUser("Ann");
		List<int> ids = JourneyParty.Set(Zoombini.GenerateRandomSet(arriving), path, 3, 0);
		if (before != null)
		{
			before(DataManager.Instance.CurrentUserData);
		}
		GameBoot.RegisterModule(camp, delegate() { BuildCamp(camp); });
		GameBoot.LoadModule(camp);
		return ids;
	}

	static List<int> Waiting(UserData user, int count)
	{
		// The new zoombinis are only created, not placed. Callers put them in a cubby or a camp
		// party.
		return user.createdZoombinis.AddNewZoombinis(Zoombini.GenerateRandomSet(count));
	}

	// Press on the zoombini and drag it until it hangs over the target (it hangs below the pointer), then let go.
	static void DropOn(ZoombiniController zc, Transform target)
	{
		// Each step sends the mouse message straight to the zoombini and runs a frame, so the
		// press, the drag and the release each get one frame to act.
		Input.SetMousePosition(zc.transform.position);
		Input.SetMouseButton(0, true);
		zc.SendMessage("OnMouseDown");
		GameHost.RunFrames(1);
		Input.SetMousePosition(target.position);
		zc.SendMessage("OnMouseDrag");
		// Mirrors the zoombini's offset about the target. If the zoombini hangs a distance d below
		// the pointer, it sits at target − d, so aim = target + d and the next drag brings it to
		// exactly target. For example, with the target at (0,0) and the zoombini at (0,-60), the
		// pointer moves to (0,60).
		Vector3 aim = target.position + (target.position - zc.transform.position);
		Input.SetMousePosition(new Vector3(aim.x, aim.y, 0f));
		zc.SendMessage("OnMouseDrag");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		zc.SendMessage("OnMouseUp");
		GameHost.RunFrames(1);
	}

	ZoombiniController Ground(int slot)
	{
		// Reads the zoombini held in the given ground slot.
		return (ZoombiniController)_camp.ground.GetControllerAtIndex(slot);
	}

	ZoombiniController Cubby(int col, int row)
	{
		// Reads the cubby's private grid, column first then row, over the seven visible columns;
		// an empty cell reads as null. The tests show that visible column c holds data column c +
		// scrollPosition. At the opening position −1, visible column 1 shows data column 0.
		return SceneFields.Get<List<List<ZoombiniController>>>(_camp.cubby, "_zoombinis")[col][row];
	}

	void NoExceptions()
	{
		Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));
	}

	static UserData User
	{
		get { return DataManager.Instance.CurrentUserData; }
	}

	static UserData Saved()
	{
		// Rebuilds a UserData from the base64 JSON stored under the booted user's key. This is
		// what was last written to storage, not the live object.
		return new UserData(JSONNode.LoadFromBase64(PlayerPrefs.GetString("user_Ann")));
	}

	static bool Near(Vector3 a, Vector3 b)
	{
		// True within one unit on x and on y; z is ignored.
		return Mathf.Abs(a.x - b.x) < 1f && Mathf.Abs(a.y - b.y) < 1f;
	}

	static bool PopupShown()
	{
		return SceneFields.Get<AchievementPopup>(HUDController.Instance, "_achievementPopup").IsOnscreen;
	}

	static void Click(GameObject egg)
	{
		// Sends the click message straight to the egg, with no pointer position or frame.
		egg.SendMessage("OnMouseUpAsButton");
	}

	/// <summary>
	/// Sixteen arrive onto a camp whose earlier party of four was left there. Those four end up in
	/// the cubby's data column 0, rows 0–3, and the camp party becomes the arrivals.
	/// </summary>
	[Fact]
	public void ArrivingAtShelterRockThePartyStandsOnTheGroundTheOverflowGoesIntoTheCubbyAndTheArrivalIsCounted()
	{
		List<int> waiting = null;
		List<int> arriving = Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			waiting = Waiting(user, 4);
			DataManager.Instance.UpdateTravelPartyFromCamp(Module.ShelterRock, waiting);
		});

		Assert.Equal(16, _camp.ground.CountFilledSlots());
		for (int i = 0; i < 16; i++)
		{
			Assert.Equal(arriving[i], Ground(i).Data.id);
		}
		// Straight after loading, the leader already stands on its slot while the last arrival is
		// still walking in and cannot be dragged. After six seconds the last one is in place and
		// draggable.
		Assert.True(Near(_camp.ground.GetSlotPosition(0), Ground(0).transform.position));
		Assert.True(Ground(12).Draggable);
		Assert.False(Ground(15).Draggable);
		Assert.False(Near(_camp.ground.GetSlotPosition(15), Ground(15).transform.position));
		for (int r = 0; r < 4; r++)
		{
			Assert.Equal(waiting[r], Cubby(1, r).Data.id);
			Assert.Equal(waiting[r], User.shelterRockCubbies.GetColumn(0)[r]);
		}
		Assert.Equal(arriving, User.shelterRockParty.IDs);
		Assert.Equal(0, User.currentParty.CountParty());
		// Arrival is counted with the flag true: one cohort of 16. Path 0 is marked complete, and
		// the travelling party is emptied into the camp.
		Assert.Equal(1, User.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		Assert.Equal(16, User.cohortCounts.GetZoombiniCount(Module.ShelterRock, true));
		Assert.True(User.pathLevels.GetPathCompleted(0));
		Assert.True(_camp.upperPath.interactable);

		GameHost.RunSeconds(6f);
		Assert.True(Ground(15).Draggable);
		Assert.True(Near(_camp.ground.GetSlotPosition(15), Ground(15).transform.position));
		NoExceptions();
	}

	[Fact]
	public void ZoombinisMoveBetweenGroundAndCubbyTheCampPartyIsKeptAndThePathsLockBelowTheNeededSize()
	{
		List<int> arriving = Arrive(Module.ShelterRock, 0, 16);
		GameHost.RunSeconds(6f);
		ZoombiniController zc = Ground(0);

		// Row 2, visible column 3 at scroll −1 is data column 2. The ground party drops to 15, and
		// both path buttons then refuse clicks.
		DropOn(zc, _camp.cells[2, 3]);
		Assert.Same(zc, Cubby(3, 2));
		Assert.False(_camp.ground.Contains(zc));
		Assert.Equal(zc.Data.id, User.shelterRockCubbies.GetColumn(2)[2]);
		Assert.Equal(arriving.GetRange(1, 15), User.shelterRockParty.IDs);
		Assert.False(UiParts.Click(_camp.upperPath));
		Assert.False(UiParts.Click(_camp.lowerPath));

		// Returning it to ground spot 0 restores 16 and unlocks both paths.
		DropOn(zc, _camp.groundSpots[0]);
		Assert.Same(zc, Ground(0));
		Assert.False(_camp.cubby.Contains(zc));
		Assert.Equal(0, User.shelterRockCubbies.CountZoombinis());
		Assert.Equal(16, User.shelterRockParty.CountParty());
		Assert.Contains(zc.Data.id, User.shelterRockParty.IDs);
		Assert.True(_camp.upperPath.interactable);
		Assert.True(_camp.lowerPath.interactable);
		NoExceptions();
	}

	[Fact]
	public void AZoombiniDroppedOnATakenSpotOrNowhereGoesBackWhereItWas()
	{
		List<int> waiting = null;
		// Two waiting zoombinis fill data column 0, rows 0 and 1. That puts one under cells[1,1],
		// which is visible column 1.
		Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			waiting = Waiting(user, 2);
			user.shelterRockCubbies.PutZoombiniInCubby(0, 0, waiting[0]);
			user.shelterRockCubbies.PutZoombiniInCubby(0, 1, waiting[1]);
		});
		GameHost.RunSeconds(6f);
		ZoombiniController first = Ground(0);
		Vector3 home = first.transform.position;
		Transform nowhere = GameBoot.At("Nowhere", new Vector3(0f, -600f, 0f)).transform;

		// Ground spot 5 is taken, cells[1,1] is taken, and the bare transform has no drop target.
		// Each drop leaves the zoombini in ground slot 0 at exactly its old position.
		DropOn(first, _camp.groundSpots[5]);
		DropOn(first, _camp.cells[1, 1]);
		DropOn(first, nowhere);
		Assert.Same(first, Ground(0));
		Assert.Equal(home, first.transform.position);

		ZoombiniController cubbied = Cubby(1, 0);
		// Visible (4,4) at scroll −1 is data column 3, row 4, which the final check reads.
		DropOn(cubbied, _camp.cells[4, 4]);
		Assert.Same(cubbied, Cubby(4, 4));
		Vector3 cell = cubbied.transform.position;
		DropOn(cubbied, _camp.cells[1, 1]);
		DropOn(cubbied, _camp.groundSpots[3]);
		Assert.Same(cubbied, Cubby(4, 4));
		Assert.Equal(cell, cubbied.transform.position);
		Assert.Equal(16, User.shelterRockParty.CountParty());
		Assert.Equal(2, User.shelterRockCubbies.CountZoombinis());
		Assert.Equal(waiting[0], User.shelterRockCubbies.GetColumn(3)[4]);
		NoExceptions();
	}

	[Fact]
	public void TheCubbyScrollsByPageAndByColumnAndItsPositionIsKept()
	{
		List<int> waiting = null;
		Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			// Eleven zoombinis fill row 0 of data columns 0–10, one per column.
			waiting = Waiting(user, 11);
			for (int col = 0; col < 11; col++)
			{
				user.shelterRockCubbies.PutZoombiniInCubby(col, 0, waiting[col]);
			}
		});
		Assert.Equal(waiting[0], Cubby(1, 0).Data.id);
		Assert.False(_camp.pageLeft.interactable);

		// Paging right jumps from −1 to 4 here and spins the right gear for under half a second.
		// At 4, visible columns 1 to 5 show data columns 5 to 9 and visible 6 shows data 10;
		// paging right is then disabled.
		Assert.True(UiParts.Click(_camp.pageRight));
		Assert.True(_camp.rightGear.Clip.isPlaying);
		GameHost.RunSeconds(0.5f);
		Assert.False(_camp.rightGear.Clip.isPlaying);
		Assert.Equal(4, User.shelterRockState.scrollPosition);
		Assert.Equal(waiting[5], Cubby(1, 0).Data.id);
		Assert.Equal(waiting[9], Cubby(5, 0).Data.id);
		Assert.False(_camp.pageRight.interactable);

		Assert.True(UiParts.Click(_camp.pageLeft));
		GameHost.RunSeconds(0.5f);
		Assert.Equal(-1, User.shelterRockState.scrollPosition);
		Assert.Equal(waiting[0], Cubby(1, 0).Data.id);

		// A column step moves by one: −1 to 0, so visible 1, 5 and 6 show data columns 1, 5 and 6.
		Assert.True(UiParts.Click(_camp.columnRight));
		Assert.True(_camp.rightGear.Clip.isPlaying);
		GameHost.RunSeconds(0.5f);
		Assert.Equal(0, User.shelterRockState.scrollPosition);
		Assert.Equal(waiting[1], Cubby(1, 0).Data.id);
		Assert.Equal(waiting[5], Cubby(5, 0).Data.id);
		Assert.Equal(waiting[6], Cubby(6, 0).Data.id);
		NoExceptions();
	}

	[Fact]
	public void ScrollingPastAFilledEdgeColumnAddsAnEmptyColumnAndAnEmptyEdgeStopsIt()
	{
		List<int> waiting = null;
		Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			waiting = Waiting(user, 2);
			user.shelterRockCubbies.PutZoombiniInCubby(0, 0, waiting[0]);
			user.shelterRockCubbies.PutZoombiniInCubby(4, 2, waiting[1]);
		});
		// Filled cells in data columns 0 and 4 give five columns.
		Assert.Equal(5, User.shelterRockCubbies.ColumnCount);

		// Scrolling right past filled column 4 adds empty column 5, and the scroll settles at 0.
		// An empty edge then disables the button, and calling the handler directly does not move
		// it either.
		Assert.True(UiParts.Click(_camp.columnRight));
		GameHost.RunSeconds(0.5f);
		Assert.Equal(6, User.shelterRockCubbies.ColumnCount);
		Assert.Equal(0, User.shelterRockState.scrollPosition);
		Assert.Null(Cubby(5, 2));
		Assert.Equal(waiting[1], Cubby(4, 2).Data.id);
		Assert.False(_camp.columnRight.interactable);
		_camp.cubby.OnColumnRight();
		GameHost.RunSeconds(0.5f);
		Assert.Equal(0, User.shelterRockState.scrollPosition);

		Assert.True(UiParts.Click(_camp.columnLeft));
		GameHost.RunSeconds(0.5f);
		Assert.Equal(-1, User.shelterRockState.scrollPosition);
		Assert.Equal(waiting[0], Cubby(1, 0).Data.id);
		// Scrolling left past filled column 0 at −1 inserts an empty column at the front. The
		// count becomes 7, the scroll stays at −1, and the earlier zoombini shifts from data
		// column 0 to 1, now shown in visible column 2.
		Assert.True(UiParts.Click(_camp.columnLeft));
		GameHost.RunSeconds(0.5f);
		Assert.Equal(7, User.shelterRockCubbies.ColumnCount);
		Assert.Equal(-1, User.shelterRockState.scrollPosition);
		Assert.Null(Cubby(1, 0));
		Assert.Equal(waiting[0], Cubby(2, 0).Data.id);
		Assert.Equal(waiting[0], User.shelterRockCubbies.GetColumn(1)[0]);
		NoExceptions();
	}

	[Fact]
	public void TheCubbyOpensWhereThePlayerLeftIt()
	{
		List<int> waiting = null;
		Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			waiting = Waiting(user, 11);
			for (int col = 0; col < 11; col++)
			{
				user.shelterRockCubbies.PutZoombiniInCubby(col, 0, waiting[col]);
			}
			// A saved scroll position of 4 is used when the camp opens: visible column 1 shows
			// data column 5, and paging left is allowed while paging right is not.
			user.shelterRockState.scrollPosition = 4;
		});
		Assert.Equal(waiting[5], Cubby(1, 0).Data.id);
		Assert.True(_camp.pageLeft.interactable);
		Assert.False(_camp.pageRight.interactable);
	}

	[Fact]
	public void TakingTheUpperPathWalksThePartyOutAndBreaksCampOntoThatPath()
	{
		List<int> arriving = Arrive(Module.ShelterRock, 0, 16);
		GameHost.RunSeconds(6f);

		// The click moves all 16 from the ground into the upper exit group at once. It makes them
		// undraggable and turns off cubby scrolling; the leader starts walking within two frames.
		Assert.True(UiParts.Click(_camp.upperPath));
		Assert.Equal(0, _camp.ground.CountFilledSlots());
		Assert.Equal(16, _camp.upperExit.CountFilledSlots());
		ZoombiniController leader = (ZoombiniController)_camp.upperExit.GetControllerAtIndex(0);
		Assert.False(leader.Draggable);
		Assert.False(_camp.controller.scrollingAllowed);
		GameHost.RunFrames(2);
		Assert.True(leader.Walking);

		GameHost.RunSeconds(1f);
		// Within a second the map scene loads. The party is travelling again on path 1 at index
		// −1, and the departure is counted with the flag false. The saved copy still holds the
		// arrival count under true.
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		Assert.Equal(arriving, User.currentParty.IDs);
		Assert.Equal(0, User.shelterRockParty.CountParty());
		Assert.Equal(1, User.currentPath);
		Assert.Equal(-1, User.currentIndexInPath);
		Assert.Equal(1, User.cohortCounts.GetCohortCount(Module.ShelterRock, false));
		Assert.Equal(16, User.cohortCounts.GetZoombiniCount(Module.ShelterRock, false));
		UserData saved = Saved();
		Assert.Equal(1, saved.currentPath);
		Assert.Equal(arriving, saved.currentParty.IDs);
		Assert.Equal(16, saved.cohortCounts.GetZoombiniCount(Module.ShelterRock, true));
		NoExceptions();
	}

	[Fact]
	public void WithoutSoundTheLowerPathWaitsAndASecondClickGoesAtOnce()
	{
		Arrive(Module.ShelterRock, 0, 16);
		DataManager.Instance.SetSFX(false);
		GameHost.RunSeconds(6f);

		// With sound off, the party lines up at the lower exit but the camp is still loaded after
		// 1.5 seconds. A second click leaves within one frame.
		Assert.True(UiParts.Click(_camp.lowerPath));
		Assert.Equal(16, _camp.lowerExit.CountFilledSlots());
		GameHost.RunSeconds(1.5f);
		Assert.Equal(GameBoot.Scene(Module.ShelterRock), Application.loadedLevelName);
		Assert.True(UiParts.Click(_camp.lowerPath));
		GameHost.RunFrames(1);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		Assert.Equal(2, User.currentPath);
		// Sixteen both at once and two seconds later, with one departure cohort: the second click
		// neither doubles the party nor counts twice.
		Assert.Equal(16, User.currentParty.CountParty());
		GameHost.RunSeconds(2f);
		Assert.Equal(16, User.currentParty.CountParty());
		Assert.Equal(1, User.cohortCounts.GetCohortCount(Module.ShelterRock, false));
		NoExceptions();
	}

	[Fact]
	public void EachEasterEggFoundIsKeptAndFindingAllAwardsTheCampAchievementWithItsPopup()
	{
		Arrive(Module.ShelterRock, 0, 16);

		// Found eggs are recorded in click order. The critter is given a second to finish, and the
		// achievement is only earned once the third egg is found.
		Click(_camp.flowers.gameObject);
		Assert.Equal(new List<int> { 2 }, User.shelterRockState.EasterEggsFound);
		Click(_camp.critter.gameObject);
		GameHost.RunSeconds(1f);
		Assert.Equal(new List<int> { 2, 1 }, User.shelterRockState.EasterEggsFound);
		Assert.DoesNotContain("SHELTER_ROCK_EASTER_EGGS", User.earnedAchievements.GetEarnedAchievementIds());

		Click(_camp.cloud.gameObject);
		GameHost.RunSeconds(2f);
		Assert.Equal(new List<int> { 2, 1, 0 }, User.shelterRockState.EasterEggsFound);
		Assert.Contains("SHELTER_ROCK_EASTER_EGGS", User.earnedAchievements.GetEarnedAchievementIds());
		// Finding the last egg also raises the achievement popup, and both the egg count and the
		// achievement reach the saved copy.
		Assert.True(PopupShown());
		UserData saved = Saved();
		Assert.Equal(3, saved.shelterRockState.GetFoundEasterEggCount());
		Assert.Contains("SHELTER_ROCK_EASTER_EGGS", saved.earnedAchievements.GetEarnedAchievementIds());
		NoExceptions();
	}

	[Fact]
	public void WhileTheCloudEggPlaysTheSkyGoesBelowTheCubbyStopsScrollingAndItsEdgeColumnsHide()
	{
		List<int> waiting = null;
		Arrive(Module.ShelterRock, 0, 16, delegate(UserData user)
		{
			waiting = Waiting(user, 3);
			// Data columns 0, 4 and 5 show at visible 1, 5 and 6 at scroll −1, so the zoombini in
			// column 5 sits in the right edge column.
			user.shelterRockCubbies.PutZoombiniInCubby(0, 0, waiting[0]);
			user.shelterRockCubbies.PutZoombiniInCubby(4, 0, waiting[1]);
			user.shelterRockCubbies.PutZoombiniInCubby(5, 0, waiting[2]);
		});
		ZoombiniController edge = Cubby(6, 0);
		Assert.Equal(waiting[2], edge.Data.id);

		// Two frames after the click, the sky drops to layer Below at order 0. The edge column's
		// zoombini is hidden while visible column 5 stays shown, and a column-right click leaves
		// the scroll at −1.
		Click(_camp.cloud.gameObject);
		GameHost.RunFrames(2);
		Assert.Equal("Below", _camp.sky.sortingLayerName);
		Assert.Equal(0, _camp.sky.sortingOrder);
		Assert.False(edge.gameObject.activeSelf);
		Assert.True(Cubby(5, 0).gameObject.activeSelf);
		UiParts.Click(_camp.columnRight);
		GameHost.RunSeconds(0.5f);
		Assert.Equal(-1, User.shelterRockState.scrollPosition);

		// Two seconds later, the sky, the edge zoombini and scrolling are all back.
		GameHost.RunSeconds(2f);
		Assert.Equal("Background", _camp.sky.sortingLayerName);
		Assert.Equal(3, _camp.sky.sortingOrder);
		Assert.True(edge.gameObject.activeSelf);
		Assert.True(UiParts.Click(_camp.columnRight));
		GameHost.RunSeconds(0.5f);
		Assert.Equal(0, User.shelterRockState.scrollPosition);

		// A second cloud click adds nothing: the cloud is recorded once.
		Click(_camp.cloud.gameObject);
		GameHost.RunSeconds(2f);
		Assert.Equal(new List<int> { 0 }, User.shelterRockState.EasterEggsFound);
		NoExceptions();
	}

	[Fact]
	public void ShadeTreeKeepsItsOwnPartyCubbyEggsAndAchievement()
	{
		// Arriving at Shade Tree on path 1 fills only Shade Tree's party and counts, leaving
		// Shelter Rock's empty.
		List<int> arriving = Arrive(Module.ShadeTree, 1, 16);
		Assert.Equal(arriving, User.shadeTreeParty.IDs);
		Assert.Equal(0, User.shelterRockParty.CountParty());
		Assert.Equal(1, User.cohortCounts.GetCohortCount(Module.ShadeTree, true));
		Assert.Equal(0, User.cohortCounts.GetCohortCount(Module.ShelterRock, true));
		GameHost.RunSeconds(6f);

		ZoombiniController zc = Ground(3);
		// Row 0, visible column 2 is data column 1. It lands in Shade Tree's cubbies, not Shelter
		// Rock's, and Shade Tree's party drops to 15.
		DropOn(zc, _camp.cells[0, 2]);
		Assert.Equal(zc.Data.id, User.shadeTreeCubbies.GetColumn(1)[0]);
		Assert.Equal(0, User.shelterRockCubbies.CountZoombinis());
		Assert.Equal(15, User.shadeTreeParty.CountParty());

		// All three eggs count toward Shade Tree's state and award only Shade Tree's achievement.
		Click(_camp.flowers.gameObject);
		Click(_camp.critter.gameObject);
		Click(_camp.cloud.gameObject);
		GameHost.RunSeconds(2f);
		Assert.Equal(3, User.shadeTreeState.GetFoundEasterEggCount());
		Assert.Equal(0, User.shelterRockState.GetFoundEasterEggCount());
		Assert.Contains("SHADE_TREE_EASTER_EGGS", User.earnedAchievements.GetEarnedAchievementIds());
		Assert.DoesNotContain("SHELTER_ROCK_EASTER_EGGS", User.earnedAchievements.GetEarnedAchievementIds());
		NoExceptions();
	}

	// Every possible zoombini made (625 looks), none left at the isle: a camp asks only for the ones it holds.
	static void AllMade(UserData user, List<int> arriving, int restInZoombiniville)
	{
		List<Zoombini> rest = new List<Zoombini>();
		// Looks are decoded from 0 upward, one fewer for each arriving zoombini, so arrivals plus
		// the rest make 625.
		for (int look = 0; look < 625 - arriving.Count; look++)
		{
			rest.Add(Zoombini.DecodeAppearance(look));
		}
		List<int> ids = user.createdZoombinis.AddNewZoombinis(rest);
		TravelParty settled = new TravelParty();
		// The first `restInZoombiniville` new ids settle in Zoombiniville as one party. Every
		// remaining id goes into the first free Shelter Rock cubby slot. With 5 arriving and 620
		// settled, nothing goes to the cubby; with 610 settled, 10 do.
		for (int i = 0; i < restInZoombiniville; i++)
		{
			settled.AddToParty(ids[i]);
		}
		user.zoombinivilleState.AddNewParty(settled);
		for (int i = restInZoombiniville; i < ids.Count; i++)
		{
			CubbyDataLocation loc = user.shelterRockCubbies.FindFirstAvailableLocation();
			user.shelterRockCubbies.PutZoombiniInCubby(loc.column, loc.row, ids[i]);
		}
	}

	[Fact]
	public void WithEveryZoombiniMadeAndNoneAtTheIsleTheCampNeedsOnlyTheOnesItHolds()
	{
		// With all made, 620 settled and nothing waiting, the five arrivals unlock the upper path.
		// Moving one into the cubby locks it, and bringing one back lets the party leave.
		Arrive(Module.ShelterRock, 0, 5, delegate(UserData user) { AllMade(user, user.currentParty.IDs, 620); });
		Assert.True(_camp.upperPath.interactable);
		GameHost.RunSeconds(6f);
		DropOn(Ground(0), _camp.cells[0, 1]);
		Assert.False(_camp.upperPath.interactable);
		DropOn(Cubby(1, 0), _camp.groundSpots[7]);
		Assert.True(UiParts.Click(_camp.upperPath));
		Assert.Equal(0, _camp.ground.CountFilledSlots());
		NoExceptions();
	}

	[Fact]
	public void AtShadeTreeThePartySizeStaysSixteenWhileShelterRockStillHoldsZoombinis()
	{
		// At Shade Tree with ten still in Shelter Rock's cubby, five arrivals do not unlock the
		// path.
		Arrive(Module.ShadeTree, 1, 5, delegate(UserData user) { AllMade(user, user.currentParty.IDs, 610); });
		Assert.Equal(10, User.shelterRockCubbies.CountZoombinis());
		Assert.False(_camp.upperPath.interactable);
		NoExceptions();
	}

	/// <summary>
	/// Boots a fresh user with the chosen sound setting and captions on, and seats 16 on path 3 at
	/// index 2. Reporting an empty puzzle result then leads, within two frames, to the road scene,
	/// with the index at 3 as the road tests read it. Returns the party ids.
	/// </summary>
	List<int> TakeTheRoad(bool sfx)
	{
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		dm.SetSFX(sfx);
		dm.SetCaptions(true);
		List<int> ids = JourneyParty.Set(Zoombini.GenerateRandomSet(16), 3, 2, 0);
		GameBoot.RegisterModule(Module.RoadToZoombiniville, BuildRoad);
		dm.PuzzleDone(new List<int>());
		GameHost.RunFrames(2);
		Assert.Equal(GameBoot.Scene(Module.RoadToZoombiniville), Application.loadedLevelName);
		return ids;
	}

	[Fact]
	public void OnTheRoadThePartyWalksIntoFormationWhileThePopulationCountsUpThenTheJourneyGoesOn()
	{
		// With sound off the scene runs on a timer. At start one zoombini is in formation and the
		// population reads 0. It reads 1 after two seconds, a second zoombini joins after three,
		// and the count reaches 2 by five.
		List<int> ids = TakeTheRoad(false);
		Assert.Equal(3, User.currentIndexInPath);
		Assert.Equal("Zoombiniville", _road.title.text);
		Assert.Equal("Population", _road.prefix.text);
		Assert.Equal("0", _road.population.text);
		Assert.Equal(1, _road.formation.CountFilledSlots());
		ZoombiniController first = (ZoombiniController)_road.formation.GetControllerAtIndex(0);
		Assert.Equal(ids[0], first.Data.id);

		GameHost.RunSeconds(1f);
		Assert.True(first.Walking);
		Assert.Equal("0", _road.population.text);
		GameHost.RunSeconds(1f);
		Assert.Equal("1", _road.population.text);
		Assert.Equal(1, _road.formation.CountFilledSlots());
		GameHost.RunSeconds(1f);
		Assert.Equal(2, _road.formation.CountFilledSlots());
		Assert.Equal(ids[1], _road.formation.GetControllerAtIndex(1).Data.id);
		GameHost.RunSeconds(2f);
		Assert.Equal("2", _road.population.text);
		Vector3 slot = _road.formation.GetSlotPosition(0);
		// By then the leader is closer to its slot than the walk-in start at (0, -900).
		Assert.True(Vector3.Distance(first.transform.position, slot) < Vector3.Distance(new Vector3(0f, -900f, 0f), slot));

		// About 10.5 seconds in, Zoombiniville loads. The saved data shows the party settled there
		// as 16 occupants, one building award, path 3 complete and one Zoombiniville cohort.
		GameHost.RunSeconds(5.5f);
		Assert.Equal(GameBoot.Scene(Module.Zoombiniville), Application.loadedLevelName);
		UserData saved = Saved();
		Assert.Equal(3, saved.currentIndexInPath);
		Assert.Equal(0, saved.currentParty.CountParty());
		Assert.Equal(16, saved.zoombinivilleState.CountOccupants());
		Assert.Equal(1, saved.zoombinivilleState.BuildingAwardCount);
		Assert.True(saved.pathLevels.GetPathCompleted(3));
		Assert.Equal(1, saved.cohortCounts.GetCohortCount(Module.Zoombiniville, true));
		NoExceptions();
	}

	[Fact]
	public void TheRoadNarrationPlaysWithItsCaptionAndItsEndTakesTheJourneyOn()
	{
		// With sound on, the caption appears within 0.2 seconds. When the narration ends,
		// Zoombiniville loads and the caption hides, well before the silent timer would.
		TakeTheRoad(true);
		ClosedCaptioningController captions = SceneFields.Get<ClosedCaptioningController>(HUDController.Instance, "_closedCaptioning");
		GameHost.RunSeconds(0.2f);
		Assert.True(captions.gameObject.activeSelf);
		Assert.Equal("Zoombiniville is just ahead!", SceneFields.Get<Text>(captions, "_textField").text);
		GameHost.RunSeconds(1f);
		Assert.Equal(GameBoot.Scene(Module.Zoombiniville), Application.loadedLevelName);
		Assert.False(captions.gameObject.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void AClickOnTheRoadTakesTheJourneyOnAtOnce()
	{
		TakeTheRoad(false);
		// One second in, a click on the catcher loads Zoombiniville within one frame.
		GameHost.RunSeconds(1f);
		Assert.True(UiParts.Click(_road.clickCatcher));
		GameHost.RunFrames(1);
		Assert.Equal(GameBoot.Scene(Module.Zoombiniville), Application.loadedLevelName);
		NoExceptions();
	}
}
