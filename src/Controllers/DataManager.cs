using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Scene-persistent singleton holding the loaded user's save data; most mutators write the whole
/// UserData back to PlayerPrefs straight away.
/// </summary>
public class DataManager : MonoBehaviour
{
	[SerializeField]
	private ModuleLookup _moduleLookup;
	[HideInInspector]
	public Hints hints;
	public MapPaths mapPaths;
	public int MAX_ZOOMBINIS;
	public string[] LevelNames;
	[HideInInspector]
	public Names names;
	public bool IsPublicBeta = false;

	public bool ShowDebugContent = true;

	public Module moduleAfterIntro = Module.ZoombiniIsle;

	// data version control
	private static float SAVE_VERSION_NUMBER = 0.4938f;

	public string GetSceneNameForModule (Module mod)
	{
		return _moduleLookup.GetSceneNameForModule (mod);
	}

	public PuzzleMode CurrentPuzzleMode {
		get { return _currentUserData.currentPuzzleMode; }
		// Entering practice discards the current travel party, so a later switch back starts with
		// an empty party.
		set {
			_currentUserData.currentPuzzleMode = value;
			if (value == PuzzleMode.PRACTICE) {
				_currentUserData.currentParty = new TravelParty ();
			}
			SaveCurrentUserData ();
		}
	}

	public int CurrentPuzzleLevel {
		// Practice keeps its own level; otherwise the level comes from the current path, or 0
		// while currentPath is -1.
		get {
			if (CurrentPuzzleMode == PuzzleMode.PRACTICE) {
				return _currentUserData.currentFreeplayLevel;
			}

			int pathLevel = 0;
			if (_currentUserData.currentPath > -1) {
				pathLevel = _currentUserData.pathLevels.GetLevelForPath (_currentUserData.currentPath);
			}

			return pathLevel;
		}
		set {
			// Outside practice, assignments are ignored here.
			if (CurrentPuzzleMode == PuzzleMode.PRACTICE) {
				_currentUserData.currentFreeplayLevel = value;
				SaveCurrentUserData ();
			} else {
				// do nothing
			}
		}
	}

	public bool GameIsPaused {
		// Only a timescale of exactly zero counts as paused; slowed play counts as running.
		get { return Time.timeScale == 0; }
	}
	// ------------DataManager instance---------------
	static DataManager _instance;

	public static DataManager Instance {
		get {
			return _instance;
		}
	}

	#region Setup
	/// <summary>
	/// _currentUserData stays null until SetCurrentUser or LoadCurrentUserData runs, which is why
	/// the string getters check for null.
	/// </summary>
	void Awake ()
	{
		_instance = this;
		DontDestroyOnLoad (gameObject);
		// Saves are keyed on this name until SetCurrentUser replaces it.
		_currentUserName = "TestUser";

		_gameStrings = Resources.Load<GameStrings> ("Main/GameStrings");
		_captionStrings = Resources.Load<CaptionStrings> ("Main/CaptionStrings");
		_achievements = Resources.Load<Achievements> ("Main/Achievements");
		names = Resources.Load<Names> ("Main/ZoombiniNames");
		names.InitNames ();

		hints = Resources.Load<Hints> ("Main/Hints");

		// Runs the save-version check, which may wipe all PlayerPrefs before the user names are
		// read.
		LoadUserNames ();
	}
	#endregion

	#region Properties
	public UserData CurrentUserData {
		get { return _currentUserData; }
	}

	public string CurrentUserName {
		get { return _currentUserName; }
	}
	#endregion

	// decides which module the current user resumes in
	public Module GetStartupModuleForCurrentUser ()
	{
		// Order matters: practice goes to Map, no created Zoombinis goes to ZoombiniIsle, and no
		// path or position goes to Map. Otherwise the puzzle at the index is used, or path.end
		// once the index reaches puzzles.Count (e.g. index 3 of 3 puzzles).
		Module startModule = Module.Map;
		if (CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE) {
			startModule = Module.Map;
		} else if (CurrentUserData.createdZoombinis.CountZoombinis () < 1) {
			startModule = Module.ZoombiniIsle;
		} else if (CurrentUserData.currentPath == -1 || CurrentUserData.currentIndexInPath == -1) {
			startModule = Module.Map;
		} else {
			MapPaths.MapPath path = mapPaths.GetPathByID (CurrentUserData.currentPath);
			if (CurrentUserData.currentIndexInPath < path.puzzles.Count) {
				startModule = path.puzzles [CurrentUserData.currentIndexInPath];
			} else {
				startModule = path.end;
			}
		}
		return startModule;
	}

