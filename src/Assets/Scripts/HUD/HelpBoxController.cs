/*
 * Adds header and level labels to the dialog box, which supplies the text, buttons, click event
 * and saved time scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpBoxController : DialogBoxController 
{
	[SerializeField]
	Text _headerText;
	[SerializeField]
	Text _levelText;

	public void SetHeader(string header)
	{
		_headerText.text = header;
	}

	public void SetLevel(string level)
	{
		_levelText.text = level;
	}
}
