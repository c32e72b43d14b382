/*
 * Runs the HUD as a singleton that holds the active button group, cached button flags, modal
 * panels and a queue of achievement popups. Button flags set while the HUD is hidden are stored,
 * and ShowHUD applies them to whichever group matches the requested type. The dialog, help,
 * user-management and login panels pause the game by setting Time.timeScale to 0, and their Hide
 * methods set it back to 1. Achievements that arrive while the HUD is hidden or a popup is already
 * up are queued and shown one at a time, on ShowHUD and whenever a popup finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HUDController : MonoBehaviour
{
	public delegate void HUDEvent();
	public event HUDEvent onHelpButton;
	public event HUDEvent onMapButton;
	public event HUDEvent onArrowButton;
	public event HUDEvent onSkipButton;

	/// <summary>
	/// These flags are cached so that a later ShowHUD applies the latest settings, and all of them
	/// start true.
	/// </summary>
	bool _helpVisible = true;
	bool _helpEnabled = true;
	bool _mapEnabled = true;
	bool _arrowEnabled = true;

	HUDButtonGroup _activeButtonGroup;
	[SerializeField]
	List<HUDButtonGroup> _buttonGroups;
	[SerializeField]
	Image _activeZoombiniName;
	[SerializeField]
	DialogBoxController _dialogBox;
	[SerializeField]
	HelpBoxController _helpBox;
	[SerializeField]
	AchievementPopup _achievementPopup;
	List<Achievement> _achievementQueue;
	[SerializeField]
	UserManagementController _userManagement;
	[SerializeField]
	ClosedCaptioningController _closedCaptioning;
	[SerializeField]
	RectTransform _dataArcadeContainer;
	DAUILogin _dataArcadeLogin;

	static HUDController _instance;
	public static HUDController Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// If MainController is absent, this object is destroyed and MainScene is loaded; otherwise
		// every panel starts hidden.
		_instance = this;
		if(MainController.Instance == null)
		{
			Destroy(gameObject);
			Application.LoadLevel("MainScene");
		}
		else
		{
			HideHUD();
			_activeZoombiniName.gameObject.SetActive(false);
			HideDialog();
			HideHelp();
			HideClosedCaptioning();
			HideUserManagement();
			HideAchievementPopup();
			// Each finished popup pulls the next queued achievement.
			_achievementPopup.achievementPopupComplete += AchievementPopupComplete;
		}
	}

	public void ShowHUD(HUD_TYPE type = HUD_TYPE.DEFAULT, bool showSkip = false)
	{
		gameObject.SetActive(true);
		foreach(HUDButtonGroup bg in _buttonGroups)
		{
			if(bg.type == type)
			{
				bg.gameObject.SetActive(true);
				_activeButtonGroup = bg;
				_activeButtonGroup.ShowHelp(_helpVisible);
				_activeButtonGroup.EnableHelp(_helpEnabled);
				_activeButtonGroup.EnableMap(_mapEnabled);
				_activeButtonGroup.EnableArrow(_arrowEnabled);
				_activeButtonGroup.ShowSkip(showSkip);
			}
			else
			{
				bg.gameObject.SetActive(false);
			}
		}
		// Shows one queued achievement now that the HUD is active again.
		ProcessNextAchievementInQueue();
	}

	public void HideHUD()
	{
		// Hiding the popup does not raise its completion event, so the popup cut off here is not
		// requeued, and the rest of the queue waits for the next ShowHUD.
		HideAchievementPopup();
		gameObject.SetActive(false);
		_activeButtonGroup = null;
	}

	public void ShowHelp(bool show)
	{
		_helpVisible = show;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.ShowHelp(show);
		}
	}

	public void EnableHelp(bool enabled)
	{
		_helpEnabled = enabled;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableHelp(enabled);
		}
	}

	public void EnableMap(bool enabled)
	{
		_mapEnabled = enabled;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableMap(enabled);
		}
	}

	public void EnableArrow(bool enabled)
	{
		_arrowEnabled = enabled;
		if(_activeButtonGroup != null)
		{
			_activeButtonGroup.EnableArrow(enabled);
		}
	}

	public void ShowActiveZoombiniName(int id)
	{
		Zoombini z = DataManager.Instance.CurrentUserData.createdZoombinis.GetZoombiniByID(id); 
		ShowActiveZoombiniName(z);
	}

	public void ShowActiveZoombiniName(Zoombini z)
	{
		// A name is shown only in JOURNEY mode, only for a Zoombini that was found, and only while
		// the HUD is active in the hierarchy.
		if(z != null && DataManager.Instance.CurrentPuzzleMode == PuzzleMode.JOURNEY && gameObject.activeInHierarchy)
		{
			string name = DataManager.Instance.names.GetNameByIndex(z.name_id);
			_activeZoombiniName.gameObject.SetActive(true);
			_activeZoombiniName.GetComponentInChildren<Text>().text = name;
		}
	}

	public void HideActiveZoombiniName()
	{
		_activeZoombiniName.gameObject.SetActive(false);
	}

	public DialogBoxController ShowDialog(string messageText, List<string> buttonText)
	{
		_dialogBox.gameObject.SetActive(true);
		_dialogBox.SetText(messageText, buttonText);
		// The scale from before the pause is kept so that HideDialog can tell whether the dialog
		// opened over a game that was already paused.
		_dialogBox.previousTimescale = Time.timeScale;
		Time.timeScale = 0;
		return _dialogBox;
	}

	public void HideDialog()
	{
		// The game resumes at 1 only if it was running before the dialog opened. For example, a
		// dialog opened over the help box saves 0 and leaves the game paused when it closes.
		if(Time.timeScale == 0 && _dialogBox.previousTimescale != 0)
		{
			Time.timeScale = 1;
		}
		_dialogBox.gameObject.SetActive(false);
	}

	public HelpBoxController ShowHelp(string header, string messageText, List<string> buttonText, bool showLevel = true)
	{
		_helpBox.gameObject.SetActive(true);
		_helpBox.SetText(messageText, buttonText);
		_helpBox.SetHeader(header);
		if(showLevel)
		{
			// For example, level 3 becomes the key "Level_3", which is then localized and
			// uppercased.
			string s = string.Format("Level_{0}", DataManager.Instance.CurrentPuzzleLevel);
			_helpBox.SetLevel(DataManager.Instance.GetGameString(s).ToUpper());
		}
		else
		{
			_helpBox.SetLevel(string.Empty);
		}
		_helpBox.previousTimescale = Time.timeScale;
		Time.timeScale = 0;
		return _helpBox;
	}

	public void HideHelp()
	{
		if(Time.timeScale == 0 && _helpBox.previousTimescale != 0)
		{
			Time.timeScale = 1;
		}
		_helpBox.gameObject.SetActive(false);
	}

	public bool IsHelpVisible()
	{
		return _helpBox.gameObject.activeSelf;
	}

	public void ShowAchievementPopup(Achievement a)
	{
		// The popup is shown at once only when the HUD is active and no popup is up; otherwise the
		// achievement is appended to the queue, which is created on first use.
		if(gameObject.activeSelf && !_achievementPopup.gameObject.activeSelf)
		{
			_achievementPopup.Show(a, DataManager.Instance.CurrentUserData.language);
		}
		else
		{
			if(_achievementQueue == null) 
				_achievementQueue = new List<Achievement>();
			_achievementQueue.Add(a);
		}
	}

	void ProcessNextAchievementInQueue()
	{
		if(_achievementQueue != null)
		{
			if(_achievementQueue.Count > 0)
			{
				// The oldest achievement is taken first. If the popup is still active,
				// ShowAchievementPopup appends it again at the end of the queue.
				Achievement achievement = _achievementQueue[0];
				_achievementQueue.RemoveAt(0);
				ShowAchievementPopup(achievement);
			}
		}
	}

	void AchievementPopupComplete()
	{
		ProcessNextAchievementInQueue();
	}

	public void HideAchievementPopup()
	{
		if(_achievementPopup.gameObject.activeSelf && _achievementPopup.IsOnscreen)
		{
			_achievementPopup.Hide();
		}
	}

	public void ShowClosedCaptioningWithString(string s)
	{
		_closedCaptioning.gameObject.SetActive(true);
		_closedCaptioning.DisplayString(s);
	}

	public void HideClosedCaptioning()
	{
		if(_closedCaptioning != null)
		{
			_closedCaptioning.gameObject.SetActive(false);
		}
	}

	public void MoveCaptioningToTop()
	{
		_closedCaptioning.DisplayOnTop();
	}

	public void ReturnCaptioningToBack()
	{
		_closedCaptioning.ReturnToDefaultSortOrder();
	}

	public UserManagementController ShowUserManagement(UserManagementMode mode)
	{
		// Unlike the dialog and help boxes, these panels pause and resume without a saved scale,
		// so hiding them resumes any paused game at 1.
		Time.timeScale = 0;
		_userManagement.Show(mode);
		return _userManagement;
	}

	public void HideUserManagement()
	{
		if(Time.timeScale == 0)
		{
			Time.timeScale = 1;
		}
		_userManagement.Hide();
	}

	public DAUILogin ShowDALogin()
	{
		Time.timeScale = 0;
		// Each call instantiates a new login panel under _dataArcadeContainer, and HideDALogin
		// destroys only the one stored last.
		GameObject prefab = Resources.Load("UI Panel - DataArcade Login") as GameObject;
		GameObject go = GameObject.Instantiate(prefab);
		_dataArcadeLogin = go.GetComponent<DAUILogin>();
		_dataArcadeLogin.transform.SetParent(_dataArcadeContainer, false);
		return _dataArcadeLogin;
	}

	public void HideDALogin()
	{
		if(Time.timeScale == 0)
		{
			Time.timeScale = 1;
		}
		GameObject.Destroy(_dataArcadeLogin.gameObject);
	}

	/// <summary>
	/// The button handlers forward clicks as events, and nothing happens when there are no
	/// subscribers.
	/// </summary>
	public void OnHelp()
	{
		if(onHelpButton != null) onHelpButton();
	}

	public void OnMap()
	{
		if(onMapButton != null) onMapButton();
	}

	public void OnArrow()
	{
		if(onArrowButton != null) onArrowButton();
	}

	public void OnSkip()
	{
		if(onSkipButton != null) onSkipButton();
	}
}
