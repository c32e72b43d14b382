using System.Collections.Generic;
using UnityEngine;

// Zoombinis as the game makes them (the shipped ZoombiniController prefab), and the player's drag of one.
public static class ZoombiniParts
{
	// the dragged zoombini hangs this far below the pointer
	public const float Lift = 225f;

	public static ZoombiniController Spawn(Zoombini data, Vector3 position)
	{
		// If the prefab is missing, `as` yields null and Instantiate throws.
		GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
		ZoombiniController zc = GameObject.Instantiate(prefab).GetComponent<ZoombiniController>();
		zc.transform.position = position;
		zc.InitWithData(data);
		return zc;
	}

	public static List<Zoombini> RandomSet(int count, int seed)
	{
		// Seeds Unity's global generator, so one seed always gives the same set. Later Random
		// calls follow from this seed as well.
		UnityEngine.Random.InitState(seed);
		return Zoombini.GenerateRandomSet(count);
	}

	public static Zoombini Make(int hair, int eyes, int nose, int feet, int id = 0)
	{
		Zoombini z = new Zoombini();
		z.id = id;
		z.hair = hair;
		z.eyes = eyes;
		z.nose = nose;
		z.feet = feet;
		return z;
	}

	// Press on the zoombini, drag it to `to`, release: the mouse handlers Unity would call, with the mouse state set.
	public static void DragTo(ZoombiniController zc, Vector3 to)
	{
		Input.SetMousePosition(zc.transform.position);
		Input.SetMouseButton(0, true);
		// Sent without DontRequireReceiver, so the controller must handle each message.
		zc.SendMessage("OnMouseDown");
		GameHost.RunFrames(1);
		// `to` is the pointer's position, not where the zoombini ends up; DropAt makes up for the
		// lift.
		Input.SetMousePosition(to);
		zc.SendMessage("OnMouseDrag");
		GameHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		zc.SendMessage("OnMouseUp");
		GameHost.RunFrames(1);
	}

	// The player's drop of the zoombini onto a point: the pointer is held Lift above it.
	public static void DropAt(ZoombiniController zc, Vector3 at)
	{
		// E.g. dropping at (0, 0) holds the pointer at (0, 225).
		DragTo(zc, at + new Vector3(0f, Lift, 0f));
	}

	public static List<ZoombiniController> In(DestinationGroup group)
	{
		return DropTargets.Occupants<ZoombiniController>(group);
	}
}
