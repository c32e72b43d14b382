/*
 * Base controller for a cave troll that reacts when a zoombini crosses its trigger colliders.
 * Start collects this object's BoxCollider2D components and disables them. EnableTriggerRegions
 * turns them back on, and its flag tells the derived trigger handler whether to accept or reject.
 * Derived classes supply the clip names through the virtual properties, and each random pick plays
 * a clip from its name through the same name plus "_end". A rejection ends in
 * SendZoombiniBackToGroup, which clears the zoombini reference.
 */
using UnityEngine;
using System;

public class CaveTrollAnimationController : SortedEntityAnimationController
{
	/// <summary>
	/// A roll above 0.5 skips the clip, so about half of accepted crossings show one.
	/// </summary>
	private const float k_acceptPlayChance = 0.5f;
	/// <summary>
	/// Unity's float Random.Range includes both ends, so the roll never exceeds 1.0 and a reject
	/// clip plays whenever the list is non-empty.
	/// </summary>
	private const float k_rejectPlayChance = 1.0f;

	public CustomZoombiniAnimationSync _customZoombiniAnimationSync;
	public PathAnimationController     _pathAnimationController;

	/// <summary>
	/// Reject steps act on this, and SendZoombiniBackToGroup nulls it, so it must be assigned again
	/// before each rejection.
	/// </summary>
	protected ZoombiniController       _zoombini = null;
	protected string                   _pathAnimationName = null;
	protected bool                     _rejecting;
	protected bool                     _introPlayed;

	private BoxCollider2D[]            _triggers;

	/*these should be overridden in derived classes*/
	protected string[]                 _animationSetNames = {"zmb_StoneColdCaves_wheels", "zmb_StoneColdCaves_propeller", "zmb_StoneColdCaves_spring", "zmb_StoneColdCaves_shoes", "zmb_StoneColdCaves_skates"};
	/* can be null if no intro exists */
	protected virtual string[]         Intros{get{return null;}}
	/* can be null if no outro exists */
	protected virtual string[]         Outros{get{return null;}}
	/* can be null if no accepts exist */
	protected virtual string[]         Accepts{get{return null;}}
	/* can be null if no rejects exist */
	protected virtual string[]         Rejects{get{return null;}}

	protected virtual string           Stomp{get{return null;}}
	protected virtual string           PathRoll{get{return null;}}
	protected virtual string           Bite{get{return null;}}

	public string PathAnimationName
	{
		get
		{
			return _pathAnimationName;
		}
		set
		{
			_pathAnimationName = value;
		}
	}

	public ZoombiniController Zoombini
	{
		set
		{
			_zoombini = value;
		}

		get
		{
			return _zoombini;
		}
	}

	public bool HasPlayedIntro
	{
		get
		{
			return _introPlayed;
		}
	}

	protected override void Start()
	{
		// The triggers start disabled, so nothing reacts until EnableTriggerRegions is called.
		_triggers = gameObject.GetComponents<BoxCollider2D>();
		DisableTriggerRegions();

		//Listen for captioning-related events
		onSpokenTextStart += OnShowCaption;
		onSpokenTextStop += OnHideCaption;

		base.Start();
	}

	public void EnableTriggerRegions(bool rejectZoombini)
	{
		_rejecting = rejectZoombini;
		foreach(BoxCollider2D collider in _triggers)
		{
			collider.enabled = true;
		}
	}

	public void DisableTriggerRegions()
	{
		foreach(BoxCollider2D collider in _triggers)
		{
			collider.enabled = false;
		}
	}

	public void PlayRandomIntroAnimation(Action callback)
	{
		_introPlayed = true;
		// There is no null check here, unlike the outro method, so Intros must be non-null.
		int count = Intros.Length;
		if(count > 0)
		{
			// The int overload excludes the maximum. With five intros the index runs 0 to 4, and
			// index 2 plays "intro3" through "intro3_end".
			int index = UnityEngine.Random.Range(0, count);
			string anim = Intros[index];
			GoToAndPlay(anim, anim + "_end", false, callback);
		}
		else
		{
			callback();
		}
	}

	public bool HasOutroAnimation()
	{
		return (Outros != null);
	}

	public void PlayRandomOutroAnimation(Action callback)
	{
		_introPlayed = true;
		if(Outros == null)
		{
			callback();
			return;
		}
		int count = Outros.Length;
		if(count > 0)
		{
			int index = UnityEngine.Random.Range(0, count);
			string anim = Outros[index];
			GoToAndPlay(anim, anim + "_end", false, callback);
		}
		else
		{
			callback();
		}
	}

	protected void PlayAnimation(string startFrameName, string endFrameName = null, Action callback = null)
	{
		// Only this helper gives the shared sync object its begin frame; the random pickers call
		// GoToAndPlay directly.
		_customZoombiniAnimationSync.SetAnimationBeginFrameName(startFrameName);
		GoToAndPlay(startFrameName, endFrameName, false, callback);
	}

	protected void PlayRandomAcceptAnimation()
	{
		int count = Accepts.Length;
		if(count > 0)
		{
			float dice = UnityEngine.Random.Range(0.0f, 1.0f);
			if(dice > k_acceptPlayChance)
			{
				return;
			}
			int index = UnityEngine.Random.Range(0, count);
			string anim = Accepts[index];
			GoToAndPlay(anim, anim + "_end", false, null);
		}
	}

	protected void PlayRandomRejectAnimation(Action callback)
	{
		_zoombini.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		int count = Rejects.Length;
		if(count > 0)
		{
			float dice = UnityEngine.Random.Range(0.0f, 1.0f);
			if(dice > k_rejectPlayChance)
			{
				return;
			}
			int index = UnityEngine.Random.Range(0, count);
			string anim = Rejects[index];
			GoToAndPlay(anim, anim + "_end", false, callback);
		}
		else
		{
			// With an empty reject list the callback runs at once, so the zoombini is still sent
			// back.
			callback();
		}
	}

	protected virtual void SendZoombiniBackToGroup()
	{
		StoneColdCavesController.MoveZoombiniBackToStart(_zoombini);
		_zoombini = null;
	}

	private void OnShowCaption(string filename)
	{
		MainController.Instance.CheckForClosedCaptioning(filename);
	}

	private void OnHideCaption(string filename)
	{
		MainController.Instance.HideClosedCaptioning(filename);
	}

	/// <summary>
	/// Unsubscribing keeps the spoken-text events from calling into a destroyed troll.
	/// </summary>
	protected override void OnDestroy()
	{
		//Stop listening for captioning-related events
		onSpokenTextStart -= OnShowCaption;
		onSpokenTextStop -= OnHideCaption;

		base.OnDestroy();
	}
}
