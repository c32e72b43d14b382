using System;
using System.Collections.Generic;
using UnityEngine;

// The labels that SWF clips play while frames run (the art's animations by name, in order; "_end" marks are not listed).
public class ClipLabels
{
	/// <summary>
	/// Labels each clip has played, in order; a part not given to the constructor has no entry, so
	/// Of() throws KeyNotFoundException for it.
	/// </summary>
	readonly Dictionary<EntityAnimationController, List<string>> _played = new Dictionary<EntityAnimationController, List<string>>();
	readonly Dictionary<EntityAnimationController, string> _last = new Dictionary<EntityAnimationController, string>();

	public ClipLabels(params EntityAnimationController[] parts)
	{
		foreach (EntityAnimationController part in parts)
		{
			_played[part] = new List<string>();
			// The label showing at construction is only the starting point, so it is never counted
			// as played.
			_last[part] = part.Clip.currentLabel;
		}
	}

	public List<string> Of(EntityAnimationController part)
	{
		return _played[part];
	}

	// Runs frames until done() holds or the seconds pass; true when done() held.
	public bool RunUntil(Func<bool> done, float seconds)
	{
		// Seconds become whole frames rounded up, so a part of a frame still runs one frame.
		int frames = Mathf.CeilToInt(seconds / GameHost.FRAME_TIME);
		for (int i = 0; i < frames && !done(); i++)
		{
			GameHost.RunFrames(1);
			foreach (EntityAnimationController part in _played.Keys)
			{
				string label = part.Clip.currentLabel;
				// A label counts only when it differs from the previous frame's; an "_end" mark
				// still becomes the last label, so "walk", "walk_end", "walk" records "walk"
				// twice.
				if (label != _last[part] && label != null && !label.EndsWith("_end"))
				{
					_played[part].Add(label);
				}
				_last[part] = label;
			}
		}
		return done();
	}
}
