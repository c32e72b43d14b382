/*
 * Drives a crab on the toad tile grid. Start ties move and splash sounds to fixed frames of its
 * clip before the base setup runs, and the direction overrides choose which labelled animation
 * segment plays. Reaching the bottom sends the crab through its exit animation; after that it
 * leaves grid navigation, has its move counts reset and goes back to ToadsController's pool of
 * available crabs.
 */
using UnityEngine;
using System;
using pumpkin.display;

public class CrabController : ToadsTileMovementEntity {

	protected override void Start ()
	{
		Clip.addFrameScript(5, (a) => { ToadsAudioManager.PlayRandomCrabSplash(); });
		Clip.addFrameScript(8, (a) => { ToadsAudioManager.PlayRandomCrabMove(); });
		Clip.addFrameScript(16, (a) => { ToadsAudioManager.PlayRandomCrabMove(); });
		Clip.addFrameScript(56, (a) => { ToadsAudioManager.PlayRandomCrabMove(); });
		Clip.addFrameScript(67, (a) => { ToadsAudioManager.PlayRandomCrabMove(); });
		Clip.addFrameScript(79, (a) => { ToadsAudioManager.PlayRandomCrabMove(); });
		Clip.addFrameScript(84, (a) => { ToadsAudioManager.PlayRandomCrabSplash(); });
		
		base.Start ();
	}

	public override void PlayDownAnimation ()
	{
		GoToAndPlay ("move_down", "move_down_end", false);
	}

	public override void PlayUpAnimation ()
	{
		GoToAndPlay ("move_down", "move_down_end", false);
	}

	public override void PlayRightAnimation ()
	{
		GoToAndPlay ("move_right", "move_right_end", false);
	}

	/// <summary>
	/// Returning true reports the bottom hit as handled before the exit animation has run; the crab
	/// is removed only later, in PlayReturn's completion callback.
	/// </summary>
	public override bool HitBottom ()
	{
		PlayReturn ();
		return true;
	}

	public void PlayEmerge (System.Action callback) {
		GoToAndPlay ("emerge", "emerge_end", false, callback);
	}

	public void PlayReturn () {
		GoToAndPlay ("exit", "exit_end", false, () => { 
			ToadsTileMovementController.RemoveFromGridNavigation (this);
			ResetTileMoveCounts ();
			ToadsController.AddCrabToAvailable (this);
		});
	}
}
