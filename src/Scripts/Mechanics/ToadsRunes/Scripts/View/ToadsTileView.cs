/*
 * Draws one game tile from three sprite renderers, one each for lily, lily glow and flower, and
 * raises a click event. SetGlowVisible keeps exactly one of the two lily renderers active. Unity
 * calls OnMouseUpAsButton when the mouse is released over the same collider it was pressed on, and
 * the event is raised only when it has subscribers.
 */
using System;

using UnityEngine;

public class ToadsTileView : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _lilySprite;
    [SerializeField]
    private SpriteRenderer _lilySpriteGlow;
    [SerializeField]
    private SpriteRenderer _flowerSprite;

    public event Action OnMouseUpAsClickCallback;

    public void SetLilySprite(Sprite val)
    {
        _lilySprite.sprite = val;
    }

    public void SetLilyGlowSprite(Sprite val)
    {
        _lilySpriteGlow.sprite = val;
    }


    public void SetFlowerSprite(Sprite flowerType)
    {
        _flowerSprite.sprite = flowerType;
    }

    public Vector2 GetTileWorldPosition()
    {
        return new Vector2(transform.position.x, transform.position.y);
    }

    public void SetGlowVisible(bool isVisible)
    {
        _lilySprite.gameObject.SetActive(!isVisible);
        _lilySpriteGlow.gameObject.SetActive(isVisible);
    }

    void OnMouseUpAsButton()
    {
        if (OnMouseUpAsClickCallback != null)
        {
            OnMouseUpAsClickCallback();
        }
    }
}
