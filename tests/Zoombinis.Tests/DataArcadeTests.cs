using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataArcadeTests : IDisposable
{
	readonly GameBoot _boot = new GameBoot();
	readonly DataArcadeServer _server;

	public DataArcadeTests()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		_server = new DataArcadeServer(port, 7, "fedcba9876543210", new Dictionary<string, string>() { { "player", "secret" } });
		_server.Start();
		GameHost.DataArcadeGameId = 7;
		GameHost.DataArcadeKey = "fedcba9876543210";
		GameHost.DataArcadeApiPath = _server.ApiPath;
	}

	public void Dispose()
	{
		_server.Stop();
		_boot.Dispose();
	}

	static void RunUntil(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
			EngineLoop.RunFrame(GameHost.FRAME_TIME);
			Thread.Sleep(5);
		}
	}

	static DAUILogin BootToSignIn()
	{
		GameBoot.BootWithNewUser("Ann");
		RunUntil(() => SceneFields.Get<DAUILogin>(HUDController.Instance, "_dataArcadeLogin") != null);
		return SceneFields.Get<DAUILogin>(HUDController.Instance, "_dataArcadeLogin");
	}

	static void SignIn(DAUILogin login, string user, string password)
	{
		SceneFields.Get<InputField>(login, "_usernameField").text = user;
		SceneFields.Get<InputField>(login, "_passwordField").text = password;
		login.OnLoginClick();
	}

	static void LogPuzzleLevelChoice()
	{
		MainController.Instance.DataArcadeLog(ZMBLogEventType.SELECT_PUZZLE_LEVEL, new Dictionary<string, string>() { { "level", "2" } });
	}

	[Fact]
	public void ASignedInPlayersPuzzleEventArrivesDecryptedWithItsCodeAndData()
	{
		DAUILogin login = BootToSignIn();
		SignIn(login, "player", "secret");
		RunUntil(() => login == null);
		Assert.True(DASession.Instance.IsLoggedIn);
		Assert.Equal("player|secret", PlayerPrefs.GetString("DA_credentials"));

		LogPuzzleLevelChoice();
		RunUntil(() => _server.Events.Count > 0);
		DataArcadeServerEvent e = _server.Events[0];
		Assert.Equal("player", e.User);
		Assert.Equal(((int)ZMBLogEventType.SELECT_PUZZLE_LEVEL).ToString(), e.Code);
		Assert.Equal("2", e.Data["level"]);
	}

	[Fact]
	public void AWrongPasswordShowsTheErrorOnTheSignInPanelAndLogsNothing()
	{
		DAUILogin login = BootToSignIn();
		SignIn(login, "player", "wrong");
		Text error = SceneFields.Get<Text>(login, "_errorField");
		RunUntil(() => error.text != string.Empty);
		Assert.True(SceneFields.Get<GameObject>(login, "_loginPanel").activeSelf);
		Assert.False(DASession.Instance.IsLoggedIn);

		LogPuzzleLevelChoice();
		GameHost.RunFrames(10);
		Assert.Empty(_server.Events);
	}

	[Fact]
	public void WithTheServerDownALogShowsTheErrorPanelAndRetryDeliversIt()
	{
		DAUILogin login = BootToSignIn();
		SignIn(login, "player", "secret");
		RunUntil(() => login == null);
		_server.Stop();

		LogPuzzleLevelChoice();
		GameObject errorPanel = SceneFields.Get<GameObject>(DAUIWidget.Instance, "_errorPanel");
		RunUntil(() => errorPanel.activeSelf);
		Assert.Equal(0f, Time.timeScale);

		_server.Start();
		errorPanel.GetComponentInChildren<Button>().onClick.Invoke();
		RunUntil(() => !errorPanel.activeSelf);
		Assert.Single(_server.Events);
		Assert.Equal(1f, Time.timeScale);
	}
}
