using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// the controller for the entire cubby at a rest stop. It is a grid of zoombinis with buttons
/// for sliding pages or columns left and right
/// </summary>
public class CubbyController : MonoBehaviour
{
    // making some consts for what we think are invariables
    /// <summary>
    /// should always be 7
    /// </summary>
    private const int NUM_COLS = 7;
    
    /// <summary>
    /// should always be 5
    /// </summary>
    private const int NUM_ROWS = 5;
    
    /// <summary>
    /// should always be 5
    /// </summary>
    private const int NUM_VISIBLE_COLS = 5;
    
    /// <summary>
    /// which rest stop this cubby belongs to
    /// </summary>
    private Module _thisRestStop;
    
    /// <summary>
    /// One container per grid row, indexed by row. Spot positions come from the CubbySpotMarker
    /// children in child order, so each container must hold at least NUM_COLS markers, ordered by
    /// grid column.
    /// </summary>
    [SerializeField]
    private List<CubbyRowContainer> _rowContainers;
    
    /// <summary>
    /// shadows shown while the cubby is still and while it is scrolling
    /// </summary>
    [SerializeField]
    private UnityEngine.GameObject _normalShadows;
    [SerializeField]
    private UnityEngine.GameObject _scrollingShadows;
    
    [SerializeField]
    private UnityEngine.UI.Button _pageLeft;
    [SerializeField]
    private UnityEngine.UI.Button _pageRight;
    [SerializeField]
    private UnityEngine.UI.Button _columnLeft;
    [SerializeField]
    private UnityEngine.UI.Button _columnRight;
    
    [SerializeField]
    private GearAnimationController[] _leftGears;
    [SerializeField]
    private GearAnimationController[] _rightGears;
    
    /// <summary>
    /// the column index which is being displayed at 0 in grid cords.
    /// so if this is 0, grid position [0][0] will display data column 0
    /// if this is 3, grid position[0][0] will display data column 3
    /// this value will range from -1 to _cubbyData.NumColumns - NUM_VISIBLE_COLS
    /// </summary>
    private int _dataStartColumnIndex;
    /// <summary>
    /// Setting the property also saves the scroll position into the current user's state for this
    /// rest stop, which InitWithCubbyData reads back. Awake and InitWithCubbyData write the field
    /// directly so that nothing is saved there.
    /// </summary>
    public int DataStartColumnIndex {
        get {
            return _dataStartColumnIndex;
        }
        set {
            _dataStartColumnIndex = value;
            // Any rest stop other than ShelterRock saves into shadeTreeState.
            if (_thisRestStop == Module.ShelterRock) {
                DataManager.Instance.CurrentUserData.shelterRockState.scrollPosition = _dataStartColumnIndex;
            } else {
                DataManager.Instance.CurrentUserData.shadeTreeState.scrollPosition = _dataStartColumnIndex;
            }
        }
    }
    
    /// <summary>
    /// what Zoombini is being displayed at what cubby spot in the grid
    /// data is in terms of [column][row], so that to access the first row
    /// you must do data[col][0]
    /// </summary>
    private List<List<ZoombiniController>>  _zoombinis;
    
    /// <summary>
    /// the data for what Zoombinis are in this cubby. The Zoombinis may exist,
    /// but they may not be drawn on the screen because they are sitting off to the
    /// side
    /// </summary>
    private CubbyData _cubbyData;
    
    private RestStopController _parentController;
    
    /// <summary>
    /// are we in the middle of scrolling? Don't allow more buttons to be clicked
    /// </summary>
    private bool _isScrolling;
    
    
    // Use this for initialization
    void Awake () {
        // Every slot starts null, and every grid loop treats null as an empty cubby. Grid columns
        // 0 and NUM_COLS - 1 sit off screen on either side of the NUM_VISIBLE_COLS visible
        // columns. Grid column c shows data column c + _dataStartColumnIndex.
        _zoombinis = new List<List<ZoombiniController> >();
        for (int col = 0; col < NUM_COLS; col++) {
            List<ZoombiniController> thisColumn = new List<ZoombiniController>();
            for (int row = 0; row < NUM_ROWS; row++) {
                thisColumn.Add(null);
            }
            _zoombinis.Add(thisColumn);
        }
        
        // -1 puts data column 0 in grid column 1, the first visible one. The field is set directly
        // because _thisRestStop is not known yet, and the setter would save into a rest stop's
        // state.
        _dataStartColumnIndex = -1;
        ShowScrollFrame(false);
    }
    
