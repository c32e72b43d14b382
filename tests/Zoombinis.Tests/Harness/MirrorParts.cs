using System.Collections.Generic;
using UnityEngine;

// The Mirror Machine's scene parts: shards (the shipped prefabs), reflection sprites, platform drop-target sides, and the player's drag of a shard.
public static class MirrorParts
{
	// A shard dragged by the player hangs this far below the pointer.
	public const float ShardLift = 100f;

	/// <summary>
	/// The name is set to the prefab's so the clone carries no "(Clone)" suffix. The parent is
	/// attached without keeping world values, then the world position is set, so the shard always
	/// lands at `position` whatever the parent.
	/// </summary>
	public static MirrorShard Shard(string prefab, Vector3 position, Transform parent = null)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>("MirrorMachine/" + prefab));
		go.name = prefab;
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		go.transform.position = position;
		return go.GetComponent<MirrorShard>();
	}

	// The zoombini image the crystal shows (five sprite parts, four sprite lists of five).
	public static MirrorSpriteController Reflection(string name, Vector3 position, Transform parent)
	{
		GameObject go = GameBoot.At(name, position, parent);
		MirrorSpriteController sprites = go.AddComponent<MirrorSpriteController>();
		foreach (string part in new[] { "body", "eyes", "feet", "nose", "hair" })
		{
			GameObject p = GameBoot.At(name + " " + part, position, go.transform);
			p.AddComponent<SpriteRenderer>();
			// Each part name must match a public field of MirrorSpriteController exactly;
			// otherwise GetField returns null and SetValue throws.
			typeof(MirrorSpriteController).GetField(part).SetValue(sprites, p.AddComponent<MirrorSpriteDeformer>());
		}
		foreach (string list in new[] { "hair", "eye", "nose", "feet" })
		{
			List<Sprite> art = new List<Sprite>();
			// Loads list + 0 to list + 4, e.g. "hair0" to "hair4". A missing sprite goes in as
			// null.
			for (int i = 0; i < 5; i++)
			{
				art.Add(Resources.Load<Sprite>("MirrorMachine/" + list + i));
			}
			// The field name is built from the list name, e.g. "hair" gives "_hairSprites".
			SceneFields.Set(sprites, "_" + list + "Sprites", art);
		}
		return sprites;
	}

	// One platform side: collection k holds k+1 drop targets (DropTarget layer) in a row at `position`; one sparkling gem.
	public static MirrorDropTargetController Side(string name, MirrorDropTargetController.DropTargetSide side, Vector3 position, int collections, Transform parent)
	{
		GameObject go = GameBoot.At(name, position, parent);
		MirrorDropTargetController controller = go.AddComponent<MirrorDropTargetController>();
		List<MirrorDropTargetCollection> list = new List<MirrorDropTargetCollection>();
		for (int k = 0; k < collections; k++)
		{
			GameObject c = GameBoot.At(name + " Collection" + k, position, go.transform);
			List<MirrorDropTarget> targets = new List<MirrorDropTarget>();
			// Collection k gets k+1 targets, so 3 collections make 1+2+3 = 6 targets.
			for (int i = 0; i <= k; i++)
			{
				// Targets are 160 apart and 150 wide, leaving a 10-unit gap. A Left side grows
				// leftward, e.g. i = 2 gives x - 320.
				Vector3 at = position + new Vector3((side == MirrorDropTargetController.DropTargetSide.Left ? -1f : 1f) * 160f * i, 0f, 0f);
				targets.Add(DropTargets.Add<MirrorDropTarget>(name + " Target" + k + "_" + i, at, new Vector2(150f, 150f), c.transform));
			}
			MirrorDropTargetCollection collection = c.AddComponent<MirrorDropTargetCollection>();
			SceneFields.Set(collection, "_dropTargetControllers", targets);
			list.Add(collection);
		}
		SceneFields.Set(controller, "_dropTargetSide", side);
		SceneFields.Set(controller, "_dropTargetCollections", list);
		MirrorDropTargetController.GemAnimationSettings gem = new MirrorDropTargetController.GemAnimationSettings();
		gem._animationController = ClipParts.Add<SortedEntityAnimationController>(name + " Gem", position, go.transform);
		SceneFields.Set(controller, "_gemAnimationComponents", new List<MirrorDropTargetController.GemAnimationSettings> { gem });
		return controller;
	}

	// The targets of the collection in use (the first free one of a side is Targets(side)[count]).
	public static List<MirrorDropTarget> Targets(MirrorDropTargetController side)
	{
		List<MirrorDropTarget> enabled = new List<MirrorDropTarget>();
		// Only targets on active objects are returned, so this is the collection in use only while
		// the other collections are inactive.
		foreach (MirrorDropTarget t in side.GetComponentsInChildren<MirrorDropTarget>())
		{
			enabled.Add(t);
		}
		return enabled;
	}

	// Press on the shard, drag it so that it hangs over `to`, release: the mouse handlers Unity would call.
	public static void DragTo(MirrorShard shard, Vector3 to)
	{
		Input.SetMousePosition(shard.transform.position);
		Input.SetMouseButton(0, true);
		shard.SendMessage("OnMouseDown");
		// A frame runs after each handler so frame-driven code sees each mouse state in turn.
		GameHost.RunFrames(1);
		// The pointer goes ShardLift above `to`, so the shard, hanging ShardLift below it, is
		// dropped over `to`.
		Input.SetMousePosition(to + new Vector3(0f, ShardLift, 0f));
		shard.SendMessage("OnMouseDrag");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		shard.SendMessage("OnMouseUp");
		GameHost.RunFrames(1);
	}
}
