/*
 * Shows the mud container's level as a clip frame, where level n is frame n + 1. Fill stores a
 * target level and a callback, then a coroutine steps the frame up on a timer until it passes the
 * target and calls back. DeductMud lowers the level by one per ball and returns false when it is
 * empty.
 */
using UnityEngine;
using System.Collections;

public class MudballMachineCrystalController : SortedEntityAnimationController
{
	private System.Action _callback;
	
	private float _timeBetweenTicks;

	private int _level;

	public int MudLevel
	{
		get { return _level; }
	}

	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		Clip.stop();
	}

	public bool DeductMud()
	{
		if(_level > 0)
		{
			_level--;
			SetMudLevel( _level );
			return true;
		}

		return false;
	}
	
	public void SetMudLevel(int level)
	{
		Clip.setFrame( level + 1 );
	}

	public void Fill( int level, float timeBetweenTicks, System.Action callback)
	{
		_callback = callback;
		_level = level;
		_timeBetweenTicks = timeBetweenTicks;
		StartCoroutine( FillCoroutine() );
	}

	private IEnumerator FillCoroutine()
	{
		// Each pass moves the frame forward by one, because SetMudLevel adds one; the loop ends at
		// frame _level + 1, the same frame SetMudLevel(_level) shows.
		while(Clip.currentFrame <= _level)
		{
			int nextLevel = Clip.currentFrame;
			SetMudLevel(nextLevel);
			yield return new WaitForSeconds( _timeBetweenTicks );
		}

		_callback();
	}
}