	public void IntroDone ()
	{
		MainController.Instance.LoadModule (moduleAfterIntro);
	}

	// Creator
	public List<int> SaveZoombinisFromCreator (List<Zoombini> zoombinis)
	{
		// add the zoombinis to the creatorParty and give them IDs.
		List<int> newZoombiniIDs = _currentUserData.createdZoombinis.AddNewZoombinis (zoombinis);

		// set the creator party
		TravelParty newParty = new TravelParty ();
		foreach (int zoomID in newZoombiniIDs) {
			newParty.AddToParty (zoomID);
		}
		// Replaces any earlier creator party rather than adding to it.
		_currentUserData.creatorParty = newParty;

		SaveCurrentUserData ();

		return newZoombiniIDs;
	}

	public void UpdateTravelPartyFromCamp (Module whichCamp, List<int> zoombinis)
	{
		TravelParty newParty = new TravelParty ();
		foreach (int zoomID in zoombinis) {
			newParty.AddToParty (zoomID);
		}
		// Only the two camps store the party; for any other module the new party is dropped.
		// Nothing is saved here.
		switch (whichCamp) {
		case Module.ShelterRock:
			_currentUserData.shelterRockParty = newParty;
			break;
		case Module.ShadeTree:
			_currentUserData.shadeTreeParty = newParty;
			break;
		}
	}

	// Path Manager
	public void BreakCamp (Module whichCamp, int newPathID)
	{
		// first copy the correct party, then wipe it out
		switch (whichCamp) {
		// Cloned before the reset so currentParty keeps the IDs. A module that is not a camp or
		// the Isle leaves currentParty as it was.
		case Module.ZoombiniIsle:
			_currentUserData.currentParty = _currentUserData.creatorParty.Clone ();
			_currentUserData.creatorParty = new TravelParty ();
			break;
		case Module.ShelterRock:
			_currentUserData.currentParty = _currentUserData.shelterRockParty.Clone ();
			_currentUserData.shelterRockParty = new TravelParty ();
			break;
		case Module.ShadeTree:
			_currentUserData.currentParty = _currentUserData.shadeTreeParty.Clone ();
			_currentUserData.shadeTreeParty = new TravelParty ();
			break;
		}

		// increment the cohort counts
		_currentUserData.cohortCounts.IncrementCohortCount (whichCamp, false);
		// Counts go up before logging, so the third departure logs numCohortsDeparted "3" and
		// cohortID prefix + "3".
		_currentUserData.cohortCounts.IncrementZoombiniCount (whichCamp, false, _currentUserData.currentParty.CountParty ());


		// Data Arcade - Exit camp
		ZMBLogData logData = new ZMBLogData (ZMBLogEventType.EXIT_ZOOMBINI_ISLE, null);
		if (whichCamp == Module.ShelterRock) {
			logData.eventType = ZMBLogEventType.EXIT_SHELTER_ROCK;
		} else if (whichCamp == Module.ShadeTree) {
			logData.eventType = ZMBLogEventType.EXIT_SHADE_TREE;
		}
		logData.eventData ["numCohortsDeparted"] = _currentUserData.cohortCounts.GetCohortCount (whichCamp, false).ToString ();
		logData.eventData ["numZoombinisDeparted"] = _currentUserData.cohortCounts.GetZoombiniCount (whichCamp, false).ToString ();
		logData.eventData ["cohortID"] = CohortCounts.GetCohortNamePrefix (whichCamp) + logData.eventData ["numCohortsDeparted"];
		MainController.Instance.DataArcadeLog (logData);


		// choose the puzzle on new path
		_currentUserData.currentPath = newPathID;
		// -1 means "before the first puzzle"; the first GetNextPuzzleOnPath(true) moves to index
		// 0.
		_currentUserData.currentIndexInPath = -1;

		// Leaving the Isle goes through CliffScene; the camps go straight to the map interstitial.
		if (whichCamp == Module.ZoombiniIsle) {
			MainController.Instance.LoadModule (Module.CliffScene);
		}
		else {
			MainController.Instance.LoadModule (Module.MapInterstitial);
		}

		SaveCurrentUserData ();
	}

