/*
 * Shows a 12×12 grid of lilies and flowers by passing per-tile values to ToadsTileRowView rows,
 * which are indexed by y and then x. Its sprite and color lists are exposed through static members
 * backed by the single instance set in Awake. SetLilies and SetFlowers read flat 144-entry tile
 * arrays at y*12 + x and turn each value into a sprite index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToadsTileGridView : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Every static accessor dereferences it, so calling one
    /// while no instance is awake throws NullReferenceException.
    /// </summary>
    private static ToadsTileGridView _singleton;

    [SerializeField]
    private List<Sprite> _lilySprites;
    [SerializeField]
    private List<Sprite> _lilyGlowSprites;
    [SerializeField]
    private List<Sprite> _flowerSprites;
    [SerializeField]
    private List<Color> _flowerColors;
    [SerializeField]
    private List<ToadsTileRowView> _rowsInGrid;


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

    public List<ToadsTileRowView> Rows
    {
        get { return _rowsInGrid; }
    }

    private void Awake()
    {
        _singleton = this;
    }

    private void OnDestroy()
    {
        _singleton = null;

        _lilySprites = null;
        _lilyGlowSprites = null;
        _flowerColors = null;
        _flowerSprites = null;
    }

    public static Sprite GetLilySprite(int val)
    {
        return _singleton._lilySprites[val];
    }

    public static Sprite GetLilyGlowSprite(int val)
    {
        return _singleton._lilyGlowSprites[val];
    }

    public static Sprite GetFlowerSprite(int val)
    {
        return _singleton._flowerSprites[val];
    }

    public static Color GetFlowerColor(int val)
    {
        return _singleton._flowerColors[val];
    }

    /// <summary>
    /// Each tile reports its own world position; rows are picked by y and tiles within a row by x.
    /// </summary>
    public Vector2 GetTileWorldPosition(int x, int y)
    {
        return Rows[y].Tiles[x].GetTileWorldPosition();
    }

    public void SetGridEditor(ToadsTileGrid grid, int gridType)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                // A null grid gives -1 for every tile.
                int val = -1;
                if (grid != null)
                {
                    val = grid._tiles[y*12 + x];
                }
                SetTileValueEditor(x, y, val, gridType);
            }
        }
    }

    public void SetLilies(ToadsTileGrid grid)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                int lilyType = grid._tiles[y * 12 + x];
                // The same value indexes both the lily list and the glow list, so the two lists
                // must line up entry for entry.
                _rowsInGrid[y].SetLily(x, GetLilySprite(lilyType));
                _rowsInGrid[y].SetLilyGlow(x, GetLilyGlowSprite(lilyType));
            }
        }
    }

    public void SetFlowers(ToadsTileGrid flowerGrid, ToadsTileGrid colorGrid)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                int floweType = flowerGrid._tiles[y * 12 + x];
                int flowerColor = colorGrid._tiles[y * 12 + x];
                // Flower sprites are grouped five per flower type: type 2 with color 3 picks index
                // 2*5 + 3 = 13. A color of 5 or more would land in the next type's block.
                int flowerIndex = floweType*5 + flowerColor;
                _rowsInGrid[y].SetFlower(x, GetFlowerSprite(flowerIndex));
            }
        }
    }

    public void SetViewType(int viewType)
    {
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                SetTileViewType(x,y,viewType);
            }
        }
    }

    private void SetTileValue(int x, int y, int value, int tileType)
    {

    }

    private void SetTileValueEditor(int x, int y, int value, int tileType)
    {
        _rowsInGrid[y].SetTileValueEditor(x, value, tileType);
    }

    private void SetTileViewType(int x, int y, int viewType)
    {
        _rowsInGrid[y].SetTileViewType(x, viewType);
    }
}
