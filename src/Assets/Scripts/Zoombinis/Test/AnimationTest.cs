/*
 * Test component that plays one custom zoombini animation against a bridge animation controller
 * and logs when it ends. Start sets up the attached zoombini with every feature at 0. The first
 * Update loads the animation asset, wires a sync and plays it.
 */
using UnityEngine;

public class AnimationTest : MonoBehaviour
{
    public EntityAnimationController bridgeController;
    private ZoombiniController controller;
    private bool postStartInit = false;
    
    void Start()
    {
        Zoombini zoombiniData = new Zoombini();
        zoombiniData.feet = 0;
        zoombiniData.hair = 0;
        zoombiniData.nose = 0;
        zoombiniData.eyes = 0;

        controller = GetComponent<ZoombiniController>();
        controller.InitWithData(zoombiniData);
        controller.ReturnToDefaultSortLayer();
        controller.ReturnToDefaultSortOrder();
    }

    void Update()
    {
        // Runs once, on the first Update, after Start has set up the controller.
        if(!postStartInit)
        {
            postStartInit = true;
            ModuleControllerBase.CustomAnimationData = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
            CustomZoombiniAnimationSync animationSync = new CustomZoombiniAnimationSync();
            animationSync.SetSyncedZoombiniController(controller);
            animationSync.SetAnimationController(bridgeController);
            // Must come before LoadDataForAnimation, which turns the begin and end frame names
            // into indices.
            animationSync.SetAnimationBeginFrameName("face1_peg1");
            animationSync.LoadDataForAnimation("zmb_AllergicCliffs_skates","bridge1_failure1");
            animationSync.SyncAndPlay(LogFinish);
        }
    }

    void LogFinish()
    {
        Debug.Log("FInished");
    }
}
