/*
 * Drives one on-screen Zoombini made of six layered movie-clip parts (body, feet, nose,
 * nose-behind, eyes, hair), which are switched together. InitWithData picks each part's symbol
 * from the appearance data. PlayAnimation, SwapAnimation and ShowSingleFrame move every part to
 * the same labelled range, and the sorting calls set every part's renderer. Mouse callbacks let
 * the player drag it inside _dragRect and report drop-target hovering and release through events.
 * TweenAlongPath walks it along a path with iTween, picking a walk angle from each update's
 * movement, and Update rolls random idle animations when nothing else is playing.
 */
using UnityEngine;
using System;


public class ZoombiniController : MultipartBodyController
{
	/// <summary>
	/// Sorting layers chosen by MoveToDragLayer: Foreground for true, Zoombini for false, which is
	/// also the starting _defaultSortingLayer.
	/// </summary>
	private const string				DRAG_LAYER_NAME						= "Foreground";
	private const string				NORMAL_LAYER_NAME					= "Zoombini";
	/// <summary>
	/// Vertical movement per tween update that picks the walk angle in OnTweenUpdate. Rising by 1
	/// or more uses the back three-quarter walk. Falling by 1 to under 4 uses front angle 1, and
	/// falling by 4 or more uses front angle 2. For example, a step of -2.5 picks angle 1.
	/// </summary>
	private const int					WALK_34_THRESHOLD_SHALLOW			= 1;
	private const int					WALK_34_THRESHOLD_STEEP				= 4;
	/// <summary>
	/// Base offset from the clamped pointer y to the Zoombini's drawn y; Start adds
	/// _additionalDragHeightOffset to it to get _dragHeightOffset.
	/// </summary>
	private const float					_baseDragHeightOffset				= -87.5f;
	private const float					MIN_IDLE_TIME						= 5.0f;					//how long before we play an idle anim
	/// <summary>
	/// Each idle delay is drawn uniformly between MIN_IDLE_TIME and this, in seconds of Time.time.
	/// </summary>
	private const float					MAX_IDLE_TIME						= 40.0f;
	
	/// <summary>
	/// The six part clips; every part-wide operation below dereferences all six, so each has to be
	/// assigned on the prefab.
	/// </summary>
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_body							= null;
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_feet							= null;
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_nose							= null;
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_noseBehind						= null;
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_eyes							= null;
	[UnityEngine.SerializeField]
	private MovieClipBehaviour			_hair							= null;

	public override Zoombini Data
	{
		get { return _data; }
	}
	
	public override Boolean Draggable
	{
		get { return _draggable; }
		set { _draggable = value; }
	}
	
	public Boolean Dragging
	{
		get { return _dragging; }
	}
	
	public Boolean DraggingPositionLocked
	{
		get { return _draggingPositionLocked; }
		set { _draggingPositionLocked = true; }	// locked, it's true.  Sorry.  Tried unlocking it one time, but people didn't like it.
	}
	/// <summary>
	/// Write-only bounds that OnMouseDrag clamps the pointer to; the default is a 2048 by 1536 rect
	/// centred on the origin.
	/// </summary>
	public override Rect DragRect
	{
		set { _dragRect = value; }
	}

	/// <summary>
	/// Re-enabling restarts the timer with a fresh 5–40 second delay, so an idle can't fire the
	/// moment idles are allowed again; disabling only makes ProcessIdle return early.
	/// </summary>
	public Boolean IdleAllowed
	{
		get { return _idleAllowed; }
		set 
		{ 
			_idleAllowed = value;
			if (_idleAllowed)
			{
				_nextIdleTime = UnityEngine.Random.Range(MIN_IDLE_TIME, MAX_IDLE_TIME);
				_lastIdleTime = Time.time;
			}
		}
	}

	/// <summary>
	/// Slot reached by the last completed walk; OnTweenComplete writes the targetSlot given to
	/// TweenAlongPath, which is -1 when none was passed.
	/// </summary>
	public override int LastSlot
	{
		get { return _lastSlot; }
		set { _lastSlot = value; }
	}

