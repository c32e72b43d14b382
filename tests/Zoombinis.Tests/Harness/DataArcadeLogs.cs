using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The local Data Arcade replacement server, given to the game before boot, and the player's sign-in on the game's own
// panel once booted; the events the game logs arrive in Events. Dispose stops the server and restores the host's settings.
public class DataArcadeLogs : IDisposable
{
	const string KEY = "0123456789abcdef";
	readonly DataArcadeServer _server;
	/// <summary>
	/// The host's settings are kept here so Dispose can put them back.
	/// </summary>
	readonly int _gameId = GameHost.DataArcadeGameId;
	readonly string _key = GameHost.DataArcadeKey;
	readonly string _apiPath = GameHost.DataArcadeApiPath;

	public DataArcadeLogs()
	{
		// Port 0 lets the system pick a free loopback port; the probe is stopped so the server can
		// bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// Game id 5 and KEY must match what GameHost is given below; SignIn uses the one account.
		_server = new DataArcadeServer(port, 5, KEY, new Dictionary<string, string>() { { "player", "secret" } });
		_server.Start();
		GameHost.DataArcadeGameId = 5;
		GameHost.DataArcadeKey = KEY;
		GameHost.DataArcadeApiPath = _server.ApiPath;
	}

	public List<DataArcadeServerEvent> Events
	{
		get { return _server.Events; }
	}

	public DataArcadeServer Server
	{
		get { return _server; }
	}

	public void SignIn()
	{
		SignInAs("player", "secret");
		// Waits until the session is logged in and the game's time scale is back to 1.
		RunUntil(() => DASession.Instance.IsLoggedIn && Time.timeScale == 1f);
	}

	// Types the account into the game's sign-in panel once it shows, and presses its button.
	public static DAUILogin SignInAs(string user, string password)
	{
		// The field stays null until the game shows its sign-in panel.
		RunUntil(() => SceneFields.Get<DAUILogin>(HUDController.Instance, "_dataArcadeLogin") != null);
		DAUILogin login = SceneFields.Get<DAUILogin>(HUDController.Instance, "_dataArcadeLogin");
		SceneFields.Get<InputField>(login, "_usernameField").text = user;
		SceneFields.Get<InputField>(login, "_passwordField").text = password;
		SceneFields.Get<Button>(login, "_loginButton").onClick.Invoke();
		return login;
	}

	// The codes of the events logged so far, waiting until one with the given code has arrived.
	public List<string> CodesThrough(ZMBLogEventType last)
	{
		List<string> codes = new List<string>();
		RunUntil(delegate()
		{
			// Rebuilt from scratch on each check, since events keep arriving between frames.
			codes.Clear();
			foreach (DataArcadeServerEvent e in _server.Events)
			{
				codes.Add(e.Code);
			}
			return codes.Contains(Code(last));
		});
		return codes;
	}

	public static string Code(ZMBLogEventType t)
	{
		// The code is the enum's number as text: a value of 12 gives "12".
		return ((int)t).ToString();
	}

	public static void RunUntil(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			// The limit is 10 seconds of real time, not game time, so slow frames also count.
			Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
			EngineLoop.RunFrame(GameHost.FRAME_TIME);
			Thread.Sleep(5);
		}
	}

	public void Dispose()
	{
		_server.Stop();
		GameHost.DataArcadeGameId = _gameId;
		GameHost.DataArcadeKey = _key;
		GameHost.DataArcadeApiPath = _apiPath;
	}
}