    /// <summary>
    /// Must run before any display or scroll method, since they all read _cubbyData and
    /// _parentController.
    /// </summary>
    public void InitWithCubbyData(CubbyData data, RestStopController parentController, Module whichRestStop) {
        _cubbyData = data;
        _parentController = parentController;
        _thisRestStop = whichRestStop;
        
        if (_thisRestStop == Module.ShelterRock) {
            _dataStartColumnIndex = DataManager.Instance.CurrentUserData.shelterRockState.scrollPosition;
        } else {
            _dataStartColumnIndex = DataManager.Instance.CurrentUserData.shadeTreeState.scrollPosition;
        }

        UpdateDisplayForCurrentStartColumn();
        UpdateButtonStates();
    }
    
    /// <summary>
    /// our main function for taking the cubby data and laying it out
    /// on screen. This should be called every time the start column index changes
    /// or there is a significant change in the way we are displaying cubby data
    /// </summary>
    private void UpdateDisplayForCurrentStartColumn() {
        // Every zoombini goes back to the parent before the grid is refilled. This rebuilds from
        // _cubbyData rather than moving the existing zoombinis.
        ReleaseAllZoombinis();
        for (int col = 0; col < NUM_COLS; col++) {
            int dataColumnIndex = col + _dataStartColumnIndex;
            List<int> thisColumn =_cubbyData.GetColumn( dataColumnIndex );
            
            int row = 0;
            foreach (int i in thisColumn) {
                // An entry of -1 marks an empty cubby. The row still advances, so each id keeps
                // its row. A column listing more than NUM_ROWS entries would index past the row
                // containers.
                if (i > -1) {
                    ZoombiniController zc = _parentController.CreateZoombiniForCubby(i);
                    // False, because these ids already come from _cubbyData and must not be
                    // written back.
                    AddZoombiniToSpot(col, row, zc, false);
                }
                row++;
            }
        }
    }

    /// <summary>
    /// Turns every grid zoombini, off-screen columns included.
    /// </summary>
    public void TurnZoombinisToSide() {
        foreach (List<ZoombiniController> a in _zoombinis) {
            foreach (ZoombiniController zc in a) {
                if (zc != null) {
                    zc.PlayAnimation(ZoombiniAnimations.FRONT34, true); 
                }
            }
        }
    }

    /// <summary>
    /// ShowZoombinis and HideZoombinis shift x by the same 5000 units in opposite directions, so
    /// they must be called in pairs. An unmatched call leaves zoombinis 5000 units off their spots
    /// until AddZoombiniToSpot places them again.
    /// </summary>
    public void ShowZoombinis() {
        foreach (List<ZoombiniController> z in _zoombinis) {
            foreach (ZoombiniController c in z) {
                if (c != null) {
                    Vector3 temp = c.transform.position;
                    temp.x += 5000;
                    c.transform.position = temp;
                }
            }
        }
    }
    
    public void HideZoombinis() {
        foreach (List<ZoombiniController> z in _zoombinis) {
            foreach (ZoombiniController c in z) {
                if (c != null) {
                    Vector3 temp = c.transform.position;
                    temp.x -= 5000;
                    c.transform.position = temp;
                }
            }
        }
    }
    
    /// <summary>
    /// for use when we are about to present a puzzle to the user and we want to avoid
    /// visual confusion. Don't allow the user to drag any Zoombinis
    /// </summary>
    public void DisableAllZoombiniDragging() {
        // The off-screen columns are already undraggable. This also locks the visible ones until
        // AddZoombiniToSpot resets them.
        foreach (List<ZoombiniController> a in _zoombinis) {
            foreach (ZoombiniController zc in a) {
                if (zc != null) {
                    zc.Draggable = false;
                }
            }
        }
    }

    /// <summary>
    /// button handlers to scroll the cubby
    /// </summary>
    public void OnPageLeft() {
        // Coroutines are started by name, so renaming a Scroll method breaks its button without a
        // compile error. A scroll needs both scrollingAllowed here and the _isScrolling check
        // inside the coroutine.
        if (_parentController.scrollingAllowed) {
            StartCoroutine("ScrollPageLeft");
        }
    }
    
