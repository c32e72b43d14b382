/*
 * Runs an in-game GUI for editing the lily, flower and color tile grids held in
 * _dataFile.gridCollection. Each grid is a flat 144-entry array read as 12×12, with index y*12 +
 * x. Start hooks a mouse-over callback into every tile of _gridView; those callbacks paint the
 * selected brush value into _currentGrid or toggle crab start flags, and ReloadGrid then pushes
 * the whole grid back into the view. OnGUI runs on each GUI event and chooses which panels to draw
 * from a set of bool flags, and HideAllPanels and ShowMainPanels are called around each switch
 * between loading, brushing, compositing, deleting and saving or loading from disk. The collection
 * is written to and read from disk as JSON through JsonMapper and DiskStorage, using one fixed
 * file name and version string.
 */
using UnityEngine;

public class ToadsGridEditor : MonoBehaviour
{
    public ToadsData _dataFile;
    public ToadsTileGridViewEditor _gridView;

    private bool _showTools = true;
    /// <summary>
    /// Grid being edited. Null means nothing is loaded, which turns off painting, the brush panels
    /// and the tools panel.
    /// </summary>
    private ToadsTileGrid _currentGrid;
    /// <summary>
    /// Type code of _currentGrid as passed to LoadGridEditor: 0 for lily, 1 for flower, 2 for
    /// color, or -1 after a delete or while a composite is shown.
    /// </summary>
    private int _currentGridType;

    private bool _showLoad;
    private bool _showBrushes;
    private bool _showLilyPallet;
    private bool _showFlowerPallet;
    private bool _showColorPallet;
    private bool _showDeleteConfirmation;
    private bool _showComposite;
    private bool _viewNumeric;
    private bool _showSaveConfirmation;
    private bool _showLoadConfirmation;

    /// <summary>
    /// Brush value written by PaintTile. Values of 0 and up are painted as they are; -1 is crab
    /// marking mode, in which PaintTile writes nothing and clicks toggle crab flags instead.
    /// </summary>
    private int _currentToolValue;

    /// <summary>
    /// Per-type choices for the composite view. They are compared with the collection entries by
    /// reference, so each one matches exactly one listed grid or none.
    /// </summary>
    private ToadsTileGrid _compositeLilyGrid;
    private ToadsTileGrid _compositeFlowerGrid;
    private ToadsTileGrid _compositeColorGrid;

    /// <summary>
    /// Solid-color swatches, one per FlowerColors entry, used as button images in the color brush
    /// panel.
    /// </summary>
    private Texture2D[] _colorBlocks;
    
