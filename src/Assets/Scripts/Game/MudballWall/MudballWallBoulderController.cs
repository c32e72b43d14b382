/*
 * Throws a boulder through its Animator. LaunchBoulder sets two blend floats from the platform and
 * hatch, picks one of three sprites, stores the callback and fires the Launch trigger.
 * LaunchFinished hands off the stored callback once.
 */
using System;
using UnityEngine;

public class MudballWallBoulderController : MonoBehaviour
{
	private const string FALL_ANIMATION_PARAMETER_NAME = "FallValue";
	private const string LAUNCH_ANIMATION_PARAMETER_NAME = "LaunchValue";
	private const string LAUNCH_TRIGGER_NAME = "Launch";
	
	private const float NUM_LAUNCH_ANIMATIONS = 5.0f;
	private const float NUM_FALL_ANIMATIONS = 3.0f;
	
	
	public Sprite _boulder1;
	public Sprite _boulder2;
	public Sprite _boulder3;

	private Animator _animator;
	private SpriteRenderer _spriteRenderer;
	
	private Action _callback;

	private void Start()
	{
		_animator = GetComponent<Animator>();
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void SetBoulderType(int boulderType)
	{
		// Any type other than 0, 1 or 2 keeps the current sprite.
		switch(boulderType)
		{
			case 0:
				_spriteRenderer.sprite = _boulder1;
				break;
			case 1:
				_spriteRenderer.sprite = _boulder2;
				break;
			case 2:
				_spriteRenderer.sprite = _boulder3;
				break;
		}
	}
	
	private void SetFallAnimation(int platform)
	{
		// all of boulder animation is computed using the row number
		float value = (float)platform / (NUM_FALL_ANIMATIONS - 1.0f);
		// Divides by 2, so platforms 0, 1 and 2 map to 0, 0.5 and 1.0.
		_animator.SetFloat(FALL_ANIMATION_PARAMETER_NAME, value);
	}
	
	private void SetLaunchAnimation(int hatch)
	{
		// all of boulder animation is computed using the column number
		float value = (float)hatch / (NUM_LAUNCH_ANIMATIONS - 1.0f);
		// Divides by 4, so hatches 0 to 4 map to 0, 0.25, 0.5, 0.75 and 1.0.
		_animator.SetFloat(LAUNCH_ANIMATION_PARAMETER_NAME, value);
	}

	private void LaunchFinished()
	{
		if(_callback != null)
		{
			Action temp = _callback;
			_callback = null;
			temp.Invoke();
		}
	}

	public void LaunchBoulder(int hatch, int platform, int boulderType, Action callback)
	{
		SetFallAnimation(platform);
		SetLaunchAnimation(hatch);
		SetBoulderType(boulderType);
		
		_callback = callback;
		_animator.SetTrigger(LAUNCH_TRIGGER_NAME);
	}
}
