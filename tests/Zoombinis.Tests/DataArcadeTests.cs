using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataArcadeTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	readonly DataArcadeLogs _logs = new DataArcadeLogs();

	public void Dispose()
	{
		_logs.Dispose();
		_boot.Dispose();
	}

	static void LogPuzzleLevelChoice()
	{
		MainController.Instance.DataArcadeLog(ZMBLogEventType.SELECT_PUZZLE_LEVEL, new Dictionary<string, string>() { { "level", "2" } });
	}

	[Fact]
	public void ASignedInPlayersPuzzleEventArrivesDecryptedWithItsCodeAndData()
	{
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		Assert.Equal("player|secret", PlayerPrefs.GetString("DA_credentials"));

		LogPuzzleLevelChoice();
		DataArcadeLogs.RunUntil(() => _logs.Events.Count > 0);
		DataArcadeServerEvent e = _logs.Events[0];
		Assert.Equal("player", e.User);
		Assert.Equal(DataArcadeLogs.Code(ZMBLogEventType.SELECT_PUZZLE_LEVEL), e.Code);
		Assert.Equal("2", e.Data["level"]);
	}

	[Fact]
	public void AWrongPasswordShowsTheErrorOnTheSignInPanelAndLogsNothing()
	{
		GameBoot.BootWithNewUser("Ann");
		DAUILogin login = DataArcadeLogs.SignInAs("player", "wrong");
		Text error = SceneFields.Get<Text>(login, "_errorField");
		DataArcadeLogs.RunUntil(() => error.text != string.Empty);
		Assert.True(SceneFields.Get<GameObject>(login, "_loginPanel").activeSelf);
		Assert.False(DASession.Instance.IsLoggedIn);

		LogPuzzleLevelChoice();
		GameHost.RunFrames(10);
		Assert.Empty(_logs.Events);
	}

	[Fact]
	public void WithTheServerDownALogShowsTheErrorPanelAndRetryDeliversIt()
	{
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		_logs.Server.Stop();

		LogPuzzleLevelChoice();
		GameObject errorPanel = SceneFields.Get<GameObject>(DAUIWidget.Instance, "_errorPanel");
		DataArcadeLogs.RunUntil(() => errorPanel.activeSelf);
		Assert.Equal(0f, Time.timeScale);

		_logs.Server.Start();
		errorPanel.GetComponentInChildren<Button>().onClick.Invoke();
		DataArcadeLogs.RunUntil(() => !errorPanel.activeSelf);
		Assert.Single(_logs.Events);
		Assert.Equal(1f, Time.timeScale);
	}
}
