/*
 * A list of named ZoombiniAnimation objects stored under one key in CustomZoombiniAnimations and
 * looked up by name.
 */
using System;
using UnityEngine;

[Serializable]
public class ZoombiniAnimationSet
{
	[SerializeField] private System.Collections.Generic.List<ZoombiniAnimation> _animations;

	public ZoombiniAnimationSet(string animationName)
	{
		_animations = new System.Collections.Generic.List<ZoombiniAnimation>();
	}
	
	public System.Collections.Generic.List<ZoombiniAnimation> Animations
	{
		get
		{
			return _animations;
		}
		set
		{
			_animations = value;
		}
	}
	
	public void AddAnimation(ZoombiniAnimation animation)
	{
		_animations.Add(animation);
	}
	
	public ZoombiniAnimation GetAnimation(string animationName)
	{
		// Linear search with case-sensitive string equality; returns the first match, or null when
		// nothing matches.
		foreach(ZoombiniAnimation animation in _animations)
		{
			if(animation.AnimationName.Equals(animationName))
			{
				return animation;
			}
		}
		return null;
	}
}
