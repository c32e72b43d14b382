/*
 * Lets the player type a name for a new game, enables Start only once the name has non-whitespace
 * text, and reports Start, Cancel and View Intro as events. The input is cleared after a start is
 * reported and on cancel, so in those cases the next Show begins empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGamePanel : MonoBehaviour 
{
	[SerializeField]
	Text _titleText;
	[SerializeField]
	Button _cancelButton;
	[SerializeField]
	Text _cancelButtonText;
	[SerializeField]
	Button _startButton;
	[SerializeField]
	Text _startButtonText;
	[SerializeField]
	Button _deleteButton;
	[SerializeField]
	Text _deleteButtonText;
	[SerializeField]
	InputField _inputField;
	[SerializeField]
	Text _placeholderTextField;
	[SerializeField]
	Text _watchIntroText;

	public delegate void GameNameEntered(string gameName);
	public event GameNameEntered gameNameEntered;
	public delegate void NewGameCancelled();
	public event NewGameCancelled newGameCancelled;
	public delegate void ViewIntroSelected();
	public event ViewIntroSelected viewIntroSelected;

	void Start()
	{

	}

	public void Show(bool allowCancel = true)
	{
		gameObject.SetActive(true);
		_startButton.interactable = false;
		_cancelButton.interactable = allowCancel;
		DataManager dm = DataManager.Instance;
		_titleText.text = dm.GetGameString("Game_Name_Title").ToUpper();
		_cancelButtonText.text = dm.GetGameString("Cancel_Btn").ToUpper();
		_startButtonText.text = dm.GetGameString("Start_Btn").ToUpper();
		_deleteButtonText.text = dm.GetGameString("Delete_Btn").ToUpper();
		// Nothing in this panel ever enables Delete.
		_deleteButton.interactable = false;
		_placeholderTextField.text = dm.GetGameString("Enter_Name");
		_watchIntroText.text = dm.GetGameString("Watch_Intro").ToLower();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnValueChange(string newValue)
	{
		_startButton.interactable = nameIsValid(newValue);
	}

	public void OnEndEdit(string value)
	{
	}

	bool nameIsValid(string newName)
	{
		// Example: "  abc " trims to "abc" and is valid, while "   " trims to "" and keeps Start
		// disabled.
		newName = newName.Trim();
		bool retVal = false;
		if(newName.Length > 0)
		{
			retVal = true;
		}
		return retVal;
	}

	public void OnCancel()
	{
		_inputField.text = string.Empty;
		if(newGameCancelled != null) newGameCancelled();
	}

	public void OnStart()
	{
		// The name is trimmed before it is sent, and the field is cleared only when a subscriber
		// has received it.
		if(gameNameEntered != null)
		{
			string name = _inputField.text.Trim();
			gameNameEntered(name);
			_inputField.text = string.Empty;
		}
	}

	public void OnViewIntroButton()
	{
		if(viewIntroSelected != null) viewIntroSelected();
	}
}
