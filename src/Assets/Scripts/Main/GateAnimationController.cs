using UnityEngine;
using System;
using pumpkin.display;
using pumpkin.events;

public class GateAnimationController : SortedEntityAnimationController
{
	// CONSTANTS /////////////////////////////////////////
	// these clip names are inside the flash movie
	private const string pegClipName = "peg_{0}";
	private const string holeClipName = "hole_{0}";
	// these are external frame labels
	private const string startFrameFormat = "peg{0}";
	private const string endFrameFormat = "peg{0}_end";
	private const string crashStartFrameName = "chain";
	private const string crashEndFrameName = "chain_end";

	// PROPERTIES //////////////////////////////////////
	private Action _savedAction;

	// if we get more than this many mistakes, we'll start
	// trying to display missing pegs/holes and we'll get
	// null ref exception because they don't exist anymore 
	private int _maxPegCount = 0;
	public int MaxPegCount
	{
		get {return _maxPegCount;}
		set
		{
			_maxPegCount = value;
			UpdatePegAndHoleDisplay();
		}
	}

	// PUBLIC METHODS //////////////////////////////////
	// go by clip name, since that's tied to internals of the swf
	public void UpdatePegAndHoleDisplay()
	{
		// hide any pegs or holes we don't need
		MovieClip rootClip = this.Clip;
		for(int i=4; i<=6; i++)
		{
			string pegClip = string.Format(pegClipName, i);
			MovieClip pegChild = rootClip.getChildByName<MovieClip>(pegClip);
			if(pegChild != null)
			{
				if(i >= _maxPegCount)
				{
					rootClip.removeChildInternal(pegChild);
				}
			}
			
			string holeClip = string.Format(holeClipName, i);
			MovieClip holeChild = rootClip.getChildByName<MovieClip>(holeClip);
			if(holeChild != null) 
			{
				if(i >= _maxPegCount)
				{
					rootClip.removeChildInternal(holeChild);
				}
			}
		}
	}
	
	public void PlayGateAnimation(int pegIndex, Action callback=null)
	{
		_savedAction = callback;
		
		string startFrame = string.Format(startFrameFormat, pegIndex+1);
		string endFrame = string.Format(endFrameFormat, pegIndex+1);
		GoToAndPlay(startFrame, endFrame, false, InternalCallback);
		
		// NOTE the animation doesn't always get to the end frames
		// specified - it may stop by the lion raising his hand first
		// there is NO way to know when this happens, so we must watch
		// each frame to see if the target animation part is done
		Clip.addEventListener(CEvent.ENTER_FRAME, OnEnterFrame);
	}

	public void PlayGateCrash(Action callback=null)
	{
		_savedAction = callback;
		GoToAndPlay(crashStartFrameName, crashEndFrameName, false, InternalCallback);
		
		// NOTE the animation doesn't always get to the end frames
		// specified - it may stop by the lion raising his hand first
		// there is NO way to know when this happens, so we must watch
		// each frame to see if the target animation part is done
		Clip.addEventListener(CEvent.ENTER_FRAME, OnEnterFrame);
	}
	
	// PRIVATE METHODS /////////////////////////////////
	private void InternalCallback()
	{
		Clip.removeEventListener(CEvent.ENTER_FRAME, OnEnterFrame);
		if(_savedAction != null)
		{
			_savedAction();
			_savedAction = null;
		}
	}

	public void OnEnterFrame(CEvent e)
	{
		UpdatePegAndHoleDisplay();
		if(!IsPlaying)
		{
			InternalCallback();
		}
	}
}
