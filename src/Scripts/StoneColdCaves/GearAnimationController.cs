/*
 * Starts and stops a clip, rewinding to frame 0 when it stops on its last frame.
 */
using UnityEngine;

public class GearAnimationController : SortedEntityAnimationController
{
	public void BeginGearAnimation()
	{
		Clip.play();
	}
	
	public void EndGearAnimation()
	{
		Clip.stop();
		
		if (Clip.currentFrame == Clip.totalFrames - 1)
		{
			Clip.currentFrame = 0;
		}
	}
}
