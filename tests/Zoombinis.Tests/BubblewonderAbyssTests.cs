/*
 * xUnit tests of the Bubblewonder Abyss puzzle, played on a 13 by 13 grid of PuzzleTile cells that
 * BuildScene wires into the controller when the module loads. Each test brings a party at a level,
 * waits for the walkers to stop, then drags zoombinis onto platform cells. Launch returns the
 * ZoombiniBubble the controller made, and the test follows its coord, direction, moving, complete
 * and destination while RunUntil advances simulated time. Filter reads the trait a role tile
 * tests, so tests pick zoombinis that do or don't hold it and stay valid whatever traits the
 * level's template chose. Several checks read the controller's private lists by field name through
 * SceneFields.
 */
using System;
using System.Collections.Generic;
using pumpkin.events;
using UnityEngine;
using Xunit;

public class BubblewonderAbyssTests : IDisposable
{
	// the dragged zoombini hangs this far below the pointer
	const float Lift = 225f;

	/// <summary>
	/// A field initializer, so the boot exists before the constructor registers the module.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	BubblewonderAbyssController _c;
	BubblewonderAbyssGrid _grid;
	DestinationGroup _intro;
	DestinationGroup _upperLeft;
	DestinationGroup _exit;

	public BubblewonderAbyssTests()
	{
		GameBoot.RegisterModule(Module.BubblewonderAbyss, BuildScene);
	}

	public void Dispose()
	{
		_boot.Dispose();
	}

	// the 13 by 13 cells, x rightward and y downward, rows closer than columns as the art's perspective has them
	static Vector3 Cell(int x, int y)
	{
		// Cell(0, 0) is (-360, 200) and Cell(12, 12) is (360, -181.6): 60 units per column and
		// 31.8 per row, going down.
		return new Vector3(x * 60f - 360f, 200f - y * 31.8f, 0f);
	}

	static GameObject Prefab(string name)
	{
		return Resources.Load<GameObject>("BubbleWonderAbyss/" + name);
	}

