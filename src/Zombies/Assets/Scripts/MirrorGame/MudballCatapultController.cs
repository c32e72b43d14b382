/*
 * Plays the catapult launch clips and the hop and launch animations synced to a Zoombini. The
 * Zoombini's foot value picks one of five animation sets. The set is loaded from
 * MudballWallController.Instance._customAnimations and run through CustomAnimationUpdate, which
 * receives the caller's callback.
 */
using UnityEngine;
using pumpkin.display;


public class MudballCatapultController : EntityAnimationController
{
    /*
     * Catapult Frames
     * Frames [0-2] should be the first catapult,
     * Frames [3-5] should be the second catapult,
     * Frames [6-8] should be the third catapult
     */

	private string[] _animationSetNames = new[] {"zmb_MudBallWall_wheels", 
		"zmb_MudBallWall_propeller", 
		"zmb_MudBallWall_spring", 
		"zmb_MudBallWall_shoes", 
		"zmb_MudBallWall_skates"};

	/// <summary>
	/// Nine labels in groups of three, one group per catapult; the index is a group base (0, 3 or
	/// 6) plus the boulder type, 0 to 2.
	/// </summary>
	private string[] _catapultAnimationNames = new[] {"catapult1_boulder1", 
		"catapult1_boulder2", 
		"catapult1_boulder3",

	    "catapult2_boulder1", 
		"catapult2_boulder2", 
		"catapult2_boulder3",

	    "catapult3_boulder1",
	    "catapult3_boulder2",
	    "catapult3_boulder3"};

	private const string HOP_ANIMATION_NAME = "hopToCatapult";
	private const string CATAPULT_ANIMATION_NAME = "catapult";

	private const int CATAPULT_ONE_INDEX   = 0;
	private const int CATAPULT_TWO_INDEX   = 3;
	private const int CATAPULT_THREE_INDEX = 6;

	protected override void Start()
	{
		base.Start();
		Clip.stop();
	}

	private string GetAnimationSetFromFoot(int footValue)
	{
		// The foot value indexes the five sets directly, so it must be 0 to 4; for example, 2
		// selects the spring set.
		return _animationSetNames[footValue];
	}

	private void PlayCatapultAnimation(int boulderType, int platform)
	{
		string catapultLabel = string.Empty;

		// Platforms map to the catapult groups in reverse: platform 0 uses the third group and
		// platform 2 the first. Platform 0 with boulder type 1 gives index 6 + 1 = 7,
		// "catapult3_boulder2".
		switch (platform)
		{
			case 0:	//First Catapult
				int firstCatapultIndex = CATAPULT_THREE_INDEX + boulderType;
				catapultLabel = _catapultAnimationNames[firstCatapultIndex];
				break;
			case 1:	//Middle Catapult
				int middleCatapult = CATAPULT_TWO_INDEX + boulderType;
				catapultLabel = _catapultAnimationNames[middleCatapult];
				break;
			case 2:	//Last Catapult
				int lastCatapultIndex = CATAPULT_ONE_INDEX + boulderType;
				catapultLabel = _catapultAnimationNames[lastCatapultIndex];
				break;
		}

		GoToAndPlay(catapultLabel, catapultLabel + "_end");
	}

	public void PlayCrossAnimation(ZoombiniController zc, System.Action callback)
	{
		// A fresh sync object per call, tied to this Zoombini's controller before its foot value
		// is read.
		CustomZoombiniAnimationSync animationObj = new CustomZoombiniAnimationSync();

		animationObj.SetSyncedZoombiniController(zc);
		int footValue = animationObj.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);

		animationObj.LoadDataForAnimation(animationSetName, HOP_ANIMATION_NAME, false, MudballWallController.Instance._customAnimations);

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(animationObj, 15, callback);
	}

	public void PlayLaunchAnimation(ZoombiniController zc, int boulderType, int platform, System.Action callback)
	{
		// The catapult clip starts first, then the Zoombini's launch animation runs alongside it.
		PlayCatapultAnimation(boulderType, platform);

		CustomZoombiniAnimationSync animationObj = new CustomZoombiniAnimationSync();

		animationObj.SetSyncedZoombiniController(zc);
		int footValue = animationObj.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);

		animationObj.LoadDataForAnimation(animationSetName, CATAPULT_ANIMATION_NAME, true, MudballWallController.Instance._customAnimations);

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(animationObj, 15, callback);
	}
}
