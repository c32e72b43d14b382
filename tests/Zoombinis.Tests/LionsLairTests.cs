/*
 * Tests the Lions Lair puzzle controller under xUnit by building its scene in code and driving it
 * the way a player would. The constructor registers BuildScene for the module, so a scene load via
 * Arrive or GameBoot.LoadModule builds the rows, tiles, abyss, glyph rows and clips and writes
 * them into the controller's private fields through SceneFields. Tests then drop zoombinis with
 * ZoombiniParts, advance time with GameHost or GameBoot.RunUntil, and read private state back
 * through SceneFields. The scene fields stay null until the module has loaded, so every helper
 * that touches them needs Arrive or LoadModule to run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.events;
using Xunit;

public class LionsLairTests : IDisposable
{
	/// <summary>
	/// Count of stepping tiles; the tile row, WrongTile's scan and the arrow test's snapshot all
	/// use it.
	/// </summary>
	const int Tiles = 16;
	/// <summary>
	/// The four trait kinds Glyphs searches when it identifies a spot's sprite.
	/// </summary>
	static readonly ZoombiniAttributes[] Attributes = { ZoombiniAttributes.HAIR, ZoombiniAttributes.EYES, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET };

	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own boot, which Dispose
	/// releases.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// These fields are assigned by BuildScene, and are null until the module has loaded.
	/// </summary>
	LionsLairController _llc;
	DestinationGroup _intro;
	DestinationGroup _tiles;
	DestinationGroup _exit;
	DropTargetController _abyss;
	HieroglyphRowController _top;
	HieroglyphRowController _bottom;
	SortedEntityAnimationController _fire;
	TileAnimationController _tileClip;
	GateAnimationController _gate;
	LionAnimationController _lion;

	public LionsLairTests()
	{
		// BuildScene runs when the module loads rather than here, which is why Arrive or
		// LoadModule must come before any use of the scene fields.
		GameBoot.RegisterModule(Module.LionsLair, BuildScene);
		MapInterstitialScene.Register();
	}

	public void Dispose()
	{
		_boot.Dispose();
	}

	// The stone wall row, the stepping tiles over the abyss (odd tiles seat the zoombini facing left), the exit past the lion,
	// the two glyph rows on the wall and the fire, tile, gate and lion art.
	void BuildScene()
	{
		GameObject root = GameBoot.At("LionsLair", Vector3.zero);
		// Sixteen waiting slots 50 apart, starting at (-900, -600).
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-900f, -600f, 0f), 50f, 16));
		// The path from the gate side to the exit that the exit group names.
		DropTargets.Path("LionsLairExit", new Vector3(700f, 0f, 0f), new Vector3(900f, 100f, 0f));
		_exit = DropTargets.Group("Exit", "LionsLairExit", DropTargets.Row(new Vector3(900f, 100f, 0f), 40f, 3));
		// Tiles are 100 apart from x = -750, so tile 15 sits at x = 750.
		_tiles = DropTargets.Group("Tiles", null, DropTargets.Row(new Vector3(-750f, 0f, 0f), 100f, Tiles));
		for (int i = 0; i < Tiles; i++)
		{
			GameObject tile = _tiles.SlotAtIndex(i).marker;
			// Layer, collider and drop controller make each tile's marker a target that a dropped
			// zoombini can land on.
			tile.layer = LayerMask.NameToLayer("DropTarget");
			tile.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
			tile.AddComponent<DropTargetController>();
			TileMarker marker = tile.AddComponent<TileMarker>();
			marker.index = i;
			// Odd tiles get LEFT and SIT; even tiles keep TileMarker's defaults, and AssertOnTile
			// checks a seated zoombini against whichever applies.
			if (i % 2 == 1)
			{
				marker.orientation = Orient.LEFT;
				marker.pose = ZoombiniAnimations.SIT;
			}
		}
		// A 2000-wide target below the tiles; a drop there is the abyss case, distinct from a drop
		// that hits nothing.
		_abyss = DropTargets.Add<DropTargetController>("TheAbyss", new Vector3(0f, -300f, 0f), new Vector2(2000f, 200f));
		_top = GlyphRow("HieroglyphsTop", 500f);
		_bottom = GlyphRow("HieroglyphsBottom", 400f);
		_fire = ClipParts.Add<SortedEntityAnimationController>("Fire", new Vector3(-900f, 300f, 0f));
		_tileClip = ClipParts.Add<TileAnimationController>("TilesAnim", Vector3.zero);
		_gate = ClipParts.Add<GateAnimationController>("Gate", new Vector3(700f, 200f, 0f));
		_lion = ClipParts.Add<LionAnimationController>("Lion", new Vector3(700f, 400f, 0f));

		// The controller is added only after every part exists, then its private fields are filled
		// by name.
		_llc = root.AddComponent<LionsLairController>();
		SceneFields.Set(_llc, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1300f, -600f, 0f)));
		SceneFields.Set(_llc, "_introDestinationGroup", _intro);
		SceneFields.Set(_llc, "_exitDestinationGroup", _exit);
		SceneFields.Set(_llc, "_tileDestinationGroup", _tiles);
		SceneFields.Set(_llc, "_fireAnimation", _fire);
		SceneFields.Set(_llc, "_tilesAnimation", _tileClip);
		SceneFields.Set(_llc, "_gateAnimation", _gate);
		SceneFields.Set(_llc, "_lionAnimation", _lion);
		SceneFields.Set(_llc, "_hieroglyphRowTop", _top);
		SceneFields.Set(_llc, "_hieroglyphRowBottom", _bottom);
	}

	/// <summary>
	/// Builds five spots 100 apart from x = -200 as children of the row, each with a renderer and a
	/// fader; the same list goes into _spots, which Glyphs reads back.
	/// </summary>
	static HieroglyphRowController GlyphRow(string name, float y)
	{
		GameObject go = GameBoot.At(name, new Vector3(-200f, y, 0f));
		List<SpriteRenderer> spots = new List<SpriteRenderer>();
		for (int i = 0; i < 5; i++)
		{
			GameObject spot = GameBoot.At(name + " Spot" + i, new Vector3(-200f + 100f * i, y, 0f), go.transform);
			spots.Add(spot.AddComponent<SpriteRenderer>());
			spot.AddComponent<SpriteFader>();
		}
		HieroglyphRowController row = go.AddComponent<HieroglyphRowController>();
		SceneFields.Set(row, "_spots", spots);
		return row;
	}

	/// <summary>
	/// The seed goes through to RandomSet; the clue-order test varies it per level.
	/// </summary>
	static List<Zoombini> Party(int count, int seed = 7)
	{
		return ZoombiniParts.RandomSet(count, seed);
	}

	// A new user's party on path 3 at the lair (its first puzzle) at the given level, waiting at the wall.
	static List<int> Arrive(List<Zoombini> party, int level, float seconds = 4f)
	{
		// The returned list is not used by most tests.
		return JourneyParty.Arrive(party, Module.LionsLair, 3, 0, level, seconds);
	}

	List<ZoombiniController> Row()
	{
		return ZoombiniParts.In(_intro);
	}

	TileMarker Tile(int index)
	{
		return _tiles.SlotAtIndex(index).marker.GetComponent<TileMarker>();
	}

	static List<int> Fitting(ZoombiniController zc)
	{
		// Tests treat element 0 of this list as the first tile of the zoombini's block.
		return zc.GetComponent<PossibleTiles>().tiles;
	}

	// A tile the zoombini does not fit that no one stands on.
	int WrongTile(ZoombiniController zc)
	{
		// Scans from tile 15 downward, so it picks the highest free non-fitting tile; -1 means
		// every tile either fits or is taken.
		for (int i = Tiles - 1; i >= 0; i--)
		{
			if (!Fitting(zc).Contains(i) && !_tiles.SlotIsOccupied(i))
			{
				return i;
			}
		}
		return -1;
	}

	int FreeFittingTile(ZoombiniController zc)
	{
		// List.Find yields 0 when no fitting tile is free, the same value as a match on tile 0.
		return Fitting(zc).Find(i => !_tiles.SlotIsOccupied(i));
	}

	void DropOnTile(ZoombiniController zc, int index)
	{
		ZoombiniParts.DropAt(zc, Tile(index).transform.position);
	}

	static ZoombiniAnimations Pose(ZoombiniController zc)
	{
		// The animation the controller last set, read from its private field; Shows checks the art
		// instead.
		return SceneFields.Get<ZoombiniAnimations>(zc, "_currentAnimation");
	}

	// The body art's animation on show (it holds the last frame of a finished one).
	static bool Shows(ZoombiniController zc, ZoombiniAnimations animation)
	{
		// Maps the enum to its clip label by index and also accepts the label with "_end", since a
		// finished clip holds its last frame.
		string name = SceneFields.Get<string[]>(zc, "_zoombiniAnimations")[(int)animation];
		string label = zc.BodyController.Clip.currentLabel;
		return label == name || label == name + "_end";
	}

	static Orient Facing(ZoombiniController zc)
	{
		return SceneFields.Get<Orient>(zc, "_currentOrientation");
	}

	static bool Celebrating()
	{
		// Counts as celebrating while the celebration controller's _zoombinis list is non-null.
		return SceneFields.Get<List<MultipartBodyController>>(CelebrationController.Instance, "_zoombinis") != null;
	}

	static bool Left()
	{
		// True once the loaded level is anything other than the lair's scene.
		return Application.loadedLevelName != GameBoot.Scene(Module.LionsLair);
	}

	// What the player sees in a glyph row: the attribute of its glyphs (or null when none shows) and each spot's trait, -1 if hidden.
	static List<int> Glyphs(HieroglyphRowController row, out ZoombiniAttributes? attribute)
	{
		// For each active spot, the sprite's index in an attribute's part array is the trait. A
		// row showing noses 2 and 0 and then three hidden spots gives [2, 0, -1, -1, -1] with
		// NOSE. Asserts fail if shown spots mix attributes or a shown sprite matches none.
		attribute = null;
		List<int> traits = new List<int>();
		foreach (SpriteRenderer spot in SceneFields.Get<List<SpriteRenderer>>(row, "_spots"))
		{
			int trait = -1;
			if (spot.gameObject.activeSelf)
			{
				foreach (ZoombiniAttributes a in Attributes)
				{
					int i = Array.IndexOf(PartMap.Instance.GetAllPartsOfType(a), spot.sprite);
					if (i >= 0)
					{
						Assert.True(attribute == null || attribute == a);
						attribute = a;
						trait = i;
					}
				}
				Assert.True(trait >= 0);
			}
			traits.Add(trait);
		}
		return traits;
	}

	static int Shown(List<int> traits)
	{
		// Number of spots that show a glyph.
		return traits.FindAll(t => t >= 0).Count;
	}

	void AssertOnTile(ZoombiniController zc, int index)
	{
		// Checks the group index, that it left the intro row and sits within 1 unit of the tile.
		// It must also have the tile's pose and facing, idle only off a SIT tile, and the occupied
		// tile must refuse drops.
		Assert.Equal(index, _tiles.GetIndexOfController(zc));
		Assert.False(_intro.Contains(zc));
		Assert.True(Vector2.Distance(Tile(index).transform.position, zc.transform.position) < 1f);
		if (Tile(index).pose == ZoombiniAnimations.SIT)
		{
			Assert.True(Shows(zc, ZoombiniAnimations.SIT));
		}
		Assert.Equal(Tile(index).orientation, Facing(zc));
		Assert.Equal(Tile(index).pose != ZoombiniAnimations.SIT, zc.IdleAllowed);
		Assert.False(Tile(index).GetComponent<DropTargetController>().DropEnabled);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void TheClueIsOneRowOrTwoOfTraitGlyphsWholeAtLevelZeroPartlyHiddenAtOneAndTwoHiddenAtThree(int level)
	{
		Arrive(Party(6), level, 1f);
		ZoombiniAttributes? topAttribute;
		ZoombiniAttributes? bottomAttribute;
		List<int> top = Glyphs(_top, out topAttribute);
		List<int> bottom = Glyphs(_bottom, out bottomAttribute);
		// Shown counts by level 0 to 3: top 5, 2, 2, 0 and bottom 0, 0, 2, 0.
		Assert.Equal(new[] { 5, 2, 2, 0 }[level], Shown(top));
		Assert.Equal(new[] { 0, 0, 2, 0 }[level], Shown(bottom));
		foreach (List<int> row in new[] { top, bottom })
		{
			List<int> shown = row.FindAll(t => t >= 0);
			// No trait appears twice among a row's shown glyphs.
			Assert.Equal(shown.Count, new HashSet<int>(shown).Count);
		}
		if (level == 0)
		{
			// a first visit shows the noses, then blinks them one by one from the right
			Assert.Equal(ZoombiniAttributes.NOSE, topAttribute);
			List<SpriteRenderer> spots = SceneFields.Get<List<SpriteRenderer>>(_top, "_spots");
			// Spot 4 fades within 4 seconds while spot 0 is still fully opaque; spot 0 then fades
			// within a further 6.
			Assert.True(GameBoot.RunUntil(() => spots[4].color.a < 0.5f, 4f));
			Assert.Equal(1f, spots[0].color.a);
			Assert.True(GameBoot.RunUntil(() => spots[0].color.a < 0.5f, 6f));
		}
		if (level == 2)
		{
			// At level 2 the two rows clue different attributes.
			Assert.NotEqual(topAttribute, bottomAttribute);
		}
	}

	[Fact]
	public void ALaterVisitAtLevelZeroDrawsTheRowsTraitFromAllFour()
	{
		HashSet<ZoombiniAttributes?> drawn = new HashSet<ZoombiniAttributes?>();
		GameBoot.BootWithNewUser("Ann");
		JourneyParty.Set(Party(6), 3, 0, 0);
		// A recorded earlier visit keeps these loads from counting as a first visit, which would
		// always show noses.
		DataManager.Instance.CurrentUserData.visitedModules.IncrementModuleVisitCount(Module.LionsLair, 0, PuzzleMode.JOURNEY);
		// Reloads up to 12 times and stops once two different attributes have been seen.
		for (int visit = 0; visit < 12 && drawn.Count < 2; visit++)
		{
			GameBoot.LoadModule(Module.LionsLair, 0.5f);
			ZoombiniAttributes? attribute;
			Assert.Equal(5, Shown(Glyphs(_top, out attribute)));
			drawn.Add(attribute);
		}
		Assert.True(drawn.Count > 1);
	}

	// The order of a and b along the clue (primary row first, then secondary); null when a trait it needs is hidden.
	static int? Compare(ZoombiniController a, ZoombiniController b, List<ZoombiniAttributes> parts, List<List<int>> orders)
	{
		// Rows are compared in order and the first row where the positions differ decides. If a's
		// trait is at position 1 and b's at 3, the result is -1. A trait missing from the order
		// gives null, and ties on every row give 0.
		for (int r = 0; r < parts.Count; r++)
		{
			int pa = orders[r].IndexOf(a.Data.GetTraitValue(parts[r]));
			int pb = orders[r].IndexOf(b.Data.GetTraitValue(parts[r]));
			if (pa < 0 || pb < 0)
			{
				return null;
			}
			if (pa != pb)
			{
				return pa.CompareTo(pb);
			}
		}
		return 0;
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachZoombiniFitsTheTilesOfItsPlaceInTheCluesTraitOrder(int level)
	{
		Arrive(Party(12, 3 + level), level);
		List<ZoombiniAttributes> parts = SceneFields.Get<List<ZoombiniAttributes>>(_llc, "_bodyParts");
		List<List<int>> orders = SceneFields.Get<List<List<int>>>(_llc, "_typesOfParts");
		// Levels 0 and 1 clue one attribute, levels 2 and 3 two.
		Assert.Equal(level < 2 ? 1 : 2, parts.Count);
		HieroglyphRowController[] rows = { _top, _bottom };
		for (int r = 0; r < parts.Count; r++)
		{
			ZoombiniAttributes? attribute;
			List<int> shown = Glyphs(rows[r], out attribute);
			if (level < 3)
			{
				// what the wall shows is the clue, hidden glyphs aside
				Assert.Equal(parts[r], attribute);
				Assert.Equal(orders[r], shown);
			}
			else
			{
				Assert.Equal(0, Shown(shown));
				// At level 3 nothing shows, yet each order is still a permutation of traits 0 to
				// 4.
				Assert.Equal(new List<int> { 0, 1, 2, 3, 4 }, new List<int>(new SortedSet<int>(orders[r])));
			}
		}

		// zoombinis alike in the clue's traits share a block of tiles, one tile each; blocks follow the clue's order
		List<ZoombiniController> row = Row();
		foreach (ZoombiniController zc in row)
		{
			// The alike group includes zc itself. With 3 zoombinis in earlier blocks and 2 alike,
			// zc must fit exactly tiles 3 and 4.
			List<ZoombiniController> alike = row.FindAll(o => parts.TrueForAll(p => o.Data.GetTraitValue(p) == zc.Data.GetTraitValue(p)));
			List<ZoombiniController> ahead = row.FindAll(o => !alike.Contains(o) && Fitting(o)[0] < Fitting(zc)[0]);
			List<int> expected = new List<int>();
			for (int i = 0; i < alike.Count; i++)
			{
				expected.Add(ahead.Count + i);
			}
			Assert.Equal(expected, Fitting(zc));
			foreach (ZoombiniController other in row)
			{
				int? order = Compare(zc, other, parts, orders);
				if (order != null)
				{
					// Wherever the clue decides an order, the first fitting tiles must follow it.
					Assert.Equal(order.Value, Fitting(zc)[0].CompareTo(Fitting(other)[0]));
				}
			}
		}
	}

	[Fact]
	public void AZoombiniDroppedOnATileInItsRangeStaysThereInTheTilesPoseAndTheArrowIsEnabled()
	{
		Arrive(Party(5), 0);
		// The arrow stays disabled until at least one zoombini is on a tile.
		Assert.False(Hud.Button("Arrow").interactable);
		// Records labels played by the gate and tile clips; a correct drop must play neither.
		ClipLabels labels = new ClipLabels(_gate, _tileClip);
		ZoombiniController sitter = Row().Find(zc => Fitting(zc).Contains(1));
		DropOnTile(sitter, 1);
		Assert.Equal(ZoombiniAnimations.JUMP, Pose(sitter));
		GameHost.RunSeconds(1f);
		AssertOnTile(sitter, 1);
		Assert.True(Hud.Button("Arrow").interactable);
		// Only the seated zoombini is locked; the rest of the row can still be dragged.
		Assert.All(Row(), zc => Assert.True(zc.Draggable));
		Assert.False(sitter.Draggable);

		ZoombiniController next = Row().Find(zc => Fitting(zc).Contains(2));
		DropOnTile(next, 2);
		Assert.Equal(ZoombiniAnimations.JUMP, Pose(next));
		Assert.True(GameBoot.RunUntil(() => Pose(next) == ZoombiniAnimations.FRONT34, 1f));
		AssertOnTile(next, 2);
		Assert.Empty(labels.Of(_gate));
		Assert.Empty(labels.Of(_tileClip));
		Assert.False(Celebrating());
	}

	[Fact]
	public void OnAnotherTileItFallsThroughPopsUpOnAFreeFittingTileAndTheGateGainsAPeg()
	{
		Arrive(Party(5), 1);
		ClipLabels labels = new ClipLabels(_gate, _tileClip);
		ZoombiniController zc = Row()[0];
		int wrong = WrongTile(zc);
		DropOnTile(zc, wrong);
		// The whole row is locked while the mistake plays out.
		Assert.False(Row().Exists(z => z.Draggable));
		Assert.True(labels.RunUntil(() => Row().TrueForAll(z => z.Draggable), 8f));
		// Clip labels number tiles from 1, so a drop on tile 14 plays "tile15_fallThrough", then
		// the pop-up on the tile it ends on.
		Assert.Equal(new List<string> { "tile" + (wrong + 1) + "_fallThrough", "tile" + (_tiles.GetIndexOfController(zc) + 1) + "_popUp" }, labels.Of(_tileClip));
		Assert.Equal(new List<string> { "peg1" }, labels.Of(_gate));
		Assert.Contains(_tiles.GetIndexOfController(zc), Fitting(zc));
		AssertOnTile(zc, _tiles.GetIndexOfController(zc));
		Assert.False(_tiles.SlotIsOccupied(wrong));
		Assert.True(Tile(wrong).GetComponent<DropTargetController>().DropEnabled);
		Assert.True(Hud.Button("Arrow").interactable);
		Assert.Equal(1, SceneFields.Get<int>(_llc, "_mistakeCount"));
	}

	[Fact]
	public void AGateAnimationThatStopsShortOfItsEndStillCountsTheMistakeAndFreesTheRow()
	{
		Arrive(Party(5), 1);
		// Stops the gate clip two frames after "peg1" so it never reaches its end; the mistake
		// must still count and the ENTER_FRAME listener must still be removed.
		_gate.Clip.addFrameScript(_gate.Clip.getFrameLabel("peg1") + 2, e => _gate.Clip.stop());
		ZoombiniController zc = Row()[0];
		DropOnTile(zc, WrongTile(zc));
		Assert.True(GameBoot.RunUntil(() => Row().TrueForAll(z => z.Draggable), 8f));
		Assert.Equal(1, SceneFields.Get<int>(_llc, "_mistakeCount"));
		Assert.False(_gate.Clip.hasEventListener(CEvent.ENTER_FRAME));
	}

	[Theory]
	[InlineData(0)]
	[InlineData(3)]
	public void AtTheLevelsMistakeLimitTheGateCrashesAndTheLoseNarrationPlays(int level)
	{
		// The limit is level + 4 mistakes, and the party has two spare zoombinis so some remain in
		// the row after the crash.
		int limit = level + 4;
		Arrive(Party(limit + 2), level);
		ClipLabels labels = new ClipLabels(_gate);
		List<string> heard = new List<string>();
		for (int mistake = 1; mistake <= limit; mistake++)
		{
			ZoombiniController zc = Row()[0];
			DropOnTile(zc, WrongTile(zc));
			if (mistake < limit)
			{
				Assert.True(labels.RunUntil(() => Row().TrueForAll(z => z.Draggable), 8f));
				// Each mistake below the limit adds the next peg label.
				Assert.Equal("peg" + mistake, labels.Of(_gate)[labels.Of(_gate).Count - 1]);
			}
		}
		Assert.True(labels.RunUntil(() => labels.Of(_gate).Contains("chain"), 8f));
		heard.AddRange(Narration.Heard(3f));
		Assert.Equal(new List<string> { "LoseLionsLair" }, heard);
		List<string> pegs = new List<string>();
		for (int i = 1; i <= limit; i++)
		{
			pegs.Add("peg" + i);
		}
		pegs.Add("chain");
		// Gate labels run peg1 up to the limit and then "chain".
		Assert.Equal(pegs, labels.Of(_gate));
		Assert.Equal(2, Row().Count);
		Assert.All(Row(), z => Assert.False(z.Draggable));
		Assert.False(Celebrating());
	}

	[Fact]
	public void ADropIntoTheAbyssMakesItFallAndComeBackWithNoPenalty()
	{
		Arrive(Party(4), 0);
		ClipLabels labels = new ClipLabels(_gate, _tileClip);
		ZoombiniController zc = Row()[1];
		int slot = _intro.GetIndexOfController(zc);
		Vector3 home = _intro.GetSlotPosition(slot);
		ZoombiniParts.DropAt(zc, _abyss.transform.position);
		Assert.False(Row().Exists(z => z.Draggable));
		Assert.True(Shows(zc, ZoombiniAnimations.FLY));
		float lowest = zc.transform.position.y;
		// Records the lowest y each frame inside the predicate to prove the zoombini actually fell
		// at least 900 below the abyss.
		labels.RunUntil(delegate() { lowest = Mathf.Min(lowest, zc.transform.position.y); return Pose(zc) == ZoombiniAnimations.FALL_ON_BUTT; }, 4f);
		Assert.True(lowest < _abyss.transform.position.y - 900f);
		Assert.Equal(ZoombiniAnimations.FALL_ON_BUTT, Pose(zc));
		Assert.True(labels.RunUntil(() => Row().TrueForAll(z => z.Draggable), 3f));
		Assert.Equal(ZoombiniAnimations.FRONT34, Pose(zc));
		Assert.Equal(slot, _intro.GetIndexOfController(zc));
		Assert.True(Vector2.Distance(home, zc.transform.position) < 1f);
		Assert.Empty(labels.Of(_gate));
		Assert.Empty(labels.Of(_tileClip));
		// An abyss drop restores the slot and counts no mistake, and the arrow stays off.
		Assert.Equal(0, SceneFields.Get<int>(_llc, "_mistakeCount"));
		Assert.False(Hud.Button("Arrow").interactable);
	}

	[Fact]
	public void ADropOffTheTilesAndTheAbyssSendsTheZoombiniBackToItsPlaceInTheRow()
	{
		Arrive(Party(3), 0);
		ZoombiniController zc = Row()[0];
		Vector3 home = zc.transform.position;
		// A point above the tiles that hits no drop target.
		ZoombiniParts.DropAt(zc, new Vector3(-600f, 600f, 0f));
		GameHost.RunSeconds(2f);
		Assert.True(_intro.Contains(zc));
		Assert.True(Vector2.Distance(home, zc.transform.position) < 1f);
		Assert.True(zc.Draggable);
		Assert.Equal(0, _tiles.CountFilledSlots());
	}

	[Fact]
	public void AllPlacedBringsTheSuccessNarrationAndTheCelebration()
	{
		Arrive(Party(4), 2);
		List<ZoombiniController> party = Row();
		foreach (ZoombiniController zc in party)
		{
			DropOnTile(zc, FreeFittingTile(zc));
			bool last = Row().Count == 0;
			// Celebration and success narration start on the very drop that empties the row,
			// before any time passes; Playing may return null, hence the empty default.
			Assert.Equal(last, Celebrating());
			Assert.Equal(last, (Narration.Playing() ?? "").StartsWith("Succeed"));
			GameHost.RunSeconds(1f);
		}
		Assert.Equal(4, _tiles.CountFilledSlots());
		Assert.All(party, zc => Assert.Contains(_tiles.GetIndexOfController(zc), Fitting(zc)));
	}

	[Fact]
	public void TheLastZoombiniPlacedByThePopUpAfterAMistakeAlsoEndsInSuccess()
	{
		Arrive(Party(2), 0);
		ZoombiniController first = Row()[0];
		DropOnTile(first, FreeFittingTile(first));
		GameHost.RunSeconds(1f);
		ZoombiniController last = Row()[0];
		DropOnTile(last, WrongTile(last));
		bool celebrated = false;
		List<string> heard = new List<string>();
		// Polls narration for up to 4 seconds, sampling Celebrating between polls so a celebration
		// seen at any point counts.
		for (int i = 0; i < 8 && heard.Count == 0; i++)
		{
			heard.AddRange(Narration.Heard(0.5f));
			celebrated |= Celebrating();
		}
		celebrated |= Celebrating();
		Assert.Single(heard);
		Assert.StartsWith("Succeed", heard[0]);
		Assert.True(celebrated);
		Assert.Empty(Row());
		Assert.Contains(_tiles.GetIndexOfController(last), Fitting(last));
	}

	[Fact]
	public void TheRowEmptiedByTheLimitsMistakeEndsInSuccessNotTheCrash()
	{
		// At level 0 the limit is 4 with a party of 4, so the fourth mistake's pop-up empties the
		// row; success must win over the crash.
		Arrive(Party(4), 0);
		ClipLabels labels = new ClipLabels(_gate);
		for (int i = 0; i < 4; i++)
		{
			ZoombiniController zc = Row()[0];
			DropOnTile(zc, WrongTile(zc));
			Assert.True(labels.RunUntil(() => labels.Of(_gate).Count == i + 1 && Row().TrueForAll(z => z.Draggable), 8f));
		}
		List<string> heard = Narration.Heard(4f);
		Assert.Single(heard);
		Assert.StartsWith("Succeed", heard[0]);
		Assert.DoesNotContain("chain", labels.Of(_gate));
	}

	[Fact]
	public void TheArrowLiftsTheLionsPawPassesTheZoombinisAndHandsOnThoseStillInTheRow()
	{
		List<int> ids = Arrive(Party(6), 0);
		List<ZoombiniController> passed = new List<ZoombiniController>();
		for (int i = 0; i < 4; i++)
		{
			ZoombiniController zc = Row()[0];
			DropOnTile(zc, FreeFittingTile(zc));
			GameHost.RunSeconds(1f);
			passed.Add(zc);
		}
		List<int> stayed = new List<int>();
		foreach (ZoombiniController zc in Row())
		{
			stayed.Add(zc.Data.id);
		}
		// Snapshots tile occupants before the press, since they move to the exit afterwards.
		MultipartBodyController[] onTiles = new MultipartBodyController[Tiles];
		for (int i = 0; i < Tiles; i++)
		{
			onTiles[i] = _tiles.GetControllerAtIndex(i);
		}
		ClipLabels labels = new ClipLabels(_lion);
		Assert.True(Hud.PressArrow());
		Assert.False(Row().Exists(z => z.Draggable));
		Assert.True(labels.RunUntil(() => _exit.CountFilledSlots() > 0, 3f));
		Assert.Equal(new List<string> { "pawLift" }, labels.Of(_lion));
		for (int i = 0; i < Tiles; i++)
		{
			if (onTiles[i] != null)
			{
				// Only occupants of tiles 0 to 2 take exit slots 0 to 2; the exit row has three
				// slots.
				Assert.Equal(i < 3 ? i : -1, _exit.GetIndexOfController(onTiles[i]));
			}
		}
		Assert.Equal(GameBoot.Scene(Module.LionsLair), Application.loadedLevelName);
		Assert.True(GameBoot.RunUntil(Left, 4f));
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);

		UserData user = DataManager.Instance.CurrentUserData;
		List<int> travelling = new List<int>(user.currentParty.IDs);
		travelling.Sort();
		List<int> expected = new List<int>();
		foreach (ZoombiniController zc in passed)
		{
			expected.Add(zc.Data.id);
		}
		expected.Sort();
		// Zoombinis that passed form the travelling party, and those left in the row go to the
		// shade tree party.
		Assert.Equal(expected, travelling);
		List<int> camp = new List<int>(user.shadeTreeParty.IDs);
		camp.Sort();
		stayed.Sort();
		Assert.Equal(stayed, camp);
	}

	[Fact]
	public void ASecondPressOfTheArrowLeavesAtOnce()
	{
		Arrive(Party(3), 0);
		ZoombiniController zc = Row()[0];
		DropOnTile(zc, FreeFittingTile(zc));
		GameHost.RunSeconds(1f);
		Assert.True(Hud.PressArrow());
		GameHost.RunFrames(2);
		// Two frames after the first press nobody has reached the exit yet, so the second press
		// skips the walk and leaves within half a second.
		Assert.Equal(0, _exit.CountFilledSlots());
		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(Left, 0.5f));
		Assert.Equal(new List<int> { zc.Data.id }, new List<int>(DataManager.Instance.CurrentUserData.currentParty.IDs));
	}
}
