using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;

public class RoadController : ModuleControllerBase
{
    private DataManager _dm;
    
    // the zoombini pool has the list of actual zoombini avatars
    [SerializeField]
    private ZoombiniPool _zoombiniPool;
    
    [SerializeField]
    private DestinationGroup _destinationGroup;
    
    // The list of zoombinis we are going to be adding to zoombinivile
    private List<Zoombini> _zoombinis;
    
    private int _pathIndex;
    
    // signpost UI text elements
    [SerializeField]
    private UnityEngine.UI.Text _signpostTitle;
    [SerializeField]
    private UnityEngine.UI.Text _signpostPopulationPrefix;
    [SerializeField]
    private UnityEngine.UI.Text _zoombinivillePopulationValue;
    
    private int _zoombinivilleCount;
    // the birds flying up in the background
    [SerializeField]
    private SortedEntityAnimationController _birdsAnimation;
    [SerializeField]
    private SortedEntityAnimationController _beeAnimation;

    // Use this for initialization
    void Start () {
        // Setup runs only when CheckForMainScene passes and a DataManager exists; otherwise _dm
        // stays null.
        if (CheckForMainScene()) {
            _dm = DataManager.Instance;
            if (_dm != null) {
                // Read before GetNextPuzzleOnPath(true) runs, so narration uses the path value
                // found on entry.
                _pathIndex = _dm.CurrentUserData.currentPath;
                
                // set the next puzzle on the path
                _dm.GetNextPuzzleOnPath(true);
                
                // sets all the signpost strings
                _signpostTitle.text = _dm.GetGameString("Zoombiniville");
                _signpostPopulationPrefix.text = _dm.GetGameString("Population");
                
                // Starts from the current occupants. SpawnZoombinisOverTime adds one per arrival,
                // so the sign counts up as zoombinis reach their places.
                _zoombinivilleCount = _dm.CurrentUserData.zoombinivilleState.CountOccupants();
                _zoombinivillePopulationValue.text = _zoombinivilleCount.ToString();
                
                
                InitializeZoombinis();
            }
        }
    }
    
    protected override void PostStart()
    {
        StartCoroutine(PlayNarration());
        _birdsAnimation.GoToAndPlayByIndex(0, _birdsAnimation.Clip.totalFrames);
        _beeAnimation.GoToAndPlayByIndex(0, _beeAnimation.Clip.totalFrames);        
        base.PostStart();
    }
    
    /// <summary>
    /// End the interstitial screen.
    /// </summary>
    public void OnClick() {
        EndInterstitial();
    }

    private void EndInterstitial()
    {
        int arrivalCount;
        _dm.GetZoombinisForNonPuzzle(Module.Zoombiniville, true, out arrivalCount);
        _dm.MapInterstitialDone();
    }
    
    /// <summary>
    /// Go collect all the new zoombinis and drop them into position
    /// </summary>
    private void InitializeZoombinis() {
        _zoombinis = _dm.GetZoombinisForPuzzle(16);
        StartCoroutine(SpawnZoombinisOverTime());
    }
    
    /// <summary>
    /// Go through the list of new zoombinis, position them at the bottom 
    /// of the screen, and then tell them to move into formation
    /// </summary>
    /// <returns>The zoombinis over time.</returns>
    private IEnumerator SpawnZoombinisOverTime() {
        // Each arrival takes 0.1 + 1.5 + 1 = 2.6 s, so ten arrivals take 26 s. A zoombini stays on
        // the Background layer while it moves into position and switches to Zoombini after 1.5 s.
        while (_zoombinis.Count > 0) {
            Zoombini newZoombini = _zoombinis[0];
            _zoombinis.RemoveAt(0);
            
            ZoombiniController zc = _zoombiniPool.GetZoombini();
            zc.InitWithData(newZoombini);
            zc.SetSortingLayer("Background", true);
            
            _destinationGroup.AddToNextAvailable(zc);
            
            yield return new WaitForSeconds(0.1f);
            
            _destinationGroup.OneZoombiniMoveIntoPosition(zc, 12);
            
            yield return new WaitForSeconds(1.5f);
            zc.SetSortingLayer("Zoombini", true);
            
            _zoombinivilleCount++;
            _zoombinivillePopulationValue.text = _zoombinivilleCount.ToString();
            
            yield return new WaitForSeconds(1);
        }
    }
    
    
    /// <summary>
    /// Plays the narration.
    /// </summary>
    private IEnumerator PlayNarration() {
        yield return new WaitForSeconds(0.1f);
        // With sfx on, the interstitial ends when the narration finishes. With sfx off, it ends
        // after a fixed 10 s. OnClick can end it earlier in either case.
        if (_dm.CurrentUserData.sfx) {
            
            string narration = GetNarrationForModule();
            
            SecondaryAudioController.PlayResource(narration, () => {
                EndInterstitial();
            });
        } else {
            yield return new WaitForSeconds(10);
            EndInterstitial();
        }
    }

    /// <summary>
    /// Gets the narration for module.
    /// </summary>
    /// <returns>The narration for module.</returns>
    private string GetNarrationForModule() {
        string narration = string.Empty;
        
        NarrationType type = NarrationTypes.GetNarrationTypeForModule(Module.Zoombiniville, _pathIndex);
        
        switch (type) {
            case (NarrationType.GENERIC):
                // Random.Range with int bounds excludes the upper bound, so 0 to 3 each pick one
                // of the four transitions.
                switch(Random.Range(0, 4)) {
                    case 0:
                        narration = "Transition2A";
                        break;
                    case 1:
                        narration= "Transition2B";
                        break;
                    case 2:
                        narration= "Transition2C";
                        break;
                    case 3:
                        narration= "Transition2D";
                        break;
                }

                break;
            // Any other narration type always uses Transition2A.
            default:
                narration= "Transition2A";
                break;
        }
        
        // The result is a resource path under audio/narrator/.
        return "audio/narrator/" + narration;
    }
}
