/*
 * Plays frame data onto a zoombini. It follows the same flow as the fleen version, with four
 * additions. LoadDataForAnimation falls back to the module's shared animation data and aligns the
 * origin to the first frame whose X and Y both differ from -2000. SyncAndPlay schedules one
 * command per data frame on the EntityAnimationController and sends completion through
 * SyncAnimationComplete, which tells the zoombini and then runs a stored callback. Frames can also
 * dispatch named events. ManualAdvance, UpdateForLerp and FinalizePlacement step and ease when
 * driven from outside, as CustomZoombiniAnimationUpdate does, and SetAutoOrientZoombini can turn
 * automatic facing off.
 */
using UnityEngine;
using System;

[Serializable]
public class CustomZoombiniAnimationSync : CustomAnimationSync
{
	[SerializeField] private string _animationBeginFrameName = string.Empty;
	[SerializeField] private string _animationEndFrameName = string.Empty;
	[SerializeField] private bool _looping = false;
	[SerializeField] private bool _autoOrientZoombini = true;
	[SerializeField] private EntityAnimationController _animationController = null;
	[SerializeField] private ZoombiniController _zoombiniToControl = null;
	[SerializeField] private GameObject _gameObjectToControl = null;
	[SerializeField] private int _frameOffset = 0;
	[SerializeField] private ZoombiniAnimation _frameDataStream = null;
	[SerializeField] private int _currentFrame = 0;
	[SerializeField] private Vector3 _animationStartOffset = Vector3.zero;

	//lerp values
	private float lastTime = 0f;
	private float lastDeltaTime = 0f;

	/// <summary>
	/// Holds the caller's completion handler until SyncAnimationComplete runs it once and clears
	/// it.
	/// </summary>
	private System.Action _callback;
	
	private Vector3 lastPosition = Vector3.zero;
	private Vector3 lastRotation = Vector3.zero;
	private Vector3 nextPosition = Vector3.zero;
	private Vector3 nextRotation = Vector3.zero;

	private int controllersAnimationEndFrame = 0;

	#region Properties

	public ZoombiniController Zoombini
	{
		get { return _zoombiniToControl; }
	}

	#endregion

	/// <summary>
	/// The controller calls this when playback ends. The zoombini is told first, then the stored
	/// callback runs and is cleared so it cannot fire twice.
	/// </summary>
	private void SyncAnimationComplete()
	{
		if(_zoombiniToControl != null)
		{
			_zoombiniToControl.AnimationComplete();
		}

		if(_callback != null)
		{
			_callback();
			_callback = null;
		}
	}

	public override void ClearSyncedZoombiniController()
	{
		_zoombiniToControl = null;
		_gameObjectToControl = null;
	}

	public void SetSyncedZoombiniController(ZoombiniController zc)
	{
		_zoombiniToControl = zc;
		SetSyncedGameObject(zc.gameObject);
	}

	public void SetAutoOrientZoombini(bool autoOrient)
	{
		_autoOrientZoombini = autoOrient;
	}

	public override void SetSyncedGameObject(GameObject go)
	{
		_gameObjectToControl = go;
	}

	public override void SetAnimationBeginFrameName(string name, string endName = null)
	{
		_animationBeginFrameName = name;
		_animationEndFrameName = _animationBeginFrameName + "_end";

		// A given endName replaces the default, which is the begin name plus "_end": "jump" gives
		// "jump_end" unless endName is passed.
		if(endName != null)
		{
			_animationEndFrameName = endName;
		}
	}

	public override void SetAnimationController(EntityAnimationController animationController)
	{
		_animationController = animationController;
	}

	public int GetSyncedZoombiniFootValue()
	{
		if(_zoombiniToControl != null)
		{
			return _zoombiniToControl.Data.feet;
		}
		return -1;
	}

