/*
 * Base class for a mirror puzzle level that holds the shared flow between the player's drag and
 * drop and the machine's animations. Init publishes the reflection shards as statics read by
 * MirrorDropTargetController and spawns a controller for each puzzle Zoombini. DoMirrorAnimation
 * compares the left and right appearances, moves the crystal up or down and then sends a cart
 * carrying the Zoombini. PostSubmit locks both drop groups and marks the puzzle busy until the
 * cart animation completes. Reset frees the intro groups and returns the crystal.
 * FilterZoombiniList builds the appearance that a stack of bodies and shards adds up to.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorLevel : MonoBehaviour {

    [SerializeField]
    protected DestinationGroup _zmbIntroDestinationGroup;
    [SerializeField]
    protected DestinationGroup _leftDroppedGroup;
    [SerializeField]
    protected DestinationGroup _shardIntroDestinationGroup;
    [SerializeField]
    protected DestinationGroup _rightDroppedGroup;

    [SerializeField]
    protected GameObject _zoombiniSpawnPoint;

    [SerializeField]
    protected MirrorDropTargetController _leftDropTargets;
    [SerializeField]
    protected MirrorDropTargetController _rightDropTargets;

    protected List<ZoombiniController> _zoombiniControllers;

    [SerializeField]
    protected MirrorShard _leftReflectionShard;
    [SerializeField]
    protected MirrorShard _rightReflectionShard;

    /// <summary>
    /// Static so that each side's drop-target controller can find its bottom reference without a
    /// link to this level; whichever level ran Init last sets them.
    /// </summary>
    public static MirrorShard LeftReflectionShard;
    public static MirrorShard RightReflectionShard;
    public static MirrorShard RightSecondReflectionShard;

    /// <summary>
    /// The statics are assigned before anything else so that shard redistribution always finds
    /// them.
    /// </summary>
    public virtual void Init() {
        LeftReflectionShard = _leftReflectionShard;
        RightReflectionShard = _rightReflectionShard;
        LoadZoombinis();
        _leftDropTargets.PlayCrystalVisual();
        _rightDropTargets.PlayCrystalVisual();
        MirrorMachineController.CrystalController.PlayFirstDrop();
    }

    public virtual void Submit() {  
    }

    /// <summary>
    /// IsPuzzleBusy is cleared again only in the cart sync completion callback in
    /// SendCartAndZoombini.
    /// </summary>
    protected virtual void PostSubmit() {
        _rightDroppedGroup.SetAllDraggable(false);
        _leftDroppedGroup.SetAllDraggable(false);
        MirrorMachineController.IsPuzzleBusy = true;
        MirrorMachineController.CrystalController.PlayCrystalSparkle ();
    }

    public virtual void PromptToResetSwitch() {
        // The reset prompt is offered only while Zoombinis remain to be placed.
        if (MirrorMachineController.PuzzleZoombinis.Count > 0) {
            SwitchEnable();
            SwitchPromptToReset();
        }
    }

    public virtual void PlayFaceBeam(System.Action callback) {
        MirrorMachineController.BeamsController.PlayFaceBeamAnimation(callback);
    }

    public virtual void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini) {

        MirrorMachineController.CrystalController.UpdateCrystalReflection(leftZoombini, rightZoombini);

        // The result is taken before the animation starts, so both beam callbacks use the same
        // outcome.
        bool isCorrect = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);
        MirrorSoundController.PlayRadiation();
        // The first callback raises or lowers the crystal depending on the match, and the second
        // then sends the cart.
        MirrorMachineController.BeamsController.PlayBigBeamAnimation(() => {
            if (isCorrect) {
                MirrorMachineController.CrystalController.RaiseCrystal();
            } else {
                MirrorMachineController.CrystalController.LowerCrystal();
            }
        }, () => {
            SendCartAndZoombini(zmb, isCorrect);
        });
    }

    public virtual void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true) {

        if (wasCorrect) {
            MirrorSoundController.PlaySuccess();
            MirrorMachineController.SuccessfulZoombinis++;
            MirrorMachineController.PlayZoombiniCheer(false);
            MirrorMachineController.SentZoombiniControllers.Add(zmb);
        } else {
            MirrorSoundController.PlayFail();
            MirrorMachineController.ReportLostZoombini(zmb.Data);
            MirrorMachineController.SentZoombiniControllers.Add(null);
        }

        // Read before the new cart is added, so the first cart sent gets position 1, the second
        // gets 2, and so on.
        int pos = MirrorMachineController.CartsSent.Count + 1;

        string toPosNum = "position3_" + pos;

        MirrorMachineCartAnimationController cart = MirrorMachineController.CartGenerator.GetReadyCart();
        MirrorMachineController.CartsSent.Add(cart);

        // The cart runs from "start" to "position3_N", while the Zoombini clip depends on the
        // result.
        CustomZoombiniAnimationSync sync = BuildZoombiniSync(zmb, wasCorrect, pos, "start", toPosNum, cart);

        // These handlers move the Zoombini to the foreground layer at increasing sort orders as
        // the cart passes layers; the first one also offers the reset prompt.
        cart.OnLayerSwitch += () => {
            zmb.SetSortingLayer("Foreground", false);
            zmb.SetSortingOrder(103, false);    
            PromptToResetSwitch();                
        };
        cart.OnLayerSwitchFurther += () => {
           zmb.SetSortingLayer("Foreground", false);
            zmb.SetSortingOrder(120, false);
        };
        if (!wasCorrect) {
            cart.OnZMBSmackGem += () => {
                ZoombiniSoundController.PlaySound(zmb, ZoombiniSound.Ouch);
            };
        }
        // Completion puts the Zoombini back into its idle animation and clears the busy flag set
        // in PostSubmit.
        sync.SyncAndPlay(() => {
            zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
            MirrorMachineController.IsPuzzleBusy = false;
            Debug.Log("AnimationComplete");
        });
        MirrorMachineController.CartGenerator.AdvanceWaitingCarts();
    }

    protected CustomZoombiniAnimationSync BuildZoombiniSync(ZoombiniController zmb, bool wasCorrect, int pos, string cartAnimationStartName, string cartAnimationEndName, MirrorMachineCartAnimationController cart) {
        CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
        sync.SetSyncedZoombiniController(zmb);
        sync.SetAnimationController(cart);
        // A match uses a clip that ends at the cart's numbered position, and a miss uses a single
        // failure clip.
        string toPosNum = string.Empty;
        if (wasCorrect) {
            toPosNum = "start_through_position3_" + pos;
        } else {
            toPosNum = "start_failure_through_start_failure";
        }
        sync.SetAnimationBeginFrameName(cartAnimationStartName, cartAnimationEndName);
        // The body animation set is chosen by the Zoombini's feet trait name, looked up in
        // TRAIT_NAMES by attribute and trait value.
        string bodyName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];
        sync.LoadDataForAnimation(bodyName, toPosNum, true, MirrorMachineController.CustomMirrorAnimations);
        return sync;
    }

    public virtual void Reset() {
        _zmbIntroDestinationGroup.SetAllDraggable(true);
        _shardIntroDestinationGroup.SetAllDraggable(true);
        _rightDroppedGroup.RemoveAll();
        _leftDroppedGroup.RemoveAll();

        //use callback to sparkle crystal
        Debug.Log("Reset");
        MirrorMachineController.CrystalController.ResetCrystalReflection();
        // SparkleAllTheCrystals runs as the callback once the crystal has returned.
        MirrorMachineController.CrystalController.ReturnCrystal(SparkleAllTheCrystals);
    
    }
    protected virtual void Validate() {
    }

    protected Zoombini FilterDestinationGroup(DestinationGroup group) {
        return FilterZoombiniList(group.Occupants);
    }

    /// <summary>
    /// Returns null for an empty list or one holding only nulls; null entries are skipped
    /// throughout.
    /// </summary>
    protected Zoombini FilterZoombiniList(List<MultipartBodyController> zmbs) {
        Zoombini filterZoombini = null;
        for (int i = 0; i < zmbs.Count; i++) {
            MultipartBodyController zmb = zmbs[i];
            if (zmb == null) continue;
            MirrorShard ms = zmb as MirrorShard;
            // The first non-null occupant seeds the result as a clone with id -1, so changes never
            // touch the occupant's own data.
            if (filterZoombini == null) {
                filterZoombini = zmb.Data.Clone();
                filterZoombini.id = -1;
            } else {
                // A later shard first advances its cycling trait on the running result by one
                // step, using GetIncrementedTraitValue.
                if (ms != null) {
                    if (ms.CyclingAttribute != ZoombiniAttributes.NONE) {
                        filterZoombini.SetAttributeValue (ms.CyclingAttribute, Zoombini.GetIncrementedTraitValue (filterZoombini.GetTraitValue (ms.CyclingAttribute)));
                    }
                } else {
                    Debug.Log ("MS is null");
                }
                // Each trait is overwritten by the occupant's value unless that value is -1 or it
                // is the trait the shard cycles. For example, with a running eyes value of 1, an
                // occupant with eyes 3 gives 3, while an occupant with eyes -1 leaves 1.
                filterZoombini.hair = (zmb.Data.hair == -1 || (ms != null && ms.CyclingAttribute == ZoombiniAttributes.HAIR)) ? filterZoombini.hair : zmb.Data.hair;
                filterZoombini.eyes = (zmb.Data.eyes == -1 || (ms != null && ms.CyclingAttribute == ZoombiniAttributes.EYES)) ? filterZoombini.eyes : zmb.Data.eyes;
                filterZoombini.nose = (zmb.Data.nose == -1 || (ms != null && ms.CyclingAttribute == ZoombiniAttributes.NOSE)) ? filterZoombini.nose : zmb.Data.nose;
                filterZoombini.feet = (zmb.Data.feet == -1 || (ms != null && ms.CyclingAttribute == ZoombiniAttributes.FEET)) ? filterZoombini.feet : zmb.Data.feet;
            }
        }
        return filterZoombini;
    }

    #region Switch Methods

    public void SwitchEnable() {
        MirrorMachineController.Switch.IsEnabled = true;
    }
    public void SwitchDisable() {
        MirrorMachineController.Switch.IsEnabled = false;
    }

    public void SwitchPromptToStart() {
        MirrorMachineController.Switch.PromptToSwitch();
    }

    public void SwitchPromptToReset() {
        MirrorMachineController.Switch.PromptToReset();
    }

    public void SwitchRemoveHighlight() {
        MirrorMachineController.Switch.RemoveHighlight();
    }

    #endregion Switch Methods



    protected virtual void LoadZoombinis() {
        _zoombiniControllers = new List<ZoombiniController>();
        for (int i = 0; i < MirrorMachineController.PuzzleZoombinis.Count; i++) {
            // One controller is spawned per entry of PuzzleZoombinis, at the spawn point and
            // parented to this level.
            GameObject g = Resources.Load("Main/ZoombiniController") as GameObject;
            ZoombiniController zmbController = Object.Instantiate(g).GetComponent<ZoombiniController>();
            zmbController.gameObject.transform.parent = gameObject.transform;
            zmbController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
            
            Zoombini zmb = MirrorMachineController.PuzzleZoombinis[i];
            zmbController.InitWithData(zmb);
            // Each new controller takes the next free intro slot, so slot order follows
            // PuzzleZoombinis order.
            _zmbIntroDestinationGroup.AddToNextAvailable(zmbController);
            _zoombiniControllers.Add(zmbController);
        }
    }

    protected void ReturnDroppedZoombini(ZoombiniController zc) {
        _zmbIntroDestinationGroup.AddToSlot(zc, zc.LastSlot);
        _zmbIntroDestinationGroup.SnapIntoPosition(zc);
        zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
        _zmbIntroDestinationGroup.SetAllDraggable(true);
    }

    protected void ReturnDroppedShard(MirrorShard shard) {
        _shardIntroDestinationGroup.AddToSlot(shard, shard.LastSlot);
        _shardIntroDestinationGroup.SnapIntoPosition(shard);
        _shardIntroDestinationGroup.SetAllDraggable(true);
    }

    protected virtual void SparkleAllTheCrystals() {
        MirrorMachineController.CrystalController.PlayCrystalSparkle();
        _leftDropTargets.PlayCrystalVisual();
        _rightDropTargets.PlayCrystalVisual();
    }
}
