/*
 * Drives two squirrel animation clips, an intro one and a game one, keeping only the one in use
 * active, and plays intro, success or failure segments by frame label with an optional completion
 * callback. Spoken-text events from both clips are forwarded to MainController for closed
 * captions, subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;
using System;

public class SquirrelController : MonoBehaviour 
{	
	// PUBLIC METHODS //////////////////////////////////
	public void PlayIntroAnimation(int level = 0, int step = 1, Action callback = null)
	{
		string startClipNameFormat = "open{0}p{1}";
		// Labels come from level+1 and step, e.g. level 0 step 2 plays open1p2 to open1p2_end.
		string startClipName = string.Format(startClipNameFormat, level+1, step);
		string endFrame = startClipName + "_end";

		// Step 1 shows only the intro clip, step 2 only the game clip.
		_intro.gameObject.SetActive(step == 1);
		_game.gameObject.SetActive(step == 2);

		// will use same info to play game version too, since it has same intro
		if(step == 1)
		{
			_intro.GoToAndPlay(startClipName, endFrame, false, callback);
		}
		else
		{
			_game.GoToAndPlay(startClipName, endFrame, false, callback);
		}
	}

	/// <summary>
	/// Stops the animation on frame 0 (blank).
	/// </summary>
	public void StopAndExitScreen()
	{
		if(_intro.gameObject.activeSelf) _intro.SetFrameAndStop(0);
		if(_game.gameObject.activeSelf) _game.SetFrameAndStop(0);
	}

	public void PlayCompleteAnimation(int level, bool success, Action callback=null)
	{
		_intro.gameObject.SetActive(false);
		_game.gameObject.SetActive(true);


		if(success)
		{
			// Levels 3 and up skip the clip and call back at once.
			if(level < 3)
			{
				// Random.Range with ints excludes the upper bound, so this picks success1 to
				// success3.
				int i = UnityEngine.Random.Range(1, 4);
				string startClipNameFormat = "success{0}";
				string startClipName = string.Format(startClipNameFormat, i );
				string endFrame = startClipName + "_end";
				_game.GoToAndPlay(startClipName, endFrame, false, callback);
			}
			else
			{
				// jump right to callback
				if(callback != null) callback();
			}
		}
		else
		{
			// Picks 1 to 4; at level 3 the pick is overridden and failure2 always plays, with the
			// game clip moved to the Below layer at order -1.
			int i = UnityEngine.Random.Range(1, 5);
			string startClipNameFormat = "failure{0}";
			string startClipName = string.Format(startClipNameFormat, i );
			if(i == 3) startClipName = "success2";	// failure3 has no audio synced yet 

			if(level == 3)
			{
				_game._sortingLayerName = "Below";
				_game._orderInLayer = -1;
				_game.UpdateLayerSorting();

				startClipName = "failure2";
			}

			string endFrame = startClipName + "_end";
			_game.GoToAndPlay(startClipName, endFrame, false, callback);
		}
	}

	// PRIVATE METHODS ////////////////////////////////
	void Start()
	{
		_intro.onSpokenTextStart += OnShowCaption;
		_game.onSpokenTextStart += OnShowCaption;
		_intro.onSpokenTextStop += OnHideCaption;
		_game.onSpokenTextStop += OnHideCaption;
	}

	void OnDestroy()
	{
		_intro.onSpokenTextStart -= OnShowCaption;
		_game.onSpokenTextStart -= OnShowCaption;
		_intro.onSpokenTextStop -= OnHideCaption;
		_game.onSpokenTextStop -= OnHideCaption;
	}

	private void OnShowCaption(string filename)
	{
		MainController.Instance.CheckForClosedCaptioning(filename);
	}
	
	private void OnHideCaption(string filename)
	{
		MainController.Instance.HideClosedCaptioning(filename);
	}

	[SerializeField] SortedEntityAnimationController _intro;
	[SerializeField] SortedEntityAnimationController _game;
}
