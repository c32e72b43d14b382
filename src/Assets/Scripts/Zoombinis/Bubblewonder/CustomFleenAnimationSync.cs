/*
 * Drives a fleen's transform and its body part sprites from recorded frame data, in one of two
 * ways. LoadDataForAnimation picks a ZoombiniAnimation from a CustomZoombiniAnimations asset and
 * records the object's local position as the origin. It also turns the begin and end frame names
 * into indices on the EntityAnimationController. SyncAndPlay then attaches one command per data
 * frame to the controller's timeline and starts it. ManualAdvance instead steps through the frames
 * one per call, with UpdateForLerp and FinalizePlacement easing between them. Set the synced fleen
 * or GameObject, the animation controller and the begin frame name before LoadDataForAnimation,
 * and call it before either playback path.
 */
using UnityEngine;
using System;

[Serializable]
public class CustomFleenAnimationSync : CustomAnimationSync
{
	[SerializeField] private string _animationBeginFrameName = string.Empty;
	[SerializeField] private string _animationEndFrameName = string.Empty;
	[SerializeField] private bool _looping = false;
	[SerializeField] private EntityAnimationController _animationController = null;
	[SerializeField] private FleenController _fleenToControl = null;
	[SerializeField] private GameObject _gameObjectToControl = null;
	[SerializeField] private int _frameOffset = 0;
	[SerializeField] private ZoombiniAnimation _frameDataStream = null;
	[SerializeField] private int _currentFrame = 0;
	[SerializeField] private Vector3 _animationStartOffset = Vector3.zero;

	//lerp values
	private float lastTime = 0f;
	private float lastDeltaTime = 0f;
	
	private Vector3 lastPosition = Vector3.zero;
	private Vector3 lastRotation = Vector3.zero;
	private Vector3 nextPosition = Vector3.zero;
	private Vector3 nextRotation = Vector3.zero;
	
	private int controllersAnimationEndFrame = 0;
	
	public override void ClearSyncedZoombiniController()
	{
		_fleenToControl = null;
		_gameObjectToControl = null;
	}
	
	public void SetSyncedFleenController (FleenController zc)
	{
		_fleenToControl = zc;
		SetSyncedGameObject (zc.gameObject);
	}
	
	public override void SetSyncedGameObject (GameObject go)
	{
		_gameObjectToControl = go;
	}
	
	/// <summary>
	/// endName is not read here, so the end frame name is always the begin name with "_end"
	/// appended: "walk" gives "walk_end".
	/// </summary>
	public override void SetAnimationBeginFrameName (string name, string endName = null)
	{
		_animationBeginFrameName = name;
		_animationEndFrameName = _animationBeginFrameName + "_end";
	}

	public override void SetAnimationController(EntityAnimationController animationController)
	{
		_animationController = animationController;
	}

	/// <summary>
	/// Returns the feet value from the synced fleen's data, or -1 when no fleen is synced.
	/// </summary>
	public int GetSyncedFleenFootValue()
	{
		if(_fleenToControl != null)
		{
			return _fleenToControl.Data.feet;
		}
		return -1;
	}