	//** This function does all the heavy lifting on puzzle setup, determinin which puzzle we need to load etc.
	// Puzzle Gen
	public List<Zoombini> GetZoombinisForPuzzle (int practiceZoombiniCount = 16)
	{
		// Practice ignores the party and makes practiceZoombiniCount random Zoombinis (16 by
		// default).
		if (_currentUserData.currentPuzzleMode == PuzzleMode.PRACTICE) {
			return Zoombini.GenerateRandomSetFreeplay (practiceZoombiniCount);
		}

		// convert the travel party of IDs into a list of zoombinis
		// we should only be doing this if we are located at the top of the cliffs
		TravelParty party = _currentUserData.currentParty;
		List<Zoombini> ret = new List<Zoombini> ();
		foreach (int zoomID in party.IDs) {
			ret.Add (_currentUserData.createdZoombinis.GetZoombiniByID (zoomID));
		}

		return ret;
	}

	// for arrivals at non-puzzle zones
	// Puzzle Gen
	public List<Zoombini> GetZoombinisForNonPuzzle (Module type, bool processNewArrivals, out int newArrivalCount)
	{
		newArrivalCount = 0;

		// With processNewArrivals false, only the resident list is returned; parties, counts and
		// completion stay untouched.
		if (processNewArrivals) {
			// check if we are arriving from a puzzle
			if (type == Module.ShelterRock || type == Module.ShadeTree || type == Module.Zoombiniville) {
				TravelParty currentParty = _currentUserData.currentParty;
				int cnt = currentParty.CountParty ();
				// An empty current party means no arrival, so completion, awards and counts are
				// all skipped.
				if (cnt > 0) {
					newArrivalCount = cnt;
					// party arrived from a puzzle, set puzzle as completed
					CurrentUserData.pathLevels.SetPathCompleted (CurrentUserData.currentPath);

					// Arrival achievements
					if (cnt >= 16) {
						CurrentUserData.zoombinivilleState.AwardEarned (CurrentUserData.currentPath, CurrentUserData.pathLevels.GetLevelForPath (CurrentUserData.currentPath));
						CurrentUserData.pathLevels.IncrementPerfectCountForPath (CurrentUserData.currentPath);
						string newLevelUpData = CurrentUserData.pathLevels.TryToLevelUpPath (CurrentUserData.currentPath);
						// An empty string means the path did not level up.
						if (newLevelUpData != string.Empty) {
							// earn level up achievement if possible
							bool wasNewAchievement = CurrentUserData.earnedAchievements.SetAchievementAsEarned (newLevelUpData);
							if (wasNewAchievement) {
								HUDController.Instance.ShowAchievementPopup (AchievementData.GetAchievement (newLevelUpData));
								SaveCurrentUserData ();

								// DataArcadeLog: track when user unlocks a new level
								ZMBLogData logData = new ZMBLogData (ZMBLogEventType.ACHIEVEMENT_NEW_LEVEL_UNLOCKED, null);
								int levelUnlockCount = 0;
								// Sums levels over path IDs 0-3; levels 1, 0, 2, 0 give 4.
								for (int i = 0; i < 4; i++) {
									levelUnlockCount += CurrentUserData.pathLevels.GetLevelForPath (i);
								}
								logData.eventData ["levelUnlockCount"] = levelUnlockCount.ToString ();
								logData.eventData ["pathName"] = mapPaths.GetPathByID (CurrentUserData.currentPath).displayName;
								logData.eventData ["pathLevel"] = (CurrentUserData.pathLevels.GetLevelForPath (CurrentUserData.currentPath) + 1).ToString (); // logging expects 1-based level
								MainController.Instance.DataArcadeLog (logData);
							}
						}
					}


					// add the party to the correct travel party bin
					if (type == Module.ShadeTree || type == Module.ShelterRock) {
						// Arrivals are merged into the camp party already waiting there.
						TravelParty travelParty = _currentUserData.shelterRockParty;
						if (type == Module.ShadeTree) {
							travelParty = _currentUserData.shadeTreeParty;
						}
						foreach (int zoomID in currentParty.IDs) {
							travelParty.AddToParty (zoomID);
						}
					} else if (type == Module.Zoombiniville) {
						// got to ZV but don't do anything with the party / cubbies until the home locations are set in ZVController
						_currentUserData.zoombinivilleState.AddNewParty (_currentUserData.currentParty);
					}

					// clear the travel party bucket
					_currentUserData.currentParty = new TravelParty ();


					// increment arrival counts
					CurrentUserData.cohortCounts.IncrementCohortCount (type, true);
					// cnt was taken before clearing, so it is the size of the arriving party.
					CurrentUserData.cohortCounts.IncrementZoombiniCount (type, true, cnt);
					SaveCurrentUserData ();
				}
			}
		}

		// set up new data
		List<Zoombini> ret = new List<Zoombini> ();
		// Zoombiniville, and any module not listed, returns an empty list.
		switch (type) {
		case Module.ZoombiniIsle:
			ret = GetZoombinisInTravelParty (TravelPartyType.Creator);
			break;
		case Module.ShelterRock:
			ret = GetZoombinisInTravelParty (TravelPartyType.Camp1);
			break;
		case Module.ShadeTree:
			ret = GetZoombinisInTravelParty (TravelPartyType.Camp2);
			break;
		case Module.Zoombiniville:
			break;
		}

		return ret;
	}

