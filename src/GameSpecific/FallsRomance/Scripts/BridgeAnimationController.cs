/*
 * Drives the Allergic Cliffs bridge clip and the Zoombini animations tied to it. Peg animations
 * turn a face and a peg number from 1 to 6 into a labelled frame range. When the shared
 * _customZoombiniAnimationSync holds a Zoombini, a random failure animation plays through that
 * sync instead of the bridge range; the bridge face and the Zoombini's foot value choose it.
 * Crossing animations build a separate sync for each call and hand it to CustomAnimationUpdate,
 * which advances it at its default 15 fps and runs the callback once placement is final.
 */
using pumpkin.display;
using UnityEngine;
using pumpkin.events;
using System;

public class BridgeAnimationController : SortedEntityAnimationController
{
	public CustomZoombiniAnimationSync _customZoombiniAnimationSync;

	/// <summary>
	/// Indexed directly by the Zoombini foot value, so a foot value must be 0 to 4; foot 2 selects
	/// the spring set.
	/// </summary>
	string[] _animationSetNames = {
		"zmb_AllergicCliffs_wheels", 
		"zmb_AllergicCliffs_propeller",
		"zmb_AllergicCliffs_spring", 
		"zmb_AllergicCliffs_shoes",
		"zmb_AllergicCliffs_skates"};

	/// <summary>
	/// Indices 0 and 3 are the success crossings for bridges 1 and 2; 1 to 2 and 4 to 5 are each
	/// bridge's two failures, picked by adding a random 0 or 1 to 1 or 4.
	/// </summary>
	string[] _zoombiniBridgeAnimations = {
		"bridge1_success", 
		"bridge1_failure1", 
		"bridge1_failure2", 
		"bridge2_success", 
		"bridge2_failure1", 
		"bridge2_failure2"
	};

	private enum ZoombiniBridgeAnimations
	{
		Bridge1_Success,
		Bridge1_Failure1,
		Bridge1_Failure2,
		Bridge2_Success,
		Bridge2_Failure1,
		Bridge2_Failure2
	}

	/// <summary>
	/// Every value except None is the index of its label in _animationFrameLabels, so the two lists
	/// must keep the same order; face 1 pegs are 0 to 11, and Face2_Peg1 (12) is where
	/// PlayAnimation splits bridge 1 from bridge 2.
	/// </summary>
	private enum BridgeAnimationFrames
	{
		None = -1,
		Face1_Peg1,
		Face1_Peg1_End,
		Face1_Peg2,
		Face1_Peg2_End,
		Face1_Peg3,
		Face1_Peg3_End,
		Face1_Peg4,
		Face1_Peg4_End,
		Face1_Peg5,
		Face1_Peg5_End,
		Face1_Peg6,
		Face1_Peg6_End,
		Face2_Peg1,
		Face2_Peg1_End,
		Face2_Peg2,
		Face2_Peg2_End,
		Face2_Peg3,
		Face2_Peg3_End,
		Face2_Peg4,
		Face2_Peg4_End,
		Face2_Peg5,
		Face2_Peg5_End,
		Face2_Peg6,
		Face2_Peg6_End,
		Bridges_Collapse,
		Bridges_Collapse_End
	}
	
	string[] _animationFrameLabels = {
		"face1_peg1", 
		"face1_peg1_end",
		"face1_peg2",
		"face1_peg2_end",
		"face1_peg3",
		"face1_peg3_end",
		"face1_peg4",
		"face1_peg4_end",
		"face1_peg5",
		"face1_peg5_end",
		"face1_peg6",
		"face1_peg6_end",
		"face2_peg1",
		"face2_peg1_end",
		"face2_peg2",
		"face2_peg2_end",
		"face2_peg3",
		"face2_peg3_end",
		"face2_peg4",
		"face2_peg4_end",
		"face2_peg5",
		"face2_peg5_end",
		"face2_peg6",
		"face2_peg6_end",
		"bridges_collapse",
		"bridges_collapse_end"
	};

