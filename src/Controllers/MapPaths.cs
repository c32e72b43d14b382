using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset of map paths, each with an id, display name, start and end modules and its puzzles. Each
/// lookup returns the first match or null, except GetPathsEndingAtModule, which returns every
/// match, possibly none.
/// </summary>
public class MapPaths : ScriptableObject
{
	[Serializable]
	public class MapPath
	{
		public int id;
		public string displayName;
		public List<Module> puzzles = new List<Module>();
		public Module start;
		public Module end;
	}

	public List<MapPath> paths = new List<MapPath>();

	public MapPath GetPathByID(int id)
	{
		return paths.Find(p => p.id == id);
	}

	public MapPath GetPathContainingPuzzle(Module m)
	{
		return paths.Find(p => p.puzzles.Contains(m));
	}

	public List<MapPath> GetPathsEndingAtModule(Module m)
	{
		return paths.FindAll(p => p.end == m);
	}
}
