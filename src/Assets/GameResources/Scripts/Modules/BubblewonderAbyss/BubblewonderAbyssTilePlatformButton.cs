using UnityEngine;
using System;
using pumpkin.display;
using pumpkin.events;

public class BubblewonderAbyssTilePlatformButton : BubblewonderAbyssTile
{
    // Public
    public Vector2 _hoopPosition;
    public Vector2 _bubblePostAnimAdjustment;

    // Private
    private bool _initialized;                                                      // Whether this tile has been initialized
    private BubblewonderAbyssDirection _direction;                                  // The direction the platform buttons shoots
    private BubblewonderAbyssButtonAnimationController _animationController;        // The controller that handles animations
    private BubblewonderAbyssHoopController _hoopController;                        // The animation controller for the hoop
    private ZoombiniController _zoombiniOnPlatform;                                 // Zoombini sitting on the platform
    private BubblewonderAbyssBubbleAnimationController _bubble;                     // The bubble this platform spawns to carry Zoombinis
    private DropTargetController _dropTarget;                                       // The Drop Target controller within this object
    private int _sortingLayerIndex;                                                 // The layer index this plates sits on (for layer calculations with the front plate & Zoombinis)

    /// <summary>
    /// Only components are looked up here. Layer setup waits for Start, so SetSortingLayerIndex
    /// must be called before then.
    /// </summary>
    protected void Awake()
    {
        _animationController = GetComponentInChildren<BubblewonderAbyssButtonAnimationController>();
        _dropTarget = GetComponent<DropTargetController>();
    }
    protected void Start()
    {
        _animationController._orderInLayer = _sortingLayerIndex;
        _animationController.UpdateLayerSorting();
        // Must be set before SpawnBubble, which reads _bubbleOffset from the hoop controller.
        _hoopController = GetComponentInChildren<BubblewonderAbyssHoopController>();
        _hoopController.SetSortingLayerIndex(_sortingLayerIndex);
        // Start runs after Awake, so _animationController is already assigned for the callback.
        _animationController.SetZoombiniPassedThroughHoopCallback(new EventDispatcher.EventCallback(this.ZoombiniPassedThroughHoop));
        SpawnBubble();
	}
	
	// Update is called once per frame
	protected void Update ()
    {
	
	}

    // Handles a Zoombini landing on this tile. This doesn't happen for the platform buttons
    public override void Triggered(ZoombiniBubble zb)
    {
    }

    // Called after the hoop drops to the correct location
    private void HoopInPosition()
    {
        // Launch sequence: LaunchZoombini shows the hoop, the hoop calls this, and the form
        // animation ends in ZoombiniLaunched.
        _animationController.PlayFormAnimation(_zoombiniOnPlatform, new Action(this.ZoombiniLaunched));
        _hoopController.ShowMask();
    }

    // Called after the platform & Zoombini finished launching off the screen
    private void ZoombiniLaunched()
    {
        _hoopController.Hide();
        _zoombiniOnPlatform.PlayAnimation(ZoombiniAnimations.DANGLE, true);
        _zoombiniOnPlatform.SetOrientation(Orient.RIGHT);
        // The current bubble goes to the controller before _bubble is replaced by SpawnBubble
        // below.
        BubblewonderAbyssController.ZoombiniLaunched(_zoombiniOnPlatform, _bubble);
        _bubble.transform.position += new Vector3(_bubblePostAnimAdjustment.x, _bubblePostAnimAdjustment.y, 0);
        // The launched bubble and its Zoombini share order 15, so they are drawn together.
        _bubble._orderInLayer = 15;
        _bubble.UpdateLayerSorting();
        _zoombiniOnPlatform.SetSortingOrder(15);
        // Clearing the platform, spawning a fresh bubble and re-enabling drops readies the tile
        // for the next Zoombini.
        _zoombiniOnPlatform = null;
        SpawnBubble();
        _dropTarget.DropEnabled = true;
    }
    
    // Instantiates a new bubble and sets it within this object
    private void SpawnBubble()
    {
        GameObject bubbleObj = BubblewonderAbyssController.SpawnBubblePrefab();
        _bubble = bubbleObj.GetComponent<BubblewonderAbyssBubbleAnimationController>();
        _bubble.transform.parent = this.transform;
        _bubble.transform.localPosition = _hoopController._bubbleOffset;
        _animationController.SetBubble(_bubble);
    }

    // Called when a Zoombini passes through the hoop while launching off the platform
    // This is called slightly early, so we can change its layer so the bubble spawns in front
    public void ZoombiniPassedThroughHoop(CEvent evt)
    {
        // Three below the plate's order, so the bubble and the Zoombini share an order beneath the
        // plate.
        int sortingLayerOrder = _sortingLayerIndex - 3;
        _bubble._sortingLayerName = TILE_SORTING_LAYER;
        _bubble._orderInLayer = sortingLayerOrder;
        _bubble.UpdateLayerSorting();
        _zoombiniOnPlatform.SetSortingLayer(TILE_SORTING_LAYER);
        _zoombiniOnPlatform.SetSortingOrder(sortingLayerOrder);
    }

    // Setter
    public void SetDirection(BubblewonderAbyssDirection direction)
    {
        // Down and Left only log an error. The hoop is still spawned and the direction still
        // stored.
        if (direction == BubblewonderAbyssDirection.Down || direction == BubblewonderAbyssDirection.Left) Debug.LogError("Direction not supported.");

        GameObject hoopObj = BubblewonderAbyssGrid.SpawnBubbleHoopObject(direction);
        hoopObj.transform.parent = this.transform;
        hoopObj.transform.localPosition = _hoopPosition;
        _direction = direction;
        _animationController.SetDirection(direction);
    }
    public void SetSortingLayerIndex(int index)
    {
        _sortingLayerIndex = index;
    }
    // Getter
    public BubblewonderAbyssDirection GetDirection()
    {
        return _direction;
    }

    // In the Abyss, a Zoombini lands on platform tile, dropping into the Drop Target Controller.
    // This handles that Zoombini and begins launching
    public void LaunchZoombini(ZoombiniController zc)
    {
        _zoombiniOnPlatform = zc;
        _hoopController.Show(new Action(this.HoopInPosition));
        _bubble.AssignZoombini(zc);
    }
}
