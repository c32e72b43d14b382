/*
 * Asset list of names plus a runtime set of taken indices. GetRandomIndex prefers indices that are
 * neither excluded nor taken.
 */
using System.Collections.Generic;
using UnityEngine;

public class Names : ScriptableObject
{
	public List<string> names = new List<string>();

	private HashSet<int> _taken = new HashSet<int>();

	/// <summary>
	/// Clears every taken mark.
	/// </summary>
	public void InitNames()
	{
		_taken = new HashSet<int>();
	}

	public void SetAsTaken(int nameId, bool taken)
	{
		if (taken)
		{
			_taken.Add(nameId);
		}
		else
		{
			_taken.Remove(nameId);
		}
	}

	public string GetNameByIndex(int index)
	{
		// An out-of-range index gives an empty string.
		return index >= 0 && index < names.Count ? names[index] : string.Empty;
	}

	public int GetRandomIndex()
	{
		return GetRandomIndex(null);
	}

	/// <summary>
	/// With 4 names, exclude {0} and taken {1, 2}, the only free index is 3, so 3 is returned. If 3
	/// were also taken, the pick would come from {1, 2, 3}. If every index is excluded,
	/// Random.Range may return an excluded one.
	/// </summary>
	public int GetRandomIndex(List<int> exclude)
	{
		List<int> free = new List<int>();
		List<int> notExcluded = new List<int>();
		for (int i = 0; i < names.Count; i++)
		{
			if (exclude != null && exclude.Contains(i))
			{
				continue;
			}
			notExcluded.Add(i);
			if (!_taken.Contains(i))
			{
				free.Add(i);
			}
		}
		if (free.Count > 0)
		{
			return free.GetRandomElement();
		}
		return notExcluded.Count > 0 ? notExcluded.GetRandomElement() : Random.Range(0, names.Count);
	}
}
