/*
 * Indexes the wall's tiles in two ways: by position, through the child rows and columns found at
 * Start, and by their color, shape and fill-color value triple, through a dictionary filled by
 * SetTile. Random picks and hiding go through the children, while GetTile by attributes finds a
 * mudball's target.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MudballWallGrid : MonoBehaviour
{

    #region Fields
    private List<MudballWallGridRow> _rows;
    /// <summary>
    /// Keyed by (color, shape, fill color) as ints; each combination maps to at most one tile.
    /// </summary>
    private Dictionary<Tuple<int, int, int>, MudballWallTile> _tileLookup;
    #endregion

    #region MonoBehaviors
    protected void Start()
    {
        _rows = new List<MudballWallGridRow>();
        _rows.AddRange(GetComponentsInChildren<MudballWallGridRow>());

        _tileLookup = new Dictionary<Tuple<int, int, int>, MudballWallTile>();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// This forcely resets and sets all the tiles in the grid to its default state.
    /// </summary>
    public void HideGrid()
    {
        foreach (MudballWallGridRow row in _rows)
        {
            row.HideRow();
        }
    }

    public MudballWallTile GetRandomTile()
    {
        // Picks a random row and lets it pick; the result is null when the chosen tile already
        // shows an image, so callers retry.
        int randomIndex1 = UnityEngine.Random.Range(0, _rows.Count);
        MudballWallGridRow row = _rows[randomIndex1];
        return row.GetRandomTile();
    }

    public MudballWallTile GetTile(int rowIndex, int columnIndex, int panelIndex)
    {
        // The row picks its child by panelIndex and the tile within that child by columnIndex.
        MudballWallGridRow row = _rows[rowIndex];
        return row.GetTile(columnIndex, panelIndex);
    }

    public void SetTile(MudballWallTile tile, List<Tuple<MudballAttributes, int>> parameters)
    {
        // Attributes missing from the list keep 5; e.g. (Color,2), (Shape,0), (Invalid,-1) give
        // the key (2,0,5), since Invalid falls through to default.
        int colorValue = 5;
        int shapeValue = 5;
        int fillColorValue = 5;

        foreach (Tuple<MudballAttributes, int> tuple in parameters)
        {
            switch (tuple.Item1)
            {
                case MudballAttributes.Color:
                    colorValue = tuple.Item2;
                    break;
                case MudballAttributes.Shape:
                    shapeValue = tuple.Item2;
                    break;
                case MudballAttributes.FillColor:
                    fillColorValue = tuple.Item2;
                    break;
                default:
                    break;
            }
        }

        SetTile(tile, colorValue, shapeValue, fillColorValue);
    }

    public void SetTile(MudballWallTile tile, int colorValue, int shapeValue, int shapeColorValue)
    {
        Tuple<int, int, int> key = new Tuple<int, int, int>(colorValue, shapeValue, shapeColorValue);

        // A duplicate combination is logged and ignored, so the first tile registered keeps the
        // key.
        if (_tileLookup.ContainsKey(key))
        {
            Debug.LogError("Tile lookup key already exists - this is bad.");
            return;
        }

        _tileLookup.Add(key, tile);
    }

    public MudballWallTile GetTile(MudballWallColors color, MudballWallShapes shape, MudballWallColors shapeColor)
    {
        Tuple<int, int, int> key = new Tuple<int, int, int>((int)color, (int)shape, (int)shapeColor);

        if (_tileLookup.ContainsKey(key))
        {
            return _tileLookup[key];
        }

        // Null when no tile carries this combination.
        return null;
    }
    #endregion
}
