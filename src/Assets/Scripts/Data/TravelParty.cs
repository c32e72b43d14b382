// saves as an array of the IDs
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class TravelParty : ISaveable 
{
	private List<int> _ids;
	
	public TravelParty() 
	{
		_ids = new List<int>();
	}
	
	public TravelParty(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}
	
	
	#region ISaveable implementation
	
	public JSONNode ToJSON() 
	{
		// Saves a bare array of id strings rather than an object, which is why FromJSON casts the
		// whole input to JSONArray.
		JSONArray party = new JSONArray();
		foreach (int id in _ids) 
		{
			party.Add(id.ToString());
		}
		return party;
	}
	
	
	public void FromJSON(JSONNode input) 
	{
		_ids = new List<int>();
		JSONArray a = input as JSONArray;
		foreach (JSONNode s in a) 
		{
			_ids.Add(s.AsInt);
		}
	}
	
	#endregion
	
	/// <summary>
	/// Returns the internal list itself, so edits through it change the party and bypass the
	/// duplicate check.
	/// </summary>
	public List<int> IDs {
		get {
			return _ids;
		}
	}
	
	/// <summary>
	/// Copies through AddToParty into a new list with the same ids in the same order, so later
	/// changes to one party leave the other alone.
	/// </summary>
	public TravelParty Clone() 
	{
		TravelParty clone = new TravelParty();
		for (int i = 0; i < _ids.Count; i++) 
		{
			clone.AddToParty(_ids[i]);
		}
		return clone;
	}

	public void AddToParty(int ID) 
	{	
		// An id already present is ignored, keeping ids unique.
		if (_ids.IndexOf(ID) == -1) 
		{
			_ids.Add(ID);
		}
	}


	public void RemoveFromParty(int ID) 
	{
		int indexToRemove = _ids.IndexOf(ID);
		// Removing an id that is not in the party does nothing.
		if (indexToRemove > -1) 
		{
			_ids.RemoveAt(indexToRemove);
		}
	}
	
	public int CountParty() 
	{
		return _ids.Count;
	}
}
