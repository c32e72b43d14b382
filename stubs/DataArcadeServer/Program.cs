// Stands in for the Data Arcade research server: command-line start of the local replacement.
using System;
using System.Collections.Generic;
using System.Threading;

static class Program
{
	static int Main(string[] args)
	{
		int port = 8080;
		int gameId = 0;
		string key = null;
		string log = "dataarcade.log";
		Dictionary<string, string> accounts = new Dictionary<string, string>();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string v = args[i + 1];
			switch (args[i])
			{
				case "--port": port = int.Parse(v); break;
				case "--game-id": gameId = int.Parse(v); break;
				case "--key": key = v; break;
				case "--log": log = v; break;
				case "--account":
					int c = v.IndexOf(':');
					if (c < 1)
					{
						Console.Error.WriteLine("--account wants user:password");
						return 2;
					}
					accounts[v.Substring(0, c)] = v.Substring(c + 1);
					break;
				default:
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
			}
		}
		if (key == null)
		{
			Console.Error.WriteLine("usage: DataArcadeServer --key KEY [--port 8080] [--game-id 0] [--account user:password]... [--log FILE]");
			return 2;
		}
		DataArcadeServer server = new DataArcadeServer(port, gameId, key, accounts, log);
		server.Start();
		Console.WriteLine("Data Arcade replacement on " + server.ApiPath + " game " + gameId + ", " + accounts.Count + " account(s), log " + server.LogPath);
		ManualResetEvent quit = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
		quit.WaitOne();
		server.Stop();
		return 0;
	}
}
