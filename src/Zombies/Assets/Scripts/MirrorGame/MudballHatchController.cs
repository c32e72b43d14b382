/*
 * Plays one of five hatch clips, chosen by index 0 to 4 from left to right, and fires the cannon
 * sound on each call; the clip starts stopped.
 */
using UnityEngine;

public class MudballHatchController : SortedEntityAnimationController
{
	private string[] _frameLabels = new string[]
									{
										"hatch1",	//Left
										"hatch2",	//Left Center
										"hatch3",	//Center
										"hatch4",	//Right Center
										"hatch5"	//Right
									};

	private const string HATCH_FIRE_SOUND = "swf/MudballWall/audio/NETplateaucannon";
	
	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		Clip.stop();
	}
	
	public void PlayHatchAnimation(int hatch)
	{
		string label = _frameLabels[hatch];
		GoToAndPlay(label, label + "_end");
		SecondaryAudioController.PlayResource(HATCH_FIRE_SOUND);
	}
}
