/*
 * Each unpaused click cycles through a list of objects, showing one at a time or none. It plays an
 * optional sound and reports the egg as found on every click.
 */
using UnityEngine;
using System.Collections.Generic;

public class EasterEggGroup : EasterEggBase 
{
	[SerializeField]
	private List<GameObject> _elements;
	
	[SerializeField]
	private string _sfx;
	
	private int _currentIndex;
		
	private void Start()
	{
		_currentIndex = 0;
		UpdateDisplay();
	}
	
	private void OnMouseUpAsButton()
	{
		if ( !DataManager.Instance.GameIsPaused )
		{	
			// With three elements the index runs 0,1,2,3,0; at 3 no element matches, so all are
			// hidden.
			_currentIndex = ( _currentIndex + 1 ) % ( _elements.Count + 1 ); // +1 for off state
			UpdateDisplay();
			
			if ( _sfx != string.Empty )
			{
				SecondaryAudioController.PlayResource( _sfx );
			}
			
			OnEasterEggFound();
		}
	}
	
	private void UpdateDisplay()
	{
		int i = 0;
		foreach ( GameObject element in _elements )
		{
			element.SetActive( i == _currentIndex );
			i++;
		}
	}
}
