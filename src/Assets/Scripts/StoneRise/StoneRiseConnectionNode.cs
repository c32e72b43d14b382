/*
 * Holds an optional Zoombini on a grid node and powers the node's tile only when the parent is
 * active and a Zoombini is assigned. TraverseNode decides the power state and then recurses into
 * the children. A change in power updates the shared powered-tile count and plays a sound.
 */
using UnityEngine;

public class StoneRiseConnectionNode : StoneRiseNode {

    protected ZoombiniController _zc;

    public StoneRiseConnectionNode(Vector2 gridPosition) : base(gridPosition) {
        _tile.PlayEmptyAnimation();
    }

    public bool HasZoombini
    {
        get { return _zc != null; }
    }

    public ZoombiniController Zoombini
    {
        get { return _zc; }
    }

    /// <summary>
    /// Children are traversed in every branch, so the whole subtree is re-evaluated whether or not
    /// this node is powered.
    /// </summary>
    public override void TraverseNode() {
        bool active = ParentActive();
        if (!active) {
            DeactivateTile();
            TraverseChildren();
            return;
        }

        if (_zc != null) {
            ActivateTile();
        } else {
            DeactivateTile();
        }

        TraverseChildren();
    }

    private void ActivateTile() {
        _tile.ActivateContainerTile();
        _tile.ActivateConnections();
        // The _powered guard means activating an already powered tile again leaves the shared
        // count and sound untouched.
        if (!_powered) {
            _powered = true;
            StoneRiseController.AdjustPoweredTileCount(1);
            StoneRiseController.PlayPowerOnSound();
        }
    }

    private void DeactivateTile() {
        _tile.DeactivateContainerTile(_zc);
        _tile.DeactivateConnections();
        if (_powered) {
            _powered = false;
            StoneRiseController.AdjustPoweredTileCount(-1);
            StoneRiseController.PlayPoweredOffSound();
        }
    }

    /// <summary>
    /// Assigning or removing a Zoombini does not repaint the tile; the change appears on the next
    /// TraverseNode.
    /// </summary>
    public void AssignZoombini(ZoombiniController zc) {
        _zc = zc;
    }

    public void RemoveZoombini() {
        _zc = null;
    }

    /// <summary>
    /// Returns -1 when no Zoombini is assigned or the symbol maps to NONE.
    /// </summary>
    public int GetZoombiniTraitValue(StoneRiseSymbols symbol) {
        ZoombiniAttributes attribute = StoneRiseController.GetZoombiniAttributeFromSymbol(symbol);
        if (_zc != null && attribute != ZoombiniAttributes.NONE) {
            return _zc.Data.GetTraitValue(attribute);
        } else {
            return -1;
        }        
    }

}
