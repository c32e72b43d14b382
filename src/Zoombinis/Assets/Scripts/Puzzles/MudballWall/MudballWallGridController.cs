using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Picks the large or small grid by level and maps grid dimensions to tile attributes. It then
/// flashes random glowing tiles for RANDOMIZE_DURATION seconds before placing the dot tiles.
/// </summary>
public class MudballWallGridController : MonoBehaviour
{
    #region Constants
    private const int RANDOMIZE_DURATION = 4; // Amount of time to wait before words showing up on the Wall in seconds.

    private const int EASY_RANDOMIZE_TILE_COUNT = 1;
    private const int HARD_RANDOMIZE_TILE_COUNT = 8; // Amount of tiles to randomize at a time on the grid.

    private const int EASY_SHIFT_DIMENSIONS = 2;
    private const int EASY_SHIFT_LEVEL = 1; // Easy level for 2-dimensional shift
    private const int HARD_SHIFT_DIMENSIONS = 3; // 3-dimensional shist
    private const int HARD_SHIFT_LEVEL = 3;
    private const int SHIFT_MAX_DISTANCE = 4; // Maximum shift distance

    private const int GRID_ROWS = 5; // Number of rows in grid system
    private const int GRID_COLUMNS = 5; // Number of columns in grid system
    private const int GRID_PANELS = 5; // Number of panels in grid system
    #endregion

    #region Inspector
    public Sprite _small1;
    public Sprite _small2;
    public Sprite _small3;
    public Sprite _smallGlow;

    public Sprite _large1;
    public Sprite _large2;
    public Sprite _large3;
    public Sprite _largeGlow;

    public MudballWallGrid _smallGrid;
    public MudballWallGrid _largeGrid;
    public SpriteRenderer _hardWallImage;

    #endregion

    #region Fields
    private MudballWallGrid _grid;

    private Sprite _oneDot;
    private Sprite _twoDot;
    private Sprite _threeDot;
    private Sprite _glow;

    private int _randomizedGlowTilesCount;

    /// <summary>
    /// Shift coefficients. They stay 0 unless DetermineShift sets one, and a 0 coefficient leaves
    /// that term out of the index formulas.
    /// </summary>
    private int _fyx;
    private int _fzx;
    private int _fxy;
    private int _fzy;
    private int _fxz;
    private int _fyz;

    private int _threeDotTiles;
    private int _twoDotTiles;
    private int _oneDotTiles;

    private MudballWallAttributeMap _attributeMap;
    #endregion

    #region DebugWall
    private void PrintDebugTileInfo(MudballWallTile tile)
    {
        if (tile._fillColor != MudballWallColors.None)
        {
            DebugText.Instance.AppendText(tile._value + " tile: " + tile._color + " , " + tile._shape + " , " + tile._fillColor + " fill");
        } else
        {
            DebugText.Instance.AppendText(tile._value + " tile: " + tile._color + " , " + tile._shape);
        }
    }
    #endregion

    #region Constructing the actual grid
    /// <summary>
    /// This populates the grid with tile sprites based on the configuration data.
    /// </summary>
    private void PopulateGrid()
    {
        // Hiding first clears the glow frames, so every tile starts free for GetRandomTile.
        _grid.HideGrid();

        // Put in the one-dot tiles.
        for (int i = 0; i < _oneDotTiles; ++i)
        {
            // Null means the pick hit a tile that is already showing, so try again. The one, two
            // and three dot counts together must fit in the grid.
            MudballWallTile tile = _grid.GetRandomTile();
            while (tile == null)
            {
                tile = _grid.GetRandomTile();
            }

            tile.SetImage(_oneDot);
            tile.SetValue(MudballWallTile.ONE_VALUE);
            PrintDebugTileInfo(tile);
        }

        // Put in the two-dot tiles.
        for (int i = 0; i < _twoDotTiles; ++i)
        {
            MudballWallTile tile = _grid.GetRandomTile();
            while (tile == null)
            {
                tile = _grid.GetRandomTile();
            }

            tile.SetImage(_twoDot);
            tile.SetValue(MudballWallTile.TWO_VALUE);
            PrintDebugTileInfo(tile);
        }

        // Put in the three-dot tiles.
        for (int i = 0; i < _threeDotTiles; ++i)
        {
            MudballWallTile tile = _grid.GetRandomTile();
            while (tile == null)
            {
                tile = _grid.GetRandomTile();
            }

            tile.SetImage(_threeDot);
            tile.SetValue(MudballWallTile.THREE_VALUE);
            PrintDebugTileInfo(tile);
        }
    }
    #endregion

