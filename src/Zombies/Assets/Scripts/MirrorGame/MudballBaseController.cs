/*
 * Controls the mudball body clip. The clip starts stopped, jumps to labelled poses for forming,
 * flying and splatting, and toggles child layers so that at most one color shows.
 * PlayFormingAnimation plays the forming segment and passes FormingAnimationFinished along with
 * it. That handler parks the clip on the formed pose, hides all colors and fires the stored
 * callback once.
 */
using UnityEngine;
using pumpkin.display;

public class MudballBaseController : SortedEntityAnimationController
{
	private System.Action _callback;

	private enum Lables
	{
		Form_Ball,
		Formed_Ball,
		Ball_Fly,
		Ball_Splat_Big,
		Ball_Splat_Small
	}
	
	private enum ColorLayers
	{
		Blue,
		Red,
		Yellow,
		Pink,
		Green,
		None
	}
	
	private string[] _frameLables = new string[]
									{
										"form_ball",	//Form_Ball,
										"formed_ball",	//Formed_Ball,
										"ball_fly",		//Ball_Fly,
										"ball_splat_big",//Ball_Splat_Big
										"ball_splat_small"//Ball_Splat_Small
									};
		
	/// <summary>
	/// Entries 0 to 4 line up with ColorLayers Blue to Green; None has no entry, so selecting it
	/// hides every layer.
	/// </summary>
	private string[] _colorNames = new string[]
									{
										"color_ball_blue_clip",		//Blue
										"color_ball_red_clip",		//Red
										"color_ball_yellow_clip",	//Yellow
										"color_ball_pink_clip",		//Pink
										"color_ball_green_clip"		//Green
									};


	protected override void Start()
	{
		base.Start();
		Clip.stop();
	}
	
	private void SetColor(ColorLayers color)
	{
		Clip.getChildByName(_colorNames[0]).visible = color == ColorLayers.Blue;
		Clip.getChildByName(_colorNames[1]).visible = color == ColorLayers.Red;
		Clip.getChildByName(_colorNames[2]).visible = color == ColorLayers.Yellow;
		Clip.getChildByName(_colorNames[3]).visible = color == ColorLayers.Pink;
		Clip.getChildByName(_colorNames[4]).visible = color == ColorLayers.Green;
	}
	
	private void FormingAnimationFinished()
	{
		string label = _frameLables[(int)Lables.Formed_Ball];
		
		GoToAndStop(label);
		
		DisableColors();
		
		// The callback is copied and cleared before it runs, so a callback that starts another
		// forming animation keeps its new callback instead of having it wiped.
		if (_callback != null)
		{
            System.Action callback = _callback;
			_callback = null;
			callback();
		}
	}
	
	public void Hide()
	{
		this.Clip.setFrame(0);
		Clip.stop();
	}

	public void PlayFormingAnimation(System.Action callback = null)
	{
		_callback = callback;
		
		string formingLabel = _frameLables[(int)Lables.Form_Ball];
		GoToAndPlay(formingLabel, formingLabel + "_end", false, FormingAnimationFinished);
	}
	
	public void PlayStartAnimation()
	{
		// Uses the first frame of the forming segment as the resting start pose.
		string startLabel = _frameLables[(int)Lables.Form_Ball];
		
		GoToAndStop(startLabel);
	}
	
	public void PlayBallFly()
	{
		string ballFlyLabel = _frameLables[(int)Lables.Ball_Fly];
		
		GoToAndStop(ballFlyLabel);
	}
	
	public void PlayBigBallSplat()
	{
		string ballSplatBigLabel = _frameLables[(int)Lables.Ball_Splat_Big];
		
		GoToAndStop(ballSplatBigLabel);
	}
	
	public void PlayerSmallBallSplat()
	{
		string ballSplatSmallLabel = _frameLables[(int)Lables.Ball_Splat_Small];
		
		GoToAndStop(ballSplatSmallLabel);
	}
	
	public void SetColor(MudballWallColors color)
	{
		// MudballWallColors.None and any other unlisted value leave the current color layers
		// unchanged; use DisableColors to hide them.
		switch(color)
		{
			case MudballWallColors.Red:
				SetColor(ColorLayers.Red);
				break;
				
			case MudballWallColors.Blue:
				SetColor(ColorLayers.Blue);
				break;
				
			case MudballWallColors.Yellow:
				SetColor(ColorLayers.Yellow);
				break;
				
			case MudballWallColors.Pink:
				SetColor(ColorLayers.Pink);
				break;

			case MudballWallColors.Green:
				SetColor(ColorLayers.Green);
				break;
		}
	}
	
	public void DisableColors()
	{
		SetColor(ColorLayers.None);
	}
}
