/*
 * Keeps the ordered stack of shards dropped on one side of the mirror and picks which drop-target
 * layout is live. The collection at index n is the one used when n shards are already placed.
 * Every add or remove calls UseCollectionForCount, which disables all collections, enables only
 * the current one and then snaps the shards into place. Snapping also fixes each shard's cycling
 * trait value from the shards below it, falling back to the side's reflection shard that
 * MirrorLevel publishes statically.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorDropTargetController : MonoBehaviour {

    [System.Serializable]
    public class GemAnimationSettings {
        public SortedEntityAnimationController _animationController;
        public bool isHole = false;
    }

	
	//These values are used when serializing and setting in engine, do not change
	public enum DropTargetSide {
		Left,
		Right
	} [SerializeField]
	DropTargetSide _dropTargetSide;

    [SerializeField]
    private List<MirrorDropTargetCollection> _dropTargetCollections;

	[SerializeField]
	private List<GemAnimationSettings> _gemAnimationComponents;

    /// <summary>
    /// Null once the shard count reaches the number of collections; then no targets are enabled and
    /// the visual and enable calls below do nothing.
    /// </summary>
    private MirrorDropTargetCollection _currentCollection;

    private List<MirrorShard> _shards = new List<MirrorShard>();

    public DropTargetSide GetSide {
        get {
            return _dropTargetSide;
        }
    }

    public List<MirrorShard> Shards {
        get {
            return _shards;
        }
        set {
            _shards = value;
        }
    }

    private int Count() {
        return Shards.Count;
    }

    private bool Contains(MirrorShard shard) {
        return Shards.Contains(shard);
    }

    private void Remove(MirrorShard shard) {
        Shards.Remove(shard);
    }

    private void Insert(MirrorShard shard, int pos) {
        Shards.Insert(pos, shard);
    }

    public void Clear() {
        Shards.Clear();
    }

	private void Start () {
        //instantiates shards list here instead of on Awakes to prevent errors in Instantiate()
        Shards = new List<MirrorShard>();
        for (int i = 0; i < _dropTargetCollections.Count; i++) {
            _dropTargetCollections[i].SetParentController(this);
        }
        // Count is 0 here, so collection 0 becomes current and RedistributeShards does nothing.
        UseCollectionForCount(Count());
    }

    //mass snaps the shard position's to their target positions based on shard count
    public void RedistributeShards () {
        if (Count() > 0) {            
            // Positions come from the collection for one fewer than the count; for example, with 2
            // shards the current collection is index 2 but the shards are laid out on collection
            // 1.
            _dropTargetCollections[Count() - 1].DistributeShards (Shards.ToArray());
            MirrorShard reflectionBottom = null;
            if (_dropTargetSide == DropTargetSide.Left) {
                reflectionBottom = MirrorLevel.LeftReflectionShard;
            } else {
                reflectionBottom = MirrorLevel.RightReflectionShard;
            }
            // The bottom shard takes its cycling trait value from this side's reflection shard, so
            // MirrorLevel.Init must have set the static reflection shards first.
            Shards[0].StopCyclingAttribute(reflectionBottom.Data.GetTraitValue(Shards[0].CyclingAttribute));
            for (int i = 1; i < _shards.Count; i++) {
                // Each higher shard reads the same trait from the shard below. A value of -1 means
                // that shard has no value for the trait, so the loop walks down the stack and
                // finally falls back to the reflection shard. For example, if shard 2 cycles HAIR
                // and shards 1 and 0 both hold -1 for hair, the reflection shard's hair value is
                // used.
                int traitValue = Shards[i -1].Data.GetTraitValue(Shards[i].CyclingAttribute);
                if (traitValue == -1) {
                    for (int j = i - 1; j >= 0; j--) {
                        traitValue = Shards[j].Data.GetTraitValue(Shards[i].CyclingAttribute);
                        if (traitValue != -1) break;
                    }
                    if (traitValue == -1) traitValue = reflectionBottom.Data.GetTraitValue(Shards[i].CyclingAttribute);
                }
                Shards[i].StopCyclingAttribute(traitValue);
            }
        }
    }

    //called by DropTargets used in the collection
    public void AddShard(MirrorShard shard, int shardPosition) {
        Insert(shard, shardPosition);
        UseCollectionForCount(Count());
    }

    //called by DropTargets used in the collection
    public void RemoveShard(MirrorShard shard) {
        if (Contains(shard)) Remove(shard);
        UseCollectionForCount(Count());
    }

    //selects which collection to use based on total number of shards
    public void UseCollectionForCount(int count) {
        SetAllEnabled (false);
        // Example: with 3 collections, counts 0 to 2 select a layout and a count of 3 leaves none,
        // which blocks further drops on this side.
        if (count < _dropTargetCollections.Count) {
            _currentCollection = _dropTargetCollections[count];
        }
        else {
            _currentCollection = null;
        }
        SetCurrentEnabled(true);
        RedistributeShards();
    }

	public void TurnOffTargetsVisual () {
		if (_currentCollection == null) return;
		_currentCollection.TurnOffTargetsVisual();
	}

	public void TurnOnTargetVisual () {
		if (_currentCollection == null) return;
		_currentCollection.TurnOnTargetsVisual();
	}

    public void SetAllEnabled (bool isEnabled) {
        for (int i = 0; i < _dropTargetCollections.Count; i++) {
            _dropTargetCollections[i].SetEnabled(isEnabled);
        }
    }

    public void SetCurrentEnabled (bool isEnabled) {
        if (_currentCollection == null) return;
        _currentCollection.SetEnabled(isEnabled);
    }

    //defers index lookup to the collection
    public int GetIndexOfDropTarget(DropTargetController dt) {
        // Requires a current collection; when the shard count has used up every layout,
        // _currentCollection is null and this call throws.
        return _currentCollection.GetIndexOfDropTarget(dt);
    }

	public void PlayCrystalVisual () {
		foreach (GemAnimationSettings setting in _gemAnimationComponents) {
		    // Random.Range with int bounds excludes the upper bound, so the suffix is 1 to 4,
		    // giving labels such as "sparkle3" or "sparkle_hole2", each played up to its "_end"
		    // label.
		    string sparkleString = "sparkle{0}{1}";
            if (setting.isHole) {
                sparkleString = string.Format(sparkleString, "_hole", UnityEngine.Random.Range(1, 5));
            } else {
                sparkleString = string.Format(sparkleString, string.Empty, UnityEngine.Random.Range(1, 5));
            }
            setting._animationController.GoToAndPlay(sparkleString, sparkleString + "_end");
        }
	}
}