    #region Initializing the grid
    /// <summary>
    /// This initializes the grid by creating the attribute mapping based off of the applied shift
    /// among the dimensions. It then goes over each tile and sets their attributes based off of the mapping.
    /// </summary>
    private void InitializeGrid()
    {
        _attributeMap = new MudballWallAttributeMap();
        DetermineShift();

        List<MudballDimensions> dimensionsBucket = null;
        List<MudballAttributes> attributesBucket = null;

        if (!MudballWallController.Instance.IsHardMode)
        {
            dimensionsBucket = new List<MudballDimensions> { MudballDimensions.Row, MudballDimensions.Column };
            attributesBucket = new List<MudballAttributes> { MudballAttributes.Color, MudballAttributes.Shape };
        }
        else
        {
            dimensionsBucket = new List<MudballDimensions> { MudballDimensions.Row, MudballDimensions.Column, MudballDimensions.Panel };
            attributesBucket = new List<MudballAttributes> { MudballAttributes.Color, MudballAttributes.Shape, MudballAttributes.FillColor };
        }

        // Gives each dimension a distinct random attribute: two pairs in easy mode, three in hard.
        // In easy mode Panel stays unmapped.
        while (dimensionsBucket.Count > 0)
        {
            int randomIndex1 = UnityEngine.Random.Range(0, dimensionsBucket.Count);
            MudballDimensions dimension = dimensionsBucket[randomIndex1];
            dimensionsBucket.Remove(dimension);

            int randomIndex2 = UnityEngine.Random.Range(0, attributesBucket.Count);
            MudballAttributes attribute = attributesBucket[randomIndex2];
            attributesBucket.Remove(attribute);

            _attributeMap.AddMapping(dimension, attribute);
        }

        for (int panel = 0; panel < GRID_PANELS; ++panel)
        {
            for (int row = 0; row < GRID_ROWS; ++row)
            {
                for (int column = 0; column < GRID_COLUMNS; ++column)
                {
                    // Note the argument order (column, row, panel) passed to the grid's (row,
                    // column, panel) parameters.
                    MudballWallTile tile = _grid.GetTile(column, row, panel);

                    // Row
                    MudballAttributes rowAttribute = _attributeMap.GetAttribute(MudballDimensions.Row);
                    // Example: _fyx = 2, column 1, row 3, panel 0 gives 1 + 6 + 0 = 7, and 7 % 5 =
                    // 2. With no shift the result is just the column.
                    int fyx = column + (_fyx * row) + (_fzx * panel);
                    fyx = fyx % 5;
                    int rowIndex = _attributeMap.GetAttributeAtIndex(MudballDimensions.Row, fyx);
                    tile.SetTile(rowAttribute, rowIndex);

                    // Column
                    MudballAttributes columnAttribute = _attributeMap.GetAttribute(MudballDimensions.Column);
                    int fxy = row + (_fxy * column) + (_fzy * panel);
                    fxy = fxy % 5;
                    int columnIndex = _attributeMap.GetAttributeAtIndex(MudballDimensions.Column, fxy);
                    tile.SetTile(columnAttribute, columnIndex);

                    // The hatch is in 0-4. In hard mode the panel index below overwrites it.
                    tile._hatch = fxy;

                    // Panel
                    MudballAttributes depthAttribute = _attributeMap.GetAttribute(MudballDimensions.Panel);
                    int depthIndex = MudballWallTile.INVALID_VALUE;
                    if (depthAttribute != MudballAttributes.Invalid) // Only if the depth attribte is being used.
                    {
                        int fzy = panel + (_fxz * column) + (_fyz * row);
                        fzy = fzy % 5;
                        depthIndex = _attributeMap.GetAttributeAtIndex(MudballDimensions.Panel, fzy);
                        tile.SetTile(depthAttribute, depthIndex);
                        tile._hatch = fzy;
                    }

                    List<Tuple<MudballAttributes, int>> parameters = new List<Tuple<MudballAttributes, int>>();
                    parameters.Add(new Tuple<MudballAttributes, int>(rowAttribute, rowIndex));
                    parameters.Add(new Tuple<MudballAttributes, int>(columnAttribute, columnIndex));
                    // In easy mode the depth entry is (Invalid, -1), and SetTile in
                    // MudballWallGrid leaves it at its default.
                    parameters.Add(new Tuple<MudballAttributes, int>(depthAttribute, depthIndex));

                    _grid.SetTile(tile, parameters);
                }
            }

            // Only need to configure the 2 dimensions for Easy Mode
            if (!MudballWallController.Instance.IsHardMode)
            {
                // In easy mode only panel 0 gets attributes and lookup entries.
                break;
            }
        }
    }