	// Rest Area (Camp)
	public CubbyData GetCubbyZoombinisForRestArea (Module restArea)
	{
		// Null for any module other than the two camps.
		CubbyData ret = null;
		if (restArea == Module.ShelterRock) {
			ret = _currentUserData.shelterRockCubbies;
		} else if (restArea == Module.ShadeTree) {
			ret = _currentUserData.shadeTreeCubbies;
		}

		return ret;
	}

	public Zoombini GetZoombiniByID (int id)
	{
		return _currentUserData.createdZoombinis.GetZoombiniByID (id);
	}

	// returns a list of zoombinis in the given TravelParty
	private List<Zoombini> GetZoombinisInTravelParty (TravelPartyType type)
	{
		List<Zoombini> ret = new List<Zoombini> ();
		// Any type not listed falls back to currentParty.
		TravelParty tp = _currentUserData.currentParty;
		switch (type) {
		case TravelPartyType.Creator:
			tp = _currentUserData.creatorParty;
			break;
		case TravelPartyType.Camp1:
			tp = _currentUserData.shelterRockParty;
			break;
		case TravelPartyType.Camp2:
			tp = _currentUserData.shadeTreeParty;
			break;
		}
		foreach (int zoomID in tp.IDs) {
			ret.Add (_currentUserData.createdZoombinis.GetZoombiniByID (zoomID));
		}
		return ret;
	}

	// Path Manager -----------------------------
	public void PuzzleDone ()
	{
		PuzzleDone (new List<int> ());
	}

	public void PuzzleDone (List<int> lostZoombinis)
	{
		// Calls made while a module is loading are ignored, so a repeated completion cannot move
		// Zoombinis or load twice.
		if (MainController.Instance.ModuleIsLoading) {
			return;
		}

		// if in freeplay mode, return to map
		if (_currentUserData.currentPuzzleMode == PuzzleMode.PRACTICE) {
			MainController.Instance.LoadModule (Module.Map);
		}
		// in puzzle mode
		else {
			// remove lost zoombinis from party and add to camp party
			if (lostZoombinis.Count > 0) {
				// decide which camp party we add them to
				TravelParty campParty = GetPreviousCampParty ();
				// remove from travel party and add to camp party
				foreach (int zoomID in lostZoombinis) {
					_currentUserData.currentParty.RemoveFromParty (zoomID);
					campParty.AddToParty (zoomID);
				}
			}

			// load next module, if at end of path, load path end scene,
			// if after that, go or map, otherwise go to map interstitial first
			if (GetNextPuzzleOnPath (false) == Module.BubblewonderAbyss) {
				MainController.Instance.LoadModule (Module.RoadToZoombiniville);
			}
			else {
				MainController.Instance.LoadModule (Module.MapInterstitial);
			}

			SaveCurrentUserData ();
		}

	}

	// Puzzle Gen
	public void MapInterstitialDone ()
	{
		// Does not advance currentIndexInPath.
		Module nextPuzzle = GetNextPuzzleOnPath (false);
		MainController.Instance.LoadModule (nextPuzzle);

		SaveCurrentUserData ();
	}