	/// <summary>
	/// The synced object must be set, because its local position is read.
	/// SetAnimationBeginFrameName must already have run, because the frame names are turned into
	/// indices here.
	/// </summary>
	public void LoadDataForAnimation(string animationSetName, string animationName, bool offsetByFirstFrame = false, CustomZoombiniAnimations animationData = null)
	{
		//store the collection of all animation data 
		CustomZoombiniAnimations customAnimationData = animationData;
		// A null argument falls back to ModuleControllerBase.CustomAnimationData.
		if(customAnimationData == null)
		{
			customAnimationData = ModuleControllerBase.CustomAnimationData;
		}
		//retrieve the selected animations, body part by body part (i.e. arms animation data, head animation data, etc)
		ZoombiniAnimationSet animationSet = customAnimationData.GetAnimationSet(animationSetName);
		//retrieve the selected animation (arms_flailing, arms_posed, etc)
		_frameDataStream = animationSet.GetAnimation(animationName);


		_animationStartOffset = _gameObjectToControl.transform.localPosition;

		if(offsetByFirstFrame)
		{
			for(int i = 0; i < _frameDataStream.Frames.Count; i++)
			{
				// The first frame whose X and Y both differ from -2000 sets the shift, so that
				// frame lands on the starting position. If no frame qualifies, the origin stays
				// unshifted.
				if(_frameDataStream.Frames[i].X != -2000f && _frameDataStream.Frames[i].Y != -2000f)
				{
					_animationStartOffset -= new Vector3(_frameDataStream.Frames[i].X,-_frameDataStream.Frames[i].Y,0);
					break;
				}
			}
		}

		_frameOffset = 0;
		controllersAnimationEndFrame = 0;
		if(_animationController != null)
		{
			// This only logs; the lookups below still run with the empty names.
			if(string.IsNullOrEmpty(_animationBeginFrameName) || string.IsNullOrEmpty(_animationEndFrameName))
			{
				Debug.LogError("BeginFrameName or EndFrameName are not set.  Did you forget to call SetAnimationBeginFrameName before calling LoadDataForAnimation?");
			}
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
		// 360 minus Rotate equals -Rotate modulo 360, which matches SyncAndPlay.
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
			// Data frame 3, with the begin frame at controller index 10, runs on controller frame
			// 12.
			int startingFrame = (frameData.Frame - 1);
			int workingFrame = startingFrame + _frameOffset;

			// An end index of 0 means no bound. Otherwise the loop stops at the first data frame
			// beyond the end frame.
			if(controllersAnimationEndFrame != 0 && workingFrame > controllersAnimationEndFrame)
			{
				break;
			}

			// The callback is stored only if at least one frame gets scheduled. A null callback
			// leaves any earlier one in place.
			if(callback != null)
			{
				_callback = callback;
			}

			Action action = delegate{
				int subskelIndex = frameData.Subframe; //subskeleterinterpolator is based on value starting at 0

				// With no synced object the move is skipped, but subframes, audio and events still
				// run.
				if(_gameObjectToControl != null)
				{
					lastPosition = _gameObjectToControl.transform.localPosition;

					_gameObjectToControl.transform.localPosition = new Vector3(_animationStartOffset.x + frameData.X, _animationStartOffset.y - frameData.Y, _gameObjectToControl.transform.localPosition.z);
					//NOTE: This is supposed to be negative!!!
					_gameObjectToControl.transform.localEulerAngles = new Vector3(0, 0, -frameData.Rotate);
				}

				UpdateSubframesForZoombiniBody(subskelIndex);

				//Audio
				PlayFrameAudio(frameData.Audio);
				
				// A non-empty action name is dispatched as an event on the controller's clip when
				// this frame plays.
				if(frameData.Act != string.Empty)
				{
					_animationController.Clip.dispatchEvent(new pumpkin.events.CEvent(frameData.Act));
				}

				
				_animationController.RemoveFrameCommand(workingFrame);
			};         
			
			_animationController.AddFrameCommand(action, workingFrame);
			
		}
		// Completion goes through SyncAnimationComplete, not straight to the caller's callback.
		_animationController.GoToAndPlay(_animationBeginFrameName, _animationEndFrameName, _looping, SyncAnimationComplete);
	}

	/// <summary>
	/// Requires _currentFrame to be below the frame count, and returns true once the last frame has
	/// been used.
	/// </summary>
	public override bool ManualAdvance(bool willLerp)
	{
		//get current frame data
		ZoombiniAnimationFrame frameData = _frameDataStream.Frames[_currentFrame];
		//finish setting data from last frame
		FinalizePlacement();

		//setup dems lerp data
		lastDeltaTime = Time.time - lastTime;
		lastTime = Time.time;

		int subskeleterinterpolatorIndex = frameData.Subframe;

		//calculate rotation
		float rot = frameData.Rotate;
		if(rot <= 0)
		{
			rot = 360+frameData.Rotate;
		}
		rot = (360 - frameData.Rotate);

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

		UpdateSubframesForZoombiniBody(subskeleterinterpolatorIndex);
		
		//Audio
		PlayFrameAudio(frameData.Audio);

		_currentFrame++;
		return _currentFrame  >= _frameDataStream.Frames.Count;
	}

	//Update subframeskeletons for body (same for all animations)
	public void UpdateSubframesForZoombiniBody(int subframeNumber)
	{
		if (_zoombiniToControl == null)
		{
			return;
		}

		// When this is on, a lower x than at lastPosition faces left, and a higher or equal x
		// faces right.
		if(_autoOrientZoombini)
		{
			if(_zoombiniToControl.gameObject.transform.localPosition.x - lastPosition.x < 0)
			{
				_zoombiniToControl.SetOrientation(Orient.LEFT);
			}
			else
			{
				_zoombiniToControl.SetOrientation(Orient.RIGHT);
			}
		}


		// Every part controller gets the same subframe index, which keeps the parts in step.
		_zoombiniToControl.BodyController.SetFrameAndStop(subframeNumber);
		_zoombiniToControl.EyesController.SetFrameAndStop(subframeNumber);
		_zoombiniToControl.NoseController.SetFrameAndStop(subframeNumber);
		_zoombiniToControl.HairController.SetFrameAndStop(subframeNumber);
		_zoombiniToControl.FeetController.SetFrameAndStop(subframeNumber);
		_zoombiniToControl.NoseBehindController.SetFrameAndStop(subframeNumber);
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
		if(lastDeltaTime == 0f)
		{
			lastDeltaTime = float.MinValue;
		}

		// Fraction of the last step interval that has passed: 0.03 s into a 0.06 s interval gives
		// 0.5, so the object sits halfway. Lerp clamps the fraction, and the method returns true
		// at 1.
		float percent = (Time.time-lastTime) / lastDeltaTime;

		_gameObjectToControl.transform.localPosition = Vector3.Lerp(lastPosition,nextPosition,percent);
		_gameObjectToControl.transform.localEulerAngles = new Vector3(0,0,MathfEx.Clerp(lastRotation.z,nextRotation.z,percent));

		return (percent >= 1f);
	}

	public override void FinalizePlacement()
	{
		// Ends any ease in progress by snapping to the targets.
		_gameObjectToControl.transform.localPosition = nextPosition;

		_gameObjectToControl.transform.localEulerAngles = new Vector3(0, 0, nextRotation.z);
	}
}
