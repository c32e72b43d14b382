/*
 * Asset of caption entries, looked up by the last segment of an audio path in the requested
 * language.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaptionStrings : ScriptableObject
{
	public List<GameStrings.Entry> captions = new List<GameStrings.Entry>();

	public string GetCaptionString(string file, Language lang)
	{
		// "audio/narrator/Succeed2" gives "Succeed2". A path with no slash is used whole, because
		// LastIndexOf returns -1.
		string name = file.Substring(file.LastIndexOf('/') + 1);
		foreach (GameStrings.Entry e in captions)
		{
			if (e.id == name)
			{
				return e.Get(lang);
			}
		}
		// An empty result means no caption; MainController then shows nothing.
		return string.Empty;
	}
}
