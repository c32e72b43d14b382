using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Contains a list of the names of users and whether or not
/// they have been to the intro.
/// </summary>
public class UserNames : ISaveable
{

	private List<string> _names;
	public bool havePlayedIntro;

	public UserNames () 
	{
		_names = new List<string>();
		havePlayedIntro = false;
	}
	
	public UserNames (JSONNode input) : this() 
	{
		if (input != null) 
		{
			FromJSON(input);
		}
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON ()
	{
		JSONClass toReturn = new JSONClass();
		
		JSONArray namesArray = new JSONArray();
		for (int i = 0; i < _names.Count; i++) 
		{
			namesArray.Add(_names[i]);
		}
		toReturn["names"] = namesArray;
		toReturn["intro"] = (havePlayedIntro ? "1" : "0");
		return toReturn;
	}
	
	
	public void FromJSON (JSONNode input)
	{
		_names = new List<string>();
		
		// If "names" is not an array, this is null and the loop throws.
		JSONArray namesArray = input["names"] as JSONArray;
		foreach (JSONNode node in namesArray) 
		{
			_names.Add(node);
		}
		
		// "intro" must hold an integer string, otherwise int.Parse throws.
		havePlayedIntro = int.Parse(input["intro"]) == 1 ? true : false;
	}
	
	#endregion
	
	public List<string> Names {
		get {
			// Returns the live list, not a copy.
			return _names;
		}
	}
	
	public void AddName(string newName) 
	{
		// Duplicates are allowed. RemoveName drops only the first match.
		_names.Add(newName);
	}
	
	public void RemoveName(string nameToRemove) 
	{
		_names.Remove(nameToRemove);
	}

	// Returns whether the name is in the list
	public bool ContainsName(string username)
	{
		// Exact, case-sensitive match.
		return _names.IndexOf(username) > -1;
	}

}
