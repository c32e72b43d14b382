/*
 * Drop target for mirror shards that forwards each added or removed shard to its owning
 * collection. Its sibling index in the scene hierarchy is passed as the insertion position, so
 * target order among siblings decides shard order. Changing DropEnabled also shows or hides the
 * target's GameObject.
 */
using UnityEngine;

public class MirrorDropTarget : DropTargetController {

    private MirrorDropTargetCollection _parentController = null;

    public MirrorDropTarget() {}

    public MirrorDropTargetController.DropTargetSide DropTargetSide {
        get {
            return _parentController.DropTargetSide;
        }
    }

    override public bool DropEnabled {
        get {
            return base.DropEnabled;
        }
        set{
            gameObject.SetActive(value);
            base.DropEnabled = value;
        }
    }

    public void SetParentController(MirrorDropTargetCollection parentController) {
        _parentController = parentController;
    }

    public void AddShard(MirrorShard shard) {
        // The sibling index becomes the insertion index in the side controller's shard list, so a
        // target at sibling index 0 puts its shard at the bottom of the stack.
        _parentController.AddShard(shard, transform.GetSiblingIndex());
    }

    public void RemoveShard(MirrorShard shard) {
        _parentController.RemoveShard(shard);
    }
}
