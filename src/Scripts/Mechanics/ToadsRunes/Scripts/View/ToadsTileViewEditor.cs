/*
 * Shows one tile in the level editor as lily, flower, color or number layers and passes mouse
 * events on to editor tools. Awake binds the renderers and the text by child name, overriding the
 * serialized references, so those children must exist before any setter runs. SetValueEditor shows
 * a value for one grid kind (0 lily, 1 flower, 2 color) and hides the other layers first, while
 * SetValue draws without hiding anything. SwitchView then chooses which layers are visible.
 */
using System;

using UnityEngine;

public class ToadsTileViewEditor : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _lilySprite;
    [SerializeField]
    private SpriteRenderer _flowerSprite;
    [SerializeField]
    private SpriteRenderer _colorSprite;
    [SerializeField]
    private TextMesh _numberOverlay;

    private int _currentValue = -1;

    public event Action OnMouseDownCallback;
    public event Action OnMouseOverCallback;
    public event Action OnMouseUpAsClickCallback;
    
    private void Awake()
    {
        // When no child has the given name the field stays null, and DisableAll would then throw.
        _lilySprite = FindChildSpriteByName("LilySprite");
        _flowerSprite = FindChildSpriteByName("FlowerSprite");
        _colorSprite = FindChildSpriteByName("Color");
        // Takes the first TextMesh on this object or its children.
        _numberOverlay = GetComponentInChildren<TextMesh>();
    }

    private SpriteRenderer FindChildSpriteByName(string name)
    {
        SpriteRenderer[] children = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer child in children)
        {
            if (child.name == name)
            {
                return child;
            }
        }
        return null;
    }

    public void SetViewType(int viewType)
    {
        // The int is cast straight to ToadsTileEditorView; a value with no case leaves every layer
        // hidden.
        SwitchView((ToadsTileEditorView) viewType);
    }

    public void SwitchView(ToadsTileEditorView viewType)
    {
        DisableAll();
        switch (viewType)
        {
            case ToadsTileEditorView.Color:
                _colorSprite.gameObject.SetActive(true);
                break;
            case ToadsTileEditorView.Flower:
                _flowerSprite.gameObject.SetActive(true);
                break;
            case ToadsTileEditorView.Lily:
                _lilySprite.gameObject.SetActive(true);
                break;
            // GameView draws flower over lily as in play, without the color or number layers.
            case ToadsTileEditorView.GameView:
                _flowerSprite.gameObject.SetActive(true);
                _lilySprite.gameObject.SetActive(true);
                break;
            case ToadsTileEditorView.Number:
                _numberOverlay.gameObject.SetActive(true);
                break;
            case ToadsTileEditorView.None:
                break;
        }
    }

    private void DisableAll()
    {
        _lilySprite.gameObject.SetActive(false);
        _flowerSprite.gameObject.SetActive(false);
        _colorSprite.gameObject.SetActive(false);
        _numberOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// The text is set before DisableAll, so the number is kept but hidden until SwitchView selects
    /// Number. Types 0 and 1 reset the tint to white first. A negative value shows nothing, and a
    /// tileType outside 0..2 leaves all layers hidden.
    /// </summary>
    public void SetValueEditor(int value, int tileType)
    {
        _currentValue = value;
        _numberOverlay.text = _currentValue.ToString();
        DisableAll();
        if (tileType == 0)
        {
            SetFlowerColorEditor(-1);
            SetLilySprite(_currentValue);
        }
        if (tileType == 1)
        {
            SetFlowerColorEditor(-1);
            SetFlowerSprite(_currentValue);
        }
        if (tileType == 2)
        {
            SetFlowerColorEditor(_currentValue);
        }
    }

    /// <summary>
    /// Hides nothing first and, for lily and flower, leaves the tint as it was, so calls for
    /// different kinds stack on one tile.
    /// </summary>
    public void SetValue(int value, int tileType)
    {
        if (tileType == 0)
        { 
            SetLilySprite(value);
        }
        if (tileType == 1)
        {
            SetFlowerSprite(value);
        }
        if (tileType == 2)
        {
            SetFlowerColor(value);
        }
    }

    private void SetLilySprite(int val)
    {
        if (val < 0)
            return;
        _lilySprite.gameObject.SetActive(true);
        _lilySprite.sprite = ToadsTileGridViewEditor.GetLilySprite(val);
    }

    private void SetFlowerSprite(int val)
    {
        if (val < 0)
            return;

        _flowerSprite.gameObject.SetActive(true);
        _flowerSprite.sprite = ToadsTileGridViewEditor.GetFlowerSprite(val,val);
    }

    /// <summary>
    /// A negative value only resets the flower tint; the color renderer is not touched here.
    /// </summary>
    private void SetFlowerColor(int val)
    {
        if (val < 0)
        {
            _flowerSprite.color = Color.white;
            return;
        }
        _flowerSprite.gameObject.SetActive(true);
        _flowerSprite.color = ToadsTileGridViewEditor.GetFlowerColor(val);
    }

    /// <summary>
    /// Tints the flower and the color swatch alike; a negative value resets both to white without
    /// changing which layers are visible.
    /// </summary>
    private void SetFlowerColorEditor(int val)
    {
        if (val < 0)
        {
            _flowerSprite.color = Color.white;
            _colorSprite.color = Color.white;
            return;
        }
        _flowerSprite.gameObject.SetActive(true);
        _colorSprite.gameObject.SetActive(true);
        _flowerSprite.color = ToadsTileGridViewEditor.GetFlowerColor(val);
        _colorSprite.color = _flowerSprite.color;
    }

    void OnMouseDown()
    {
        if (OnMouseDownCallback != null)
        {
            OnMouseDownCallback();
        }
    }

    /// <summary>
    /// Unity does not send this message; it is reached only through OnMouseUpAsButton.
    /// </summary>
    void OnMouseUpAsClick()
    {
        if (OnMouseUpAsClickCallback != null)
        {
            OnMouseUpAsClickCallback();
        }
    }

    void OnMouseUpAsButton()
    {
        OnMouseUpAsClick();
    }

    void OnMouseOver()
    {
        if (OnMouseOverCallback != null)
        {
            OnMouseOverCallback();
        }
    }
}