	/// <summary>
	/// Mirrors the flag that TweenAlongPath sets and that OnTweenComplete and StopTweening clear;
	/// the setter lets callers override it.
	/// </summary>
	public override Boolean Walking
	{
		get { return _isTweening; }
		set { _isTweening = value; }
	}
	
	/// <summary>
	/// Handed to iTween as its speed parameter when TweenAlongPath gets no positive timeToComplete.
	/// </summary>
	public override float Speed
	{
		get { return _speed; }
		set { _speed = value; }
	}

	/// <summary>
	/// Each part controller is looked up on its clip's GameObject on first access and cached; while
	/// the lookup returns null it is retried on every access.
	/// </summary>
	public override EntityAnimationController BodyController
	{
		get 
		{
			if (_bodyAnimationController == null)
			{
				_bodyAnimationController = _body.gameObject.GetComponent<EntityAnimationController>();
			}
			return _bodyAnimationController;
		}
	}

	public override EntityAnimationController HairController
	{
		get 
		{
			if (_hairAnimationController == null)
			{
				_hairAnimationController = _hair.gameObject.GetComponent<EntityAnimationController>();
			}
			return _hairAnimationController;
		}
	}
	
	public override EntityAnimationController NoseController
	{
		get 
		{
			if (_noseAnimationController == null)
			{
				_noseAnimationController = _nose.gameObject.GetComponent<EntityAnimationController>();
			}
			return _noseAnimationController;
		}
	}
	
	public override EntityAnimationController EyesController
	{
		get 
		{
			if (_eyesAnimationController == null)
			{
				_eyesAnimationController = _eyes.gameObject.GetComponent<EntityAnimationController>();
			}
			return _eyesAnimationController;
		}
	}

	public override EntityAnimationController FeetController
	{
		get 
		{
			if (_feetAnimationController == null)
			{
				_feetAnimationController = _feet.gameObject.GetComponent<EntityAnimationController>();
			}
			return _feetAnimationController;
		}
	}
	
	public override EntityAnimationController NoseBehindController
	{
		get 
		{
			if (_noseBehindAnimationController == null)
			{
				_noseBehindAnimationController = _noseBehind.gameObject.GetComponent<EntityAnimationController>();
			}
			return _noseBehindAnimationController;
		}
	}
	
	//-----------------------------------------------------------
	// Use this for initialization
	private void Start()
	{
		// Puts all six renderers on the default layer before the first frame.
		ReturnToDefaultSortLayer();

		 _nextIdleTime = UnityEngine.Random.Range(MIN_IDLE_TIME, MAX_IDLE_TIME);
		_lastIdleTime = Time.time;

		// outside the editor, lift the dragged zoombini further above the pointer
		if (!Application.isEditor)
		{
			_additionalDragHeightOffset = _baseDragHeightOffset - 50.0f;
		}
		// Outside the editor the extra offset is -137.5 and the total is -225; in the editor the
		// extra offset stays 0 and the total is -87.5.
		_dragHeightOffset = _baseDragHeightOffset + _additionalDragHeightOffset;
	}

	//-----------------------------------------------------------
	// Update is called once per frame
	void Update()
	{
		// Idle timing is the only per-frame work; dragging and walking are driven by mouse and
		// iTween callbacks.
		ProcessIdle();
	}

	//-----------------------------------------------------------
	private void OnMouseDown()
	{
		// A drag starts only when the Zoombini is draggable, not already dragging, and the game
		// isn't paused. The saved position and orientation are what SendBackHome and OnMouseUp
		// restore.
		if (_draggable && !_dragging && !DataManager.Instance.GameIsPaused)
		{
			_dragging = true;

			_preDragPosition = this.gameObject.transform.position;
			_preDragOrientation = _currentOrientation;
			_lastDragX = _preDragPosition.x;

			// Listeners hear the pick-up before the HUD shows the name; the HUD step is skipped in
			// scenes with no HUDController.
			if (zoombiniPickedUp != null)
			{
				zoombiniPickedUp(this);
			}

			if (HUDController.Instance != null)
			{
				HUDController.Instance.ShowActiveZoombiniName(this.Data);
			}
		}
	}

