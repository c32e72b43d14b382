/*
 * Groups the column objects under one row and passes hide, random pick and indexed lookup on to
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MudballWallGridRow : MonoBehaviour
{

    #region Fields
    private List<MudballWallGridColumn> _columns;
    #endregion

    #region MonoBehaviors
    protected void Start()
    {
        _columns = new List<MudballWallGridColumn>();
        _columns.AddRange(GetComponentsInChildren<MudballWallGridColumn>());
    }
    #endregion

    #region Public Methods
    public void HideRow()
    {
        foreach (MudballWallGridColumn column in _columns)
        {
            column.HideColumn();
        }
    }

    /// <summary>
    /// This picks a random tile from this row. It might return null when picking a disabled one.
    /// </summary>
    public MudballWallTile GetRandomTile()
    {
        // Picks a column, then a tile, uniformly, so null comes back whenever the chosen tile is
        // already shown.
        int randomIndex1 = UnityEngine.Random.Range(0, _columns.Count);
        MudballWallGridColumn column = _columns[randomIndex1];
        return column.GetRandomTile();
    }

    public MudballWallTile GetTile(int columnIndex, int panelIndex)
    {
        // The child is chosen by panelIndex, and columnIndex then picks the tile within it.
        MudballWallGridColumn column = _columns[panelIndex];
        return column.GetTile(columnIndex);
    }
    #endregion
}