	public void LoadDataForAnimation(CustomZoombiniAnimations animationData, string animationSetName, string animationName, bool offsetByFirstFrame = false)
	{
		//retrieve the selected animations, body part by body part (i.e. arms animation data, head animation data, etc)
		ZoombiniAnimationSet animationSet = animationData.GetAnimationSet(animationSetName);
		//retrieve the selected animation (arms_flailing, arms_posed, etc)
		_frameDataStream = animationSet.GetAnimation(animationName);
		
		
		// The object's current local position becomes the origin that each frame's X is added to
		// and Y is subtracted from.
		_animationStartOffset = _gameObjectToControl.transform.localPosition;
		
		if(offsetByFirstFrame)
		{
			// Shifts the origin so frame 0 lands on the starting position. From (5, 2), with frame
			// 0 at X 3 and Y 4, the origin becomes (2, 6), and frame 0 maps back to (2+3, 6-4) =
			// (5, 2).
			_animationStartOffset -= new Vector3(_frameDataStream.Frames[0].X,-_frameDataStream.Frames[0].Y,0);
		}
		
		_frameOffset = 0;
		controllersAnimationEndFrame = 0;
		// Without a controller the offset and the end index stay 0, so data frames map to
		// controller frames from index 0 and no end bound applies.
		if(_animationController != null)
		{
			_frameOffset = _animationController.GetIndexOfFrameName(_animationBeginFrameName);
			controllersAnimationEndFrame = _animationController.GetIndexOfFrameName(_animationEndFrameName);
		}
		
		//store the first frame position as the start (lerping off of this)
		ZoombiniAnimationFrame frameData = _frameDataStream.Frames[0];
		
		//calculate rotation
		float rot = frameData.Rotate;
		if(rot <= 0)
		{
			rot = 360+frameData.Rotate;
		}
		// The stored angle is 360 minus Rotate, which equals -Rotate modulo 360 and so matches the
		// sign SyncAndPlay uses: Rotate 30 gives 330, the same as -30.
		rot = (360 - frameData.Rotate);
		
		//Update and store next position and rotation
		nextPosition = new Vector3(_animationStartOffset.x + frameData.X, _animationStartOffset.y - frameData.Y, _gameObjectToControl.transform.localPosition.z);
		nextRotation = new Vector3(0,0,rot);
	}

	
	public override void SyncAndPlay(Action callback = null)
	{
		for(int i = 0; i < _frameDataStream.Frames.Count; i++)
		{
			//Frame data contains all the info
			ZoombiniAnimationFrame frameData = _frameDataStream.Frames[i];
			// Data frame numbers start at 1. Data frame 1, with the begin frame at controller
			// index 40, is scheduled on controller frame 40.
			int startingFrame = (frameData.Frame - 1);
			int workingFrame = startingFrame + _frameOffset;

			// An end index of 0 means no bound. Otherwise the loop stops at the first data frame
			// past the end frame, and no later data frame is scheduled.
			if(controllersAnimationEndFrame != 0 && workingFrame > controllersAnimationEndFrame)
			{
				break;
			}

			// frameData and workingFrame are declared inside the loop body, so each delegate
			// captures the values of its own frame.
			Action action = delegate{


				int subskelIndex = frameData.Subframe; //subskeleterinterpolator is based on value starting at 0
				
				lastPosition = _gameObjectToControl.transform.localPosition;

				_gameObjectToControl.transform.localPosition = new Vector3(_animationStartOffset.x + frameData.X, _animationStartOffset.y - frameData.Y, _gameObjectToControl.transform.localPosition.z);
				_gameObjectToControl.transform.localEulerAngles = new Vector3(0, 0, -frameData.Rotate);
				
				UpdateSubframesForFleenBody(subskelIndex);
				
				//Audio
				PlayFrameAudio(frameData.Audio);
				
				// After running, the command asks the controller to remove what is registered for
				// its frame.
				_animationController.RemoveFrameCommand(workingFrame);
			};            
			_animationController.AddFrameCommand(action, workingFrame);

		}
		// The caller's callback and the looping flag go straight to the controller's GoToAndPlay
		// over the begin-to-end range.
		_animationController.GoToAndPlay(_animationBeginFrameName, _animationEndFrameName, _looping, callback);
	}
	
