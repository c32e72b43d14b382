/*
 * One named animation: an ordered list of ZoombiniAnimationFrame records that the sync classes
 * read by index, with frame 0 as the starting pose.
 */
using System;
using UnityEngine;

[Serializable]
public class ZoombiniAnimation
{
	[SerializeField] private string _animationName;
	[SerializeField] private System.Collections.Generic.List<ZoombiniAnimationFrame> _frames;

	public ZoombiniAnimation(string animationName)
	{
		_animationName = animationName;
		_frames = new System.Collections.Generic.List<ZoombiniAnimationFrame>();
	}
	
	public string AnimationName
	{
		get
		{
			return _animationName;
		}
		set
		{
			_animationName = value;
		}
	}
	
	public System.Collections.Generic.List<ZoombiniAnimationFrame> Frames
	{
		get
		{
			return _frames;
		}
		set
		{
			_frames = value;
		}
	}
	
	public void AddFrame(ZoombiniAnimationFrame frame)
	{
		// Frames are kept in the order they are added, and the sync classes read them in that
		// order.
		_frames.Add(frame);
	}
}
