/*
 * Tests Data Arcade logging end to end through the game's own UI and a local test server. Each
 * test boots a game with a new user, signs in through the DataArcadeLogs fixture, logs a
 * puzzle-level choice, then runs frames until the server has the event or the UI has changed. A
 * wrong password, a stopped server or a reply that is not the server's XML must leave nothing
 * logged, or raise the error panel that holds time at zero until its retry button delivers the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataArcadeTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	readonly DataArcadeLogs _logs = new DataArcadeLogs();

	/// <summary>
	/// xUnit builds a new instance per test, so each test gets a fresh fixture and boot; the logs
	/// fixture is disposed before the boot.
	/// </summary>
	public void Dispose()
	{
		_logs.Dispose();
		_boot.Dispose();
	}

	/// <summary>
	/// Logs SELECT_PUZZLE_LEVEL with "level" set to "2", which the tests read back from the
	/// server's decoded data.
	/// </summary>
	static void LogPuzzleLevelChoice()
	{
		MainController.Instance.DataArcadeLog(ZMBLogEventType.SELECT_PUZZLE_LEVEL, new Dictionary<string, string>() { { "level", "2" } });
	}

	[Fact]
	public void ASignedInPlayersPuzzleEventArrivesDecryptedWithItsCodeAndData()
	{
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		// Sign-in stores the user and password together under DA_credentials, joined by "|".
		Assert.Equal("player|secret", PlayerPrefs.GetString("DA_credentials"));

		LogPuzzleLevelChoice();
		// Delivery is asynchronous, so frames run until the server has received at least one
		// event.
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
		// The error field starts empty; a non-empty text means the failed reply has been handled.
		DataArcadeLogs.RunUntil(() => error.text != string.Empty);
		Assert.True(SceneFields.Get<GameObject>(login, "_loginPanel").activeSelf);
		Assert.False(DASession.Instance.IsLoggedIn);

		LogPuzzleLevelChoice();
		// Ten frames give any queued send a chance to reach the server before asserting that
		// nothing did.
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
		// While the error panel is up the game is held with a time scale of zero.
		Assert.Equal(0f, Time.timeScale);

		_logs.Server.Start();
		// Retry is pressed by invoking the first Button found under the panel.
		errorPanel.GetComponentInChildren<Button>().onClick.Invoke();
		DataArcadeLogs.RunUntil(() => !errorPanel.activeSelf);
		// The retried event arrives exactly once, and time runs again at scale 1.
		Assert.Single(_logs.Events);
		Assert.Equal(1f, Time.timeScale);
	}

	// A page that is not the server's XML (a maintenance page in its place) is an error like any other, so later logs still go out.
	[Fact]
	public void AReplyThatIsNotTheServersXmlShowsTheErrorPanelAndRetryDeliversIt()
	{
		GameBoot.BootWithNewUser("Ann");
		_logs.SignIn();
		_logs.Server.Stop();
		// This listener takes the stopped server's API path and answers with plain text;
		// BeginGetContext serves only the first request.
		HttpListener page = new HttpListener();
		page.Prefixes.Add(_logs.Server.ApiPath);
		page.Start();
		page.BeginGetContext(delegate(IAsyncResult r)
		{
			HttpListenerResponse response = page.EndGetContext(r).Response;
			byte[] body = Encoding.UTF8.GetBytes("Down for maintenance");
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}, null);

		LogPuzzleLevelChoice();
		GameObject errorPanel = SceneFields.Get<GameObject>(DAUIWidget.Instance, "_errorPanel");
		DataArcadeLogs.RunUntil(() => errorPanel.activeSelf);
		// The page listener is closed before the real server restarts, so its prefix is free
		// again.
		page.Close();
		_logs.Server.Start();
		errorPanel.GetComponentInChildren<Button>().onClick.Invoke();
		DataArcadeLogs.RunUntil(() => !errorPanel.activeSelf);
		Assert.Single(_logs.Events);
	}
}
