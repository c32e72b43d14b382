/*
 * Sends this button's shape to MudballWallController.ShapeChanged when its toggle turns on;
 * turning off and repeats of the last value are ignored.
 */
using UnityEngine;
using pumpkin.events;

public class MudballMachineShapeButton : MonoBehaviour
{
	public MudballWallShapes _shape;

	private bool _previousValue = false;
	
	public void OnValueChanged(bool value)
	{
		if(_previousValue == value)
		{
			return;
		}
		
		if(value)
		{
			MudballWallController.ShapeChanged( _shape );
		}

		_previousValue = value;
	}
}
