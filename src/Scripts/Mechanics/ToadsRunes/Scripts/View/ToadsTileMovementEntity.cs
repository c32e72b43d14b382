/*
 * Shows one toad or crab: the movie clip on the child object displays the body part that matches
 * TileType, refreshed on every enter-frame and change event. The movement controller drives the
 * jumps. MoveTo records the destination's move number in the visit dictionary and restarts the
 * timer and the jump animation. UpdatePosition then interpolates along the animation curve each
 * frame and fires the arrival callback once the curve reaches 1. ReadyToMove and ResetMoveTime set
 * the pace, and subclasses override the animation hooks and HitRight/HitBottom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToadsTileMovementEntity : EntityAnimationController
{
    public enum CrabGridType
    {
        NONE = 0,
        LILY = 1,
        FLOWER = 2,
        COLOR = 3
    }

    public enum EntityType
    {
        TOAD,
        CRAB,
    }

    /// <summary>
    /// Absolute Time.time after which ReadyToMove becomes true; set by ResetMoveTime.
    /// </summary>
    public float _nextMoveTime = 0.0f;
    /// <summary>
    /// Indexed by (int)ToadsTileType in EnableToadPart, so this order has to match that enum.
    /// </summary>
    protected string[] _partNames = new string[] 
    { 
        "lily1",
        "lily2",
        "lily3",
        "lily4",
        "diamond",
        "flower",
        "cross",
        "blue",
        "yellow",
        "aqua",
        "pink",
        "red"
    };

    public MathfEx.IntVector2 _currentTile;
    public EntityType _entityType;
    public CrabGridType _crabGridType;
    public JumpDirection _fromDirection = JumpDirection.LEFT;
    /// <summary>
    /// Maps each tile to the move number at which it was last entered, not to a visit count; the
    /// controller scores neighbours from it.
    /// </summary>
    public Dictionary<MathfEx.IntVector2,int> _previousLocationVisits = new Dictionary<MathfEx.IntVector2, int>();
    public bool _isNavigatingGrid = true;

    private float _animationStartTime = 0.0f;
    /// <summary>
    /// Incremented by every MoveTo and not reset by ResetTileMoveCounts, so later entries always
    /// carry larger numbers.
    /// </summary>
    private int _moveCount = 0;
    private System.Action _movementCallback;
    protected Vector3 _worldStartPoint;
    private Vector2 _toWorldPosition = Vector2.zero;
    private Vector3 _fromWorldPosition = Vector3.zero;
    public ToadsTileType _tileType;
    public float _animationPlaybackSpeed = 1.0f;
    public float _animationLoopSpeed = 1.0f;
    public AnimationCurve _animationCurve;
    public GameObject _zmbLandingPointRight;
    public GameObject _zmbLandingPointUp;
    public GameObject _zmbLandingPointDown;
    public GameObject _zmbJumpOffPoint;
    public ZoombiniController _ridingZoombini;
    protected bool _draggable = true;
    public bool Draggable
    {
        get { return _draggable; }
        set { _draggable = value; }
    }

    public int TimesUsed
    {
        get; set;
    }

    public AnimationCurve EntityAnimationCurve
    {
        get { return _animationCurve; }
    }

    public float AnimationPlaybackSpeed
    {
        get { return _animationPlaybackSpeed; }
    }

    public float AnimationLoopSpeed
    {
        get { return _animationLoopSpeed; }
    }

    public ToadsTileType TileType
    {
        get { return _tileType; }
        set { _tileType = value; }
    }

    public bool ReadyToMove
    {
        get { return Time.time > _nextMoveTime; }
    }

    /// <summary>
    /// Elapsed jump time divided by the playback speed, passed through the curve; with speed 0.5, a
    /// curve that reaches 1 at time 1 finishes after 0.5 s. UpdatePosition treats 1 or more as
    /// arrival, so the curve must reach 1 or the callback never fires.
    /// </summary>
    public float SampleAnimationSpeed
    {
        get { return EntityAnimationCurve.Evaluate ((Time.time - _animationStartTime) / _animationPlaybackSpeed);}
    }

    [SerializeField]
    private GameObject _childObject;
    public string _sortingLayerName;
	public int _orderInLayer;
	
    /// <summary>
    /// Looks the clip up on every access; if the child lacks a MovieClipBehaviour or its clip, the
    /// error is logged, this component is destroyed and null is returned.
    /// </summary>
    public override pumpkin.display.MovieClip Clip
    {
        get
        {
            MovieClipBehaviour mcb = _childObject.GetComponent<MovieClipBehaviour>();
            if (mcb != null && mcb.movieClip != null)
            {
                _clip = mcb.movieClip;
            }
            else
            {
                Debug.LogError("Unable to find MovieClipBehaviour on GameObject " + _childObject.name + ". Removing this component.");
                Destroy(this);
                return null;
            }

            return _clip;
        }
    }

    public void OnEnterFrame(pumpkin.events.CEvent e)
    {
        UpdateToadParts();
    }

    public virtual void PlayRightAnimation() { }
    public virtual void PlayUpAnimation() { }
    public virtual void PlayDownAnimation() { }

    /// <summary>
    /// The same part refresh is subscribed to both frame and change events, and then only the part
    /// for the serialized tile type is shown.
    /// </summary>
    protected override void Start()
    {
        _worldStartPoint = transform.position;
        Clip.addEventListener(pumpkin.events.CEvent.ENTER_FRAME, OnEnterFrame);
        Clip.addEventListener(pumpkin.events.CEvent.CHANGED, OnEnterFrame);

        DisableAllToadParts();
        EnableToadPart(_tileType);
        UpdateLayerSorting();
        base.Start();
    }

    protected override void OnDestroy()
    {
        Clip.removeEventListener(pumpkin.events.CEvent.ENTER_FRAME, OnEnterFrame);
        Clip.removeEventListener(pumpkin.events.CEvent.CHANGED, OnEnterFrame);
        base.OnDestroy();
    }

    /// <summary>
    /// Parts sit under a child named "body" when the clip has one, and directly under the clip
    /// otherwise; returns null when the part is absent.
    /// </summary>
    private pumpkin.display.DisplayObject GetObjectByName(string partName)
    {
        pumpkin.display.DisplayObject partObject = Clip.getChildByName("body");
        if (partObject == null)
        {
            partObject = Clip.getChildByName(partName);
        }
        else
        {
            partObject = partObject.getChildByName(partName);
        }
        return partObject;
    }

    /// <summary>
    /// Hides every part first, so at most one stays visible; because it runs on each clip frame, a
    /// TileType change such as a crab taking a tile shows up within a frame.
    /// </summary>
    protected void UpdateToadParts()
    {
        DisableAllToadParts();
        if (_tileType != ToadsTileType.NONE)
        {
            EnableToadPart(_tileType);
        }
    }

    /// <summary>
    /// Makes the start and target equal, so UpdatePosition holds the entity in place until the
    /// first MoveTo.
    /// </summary>
    public void SetInitialWorldPosition()
    {
        _fromWorldPosition = transform.position;
        _toWorldPosition = _fromWorldPosition;
    }

    public void DisableAllToadParts()
    {
        for (int i = 0; i < _partNames.Length; ++i)
        {
            pumpkin.display.DisplayObject partObject = GetObjectByName(_partNames[i]);
            if (partObject != null)
            {
                partObject.visible = false;
            }
        }
    }

    /// <summary>
    /// Also stores the type; it does not hide the other parts.
    /// </summary>
    public void EnableToadPart(ToadsTileType partName)
    {
        _tileType = partName;
        pumpkin.display.DisplayObject onPartObject = GetObjectByName(_partNames[(int)partName]);
        if (onPartObject != null)
        {
            onPartObject.visible = true;
        }
    }

    public void UpdateLayerSorting()
    {
		_childObject.GetComponent<Renderer>().sortingLayerName = _sortingLayerName;
		_childObject.GetComponent<Renderer>().sortingOrder = _orderInLayer;
    }

    /// <summary>
    /// When called through the tile overload, _currentTile already holds the destination, so the
    /// visit is recorded for the tile being entered. The callback is stored last and replaces any
    /// pending one.
    /// </summary>
    public void MoveTo(Vector3 worldPosition, JumpDirection jumpDirection, Action callback = null)
    {
        _moveCount++;
        UpdateLocationVisits(_currentTile, _moveCount);
        _fromWorldPosition = transform.position;
        _toWorldPosition = worldPosition;
        _animationStartTime = Time.time;
        ResetMoveTime();
        JumpTo(jumpDirection);
        _movementCallback = callback;
    }

    public void MoveTo(MathfEx.IntVector2 tile, JumpDirection jumpDirection, Action callback = null)
    {
        _currentTile = tile;
        MoveTo(ToadsController.GetTileWorldPosition(tile), jumpDirection, callback);
    }

    /// <summary>
    /// LEFT mirrors the sprite with a negative x scale and reuses the right-facing animation and
    /// landing point; a riding zoombini is moved to the landing point before the animation starts.
    /// </summary>
    public void JumpTo(JumpDirection jumpDirection)
    {
        switch (jumpDirection)
        {
            case JumpDirection.LEFT:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointRight.transform.position;
                }
                transform.localScale = new Vector3(-1,1,1);
                PlayRightAnimation();
                break;
            case JumpDirection.RIGHT:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointRight.transform.position;
                }
                transform.localScale = new Vector3(1,1,1);
                PlayRightAnimation();
                break;
            case JumpDirection.UP:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointUp.transform.position;
                }
                transform.localScale = new Vector3(1,1,1);
                PlayUpAnimation();
                break;
            case JumpDirection.DOWN:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointDown.transform.position;
                }
                transform.localScale = new Vector3(1,1,1);
                PlayDownAnimation();
                break;
        }
    }

    public int GetTileMoveCount()
    {
        return GetTileMoveCount(_currentTile);
    }

    /// <summary>
    /// Returns 0 for tiles not entered since the last reset.
    /// </summary>
    public int GetTileMoveCount(MathfEx.IntVector2 tileLocation)
    {
        if (_previousLocationVisits.ContainsKey(tileLocation))
        {
            return _previousLocationVisits[tileLocation];
        }

        return 0;
    }

    /// <summary>
    /// Clears the record but not _moveCount, so moves go on numbering upward.
    /// </summary>
    public void ResetTileMoveCounts()
    {
        _previousLocationVisits = new Dictionary<MathfEx.IntVector2, int>();
    }

    /// <summary>
    /// Zeroes one entry, and only if it exists, so that tile scores as unvisited.
    /// </summary>
    public void ResetTileMoveCounts(MathfEx.IntVector2 loc)
    {
        if (_previousLocationVisits.ContainsKey(loc))
        {
            _previousLocationVisits[loc] = 0;
        }
    }

    /// <summary>
    /// The next move falls within ±25% of one loop interval; for example, AnimationLoopSpeed 2
    /// gives 1.5 to 2.5 s from now.
    /// </summary>
    public void ResetMoveTime()
    {
        _nextMoveTime = Time.time + (1.0f * AnimationLoopSpeed) + UnityEngine.Random.Range(AnimationLoopSpeed * -.25f, AnimationLoopSpeed  * .25f);	
    }

    public void UpdatePosition()
    {
        // Vector3.Lerp clamps t to 0..1, so curve values above 1 hold the entity on the target.
        transform.position = Vector3.Lerp(_fromWorldPosition, _toWorldPosition, SampleAnimationSpeed);
        if (SampleAnimationSpeed >= 1.0f && _movementCallback != null)
        {
            // Cleared before the call, so a callback that starts another MoveTo keeps its new
            // callback, and this one cannot fire again on later frames.
            Action cb = _movementCallback;
            _movementCallback = null;
            cb();
        }

        base.Update();
    }

    // Used to signify the toad has fallen off the edge of the board and is flying to the right
    public virtual bool HitRight() { return false; }
    // Used to signify the toad has fallen off the edge and is swimming down
    public virtual bool HitBottom() { return false; }

    /// <summary>
    /// Overwrites any earlier number with the latest move, so a revisited tile scores as recently
    /// visited.
    /// </summary>
    private void UpdateLocationVisits(MathfEx.IntVector2 tile, int moveNumber)
    {
        if (_previousLocationVisits.ContainsKey(tile))
        {
            _previousLocationVisits[tile] = moveNumber;
        }
        else
        {
            _previousLocationVisits.Add(tile, moveNumber);
        }
    }
}
