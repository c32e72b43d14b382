/*
 * These tests cover startup and the module lifecycle. ProbeModule stands in for a puzzle scene's
 * controller: it records how often PostStart runs, whether its sibling ProbeSceneObject had
 * started by then, whether the HUD was still hidden, and whether a quit was logged.
 * BootIntoModuleWithUser registers a scene builder that creates the probe, boots a user, loads the
 * module and runs three frames before returning the active module. The other tests launch from the
 * splash scene, or run the host as a separate process, and check scenes, saves, HUD dialogs,
 * captions and audio callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The controller built by the registered scene. Tests read its public fields after the frames have
/// run.
/// </summary>
public class ProbeModule : ModuleControllerBase
{
	public ProbeSceneObject other;
	public int postStartCount;
	public bool otherStartedBeforePostStart;
	public bool hudHiddenBeforePostStart;
	public bool quitLogged;

	void Start()
	{
		// Start calls CheckForMainScene, and the tests expect this to lead to exactly one
		// PostStart, run after the scene's other objects have started.
		CheckForMainScene();
	}

	protected override void PostStart()
	{
		postStartCount++;
		// Captured before base.PostStart, so the flags describe the state before the base class
		// acts, for example by showing the HUD.
		otherStartedBeforePostStart = other.started;
		hudHiddenBeforePostStart = !HUDController.Instance.gameObject.activeSelf;
		base.PostStart();
	}

	public override void LogLocationQuit()
	{
		// Only sets a flag, so the map-button test can see that the quit was logged.
		quitLogged = true;
	}
}

public class ProbeSceneObject : MonoBehaviour
{
	public bool started;

	void Start()
	{
		started = true;
	}
}

public class StartTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();

	public void Dispose()
	{
		_boot.Dispose();
	}

	ProbeModule BootIntoModuleWithUser(Module m)
	{
		GameBoot.RegisterModule(m, delegate()
		{
			GameObject go = new GameObject("Probe");
			go.AddComponent<ProbeModule>().other = new GameObject("Other").AddComponent<ProbeSceneObject>();
		});
		GameBoot.BootWithNewUser("Ann");
		MainController.Instance.LoadModule(m);
		// Three frames let the scene load and its Start methods run. The cast throws if a
		// controller other than the probe is active.
		GameHost.RunFrames(3);
		return (ProbeModule)MainController.Instance.ActiveModule;
	}

	static T Field<T>(object target, string name)
	{
		return SceneFields.Get<T>(target, name);
	}

	static Button HudButton(string name)
	{
		// Takes the first HUD button group and looks up the button object by its private field
		// name.
		HUDButtonGroup group = Field<List<HUDButtonGroup>>(HUDController.Instance, "_buttonGroups")[0];
		return Field<GameObject>(group, name).GetComponent<Button>();
	}

	[Fact]
	public void FirstLaunchGoesFromSplashToMainSceneToIntroAndOnToTheIsle()
	{
		IntroScene.Register();
		GameHost.Boot();
		// At 3 seconds the splash is still up and no MainController exists. By 4 seconds the main
		// scene has loaded the intro, which does not yet count as played.
		GameHost.RunSeconds(3f);
		Assert.Equal(GameHost.SPLASH_SCENE, Application.loadedLevelName);
		Assert.Null(MainController.Instance);

		GameHost.RunSeconds(1f);
		Assert.NotNull(MainController.Instance);
		Assert.Equal(GameBoot.Scene(Module.Intro), Application.loadedLevelName);
		Assert.IsType<IntroController>(MainController.Instance.ActiveModule);
		Assert.False(DataManager.Instance.HavePlayedIntro());

		GameHost.RunSeconds(6f);
		Assert.True(DataManager.Instance.HavePlayedIntro());
		Assert.Equal(GameBoot.Scene(Module.ZoombiniIsle), Application.loadedLevelName);
		Assert.NotNull(HUDController.Instance);
	}

	// The host stopped with Ctrl+C (SIGINT, not ignored in the child) ends its loop and writes the save, as Unity does on quit.
	[Fact]
	public void CtrlCStopsTheHostAndKeepsTheSave()
	{
		// env resets SIGINT to its default for the dotnet child. ZOOMBINIS_PLAYERPREFS points the
		// host's save at this test's prefs file.
		ProcessStartInfo start = new ProcessStartInfo("env", "--default-signal=INT dotnet \"" + Path.Combine(AppContext.BaseDirectory, "Zoombinis.Host.dll") + "\"");
		start.RedirectStandardOutput = true;
		start.Environment["ZOOMBINIS_PLAYERPREFS"] = _boot.prefsPath;
		using (Process host = Process.Start(start))
		{
			// Waiting for the first output line ensures the host has started before the signal is
			// sent.
			Assert.Contains("Deleting save data", host.StandardOutput.ReadLine());
			Process.Start("kill", "-INT " + host.Id).WaitForExit();
			// Waits up to 20 seconds for an exit with code 0. The prefs file must then contain a
			// saveVersion entry.
			Assert.True(host.WaitForExit(20000));
			Assert.Equal(0, host.ExitCode);
		}
		Assert.Contains("saveVersion", File.ReadAllText(_boot.prefsPath));
	}

	[Fact]
	public void LaunchAfterTheIntroWasPlayedGoesToTheIsle()
	{
		GameBoot.MarkIntroPlayed();
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		Assert.Equal(GameBoot.Scene(Module.ZoombiniIsle), Application.loadedLevelName);
	}

	[Fact]
	public void LoadModuleLoadsTheSceneKeepsTheShellCountsTheVisitAndSaves()
	{
		GameObject[] isleObject = new GameObject[1];
		GameBoot.RegisterModule(Module.ZoombiniIsle, delegate() { isleObject[0] = new GameObject("IsleObject"); });
		GameBoot.MarkIntroPlayed();
		GameHost.Boot();
		GameHost.RunSeconds(4f);
		Assert.NotNull(isleObject[0]);
		DataManager.Instance.AddNewUsername("Ann");

		MainController.Instance.LoadModule(Module.Map);
		// Loading takes frames: ModuleIsLoading is true at once and false after two frames. By
		// then the isle's object has been destroyed, while the shell singletons remain.
		Assert.True(MainController.Instance.ModuleIsLoading);
		GameHost.RunFrames(2);
		Assert.False(MainController.Instance.ModuleIsLoading);
		Assert.Equal(GameBoot.Scene(Module.Map), Application.loadedLevelName);
		Assert.True(isleObject[0] == null);
		Assert.NotNull(DataManager.Instance);
		Assert.NotNull(HUDController.Instance);
		Assert.Equal(1, DataManager.Instance.CurrentUserData.visitedModules.CountVisitsJourneyMode(Module.Map));

		// PlayerPrefs is pointed at this test's file before the saved user is decoded, to confirm
		// that the map visit was stored.
		PlayerPrefs.FilePath = _boot.prefsPath;
		UserData saved = new UserData(JSONNode.LoadFromBase64(PlayerPrefs.GetString("user_Ann")));
		Assert.Equal(1, saved.visitedModules.CountTotalVisits(Module.Map));
	}

	[Fact]
	public void PostStartRunsOnceAfterEveryStartOfTheSceneAndShowsTheHud()
	{
		ProbeModule probe = BootIntoModuleWithUser(Module.AllergicCliffs);
		Assert.NotNull(probe);
		// Five more frames confirm that PostStart ran once and did not run again.
		GameHost.RunFrames(5);
		Assert.Equal(1, probe.postStartCount);
		Assert.True(probe.otherStartedBeforePostStart);
		Assert.True(probe.hudHiddenBeforePostStart);
		Assert.True(HUDController.Instance.gameObject.activeSelf);
		Assert.Same(probe.gameObject, ModuleControllerBase.SceneRootObject);
	}

	[Fact]
	public void HelpButtonShowsTheModulesHint()
	{
		BootIntoModuleWithUser(Module.AllergicCliffs);
		HudButton("_helpButton").onClick.Invoke();

		HelpBoxController help = Field<HelpBoxController>(HUDController.Instance, "_helpBox");
		string hint = DataManager.Instance.hints.GetHint(Module.AllergicCliffs, 0, Language.ENGLISH);
		Assert.False(string.IsNullOrEmpty(hint));
		Assert.True(HUDController.Instance.IsHelpVisible());
		Assert.Equal(hint, Field<Text>(help, "_messageText").text);
		// Help pauses the game with timeScale 0, and button 0 on the help box sets it back to 1.
		Assert.Equal(0f, Time.timeScale);

		UiClicks.ClickDialogButton(help, 0);
		Assert.False(HUDController.Instance.IsHelpVisible());
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void MapButtonOnAJourneyAsksFirstThenSendsThePartyBack()
	{
		ProbeModule probe = BootIntoModuleWithUser(Module.AllergicCliffs);
		UserData user = DataManager.Instance.CurrentUserData;
		user.currentPath = 0;
		user.currentIndexInPath = 0;
		foreach (int id in new int[] { 4, 5, 6 })
		{
			user.currentParty.AddToParty(id);
		}
		DialogBoxController dialog = Field<DialogBoxController>(HUDController.Instance, "_dialogBox");

		HudButton("_mapButton").onClick.Invoke();
		Assert.True(dialog.gameObject.activeSelf);
		// Button 1 declines, so the scene and the party stay as they were.
		UiClicks.ClickDialogButton(dialog, 1);
		GameHost.RunFrames(2);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal(GameBoot.Scene(Module.AllergicCliffs), Application.loadedLevelName);
		Assert.Equal(3, user.currentParty.CountParty());

		HudButton("_mapButton").onClick.Invoke();
		// Button 0 accepts: the quit is logged, the map loads, and the three members move from the
		// current party to the creator party, in the save as well.
		UiClicks.ClickDialogButton(dialog, 0);
		Assert.True(probe.quitLogged);
		GameHost.RunFrames(2);
		Assert.Equal(GameBoot.Scene(Module.Map), Application.loadedLevelName);
		Assert.Equal(0, user.currentParty.CountParty());
		Assert.Equal(new List<int>() { 4, 5, 6 }, user.creatorParty.IDs);

		PlayerPrefs.FilePath = _boot.prefsPath;
		UserData saved = new UserData(JSONNode.LoadFromBase64(PlayerPrefs.GetString("user_Ann")));
		Assert.Equal(0, saved.currentParty.CountParty());
		Assert.Equal(3, saved.creatorParty.CountParty());
	}

	[Fact]
	public void NarrationShowsItsCaptionWhenCaptionsAreOnAndHidesItAtTheEnd()
	{
		BootIntoModuleWithUser(Module.AllergicCliffs);
		DataManager.Instance.SetCaptions(true);
		ClosedCaptioningController captions = Field<ClosedCaptioningController>(HUDController.Instance, "_closedCaptioning");
		Assert.False(captions.gameObject.activeSelf);

		// The lose narration's caption appears on the next frame and is hidden again within a
		// second.
		MainController.Instance.PlayNarratorLose(Module.AllergicCliffs);
		GameHost.RunFrames(1);
		Assert.True(captions.gameObject.activeSelf);
		Assert.Equal(DataManager.Instance.GetCaptionString("LoseAllergicCliffs"), Field<Text>(captions, "_textField").text);
		Assert.False(string.IsNullOrEmpty(Field<Text>(captions, "_textField").text));

		GameHost.RunSeconds(1f);
		Assert.False(captions.gameObject.activeSelf);
	}

	[Fact]
	public void ExitSoundCallsBackWithSfxOff()
	{
		BootIntoModuleWithUser(Module.AllergicCliffs);
		DataManager.Instance.SetSFX(false);
		bool done = false;
		// Even when muted, the clip plays to its end and fires the callback within a second.
		SecondaryAudioSource source = SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", delegate() { done = true; });
		Assert.True(source.GetComponent<AudioSource>().mute);
		GameHost.RunSeconds(1f);
		Assert.True(done);
	}
}
