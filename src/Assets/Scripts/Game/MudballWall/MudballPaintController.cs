/*
 * Plays the base-paint and shape-paint animations on a ball. Each Play method stores one callback,
 * jumps to its color's label and plays to that label plus "_end". It also starts a spit sound that
 * chains a glop sound. When the animation ends, PaintAnimationFinished returns the clip to the
 * idle "none" frame and hands off the stored callback once.
 */
using System;
using UnityEngine;

public class MudballPaintController : SortedEntityAnimationController
{
	private const string BASE_PAINT_SOUND_ONE = "swf/MudballWall/audio/NETspit1";
	private const string BASE_PAINT_SOUND_TWO = "swf/MudballWall/audio/NETpaintglop1";

	private const string SHAPE_PAINT_SOUND_ONE = "swf/MudballWall/audio/NETspit2";
	private const string SHAPE_PAINT_SOUND_TWO = "swf/MudballWall/audio/NETpaintglop2";

	private Action _callback;

	/// <summary>
	/// Indexed by the color's enum value, e.g. value 1 gives "red_paint"; index 5 is "none", the
	/// idle frame.
	/// </summary>
	private string[] _ballFrameLables = new string[]
	{
		"blue_paint",
		"red_paint",
		"yellow_paint",
		"pink_paint",
		"green_paint",
		"none",
	};
	
	private string[] _shapeFrameLables = new string[]
	{
		"blue_paint_shape",
		"red_paint_shape",
		"yellow_paint_shape",
		"pink_paint_shape",
		"green_paint_shape",
		"none",
	};
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		Clip.stop();
	}
	
	private void PaintAnimationFinished()
	{
		PlayIdleAnimation();
		
		if(_callback != null)
		{
			// The field is cleared before the call, so a callback that starts another paint can
			// store its own callback without it being wiped.
			Action temp = _callback;
			_callback = null;
			temp();
		}
	}

	public void Hide()
	{
		Clip.setFrame( 0 );
		Clip.stop();
	}

	public void PlayBallPaintAnimation(MudballWallColors color, Action callback = null)
	{		
		_callback = callback;
		string frameLabel = _ballFrameLables[(int)(color)];
		GoToAndPlay(frameLabel, frameLabel + "_end", false, PaintAnimationFinished);

		SecondaryAudioController.PlayResource(BASE_PAINT_SOUND_ONE, 
        	delegate() { 
        	    SecondaryAudioController.PlayResource(BASE_PAINT_SOUND_TWO);
				
        	});
	}

	public void PlayShapePaintAnimation(MudballWallColors color, Action callback = null)
	{		
		_callback = callback;
		string frameLabel = _shapeFrameLables[(int)(color)];
		GoToAndPlay(frameLabel, frameLabel + "_end", false, PaintAnimationFinished);

		SecondaryAudioController.PlayResource(SHAPE_PAINT_SOUND_ONE, 
        	delegate() { 
        	    SecondaryAudioController.PlayResource(SHAPE_PAINT_SOUND_TWO);
				
        	});
	}

	public void PlayIdleAnimation()
	{
		// Lables.None is 5, which selects "none" from the ball labels.
		string frameLabel = _ballFrameLables[(int)Lables.None];
		GoToAndStop(frameLabel);
	}
	
	private enum Lables
	{
		Blue,
		Red,
		Yellow,
		Pink,
		Green,
		None,
	}
}
