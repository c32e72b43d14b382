/*
 * Plays an animation between two named frames. The step completes, after running the callback,
 * when the action frame is reached, or at the end of the range if there is no separate action
 * frame.
 */
using System;

public class EventSequence_PlayMovieClipRange : EventSequence_Base
{
	public EntityAnimationController animationController;
	public string startFrameName;
	public string endFrameName;
	public string actionFrameName;
	private Action _callback;
	private bool _fired;

	public static EventSequence_PlayMovieClipRange GetNewPlayMovieClipRange()
	{
		return new EventSequence_PlayMovieClipRange();
	}

	public void SetCallback(Action callback)
	{
		_callback = callback;
	}

	public override void Execute()
	{
		_fired = false;
		// No separate action frame is set, so the end-of-range callback does the completing
		// instead of a frame command.
		if (string.IsNullOrEmpty(actionFrameName) || actionFrameName == endFrameName)
		{
			animationController.GoToAndPlay(startFrameName, endFrameName, false, ActionFrameReached);
			return;
		}
		animationController.AddFrameCommand(ActionFrameReached, animationController.GetIndexOfFrameName(actionFrameName));
		animationController.GoToAndPlay(startFrameName, endFrameName);
	}

	private void ActionFrameReached()
	{
		// Keeps the callback from running twice if the frame is reached again.
		if (_fired)
		{
			return;
		}
		_fired = true;
		if (_callback != null)
		{
			_callback();
		}
		Complete();
	}
}
