/*
 * Plays the lion's paw-lift clip once, from pawLift to pawLift_end without looping, and runs the
 * optional callback when it ends.
 */
using UnityEngine;
using System;
using pumpkin.display;
using pumpkin.events;

public class LionAnimationController : SortedEntityAnimationController
{
	private const string animStartFrame = "pawLift";
	private const string animEndFrame = "pawLift_end";
	
	// PUBLIC METHODS //////////////////////////////////

	public void PlayEndSequence(Action callback=null)
	{
		GoToAndPlay(animStartFrame, animEndFrame, false, callback);
	}
}
