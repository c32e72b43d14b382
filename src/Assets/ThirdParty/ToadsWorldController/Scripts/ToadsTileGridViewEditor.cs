/*
 * Shows grids in the editor's 12×12 tile view by forwarding per-tile values and view types to
 * ToadsTileRowViewEditor rows, indexed by y and then x. The sprite, glow and color lists are
 * exposed through static members backed by the single instance set in Awake. SetGridEditor shows
 * one grid for editing, while AppendGrid layers grids for the composite view after filling in
 * RANDOM tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToadsTileGridViewEditor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and never cleared. The static accessors throw NullReferenceException if called
    /// before any instance has run Awake.
    /// </summary>
    private static ToadsTileGridViewEditor _singleton;

    [SerializeField]
    private List<Sprite> _lilySprites;
    [SerializeField]
    private List<Sprite> _lilyGlowSprites;
    [SerializeField]
    private List<Sprite> _flowerSprites;
    [SerializeField]
    private List<Color> _flowerColors;
    [SerializeField]
    private List<ToadsTileRowViewEditor> _rowsInGrid;

    public static List<Sprite> LilySprites
    {
        get { return _singleton._lilySprites; }
    }

    public static List<Sprite> LilyGlowSprites
    {
        get { return _singleton._lilyGlowSprites; }
    }

    public static List<Sprite> FlowerSprites
    {
        get { return _singleton._flowerSprites; }
    }

    public static List<Color> FlowerColors
    {
        get { return _singleton._flowerColors; }
    }

    public List<ToadsTileRowViewEditor> Rows
    {
        get { return _rowsInGrid; }
    }

    private void Awake()
    {
        _singleton = this;
    }

    public static Sprite GetLilySprite(int val)
    {
        return _singleton._lilySprites[val];
    }

    public static Sprite GetFlowerSprite(int flowerType, int flowerColor)
    {
        return _singleton._flowerSprites[flowerType];
    }

    public static Color GetFlowerColor(int val)
    {
        return _singleton._flowerColors[val];
    }
    
    public void SetGridEditor(ToadsTileGrid grid, int gridType)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                int val = -1;
                if (grid != null)
                {
                    // A null grid gives -1 for every tile.
                    val = grid._tiles[y*12 + x];
                }
                SetTileValueEditor(x, y, val, gridType);
            }
        }
    }

    public void AppendGrid(ToadsTileGrid grid, int gridType)
    {
        // Random values are written into the grid returned by Clone, not into the grid passed in.
        ToadsTileGrid gridCopy = grid.Clone();
        SetRandomValues(gridCopy, gridType);
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                int val = gridCopy._tiles[y * 12 + x];
                // Uses the rows' SetTileValue, not the SetTileValueEditor path that SetGridEditor
                // uses.
                SetTileValue(x, y, val, gridType);
            }
        }
    }

    public void SetViewType(int viewType)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                SetTileViewType(x, y, viewType);
            }
        }
    }

    private void SetTileValue(int x, int y, int value, int tileType)
    {
        _rowsInGrid[y].SetTileValue(x, value, tileType);
    }

    private void SetTileValueEditor(int x, int y, int value, int tileType)
    {
         _rowsInGrid[y].SetTileValueEditor(x, value, tileType);
    }

    private void SetTileViewType(int x, int y, int viewType)
    {
        _rowsInGrid[y].SetTileViewType(x, viewType);
    }

    /// <summary>
    /// Replaces each 0 (the RANDOM brush) with a random value for the grid's type.
    /// Random.Range(int, int) excludes its upper bound, so with 6 lily sprites a tile gets 1 to 5
    /// and never 0 again. Any other gridType leaves the zeros as they are.
    /// </summary>
    private void SetRandomValues(ToadsTileGrid grid, int gridType)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                int val = grid._tiles[y*12 + x];
                // val is read before any write, and at most one gridType test can pass, so each
                // tile is replaced at most once.
                if (val == 0 && gridType == (int)ToadsFloatingGridType.LilyGrid)
                {
                    grid._tiles[y*12 + x] = Random.Range(1, LilySprites.Count);
                }
                if (val == 0 && gridType == (int)ToadsFloatingGridType.FlowerGrid)
                {
                    grid._tiles[y * 12 + x] = Random.Range(1, FlowerSprites.Count);
                }
                if (val == 0 && gridType == (int)ToadsFloatingGridType.ColorGrid)
                {
                    grid._tiles[y*12 + x] = Random.Range(1, FlowerColors.Count);
                }
            }
        }
    }
}
