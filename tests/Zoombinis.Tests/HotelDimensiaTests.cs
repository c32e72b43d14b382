/*
 * Builds the hotel module's scene objects and hands them to HotelDimensiaController through its
 * private fields whenever GameBoot loads the module. These objects are the intro and staging drop
 * groups, a squirrel with separate intro and game clips, a door grid with four 5×5 marker layouts,
 * and a clock. Each test sends a party there with Arrive and usually clicks once to skip the
 * intro. It then drops zoombinis on doors and checks what enters, what is refused, the clock's
 * remaining hours, sounds, music and the hand-off to the map. Arrive is the only place that
 * creates _sounds, so HotelSounds, Enters and FallsUnder must come after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotelDimensiaTests : IDisposable
{
	/// <summary>
	/// Hours in a day, indexed by level; the clock starts at "time_" plus this value, so level 1
	/// starts at time_8, two refusals leave time_6, and level 3 starts at time_10.
	/// </summary>
	static readonly int[] DayLengths = { 6, 8, 8, 10 };

	readonly GameBoot _boot = new GameBoot();
	DestinationGroup _intro;
	DestinationGroup _main;
	SortedEntityAnimationController _squirrelIntro;
	SortedEntityAnimationController _squirrelGame;
	DoorGridController _grid;
	DoorPlacementGrid _introWide;
	DoorPlacementGrid _gameWide;
	DoorPlacementGrid _introNarrow;
	DoorPlacementGrid _gameNarrow;
	ClockController _clock;
	DropTargetController _staging;
	OneShotSounds _sounds;

	public HotelDimensiaTests()
	{
		// The registered BuildScene is what fills the fields below, so they are set only once a
		// test has loaded the module through Arrive.
		GameBoot.RegisterModule(Module.HotelDimensia, BuildScene);
	}

	public void Dispose()
	{
		_boot.Dispose();
	}

	void BuildScene()
	{
		GameObject root = GameBoot.At("HotelDimensia", Vector3.zero);
		// Both groups have 16 slots, enough for the whole Binary party; the intro row is spaced 40
		// apart and the staging row 60.
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-900f, -650f, 0f), 40f, 16));
		_main = DropTargets.Group("Staging", null, DropTargets.Row(new Vector3(-950f, -750f, 0f), 60f, 16));
		// A wide drop area under the staging row; a waiting zoombini dropped here stays in the
		// staging group, which the door-click test uses to hide a shown zoombini.
		_staging = DropTargets.Add<DropTargetController>("StagingArea", new Vector3(-500f, -750f, 0f), new Vector2(1100f, 100f));

		GameObject squirrel = GameBoot.At("Squirrel", new Vector3(700f, -300f, 0f));
		// Both squirrel clips sit on the same squirrel object at its position; the
		// SquirrelController gets them through private fields, and the tests expect the intro clip
		// to be switched off once the game clip starts.
		_squirrelIntro = ClipParts.Add<SortedEntityAnimationController>("SquirrelIntro", squirrel.transform.position, squirrel.transform);
		_squirrelGame = ClipParts.Add<SortedEntityAnimationController>("SquirrelGame", squirrel.transform.position, squirrel.transform);
		SquirrelController sc = squirrel.AddComponent<SquirrelController>();
		SceneFields.Set(sc, "_intro", _squirrelIntro);
		SceneFields.Set(sc, "_game", _squirrelGame);

		GameObject doors = GameBoot.At("Doors", Vector3.zero);
		// Unity defers Awake for components added to an inactive object until that object is
		// activated, so the grid controller's startup sees the four placement fields set before
		// the object is reactivated further down.
		doors.SetActive(false);
		// Intro layouts use scale 0.5 and game layouts scale 1, which the tests read back as each
		// tree spot's localScale before and after the click; the narrow pair is the one level 3
		// uses.
		_introWide = Placement("IntroWide", new Vector3(-300f, 150f, 0f), 100f, 60f, 0.5f, doors.transform);
		_gameWide = Placement("GameWide", new Vector3(-600f, -250f, 0f), 220f, 170f, 1f, doors.transform);
		_introNarrow = Placement("IntroNarrow", new Vector3(-320f, 140f, 0f), 110f, 60f, 0.5f, doors.transform);
		_gameNarrow = Placement("GameNarrow", new Vector3(-620f, -240f, 0f), 230f, 170f, 1f, doors.transform);
		_grid = doors.AddComponent<DoorGridController>();
		SceneFields.Set(_grid, "_introPlacementWide", _introWide);
		SceneFields.Set(_grid, "_gamePlacementWide", _gameWide);
		SceneFields.Set(_grid, "_introPlacementNarrow", _introNarrow);
		SceneFields.Set(_grid, "_gamePlacementNarrow", _gameNarrow);
		doors.SetActive(true);

		// The clock starts at introPos and moves to gamePos after the click; the tests compare its
		// transform with these exact values.
		_clock = ClipParts.Add<ClockController>("Clock", Vector3.zero);
		_clock.introPos = new Vector2(500f, 400f);
		_clock.gamePos = new Vector2(800f, 600f);
		_clock.introScaleFactor = 1f;
		_clock.gameScaleFactor = 0.6f;
		// The dusk image is created as a child of the clock and handed to it through a private
		// field.
		SceneFields.Set(_clock, "_duskImage", UiParts.Add<Image>("Dusk", _clock.transform));

		HotelDimensiaController c = root.AddComponent<HotelDimensiaController>();
		SceneFields.Set(c, "_introDestinationGroup", _intro);
		SceneFields.Set(c, "_mainDestinationGroup", _main);
		SceneFields.Set(c, "_squirrel", sc);
		SceneFields.Set(c, "_doors", _grid);
		SceneFields.Set(c, "_clock", _clock);
		// A new list copied from DayLengths, so the controller holds its own list rather than the
		// static array.
		SceneFields.Set(c, "_dayLengthPerLevel", new List<int>(DayLengths));
	}

	// five rows of five markers (rows upward, columns rightward)
	static DoorPlacementGrid Placement(string name, Vector3 origin, float dx, float dy, float scale, Transform parent)
	{
		// The hierarchy is grid, then Row0..Row4, then Marker0..Marker4, and each marker sits at
		// origin plus (dx·column, dy·row); for GameWide, row 2 column 3 lands at (-600 + 660, -250
		// + 340) = (60, 90).
		GameObject grid = GameBoot.At(name, Vector3.zero, parent);
		for (int r = 0; r < 5; r++)
		{
			GameObject row = GameBoot.At("Row" + r, Vector3.zero, grid.transform);
			for (int c = 0; c < 5; c++)
			{
				GameBoot.At("Marker" + c, origin + new Vector3(dx * c, dy * r, 0f), row.transform);
			}
		}
		DoorPlacementGrid placement = grid.AddComponent<DoorPlacementGrid>();
		placement.scaleFactor = scale;
		return placement;
	}

	// the sixteen zoombinis whose four traits are each 0 or 1: every pair of traits of any two attributes comes four times
	static List<Zoombini> Binary()
	{
		// The bits of i give the four traits: i = 5 (binary 0101) gives traits 1, 0, 1, 0 in the
		// order passed, and each trait is 0 for eight zoombinis and 1 for the other eight.
		List<Zoombini> party = new List<Zoombini>();
		for (int i = 0; i < 16; i++)
		{
			party.Add(ZoombiniParts.Make(i & 1, (i >> 1) & 1, (i >> 2) & 1, (i >> 3) & 1, -1));
		}
		return party;
	}

	// a new user's party on path 2 at the hotel (its second puzzle) at the given level
	List<int> Arrive(List<Zoombini> party, int level)
	{
		// _sounds is created here and nowhere else, after JourneyParty.Arrive has returned the
		// party's ids.
		List<int> ids = JourneyParty.Arrive(party, Module.HotelDimensia, 2, 1, level, 0.2f);
		_sounds = new OneShotSounds();
		return ids;
	}

	List<string> HotelSounds()
	{
		// Keeps only the hotel's own audio paths from everything recorded, in the order they were
		// heard.
		return _sounds.Heard.FindAll(s => s.StartsWith("audio/HotelDimensia/"));
	}

	List<List<TreeSpotController>> Spots()
	{
		// Reads the grid's private list: the outer index is the row, the inner index is the
		// column, and each spot carries one door per hallway.
		return SceneFields.Get<List<List<TreeSpotController>>>(_grid, "_treeSpotControllers");
	}

	DoorController Door(int r, int c, int hallway = 0)
	{
		return Spots()[r][c].doors[hallway];
	}

	ZoombiniController Waiting(int h, int v = -1, int t = -1)
	{
		// Finds the first waiting zoombini whose trait on the grid's horizontal attribute is h; v
		// and t narrow the search by the vertical and hallway attributes unless left at -1. The
		// attributes come from the grid, so this is used after the click has started the game, and
		// it returns null when nobody matches.
		return ZoombiniParts.In(_main).Find(zc => zc.Data.GetTraitValue(_grid.horizontalAttribute) == h
			&& (v == -1 || zc.Data.GetTraitValue(_grid.verticalAttribute) == v)
			&& (t == -1 || zc.Data.GetTraitValue(_grid.hallwayAttribute) == t));
	}

	static void DropOn(ZoombiniController zc, DoorController door)
	{
		ZoombiniParts.DropAt(zc, door.transform.position);
	}

	static bool Inside(ZoombiniController zc, DoorController door)
	{
		DestinationGroup room = SceneFields.Get<DestinationGroup>(door, "_destinationGroup");
		// A zoombini counts as inside only when the door's room group holds it and it is within
		// one unit of its target spot there, so one still walking in does not count.
		return room.Contains(zc) && Vector2.Distance(door.GetTargetPositionOfZoombini(zc), zc.transform.position) < 1f;
	}

	static string Label(EntityAnimationController part)
	{
		return part.Clip.currentLabel ?? "";
	}

	// the animation a clip plays or has played to its end
	static string Played(EntityAnimationController part)
	{
		string label = Label(part);
		// Strips the four characters of "_end", so a clock that has finished "time_5" reads
		// "time_5", just as it does while playing.
		return label.EndsWith("_end") ? label.Substring(0, label.Length - 4) : label;
	}

	static bool Shown(ZoombiniController zc)
	{
		// Both conditions must hold together: the body is drawn on the "Zoombini" sorting layer
		// and the zoombini is in the DANGLE animation; the click test expects the layer to return
		// to "Default" once it is hidden.
		return zc.BodyController.GetComponent<Renderer>().sortingLayerName == "Zoombini"
			&& SceneFields.Get<ZoombiniAnimations>(zc, "_currentAnimation") == ZoombiniAnimations.DANGLE;
	}

	// accepted: it walks in and the others may be dragged again
	void Enters(ZoombiniController zc, DoorController door)
	{
		DropOn(zc, door);
		// The condition never holds, so this always runs the full three seconds, long enough for
		// the walk in; FallsUnder waits two seconds.
		_sounds.RunUntil(() => false, 3f);
		Assert.True(Inside(zc, door));
		Assert.False(_main.Contains(zc));
	}

	// refused: it stays in the staging group, below the door's doormat, and may be dragged again
	void FallsUnder(ZoombiniController zc, DoorController door)
	{
		DropOn(zc, door);
		_sounds.RunUntil(() => false, 2f);
		Assert.True(_main.Contains(zc));
		// A refused zoombini must end more than 250 units below the door's doormat.
		Assert.True(zc.transform.position.y < door.GetDoormatPosition().y - 250f);
		Assert.True(zc.Draggable);
	}

	[Fact]
	public void TheSquirrelsIntroPlaysAndThenThePartyStandsInTheStagingAreaReadyToBeDragged()
	{
		// At level 0 with no click, the intro clip is on its first label and all 16 zoombinis are
		// in the intro group, none of them draggable yet.
		Arrive(Binary(), 0);
		ClipLabels labels = new ClipLabels(_squirrelIntro, _squirrelGame);
		Assert.Equal("open1p1", Label(_squirrelIntro));
		Assert.Equal(16, ZoombiniParts.In(_intro).Count);
		Assert.All(ZoombiniParts.In(_intro), zc => Assert.False(zc.Draggable));
		// Within two seconds the game clip reaches "open1p2", the intro clip is switched off and
		// the party has moved to the staging group, still not draggable until the next wait.
		Assert.True(labels.RunUntil(() => Label(_squirrelGame) == "open1p2", 2f));
		Assert.False(_squirrelIntro.gameObject.activeSelf);
		Assert.Empty(ZoombiniParts.In(_intro));
		Assert.Equal(16, ZoombiniParts.In(_main).Count);
		Assert.All(ZoombiniParts.In(_main), zc => Assert.False(zc.Draggable));
		// Waits for the first staging zoombini to become draggable, then requires the same of all
		// 16; the recorded labels show the intro clip played nothing more and the game clip played
		// only "open1p2".
		Assert.True(labels.RunUntil(() => ZoombiniParts.In(_main)[0].Draggable, 2f));
		Assert.All(ZoombiniParts.In(_main), zc => Assert.True(zc.Draggable));
		Assert.Empty(labels.Of(_squirrelIntro));
		Assert.Equal(new List<string> { "open1p2" }, labels.Of(_squirrelGame));
		Assert.Equal("HotelDL4", MusicController.Instance.GetAudioSource().clip.name);
		Assert.True(MusicController.Instance.GetAudioSource().isPlaying);
		// The arrow stays disabled until a zoombini is placed.
		Assert.False(Hud.Button("Arrow").interactable);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelLaysOutItsDoorsAndAClickSkipsTheIntroToTheGameView(int level)
	{
		Arrive(Binary(), level);
		// Level 0 has a single row of five doors and the other levels have five rows; only level 3
		// has three hallways per spot and uses the narrow layouts.
		int rows = level == 0 ? 1 : 5;
		int hallways = level == 3 ? 3 : 1;
		DoorPlacementGrid introGrid = level == 3 ? _introNarrow : _introWide;
		DoorPlacementGrid gameGrid = level == 3 ? _gameNarrow : _gameWide;
		Assert.Equal(rows, Spots().Count);
		Assert.All(Spots(), row => Assert.Equal(5, row.Count));
		for (int r = 0; r < rows; r++)
		{
			for (int c = 0; c < 5; c++)
			{
				Assert.Equal(hallways, Spots()[r][c].doors.Count);
				Assert.Equal((Vector2)introGrid.GetPos(r, c), (Vector2)Spots()[r][c].transform.position);
				Assert.Equal(0.5f, Spots()[r][c].transform.localScale.x);
			}
		}
		Assert.Equal(_clock.introPos, (Vector2)_clock.transform.position);
		// The clock opens on the level's full day (level 2 shows "time_8"), and the squirrel intro
		// label is numbered by level plus one.
		Assert.Equal("time_" + DayLengths[level], Label(_clock));
		Assert.Equal("open" + (level + 1) + "p1", Label(_squirrelIntro));

		// One click skips the rest of the intro: the party is in staging and draggable at once,
		// and the spots jump to the game layout at full scale.
		UiClicks.ClickAnywhere();
		Assert.Empty(ZoombiniParts.In(_intro));
		Assert.Equal(16, ZoombiniParts.In(_main).Count);
		Assert.All(ZoombiniParts.In(_main), zc => Assert.True(zc.Draggable));
		for (int r = 0; r < rows; r++)
		{
			for (int c = 0; c < 5; c++)
			{
				Assert.Equal((Vector2)gameGrid.GetPos(r, c), (Vector2)Spots()[r][c].transform.position);
				Assert.Equal(1f, Spots()[r][c].transform.localScale.x);
				for (int h = 0; h < hallways; h++)
				{
					Assert.Equal(r, Door(r, c, h).rowIndex);
					Assert.Equal(c, Door(r, c, h).columnIndex);
					// Each door knows its row and column; hallwayIndex holds its hallway only at
					// level 3 and is -1 otherwise.
					Assert.Equal(level == 3 ? h : -1, Door(r, c, h).hallwayIndex);
				}
			}
		}
		Assert.Equal(_clock.gamePos, (Vector2)_clock.transform.position);
		// The clock face is hidden only at level 3; the grid sorts by a horizontal attribute at
		// every level, adds a vertical one from level 1 on, and adds a hallway one at level 3.
		Assert.Equal(level != 3, _clock.Clip.visible);
		Assert.NotEqual(ZoombiniAttributes.NONE, _grid.horizontalAttribute);
		Assert.Equal(level > 0, _grid.verticalAttribute != ZoombiniAttributes.NONE);
		Assert.Equal(level == 3, _grid.hallwayAttribute != ZoombiniAttributes.NONE);
		Assert.Equal("HotelDL4", MusicController.Instance.GetAudioSource().clip.name);
		// After two seconds no squirrel clip is playing and the game clip does not rest on an
		// "open" label.
		GameHost.RunSeconds(2f);
		Assert.False(_squirrelIntro.IsPlaying || _squirrelGame.IsPlaying);
		Assert.False(_squirrelGame.gameObject.activeSelf && Label(_squirrelGame).StartsWith("open"));
	}

	[Fact]
	public void AZoombiniThatFitsWalksInThroughTheOpenedDoorAndWhenAllAreInTheSquirrelCelebrates()
	{
		// Traits (k,k,k,k) for k = 0..4 make the five zoombinis differ in every trait, so at level
		// 0 each of the five doors can take exactly one of them.
		List<Zoombini> party = new List<Zoombini>();
		for (int k = 0; k < 5; k++)
		{
			party.Add(ZoombiniParts.Make(k, k, k, k, -1));
		}
		Arrive(party, 0);
		// The click skips the intro; the labels recorded from here on are the squirrel game
		// clip's.
		UiClicks.ClickAnywhere();
		ClipLabels labels = new ClipLabels(_squirrelGame);
		for (int c = 0; c < 5; c++)
		{
			ZoombiniController zc = ZoombiniParts.In(_main)[0];
			DoorController door = Door(0, c);
			Assert.False(door.doorIsOpen);
			DropOn(zc, door);
			// The first drop already enables the arrow, before the walk in has finished.
			Assert.True(Hud.Button("Arrow").interactable);
			Assert.True(labels.RunUntil(() => Inside(zc, door), 4f));
			Assert.True(door.doorIsOpen);
			// Exactly one of the door's interiors is active once someone is inside.
			Assert.Single(SceneFields.Get<List<GameObject>>(door, "_interiors"), go => go.activeSelf);
			// Another draggable zoombini waits after each of the first four drops; after the fifth
			// the staging group is empty, so the wait times out and returns false.
			Assert.Equal(c < 4, labels.RunUntil(() => ZoombiniParts.In(_main).Count > 0 && ZoombiniParts.In(_main)[0].Draggable, 2f));
		}
		// With everyone inside, the squirrel's first recorded label is a success clip and the
		// music stops; a second later every door has played its reject animation to the end.
		Assert.True(labels.RunUntil(() => labels.Of(_squirrelGame).Count > 0, 1f));
		Assert.Matches("^success[123]$", labels.Of(_squirrelGame)[0]);
		Assert.False(MusicController.Instance.GetAudioSource().isPlaying);
		GameHost.RunSeconds(1f);
		for (int c = 0; c < 5; c++)
		{
			Assert.Equal("door0_reject_end", Label(Door(0, c).doorAnimation));
		}
	}

	[Fact]
	public void AZoombiniThatDoesNotFitFallsUnderTheDoorAndCostsAnHourUntilTheDayEndsInFailure()
	{
		// Level 0 has six hours; the first zoombini gives door (0,0) horizontal trait 0, and any
		// trait-1 zoombini dropped there afterwards is refused.
		Arrive(Binary(), 0);
		UiClicks.ClickAnywhere();
		DoorController first = Door(0, 0);
		Enters(Waiting(0), first);
		// Clears the recording so that the counts below cover only the refusals.
		_sounds.Heard.Clear();

		ZoombiniController other = Waiting(1);
		DropOn(other, first);
		// A refusal plays door0_reject and takes the clock from 6 to 5; the platform then extends
		// and puts the zoombini back below the doormat, with one clock sound heard.
		Assert.True(_sounds.RunUntil(() => Label(first.doorAnimation) == "door0_reject", 2f));
		Assert.Equal("time_5", Played(_clock));
		Assert.True(_sounds.RunUntil(() => Label(first.doorAnimation) == "platform0_extend", 2f));
		Assert.True(_main.Contains(other));
		Assert.True(other.transform.position.y < first.GetDoormatPosition().y - 250f);
		Assert.True(other.Draggable);
		Assert.Equal(new List<string> { "audio/HotelDimensia/HOT-Clock2" }, HotelSounds());

		// Four more refusals run the clock through 4, 3, 2 and 1; no ULEND warning has played at
		// 4, and exactly two have played from 3 onward, with none added after.
		for (int hour = 4; hour > 0; hour--)
		{
			FallsUnder(other, first);
			Assert.Equal("time_" + hour, Played(_clock));
			Assert.Equal(hour <= 3 ? 2 : 0, HotelSounds().FindAll(s => s.Contains("ULEND")).Count);
		}
		List<string> warnings = HotelSounds().FindAll(s => s.Contains("ULEND"));
		// The two warnings come as a pair, either ULEND3 then ULEND4 or ULEND5 then ULEND6.
		Assert.True(warnings[0].EndsWith("ULEND3") && warnings[1].EndsWith("ULEND4") || warnings[0].EndsWith("ULEND5") && warnings[1].EndsWith("ULEND6"));

		// The sixth refusal uses up the day: the clock finishes time_0, the end clock sound plays,
		// the squirrel plays one of the listed clips and the music stops.
		DropOn(other, first);
		Assert.True(_sounds.RunUntil(() => Played(_squirrelGame) != "", 3f));
		Assert.Equal("time_0", Played(_clock));
		Assert.Contains("audio/HotelDimensia/HOT-Clock3", HotelSounds());
		Assert.Contains(Played(_squirrelGame), new[] { "failure1", "failure2", "failure4", "success2" });
		Assert.False(MusicController.Instance.GetAudioSource().isPlaying);
		// The unused doors 1 to 4 all end on a reject animation and nobody can be dragged, yet the
		// filled door can still be inspected and the arrow can leave.
		for (int c = 1; c < 5; c++)
		{
			Assert.EndsWith("_reject_end", Label(Door(0, c).doorAnimation));
		}
		Assert.All(ZoombiniParts.In(_main), zc => Assert.False(zc.Draggable));
		Assert.True(first.InspectionEnabled);
		Assert.True(Hud.Button("Arrow").interactable);
	}

	[Fact]
	public void ClickingAnOpenDoorShowsTheZoombinisInsideOneByOne()
	{
		// Two trait-0 zoombinis enter door (0,0), and neither is shown until the door is tapped.
		Arrive(Binary(), 0);
		UiClicks.ClickAnywhere();
		DoorController door = Door(0, 0);
		ZoombiniController a = Waiting(0);
		Enters(a, door);
		ZoombiniController b = Waiting(0);
		Enters(b, door);
		Assert.False(Shown(a) || Shown(b));

		// Each tap shows the next zoombini inside, a and then b, hiding the one before; a shown
		// zoombini hides by itself within three seconds.
		Assert.True(UiClicks.Tap(door.gameObject));
		Assert.True(Shown(a));
		Assert.False(Shown(b));
		Assert.True(UiClicks.Tap(door.gameObject));
		Assert.False(Shown(a));
		Assert.True(Shown(b));
		GameHost.RunSeconds(3f);
		Assert.False(Shown(b));
		Assert.Equal("Default", b.BodyController.GetComponent<Renderer>().sortingLayerName);

		// The cycle wraps back to a. Dropping a waiting zoombini on the staging area hides a and
		// leaves that zoombini in staging, and after tapping the empty door (0,1) nobody is shown
		// two frames later.
		Assert.True(UiClicks.Tap(door.gameObject));
		Assert.True(Shown(a));
		ZoombiniController waiting = ZoombiniParts.In(_main)[0];
		ZoombiniParts.DropAt(waiting, _staging.transform.position);
		Assert.False(Shown(a));
		Assert.True(_main.Contains(waiting));

		Assert.True(UiClicks.Tap(Door(0, 1).gameObject));
		GameHost.RunFrames(2);
		Assert.False(Shown(a) || Shown(b));
	}

	[Fact]
	public void LeavingHandsPuzzleDoneTheZoombinisStillOutside()
	{
		// With one zoombini inside and one refused, the arrow loads the map within two seconds;
		// the zoombini inside travels on and the other fifteen, the refused one among them, are
		// stored at camp.
		List<int> ids = Arrive(Binary(), 0);
		UiClicks.ClickAnywhere();
		ZoombiniController inside = Waiting(0);
		Enters(inside, Door(0, 0));
		FallsUnder(Waiting(1), Door(0, 0));

		Assert.True(Hud.PressArrow());
		GameHost.RunSeconds(2f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(new List<int> { inside.Data.id }, new List<int>(user.currentParty.IDs));
		List<int> camp = new List<int>(user.shelterRockParty.IDs);
		camp.Sort();
		List<int> left = new List<int>(ids);
		left.Remove(inside.Data.id);
		left.Sort();
		Assert.Equal(left, camp);
	}

	[Fact]
	public void TheFirstInAColumnAndRowFixesItsTraitsAndNoOtherColumnOrRowMayHoldThem()
	{
		// At level 1, columns sort by the horizontal trait and rows by the vertical trait, and the
		// day has 8 hours.
		Arrive(Binary(), 1);
		UiClicks.ClickAnywhere();
		// These three drops give column 0 horizontal 0, column 1 horizontal 1, row 0 vertical 0
		// and row 1 vertical 1.
		Enters(Waiting(0, 0), Door(0, 0));
		Enters(Waiting(0, 1), Door(1, 0));
		Enters(Waiting(1, 0), Door(0, 1));
		// column 0 fits, but row 0 holds its row trait already
		FallsUnder(Waiting(0, 0), Door(2, 0));
		// an occupied door takes one that fits both of its traits
		Enters(Waiting(0, 0), Door(0, 0));
		Enters(Waiting(1, 1), Door(1, 1));
		// row 1 fits, but column 1 holds its column trait already
		FallsUnder(Waiting(1, 1), Door(1, 2));
		// Two refusals cost two of the eight hours, leaving time_6.
		Assert.Equal("time_6", Played(_clock));
	}

	[Fact]
	public void WithHallwaysNoOtherHallwayMayHoldTheHallwayTraitOfTheFirstInIt()
	{
		// Level 3 has ten hours, and the first zoombini gives hallway 0 hallway trait 0.
		Arrive(Binary(), 3);
		UiClicks.ClickAnywhere();
		Enters(Waiting(0, 0, 0), Door(0, 0, 0));
		ZoombiniController zc = Waiting(1, 1, 0);
		// Hallway trait 0 already belongs to hallway 0, so hallway 1 refuses this zoombini while
		// hallway 0 of the same spot takes it; the one refusal leaves time_9.
		FallsUnder(zc, Door(1, 1, 1));
		Enters(zc, Door(1, 1, 0));
		Assert.Equal("time_9", Played(_clock));
	}

	[Fact]
	public void BarredRoomsShowTheirBarsAndTakeNoZoombini()
	{
		// Level 2 has barred doors; each barred door shows exactly one active bar object and has
		// no BoxCollider2D, while unbarred doors show no bar and have a collider.
		Arrive(Binary(), 2);
		UiClicks.ClickAnywhere();
		List<DoorController> barred = new List<DoorController>();
		foreach (List<TreeSpotController> row in Spots())
		{
			foreach (TreeSpotController spot in row)
			{
				DoorController door = spot.doors[0];
				List<GameObject> bars = SceneFields.Get<List<GameObject>>(door, "_bars");
				Assert.Equal(door.DoorIsBarred ? 1 : 0, bars.FindAll(go => go.activeSelf).Count);
				Assert.Equal(door.DoorIsBarred, door.GetComponent<BoxCollider2D>() == null);
				if (door.DoorIsBarred)
				{
					barred.Add(door);
				}
			}
		}
		// Between one and eight of the 25 doors are barred.
		Assert.InRange(barred.Count, 1, 8);

		ZoombiniController zc = ZoombiniParts.In(_main)[0];
		Vector3 home = zc.transform.position;
		// A drop on a barred door returns the zoombini to its staging spot without costing an
		// hour, so the day stays at time_8, and a tap on that door hits nothing.
		DropOn(zc, barred[0]);
		GameHost.RunSeconds(2f);
		Assert.Equal(home, zc.transform.position);
		Assert.True(_main.Contains(zc));
		Assert.Equal("time_8", Played(_clock));
		Assert.False(UiClicks.Tap(barred[0].gameObject));
	}
}
