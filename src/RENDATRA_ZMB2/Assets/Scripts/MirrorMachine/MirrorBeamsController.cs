/*
 * Plays the mirror machine's beam sprite animations: a short face beam, and a larger effect that
 * runs three beam layers over the same frames, with a callback at a midpoint and another at the
 * end.
 */
using UnityEngine;
using System;

public class MirrorBeamsController : MonoBehaviour 
{
	[SerializeField] private SortedEntityAnimationController _faceBeamAnimation;
	[SerializeField] private SortedEntityAnimationController _platformBeam;
	[SerializeField] private SortedEntityAnimationController _overBeam;
	[SerializeField] private SortedEntityAnimationController _backgroundBeam;

	public void PlayFaceBeamAnimation(Action callback)
	{
		_faceBeamAnimation.GoToAndPlayByIndex(0, 14, false, callback);
	}

	public void PlayBigBeamAnimation(Action halfwayCallback, Action completeCallback)
	{
		//This is the pyramid opening
		int startFrame = 0;
		int endFrame = 31;
		int halfway = 25;

		// The frame-25 command calls halfwayCallback if there is one, then asks the platform beam
		// to drop that frame's command so it fires only once per play.
		_platformBeam.AddFrameCommand(delegate
		{
			if (halfwayCallback != null)
			{
				halfwayCallback();
			}

			_platformBeam.RemoveFrameCommand(halfway);
		}, halfway);
			
		_platformBeam.GoToAndPlayByIndex(startFrame, endFrame, false, completeCallback);
		_overBeam.GoToAndPlayByIndex(startFrame, endFrame, false, null);
		_backgroundBeam.GoToAndPlayByIndex(startFrame, endFrame, false, null);
	}

}
