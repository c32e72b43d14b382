/*
 * Runs the options panel: audio, language, captions and developer toggles, user switching, and
 * cheat actions. SetParent must run first, since it stores the map and DataManager and copies the
 * current user's settings into the toggles; the bool toggle handlers skip work until then, while
 * UpdateScreenText and the cheats use the stored references directly. Toggle changes are written
 * back through DataManager, and language and path-level changes are announced through the
 * languageChanged and levelsChanged events. Switching users opens the user management panel and
 * subscribes to its events until an exit handler clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class OptionsController : MonoBehaviour 						
{
	private DataManager _dm;

	[Header("Top Elements")]
	[SerializeField] private Text _titleText;
	[SerializeField] private Button _userButton;
	[SerializeField] private Button _creditsButtons;

	[Header("Audio Options")]
	[SerializeField] private GameObject _audioElements;
	[SerializeField] private Toggle _sfxToggle;
	[SerializeField] private Toggle _musicToggle;

	[Header("Language Options")]
	[SerializeField] private GameObject _languageElements;
	[SerializeField] private Toggle _englishToggle;
	[SerializeField] private Toggle _spanishToggle;
	[SerializeField] private Toggle _captionsToggle;

	[SerializeField] private bool _showLanguageElements = true;

	[Header("Developer Options")]
	[SerializeField] private GameObject _developerElements;
	[SerializeField] private Toggle _debugToggle;
	/// <summary>
	/// Indexed by path number and read by UpdatePathLevels.
	/// </summary>
	[SerializeField] private Text[] _levelIndicators;

	public delegate void LanguageChanged();
	public event LanguageChanged languageChanged;

	public delegate void LevelsChanged();
	public event LevelsChanged levelsChanged;

	private MapController _map;
	private UserManagementController _umc;

	public void SetParent(MapController map)
	{
		_map = map;
		_dm = DataManager.Instance;

		_sfxToggle.isOn = _dm.CurrentUserData.sfx;
		_musicToggle.isOn = _dm.CurrentUserData.music;

		if (_developerElements != null)
		{
			_developerElements.SetActive(_dm.ShowDebugContent);
		}

		if (_englishToggle != null)
		{
			_englishToggle.isOn = _dm.CurrentUserData.language == Language.ENGLISH;
		}

		if (_spanishToggle != null)
		{
			_spanishToggle.isOn = _dm.CurrentUserData.language == Language.SPANISH;
		}

		if (_captionsToggle != null)
		{
			_captionsToggle.isOn = _dm.CurrentUserData.captions;
			// Captions are editable only while English is selected, matching what OnLanguageToggle
			// sets.
			_captionsToggle.interactable = _dm.CurrentUserData.language == Language.ENGLISH;
		}

		if (_debugToggle != null)
		{
			_debugToggle.isOn = _dm.ShowDebugContent;
		}

		// Uses Unity's object-to-bool test, so a missing or destroyed panel is skipped.
		if (_languageElements)
		{
			_languageElements.SetActive(_showLanguageElements);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);

		UpdateScreenText();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// Does nothing while the panel is inactive, which is why Show activates the panel first and
	/// then calls this. Strings come localized from DataManager; titles are upper-cased and the
	/// credits label is lower-cased.
	/// </summary>
	public void UpdateScreenText()
	{
		if (gameObject.activeSelf)
		{
			_titleText.text = _dm.GetGameString("Options_Title").ToUpper();
			_userButton.GetComponentInChildren<Text>().text = _dm.GetGameString("Change_User").ToUpper();

			// The credits label is refreshed only when that button exists and is itself active.
			if (_creditsButtons != null && _creditsButtons.gameObject.activeSelf)
			{
				_creditsButtons.GetComponentInChildren<Text>().text = _dm.GetGameString("Credits").ToLower();
			}

			_sfxToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_SFX");
			_musicToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Music");

			// Language labels are set only when the language panel exists and is configured to be
			// shown.
			if (_languageElements != null && _showLanguageElements)
			{
				_englishToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Lang_English");
				_spanishToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Lang_Spanish");
				_captionsToggle.GetComponentInChildren<Text>().text = _dm.GetGameString("Options_Captions");
			}
		}
	}

	/// <summary>
	/// User data is saved before the panel opens, so the current user's progress is stored whatever
	/// is chosen next.
	/// </summary>
	public void OnChangeUser()
	{
		_dm.SaveCurrentUserData();

		_umc = HUDController.Instance.ShowUserManagement(UserManagementMode.LOAD);

		_umc.newUserCreated += OnNewUserCreated;
		_umc.userSelected += OnUserSelected;
		_umc.userCancelled += OnUserCancelled;
		_umc.userDeleted += OnUserDeleted;
		_umc.viewIntro += OnViewIntro;
	}

	/// <summary>
	/// Unsubscribes all five handlers and drops the reference; it does nothing when _umc is already
	/// null.
	/// </summary>
	private void CleanUpUserManagement()
	{
		if (_umc != null)
		{
			_umc.newUserCreated -= OnNewUserCreated;
			_umc.userSelected -= OnUserSelected;
			_umc.userCancelled -= OnUserCancelled;
			_umc.userDeleted -= OnUserDeleted;
			_umc.viewIntro -= OnViewIntro;

			_umc = null;
		}
	}

	/// <summary>
	/// Each exit handler hides the panel and unsubscribes before moving on. A new user always
	/// starts at ZoombiniIsle, while a selected user resumes at DataManager's startup module for
	/// that user.
	/// </summary>
	private void OnNewUserCreated()
	{
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
	}

	private void OnUserSelected()
	{
		HUDController.Instance.HideUserManagement();

		CleanUpUserManagement();

		Module startModule = _dm.GetStartupModuleForCurrentUser();

		MainController.Instance.LoadModule(startModule);
	}

	private void OnUserDeleted()
	{
	}

	private void OnUserCancelled()
	{
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
	}

	private void LogGameSessionStart()
	{
		Dictionary<string, string> arguments = new Dictionary<string, string>();

		arguments["zoombinivilleCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.Zoombiniville).ToString();
		arguments["shelterrockCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.ShelterRock).ToString();
		arguments["shadetreeCount"] = _dm.CurrentUserData.CountZoombinisAtSite(Module.ShadeTree).ToString();
		arguments["highestLevel"] = _dm.CurrentUserData.pathLevels.GetHighestLevelUnlocked().ToString();

		MainController.Instance.DataArcadeLog(ZMBLogEventType.GAME_SESSION_START, arguments);
	}

	/// <summary>
	/// Map is stored as the destination after the intro, so it must be set before PlayIntro.
	/// </summary>
	private void OnViewIntro()
	{
		HUDController.Instance.HideUserManagement();
		CleanUpUserManagement();
		_dm.moduleAfterIntro = Module.Map;
		MainController.Instance.PlayIntro();
	}

	/// <summary>
	/// Refreshes the map buttons right after the reset so they reflect the wiped progress.
	/// </summary>
	public void OnResetUserDataTapped()
	{
		_dm.ResetCurrentUserData();

		_map.UpdateButtonStates();
	}

	public void OnPrintUserDataTapped()
	{
		_dm.PrintCurrentUserData();
	}

	public void OnSFXToggle(bool value)
	{
		if (_dm != null)
		{
			_dm.SetSFX(value);
		}
	}

	public void OnMusicToggle(bool value)
	{
		if (_dm != null)
		{
			_dm.SetMusic(value);
		}
	}

	/// <summary>
	/// Reads the toggle from the event's selected object; any toggle other than English selects
	/// Spanish. English turns captions off and lets the user change them, while Spanish forces
	/// captions on and locks the toggle. The choice is saved and the labels are re-localized, and
	/// then languageChanged is raised.
	/// </summary>
	public void OnLanguageToggle(BaseEventData e)
	{
		Toggle t = e.selectedObject.GetComponent<Toggle>();

		if (t == _englishToggle)
		{
			_dm.CurrentUserData.language = Language.ENGLISH;
			OnCaptionsToggle(false);
			_captionsToggle.isOn = false;
			_captionsToggle.interactable = true;
		}
		else
		{
			_dm.CurrentUserData.language = Language.SPANISH;
			OnCaptionsToggle(true);
			_captionsToggle.isOn = true;
			_captionsToggle.interactable = false;
		}

		_dm.SaveCurrentUserData();

		UpdateScreenText();

		if (languageChanged != null)
		{
			languageChanged();
		}
	}

	public void OnCaptionsToggle(bool value)
	{
		if (_dm != null)
		{
			_dm.SetCaptions(value);
		}
	}

	public void OnDebugToggle(bool value)
	{
		if (_dm != null)
		{
			_dm.SetDebugStatus(value);
		}
	}

	public void VisitAll()
	{
		_map.CheatVisitAll();
		_map.UpdateButtonStates();
	}

	public void AddSixeenShelterRock()
	{
		AddSixteen(Module.ShelterRock);
	}

	public void AddSixteenShadeTree()
	{
		AddSixteen(Module.ShadeTree);
	}

	/// <summary>
	/// Creates a new travel party of 16 random zoombinis and adds it to Zoombiniville. Each
	/// zoombini is registered in createdZoombinis first, and the party holds the returned IDs.
	/// </summary>
	public void AddSixteenZoombiniville()
	{
		TravelParty party = new TravelParty();
		List<Zoombini> zoombinis = Zoombini.GenerateRandomSet(16);

		foreach (Zoombini z in zoombinis)
		{
			int zID = _dm.CurrentUserData.createdZoombinis.AddNewZoombini(z);
			party.AddToParty(zID);
		}

		_dm.CurrentUserData.zoombinivilleState.AddNewParty(party);
		_map.UpdateButtonStates();
	}

	/// <summary>
	/// Appends 16 random zoombinis to the existing campsite party; any module other than ShadeTree
	/// falls back to the Shelter Rock party.
	/// </summary>
	private void AddSixteen(Module whichCampsite)
	{
		TravelParty party = _dm.CurrentUserData.shelterRockParty;

		if (whichCampsite == Module.ShadeTree)
		{
			party = _dm.CurrentUserData.shadeTreeParty;
		}

		List<Zoombini> zoombinis = Zoombini.GenerateRandomSet(16);

		foreach (Zoombini z in zoombinis)
		{
			int zID = _dm.CurrentUserData.createdZoombinis.AddNewZoombini(z);
			party.AddToParty(zID);
		}

		_map.UpdateButtonStates();
	}

	public void ShowLog()
	{
		_map.OnLogButton();
	}

	/// <summary>
	/// The path argument is the same index that UpdatePathLevels uses for _levelIndicators.
	/// </summary>
	public void ChangePathLevel(int path)
	{
		_dm.CurrentUserData.pathLevels.CheatIncrementPathLevel(path);

		UpdatePathLevels();

		if (levelsChanged != null)
		{
			levelsChanged();
		}
	}

	/// <summary>
	/// Indicator i shows the level of path i; null or inactive indicators are skipped, so unused
	/// slots can stay empty.
	/// </summary>
	public void UpdatePathLevels()
	{
		for (int i = 0; i < _levelIndicators.Length; i++)
		{
			Text indicator = _levelIndicators[i];

			if (indicator != null && indicator.gameObject.activeSelf)
			{
				_levelIndicators[i].text = _dm.CurrentUserData.pathLevels.GetLevelForPath(i).ToString();
			}
		}
	}

	public void OnDismiss()
	{
		MainController.Instance.PlayUIClick();

		Hide();
	}
}