	//-----------------------------------------------------------
	//
	private void OnMouseDrag()
	{
		if (_dragging)
		{
			// While locked, the Zoombini stays put and hover tracking stops, but the drag itself
			// continues, so OnMouseUp still reports the drop.
			if (_draggingPositionLocked)
			{
				return;
			}

			Vector3 pos = MainController.Instance.ModuleCamera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);

			// clamp x/y
			pos.x = Mathf.Max( Mathf.Min(_dragRect.xMax, pos.x), _dragRect.xMin );
			// Y is clamped to the rect shifted by minus the extra offset and then moved by
			// _dragHeightOffset. Outside the editor with the default rect, pointer y is held to
			// -630.5..905.5 and the Zoombini is drawn 225 units below it.
			pos.y = Mathf.Max( Mathf.Min(_dragRect.yMax - _additionalDragHeightOffset, pos.y), _dragRect.yMin - _additionalDragHeightOffset );
			
			this.gameObject.transform.position = new Vector3(pos.x, pos.y + _dragHeightOffset, this.gameObject.transform.position.z);

			// Facing follows horizontal pointer motion; when x hasn't changed, the current facing
			// is kept.
			if ( pos.x < _lastDragX )
			{
				if ( _currentOrientation != Orient.LEFT )
				{
					SetOrientation(Orient.LEFT);
				}
			}
			else if ( pos.x > _lastDragX )
			{
				if ( _currentOrientation != Orient.RIGHT )
				{
					SetOrientation(Orient.RIGHT);
				}
			}

			_lastDragX = pos.x;

			// A zero-length ray from the Zoombini's own position acts as a point test against
			// DropTarget-layer colliders, so the test uses where the Zoombini is drawn, not the
			// pointer.
			RaycastHit2D hit = Physics2D.Raycast(this.gameObject.transform.position, Vector2.zero, Mathf.Infinity, (1 << LayerMask.NameToLayer("DropTarget")));

			if (hit)
			{
				GameObject go = hit.collider.gameObject;

				DropTargetController newTarget = go.GetComponent<DropTargetController>();

				// A disabled target counts as no target: any current hover is cleared with
				// zoombiniOut, and the new target is neither shown nor remembered.
				if (!newTarget.DropEnabled)
				{
					if (_currentDropTarget != null)
					{
						_currentDropTarget.Hide();
						_currentDropTarget = null;

						if (zoombiniOut != null)
						{
							zoombiniOut(this);
						}
					}

					return;
				}
				
				// moved over a different drop target
				if (_currentDropTarget != null && _currentDropTarget != newTarget)
				{
					// Leaving one target for another fires zoombiniOut before the zoombiniOver
					// below, so listeners see out, then over.
					_currentDropTarget.Hide();
					_currentDropTarget = null;
					
					if (zoombiniOut != null)
					{
						zoombiniOut(this);
					}
				}

				// new drop target
				if (_currentDropTarget == null )
				{
					// Over fires once per entry rather than every frame, since this runs only
					// while no target is held.
					_currentDropTarget = newTarget;
					_currentDropTarget.Show();

					if (zoombiniOver != null)
					{
						zoombiniOver(this, _currentDropTarget);
					}
				}
			}
			else
			{
				// out of a drop target
				if (_currentDropTarget != null)
				{
					_currentDropTarget.Hide();
					_currentDropTarget = null;

					if (zoombiniOut != null)
					{
						zoombiniOut(this);
					}
				}
			}
		}
	}
	
	//-----------------------------------------------------------
	//
	private void OnMouseUp()
	{
		if (_dragging)
		{
			_dragging = false;

			// Facing goes back to what it was when the drag began, undoing the flips made while
			// dragging.
			if ( _currentOrientation != _preDragOrientation )
			{
				SetOrientation(_preDragOrientation);
			}

			// zoombiniDropped receives the hovered target, or null if none, before that target is
			// hidden and zoombiniOut fires.
			if (zoombiniDropped != null)
			{
				zoombiniDropped(this, _currentDropTarget);
			}

			if (_currentDropTarget != null)
			{
				_currentDropTarget.Hide();
				_currentDropTarget = null;
				
				if (zoombiniOut != null)
				{
					zoombiniOut(this);
				}
			}

			if (HUDController.Instance != null)
			{
				HUDController.Instance.HideActiveZoombiniName();
			}
		}
	}

	//-----------------------------------------------------------
	// called by the animation controller
	//
	
	public void AnimationComplete()
	{
		// Passed only to the body controller, so the body clip alone decides when an animation has
		// ended. Clearing to NONE lets ProcessIdle start idles and lets PlayAnimation replay the
		// same animation.
		_currentAnimation = ZoombiniAnimations.NONE;
	}

	//-----------------------------------------------------------
	//
	public override void InitWithData(Zoombini initData)
	{
		// Every symbol name starts from the feet value. For example, feet 2 and eyes 1 give
		// zmb_feet_2 for the feet, zmb_feet_2_head for the body and zmb_feet_2_eyes_1 for the
		// eyes.
		_data = initData;

		string baseName = "zmb_feet_" + _data.feet;
		_feet.movieClip.setSymbolName( baseName );
		_body.movieClip.setSymbolName(baseName + "_head");
		_eyes.movieClip.setSymbolName(baseName + "_eyes_" + _data.eyes);
		_hair.movieClip.setSymbolName(baseName + "_hair_" + _data.hair);
		_nose.movieClip.setSymbolName(baseName + "_nose_" + _data.nose);
		_noseBehind.movieClip.setSymbolName(baseName + "_nose_behind_" + _data.nose);
	}

	//-----------------------------------------------------------
	//
	public override void SendBackHome()
	{
		// Restores the position saved by the last OnMouseDown; before any drag this is the default
		// zero vector.
		this.gameObject.transform.position = _preDragPosition;
	}

	//-----------------------------------------------------------
	//
	public override void SetOrientation(Orient orientation)
	{
		// Facing is the sign of localScale.x, negative for LEFT; the magnitude is kept, so any
		// scale applied to the Zoombini survives a flip.
		if ( orientation == Orient.LEFT )
		{
			this.transform.localScale = new Vector3(-1 * Mathf.Abs(this.transform.localScale.x), this.transform.localScale.y, this.transform.localScale.z);
		}
		else
		{
			this.transform.localScale = new Vector3(Mathf.Abs(this.transform.localScale.x), this.transform.localScale.y, this.transform.localScale.z);
		}

		_currentOrientation = orientation;
	}

	//-----------------------------------------------------------
	//
	public override void SetSortingLayer(string layerName, Boolean setAsDefault = false)
	{
		// Only with setAsDefault does the layer become the one ReturnToDefaultSortLayer restores;
		// otherwise the change is temporary.
		if (setAsDefault)
		{
			_defaultSortingLayer = layerName;
		}
		
		_body.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_feet.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_nose.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_eyes.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_hair.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_noseBehind.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
	}

	//-----------------------------------------------------------
	//
	public override void SetSortingOrder(int i, Boolean setAsDefault = false)
	{
		// As with the layer, only setAsDefault changes what ReturnToDefaultSortOrder restores.
		if (setAsDefault)
		{
			_defaultSortingOrder = i;
		}

		_body.gameObject.GetComponent<Renderer>().sortingOrder = i;
		_feet.gameObject.GetComponent<Renderer>().sortingOrder = i;
		_nose.gameObject.GetComponent<Renderer>().sortingOrder = i;
		_eyes.gameObject.GetComponent<Renderer>().sortingOrder = i;
		_hair.gameObject.GetComponent<Renderer>().sortingOrder = i;
		_noseBehind.gameObject.GetComponent<Renderer>().sortingOrder = i;
	}

	//-----------------------------------------------------------
	//
	public override void ReturnToDefaultSortLayer()
	{
		SetSortingLayer(_defaultSortingLayer, false);
	}

	//-----------------------------------------------------------
	//
	public override void ReturnToDefaultSortOrder()
	{
		SetSortingOrder(_defaultSortingOrder, false);
	}

	//-----------------------------------------------------------
	//
	public override void MoveToDragLayer(Boolean dragLayer)
	{
		// Unlike SetSortingLayer, this never changes the default, so ReturnToDefaultSortLayer
		// undoes it.
		string layerName = dragLayer ? DRAG_LAYER_NAME : NORMAL_LAYER_NAME;

		_body.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_feet.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_nose.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_eyes.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_hair.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_noseBehind.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
	}

	//-----------------------------------------------------------
	//
	public override void PlayAnimation(ZoombiniAnimations animation, Boolean looping = false)
	{
		// don't restart an animation already playing
		if (_currentAnimation == animation)
		{
			return;
		}
		
		// The enum's integer value indexes _zoombiniAnimations, so that array's order has to match
		// ZoombiniAnimations. Each part clip also needs frame labels named animName and
		// animName_end.
		string animName = _zoombiniAnimations[(int)animation];
		_currentAnimation = animation;

		int startFrame;
		int endFrame;

		startFrame = _body.movieClip.getFrameLabel(animName);
		endFrame = _body.movieClip.getFrameLabel(animName + "_end");
		BodyController.GoToAndPlay(startFrame, endFrame, looping, AnimationComplete);
	
		startFrame = _feet.movieClip.getFrameLabel(animName);
		endFrame = _feet.movieClip.getFrameLabel(animName + "_end");
		FeetController.GoToAndPlay(startFrame, endFrame, looping);
		
		startFrame = _nose.movieClip.getFrameLabel(animName);
		endFrame = _nose.movieClip.getFrameLabel(animName + "_end");
		NoseController.GoToAndPlay(startFrame, endFrame, looping);
		
		startFrame = _eyes.movieClip.getFrameLabel(animName);
		endFrame = _eyes.movieClip.getFrameLabel(animName + "_end");
		EyesController.GoToAndPlay(startFrame, endFrame, looping);
		
		startFrame = _hair.movieClip.getFrameLabel(animName);
		endFrame = _hair.movieClip.getFrameLabel(animName + "_end");
		HairController.GoToAndPlay(startFrame, endFrame, looping);
		
		startFrame = _noseBehind.movieClip.getFrameLabel(animName);
		endFrame = _noseBehind.movieClip.getFrameLabel(animName + "_end");
		NoseBehindController.GoToAndPlay(startFrame, endFrame, looping);
	}
	
	//-----------------------------------------------------------
	//
	public override void SwapAnimation(ZoombiniAnimations animation, Boolean looping = false)
	{
		// don't restart an animation already playing
		if (_currentAnimation == animation)
		{
			return;
		}

		// grab where we are in this animation right now.  we won't display it,
		// but we will use it to figure out what frame to start the new animation on.
		int currentFrame = 0;
		// With nothing playing, the offset stays 0 and the new animation starts at its first
		// frame.
		if (_currentAnimation != ZoombiniAnimations.NONE)
		{
			string myCurrAnim = _zoombiniAnimations[(int)_currentAnimation];
			// The offset is measured on the body clip only and applied to every part. If the body
			// is at frame 46 in a walk labelled at 40, the offset is 6, so a walk labelled at 100
			// resumes at 106 and the stride stays in step.
			currentFrame = _body.movieClip.currentFrame - _body.movieClip.getFrameLabel(myCurrAnim);
		}
	
		string animName = _zoombiniAnimations[(int)animation];
		_currentAnimation = animation;

		int startFrame;
		int endFrame;

		startFrame = _body.movieClip.getFrameLabel(animName);
		endFrame = _body.movieClip.getFrameLabel(animName + "_end");
		BodyController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping, AnimationComplete);

		startFrame = _feet.movieClip.getFrameLabel(animName);
		endFrame = _feet.movieClip.getFrameLabel(animName + "_end");
		FeetController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping);

		startFrame = _nose.movieClip.getFrameLabel(animName);
		endFrame = _nose.movieClip.getFrameLabel(animName + "_end");
		NoseController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping);

		startFrame = _eyes.movieClip.getFrameLabel(animName);
		endFrame = _eyes.movieClip.getFrameLabel(animName + "_end");
		EyesController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping);

		startFrame = _hair.movieClip.getFrameLabel(animName);
		endFrame = _hair.movieClip.getFrameLabel(animName + "_end");
		HairController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping);

		startFrame = _noseBehind.movieClip.getFrameLabel(animName);
		endFrame = _noseBehind.movieClip.getFrameLabel(animName + "_end");
		NoseBehindController.JumpToFrameAndPlay(startFrame + currentFrame, startFrame, endFrame, looping);
	}
	
	//-----------------------------------------------------------
	//
	public override void ShowSingleFrame(ZoombiniAnimations animation)
	{
		// Parks every part on the animation's labelled frame without touching _currentAnimation,
		// so Play and Swap still compare against the last animation they started.
		string animName = _zoombiniAnimations[(int)animation];

		BodyController.GoToAndStop(animName);
		FeetController.GoToAndStop(animName);
		NoseController.GoToAndStop(animName);
		EyesController.GoToAndStop(animName);
		HairController.GoToAndStop(animName);
		NoseBehindController.GoToAndStop(animName);
	}
	
	//-----------------------------------------------------------
	//
	public override void ClearOnTweenCompleteEvent()
	{
		// Drops every subscriber; they otherwise stay attached across walks, since OnTweenComplete
		// invokes them but never clears them.
		zoombiniTweenComplete = null;
	}

	//-----------------------------------------------------------
	// timeToComplete = -1 means "don't use time to calc complete"
	// if timeToComplete > 0, we use it to calculate complete		
	public override void TweenAlongPath(Vector3[] path, int targetSlot = -1, float timeToComplete = -1)
	{
		// A call while a walk is in progress is ignored, path and slot included.
		if (!_isTweening)
		{
			_isTweening = true;
			_tweenSlotTarget = targetSlot;
			// A positive timeToComplete fixes the total duration; otherwise iTween gets _speed.
			// Both branches use linear easing and name OnTweenUpdate and OnTweenComplete, which
			// iTween calls on this GameObject by name, so those private methods have to keep their
			// names.
			if (timeToComplete > 0.0f)
			{
				iTween.MoveTo(this.gameObject, iTween.Hash("path", path, "easetype", iTween.EaseType.linear, "onupdate", "OnTweenUpdate", "oncomplete", "OnTweenComplete", "time", timeToComplete));
			}
			else
			{
				iTween.MoveTo(this.gameObject, iTween.Hash("path", path, "easetype", iTween.EaseType.linear, "onupdate", "OnTweenUpdate", "oncomplete", "OnTweenComplete", "speed", _speed));
			}

			// The looping walk keeps _currentAnimation set for the whole walk, which also keeps
			// idles from starting.
			PlayAnimation(ZoombiniAnimations.WALK_PROFILE, true);

			if (zoombiniWalking != null)
			{
				zoombiniWalking(this, true);
			}
		}
	}

	//-----------------------------------------------------------
	//
	public override void StopTweening()
	{
		// Subscribers are cleared before stopping, so none runs for an interrupted walk. Resetting
		// _currentAnimation lets the next PlayAnimation take effect even if it repeats the walk.
		zoombiniTweenComplete = null;
		iTween.Stop (this.gameObject);
		_isTweening = false;
		AnimationComplete();
	}
	
	//-----------------------------------------------------------
	//
	private void OnTweenUpdate()
	{
		// Movement since the previous update picks facing and walk angle; a zero x change faces
		// RIGHT.
		Vector3 posDelta = this.gameObject.transform.position - _previousPosition;

		if (posDelta.x < 0)
		{
			SetOrientation(Orient.LEFT);
		}
		else
		{
			SetOrientation(Orient.RIGHT);
		}

		// SwapAnimation keeps the frame offset, so a change of angle mid-walk doesn't restart the
		// step cycle, and repeating the current angle returns early.
		if (posDelta.y >= WALK_34_THRESHOLD_SHALLOW)
		{
			SwapAnimation(ZoombiniAnimations.WALK_34BACK, true);
		}
		else if (posDelta.y <= -WALK_34_THRESHOLD_SHALLOW)
		{
			if (posDelta.y <= -WALK_34_THRESHOLD_STEEP)
			{
				SwapAnimation(ZoombiniAnimations.Walk_34FRONT_ANGLE2, true);
			}
			else
			{
				SwapAnimation(ZoombiniAnimations.WALK_34FRONT_ANGLE1, true);
			}
		}
		else
		{
			SwapAnimation(ZoombiniAnimations.WALK_PROFILE, true);
		}
		
		_previousPosition = this.gameObject.transform.position;
	}
	
	//-----------------------------------------------------------
	//
	private void OnTweenComplete()
	{
		_isTweening = false;
		
		// LastSlot is written before any listener runs, so handlers see the new slot.
		LastSlot = _tweenSlotTarget;
		
		if (zoombiniWalking != null)
		{
			zoombiniWalking(this, false);
		}
		
		// copy the saved callback first, since whoever we call with
		// this event might reset it out from under us
		ZoombiniTweenComplete tcc = zoombiniTweenComplete;
		
		if (tcc != null)
		{
			tcc();
		}
		
		// Ends on the non-looping front three-quarter pose; once the body finishes it,
		// AnimationComplete clears _currentAnimation and idles can start again.
		PlayAnimation(ZoombiniAnimations.FRONT34, false);
	}

	//-----------------------------------------------------------
	// play idle animations
	private void ProcessIdle()
	{
		if (!_idleAllowed)
		{
			return;
		}

		// When the delay runs out, the timer is reset whether or not an idle played, so a Zoombini
		// that is dragging, walking or animating waits a whole new 5–40 seconds.
		if (Time.time - _lastIdleTime > _nextIdleTime)
		{
			if (Dragging)
			{
				// no idle while dragging
			}
			else
			{
				if (Walking)
				{
					// no idle while walkin'
				}
				else
				{
					if ( _currentAnimation == ZoombiniAnimations.NONE )
					{
						// pick an idle anim
						float roll = UnityEngine.Random.value;
						// Probabilities stack into bands. A roll of 0.6 misses (0, 0.5], falls in
						// (0.5, 0.75] and picks IDLE_BOP; a roll of 0.9 picks IDLE_TURN.
						float thresh = 0;
						for (int i=0; i<_idleAnimations.Length; ++i)
						{
							float thisThresh = _idleProbability[i];
							if ( roll > thresh && roll <= (thresh + thisThresh) )
							{
								ZoombiniAnimations anim = _idleAnimations[i];
								
								PlayAnimation(anim, false);
								
								// Blink and bop are silent; any other idle plays one of the two
								// mutters, since integer Random.Range excludes its upper bound.
								if ( anim != ZoombiniAnimations.IDLE_BLINK && anim != ZoombiniAnimations.IDLE_BOP )
								{
									int soundIndex = UnityEngine.Random.Range(0, _idleSounds.Length);
									ZoombiniSound idleSound = _idleSounds[soundIndex];
									ZoombiniSoundController.PlaySound(this, idleSound);
								}
								break;
							}

							thresh += thisThresh;
						}
					}
				}
			}
			
			_lastIdleTime = Time.time;
			_nextIdleTime = UnityEngine.Random.Range(MIN_IDLE_TIME, MAX_IDLE_TIME);
		}
	}

	//--------------------------------------------------------
	private string[]					_zoombiniAnimations								= {"front","34front", "idle_blink", "idle_bop", "idle_turn","walk_34front_angle1", "jump", "walk_profile", "dangle", "walk_34back", "walk_34front_angle2", "fly", "fallOnButt", "synced", "sit"};
	/// <summary>
	/// Parallel to _idleProbability: entry i's probability is the width of its band in ProcessIdle.
	/// </summary>
	private ZoombiniAnimations[]		_idleAnimations									= {ZoombiniAnimations.IDLE_BLINK, ZoombiniAnimations.IDLE_BOP, ZoombiniAnimations.IDLE_TURN};
	private float[]						_idleProbability								= { 0.50f, 0.25f, 0.25f	};	// make sure they add up to 1
	/// <summary>
	/// Sounds for non-silent idles, picked uniformly.
	/// </summary>
	private ZoombiniSound[]				_idleSounds										= { ZoombiniSound.Mutter1, ZoombiniSound.Mutter2 };

	/// <summary>
	/// Filled by the part controller properties on first use.
	/// </summary>
	private EntityAnimationController	_feetAnimationController							= null;
	private EntityAnimationController	_bodyAnimationController							= null;
	private EntityAnimationController	_noseAnimationController							= null;
	private EntityAnimationController	_eyesAnimationController							= null;
	private EntityAnimationController	_hairAnimationController							= null;
	private EntityAnimationController	_noseBehindAnimationController						= null;

	/// <summary>
	/// The animation last started on all parts, or NONE after the body clip completes or a walk is
	/// stopped; Play and Swap ignore requests that match it.
	/// </summary>
	private ZoombiniAnimations			_currentAnimation								= ZoombiniAnimations.NONE;

	private Orient						_currentOrientation								= Orient.RIGHT;
	/// <summary>
	/// Position at the last tween update, used to get each update's movement.
	/// </summary>
	private Vector3						_previousPosition;

	//-----------------------------------------------------------
	// interaction
	private Boolean						_draggable										= true;
	private Boolean						_dragging										= false;
	private Boolean						_draggingPositionLocked							= false;
	private float						_additionalDragHeightOffset						= 0.0f;
	/// <summary>
	/// Starts at the base offset and is recomputed in Start.
	/// </summary>
	private float						_dragHeightOffset								= _baseDragHeightOffset;
	private Rect						_dragRect										= new Rect(-1024,-768,2048,1536);
	private Vector3						_preDragPosition;
	private Orient						_preDragOrientation;
	
	//-----------------------------------------------------------
	// default sorting
	private string						_defaultSortingLayer							= "Zoombini";
	private int							_defaultSortingOrder							= 0;
	
	//-----------------------------------------------------------
	// idle control
	private Boolean						_idleAllowed									= true;
	/// <summary>
	/// Time.time of the last idle check and the drawn gap before the next one; Start overwrites the
	/// -1 values.
	/// </summary>
	private float						_lastIdleTime									= -1.0f;
	private float						_nextIdleTime									= -1.0f;
	
	/// <summary>
	/// Drop target currently shown under the dragged Zoombini; null when none is hovered, and
	/// cleared on release.
	/// </summary>
	private DropTargetController		_currentDropTarget								= null;
	
	//-----------------------------------------------------------
	//
	private int							_lastSlot										= -1;

	//-----------------------------------------------------------
	// walking / tweening stuff
	private int							_tweenSlotTarget								= 0;
	private Boolean						_isTweening										= false;
	private float						_speed											= 500.0f;
	/// <summary>
	/// Last clamped pointer x during a drag, compared each frame to set facing; seeded from the
	/// pre-drag x.
	/// </summary>
	private float						_lastDragX										= 0f;

	//-----------------------------------------------------------
	// events
	public delegate void				ZoombiniControllerEvent(ZoombiniController zc);
	/// <summary>
	/// Fired from OnMouseDown when a drag starts.
	/// </summary>
	public event ZoombiniControllerEvent	zoombiniPickedUp;
	
	public delegate void				ZoombiniDroppedEvent(ZoombiniController zc, DropTargetController dt);
	/// <summary>
	/// Fired on release with the hovered target, or null.
	/// </summary>
	public event ZoombiniDroppedEvent	zoombiniDropped;
	
	public delegate void				ZoombiniOverEvent(ZoombiniController zc, DropTargetController dt);
	/// <summary>
	/// Fired once on entering an enabled drop target.
	/// </summary>
	public event ZoombiniOverEvent		zoombiniOver;
	
	public delegate void				ZoombiniOutEvent(ZoombiniController zc);
	/// <summary>
	/// Fired when the hovered target is left, turns out disabled, or is released over.
	/// </summary>
	public event ZoombiniOutEvent		zoombiniOut;
	
	public delegate void				ZoombiniWalkingEvent(ZoombiniController zc, Boolean isWalking);
	/// <summary>
	/// Fired with true by TweenAlongPath and with false by OnTweenComplete.
	/// </summary>
	public event ZoombiniWalkingEvent	zoombiniWalking;

	public delegate void				ZoombiniTweenComplete();
	public event ZoombiniTweenComplete	zoombiniTweenComplete;
}
