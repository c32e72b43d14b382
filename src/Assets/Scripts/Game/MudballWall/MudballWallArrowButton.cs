/*
 * Fires Animator triggers on the arrow: a click sets Highlight and a hover sets Idle.
 */
using UnityEngine;

public class MudballWallArrowButton : MonoBehaviour
{
	private const string IDLE_ANIMATION_TRIGGER = "Idle";
	private const string HIGHLIGHT_ANIMATION_TRIGGER = "Highlight";
	
	public Sprite _highlight;
	public Sprite _neutral;

	private Animator _animator;

	protected void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void Highlight()
	{
		_animator.SetTrigger(HIGHLIGHT_ANIMATION_TRIGGER);
	}
	
	public void Idle()
	{
		_animator.SetTrigger(IDLE_ANIMATION_TRIGGER);
	}

	public void Clicked()
	{
		Highlight();
	}

	public void Hover()
	{
		Idle();
	}
}
