/*
 * Crystal troll variant: it supplies intro, accept, reject and outro lists plus stomp, pathRoll
 * and bite names, and handles the trigger crossing. In reject mode the chain is: stomp, then
 * pathRoll while a fresh sync object drives the zoombini along its path clip, then a random reject
 * clip, and finally a move to a reject point chosen by path name. Each step starts from the
 * previous one's callback.
 */
using UnityEngine;
using System;

public class CavesCrystalAnimationController : CaveTrollAnimationController
{
	private string[] _intros = new string[]{"intro1", "intro2", "intro3", "intro4", "intro5"};
	private string[] _accepts = new string[]{"accept1", "accept2", "accept3", "accept4", "accept5", "accept6", "accept7", "accept8", "accept9", "accept10", "accept11"};
	private string[] _rejects = new string[]{"reject1", "reject2", "reject3", "reject4", "reject5", "reject6"};
	private string[] _outros = new string[]{"end1", "end2", "end3", "end4", "end5", "end6", "end7"};

	private string _stomp = "stomp";
	private string _pathRoll = "pathRoll";
	private string _bite = "bite";

	protected override string[]        Intros{get{return _intros;}}
	protected override string[]        Outros{get{return _outros;}}
	protected override string[]        Accepts{get{return _accepts;}}
	protected override string[]        Rejects{get{return _rejects;}}

	protected override string          Stomp{get{return _stomp;}}
	protected override string          PathRoll{get{return _pathRoll;}}
	protected override string          Bite{get{return _bite;}}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if(_rejecting)
		{
			PlayAnimation(Stomp, Stomp + "_end", TriggerRejectAnimations);
		}
		else
		{
			PlayRandomAcceptAnimation();
		}
		// Disabling after the first crossing gives one reaction for each EnableTriggerRegions
		// call.
		DisableTriggerRegions();
	}

	private void TriggerRejectAnimations()
	{
		string startFrame = PathRoll;
		string endFrame = PathRoll + "_end";
		PlayAnimation(startFrame, endFrame);
		// The zoombini's tween stops before the synced path clip takes it over.
		_zoombini.StopTweening();
		CustomZoombiniAnimationSync customSync = new CustomZoombiniAnimationSync();
		customSync.SetSyncedZoombiniController(_zoombini);
		customSync.SetAnimationController(_pathAnimationController);
		int footPosition = customSync.GetSyncedZoombiniFootValue();
		// The foot value indexes _animationSetNames, so 1 selects "zmb_StoneColdCaves_propeller";
		// only 0 to 4 are valid.
		string name = _animationSetNames[footPosition];
		customSync.SetAnimationBeginFrameName(_pathAnimationName);
		customSync.LoadDataForAnimation(name, _pathAnimationName, true, null);
		customSync.SyncAndPlay(RejectAnimationFinished);
	}

	private void RejectAnimationFinished()
	{
		PlayRandomRejectAnimation(SendZoombiniBackToGroup);
	}

	protected override void SendZoombiniBackToGroup()
	{
		// path3_2 goes to the lower-left reject point and path2_2 to the upper-left one; any other
		// path sends the zoombini back to the start through the base.
		if(String.Equals(_pathAnimationName, "path3_2"))
		{
			StoneColdCavesController.MoveZoombiniToLowerLeftRejectPoint(_zoombini);
		}
		else if(String.Equals(_pathAnimationName, "path2_2"))
		{
			StoneColdCavesController.MoveZoombiniToUpperLeftRejectPoint(_zoombini);
		}
		else
		{
			base.SendZoombiniBackToGroup();
		}
	}
}
