/*
 * Counts cohorts and Zoombinis that departed from and arrived at each module, as four int rows
 * indexed by Module value, and saves them to and from JSON through ISaveable.
 */
using System;
using SimpleJSON;

public class CohortCounts : ISaveable
{
	/// <summary>
	/// The key order fixes the row indices: 0 for cohorts departed, 1 for cohorts arrived, 2 for
	/// Zoombinis departed, 3 for Zoombinis arrived. The Increment and Get methods rely on these
	/// indices.
	/// </summary>
	private static readonly string[] KEYS = { "cohortsDeparted", "cohortsArrived", "zoombinisDeparted", "zoombinisArrived" };

	private int[][] _counts;

	public CohortCounts()
	{
		// Each row has one slot per Module value, so indexing by (int)site requires the enum
		// values to run from 0 to count-1.
		int moduleCount = Enum.GetValues(typeof(Module)).Length;
		_counts = new int[KEYS.Length][];
		for (int i = 0; i < KEYS.Length; i++)
		{
			_counts[i] = new int[moduleCount];
		}
	}

	public CohortCounts(JSONNode initialData) : this()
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
		for (int i = 0; i < KEYS.Length; i++)
		{
			JSONArray a = new JSONArray();
			foreach (int val in _counts[i])
			{
				// Counts are written as strings. FromJSON reads them back with AsInt.
				a.Add(val.ToString());
			}
			o[KEYS[i]] = a;
		}
		return o;
	}

	public void FromJSON(JSONNode input)
	{
		for (int i = 0; i < KEYS.Length; i++)
		{
			// A missing key leaves that row at its current values, and entries beyond the module
			// count are ignored.
			JSONArray a = input[KEYS[i]].AsArray;
			if (a == null)
			{
				continue;
			}
			int site = 0;
			foreach (JSONNode val in a)
			{
				if (site < _counts[i].Length)
				{
					_counts[i][site++] = val.AsInt;
				}
			}
		}
	}

	#endregion

	public void IncrementCohortCount(Module site, bool arrived)
	{
		_counts[arrived ? 1 : 0][(int)site]++;
	}

	public void IncrementZoombiniCount(Module site, bool arrived, int count)
	{
		_counts[arrived ? 3 : 2][(int)site] += count;
	}

	public int GetCohortCount(Module site, bool arrived)
	{
		return _counts[arrived ? 1 : 0][(int)site];
	}

	public int GetZoombiniCount(Module site, bool arrived)
	{
		return _counts[arrived ? 3 : 2][(int)site];
	}

	public static string GetCohortNamePrefix(Module site)
	{
		switch (site)
		{
		case Module.ZoombiniIsle:
			return "ZI-";
		case Module.ShelterRock:
			return "SR-";
		case Module.ShadeTree:
			return "ST-";
		case Module.Zoombiniville:
			return "ZV-";
		}
		// Other modules use the enum name, for example Module.Map gives "Map-".
		return site + "-";
	}
}
