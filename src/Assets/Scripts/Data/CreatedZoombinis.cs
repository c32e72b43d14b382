using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Collection of all zoombinis created by the user, and a counter for making sure each is unique
/// </summary>
public class CreatedZoombinis : ISaveable 
{	
	private Dictionary<int, Zoombini> _zoombiniDictionary;
	/// <summary>
	/// Indexed by Zoombini.EncodeAppearance. Each slot counts how many created zoombinis share that
	/// appearance, so encoded values must stay within 0..624.
	/// </summary>
	private int[] _uniquenessCounts = new int[625];
	public int nextID;

	public CreatedZoombinis() 
	{
		_zoombiniDictionary = new Dictionary<int, Zoombini>();
		nextID = 0;
		Array.Clear(_uniquenessCounts, 0, _uniquenessCounts.Length);
	}
	
	public CreatedZoombinis(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}
	
	#region ISaveable implementation
	
	// Note - creates NEW JSONNodes for ALL data, keep an eye out for memory usage.
	public JSONNode ToJSON() 
	{
		JSONArray zoombiniArr = new JSONArray();
		foreach (KeyValuePair<int, Zoombini> z in _zoombiniDictionary) 
		{
			zoombiniArr.Add(z.Value.encode());
		}
		JSONClass o = new JSONClass();
		o["nextID"] = nextID.ToString();
		o["zoombinis"] = zoombiniArr;
		return o;
	}
	
	
	public void FromJSON(JSONNode input) 
	{
		Names n = DataManager.Instance.names;
		_zoombiniDictionary = new Dictionary<int, Zoombini>();
		// nextID comes straight from the save and is not derived from the ids of the loaded
		// zoombinis.
		nextID = input["nextID"].AsInt;
		JSONArray i = input["zoombinis"].AsArray;
		if (i != null) 
		{
			foreach (JSONNode zoombiniData in i) 
			{
				Zoombini z = new Zoombini();
				z.decode(zoombiniData);
				_zoombiniDictionary[z.id] = z;
				n.SetAsTaken(z.name_id, true);
				_uniquenessCounts[Zoombini.EncodeAppearance(z)]++;
			}
		}
	}
	
	#endregion
	
	
	// If the zoombini has no ID yet, increments the ID and adds the zoombini; returns its id
	public int AddNewZoombini(Zoombini z) 
	{
		// An id of -1 marks a zoombini not yet added. Any other id is returned as is, without
		// re-adding it, reserving its name or counting its appearance.
		if (z.id == -1) 
		{
			int newId = nextID++;
			z.id = newId;
			_zoombiniDictionary[newId] = z;
			DataManager.Instance.names.SetAsTaken(z.name_id, true);
			_uniquenessCounts[Zoombini.EncodeAppearance(z)]++;
			return newId;
		}
		return z.id;
	}
	
	
	public List<int> AddNewZoombinis(List<Zoombini> zs) 
	{
		List<int> returnIds = new List<int>();
		foreach (Zoombini z in zs) 
		{
			returnIds.Add(AddNewZoombini(z));
		}
		return returnIds;
	}

	
	// Gets zoombini with specified ID
	public Zoombini GetZoombiniByID(int ID) 
	{
		Zoombini zoombiniToReturn = null;
		
		if (_zoombiniDictionary.ContainsKey(ID)) 
		{
			zoombiniToReturn = _zoombiniDictionary[ID];
		}
		
		return zoombiniToReturn;
	}
	
	
	// Removes zoombini with specified ID
	public void RemoveZoombini(int ID) 
	{
		// Throws KeyNotFoundException if ID is absent. The name and the appearance count are
		// released before the entry is removed.
		Zoombini toRemove = _zoombiniDictionary[ID];
		DataManager.Instance.names.SetAsTaken(toRemove.name_id, false);
		_uniquenessCounts[Zoombini.EncodeAppearance(toRemove)]--;
		_zoombiniDictionary.Remove(ID);
	}


	// Returns the # of zoombinis created by the user
	public int CountZoombinis() 
	{
		return _zoombiniDictionary.Count;
	}
	
	
	public bool CanMakeZoombini(int encodedAppearance) 
	{
		// At most two zoombinis may share one appearance.
		return _uniquenessCounts[encodedAppearance] < 2;
	}

	public int DataArcadeInstanceId(Zoombini z) 
	{
		// Counts every existing zoombini with this appearance, including z itself if it has
		// already been added.
		return _uniquenessCounts[Zoombini.EncodeAppearance(z)];
	}
	
}
