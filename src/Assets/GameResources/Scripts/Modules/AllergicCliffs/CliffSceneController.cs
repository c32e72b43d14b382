/*
 * Runs an interstitial cliff scene between puzzles. On start, if the main-scene check passes and a
 * DataManager exists, it asks for the next puzzle on the path and then spawns that puzzle's
 * Zoombinis into a destination group one at a time. After the base start, it plays the background
 * animations and a narration clip. The interstitial ends when narration finishes, after ten
 * seconds if sound effects are off, or when OnClick is called. A flag makes sure
 * MapInterstitialDone is reported at most once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CliffSceneController : ModuleControllerBase
{
    /// <summary>
    /// The same path index is passed to the narration type lookup and to the per-path level lookup,
    /// so both read the same path.
    /// </summary>
    const int _pathIndex = 0;
    DataManager _dm;
    /// <summary>
    /// Set by the first EndInterstitial call, so a later click or narration callback returns early.
    /// </summary>
    bool _ended;

    [SerializeField]
    private ZoombiniPool _zoombiniPool;
    [SerializeField]
    private DestinationGroup _destinationGroup;

    private List<Zoombini> _zoombinis;

    [SerializeField]
    private SortedEntityAnimationController _wavesAnimation;
    [SerializeField]
    private SortedEntityAnimationController _crabAnimation;
    [SerializeField]
    private SortedEntityAnimationController _seagullAnimation;

    private void Start()
    {
        if (CheckForMainScene())
        {
            _dm = DataManager.Instance;
            if (_dm != null)
            {
                _dm.GetNextPuzzleOnPath(true);
                InitializeZoombinis();
            }
        }
    }
    
    protected override void PostStart()
    {
        StartCoroutine(PlayNarration());
        StartCoroutine(DoBackgroundAnimations());
        base.PostStart();
    }

    private IEnumerator DoBackgroundAnimations()
    {
        // The waves loop (third argument true) while the crab plays once. The seagull also plays
        // once, starting three seconds after the other two.
        _wavesAnimation.GoToAndPlayByIndex(0, _wavesAnimation.Clip.totalFrames, true, null);
        _crabAnimation.GoToAndPlayByIndex(0, _crabAnimation.Clip.totalFrames, false, null);
        yield return new WaitForSeconds(3f);
        _seagullAnimation.GoToAndPlayByIndex(0, _seagullAnimation.Clip.totalFrames, false, null);
    }

    public void OnClick()
    {
        EndInterstitial();
    }

    private void EndInterstitial()
    {
        if (_ended) return;
        _ended = true;
        _dm.MapInterstitialDone();
    }

    private void InitializeZoombinis()
    {
        // SpawnZoombinisOverTime consumes this list by removing from the front, so it is empty
        // once spawning finishes.
        _zoombinis = _dm.GetZoombinisForPuzzle(16);
        StartCoroutine(SpawnZoombinisOverTime());
    }
    private IEnumerator SpawnZoombinisOverTime()
    {
        // Each pass takes the first entry, so list order is spawn order. Each Zoombini occupies
        // 0.1 + 1.5 + 1.0 = 2.6 seconds, so a list of 16 takes about 41.6 seconds to finish.
        while (_zoombinis.Count > 0)
        {
            Zoombini newZoombini = _zoombinis[0];
            _zoombinis.RemoveAt(0);
            ZoombiniController zc = _zoombiniPool.GetZoombini();
            zc.InitWithData(newZoombini);

            // The Zoombini stays on the Background layer while it walks into position, then
            // switches to the Zoombini layer 1.6 seconds after it was placed.
            zc.SetSortingLayer("Background", true);
            _destinationGroup.AddToNextAvailable(zc);
            yield return new WaitForSeconds(0.1f);
            _destinationGroup.OneZoombiniMoveIntoPosition(zc, 12);
            yield return new WaitForSeconds(1.5f);
            zc.SetSortingLayer("Zoombini", true);
            yield return new WaitForSeconds(1.0f);
        }
    }

    IEnumerator PlayNarration()
    {
        // wait briefly to make sure the DataManager is initialized
        yield return new WaitForSeconds(.1f);
        // With sound effects on, the interstitial ends from the audio completion callback; with
        // them off, it ends after a fixed ten-second wait.
        if (_dm.CurrentUserData.sfx)
        {
            string narration = GetNarrationForModule();
            SecondaryAudioController.PlayResource(narration, () => EndInterstitial());
        }
        else
        {
            yield return new WaitForSeconds(10.0f);
            EndInterstitial();
        }
    }

    string GetNarrationForModule()
    {
        string narration = string.Empty;
        // The module's narration type selects the clip, and only the GENERIC case also depends on
        // the path level.
        NarrationType narrationType = NarrationTypes.GetNarrationTypeForModule(Module.AllergicCliffs, _pathIndex);
        int pathLevel = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);

        // determine which Generic Narration to play
        switch (narrationType)
        {
            case NarrationType.GENERIC:
                // At path levels 1 and 2 the pick is uniform over six clips. At other levels
                // Random.Range(0, 5) yields 0 to 4, so Transition1E is never chosen and each of
                // the other five has a one-in-five chance.
                if (pathLevel == 1 || pathLevel == 2)
                {
                    switch (Random.Range(0, 6))
                    {
                        case 0: narration = "Transition1A"; break;
                        case 1: narration = "Transition1B"; break;
                        case 2: narration = "Transition1C"; break;
                        case 3: narration = "Transition1D"; break;
                        case 4: narration = "Transition1E"; break;
                        case 5: narration = "Transition1F"; break;
                    }
                }
                else
                {
                    switch (Random.Range(0, 5))
                    {
                        case 0: narration = "Transition1A"; break;
                        case 1: narration = "Transition1B"; break;
                        case 2: narration = "Transition1C"; break;
                        case 3: narration = "Transition1D"; break;
                        case 4: narration = "Transition1F"; break;
                    }
                }
                break;
            case NarrationType.LEVEL1:
                narration = "Transition1A";
                break;
            default:
                narration = "Transition1E";
                break;
        }
        // Returns a resource path; for example, a LEVEL1 type yields
        // "audio/narrator/Transition1A".
        return "audio/narrator/" + narration;
    }
}
