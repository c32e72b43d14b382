/*
 * Holds the help, map, arrow and skip buttons for one HUD_TYPE. HUDController activates the group
 * whose type matches and pushes its show and enable flags into it. A button left unassigned is
 * skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDButtonGroup : MonoBehaviour 
{
	public HUD_TYPE type;
	[SerializeField]
	GameObject _helpButton;
	[SerializeField]
	GameObject _mapButton;
	[SerializeField]
	GameObject _arrowButton;
	[SerializeField]
	GameObject _skipButton;

	public void ShowHelp(bool show)
	{
		if(_helpButton != null)
		{
			_helpButton.SetActive(show);			
		}
	}

	public void EnableHelp(bool enabled)
	{
		if(_helpButton != null)
		{
			// Only a visible help button is changed, so ShowHelp has to run before EnableHelp for
			// the enable flag to take effect.
			if(_helpButton.activeSelf)
			{
				Button b = _helpButton.GetComponentInChildren<Button>();
				if(b != null)
				{
					b.interactable = enabled;
				}
			}
		}
	}

	public void EnableMap(bool enabled)
	{
		if(_mapButton != null)
		{	
			Button b = _mapButton.GetComponentInChildren<Button>();
			b.interactable = enabled;
		}
	}

	public void EnableArrow(bool enabled)
	{
		if(_arrowButton != null)
		{
			Button b = _arrowButton.GetComponentInChildren<Button>();
			b.interactable = enabled;
		}
	}

	public void ShowSkip(bool show)
	{
		if(_skipButton != null)
		{
			_skipButton.SetActive(show);
		}
	}
}
