/*
 * A colored switch tile. When a bubble lands, it toggles every linked directional tile, releases
 * every linked stasis tile, sends the bubble on in its own direction, and plays a sound. Targets
 * are linked with AddTargetTile. Its animation runs activate, then deactivate, then stops on the
 * neutral frame, each step started from the previous clip's completion callback. Nothing shows
 * until SetColor gives a color, which the next Update picks up.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;

public class BubblewonderAbyssTileSwitch : BubblewonderAbyssTile
{
    private const string SWITCH_SOUND = "swf/BubblewonderAbyss/audio/MAZsizzleDiverter";

    private bool _initialized;
    private GameObject _switchObject;
    private SortedEntityAnimationController _animationController;

    /// <summary>
    /// Values are cast to int to index _clipLabels, so their order must match that array.
    /// </summary>
    private enum AnimationClips
    {
        Neutral,
        Activate,
        Active,
        Deactivate
    }
    /// <summary>
    /// Indexed by the switch color cast to int, and combined with a clip label to form names such
    /// as green_neutral.
    /// </summary>
    private string[] _colorNames = { "green", "yellow", "red", "purple" };
    private string[] _clipLabels = { "neutral", "activate", "active", "deactivate" };

    private BubblewonderAbyssColors _switchColor;
    private List<BubblewonderAbyssTile> _directionalTiles;

    protected void Awake()
    {
        _switchObject = BubblewonderAbyssGrid.SpawnDropSwitchObject();
        Vector3 position = _switchObject.transform.position;
        _switchObject.transform.parent = this.transform;
        _switchObject.transform.localPosition = new Vector3(position.x, position.y, position.z);
        _animationController = _switchObject.GetComponent<SortedEntityAnimationController>();
    }

    // Called every frame
    protected void Update()
    {
        if (!_initialized && _switchColor != BubblewonderAbyssColors.None)
        {
            _initialized = true;
            PlayNeutralAnimation();
        }
    }

    private void PlayActiveateAnimation()
    {
        string clip = _colorNames[(int)_switchColor];
        string action = _clipLabels[(int)AnimationClips.Activate];
        // The label joins color and action; for example, index 2 gives "red_activate", played
        // through to "red_activate_end".
        string label = clip + "_" + action;
        _animationController.GoToAndPlay(label, label + "_end", false, PlayDeactivateAnimation);
    }

    private void PlayDeactivateAnimation()
    {
        string clip = _colorNames[(int)_switchColor];
        string action = _clipLabels[(int)AnimationClips.Deactivate];
        string label = clip + "_" + action;
        _animationController.GoToAndPlay(label, label + "_end", false, PlayNeutralAnimation);
    }

    private void PlayNeutralAnimation()
    {
        string clip = _colorNames[(int)_switchColor];
        string action = _clipLabels[(int)AnimationClips.Neutral];
        _animationController.GoToAndStop(clip + "_" + action);
    }

    // Handles a Zoombini landing on this tile.
    public override void Triggered(ZoombiniBubble zb)
    {
        // Linked tiles of any other type are skipped. A directional tile toggles here even when
        // switch controlled, because ToggleDirection does not check that flag.
        foreach (BubblewonderAbyssTile tile in _directionalTiles)
        {
            BubblewonderAbyssTileDirectional directional = tile as BubblewonderAbyssTileDirectional;
            if (directional != null)
            {
                directional.ToggleDirection();
            }
            else
            {
                BubblewonderAbyssTileStasis stasis = tile as BubblewonderAbyssTileStasis;
                if (stasis != null)
                {
                    stasis.Release();
                }
            }

        }
        // The bubble keeps its own direction and simply moves one tile onward.
        BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, zb.direction);
        zb.destination = nextTile.Coordinates;

        PlayActiveateAnimation();
        SecondaryAudioController.PlayResource(SWITCH_SOUND, null);
    }
	
    public void SetColor(BubblewonderAbyssColors color)
    {
        // None and Inactive are rejected and the previous color is kept; if it is still None,
        // Update never starts the animation.
        if (color == BubblewonderAbyssColors.None || color == BubblewonderAbyssColors.Inactive)
        {
            Debug.LogError("Invalid color selection, not setting any color animation");
            return;
        }
        _switchColor = color;
    }
    public BubblewonderAbyssColors GetColor()
    {
        return _switchColor;
    }

    /// <summary>
    /// Target Directional tiles that this tile should affect when a Zoombini bubble lands on this tile
    /// </summary>
    /// <param name="directionalTile"></param>
    public void AddTargetTile(BubblewonderAbyssTile directionalTile)
    {
        // The list is created on the first added target.
        if (_directionalTiles == null)
        {
            _directionalTiles = new List<BubblewonderAbyssTile>();
        }
        _directionalTiles.Add(directionalTile);
    }

    public List<BubblewonderAbyssTile> GetTargetTiles()
    {
        return _directionalTiles;
    }
}
