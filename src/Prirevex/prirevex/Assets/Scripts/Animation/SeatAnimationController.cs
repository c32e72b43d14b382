/*
 * Plays a seat's eject clip: PlayEjectAnimation runs from label "eject1", or "eject2" when
 * ejectRight is set, to that label plus "_end".
 */
using UnityEngine;

public class SeatAnimationController : SortedEntityAnimationController
{
	private const string defaultLabel = "default";
	private const string overLabel = "over";
	public const string ejectLabel = "eject";
	
	public void PlayEjectAnimation(bool ejectRight = false)
	{
		string theLabel = ejectLabel;
	
		if (ejectRight)
		{
			theLabel += "2";
		}
		else
		{
			theLabel += "1";
		}
		GoToAndPlay(theLabel, theLabel+"_end");
	}
	
}
