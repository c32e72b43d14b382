/*
 * Level asset holding the tile records that LoadGrid reads. AddTile appends a default record and
 * RemoveTile drops the last one, both first creating the list when it is null.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubblewonderAbyssGridData : ScriptableObject
{
	public BubblewonderAbyssAlgorithm _solutionAlgorithm;
	public List<BubblewonderAbyssTileData> _tiles;

	public void AddTile()
	{
		if (_tiles == null)
		{
			_tiles = new List<BubblewonderAbyssTileData>();
		}
		_tiles.Add(new BubblewonderAbyssTileData());
	}

	public void RemoveTile()
	{
		if (_tiles == null)
		{
			_tiles = new List<BubblewonderAbyssTileData>();
			return;
		}
		if (_tiles.Count > 0)
		{
			_tiles.RemoveAt(_tiles.Count - 1);
		}
	}
}