	public void SendCurrentPartyBack ()
	{
		// move all zoombinis in the currentParty to the camp party
		TravelParty campParty = GetPreviousCampParty ();
		TravelParty currentParty = _currentUserData.currentParty;
		foreach (int zoomID in currentParty.IDs) {
			campParty.AddToParty (zoomID);
		}

		// clear out the current party
		_currentUserData.currentParty = new TravelParty ();

		SaveCurrentUserData ();
	}

	// returns the current camp party we add zoombinis back to
	// if currently heading toward ShelterRock, they come from Isle
	// if ShadeTree, they come from ShelterRock
	private TravelParty GetPreviousCampParty ()
	{
		MapPaths.MapPath path = mapPaths.GetPathByID (_currentUserData.currentPath);
		Module previous;
		// With no matching path, the start is taken as ZoombiniIsle; any start other than the two
		// camps uses creatorParty.
		if (path != null) {
			previous = path.start;
		}
		else {
			previous = Module.ZoombiniIsle;
		}
		TravelParty party = _currentUserData.creatorParty;
		switch (previous) {
		case Module.ShelterRock:
			party = _currentUserData.shelterRockParty;
			break;
		case Module.ShadeTree:
			party = _currentUserData.shadeTreeParty;
			break;
		}
		return party;
	}

	// Puzzle Gen
	// can be used to check for next puzzle without incrementing (for loading MapInterstitial, for example)
	public Module GetNextPuzzleOnPath (bool incrementPosition = true)
	{
		MapPaths.MapPath path = mapPaths.GetPathByID (_currentUserData.currentPath);
		int index = _currentUserData.currentIndexInPath;

		// Advances before the lookup, so from -1 the first call returns puzzles[0]; the new index
		// is saved at once.
		if (incrementPosition) {
			_currentUserData.currentIndexInPath++;
			index++;
			SaveCurrentUserData ();
		}

		if (index < path.puzzles.Count) {
			return path.puzzles [index];
		}

		// when we finish a path, we set index to the puzzles count so we never come here again
		_currentUserData.currentIndexInPath = path.puzzles.Count;

		// End of path scene
		return path.end;
	}

	// SFX / Music
	public void SetSFX (bool value)
	{
		// Saves only on change but always reapplies the mute state, which LoadCurrentUserData
		// relies on.
		if (_currentUserData.sfx != value) {
			_currentUserData.sfx = value;
			SaveCurrentUserData ();
		}

		SoundManager.instance.setSfxMuted (!value);
	}

	public void SetMusic (bool value)
	{
		if (_currentUserData.music != value) {
			_currentUserData.music = value;
			SaveCurrentUserData ();
		}
		SoundManager.instance.setMusicMuted (!value);
	}

	public void SetCaptions (bool value)
	{
		if (_currentUserData.captions != value) {
			_currentUserData.captions = value;
			SaveCurrentUserData ();
		}
	}

	public void SetDebugStatus (bool value)
	{
		ShowDebugContent = value;
	}

	public Achievements AchievementData {
		get { return _achievements; }
	}

	public string GetGameString (string id)
	{
		// Before any user is loaded, strings fall back to English.
		Language lang = (CurrentUserData != null) ? CurrentUserData.language : Language.ENGLISH;
		return _gameStrings.GetGameString (id, lang);
	}

	public string GetCaptionString (string filename)
	{
		Language lang = (CurrentUserData != null) ? CurrentUserData.language : Language.ENGLISH;
		return _captionStrings.GetCaptionString (filename, lang);
	}

	#region Saving and Loading
	private UserData _currentUserData;
	private string _currentUserName;
	private UserNames _userNames;
	private Achievements _achievements;
	private GameStrings _gameStrings;
	private CaptionStrings _captionStrings;

	public void LoadUserNames ()
	{
		// A missing stamp reads as 0. Any stamp below SAVE_VERSION_NUMBER (e.g. 0.49 < 0.4938)
		// wipes every PlayerPrefs key, including all users.
		float saveVersion = PlayerPrefs.GetFloat ("saveVersion", 0f);
		if (saveVersion < SAVE_VERSION_NUMBER) {
			Debug.LogWarning ("Deleting save data");
			PlayerPrefs.DeleteAll ();
			PlayerPrefs.Save ();
		}
		// Not flushed here; it persists with the next PlayerPrefs.Save.
		PlayerPrefs.SetFloat ("saveVersion", SAVE_VERSION_NUMBER);


		if (PlayerPrefs.HasKey ("usernames")) {
			// Names are stored as Base64-encoded JSON.
			_userNames = new UserNames (JSONNode.LoadFromBase64 (PlayerPrefs.GetString ("usernames")));
		} else {
			_userNames = new UserNames ();
		}
	}

