/*
 * Builds a SlotController at the origin with one child marker per given position, named "name
 * SlotN", and assigns these transforms in argument order to its _slots field.
 */
using System.Collections.Generic;
using UnityEngine;

// SlotControllers (piles that objects slide into) with their slot markers.
public static class Slots
{
	public static SlotController Add(string name, params Vector3[] slotPositions)
	{
		GameObject go = GameBoot.At(name, Vector3.zero);
		List<Transform> slots = new List<Transform>();
		for (int i = 0; i < slotPositions.Length; i++)
		{
			slots.Add(GameBoot.At(name + " Slot" + i, slotPositions[i], go.transform).transform);
		}
		SlotController controller = go.AddComponent<SlotController>();
		SceneFields.Set(controller, "_slots", slots);
		return controller;
	}
}
