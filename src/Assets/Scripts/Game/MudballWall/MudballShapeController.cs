/*
 * Shows the shape mark on a ball as the clip frame labeled "<shape>_<color>": the shape enum's
 * name in lower case, then the word _frameLables gives for the color's value. For example, color
 * value 1 gives "<shape>_red". SetColor and SetShape each take the other half from its stored
 * field.
 */
using System;
using UnityEngine;

public class MudballShapeController : SortedEntityAnimationController
{
	private MudballWallShapes _shape = MudballWallShapes.None;
	private MudballWallColors _color = MudballWallColors.None;
	
	private string[] _frameLables = new string[]
	{
		"blue",
		"red",
		"yellow",
		"pink",
		"green",
		"none",
	};
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
		SetShapeAndColor(MudballWallShapes.None, MudballWallColors.None);
	}

	public void Hide()
	{
		Clip.setFrame( 0 );
		Clip.stop();
	}

	/// <summary>
	/// Records the color without moving the frame; the next SetShape uses it.
	/// </summary>
	public void SetColorLabel(MudballWallColors color)
	{
		_color = color;
	}
	
	public void SetColor(MudballWallColors color)
	{
		string shapePrefix = _shape.ToString().ToLower();
		string colorPostfix = _frameLables[(int)(color)];
		GoToAndStop(shapePrefix + "_" + colorPostfix);
		_color = color;
	}
	
	public void SetShape(MudballWallShapes shape)
	{
		string shapePrefix = shape.ToString().ToLower();
		string colorPostfix = _frameLables[(int)(_color)];
		GoToAndStop(shapePrefix + "_" + colorPostfix);
		_shape = shape;
	}

	public void SetShapeAndColor(MudballWallShapes shape, MudballWallColors color)
	{
		_color = color;
		_shape = shape;
		
		// Either half being None shows the blank "none_none" frame instead of building a label.
		if(shape == MudballWallShapes.None || color == MudballWallColors.None)
		{
			GoToAndStop("none_none");
			return;
		}
		
		string prefix = _shape.ToString().ToLower();
		string postfix = _frameLables[(int)(_color)];
		GoToAndStop(prefix + "_" + postfix);
	}
}
