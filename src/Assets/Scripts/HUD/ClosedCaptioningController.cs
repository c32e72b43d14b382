/*
 * Shows caption text on its own canvas and can raise that canvas to sort order 100, then drop it
 * back to the order captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClosedCaptioningController : MonoBehaviour 
{
	[SerializeField]
	Text _textField;
	int _defaultSortOrder;
	Canvas _canvas;

	void Start() 
	{
		_canvas = GetComponent<Canvas>();
		_defaultSortOrder = _canvas.sortingOrder;
	}

	public void DisplayString(string s)
	{
		_textField.text = s;
	}

	public void DisplayOnTop()
	{
		// _canvas stays null until Start has run.
		if(_canvas != null)
		{
			_canvas.sortingOrder = 100;
        }
	}

	public void ReturnToDefaultSortOrder()
	{
		if(_canvas != null)
		{
			_canvas.sortingOrder = _defaultSortOrder;
		}
	}
}