	public List<string> GetUserNames ()
	{
		return _userNames.Names;
	}

	public bool AddNewUsername (string name)
	{
		bool ret = false;
		// A duplicate name returns false and leaves the current user unchanged.
		if (!_userNames.ContainsName (name)) {
			_userNames.AddName (name);
			// A new name always starts with fresh UserData, even if an old "user_" key remains.
			SetCurrentUser (name, true);
			
			JSONNode saveNode = _userNames.ToJSON ();
			PlayerPrefs.SetString ("usernames", saveNode.SaveToBase64 ());
			ret = true;
		}
		return ret;
	}

	// This function is for when a user wants to delete their data
	public void DeleteUserData (string name)
	{
		// The loaded user is not touched, even when it is the one removed.
		_userNames.RemoveName (name);
		JSONNode saveNode = _userNames.ToJSON ();
		PlayerPrefs.SetString ("usernames", saveNode.SaveToBase64 ());

		if (PlayerPrefs.HasKey ("user_" + name)) {
			PlayerPrefs.DeleteKey ("user_" + name);
		}
	}

	public void DeleteAllUserData ()
	{
		// Works on a copy because DeleteUserData removes from the list being walked.
		List<string> names = new List<string> (GetUserNames ());
		foreach (string name in names) {
			DeleteUserData (name);
		}
	}

	public bool HavePlayedIntro ()
	{
		return _userNames.havePlayedIntro;
	}

	public void SetIntroAsPlayed ()
	{
		if (!_userNames.havePlayedIntro) {
			_userNames.havePlayedIntro = true;
			JSONNode saveNode = _userNames.ToJSON ();
			PlayerPrefs.SetString ("usernames", saveNode.SaveToBase64 ());
		}
	}

	public void SetCurrentUser (string name, bool isNewUser = false)
	{
		_currentUserName = name;
		LoadCurrentUserData (isNewUser);
	}

	public void SaveCurrentUserData ()
	{
		JSONNode saveNode = _currentUserData.ToJSON ();
		// Each user's data lives under "user_" + name.
		PlayerPrefs.SetString ("user_" + _currentUserName, saveNode.SaveToBase64 ());
		PlayerPrefs.Save ();
	}

	public void SaveDataArcadeGameState ()
	{
	}

	// login screen calls this
	public void LoadCurrentUserData (bool isNewUser = false)
	{
		string realname = "user_" + _currentUserName;

		// isNewUser ignores any stored entry; the fresh data overwrites it at the next save.
		if (!isNewUser && PlayerPrefs.HasKey (realname)) {
			JSONNode savedData = JSONNode.LoadFromBase64 (PlayerPrefs.GetString (realname));
			_currentUserData = new UserData (savedData);
		} else {
			// new user with random props
			_currentUserData = new UserData ();
		}
		// Pushes the loaded settings to SoundManager; the values already match, so no save
		// happens.
		SetSFX (_currentUserData.sfx);
		SetMusic (_currentUserData.music);
	}

	public void LoadDataArcadeUser (string userdata)
	{
	}

	public void ClearDataArcadeUser ()
	{
	}

	public void SaveDataArcadeUsernamePassword (string username, string password)
	{
		PlayerPrefs.SetString ("DA_credentials", username + "|" + password);
		PlayerPrefs.Save ();
	}

	public string[] GetDataArcadeUsernamePassword ()
	{
		if (PlayerPrefs.HasKey ("DA_credentials")) {
			// Returns null when no credentials are stored.
			return PlayerPrefs.GetString ("DA_credentials").Split (new char[]{'|'});
		}
		return null;
	}

	public void PrintCurrentUserData ()
	{
		print (_currentUserData.ToJSON ().ToString ());
	}

	// invalidates current data and continues on with a fresh start
	public void ResetCurrentUserData ()
	{
		// The user name is kept, so the fresh data overwrites that user's save.
		_currentUserData = new UserData ();
		SaveCurrentUserData ();
	}
	#endregion
}
