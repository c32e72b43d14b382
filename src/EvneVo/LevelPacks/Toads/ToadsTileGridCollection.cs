/*
 * Keeps three serialized lists of tile grids, one each for the lily, flower and color kinds. The
 * Add methods create a list on first use, because serialized data may leave it null. The Remove
 * methods quietly skip a null list or a grid that is not in it. ToadsTileGrid does not override
 * Equals, so Contains and Remove match by reference, not by content. Adding the same grid twice
 * keeps two entries, and each Remove takes out only the first one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ToadsTileGridCollection {
	public List<ToadsTileGrid> _lilyGridCollection;
	public List<ToadsTileGrid> _flowerGridCollection;
	public List<ToadsTileGrid> _colorGridCollection;

	public void AddLilyGrid(ToadsTileGrid grid) {
		if(_lilyGridCollection == null) {
			this._lilyGridCollection = new List<ToadsTileGrid>();
		}

		this._lilyGridCollection.Add(grid);
	}

	public void AddFlowerGrid(ToadsTileGrid grid) {
		if(_flowerGridCollection == null) {
			this._flowerGridCollection = new List<ToadsTileGrid>();
		}

		this._flowerGridCollection.Add(grid);
	}

	public void AddColorGrid(ToadsTileGrid grid) {
		if(_colorGridCollection == null) {
			this._colorGridCollection = new List<ToadsTileGrid>();
		}

		this._colorGridCollection.Add(grid);
	}

	public void RemoveLilyGrid(ToadsTileGrid grid) {
		if(this._lilyGridCollection != null && this._lilyGridCollection.Contains(grid)) {
			this._lilyGridCollection.Remove(grid);
		}
	}

	public void RemoveFlowerGrid(ToadsTileGrid grid) {
		if(this._flowerGridCollection != null && this._flowerGridCollection.Contains(grid)) {
			this._flowerGridCollection.Remove(grid);
		}
	}

	public void RemoveColorGrid(ToadsTileGrid grid) {
		if(this._colorGridCollection != null && this._colorGridCollection.Contains(grid)) {
			this._colorGridCollection.Remove(grid);
		}
	}
}
