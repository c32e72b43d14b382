/*
 * Holds the saved state of one rest stop: a scroll position and the ids of the easter eggs found
 * there, both written to SimpleJSON as strings. The JSON constructor first sets defaults, then
 * overwrites them through FromJSON when data is given.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class RestStopState : ISaveable 
{
	public int scrollPosition;
	private List<int> _easterEggsFound;
	
	public RestStopState() {
		// -1 remains only when no saved data is loaded; FromJSON replaces it with the "scroll"
		// value.
		scrollPosition = -1;
		_easterEggsFound = new List<int>();
	}
	
	public RestStopState(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}

	public List<int> EasterEggsFound 
	{
		get 
		{
			return _easterEggsFound;
		}
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON() 
	{
		JSONClass o = new JSONClass();
		o["scroll"] = scrollPosition.ToString();
		JSONArray easterEggArray = new JSONArray();
		foreach (int num in _easterEggsFound) 
		{
			easterEggArray.Add(num.ToString());
		}
		o["easterEggs"] = easterEggArray;
		return o;
	}
	
	
	public void FromJSON(JSONNode input) 
	{
		scrollPosition = input["scroll"].AsInt;
		_easterEggsFound = new List<int>();
		JSONArray easterEggArray = input["easterEggs"] as JSONArray;
		foreach (JSONNode egg in easterEggArray) 
		{
			_easterEggsFound.Add(egg.AsInt);
		}
	}
	
	#endregion
	
	
	
	public bool UserFoundEasterEgg(int id) 
	{
		bool wasUnfound = false;
		// Returns true only the first time an id is reported, so a repeat find is neither stored
		// nor counted twice.
		if (_easterEggsFound.IndexOf(id) == -1) 
		{
			wasUnfound = true;
			_easterEggsFound.Add(id);
		}
		return wasUnfound;
	}
	
	public int GetFoundEasterEggCount() 
	{
		return _easterEggsFound.Count;
	}
	
}
