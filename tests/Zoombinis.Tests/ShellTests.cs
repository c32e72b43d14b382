/*
 * These tests drive the shell UI the way a player would. They boot a user through GameBoot, load
 * the map or another module, and press buttons, toggles and dialog buttons through UiClicks.
 * Private UI fields are reached with SceneFields by their string names, and the static properties
 * fetch them again through HUDController.Instance on every use, so they follow the scene objects
 * that exist after a relaunch. Saved decodes the user's PlayerPrefs entry, which lets a test check
 * what was stored and not only the in-memory UserData. Tests register MapScene, IntroScene or
 * MapInterstitialScene before booting or loading, so that scene's Last instance can be inspected.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShellTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();

	public void Dispose()
	{
		_boot.Dispose();
	}

	/// <summary>
	/// Read on every use because a relaunch replaces DataManager.Instance.
	/// </summary>
	static DataManager Dm
	{
		get { return DataManager.Instance; }
	}

	static UserManagementController Users
	{
		// The field name is a string, so renaming _userManagement or any of the other field names
		// used below breaks the lookup at run time, not at compile time.
		get { return SceneFields.Get<UserManagementController>(HUDController.Instance, "_userManagement"); }
	}

	static ChooseGamePanel Chooser
	{
		get { return SceneFields.Get<ChooseGamePanel>(Users, "_chooseGamePanel"); }
	}

	static NewGamePanel NewGame
	{
		get { return SceneFields.Get<NewGamePanel>(Users, "_newGamePanel"); }
	}

	static DialogBoxController Dialog
	{
		get { return SceneFields.Get<DialogBoxController>(HUDController.Instance, "_dialogBox"); }
	}

	/// <summary>
	/// MapScene is registered before the map loads, so MapScene.Last refers to the scene of this
	/// load.
	/// </summary>
	static MapScene BootToMap(string user)
	{
		MapScene.Register();
		GameBoot.BootWithNewUser(user);
		GameBoot.LoadModule(Module.Map);
		return MapScene.Last;
	}

	/// <summary>
	/// Searches only the direct children of owner for an exact name. It returns null when none
	/// matches, so callers that dereference the result throw on a missing part.
	/// </summary>
	static Transform Part(Component owner, string name)
	{
		foreach (Transform child in owner.transform)
		{
			if (child.name == name)
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads the string stored under user_ plus the name, decodes it from Base64 JSON and builds a
	/// separate UserData from it. This reflects what was persisted, not the live object.
	/// </summary>
	static UserData Saved(string user)
	{
		return new UserData(JSONNode.LoadFromBase64(PlayerPrefs.GetString("user_" + user)));
	}

	/// <summary>
	/// The options button is tapped as a game object, while the user button inside the panel is
	/// clicked. Each step is asserted, so a broken step fails here and not later.
	/// </summary>
	static void OpenChangeUser(MapScene scene)
	{
		Assert.True(UiClicks.Tap(scene.optionsButton.gameObject));
		Assert.True(UiClicks.Click(scene.options.user));
		Assert.True(Chooser.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// Matches on the displayed name, so the New Game entry is found by its localized label. It
	/// returns null when no toggle shows the name, and the delete test relies on that.
	/// </summary>
	static NameToggle UserToggle(string label)
	{
		foreach (NameToggle t in SceneFields.Get<List<NameToggle>>(Chooser, "_toggles"))
		{
			if (t.GetName() == label)
			{
				return t;
			}
		}
		return null;
	}

	static Button ChooserButton(string name)
	{
		return SceneFields.Get<Button>(Chooser, name);
	}

	/// <summary>
	/// Returns the first descendant Button named ViewIntro, or null.
	/// </summary>
	static Button ViewIntroButton(MonoBehaviour panel)
	{
		foreach (Button b in panel.GetComponentsInChildren<Button>())
		{
			if (b.name == "ViewIntro")
			{
				return b;
			}
		}
		return null;
	}

	static void TypeName(string text)
	{
		// Sets the field's text directly, with no typing events.
		SceneFields.Get<InputField>(NewGame, "_inputField").text = text;
	}

	/// <summary>
	/// Leaves the isle and asks for the next puzzle, which leaves the user on path 0 before the
	/// first puzzle. It returns the IDs of the party.
	/// </summary>
	static List<int> StartJourney(DataManager dm)
	{
		List<int> ids = JourneyParty.LeaveIsle(dm);
		dm.GetNextPuzzleOnPath(true);
		return ids;
	}

	[Fact]
	public void ANewGameNameBecomesAUserWithFreshData()
	{
		MapScene scene = BootToMap("Ann");
		OpenChangeUser(scene);
		// New Game appears as a toggle beside the saved users, labelled with the localized
		// New_Game string.
		Assert.True(UiClicks.Click(UserToggle(Dm.GetGameString("New_Game")).GetComponent<Toggle>()));
		Assert.True(UiClicks.Click(ChooserButton("_startButton")));
		Assert.True(NewGame.gameObject.activeInHierarchy);

		TypeName("Cleo");
		Assert.True(UiClicks.Click(SceneFields.Get<Button>(NewGame, "_startButton")));
		// The new user starts on the isle with no zoombinis, and the saved currentPath is -1. The
		// panel closes and timeScale is back at 1.
		GameBoot.AssertLoaded(Module.ZoombiniIsle);
		Assert.Equal("Cleo", Dm.CurrentUserName);
		Assert.Equal(new List<string> { "Ann", "Cleo" }, Dm.GetUserNames());
		Assert.Equal(0, Dm.CurrentUserData.createdZoombinis.CountZoombinis());
		Assert.Equal(-1, Saved("Cleo").currentPath);
		Assert.False(Users.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ATakenNameShowsTheDuplicateDialogAndAnEmptyNameIsRefused()
	{
		MapScene scene = BootToMap("Ann");
		OpenChangeUser(scene);
		UiClicks.Click(UserToggle(Dm.GetGameString("New_Game")).GetComponent<Toggle>());
		UiClicks.Click(ChooserButton("_startButton"));
		Button start = SceneFields.Get<Button>(NewGame, "_startButton");

		// A name of only spaces is refused: the click returns false and no user is created.
		TypeName("   ");
		Assert.False(UiClicks.Click(start));

		TypeName("Ann");
		Assert.True(UiClicks.Click(start));
		Assert.True(Dialog.gameObject.activeSelf);
		// The message is the typed name, a blank line, and then the localized Duplicate_Game_Name
		// text in upper case.
		Assert.Equal("Ann\n\n" + Dm.GetGameString("Duplicate_Game_Name").ToUpper(), SceneFields.Get<Text>(Dialog, "_messageText").text);
		// Button 0 closes the dialog and returns to the new-game panel. The list of users stays
		// unchanged.
		Assert.True(UiClicks.ClickDialogButton(Dialog, 0));
		Assert.False(Dialog.gameObject.activeSelf);
		Assert.True(NewGame.gameObject.activeInHierarchy);
		Assert.Equal(new List<string> { "Ann" }, Dm.GetUserNames());
	}

	[Fact]
	public void ChoosingASavedGameLoadsItsDataAndMuteAndResumesWhereItLeftOff()
	{
		MapScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Bob");
		StartJourney(dm);
		// The mute is set while the first user is current. The map is then loaded with the second
		// user added and sound unmuted, so choosing the first user must restore its muted setting.
		dm.SetSFX(false);
		dm.AddNewUsername("Ann");
		GameBoot.LoadModule(Module.Map);
		Assert.False(SoundManager.instance.SfxMuted);

		OpenChangeUser(MapScene.Last);
		// Three toggles: the two users plus the New Game entry.
		Assert.Equal(3, Chooser.GetComponentsInChildren<NameToggle>().Length);
		Assert.True(UiClicks.Click(UserToggle("Bob").GetComponent<Toggle>()));
		Assert.True(UiClicks.Click(ChooserButton("_startButton")));
		// The chosen user resumes at AllergicCliffs, the puzzle StartJourney pointed to, with all
		// 16 zoombinis still in the party.
		GameBoot.AssertLoaded(Module.AllergicCliffs);
		Assert.Equal("Bob", dm.CurrentUserName);
		Assert.Equal(16, dm.CurrentUserData.currentParty.CountParty());
		Assert.True(SoundManager.instance.SfxMuted);
		Assert.False(Users.gameObject.activeSelf);
	}

	[Fact]
	public void DeletingAGameWaitsForTheConfirmAndDeletingTheCurrentOneForcesAChoice()
	{
		MapScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Bob");
		// The first user's data is saved, so its PlayerPrefs key has to survive when the other
		// user is deleted.
		dm.SaveCurrentUserData();
		dm.AddNewUsername("Ann");
		GameBoot.LoadModule(Module.Map);
		OpenChangeUser(MapScene.Last);

		UiClicks.Click(UserToggle("Bob").GetComponent<Toggle>());
		Assert.True(UiClicks.Click(ChooserButton("_deleteButton")));
		// Button 1 on the confirm dialog cancels, so both users remain.
		UiClicks.ClickDialogButton(Dialog, 1);
		Assert.Equal(new List<string> { "Bob", "Ann" }, dm.GetUserNames());

		UiClicks.Click(UserToggle("Ann").GetComponent<Toggle>());
		UiClicks.Click(ChooserButton("_deleteButton"));
		// Button 0 confirms. The removal is checked after one frame has run.
		Assert.True(UiClicks.ClickDialogButton(Dialog, 0));
		GameHost.RunFrames(1);
		Assert.Equal(new List<string> { "Bob" }, dm.GetUserNames());
		Assert.False(PlayerPrefs.HasKey("user_Ann"));
		Assert.True(PlayerPrefs.HasKey("user_Bob"));
		Assert.Null(UserToggle("Ann"));
		// The deleted user was the current one, so cancel is refused and the chooser stays open
		// until another user is picked.
		Assert.False(UiClicks.Click(ChooserButton("_cancelButton")));
		Assert.True(Chooser.gameObject.activeInHierarchy);
	}

	[Fact]
	public void AJourneyResumesAfterARelaunchAtTheNextPlaceWithTheSamePartiesAndCounts()
	{
		MapInterstitialScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		List<int> ids = StartJourney(dm);
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.AllergicCliffs);
		// The first puzzle returns ids[3] to the creator party, which leaves 15 in the current
		// party.
		dm.PuzzleDone(new List<int> { ids[3] });
		GameBoot.AssertLoaded(Module.MapInterstitial);
		GameHost.RunFrames(2);

		_boot.Relaunch();
		// After the relaunch no user is loaded. LOAD_REQUIRED opens the chooser so a user can be
		// picked.
		Assert.Null(Dm.CurrentUserData);
		HUDController.Instance.ShowUserManagement(UserManagementMode.LOAD_REQUIRED);
		UiClicks.Click(UserToggle("Ann").GetComponent<Toggle>());
		UiClicks.Click(ChooserButton("_startButton"));

		UserData back = Dm.CurrentUserData;
		// Index 1 on path 0 is StoneColdCaves, the puzzle after the one that was finished.
		Assert.Equal(Module.StoneColdCaves, Dm.GetStartupModuleForCurrentUser());
		Assert.Equal(new List<int> { ids[3] }, back.creatorParty.IDs);
		Assert.Equal(15, back.currentParty.CountParty());
		Assert.DoesNotContain(ids[3], back.currentParty.IDs);
		Assert.Equal(16, back.cohortCounts.GetZoombiniCount(Module.ZoombiniIsle, false));
		Assert.Equal(1, back.visitedModules.CountVisitsJourneyMode(Module.AllergicCliffs));
	}

	[Fact]
	public void TheLegendSwitchesToPracticeAndPicksALevelSavedAndLogged()
	{
		// DataArcadeLogs collects the logged events inside this block and is disposed at its end.
		using (DataArcadeLogs logs = new DataArcadeLogs())
		{
			MapScene.Register();
			GameBoot.BootWithNewUser("Ann");
			logs.SignIn();
			GameBoot.LoadModule(Module.Map);
			MapScene scene = MapScene.Last;
			// In journey mode the level buttons do not respond, so the tap returns false.
			Assert.False(UiClicks.Tap(scene.levelButtons[2].gameObject));

			// Switching to practice is saved at once. Picking level 2 then saves
			// currentFreeplayLevel 2, moves the indicator and shows the PathL2 variant of the
			// places.
			Assert.True(UiClicks.Tap(scene.practiceButton.gameObject));
			Assert.Equal(PuzzleMode.PRACTICE, Saved("Ann").currentPuzzleMode);
			Assert.True(UiClicks.Tap(scene.levelButtons[2].gameObject));
			Assert.Equal(2, Saved("Ann").currentFreeplayLevel);
			Assert.True(scene.levelIndicators[2].activeSelf);
			Assert.False(scene.levelIndicators[0].activeSelf);
			// Tapping the level that is already chosen is refused.
			Assert.False(UiClicks.Tap(scene.levelButtons[2].gameObject));
			Assert.True(Part(scene.places[Module.Toads], "PathL2").gameObject.activeSelf);

			Assert.True(UiClicks.Tap(scene.journeyButton.gameObject));
			Assert.Equal(PuzzleMode.JOURNEY, Saved("Ann").currentPuzzleMode);
			// Events are taken up to and including PRACTICE_MODE_OFF and must come in this order:
			// mode on, level select, mode off.
			List<string> codes = logs.CodesThrough(ZMBLogEventType.PRACTICE_MODE_OFF);
			Assert.Equal(new List<string> { DataArcadeLogs.Code(ZMBLogEventType.PRACTICE_MODE_ON), DataArcadeLogs.Code(ZMBLogEventType.SELECT_PUZZLE_LEVEL), DataArcadeLogs.Code(ZMBLogEventType.PRACTICE_MODE_OFF) }, codes);
		}
	}

	[Fact]
	public void MapPlacesAndPathLabelsFollowTheUsersProgressAndAClickedPlaceLoadsItsModule()
	{
		MapScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		// Two visited places and a camp party of two set up what the map should reveal.
		dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(Module.AllergicCliffs);
		dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(Module.ShelterRock);
		dm.CurrentUserData.shelterRockParty.AddToParty(1);
		dm.CurrentUserData.shelterRockParty.AddToParty(2);
		GameBoot.LoadModule(Module.Map);
		MapScene scene = MapScene.Last;

		MapLocationController cliffs = scene.places[Module.AllergicCliffs];
		Assert.True(cliffs.gameObject.activeSelf);
		// A visited place shows its Inactive part and cannot be tapped here, while places never
		// visited stay hidden.
		Assert.True(Part(cliffs, "Inactive").gameObject.activeSelf);
		Assert.False(UiClicks.Tap(cliffs.gameObject));
		Assert.False(scene.places[Module.Toads].gameObject.activeSelf);
		Assert.False(scene.places[Module.ShadeTree].gameObject.activeSelf);
		// The camp's Count text is the size of its party, which is two.
		Assert.Equal("2", Part(scene.places[Module.ShelterRock], "Count").GetComponent<Text>().text);
		Assert.Equal(dm.GetGameString("Path_0").ToUpper(), scene.pathLabels[0].label.text);
		Assert.True(scene.pathLabels[0].label.gameObject.activeSelf);
		// Only the label for path 0 is visible.
		Assert.False(scene.pathLabels[1].label.gameObject.activeSelf);

		Assert.True(UiClicks.Tap(scene.places[Module.ShelterRock].gameObject));
		GameBoot.AssertLoaded(Module.ShelterRock);
		GameBoot.LoadModule(Module.Map);
		// In practice mode a place never visited, Toads, becomes tappable and loads its module.
		UiClicks.Tap(MapScene.Last.practiceButton.gameObject);
		Assert.True(UiClicks.Tap(MapScene.Last.places[Module.Toads].gameObject));
		GameBoot.AssertLoaded(Module.Toads);
	}

	[Fact]
	public void OptionsTogglesSaveAndMuteTheSoundAndTheMusic()
	{
		MapScene scene = BootToMap("Ann");
		MapScene.OptionsPanel options = scene.options;
		Assert.False(options.controller.IsVisible());
		UiClicks.Tap(scene.optionsButton.gameObject);
		Assert.True(options.controller.IsVisible());
		Assert.Equal(Dm.GetGameString("Options_Title").ToUpper(), options.title.text);

		// Each toggle is saved the moment it is clicked: sound effects off, music off, captions
		// on.
		UiClicks.Click(options.sfx);
		UiClicks.Click(options.music);
		UiClicks.Click(options.captions);
		UserData saved = Saved("Ann");
		Assert.False(saved.sfx);
		Assert.False(saved.music);
		Assert.True(saved.captions);
		Assert.True(SoundManager.instance.SfxMuted);
		// Music mute is read from the AudioSource of the music controller.
		Assert.True(MusicController.Instance.GetAudioSource().mute);

		// A second click on music unmutes it again.
		UiClicks.Click(options.music);
		Assert.False(MusicController.Instance.GetAudioSource().mute);
		Assert.True(UiClicks.Click(options.dismiss));
		Assert.False(options.controller.IsVisible());
	}

	[Fact]
	public void SpanishTurnsCaptionsOnAndChangesTheMapsTexts()
	{
		MapScene scene = BootToMap("Ann");
		UiClicks.Tap(scene.practiceButton.gameObject);
		UiClicks.Tap(scene.optionsButton.gameObject);
		string englishLabel = scene.pathLabels[0].label.text;

		// Choosing Spanish forces captions on and locks their toggle. The path labels and the
		// options texts are redrawn from the Spanish strings.
		scene.options.ClickLanguage(scene.options.spanish);
		UserData saved = Saved("Ann");
		Assert.Equal(Language.SPANISH, saved.language);
		Assert.True(saved.captions);
		Assert.True(scene.options.captions.isOn);
		Assert.False(scene.options.captions.interactable);
		Assert.False(scene.options.english.isOn);
		Assert.Equal("OPCIONES", scene.optionsButtonText.text);
		Assert.Equal("OPCIONES", scene.options.title.text);
		Assert.NotEqual(englishLabel, scene.pathLabels[0].label.text);
		Assert.Equal(Dm.GetGameString("Path_0").ToUpper(), scene.pathLabels[0].label.text);

		// Switching back to English turns captions off, unlocks the toggle and restores the
		// English label.
		scene.options.ClickLanguage(scene.options.english);
		Assert.Equal(Language.ENGLISH, Saved("Ann").language);
		Assert.False(Saved("Ann").captions);
		Assert.True(scene.options.captions.interactable);
		Assert.Equal(englishLabel, scene.pathLabels[0].label.text);
	}

	[Fact]
	public void WatchingTheIntroAgainFromTheOptionsPlaysItInThePlayersLanguageBackToTheMap()
	{
		IntroScene.Register();
		MapScene scene = BootToMap("Ann");
		UiClicks.Tap(scene.optionsButton.gameObject);
		// Spanish is chosen first, so the intro must pick the Spanish video texture.
		scene.options.ClickLanguage(scene.options.spanish);
		Assert.True(UiClicks.Click(scene.options.user));
		Assert.True(UiClicks.Click(ViewIntroButton(Chooser)));
		GameBoot.AssertLoaded(Module.Intro);
		Assert.False(Chooser.gameObject.activeInHierarchy);
		// moduleAfterIntro is set to Map, so the intro returns to the map and not to the isle.
		Assert.Equal(Module.Map, Dm.moduleAfterIntro);
		Assert.True(IntroScene.Last.clickToSkip.activeSelf);
		Assert.Equal("IntroVideo_es", IntroScene.Last.video.GetComponent<Renderer>().material.mainTexture.name);
		// Six seconds later the intro has ended, the map is back and the chooser is still closed.
		GameHost.RunSeconds(6f);
		GameBoot.AssertLoaded(Module.Map);
		Assert.False(Chooser.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheDeveloperOptionsChangeTheSaveAndTheMap()
	{
		MapScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		// Set before the map loads, so the options panel opens with the developer section and its
		// debug toggle already on.
		dm.ShowDebugContent = true;
		GameBoot.LoadModule(Module.Map);
		MapScene scene = MapScene.Last;
		MapScene.OptionsPanel options = scene.options;
		UiClicks.Tap(scene.optionsButton.gameObject);
		Assert.True(options.developer.activeInHierarchy);
		Assert.True(options.debug.isOn);

		// visitAll reveals every place and addShelterRock fills the camp to 16. addZoombiniville
		// puts 16 occupants in the town, and pathLevel[0] raises path 0 to level 1.
		UiClicks.Click(options.visitAll);
		Assert.True(scene.places[Module.BubblewonderAbyss].gameObject.activeSelf);
		UiClicks.Click(options.addShelterRock);
		Assert.Equal("16", Part(scene.places[Module.ShelterRock], "Count").GetComponent<Text>().text);
		UiClicks.Click(options.addZoombiniville);
		Assert.Equal(16, dm.CurrentUserData.zoombinivilleState.CountOccupants());
		UiClicks.Click(options.pathLevel[0]);
		Assert.Equal("1", options.levelIndicators[0].text);
		Assert.True(Part(scene.places[Module.AllergicCliffs], "PathL1").gameObject.activeSelf);

		// Reset clears the saved zoombinis and hides the places that visitAll revealed.
		UiClicks.Click(options.reset);
		Assert.Equal(0, Saved("Ann").createdZoombinis.CountZoombinis());
		Assert.False(scene.places[Module.BubblewonderAbyss].gameObject.activeSelf);
		UiClicks.Click(options.showLog);
		Assert.True(scene.logPanel.IsVisible());
		// Clicking debug turns ShowDebugContent off.
		UiClicks.Click(options.debug);
		Assert.False(dm.ShowDebugContent);
	}

	[Fact]
	public void TheCreditsScrollToTheirEndOrClose()
	{
		MapScene scene = BootToMap("Ann");
		UiClicks.Tap(scene.optionsButton.gameObject);
		Assert.True(UiClicks.Click(scene.options.credits));
		Assert.True(scene.credits.gameObject.activeSelf);
		Text first = scene.creditsContainer.GetComponentInChildren<Text>();
		// The first text shown is the first entry of the Credits asset.
		Assert.Equal(Resources.Load<Credits>("Main/Credits").ToCreditsString()[0], first.text);
		AudioSource music = MusicController.Instance.GetAudioSource();
		// The credits play the ZBVille3 music clip.
		Assert.Equal("ZBVille3", music.clip.name);
		Assert.True(music.isPlaying);

		// After 10 seconds more lines have scrolled in. By 30 seconds in total the credits have
		// closed on their own and the music has stopped.
		GameHost.RunSeconds(10f);
		Assert.True(scene.creditsContainer.GetComponentsInChildren<Text>().Length > 1);
		GameHost.RunSeconds(20f);
		Assert.False(scene.credits.gameObject.activeSelf);
		Assert.False(music.isPlaying);

		UiClicks.Click(scene.options.credits);
		GameHost.RunSeconds(1f);
		// Close ends the credits early. One frame later every credit Text is gone, inactive ones
		// included.
		Assert.True(UiClicks.Click(scene.creditsClose));
		GameHost.RunFrames(1);
		Assert.False(scene.credits.gameObject.activeSelf);
		Assert.Empty(scene.creditsContainer.GetComponentsInChildren<Text>(true));
	}

	[Fact]
	public void AchievementsListTheEarnedOnesInTheUsersLanguage()
	{
		MapScene scene = BootToMap("Ann");
		Assert.True(UiClicks.Click(scene.achievementsButton));
		// With nothing earned the list is empty and the none element is shown.
		Assert.True(scene.achievementsNone.gameObject.activeSelf);
		Assert.Empty(scene.achievementsList.GetComponentsInChildren<SingleAchievementController>());
		UiClicks.Click(scene.achievementsDismiss);
		Assert.False(scene.achievements.IsVisible());

		// Achievements and language are changed in memory and the panel is reopened, so it
		// rebuilds from the current data.
		Dm.CurrentUserData.earnedAchievements.SetAchievementAsEarned("PATH_0_COMPLETE_LEVEL_0");
		Dm.CurrentUserData.earnedAchievements.SetAchievementAsEarned("PATH_1_COMPLETE_LEVEL_0");
		Dm.CurrentUserData.language = Language.SPANISH;
		UiClicks.Click(scene.achievementsButton);
		GameHost.RunFrames(1);
		SingleAchievementController[] cells = scene.achievementsList.GetComponentsInChildren<SingleAchievementController>();
		Assert.Equal(2, cells.Length);
		Achievement a = Dm.AchievementData.GetAchievement("PATH_0_COMPLETE_LEVEL_0");
		Assert.Equal(a.name_es, SceneFields.Get<Text>(cells[0], "_nameField").text);
		Assert.Equal(a.description_es, SceneFields.Get<Text>(cells[0], "_descriptionField").text);
		Assert.False(scene.achievementsNone.gameObject.activeSelf);
		// The list's height matches its two cells: 400.
		Assert.Equal(400f, scene.achievementsList.GetComponent<RectTransform>().sizeDelta.y);
	}

	[Fact]
	public void TheLogPanelShowsAndClearsTheLogAndErrorBuffers()
	{
		MapScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		dm.ShowDebugContent = true;
		GameBoot.LoadModule(Module.Map);
		MapScene scene = MapScene.Last;
		// Debug.Log and Debug.LogError go to separate buffers. The panel shows the log buffer
		// until the error toggle is chosen.
		Debug.Log("shell: a log line");
		Debug.LogError("shell: an error line");

		UiClicks.Tap(scene.optionsButton.gameObject);
		UiClicks.Click(scene.options.showLog);
		Assert.Contains("shell: a log line", scene.logField.text);
		Assert.DoesNotContain("shell: an error line", scene.logField.text);
		scene.ClickLogType(scene.errorToggle);
		Assert.Contains("shell: an error line", scene.logField.text);
		Assert.DoesNotContain("shell: a log line", scene.logField.text);

		// Clear empties both buffers, not only the one on display.
		Assert.True(UiClicks.Click(scene.logClear));
		Assert.Equal(string.Empty, scene.logField.text);
		Assert.Equal(string.Empty, LogOutput.Instance.GetLogString(LogPanelType.LOG));
		Assert.Equal(string.Empty, LogOutput.Instance.GetLogString(LogPanelType.ERROR));
		UiClicks.Click(scene.logDismiss);
		Assert.False(scene.logPanel.IsVisible());
	}

	[Fact]
	public void TheFirstLaunchPlaysTheIntroToItsEndAndLaterTheIntroOffersTheSkip()
	{
		IntroScene.Register();
		// On the first launch, at 4 seconds the intro is running without its skip control. Six
		// seconds later it has ended on the isle and is marked as played.
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		Assert.Equal(GameBoot.Scene(Module.Intro), Application.loadedLevelName);
		Assert.False(IntroScene.Last.clickToSkip.activeSelf);
		Assert.True(IntroScene.Last.video.activeSelf);
		Assert.Equal("IntroVideo_en", IntroScene.Last.video.GetComponent<Renderer>().material.mainTexture.name);
		GameHost.RunSeconds(6f);
		Assert.Equal(GameBoot.Scene(Module.ZoombiniIsle), Application.loadedLevelName);
		Assert.True(Dm.HavePlayedIntro());

		// The prefs are saved, the world is reset and the same prefs file is used again, so the
		// second boot sees that the intro was played and goes straight to the isle.
		PlayerPrefs.Save();
		EngineLoop.ResetWorld();
		PlayerPrefs.FilePath = _boot.prefsPath;
		IntroScene.Register();
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		Assert.Equal(GameBoot.Scene(Module.ZoombiniIsle), Application.loadedLevelName);
		// When the intro is replayed on request, it offers the skip button, which returns to the
		// isle.
		MainController.Instance.PlayIntro();
		GameBoot.AssertLoaded(Module.Intro);
		Assert.True(IntroScene.Last.clickToSkip.activeSelf);
		Assert.True(UiClicks.Click(IntroScene.Last.skipButton));
		GameBoot.AssertLoaded(Module.ZoombiniIsle);
	}

	[Fact]
	public void TheInterstitialAdvancesWalksThePartyAndLoadsTheNextPuzzleWhenTheNarrationEnds()
	{
		MapInterstitialScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		StartJourney(dm);
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.AllergicCliffs);
		dm.SetSFX(false);
		dm.PuzzleDone();
		GameBoot.AssertLoaded(Module.MapInterstitial);
		// Finishing the first puzzle saves index 1.
		Assert.Equal(1, Saved("Ann").currentIndexInPath);

		InterstitialSet set = MapInterstitialScene.Last.controller.GetComponentInChildren<InterstitialSet>();
		// Path 0's interstitial is IsleToShelterRock. Locations 0 and 1 are shown, the second with
		// its PathL0 part, and locations 2 and 3 are not yet shown.
		Assert.Equal("IsleToShelterRock", set.name.Replace("(Clone)", ""));
		Assert.True(set.locations[0].gameObject.activeSelf);
		Assert.True(set.locations[1].gameObject.activeSelf);
		Assert.True(Part(set.locations[1], "PathL0").gameObject.activeSelf);
		Assert.False(set.locations[2].gameObject.activeSelf);
		Assert.False(set.locations[3].gameObject.activeSelf);

		// At 4 seconds the party is walking: at least 3 spots are filled and the first walker is
		// between x -600 and 0.
		GameHost.RunSeconds(4f);
		DestinationGroup spots = MapInterstitialScene.Last.spots;
		Assert.True(spots.CountFilledSlots() >= 3);
		Transform walker = spots.GetControllerAtIndex(0).transform;
		Assert.True(walker.position.x > -600f && walker.position.x < 0f);
		// At 11 seconds in total, the next puzzle has loaded.
		GameHost.RunSeconds(7f);
		GameBoot.AssertLoaded(Module.StoneColdCaves);

		// With sound effects on, this interstitial moves on to PizzaPass within one second.
		dm.SetSFX(true);
		dm.PuzzleDone();
		GameBoot.AssertLoaded(Module.MapInterstitial);
		GameHost.RunSeconds(1f);
		GameBoot.AssertLoaded(Module.PizzaPass);
	}

	[Fact]
	public void AClickEndsTheInterstitialAndPathEndsLeadToTheCampOrTheRoad()
	{
		MapInterstitialScene.Register();
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		StartJourney(dm);
		dm.SetSFX(false);
		// Index 2 makes the next puzzle PizzaPass, the last one before the camp.
		dm.CurrentUserData.currentIndexInPath = 2;
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.PizzaPass);
		dm.PuzzleDone();
		GameBoot.AssertLoaded(Module.MapInterstitial);
		GameHost.RunSeconds(0.5f);
		// A click on the screen half a second in ends the interstitial and goes straight to the
		// camp.
		Assert.True(UiClicks.Click(MapInterstitialScene.Last.screen));
		GameBoot.AssertLoaded(Module.ShelterRock);

		// Path 3 at index 2 leads to BubblewonderAbyss. Finishing it goes to the road and not to
		// the interstitial.
		dm.CurrentUserData.currentPath = 3;
		dm.CurrentUserData.currentIndexInPath = 2;
		dm.MapInterstitialDone();
		GameBoot.AssertLoaded(Module.BubblewonderAbyss);
		dm.PuzzleDone();
		GameBoot.AssertLoaded(Module.RoadToZoombiniville);
	}

	[Fact]
	public void APartyOfSixteenReachingACampEarnsTheBuildingAndMayLevelThePathUpSaved()
	{
		DataManager dm = GameBoot.BootWithNewUser("Ann");
		StartJourney(dm);
		// Two perfect counts before a full arrival are enough for path 0 to reach level 1, as
		// checked below.
		dm.CurrentUserData.pathLevels.IncrementPerfectCountForPath(0);
		dm.CurrentUserData.pathLevels.IncrementPerfectCountForPath(0);
		// Index 3 on path 0 is the camp.
		dm.CurrentUserData.currentIndexInPath = 3;
		GameBoot.LoadModule(Module.ShelterRock);

		int arrived;
		List<Zoombini> camp = dm.GetZoombinisForNonPuzzle(Module.ShelterRock, true, out arrived);
		// The HUD is shown so the achievement popup can be checked.
		HUDController.Instance.ShowHUD();
		Assert.Equal(16, arrived);
		Assert.Equal(16, camp.Count);
		AchievementPopup popup = SceneFields.Get<AchievementPopup>(HUDController.Instance, "_achievementPopup");
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal(dm.AchievementData.GetAchievement("PATH_0_COMPLETE_LEVEL_0").name_en, SceneFields.Get<Text>(popup.GetComponent<SingleAchievementController>(), "_nameField").text);

		// The save holds the building award, the level-up and the achievement. It also holds the
		// 16 zoombinis moved into the camp party and the emptied current party.
		UserData saved = Saved("Ann");
		Assert.Equal(1, saved.zoombinivilleState.BuildingAwardCount);
		Assert.Equal(1, saved.pathLevels.GetLevelForPath(0));
		Assert.Contains("PATH_0_COMPLETE_LEVEL_0", saved.earnedAchievements.GetEarnedAchievementIds());
		Assert.Equal(16, saved.shelterRockParty.CountParty());
		Assert.Equal(0, saved.currentParty.CountParty());
		Assert.Equal(1, saved.cohortCounts.GetCohortCount(Module.ShelterRock, true));
	}

	[Fact]
	public void VisitCountsGrowForAModuleBeyondTheirList()
	{
		VisitedModules visits = new VisitedModules();
		// This Module value has no named member: it is two past the count of Module values. A
		// journey visit at level 1 must still be counted there, and the value just below it must
		// stay 0.
		Module beyond = (Module)(Enum.GetValues(typeof(Module)).Length + 2);
		visits.IncrementModuleVisitCount(beyond, 1, PuzzleMode.JOURNEY);
		Assert.Equal(1, visits.CountVisitsJourneyMode(beyond));
		Assert.Equal(1, visits.CountLevel2Visits(beyond));
		Assert.Equal(1, visits.CountTotalVisits(beyond));
		Assert.Equal(0, visits.CountTotalVisits(beyond - 1));
	}

	[Fact]
	public void TheLegendLetsGoOfItsButtonsWhenItIsDestroyed()
	{
		MapScene scene = BootToMap("Ann");
		// Once the legend is destroyed and a frame has run, the practice button no longer changes
		// the mode, which stays JOURNEY.
		UnityEngine.Object.Destroy(scene.legend);
		GameHost.RunFrames(1);
		UiClicks.Tap(scene.practiceButton.gameObject);
		Assert.Equal(PuzzleMode.JOURNEY, Dm.CurrentPuzzleMode);
	}

	[Fact]
	public void SwitchingOffTheChosenGameLeavesNothingToStartOrDelete()
	{
		MapScene scene = BootToMap("Ann");
		OpenChangeUser(scene);
		// allowSwitchOff lets a second click untoggle the user. With no user chosen, delete is
		// disabled and start leaves the chooser open.
		Chooser.GetComponentInChildren<ToggleGroup>().allowSwitchOff = true;
		Toggle ann = UserToggle("Ann").GetComponent<Toggle>();
		UiClicks.Click(ann);
		Assert.True(ChooserButton("_deleteButton").interactable);
		UiClicks.Click(ann);
		Assert.False(ann.isOn);
		Assert.False(ChooserButton("_deleteButton").interactable);
		UiClicks.Click(ChooserButton("_startButton"));
		Assert.True(Chooser.gameObject.activeInHierarchy);
	}
}
