/*
 * Drives one door's clip. It picks a door type, shows that type's frame, and plays the open,
 * platform-retract and platform-extend sequences. A Zoombini falling through is played via
 * CustomZoombiniAnimationSync, using an item animation set chosen from the Zoombini's foot value
 * and an animation chosen by row. The "ouchEvent" listener added in Start plays a sound for the
 * Zoombini last passed to PlayZoombiniFallDown; RetractPlatform removes that listener.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

public class DoorAnimationController : SortedEntityAnimationController {
	
	// constants
	private const int MIN_DOOR_TYPE = 1;
	private const int MAX_DOOR_TYPE = 3;
	
	// frame labels
	private string closedFrame = "door{0}_reject";
	private string rejectFrame = "door{0}_reject";
	private string openFrame = "door{0}_open";
	private string platformExtendFrame = "platform{0}_extend";
	
	// item animation set names
	private string[] _animationSetNames = new string[]{"zmb_dimensia_wheels",
														"zmb_dimensia_propeller",
														"zmb_dimensia_spring",
														"zmb_dimensia_shoes",
														"zmb_dimensia_skates"};
	
	// local variables
	private int _doorType;
	private int _doorRow;
	private ZoombiniController _currentZoombini;
	
	// exposed editor variables
	public CustomZoombiniAnimationSync customZoombiniAnimationSync;
	
	// start
	protected override void Start () {
		base.Start();
		Clip.addEventListener("ouchEvent", OnOuch);
	}
	
	// ouch event
	private void OnOuch(CEvent e){
		ZoombiniSoundController.PlaySound(_currentZoombini, ZoombiniSound.Ouch);
	}
	
	// init appearance
	public void InitAppearance(int row, bool randomizeAppearance = true){
		_doorRow = row;
		if (randomizeAppearance){
			// Random.Range with integers excludes its upper bound, so the +1 gives door types 1
			// through 3.
			_doorType = Random.Range(MIN_DOOR_TYPE,MAX_DOOR_TYPE+1);
		}else{
			_doorType = 1;
		}
		string closeLabel = string.Format(closedFrame, _doorType);
		GoToAndStop(closeLabel);
	}
	
	// play zoombini fall down
	public void PlayZoombiniFallDown(ZoombiniController zc, bool doorIsOpened, System.Action callback = null){
		
		_currentZoombini = zc;
		
		customZoombiniAnimationSync.ClearSyncedZoombiniController();
		customZoombiniAnimationSync.SetSyncedZoombiniController(zc);
		int footValue = customZoombiniAnimationSync.GetSyncedZoombiniFootValue();
		string animSetName = GetAnimationSetFromFoot(footValue);
		// Rows are zero-based here, so row 0 selects "reject_row1".
		string animName = "reject_row"+(_doorRow+1);
		string beginFrame = string.Format(rejectFrame, _doorType);
		if (doorIsOpened){
			// An opened door uses type 0 labels such as "door0_reject", whatever type was picked
			// in InitAppearance.
			beginFrame = string.Format(rejectFrame, 0);	
		}
		customZoombiniAnimationSync.SetAnimationBeginFrameName(beginFrame);
		customZoombiniAnimationSync.LoadDataForAnimation(animSetName, animName, true);
		
		// The synced controller is cleared before the caller's callback runs, so the callback sees
		// no Zoombini still bound to the sync.
		customZoombiniAnimationSync.SyncAndPlay(()=>{
			customZoombiniAnimationSync.ClearSyncedZoombiniController();
			if (callback != null) callback();
		});
	}
	
	// retract platform
	public void RetractPlatform(bool doorIsOpened){
		
		// remove event listener
		Clip.removeEventListener("ouchEvent", OnOuch);
		
		string label = string.Format(rejectFrame, _doorType);
		if (doorIsOpened) {
			label = string.Format(rejectFrame, 0);
		}
		string endLabel = label+"_end";
		GoToAndPlay(label, endLabel);
	}
	
	// reextend platform
	public void ReextendPlatform(bool doorIsOpened){
		string label = string.Format(platformExtendFrame, _doorType);
		if (doorIsOpened) {
			label = string.Format(platformExtendFrame, 0);
		}
		string endLabel = label+"_end";
		GoToAndPlay(label, endLabel);
	}
	
	// get animation set
	private string GetAnimationSetFromFoot(int footValue){
		// The foot value indexes the five names directly, so it must be 0 to 4; any other value
		// throws IndexOutOfRangeException.
		return _animationSetNames[footValue];
	}
	
	// play door open
	public void PlayDoorOpen(System.Action callback = null){
		string label = string.Format(openFrame, _doorType);
		string endLabel = label+"_end";
		// Unlike the other sequences, this passes false and the caller's callback, which run once
		// the open sequence plays through.
		GoToAndPlay(label, endLabel, false, callback);
	}
}
