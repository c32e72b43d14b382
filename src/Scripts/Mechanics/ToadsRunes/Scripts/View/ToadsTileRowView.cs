/*
 * Holds one row of ToadsTileView components assigned in the inspector and forwards each column's
 * sprite and position requests to the tile at index x; an out-of-range x throws from the list
 * indexer.
 */
using System.Collections.Generic;

using UnityEngine;

public class ToadsTileRowView : MonoBehaviour
{
    [SerializeField]
    private List<ToadsTileView> _tilesInRow;

    public List<ToadsTileView> Tiles
    {
        get { return _tilesInRow; }
    }

    public void SetLily(int x, Sprite sprite)
    {
        Tiles[x].SetLilySprite(sprite);
    }

    public void SetLilyGlow(int x, Sprite sprite)
    {
        Tiles[x].SetLilyGlowSprite(sprite);
    }

    public void SetFlower(int x, Sprite sprite)
    {
        Tiles[x].SetFlowerSprite(sprite);
    }

    public Vector2 GetTileWorldPosiiton(int x)
    {
        return Tiles[x].GetTileWorldPosition();
    }

    public void SetTileValueEditor(int x, int value, int tileType)
    {
    }

    public void SetTileViewType(int x, int viewType)
    {
    }
}