	/// <summary>
	/// Plays the range for peg 1 to 6 on face 1; any other number logs an error and plays nothing,
	/// so the callback never runs.
	/// </summary>
	public void PlayFace1PegAnimation(int pegNumber, System.Action callback = null)
	{
		switch (pegNumber)
		{
		case 1:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg1, BridgeAnimationFrames.Face1_Peg1_End, callback);
			break;
		case 2:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg2, BridgeAnimationFrames.Face1_Peg2_End, callback);
			break;
		case 3:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg3, BridgeAnimationFrames.Face1_Peg3_End, callback);
			break;
		case 4:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg4, BridgeAnimationFrames.Face1_Peg4_End, callback);
			break;
		case 5:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg5, BridgeAnimationFrames.Face1_Peg5_End, callback);
			break;
		case 6:
			PlayAnimation(BridgeAnimationFrames.Face1_Peg6, BridgeAnimationFrames.Face1_Peg6_End, callback);
			break;
		default:
			Debug.LogError("Cannot play animation, peg number " + pegNumber + " not found.");
			break;
		}
	}

	/// <summary>
	/// Face 2 counterpart, which leads to the bridge 2 failure animations when a Zoombini is
	/// synced.
	/// </summary>
	public void PlayFace2PegAnimation(int pegNumber, System.Action callback = null)
	{
		switch (pegNumber)
		{
		case 1:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg1, BridgeAnimationFrames.Face2_Peg1_End, callback);
			break;
		case 2:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg2, BridgeAnimationFrames.Face2_Peg2_End, callback);
			break;
		case 3:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg3, BridgeAnimationFrames.Face2_Peg3_End, callback);
			break;
		case 4:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg4, BridgeAnimationFrames.Face2_Peg4_End, callback);
			break;
		case 5:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg5, BridgeAnimationFrames.Face2_Peg5_End, callback);
			break;
		case 6:
			PlayAnimation(BridgeAnimationFrames.Face2_Peg6, BridgeAnimationFrames.Face2_Peg6_End, callback);
			break;
		default:
			Debug.LogError("Cannot play animation, peg number " + pegNumber + " not found.");
			break;
		}
	}

	/// <summary>
	/// Uses a new sync rather than the shared field, so the Zoombini synced for peg animations is
	/// left alone; plays bridge2_success (index 3) from the set for this Zoombini's feet.
	/// </summary>
	public void PlayUpperBridgeZoombiniCrossAnimation(ZoombiniController zc, System.Action callback)
	{
		CustomZoombiniAnimationSync tempSync = new CustomZoombiniAnimationSync();
		tempSync.SetSyncedZoombiniController(zc);
		int footValue = tempSync.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);
		tempSync.LoadDataForAnimation(animationSetName, _zoombiniBridgeAnimations [3], false);
		CustomAnimationUpdate.StartCustomAnimationUpdateObject(tempSync, callback: callback);
	}

	/// <summary>
	/// Same as the upper crossing but plays bridge1_success (index 0).
	/// </summary>
	public void PlayLowerBridgeZoombiniCrossAnimation(ZoombiniController zc, System.Action callback)
	{
		CustomZoombiniAnimationSync tempSync = new CustomZoombiniAnimationSync();
		tempSync.SetSyncedZoombiniController(zc);
		int footValue = tempSync.GetSyncedZoombiniFootValue();
		string animationSetName = GetAnimationSetFromFoot(footValue);
		tempSync.LoadDataForAnimation(animationSetName, _zoombiniBridgeAnimations [0], false);
		CustomAnimationUpdate.StartCustomAnimationUpdateObject(tempSync, callback: callback);
	}

	/// <summary>
	/// Clears the shared sync's Zoombini before playing; PlayAnimation plays the bridge's own
	/// collapse range only when the sync reports a foot value of -1.
	/// </summary>
	public void PlayBridgesCollapseAnimation(System.Action callback = null)
	{
		ClearSyncedZoombini();
		PlayAnimation(BridgeAnimationFrames.Bridges_Collapse, BridgeAnimationFrames.Bridges_Collapse_End, callback);
	}

	public void SyncZoombiniToBridge(ZoombiniController zc)
	{
		_customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
	}

	public void SetSyncAnimationName(string frameName)
	{
		_customZoombiniAnimationSync.SetAnimationBeginFrameName(frameName);
	}

	public void ClearSyncedZoombini()
	{
		_customZoombiniAnimationSync.ClearSyncedZoombiniController();
	}

	/// <summary>
	/// Sets the begin label on the shared sync, then branches on its foot value. With a synced
	/// Zoombini the end label is not used: Random.Range(0, 2) returns 0 or 1, so a face 2 start
	/// with 1 loads index 5, bridge2_failure2. With -1 the clip plays the labelled range once, and
	/// GoToAndPlay ignores a range already being tracked.
	/// </summary>
	private void PlayAnimation(BridgeAnimationFrames startFrame, BridgeAnimationFrames endFrame = BridgeAnimationFrames.None, System.Action callback = null)
	{
		string beginFrameLabel = _animationFrameLabels [(int)startFrame];
		string endFrameLabel = null;
		if (endFrame != BridgeAnimationFrames.None)
		{		
			endFrameLabel = _animationFrameLabels [(int)endFrame];
		}
		SetSyncAnimationName(beginFrameLabel);
		int zoombiniFootValue = _customZoombiniAnimationSync.GetSyncedZoombiniFootValue();
		if (zoombiniFootValue != -1)
		{
			string animationSetName = GetAnimationSetFromFoot(zoombiniFootValue);
			int random = UnityEngine.Random.Range(0, 2);
			if ((int)startFrame < (int)BridgeAnimationFrames.Face2_Peg1)
			{
				string bridge1FailureAnimationName = _zoombiniBridgeAnimations[1 + random];
				_customZoombiniAnimationSync.LoadDataForAnimation(animationSetName, bridge1FailureAnimationName, false);
				_customZoombiniAnimationSync.SyncAndPlay(callback);
			}
			else
			{
				string bridge2FailureAnimationName = _zoombiniBridgeAnimations[4 + random];
				_customZoombiniAnimationSync.LoadDataForAnimation(animationSetName, bridge2FailureAnimationName, false);
				_customZoombiniAnimationSync.SyncAndPlay(callback);
			}
		}
		else
		{
			GoToAndPlay(beginFrameLabel, endFrameLabel, false, callback);
		}
	}

	/// <summary>
	/// Jumps to a labelled frame and stops, clearing the tracked range so no completion callback
	/// fires.
	/// </summary>
	private void GotoFrame(BridgeAnimationFrames frame)
	{
		string frameLabel = _animationFrameLabels[(int)frame];
		GoToAndStop(frameLabel);
	}

	private string GetAnimationSetFromFoot(int footValue)
	{
		return _animationSetNames[footValue];
	}
}
