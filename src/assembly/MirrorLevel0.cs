/*
 * Level in which the player puts one Zoombini on the left target and one shard on the right
 * target, and the mirror then checks whether they look the same. Init spawns eight random shards,
 * rerolls them until none matches a puzzle Zoombini or another shard, and then copies up to two
 * distinct puzzle Zoombinis into shards. Pick-up and drop handlers enable only the targets that
 * fit the item being dragged. Validate enables the switch once each side holds exactly one item.
 * Reset destroys the used shard and rebuilds the whole set when no remaining shard matches any
 * remaining Zoombini.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
    

public class MirrorLevel0 : MirrorLevel {

    protected const int INTRO_WALKING_ZOOMBINIS = 3;
    protected const int SHARD_COUNT = 8;
    protected const int ZMB_SHARD_MATCHES = 2;

    public MirrorLevel0() {}

    public override void Init() {
        base.Init();
        ConfigureZoombiniStartLayout();
        ConfigureShards();
        MirrorMachineController.CartGenerator.AllocateInitialCarts();
    }

    protected void ConfigureZoombiniStartLayout() {
        for (int i = 0; i < _zoombiniControllers.Count; i++) {
            ZoombiniController zmb = _zoombiniControllers[i];
            zmb.Draggable = true;
            zmb.zoombiniPickedUp += OnZoombiniPickedUp;
            zmb.zoombiniDropped += OnZoombiniDropped;
            // All but the last three Zoombinis are snapped straight into their slots; when there
            // are three or fewer, every one is snapped. For example, with 5 Zoombinis, indices 0
            // and 1 snap and indices 2 to 4 walk in.
            if (i < _zoombiniControllers.Count - INTRO_WALKING_ZOOMBINIS || MirrorMachineController.PuzzleZoombinis.Count <= INTRO_WALKING_ZOOMBINIS) {
                _zmbIntroDestinationGroup.SnapIntoPosition(zmb);
                zmb.PlayAnimation(ZoombiniAnimations.FRONT34);
            }
            
        }
        _zmbIntroDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f); //back to default stroll speed


    }

    protected virtual void DestroyShards(Action callbackOnComplete) {
        // Walks backward because each shard is removed from MirrorShards inside the loop.
        for (int i = MirrorMachineController.MirrorShards.Count - 1; i >= 0 ; i--) {
            MirrorShard ms = MirrorMachineController.MirrorShards[i];
            _shardIntroDestinationGroup.Remove(ms);
            MirrorMachineController.MirrorShards.Remove(ms);
            UnityEngine.Object.Destroy(ms.gameObject);
        }   
        if (callbackOnComplete != null) callbackOnComplete();
    }

    protected virtual void ConfigureShards() {
        MirrorMachineController.MirrorShards = new List<MirrorShard>();
        // The shard list is replaced, so ConfigureShards should only run after DestroyShards has
        // cleared the old shards.
        for (int i = 0; i < SHARD_COUNT; i++) {
            GameObject go = MirrorMachineController.GetSmallShard();
            go.transform.parent = this.transform;
            MirrorShard shard = go.GetComponent<MirrorShard>();
            shard.InitWithRandom();
            shard.shardPickedUp += OnShardPickedUp;
            shard.shardDropped += OnShardDropped;
            MirrorMachineController.MirrorShards.Add(shard);
        }

        bool foundMatch = false;
        // Repeats until a full pass makes no reroll, because a reroll can create a new match with
        // a Zoombini or with another shard.
        while (!foundMatch) {
            foundMatch = true;
            //ensures no random zoombini match the current zoombinis
            for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
                for (int j = 0; j < MirrorMachineController.PuzzleZoombinis.Count; j++) {
                    if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.PuzzleZoombinis[j])) {
                        MirrorMachineController.MirrorShards[i].InitWithRandom();
                        foundMatch = false;
                    }
                }
            }
            //ensure no random zoombinis matches a previous randon zoombini
            for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
                for (int j = 0; j < MirrorMachineController.MirrorShards.Count; j++) {
                    if (j == i) continue;
                    if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.MirrorShards[j].Data)) {
                        MirrorMachineController.MirrorShards[i].InitWithRandom();
                        foundMatch = false;
                    }
                }
            }
        }

        //choose matching shards
        string debugString = string.Empty;
        System.Random rand = new System.Random();
        List<int> shardIndexesUsed = new List<int>();
        int j2;
        int newIndex;
        // Bounded by the number of puzzle Zoombinis, so the distinct-index loop below always has
        // an unused index left; with one Zoombini, only one shard gets a match.
        for (j2 = 0; j2 < ZMB_SHARD_MATCHES && j2 < MirrorMachineController.PuzzleZoombinis.Count; j2++) {
            newIndex = rand.Next(0, MirrorMachineController.PuzzleZoombinis.Count);
            while (shardIndexesUsed.Contains(newIndex)) {
                newIndex = rand.Next(0, MirrorMachineController.PuzzleZoombinis.Count);
            }
            shardIndexesUsed.Add(newIndex);
            // Matches overwrite shards 0 and 1 and undo their uniqueness on purpose; the shuffle
            // below hides their positions.
            MirrorMachineController.MirrorShards[j2].InitWithData(MirrorMachineController.PuzzleZoombinis[newIndex]);
            debugString += (j2 + 1) + " - " + Zoombini.GetZoombiniDescription(MirrorMachineController.MirrorShards[j2].Data) + Environment.NewLine;
        }
        DebugText.Instance.SetText(debugString);

        ListEx.Randomize(MirrorMachineController.MirrorShards); //randomizes this here so they match on submit also
        
        //put shards in groups
        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
            MirrorMachineController.MirrorShards[i].FlattenImage();
            _shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
            _shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
        }
    }

    protected void OnZoombiniPickedUp(ZoombiniController zc) {
        zc.MoveToDragLayer(true);
        zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
        _leftDroppedGroup.Remove(zc);
        _zmbIntroDestinationGroup.Remove(zc);
        _leftReflectionShard.ClearDataPlatform();
        // The left targets stay open only when no Zoombini is already placed there, and shard
        // targets are closed while a Zoombini is dragged.
        _leftDropTargets.SetCurrentEnabled (_leftDroppedGroup.CountFilledSlots() == 0);
        _rightDropTargets.SetCurrentEnabled (false);
        _leftDropTargets.TurnOnTargetVisual();
    }

    protected void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt) {
        _leftDropTargets.TurnOffTargetsVisual();
        if (dt != null && dt.DropEnabled) {
            // A drop on the target named "RearrangeTarget" returns the Zoombini to its last slot
            // at the target's height and then restores ordering for the whole intro row; this path
            // returns before Validate.
            if (dt.name == "RearrangeTarget") {
				Vector3 pos = zc.gameObject.transform.position;
				pos.y = dt.transform.position.y;
                zc.gameObject.transform.position = pos;
                zc.MoveToDragLayer(false);
                _zmbIntroDestinationGroup.AddToSlot(zc, zc.LastSlot);
                zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
                _zmbIntroDestinationGroup.SetAllDraggable(true);
                
                for (int i = 0; i < _zmbIntroDestinationGroup.CountAllSlots(); i++) {
                    MultipartBodyController zmb = _zmbIntroDestinationGroup.GetControllerAtIndex(i);
                    if (zmb != null) {
                        // The sort order grows with x, and z uses integer division. For example, x
                        // = 12.5 gives order 125 and z = -1, while x = 3.47 gives order 34 and z =
                        // 0.
                        int x = (int)(zmb.transform.position.x * 10f);
                        zmb.SetSortingOrder(x);
                        Vector3 zmbPos = zmb.transform.position;
                        zmbPos.z = -(x / 100);
                        zmb.transform.position = zmbPos;
                    }
                }
                return;
            }
            // A valid drop on a left target places the Zoombini there facing right and locks the
            // intro row until it is picked up again.
            zc.gameObject.transform.position = dt.gameObject.transform.position;
            zc.SetOrientation(Orient.RIGHT);
            zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
            _leftDroppedGroup.AddToNextAvailable(zc);
            _zmbIntroDestinationGroup.SetAllDraggable(false);

            // The left reflection shows the Zoombini's data only after the face beam animation
            // ends.
            PlayFaceBeam(()=>{
                _leftReflectionShard.InitWithDataPlatform(zc.Data);
            });

            _leftDropTargets.SetCurrentEnabled(false);
        } else {
            ReturnDroppedZoombini(zc);
        }
        Validate();
    }

    protected void OnShardPickedUp(MirrorShard shard) {
        MirrorSoundController.PlayPickup();
        _rightDroppedGroup.Remove(shard);
        _shardIntroDestinationGroup.Remove(shard);
        shard.MoveToDragLayer(true);
        shard.FlattenImage();
        // Same gating as for Zoombinis: the right targets open only when the right group is empty,
        // and the left ones close.
        _rightDropTargets.SetCurrentEnabled (_rightDroppedGroup.CountFilledSlots() == 0);
        _leftDropTargets.SetCurrentEnabled(false);
        _rightDropTargets.TurnOnTargetVisual();
    }

    protected void OnShardDropped(MirrorShard shard, DropTargetController dt) {
        MirrorSoundController.PlayPickup();
        _rightDropTargets.TurnOffTargetsVisual();
        if (dt != null && dt.DropEnabled) {
            shard.MoveToDragLayer(false);
            shard.gameObject.transform.position = dt.gameObject.transform.position;
            // A target mirrored by a negative x scale gives Orient value 0, and any other target
            // gives 1.
            shard.DropOnPlatform((Orient)(dt.transform.localScale.x < 0 ? 0 : 1));
            _rightDroppedGroup.AddToNextAvailable(shard);
            _shardIntroDestinationGroup.SetAllDraggable(false);
            _rightDropTargets.SetCurrentEnabled(false);
        } else {
            ReturnDroppedShard(shard);
        }
        Validate();
    }

    protected override void Validate() {
        // Exactly one item on each side enables the switch; any other count disables it and
        // removes its highlight.
        if (_leftDroppedGroup.CountFilledSlots() == 1 && _rightDroppedGroup.CountFilledSlots() == 1) {
            SwitchEnable();
            SwitchPromptToStart();
        } else {
            SwitchDisable();
            SwitchRemoveHighlight();
        }
        base.Validate();
    }

    public override void Submit() {
        Zoombini zmb0 = FilterDestinationGroup(_leftDroppedGroup);
        Zoombini zmb1 = FilterDestinationGroup(_rightDroppedGroup);
        DoMirrorAnimation(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController, zmb0, zmb1);
        // The submitted Zoombini is removed after the animation starts, so it no longer counts in
        // CountRemainingMatches or the reset prompt check.
        MirrorMachineController.PuzzleZoombinis.Remove(_leftDroppedGroup.GetFirstZoombiniController().Data);
        PostSubmit();
    }

    public override void Reset () {
        _leftReflectionShard.ClearDataPlatform();
        // Dropped shards leave MirrorShards at once and are destroyed only after their platform
        // clear finishes.
        for (int i = 0; i < _rightDroppedGroup.CountAllSlots(); i++) {
            MirrorShard shard = _rightDroppedGroup.GetControllerAtIndex(i) as MirrorShard;
            if (shard) {
                MirrorMachineController.MirrorShards.Remove(shard);
                shard.ClearDataPlatform(()=> { UnityEngine.Object.Destroy(shard.gameObject); });
            }
        }
        // Checked after the used shard has left MirrorShards, so a shard that was just matched no
        // longer counts.
        if (ShouldRebuildShards()) {
            DestroyShards(ConfigureShards);
        }
       
        base.Reset();
    }

    protected bool ShouldRebuildShards() {
        return CountRemainingMatches() == 0 && !MirrorMachineController.IsPuzzleFinished;
    }

    /// <summary>
    /// Counts shard and Zoombini pairs with equal appearance, so one shard that matches two
    /// Zoombinis adds 2.
    /// </summary>
    protected virtual int CountRemainingMatches() {
        int currentMatches = 0;
        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
            for (int j = 0; j < MirrorMachineController.PuzzleZoombinis.Count; j++) {
                if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.PuzzleZoombinis[j])) {
                    currentMatches++;
                }
            }
        }
        return currentMatches;
    }
}
