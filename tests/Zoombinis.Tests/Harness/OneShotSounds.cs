using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The one-shot sounds SecondaryAudioController plays (each by the resource path it was loaded from), heard while frames run.
public class OneShotSounds
{
	/// <summary>
	/// Reads a private static list, so no instance is needed for GetValue.
	/// </summary>
	static readonly FieldInfo Sources = typeof(SecondaryAudioController).GetField("_sources", BindingFlags.NonPublic | BindingFlags.Static);
	const string Prefix = "SecondaryAudio ";

	readonly List<string> _heard = new List<string>();
	readonly HashSet<SecondaryAudioSource> _seen = new HashSet<SecondaryAudioSource>();

	public OneShotSounds()
	{
		// Marks every sound already playing as seen and then forgets it, so Heard holds only
		// sounds started after construction.
		Listen();
		_heard.Clear();
	}

	public List<string> Heard
	{
		get { return _heard; }
	}

	void Listen()
	{
		foreach (SecondaryAudioSource source in (List<SecondaryAudioSource>)Sources.GetValue(null))
		{
			if (_seen.Add(source))
			{
				// The object's name minus the "SecondaryAudio " prefix is the resource path. A
				// name shorter than the prefix throws.
				_heard.Add(source.gameObject.name.Substring(Prefix.Length));
			}
		}
	}

	// Runs frames until done() holds or the seconds pass; true when done() held.
	public bool RunUntil(Func<bool> done, float seconds)
	{
		int frames = Mathf.CeilToInt(seconds / GameHost.FRAME_TIME);
		// done() is checked before each frame, so no frame runs if it already holds. The result is
		// checked again after the last frame.
		for (int i = 0; i < frames && !done(); i++)
		{
			GameHost.RunFrames(1);
			Listen();
		}
		return done();
	}
}
