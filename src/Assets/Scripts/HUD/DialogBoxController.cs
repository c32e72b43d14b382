/*
 * Shows a message with as many buttons as there are labels, and reports a click as the clicked
 * button's index in _buttons through dialogBoxButtonEvent. The caller that pauses the game around
 * the box fills and reads previousTimescale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogBoxController : MonoBehaviour 
{
	[SerializeField]
	Text _messageText;
	[SerializeField]
	List<Button> _buttons;
	public delegate void DialogBoxButtonrEvent(int buttonIndex);
	public event DialogBoxButtonrEvent dialogBoxButtonEvent;
	public float previousTimescale;

	void Start() 
	{
	}

	public void SetText(string mainText, List<string> buttonText)
	{
		_messageText.text = mainText;
		initButtons(buttonText);
	}

	void initButtons(List<string> buttonText)
	{
		//Hide all buttons	
		foreach(Button b in _buttons)
		{
			b.gameObject.SetActive(false);
		}
		//initialize the necessary ones
		int i = 0;
		// Labels map to buttons by position, so the first string goes on _buttons[0], and any
		// button without a label stays hidden.
		foreach(string s in buttonText)
		{
			Button b = _buttons[i];
			b.gameObject.SetActive(true);
			Text text = b.GetComponentInChildren<Text>();
			text.text = s;
			i++;
		}
	}

	public void OnButtonClicked(BaseEventData e)
	{
		GameObject buttonObject = e.selectedObject;
		Button b = buttonObject.GetComponent<Button>();
		if(b != null)
		{
			int buttonIndex = _buttons.IndexOf(b);
			if(dialogBoxButtonEvent != null) dialogBoxButtonEvent(buttonIndex);
		}
	}


}
