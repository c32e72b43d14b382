/*
 * Sends this button's color to MudballWallController.ShapeColorChanged when its toggle turns on;
 * turning off and repeats of the last value are ignored.
 */
using UnityEngine;
using pumpkin.events;

public class MudballMachineShapeColorButton : MonoBehaviour
{
	public MudballWallColors _color;
	
	private bool _previousValue = false;
	
	public void OnValueChanged(bool value)
	{
		if(_previousValue == value)
		{
			return;
		}
		
		if(value)
		{
			MudballWallController.ShapeColorChanged( _color );
		}

		_previousValue = value;
	}
}
