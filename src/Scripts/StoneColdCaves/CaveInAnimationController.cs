/*
 * Drives a two-clip cave-in sequence. A one-shot warning clip plays first. The main clip's
 * completion callback freezes it on its end frame, plays the losing narration and re-enables the
 * HUD arrow.
 */
using UnityEngine;

public class CaveInAnimationController : SortedEntityAnimationController
{
	string[] animations = new string[] {"small_rocks", "boulders"};

	protected override void Start () 
	{
		base.Start();
	}
	
	public void PlayWarning()
	{
		GoToAndPlay( animations[0], animations[0] + "_end", false );
	}
	
	public void PlayCaveIn()
	{
		GoToAndPlay( animations[1], animations[1] + "_end", false, CaveInFinished );
	}

	private void CaveInFinished()
	{
		GoToAndStop( animations[1] + "_end" );
        
        MainController.Instance.PlayNarratorLose(Module.StoneColdCaves);
		HUDController.Instance.EnableArrow(true);
	}
}
