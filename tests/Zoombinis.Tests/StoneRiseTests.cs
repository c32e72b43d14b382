/*
 * Runs the Stone Rise puzzle on a grid of stones (connection nodes) and glyphs (trait nodes) and
 * checks how power flows as zoombinis are placed. BuildScene gives the controller an intro row, an
 * enabled drag box, a spawn point and tile sprites, while StoneTiles builds the grid that the node
 * helpers read. Solution and Place search for a full placement by trying zoombinis on stones and
 * letting StoneRiseGrid.TraverseNodes recompute power, then clear the board before the tests place
 * for real. Further tests cover stone occupancy, glyph rules, the success narration, and how the
 * Arrow sorts zoombinis into currentParty and shelterRockParty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoneRiseTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	DestinationGroup _intro;
	/// <summary>
	/// Rebuilt with each scene; Stones, Glyphs and the layout test read nodes and tiles from it.
	/// </summary>
	StoneRiseGrid _grid;

	public StoneRiseTests()
	{
		GameBoot.RegisterModule(Module.StoneRise, BuildScene);
	}

	public void Dispose()
	{
		_boot.Dispose();
	}

	void BuildScene()
	{
		GameObject root = GameBoot.At("StoneRise", Vector3.zero);
		_intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-900f, -600f, 0f), 50f, 16));
		GameObject dragBox = GameBoot.At("DragBox", Vector3.zero);
		// This drag box keeps its collider enabled.
		dragBox.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 3000f);
		_grid = StoneTiles.Build();
		StoneRiseController c = root.AddComponent<StoneRiseController>();
		c._introGroup = _intro;
		c._introDragBox = dragBox;
		c._zoombiniSpawnPoint = GameBoot.At("Spawn", new Vector3(-1000f, -600f, 0f));
		c._tileTop1 = Resources.Load<Sprite>("StoneRise/tileTop1");
		c._tileTop2 = Resources.Load<Sprite>("StoneRise/tileTop2");
		c._tileTop3 = Resources.Load<Sprite>("StoneRise/tileTop3");
		c._column1 = Resources.Load<Sprite>("StoneRise/column1");
		c._column2 = Resources.Load<Sprite>("StoneRise/column2");
		c._column3 = Resources.Load<Sprite>("StoneRise/column3");
	}

	static List<Zoombini> Party(int count, int seed = 0)
	{
		// The default seed is 0; the theory also runs seeds 8 and 10.
		return ZoombiniParts.RandomSet(count, seed);
	}

	// Three zoombinis: A and B share only their hair, C shares nothing (level 0 lays A-B on a hair row and C on a row of its own).
	static List<Zoombini> HairPair()
	{
		return new List<Zoombini> { ZoombiniParts.Make(0, 0, 0, 0, -1), ZoombiniParts.Make(0, 1, 1, 1, -1), ZoombiniParts.Make(1, 2, 2, 2, -1) };
	}

	// The same with a fourth, D, that shares nothing either.
	static List<Zoombini> HairPairAndTwoAlone()
	{
		List<Zoombini> party = HairPair();
		party.Add(ZoombiniParts.Make(2, 3, 3, 3, -1));
		return party;
	}

	// A new user's party on path 1 at Stone Rise (its third puzzle) at the given level; the walkers have reached their places.
	List<int> Arrive(List<Zoombini> party, int level)
	{
		// This is path 1, and index 2 is the third puzzle. The helper waits up to 40 seconds until
		// every waiting zoombini is draggable.
		List<int> ids = JourneyParty.Arrive(party, Module.StoneRise, 1, 2, level, 1f);
		Assert.Equal(GameBoot.Scene(Module.StoneRise), Application.loadedLevelName);
		Assert.Equal(party.Count, Waiting().Count);
		Assert.True(GameBoot.RunUntil(() => Waiting().TrueForAll(z => z.Draggable), 40f));
		return ids;
	}

	List<ZoombiniController> Waiting()
	{
		return ZoombiniParts.In(_intro);
	}

	ZoombiniController Member(Zoombini data)
	{
		// Matches by appearance, so a freshly built HairPair entry finds the zoombini made from an
		// earlier copy. It gives null if none matches.
		return Waiting().Find(z => Zoombini.CheckAppearanceEquality(z.Data, data));
	}

	List<StoneRiseConnectionNode> Stones()
	{
		List<StoneRiseConnectionNode> stones = new List<StoneRiseConnectionNode>();
		foreach (StoneRiseNode node in StoneTiles.Nodes(_grid).Values)
		{
			if (node is StoneRiseConnectionNode)
			{
				stones.Add((StoneRiseConnectionNode)node);
			}
		}
		return stones;
	}

	// The stone fed by a glyph (afterGlyph) or the stone feeding one.
	StoneRiseConnectionNode Stone(bool afterGlyph)
	{
		if (afterGlyph)
		{
			return Stones().Find(s => s.Parents.Exists(p => p is StoneRiseTraitNode));
		}
		return Stones().Find(s => Glyphs().Exists(g => g.Parents.Contains(s)));
	}

	List<StoneRiseTraitNode> Glyphs()
	{
		List<StoneRiseTraitNode> glyphs = new List<StoneRiseTraitNode>();
		foreach (StoneRiseNode node in StoneTiles.Nodes(_grid).Values)
		{
			if (node is StoneRiseTraitNode)
			{
				glyphs.Add((StoneRiseTraitNode)node);
			}
		}
		return glyphs;
	}

	static void DropOn(ZoombiniController zc, StoneRiseNode node)
	{
		ZoombiniParts.DropAt(zc, node.Tile.transform.position);
	}

	static bool Succeeding()
	{
		string playing = Narration.Playing();
		// When nothing is playing, the result is false.
		return playing != null && playing.StartsWith("Succeed");
	}

	static int PoweredCount()
	{
		// Reads the controller's private count of powered tiles.
		return SceneFields.Get<int>(StoneRiseController.Instance, "_poweredGridTiles");
	}

	// A placement (in order) that powers every zoombini, found by trying the zoombinis on each stone whose feeding stones are filled and
	// keeping those the game powers; the board is left empty again. Null if there is none.
	List<KeyValuePair<StoneRiseConnectionNode, ZoombiniController>> Solution()
	{
		List<KeyValuePair<StoneRiseConnectionNode, ZoombiniController>> placed = new List<KeyValuePair<StoneRiseConnectionNode, ZoombiniController>>();
		// Caps the search. Place spends one unit per open fed stone that has a fit, and when the
		// budget runs out the search fails and Solution returns null.
		int budget = 20000;
		bool solved = Place(Stones(), Waiting(), placed, ref budget);
		// Every stone is emptied and power recomputed so the tests start from an unpowered board,
		// which the PoweredCount check confirms.
		foreach (StoneRiseConnectionNode s in Stones())
		{
			s.RemoveZoombini();
		}
		StoneRiseGrid.TraverseNodes();
		Assert.Equal(0, PoweredCount());
		return solved ? placed : null;
	}

	/// <summary>
	/// True when every connection node up the Parents chain holds a zoombini. Glyphs do not need
	/// filling but their own parents are checked, and a node without parents counts as fed.
	/// </summary>
	static bool Fed(StoneRiseNode node)
	{
		foreach (StoneRiseNode p in node.Parents)
		{
			StoneRiseConnectionNode c = p as StoneRiseConnectionNode;
			if ((c != null && !c.HasZoombini) || !Fed(p))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Goes depth-first and picks, among empty fed stones, the one powered by the fewest free
	/// zoombinis. If any fed stone is powered by none, that branch ends. Each fit is tried in turn,
	/// and on failure the free list, placed list and board are restored in reverse order.
	/// </summary>
	static bool Place(List<StoneRiseConnectionNode> stones, List<ZoombiniController> free, List<KeyValuePair<StoneRiseConnectionNode, ZoombiniController>> placed, ref int budget)
	{
		if (free.Count == 0)
		{
			return true;
		}
		StoneRiseConnectionNode best = null;
		List<ZoombiniController> bestFits = null;
		foreach (StoneRiseConnectionNode s in stones)
		{
			if (s.HasZoombini || !Fed(s))
			{
				continue;
			}
			List<ZoombiniController> fits = new List<ZoombiniController>();
			foreach (ZoombiniController zc in free)
			{
				// Each trial assigns the zoombini, recomputes power to read Powered, then removes
				// it and recomputes again, so the next trial sees the board unchanged.
				s.AssignZoombini(zc);
				StoneRiseGrid.TraverseNodes();
				if (s.Powered)
				{
					fits.Add(zc);
				}
				s.RemoveZoombini();
				StoneRiseGrid.TraverseNodes();
			}
			if (fits.Count == 0 || --budget < 0)
			{
				return false;
			}
			if (best == null || fits.Count < bestFits.Count)
			{
				best = s;
				bestFits = fits;
			}
		}
		// Zoombinis remain but no empty stone is fed, so nothing can be placed next.
		if (best == null)
		{
			return false;
		}
		foreach (ZoombiniController zc in bestFits)
		{
			best.AssignZoombini(zc);
			StoneRiseGrid.TraverseNodes();
			free.Remove(zc);
			placed.Add(new KeyValuePair<StoneRiseConnectionNode, ZoombiniController>(best, zc));
			if (Place(stones, free, placed, ref budget))
			{
				return true;
			}
			placed.RemoveAt(placed.Count - 1);
			free.Add(zc);
			best.RemoveZoombini();
			StoneRiseGrid.TraverseNodes();
		}
		return false;
	}

	// The last two parties are paired over again by their level's generator (a retry after a zoombini was left without a partner).
	[Theory]
	[InlineData(0, 16, 0)]
	[InlineData(1, 16, 0)]
	[InlineData(2, 16, 0)]
	[InlineData(3, 16, 0)]
	[InlineData(0, 6, 8)]
	[InlineData(1, 8, 10)]
	public void EachLevelLaysOutRootsGlyphsAndOneStonePerZoombini(int level, int count, int seed)
	{
		Arrive(Party(count, seed), level);
		Assert.Equal(count, Stones().Count);
		foreach (StoneRiseNode node in StoneTiles.Nodes(_grid).Values)
		{
			// Each node's Tile is the tile at its grid position. Only glyph tiles show a glyph,
			// using the sprite for their symbol with false as the second argument.
			Assert.Same(StoneTiles.At(_grid, (int)node.Position.x, (int)node.Position.y), node.Tile);
			StoneRiseTraitNode glyph = node as StoneRiseTraitNode;
			Assert.Equal(glyph != null, node.Tile._glyph.enabled);
			if (glyph != null)
			{
				Assert.Equal(StoneRiseGrid.GetTileBodyPartSprite(SceneFields.Get<StoneRiseSymbols>(glyph, "_symbol"), false), node.Tile._glyph.sprite);
			}
		}
		List<StoneRiseNode> roots = StoneTiles.Roots(_grid);
		Assert.NotEmpty(roots);
		foreach (StoneRiseNode root in roots)
		{
			Assert.Empty(root.Parents);
			// Roots have no parents, and the grid cell to the right of each root is empty.
			Assert.Null(StoneTiles.At(_grid, (int)root.Position.x + 1, (int)root.Position.y));
		}
		Assert.NotEmpty(Glyphs());
		// Solution returns the placements, one per stone.
		Assert.Equal(count, Solution().Count);
		Assert.False(Hud.Button("Arrow").interactable);
	}

	[Fact]
	public void AZoombiniStaysOnlyOnAnEmptyStoneAndPickingItUpFreesTheStone()
	{
		Arrive(HairPair(), 0);
		ZoombiniController a = Member(HairPair()[0]);
		ZoombiniController b = Member(HairPair()[1]);
		StoneRiseConnectionNode first = Stone(false);
		StoneRiseConnectionNode second = Stone(true);
		Vector3 bHome = b.transform.position;

		DropOn(a, first);
		Assert.Same(a, first.Zoombini);
		Assert.False(first.Tile.GetComponent<DropTargetController>().DropEnabled);
		// A placed zoombini stands 20 units below the tile's centre, with depth ignored. One
		// occupied stone is enough to enable the Arrow.
		Assert.Equal(first.Tile.transform.position - new Vector3(0f, 20f, 0f), new Vector3(a.transform.position.x, a.transform.position.y, 0f));
		Assert.True(Hud.Button("Arrow").interactable);

		// Dropping on an occupied stone keeps the current occupant, and b is back at its exact
		// start.
		DropOn(b, first);
		Assert.Same(a, first.Zoombini);
		Assert.Equal(bHome, b.transform.position);

		StoneRiseTraitNode glyph = Glyphs()[0];
		DropOn(b, glyph);
		// On a glyph, b plays the reject highlight and is not draggable until it has returned. Its
		// position then matches to one decimal place.
		Assert.True(glyph.Tile._highlight.IsTriggerSet("reject"));
		Assert.False(b.Draggable);
		Assert.True(GameBoot.RunUntil(() => b.Draggable, 5f));
		Assert.Equal(bHome.x, b.transform.position.x, 1);
		Assert.Equal(bHome.y, b.transform.position.y, 1);
		Assert.False(Stones().Exists(s => s.Zoombini == b));

		// Moving a to another stone frees 'first' for dropping again.
		DropOn(a, second);
		Assert.False(first.HasZoombini);
		Assert.True(first.Tile.GetComponent<DropTargetController>().DropEnabled);
		Assert.Same(a, second.Zoombini);
		DropOn(b, first);
		Assert.Same(b, first.Zoombini);
	}

	[Fact]
	public void AGlyphPassesPowerOnlyBetweenZoombinisSharingItsTraitAndAllPoweredPlaysTheSuccessNarration()
	{
		Arrive(HairPair(), 0);
		ZoombiniController a = Member(HairPair()[0]);
		ZoombiniController b = Member(HairPair()[1]);
		ZoombiniController c = Member(HairPair()[2]);
		StoneRiseConnectionNode first = Stone(false);
		StoneRiseConnectionNode second = Stone(true);
		StoneRiseTraitNode glyph = Glyphs().Find(g => g.Parents.Contains(first));
		StoneRiseConnectionNode alone = Stones().Find(s => s != first && s != second);
		Assert.Equal(StoneRiseSymbols.Hair, SceneFields.Get<StoneRiseSymbols>(glyph, "_symbol"));

		// b on 'second' gets no power, because the stone feeding its glyph is empty.
		DropOn(b, second);
		Assert.False(second.Powered);
		Assert.Equal(0, PoweredCount());
		Assert.False(Hud.Button("Arrow").interactable);

		// C shares no hair with B, so 'first' is powered but the hair glyph passes nothing on.
		DropOn(c, first);
		Assert.True(first.Powered);
		Assert.False(glyph.Powered);
		Assert.False(second.Powered);
		Assert.False(glyph.Tile._highlight.GetBool("glow"));

		DropOn(c, alone);
		Assert.True(alone.Powered);
		Assert.False(Succeeding());
		// A and B share hair, so the glyph glows, shows its lit sprite and powers 'second'. With
		// every zoombini powered the success narration plays and a can no longer be dragged.
		DropOn(a, first);
		Assert.True(first.Powered);
		Assert.True(glyph.Powered);
		Assert.True(second.Powered);
		Assert.True(glyph.Tile._highlight.GetBool("glow"));
		Assert.Equal(StoneRiseGrid.GetTileBodyPartSprite(StoneRiseSymbols.Hair, true), glyph.Tile._glyph.sprite);
		Assert.True(Succeeding());
		Assert.False(a.Draggable);
	}

	[Fact]
	public void EveryZoombiniOnTheBoardsSolutionIsPoweredAndTheSuccessNarrationPlays()
	{
		Arrive(Party(16), 2);
		List<KeyValuePair<StoneRiseConnectionNode, ZoombiniController>> solution = Solution();
		foreach (KeyValuePair<StoneRiseConnectionNode, ZoombiniController> p in solution)
		{
			// Success must not start before the last placement.
			Assert.False(Succeeding());
			DropOn(p.Value, p.Key);
		}
		Assert.Equal(16, PoweredCount());
		Assert.True(Stones().TrueForAll(s => s.Powered));
		Assert.True(Succeeding());
	}

	[Fact]
	public void TheArrowRaisesThePoweredStonesWalksThePoweredOutAndLeavesTheRestBehind()
	{
		List<int> ids = Arrive(HairPairAndTwoAlone(), 0);
		ZoombiniController a = Member(HairPair()[0]);
		ZoombiniController c = Member(HairPair()[2]);
		ZoombiniController d = Member(HairPairAndTwoAlone()[3]);
		StoneRiseConnectionNode first = Stone(false);
		StoneRiseConnectionNode second = Stone(true);
		DropOn(a, first);
		DropOn(c, second);
		StoneRiseConnectionNode alone = Stones().Find(s => s != first && s != second);
		DropOn(d, alone);
		// a on 'first' and d on the lone stone are powered. c on 'second' is not, because it does
		// not share hair with a.
		Assert.Equal(2, PoweredCount());
		Vector3 start = a.transform.position;

		Assert.True(Hud.PressArrow());
		foreach (StoneRiseNode node in StoneTiles.Nodes(_grid).Values)
		{
			// After the Arrow, a tile's rise trigger is set exactly when its node is powered.
			Assert.Equal(node.Powered, node.Tile.GetComponent<Animator>().IsTriggerSet("rise"));
		}
		Assert.True(first.Tile.GetComponent<Animator>().IsTriggerSet("rise"));
		Assert.False(second.Tile.GetComponent<Animator>().IsTriggerSet("rise"));
		List<string> heard = Narration.Heard(1.3f);
		Assert.DoesNotContain(heard, n => n.StartsWith("Succeed"));
		Assert.True(a.transform.position.x > start.x);
		// The powered a walks right, while the unpowered c stays over its stone. No success
		// narration plays in the first 1.3 seconds.
		Assert.Equal(second.Tile.transform.position.x, c.transform.position.x, 1);

		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName != GameBoot.Scene(Module.StoneRise), 5f));
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		UserData user = DataManager.Instance.CurrentUserData;
		List<int> went = new List<int>(user.currentParty.IDs);
		went.Sort();
		Assert.Equal(new List<int> { a.Data.id, d.Data.id }, went);
		List<int> camp = new List<int>(user.shelterRockParty.IDs);
		camp.Sort();
		// The unpowered zoombinis (arrival ids 1 and 2, that is B and C) stay in shelterRockParty.
		Assert.Equal(new List<int> { ids[1], ids[2] }, camp);
	}

	[Fact]
	public void ASecondPressOfTheArrowLeavesAtOnce()
	{
		List<int> ids = Arrive(Party(4, 3), 0);
		ZoombiniController zc = Waiting()[0];
		// A stone with no glyph feeding it powers whichever zoombini stands on it.
		StoneRiseConnectionNode stone = Stones().Find(s => !s.Parents.Exists(p => p is StoneRiseTraitNode));
		DropOn(zc, stone);
		Assert.True(stone.Powered);

		Assert.True(Hud.PressArrow());
		GameHost.RunFrames(2);
		// A second press two frames after the first reaches the map within half a second.
		Assert.True(Hud.PressArrow());
		Assert.True(GameBoot.RunUntil(() => Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial), 0.5f));
		List<int> left = new List<int>(ids);
		left.Remove(zc.Data.id);
		List<int> camp = new List<int>(DataManager.Instance.CurrentUserData.shelterRockParty.IDs);
		camp.Sort();
		Assert.Equal(left, camp);
	}
}
