/*
 * Each click, when no part is playing, plays the next named segment from its start label to its
 * matching "_end" label. The list wraps around, and the egg is reported found when the segment
 * ends.
 */
using UnityEngine;

public class MultipartEasterEggAnimation : EasterEggBase
{
	[SerializeField]
	private SortedEntityAnimationController _animation;
	
	private bool _isPlaying;
	
	[SerializeField]
	private string[] _startFrames;
	
	private int _currentIndex;
	
	void OnMouseUpAsButton()
	{
		if ( !_isPlaying )
		{
			_isPlaying = true;
		
			string s =  _startFrames[ _currentIndex ];
			string e = string.Format( "{0}_end", s );
			
			_animation.GoToAndPlay( s, e, false, OnAnimationDone );
			
			// Advanced right after starting, so the next click plays the following part; with 3
			// parts the order is 0,1,2,0.
			_currentIndex = ( _currentIndex + 1 ) % _startFrames.Length;
		}
	}
	
	private void OnAnimationDone()
	{
		_isPlaying = false;
		OnEasterEggFound();
	}
}
