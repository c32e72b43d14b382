/*
 * Plays the arm swing: the clip's "SplatArmLanded" event calls the splat callback mid-swing, and
 * the finished callback runs when the swing reaches its end label.
 */
using System;
using UnityEngine;
using pumpkin.events;

public class MudballSplatArmController : SortedEntityAnimationController
{
	private const string SPLAT_ARM_LABEL = "splat_arm_move";
	private Action _callback;
	
	protected override void Start ()
	{
		base.Start();		
		// Registered once in Start, so it serves every later PlaySplatAnimation.
		Clip.addEventListener("SplatArmLanded", SplatArmLanded);
	}
	
	private void SplatArmLanded(CEvent evt)
	{
		Action temp = _callback;
		_callback = null;
		temp();
	}

	public void PlaySplatAnimation( Action splatCallback, Action finishedCallback = null)
	{
		_callback = splatCallback;
		GoToAndPlay(SPLAT_ARM_LABEL, "splat_arm_move_end", false, finishedCallback);
	}
}
