/*
 * Runs xUnit tests against the Zoombini rules and the drag-and-drop scene code, each test on a
 * fresh GameBoot that Dispose tears down. The first tests call static Zoombini helpers directly.
 * The last two boot a ZoombiniIsle scene through BootIntoDragScene, spawn one zoombini and drive
 * mouse input frame by frame with DragTo. Their handlers log the controller's events so the test
 * can check the order of drop, walking and arrival.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class ZoombiniRulesTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();

	public void Dispose()
	{
		_boot.Dispose();
	}

	[Fact]
	public void ANewZoombiniIsUnsetAndCopesWithMissingTraits()
	{
		Zoombini z = new Zoombini();
		Assert.Equal(-1, z.id);
		Assert.False(z.IsComplete());
		Assert.False(z.IsAttributeSet(ZoombiniAttributes.HAIR));
		Assert.Equal(-1, z.GetTraitValue(ZoombiniAttributes.NONE));
		// A NONE attribute has no trait slot, so this set must leave the zoombini unchanged
		// without throwing.
		z.SetAttributeValue(ZoombiniAttributes.NONE, 3);
		z.SetAttributeValue(ZoombiniAttributes.FEET, 4);
		Assert.Equal(4, z.feet);
		Assert.Equal("skates", Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, z.feet]);
		// The expected string shows unset traits as 0 and feet 4 as FEET5, so each printed value
		// is one above the stored one.
		Assert.Equal("HAIR0_EYES0_NOSE0_FEET5", z.ToDataArcadeString());
		Zoombini copy = z.Clone();
		// Changing the clone and then checking the original proves Clone does not share trait
		// storage.
		copy.feet = 0;
		Assert.Equal(4, z.feet);
	}

	[Fact]
	public void ARandomSetHasUniqueLooksAndRespectsTheExistingParty()
	{
		// A fixed seed makes the random sets repeat from run to run.
		UnityEngine.Random.InitState(7);
		List<Zoombini> party = Zoombini.GenerateRandomSet(6);
		List<Zoombini> more = Zoombini.GenerateRandomSet(10, party);
		Assert.Equal(10, more.Count);
		HashSet<int> looks = new HashSet<int>();
		foreach (Zoombini z in party)
		{
			Assert.True(z.IsComplete());
			// HashSet.Add returns false on a repeat, so any two zoombinis with the same look fail
			// here, within the party and, below, against the party.
			Assert.True(looks.Add(Zoombini.EncodeAppearance(z)));
		}
		foreach (Zoombini z in more)
		{
			Assert.True(looks.Add(Zoombini.EncodeAppearance(z)));
		}

		List<Zoombini> all = new List<Zoombini>();
		// Four traits with five choices give 5^4 = 625 looks. Codes 1 to 624 fill every look
		// except code 0.
		for (int code = 1; code < 625; code++)
		{
			all.Add(Zoombini.DecodeAppearance(code));
		}
		List<Zoombini> last = Zoombini.GenerateRandomSet(3, all);
		// Only one free look remains, so a request for 3 returns just 1 instead of repeating
		// looks.
		Assert.Single(last);
		Assert.True(Zoombini.CheckAppearanceEquality(ZoombiniParts.Make(0, 0, 0, 0, -1), last[0]));

		List<Zoombini> practice = Zoombini.GenerateRandomSetFreeplay(16);
		for (int i = 0; i < practice.Count; i++)
		{
			// In freeplay each id matches its index in the list.
			Assert.Equal(i, practice[i].id);
		}
	}

	[Fact]
	public void AppearanceAndSavedJsonGiveTheSameZoombiniBack()
	{
		HashSet<int> codes = new HashSet<int>();
		for (int code = 0; code < 625; code++)
		{
			Zoombini z = Zoombini.DecodeAppearance(code);
			Assert.Equal(code, Zoombini.EncodeAppearance(z));
			// Each trait lies in 0..4 and so fits in one decimal digit. For example, traits 1, 2,
			// 3 and 4 give 1234, so 625 distinct keys prove that no two codes decode to the same
			// look.
			codes.Add(z.hair * 1000 + z.eyes * 100 + z.nose * 10 + z.feet);
		}
		Assert.Equal(625, codes.Count);

		Zoombini saved = ZoombiniParts.Make(1, 2, 3, 4, -1);
		saved.id = 12;
		saved.name_id = 40;
		JSONArray array = new JSONArray();
		array.Add(saved.encode());
		// The array goes through a base64 save and load, so encode and decode must survive
		// serialization, not just an in-memory copy.
		JSONNode loaded = JSONNode.LoadFromBase64(array.SaveToBase64());
		Zoombini back = new Zoombini();
		back.decode(loaded[0]);
		Assert.Equal(12, back.id);
		Assert.Equal(40, back.name_id);
		Assert.True(Zoombini.CheckAppearanceEquality(saved, back));
	}

	[Fact]
	public void IncrementAndDecrementCycleThroughTheFiveTraits()
	{
		// An unset trait (-1) steps up to the first choice, 0.
		Assert.Equal(0, Zoombini.GetIncrementedTraitValue(-1));
		int up = 2;
		int down = 2;
		// Five steps in either direction wrap all the way around, so both counters end back at 2.
		for (int i = 0; i < 5; i++)
		{
			int next = Zoombini.GetIncrementedTraitValue(up);
			Assert.Equal(up, Zoombini.GetDecrementedTraitValue(next));
			up = next;
			down = Zoombini.GetDecrementedTraitValue(down);
			Assert.InRange(down, 0, 4);
		}
		Assert.Equal(2, up);
		Assert.Equal(2, down);
		Assert.Equal(0, Zoombini.GetIncrementedTraitValue(4));
		Assert.Equal(4, Zoombini.GetDecrementedTraitValue(0));
		for (int i = 0; i < 50; i++)
		{
			// The call runs 50 times because one random draw could pass by chance.
			Assert.NotEqual(3, Zoombini.GetRandomZoombiniTrait(3));
			List<ZoombiniAttributes> disallowed = new List<ZoombiniAttributes> { ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE };
			ZoombiniAttributes a = Zoombini.GetRandomZoombiniAttribute(disallowed);
			Assert.True(a == ZoombiniAttributes.EYES || a == ZoombiniAttributes.FEET);
		}
	}

	[Fact]
	public void TheDefaultCustomAnimationsHoldEverySetTheModulesAskFor()
	{
		CustomZoombiniAnimations data = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
		string[] prefixes = { "zmb_AllergicCliffs_", "zmb_StoneColdCaves_", "zmb_PizzaPass_", "pizza_", "zmb_stoneRise_", "zmb_dimensia_", "zmb_LionsLair_" };
		// Every foot choice must have an animation set under every module prefix. For feet 4 and
		// the first prefix, that is "zmb_AllergicCliffs_skates".
		for (int feet = 0; feet < Zoombini.FEET_CHOICE_COUNT; feet++)
		{
			foreach (string prefix in prefixes)
			{
				Assert.NotNull(data.GetAnimationSet(prefix + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, feet]));
			}
		}
		ZoombiniAnimation failure = data.GetAnimationSet("zmb_AllergicCliffs_skates").GetAnimation("bridge1_failure1");
		Assert.Equal(3, failure.Frames.Count);
		// The middle frame of this clip has an empty action string.
		Assert.Equal(string.Empty, failure.Frames[1].Act);
		Assert.NotNull(data.GetAnimationSet("pizza_wobble").GetAnimation("wobble"));
	}

	/// <summary>
	/// Holds the objects made inside the module setup delegate, which runs only when the scene
	/// boots. The fields stay null until then.
	/// </summary>
	class DragScene
	{
		public DestinationGroup group;
		public DropTargetController target;
		public GameObject slot;
	}

	static DragScene BootIntoDragScene()
	{
		DragScene scene = new DragScene();
		GameBoot.RegisterModule(Module.ZoombiniIsle, delegate()
		{
			// The drop zone sits at x 300. Its path leads from there to (400, -100), and the group
			// named for that path sits at (500, -100).
			scene.target = DropTargets.Add<DropTargetController>("DropZone", new Vector3(300f, 0f, 0f), new Vector2(100f, 100f));
			DropTargets.Path("IntoGroup", new Vector3(300f, 0f, 0f), new Vector3(400f, -100f, 0f));
			scene.group = DropTargets.Group("Group", "IntoGroup", new Vector3(500f, -100f, 0f));
			scene.slot = scene.group.SlotAtIndex(0).marker;
		});
		GameBoot.MarkIntroPlayed();
		GameHost.Boot();
		// Four seconds of simulated time let the scene load and the setup delegate run before the
		// fields are read.
		GameHost.RunSeconds(4f);
		Assert.Equal(GameBoot.Scene(Module.ZoombiniIsle), Application.loadedLevelName);
		return scene;
	}

	static ZoombiniController SpawnZoombini(Vector3 position)
	{
		ZoombiniController zc = ZoombiniParts.Spawn(ZoombiniParts.Make(1, 2, 3, 4, -1), position);
		// One frame lets the spawned controller initialise before input reaches it.
		GameHost.RunFrames(1);
		return zc;
	}

	/// <summary>
	/// Sends the mouse messages that Unity would raise, running one frame after press and after
	/// drag, so the controller sees a press at its own position before it moves.
	/// </summary>
	static void DragTo(ZoombiniController zc, Vector3 mouse)
	{
		Input.SetMousePosition(zc.transform.position);
		Input.SetMouseButton(0, true);
		zc.SendMessage("OnMouseDown");
		GameHost.RunFrames(1);
		Input.SetMousePosition(mouse);
		zc.SendMessage("OnMouseDrag");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		zc.SendMessage("OnMouseUp");
	}

	[Fact]
	public void AZoombiniDroppedOnATargetReachesItAndWalksAlongTheGroupPathToItsSlot()
	{
		DragScene scene = BootIntoDragScene();
		ZoombiniController zc = SpawnZoombini(new Vector3(-200f, 0f, 0f));
		List<DropTargetController> dropped = new List<DropTargetController>();
		List<bool> walking = new List<bool>();
		int arrived = 0;
		zc.zoombiniDropped += delegate(ZoombiniController z, DropTargetController dt)
		{
			dropped.Add(dt);
			if (dt != null)
			{
				// The handler puts the zoombini into a slot itself. Without these calls the drop
				// would not start any walk.
				scene.group.AddToNextAvailable(z);
				scene.group.OneZoombiniMoveIntoPosition(z);
			}
		};
		zc.zoombiniWalking += delegate(ZoombiniController z, bool isWalking) { walking.Add(isWalking); };
		zc.zoombiniTweenComplete += delegate() { arrived++; };

		DragTo(zc, new Vector3(300f, 200f, 0f));
		Assert.Equal(new[] { scene.target }, dropped);
		Assert.Same(zc, scene.group.GetControllerAtIndex(0));
		Assert.True(zc.Walking);
		// Walking starts at once, during the drop, before any more frames run.
		Assert.Equal(new[] { true }, walking);

		// After three seconds the walk has ended. Walking flips to false, the tween-complete event
		// fires once, and the zoombini stands within one unit of slot 0's marker.
		GameHost.RunSeconds(3f);
		Assert.False(zc.Walking);
		Assert.Equal(new[] { true, false }, walking);
		Assert.Equal(1, arrived);
		Assert.Equal(0, zc.LastSlot);
		Assert.True(Vector3.Distance(scene.slot.transform.position, zc.transform.position) < 1f);
	}

	[Fact]
	public void AZoombiniDroppedOutsideAnyTargetIsToldSoAndCanBeSentHome()
	{
		DragScene scene = BootIntoDragScene();
		Vector3 home = new Vector3(-200f, 0f, 0f);
		ZoombiniController zc = SpawnZoombini(home);
		List<DropTargetController> dropped = new List<DropTargetController>();
		zc.zoombiniDropped += delegate(ZoombiniController z, DropTargetController dt)
		{
			dropped.Add(dt);
			z.SendBackHome();
		};

		DragTo(zc, new Vector3(0f, 300f, 0f));
		// A drop that misses every target still raises the event, with a null target.
		Assert.Equal(new DropTargetController[] { null }, dropped);
		// Sending the zoombini home puts it back at its start with no frames run, and it takes no
		// group slot.
		Assert.Equal(home, zc.transform.position);
		Assert.Equal(0, scene.group.CountFilledSlots());
	}
}
