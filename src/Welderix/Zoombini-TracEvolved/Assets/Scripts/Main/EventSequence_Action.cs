/*
 * A queue step that runs one optional Action. With autoContinue true it completes at once; with it
 * false, it waits for ContinueExecution.
 */
using System;

public class EventSequence_Action : EventSequence_Base
{
	public Action actionToExecute;
	public bool autoContinue = true;

	public static EventSequence_Action GetNewAction()
	{
		return new EventSequence_Action();
	}

	public override void Execute()
	{
		if (actionToExecute != null)
		{
			actionToExecute();
		}
		if (autoContinue)
		{
			Complete();
		}
	}
}
