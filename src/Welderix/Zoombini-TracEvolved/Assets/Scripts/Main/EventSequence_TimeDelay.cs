/*
 * A step that completes after delay seconds of scaled game time, counted down in Tick. A delay of
 * zero or less completes inside Execute.
 */
using UnityEngine;

public class EventSequence_TimeDelay : EventSequence_Base
{
	public float delay;
	private float _remaining;

	public static EventSequence_TimeDelay GetNewTimeDelay()
	{
		return new EventSequence_TimeDelay();
	}

	public override void Execute()
	{
		_remaining = delay;
		if (_remaining <= 0f)
		{
			Complete();
		}
	}

	public override void Tick()
	{
		_remaining -= Time.deltaTime;
		if (_remaining <= 0f)
		{
			Complete();
		}
	}
}
