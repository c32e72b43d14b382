/*
 * Drives a clickable switch crystal. A click toggles an on/off state, raises OnSwitchClicked with
 * the new state, then plays a pull or push sound and animation. Clicks are ignored while paused or
 * disabled, and each click disables the switch until IsEnabled is set again. Highlight prompts are
 * gated by _isHighlightOn, so a prompt plays only once until it is cleared, and the reset prompt
 * waits for any running animation to finish first.
 */
using UnityEngine;
using System.Collections;
using pumpkin.display;

public class MirrorSwitchController : MonoBehaviour
{
	public event System.Action<bool>	OnSwitchClicked;

	private bool	_isEnabled		= false;
	public bool	IsEnabled
	{
		get { return _isEnabled; }
		set { _isEnabled = value; }
	}

	[SerializeField]
	protected SortedEntityAnimationController	crystalAnimation;

	private bool	_isSwitchOn		= false;
	private bool	_isHighlightOn	= false;

	private enum	CrystalFrames
	{
		Neutral = 0,
		PromptToSwitch = 1,
		Switch = 2,
		PromptToReset = 3,
		Reset = 4,
		RemoveHighlight = 5,
	}

	/// <summary>
	/// Indexed by the CrystalFrames values, so the order here must match the enum; each label plus
	/// "_end" marks the segment that plays.
	/// </summary>
	private string[] labels = new string[]
							{	"neutral",
								"prompt_to_start",
								"start",
								"prompt_to_reset",
								"reset",
		                        "removeHighlight"
							};

	public void PromptToSwitch()
	{
		//Don't play if we're already highlighted
		if (_isHighlightOn)
		{
			return;
		}

		_isHighlightOn = true;

		string label = GetLabelString(CrystalFrames.PromptToSwitch);

		//Don't play sound; don't want to collide with others.
		crystalAnimation.GoToAndPlay(label, label + "_end", false);
	}
	
	public void PromptToReset()
	{
		//No need to stomp over active animation
		if (!_isHighlightOn)
		{
			return;
		}

		_isHighlightOn = false;
		StartCoroutine(DoPromptToReset());
	}

    private IEnumerator DoPromptToReset()
	{
		// Polls once per frame until the current clip stops, so the looping reset prompt does not
		// cut off a switch or highlight animation.
		while (crystalAnimation.IsPlaying)
		{
			yield return 0;
		}		

		string label = GetLabelString(CrystalFrames.PromptToReset);
		
		crystalAnimation.GoToAndPlayLoopCallback(label, label + "_end", true, null, ()=>{
			MirrorSoundController.PlayLeverGlow();
		});
    }
	
	public void RemoveHighlight()
	{
		//No need to stomp over active animation
		if (!_isHighlightOn)
		{
			return;
		}

		_isHighlightOn = false;
		
		string label = GetLabelString(CrystalFrames.RemoveHighlight);
		
		crystalAnimation.GoToAndPlay(label, label + "_end", false);
	}
	
	private void Switch()
	{
		MirrorSoundController.PlayLeverPull();

		string label = GetLabelString(CrystalFrames.Switch);
		
		crystalAnimation.GoToAndPlay(label, label + "_end", false);
	}
	
	private void Reset()
	{
		MirrorSoundController.PlayLeverPush();
		
		string label = GetLabelString(CrystalFrames.Reset);
		
		crystalAnimation.GoToAndPlay(label, label + "_end", false);
	}

	private string GetLabelString(CrystalFrames frame)
	{
		return labels[(int)frame];
	}
	
	private void OnMouseUpAsButton()
	{
		if (!IsEnabled || DataManager.Instance.GameIsPaused)
		{
			return;
		}

		// Turned off before the handler runs, so a double click can't toggle twice; something must
		// set IsEnabled again before the next click.
		IsEnabled		= false;
		_isSwitchOn		= !_isSwitchOn;
		
		if (OnSwitchClicked != null)
		{
			OnSwitchClicked(_isSwitchOn);
		}

		if (_isSwitchOn)
		{
			Switch();
		}
		else
		{
			Reset();
		}
	}

}
