/*
 * Drives the captain's timeline clip by picking a labelled segment and playing it from that label
 * to the matching "_end" label through the base class's GoToAndPlay. Most reaction types draw a
 * random label from a fixed list, which a caller can pin by index. The eject, exit and fish-out
 * moves also store a mid-animation callback. Start subscribes three clip events that invoke those
 * stored callbacks and OnDestroy unsubscribes them, so these run separately from the callback
 * handed to GoToAndPlay.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.events;
using System;

public class CaptainAnimationController : SortedEntityAnimationController
{
	/// <summary>
	/// Each value selects a label list in PlayAnimationOfType, except FISHOUT, which maps to one
	/// fixed label.
	/// </summary>
	public enum AnimationType
	{
		INTRO = 0,
		ACCEPT_FIRST = 1,
		ACCEPT = 2,
		REJECT = 3,
		SPLASH = 4,
		TWO_IN_ONE = 5,
		WAITING = 6,
		FISHOUT = 7
	}
	
	#region LABELS
	private const string fishOut = "fish_ZMB_out";
	private const string exit = "exit";
	#endregion

	/// <summary>
	/// Each entry names a start label; the segment played ends at the same text plus "_end".
	/// </summary>
	private List<string> intro = new List<string>(){"intro1", "intro2",  "intro3", "intro4"};
	private List<string> accept_first = new List<string>(){"accept1"};
	private List<string> accept = new List<string>(){"accept2", "complete1"};

	private List<string> reject = new List<string>(){"reject1", "reject2",  "reject3", "reject4","reject5", "reject6",  "reject7", "reject8", "reject9"};
	private List<string> eject = new List<string>(){"eject1", "eject2"};
	private List<string> splashFollowup = new List<string>(){"zmb_splash_followUp1", "zmb_splash_followUp2",  "zmb_splash_followUp3", "zmb_splash_followUp4","zmb_splash_followUp5"};
	private List<string> twoZMBoneSeat = new List<string>(){"twoZMB_oneSeat_1", "twoZMB_oneSeat_2", "reject10"};
	private List<string> waitingTooLong = new List<string>(){"waitingTooLong1", "waitingTooLong2",  "waitingTooLong3", "waitingTooLong4"};

	/// <summary>
	/// Set by the Play*Animation methods below and kept until the next call replaces it; the clip
	/// event handlers invoke whichever one is stored.
	/// </summary>
	private Action _ejectCallback;
	private Action _pushOffCallback;
	private Action _fishOutCallback;

	protected override void Start()
	{
		base.Start();
		Clip.addEventListener("EjectEvent", OnEject);
		Clip.addEventListener("PushOffEvent", OnPushOff);
		Clip.addEventListener("FlingEvent", OnFishOut);

	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Clip.removeEventListener("EjectEvent", OnEject);
		Clip.removeEventListener("PushOffEvent", OnPushOff);
		Clip.removeEventListener("FlingEvent", OnFishOut);
	}

	public void PlayAnimationOfType(AnimationType type, Action callback = null, int specificIndex = -1)
	{
		if (IsPlaying)
		{
			// Clears the sound cache when a new segment interrupts one that is still playing.
			SoundManager.instance.clearCache();
		}

		// Stays empty for FISHOUT, so the random pick is skipped and the label set in the switch
		// is used.
		List<string> animationSet = new List<string>();
		string label = string.Empty;
		switch (type)
		{
			case AnimationType.INTRO:
			{
				animationSet = intro;
			}
			break;
		
			case AnimationType.ACCEPT_FIRST:
			{
				animationSet = accept_first;
			}
			break;

			case AnimationType.ACCEPT:
			{
				animationSet = accept;
			}
			break;

			case AnimationType.REJECT:
			{
				animationSet = reject;
			}
			break;

			case AnimationType.SPLASH:
			{
				animationSet = splashFollowup;
			}
			break;

			case AnimationType.TWO_IN_ONE:
			{
				animationSet = twoZMBoneSeat;
			}
			break;

			case AnimationType.WAITING:
			{
				animationSet = waitingTooLong;
			}
			break;

			case AnimationType.FISHOUT:
			{
				label = fishOut;
			}
			break;
		}

		if (animationSet.Count > 0)
		{
			// Int Random.Range excludes its upper bound, so with the nine reject labels the index
			// is 0 to 8. A specificIndex outside the list, such as 5 for the two accept labels, is
			// ignored and the random pick kept.
			int index = UnityEngine.Random.Range(0, animationSet.Count);
			if (specificIndex > -1 && specificIndex < animationSet.Count)
			{
				index = specificIndex;
			}

			label = animationSet[index];

		}
		
		if(label != string.Empty)
		{
			// For example, TWO_IN_ONE with specificIndex 2 plays from "reject10" to
			// "reject10_end".
			GoToAndPlay(label, label + "_end", false, callback);
		}
	}

	public void PlayEjectAnimation( Action ejectCallback = null, Action finalCallback = null)
	{
		// Picks one of the two eject labels at random, with no index override.
		int index = UnityEngine.Random.Range(0, eject.Count);
		string label = eject[index];
		_ejectCallback = ejectCallback;
		GoToAndPlay(label, label + "_end", false, finalCallback);
	}

	private void OnEject( CEvent e )
	{
		if (_ejectCallback != null)
		{
			_ejectCallback();
		}
	}

	public void PlayExitAnimation(Action pushOffCallback = null, Action finalCallback = null)
	{
		_pushOffCallback = pushOffCallback;
		// Always plays the single exit segment; pushOffCallback runs when the clip raises
		// PushOffEvent.
		GoToAndPlay(exit, string.Concat(exit, "_end"), false, finalCallback);
	}

	private void OnPushOff( CEvent e )
	{
		if (_pushOffCallback != null)
		{
			_pushOffCallback();
		}
	}

	public void PlayFishOutAnimation(Action fishOutCallback = null, Action finalCallback = null)
	{
		_fishOutCallback = fishOutCallback;
		GoToAndPlay(fishOut, string.Concat(fishOut, "_end"), false, finalCallback);
	}

	/// <summary>
	/// Bound to the clip's FlingEvent in Start.
	/// </summary>
	private void OnFishOut( CEvent e )
	{
		if (_fishOutCallback != null)
		{
			_fishOutCallback();
		}
	}
}
