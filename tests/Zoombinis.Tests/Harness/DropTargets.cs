using System.Collections.Generic;
using UnityEngine;

// Drop targets on the DropTarget layer and destination groups with slot markers and walk paths, as module scenes hold them.
public static class DropTargets
{
	public static T Add<T>(string name, Vector3 position, Vector2 size, Transform parent = null) where T : DropTargetController
	{
		GameObject go = GameBoot.At(name, position, parent);
		go.layer = LayerMask.NameToLayer("DropTarget");
		// The collider's size is the area a drop is taken on.
		go.AddComponent<BoxCollider2D>().size = size;
		return go.AddComponent<T>();
	}

	public static iTweenPath Path(string name, params Vector3[] nodes)
	{
		iTweenPath path = GameBoot.At("Path " + name, Vector3.zero).AddComponent<iTweenPath>();
		// pathName carries the given name; the object's own name has "Path " in front.
		path.pathName = name;
		path.nodes = new List<Vector3>(nodes);
		return path;
	}

	// A group whose slots stand at the given points; pathName (may be null) is the walk into each slot.
	public static DestinationGroup Group(string name, string pathName, params Vector3[] slotPositions)
	{
		GameObject go = GameBoot.At(name, Vector3.zero);
		List<DestinationGroup.Slot> slots = new List<DestinationGroup.Slot>();
		for (int i = 0; i < slotPositions.Length; i++)
		{
			DestinationGroup.Slot slot = new DestinationGroup.Slot();
			// Markers are children of the group, named Slot0 upward in the order of slotPositions.
			slot.marker = GameBoot.At(name + " Slot" + i, slotPositions[i], go.transform);
			slot.pathName = pathName;
			slots.Add(slot);
		}
		DestinationGroup group = go.AddComponent<DestinationGroup>();
		SceneFields.Set(group, "_slots", slots);
		return group;
	}

	public static Vector3[] Row(Vector3 start, float step, int count)
	{
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			// Row((0,-200,0), 40, 3) gives x = 0, 40 and 80, all at y -200.
			points[i] = start + new Vector3(step * i, 0f, 0f);
		}
		return points;
	}

	public static List<T> Occupants<T>(DestinationGroup group) where T : MultipartBodyController
	{
		List<T> list = new List<T>();
		foreach (MultipartBodyController m in group.Occupants)
		{
			// Empty slots are null and are left out; an occupant not of type T makes the cast
			// throw.
			if (m != null)
			{
				list.Add((T)m);
			}
		}
		return list;
	}
}
