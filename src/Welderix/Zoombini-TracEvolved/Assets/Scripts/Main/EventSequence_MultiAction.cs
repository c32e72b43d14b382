/*
 * A step that runs its Actions in the order they were added and then completes straight away. An
 * empty list completes at once.
 */
using System;
using System.Collections.Generic;

public class EventSequence_MultiAction : EventSequence_Base
{
	private List<Action> _actions = new List<Action>();

	public static EventSequence_MultiAction GetNewMultiAction()
	{
		return new EventSequence_MultiAction();
	}

	public void AddAction(Action action)
	{
		_actions.Add(action);
	}

	public override void Execute()
	{
		foreach (Action action in _actions)
		{
			action();
		}
		Complete();
	}
}
