using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;


/// <summary>
/// Data that captures the path level, count of successive perfects (3 to level up), count of successive completes.
/// </summary>
public class PathLevels : ISaveable
{
	private const int NUM_PATHS = 4;
	private const int MAX_LEVEL = 3; // you need 4 levels (level 0 + 3 more) to be fully leveled up on a path
	private const int LEVEL_UP_REQUIREMENT = 3;  // you need LEVEL_UP_REQUIREMENT successes to leveled on a path
	
	private List<int> _levels;
	private List<int> _perfectAtCurrentLevel;
	private List<int> _completedAtCurrentLevel;
	
	public PathLevels()
	{
		// One entry per path, four in all. These literals are what give NUM_PATHS paths.
		_levels = new List<int>() { 0, 0, 0, 0 };  // array of levels attained per path
		_perfectAtCurrentLevel = new List<int>() { 0, 0, 0, 0 }; // array of successive perfects
		_completedAtCurrentLevel = new List<int>() { 0, 0, 0, 0 }; // array of successive completes
	}
	
	public PathLevels(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON()
	{
		JSONClass o = new JSONClass();
		JSONArray levelsArray = new JSONArray();
		JSONArray perfectArray = new JSONArray();
		JSONArray completedArray = new JSONArray();
		foreach (int val in _levels) 
		{
			levelsArray.Add(val.ToString());
		}
		foreach (int val in _perfectAtCurrentLevel) 
		{
			perfectArray.Add(val.ToString());
		}
		foreach (int val in _completedAtCurrentLevel) 
		{
			completedArray.Add(val.ToString());
		}
		o["levels"] = levelsArray;
		o["perfect"] = perfectArray;
		o["completed"] = completedArray;
		return o;
	}
	
	public void FromJSON(JSONNode input)
	{
		// List lengths come from the save. A save with fewer than four entries leaves shorter
		// lists, and the range checks below use those lengths.
		_levels = new List<int>();
		_perfectAtCurrentLevel = new List<int>();
		_completedAtCurrentLevel = new List<int>();

		JSONArray levelsArray = input["levels"] as JSONArray;
		JSONArray perfectArray = input["perfect"] as JSONArray;
		JSONArray completedArray = input["completed"] as JSONArray;

		foreach (JSONNode val in levelsArray) 
		{
			_levels.Add(val.AsInt);
		}
		foreach (JSONNode val in perfectArray) 
		{
			_perfectAtCurrentLevel.Add(val.AsInt);
		}
		foreach (JSONNode val in completedArray) 
		{
			_completedAtCurrentLevel.Add(val.AsInt);
		}
	}
	
	#endregion
	
	public bool GetPathCompleted(int pathIndex) 
	{
		bool result = false;
		if (pathIndex < _levels.Count && pathIndex > -1) 
		{
			// True once the path has been completed since its last level-up, because a level-up
			// resets this count.
			result = _completedAtCurrentLevel[pathIndex] > 0;
		}
		
		return result;
	}

	public void SetPathCompleted(int pathIndex)
	{
		if (pathIndex < _levels.Count) 
		{
			int count = _completedAtCurrentLevel[pathIndex];
			// Capped at 9.
			count = Mathf.Min(count + 1, 9);
			_completedAtCurrentLevel[pathIndex] = count;
		}
	}

	public int GetLevelForPath(int pathIndex) 
	{
		int result = 0;
		if (pathIndex < _levels.Count && pathIndex > -1) 
		{
			result = _levels[pathIndex];
		}
		return result;
	}
	
	
	public void IncrementPerfectCountForPath(int pathIndex)
	{
		if (pathIndex < _perfectAtCurrentLevel.Count) 
		{
			int count = _perfectAtCurrentLevel[pathIndex];
			// Capped at 9, which is still enough to meet LEVEL_UP_REQUIREMENT.
			count = Mathf.Min(count + 1, 9);
			_perfectAtCurrentLevel[pathIndex] = count;
		}
	}


	/// <summary>
	/// Checks the perfect count, and if the condition is met (3 successive perfects on the current path), levels up
	/// the path and returns the achievement name.
	/// </summary>
	/// <param name="pathIndex">Path index.</param>
	public string TryToLevelUpPath(int pathIndex) 
	{
		// An empty string means no level-up happened.
		string achievementName = string.Empty;
		if (pathIndex < _perfectAtCurrentLevel.Count) 
		{
			int perfectCount = _perfectAtCurrentLevel[pathIndex];

			// The count is never reset here on failure. Keeping the perfects successive is left to
			// callers.
			if (perfectCount >= LEVEL_UP_REQUIREMENT) 
			{
				int currentLevel = GetLevelForPath(pathIndex);
				// If the user is still working their way up toward earning the 3rd badge...
				if (currentLevel < MAX_LEVEL) 
				{
					// Increment path level, reset perfect count and complete count, return string of award value for achievement
					IncrementLevelForPath(pathIndex);
					_perfectAtCurrentLevel[pathIndex] = 0;
					_completedAtCurrentLevel[pathIndex] = 0;
					
					// Uses the level from before the increment. Path 2 at level 0 returns
					// "PATH_2_COMPLETE_LEVEL_0" and moves to level 1.
					achievementName = string.Format("PATH_{0}_COMPLETE_LEVEL_{1}", pathIndex, currentLevel);
				}
				// If the user already has the 3rd badge...
				else if (currentLevel == MAX_LEVEL) 
				{
					// At MAX_LEVEL the counts are not reset. Every later call with 3 or more
					// perfects returns "PATH_n_COMPLETE_LEVEL_3" again.
					achievementName = string.Format("PATH_{0}_COMPLETE_LEVEL_{1}", pathIndex, currentLevel);
				}

			}
		}
		return achievementName;
	}

	/// <summary>
	/// Resets the counts for a path and increments its level by one, wrapping from MAX_LEVEL back to 0.
	/// </summary>
	/// <param name="pathIndex">Path index.</param>
	public void CheatIncrementPathLevel(int pathIndex)
	{
		_perfectAtCurrentLevel[pathIndex] = 0;
		_completedAtCurrentLevel[pathIndex] = 0;
		int currentLevel = _levels[pathIndex];
		// For example, 1 becomes 2 and 3 becomes 0.
		currentLevel = (currentLevel + 1) % (MAX_LEVEL + 1); // we need to allow overflow from 3 (or MAX_LEVEL) to 0.
		_levels[pathIndex] = currentLevel;
	}

	
	private void IncrementLevelForPath(int pathIndex)
	{
		if (pathIndex < _levels.Count) 
		{
			int level = _levels[pathIndex];
			// Clamped, so a path never goes past level 3.
			level = Mathf.Min(level + 1, MAX_LEVEL); // 4 levels per path, numbered 0, 1, 2, and 3
			_levels[pathIndex] = level;
		}
	}

 /// <summary>
 /// Determines the highest level that the user has earned along specific paths.
 /// </summary>
 /// <returns>The highest level unlocked.</returns>
	public int GetHighestLevelUnlocked()
	{
		// Returns 0 when every path is at level 0.
		int highestLevelIndex = 0;
		foreach (int level in _levels) 
		{
			if (level > highestLevelIndex) 
			{
				highestLevelIndex = level;
			}
		}
		return highestLevelIndex;
	}
}