	// The scene as BubblewonderAbyssScene holds it: the grid of cells with its art and prefabs, the bubble machine, the start row,
	// the landing and exit groups, the drag box and the bubble prefab.
	void BuildScene()
	{
		GameObject root = GameBoot.At("BubblewonderAbyss", Vector3.zero);
		GameObject art = ClipParts.Add<SortedEntityAnimationController>("Grid", Vector3.zero).gameObject;
		// All 169 cells are children of the grid art, with their coordinates written into the
		// private _gridX and _gridY fields. The grid component is added only after they all exist.
		for (int y = 0; y < 13; y++)
		{
			for (int x = 0; x < 13; x++)
			{
				PuzzleTile cell = GameBoot.At("Cell " + x + "," + y, Cell(x, y), art.transform).AddComponent<PuzzleTile>();
				SceneFields.Set(cell, "_gridX", x);
				SceneFields.Set(cell, "_gridY", y);
			}
		}
		_grid = art.AddComponent<BubblewonderAbyssGrid>();
		// Loads five sprites per feature, for example Eyes0 to Eyes4, into _zoombiniEyes,
		// _zoombiniHair, _zoombiniNose and _zoombiniFeet.
		foreach (string part in new[] { "Eyes", "Hair", "Nose", "Feet" })
		{
			Sprite[] sprites = new Sprite[5];
			for (int i = 0; i < 5; i++)
			{
				sprites[i] = Resources.Load<Sprite>("BubbleWonderAbyss/" + part + i);
			}
			SceneFields.Set(_grid, "_zoombini" + part, sprites);
		}
		_grid._vortexPrefab = Prefab("Vortex");
		_grid._stasisPrefab = Prefab("Stasis");
		_grid._switchPrefab = Prefab("Switch");
		_grid._platformButtonPrefabUp = Prefab("PlatformUp");
		_grid._platformButtonPrefabRight = Prefab("PlatformRight");
		_grid._upBubbleHoopPrefab = Prefab("HoopUp");
		_grid._rightBubbleHoopPrefab = Prefab("HoopRight");

		_c = root.AddComponent<BubblewonderAbyssController>();
		_c._grid = _grid;
		_c._bubbleMachine = ClipParts.Add<BubblewonderAbyssMachineAnimationController>("Machine", new Vector3(-600f, 300f, 0f));
		_c._introGroup = _intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-900f, -400f, 0f), 40f, 16));
		_c._upperLeftGroup = _upperLeft = DropTargets.Group("UpperLeft", null, DropTargets.Row(new Vector3(-700f, 100f, 0f), -40f, 16));
		_c._lowerRightGroup = DropTargets.Group("LowerRight", null, DropTargets.Row(new Vector3(500f, -200f, 0f), 40f, 16));
		_c._exitGroup = _exit = DropTargets.Group("Exit", null, DropTargets.Row(new Vector3(500f, 300f, 0f), 40f, 16));
		_c._offscreenExitGroup = DropTargets.Group("Offscreen", null, DropTargets.Row(new Vector3(1500f, 300f, 0f), 40f, 16));
		GameObject box = GameBoot.At("DragBox", Vector3.zero);
		box.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 3000f);
		// One 4000 by 3000 box, far larger than the grid, serves all three drag areas.
		_c._introDragBox = _c._upperLeftDragBox = _c._lowerRightDragBox = box;
		_c._zoombiniSpawnPoint = GameBoot.At("Spawn", new Vector3(-1200f, -400f, 0f));
		_c._customBubblewonderZoombiniAnimations = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
		_c._bubblePrefab = Prefab("Bubble");
	}

	// A new user's party on path 3 at Bubblewonder Abyss (its last puzzle) at the given level, the walkers in their places.
	List<int> Arrive(List<Zoombini> party, int level)
	{
		// Once the scene has loaded, the walkers get up to 30 simulated seconds to stop, and the
		// test fails if any is still walking.
		List<int> ids = JourneyParty.Arrive(party, Module.BubblewonderAbyss, 3, 2, level, 1f);
		Assert.Equal(GameBoot.Scene(Module.BubblewonderAbyss), Application.loadedLevelName);
		Assert.True(RunUntil(() => Zoombinis().TrueForAll(z => !z.Walking), 30f));
		return ids;
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		return GameBoot.RunUntil(done, seconds);
	}

	List<ZoombiniController> Zoombinis()
	{
		return SceneFields.Get<List<ZoombiniController>>(_c, "_zoombinis");
	}

	ZoombiniController Member(int id)
	{
		// Gives null when no zoombini in the list has that id.
		return Zoombinis().Find(z => z.Data.id == id);
	}

	ZoombiniBubble Bubble(ZoombiniController zc)
	{
		// Matched by controller in _floatingZoombinis. The result is null once the bubble has left
		// that list, as after reaching the exit.
		return SceneFields.Get<List<ZoombiniBubble>>(_c, "_floatingZoombinis").Find(b => b.zc == zc);
	}

	T Tile<T>(int x, int y) where T : Component
	{
		// GetComponentInChildren also checks the cell object itself, not just its children.
		return _grid.GetTile(x, y).GetComponentInChildren<T>();
	}

	// The drop on the platform at the cell; returns the bubble the zoombini is launched in.
	ZoombiniBubble Launch(ZoombiniController zc, int x, int y)
	{
		// The pointer goes Lift above the cell so the zoombini hanging below it lands on the cell.
		// The bubble is read at once, so this gives null if the drop made no bubble.
		ZoombiniParts.DragTo(zc, Cell(x, y) + new Vector3(0f, Lift, 0f));
		return Bubble(zc);
	}

	// The trait a filtered arrow (or any role tile) tests.
	AttributeInfo Filter(int x, int y)
	{
		BubblewonderAbyssTileDirectional arrow = Tile<BubblewonderAbyssTileDirectional>(x, y);
		// Reads the arrow's private filter fields, casting the attribute to int for Holds.
		return new AttributeInfo((int)SceneFields.Get<ZoombiniAttributes>(arrow, "_zoombiniAttributeFilter"), SceneFields.Get<int>(arrow, "_zoombiniTraitValue"));
	}

	static bool Holds(Zoombini z, AttributeInfo a)
	{
		// A negative attribute value counts as held by nobody.
		return a.attributeValue >= 0 && z.GetTraitValue((ZoombiniAttributes)a.attributeValue) == a.traitValue;
	}

	static BubblewonderAbyssDirection Active(BubblewonderAbyssTileDirectional arrow)
	{
		return SceneFields.Get<BubblewonderAbyssDirection>(arrow, "_activeDirection");
	}

	// zoombinis written as the digits of hair, eyes, nose and feet (1234: hair 1, eyes 2, nose 3, feet 4)
	static List<Zoombini> Party(params int[] traits)
	{
		List<Zoombini> party = new List<Zoombini>();
		foreach (int t in traits)
		{
			// Example: 1234 gives hair 1, eyes 2, nose 3, feet 4; 11 reads as 0011, i.e. nose 1
			// and feet 1; 0 gives all zeros.
			party.Add(ZoombiniParts.Make(t / 1000, t / 100 % 10, t / 10 % 10, t % 10, -1));
		}
		return party;
	}

	[Fact]
	public void ADroppedZoombiniIsBlownIntoABubbleAndLaunchedThePlatformsWay()
	{
		List<int> ids = Arrive(Party(0, 1111), 0);
		ZoombiniController right = Member(ids[0]);
		ZoombiniController up = Member(ids[1]);
		DropTargetController platform = Tile<DropTargetController>(0, 8);

		ZoombiniBubble zb = Launch(right, 0, 8);
		// While the zoombini is being bubbled, the platform refuses drops, and it accepts them
		// again once the bubble moves.
		Assert.False(platform.DropEnabled);
		Assert.False(right.Draggable);
		Assert.False(_intro.Contains(right));
		// The bubble starts two cells from the platform in its direction: (0, 8) going right gives
		// (2, 8), and (6, 12) going up gives (6, 10).
		Assert.Equal(new Vector2(2, 8), zb.coord);
		Assert.Equal(BubblewonderAbyssDirection.Right, zb.direction);
		Assert.True(RunUntil(() => zb.moving, 3f));
		Assert.NotNull(zb.bubble);
		Assert.True(platform.DropEnabled);
		float x = right.transform.position.x;
		GameHost.RunSeconds(0.5f);
		Assert.True(right.transform.position.x > x + 20f);

		zb = Launch(up, 6, 12);
		Assert.Equal(new Vector2(6, 10), zb.coord);
		Assert.Equal(BubblewonderAbyssDirection.Up, zb.direction);
		Assert.True(RunUntil(() => zb.moving, 3f));
		float y = up.transform.position.y;
		GameHost.RunSeconds(1f);
		// Going up lowers the row number, which Cell maps to a larger world y.
		Assert.True(up.transform.position.y > y + 20f);
	}

	[Fact]
	public void ArrowsTurnTheBubbleAndRotateAndAFilteredArrowTurnsOnlyItsTrait()
	{
		List<int> ids = Arrive(Party(0, 1111, 2222), 0);
		BubblewonderAbyssTileDirectional turn = Tile<BubblewonderAbyssTileDirectional>(6, 4);
		ZoombiniBubble zb = Launch(Member(ids[2]), 6, 12);
		Assert.True(RunUntil(() => zb.direction == BubblewonderAbyssDirection.Left, 10f));
		Assert.Equal(new Vector2(6, 4), zb.coord);
		// After turning the bubble Left at (6, 4), this arrow reports Up as its active direction.
		Assert.Equal(BubblewonderAbyssDirection.Up, Active(turn));

		AttributeInfo key = Filter(4, 8);
		ZoombiniController holder = Zoombinis().Find(z => Holds(z.Data, key));
		// other must still be draggable, which rules out the zoombini launched first.
		ZoombiniController other = Zoombinis().Find(z => !Holds(z.Data, key) && z.Draggable);
		zb = Launch(holder, 0, 8);
		Assert.True(RunUntil(() => zb.direction == BubblewonderAbyssDirection.Up, 10f));
		Assert.Equal(new Vector2(4, 8), zb.coord);
		zb = Launch(other, 0, 8);
		// A zoombini without the trait passes the filtered arrow at (4, 8) and reaches (5, 8)
		// still heading right, and that arrow stays Up.
		Assert.True(RunUntil(() => zb.coord == new Vector2(5, 8), 10f));
		Assert.Equal(BubblewonderAbyssDirection.Right, zb.direction);
		Assert.Equal(BubblewonderAbyssDirection.Up, Active(Tile<BubblewonderAbyssTileDirectional>(4, 8)));
	}

	[Fact]
	public void TheSwitchReleasesTheStasisAndTurnsItsArrowIntoTheAbyssWhichLosesTheZoombini()
	{
		List<int> ids = Arrive(Party(0, 1111), 1);
		// The trait on the (2, 11) role tile picks which zoombini gets held: launched from (10,
		// 12), its bubble stops at (10, 8) and is still there 2 seconds later.
		AttributeInfo key = Filter(2, 11);
		ZoombiniController held = Zoombinis().Find(z => Holds(z.Data, key));
		ZoombiniController other = Zoombinis().Find(z => z != held);
		BubblewonderAbyssTileDirectional arrow = Tile<BubblewonderAbyssTileDirectional>(10, 3);
		ZoombiniBubble trapped = Launch(held, 10, 12);
		Assert.True(RunUntil(() => trapped.coord == new Vector2(10, 8), 10f));
		GameHost.RunSeconds(2f);
		Assert.False(trapped.moving);
		Assert.Equal(new Vector2(10, 8), trapped.coord);
		Assert.Equal(BubblewonderAbyssDirection.Up, Active(arrow));

		// Launched from (0, 11), the other bubble is at (5, 11) when the held one starts moving
		// again, and by then the arrow at (10, 3) has turned from Up to Left.
		ZoombiniBubble zb = Launch(other, 0, 11);
		Assert.True(RunUntil(() => trapped.moving, 10f));
		Assert.Equal(new Vector2(5, 11), zb.coord);
		Assert.Equal(BubblewonderAbyssDirection.Left, Active(arrow));
		Assert.True(RunUntil(() => trapped.complete, 20f));
		Assert.Equal(new Vector2(0, 3), trapped.destination);
		// The freed bubble ends at (0, 3), where the test dispatches DestroyZoombini on its clip.
		// One frame later the held zoombini is gone.
		trapped.bubble.Clip.dispatchEvent(new CEvent("DestroyZoombini"));
		GameHost.RunFrames(1);
		Assert.True(held == null);

		Assert.True(RunUntil(() => Narration.Playing() == "LoseBubblewonderAbyss", 20f));
		Assert.True(_exit.Contains(other));
		Assert.True(Hud.PressArrow());
		Assert.True(RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.RoadToZoombiniville), 10f));
		UserData user = DataManager.Instance.CurrentUserData;
		// With two members, ids[1 - index of other] is the lost zoombini's id, which must be alone
		// in the shade tree party while other continues.
		Assert.Equal(new List<int> { ids[1 - ids.IndexOf(other.Data.id)] }, new List<int>(user.shadeTreeParty.IDs));
		Assert.Equal(new List<int> { other.Data.id }, new List<int>(user.currentParty.IDs));
	}

	[Fact]
	public void TwoMovingBubblesMeetingFall()
	{
		List<int> ids = Arrive(Party(0, 1111), 0);
		AttributeInfo key = Filter(4, 8);
		ZoombiniController across = Zoombinis().Find(z => !Holds(z.Data, key));
		ZoombiniController up = Zoombinis().Find(z => z != across);
		Launch(across, 0, 8);
		// A non-holder is sent right from (0, 8) and, 21 frames later, the other is sent up from
		// (6, 12). Their meeting must destroy both, leaving no floating bubbles and nobody at the
		// exit.
		GameHost.RunFrames(21);
		Launch(up, 6, 12);
		Assert.True(RunUntil(() => across == null && up == null, 20f));
		Assert.Empty(SceneFields.Get<List<ZoombiniBubble>>(_c, "_floatingZoombinis"));
		Assert.Empty(_exit.Occupants);
	}

	[Fact]
	public void AtTheExitItJoinsTheExitGroupAndAtALandingItCanBeLaunchedAgain()
	{
		List<int> ids = Arrive(Party(0, 1111), 0);
		AttributeInfo key = Filter(4, 8);
		ZoombiniController holder = Zoombinis().Find(z => Holds(z.Data, key));
		ZoombiniController other = Zoombinis().Find(z => z != holder);
		Assert.False(Hud.Button("Arrow").interactable);
		Launch(holder, 0, 8);
		Launch(other, 6, 12);
		// The holder, turned up at (4, 8), reaches the exit. The other, sent up from (6, 12),
		// lands in the upper-left group and becomes draggable again.
		Assert.True(RunUntil(() => _exit.Contains(holder) && _upperLeft.Contains(other) && other.Draggable, 20f));
		// One zoombini out is enough to enable the arrow.
		Assert.True(Hud.Button("Arrow").interactable);
		Assert.Null(Bubble(holder));

		ZoombiniBubble zb = Launch(other, 0, 8);
		Assert.False(_upperLeft.Contains(other));
		Assert.True(RunUntil(() => zb.moving, 3f));
		Assert.Equal(BubblewonderAbyssDirection.Right, zb.direction);
	}

	[Fact]
	public void AllOutSucceedsAndLeavingKeepsThem()
	{
		List<int> ids = Arrive(Party(1234), 0);
		Launch(Member(ids[0]), 0, 8);
		// A party of one sent right from (0, 8) completes the puzzle, and leaving keeps it in
		// currentParty with nobody in shadeTreeParty.
		Assert.True(RunUntil(() => Narration.Playing() != null && Narration.Playing().StartsWith("Succeed"), 20f));
		Assert.True(Hud.PressArrow());
		Assert.True(RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.RoadToZoombiniville), 10f));
		Assert.Equal(ids, new List<int>(DataManager.Instance.CurrentUserData.currentParty.IDs));
		Assert.Empty(DataManager.Instance.CurrentUserData.shadeTreeParty.IDs);
	}

	// Two look-alikes leave template 1 no key held by fewer than half and template 2a no helper trait: the grid is still laid out.
	[Theory]
	[InlineData(0, 8)]
	[InlineData(1, 11)]
	public void LookAlikesStillGetAGridToPlay(int level, int row)
	{
		List<int> ids = Arrive(Party(1234, 1234), level);
		// The level 0 platform used here is on row 8, the level 1 platform on row 11.
		ZoombiniBubble zb = Launch(Member(ids[0]), 0, row);
		Assert.True(RunUntil(() => zb.moving, 3f));
	}

	// Each level's template writes traits of the party on the role tiles the way its grid is solved: level 1 turns fewer than
	// half at the key; level 2's switcher is the one key holder to reach the switch; level 3's the one other; in level 4 a
	// releaser passes hero and trigger to release the heroes (with fewer than four, on a fallback grid).
	[Theory]
	[InlineData(0, 6)]
	[InlineData(1, 0)]
	[InlineData(2, 0)]
	[InlineData(3, 6)]
	[InlineData(3, 3)]
	public void EachLevelsTemplateSetsFiltersFromTheParty(int level, int count)
	{
		// The stub's generator is seeded with count before the party is made. A count of 0 uses
		// the fixed five-member party instead.
		UnityEngine.Random.InitState(count);
		List<Zoombini> party = count > 0 ? Zoombini.GenerateRandomSet(count) : Party(0, 11, 1111, 1122, 2233);
		Arrive(party, level);
		Func<AttributeInfo, int> holders = a => party.FindAll(z => Holds(z, a)).Count;
		switch (level)
		{
			case 0:
				// Level 0: between 1 and count/2 zoombinis hold the key at (4, 8); with count 6
				// that is 1 to 3.
				Assert.InRange(holders(Filter(4, 8)), 1, count / 2);
				break;
			case 1:
				// Level 1: exactly one zoombini holds both the (2, 11) and the (2, 9) traits.
				Assert.Single(party.FindAll(z => Holds(z, Filter(2, 11)) && Holds(z, Filter(2, 9))));
				break;
			case 2:
				// Level 2: exactly one zoombini lacks the (2, 11) trait yet holds the (6, 11) one.
				Assert.Single(party.FindAll(z => !Holds(z, Filter(2, 11)) && Holds(z, Filter(6, 11))));
				break;
			default:
				// Level 3, with 6 or 3 zoombinis: someone holds the (5, 11) trait but neither the
				// (3, 11) nor the (4, 11) one.
				Assert.Contains(party, z => Holds(z, Filter(5, 11)) && !Holds(z, Filter(3, 11)) && !Holds(z, Filter(4, 11)));
				break;
		}
	}
}