	/// <summary>
	/// Requires _currentFrame to be below the frame count. Returns true once the last frame has
	/// been used; any further call would index past the list.
	/// </summary>
	public override bool ManualAdvance(bool willLerp)
	{
		//get current frame data
		ZoombiniAnimationFrame frameData = _frameDataStream.Frames[_currentFrame];
		//finish setting data from last frame
		FinalizePlacement();
		
		//setup dems lerp data
		lastDeltaTime = Time.time - lastTime;
		// lastDeltaTime, set just above, is the gap between this call and the previous one, so the
		// next ease takes as long as the last step did: calls 0.1 s apart give a 0.1 s ease.
		lastTime = Time.time;
		
		int subskeleterinterpolatorIndex = frameData.Subframe;
		
		//calculate rotation
		float rot = frameData.Rotate;
		if(rot <= 0)
		{
			rot = 360+frameData.Rotate;
		}
		rot = (360 - frameData.Rotate);
		
		// With lerping, only the targets are stored and UpdateForLerp moves the object. Without
		// it, the object snaps to the frame at once and the stored targets are left unchanged.
		if(willLerp)
		{
			lastPosition = _gameObjectToControl.transform.localPosition;
			lastRotation = _gameObjectToControl.transform.localEulerAngles;
			nextPosition = new Vector3(_animationStartOffset.x + frameData.X, _animationStartOffset.y - frameData.Y, _gameObjectToControl.transform.localPosition.z);
			nextRotation = new Vector3(0,0,rot);
		}
		else
		{
			lastPosition = _gameObjectToControl.gameObject.transform.localPosition;
			_gameObjectToControl.transform.localPosition = new Vector3(_animationStartOffset.x + frameData.X, _animationStartOffset.y - frameData.Y, _gameObjectToControl.transform.localPosition.z);
			_gameObjectToControl.transform.localEulerAngles = new Vector3(0, 0, rot);
		}
		
		UpdateSubframesForFleenBody(subskeleterinterpolatorIndex);
		
		//Audio
		PlayFrameAudio(frameData.Audio);
		
		_currentFrame++;
		return _currentFrame  >= _frameDataStream.Frames.Count;
	}
	
	//Update subframeskeletons for body (same for all animations)
	public override void UpdateSubframesForFleenBody(int subframeNumber)
	{
		// Without a synced fleen, nothing is oriented or posed.
		if (_fleenToControl == null)
		{
			return;
		}

		// Facing follows horizontal movement since lastPosition was taken: a lower x faces left,
		// and a higher or equal x faces right.
		if(_fleenToControl.gameObject.transform.localPosition.x - lastPosition.x < 0){
			_fleenToControl.SetOrientation(Orient.LEFT);
		}else{
			_fleenToControl.SetOrientation(Orient.RIGHT);
		}

		_fleenToControl.BodyController.SetFrameAndStop(subframeNumber);
		_fleenToControl.EyesController.SetFrameAndStop(subframeNumber);
		_fleenToControl.NoseController.SetFrameAndStop(subframeNumber);
		_fleenToControl.HairController.SetFrameAndStop(subframeNumber);
		_fleenToControl.FootBackController.SetFrameAndStop(subframeNumber);
		_fleenToControl.FootFrontController.SetFrameAndStop(subframeNumber);
		_fleenToControl.NoseBehindController.SetFrameAndStop(subframeNumber);
	}
	
	public override void PlayFrameAudio(string audioPath)
	{
		if(string.IsNullOrEmpty(audioPath))
		{
			return;
		}
		
		SoundManager.instance.PlaySfxStr(audioPath);
	}
	
	public override bool UpdateForLerp()
	{
		// A zero interval is replaced before the division so it never divides by zero.
		if(lastDeltaTime == 0f)
		{
			lastDeltaTime = float.MinValue;
		}
		
		// percent is the share of the last interval that has passed since ManualAdvance: 0.05 s
		// into a 0.2 s interval gives 0.25. Vector3.Lerp clamps it to 0..1, and the method reports
		// done at 1.
		float percent = (Time.time-lastTime) / lastDeltaTime;
		
		_gameObjectToControl.gameObject.transform.localPosition = Vector3.Lerp(lastPosition,nextPosition,percent);
		_gameObjectToControl.gameObject.transform.localEulerAngles = new Vector3(0,0,MathfEx.Clerp(lastRotation.z,nextRotation.z,percent));
		
		return (percent >= 1f);
	}
	
	public override void FinalizePlacement()
	{
		// Puts the object on the stored targets, ending any ease still in progress; ManualAdvance
		// calls this first so each step starts from the previous target.
		_gameObjectToControl.gameObject.transform.localPosition = nextPosition;
		
		_gameObjectToControl.gameObject.transform.localEulerAngles = new Vector3(0, 0, nextRotation.z);
	}
}