    private void Start()
    {
        // Reads the grid view's static FlowerColors, which works only after that component's Awake
        // has set its instance; Unity runs Awake on scene objects before any Start.
        _colorBlocks = new Texture2D[ToadsTileGridViewEditor.FlowerColors.Count];
        for (int k = 0; k < _colorBlocks.Length; k++)
        {
            // Each swatch is 50×50 and filled pixel by pixel; Apply uploads the pixels so the
            // texture actually shows them.
            _colorBlocks[k] = new Texture2D(50, 50);
            for (int x = 0; x < _colorBlocks[k].width; x++)
            {
                for (int y = 0; y < _colorBlocks[k].height; y++)
                {
                    _colorBlocks[k].SetPixel(x, y, ToadsTileGridViewEditor.FlowerColors[k]);
                }
            }
            _colorBlocks[k].Apply();
        }

        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                // Copies of the loop counters are needed because a C# for-loop variable is shared
                // by all iterations; capturing x and y directly would give every callback the
                // final value 12.
                int xx = x;
                int yy = y;
                _gridView.Rows[y].Tiles[x].OnMouseOverCallback += () => { OnMouseOverTile(xx, yy); };
                // Every tile starts in view None until a grid is loaded.
                _gridView.Rows[y].Tiles[x].SwitchView(ToadsTileEditorView.None);
            }
        }
    }

    /// <summary>
    /// Called from a tile's mouse-over callback. While the left button is held, the tile is painted
    /// as the pointer moves across tiles. Crab marking runs only on the press frame, so one click
    /// toggles a flag once instead of on every frame the button is down.
    /// </summary>
    private void OnMouseOverTile(int x, int y)
    {
        if (Input.GetMouseButton(0))
        {
            PaintTile(x, y);
        }
        if (Input.GetMouseButtonDown(0))
        {
            if (_currentGrid == null)
            {
                return;
            }
            int idx = y*12 + x;
            // Any press on a loaded grid makes sure the crab flag array exists with one zeroed
            // entry per tile, even when a brush rather than crab mode is selected.
            if (_currentGrid._crabStartLocations == null || _currentGrid._crabStartLocations.Length != 144)
            {
                _currentGrid._crabStartLocations = new int[144];
                for (int z = 0; z < 144; z++)
                {
                    _currentGrid._crabStartLocations[z] = 0;
                }
            }
            // Only in crab mode does a click flip the flag at idx between 0 and 1. For example,
            // clicking x=3, y=2 toggles index 2*12 + 3 = 27.
            if (_currentToolValue == -1)
            {
                if (_currentGrid._crabStartLocations[idx] == 0)
                {
                    _currentGrid._crabStartLocations[idx] = 1;
                }
                else
                {
                    _currentGrid._crabStartLocations[idx] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Writes the brush value into the tile array and redraws. Crab mode (a negative value) is
    /// skipped, and so are writes that would not change the tile, so dragging over tiles that
    /// already match causes no redraw.
    /// </summary>
    private void PaintTile(int x, int y)
    {
        if (_currentGrid == null)
        {
            return;
        }
        int originalValue = _currentGrid._tiles[y * 12 + x];
        if (_currentToolValue >= 0 && originalValue != _currentToolValue)
        {
            _currentGrid._tiles[y * 12 + x] = _currentToolValue;
            ReloadGrid();
        }
    }

    private void OnGUI()
    {
        // All panels sit in a 400×768 area at the top-left and are stacked top to bottom inside
        // the vertical group.
        GUILayout.BeginArea(new Rect(0, 0, 400, 768));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Load Grid"))
        {
            // Each top button clears the other panel flags first, so only its own panel is drawn
            // and the brush and tools panels disappear.
            HideAllPanels();
            _showLoad = true;
        }
        if (GUILayout.Button("View Composite Grid"))
        {
            HideAllPanels();
            _showComposite = true;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Save To Disk"))
        {
            HideAllPanels();
            _showSaveConfirmation = true;
        }
        if (GUILayout.Button("Load From Disk"))
        {
            HideAllPanels();
            _showLoadConfirmation = true;
        }
        GUILayout.EndHorizontal();

        // Shows the path built from the same file name and version string that save and load pass
        // to DiskStorage.
        GUILayout.Label("Last Save To Disk Location: " + DiskStorage.BuildPersistantPath("ToadsGridCollection.json", "1.0", false));
        GUILayout.BeginVertical();

        if (_showLoad)
        {
            DrawLoadPanel();
        }

        // A brush panel needs _showBrushes, its own pallet flag from LoadGridEditor, and a loaded
        // grid. It therefore hides while another panel is open and returns after ShowMainPanels.
        if (_showLilyPallet && _showBrushes && _currentGrid != null)
        {
            DrawLilyPanel();
        }

        if (_showFlowerPallet && _showBrushes && _currentGrid != null)
        {
            DrawFlowerPanel();
        }

        if (_showColorPallet && _showBrushes && _currentGrid != null)
        {
            DrawColorPanel();
        }

        if (_showTools && _currentGrid != null)
        {
            DrawToolsPanel();
        }

        if (_showDeleteConfirmation)
        {
            DrawDeleteConfirmationPanel();
        }

        if (_showComposite)
        {
            DrawCompositePanel();
        }

        if (_showSaveConfirmation)
        {
            DrawSaveToDiskConfirmation();
        }

        if (_showLoadConfirmation)
        {
            DrawLoadFromDiskConfirmation();
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Lists every grid in the three collections as numbered buttons starting at 1. Picking one, or
    /// creating a new one, hands it to LoadGridEditor with its type, so the matching brush panel
    /// appears.
    /// </summary>
    private void DrawLoadPanel()
    {
        GUILayout.Space(20);

        if (GUILayout.Button("Cancel Load"))
        {
            _showLoad = false;
            ShowMainPanels();
        }

        GUILayout.BeginHorizontal();
        
        GUILayout.BeginVertical();
        GUILayout.Label("Lilly Grids");
        for (int i = 0; i < _dataFile.gridCollection._lilyGridCollection.Count; i++)
        {
            if (GUILayout.Button("Grid: " + (i + 1).ToString()))
            {
                LoadGridEditor(_dataFile.gridCollection._lilyGridCollection[i], (int)ToadsFloatingGridType.LilyGrid);
            }
        }
        if (GUILayout.Button("New Lily Grid"))
        {
            // The new grid is added to the collection before it is opened, so it is included in
            // the next save and listed in this panel.
            ToadsTileGrid newGrid = new ToadsTileGrid();
            _dataFile.gridCollection.AddLilyGrid(newGrid);
            LoadGridEditor(newGrid,(int)ToadsFloatingGridType.LilyGrid);
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("Flower Grids");
        for (int i = 0; i < _dataFile.gridCollection._flowerGridCollection.Count; i++)
        {
            if (GUILayout.Button("Grid: " + (i + 1).ToString()))
            {
                LoadGridEditor(_dataFile.gridCollection._flowerGridCollection[i],(int)ToadsFloatingGridType.FlowerGrid);
            }
        }
        if (GUILayout.Button("New Flower Grid"))
        {
            ToadsTileGrid newGrid = new ToadsTileGrid();
            _dataFile.gridCollection.AddFlowerGrid(newGrid);
            LoadGridEditor(newGrid,(int)ToadsFloatingGridType.FlowerGrid);
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("Color Grids");
        for (int i = 0; i < _dataFile.gridCollection._colorGridCollection.Count; i++)
        {
            if (GUILayout.Button("Grid: " + (i + 1).ToString()))
            {
                LoadGridEditor(_dataFile.gridCollection._colorGridCollection[i],(int)ToadsFloatingGridType.ColorGrid);
            }
        }
        if (GUILayout.Button("New Color Grid"))
        {
            ToadsTileGrid newGrid = new ToadsTileGrid();
            _dataFile.gridCollection.AddColorGrid(newGrid);
            LoadGridEditor(newGrid,(int)ToadsFloatingGridType.ColorGrid);
        }
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Each column behaves like a radio group. Ticking a grid makes it that type's composite choice
    /// and replaces any earlier choice; unticking the current choice clears it.
    /// </summary>
    private void DrawCompositePanel()
    {
        GUILayout.Space(20);
        if (GUILayout.Button("Cancel Composite Build"))
        {
            _showComposite = false;
            ShowMainPanels();
        }

        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        GUILayout.Label("Lilly Grids");
        for (int i = 0; i < _dataFile.gridCollection._lilyGridCollection.Count; i++)
        {
            bool isCompositeGrid = _compositeLilyGrid == _dataFile.gridCollection._lilyGridCollection[i];
            // The toggle's result is compared with the stored choice, so only a click that changes
            // the state updates the field.
            isCompositeGrid = GUILayout.Toggle(isCompositeGrid, "Grid: " + (i + 1).ToString());
            if (isCompositeGrid != (_compositeLilyGrid == _dataFile.gridCollection._lilyGridCollection[i]))
            {
                if (isCompositeGrid)
                {
                    _compositeLilyGrid = _dataFile.gridCollection._lilyGridCollection[i];
                }
                else
                {
                    _compositeLilyGrid = null;
                }
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("Flower Grids");
        for (int i = 0; i < _dataFile.gridCollection._flowerGridCollection.Count; i++)
        {
            bool isCompositeFlowerGrid = _compositeFlowerGrid == _dataFile.gridCollection._flowerGridCollection[i];
            isCompositeFlowerGrid = GUILayout.Toggle(isCompositeFlowerGrid, "Grid: " + (i + 1).ToString());
            if (isCompositeFlowerGrid != (_compositeFlowerGrid == _dataFile.gridCollection._flowerGridCollection[i]))
            {
                if (isCompositeFlowerGrid)
                {
                    _compositeFlowerGrid = _dataFile.gridCollection._flowerGridCollection[i];
                }
                else
                {
                    _compositeFlowerGrid = null;
                }
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("Color Grids");
        for (int i = 0; i < _dataFile.gridCollection._colorGridCollection.Count; i++)
        {
            bool isCompositeColorGrid = _compositeColorGrid == _dataFile.gridCollection._colorGridCollection[i];
            isCompositeColorGrid = GUILayout.Toggle(isCompositeColorGrid, "Grid: " + (i + 1).ToString());
            if (isCompositeColorGrid != (_compositeColorGrid == _dataFile.gridCollection._colorGridCollection[i]))
            {
                if (isCompositeColorGrid)
                {
                    _compositeColorGrid = _dataFile.gridCollection._colorGridCollection[i];
                }
                else
                {
                    _compositeColorGrid = null;
                }
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        // The load button stays disabled until one grid of each type is chosen. GUI.enabled is
        // restored afterwards so that controls drawn later remain usable.
        GUI.enabled = _compositeLilyGrid != null && _compositeFlowerGrid != null && _compositeColorGrid != null;
        if (GUILayout.Button("LoadCompositeView"))
        {
            LoadCompositeView(_compositeLilyGrid,_compositeFlowerGrid,_compositeColorGrid);
        }
        GUI.enabled = true;
    }

    /// <summary>
    /// Replaces the whole collection with the parsed file, then clears the editor, because
    /// _currentGrid and the view still refer to grids from the replaced collection.
    /// </summary>
    private void DrawLoadFromDiskConfirmation()
    {
        GUILayout.Label("Are you sure you want to Load all grids?  This will overwrite any unsaved changes!");
        GUILayout.Space(20);
        if (GUILayout.Button("Load"))
        {
            string rawData = DiskStorage.LoadFromPersistantStorage("ToadsGridCollection.json", "1.0");
            _dataFile.gridCollection = JsonMapper.ToObject<ToadsTileGridCollection>(rawData);

            // ClearGrid nulls _currentGrid, so the following ReloadGrid returns at once. The main
            // panel flags set after it show nothing until a grid is loaded.
            ClearGrid();
            ReloadGrid();
            HideAllPanels();
            ShowMainPanels();
        }
        GUILayout.Space(10);
        if (GUILayout.Button("Cancel"))
        {
            HideAllPanels();
            ShowMainPanels();
        }
    }

    private void DrawSaveToDiskConfirmation()
    {
        GUILayout.Label("Are you sure you want to Save all grids?  This will overwrite the existing file!");
        GUILayout.Space(20);
        if (GUILayout.Button("Save"))
        {
            // Serializes the whole collection and writes it over the file with the same name and
            // version string that loading reads.
            string jsonData = JsonMapper.ToJson(_dataFile.gridCollection);

            DiskStorage.SaveToPersistantStorage(jsonData, "ToadsGridCollection.json", "1.0");
            HideAllPanels();
            ShowMainPanels();
        }
        GUILayout.Space(10);
        if (GUILayout.Button("Cancel"))
        {
            HideAllPanels();
            ShowMainPanels();
        }
    }

    /// <summary>
    /// Leaves _showDeleteConfirmation and the three pallet flags untouched; the pallet panels are
    /// hidden by clearing _showBrushes instead.
    /// </summary>
    private void HideAllPanels()
    {
        _showLoad = false;
        _showBrushes = false;
        _showTools = false;
        _showComposite = false;
        _showLoadConfirmation = false;
        _showSaveConfirmation = false;
    }

    /// <summary>
    /// Turns the brush and tools panels back on, but each still draws only while a grid is loaded.
    /// </summary>
    private void ShowMainPanels()
    {
        _showBrushes = true;
        _showTools = true;
    }

    /// <summary>
    /// Drops the current grid and switches every tile of the view to None.
    /// </summary>
    private void ClearGrid()
    {
        _currentGrid = null;
        
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                _gridView.Rows[y].Tiles[x].SwitchView(ToadsTileEditorView.None);
            }
        }
        HideAllPanels();
    }

    /// <summary>
    /// Button i selects lily brush value i, with 0 labelled RANDOM. Below the brushes, the current
    /// grid's crab start tiles are listed through ToadsController.ConvertOneToTwoDimension, and the
    /// last button switches to crab mode (-1).
    /// </summary>
    private void DrawLilyPanel()
    {
        GUILayout.Space(20);
        GUILayout.Label("Lily Brushes");
        for (int i = 0; i < ToadsTileGridViewEditor.LilySprites.Count; i++)
        {
            if (GUILayout.Button(new GUIContent(" Tool Value: " + i + (i == 0 ? " RANDOM" : string.Empty), ToadsTileGridViewEditor.LilySprites[i].texture),GUILayout.Height(50)))
            {
                _currentToolValue = i;
            }
        }

        // The array can be null here, because clicks only create it on the first press over a grid
        // that lacks it.
        if (_currentGrid._crabStartLocations != null)
        {
            GUILayout.Label("Crab Start Pos");
            string crabStartLocations = string.Empty;
            for (int x = 0; x < _currentGrid._crabStartLocations.Length; x++)
            {
                if (_currentGrid._crabStartLocations[x] == 1)
                {
                    crabStartLocations += ToadsController.ConvertOneToTwoDimension(x) + " ";
                }
            }
            GUILayout.Label(crabStartLocations);
        }

        if (GUILayout.Button("Mark Crab A Start Points", GUILayout.Height(50)))
        {
            _currentToolValue = -1;
        }
    }

    /// <summary>
    /// Same layout as the lily panel, but the flower sprites serve as the brush images.
    /// </summary>
    private void DrawFlowerPanel()
    {
        GUILayout.Space(20);
        GUILayout.Label("Flower Brushes");
        for (int i = 0; i < ToadsTileGridViewEditor.FlowerSprites.Count; i++)
        {
            if (GUILayout.Button(new GUIContent(" Tool Value: " + i + (i == 0 ? " RANDOM" : string.Empty), ToadsTileGridViewEditor.FlowerSprites[i].texture)))
            {
                _currentToolValue = i;
            }
        }

        if (_currentGrid._crabStartLocations != null)
        {
            GUILayout.Label("Crab Start Pos");
            string crabStartLocations = string.Empty;
            for (int x = 0; x < _currentGrid._crabStartLocations.Length; x++)
            {
                if (_currentGrid._crabStartLocations[x] == 1)
                {
                    crabStartLocations += ToadsController.ConvertOneToTwoDimension(x) + " ";
                }
            }
            GUILayout.Label(crabStartLocations);
        }

        if (GUILayout.Button("Mark Crab A Start Points", GUILayout.Height(50)))
        {
            _currentToolValue = -1;
        }
    }

    /// <summary>
    /// Same layout again, with the swatches built in Start standing for each color value.
    /// </summary>
    private void DrawColorPanel()
    {
        GUILayout.Space(20);
        GUILayout.Label("Color Brushes");
        for (int i = 0; i < _colorBlocks.Length; i++)
        {
            if (GUILayout.Button(new GUIContent(" Tool Value: " + i + (i == 0 ? " RANDOM" : string.Empty), _colorBlocks[i])))
            {
                _currentToolValue = i;
            }
        }

        if (_currentGrid._crabStartLocations != null)
        {
            GUILayout.Label("Crab Start Pos");
            string crabStartLocations = string.Empty;
            for (int x = 0; x < _currentGrid._crabStartLocations.Length; x++)
            {
                if (_currentGrid._crabStartLocations[x] == 1)
                {
                    crabStartLocations += ToadsController.ConvertOneToTwoDimension(x) + " ";
                }
            }
            GUILayout.Label(crabStartLocations);
        }

        if (GUILayout.Button("Mark Crab A Start Points",GUILayout.Height(50)))
        {
            _currentToolValue = -1;
        }
    }

    /// <summary>
    /// Removes _currentGrid from the collection list that matches _currentGridType, then clears the
    /// editor with LoadGridEditor(null, -1), which leaves the brush and tools panels hidden. Cancel
    /// brings the main panels back and keeps the grid loaded.
    /// </summary>
    private void DrawDeleteConfirmationPanel()
    {
        GUILayout.Label("Confirm Delete");
        if (GUILayout.Button("Delete"))
        {
            _showDeleteConfirmation = false;
            // Codes 0, 1 and 2 match the lily, flower and color pallets that LoadGridEditor
            // selects.
            if (_currentGridType == 0)
            {
                _dataFile.gridCollection.RemoveLilyGrid(_currentGrid);
            }
            if (_currentGridType == 1)
            {
                _dataFile.gridCollection.RemoveFlowerGrid(_currentGrid);
            }
            if (_currentGridType == 2)
            {
                _dataFile.gridCollection.RemoveColorGrid(_currentGrid);
            }
            LoadGridEditor(null,-1);
        }

        if (GUILayout.Button("Cancel"))
        {
            _showDeleteConfirmation = false;
            ShowMainPanels();
        }
    }

    /// <summary>
    /// Graphic passes the current grid type as the view type, while Numerical switches to the Num
    /// view and records that in _viewNumeric for later loads. Rotate and the flips change
    /// _currentGrid in place, and ReloadGrid then redraws it.
    /// </summary>
    private void DrawToolsPanel()
    {
        GUILayout.Space(20);
        GUILayout.Label("Grid View Options");

        if (GUILayout.Button("Graphic"))
        {
            _viewNumeric = false;
            _gridView.SetViewType(_currentGridType);
        }
        if (GUILayout.Button("Numerical"))
        {
            _viewNumeric = true;
            _gridView.SetViewType((int)ToadsFloatingGridTemplateView.Num);
        }

        GUILayout.Space(20);
        GUILayout.Label("Grid Manipulation");
        if (GUILayout.Button("Rotate 90"))
        {
            _currentGrid.Rotate90();
            ReloadGrid();
        }
        if (GUILayout.Button("Flip Vertical"))
        {
            _currentGrid.FlipVertical();
            ReloadGrid();
        }
        if (GUILayout.Button("Flip Horizontal"))
        {
            _currentGrid.FlipHorizontal();
            ReloadGrid();
        }

        GUILayout.Space(20);
        GUILayout.Label("Other");
        // Delete asks for confirmation first; HideAllPanels also hides this tools panel while the
        // confirmation is shown.
        if (GUILayout.Button("DeleteGrid"))
        {
            HideAllPanels();
            _showDeleteConfirmation = true;
        }
    }

    /// <summary>
    /// Makes grid current and shows only the pallet for gridType. Any other code, such as -1, shows
    /// no brush panel and leaves the tools panel hidden. The brush resets to 0, and the view is
    /// filled from the grid, with every tile set to -1 when grid is null. Numeric mode is applied
    /// again afterwards because _viewNumeric carries over between grids.
    /// </summary>
    private void LoadGridEditor(ToadsTileGrid grid, int gridType)
    {
        HideAllPanels();
        if (gridType == 0)
        {
            _showLilyPallet = true;
            _showFlowerPallet = false;
            _showColorPallet = false;
            ShowMainPanels();
        }
        if (gridType == 1)
        {
            _showLilyPallet = false;
            _showFlowerPallet = true;
            _showColorPallet = false;
            ShowMainPanels();
        }
        if (gridType == 2)
        {
            _showLilyPallet = false;
            _showFlowerPallet = false;
            _showColorPallet = true;
            ShowMainPanels();
        }
        _currentGridType = gridType;
        _currentToolValue = 0;
        _currentGrid = grid;
        _gridView.SetGridEditor(_currentGrid, gridType);
        if (_viewNumeric)
        {
            _gridView.SetViewType((int)ToadsFloatingGridTemplateView.Num);
        }
    }

    /// <summary>
    /// Clears the current grid first, which stops painting and hides the tools panel. It then
    /// layers the three chosen grids into the view and switches every tile to the Composite view.
    /// AppendGrid replaces RANDOM (0) tiles in what Clone returns, so repeated loads can show
    /// different results.
    /// </summary>
    private void LoadCompositeView(ToadsTileGrid lilyGrid, ToadsTileGrid flowerGrid, ToadsTileGrid colorGrid)
    {
        LoadGridEditor(null, -1);
        _gridView.AppendGrid(lilyGrid,(int) ToadsFloatingGridType.LilyGrid);
        _gridView.AppendGrid(flowerGrid,(int) ToadsFloatingGridType.FlowerGrid);
        _gridView.AppendGrid(colorGrid,(int) ToadsFloatingGridType.ColorGrid);
        _gridView.SetViewType((int)ToadsFloatingGridTemplateView.Composite);
    }

    /// <summary>
    /// Pushes all 144 values of _currentGrid to the view after an edit, and does nothing when no
    /// grid is loaded.
    /// </summary>
    private void ReloadGrid()
    {
        if (_currentGrid == null)
        {
            return;
        }
        _gridView.SetGridEditor(_currentGrid, _currentGridType);
        if (_viewNumeric)
        {
            _gridView.SetViewType((int)ToadsFloatingGridTemplateView.Num);
        }
    }
}
