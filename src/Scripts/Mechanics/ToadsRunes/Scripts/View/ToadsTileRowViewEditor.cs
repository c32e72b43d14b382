/*
 * Forwards each column's value and view-type requests to the tile editors of one row. In Awake the
 * serialized list is replaced by the active ToadsTileViewEditor components found on this object
 * and its children, so column x is the position in hierarchy order.
 */
using System.Collections.Generic;

using UnityEngine;

public class ToadsTileRowViewEditor : MonoBehaviour
{
    [SerializeField]
    private List<ToadsTileViewEditor> _tilesInRow;

    public List<ToadsTileViewEditor> Tiles
    {
        get { return _tilesInRow; }
    }

    // Collects all ToadsTileViewEditors found in the children.
    private void Awake()
    {
        ToadsTileViewEditor[] list = GetComponentsInChildren<ToadsTileViewEditor>();
        _tilesInRow = new List<ToadsTileViewEditor>(list);
    }

    public void SetTileValue(int x, int value, int tileType)
    {
        _tilesInRow[x].SetValue(value, tileType);
    }

    public void SetTileValueEditor(int x, int value, int tileType)
    {
        _tilesInRow[x].SetValueEditor(value, tileType);
    }

    public void SetTileViewType(int x, int viewType)
    {
        _tilesInRow[x].SetViewType(viewType);
    }
}
