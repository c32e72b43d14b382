/*
 * Plays a full one-shot animation when clicked and reports the egg as found once it ends. Clicks
 * are ignored while it plays or while the game is paused. A playing true/false event is raised
 * around the clip.
 */
using UnityEngine;

public class EasterEggAnimation : EasterEggBase
{
	public delegate void EasterEggAnimationPlaying( bool playing );
	public event EasterEggAnimationPlaying easterEggAnimationPlaying;
	
	[SerializeField]
	private SortedEntityAnimationController _animation;
	
	private bool _isPlaying;
	
	void OnMouseUpAsButton()
	{
		if ( !_isPlaying && !DataManager.Instance.GameIsPaused )
		{
			// Set before starting, so further clicks cannot restart the clip mid-play.
			_isPlaying = true;
			
			_animation.GoToAndPlayByIndex( 0, _animation.Clip.totalFrames, false, OnAnimationDone );
			
			if ( easterEggAnimationPlaying != null )
			{
				easterEggAnimationPlaying( true );
			}
		}
	}
	
	private void OnAnimationDone()
	{
		_isPlaying = false;
		
		if ( easterEggAnimationPlaying != null )
		{
			easterEggAnimationPlaying( false );
		}
		
		OnEasterEggFound();
	}
}
