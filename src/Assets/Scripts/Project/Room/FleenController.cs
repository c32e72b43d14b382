/*
 * Drives one Fleen character built from eight sprite parts: body, front foot, back foot, nose,
 * nose-behind, eyes, hair and shadow. InitWithData picks each part's symbol from the Fleen's trait
 * values. The Play, Swap and ShowSingleFrame calls keep all eight part controllers on the same
 * labelled animation. TweenAlongPath moves the object along a path with iTween, and iTween calls
 * back into OnTweenUpdate and OnTweenComplete by name. OnTweenUpdate turns the character and picks
 * a walk cycle from its movement. OnTweenComplete records the target slot and raises the
 * listeners' events. Sorting calls apply one layer or order to every part renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleenController : MultipartBodyController
{
	/// <summary>
	/// The numeric value of each member indexes _fleenAnimations, so the two must stay in the same
	/// order.
	/// </summary>
	public enum FleenAnimations
	{
		FRONT34,
		IDLE_BLINK,
		IDLE_BOP,
		WALK_34,
		JUMP,
		WALK_PROFILE,
		WALK_34BACK,
		BACK_JUMP
	}

	private const string DRAG_LAYER_NAME = "Foreground";
	private const string NORMAL_LAYER_NAME = "Zoombini";
	/// <summary>
	/// Compared against the vertical movement since the previous tween update, in world units.
	/// Smaller movements count as level walking.
	/// </summary>
	private const float WALK_34_THRESHOLD_SHALLOW = 0.1f;
	private const float WALK_34_THRESHOLD_STEEP = 0.4f;

	[SerializeField]
	private MovieClipBehaviour _body;
	[SerializeField]
	private MovieClipBehaviour _foot_back;
	[SerializeField]
	private MovieClipBehaviour _foot_front;
	[SerializeField]
	private MovieClipBehaviour _nose;
	[SerializeField]
	private MovieClipBehaviour _noseBehind;
	[SerializeField]
	private MovieClipBehaviour _eyes;
	[SerializeField]
	private MovieClipBehaviour _hair;
	[SerializeField]
	private MovieClipBehaviour _shadow;

	/// <summary>
	/// Set when a tween starts and copied into LastSlot only when the tween completes.
	/// </summary>
	private int _tweenSlotTarget;
	/// <summary>
	/// True from the start of a tween until it completes or is stopped. It also blocks
	/// TweenAlongPath from starting a second tween, and is exposed as Walking.
	/// </summary>
	private bool _isTweening;

	/// <summary>
	/// Passed to iTween as a speed whenever TweenAlongPath is given no positive duration.
	/// </summary>
	private float _speed = 500.0f;

	private EntityAnimationController _footBackAnimationController;
	private EntityAnimationController _footFrontAnimationController;
	private EntityAnimationController _bodyAnimationController;
	private EntityAnimationController _noseAnimationController;
	private EntityAnimationController _eyesAnimationController;
	private EntityAnimationController _hairAnimationController;
	private EntityAnimationController _noseBehindAnimationController;
	private EntityAnimationController _shadowAnimationController;

	public delegate void FleenTweenComplete();
	/// <summary>
	/// Raised once per completed tween. StopTweening and ClearOnTweenCompleteEvent drop every
	/// subscriber.
	/// </summary>
	public event FleenTweenComplete zoombiniTweenComplete;

	public delegate void FleenWalkingEvent(bool isWalking);
	/// <summary>
	/// Raised with true when a tween starts and with false when one completes. StopTweening does
	/// not raise it.
	/// </summary>
	public event FleenWalkingEvent zoombiniWalking;

	/// <summary>
	/// Starts at FRONT34, so a first PlayAnimation(FRONT34) call returns without touching the
	/// parts.
	/// </summary>
	private FleenAnimations _currentAnimation = FleenAnimations.FRONT34;

	/// <summary>
	/// Stays -1 until a tween completes or the property is set.
	/// </summary>
	private int _lastSlot = -1;

	/// <summary>
	/// Holds the position from the last tween update, and the zero vector before the first one.
	/// </summary>
	private Vector3 _previousPosition;

	private Fleen _data;

	/// <summary>
	/// Frame label prefixes; each animation also needs a matching "&lt;label&gt;_end" label in
	/// every part's clip.
	/// </summary>
	private string[] _fleenAnimations = {"34front", "idle_blink", "idle_bop", "walk_34front", "jump", "walk_profile", "walk_34back", "back_jump"};

	private string _defaultSortingLayer = "Zoombini";
	private int _defaultSortingOrder = 0;

	//Properties
	public override bool Walking
	{
		get 
		{ 
			return _isTweening; 
		}
		set 
		{ 
			_isTweening = value; 
		}
	}

	public override float Speed
	{
		get 
		{ 
			return _speed; 
		}
		set 
		{ 
			_speed = value; 
		}
	}

	public override int LastSlot
	{
		get 
		{ 
			return _lastSlot;
		}
		set 
		{ 
			_lastSlot = value;
		}
	}

	public Fleen Data
	{
		get 
		{ 
			return _data; 
		}
	}

	/// <summary>
	/// Each part controller is looked up with GetComponent on first use and then cached. If the
	/// component is absent, the field stays null and the lookup repeats on every access.
	/// </summary>
	public override EntityAnimationController BodyController
	{
		get 
		{ 
			if(_bodyAnimationController == null)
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
			if(_hairAnimationController == null)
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
			if(_noseAnimationController == null)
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
			if(_eyesAnimationController == null)
			{
				_eyesAnimationController = _eyes.gameObject.GetComponent<EntityAnimationController>();
			}
			return _eyesAnimationController; 
		}
	}

	public override EntityAnimationController FootBackController
	{
		get 
		{ 
			if(_footBackAnimationController == null)
			{
				_footBackAnimationController = _foot_back.gameObject.GetComponent<EntityAnimationController>();
			}
			return _footBackAnimationController; 
		}
	}

	public override EntityAnimationController FootFrontController
	{
		get 
		{ 
			if(_footFrontAnimationController == null)
			{
				_footFrontAnimationController = _foot_front.gameObject.GetComponent<EntityAnimationController>();
			}
			return _footFrontAnimationController; 
		}
	}

	public override EntityAnimationController ShadowController
	{
		get 
		{ 
			if(_shadowAnimationController == null)
			{
				_shadowAnimationController = _shadow.gameObject.GetComponent<EntityAnimationController>();
			}
			return _shadowAnimationController; 
		}
	}

	public override EntityAnimationController NoseBehindController
	{
		get 
		{ 
			if(_noseBehindAnimationController == null)
			{
				_noseBehindAnimationController = _noseBehind.gameObject.GetComponent<EntityAnimationController>();
			}
			return _noseBehindAnimationController; 
		}
	}

	/// <summary>
	/// Applies the default layer "Zoombini" and order 0 to all eight part renderers.
	/// </summary>
	private void Start ()
	{
		ReturnToDefaultSortLayer ();
		ReturnToDefaultSortOrder ();
	}

	/// <summary>
	/// Every symbol name begins with the feet value. For example, feet 2 and hair 3 give the hair
	/// symbol "fleens_feet_2_hair_3". The body uses the "_head" suffix, and the feet and shadow
	/// depend only on feet.
	/// </summary>
	public void InitWithData(Fleen initData)
	{
		_data = initData;

		string colorName = "fleens_feet_" + _data.feet.ToString();
		_hair.movieClip.setSymbolName(colorName + "_hair_" + _data.hair.ToString());
		_eyes.movieClip.setSymbolName(colorName + "_eyes_" + _data.eyes.ToString());
		_nose.movieClip.setSymbolName(colorName + "_nose_" + _data.nose.ToString());
		_noseBehind.movieClip.setSymbolName(colorName + "_nose_behind_" + _data.nose.ToString());

		_foot_front.movieClip.setSymbolName(colorName + "_foot_front");
		_foot_back.movieClip.setSymbolName(colorName + "_foot_back");

		_shadow.movieClip.setSymbolName(colorName + "_shadow");
		_body.movieClip.setSymbolName(colorName + "_head");
	}

	public override void SetOrientation(Orient orientation)
	{
		// The sign of the x scale gives the facing. Mathf.Abs keeps the magnitude, so calling this
		// repeatedly with the same orientation changes nothing.
		if(orientation == Orient.LEFT)
		{
			transform.localScale = new Vector3(-1.0f * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		}
		else
		{
			transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		}
	}

	public void PlayAnimation(FleenAnimations animation, bool looping = false)
	{
		// Asking for the current animation again is ignored, even when the looping flag differs,
		// so an animation already playing is not restarted.
		if(_currentAnimation == animation)
		{
			return;
		}
		string label = _fleenAnimations[(int)animation];
		_currentAnimation = animation;

		// Each part looks up its own start and end frames because label positions can differ
		// between part clips. WALK_PROFILE, for example, plays from "walk_profile" to
		// "walk_profile_end".
		int startFrame = _body.movieClip.getFrameLabel(label);
		int endFrame = _body.movieClip.getFrameLabel(label + "_end");
		BodyController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _foot_front.movieClip.getFrameLabel(label);
		endFrame = _foot_front.movieClip.getFrameLabel(label + "_end");
		FootFrontController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _foot_back.movieClip.getFrameLabel(label);
		endFrame = _foot_back.movieClip.getFrameLabel(label + "_end");
		FootBackController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _nose.movieClip.getFrameLabel(label);
		endFrame = _nose.movieClip.getFrameLabel(label + "_end");
		NoseController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _eyes.movieClip.getFrameLabel(label);
		endFrame = _eyes.movieClip.getFrameLabel(label + "_end");
		EyesController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _hair.movieClip.getFrameLabel(label);
		endFrame = _hair.movieClip.getFrameLabel(label + "_end");
		HairController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _noseBehind.movieClip.getFrameLabel(label);
		endFrame = _noseBehind.movieClip.getFrameLabel(label + "_end");
		NoseBehindController.GoToAndPlay(startFrame, endFrame, looping);
		startFrame = _shadow.movieClip.getFrameLabel(label);
		endFrame = _shadow.movieClip.getFrameLabel(label + "_end");
		ShadowController.GoToAndPlay(startFrame, endFrame, looping);
	}

	public void SwapAnimation(FleenAnimations animation, bool looping = false)
	{
		if(_currentAnimation == animation)
		{
			return;
		}
		//Maintain Frame
		string curLabel = _fleenAnimations[(int)_currentAnimation];
		// The offset is measured on the body clip only and applied to every part. If the body is
		// at frame 57 and the current label starts at 50, the offset is 7. A new label starting at
		// 120 then resumes at 127, keeping the walk cycle in step. No clamping to the new end
		// frame is done here.
		int currentOffset = _body.movieClip.currentFrame - _body.movieClip.getFrameLabel(curLabel);

		string label = _fleenAnimations[(int)animation];
		_currentAnimation = animation;

		int startFrame = _body.movieClip.getFrameLabel(label);
		int endFrame = _body.movieClip.getFrameLabel(label + "_end");
		BodyController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _foot_front.movieClip.getFrameLabel(label);
		endFrame = _foot_front.movieClip.getFrameLabel(label + "_end");
		FootFrontController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _foot_back.movieClip.getFrameLabel(label);
		endFrame = _foot_back.movieClip.getFrameLabel(label + "_end");
		FootBackController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _nose.movieClip.getFrameLabel(label);
		endFrame = _nose.movieClip.getFrameLabel(label + "_end");
		NoseController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _eyes.movieClip.getFrameLabel(label);
		endFrame = _eyes.movieClip.getFrameLabel(label + "_end");
		EyesController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _hair.movieClip.getFrameLabel(label);
		endFrame = _hair.movieClip.getFrameLabel(label + "_end");
		HairController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _noseBehind.movieClip.getFrameLabel(label);
		endFrame = _noseBehind.movieClip.getFrameLabel(label + "_end");
		NoseBehindController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
		startFrame = _shadow.movieClip.getFrameLabel(label);
		endFrame = _shadow.movieClip.getFrameLabel(label + "_end");
		ShadowController.JumpToFrameAndPlay(startFrame + currentOffset, startFrame, endFrame, looping);
	}

	public override void ShowSingleFrame(ZoombiniAnimations animation)
	{
		// A ZoombiniAnimations value indexes this class's label array, so its numbers must line up
		// with FleenAnimations. _currentAnimation is not updated, so a later PlayAnimation of the
		// animation recorded there is still skipped.
		string label = _fleenAnimations[(int)animation];
		BodyController.GoToAndStop(label);
		FootFrontController.GoToAndStop(label);
		FootBackController.GoToAndStop(label);
		NoseController.GoToAndStop(label);
		EyesController.GoToAndStop(label);
		HairController.GoToAndStop(label);
		NoseBehindController.GoToAndStop(label);
		ShadowController.GoToAndStop(label);
	}

	public override void ClearOnTweenCompleteEvent()
	{
		zoombiniTweenComplete = null;
	}

	public override void TweenAlongPath(Vector3[] path, int targetSlot, float timeToComplete = -1.0f)
	{
		// Calls made while a tween is running are ignored entirely, including their path and
		// target slot.
		if (!_isTweening)
		{
			_isTweening = true;
			_tweenSlotTarget = targetSlot;
			// A positive time gives a fixed-duration tween. Otherwise, the default of -1 included,
			// the path is travelled at _speed.
			if(timeToComplete > 0)
			{
				// iTween calls the "onupdate" and "oncomplete" methods by name on this GameObject,
				// so renaming those methods breaks the callbacks.
				iTween.MoveTo(gameObject, iTween.Hash (
					"path", path,
					"easetype", iTween.EaseType.linear,
					"onupdate", "OnTweenUpdate",
					"oncomplete", "OnTweenComplete", 
					"time", timeToComplete));
			}
			else
			{
				iTween.MoveTo(gameObject, iTween.Hash (
					"path", path,
					"easetype", iTween.EaseType.linear,
					"onupdate", "OnTweenUpdate",
					"oncomplete", "OnTweenComplete", 
					"speed", _speed));
			}
			PlayAnimation(FleenAnimations.WALK_PROFILE, true);
			if (zoombiniWalking != null)
			{
				zoombiniWalking(true);
			}
		}
	}

	public override void StopTweening()
	{
		// Subscribers are removed before stopping, so an interrupted tween never raises
		// completion. OnTweenComplete does not run here, so LastSlot and the walking animation are
		// left as they were.
		zoombiniTweenComplete = null;
		iTween.Stop (gameObject);
		_isTweening = false;
	}

	private void OnTweenUpdate()
	{
		// A horizontal delta of zero counts as moving right.
		Vector3 diff = gameObject.transform.position - _previousPosition;
		if(diff.x < 0.0f)
		{
			SetOrientation (Orient.LEFT);
		}
		else
		{
			SetOrientation (Orient.RIGHT);
		}
		// Only a downward move of at least the shallow threshold selects WALK_34. For example,
		// diff.y of -0.2 gives WALK_34, while +0.2 or 0.05 gives WALK_PROFILE. SwapAnimation keeps
		// the frame offset, so the stride continues across the switch.
		if(diff.y >= WALK_34_THRESHOLD_SHALLOW)
		{
			SwapAnimation(FleenAnimations.WALK_PROFILE, true);
		}
		else if(diff.y <= -WALK_34_THRESHOLD_SHALLOW)
		{
			if(diff.y <= -WALK_34_THRESHOLD_STEEP)
			{
				SwapAnimation(FleenAnimations.WALK_34, true);
			}
			else
			{
				SwapAnimation(FleenAnimations.WALK_34, true);
			}
		}
		else
		{
			SwapAnimation(FleenAnimations.WALK_PROFILE, true);
		}
		// Updated after the comparison so the next update measures only one step of movement.
		_previousPosition = transform.position;
	}

	private void OnTweenComplete()
	{
		// The flag and LastSlot are set before the events fire, so handlers see the finished state
		// and can start a new tween.
		_isTweening = false;
		LastSlot = _tweenSlotTarget;
		if (zoombiniWalking != null)
		{
			zoombiniWalking(false);
		}
		if(zoombiniTweenComplete != null)
		{
			zoombiniTweenComplete();
		}
		// Runs after the handlers, so an animation a handler starts is replaced by FRONT34 unless
		// it is FRONT34 already.
		PlayAnimation(FleenAnimations.FRONT34, true);
	}

	public override void ReturnToDefaultSortLayer()
	{
		SetSortingLayer(_defaultSortingLayer, false);
	}

	public override void ReturnToDefaultSortOrder()
	{
		SetSortingOrder(_defaultSortingOrder, false);
	}

	/// <summary>
	/// Neither value becomes a default, so ReturnToDefaultSortLayer and ReturnToDefaultSortOrder
	/// undo this call.
	/// </summary>
	public void SetSortingLayerAndOrder( string layer, int order )
	{
		SetSortingLayer(layer, false);
		SetSortingOrder(order, false);
	}

	public override void SetSortingLayer(string layerName, bool setAsDefault)
	{
		// Only a stored default is restored by ReturnToDefaultSortLayer.
		if(setAsDefault == true)
		{
			_defaultSortingLayer = layerName;
		}
		_body.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_foot_front.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_foot_back.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_nose.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_eyes.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_hair.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_noseBehind.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;
		_shadow.gameObject.GetComponent<Renderer>().sortingLayerName = layerName;

	}

	/// <summary>
	/// Works like SetSortingLayer, but for the order within the layer.
	/// </summary>
	public override void SetSortingOrder(int order, bool setAsDefault)
	{
		if(setAsDefault == true)
		{
			_defaultSortingOrder = order;
		}
		_body.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_foot_front.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_foot_back.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_nose.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_eyes.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_hair.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_noseBehind.gameObject.GetComponent<Renderer>().sortingOrder = order;
		_shadow.gameObject.GetComponent<Renderer>().sortingOrder = order;
		
	}

}
