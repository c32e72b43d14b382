/*
 * Asset mapping modules to scene names. The first matching entry wins, and a module with no entry
 * gives null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModuleLookup : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public Module module;
		public string sceneName;
	}

	public List<Entry> scenes = new List<Entry>();

	public string GetSceneNameForModule(Module m)
	{
		Entry e = scenes.Find(s => s.module == m);
		return e != null ? e.sceneName : null;
	}
}
