/*
 * Plays the Mirror Machine puzzle end to end under xUnit against a scene that BuildScene builds in
 * code. Each test boots a new user with a party and registers BuildScene as the module's builder,
 * which wires every serialized field through SceneFields. It then moves zoombinis and shards,
 * pulls the switch and runs frames until the switch, crystal or MirrorMachineController statics
 * reach the expected state. Through and Same work out the images the crystal should show. Unity
 * errors and exceptions logged during a test are collected, and all tests but the rearrange one
 * end by asserting that none was logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MirrorMachineTests : IDisposable
{
	/// <summary>
	/// Load drops zoombinis and shards at these two points, and BuildScene places the dropped
	/// groups, the side drop targets and the type-A reflection shards relative to them.
	/// </summary>
	static readonly Vector3 LeftPlatform = new Vector3(-250f, 0f, 0f);
	static readonly Vector3 RightPlatform = new Vector3(250f, 0f, 0f);

	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own GameBoot, and Dispose
	/// releases it.
	/// </summary>
	readonly GameBoot _boot = new GameBoot();
	/// <summary>
	/// The scene fields below stay null until Arrive loads the module and GameBoot calls
	/// BuildScene, which fills them.
	/// </summary>
	MirrorMachineController _controller;
	MirrorSwitchController _switch;
	SortedEntityAnimationController _switchCrystal;
	MirrorCrystalController _crystal;
	MirrorMachineCartGenerator _carts;
	/// <summary>
	/// The tests expect carts to leave in pool order: the first sent cart is _cartPool[0] and the
	/// second is _cartPool[1].
	/// </summary>
	List<MirrorMachineCartAnimationController> _cartPool;
	MirrorLevel0 _level0;
	MirrorLevel1 _level1;
	MirrorLevel2 _level2;
	MirrorLevel3 _level3;
	DestinationGroup _introA;
	DestinationGroup _introB;
	DestinationGroup _shardsA;
	DestinationGroup _shardsB;
	/// <summary>
	/// The type-A sides (levels 0 and 1) are built with one target each, and the type-B collections
	/// (levels 2 and 3) with four each.
	/// </summary>
	MirrorDropTargetController _leftA, _rightA, _leftB, _rightB;
	DropTargetController _rearrange;
	/// <summary>
	/// This is the Animation on the level-3 rotating platform; RunUntil watches its isPlaying flag
	/// to count turns.
	/// </summary>
	Animation _platform;
	/// <summary>
	/// RunUntil adds one each time the platform clip goes from stopped to playing, so the level-3
	/// test can assert exactly one turn.
	/// </summary>
	int _rotations;

	/// <summary>
	/// These are the condition strings of every Error or Exception log seen during this test.
	/// </summary>
	readonly List<string> _errors = new List<string>();

	public MirrorMachineTests()
	{
		// Application.logMessageReceived is a static event, so the handler is removed in Dispose;
		// otherwise a finished test's list would keep collecting logs from later tests.
		Application.logMessageReceived += OnLog;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		_boot.Dispose();
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		// Only errors and exceptions are recorded; warnings, plain logs and asserts are ignored.
		if (type == LogType.Exception || type == LogType.Error)
		{
			_errors.Add(condition);
		}
	}

	// The scene as MirrorMachineScene holds it: switch, carts, crystal, beams; level type A (platforms, small shards) and B (collections, large shards, rotating platform).
	void BuildScene()
	{
		// The root object later receives the MirrorMachineController, which gets references to
		// every part built below.
		GameObject root = GameBoot.At("MirrorMachine", Vector3.zero);
		_switch = GameBoot.At("Switch", new Vector3(0f, -200f, 0f), root.transform).AddComponent<MirrorSwitchController>();
		_switchCrystal = ClipParts.Add<SortedEntityAnimationController>("SwitchCrystal", _switch.transform.position, _switch.transform);
		// This is the clip whose label ResetOffered checks for "prompt_to_reset".
		SceneFields.Set(_switch, "crystalAnimation", _switchCrystal);

		_carts = GameBoot.At("Carts", new Vector3(-600f, 100f, 0f), root.transform).AddComponent<MirrorMachineCartGenerator>();
		_cartPool = new List<MirrorMachineCartAnimationController>();
		// The pool holds 16 carts, one per possible party member, all parented under the
		// generator.
		for (int i = 0; i < 16; i++)
		{
			_cartPool.Add(ClipParts.Add<MirrorMachineCartAnimationController>("Cart", _carts.transform.position, _carts.transform));
		}
		SceneFields.Set(_carts, "_cartPool", _cartPool);

		_crystal = GameBoot.At("Crystal", new Vector3(0f, 300f, 0f), root.transform).AddComponent<MirrorCrystalController>();
		// CrystalLeft and CrystalRight read the data shown by the two reflections set here.
		SceneFields.Set(_crystal, "_crystalAnimation", ClipParts.Add<EntityAnimationController>("BigGem", _crystal.transform.position, _crystal.transform));
		SceneFields.Set(_crystal, "_leftZoombini", MirrorParts.Reflection("CrystalLeft", new Vector3(-50f, 300f, 0f), _crystal.transform));
		SceneFields.Set(_crystal, "_rightZoombini", MirrorParts.Reflection("CrystalRight", new Vector3(50f, 300f, 0f), _crystal.transform));

		MirrorBeamsController beams = GameBoot.At("Beams", Vector3.zero, root.transform).AddComponent<MirrorBeamsController>();
		foreach (string beam in new[] { "_faceBeamAnimation", "_platformBeam", "_overBeam", "_backgroundBeam" })
		{
			SortedEntityAnimationController clip = ClipParts.Add<SortedEntityAnimationController>(beam, Vector3.zero, beams.transform);
			// The face beam clip is given length 14 and the other three beam clips length 31.
			ClipTimelines.SetLength(clip, beam == "_faceBeamAnimation" ? 14 : 31);
			SceneFields.Set(beams, beam, clip);
		}

		GameObject typeA = GameBoot.At("LevelTypeA", Vector3.zero, root.transform);
		// The intro line has 16 slots 40 apart starting at x = -900, and the shard row has 8 slots
		// 100 apart; the level-0 test expects all 8 shard slots filled on arrival.
		_introA = Group("IntroA", typeA, DropTargets.Row(new Vector3(-900f, -300f, 0f), 40f, 16));
		_shardsA = Group("ShardsA", typeA, DropTargets.Row(new Vector3(100f, -300f, 0f), 100f, 8));
		// Each dropped group has a single slot placed exactly on its platform.
		DestinationGroup leftDroppedA = Group("LeftDroppedA", typeA, LeftPlatform);
		DestinationGroup rightDroppedA = Group("RightDroppedA", typeA, RightPlatform);
		_leftA = MirrorParts.Side("LeftPlatformA", MirrorDropTargetController.DropTargetSide.Left, LeftPlatform, 1, typeA.transform);
		_rightA = MirrorParts.Side("RightPlatformA", MirrorDropTargetController.DropTargetSide.Right, RightPlatform, 1, typeA.transform);
		// A zoombini dropped on this target goes back to its intro slot, as the rearrange test
		// checks.
		_rearrange = DropTargets.Add<DropTargetController>("RearrangeTarget", new Vector3(-600f, -300f, 0f), new Vector2(700f, 120f), typeA.transform);
		MirrorShard leftReflectionA = MirrorParts.Shard("SmallShard", LeftPlatform + new Vector3(0f, 150f, 0f), typeA.transform);
		MirrorShard rightReflectionA = MirrorParts.Shard("SmallShard", RightPlatform + new Vector3(0f, 150f, 0f), typeA.transform);

		_level0 = GameBoot.At("Level0", Vector3.zero, typeA.transform).AddComponent<MirrorLevel0>();
		_level1 = GameBoot.At("Level1", Vector3.zero, typeA.transform).AddComponent<MirrorLevel1>();
		// Levels 0 and 1 share the same intro line, shard row, dropped groups, sides and
		// reflection shards; the controller picks which level object is used.
		foreach (MirrorLevel level in new MirrorLevel[] { _level0, _level1 })
		{
			Level(level, _introA, leftDroppedA, _shardsA, rightDroppedA, _leftA, _rightA, leftReflectionA, rightReflectionA);
		}
		// The level-1 filters are one shard on the left and two on the right, parented under the
		// level. The level-1 test applies them in list order on the left and in reverse order on
		// the right.
		SceneFields.Set(_level1, "_leftFilters", new List<MirrorShard> { MirrorParts.Shard("SmallShard", LeftPlatform + new Vector3(-60f, 80f, 0f), _level1.transform) });
		SceneFields.Set(_level1, "_rightFilters", new List<MirrorShard> { MirrorParts.Shard("SmallShard", RightPlatform + new Vector3(60f, 80f, 0f), _level1.transform), MirrorParts.Shard("SmallShard", RightPlatform + new Vector3(120f, 80f, 0f), _level1.transform) });

		GameObject typeB = GameBoot.At("LevelTypeB", Vector3.zero, root.transform);
		// A negative spacing makes the type-B intro line run leftwards from x = -1500.
		_introB = Group("IntroB", typeB, DropTargets.Row(new Vector3(-1500f, 100f, 0f), -40f, 16));
		// There are six shard slots 200 apart; after a reset the tests wait for the count to be
		// back to six.
		_shardsB = Group("ShardsB", typeB, DropTargets.Row(new Vector3(-500f, -400f, 0f), 200f, 6));
		_leftB = MirrorParts.Side("LeftCollections", MirrorDropTargetController.DropTargetSide.Left, LeftPlatform, 4, typeB.transform);
		_rightB = MirrorParts.Side("RightCollections", MirrorDropTargetController.DropTargetSide.Right, RightPlatform, 4, typeB.transform);
		MirrorShard leftReflectionB = MirrorParts.Shard("LargeShard", new Vector3(-100f, 150f, 0f), typeB.transform);
		MirrorShard rightReflectionB = MirrorParts.Shard("LargeShard", new Vector3(100f, 150f, 0f), typeB.transform);

		// The Animation is added to the platform object itself, so RunUntil's SendMessage reaches
		// the MirrorPlatformController on it.
		MirrorPlatformController rotating = GameBoot.At("RotatingPlatform", new Vector3(400f, 150f, 0f), typeB.transform).AddComponent<MirrorPlatformController>();
		_platform = rotating.gameObject.AddComponent<Animation>();
		GameObject[] positions = new GameObject[8];
		MirrorShard[] second = new MirrorShard[8];
		for (int i = 0; i < 8; i++)
		{
			// Only x follows the circle: x = 400 + 100·cos(i·π/4) while y stays 150. For example,
			// i = 0 gives 500, i = 2 gives 400 and i = 4 gives 300.
			positions[i] = GameBoot.At("CrystalPosition" + i, rotating.transform.position + new Vector3(Mathf.Cos(i * Mathf.PI / 4f) * 100f, 0f, 0f), rotating.transform);
			second[i] = MirrorParts.Shard("LargeShard", positions[i].transform.position, positions[i].transform);
		}
		SceneFields.Set(rotating, "_crystalPositions", positions);

		_level2 = GameBoot.At("Level2", Vector3.zero, typeB.transform).AddComponent<MirrorLevel2>();
		_level3 = GameBoot.At("Level3", Vector3.zero, typeB.transform).AddComponent<MirrorLevel3>();
		Level(_level2, _introB, Group("LeftDroppedB", typeB, LeftPlatform), _shardsB, Group("RightDroppedB", typeB, RightPlatform), _leftB, _rightB, leftReflectionB, rightReflectionB);
		// Level 3 has its own dropped groups but shares the intro line, shard row and collections
		// with level 2. Its first right reflection is the shard on crystal position 0.
		Level(_level3, _introB, Group("LeftDroppedB3", typeB, LeftPlatform), _shardsB, Group("RightDroppedB3", typeB, RightPlatform), _leftB, _rightB, leftReflectionB, second[0]);
		SceneFields.Set(_level3, "_rightSecondReflectionShards", second);
		SceneFields.Set(_level3, "_rotatingPlatformController", rotating);

		_controller = root.AddComponent<MirrorMachineController>();
		// Both shard prefabs are loaded from Resources, so the test run needs those assets under
		// MirrorMachine/.
		SceneFields.Set(_controller, "_smallShardPrefab", Resources.Load<GameObject>("MirrorMachine/SmallShard"));
		SceneFields.Set(_controller, "_largeShardPrefab", Resources.Load<GameObject>("MirrorMachine/LargeShard"));
		SceneFields.Set(_controller, "_mirrorSwitchController", _switch);
		SceneFields.Set(_controller, "_mirrorCartGenerator", _carts);
		SceneFields.Set(_controller, "_mirrorLevelTypeA", typeA);
		SceneFields.Set(_controller, "_mirrorLevelTypeB", typeB);
		SceneFields.Set(_controller, "_mirrorLevel0", _level0);
		SceneFields.Set(_controller, "_mirrorLevel1", _level1);
		SceneFields.Set(_controller, "_mirrorLevel2", _level2);
		SceneFields.Set(_controller, "_mirrorLevel3", _level3);
		SceneFields.Set(_controller, "_customMirrorAnimations", Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations"));
		SceneFields.Set(_controller, "_crystalController", _crystal);
		SceneFields.Set(_controller, "_beamsController", beams);
	}

	static DestinationGroup Group(string name, GameObject parent, params Vector3[] slots)
	{
		// Parenting under the level-type object puts the group in that object's hierarchy, so its
		// activeInHierarchy follows the type object.
		DestinationGroup group = DropTargets.Group(name, null, slots);
		group.transform.SetParent(parent.transform);
		return group;
	}

	static void Level(MirrorLevel level, DestinationGroup intro, DestinationGroup leftDropped, DestinationGroup shards, DestinationGroup rightDropped, MirrorDropTargetController left, MirrorDropTargetController right, MirrorShard leftReflection, MirrorShard rightReflection)
	{
		SceneFields.Set(level, "_zmbIntroDestinationGroup", intro);
		SceneFields.Set(level, "_leftDroppedGroup", leftDropped);
		SceneFields.Set(level, "_shardIntroDestinationGroup", shards);
		SceneFields.Set(level, "_rightDroppedGroup", rightDropped);
		// Each level gets its own spawn object at (-1400, -300), parented under that level.
		SceneFields.Set(level, "_zoombiniSpawnPoint", GameBoot.At("Spawn", new Vector3(-1400f, -300f, 0f), level.transform));
		SceneFields.Set(level, "_leftDropTargets", left);
		SceneFields.Set(level, "_rightDropTargets", right);
		SceneFields.Set(level, "_leftReflectionShard", leftReflection);
		SceneFields.Set(level, "_rightReflectionShard", rightReflection);
	}

	// A new user's party on path 3 at the given level, arriving at the Mirror Machine; the carts and beams have settled.
	List<int> Arrive(List<Zoombini> party, int level)
	{
		// The returned ids are the party as JourneyParty.Set stored it. The assert checks that
		// loading actually switched to the Mirror Machine scene.
		GameBoot.BootWithNewUser("Ann");
		List<int> ids = JourneyParty.Set(party, 3, 1, level);
		GameBoot.RegisterModule(Module.MirrorMachine, BuildScene);
		GameBoot.LoadModule(Module.MirrorMachine, 3f);
		Assert.Equal(GameBoot.Scene(Module.MirrorMachine), Application.loadedLevelName);
		return ids;
	}

	static List<Zoombini> Party(int count, int seed = 20)
	{
		return ZoombiniParts.RandomSet(count, seed);
	}

	// Runs frames until done() holds (false after the seconds); the rotating platform's clip sends its four rotate events while it plays, as the art does.
	bool RunUntil(Func<bool> done, float seconds)
	{
		bool wasPlaying = false;
		// done() is checked before every frame, so a condition that already holds costs no frames.
		// The frame budget is seconds divided by GameHost.FRAME_TIME.
		for (int i = 0; i < seconds / GameHost.FRAME_TIME && !done(); i++)
		{
			GameHost.RunFrames(1);
			// Only the frame where the clip starts playing counts a turn and sends the four
			// events; later frames of the same play do not, because wasPlaying stays true.
			if (_platform != null && _platform.isPlaying && !wasPlaying)
			{
				_rotations++;
				for (int step = 0; step < 4; step++)
				{
					_platform.SendMessage("PlatformRotateUpdate");
				}
			}
			wasPlaying = _platform != null && _platform.isPlaying;
		}
		// done() is checked once more so that a condition met on the last allowed frame still
		// counts as success.
		return done();
	}

	static Zoombini Shown(MirrorSpriteController sprites)
	{
		// This reads the private zmbData field, which holds the Zoombini data a reflection sprite
		// currently shows.
		return SceneFields.Get<Zoombini>(sprites, "zmbData");
	}

	Zoombini CrystalLeft { get { return Shown(SceneFields.Get<MirrorSpriteController>(_crystal, "_leftZoombini")); } }
	Zoombini CrystalRight { get { return Shown(SceneFields.Get<MirrorSpriteController>(_crystal, "_rightZoombini")); } }

	static bool Same(Zoombini a, Zoombini b)
	{
		// Only the four traits are compared, not id, so a shard's data can equal a zoombini's
		// look, and two different zoombinis can compare equal.
		return a.hair == b.hair && a.eyes == b.eyes && a.nose == b.nose && a.feet == b.feet;
	}

	// The image after a shard: a cycling shard turns its trait one step on, a set trait replaces the image's.
	static Zoombini Through(Zoombini image, MirrorShard shard)
	{
		// The image is cloned so the caller's Zoombini is left unchanged, and traits are read from
		// the original image.
		Zoombini z = image.Clone();
		foreach (ZoombiniAttributes a in new[] { ZoombiniAttributes.HAIR, ZoombiniAttributes.EYES, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET })
		{
			// The cycling check comes first, so a cycling trait is incremented even if the shard
			// also has a value for it.
			if (shard.CyclingAttribute == a)
			{
				z.SetAttributeValue(a, Zoombini.GetIncrementedTraitValue(image.GetTraitValue(a)));
			}
			else if (shard.Data.GetTraitValue(a) != -1)
			{
				z.SetAttributeValue(a, shard.Data.GetTraitValue(a));
			}
		}
		return z;
	}

	void PullSwitch()
	{
		// The switch must be enabled; a pull attempted while it is off fails the test here.
		Assert.True(_switch.IsEnabled);
		_switch.SendMessage("OnMouseUpAsButton");
	}

	bool ResetOffered()
	{
		return _switch.IsEnabled && _switchCrystal.Clip.currentLabel == "prompt_to_reset";
	}

	// Level 0: drop the zoombini on the left platform and the shard on the right; the face beam copies the zoombini's image.
	void Load(ZoombiniController zc, MirrorShard shard)
	{
		// The zoombini goes on the left platform and the shard on the right. The wait ends when
		// the controller's static left reflection carries this zoombini's id.
		ZoombiniParts.DropAt(zc, LeftPlatform);
		MirrorParts.DragTo(shard, RightPlatform);
		Assert.True(RunUntil(delegate() { return MirrorLevel.LeftReflectionShard.Data.id == zc.Data.id; }, 2f));
	}

	MirrorShard ShardLike(Zoombini z, bool same)
	{
		// Only the type-A shard row is searched, and the first shard in its order is returned; the
		// result is null when no shard has the asked relation to z.
		foreach (MirrorShard s in DropTargets.Occupants<MirrorShard>(_shardsA))
		{
			if (Same(s.Data, z) == same)
			{
				return s;
			}
		}
		return null;
	}

	/// <summary>
	/// Round one sends a zoombini with a matching shard through, and round two loses one with a
	/// differing shard. That leaves two of the four still waiting.
	/// </summary>
	[Fact]
	public void Level0TheSwitchSendsAMatchingZoombinisCartThroughDropsAWrongOneAndOffersReset()
	{
		Arrive(Party(4), 0);
		Assert.True(_level0.gameObject.activeInHierarchy);
		Assert.Equal(8, DropTargets.Occupants<MirrorShard>(_shardsA).Count);
		Assert.False(_switch.IsEnabled);

		ZoombiniController match = null;
		MirrorShard shard = null;
		foreach (ZoombiniController zc in DropTargets.Occupants<ZoombiniController>(_introA))
		{
			// The match == null test comes first and short-circuits, so shard is not reassigned
			// after the first match and stays paired with match.
			if (match == null && (shard = ShardLike(zc.Data, true)) != null)
			{
				match = zc;
			}
		}
		Assert.NotNull(match);
		Load(match, shard);
		Assert.True(_switch.IsEnabled);
		PullSwitch();
		Assert.True(RunUntil(ResetOffered, 5f));
		Assert.True(Same(match.Data, CrystalLeft));
		Assert.True(Same(shard.Data, CrystalRight));
		// The arrow only becomes usable once the puzzle is no longer busy after a success.
		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		Assert.Equal(new List<ZoombiniController> { match }, MirrorMachineController.SentZoombiniControllers);
		Assert.Equal(_cartPool[0], MirrorMachineController.CartsSent[0]);
		Assert.True(RunUntil(delegate() { return !MirrorMachineController.IsPuzzleBusy; }, 3f));
		Assert.True(Hud.Button("Arrow").interactable);

		PullSwitch();
		// The second pull resets the machine. shard is never reassigned, so shard == null can only
		// become true through Unity's equality on a destroyed object, meaning the used shard was
		// removed.
		Assert.True(RunUntil(delegate() { return _switch.IsEnabled == false && DropTargets.Occupants<ZoombiniController>(_introA).Count == 3 && shard == null; }, 3f));
		ZoombiniController wrong = DropTargets.Occupants<ZoombiniController>(_introA)[0];
		MirrorShard other = ShardLike(wrong.Data, false);
		Load(wrong, other);
		PullSwitch();
		Assert.True(RunUntil(ResetOffered, 5f));
		Assert.False(Same(CrystalLeft, CrystalRight));
		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		// A failed round adds null to SentZoombiniControllers and puts the zoombini's id in the
		// private _lostZoombinis list, yet a cart is still sent.
		Assert.Equal(new List<ZoombiniController> { match, null }, MirrorMachineController.SentZoombiniControllers);
		Assert.Equal(new List<int> { wrong.Data.id }, SceneFields.Get<List<int>>(_controller, "_lostZoombinis"));
		Assert.Equal(_cartPool[1], MirrorMachineController.CartsSent[1]);
		// Four zoombinis minus the one sent and the one lost leaves two.
		Assert.Equal(2, MirrorMachineController.PuzzleZoombinis.Count);
		Assert.Empty(_errors);
	}

	// Level 0, one round: a zoombini whose image a shard shows (or, with matching false, any shard that differs), through the switch, until reset is offered.
	ZoombiniController PlayRound0(bool matching)
	{
		// The first intro zoombini, in slot order, that has a suitable shard is played. The wait
		// also ends when the puzzle is finished and idle, because reset is not offered then.
		foreach (ZoombiniController zc in DropTargets.Occupants<ZoombiniController>(_introA))
		{
			MirrorShard shard = ShardLike(zc.Data, matching);
			if (shard != null)
			{
				Load(zc, shard);
				PullSwitch();
				Assert.True(RunUntil(delegate() { return ResetOffered() || MirrorMachineController.IsPuzzleFinished && !MirrorMachineController.IsPuzzleBusy; }, 5f));
				return zc;
			}
		}
		return null;
	}

	/// <summary>
	/// Two zoombinis never played and one is lost. After the arrow, the party carried to the map
	/// holds only the passed zoombini.
	/// </summary>
	[Fact]
	public void TheArrowSendsTheCartsAwayAndPuzzleDoneTakesTheLostAndTheUnsentZoombinis()
	{
		List<int> ids = Arrive(Party(4), 0);
		Assert.False(Hud.Button("Arrow").interactable);
		ZoombiniController passed = PlayRound0(true);
		PullSwitch();
		GameHost.RunSeconds(1f);
		ZoombiniController lost = PlayRound0(false);
		Assert.True(RunUntil(delegate() { return !MirrorMachineController.IsPuzzleBusy; }, 3f));
		// The user data is read before leaving the scene, and its currentParty is checked after
		// the map loads.
		UserData user = DataManager.Instance.CurrentUserData;
		ClipLabels labels = new ClipLabels(_cartPool[0], _cartPool[1]);

		Assert.True(Hud.PressArrow());
		Assert.False(_switch.IsEnabled);
		// After the arrow, the two sent carts play their exit labels for positions 1 and 2 within
		// one second.
		Assert.True(labels.RunUntil(delegate() { return labels.Of(_cartPool[0]).Contains("position3_1_exit") && labels.Of(_cartPool[1]).Contains("position3_2_exit"); }, 1f));
		RunUntil(delegate() { return Application.loadedLevelName == GameBoot.Scene(Module.MapInterstitial); }, 5f);
		Assert.Equal(GameBoot.Scene(Module.MapInterstitial), Application.loadedLevelName);
		Assert.Equal(new List<int> { passed.Data.id }, new List<int>(user.currentParty.IDs));
		Assert.NotNull(lost);
		Assert.Empty(_errors);
	}

	[Fact]
	public void Level0TheRearrangeTargetPutsAZoombiniBackInTheLine()
	{
		Arrive(Party(4), 0);
		// The zoombini in intro slot 1 is dropped 100 to the right of the rearrange target's
		// centre.
		ZoombiniController zc = DropTargets.Occupants<ZoombiniController>(_introA)[1];
		int slot = _introA.GetIndexOfController(zc);
		ZoombiniParts.DropAt(zc, _rearrange.transform.position + new Vector3(100f, 0f, 0f));
		// The zoombini keeps its old intro slot index, ends up at the rearrange target's height,
		// is not placed on the left platform, stays draggable and does not enable the switch.
		Assert.Equal(slot, _introA.GetIndexOfController(zc));
		Assert.Equal(_rearrange.transform.position.y, zc.transform.position.y);
		Assert.Empty(DropTargets.Occupants<ZoombiniController>(SceneFields.Get<DestinationGroup>(_level0, "_leftDroppedGroup")));
		Assert.True(zc.Draggable);
		Assert.False(_switch.IsEnabled);
	}

	/// <summary>
	/// Both reflections pass through the level's fixed filters before comparison, so the test
	/// searches every zoombini/shard pair for one whose filtered images match.
	/// </summary>
	[Fact]
	public void Level1TheFixedFilterShardsChangeBothReflectionsBeforeTheyAreCompared()
	{
		Arrive(Party(3), 1);
		Assert.True(_level1.gameObject.activeInHierarchy);
		List<MirrorShard> leftFilters = SceneFields.Get<List<MirrorShard>>(_level1, "_leftFilters");
		List<MirrorShard> rightFilters = SceneFields.Get<List<MirrorShard>>(_level1, "_rightFilters");
		ZoombiniController zc = null;
		MirrorShard shard = null;
		Zoombini left = null, right = null;
		foreach (ZoombiniController z in DropTargets.Occupants<ZoombiniController>(_introA))
		{
			foreach (MirrorShard s in DropTargets.Occupants<MirrorShard>(_shardsA))
			{
				Zoombini l = z.Data;
				foreach (MirrorShard f in leftFilters) l = Through(l, f);
				Zoombini r = s.Data;
				// The right filters are applied last to first. Order matters: a filter that cycles
				// hair followed by one that sets hair gives a different result than the reverse
				// order.
				for (int i = rightFilters.Count - 1; i >= 0; i--) r = Through(r, rightFilters[i]);
				// zc == null keeps the first matching pair found.
				if (zc == null && Same(l, r))
				{
					zc = z; shard = s; left = l; right = r;
				}
			}
		}
		Assert.NotNull(zc);
		Load(zc, shard);
		PullSwitch();
		Assert.True(RunUntil(ResetOffered, 5f));
		Assert.True(Same(left, CrystalLeft));
		Assert.True(Same(right, CrystalRight));
		Assert.Equal(new List<ZoombiniController> { zc }, MirrorMachineController.SentZoombiniControllers);
		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		Assert.Empty(_errors);
	}

	// Levels 2 and 3: the first free target of a side's collection in use.
	static MirrorDropTarget FreeTarget(MirrorDropTargetController side)
	{
		// Targets fill in order, so the next free one sits at the index equal to the number of
		// shards already in the collection.
		return MirrorParts.Targets(side)[side.Shards.Count];
	}

	// One shard into the left collection and one into the right; returns the images the game should build from them.
	Zoombini[] Filter(Zoombini leftStart, Zoombini rightStart)
	{
		// The first two shards of the type-B row go to the left and right collections, which must
		// then hold exactly those shards.
		List<MirrorShard> shards = DropTargets.Occupants<MirrorShard>(_shardsB);
		MirrorParts.DragTo(shards[0], FreeTarget(_leftB).transform.position);
		MirrorParts.DragTo(shards[1], FreeTarget(_rightB).transform.position);
		Assert.Equal(new List<MirrorShard> { shards[0] }, _leftB.Shards);
		Assert.Equal(new List<MirrorShard> { shards[1] }, _rightB.Shards);
		return new Zoombini[] { Through(leftStart, shards[0]), Through(rightStart, shards[1]) };
	}

	/// <summary>
	/// At level 2 the zoombini arrives on a cart and its image is the left reflection. The right
	/// reflection comes from the level, and each image passes through the shard in its collection.
	/// </summary>
	[Fact]
	public void Level2ZoombinisArriveOnCartsAndTheShardsInTheCollectionsBuildTheTwoImages()
	{
		Arrive(Party(4), 2);
		List<ZoombiniController> zmbs = SceneFields.Get<List<ZoombiniController>>(_level2, "_zoombiniControllers");
		Assert.Equal(zmbs[0].Data.id, MirrorLevel.LeftReflectionShard.Data.id);
		// The cart label is compared with any "_end" suffix removed, so both the moving and the
		// arrived label match.
		Assert.Equal("position2", _cartPool[0].Clip.currentLabel.Replace("_end", ""));
		Assert.Equal(6, DropTargets.Occupants<MirrorShard>(_shardsB).Count);
		Assert.False(_switch.IsEnabled);

		Zoombini[] expected = Filter(zmbs[0].Data, MirrorLevel.RightReflectionShard.Data);
		PullSwitch();
		Assert.True(RunUntil(ResetOffered, 5f));
		Assert.True(Same(expected[0], CrystalLeft));
		Assert.True(Same(expected[1], CrystalRight));
		// The zoombini is sent only when the two built images match; otherwise the entry is null.
		Assert.Equal(Same(expected[0], expected[1]) ? zmbs[0] : null, MirrorMachineController.SentZoombiniControllers[0]);
		Assert.Equal(_cartPool[0], MirrorMachineController.CartsSent[0]);

		PullSwitch();
		// Resetting brings the next zoombini to the left reflection and returns the two used
		// shards to the row.
		Assert.True(RunUntil(delegate() { return MirrorLevel.LeftReflectionShard.Data.id == zmbs[1].Data.id && DropTargets.Occupants<MirrorShard>(_shardsB).Count == 6; }, 5f));
		Assert.Empty(_leftB.Shards);
		Assert.Empty(_errors);
	}

	/// <summary>
	/// One pull sends the first zoombini. The platform then turns once to the second image and the
	/// second zoombini goes through the same collection shards, sending a second cart without
	/// another pull.
	/// </summary>
	[Fact]
	public void Level3TurnsThePlatformToASecondImageForTheSecondZoombiniOfThePair()
	{
		Arrive(Party(4), 3);
		List<ZoombiniController> zmbs = SceneFields.Get<List<ZoombiniController>>(_level3, "_zoombiniControllers");
		Zoombini first = SceneFields.Get<Zoombini>(_level3, "firstImage");
		Zoombini second = SceneFields.Get<Zoombini>(_level3, "secondImage");
		Assert.True(Same(first, MirrorLevel.RightReflectionShard.Data));

		Zoombini[] expected = Filter(zmbs[0].Data, first);
		// The right shard is kept so the second image can be checked through the same shard after
		// the turn.
		MirrorShard rightShard = _rightB.Shards[0];
		PullSwitch();
		Assert.True(RunUntil(delegate() { return MirrorMachineController.CartsSent.Count == 1; }, 5f));
		Assert.True(Same(expected[0], CrystalLeft));
		Assert.True(Same(expected[1], CrystalRight));
		// No turn happens before the first cart leaves.
		Assert.Equal(0, _rotations);

		Assert.True(RunUntil(ResetOffered, 10f));
		Assert.Equal(1, _rotations);
		Assert.True(Same(second, MirrorLevel.RightReflectionShard.Data));
		Assert.Equal(2, MirrorMachineController.CartsSent.Count);
		Assert.Equal(_cartPool[1], MirrorMachineController.CartsSent[1]);
		Assert.True(Same(Through(zmbs[1].Data, _leftB.Shards[0]), CrystalLeft));
		Assert.True(Same(Through(second, rightShard), CrystalRight));
		// Two of the four zoombinis remain after the pair has gone.
		Assert.Equal(2, MirrorMachineController.PuzzleZoombinis.Count);
		Assert.Empty(_errors);
	}

	[Theory]
	[InlineData(2, 2)]
	[InlineData(2, 5)]
	[InlineData(3, 2)]
	[InlineData(3, 3)]
	[InlineData(3, 5)]
	public void Levels2And3PlayAPartyOfAnySizeToItsLastZoombini(int level, int size)
	{
		// Each size gets its own seed (20 + size), giving a different random party.
		Arrive(Party(size, 20 + size), level);
		// The loop also stops when no zoombinis remain; at level 3 a pull can send a pair, so
		// fewer rounds than size can be enough.
		for (int round = 0; round < size && MirrorMachineController.PuzzleZoombinis.Count > 0; round++)
		{
			// Only the left collection gets a shard each round, and the right collection stays
			// empty.
			MirrorParts.DragTo(DropTargets.Occupants<MirrorShard>(_shardsB)[0], FreeTarget(_leftB).transform.position);
			PullSwitch();
			Assert.True(RunUntil(delegate() { return ResetOffered() || MirrorMachineController.IsPuzzleFinished && !MirrorMachineController.IsPuzzleBusy; }, 10f));
			if (ResetOffered())
			{
				PullSwitch();
				// After a reset, the round waits for all six shards to be back in the row and the
				// switch to be off before the next drag.
				Assert.True(RunUntil(delegate() { return DropTargets.Occupants<MirrorShard>(_shardsB).Count == 6 && !_switch.IsEnabled; }, 5f));
			}
		}
		// Every zoombini ends up on a cart, whether it passed or not, so the number of carts sent
		// equals the party size.
		Assert.Equal(size, MirrorMachineController.CartsSent.Count);
		Assert.Empty(MirrorMachineController.PuzzleZoombinis);
		Assert.Empty(_errors);
	}
}
