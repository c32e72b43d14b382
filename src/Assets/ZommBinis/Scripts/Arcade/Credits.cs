/*
 * Asset holding credits as titled sections. ToCreditsString returns one string per section, in
 * list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Credits : ScriptableObject
{
	[Serializable]
	public class Section
	{
		public string title;
		public List<string> lines = new List<string>();
	}

	public List<Section> sections = new List<Section>();

	public List<string> ToCreditsString()
	{
		List<string> ret = new List<string>();
		foreach (Section s in sections)
		{
			List<string> block = new List<string> { s.title };
			block.AddRange(s.lines);
			// Title and lines are joined with newlines: title "Art" with lines "A" and "B" becomes
			// "Art\nA\nB".
			ret.Add(string.Join("\n", block));
		}
		return ret;
	}
}
