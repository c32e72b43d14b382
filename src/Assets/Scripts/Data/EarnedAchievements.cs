using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class EarnedAchievements : ISaveable 
{
	
	private List<string> _earned;

	
	public EarnedAchievements ()
	{
		_earned = new List<string>();
	}
	
	public EarnedAchievements(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON ()
	{
		JSONClass o = new JSONClass();
		JSONArray earnedArray = new JSONArray();
		foreach (string s in _earned) 
		{
			earnedArray.Add(s);
		}
		o["earned"] = earnedArray;
		return o;
	}
	
	public void FromJSON (JSONNode input)
	{
		_earned = new List<string>();
		
		// If "earned" is not an array, this is null and the loop throws.
		JSONArray earnedArray = input["earned"] as JSONArray;
		foreach (JSONNode achievement in earnedArray) 
		{
			_earned.Add(achievement);
		}

	}
	
	#endregion
	
	/// <summary>
	/// Sets the achievement as earned.  Returns whether or not it was previously unearned.
	/// </summary>
	/// <returns><c>true</c>, if achievement as earned was set, <c>false</c> otherwise.</returns>
	/// <param name="a">Achievement to set as earned, if it isn't already.</param>
	public bool SetAchievementAsEarned(Achievement a)
	{
		return SetAchievementAsEarned(a.id);
	}

	// Alternate method
	public bool SetAchievementAsEarned(string id)
	{
		bool wasUnearned = false;
		
		// Duplicates are ignored, so this returns true only the first time an id is earned.
		if (_earned.IndexOf(id) == -1) 
		{
			_earned.Add(id);
			wasUnearned = true;
		}
		
		return wasUnearned;
	}
	
	public List<string> GetEarnedAchievementIds()
	{
		// Returns the live list, not a copy.
		return _earned;
	}
	
}