    public void OnColumnLeft() {
        if (_parentController.scrollingAllowed) {
            StartCoroutine("ScrollColumnLeft");
        }
    }
    
    public void OnPageRight() {
        if (_parentController.scrollingAllowed) {
            StartCoroutine("ScrollPageRight");
        }
    }
    
    public void OnColumnRight() {
        if (_parentController.scrollingAllowed) {
            StartCoroutine("ScrollColumnRight");
        }
    }
    
    /// <summary>
    /// Scrolls a page of more Zoombinis into view
    /// </summary>
    public System.Collections.IEnumerator ScrollPageRight() {
        // A second press during the animation is dropped, not queued.
        if (_isScrolling) {
            yield break;
        }
        // Refuses unless a full page of existing data columns lies past the visible ones. With
        // ColumnCount 10 and start -1, -1 + 10 = 9 < 10, so start moves to 4 and data columns 5 to
        // 9 show. At start 4, 14 >= 10 refuses. UpdateButtonStates must use the same test.
        if (_dataStartColumnIndex + NUM_VISIBLE_COLS + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount) {
            yield break;
        }
        ZMBLogData d = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL, null);
        d.eventData["scrollDirection"] = "right";
        d.eventData["columnCount"] = "5";
        // Read before the index changes, so this lists the outgoing zoombinis. "added" is read
        // after the rebuild.
        d.eventData["removed"] = DA_GetVisibleZoombinis();

        // Goes through the property, so the new position is saved before the rebuild.
        DataStartColumnIndex += NUM_VISIBLE_COLS;
        _isScrolling = true;
        StartRightGearAnimation();
        
        MainController.Instance.PlayUI_SFX ("BC1PICKS");
        UpdateDisplayForCurrentStartColumn();
        UpdateButtonStates();
        
