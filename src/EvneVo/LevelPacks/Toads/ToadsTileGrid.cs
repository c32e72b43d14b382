/*
 * Holds one square tile layout and a parallel array of crab start values, both flat arrays of
 * NUM_TILES_PER_GRID ints in rows of NUM_TILES_PER_GRID_LENGTH. The index of column x in row y is
 * y * LENGTH + x. Clone makes an independent copy. The flip and rotate methods change both arrays
 * in the same way, so the crab values stay on their tiles. SwapTiles and RandomizeTilesOfType
 * change only the tile values.
 */
using UnityEngine;
using System;

[Serializable]
public class ToadsTileGrid {
	public int[] _tiles;
	public int[] _crabStartLocations;

	public ToadsTileGrid () {
		this._tiles = new int[ToadsController.NUM_TILES_PER_GRID];
		this._crabStartLocations = new int[ToadsController.NUM_TILES_PER_GRID];
	}

	/// <summary>
	/// Deep copy. If the source crab array is null or the wrong length, the clone gets an all-zero
	/// crab array instead of failing.
	/// </summary>
	public ToadsTileGrid Clone() {
		int[] clonedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		Array.Copy(_tiles, clonedTiles, ToadsController.NUM_TILES_PER_GRID);

		int[] clonedCrabStartLocations = new int[ToadsController.NUM_TILES_PER_GRID];
		if(_crabStartLocations != null && _crabStartLocations.Length == ToadsController.NUM_TILES_PER_GRID) {
			Array.Copy(_crabStartLocations, clonedCrabStartLocations, ToadsController.NUM_TILES_PER_GRID);
		}

		ToadsTileGrid clonedGrid = new ToadsTileGrid();
		clonedGrid._tiles = clonedTiles;
		clonedGrid._crabStartLocations = clonedCrabStartLocations;

		return clonedGrid;
	}

	/// <summary>
	/// Each transform fills a new array and copies it back, because writing in place would
	/// overwrite cells that have not been read yet. Unlike Clone, it needs both arrays at full
	/// length. With LENGTH 4, cell (x=1, y=0) at index 1 takes the old cell (1, 3) at index 13.
	/// </summary>
	public void FlipVertical() {
		int[] flippedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				flippedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x] = 
					this._tiles[ToadsController.NUM_TILES_PER_GRID_LENGTH * ((ToadsController.NUM_TILES_PER_GRID_LENGTH-1) - y) + x];
			}
		}
		Array.Copy(flippedTiles, this._tiles, ToadsController.NUM_TILES_PER_GRID);


		flippedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				flippedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x] = 
					this._crabStartLocations[ToadsController.NUM_TILES_PER_GRID_LENGTH * ((ToadsController.NUM_TILES_PER_GRID_LENGTH-1) - y) + x];
			}
		}
		Array.Copy(flippedTiles, this._crabStartLocations, ToadsController.NUM_TILES_PER_GRID);
	}

	/// <summary>
	/// Mirrors each row. With LENGTH 4, the old cell (0, y) lands on (3, y).
	/// </summary>
	public void FlipHorizontal() {
		int[] flippedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				flippedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + (ToadsController.NUM_TILES_PER_GRID_LENGTH-x-1)] = 
					this._tiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x];
			}
		}
		Array.Copy(flippedTiles, this._tiles, ToadsController.NUM_TILES_PER_GRID);


		flippedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				flippedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + (ToadsController.NUM_TILES_PER_GRID_LENGTH-x-1)] = 
					this._crabStartLocations[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x];
			}
		}
		Array.Copy(flippedTiles, this._crabStartLocations, ToadsController.NUM_TILES_PER_GRID);
	}

	/// <summary>
	/// New cell (x, y) takes the old cell at column y, row LENGTH-1-x. With LENGTH 4, new (0, 0)
	/// takes old (0, 3), and four calls bring the grid back to where it started.
	/// </summary>
	public void Rotate90() {
		int[] rotatedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				rotatedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x] = 
					this._tiles[ToadsController.NUM_TILES_PER_GRID_LENGTH * ((ToadsController.NUM_TILES_PER_GRID_LENGTH-1) - x) + y];
			}
		}
		Array.Copy(rotatedTiles, this._tiles, ToadsController.NUM_TILES_PER_GRID);


		rotatedTiles = new int[ToadsController.NUM_TILES_PER_GRID];
		for(int x = 0; x < ToadsController.NUM_TILES_PER_GRID_LENGTH; x++) {
			for(int y = 0; y < ToadsController.NUM_TILES_PER_GRID_LENGTH; y++) {
				rotatedTiles[y * ToadsController.NUM_TILES_PER_GRID_LENGTH + x] = 
					this._crabStartLocations[ToadsController.NUM_TILES_PER_GRID_LENGTH * ((ToadsController.NUM_TILES_PER_GRID_LENGTH-1) - x) + y];
			}
		}
		Array.Copy(rotatedTiles, this._crabStartLocations, ToadsController.NUM_TILES_PER_GRID);
	}

	/// <summary>
	/// Changes only _tiles; the crab values stay where they were. Swapping a cell with itself
	/// changes nothing.
	/// </summary>
	public void SwapTiles(int x1, int y1, int x2, int y2) {
		int tileIndex1 = ToadsController.ConvertTwoToOneDimension(x1, y1);
		int tileIndex2 = ToadsController.ConvertTwoToOneDimension(x2, y2);

		int tile1 = this._tiles[tileIndex1];
		int tile2 = this._tiles[tileIndex2];

		this._tiles[tileIndex2] = tile1;
		this._tiles[tileIndex1] = tile2;
	}

	/// <summary>
	/// Unity's integer Random.Range excludes upperBound, so (5, 1, 4) turns each 5 into 1, 2 or 3.
	/// Each cell is checked once, so a new value that equals tileType is kept.
	/// </summary>
	public void RandomizeTilesOfType(int tileType, int lowerBound, int upperBound) {
		for(int i = 0; i < this._tiles.Length; i++) {
			if(this._tiles[i] == tileType) {
				this._tiles[i] = UnityEngine.Random.Range(lowerBound, upperBound);
			}
		}
	}
}
