/*
 * Collects every PuzzleTile under this object in Awake, inactive ones included, keyed by grid
 * coordinates. GetTile looks them up by integer or rounded float coordinates and gives null where
 * there is no tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleGrid : MonoBehaviour
{
	private Dictionary<Vector2, PuzzleTile> _tiles = new Dictionary<Vector2, PuzzleTile>();

	protected virtual void Awake()
	{
		_tiles.Clear();
		foreach (PuzzleTile tile in GetComponentsInChildren<PuzzleTile>(true))
		{
			// When two tiles share coordinates, the one found later is kept.
			_tiles[tile.GetTilePosition()] = tile;
		}
	}

	public PuzzleTile GetTile(Vector2 coord)
	{
		return GetTile(Mathf.RoundToInt(coord.x), Mathf.RoundToInt(coord.y));
	}

	public PuzzleTile GetTile(int x, int y)
	{
		PuzzleTile tile;
		_tiles.TryGetValue(new Vector2(x, y), out tile);
		return tile;
	}
}
