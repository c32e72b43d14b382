/*
 * Coordinates the mudball's base, shape and paint controllers. Forming resets the shape to no
 * color. Each paint call plays the paint animation, then applies the chosen color to the base or
 * shape and fires the caller's callback once.
 */
using UnityEngine;

public class MudballClipController : MonoBehaviour
{
	public MudballBaseController 	_baseController;
	public MudballShapeController 	_shapeController;
	public MudballPaintController 	_paintController;

	/// <summary>
	/// Shared by both paint calls, so starting one paint before the other finishes replaces the
	/// pending callback.
	/// </summary>
	private System.Action 	_callback;
	private MudballWallColors 	_baseColor;
	private MudballWallColors 	_shapeColor;

	private void BallPaintFinished()
	{
		_baseController.SetColor(_baseColor);
		
		if (_callback != null)
		{
            System.Action callback = _callback;
			_callback = null;
			callback();
		}
	}
	
	private void ShapePaintFinished()
	{
		_shapeController.SetColor(_shapeColor);
		
		if (_callback != null)
		{
            System.Action callback = _callback;
			_callback = null;
			callback();
		}
	}

	public void Hide()
	{
		_baseController.Hide();
		_paintController.Hide();
		_shapeController.Hide();
	}

	public void FormMudball(System.Action callback)
	{
		_shapeColor = MudballWallColors.None;
		_shapeController.SetColorLabel(_shapeColor);
		// This callback goes straight to the base controller and does not use _callback.
		_baseController.PlayFormingAnimation(callback);
	}
	
	public void PaintBase(MudballWallColors color, System.Action callback = null)
	{
		_callback = callback;
		_baseColor = color;
		_paintController.PlayBallPaintAnimation(color, BallPaintFinished);
	}
	
	public void ChangeShape(MudballWallShapes shape)
	{
		_shapeController.SetShape(shape);
	}
	
	public void PaintShape(MudballWallColors color, System.Action callback = null)
	{
		_callback = callback;
		_shapeColor = color;
		_paintController.PlayShapePaintAnimation(color, ShapePaintFinished);
	}

}
