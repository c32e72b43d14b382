/*
 * A vortex tile whose idle animation loops from its first Update. A bubble landing on it is marked
 * complete, the bubble and its Zoombini both drop to sorting order 4, and the controller is told
 * the Zoombini fell into the void.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

public class BubblewonderAbyssTileVoid : BubblewonderAbyssTile
{
    private bool _initialized;
    private GameObject _vortexObject;
    private SortedEntityAnimationController _animationController;


    protected void Awake()
    {
        _vortexObject = BubblewonderAbyssGrid.SpawnDropVortexObject();
        Vector3 position = _vortexObject.transform.position;
        _vortexObject.transform.parent = this.transform;
        _vortexObject.transform.localPosition = new Vector3(position.x, position.y, position.z);
        _animationController = _vortexObject.GetComponent<SortedEntityAnimationController>();
    }
    protected void Start() { }

    // Update is called once per frame
    protected void Update()
    {
        if (!_initialized)
        {
            _initialized = true;
            _animationController.GoToAndPlay("idle", "idle_end", true);
        }
    }

    // Handles a Zoombini landing on this tile.
    public override void Triggered(ZoombiniBubble zb)
    {
        zb.complete = true;
        // Bubble and Zoombini take the same order so they draw together as they fall.
        zb.bubble._orderInLayer = 4;
        zb.bubble.UpdateLayerSorting();
        zb.zc.SetSortingOrder(4);
        BubblewonderAbyssController.ZoombiniFellIntoVoid(zb);
    }
}
