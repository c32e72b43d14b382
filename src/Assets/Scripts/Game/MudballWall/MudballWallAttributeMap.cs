/*
 * Keeps a two-way lookup from dimension to attribute, and for each dimension a random ordering of
 * the numbers 0 to 4.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MudballWallAttributeMap
{
	private Dictionary<MudballDimensions, MudballAttributes> _map;
	private Dictionary<MudballDimensions, int[]> _attributeMap;

	public MudballWallAttributeMap()
	{
		_map = new Dictionary<MudballDimensions, MudballAttributes>();
		_attributeMap = new Dictionary<MudballDimensions, int[]>();
	}
	
	/// <summary>
	/// Dictionary.Add throws if the dimension is already mapped, so each dimension can be added
	/// only once.
	/// </summary>
	public void AddMapping(MudballDimensions dimension, MudballAttributes attribute)
	{
		_map.Add(dimension, attribute);
		
		List<int> indexList = new List<int>( new int[]{0, 1, 2, 3, 4} );
		
		int[] attributes = new int[5];
		
		// Fills slots 0 to 4 in order, because |Count - 5| is 0, then 1 and so on, and each slot
		// gets a random unused value. For example, draws of 3, 0, 4, 1, 2 give [3,0,4,1,2], so
		// each value appears exactly once.
		while(indexList.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, indexList.Count);
			int value = indexList[index];
			int currentIndex = Mathf.Abs(indexList.Count - 5);
			attributes[currentIndex] = value;
			indexList.Remove(value);
		}
		
		_attributeMap.Add(dimension, attributes);
	}
	
	public MudballAttributes GetAttribute(MudballDimensions dimension)
	{
		if(_map.ContainsKey(dimension))
		{
			return _map[dimension];	
		}
		
		return MudballAttributes.Invalid;
	}
	
	/// <summary>
	/// Reverse lookup by linear scan that returns the first key holding the attribute, or Invalid.
	/// </summary>
	public MudballDimensions GetDimension(MudballAttributes attribute)
	{
		if(_map.ContainsValue(attribute))
		{
			foreach(MudballDimensions key in _map.Keys)
			{
				MudballAttributes value = _map[key];
				
				if(attribute == value)
				{
					return key;
				}
			}
		}
		
		return MudballDimensions.Invalid;
	}
	
	public int[] GetAttributeMapping(MudballDimensions dimension)
	{
		if(_attributeMap.ContainsKey(dimension))
		{
			return _attributeMap[dimension];
		}
		
		return null;
	}

	/// <summary>
	/// Returns -1 for an unmapped dimension; an index outside 0 to 4 throws.
	/// </summary>
	public int GetAttributeAtIndex(MudballDimensions dimension, int index)
	{
		if(_attributeMap.ContainsKey(dimension))
		{
			return _attributeMap[dimension][index];
		}
		
		return -1;
	}
}
