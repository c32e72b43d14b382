/*
 * Runs the game from a console. It reads an optional "--frames N" limit, boots GameHost, and steps
 * EngineLoop with the measured frame time, sleeping to hold about FRAME_TIME per frame. It stops
 * at the frame limit or on Ctrl+C, then saves PlayerPrefs before exiting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = -1;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--frames")
			{
				frames = int.Parse(args[i + 1]);
			}
		}
		bool stopped = false;
		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
		{
			// Cancelling the event keeps the process alive, so the loop ends normally and
			// PlayerPrefs is saved.
			e.Cancel = true;
			stopped = true;
		};
		GameHost.Boot();
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		for (int n = 0; !stopped && (frames < 0 || n < frames); n++)
		{
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.RunFrame((float)Math.Max(now - last, 1.0 / 1000));
			last = now;
			int wait = (int)((GameHost.FRAME_TIME - (clock.Elapsed.TotalSeconds - now)) * 1000);
			if (wait > 0)
			{
				Thread.Sleep(wait);
			}
		}
		PlayerPrefs.Save();
		return 0;
	}
}
