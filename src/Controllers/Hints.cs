/*
 * Asset of help hints keyed by module and level, with English and Spanish text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hints : ScriptableObject
{
	[Serializable]
	public class Hint
	{
		public Module module;
		public int level;
		public string en;
		public string es;
	}

	public List<Hint> hints = new List<Hint>();

	public string GetHint(Module module, int level, Language language)
	{
		// An exact module and level match wins. Otherwise the first hint for the module is used,
		// and if the module has none the result is empty.
		Hint h = hints.Find(x => x.module == module && x.level == level) ?? hints.Find(x => x.module == module);
		if (h == null)
		{
			return string.Empty;
		}
		return language == Language.SPANISH ? h.es : h.en;
	}
}
