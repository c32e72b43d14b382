/*
 * Tests EventSequencer queues driven frame by frame through EngineLoop with a fixed step of 0.1
 * seconds. Each test builds items from their GetNew factory methods, queues them, starts the queue
 * and checks a shared string log after set numbers of frames, so each check pins down how many
 * frames an item takes to finish. The world is reset before and after every test, so clips and
 * sequencers do not carry over between tests. Actions, time delays, pauses until an event, movie
 * clip ranges, multi-actions, nested sequencers and destruction are covered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventSequencerTests : IDisposable
{
	const float DT = 0.1f;

	public EventSequencerTests()
	{
		EngineLoop.ResetWorld();
	}

	public void Dispose()
	{
		EngineLoop.ResetWorld();
	}

	/// <summary>
	/// Builds an action that appends its entry to the log when executed; the order of entries
	/// records the order in which the queue ran them.
	/// </summary>
	static EventSequence_Action Log(List<string> log, string entry)
	{
		EventSequence_Action action = EventSequence_Action.GetNewAction();
		action.name = entry;
		action.actionToExecute = delegate() { log.Add(entry); };
		return action;
	}

	/// <summary>
	/// A clip object needs its MovieClipBehaviour before the EntityAnimationController; the tests
	/// run one frame after creating clips and before driving them.
	/// </summary>
	static EntityAnimationController NewClip(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MovieClipBehaviour>();
		return go.AddComponent<EntityAnimationController>();
	}

	[Fact]
	public void RunsActionDelayPauseAndClipRangeInOrderOnTheFrameLoop()
	{
		EntityAnimationController troll = NewClip("Troll");
		EngineLoop.RunFrame(DT);
		List<string> log = new List<string>();

		EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
		delay.delay = 0.5f;
		EventSequence_PauseUntilEvent pause = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		EventSequence_PlayMovieClipRange clip = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		clip.animationController = troll;
		clip.startFrameName = "intro1";
		clip.endFrameName = "intro1_end";
		clip.actionFrameName = "intro1_end";
		clip.SetCallback(delegate() { log.Add("clip callback"); });

		EventSequencer sequencer = EventSequencer.GetNewSequencer();
		sequencer.AddDataToQueue(Log(log, "first"));
		sequencer.AddDataToQueue(delay);
		sequencer.AddDataToQueue(Log(log, "after delay"));
		sequencer.AddDataToQueue(pause);
		sequencer.AddDataToQueue(Log(log, "after pause"));
		sequencer.AddDataToQueue(clip);
		sequencer.AddDataToQueue(Log(log, "after clip"));
		sequencer.StartQueue();
		// The first action runs inside StartQueue itself; the delay then holds the rest of the
		// queue.
		Assert.Equal(new[] { "first" }, log);

		// With the time scale at zero, ten frames add nothing to the 0.5 s delay; at scale 1, four
		// frames (0.4 s) fall short and six (0.6 s) pass it.
		Time.timeScale = 0f;
		EngineLoop.RunFrames(10, DT);
		Time.timeScale = 1f;
		EngineLoop.RunFrames(4, DT);
		Assert.Equal(new[] { "first" }, log);
		EngineLoop.RunFrames(2, DT);
		Assert.Equal(new[] { "first", "after delay" }, log);

		// Starting the queue again while it waits on the pause does not skip the pause.
		sequencer.StartQueue();
		EngineLoop.RunFrames(20, DT);
		Assert.Equal(new[] { "first", "after delay" }, log);

		// ContinueExecution resumes the queue in the same call: "after pause" is logged and the
		// clip starts on its intro1 frame at once.
		pause.ContinueExecution();
		Assert.Equal(new[] { "first", "after delay", "after pause" }, log);
		int start = troll.GetIndexOfFrameName("intro1");
		Assert.Equal(start, troll.Clip.currentFrame);
		Assert.True(troll.IsPlaying);

		// After eight frames the clip is still playing; by eleven it stops on intro1_end, with its
		// callback logged before the next action.
		EngineLoop.RunFrames(8, DT);
		Assert.Equal(3, log.Count);
		EngineLoop.RunFrames(3, DT);
		Assert.Equal(new[] { "first", "after delay", "after pause", "clip callback", "after clip" }, log);
		Assert.Equal(troll.GetIndexOfFrameName("intro1_end"), troll.Clip.currentFrame);
		Assert.False(troll.IsPlaying);
	}

	[Fact]
	public void PauseContinuedBeforeTheQueueReachesItDoesNotBlock()
	{
		List<string> log = new List<string>();
		EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
		delay.delay = 0.3f;
		EventSequence_PauseUntilEvent pause = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		EventSequencer sequencer = EventSequencer.GetNewSequencer();
		sequencer.AddDataToQueue(delay);
		sequencer.AddDataToQueue(pause);
		sequencer.AddDataToQueue(Log(log, "after pause"));
		sequencer.StartQueue();

		// A pause continued early is remembered: one frame (0.1 s) is short of the 0.3 s delay,
		// and by five frames the queue has passed both the delay and the pause.
		pause.ContinueExecution();
		EngineLoop.RunFrame(DT);
		Assert.Empty(log);
		EngineLoop.RunFrames(4, DT);
		Assert.Equal(new[] { "after pause" }, log);
	}

	[Fact]
	public void MultiActionRunsEveryActionAtOnceAndAnAppendedSequenceRunsAfterwards()
	{
		EntityAnimationController troll = NewClip("Troll");
		EntityAnimationController pizza = NewClip("Pizza");
		EngineLoop.RunFrame(DT);
		List<string> log = new List<string>();

		EventSequencer punch = EventSequencer.GetNewSequencer();
		EventSequence_PlayMovieClipRange trollEat = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		trollEat.animationController = troll;
		trollEat.startFrameName = "eat";
		trollEat.endFrameName = "eat_end";
		trollEat.actionFrameName = "eat_end";
		EventSequence_PlayMovieClipRange pizzaEat = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		pizzaEat.animationController = pizza;
		pizzaEat.startFrameName = "eat";
		pizzaEat.endFrameName = "eat_end";
		pizzaEat.actionFrameName = "eat_end";
		EventSequence_PauseUntilEvent untilEaten = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		// The pizza clip's callback releases untilEaten, so punch ends only when that clip reaches
		// its end frame.
		pizzaEat.SetCallback(untilEaten.ContinueExecution);
		EventSequence_MultiAction both = EventSequence_MultiAction.GetNewMultiAction();
		// Both Execute calls run when the multi-action runs, so both clips are playing right after
		// start.
		both.AddAction(trollEat.Execute);
		both.AddAction(pizzaEat.Execute);
		punch.AddDataToQueue(both);
		punch.AddDataToQueue(untilEaten);

		EventSequencer main = EventSequencer.GetNewSequencer();
		main.AddDataToQueue(Log(log, "before"));
		// The nested sequencer runs in place, so "after" waits until punch has finished.
		main.AddSequenceToSequencer(punch);
		main.AddDataAndStart(Log(log, "after"));
		Assert.Equal(new[] { "before" }, log);
		Assert.True(troll.IsPlaying);
		Assert.True(pizza.IsPlaying);

		EngineLoop.RunFrames(12, DT);
		Assert.Equal(new[] { "before", "after" }, log);
		// Unity objects compare equal to null once destroyed, so a finished nested sequencer is
		// gone.
		Assert.True(punch == null);

		// On a sequencer that has run out, AddDataAndStart runs the new item at once.
		main.AddDataAndStart(Log(log, "later"));
		Assert.Equal(new[] { "before", "after", "later" }, log);

		EventSequence_PauseUntilEvent never = EventSequence_PauseUntilEvent.GetNewPauseEvent();
		main.AddDataToQueue(never);
		main.AddDataToQueue(Log(log, "skipped"));
		main.StartQueue();
		// Destroyed while waiting on a pause, the sequencer runs nothing more, even after that
		// pause is continued.
		main.DestroySequencer();
		never.ContinueExecution();
		EngineLoop.RunFrame(DT);
		Assert.Equal(3, log.Count);
		Assert.True(main == null);
	}
}
