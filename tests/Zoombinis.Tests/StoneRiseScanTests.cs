using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class StoneRiseScanTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	readonly ITestOutputHelper _out;
	StoneRiseGrid _grid;
	public StoneRiseScanTests(ITestOutputHelper o) { _out = o; }
	public void Dispose() { _boot.Dispose(); }
	void BuildScene()
	{
		GameObject root = GameBoot.At("StoneRise", Vector3.zero);
		DestinationGroup intro = DropTargets.Group("Intro", null, DropTargets.Row(new Vector3(-900f, -600f, 0f), 50f, 16));
		GameObject dragBox = GameBoot.At("DragBox", Vector3.zero);
		dragBox.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 3000f);
		_grid = StoneTiles.Build();
		StoneRiseController c = root.AddComponent<StoneRiseController>();
		c._introGroup = intro; c._introDragBox = dragBox; c._zoombiniSpawnPoint = GameBoot.At("Spawn", new Vector3(-1000f, -600f, 0f));
	}
	[Theory]
	[InlineData(0)] [InlineData(1)] [InlineData(2)] [InlineData(3)]
	public void Scan(int level)
	{
		for (int seed = 0; seed < 40; seed++)
		foreach (int n in new[] { 16, 14, 11, 8, 6 })
		{
			EngineLoop.ResetWorld();
			GameBoot.RegisterModule(Module.StoneRise, BuildScene);
			_grid = null;
			UnityEngine.Random.InitState(seed);
			List<Zoombini> party = Zoombini.GenerateRandomSet(n);
			string err = "";
			try { GameBoot.BootWithNewUser("Ann"); JourneyParty.Set(party, 1, 2, level); GameBoot.LoadModule(Module.StoneRise, 1f); } catch (Exception e) { err = e.GetType().Name + " " + e.Message; }
			int conn = 0;
			if (_grid != null && StoneRiseGrid.Instance != null)
				foreach (StoneRiseNode node in SceneFields.Get<Dictionary<Vector2, StoneRiseNode>>(_grid, "_nodeLookup").Values) if (node is StoneRiseConnectionNode) conn++;
			if (conn != n || err != "") _out.WriteLine($"BAD L{level} s{seed} n{n}: conn={conn} {err}");
		}
	}
}
