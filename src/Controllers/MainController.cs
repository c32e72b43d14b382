/*
 * Persistent main-scene controller that loads module scenes, starts and logs to Data Arcade, plays
 * narration and captions, and handles the HUD help and map buttons. Start subscribes to
 * HUDController events, defers Data Arcade startup by one frame, then plays the intro or loads
 * ZoombiniIsle. LoadModule records the visit, saves user data, loads the module's scene and clears
 * the loading state one frame later. The new module's controller registers itself through
 * SetActiveModule. Help and map dialogs are handled by methods that unsubscribe themselves when a
 * button is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainController : MonoBehaviour
{
	/// <summary>
	/// {0} is filled with 1 to 3 by PlayNarratorSucceed. LOSE_NARRATION takes the module name
	/// instead.
	/// </summary>
	private const string SUCCEED_NARRATION = "audio/narrator/Succeed{0}";
	private const int SUCCEED_NARRATION_COUNT = 3;
	private const string LOSE_NARRATION = "audio/narrator/Lose{0}";

	[SerializeField]
	private Camera _moduleCamera;
	[SerializeField]
	private LoadingScreen _loadingScreen;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this instance.
	/// </summary>
	private static MainController _instance;
	private ModuleControllerBase _activeModule;
	private Module _currentModule;
	/// <summary>
	/// True from LoadModule until FinishLoading runs a frame later. OnMapButton ignores clicks
	/// during that time.
	/// </summary>
	private bool _moduleIsLoading;
	/// <summary>
	/// Kept so that a second LoadModule can stop a finish still pending from the first.
	/// </summary>
	private Coroutine _loading;
	/// <summary>
	/// Current narration; it is reset to null when the narration ends or is stopped.
	/// </summary>
	private SecondaryAudioSource _narration;
	/// <summary>
	/// File whose caption is on screen. HideClosedCaptioning only hides a caption when the same
	/// file name ends.
	/// </summary>
	private string _captionFile;
	private DialogBoxController _abandonDialog;
	private HelpBoxController _helpBox;

	public static MainController Instance
	{
		get { return _instance; }
	}

	public ModuleControllerBase ActiveModule
	{
		get { return _activeModule; }
	}

	public Camera ModuleCamera
	{
		get { return _moduleCamera; }
	}

	public bool ModuleIsLoading
	{
		get { return _moduleIsLoading; }
	}

	public Module CurrentModule
	{
		get { return _currentModule; }
	}

	void Awake()
	{
		_instance = this;
		// The controller survives the scene loads made for each module.
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		// HUDController and DataManager instances must exist before Start runs.
		HUDController.Instance.onHelpButton += OnHelpButton;
		HUDController.Instance.onMapButton += OnMapButton;
		StartCoroutine(StartDataArcade());
		if (!DataManager.Instance.HavePlayedIntro())
		{
			PlayIntro();
		}
		else
		{
			LoadModule(Module.ZoombiniIsle);
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void PlayIntro()
	{
		LoadModule(Module.Intro);
	}

	public void LoadModule(Module m)
	{
		DataManager dm = DataManager.Instance;
		string sceneName = dm.GetSceneNameForModule(m);
		_currentModule = m;
		_moduleIsLoading = true;
		// ActiveModule stays null until the new module's Awake calls SetActiveModule.
		_activeModule = null;
		StopNarration();
		HUDController.Instance.HideHUD();
		_loadingScreen.ShowLoadingImages(true);
		if (dm.CurrentUserData != null)
		{
			// The visit is counted and saved only when a user is loaded, and before the scene
			// changes.
			dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(m, dm.CurrentPuzzleLevel, dm.CurrentPuzzleMode);
			dm.SaveCurrentUserData();
		}
		Application.LoadLevel(sceneName);
		// Stopping the earlier coroutine keeps two finishes from running.
		if (_loading != null)
		{
			StopCoroutine(_loading);
		}
		_loading = StartCoroutine(FinishLoading());
	}

	private IEnumerator FinishLoading()
	{
		// Resumes one frame after the load, then clears the loading flag and hides the loading
		// images.
		yield return null;
		_loading = null;
		_moduleIsLoading = false;
		_loadingScreen.ShowLoadingImages(false);
	}

	public void SetActiveModule(ModuleControllerBase module)
	{
		_activeModule = module;
	}

	#region Data Arcade
	private IEnumerator StartDataArcade()
	{
		// Deferred one frame, then initializes the session and asks for game status. The reply
		// reaches OnDataArcadeStatus as XML text.
		yield return null;
		DASession.Instance.Initialize();
		DASession.Instance.GameStatus(OnDataArcadeStatus);
	}

	private void OnDataArcadeStatus(string xml)
	{
		// The login panel appears only when the status reports Data Arcade as enabled; otherwise
		// nothing happens.
		if (DAGameStatus.LoadFromText(xml).dataArcadeEnabled)
		{
			DAUILogin login = HUDController.Instance.ShowDALogin();
			// Subscribed before InitLogin, so a success raised while InitLogin runs is not missed.
			login.loginSuccess += OnDataArcadeLogin;
			login.InitLogin(DataManager.Instance.GetDataArcadeUsernamePassword());
		}
	}

	private void OnDataArcadeLogin()
	{
		// Stores the credentials the session last used, then hides the login panel.
		DataManager.Instance.SaveDataArcadeUsernamePassword(DASession.Instance.LastUsername, DASession.Instance.LastPassword);
		HUDController.Instance.HideDALogin();
	}

	public void DataArcadeLog(ZMBLogData data)
	{
		// Logging does nothing while there is no session.
		if (DASession.Instance != null)
		{
			DASession.Instance.LogData(data);
		}
	}

	public void DataArcadeLog(ZMBLogEventType type, Dictionary<string, string> eventData)
	{
		DataArcadeLog(new ZMBLogData(type, eventData));
	}
	#endregion

	#region Sound and narration
	public void PlayUIClick()
	{
		PlayUI_SFX("UIClick");
	}

	public void PlayUI_SFX(string name)
	{
		SoundManager.instance.PlaySfxStr("audio/sfx/" + name);
	}

	public void PlayNarratorSucceed()
	{
		// Random.Range with integers excludes its upper bound, so this picks 1, 2 or 3.
		PlayNarration(string.Format(SUCCEED_NARRATION, Random.Range(1, SUCCEED_NARRATION_COUNT + 1)));
	}

	public void PlayNarratorLose(Module m)
	{
		// The module name goes into the path, for example Module.Map gives
		// "audio/narrator/LoseMap".
		PlayNarration(string.Format(LOSE_NARRATION, m));
	}

	private void PlayNarration(string path)
	{
		// Any earlier narration is stopped first, so at most one plays through this controller.
		// The callback clears the reference when the clip ends.
		StopNarration();
		_narration = SecondaryAudioController.PlayResource(path, delegate() { _narration = null; });
	}

	public void StopNarration()
	{
		if (_narration != null)
		{
			_narration.DestroySource();
			_narration = null;
		}
	}

	public void CheckForClosedCaptioning(string filename)
	{
		DataManager dm = DataManager.Instance;
		// Captions are shown only when a user is loaded and has captions turned on.
		if (dm.CurrentUserData == null || !dm.CurrentUserData.captions)
		{
			return;
		}
		string caption = dm.GetCaptionString(filename);
		if (!string.IsNullOrEmpty(caption))
		{
			_captionFile = filename;
			HUDController.Instance.ShowClosedCaptioningWithString(caption);
		}
	}

	public void HideClosedCaptioning(string filename)
	{
		// A different file ending leaves the current caption shown.
		if (_captionFile == filename)
		{
			_captionFile = null;
			HUDController.Instance.HideClosedCaptioning();
		}
	}
	#endregion

	#region HUD buttons
	private void OnHelpButton()
	{
		DataManager dm = DataManager.Instance;
		if (dm.CurrentUserData == null)
		{
			return;
		}
		string hint = dm.hints.GetHint(_currentModule, dm.CurrentPuzzleLevel, dm.CurrentUserData.language);
		List<string> buttons = new List<string>() { dm.GetGameString("OK_Btn").ToUpper() };
		_helpBox = HUDController.Instance.ShowHelp(dm.GetGameString("Help_Title").ToUpper(), hint, buttons);
		// OnHelpClosed removes this handler, so each time the help box opens it has exactly one.
		_helpBox.dialogBoxButtonEvent += OnHelpClosed;
		DataArcadeLog(ZMBLogEventType.SELECT_HELP, LocationData());
		PlayUIClick();
	}

	private void OnHelpClosed(int buttonIndex)
	{
		_helpBox.dialogBoxButtonEvent -= OnHelpClosed;
		HUDController.Instance.HideHelp();
		PlayUIClick();
	}

	private void OnMapButton()
	{
		DataManager dm = DataManager.Instance;
		// Ignored with no user loaded or while a module is still loading.
		if (dm.CurrentUserData == null || _moduleIsLoading)
		{
			return;
		}
		PlayUIClick();
		// Only a journey with Zoombinis in the party asks for confirmation. Every other case
		// leaves for the map at once.
		if (dm.CurrentPuzzleMode == PuzzleMode.JOURNEY && dm.CurrentUserData.currentParty.CountParty() > 0)
		{
			List<string> buttons = new List<string>() { dm.GetGameString("Yes_Btn").ToUpper(), dm.GetGameString("No_Btn").ToUpper() };
			_abandonDialog = HUDController.Instance.ShowDialog(dm.GetGameString("Abandon_Journey").ToUpper(), buttons);
			_abandonDialog.dialogBoxButtonEvent += OnAbandonJourneyConfirm;
			DataArcadeLog(ZMBLogEventType.ABANDON_JOURNEY_DIALOG, LocationData());
		}
		else
		{
			LeaveForMap(false);
		}
	}

	private void OnAbandonJourneyConfirm(int buttonIndex)
	{
		_abandonDialog.dialogBoxButtonEvent -= OnAbandonJourneyConfirm;
		HUDController.Instance.HideDialog();
		PlayUIClick();
		// Index 0 is the first button, "Yes". Any other button only closes the dialog.
		if (buttonIndex == 0)
		{
			LeaveForMap(true);
		}
	}

	private void LeaveForMap(bool abandonJourney)
	{
		// The active module can log its own quit before the map loads.
		if (_activeModule != null)
		{
			_activeModule.LogLocationQuit();
		}
		if (abandonJourney)
		{
			// Abandoning sends the party back before the map event is logged and the map loads.
			DataManager.Instance.SendCurrentPartyBack();
		}
		DataArcadeLog(ZMBLogEventType.SELECT_MAP, LocationData());
		LoadModule(Module.Map);
	}

	private Dictionary<string, string> LocationData()
	{
		return new Dictionary<string, string>() { { "location", _currentModule.ToString() } };
	}
	#endregion
}
