using UnityEngine;

public class MudballMachineBallColorButton : MonoBehaviour
{
	public MudballWallColors _color;
	
	private bool _previousValue = false;
	
	/// <summary>
	/// Repeat calls with an unchanged value are ignored. Only a change to true reports the color,
	/// and switching off reports nothing.
	/// </summary>
	public void OnValueChanged(bool value)
	{
		if (_previousValue == value)
		{
			//Why is this called more than once per change? WEIRD
			return;
		}
		
		if (value)
		{
			MudballWallController.BallColorChanged(_color);
		}
		
		_previousValue = value;
	}
}
