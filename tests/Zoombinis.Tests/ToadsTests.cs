/*
 * Drives the Toads puzzle through the in-process game host. Each test registers Build for the
 * Toads module, boots a new user, and waits until every toad can be dragged. Build lays out a 12
 * by 12 pond, twelve toads, three crabs, the left-edge entries, the fairy wand and the Zoombini
 * groups, then hands them to ToadsController by field name. The helpers simulate mouse drags, find
 * a toad whose trait fills a whole row, and record the tiles an entity stands on frame by frame.
 * The last test builds the grid editor's own scene, drives its GUI buttons and saves into a
 * temporary folder that it deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ToadsTests : IDisposable
{
	/// <summary>
	/// Spacing between tile centres in world units; each tile's collider is also this size.
	/// </summary>
	const float Step = 60f;
	/// <summary>
	/// World position of tile (0, 0). Rows grow downward, so TilePosition(2, 3) is (-330 + 120, 330
	/// - 180) = (-210, 150).
	/// </summary>
	static readonly Vector3 Origin = new Vector3(-330f, 330f, 0f);
	/// <summary>
	/// Kept as a field so the crossing test can check where the toad ends up after its second trip.
	/// </summary>
	static readonly Vector3 WaterPoint = new Vector3(400f, -600f, 0f);

	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own boot, and Dispose tears
	/// it down.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// Build sets these fields when the module loads, so they are only valid after Start has
	/// returned.
	/// </summary>
	ToadsController _tc;
	ToadsTileGridView _pond;
	List<ToadController> _toads;
	List<CrabController> _crabs;
	List<ToadsDropTarget> _entries;
	DestinationGroup _intro, _exit;
	ToadsFairyWandController _wand;
	Transform _wandFill;
	SpriteRenderer _overlay;

	public void Dispose()
	{
		_boot.Dispose();
	}

	static Vector3 TilePosition(int x, int y)
	{
		return Origin + new Vector3(Step * x, -Step * y, 0f);
	}

	// The scene as ToadsScene holds it: the pond's tile views, twelve toads and three crabs with their clips, the entries
	// on the left edge, the fairy wand and fairy mode with Bruno's clip, and the intro, exit and off-screen groups.
	void Build()
	{
		// The controller is added to this root last, at the end of Build, after every object it is
		// given exists.
		Transform root = GameBoot.At("ToadsScene", Vector3.zero).transform;
		GameBoot.At("TileMovement", Vector3.zero, root).AddComponent<ToadsTileMovementController>();
		_pond = Pond(root);

		_entries = new List<ToadsDropTarget>();
		// One entry per pond row, placed one tile left of column 0 at that row's height, so entry
		// i leads into row i.
		for (int i = 0; i < 12; i++)
		{
			_entries.Add(DropTargets.Add<ToadsDropTarget>("Entry" + i, TilePosition(-1, i), new Vector2(50f, 50f), root));
		}
		SceneFields.Set(GameBoot.At("Entries", Vector3.zero, root).AddComponent<ToadsDropTargetController>(), "_dropTargetCollection", _entries);

		_toads = new List<ToadController>();
		for (int i = 0; i < 12; i++)
		{
			// The toads start off the pond at x = -800, one at each row's height.
			_toads.Add(Entity<ToadController>("Toad" + i, new Vector3(-800f, 330f - Step * i, 0f), root));
		}
		_crabs = new List<CrabController>();
		for (int i = 0; i < 3; i++)
		{
			// The crabs wait above the pond at y = 700. Entity<T> does not set the type, so it is
			// set here.
			CrabController crab = Entity<CrabController>("Crab" + i, new Vector3(0f, 700f, 0f), root);
			crab._entityType = ToadsTileMovementEntity.EntityType.CRAB;
			_crabs.Add(crab);
		}

		EntityAnimationController bruno = ClipParts.Add<EntityAnimationController>("Bruno", new Vector3(700f, 300f, 0f), root);
		ClipTimelines.SetLength(bruno, 79);
		GameObject fairy = GameBoot.At("FairyMode", Vector3.zero, root);
		_overlay = GameBoot.At("FairyOverlay", Vector3.zero, fairy.transform).AddComponent<SpriteRenderer>();
		// The overlay starts fully transparent. The wand test expects alpha 1 once fairy mode is
		// on and 0 after it ends.
		_overlay.color = new Color(1f, 1f, 1f, 0f);
		ToadsFairyModeController fairyMode = fairy.AddComponent<ToadsFairyModeController>();
		SceneFields.Set(fairyMode, "_brunoAnimation", bruno);
		SceneFields.Set(fairyMode, "_fairyModeOverlay", _overlay);
		SceneFields.Set(fairyMode, "_fadeSpeedMultiplier", 4);
		GameObject wand = GameBoot.At("Wand", new Vector3(800f, 500f, 0f), root);
		// The wand's collider is what UiClicks.Tap hits when a test taps the wand.
		wand.AddComponent<BoxCollider2D>().size = new Vector2(80f, 200f);
		// The wand test reads this child's y scale as the share of wand uses left.
		_wandFill = GameBoot.At("WandFill", wand.transform.position, wand.transform).transform;
		_wand = wand.AddComponent<ToadsFairyWandController>();
		SceneFields.Set(_wand, "_wandFillLayer", _wandFill);

		// The intro row steps left by 30 per slot and the exit row steps right, 16 slots each, so
		// a full party of 16 fits.
		_intro = DropTargets.Group("ZmbIntro", null, DropTargets.Row(new Vector3(-900f, -450f, 0f), -30f, 16));
		_exit = DropTargets.Group("ZmbExit", null, DropTargets.Row(new Vector3(600f, -300f, 0f), 30f, 16));
		// Both keys are 0 with flat tangents, so this curve evaluates to 0 everywhere.
		AnimationCurve flat = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
		_tc = root.gameObject.AddComponent<ToadsController>();
		// The grid data comes from Resources. The level's lily, flower and colour grids are picked
		// from it.
		SceneFields.Set(_tc, "_gridDataFile", Resources.Load<ToadsData>("Toads/ToadsData"));
		SceneFields.Set(_tc, "_gridView", _pond);
		SceneFields.Set(_tc, "_toadControllers", _toads);
		SceneFields.Set(_tc, "_crabControllers", _crabs);
		SceneFields.Set(_tc, "_zmbIntroDestinationGroup", _intro);
		SceneFields.Set(_tc, "_zmbExitDestinationGroup", _exit);
		SceneFields.Set(_tc, "_zmbOffScreenDestinationGroup", DropTargets.Group("ZmbOffScreen", null, DropTargets.Row(new Vector3(1500f, -300f, 0f), 30f, 16)));
		SceneFields.Set(_tc, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1000f, -450f, 0f), root));
		SceneFields.Set(_tc, "_toadJumpToPoint", GameBoot.At("ToadJumpTo", new Vector3(500f, 500f, 0f), root));
		SceneFields.Set(_tc, "_toadReturnToShore", GameBoot.At("ToadReturnToShore", new Vector3(-900f, 500f, 0f), root));
		SceneFields.Set(_tc, "_toadJumpToWater", GameBoot.At("ToadJumpToWater", WaterPoint, root));
		_tc._zmbLerpBounce = flat;
		_tc._zmbJumpBounce = flat;
	}

	/// <summary>
	/// Builds 12 rows of 12 tiles. Each tile has a collider and three sprite renderers (lily, glow,
	/// flower) on children at its centre. The grid view then gets 4 lily sprites, 4 glow sprites,
	/// 15 flower sprites and 5 flower colours.
	/// </summary>
	static ToadsTileGridView Pond(Transform root)
	{
		GameObject pond = GameBoot.At("Pond", Vector3.zero, root);
		List<ToadsTileRowView> rows = new List<ToadsTileRowView>();
		for (int y = 0; y < 12; y++)
		{
			GameObject row = GameBoot.At("Row" + y, Vector3.zero, pond.transform);
			List<ToadsTileView> tiles = new List<ToadsTileView>();
			for (int x = 0; x < 12; x++)
			{
				GameObject tile = GameBoot.At("Tile" + x + "_" + y, TilePosition(x, y), row.transform);
				tile.AddComponent<BoxCollider2D>().size = new Vector2(Step, Step);
				ToadsTileView view = tile.AddComponent<ToadsTileView>();
				SceneFields.Set(view, "_lilySprite", GameBoot.At("Lily", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>());
				SceneFields.Set(view, "_lilySpriteGlow", GameBoot.At("LilyGlow", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>());
				SceneFields.Set(view, "_flowerSprite", GameBoot.At("Flower", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>());
				tiles.Add(view);
			}
			// SceneFields.Set returns the component it was given, so the row view can be added to
			// the list in the same step.
			rows.Add(SceneFields.Set(row.AddComponent<ToadsTileRowView>(), "_tilesInRow", tiles));
		}
		ToadsTileGridView grid = pond.AddComponent<ToadsTileGridView>();
		SceneFields.Set(grid, "_lilySprites", Sprites("Toads/lily", 4));
		SceneFields.Set(grid, "_lilyGlowSprites", Sprites("Toads/lily_glow", 4));
		SceneFields.Set(grid, "_flowerSprites", Sprites("Toads/flower", 15));
		SceneFields.Set(grid, "_flowerColors", new List<Color>() { Color.blue, Color.yellow, new Color(0f, 1f, 1f), new Color(1f, 0.5f, 0.8f), Color.red });
		SceneFields.Set(grid, "_rowsInGrid", rows);
		return grid;
	}

	/// <summary>
	/// Loads path + 0 through path + count - 1. For example, Sprites("Toads/lily", 4) loads lily0
	/// to lily3. The wand test's "lily" + value check relies on this naming.
	/// </summary>
	static List<Sprite> Sprites(string path, int count)
	{
		List<Sprite> sprites = new List<Sprite>();
		for (int i = 0; i < count; i++)
		{
			sprites.Add(Resources.Load<Sprite>(path + i));
		}
		return sprites;
	}

	// A toad or crab: its SWF art on a child, the points a rider lands on, and its hop timing (a hop ends before the next starts).
	static T Entity<T>(string name, Vector3 position, Transform parent) where T : ToadsTileMovementEntity
	{
		GameObject go = GameBoot.At(name, position, parent);
		// The same 50 by 50 collider size the entries use.
		go.AddComponent<BoxCollider2D>().size = new Vector2(50f, 50f);
		GameObject art = GameBoot.At(name + " Art", position, go.transform);
		art.AddComponent<MeshRenderer>();
		art.AddComponent<MovieClipBehaviour>();
		T e = go.AddComponent<T>();
		SceneFields.Set(e, "_childObject", art);
		e._animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		e._animationPlaybackSpeed = 0.3f;
		e._animationLoopSpeed = 0.5f;
		e._sortingLayerName = "Zoombini";
		// The landing points sit above the entity's centre: right +30, up +35, down +25. The
		// jump-off point is 60 to the right and 40 up. All are children, so they move with it.
		e._zmbLandingPointRight = GameBoot.At(name + " LandRight", position + new Vector3(0f, 30f, 0f), go.transform);
		e._zmbLandingPointUp = GameBoot.At(name + " LandUp", position + new Vector3(0f, 35f, 0f), go.transform);
		e._zmbLandingPointDown = GameBoot.At(name + " LandDown", position + new Vector3(0f, 25f, 0f), go.transform);
		e._zmbJumpOffPoint = GameBoot.At(name + " JumpOff", position + new Vector3(60f, 40f, 0f), go.transform);
		return e;
	}

	// Boots a user who reaches the Toads on a journey (path 1) or in practice, and waits until the toads may be dragged.
	void Start(int partySize, int level, bool practice = false)
	{
		// Registering Build here means the scene is only built when LoadModule loads the module,
		// after the user's mode and party are set.
		GameBoot.RegisterModule(Module.Toads, Build);
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		if (practice)
		{
			dm.CurrentPuzzleMode = PuzzleMode.PRACTICE;
			dm.CurrentPuzzleLevel = level;
		}
		else
		{
			// Gives the new user a random party of partySize Zoombinis at the given level.
			JourneyParty.Set(Zoombini.GenerateRandomSet(partySize), 1, 1, level);
		}
		GameBoot.LoadModule(Module.Toads);
		// Fails the test if the level has not started with all twelve toads draggable within 10
		// seconds.
		Assert.True(GameBoot.RunUntil(() => ToadsController.IsLevelStarted && _toads.TrueForAll(t => t.Draggable), 10f));
	}

	// The player's drag of a toad onto a point: the hand holds the toad above the point by the art's drag offset.
	static void Drag(ToadController toad, Vector3 to)
	{
		// The mouse is held this far below the toad. With the drop point offset the same way, the
		// toad ends exactly on the target, which the first test asserts.
		Vector3 hand = new Vector3(0f, SceneFields.Get<float>(toad, "_dragHeightOffset"), 0f);
		Input.SetMousePosition(toad.transform.position - hand);
		Input.SetMouseButton(0, true);
		toad.SendMessage("OnMouseDown");
		// One frame after each mouse event, so the toad's update sees each input state in turn.
		GameHost.RunFrames(1);
		Input.SetMousePosition(to - hand);
		toad.SendMessage("OnMouseDrag");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		toad.SendMessage("OnMouseUp");
		GameHost.RunFrames(1);
	}

	/// <summary>
	/// True while the entity is in the movement controller's shared list of active entities.
	/// </summary>
	static bool Navigating(ToadsTileMovementEntity e)
	{
		return ToadsTileMovementController._activeEntities.Contains(e);
	}

	// A toad and an entry whose whole row of the pond is of the toad's trait (its path; other traits' tiles were re-randomised for this party).
	ToadController ToadWithAPath(out int entry)
	{
		// Scans toads in list order and, for each, rows 0 to 11. x counts the leading tiles the
		// toad may occupy, so x == 12 means the whole row fits. The first such toad and row win.
		foreach (ToadController toad in _toads)
		{
			for (entry = 0; entry < 12; entry++)
			{
				int x = 0;
				while (x < 12 && ToadsTileMovementController.CanOccupyTile(toad.TileType, x, entry))
				{
					x++;
				}
				if (x == 12)
				{
					return toad;
				}
			}
		}
		// Thrown when no toad has a full row, which fails the calling test.
		throw new InvalidOperationException("no toad has a path");
	}

	// Runs frames until done() holds and returns the tiles the entity stood on while navigating, in order.
	static List<MathfEx.IntVector2> Route(ToadsTileMovementEntity e, Func<bool> done, float seconds)
	{
		List<MathfEx.IntVector2> route = new List<MathfEx.IntVector2>();
		// Each pass advances one frame of FRAME_TIME, so seconds caps the frame count. The loop
		// stops as soon as done() holds.
		for (float t = 0f; t < seconds && !done(); t += GameHost.FRAME_TIME)
		{
			GameHost.RunFrames(1);
			// A tile is only added when it differs from the last one recorded. Standing on a tile
			// for several frames counts once, but coming back to a tile after leaving it counts
			// again, as in the movement-rule test.
			if (Navigating(e) && e._isNavigatingGrid && (route.Count == 0 || route[route.Count - 1] != e._currentTile))
			{
				route.Add(e._currentTile);
			}
		}
		// Fails the test if the time ran out before done() held.
		Assert.True(done());
		return route;
	}

	[Fact]
	public void AToadOnAMatchingEntryCarriesTheWaitingZoombiniAcrossAndItGetsOffIntoTheExitGroup()
	{
		Start(16, 0);
		int entry;
		ToadController toad = ToadWithAPath(out entry);
		// The first Zoombini in the controller's list, which the test expects to be the rider.
		ZoombiniController rider = SceneFields.Get<List<ZoombiniController>>(_tc, "_zoombiniControllers")[0];

		Drag(toad, _entries[entry].transform.position);
		// An accepted drop snaps the toad onto the entry.
		Assert.Equal(_entries[entry].transform.position, toad.transform.position);
		List<MathfEx.IntVector2> route = Route(toad, () => _exit.Contains(rider), 20f);

		// Twelve recorded tiles, starting in column 0 and ending in column GRID_SIZE, all on the
		// entry's row.
		Assert.Equal(new MathfEx.IntVector2(0, entry), route[0]);
		Assert.Equal(new MathfEx.IntVector2(ToadsController.GRID_SIZE, entry), route[route.Count - 1]);
		Assert.Equal(12, route.Count);
		Assert.False(_intro.Contains(rider));
		// Only the rider has left the 16-Zoombini intro group.
		Assert.Equal(15, _intro.CountFilledSlots());
	}

	[Fact]
	public void ADropIsRefusedOnANonMatchingEntryAndWhenNoZoombiniWaits()
	{
		// A party of one, so that once it has crossed, nobody waits.
		Start(1, 0);
		int entry;
		ToadController toad = ToadWithAPath(out entry);
		Vector3 home = toad.transform.position;
		// Finds the first row whose column-0 tile the toad may not occupy. This assumes such a row
		// exists.
		int wrong = 0;
		while (ToadsTileMovementController.CanOccupyTile(toad.TileType, 0, wrong))
		{
			wrong++;
		}

		Drag(toad, _entries[wrong].transform.position);
		// A refused drop sends the toad home without starting a move, and the one Zoombini stays
		// put.
		Assert.Equal(home, toad.transform.position);
		Assert.False(Navigating(toad));
		Assert.Equal(1, _intro.CountFilledSlots());

		Drag(toad, _entries[entry].transform.position);
		Assert.True(GameBoot.RunUntil(() => _exit.CountFilledSlots() == 1 && toad.Draggable, 30f));
		// The entry still matches, so the refusal below can only come from the empty intro group.
		Assert.True(ToadsTileMovementController.CanOccupyTile(toad.TileType, 0, entry));
		Drag(toad, _entries[entry].transform.position);
		Assert.Equal(home, toad.transform.position);
		Assert.False(Navigating(toad));
	}

	[Fact]
	public void AToadsFirstCrossingBringsItBackToShoreAndItsSecondSendsItIntoTheWater()
	{
		Start(16, 0);
		int entry;
		ToadController toad = ToadWithAPath(out entry);
		Vector3 home = toad.transform.position;

		Drag(toad, _entries[entry].transform.position);
		// After the first crossing the toad is idle, draggable and back at its starting point.
		Assert.True(GameBoot.RunUntil(() => _exit.CountFilledSlots() == 1 && toad.Draggable && !Navigating(toad), 30f));
		Assert.Equal(home, toad.transform.position);
		Assert.Equal(1, toad.TimesUsed);
		Assert.True(toad.gameObject.activeSelf);

		Drag(toad, _entries[entry].transform.position);
		// The second crossing ends with the toad inactive at the water point rather than home.
		Assert.True(GameBoot.RunUntil(() => !toad.gameObject.activeSelf, 30f));
		Assert.Equal(WaterPoint, toad.transform.position);
		Assert.Equal(2, toad.TimesUsed);
		Assert.Equal(2, _exit.CountFilledSlots());
		Assert.False(Navigating(toad));
	}

	int[] Layers(int x, int y)
	{
		// The three values a tile holds at one index: lily type, flower type and colour.
		int i = ToadsController.ConvertTwoToOneDimension(x, y);
		return new int[] { ToadsController.LilyGrid._tiles[i], ToadsController.FlowerGrid._tiles[i], ToadsController.ColorGrid._tiles[i] };
	}

	bool TapTile(int x, int y)
	{
		return UiClicks.Tap(ToadsController.GetTileView(x, y).gameObject);
	}

	int WandUses()
	{
		// Reads the controller's private count of wand uses left.
		return SceneFields.Get<int>(_tc, "_remainingWandTurns");
	}

	[Fact]
	public void FromLevelOneTheWandSwapsTwoFreeTilesOnAllLayersAndFairyModeEndsWhenItsUsesRunOut()
	{
		Start(16, 1);
		Assert.True(_wand.gameObject.activeSelf);
		// Level 1 shows the wand with 30 uses and a full fill.
		Assert.Equal(30, WandUses());
		Assert.Equal(1f, _wandFill.localScale.y);
		Assert.False(ToadsController.IsWandActive);

		Assert.True(UiClicks.Tap(_wand.gameObject));
		Assert.True(ToadsController.IsWandActive);
		// After half a second of fairy mode the overlay is fully opaque.
		GameHost.RunSeconds(0.5f);
		Assert.Equal(1f, _overlay.color.a);
		int[] a = Layers(1, 1), b = Layers(2, 3);
		// The first tap only selects, so tile (1, 1) is unchanged. The second tap swaps all three
		// layers of both tiles.
		TapTile(1, 1);
		Assert.Equal(a, Layers(1, 1));
		TapTile(2, 3);
		Assert.Equal(b, Layers(1, 1));
		Assert.Equal(a, Layers(2, 3));
		// The tile view's lily sprite follows the swapped value.
		Assert.Equal("lily" + b[0], SceneFields.Get<SpriteRenderer>(ToadsController.GetTileView(1, 1), "_lilySprite").sprite.name);
		Assert.Equal(29, WandUses());
		// The fill shrinks to uses left / 30, here 29 / 30 ≈ 0.9667, compared to 4 places.
		Assert.Equal(29f / 30f, _wandFill.localScale.y, 4);

		// Spends the remaining 29 uses. The first tile walks row 6 (i = 0..11), row 7 (12..23) and
		// row 8 (24..28), while the second is always in row 9, so each pair is two different
		// tiles.
		for (int i = 0; i < 29; i++)
		{
			Assert.True(ToadsController.IsWandActive);
			TapTile(i % 12, 6 + i / 12);
			TapTile(i % 12, 9);
		}
		Assert.Equal(0, WandUses());
		Assert.False(ToadsController.IsWandActive);
		GameHost.RunSeconds(0.5f);
		Assert.Equal(0f, _overlay.color.a);

		// With no uses left, tapping the wand does not restart fairy mode and tile taps swap
		// nothing.
		UiClicks.Tap(_wand.gameObject);
		Assert.False(ToadsController.IsWandActive);
		a = Layers(1, 1);
		TapTile(1, 1);
		TapTile(2, 3);
		Assert.Equal(a, Layers(1, 1));
		Assert.Equal(0, WandUses());
	}

	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	public void AtLevelsTwoAndThreeCrabsComeOutAtTheirStartMarkersAndBlockTheTilesTheyWalk(int level)
	{
		Start(16, level);
		ToadsTileGrid crabGrid = SceneFields.Get<ToadsTileGrid>(_tc, "_crabGrid");
		int markers = 0;
		// Counts start markers in the first 12 entries, the top row (the editor test indexes y *
		// 12 + x). Level 2 expects 2 and level 3 expects 3.
		for (int x = 0; x < 12; x++)
		{
			markers += crabGrid._crabStartLocations[x];
		}
		Assert.Equal(level == 2 ? 2 : 3, markers);

		CrabController crab = null;
		// Waits for any crab to step onto the grid and keeps it.
		Assert.True(GameBoot.RunUntil(() => (crab = _crabs.Find(c => Navigating(c) && c._isNavigatingGrid)) != null, 30f));
		Assert.Equal(0, crab._currentTile.y);
		Assert.Equal(1, crabGrid._crabStartLocations[crab._currentTile.x]);
		// A crab's tile type must lie in its grid's range: lily 0–3, flower 4–6, otherwise 7–11.
		int first = crab._crabGridType == ToadsTileMovementEntity.CrabGridType.LILY ? 0 : crab._crabGridType == ToadsTileMovementEntity.CrabGridType.FLOWER ? 4 : 7;
		int last = crab._crabGridType == ToadsTileMovementEntity.CrabGridType.LILY ? 3 : crab._crabGridType == ToadsTileMovementEntity.CrabGridType.FLOWER ? 6 : 11;
		Assert.InRange((int)crab.TileType, first, last);

		List<MathfEx.IntVector2> walked = new List<MathfEx.IntVector2>();
		List<CrabController> available = SceneFields.Get<List<CrabController>>(_tc, "_availableCrabs");
		// Each frame the crab is on the grid, its tile must be marked occupied and refused even to
		// its own type. Each distinct tile is recorded. This ends when the crab is back among the
		// available crabs.
		Assert.True(GameBoot.RunUntil(delegate()
		{
			if (crab._isNavigatingGrid)
			{
				Assert.True(ToadsTileMovementController.IsGridTileOccupied(crab._currentTile.x, crab._currentTile.y));
				Assert.False(ToadsTileMovementController.CanOccupyTile(crab.TileType, crab._currentTile));
				if (!walked.Contains(crab._currentTile))
				{
					walked.Add(crab._currentTile);
				}
			}
			return available.Contains(crab);
		}, 20f));
		// The last tile walked is on row GRID_SIZE, and once the crab is gone every tile it held
		// is free again.
		Assert.Equal(ToadsController.GRID_SIZE, walked[walked.Count - 1].y);
		Assert.False(Navigating(crab));
		foreach (MathfEx.IntVector2 tile in walked)
		{
			Assert.False(ToadsTileMovementController.IsGridTileOccupied(tile.x, tile.y));
		}
	}

	[Fact]
	public void LeavingHandsPuzzleDoneTheZoombinisStillOnTheShore()
	{
		Start(5, 0);
		// The ids waiting on the shore before anyone crosses.
		List<int> onShore = _intro.GetIdsForAll();
		int entry;
		ToadController toad = ToadWithAPath(out entry);
		// The HUD arrow is refused while no Zoombini has crossed.
		Assert.False(Hud.PressArrow());
		Drag(toad, _entries[entry].transform.position);
		Assert.True(GameBoot.RunUntil(() => _exit.CountFilledSlots() == 1, 20f));
		int crossed = ((ZoombiniController)_exit.GetControllersForAll()[0]).Data.id;
		onShore.Remove(crossed);

		GameHost.RunFrames(1);
		// Once one has crossed, the arrow leaves for the map interstitial. Only the crosser stays
		// in the current party and the rest go to the shelter-rock party.
		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 20f));
		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(1, user.currentParty.CountParty());
		Assert.Contains(crossed, user.currentParty.IDs);
		foreach (int id in onShore)
		{
			Assert.Contains(id, user.shelterRockParty.IDs);
		}
	}

	// The movement rule on a pond the test lays out: right first, then bottom, top, left; out of a dead end by the least recently visited tile.
	[Fact]
	public void AToadHopsToTheLeastVisitedNeighbourItMayOccupyPreferringRightThenBottomThenTop()
	{
		Start(16, 0, true);
		// The level's lily grid is changed in place after the level has started.
		int[] lily = ToadsController.LilyGrid._tiles;
		for (int i = 0; i < lily.Length; i++)
		{
			// Every tile becomes LILY2, so a LILY1 toad can only use the path tiles set next.
			lily[i] = (int)LilyPadType.LILY2;
		}
		// Row 5 to (4, 5), a dead-end branch down to (4, 7), up to (4, 3), along row 3 to (7, 3),
		// down to (7, 5), then row 5 to (11, 5).
		int[,] path = { { 0, 5 }, { 1, 5 }, { 2, 5 }, { 3, 5 }, { 4, 5 }, { 4, 6 }, { 4, 7 }, { 4, 4 }, { 4, 3 }, { 5, 3 }, { 6, 3 }, { 7, 3 }, { 7, 4 }, { 7, 5 }, { 8, 5 }, { 9, 5 }, { 10, 5 }, { 11, 5 } };
		for (int i = 0; i < path.GetLength(0); i++)
		{
			lily[ToadsController.ConvertTwoToOneDimension(path[i, 0], path[i, 1])] = (int)LilyPadType.LILY1;
		}
		ToadController toad = _toads.Find(t => t.TileType == ToadsTileType.LILY1);

		// Entry 5 puts the toad on row 5.
		Drag(toad, _entries[5].transform.position);
		List<MathfEx.IntVector2> route = Route(toad, () => _exit.CountFilledSlots() == 1, 30f);

		// At (4, 5) bottom beats top, so the toad goes down to the dead end at (4, 7). It backs
		// out through (4, 6) and (4, 5), then takes the unvisited top (4, 4). At (7, 3) right is
		// blocked, so it goes down. That makes 20 tiles in all.
		int[,] expected = { { 0, 5 }, { 1, 5 }, { 2, 5 }, { 3, 5 }, { 4, 5 }, { 4, 6 }, { 4, 7 }, { 4, 6 }, { 4, 5 }, { 4, 4 }, { 4, 3 }, { 5, 3 }, { 6, 3 }, { 7, 3 }, { 7, 4 }, { 7, 5 }, { 8, 5 }, { 9, 5 }, { 10, 5 }, { 11, 5 } };
		Assert.Equal(expected.GetLength(0), route.Count);
		for (int i = 0; i < route.Count; i++)
		{
			Assert.Equal(new MathfEx.IntVector2(expected[i, 0], expected[i, 1]), route[i]);
		}
	}

	// The designer's editor scene: a grid of 12 rows of 12 tile views, each with its lily, flower and colour sprites and number.
	static ToadsTileGridViewEditor EditorView()
	{
		GameObject grid = new GameObject("EditorGrid");
		List<ToadsTileRowViewEditor> rows = new List<ToadsTileRowViewEditor>();
		for (int y = 0; y < 12; y++)
		{
			GameObject row = GameBoot.At("Row" + y, Vector3.zero, grid.transform);
			for (int x = 0; x < 12; x++)
			{
				// Tiles are named Tile{x} under Row{y}. Each has four children: lily, flower,
				// colour and number.
				GameObject tile = GameBoot.At("Tile" + x, TilePosition(x, y), row.transform);
				tile.AddComponent<BoxCollider2D>().size = new Vector2(Step, Step);
				GameBoot.At("LilySprite", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>();
				GameBoot.At("FlowerSprite", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>();
				GameBoot.At("Color", tile.transform.position, tile.transform).AddComponent<SpriteRenderer>();
				GameBoot.At("Number", tile.transform.position, tile.transform).AddComponent<TextMesh>();
				tile.AddComponent<ToadsTileViewEditor>();
			}
			rows.Add(row.AddComponent<ToadsTileRowViewEditor>());
		}
		ToadsTileGridViewEditor view = grid.AddComponent<ToadsTileGridViewEditor>();
		// 5 lily sprites, 5 glow sprites, 4 flower sprites and 6 colours with white first. These
		// counts differ from the game pond.
		SceneFields.Set(view, "_lilySprites", Sprites("Toads/editor_lily", 5));
		SceneFields.Set(view, "_lilyGlowSprites", Sprites("Toads/editor_lily_glow", 5));
		SceneFields.Set(view, "_flowerSprites", Sprites("Toads/editor_flower", 4));
		SceneFields.Set(view, "_flowerColors", new List<Color>() { Color.white, Color.blue, Color.yellow, new Color(0f, 1f, 1f), new Color(1f, 0.5f, 0.8f), Color.red });
		SceneFields.Set(view, "_rowsInGrid", rows);
		return view;
	}

	/// <summary>
	/// Queues a click on the GUILayout button with this label, then runs one frame so the GUI pass
	/// handles it. index picks among buttons with the same label, as with the second "Grid: 1".
	/// </summary>
	static void Gui(string label, int index = 0)
	{
		GUILayout.QueueClick(label, index);
		GameHost.RunFrames(1);
	}

	// The designer holds the mouse button down over a tile (Unity sends OnMouseOver while the pointer is on its collider).
	static void Press(ToadsTileGridViewEditor view, int x, int y)
	{
		// The mouse is at the tile's centre. The button is released one frame later, so the next
		// press starts fresh.
		Input.SetMousePosition(TilePosition(x, y));
		Input.SetMouseButton(0, true);
		view.Rows[y].Tiles[x].SendMessage("OnMouseOver");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		GameHost.RunFrames(1);
	}

	static string Number(ToadsTileGridViewEditor view, int x, int y)
	{
		// The text the tile's number overlay shows.
		return SceneFields.Get<TextMesh>(view.Rows[y].Tiles[x], "_numberOverlay").text;
	}

	[Fact]
	public void TheGridEditorLoadsPaintsMarksCrabStartsTurnsAndFlipsAGridAndSavesTheGridsToDiskAndBack()
	{
		// A unique temporary folder; the PlayerPrefs file is pointed into it, and the saved grids
		// land under its "1.0" folder. The finally block deletes it even if an assertion fails.
		string folder = Path.Combine(Path.GetTempPath(), "zoombinis-toads-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		PlayerPrefs.FilePath = Path.Combine(folder, "prefs.json");
		try
		{
			ToadsData data = Resources.Load<ToadsData>("Toads/ToadsData");
			ToadsTileGridViewEditor view = EditorView();
			ToadsGridEditor editor = new GameObject("GridEditor").AddComponent<ToadsGridEditor>();
			editor._dataFile = data;
			editor._gridView = view;
			GameHost.RunFrames(1);

			Gui("Load Grid");
			// The first "Grid: 1" button selects lily grid 0. Tile (2, 5) is index 5 * 12 + 2 and
			// shows its value.
			Gui("Grid: 1");
			ToadsTileGrid grid = data.gridCollection._lilyGridCollection[0];
			Assert.Same(grid, SceneFields.Get<ToadsTileGrid>(editor, "_currentGrid"));
			Assert.Equal(grid._tiles[5 * 12 + 2].ToString(), Number(view, 2, 5));

			// Sets the paint value to 3, which the next press writes into the tile.
			Gui(" Tool Value: 3");
			Press(view, 2, 5);
			Assert.Equal(3, grid._tiles[5 * 12 + 2]);
			Assert.Equal("3", Number(view, 2, 5));

			// In crab-marking mode a press sets the marker and leaves the tile value as it was.
			Gui("Mark Crab A Start Points");
			int tile = grid._tiles[3 * 12];
			Assert.Equal(0, grid._crabStartLocations[3 * 12]);
			Press(view, 0, 3);
			Assert.Equal(1, grid._crabStartLocations[3 * 12]);
			Assert.Equal(tile, grid._tiles[3 * 12]);

			// Rotate, then both flips: the new value at (x, y) is the old one at index x * 12 + 11
			// - y. For example, new (0, 0) takes old index 11, the tile at (11, 0). Crab markers
			// and number overlays follow.
			int[] tiles = (int[])grid._tiles.Clone(), crabs = (int[])grid._crabStartLocations.Clone();
			Gui("Rotate 90");
			Gui("Flip Vertical");
			Gui("Flip Horizontal");
			for (int y = 0; y < 12; y++)
			{
				for (int x = 0; x < 12; x++)
				{
					Assert.Equal(tiles[x * 12 + 11 - y], grid._tiles[y * 12 + x]);
					Assert.Equal(crabs[x * 12 + 11 - y], grid._crabStartLocations[y * 12 + x]);
					Assert.Equal(grid._tiles[y * 12 + x].ToString(), Number(view, x, y));
				}
			}

			Gui("Save To Disk");
			Gui("Save");
			// Saving writes the grid collection as JSON under the version folder.
			Assert.True(File.Exists(Path.Combine(folder, "1.0", "ToadsGridCollection.json")));
			int[] saved = (int[])grid._tiles.Clone(), savedCrabs = (int[])grid._crabStartLocations.Clone();
			Gui("Load Grid");
			// The new grid is added third and becomes current, so painting (0, 0) with 4 lands in
			// it.
			Gui("New Lily Grid");
			Assert.Equal(3, data.gridCollection._lilyGridCollection.Count);
			Gui(" Tool Value: 4");
			Press(view, 0, 0);
			Assert.Equal(4, data.gridCollection._lilyGridCollection[2]._tiles[0]);

			// Loading from disk clears the current grid and replaces the collection with the saved
			// one. That gives two lily grids: the edited first one as saved and the others equal
			// to the shipped data.
			Gui("Load From Disk");
			Gui("Load");
			Assert.Null(SceneFields.Get<ToadsTileGrid>(editor, "_currentGrid"));
			Assert.Equal(2, data.gridCollection._lilyGridCollection.Count);
			Assert.Equal(saved, data.gridCollection._lilyGridCollection[0]._tiles);
			Assert.Equal(savedCrabs, data.gridCollection._lilyGridCollection[0]._crabStartLocations);
			ToadsData shipped = Resources.Load<ToadsData>("Toads/ToadsData");
			Assert.Equal(shipped.gridCollection._lilyGridCollection[1]._tiles, data.gridCollection._lilyGridCollection[1]._tiles);
			Assert.Equal(shipped.gridCollection._flowerGridCollection[0]._tiles, data.gridCollection._flowerGridCollection[0]._tiles);
			Assert.Equal(shipped.gridCollection._colorGridCollection[0]._crabStartLocations, data.gridCollection._colorGridCollection[0]._crabStartLocations);

			Gui("Load Grid");
			// Index 1 picks the second "Grid: 1" button, which selects flower grid 0.
			Gui("Grid: 1", 1);
			Assert.Same(data.gridCollection._flowerGridCollection[0], SceneFields.Get<ToadsTileGrid>(editor, "_currentGrid"));
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}
}
