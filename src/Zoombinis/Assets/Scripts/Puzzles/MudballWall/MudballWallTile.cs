/*
 * Holds one wall tile's image, along with the color, shape, fill color, dot value, hatch and hit
 * flag that the grid assigns and the controller reads when a mudball lands.
 */
using UnityEngine;
using UnityEngine.UI;

public class MudballWallTile : MonoBehaviour
{
    #region Properties
    /// <summary>
    /// Visibility doubles as a taken marker: random picks return only tiles whose image is hidden.
    /// </summary>
    public bool ImageEnabled 
    { 
        get
        {
            return _image.enabled;
        }
        
        set
        {
            _image.enabled = value;
        }
    }
    #endregion

    #region Constants
    public const int INVALID_VALUE = -1;
    public const int ONE_VALUE = 1;
    public const int TWO_VALUE = 2;
    public const int THREE_VALUE = 3;
    #endregion

    #region Fields
    /// <summary>
    /// Dot count set by SetValue; tiles never given dots stay at zero and launch nobody.
    /// </summary>
    public int _value;
    /// <summary>
    /// Set on the first scoring hit, so later hits on this tile launch no one.
    /// </summary>
    public bool _hit;
    public MudballWallColors _color;
    public MudballWallShapes _shape;
    public MudballWallColors _fillColor;
    public UnityEngine.UI.Image _image;
    /// <summary>
    /// Hatch index derived from grid position, used for this tile's boulder launches.
    /// </summary>
    public int _hatch;
    #endregion

    #region MonoBehavior
    protected void Start()
    {
        _image = GetComponent<Image>();
        _color = MudballWallColors.None;
        _shape = MudballWallShapes.None;
        _fillColor = MudballWallColors.None;
    }
    #endregion

    #region Public Methods
    public void SetImage(Sprite sprite)
    {
        _image.enabled = true;
        _image.sprite = sprite;
        // Sizes the rect to the sprite's pixel rect, so large and small sprites each show at their
        // own size.
        _image.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
    }

    public void SetValue(int value)
    {
        _value = value;
    }

    public void SetTile(MudballAttributes attribute, int value)
    {
        // Any other attribute, such as Invalid, leaves the tile unchanged.
        switch (attribute)
        {
            case MudballAttributes.Color:
                _color = (MudballWallColors)value;
                break;
            case MudballAttributes.Shape:
                _shape = (MudballWallShapes)value;
                break;
            case MudballAttributes.FillColor:
                _fillColor = (MudballWallColors)value;
                break;
        }
    }
    #endregion
}
