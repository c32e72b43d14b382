/*
 * Plays show and hide clips for one hoop sprite, choosing the clip by the hoop's direction and,
 * for right-facing hoops, by its opacity. Clip names come from a string table ordered like the
 * private animation enum, and each clip needs a matching label with "_end" appended where it
 * stops. On Start the hoop jumps to the end of its hide clip, so it stays hidden until ShowHoop
 * runs.
 */
using System;
using UnityEngine;

public class BubblewonderAbyssHoopAnimationController : SortedEntityAnimationController
{
	public enum HoopDirection
	{
		Up,
		Right
	}
	public enum HoopOpacity
	{
		Full,
		Faded
	}
	private enum HoopAnimations
	{
		Show_Right,
		Hide_Right,
		Show_Right_Mask,
		Show_Up,
		Hide_Up,
		Show_Right_Underneath,
		Hide_Right_Underneath
	}
	private const float HIDDEN_TRANSPARENCY_VALUE = 0.313f;
	public BubblewonderAbyssHoopAnimationController.HoopDirection _direction;
	public BubblewonderAbyssHoopAnimationController.HoopOpacity _opacity;
	/// <summary>
	/// Entries line up with HoopAnimations by position: for example, index 3 (Show_Up) is "show"
	/// and index 6 (Hide_Right_Underneath) is "hide_right_underneath".
	/// </summary>
	private string[] _animationClipNames = new string[]{"show_right", "hide_right", "show_right_mask", "show", "hide", "show_right_underneath", "hide_right_underneath"};

	protected override void Start()
	{
		base.Start();
		string hideAnimationName = string.Empty;
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Up)
		{
			hideAnimationName = this._animationClipNames[4];
		}
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Right)
		{
			// Faded right-facing hoops use the underneath variant of each clip.
			if (this._opacity == BubblewonderAbyssHoopAnimationController.HoopOpacity.Full)
			{
				hideAnimationName = this._animationClipNames[1];
			}
			else
			{
				hideAnimationName = this._animationClipNames[6];
			}
		}
		this.GoToAndStop(hideAnimationName + "_end");
	}

	private void SetStartAnimation()
	{
	}

	public void ShowHoop(Action callback)
	{
		string animationName = string.Empty;
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Up)
		{
			animationName = this._animationClipNames[3];
		}
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Right)
		{
			if (this._opacity == BubblewonderAbyssHoopAnimationController.HoopOpacity.Full)
			{
				animationName = this._animationClipNames[0];
			}
			else
			{
				animationName = this._animationClipNames[5];
			}
		}
		this.GoToAndPlay(animationName, animationName + "_end", false, callback);
	}

	/// <summary>
	/// Only right-facing hoops have a mask clip; up-facing hoops ignore the call.
	/// </summary>
	public void ShowHoopMask()
	{
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Right)
		{
			string animationName = this._animationClipNames[2];
			this.GoToAndPlay(animationName, animationName + "_end", false, null);
		}
	}

	public void HideHoop(Action callback)
	{
		string animationName = string.Empty;
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Up)
		{
			animationName = this._animationClipNames[4];
		}
		if (this._direction == BubblewonderAbyssHoopAnimationController.HoopDirection.Right)
		{
			if (this._opacity == BubblewonderAbyssHoopAnimationController.HoopOpacity.Full)
			{
				animationName = this._animationClipNames[1];
			}
			else
			{
				animationName = this._animationClipNames[6];
			}
		}
		this.GoToAndPlay(animationName, animationName + "_end", false, callback);
	}
}
