/*
 * Lists up to five saved games as toggles in one toggle group, with a new-game entry in the first
 * free slot, and turns the Start, Delete, Cancel and intro buttons into events. Start and Delete
 * report the name of the selected toggle. Show builds the toggles from a resource prefab and Hide
 * destroys them, so each Show is meant to be followed by a Hide. The selection is read back by
 * scanning the toggles for the one that is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChooseGamePanel : MonoBehaviour 
{
	[SerializeField]
	GameObject _listOfNames;
	List<NameToggle> _toggles;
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
	Text _watchIntroText;

	public delegate void GameNameSelected(string gameName);
	public event GameNameSelected gameNameSelected; 
	public delegate void NewGameSelected();
	public event NewGameSelected newGameSelected;
	public delegate void GameNameDeleted(string gameName);
	public event GameNameDeleted gameNameDeleted;
	public delegate void ChooseGameCancelled();
	public event ChooseGameCancelled chooseGameCancelled;
	public delegate void ViewIntroSelected();
	public event ViewIntroSelected viewIntroSelected;

	/// <summary>
	/// Names after index 4 are not listed, and the new-game toggle appears only when fewer than
	/// five names are given.
	/// </summary>
	const int MAX_NAMES = 5;

	void Start()
	{
		
	}

	public void Show(List<string> names, bool allowCancel = true)
	{
		gameObject.SetActive(true);
		_toggles = new List<NameToggle>();
		for(int i = 0; i < MAX_NAMES; i++)
		{
			// Example: 3 names give toggles at indices 0 to 2 and the new-game toggle at index 3,
			// while 5 names give no new-game toggle.
			if(i < names.Count)
			{
				//add a toggle for the existing game
				AddToggle(names[i], false);
			}
			else if (i == names.Count)
			{
				//add a toggle for a new game
				AddToggle(DataManager.Instance.GetGameString("New_Game"), true);
			}
		}
		// allowCancel only greys the button out, and the label below is set only while the button
		// object is active.
		_cancelButton.interactable = allowCancel;
		DataManager dm = DataManager.Instance;
		_titleText.text = dm.GetGameString("User_Select_Title").ToUpper();
		if(_cancelButton.gameObject.activeSelf)
		{
			_cancelButtonText.text = dm.GetGameString("Cancel_Btn").ToUpper();
		}
		_startButtonText.text = dm.GetGameString("Start_Btn").ToUpper();
		_deleteButtonText.text = dm.GetGameString("Delete_Btn").ToUpper();
		// Start and Delete stay disabled until a toggle change arrives through ToggleToggled.
		_startButton.interactable = false;
		_deleteButton.interactable = false;
		_watchIntroText.text = dm.GetGameString("Watch_Intro").ToLower();
	}

	void AddToggle(string toggleName, bool isNewUser)
	{
		GameObject nameToggleObject = Resources.Load("HUD/Toggle - Username") as GameObject;
		GameObject go = GameObject.Instantiate(nameToggleObject);
		go.transform.SetParent(_listOfNames.transform, false);
		Toggle t = go.GetComponent<Toggle>();
		t.isOn = false;
		// Sharing the list's ToggleGroup lets the group switch off the previous choice when
		// another toggle is picked.
		t.group = _listOfNames.GetComponent<ToggleGroup>();
		go.GetComponent<Toggle>().isOn = false;
		NameToggle nt = go.GetComponent<NameToggle>();
		nt.SetName(toggleName);
		nt.IsNewUserToggle = isNewUser;
		nt.nameToggled += ToggleToggled;
		_toggles.Add(nt);
	}

	/// <summary>
	/// Any toggle change enables Start, but Delete is enabled only when an existing game is
	/// selected and never for the new-game toggle. The click sound plays only when a toggle turns
	/// on.
	/// </summary>
	void ToggleToggled(bool on)
	{
		_startButton.interactable = true;
		NameToggle t = GetSelectedToggle();
		_deleteButton.interactable = t != null && !t.IsNewUserToggle;
		if(on)
		{
			MainController.Instance.PlayUIClick();
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		if(_toggles != null) 
		{
			foreach(NameToggle nt in _toggles)
			{
				Destroy(nt.gameObject);
			}
			_toggles = null;
		}
	}

	public void OnStartButton()
	{
		NameToggle t = GetSelectedToggle();
		if(t != null)
		{
			if(t.IsNewUserToggle)
			{
				if(newGameSelected != null) newGameSelected();
			}
			else
			{
				if(gameNameSelected != null) gameNameSelected(t.GetName());
			}
		}
	}

	public void OnDeleteButton()
	{
		NameToggle t = GetSelectedToggle();
		if(t != null)
		{
			if(!t.IsNewUserToggle)
			{
				if(gameNameDeleted != null) gameNameDeleted(t.GetName());
			}
		}
	}

	public void OnCancelButton()
	{
		if(chooseGameCancelled != null) chooseGameCancelled();
	}

	/// <summary>
	/// Returns the first toggle that is on, or null when none is, and relies on _toggles having
	/// been built by Show.
	/// </summary>
	NameToggle GetSelectedToggle()
	{
		NameToggle retVal = null;
		foreach(NameToggle nt in _toggles)
		{
			if(nt.gameObject.GetComponent<Toggle>().isOn)
			{
				retVal = nt;
				break;
			}
		}
		return retVal;
	}

	public void OnViewIntroButton()
	{
		if(viewIntroSelected != null) viewIntroSelected();
	}
}
