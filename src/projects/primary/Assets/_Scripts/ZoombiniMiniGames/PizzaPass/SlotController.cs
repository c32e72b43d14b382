/*
 * Places objects on a serialized list of slot markers, one slot per call, either easing them there
 * by coroutine or snapping at once. Each object keeps its own z. Once the list is used up, every
 * further object goes to the last marker, and at least one marker must exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlotController : MonoBehaviour
{
	private const float DEFAULT_SPEED = 15f;

	[SerializeField]
	private List<Transform> _slots = new List<Transform>();
	private int _nextSlot;

	public void OneGameObjectIntoPosition(GameObject go)
	{
		OneGameObjectIntoPosition(go, DEFAULT_SPEED, null);
	}

	public void OneGameObjectIntoPosition(GameObject go, float speed, Action onArrived)
	{
		StartCoroutine(MoveIntoPosition(go, NextSlotPosition(go), speed, onArrived));
	}

	public void SnapIntoPosition(GameObject go)
	{
		go.transform.position = NextSlotPosition(go);
	}

	private Vector3 NextSlotPosition(GameObject go)
	{
		Vector3 marker = _slots[Mathf.Min(_nextSlot, _slots.Count - 1)].position;
		_nextSlot++;
		return new Vector3(marker.x, marker.y, go.transform.position.z);
	}

	private IEnumerator MoveIntoPosition(GameObject go, Vector3 target, float speed, Action onArrived)
	{
		// Each frame covers speed*deltaTime of the remaining gap, capped at all of it; 15 at 60
		// fps closes a quarter. Within 1 unit the object snaps to the target and onArrived runs.
		// If go is destroyed first, onArrived never runs.
		while (go != null && Vector3.Distance(go.transform.position, target) > 1f)
		{
			go.transform.position = Vector3.Lerp(go.transform.position, target, Mathf.Clamp01(speed * Time.deltaTime));
			yield return null;
		}
		if (go != null)
		{
			go.transform.position = target;
			if (onArrived != null)
			{
				onArrived();
			}
		}
	}
}
