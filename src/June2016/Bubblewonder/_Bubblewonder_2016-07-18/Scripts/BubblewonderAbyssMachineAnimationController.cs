/*
 * Plays the machine's "gridOn" clip for PlayPowerUp and its "bubbles" clip for
 * PlayBubbleAnimation, each running from its label to the same name with "_end".
 */
using UnityEngine;

public class BubblewonderAbyssMachineAnimationController : SortedEntityAnimationController
{
	private enum MachineAnimations
	{
		GridOn,
		Bubbles,
		Idle
	}
	private string[] _animationNames = new string[]{"gridOn", "bubbles", "idle"};

	public void PlayPowerUp()
	{
		string animationName = this._animationNames[0];
		this.GoToAndPlay(animationName, animationName + "_end", false, null);
	}

	public void PlayBubbleAnimation()
	{
		string animationName = this._animationNames[1];
		this.GoToAndPlay(animationName, animationName + "_end", false, null);
	}
}
