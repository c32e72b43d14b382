/*
 * Asset of id-keyed text entries, each with English and Spanish versions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameStrings : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public string id;
		public string en;
		public string es;

		public string Get(Language lang)
		{
			// Any language other than SPANISH gets the English text.
			return lang == Language.SPANISH ? es : en;
		}
	}

	public List<Entry> strings = new List<Entry>();

	public string GetGameString(string id, Language lang)
	{
		foreach (Entry e in strings)
		{
			if (e.id == id)
			{
				return e.Get(lang);
			}
		}
		// An unknown id returns the id itself, so missing entries show their key.
		return id;
	}
}
