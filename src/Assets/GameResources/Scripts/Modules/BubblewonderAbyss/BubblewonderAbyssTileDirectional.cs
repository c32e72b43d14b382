/*
 * A maze tile that redirects Zoombini bubbles along one of several arrows, each added with
 * AddDirection as a child sprite. When triggered, it sends the bubble to the neighbouring tile in
 * the active direction. Unless a switch controls it, it then advances the active arrow to the next
 * one in insertion order and plays a random sound. An optional Zoombini filter lets bubbles whose
 * trait value does not match pass straight through in their own direction. SetColor marks the tile
 * as switch controlled, after which only outside ToggleDirection calls change its direction.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using System;

public class BubblewonderAbyssTileDirectional : BubblewonderAbyssTile
{
    private const string DIRECTIONAL_CHANGE_SOUND_1 = "swf/BubblewonderAbyss/audio/MAZdiverter1";
    private const string DIRECTIONAL_CHANGE_SOUND_2 = "swf/BubblewonderAbyss/audio/MAZdiverter2";
    private const string DIRECTIONAL_CHANGE_SOUND_3 = "swf/BubblewonderAbyss/audio/MAZdiverter3";

    /// <summary>
    /// Pairs each direction with its arrow's renderer so the arrow sprite can be swapped when the
    /// active direction changes.
    /// </summary>
    private struct Direction
    {
        public BubblewonderAbyssDirection arrowDirection;
        public SpriteRenderer renderer;
    }

    private List<Direction> _directions;
    private BubblewonderAbyssDirection _activeDirection;
    /// <summary>
    /// Stays None until SetColor. SetActiveDirection draws the active arrow in this color and every
    /// other arrow as Inactive.
    /// </summary>
    private BubblewonderAbyssColors _color = BubblewonderAbyssColors.None;

    private int _zoombiniTraitValue;
    /// <summary>
    /// While NONE, every bubble follows the active arrow; AddZoombiniFilter sets the attribute and
    /// the trait value that must match.
    /// </summary>
    private ZoombiniAttributes _zoombiniAttributeFilter = ZoombiniAttributes.NONE;
    private string ZOOMBINI_BODY_PART_SORTING_LAYER = "Midground";

    private bool _switchControlled = false;

    private readonly string[] _sounds = { DIRECTIONAL_CHANGE_SOUND_1, DIRECTIONAL_CHANGE_SOUND_2, DIRECTIONAL_CHANGE_SOUND_3 };

	public override void Triggered (ZoombiniBubble zb)
	{
        if (_zoombiniAttributeFilter != ZoombiniAttributes.NONE)
        {
            int currentTraitValue = zb.zc.Data.GetTraitValue(_zoombiniAttributeFilter);
            // A mismatched bubble keeps its direction and moves one tile onward. The tile still
            // toggles when not switch controlled, so passing bubbles change the route for later
            // ones.
            if (currentTraitValue != _zoombiniTraitValue)
            {
                BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(this.Coordinates, zb.direction);
                zb.destination = nextTile.Coordinates;
                if (!_switchControlled)
                {
                    ToggleDirection();
                }
                return;
            }
        }

        BubblewonderAbyssTile tile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(this.Coordinates, _activeDirection);
        zb.destination = tile.Coordinates;
        zb.direction = _activeDirection;

        if (!_switchControlled)
        {
            ToggleDirection();
        }
	}

    public void AddDirection(BubblewonderAbyssDirection direction, bool setActiveDirection = false)
    {
        // Each arrow is a new child placed at the tile's local origin, so all arrows overlap and
        // only their sprites tell them apart.
        GameObject arrowObject = new GameObject(direction.ToString());
        SpriteRenderer renderer = arrowObject.AddComponent<SpriteRenderer>();
        renderer.sortingLayerName = TILE_SORTING_LAYER;
        Sprite sprite = BubblewonderAbyssGrid.GetArrowSprite(BubblewonderAbyssColors.None, direction);
        renderer.sprite = sprite;
        arrowObject.transform.parent = this.gameObject.transform;
        arrowObject.transform.localPosition = Vector3.zero;

        // The list is created on the first AddDirection. SetActiveDirection and ToggleDirection
        // iterate it, so at least one direction must be added before either runs.
        if (_directions == null)
        {
            _directions = new List<Direction>();
        }
        Direction arrow = new Direction();
        arrow.arrowDirection = direction;
        arrow.renderer = renderer;
        _directions.Add(arrow);
        if (setActiveDirection)
        {
            SetActiveDirection(direction);
        }
    }

    public override void AddZoombiniFilter(ZoombiniAttributes attribute, int traitValue)
    {
        // Adds a body-part image to the tile itself, showing which trait value the filter lets
        // follow the arrows.
        SpriteRenderer newRenderer = this.gameObject.AddComponent<SpriteRenderer>();
        this.gameObject.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        this.gameObject.GetComponent<Renderer>().sortingOrder = 1;
        newRenderer.sortingLayerName = ZOOMBINI_BODY_PART_SORTING_LAYER;
        newRenderer.sprite = BubblewonderAbyssGrid.GetZoombiniBodyImage(attribute, traitValue);
        _zoombiniAttributeFilter = attribute;
        _zoombiniTraitValue = traitValue;
    }


    public void SetColor(BubblewonderAbyssColors color)
    {
        _color = color;
        SetActiveDirection(_activeDirection);
        // From here on, Triggered no longer toggles this tile; only outside callers such as a
        // switch tile do.
        _switchControlled = true;
    }

    public void SetActiveDirection(BubblewonderAbyssDirection newActiveDirection)
    {
        _activeDirection = newActiveDirection;
        foreach (Direction arrow in _directions)
        {
            SpriteRenderer renderer = arrow.renderer;
            BubblewonderAbyssColors arrowColor = BubblewonderAbyssColors.Inactive;
            if (arrow.arrowDirection == _activeDirection) arrowColor = _color;
            renderer.sprite = BubblewonderAbyssGrid.GetArrowSprite(arrowColor, arrow.arrowDirection);
        }
    }
	
	public void ToggleDirection()
    {
        // With fewer than two arrows there is nothing to cycle, so no change and no sound.
        if (_directions.Count < 2) return;

        // Finds the active arrow's position in insertion order and steps to the next one, wrapping
        // around. With Up, Right, Down and Right active: (1 + 1) % 3 = 2 gives Down, and from Down
        // (2 + 1) % 3 = 0 gives Up.
        int activeIndex = 0; 
        foreach (Direction direction in _directions)
        {
            if (direction.arrowDirection == _activeDirection) break;
            activeIndex ++;
        }
        activeIndex = (activeIndex + 1) % _directions.Count;
        Direction newActive = _directions[activeIndex];
        SetActiveDirection(newActive.arrowDirection);
        // The integer Random.Range excludes its maximum, so each of the three sounds has an equal
        // chance.
        int soundIndex = UnityEngine.Random.Range(0, _sounds.Length);
        string sound = _sounds[soundIndex];
        SecondaryAudioController.PlayResource(sound, null);
    }
}
