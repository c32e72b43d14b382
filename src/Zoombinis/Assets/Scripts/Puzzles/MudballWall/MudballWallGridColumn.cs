/*
 * Holds the tiles under one column object and hides, randomly picks or indexes them for its row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MudballWallGridColumn : MonoBehaviour
{

    #region Fields
    private List<MudballWallTile> _tiles;
    #endregion

    #region MonoBehavior
    protected void Start()
    {
        _tiles = new List<MudballWallTile>();
        _tiles.AddRange(GetComponentsInChildren<MudballWallTile>());
    }
    #endregion

    #region Public Methods
    public void HideColumn()
    {
        foreach (MudballWallTile tile in _tiles)
        {
            tile.ImageEnabled = false;
        }
    }

    public MudballWallTile GetRandomTile()
    {
        // Tries one random tile and returns it only if its image is hidden; a shown tile yields
        // null rather than another try, so once all are shown every call returns null.
        int random = Random.Range(0, _tiles.Count);
        MudballWallTile tile = _tiles[random];

        if (!tile.ImageEnabled)
        {
            return tile;
        }

        return null;
    }

    public MudballWallTile GetTile(int columnIndex)
    {
        // The index must be within the number of child tiles.
        return _tiles[columnIndex];
    }
    #endregion
}
