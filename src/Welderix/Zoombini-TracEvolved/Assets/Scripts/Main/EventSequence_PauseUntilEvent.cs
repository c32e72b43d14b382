/// <summary>
/// A step that completes only once both Execute and ContinueExecution have been called, in either
/// order, so a continue sent before the step starts is kept.
/// </summary>
public class EventSequence_PauseUntilEvent : EventSequence_Base
{
	private bool _executing;
	private bool _continued;

	public static EventSequence_PauseUntilEvent GetNewPauseEvent()
	{
		return new EventSequence_PauseUntilEvent();
	}

	public override void Execute()
	{
		_executing = true;
		if (_continued)
		{
			Complete();
		}
	}

	public override void ContinueExecution()
	{
		_continued = true;
		if (_executing)
		{
			Complete();
		}
	}
}
