/*
 * Asset listing achievements; GetAchievement returns the first entry with a matching id, or null
 * if none matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class Achievements : ScriptableObject
{
	public List<Achievement> achievements = new List<Achievement>();

	public Achievement GetAchievement(string id)
	{
		return achievements.Find(a => a.id == id);
	}
}