    /// <summary>
    /// This randomly decides if and which dimension gets shifted based off the current puzzle level.
    /// </summary>
    private void DetermineShift()
    {
        // Only EASY_SHIFT_LEVEL and HARD_SHIFT_LEVEL get a shift. The 0-1 or 0-2 result is cast
        // straight to MudballDimensions, so the dimensions to shift must hold those values.
        MudballDimensions shiftableDimension = MudballDimensions.Invalid;

        int currentLevel = DataManager.Instance.CurrentPuzzleLevel;
        if (currentLevel == EASY_SHIFT_LEVEL)
        {
            shiftableDimension = (MudballDimensions)UnityEngine.Random.Range(0, EASY_SHIFT_DIMENSIONS);
        } else if (currentLevel == HARD_SHIFT_LEVEL)
        {
            shiftableDimension = (MudballDimensions)UnityEngine.Random.Range(0, HARD_SHIFT_DIMENSIONS);
        }

        switch (shiftableDimension)
        {
            case MudballDimensions.Row:
                // The shift is 1 to SHIFT_MAX_DISTANCE. It is never 0 or 5, because a multiple of
                // 5 would vanish under % 5.
                _fyx = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE+1);
                break;
            case MudballDimensions.Column:
                _fxy = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE+1);
                break;
            case MudballDimensions.Panel:
                _fyz = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE+1);
                break;
            case MudballDimensions.Invalid:
            default:
                break;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// This grabs the SpriteRenderers for the grids, splits the boards between the large and small sprites
    /// based on the difficulty, and obtains the configuration data of the wall.
    /// </summary>
    public void SetupWall(MudballWallConfig configData)
    {
        _oneDotTiles = configData._1dotTiles;
        _twoDotTiles = configData._2dotTiles;
        _threeDotTiles = configData._3dotTiles;

        int currentLevel = DataManager.Instance.CurrentPuzzleLevel;
        if (currentLevel < MudballWallController.HARD_MODE)
        {
            _grid = _largeGrid;
            _oneDot = _large1;
            _twoDot = _large2;
            _threeDot = _large3;
            _glow = _largeGlow;
            _randomizedGlowTilesCount = EASY_RANDOMIZE_TILE_COUNT;

            // Only one grid survives, so random picks and lookups can only ever reach the active
            // one.
            Destroy(_smallGrid.gameObject);
            _hardWallImage.enabled = false;
        }
        else
        {
            _grid = _smallGrid;
            _oneDot = _small1;
            _twoDot = _small2;
            _threeDot = _small3;
            _glow = _smallGlow;
            _randomizedGlowTilesCount = HARD_RANDOMIZE_TILE_COUNT;

            Destroy(_largeGrid.gameObject);
        }
    }

    /// <summary>
    /// This will initialize the wall and start the grid randomizion coroutine.
    /// </summary>
    public void RandomizeWall()
    {
        InitializeGrid();
        // The attributes must be assigned before the coroutine places the dot tiles on the wall.
        StartCoroutine(RandomizeGrid());
    }

    public MudballWallTile GetTileToShootAt(MudballWallColors color, MudballWallShapes shape, MudballWallColors shapeColor)
    {
        return _grid.GetTile(color, shape, shapeColor);
    }

    /// <summary>
    /// This will coroutine highlight end tiles while activating their colliders and setting their value.
    /// </summary>
    private IEnumerator RandomizeGrid()
    {
        // Every 0.1 s all tiles are hidden and _randomizedGlowTilesCount random ones glow, about
        // 40 frames over 4 s. PopulateGrid then hides the glow and places the dot tiles.
        float time = Time.time;
        while (Time.time - time < RANDOMIZE_DURATION)
        {
            int highlighted = 0;
            int target = _randomizedGlowTilesCount;

            _grid.HideGrid();
            // Null picks are retried, so the grid needs at least target tiles.
            while (highlighted < target)
            {
                MudballWallTile tile = _grid.GetRandomTile();
                if (tile != null)
                {
                    tile.SetImage(_glow);
                    ++highlighted;
                }
            }

            yield return new WaitForSeconds(0.1f);
        }

        PopulateGrid();
    }
    #endregion
}
