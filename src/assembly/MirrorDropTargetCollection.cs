/*
 * Groups the drop targets for one layout and relays their shard events to the side controller.
 * Start gives each target a back reference to this collection, and the side controller supplies
 * its own reference through SetParentController. AddShard and RemoveShard need both links in
 * place. SetEnabled stores a flag that gates the visual toggles. DistributeShards moves shards
 * onto the targets' positions.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorDropTargetCollection : MonoBehaviour {

    [SerializeField]
    private List<MirrorDropTarget> _dropTargetControllers;
	/// <summary>
	/// While false, TurnOnTargetsVisual and TurnOffTargetsVisual return without touching any
	/// target, so only the enabled collection shows its highlights.
	/// </summary>
	private bool _isEnabled = false;

    private MirrorDropTargetController _parentController = null;

	public MirrorDropTargetCollection () {}

    public MirrorDropTargetController.DropTargetSide DropTargetSide {
        get {
            return _parentController.GetSide;
        }
    }

    private void Start() {
        for (int i = 0; i < _dropTargetControllers.Count; i++) {
            _dropTargetControllers[i].SetParentController(this);
        }
    }

    public void SetParentController(MirrorDropTargetController parentController) {
        _parentController = parentController;
    }

    public void AddShard(MirrorShard shard, int shardPosition) {
        _parentController.AddShard(shard, shardPosition);
    }

    public void RemoveShard(MirrorShard shard) {
        _parentController.RemoveShard(shard);
    }

	public void TurnOnTargetsVisual () {
		if (!_isEnabled) return;
		for (int i = 0; i < _dropTargetControllers.Count; i++) {
			_dropTargetControllers[i].SolidOn ();
		}
	}

    /// <summary>
    /// Shard i goes to target i in list order, so the target list order sets the stacking
    /// positions.
    /// </summary>
    public void DistributeShards(MirrorShard[] shards) {
        for (int i = 0; i < shards.Length; i++) {
            shards[i].transform.position = _dropTargetControllers[i].transform.position;
        }
    }

	public void TurnOffTargetsVisual () {
		if (!_isEnabled) return;
		for (int i = 0; i < _dropTargetControllers.Count; i++) {
			_dropTargetControllers[i].SolidOff ();
		}
	}

	public void SetEnabled (bool isEnabled) {
		_isEnabled = isEnabled;
		for (int i = 0; i < _dropTargetControllers.Count; i++) {
			// Assigning DropEnabled on a MirrorDropTarget already toggles its GameObject; the next
			// line sets the same active state again.
			_dropTargetControllers[i].DropEnabled = _isEnabled;
			_dropTargetControllers[i].gameObject.SetActive (_isEnabled);
		}
	}

	public int GetIndexOfDropTarget (DropTargetController dt) {
		for (int i = 0; i < _dropTargetControllers.Count; i++) {
			if (_dropTargetControllers[i] == dt) {
				return i;
			}
		}
		// A target that is not in this collection gives -1.
		return -1;
	}
}