        // The rebuilt zoombinis are held 5000 units off screen and turned to FRONT34 for 0.1 s
        // while the gears run, then returned to their spots.
        HideZoombinis();
        TurnZoombinisToSide();
        yield return new WaitForSeconds(0.1f);
        ShowZoombinis();
        StopAllGearAnimations();
        _isScrolling = false;
        d.eventData["added"] = DA_GetVisibleZoombinis();
        MainController.Instance.DataArcadeLog(d);
    }
    
    /// <summary>
    /// Scrolls fewer Zoombinis into view.
    /// </summary>
    public System.Collections.IEnumerator ScrollPageLeft() {
        if (_isScrolling) {
            yield break;
        }
        // The lowest start is -1. From start 4 a page left lands on -1; from start 3 it is
        // refused, and the remaining column is reached with the column buttons.
        if (_dataStartColumnIndex - NUM_VISIBLE_COLS < -1) {
            yield break;
        }
        ZMBLogData d = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL, null);
        d.eventData["scrollDirection"] = "left";
        d.eventData["columnCount"] = "5";
        d.eventData["removed"] = DA_GetVisibleZoombinis();

        DataStartColumnIndex -= NUM_VISIBLE_COLS;
        _isScrolling = true;
        StartLeftGearAnimation();
        
        MainController.Instance.PlayUI_SFX ("BC1PICKS");
        UpdateDisplayForCurrentStartColumn();
        UpdateButtonStates();
        
        HideZoombinis();
        TurnZoombinisToSide();
        yield return new WaitForSeconds(0.1f);
        ShowZoombinis();
        StopAllGearAnimations();
        _isScrolling = false;
        d.eventData["added"] = DA_GetVisibleZoombinis();
        MainController.Instance.DataArcadeLog(d);
    }

    /// <summary>
    /// scroll 1 column to the right. Yield for a bit to animate the new blank space
    /// appearing and then yield again to animate the new Zoombinis coming onto the screen from
    /// the right.
    /// </summary>
    public System.Collections.IEnumerator ScrollColumnRight() {
        if (_isScrolling) {
            yield break;
        }
        
        
        // When one more step would put the last visible column past the data, a column is added
        // only if the current last column is occupied. Scrolling therefore does not add past an
        // empty last column. Example: ColumnCount 5 and start -1 gives -1 + 1 + 5 = 5 >= 5. If
        // column 4 is occupied, ColumnCount becomes 6 and start becomes 0.
        if (_dataStartColumnIndex + 1 + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount) {
            if (!_cubbyData.ColumnIsEmpty(_cubbyData.ColumnCount - 1)) {
                _cubbyData.AddNewColumn();
            } else {
                yield break; //don't allow user to scroll to the right, all Zoombini have been placed
            }
        }
        
        ZMBLogData d = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL, null);
        d.eventData["scrollDirection"] = "right";
        d.eventData["columnCount"] = "1";
        // Grid column 1 is the visible column about to slide out to the left. After the shift,
        // grid column 5 holds the newly shown one.
        d.eventData["removed"] = DA_GetZoombinisInColumn(1);

        // Set before the first yield so that presses during the animation are refused.
        _isScrolling = true;
        DataStartColumnIndex++;
        UpdateButtonStates();
        StartRightGearAnimation();
        
        MainController.Instance.PlayUI_SFX ("BC1PICKS");
        ShowScrollFrame(true);
        

        // First stage: every zoombini outside grid column 0 moves halfway toward the spot on its
        // left and is made undraggable. AddZoombiniToSpot restores dragging in the second stage.
        for (int c = 0; c < _zoombinis.Count; c++) {
            List<ZoombiniController> thisColumn = _zoombinis[c];
            for (int r = 0; r < thisColumn.Count; r++) {
                ZoombiniController zc = thisColumn[r];
                
                if (zc != null && c > 0) {
                    GameObject rowBackground = _rowContainers[r].gameObject;
                    CubbySpotMarker[] spots = rowBackground.GetComponentsInChildren<CubbySpotMarker>();
                    CubbySpotMarker from = spots[c];
                    Vector3 fromPos = new Vector3(from.gameObject.transform.position.x, from.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    CubbySpotMarker to = spots[c - 1];
                    Vector3 toPos = new Vector3(to.gameObject.transform.position.x, to.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    Vector3 newPos = Vector3.Lerp(fromPos, toPos, 0.5f);  //we want to stop move in the middle so we don't have to worry too much when we tell the Zoombinis to join the grid
                    zc.gameObject.transform.position = newPos;
                    
                    zc.Draggable = false;
                }
            }
        }
        
        yield return new WaitForSeconds(0.1f);
        
        ShowScrollFrame(false);
        
        // Ascending order matters here. A zoombini moves into c - 1, which has already been
        // visited, so no zoombini moves twice. The old slot is cleared first because
        // AddZoombiniToSpot only writes the new one. Zoombinis in grid column 0 leave the grid.
        for (int c = 0; c < _zoombinis.Count; c++) {
            List<ZoombiniController> thisColumn = _zoombinis[c];
            for (int r = 0; r < thisColumn.Count; r++) {
                ZoombiniController zc = thisColumn[r];
                if (zc != null) {
                    thisColumn[r] = null;
                    if (c > 0) {
                        AddZoombiniToSpot(c - 1, r, zc, false);
                    } else {
                        _parentController.ReleaseCubbyZoombini(zc); //the Zoombini is off screen, let it go
                    }
                }
            }
        }
        
        // The start index was already incremented, so this is the data column now just past the
        // right edge. It fills the emptied grid column NUM_COLS - 1.
        List<int> newColumn =_cubbyData.GetColumn( _dataStartColumnIndex + NUM_COLS - 1 );
        int row = 0;
        foreach (int i in newColumn) {
            if (i > -1) {
                ZoombiniController zc = _parentController.CreateZoombiniForCubby(i);
                AddZoombiniToSpot(NUM_COLS - 1, row, zc, false);
                
                // newAddition is false, which skips AddZoombiniToSpot's animation call, so the
                // animation is played here.
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
            }
            row++;
        }
        
        StopAllGearAnimations();
        _isScrolling = false;
        d.eventData["added"] = DA_GetZoombinisInColumn(5);
        MainController.Instance.DataArcadeLog(d);
    }
    
    /// <summary>
    /// scroll 1 column to the left
    /// </summary>
    public System.Collections.IEnumerator ScrollColumnLeft() {
        if (_isScrolling) {
            yield break;
        }
        
        // At the lowest start of -1, an occupied data column 0 gets an empty column inserted
        // before it. The increment keeps the same columns on screen. The decrement below returns
        // start to -1, with the new empty column at grid column 1.
        if (_dataStartColumnIndex - 1 < -1) {
            if (!_cubbyData.ColumnIsEmpty(0)) {
                _cubbyData.AddNewColumnAtBeginning();
                DataStartColumnIndex++;
            } else {
                yield break; //don't allow user to scroll to the left, all Zoombini have been placed in the first column
            }
        }
        ZMBLogData d = new ZMBLogData(ZMBLogEventType.CUBBY_SCROLL, null);
        d.eventData["scrollDirection"] = "left";
        d.eventData["columnCount"] = "1";
        // Grid column 5 is the visible column about to slide out to the right. Afterwards grid
        // column 1 holds the newly shown one.
        d.eventData["removed"] = DA_GetZoombinisInColumn(5);

        _isScrolling = true;
        DataStartColumnIndex--;
        UpdateButtonStates();
        StartLeftGearAnimation();
        
        MainController.Instance.PlayUI_SFX ("BC1PICKS");
        ShowScrollFrame(true);
        
        
        // Mirrors the first stage of ScrollColumnRight, moving halfway toward the spot on the
        // right and skipping the last grid column.
        for (int c = 0; c < _zoombinis.Count; c++) {
            List<ZoombiniController> thisColumn = _zoombinis[c];
            for (int r = 0; r < thisColumn.Count; r++) {
                ZoombiniController zc = thisColumn[r];
                
                if (zc != null && c < NUM_COLS - 1) {
                    GameObject rowBackground = _rowContainers[r].gameObject;
                    CubbySpotMarker[] spots = rowBackground.GetComponentsInChildren<CubbySpotMarker> ();
                    CubbySpotMarker from = spots[c];
                    Vector3 fromPos = new Vector3(from.gameObject.transform.position.x, from.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    CubbySpotMarker to = spots[c + 1];
                    Vector3 toPos = new Vector3(to.gameObject.transform.position.x, to.gameObject.transform.position.y, zc.gameObject.transform.position.z);
                    Vector3 newPos = Vector3.Lerp(fromPos, toPos, 0.5f);  //we want to stop move in the middle so we don't have to worry too much when we tell the Zoombinis to join the grid
                    zc.gameObject.transform.position = newPos;
                    
                    zc.Draggable = false;
                }
            }
        }
        
        yield return new WaitForSeconds(0.1f);
        
        ShowScrollFrame(false);
        
        //loop backwards so the Zoombinis don't overlap on the first
        //condensing throw
        for (int c = _zoombinis.Count - 1; c >= 0; c--) {
            List<ZoombiniController> thisColumn = _zoombinis[c];
            for (int r = 0; r < thisColumn.Count; r++) {
                ZoombiniController zc = thisColumn[r];
                if (zc != null) {
                    thisColumn[r] = null;
                    // Zoombinis in the last grid column leave the grid. The others move one column
                    // right into a column that has already been visited.
                    if (c < NUM_COLS - 1) {
                        AddZoombiniToSpot(c + 1, r, zc, false);
                    } else {
                        _parentController.ReleaseCubbyZoombini(zc);
                    }
                }
            }
        }
        
        // After the decrement, grid column 0 shows data column _dataStartColumnIndex.
        List<int> newColumn =_cubbyData.GetColumn( _dataStartColumnIndex);
        int row = 0;
        foreach (int i in newColumn) {
            if (i > -1) {
                ZoombiniController zc = _parentController.CreateZoombiniForCubby(i);
                AddZoombiniToSpot(0, row, zc, false);
                
                zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
            }
            row++;
        }
        
        StopAllGearAnimations();
        _isScrolling = false;
        
        d.eventData["added"] = DA_GetZoombinisInColumn(1);
        MainController.Instance.DataArcadeLog(d);
    }
    
    /// <summary>
    /// enable and disable buttons to make it apparent to user where
    /// they can navigate
    /// </summary>
    private void UpdateButtonStates() {
        // Each rule mirrors the early exit of its coroutine, so the two must change together. A
        // column button stays enabled at the edge while the edge data column is occupied, because
        // pressing it adds a column.
        _pageRight.interactable = !(_dataStartColumnIndex + NUM_VISIBLE_COLS + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount);
        _pageLeft.interactable = _dataStartColumnIndex - NUM_VISIBLE_COLS >= -1;
        
        _columnRight.interactable = !(_dataStartColumnIndex + 1  + NUM_VISIBLE_COLS >= _cubbyData.ColumnCount && _cubbyData.ColumnIsEmpty(_cubbyData.ColumnCount - 1));
        _columnLeft.interactable = !(_dataStartColumnIndex - 1 < -1 && _cubbyData.ColumnIsEmpty(0));
    }

    /// <summary>
    /// simple cleanup function. Call this before dynamically updating the cubby.
    /// </summary>
    private void ReleaseAllZoombinis() {
        for (int col = 0; col < _zoombinis.Count; col++) {
            List<ZoombiniController> thisColumn = _zoombinis[col];
            for (int row = 0; row < thisColumn.Count; row++) {
                ZoombiniController zc = thisColumn[row];
                if (zc != null) {
                    _parentController.ReleaseCubbyZoombini(zc);
                    _zoombinis[col][row] = null;
                }
            }
        }
    }
    
    /// <summary>
    /// puts a zoombini in a spot in the cubby
    /// </summary>
    public void AddZoombiniToSpot(int columnIndex, int rowIndex, ZoombiniController zc, bool newAddition = true) {
        // Spots are found by child order, not by the markers' row and col fields.
        GameObject row = _rowContainers[rowIndex].gameObject;
        CubbySpotMarker[] spots = row.GetComponentsInChildren<CubbySpotMarker> ();
        GameObject spot = spots[columnIndex].gameObject;
        zc.transform.position = new Vector3(spot.transform.position.x, spot.transform.position.y, zc.transform.position.z);
        
        // Later rows draw above earlier ones, and within a row later columns draw above earlier
        // ones. Row 2, column 3 gives 3 * 100 + 4 = 304. Columns only span 1 to 7, so rows never
        // overlap.
        int sortingOrder = (rowIndex + 1) * 100 + (columnIndex + 1);
        zc.SetSortingOrder(sortingOrder, true);
        // Only visible grid columns 1 to NUM_VISIBLE_COLS are draggable.
        zc.Draggable = columnIndex > 0 && columnIndex < NUM_COLS - 1;
        _zoombinis[columnIndex][rowIndex] = zc;
        // Only new additions are written to _cubbyData, at data column columnIndex +
        // _dataStartColumnIndex. Scroll and rebuild calls pass false because the data already
        // holds those zoombinis. Buttons are refreshed because an occupied edge column changes
        // whether column scrolling may add a column.
        if (newAddition) {
            int dataColumnIndex = columnIndex + _dataStartColumnIndex;
            _cubbyData.PutZoombiniInCubby(dataColumnIndex, rowIndex, zc.Data.id);
            
            zc.PlayAnimation(ZoombiniAnimations.FRONT34, true);
            UpdateButtonStates();
        }
    }

    public void RemoveZoombiniFromSpot(int columnIndex, int rowIndex) {
        
    }
    
    /// <summary>
    /// Clears the grid slot and the matching data cell. sColumn counts lists up to the match, so it
    /// is the grid column. A zoombini not in the grid changes nothing.
    /// </summary>
    public void Remove(ZoombiniController zc) {
        int sColumn = 0;
        int sRow = 0;
        
        bool removed = false;
        foreach (List<ZoombiniController> zlist in _zoombinis) {
            sRow = zlist.IndexOf(zc);
            if (sRow > -1) {
                zlist[sRow] = null;
                removed = true;
                break;
            }
            sColumn++;
        }
        if (removed)
        	_cubbyData.RemoveZoombiniFromCubby(sColumn + _dataStartColumnIndex, sRow);
    }
    
    public bool Contains(ZoombiniController zc) {
        bool found = false;
        foreach (List<ZoombiniController> zlist in _zoombinis) {
            if (zlist.IndexOf(zc) > -1) {
                found = true;
                break;
            }
        }
        return found;
    }
    
    /// <summary>
    /// Returns 0 when the zoombini is not in the grid.
    /// </summary>
    public int GetDataArcadeCellNumberForZoombini(ZoombiniController zc) {
        int cellNum = 0;
        int column = 0;
        int index = 0;
        
        foreach (List<ZoombiniController> zlist in _zoombinis) {
            index = zlist.IndexOf(zc);
            if (index > -1) {
                cellNum = ConvertColumnAndRowToIndex(column, index);
                break;
            }
            column++;
        }
        return cellNum;
    }

    /// <summary>
    /// returns the dataarcade cell number for a given column and row
    /// </summary>
    public int ConvertColumnAndRowToIndex(int c, int r) {
        // Maps visible grid columns 1 to 5 and rows 0 to 4 to cells 1 to 25, counted from the
        // bottom-left and row by row upward. Column 1, row 4 gives 0 + 0 + 1 = 1. Column 2, row 3
        // gives 1 + 5 + 1 = 7. Column 5, row 0 gives 4 + 20 + 1 = 25.
        c--;
        r = 4 - r;
        int cell = c + r * 5 + 1;
        
        return cell;
    }
    
    /// <summary>
    /// Indexes past the last column or row return false instead of throwing.
    /// </summary>
    public bool SpotIsOccupied(int columnIndex, int rowIndex) {
        bool occupied = false;
        
        if (columnIndex < _zoombinis.Count) {
            List<ZoombiniController> thisColumn = _zoombinis[columnIndex];
            if (rowIndex < thisColumn.Count) {
                if (thisColumn[rowIndex] != null) {
                    occupied = true;
                }
            }
        }
        
        return occupied;
    }
    
    
    /// <summary>
    /// the zoombinis on the outside of the grid have to be shown and hidden
    /// as the puzzle is loaded or hidden, because otherwise you would see the whole
    /// cubby as a way to cheat on the puzzle
    /// </summary>
    public void ShowOffscreenZoombinis(bool show) {
        // always on the first column
        List<ZoombiniController> firstColumn = _zoombinis[0];
        
        // always on the last column
        List<ZoombiniController> lastColumn = _zoombinis[_zoombinis.Count - 1];
        
        foreach (ZoombiniController zc in firstColumn) {
            if (zc != null) {
                zc.gameObject.SetActive(show);
            }
        }

        foreach (ZoombiniController zc in lastColumn) {
            if (zc != null) {
                zc.gameObject.SetActive(show);
            }
        }
    }
    
    #region scrolling FX
    /// <summary>
    /// sets the background scroll graphic
    /// </summary>
    private void ShowScrollFrame(bool show = true) {
        // Row backgrounds and both shadow sets switch together. Awake passes false so the grid
        // starts in the still state.
        foreach (CubbyRowContainer rowContainer in _rowContainers) {
            rowContainer.ShowScrollingBackground(show);
        }
        _normalShadows.SetActive(!show);
        _scrollingShadows.SetActive(show);
    }
    
    private void StartLeftGearAnimation() {
        foreach (GearAnimationController gear in _leftGears) {
            gear.BeginGearAnimation();
        }
    }
    
    private void StartRightGearAnimation() {
        foreach (GearAnimationController gear in _rightGears) {
            gear.BeginGearAnimation();
        }
    }
    
    private void StopAllGearAnimations() {
        foreach (GearAnimationController gear in _leftGears) {
            gear.EndGearAnimation();
        }
        foreach (GearAnimationController gear in _rightGears) {
            gear.EndGearAnimation();
        }
    }

    #endregion
    
    #region DataArcade
    /// <summary>
    /// Covers visible grid columns 1 to 5 only. The combined list is sorted, so the log does not
    /// depend on grid position. An empty grid gives an empty string.
    /// </summary>
    private string DA_GetVisibleZoombinis() {
        List<string> zlist = new List<string>();
        
        for (int index = 1; index <= 5; index++) {
            zlist.AddRange(DA_GetListFromColumn(index));
        }
        
        zlist.Sort();
        
        return string.Join(",", zlist.ToArray());
    }

    private string DA_GetZoombinisInColumn(int columnIndex) {
        List<string> zlist = DA_GetListFromColumn(columnIndex);
        return string.Join(",", zlist.ToArray());
    }
    
    private List<string> DA_GetListFromColumn(int columnIndex) {
        List<string> zlist = new List<string>();
        
        // A column index past the grid yields an empty list.
        if (columnIndex < _zoombinis.Count) {
            List<ZoombiniController> thisColumn = _zoombinis[columnIndex];
            if (thisColumn != null) {
                foreach (ZoombiniController zc in thisColumn) {
                    if (zc != null) {
                        zlist.Add(zc.Data.ToDataArcadeString());
                    }
                }
            }
        }
        
        zlist.Sort();
        
        return zlist;
    }
    #endregion
}
